/*
 * Shows a yes/no confirmation with a title and message. `SetMessage` stores the texts and a
 * parameter that `YesCallback` receives on a yes click, and `NoCallback` runs on a no click.
 */
using PureGUI;
using UnityEngine;

public class FormQuit : PureForm
{
	public PureLORLEBEXLabelWidget MessageTextSprite;
	public PureLORLEBEXLabelWidget TitleTextSprite;
	public PureLORLEBEXLabelWidget ButtonYesTextSprite;
	public PureLORLEBEXLabelWidget ButtonNoTextSprite;
	[HideInInspector]
	public string MessageText = string.Empty;
	[HideInInspector]
	public string MessageTitle = string.Empty;
	
	[HideInInspector]
	public object YesCallbackParam = null;
	public CallbackObject YesCallback;
	public Callback NoCallback;

	#region View control

	protected override void OnEnable() {
		base.OnEnable();

        // Button labels are refreshed on each enable, while the title and message change only
        // through `SetMessage` or `UpdateWidgets`.
        ButtonYesTextSprite.Text = GlobalConstants.DialogStrings.Yes;
        ButtonNoTextSprite.Text = GlobalConstants.DialogStrings.No;
	}

	public override void UpdateWidgets() {
		TitleTextSprite.Text = MessageTitle;
		MessageTextSprite.Text = MessageText;
	}

	#endregion
	
	#region Public methods
	public void SetMessage(string title, string message, object yesCallbackParam)
	{
		MessageTitle = title;
		MessageText = message;
		YesCallbackParam = yesCallbackParam;
		UpdateWidgets();
	}

	#endregion
	
	private void ButtonYesClicked_PureMessage (object sender) {
		// The click does nothing more when no callback is set, and the form is not hidden here.
		if ( YesCallback != null )
			YesCallback(YesCallbackParam);
	}
	
	private void ButtonNoClicked_PureMessage (object sender) {
		if ( NoCallback != null ) {
			NoCallback();
		}
	}
}
