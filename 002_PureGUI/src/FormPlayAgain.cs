/*
 * Shows the buttons at the end of a replay (play again, share and return home) and passes their
 * clicks to the callback fields. The share and home buttons are turned on when the form is enabled
 * and off when it is disabled. The text group set by SetCheckerText is visible only while the FPS
 * counter is enabled.
 */
using UnityEngine;
using PureGUI;

public class FormPlayAgain : PureForm {
	public PureGUI.PureButton ShareReplayButton;
	public PureGUI.PureButton ReturnHomeButton;
	
	public PureGUI.PureLORLEBEXLabelWidget ShareReplayButtonTextSprite;
	
	public Callback ReplayCallback;
	public Callback ReturnHomeCallback;
	public Callback ShareCallback;
	
	public PureGUI.PureLORLEBEXLabelWidget PlayAgainButtonTextSprite;
	public PureGUI.PureLORLEBEXLabelWidget ReturnHomeButtonTextSprite;

	public PureGUI.PureWidget CheckerGroup;
	public PureGUI.PureLORLEBEXLabelWidget CheckerText;

	protected override void OnEnable () {
		base.OnEnable();

		ShareReplayButtonTextSprite.Text = GlobalConstants.DialogStrings.ShareReplay;
		ReturnHomeButtonTextSprite.Text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;
		PlayAgainButtonTextSprite.Text = GlobalConstants.FormPlayingReplayConstants.PlayAgainButtonText;

		CheckerGroup.Active = FpsCounter.FPSEnabled;
		ActivateButtons(true);
	}

	public void SetCheckerText(string text) {
		CheckerText.TextWithColor = text;
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable();
		// Turning the buttons off on disable means each OnEnable starts from the same state.
		ActivateButtons(false);
	}
	
	void ActivateButtons(bool value)
	{
		ShareReplayButton.Active = value;
		ReturnHomeButton.Active = value;
	}
	
	/// <summary>
	/// All three handlers do nothing when their callback field is null.
	/// </summary>
	private void ReplayButtonClicked_PureMessage(System.Object sender)
	{
		if ( ReplayCallback != null )
			ReplayCallback();
	}
	
	private void ReturnHomeButtonClicked_PureMessage(System.Object sender)
	{
		if ( ReturnHomeCallback != null )
			ReturnHomeCallback();
	}
	
	private void Share_PureMessage(System.Object sender)
	{
		if ( ShareCallback != null )
			ShareCallback();
	}
}
