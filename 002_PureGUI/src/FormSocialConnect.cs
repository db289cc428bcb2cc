/*
 * Generic yes/no dialog. Callers store a title, a message and a payload with SetMessage, label the
 * buttons with SetButtons, then call Show. The yes handler hands the stored payload to
 * YesCallback, and the no handler runs NoCallback, each skipped when unassigned. The buttons and
 * the icon can be hidden apart from the form itself.
 */
using System;
using PureGUI;
using UnityEngine;

public class FormSocialConnect : PureForm
{
    [HideInInspector]
    public string MessageText = string.Empty;
	[HideInInspector]
    public string MessageTitle = string.Empty;
	
	[HideInInspector]
	public System.Object YesCallbackParam = null;
	
	public PureLORLEBEXLabelWidget MessageTextSprite;
	public PureLORLEBEXLabelWidget TitleTextSprite;
	public PureLORLEBEXLabelWidget yesButtonTextSprite;
	public PureLORLEBEXLabelWidget noButtonTextSprite;
	public PureButton yesButton;
	public PureButton noButton;
	public PureSprite icon;
    
    public CallbackObject YesCallback;
    public Callback NoCallback;

	/// <summary>
	/// Copies only the stored title and message into their labels; SetButtons sets the button
	/// labels.
	/// </summary>
	public override void UpdateWidgets ()
	{
		TitleTextSprite.Text = MessageTitle;
		MessageTextSprite.Text = MessageText;
	}
	
	/// <summary>
	/// Refreshes the labels right away, so a form that is already shown displays the new text at
	/// once.
	/// </summary>
	public void SetMessage(string title, string message, System.Object yesCallbackParam)
	{
		MessageTitle = title;
		MessageText = message;
		
		YesCallbackParam = yesCallbackParam;
		
        UpdateWidgets();
	}

	public void HideButtons()
	{
		yesButton.Widget.Active = false;
		noButton.Widget.Active = false;
	}

	public void HideIcon()
	{
		icon.Active = false;
	}

	public void ShowIcon()
	{
		icon.Active = true;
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

	/// <summary>
	/// Re-enables both buttons, so a HideButtons call made earlier does not carry over to the next
	/// Show.
	/// </summary>
	public void Show()
	{
        Widget.Active = true;
		ShowButtons();
	}

	public void Hide()
	{
        Widget.Active = false;
	}

	/// <summary>
	/// Passes YesCallbackParam, which stays null unless SetMessage was given a value.
	/// </summary>
	private void ButtonYesClicked_PureMessage(object sender)
	{
		if(YesCallback != null)
		{
			YesCallback(YesCallbackParam);
		}
	}

	private void ButtonNoClicked_PureMessage(object sender)
	{
		if(NoCallback != null)
		{
			NoCallback();
		}
	}
}
