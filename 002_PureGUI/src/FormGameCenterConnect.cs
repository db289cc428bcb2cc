/*
 * Dialog whose labels are refreshed from the NotLoggedToGC dialog strings on every enable. The
 * close handler hides the form, and the apply handler runs onOpenGC when it is assigned.
 */
using PureGUI;
using UnityEngine;

public class FormGameCenterConnect : PureForm
{
	public PureLORLEBEXLabelWidget messageTextSprite;
	public PureLORLEBEXLabelWidget titleTextSprite;
	public PureLORLEBEXLabelWidget openGCText;
	
	public Callback onOpenGC;

	private void Close_PureMessage(object sender)
	{
		Hide();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		titleTextSprite.Text = GlobalConstants.DialogStrings.NotLoggedToGCTitle;
		messageTextSprite.Text = GlobalConstants.DialogStrings.NotLoggedToGCMessage;
		openGCText.Text = GlobalConstants.DialogStrings.NotLoggedToGCButtonText;
	}
	
	public void Apply_PureMessage(object sender)
	{
		if(onOpenGC != null)
		{
			onOpenGC();
		}
	}

	public void Hide()
	{
		Widget.Active = false;
	}

	public void Show()
	{
		Widget.Active = true;
	}
}
