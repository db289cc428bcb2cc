/*
 * Shows a loading screen with a progress bar that eases toward milestone percentages set by
 * loading states, plus a loading message, a help text and one random hint. The state table and
 * hint are built lazily by `Init`, either through `States` or on the first `Update` after each
 * enable. Disabling clears the hint and the init flag, so the next enable picks the locale and
 * hint again. While enabled, the app camera is disabled and snapshot animations are blocked.
 */
using System;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;
using Random = UnityEngine.Random;

public class FormPreloader : PureForm
{
	private const float               _progressBarMarginOffset                                               = 70f;
	private const float PERCENT     = 0.01f;
	private const int HUNDRED     = 100;
	private const float MIN_LERP_SPEED     = 0.1f;
	/// <summary>
	/// Maps each loading state to its localized message and its target percent.
	/// </summary>
	private Dictionary<PreloaderState,KeyValuePair<string,int>> _states;

    public float      ProgressHintsGap                                                                       = 5.0f;
    public PureWidget HintsGroup;
    public PureSprite ProgressBorder;
	public PureSprite Progress;
	public PureLORLEBEXLabelWidget LoadingText;
    public PureLORLEBEXLabelWidget HintsText;
	public PureLORLEBEXLabelWidget HelpText;
    public PureSprite         HintsBack;
    public PureWidget         ProgressElementsContainer;

    float realWidth                                                                                         = 0f;
	float value;
	float targetValue;

    public float HintsBackWidthOversize;
    public float HintsBackHeightOversize;

    bool _inited                                                                                   = false;
	
	public float progressSpeed                                                                              = MIN_LERP_SPEED;
	
	public Dictionary<PreloaderState,KeyValuePair<string,int>> States {
		get {
			// Also runs `Init` when the table is read before the first `Update`.
			if (_states == null)
				Init();
			return _states;
		}
	}
	
	private void Init()
    {
        ResetHint();
        var currentLocale = MonoSingleton<App>.Instance.GetCurrentLocaleNotSafe();
        // The locale is kept only if the hints table has it, otherwise it falls back to `"en"`.
        // The same choice selects the preloader messages.
        var localeToUse = GlobalConstants.HintsStrings.Hints.ContainsKey(currentLocale) ? currentLocale : "en";
        
        var messages = GlobalConstants.HintsStrings.PreloaderMessages[localeToUse];

        _states = new Dictionary<PreloaderState, KeyValuePair<string, int>>
        {
            {PreloaderState.Initializing, new KeyValuePair<string, int>(messages["init"], 20)},
            {PreloaderState.InitializingGUI, new KeyValuePair<string, int>(messages["gui"], 40)},
            {PreloaderState.WaitingForServerData, new KeyValuePair<string, int>(messages["data"], 60)},
            {PreloaderState.UpdatingConfig, new KeyValuePair<string, int>(messages["config"], 70)},
            {PreloaderState.LoadingScene, new KeyValuePair<string, int>(messages["scene"], 99)},
            {PreloaderState.Final, new KeyValuePair<string, int>(messages["done"], 100)}
        };

		HelpText.Text = messages["help_text"];

		var index = Random.Range(0, GlobalConstants.HintsStrings.Hints[localeToUse].Count);

        HintsText.Text = GlobalConstants.HintsStrings.Hints[localeToUse][index];

        ControlHintBackSize();
        // For example, a container at Y 0, border height 20, hint background height 40 and gap 5
        // put the hint group at 0 + 10 + 20 + 5 = 35.
        HintsGroup.Transform.Y = ProgressElementsContainer.Transform.Y + ProgressBorder.Transform.Height/2 + HintsBack.Transform.Height/2 + ProgressHintsGap;
        HintsGroup.Transform.UpdateTransform();  
	}

    void ControlHintBackSize() {
        HintsBack.Active = true;
        HintsBack.Transform.Width = HintsText.GetTextWidth() + HintsBackWidthOversize;
        HintsBack.Transform.Height = HintsText.GetTextHeight() + HintsBackHeightOversize;
        HintsBack.Transform.UpdateTransform();
    }

    void Start()
    {
        // Re-shows progress elements that were hidden before the first frame.
        if ( !ProgressElementsVisibility )
        {
            ProgressElementsVisibility = true;
        }
    }

    bool _progressElementsVisibility = true;

    public bool ProgressElementsVisibility
    {
	    get { return _progressElementsVisibility; }
	    set
	    {
	        _progressElementsVisibility = value;
            if ( ProgressElementsContainer != null )
            {
                ProgressElementsContainer.Active = value;
            }
	    }
    }

    protected override void OnEnable() {
		// Camera and snapshot animation changes here are undone in `OnDisable`.
		App.DisableCamera();
		base.OnEnable();
		if (PureCamera.SnapshotLayer != null)
			PureCamera.SnapshotLayer.DisableAnimationAllowance();
    }

    protected override void OnDisable() {
		App.EnableCamera();
		base.OnDisable();
		if (PureCamera.IsSnapshotLayerInstantiated)
		    PureCamera.SnapshotLayer.EnableAnimationAllowance();
        
		ResetHint();
		// Forces `Update` to run `Init` again on the next enable.
		_inited = false;
    }

    void ResetHint() {
        DeactivateHintBack();
        HintsText.Text = string.Empty;
    }

    void DeactivateHintBack() {
        HintsBack.Transform.Width = 0;
        HintsBack.Transform.Height = 0;
        HintsBack.Transform.UpdateTransform();
        HintsBack.Active = false;
    }

	private float RealWidth
	{
		get
		{
			// Zero means "not cached yet". The full bar width is captured on first use, before
			// `SetProgressWidth` writes a scaled width.
			if (realWidth == 0)
				realWidth = Progress.Transform.Width;
			return realWidth;
		}	
	}

    private float _previousTime;
    private PreloaderState _previousState;

	private void Log(PreloaderState state) {
	    // Logs the time spent in the previous state, then makes the new state the previous one.
	    var currentInterval = Time.realtimeSinceStartup - _previousTime;
		zalleZo.Warn(this, String.Format("[LOADER] Last state {0} -> interval: {1}. New state: {2}",_previousState, currentInterval, state) );
        _previousTime = Time.realtimeSinceStartup;
        _previousState = state;
	}

    float _currentSpeed;
	/// <summary>
	/// Resets the easing speed for each new state. A lower percentage than the current value is
	/// ignored unless `setImmediately` is true, which also snaps the bar instead of easing. For
	/// example, `WaitingForServerData` targets 60 × 0.01 = 0.6.
	/// </summary>
	public void SetState( PreloaderState state, bool setImmediately = false ) {
        _currentSpeed = progressSpeed;
        Log( state );
		float percentage = States[state].Value*PERCENT;
		if ( percentage < value && !setImmediately)
			return;
		
		SetLoadingText(States[state].Key);

        if ( setImmediately)
            value = percentage;
		targetValue = percentage;
	}

    public void ReloadData()
    {
        // Snaps the bar to the `InitializingGUI` milestone, 40% = 0.4, but leaves `targetValue`
        // unchanged.
        value = States[PreloaderState.InitializingGUI].Value * PERCENT;
        SetProgressWidth();
        _currentSpeed = progressSpeed;
    }

    public float GetValue()
    {
        // Converts the 0–1 value to a 0–100 scale.
        return value * 100f;
    }

    public void Reset()
    {
        value = 0.0f;
        targetValue = 0.0f;
        _previousTime = Time.realtimeSinceStartup;

        // Progress elements are re-shown unless the current popup is a `FormPopupWarning`, in
        // which case their visibility is left as it is.
        if ( PopupManager.CurrentPopup == null ||
            ( PopupManager.CurrentPopup != null && PopupManager.CurrentPopup.GetType() != typeof(FormPopupWarning)) )
            ProgressElementsVisibility = true;
    }

    public void HideProgress()
    {
        ProgressElementsVisibility = false;
    }
    
    public void ShowProgress()
    {
        ProgressElementsVisibility = true;
    }

    public bool PauseProgress;

	public void SetLoadingText(string text) {
        LoadingText.Text = text;
	}
	
	void Update() {
	    if( !_inited ){
			Init();
			_inited = true;	
		}

        // Each frame closes a fraction of the gap equal to `smoothDeltaTime` × speed. At 60 fps
        // and speed 1, that is about 1.7% of the remaining distance.
        value = Mathf.Lerp(value, targetValue, Time.smoothDeltaTime * _currentSpeed);
		SetProgressWidth();
	    // The speed decays by 0.5% per frame within [0.1, 1]. From 1 it reaches the 0.1 floor
	    // after about 460 frames. With the default `progressSpeed` of 0.1, it stays at the floor.
	    _currentSpeed = Mathf.Clamp(_currentSpeed * reductionFactor, minSpeed, maxSpeed);
	}
	
	const float reductionFactor = 0.995f;
	const float minSpeed = 0.1f;
	const float maxSpeed = 1f;

    void SetProgressWidth()
    {
        // While paused, `Update` keeps easing `value`, but the bar width is frozen and `value` is
        // not clamped.
        if ( Progress == null || PauseProgress ) return;
		value = Mathf.Clamp01(value);
        float width = RealWidth*value;
		Progress.Transform.Width = width;
		Progress.Transform.UpdateTransform();
	}
	
}
