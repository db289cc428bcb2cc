/*
 * Error dialog whose title and message come from DialogStrings methods on each enable, with the
 * button labelled Ok. The yes handler runs OnOk when it is assigned, and Show and Hide only toggle
 * the widget.
 */
using PureGUI;
using UnityEngine;

public class FormGameCircleConnectError : PureForm
{
	public PureLORLEBEXLabelWidget MessageTextSprite;
	public PureLORLEBEXLabelWidget TitleTextSprite;
	public PureLORLEBEXLabelWidget yesButtonTextSprite;
	public Callback OnOk;
	
	protected override void OnEnable ()
	{
		base.OnEnable ();
		TitleTextSprite.Text = GlobalConstants.DialogStrings.ConnectToGCTitle();
		MessageTextSprite.Text = GlobalConstants.DialogStrings.ErrorConnectingToGC();
		yesButtonTextSprite.Text = GlobalConstants.DialogStrings.Ok;
	}
	
	public void Show()
	{
		Widget.Active = true;
	}
	
	public void Hide()
	{
		Widget.Active = false;
	}

	private void ButtonYesClicked_PureMessage(object sender)
	{
		if(OnOk != null)
		{
			OnOk();
		}
	}
}
