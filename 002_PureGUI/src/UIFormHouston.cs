/*
 * Shows errors one at a time in a dialog, or a default problem message with a visible report
 * button. InitErrors consumes the list from the front. Each press of the refresh button shows the
 * next error that is not ignored; once none remain, it raises CloseEvent. UpdateStrings stores the
 * texts and UpdateWidgets copies them onto the labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FX_Btn = UnityEngine.UI.FX_Btn;
using static SyncData;

public class UIFormHouston : UIForm
{
	public UIForm.UIAction ReportEvent = new UIForm.UIAction();
	public UIForm.UIAction CloseEvent = new UIForm.UIAction();

	public FxText MessageTextSprite;
	public FxText TitleTextSprite;
	
	public FX_Btn ReportButton;
	public FX_Btn RefreshButton;

	[HideInInspector]
	public string MessageText = string.Empty;
	
	[HideInInspector]
	public string MessageTitle = string.Empty;
	
	[HideInInspector]
	public string RefreshButtonText = string.Empty;

	[HideInInspector]
	public string ReportButtonText = string.Empty;

	private List<SystemResponse.Errors> _errors;

	public void InitErrors(List<SystemResponse.Errors> errors)
	{
		// The list is kept by reference, and dequeuing removes entries from the same list the
		// caller passed in.
		_errors = errors;

		DequeueNextError();
	}

	public void InitDefaultError() 
	{
		// With no queue, the next refresh press raises CloseEvent directly.
		_errors = null;
		UpdateStrings (GlobalConstants.FormProblemReportRefreshConstants.Title
		              ,GlobalConstants.FormProblemReportRefreshConstants.Message
		              ,GlobalConstants.DialogStrings.Ok
		              ,GlobalConstants.FormProblemReportRefreshConstants.ReportButtonText
		               ,false
		               );
		UpdateWidgets ();
	}

	void UpdateStrings(string title,string message, string reportButton,string refreshButton,bool hideReportButton)
	{
		MessageTitle = title;
		MessageText = message;
		RefreshButtonText = reportButton;
		ReportButtonText = refreshButton;
		ReportButton.gameObject.SetActive (!hideReportButton);
	}

	void DequeueNextError()
	{
		// An empty or null queue closes the dialog, so InitErrors with no errors closes it at
		// once.
		if (_errors == null || _errors.Count == 0) 
		{
			ButtonRefreshClicked();
			return;
		}
		
		SystemResponse.Errors error = _errors [0];
		_errors.RemoveAt (0);
		
		if (error.ignore) 
		{
			// Ignored errors are skipped by moving straight on to the next entry.
			DequeueNextError ();
			return;
		}

		string msg = L10N.GetLocalizedL10NInfo(error.message_code);
		// Falls back to the default message when the code has no localized text.
		if( string.IsNullOrEmpty(msg) )
			msg = GlobalConstants.FormProblemReportRefreshConstants.Message;

		// Shows Next while more errors are queued and Ok for the last one; the report button stays
		// hidden for queued errors.
		UpdateStrings (
			GlobalConstants.FormProblemReportRefreshConstants.Title,
			msg,
			_errors.Count > 0 ? GlobalConstants.DialogStrings.Next : GlobalConstants.DialogStrings.Ok,
			GlobalConstants.FormProblemReportRefreshConstants.ReportButtonText,
			true);

		UpdateWidgets ();
	}

	public void UpdateWidgets()
	{
		TitleTextSprite.text = MessageTitle;
		MessageTextSprite.text = MessageText;
		RefreshButton.FxTextProp.text = RefreshButtonText;
		ReportButton.FxTextProp.text = ReportButtonText;
	}

	public void ButtonReportClicked()
	{
		InvokeUIAction(ReportEvent);
	}

	public void ButtonRefreshClicked()
	{
		// Closes once the queue is exhausted; otherwise it shows the next error.
		if (_errors == null || _errors.Count == 0) 
		{
			InvokeUIAction(CloseEvent);
		} 
		else
		{
			DequeueNextError();
		}
	}
}
