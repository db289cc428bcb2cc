/*
 * A yes/no dialog. SetMessage stores a title, a message and a parameter, then UpdateWidgets copies
 * the title and message into their labels. The yes handler passes the stored parameter to
 * YesCallback and the no handler calls NoCallback; each skips a null callback. Show reactivates
 * both buttons, because HideButtons deactivates them and Hide deactivates only the form's own
 * widget.
 */
using PureGUI;
using UnityEngine;

public class FormFbPermissions : PureForm
{
    public PureLORLEBEXLabelWidget MessageTextSprite;
    public PureLORLEBEXLabelWidget TitleTextSprite;
    [HideInInspector]
    public string MessageText = string.Empty;
    [HideInInspector]
    public string MessageTitle = string.Empty;
    [HideInInspector]
    public object YesCallbackParam;
    public PureLORLEBEXLabelWidget yesButtonTextSprite;
    public PureLORLEBEXLabelWidget noButtonTextSprite;
    public PureButton yesButton;
    public PureButton noButton;
    public CallbackObject YesCallback;
    public Callback NoCallback;
 
    public FormFbPermissions()
    {
    }

    public override void UpdateWidgets()
    {
        TitleTextSprite.Text = MessageTitle;
        MessageTextSprite.Text = MessageText;
    }

    public void SetMessage(string title, string message, object yesCallbackParam)
    {
        MessageTitle = title;
        MessageText = message;
        YesCallbackParam = yesCallbackParam;

        // The fields alone do not change the display, so the labels are refreshed immediately.
        UpdateWidgets();
    }

    public void HideButtons()
    {
        yesButton.Widget.Active = false;
        noButton.Widget.Active = false;
    }

    public void ShowButtons()
    {
        yesButton.Widget.Active = true;
        noButton.Widget.Active = true;
    }

    public void SetButtons(string yesButtonText, string noButtonText)
    {
        yesButtonTextSprite.Text = yesButtonText;
        noButtonTextSprite.Text = noButtonText;
    }

    public void Show()
    {
        // Showing the form always brings back both buttons, even after HideButtons.
        Widget.Active = true;
        ShowButtons();
    }

    public void Hide()
    {
        Widget.Active = false;
    }

    private void ButtonYesClicked_PureMessage(object sender)
    {
        if (YesCallback != null) YesCallback.Invoke(YesCallbackParam);
    }
 
    private void ButtonNoClicked_PureMessage(object sender)
    {
        if (NoCallback != null) NoCallback.Invoke();
    }
}
