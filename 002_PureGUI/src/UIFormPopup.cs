/*
 * Runs a one-button popup dialog. InitializePopup fills the title, message, error look, bottom
 * button and close button from PopupParameters. Each property setter pushes its value straight
 * into its widget and keeps a copy for the getter. A close click, a bottom click, or an optional
 * timer that fires after auto_handler_in seconds reports first to the caller's query action and
 * then to the form's own event. The auto-handler job is detached on every re-initialisation and
 * whenever the form is disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIFormPopup : UIForm, UIPopupInterface
{
	public UIAction OnCloseClickedEvent = new UIAction();

	public UIAction OnBottomButtonClickedEvent = new UIAction();

	[HideInInspector]
	public string BottomButtonAction = string.Empty;

	[HideInInspector]
	public string BottomButtonUrl = string.Empty;

	public FX_Btn ButtonClose;

	public FX_Btn ButtonBottom;

	public GameObject Title;

	public Image TitleNormal;

	public Image TitleError;

	public FxFontStyle TitleNormalFontStyle;

	public FxFontStyle TitleErrorFontStyle;

	public FxText TitleTextSprite;

	public FxText MessageTextSprite;

	[HideInInspector]
	public bool BottomButtonDisableBlurscreen;

	private bool _error;

	private string bottomButtonText = string.Empty;

	private string titleText = string.Empty;

	private string messageText = string.Empty;

	private bool bottomButtonVisibility = true;

	private bool closeButtonVisibility = true;

	private bool titleVisibility = true;

	private UIAction _onActionQuery;

	private Job _autoHandlerJob;

	[HideInInspector]
	public string BottomButtonText
	{
		set
		{
			bottomButtonText = value;
			ButtonBottom.FxTextProp.text = bottomButtonText;
		}
		get
		{
			return bottomButtonText;
		}
	}

	public bool Error
	{
		set
		{
			// Shows exactly one of the two title backgrounds and switches the title font to match,
			// so setting false after an error restores the normal look.
			_error = value;
			((Component)TitleNormal).gameObject.SetActive(!_error);
			((Component)TitleError).gameObject.SetActive(_error);
			TitleTextSprite.FxFontStyle = ((!_error) ? TitleNormalFontStyle : TitleErrorFontStyle);
		}
		get
		{
			return _error;
		}
	}

	[HideInInspector]
	public string TitleText
	{
		set
		{
			titleText = value;
			TitleTextSprite.text = titleText;
		}
		get
		{
			return titleText;
		}
	}

	[HideInInspector]
	public string MessageText
	{
		set
		{
			messageText = value;
			MessageTextSprite.text = messageText;
		}
		get
		{
			return messageText;
		}
	}

	public bool BottomButtonVisibility
	{
		set
		{
			bottomButtonVisibility = value;
			((Component)ButtonBottom).gameObject.SetActive(value);
		}
		get
		{
			return bottomButtonVisibility;
		}
	}

	public bool CloseButtonVisibility
	{
		set
		{
			closeButtonVisibility = value;
			((Component)ButtonClose).gameObject.SetActive(value);
		}
		get
		{
			return closeButtonVisibility;
		}
	}

	public bool TitleVisibility
	{
		set
		{
			titleVisibility = value;
			Title.SetActive(value);
		}
		get
		{
			return titleVisibility;
		}
	}

	public void InitializePopup(PopupParameters param, UIAction onActionQuery = null)
	{
		// Runs first so that a pending auto-handler and button data from an earlier popup cannot
		// carry over into this one.
		ResetParams();
		_onActionQuery = onActionQuery;
		TitleVisibility = true;
		// When localized is set, the raw strings are shown as given; otherwise GetTitle,
		// GetButtonText and GetDescription supply the text.
		TitleText = ((!param.localized) ? param.GetTitle() : param.title);
		Error = param.error;
		UpdateMessageText(param);
		// Only the first entry of buttons is used. With a null or empty array the bottom button is
		// hidden, and its action and url stay empty from ResetParams.
		if (param.buttons != null && param.buttons.Length > 0)
		{
			PopupButton popupButton = param.buttons[0];
			BottomButtonAction = popupButton.action;
			BottomButtonText = ((!param.localized) ? popupButton.GetButtonText() : popupButton.text);
			BottomButtonUrl = popupButton.url;
			BottomButtonDisableBlurscreen = popupButton.disable_blurscreen;
			BottomButtonVisibility = true;
		}
		else
		{
			BottomButtonVisibility = false;
		}
		CloseButtonVisibility = !param.no_close;
		if (param.auto_handler_in > 0)
		{
			BeginAutoHandlerJob(param.auto_handler_in);
		}
	}

	public void UpdateMessageText(PopupParameters param)
	{
		MessageText = ((!param.localized) ? param.GetDescription() : param.description);
	}

	public bool PopupIsActive()
	{
		return base.isActiveAndEnabled;
	}

	public bool IgnoreBackButton()
	{
		// True when the bottom button carries an action, when App has no instance, or when the app
		// is outside the Builder state. So the back button is handled only for an action-less
		// popup while building.
		return !string.IsNullOrEmpty(BottomButtonAction) || !App.isInstantinated || App.get.AppState != AppState.Builder;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Detaching here keeps a hidden popup from reporting an automatic click later.
		ReleaseAutoHandlerJob();
	}

	private void InvokePopupExternalAction()
	{
		if (_onActionQuery != null)
		{
			InvokeUIAction(_onActionQuery, new UIEventArgsWithObjects(this, BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen));
		}
	}

	public void CloseClicked()
	{
		InvokePopupExternalAction();
		// The query action still gets the bottom button's action and url, while
		// OnCloseClickedEvent gets empty values and false.
		InvokeUIAction(OnCloseClickedEvent, new UIEventArgsWithObjects(this, string.Empty, string.Empty, false));
	}

	public void BottomButtonClicked()
	{
		InvokePopupExternalAction();
		InvokeUIAction(OnBottomButtonClickedEvent, new UIEventArgsWithObjects(this, BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen));
	}

	private void ReleaseAutoHandlerJob()
	{
		if (_autoHandlerJob != null)
		{
			// This only unsubscribes and does not stop the job, so a routine still counting down
			// finishes without reaching AutoHandlerJobComplete.
			_autoHandlerJob.jobComplete -= AutoHandlerJobComplete;
		}
		_autoHandlerJob = null;
	}

	private void AutoHandlerJobComplete(bool complete)
	{
		// Acts like BottomButtonClicked after detaching; the complete flag is not checked.
		ReleaseAutoHandlerJob();
		InvokePopupExternalAction();
		InvokeUIAction(OnBottomButtonClickedEvent, new UIEventArgsWithObjects(this, BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen));
	}

	private void ResetParams()
	{
		ReleaseAutoHandlerJob();
		_onActionQuery = null;
		BottomButtonAction = string.Empty;
		BottomButtonUrl = string.Empty;
		BottomButtonDisableBlurscreen = false;
		Error = false;
	}

	private void BeginAutoHandlerJob(int delay)
	{
		ReleaseAutoHandlerJob();
		// The job is created with false and started only after the handler is attached, so its
		// completion cannot be missed.
		_autoHandlerJob = new Job(AutoHandlerRoutine(delay), false);
		_autoHandlerJob.jobComplete += AutoHandlerJobComplete;
		_autoHandlerJob.start();
	}

	private IEnumerator AutoHandlerRoutine(int delay)
	{
		// Uses real time, so Time.timeScale does not stretch the delay. With delay 5 at realtime
		// 100, the routine yields every frame until 105.
		float clickAt = Time.realtimeSinceStartup + (float)delay;
		while (Time.realtimeSinceStartup < clickAt)
		{
			yield return null;
		}
	}
}
