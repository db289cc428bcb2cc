/*
 * Shows a dialog whose title, message and button text UpdateWidgets copies from string fields into
 * labels. The button message invokes ClickedCallback if one is set, and closing only deactivates
 * the form's widget.
 */
using PureGUI;
using UnityEngine;

public class FormRestartApp : PureForm
{

    public Callback ClickedCallback;

    public PureLORLEBEXLabelWidget TitleSprite;

    public PureLORLEBEXLabelWidget MessageSprite;

    public PureLORLEBEXLabelWidget ButtonTextSprite;

    [HideInInspector]
    public string Title = string.Empty;

    [HideInInspector]
    public string Message = string.Empty;

    [HideInInspector]
    public string ButtonText = string.Empty;

    public override void UpdateWidgets()
    {
        TitleSprite.Text = Title;
        MessageSprite.Text = Message;
        ButtonTextSprite.Text = ButtonText;
    }

    private void Clicked_PureMessage(object sender)
    {
        if (ClickedCallback != null)
        {
            ClickedCallback();
        }
    }

    public void Close_PureMessage(object sender)
    {
        CloseForm();
    }

    /// <summary>
    /// Only hides the widget by setting Widget.Active to false; ClickedCallback is not invoked.
    /// </summary>
    public void CloseForm()
    {
        Widget.Active = false;
    }
}
