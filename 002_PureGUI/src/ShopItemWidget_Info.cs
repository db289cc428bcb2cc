/*
 * Button widget that only holds serialized sprite references for the info side of a shop item:
 * title, cost, time, info text, grey and red cost backgrounds, available counters and cost icons.
 * It has no behaviour of its own.
 */
using UnityEngine;

using PureGUI;

[AddComponentMenu("PureGUI/Widgets/ShopItemWidget_Info")]
public class ShopItemWidget_Info : PureButton
{
	public static string WidgetName = string.Empty;

	[SerializeField]
	public PureSprite Title;
	
	[SerializeField]
	public PureSprite Cost;

	[SerializeField]
	public PureSprite Time;

	[SerializeField]
	public PureSprite TextInfo;

	[SerializeField]
	public PureSprite CostGrey;

	[SerializeField]
	public PureSprite CostRed;

	[SerializeField]
	public PureSprite AvailableCounterCurrent;

	[SerializeField]
	public PureSprite AvailableCounterMax;

	[SerializeField]
	public PureSprite IconMinerals;

	[SerializeField]
	public PureSprite IconUranium;

	[SerializeField]
	public PureSprite IconGems;
}
