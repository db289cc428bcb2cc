/*
 * Drives the settings form. Each time the form is enabled it fills the labels with localized
 * strings and shows only the widget group named after the current platform. Clicks and slider
 * changes are forwarded as UIActions for outside code to handle. Outside code pushes state back
 * through SetMusicVolume, SetSFXVolume, SetQuality and the social state methods. Ten consecutive
 * clicks on one quality button raise BenchmarkEvent. The T-store link handlers open web views
 * using config URLs formatted with the current locale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFormSettings : UIForm
{
	public Text TitleText = null;
	public Text MusicAndSoundLabelText = null;
	public Text MusicLabelText = null;
	public Text SfxLabelText = null;
	public Text SelectLanguageButtonText = null;
	public Text SupportButtonText = null;
	public Text FaqButtonText = null;
	public Text PlatformDependentText = null;
	public Text YouArePlayingText = null;
	public Text FacebookButtonText = null;
	public Text GooglePlusButtonText = null;
	public Text GraphicsQualityText = null;
	public Text HighQualityText = null;
	public Text LowQualityText = null;
	public Text AutoQualityText = null;

	public Text TermsOfServices = null;
	public Text Privacy = null;
	public Text Fraud = null;
	public Text Parents = null;
	
	public Slider MusicSlider = null;
	public Slider SFXSlider = null;
	public UIResourceSprite Flag  = null;

	public Toggle highToggle;
	public Toggle lowToggle;
	public Toggle autoToggle;

    /// <summary>
    /// Number of consecutive clicks on one quality button that raises BenchmarkEvent.
    /// </summary>
    private const int RISE_BENCHMARK_EVENT_CLICKS_COUNT = 10;

	/// <summary>
	/// Changed only by SetQuality; the click handlers compare against it but never change it.
	/// </summary>
	private EAssetDownloaderSettingsQuality _currentQuality;
	private int _highQualityClickCount = 0;
	private int _autoQualityClickCount = 0;
	private int _lowQualityClickCount = 0;

	public UIForm.UIAction LanguageSelectEvent = new UIForm.UIAction();
	public UIForm.UIAction CloseFormEvent = new UIForm.UIAction();
	public UIForm.UIAction MusicValueChangedEvent = new UIForm.UIAction();
	public UIForm.UIAction SFXValueChangedEvent = new UIForm.UIAction();
	public UIForm.UIAction FAQClickEvent = new UIForm.UIAction();
	public UIForm.UIAction SupportClickEvent = new UIForm.UIAction();

	public UIForm.UIAction FacebookButtonClickEvent = new UIForm.UIAction();
	public UIForm.UIAction GooglePlusButtonClickEvent = new UIForm.UIAction();

	public UIForm.UIAction TOSButtonClickEvent = new UIForm.UIAction();
	public UIForm.UIAction PrivacyButtonClickEvent = new UIForm.UIAction();
	public UIForm.UIAction FraudButtonClickEvent = new UIForm.UIAction();
	public UIForm.UIAction ParentsButtonClickEvent = new UIForm.UIAction();

	public UIForm.UIAction HighQualityClickEvent = new UIForm.UIAction();
	public UIForm.UIAction LowQualityClickEvent = new UIForm.UIAction();
	public UIForm.UIAction AutoQualityClickEvent = new UIForm.UIAction();
	public UIForm.UIAction BenchmarkEvent = new UIForm.UIAction();

	public UIForm.UIAction TStoreCouponEvent = new UIForm.UIAction();

	public Text tstoreAgreementText = null;
	public Text tstorePrivacyText = null;
	public Text tstoreCouponText = null;
	public Text tstoreContactText = null;
	public Text tstoreForumText = null;

	/// <summary>
	/// Resolved once, when the component is created, and used both for the platform text and for
	/// choosing the widget group.
	/// </summary>
	private Platforms platform = PlatformHelper.currentPlatform();

	public void OnLanguageSelectClick()
	{
		InvokeUIAction(LanguageSelectEvent);
	}

	public void OnCloseClick()
	{
		InvokeUIAction(CloseFormEvent);
	}

	public void OnMusicValueChanged(float value)
	{
		// The slider value is passed boxed inside UIEventArgsWithObj for subscribers to read.
		InvokeUIAction(MusicValueChangedEvent, new UIEventArgsWithObj(this, value));
	}

	public void OnSFXValueChanged(float value)
	{
		InvokeUIAction(SFXValueChangedEvent, new UIEventArgsWithObj(this, value));
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Localization runs before InitWidgets on every enable, so the text follows the current
		// locale and social login state.
		Localize();
		InitWidgets();
	}

	private void Localize()
	{
		TitleText.text = GlobalConstants.FormSettingsConstants.TitleText;
		MusicAndSoundLabelText.text = GlobalConstants.FormSettingsConstants.MusicAndSoundLabel;
		MusicLabelText.text = GlobalConstants.FormSettingsConstants.MusicLabel;
		SfxLabelText.text = GlobalConstants.FormSettingsConstants.SfxLabel;
		SelectLanguageButtonText.text = GlobalConstants.DialogStrings.SelectLanguageButtonText;
		SupportButtonText.text = GlobalConstants.FormSettingsConstants.SupportButtonText;
		FaqButtonText.text = GlobalConstants.FormSettingsConstants.FaqButtonText;
		HighQualityText.text = GlobalConstants.FormSettingsConstants.HighButtonText;
		LowQualityText.text = GlobalConstants.FormSettingsConstants.LowButtonText;
		AutoQualityText.text = GlobalConstants.FormSettingsConstants.AutoButtonText;
		TermsOfServices.text = GlobalConstants.FormSettingsConstants.TosButtonText;
		Privacy.text = GlobalConstants.FormSettingsConstants.PrivacyButtonText;
		Fraud.text = GlobalConstants.FormSettingsConstants.FraudButtonText;
		Parents.text = GlobalConstants.FormSettingsConstants.ParentsButtonText;
		GraphicsQualityText.text = GlobalConstants.FormSettingsConstants.GraphicsQualityText;

		LocalizeTstore();

		// When SocialAPI has not been created, the social buttons keep their previous text.
		if (MonoSingleton<SocialAPI>.isInstantinated)
		{
			UpdateFBState(MonoSingleton<SocialAPI>.get.SocialUser.has_fb());
			UpdateGoogleState(MonoSingleton<SocialAPI>.get.SocialUser.has_gc());
		}

		// Android and tstore share one message, and amazon, samsung and win8 clear it. Only the
		// default branch also sets YouArePlayingText.
		switch (platform)
		{
			case Platforms.android:
				PlatformDependentText.text = GlobalConstants.FormSettingsConstants.AndroidMessage;
				break;
			case Platforms.tstore:
				PlatformDependentText.text = GlobalConstants.FormSettingsConstants.AndroidMessage;
				break;
			case Platforms.iphone:
				PlatformDependentText.text = GlobalConstants.FormSettingsConstants.IosMessage;
				break;
			case Platforms.amazon:
				PlatformDependentText.text = string.Empty;
				break;
			case Platforms.samsung:
				PlatformDependentText.text = string.Empty;
				break;
			case Platforms.win8:
				PlatformDependentText.text = string.Empty;
				break;
			default:
				YouArePlayingText.text = GlobalConstants.FormSettingsConstants.YouArePlayingGalaxyControl;
				PlatformDependentText.text = GlobalConstants.FormSettingsConstants.ChangeYourLanguage;
				break;
		}

		var currentLang = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
		// The flag image URI is built by inserting the current locale into flags_pics_path_format.
		Flag.Uri = string.Format(ConfigConstants.flags_pics_path_format, currentLang);
	}

	public void UpdateFBState(bool has_fb)
	{
		FacebookButtonText.text = has_fb ? GlobalConstants.FormSettingsConstants.LogoutButtonText : GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
	}

	public void UpdateGoogleState(bool has_gc)
	{
		GooglePlusButtonText.text = has_gc ? GlobalConstants.FormSettingsConstants.DisconnectButtonText : GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText;
	}

	private void InitWidgets()
	{
		// Group names match the platform enum's ToString; for example, Platforms.android enables
		// the group named "android".
		string platform_name = this.platform.ToString();
		DisableAllLogicalGroups();
		EnableLogicalGroup(platform_name);
	}

	public void SetMusicVolume(float value)
	{
		// Assigning Slider.value notifies the slider's onValueChanged listeners when the value
		// changes.
		MusicSlider.value = value;
	}

	public void SetSFXVolume(float value)
	{
		SFXSlider.value = value;
	}

	public void OnFAQClick()
	{
		InvokeUIAction(FAQClickEvent);
	}

	public void OnSupportClick()
	{
		InvokeUIAction(SupportClickEvent);
	}

	public void OnFacebookClick()
	{
		InvokeUIAction(FacebookButtonClickEvent);
	}

	public void OnGooglePlusClick()
	{
		InvokeUIAction(GooglePlusButtonClickEvent);
	}
	
	public void OnTOSClick()
	{
		InvokeUIAction(TOSButtonClickEvent);
	}

	public void OnPrivacyClick()
	{
		InvokeUIAction(PrivacyButtonClickEvent);
	}

	public void OnFraudClick()
	{
		InvokeUIAction(FraudButtonClickEvent);
	}

	public void OnParentsClick()
	{
		InvokeUIAction(ParentsButtonClickEvent);
	}

	/// <summary>
	/// Turns exactly one toggle on. Any value other than HIGH or LOW is shown and stored as AUTO.
	/// </summary>
	public void SetQuality(EAssetDownloaderSettingsQuality quality)
	{
		this._currentQuality = quality;
		switch (this._currentQuality)
		{
			case EAssetDownloaderSettingsQuality.HIGH:
				this.lowToggle.isOn = false;
				this.autoToggle.isOn = false;
				this.highToggle.isOn = true;
				break;
			case EAssetDownloaderSettingsQuality.LOW:
				this.lowToggle.isOn = true;
				this.autoToggle.isOn = false;
				this.highToggle.isOn = false;
				break;
			case EAssetDownloaderSettingsQuality.AUTO:
			default:
				this.lowToggle.isOn = false;
				this.autoToggle.isOn = true;
				this.highToggle.isOn = false;
				this._currentQuality = EAssetDownloaderSettingsQuality.AUTO;
				break;
		}
	}

	public void OnHighClick()
	{
		// Counting runs first, so on the tenth click BenchmarkEvent fires before any quality
		// event. The quality event fires only when the button differs from the stored quality.
		UpdateQualityButtonsClicksCount(this._highQualityClickCount + 1, 0, 0);

		if (this._currentQuality != EAssetDownloaderSettingsQuality.HIGH)
		{
			InvokeUIAction(HighQualityClickEvent, new UIEventArgs(this));
		}
	}

	public void OnAutoClick()
	{
		UpdateQualityButtonsClicksCount(0, this._autoQualityClickCount + 1, 0);

		if (this._currentQuality != EAssetDownloaderSettingsQuality.AUTO)
		{
			InvokeUIAction(AutoQualityClickEvent, new UIEventArgs(this));
		}
	}

	public void OnLowClick()
	{
		UpdateQualityButtonsClicksCount(0, 0, this._lowQualityClickCount + 1);

		if (this._currentQuality != EAssetDownloaderSettingsQuality.LOW)
		{
			InvokeUIAction(LowQualityClickEvent, new UIEventArgs(this));
		}
	}

	/// <summary>
	/// A click resets the other two counters to 0, so only consecutive clicks on one button count.
	/// For example, the tenth click makes the count 10, which is at least 10, so the event fires
	/// and all counters reset.
	/// </summary>
	private void UpdateQualityButtonsClicksCount(int highQualityClickCount, int autoQualityClickCount, int lowQualityClickCount)
	{
		this._highQualityClickCount = highQualityClickCount;
		this._autoQualityClickCount = autoQualityClickCount;
		this._lowQualityClickCount = lowQualityClickCount;

		if (this._highQualityClickCount >= RISE_BENCHMARK_EVENT_CLICKS_COUNT || 
			this._autoQualityClickCount >= RISE_BENCHMARK_EVENT_CLICKS_COUNT || 
			this._lowQualityClickCount >= RISE_BENCHMARK_EVENT_CLICKS_COUNT)
		{
			InvokeUIAction(BenchmarkEvent, new UIEventArgs(this));
			ResetQualityButtonsClicksCount();
		}
	}

	private void ResetQualityButtonsClicksCount()
	{
		// The nested call with zeros cannot trigger again, because 0 is below the threshold.
		UpdateQualityButtonsClicksCount(0, 0, 0);
	}

	private void LocalizeTstore()
	{
		tstoreAgreementText.text = GlobalConstants.FormSettingsConstants.TStoreAgreementText;
		tstorePrivacyText.text = GlobalConstants.FormSettingsConstants.TStorePrivacyText;
		tstoreCouponText.text = GlobalConstants.FormSettingsConstants.TStoreCouponText;
		tstoreContactText.text = GlobalConstants.FormSettingsConstants.TStoreContactText;
		tstoreForumText.text = GlobalConstants.FormSettingsConstants.TStoreForumText;
	}

	public void OnTStoreAgreement()
	{
		// The URL comes from the "settings" config URLs, falling back to a built-in default.
		// string.Format replaces {0} with the locale, and a URL without {0} comes back unchanged.
		var configUrls = LibProcessor.GetConfigUrlsByName("settings");
		var url =  (string)DictionaryUtils.GetValueOrDefault(configUrls, "tstore_agreement", "http://store-terms.example/01.html");
		var localeNotSafe = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
		var urlWithLocale = string.Format(url, localeNotSafe);

		if (!string.IsNullOrEmpty(urlWithLocale))
		{
			Etcetera.showWebView(urlWithLocale);
		}
		else
		{
			zalleZo.Warn(this, "TSTore Agreement url is empty");
		}		
	}

	public void OnTStorePrivacy()
	{
		// Same pattern as the agreement link, using the tstore_privacy key.
		var configUrls = LibProcessor.GetConfigUrlsByName("settings");
		var url =  (string)DictionaryUtils.GetValueOrDefault(configUrls, "tstore_privacy", "http://store-terms.example/02.html");
		var localeNotSafe = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
		var urlWithLocale = string.Format(url, localeNotSafe);

		if (!string.IsNullOrEmpty(urlWithLocale))
		{
			Etcetera.showWebView(urlWithLocale);
		}
		else
		{
			zalleZo.Warn(this, "TSTore Agreement url is empty");
		}	
	}

	public void OnTStoreCoupon()
	{
		InvokeUIAction(TStoreCouponEvent);
	}

	public void OnTStoreSupport()
	{
		// Opens the support email composer through EmailManager with both arguments null.
		MonoSingleton<EmailManager>.get.composeZenDeskSupportEmail(null, null);
	}

	public void OnTStoreForum()
	{
		// Same pattern as the agreement link, using the tstore_forum key.
		var configUrls = LibProcessor.GetConfigUrlsByName("settings");
		var url =  (string)DictionaryUtils.GetValueOrDefault(configUrls, "tstore_forum", "http://community-forum.example/board");
		var localeNotSafe = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
		var urlWithLocale = string.Format(url, localeNotSafe);

		if (!string.IsNullOrEmpty(urlWithLocale))
		{
			Etcetera.showWebView(urlWithLocale);
		}
		else
		{
			zalleZo.Warn(this, "TSTore Agreement url is empty");
		}
	}
}
