/*
 * Scroll-list item with a title sprite reference; its Refresh makes no change to the widget.
 */
using System;
using PureGUI;
using UnityEngine;

[Serializable]
[AddComponentMenu("PureGUI/Widgets/ShopCategoryItemWidget")]
public class ShopCategoryItemWidget : PureScrollItem
{
    public PureSprite TitleWidget;
    public static string WidgetName = string.Empty;

    public override void Refresh (IScrollItemData data)
    {
    }
}
