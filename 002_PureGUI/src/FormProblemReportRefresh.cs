/*
 * Shows a dialog that steps through a queue of server errors one at a time, or a single default
 * error. Non-ignored errors show a localized message with only the refresh button. The default
 * error also shows the report button. The refresh button advances to the next error or hides the
 * form once the queue is empty. The report button restarts the app and opens a support email.
 */
using System.Collections.Generic;
using PureGUI;
using static SyncData;
using UnityEngine;

public class FormProblemReportRefresh : PureForm
{
	public PureLORLEBEXLabelWidget MessageTextSprite;
	public PureLORLEBEXLabelWidget TitleTextSprite;
	public PureLORLEBEXLabelWidget ReportButtonTextSprite;
	public PureLORLEBEXLabelWidget RefreshButtonTextSprite;
    public PureButton ReportButton;
    public PureButton RefreshButton;
    public int        OnlyButtonX;
    public int        RightButtonX;
	
	[HideInInspector]
	public string MessageText = string.Empty;
	[HideInInspector]
	public string MessageTitle = string.Empty;
	[HideInInspector]
	public string RefreshButtonText = string.Empty;
	[HideInInspector]
	public string ReportButtonText = string.Empty;
	
	public CallbackForm OkCallback;	
	
    List<SystemResponse.Errors> _errors;

	public void InitErrors( List<SystemResponse.Errors> errors )
	{
	    // Keeps the caller's list itself and removes entries from it as errors are shown.
	    _errors = errors;
        DequeueNextError();
	}

    public void InitDefaultError()
    {
        _errors = null;
        // The default error keeps the report button visible, so the refresh button sits at
        // `RightButtonX`.
        UpdateStrings(GlobalConstants.FormProblemReportRefreshConstants.Title, GlobalConstants.FormProblemReportRefreshConstants.Message, GlobalConstants.DialogStrings.Ok, GlobalConstants.FormProblemReportRefreshConstants.ReportButtonText, false);
        UpdateWidgets();
    }

    void UpdateStrings(string title, string message, string reportButton, string refreshButton, bool hideReportButton)
    {
        MessageTitle = title;
        MessageText = message;
        // The third argument becomes the refresh button's label and the fourth the report button's
        // label.
        RefreshButtonText = reportButton;
        ReportButtonText = refreshButton;
        
        ReportButton.Active = !hideReportButton;
        // A lone refresh button moves to `OnlyButtonX`; alongside the report button it moves to
        // `RightButtonX`.
        if ( hideReportButton ) RefreshButton.Transform.X = OnlyButtonX;
        else RefreshButton.Transform.X = RightButtonX;
        
        RefreshButton.Transform.UpdateTransform();
    }
    
    void DequeueNextError()
    {
        // An empty or null queue hides the form through the refresh handler.
        if (_errors == null || _errors.Count == 0)
        {
            ButtonRefreshClicked_PureMessage(this);
            return;
        }
        
        var error = _errors[0];
        _errors.RemoveAt(0);
        // Ignored errors are dropped and the next one is tried recursively. For example, with
        // [ignored, shown], the second error is displayed with "Ok", because nothing remains after
        // it.
        if ( error.ignore )
        {
            DequeueNextError();
            return;
        }
        
        var message = L10N.GetLocalizedL10NInfo(error.message_code);
        // Falls back to the generic message when the code has no localized text.
        if (string.IsNullOrEmpty(message)) message = GlobalConstants.FormProblemReportRefreshConstants.Message;

        // The refresh button reads "Next" while more errors remain, otherwise "Ok".
        UpdateStrings(GlobalConstants.FormProblemReportRefreshConstants.Title, message, _errors.Count > 0 ? GlobalConstants.DialogStrings.Next : GlobalConstants.DialogStrings.Ok, GlobalConstants.FormProblemReportRefreshConstants.ReportButtonText, true);
        UpdateWidgets();
    }

	public override void UpdateWidgets() {
		TitleTextSprite.Text = MessageTitle;
		MessageTextSprite.Text = MessageText;
        RefreshButtonTextSprite.Text = RefreshButtonText;
        ReportButtonTextSprite.Text = ReportButtonText;
    }
    
    private void ButtonReportClicked_PureMessage (object sender) {
		Widget.Active = false;
        // The form is hidden, then the app restart is requested before the support email is
        // composed.
        MonoSingleton<App>.Instance.RestartApp();
        MonoSingleton<EmailManager>.Instance.composeZenDeskSupportEmail();
	}
	
	private void ButtonRefreshClicked_PureMessage(object sender) {
        if (_errors == null || _errors.Count == 0)
        {
            Widget.Active = false;
        }
        else
        {
            DequeueNextError();
        }
	}
}
