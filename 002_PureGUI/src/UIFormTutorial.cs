/*
 * Shows a tutorial dialog with an NPC avatar, a message and up to two buttons, set up from a
 * string-keyed parameter dictionary. ApplyParams reads the values, localizes them unless told not
 * to, copies the dictionary into Params, refreshes the widgets and starts an animation job. The
 * job waits for AfterFormOpened and slides the new text in while a clone of the previous text
 * slides out and fades. It then clones the current text for the next transition. Queued dialogs
 * are shown one by one through DequeueParamsAndApply.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

public class UIFormTutorial : UIForm
{
	public enum AvatarPositions
	{
		left  = 0,
		right = 1
	}

	public const string TitleParamName                = "title";
	public const string MessageParamName              = "description";
	public const string ButtonTextParamName           = "button";
	public const string SecondButtonTextParamName     = "second_button";
	public const string HandlerNameParamName          = "on_button";
	public const string DelayParamName                = "delay";
	public const string HandlerDelayParamName         = "handler_delay";
	public const string ShowCloseButtonParamName      = "close_button";
	public const string DontLocalizeParamName         = "dont_localize";
	public const string ContinueButtonIsActiveParamName = "continue_btn_active";
	public const string DialogAlignmentParamName      = "alignment";
	public const string DontShowImmediatelyParamName  = "dont_show_immediately";
	public const string AvatarParamName               = "avatar";
	public const string AvatarPositionParamName       = "position";
	public const string CutSceneParamName             = "cut_scene";

	/// <summary>
	/// Format for the avatar icon resource: an Avatar of "guide" gives "Tutorial/Icons/ui_guide".
	/// </summary>
	public const string ICONS_PATH = "Tutorial/Icons/ui_{0}";

	public AnimationCurve   positionCurve;
	public AnimationCurve   alphaCurve;
	public UIResourceSprite icon;

	[HideInInspector]
	public int CutScene;
	
	/// <summary>
	/// Static, so the last ApplyParams on any tutorial form sets the side for every instance;
	/// UpdateWidgets compares it with _cashedPosition and rearranges only on a change.
	/// </summary>
	[HideInInspector]
	public static AvatarPositions AvatarPosition;

	[HideInInspector]
	public string Avatar;

	public UIForm.UIAction CloseEvent    = new UIForm.UIAction();
	public UIForm.UIAction OkEvent       = new UIForm.UIAction();
	public UIForm.UIAction SecondEvent   = new UIForm.UIAction();
	public RectTransform   root;

	private string       _title;
	private string       _message;
	private string       _continueButtonText = GlobalConstants.DialogStrings.Ok;
	private string       _secondButtonText   = GlobalConstants.DialogStrings.Ok;

	[HideInInspector]
	public string        handlerName     = string.Empty;
	
	[HideInInspector]
	public int           Delay           = 0;
	[HideInInspector]
	public int           HandlerDelay    = 0;
	

	public Dictionary<string, object> Params = new Dictionary<string, object>();
	private Queue<Dictionary<string, object>> _nextMessageParams = new Queue<Dictionary<string, object>>(); 

	public GameObject    continueButton;
	public GameObject    secondButton;
	public GameObject    closeButton;
	public FxText continueButtonText;
	public FxText secondButtonText;
	public FxText        messageIn;
	public RectTransform messageGroup;
	public RectTransform NPC;
	public LayoutElement messageContainer;
	
	public CallbackStrDict OnOkCallback;
	public Callback        OnSecondButtonCallback;

	private bool _doNotTryToLocalizeTexts;
	[HideInInspector]
	public bool ContinueButtonIsActive = true;
	
	private Alignment _formAlignment;
	
	/// <summary>
	/// Side last laid out by UpdateWidgets; it starts at left, the enum's zero, so a first left
	/// dialog keeps the sibling order the hierarchy already has.
	/// </summary>
	private AvatarPositions _cashedPosition;

	/// <summary>
	/// Normalized anchor for each alignment, used for root's anchors and pivot alike; an alignment
	/// missing here throws KeyNotFoundException in SetFormAlignment.
	/// </summary>
	private Dictionary<Alignment, Vector2> anchors = new Dictionary<Alignment, Vector2>
	{
		{ Alignment.lefttop   , new Vector2(0f, 1f)   },
		{ Alignment.top       , new Vector2(0.5f, 1f) },
		{ Alignment.righttop  , Vector2.one        },
		{ Alignment.right     , new Vector2(1f, 0.5f) },
		{ Alignment.rightbottom, new Vector2(1f, 0f)  },
		{ Alignment.bottom    , new Vector2(0.5f, 0f) },
		{ Alignment.leftbottom, Vector2.zero       },
		{ Alignment.left      , new Vector2(0f, 0.5f) },
		{ Alignment.center    , new Vector2(0.5f, 0.5f) }
	};

	public void SetMessage(string text)
	{
		this._message = text;
		UpdateWidgets();
	}
	
	public void SetAllMessages(string title, string text, string button_text, string second_button_text)
	{
		this._title = title;
		this._message = text;
		UpdateMessage(this._message);
		this._continueButtonText = button_text;
		this._secondButtonText = second_button_text;
		
		UpdateWidgets();
	}
	
	/// <summary>
	/// Shows _message and sets both the layout element and the text rect to the text's preferred
	/// height, so the message area grows with longer text.
	/// </summary>
	private void UpdateMessage(string message)
	{
		messageIn.text        = _message;
		messageContainer.preferredHeight = messageIn.preferredHeight;
		messageIn.rectTransform.sizeDelta = new Vector3(messageIn.rectTransform.sizeDelta.x, messageIn.preferredHeight);
	}

	/// <summary>
	/// Params is cleared first and refilled at the end, so after a completed call it holds exactly
	/// the entries of params_.
	/// </summary>
	public void ApplyParams(Dictionary<string, object> params_)
	{	
		Params.Clear();

		// The position is parsed from its string form; a missing key gives "left", and an
		// unparsable value also ends as left.
		if(!EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(params_, AvatarPositionParamName, AvatarPositions.left.ToString()), out AvatarPosition))
		{
			AvatarPosition = AvatarPositions.left;
		}

		Avatar = DictionaryUtils.GetValueOrDefault(params_, AvatarParamName, string.Empty).ToString().Trim();
		
		// These casts unbox, so cut_scene, dont_localize, close_button and continue_btn_active
		// must be stored as int or bool, or the cast throws InvalidCastException.
		CutScene = (int)DictionaryUtils.GetValueOrDefault(params_, CutSceneParamName, 0);
		
		_doNotTryToLocalizeTexts   = (bool)DictionaryUtils.GetValueOrDefault(params_, DontLocalizeParamName, false);
		
		_title = DictionaryUtils.GetValueOrDefault(params_, TitleParamName, string.Empty).ToString();
		_message = DictionaryUtils.GetValueOrDefault(params_, MessageParamName, string.Empty).ToString();
		// Each text is treated as a localization key: a key that resolves to a non-empty string is
		// replaced by that string unless dont_localize is true, otherwise the raw value is shown.
		string locMessage = L10N.GetLocalizedL10NInfo(_message);
		if (!string.IsNullOrEmpty(locMessage) && _doNotTryToLocalizeTexts == false)
		{
			_message = locMessage;
		}
		
		_continueButtonText = DictionaryUtils.GetValueOrDefault(params_, ButtonTextParamName, string.Empty).ToString();
		string locContinueButtonText = L10N.GetLocalizedL10NInfo(_continueButtonText);
		if (!string.IsNullOrEmpty(locContinueButtonText) && _doNotTryToLocalizeTexts == false)
		{
			_continueButtonText = locContinueButtonText;
		}
		
		ContinueButtonIsActive = (bool)DictionaryUtils.GetValueOrDefault(params_, ContinueButtonIsActiveParamName, true);
		
		_secondButtonText   = DictionaryUtils.GetValueOrDefault(params_, SecondButtonTextParamName, string.Empty).ToString();
		
		// Visibility follows the raw second_button value before localization, so any non-empty
		// value shows the button.
		secondButton.SetActive(!string.IsNullOrEmpty(_secondButtonText));
		string localizedSecondButtonText = L10N.GetLocalizedL10NInfo(_secondButtonText);
		if (!string.IsNullOrEmpty(localizedSecondButtonText) && _doNotTryToLocalizeTexts == false)
		{
			_secondButtonText = localizedSecondButtonText;
		}
		
		closeButton.SetActive((bool) DictionaryUtils.GetValueOrDefault(params_, ShowCloseButtonParamName, false));
		handlerName   = DictionaryUtils.GetValueOrDefault(params_, HandlerNameParamName, string.Empty).ToString();
		// Both delays go through ToString and int.Parse, so a boxed number or a numeric string
		// such as "3" works, while other text throws FormatException.
		Delay         = int.Parse(DictionaryUtils.GetValueOrDefault(params_, DelayParamName, 0).ToString());
		HandlerDelay  = int.Parse(DictionaryUtils.GetValueOrDefault(params_, HandlerDelayParamName, 0).ToString());
		// The value is unboxed to int before the enum cast, so it may be stored as an int or as an
		// Alignment; the default is center.
		_formAlignment = (Alignment) (int)DictionaryUtils.GetValueOrDefault(params_, DialogAlignmentParamName, Alignment.center);
		
		foreach (var donor in params_)
		{
			Params.Add(donor.Key, donor.Value);
		}
		
		UpdateWidgets();
		UpdateDynamicMessage();
	}

	public void UpdateWidgets()
	{
		UpdateMessage(_message);
		continueButtonText.text = _continueButtonText;
		secondButtonText.text   = _secondButtonText;
		
		continueButton.SetActive(ContinueButtonIsActive);
		
		// Siblings are reordered only when the side changes. The old text clone is destroyed
		// because it was laid out for the previous side.
		if(_cashedPosition != AvatarPosition)
		{
			_cashedPosition = AvatarPosition;
			if(AvatarPosition == AvatarPositions.left)
			{
				NPC.SetSiblingIndex(0);
				messageGroup.SetSiblingIndex(1);
				messageIn.alignment = TextAnchor.MiddleLeft;
			}
			else
			{
				NPC.SetSiblingIndex(1);
				messageGroup.SetSiblingIndex(0);
				messageIn.alignment = TextAnchor.MiddleRight;
			}
			DestroyMessageOut();
		}
		
		if(icon != null)
		{
			string uri = string.Format(ICONS_PATH, Avatar);
			icon.Uri = uri;
		}
		
		SetFormAlignment();
	}
	
	private void DestroyMessageOut()
	{
		if(messageOut != null)
		{
			Object.Destroy(messageOut);
			messageOut = null;
		}
	}

	private void SetFormAlignment()
	{
		SetAnchor(anchors[_formAlignment]);
	}
	
	/// <summary>
	/// Anchors and pivot take the same point, which pins the form at that spot of its parent:
	/// righttop (1,1) puts root's top-right corner on the parent's top-right corner.
	/// </summary>
	private void SetAnchor(Vector2 anchor)
	{
		root.anchorMin = anchor;
		root.anchorMax = anchor;
		root.pivot     = anchor;
	}

	/// <summary>
	/// Any running animation is killed first, so only one job moves the texts at a time.
	/// </summary>
	public void UpdateDynamicMessage()
	{
		JobHelper.kill_job(_updateJob);
		_updateJob = new Job(UpdateRoutine(), false);
		_updateJob.jobComplete += UpdateJobComplete;
		_updateJob.start();
	}

	/// <summary>
	/// Regardless of the killed flag, the current text is cloned under root at the same world
	/// position, and the next UpdateDynamicMessage animates this clone out.
	/// </summary>
	private void UpdateJobComplete(bool killed)
	{
		_updateJob.jobComplete -= UpdateJobComplete;

		DestroyMessageOut();
		if(messageIn != null)
		{
			messageOut = Instantiate(messageIn.gameObject, messageIn.transform.position, messageIn.transform.rotation) as GameObject;
			messageOut.transform.SetParent(root, true);
			messageOut.transform.localScale = Vector3.one;
		}
	}
	
	private Job _updateJob;
	
	/// <summary>
	/// The duration is the time of positionCurve's last key, and real time is used, so game time
	/// scaling does not change the speed. A final call at time = duration leaves both texts at
	/// their end pose.
	/// </summary>
	private IEnumerator UpdateRoutine()
	{
		while(!_formOpened)
			yield return null;
		
		float duration = positionCurve[positionCurve.length - 1].time;
		
		float targetTime = Time.realtimeSinceStartup + duration;
		
		float time = 0;
		
		Vector3 messageOutPosition = messageOut != null ? messageOut.transform.position : Vector3.zero;
		
		while(Time.realtimeSinceStartup < targetTime)
		{
			MoveMessages(messageOutPosition, time, duration);
			
			time += Mathf.Clamp(Time.unscaledDeltaTime, 0, duration);
			yield return null;
		}
		
		MoveMessages(messageOutPosition, duration, duration);
	}

	/// <summary>
	/// The incoming text follows positionCurve forward while the clone follows it backward,
	/// downward from its start. The alphas add up to one: at alphaCurve 0.25 the new text shows at
	/// 0.25 and the clone at 0.75. Both objects need a CanvasGroup.
	/// </summary>
	private void MoveMessages(Vector3 messageOutPosition, float time, float duration)
	{
		float posY  = positionCurve.Evaluate(time);
		float posYR = positionCurve.Evaluate(duration - time);
		
		float alpha = alphaCurve.Evaluate(time);
		
		if(messageOut != null)
		{
			messageOut.transform.position = messageOutPosition - new Vector3(0, posYR, 0);
			messageOut.GetComponent<CanvasGroup>().alpha = 1 - alpha;
		}
		
		messageIn.rectTransform.anchoredPosition = new Vector2(0, posY);
		messageIn.GetComponent<CanvasGroup>().alpha = alpha;
	}

	private GameObject messageOut;

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Destroy();
	}

	private bool _formOpened;
	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		_formOpened = true;
		MapView.PlaySound2D("gui", "npc_dialog");
	}
	
	public virtual void EnqueueParams(Dictionary<string, object> params_)
	{
		_nextMessageParams.Enqueue(params_);
	}
	
	public virtual void DequeueParamsAndApply()
	{
		if (_nextMessageParams.Count > 0)
		{
			ApplyParams(_nextMessageParams.Dequeue());
		}
		else
		{
			OnCloseClicked();
		}
	}

	/// <summary>
	/// The empty body replaces the base handling, so UIForm's OnDisable does not run for this form.
	/// </summary>
	protected override void OnDisable()
	{
		
	}
	
	protected void Clear()
	{
		Params.Clear();
		
		_title              = string.Empty;
		_message            = string.Empty;
		_continueButtonText = string.Empty;
		_secondButtonText   = string.Empty;
		
		handlerName         = string.Empty;
		
		Delay           = 0;
		
		_nextMessageParams.Clear();
		
		DestroyMessageOut();
		ClearAvatar();
	}

	private void SetupColliderBasedOnContinueButtonActivity()
	{
	}
	
	#region callbacks

	/// <summary>
	/// Listeners get the form, handlerName and Params, so the on_button value and every other
	/// applied key reach the OK handler.
	/// </summary>
	public void OnOk()
	{
		this.InvokeUIAction(OkEvent, new UIEventArgsWithTwoObj(this, handlerName, Params));
	}

	public void OnSecondButton()
	{
		this.InvokeUIAction(SecondEvent);
	}

	public void OnCloseClicked()
	{
		this.InvokeUIAction(CloseEvent);
	}
	
	#endregion

	private void ClearAvatar()
	{
	}

	private void Destroy()
	{
		JobHelper.kill_job(_updateJob);
	}
}
