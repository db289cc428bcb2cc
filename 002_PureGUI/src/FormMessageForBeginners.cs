/*
 * Shows a plain dialog with a title, a message and one button. SetupForm stores the texts,
 * UpdateWidgets copies them into the three labels, and OK and close are forwarded to callbacks
 * that take no argument.
 */
using UnityEngine;
using PureGUI;

public class FormMessageForBeginners : PureForm
{
    [HideInInspector]
    public string Title = string.Empty;
    [HideInInspector]
    public string Message = string.Empty;
    [HideInInspector]
    public string ButtonText = string.Empty;

    public PureLORLEBEXLabelWidget TitleSprite;
    public PureLORLEBEXLabelWidget MessageSprite;
    public PureLORLEBEXLabelWidget ButtonTextSprite;

    public Callback OnOk = null;
    public Callback OnClose = null;

    public override void UpdateWidgets()
    {
        TitleSprite		.Text = Title;
        MessageSprite	.Text = Message;
        ButtonTextSprite.Text = ButtonText;
    }

    public void SetupForm(string title, string message, string button)
    {
        Title			= title;
        Message			= message;
        MessageSprite	.Text = Message;
        ButtonText		= button;

        this.UpdateWidgets();
    }

    /// <summary>
    /// Calls OnClose, or OnOk below, only when it is assigned; the sender is ignored.
    /// </summary>
    void Close_PureMessage(object sender)
    {
        if (OnClose != null)
        {
            OnClose();
        }
    }

    void Ok_PureMessage(object sender)
    {
        if (OnOk != null)
        {
            OnOk();
        }
    }
}
