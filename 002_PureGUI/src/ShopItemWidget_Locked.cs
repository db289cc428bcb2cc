/*
 * The normal shop item button plus a level text string and the sprite that shows it.
 */
using UnityEngine;

using PureGUI;

[AddComponentMenu("PureGUI/Widgets/ShopItemWidget_Locked")]
public class ShopItemWidget_Locked : ShopItemWidget_Normal
{
	public static string WidgetName = string.Empty;

	public string LevelText;

	public PureSprite LevelTextWidget;
}
