using System;
using UnityEngine;
using PureGUI;

/// <summary>
/// A cost shown as a value beside the icon of its resource or crystal type. The icons are child
/// widgets named after the types (as GetCostTypeValue names them); only the cost's one is shown.
/// </summary>
public class IconValueCostCounter : PureWidget
{
    public PureLORLEBEXLabelWidget ValueCounter;
    public float Spacing = 4f;

    public PureWidget ActiveIcon { get; private set; }

    public void Setup(Cost cost, exSpriteFontStyle fontStyle = null, float iconScale = 1f)
    {
        Setup(TextAnchor.MiddleCenter, cost, iconScale, fontStyle, true);
    }

    public void Setup(TextAnchor anchor, Cost cost, exSpriteFontStyle fontStyle, float iconScale = 1f, bool iconFromRight = true)
    {
        Setup(anchor, cost, iconScale, fontStyle, iconFromRight);
    }

    /// <summary>
    /// The value and icon are laid out in a row from the left edge, to the right edge or around the
    /// centre as the anchor says, the icon after the value when iconFromRight.
    /// </summary>
    public void Setup(TextAnchor anchor, Cost cost, float iconScale = 1f, exSpriteFontStyle fontStyle = null, bool iconFromRight = true)
    {
        Clear();
        if (fontStyle != null)
        {
            SetFontStyle(fontStyle);
        }
        ValueCounter.Text = PureTextHelper.ToDigitNumber(cost.Value);

        Enum type = cost.GetCostTypeValue();
        ActiveIcon = type == null ? null : PureTransformHelper.FindWidgetByName(Transform, type.ToString());
        float iconWidth = 0f;
        if (ActiveIcon != null)
        {
            ActiveIcon.Active = true;
            ActiveIcon.transform.localScale = new Vector3(iconScale, iconScale, 1f);
            iconWidth = ActiveIcon.Transform.Width * iconScale + Spacing;
        }

        float textWidth = ValueCounter.GetTextWidth();
        float rowWidth = textWidth + iconWidth;
        float left;
        switch (anchor)
        {
            case TextAnchor.UpperLeft:
            case TextAnchor.MiddleLeft:
            case TextAnchor.LowerLeft:
                left = -Transform.Width * 0.5f;
                break;
            case TextAnchor.UpperRight:
            case TextAnchor.MiddleRight:
            case TextAnchor.LowerRight:
                left = Transform.Width * 0.5f - rowWidth;
                break;
            default:
                left = -rowWidth * 0.5f;
                break;
        }

        float textLeft = iconFromRight ? left : left + iconWidth;
        ValueCounter.Transform.X = textLeft + textWidth * 0.5f;
        ValueCounter.Transform.UpdateTransform();
        if (ActiveIcon != null)
        {
            float iconLeft = iconFromRight ? left + textWidth + Spacing : left;
            ActiveIcon.Transform.X = iconLeft + (iconWidth - Spacing) * 0.5f;
            ActiveIcon.Transform.UpdateTransform();
        }
    }

    public void Clear()
    {
        if (ValueCounter != null)
        {
            ValueCounter.Text = string.Empty;
        }
        if (ActiveIcon != null)
        {
            ActiveIcon.Active = false;
            ActiveIcon = null;
        }
    }

    public void Show()
    {
        Active = true;
    }

    public void Hide()
    {
        Active = false;
    }

    public void SetFontStyle(exSpriteFontStyle style)
    {
        ValueCounter.FontStyle = style;
    }

    public void SetGrayScale(bool gray)
    {
        if (ActiveIcon != null)
        {
            ActiveIcon.SetGrayscalesValueForStates(gray);
        }
        ValueCounter.SetGrayscalesValueForStates(gray);
    }

    public float GetHeight()
    {
        float iconHeight = ActiveIcon == null ? 0f : ActiveIcon.Transform.Height * ActiveIcon.transform.localScale.y;
        return Mathf.Max(ValueCounter.GetTextHeight(), iconHeight);
    }
}
