using UnityEngine;
using PureGUI;

/// <summary>
/// The helpers the PureGUI forms call.
/// </summary>
public partial class FormUtility
{
    public static T FindParentWidgetItem<T>(PureWidget widget) where T : PureWidget
    {
        return widget.FindParentWidgetItem<T>();
    }

    /// <summary>
    /// The camera of the scene object named formName, or null.
    /// </summary>
    public static Camera FindCameraMainForm(string formName)
    {
        GameObject form = GameObject.Find(formName);
        return form == null ? null : form.GetComponentInChildren<Camera>();
    }

    /// <summary>
    /// Centres the icon and the text as one row on xOffset, iconFromTextOffset apart, the icon
    /// before the text unless iconFromRight.
    /// </summary>
    public static void SetPositionForTextWithIcon(PureWidget icon, PureLORLEBEXLabelWidget text, float iconFromTextOffset, float xOffset, bool iconFromRight = false)
    {
        float textWidth = text.GetTextWidth();
        float iconWidth = icon.Transform.Width;
        float left = xOffset - (iconWidth + iconFromTextOffset + textWidth) * 0.5f;
        if (iconFromRight)
        {
            text.Transform.X = left + textWidth * 0.5f;
            icon.Transform.X = left + textWidth + iconFromTextOffset + iconWidth * 0.5f;
        }
        else
        {
            icon.Transform.X = left + iconWidth * 0.5f;
            text.Transform.X = left + iconWidth + iconFromTextOffset + textWidth * 0.5f;
        }
        icon.Transform.UpdateTransform();
        text.Transform.UpdateTransform();
    }

    public static void ControlFormatedDigitsText(PureLORLEBEXLabelWidget ps, string val, bool toDigitNumber)
    {
        if (ps == null || string.IsNullOrEmpty(val))
            return;

        ps.Text = !toDigitNumber ? val : val.ToDigitNumber();
    }

    public static void ControlButtonGrayscale(PureWidget target, PureLORLEBEXLabelWidget targetText, exSpriteFontStyle textStyle, bool gray)
    {
        if (target != null)
            target.SetGrayscalesValueForStates(gray);

        if (targetText != null)
            targetText.FontStyle = textStyle;
    }
}
