/*
 * A video-ad offer dialog has yes and no buttons and explains the reward range from the configured
 * minimum and maximum. HideButtons and ShowButtons switch between the offer layout and the upper
 * text alone. StartAnimation spawns a clone of a counter animation template that destroys itself
 * once it finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFormShowVideo : UIForm {

	public FxText TitleSprite;
	public FxText UpText;
	public FxText BottomText;

	public UISmoothTextCounter XCounter;

	public FX_Btn YesButton;
    public FX_Btn NoButton;

	public CounterSpriteAnimation AnimationPrefab;
	CounterSpriteAnimation _animationObj;

	public UIAction CloseEvent = new UIAction();
    public UIAction YesEvent = new UIAction();
    public UIAction NoEvent = new UIAction();
	
	/// <summary>
	/// The template is activated only long enough to clone it, so the clone starts active while the
	/// template stays hidden.
	/// </summary>
	public void StartAnimation(int value)
	{
		AnimationPrefab.gameObject.SetActive(true);
		var animationObject = Instantiate(AnimationPrefab.gameObject, AnimationPrefab.gameObject.transform.position, Quaternion.identity) as GameObject;
		
		AnimationPrefab.gameObject.SetActive(false);
		var counter = animationObject.GetComponentInChildren<UISmoothTextCounter>();
		if(counter != null)
		{
			counter.ResetInited();
			counter.CounterValue = 1;
			counter.CounterValue = value;

		}
		
		var animationObjectTransform = animationObject.GetComponent<RectTransform>();
		if(animationObjectTransform != null)
		{
			// The clone keeps its world position and goes under the form's parent, so it is a
			// sibling of the form rather than a child.
			animationObjectTransform.SetParent(transform.parent, true);
		}
		else
		{
			animationObject.transform.parent = transform.parent;
		}
		
		var animation = animationObject.GetComponent<CounterSpriteAnimation>();
		if(animation == null)
		{
			return;
		}
		
		// The clone is not stored in _animationObj, so StopAnimation does not reach it; it is
		// removed only by this finish handler.
		animation.StartAnimation(AnimationFinishHandler);
	}
	
	
	/// <summary>
	/// Destroys the finished clone; a null sender is ignored and the result flag is not used.
	/// </summary>
	static void AnimationFinishHandler(CounterSpriteAnimation sender, bool res)
	{
		if(sender == null)
		{
			return;
		}
		
		Destroy(sender.gameObject);
	}
	
	void StopAnimation()
	{
		if(_animationObj != null)
		{
			_animationObj.StopAnimation();
		}
	}
	protected override void Awake()
	{
		base.Awake();
		NoButton.SetGrayScale(true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		TitleSprite.text = GlobalConstants.FormShowVideoConstants.Title;
		UpText.text = GlobalConstants.FormShowVideoConstants.UpLabelText;
		// The configured minimum fills placeholder {0} and the maximum fills {1}.
		BottomText.text = string.Format(GlobalConstants.FormShowVideoConstants.BottomLabelText, ConfigConstants.video_ads_redmins_min, ConfigConstants.video_ads_redmins_max);
		YesButton.FxTextProp.text = GlobalConstants.FormShowVideoConstants.YesShowVideoText;
		NoButton.FxTextProp.text = GlobalConstants.FormShowVideoConstants.NoShowVideoText;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		StopAnimation();
	}

	public void Close()
	{
		InvokeUIAction(CloseEvent);
	}
    public void YesClicked()
    {
        InvokeUIAction(YesEvent);
    }

    public void NoClicked()
    {
        InvokeUIAction(NoEvent);
    }

	/// <summary>
	/// This shows only the upper text; ShowButtons reverses every one of these four settings.
	/// </summary>
	internal void HideButtons()
	{
		YesButton.gameObject.SetActive(false);
		NoButton.gameObject.SetActive(false);
		BottomText.gameObject.SetActive(false);
		UpText.gameObject.SetActive(true);
	}

	internal void ShowButtons()
	{
		YesButton.gameObject.SetActive(true);
		NoButton.gameObject.SetActive(true);
		BottomText.gameObject.SetActive(true);
		UpText.gameObject.SetActive(false);
	}

}
