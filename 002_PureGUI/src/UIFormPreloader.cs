/*
 * Runs the loading screen. It maps each PreloaderState to a localized message and a percentage,
 * eases a displayed progress value toward the latest target each frame, and mirrors that value in
 * a fill bar and in two ships sliding between start and end points. Init builds the state table
 * and a random hint lazily, from either Update or the States getter. OnDisable clears the init
 * flag so the next showing rebuilds them. When EnableShips is set, ships are spawned on enable and
 * released on disable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIFormPreloader : UIForm
{
	private const float PERCENT = 0.01f;
	private const int HUNDRED = 100;
	private const float MIN_LERP_SPEED = 0.1f;
	
    public FxText loadingText;
    public FxText hintText;
    public FxText helpText;
    public RectTransform hintBack;
    public UnityEngine.UI.Image progress;
    public Vector2 hintOffset = Vector2.zero;
    
    private string _local= "en";

    public Vector3 LeftShipRotation;
    public Vector3 CenterShipRotation;
    public Vector3 RightShipRotation;

    public Vector3 LeftShipStartPosition;
    public Vector3 LeftShipEndPosition;
    public Vector3 CenterShipPosition;
    public Vector3 RightShipStartPosition;
    public Vector3 RightShipEndPosition;

    public bool EnableShips = true;

    private Dictionary<PreloaderState, KeyValuePair<string, int>> _states;
    public Dictionary<PreloaderState, KeyValuePair<string, int>> States
    {
        get
        {
            if (_states == null)
                Init();
            return _states;
        }
    }

    private GameObject m_leftShipObj;
    private GameObject m_centerShipObj;
    private GameObject m_rightShipObj;

    private GameObject m_leftShipEnvObj;
    private GameObject m_centerShipEnvObj;
    private GameObject m_rightShipEnvObj;

    private Transform m_leftShipTransform;
    private Transform m_rightShipTransform;

    /// <summary>
    /// Displayed progress in [0, 1]; targetValue is the point Update eases it toward.
    /// </summary>
    private float value;
    private float targetValue;

    private bool _progressElementsVisibility = true;
    public bool ProgressElementsVisibility
    {
        get { return _progressElementsVisibility; }
        set 
        {
            _progressElementsVisibility = value;
            progress.gameObject.SetActive(value);
        }
    }
  
    private void Init()
    {
		string currentLocale = App.get.GetCurrentLocaleNotSafe();
		// Falls back to "en" when the current locale has no hints, and the messages are then read
		// for that same locale.
		_local = GlobalConstants.HintsStrings.Hints.ContainsKey(currentLocale) ? currentLocale : "en";
		var messages = GlobalConstants.HintsStrings.PreloaderMessages[_local];
		_states = new Dictionary<PreloaderState, KeyValuePair<string, int>>()
        { 
            { PreloaderState.Initializing, new KeyValuePair<string, int>(messages["init"], 20)},
            { PreloaderState.InitializingGUI, new KeyValuePair<string, int>(messages["gui"], 40)},
            { PreloaderState.WaitingForServerData, new KeyValuePair<string, int>(messages["data"], 60)},
            { PreloaderState.UpdatingConfig, new KeyValuePair<string, int>(messages["config"], 70) },
            { PreloaderState.DownloadingAssets, new KeyValuePair<string, int>(messages["assets"], 80) },
            { PreloaderState.LoadingScene, new KeyValuePair<string, int>(messages["scene"], 99) },
            { PreloaderState.Final, new KeyValuePair<string, int>(messages["done"], HUNDRED) }
        };
		int random = UnityEngine.Random.Range(0, GlobalConstants.HintsStrings.Hints[_local].Count);
		string hintTextStr = GlobalConstants.HintsStrings.Hints[_local][random];
		string helpTextStr = messages["help_text"];
        SetText(helpText, helpTextStr, _local);
        SetText(hintText, hintTextStr, _local);
        // The hint background fits the text plus hintOffset, but its text width is capped at the
        // hint's own rect width.
        var width = Mathf.Min(hintText.rectTransform.sizeDelta.x, hintText.preferredWidth);
        hintBack.sizeDelta = new Vector2(width, hintText.preferredHeight) + hintOffset;
    }

	protected override void OnEnable()
	{
		base.OnEnable();
        SplashScreenUtilities.PrepareSplashScreen(true, false);

        if (EnableShips)
        {
            SplashScreenUtilities.SetupShip(out m_leftShipObj, out m_leftShipEnvObj, false, false, 90101, LeftShipStartPosition, LeftShipRotation);
            SplashScreenUtilities.SetupShip(out m_centerShipObj, out m_centerShipEnvObj, false, false, 90107, CenterShipPosition, CenterShipRotation);
            SplashScreenUtilities.SetupShip(out m_rightShipObj, out m_rightShipEnvObj, false, true, 90101, RightShipStartPosition, RightShipRotation);
        }
		
        // Transforms are cached only for ships that were created, so SetProgressWidth skips moving
        // missing ones.
        if (m_leftShipObj != null)
            m_leftShipTransform = m_leftShipObj.transform;

        if (m_rightShipObj != null)
            m_rightShipTransform = m_rightShipObj.transform;
        
        ControlTStoreGUI();
    }

    protected override void OnDisable()
    {
		base.OnDisable();
        // Makes Init run again on the next Update, picking a fresh hint and whatever locale is
        // current then.
        _inited = false;

        SplashScreenUtilities.PrepareSplashScreen(false, false);

        if (EnableShips)
        {
            SplashScreenUtilities.ReleaceShip(m_leftShipObj, m_leftShipEnvObj, false);
            SplashScreenUtilities.ReleaceShip(m_centerShipObj, m_centerShipEnvObj, false);
            SplashScreenUtilities.ReleaceShip(m_rightShipObj, m_rightShipEnvObj, false);
        }
    }

    private float _previousTime;
    private PreloaderState _previousState;

    private void Log(PreloaderState state)
    {
        var interval = Time.realtimeSinceStartup - _previousTime;
        zalleZo.Warn(this, String.Format("[LOADER] Last state {0} -> interval: {1}. New state: {2}", _previousState, interval, state));
        _previousTime = Time.realtimeSinceStartup;
        _previousState = state;
    }

    public float progressSpeed = MIN_LERP_SPEED;
    private float _currentSpeed;

    public void SetState(PreloaderState state, bool setImmediately = false)
    {
        _currentSpeed = progressSpeed;
        Log(state);

        var keyValuePair = States[state];
        // Percent to fraction, e.g. DownloadingAssets at 80 gives 0.8.
        var val = keyValuePair.Value*PERCENT; 
        
        // A state below the current displayed value is ignored unless forced. For example, at 0.75
        // a switch to UpdatingConfig (0.7) leaves text and target unchanged, so the bar does not
        // move back on its own.
        if (val < value && !setImmediately)
            return;
	
        SetLoadingText(States[state].Key);

        if (setImmediately)
            value = val;

        targetValue = val;
    }

    public void ReloadData()
    {
        // Snaps the bar to the InitializingGUI level (0.4) but leaves the target as it was, so
        // Update eases on from there.
        this.value = States[PreloaderState.InitializingGUI].Value*PERCENT;
        SetProgressWidth();
        _currentSpeed = progressSpeed;
    }

	public float GetValue()
	{
		return value * 100;
	}

    public void ResetPreloader()
    {
        value = 0f;
        targetValue = 0f;
        // Restarts the interval baseline used by Log.
        _previousTime = Time.realtimeSinceStartup;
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

    public void SetLoadingText(string text)
    {
		SetText(loadingText, text, _local);
    }

    private bool _inited;

    const float reductionFactor = 0.995f;        

    private void SetText(FxText target, string text, string locale)
    {
        if (Config.RtlLocale(locale))
        {
            target.SetTextRTLFormat(text);
        }
        else
        {
            target.text = text;
        }
    }

    const float minSpeed = 0.1f;
    const float maxSpeed = 1f;

    void Update()
    {
        if (!_inited)
        {
            Init();
            _inited = true;
        }


        // Each frame closes a fraction smoothDeltaTime*speed of the remaining gap. Speed then
        // decays by 0.5% per frame within [0.1, 1], e.g. from 1 it is about 0.61 after 100 frames.
        // With the default progressSpeed of 0.1 it stays at 0.1.
        value = Mathf.Lerp(value, targetValue, Time.smoothDeltaTime * _currentSpeed);
        SetProgressWidth();
        _currentSpeed = Mathf.Clamp(_currentSpeed * reductionFactor, minSpeed, maxSpeed);
    }

    private float shipValue;

    private void SetProgressWidth()
    {
        // While paused, neither the bar nor the ships update, and value is not clamped.
        if (this.PauseProgress)
        {
            return;
        }
        value = Mathf.Clamp01(value);
        progress.fillAmount = value;

        // Ships advance at most 0.003 per call and never ahead of the bar. For example, a jump
        // from 0 to 0.8 takes about 267 calls to catch up, while a drop in value pulls them back
        // at once.
        shipValue = Mathf.Min(value, shipValue + 0.003f);
        if (m_leftShipTransform != null)
            m_leftShipTransform.localPosition = Vector3.Lerp(LeftShipStartPosition, LeftShipEndPosition, shipValue);
        if (m_rightShipTransform != null)
            m_rightShipTransform.localPosition = Vector3.Lerp(RightShipStartPosition, RightShipEndPosition, shipValue);
    }
    
    public bool PauseProgress;

	public GameObject tstoreGracIcon;
    
    private void ControlTStoreGUI()
    {
        zalleZo.Warn ("ControlTStoreGUI", PlatformHelper.currentPlatform().ToString ());
        // Shows the icon only when the current platform is Platforms.tstore and hides it
        // otherwise.
        tstoreGracIcon.SetActive (PlatformHelper.currentPlatform () == Platforms.tstore);
    }
}  
