/*
 * A scroll-list item that fills two text sprites from its data and replaces its icon placeholder
 * with a copy of the data's icon.
 */
using UnityEngine;
using PureGUI;

public class TestScrollItem : PureScrollItem {
    public PureSprite Icon;
    public PureSprite TextA;
    public PureSprite TextB;

    public static string WidgetName = string.Empty;

    /// <summary>
    /// Data of another type leaves both texts and the icon unchanged.
    /// </summary>
    public override void Refresh(IScrollItemData data) {
        TestScrollItemData itemData = data as TestScrollItemData;
        if (itemData != null) {
            TextA.Text = itemData.TextA;
            TextB.Text = itemData.TextB;
        }
        if (Icon != null && itemData != null) {
            // The new icon is placed exactly where the old one was, with the same position, size
            // and parent, and is updated before the old one is destroyed.
            PureSprite icon = Instantiate(itemData.Icon) as PureSprite;
            icon.Transform.X = Icon.Transform.X;
            icon.Transform.Y = Icon.Transform.Y;
            icon.Transform.Width = Icon.Transform.Width;
            icon.Transform.Height = Icon.Transform.Height;
            icon.Transform.Parent = Icon.Transform.Parent;
            icon.Transform.UpdateTransform();
            Destroy(Icon.gameObject);
            // The field then points at the replacement, so the next Refresh copies the layout from
            // it and destroys it in turn.
            Icon = icon;
        }
    }
}
