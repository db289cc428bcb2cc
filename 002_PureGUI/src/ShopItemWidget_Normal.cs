/*
 * Button widget that holds sprite references for a shop item's icon, title, cost, time, grey and
 * red cost backgrounds, available counters and cost icons, plus an info text string.
 */
using UnityEngine;
using PureGUI;

[AddComponentMenu("PureGUI/Widgets/ShopItemWidget_Normal")]
public class ShopItemWidget_Normal : PureButton
{
	public static string WidgetName = string.Empty;

	public PureSprite Icon;
	
	public PureSprite Title;
	
	public PureSprite Cost;

	public PureSprite Time;

	public PureSprite CostGrey;

	public PureSprite CostRed;

	public PureSprite AvailableCounterCurrent;

	public PureSprite AvailableCounterMax;

	public PureSprite IconMinerals;

	public PureSprite IconUranium;

	public PureSprite IconGems;

	public string InfoText;
}
