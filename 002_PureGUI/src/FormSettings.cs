/*
 * Runs the settings panel. It shows the social-login block for the current platform, fills its
 * labels with localized text and passes button clicks and slider moves on to delegates that the
 * owner assigns. Unity calls OnEnable before Start, so on first activation the labels are
 * localized and the slider handlers subscribed before InitWidgets picks the platform group and
 * caches the two border sprites. While enabled, owner code pushes state in through UpdateFBState,
 * UpdateGoogleState, SetMusicVolume, SetSFXVolume and the SetTextFor methods. The two volume
 * handlers report the new value and then stretch a border sprite so it follows the slider thumb.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;
public class FormSettings : PureForm
{
	/// <summary>
	/// Base border width. The slider handlers add the thumb's offset from the slider's left edge to
	/// this value to get the border width.
	/// </summary>
	const int initialBorderWidth = 78;
	public Callback FacebookConnectCallback;
	public Callback FacebookDisconnectCallback;

	public Callback GoogleDisconnectCallBack;
	public Callback GoogleConnectCallback;

	public Callback FAQCallback;
	public Callback SupportCallback;

	public Callback CloseCallback;

	public System.Action<float> MusicVolumeChangedCallback;
	public System.Action<float> SFXVolumeChangedCallback;

	public PureWidget android;
	public PureWidget ios;
	public PureWidget amazon;
	public PureWidget wp8;

	public PureSlider musicSlider;
	public PureSlider sfxSlider;
	public PureLORLEBEXLabelWidget IosText;
	public PureLORLEBEXLabelWidget AndroidText;
	public PureLORLEBEXLabelWidget AmazonText;

	public PureWidget connectToFacebookAndroidButton;
	public PureWidget connectToFacebookIOSButton;
	public PureWidget connectToFacebookAmazonButton;
	public PureWidget connectToGoogleButton;
	public PureWidget connectToFacebookWP8Button;

	public PureWidget disconnectFromFacebookAndroidButton;
	public PureWidget disconnectFromFacebookIOSButton;
	public PureWidget disconnectFromFacebookAmazonButton;
	public PureWidget disconnectFromGoogleButton;
	public PureWidget disconnectFromFacebookWP8Button;

	public PureLORLEBEXLabelWidget TitleText;
	public PureLORLEBEXLabelWidget MusicAndSoundLabelText;
	public PureLORLEBEXLabelWidget MusicLabelText;
	public PureLORLEBEXLabelWidget SfxLabelText;
	public PureLORLEBEXLabelWidget SupportButtonText;
	public PureLORLEBEXLabelWidget FaqButtonText;
	public PureLORLEBEXLabelWidget AboutButtonText;
	public PureLORLEBEXLabelWidget ConnectToFacebookAndroidButtonText;
	public PureLORLEBEXLabelWidget ConnectToFacebookIosButtonText;
	public PureLORLEBEXLabelWidget ConnectToFacebookAmazonButtonText;
	public PureLORLEBEXLabelWidget ConnectToFacebookWP8ButtonText;
	public PureLORLEBEXLabelWidget SignInWithGoogleButtonText;
	public PureLORLEBEXLabelWidget LogoutFacebookAndroidButtonText;
	public PureLORLEBEXLabelWidget LogoutFacebookIosButtonText;
	public PureLORLEBEXLabelWidget LogoutFacebookAmazonButtonText;
	public PureLORLEBEXLabelWidget LogoutFacebookWP8ButtonText;
	public PureLORLEBEXLabelWidget DisconnectGoogleButtonText;
	public PureLORLEBEXLabelWidget SelectLanguageButtonText;

	public PureResourceSprite FlagSprite;
	public Callback SelectLanguageCallback;

	public PureWidget FacebookGroup;
	public PureLORLEBEXLabelWidget YouArePlayingText;
	public PureLORLEBEXLabelWidget ChangeYourLanguageText;

	/// <summary>
	/// Border sprites found under the sliders' "Music_Brd" and "SFX_Brd" children. They are cached
	/// in InitWidgets, or looked up by a slider handler if a change arrives while the field is
	/// still null.
	/// </summary>
	exSpriteBorder _musicBorder;
	exSpriteBorder _sfxBorder;

	private void Start()
	{
		InitWidgets();
	}

	/// <summary>
	/// Subscribes the handlers again on every enable, paired with the unsubscribe in OnDisable, so
	/// a form that is toggled never holds duplicate handlers.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		LocalizeLocalizableTextSprites();

		musicSlider.OnValueChanged += OnMusicVolumeChanged;
		sfxSlider.OnValueChanged += OnSFXVolumeChanged;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		musicSlider.OnValueChanged -= OnMusicVolumeChanged;
		sfxSlider.OnValueChanged -= OnSFXVolumeChanged;
	}

	/// <summary>
	/// Reassigns every label from the current GlobalConstants strings each time the form is
	/// enabled.
	/// </summary>
	private void LocalizeLocalizableTextSprites()
	{
		TitleText.Text = GlobalConstants.FormSettingsConstants.TitleText;
		MusicAndSoundLabelText.Text = GlobalConstants.FormSettingsConstants.MusicAndSoundLabel;
		MusicLabelText.Text = GlobalConstants.FormSettingsConstants.MusicLabel ;
		SfxLabelText.Text = GlobalConstants.FormSettingsConstants.SfxLabel;
		SupportButtonText.Text = GlobalConstants.FormSettingsConstants.SupportButtonText;
		FaqButtonText.Text = GlobalConstants.FormSettingsConstants.FaqButtonText;
		AboutButtonText.Text = GlobalConstants.FormSettingsConstants.AboutButtonText;
		ConnectToFacebookAndroidButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
		ConnectToFacebookIosButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
		ConnectToFacebookAmazonButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
		ConnectToFacebookWP8ButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
		SignInWithGoogleButtonText.Text = GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText;
		LogoutFacebookAndroidButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
		LogoutFacebookIosButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
		LogoutFacebookAmazonButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
		LogoutFacebookWP8ButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
		DisconnectGoogleButtonText.Text = GlobalConstants.FormSettingsConstants.DisconnectButtonText;
		SelectLanguageButtonText.Text = GlobalConstants.DialogStrings.SelectLanguageButtonText;
		ChangeYourLanguageText.Text = GlobalConstants.FormSettingsConstants.ChangeYourLanguage;
		YouArePlayingText.Text = GlobalConstants.FormSettingsConstants.YouArePlayingGalaxyControl;
		// The Amazon label is reset on every enable, while the iOS and Android labels keep
		// whatever the SetTextFor methods last set.
		SetTextForAmazon(string.Empty);

		var currentLangName = App.Instance.GetCurrentLocaleNotSafe();
		// A locale missing from the flag map gives -1, which hides the flag. Only the presence of
		// the icon value is tested; the sprite path is built from the locale name.
		var langIcon = GlobalConstants.LanguageFlagIcons.LanguageToIconsMap.GetValueOrDefault(currentLangName, -1);
		FlagSprite.Active = langIcon != -1;
		if (langIcon != -1)
		{
			// The resource path is the flags format string with the current locale name inserted.
			FlagSprite.ResourceUri = string.Format(ConfigConstants.flags_pics_path_format, currentLangName);
		}
	}

	private void InitWidgets()
	{
		// Each of the four named platforms shows only its own group and hides FacebookGroup. Any
		// other platform hides all four platform groups and shows FacebookGroup instead.
		switch (PlatformHelper.currentPlatform())
		{
			case Platforms.android:
				android.Active = true;
				ios.Active = false;
				amazon.Active = false;
	            wp8.Active = false;
				FacebookGroup.Active = false;
				break;
			case Platforms.amazon:
				android.Active = false;
				ios.Active = false;
				amazon.Active = true;
				wp8.Active = false;
				FacebookGroup.Active = false;
				break;
			case Platforms.iphone:
				android.Active = false;
				ios.Active = true;
				FacebookGroup.Active = false;
				amazon.Active = false;
				wp8.Active = false;
				break;
	        case Platforms.win8:
                android.Active = false;
                ios.Active = false;
                FacebookGroup.Active = false;
                amazon.Active = false;
                wp8.Active = true;
	            break;
			default:
                android.Active = false;
				ios.Active = false;
				amazon.Active = false;
	            wp8.Active = false;
	            FacebookGroup.Active = true;
				break;
		}

		// Finds the border sprite through a named child of each slider, so a renamed child leaves
		// the field null and the slider handlers search again.
		_sfxBorder = sfxSlider.transform.FindChild("SFX_Brd").GetComponentInChildren<exSpriteBorder>();
		_musicBorder = musicSlider.transform.FindChild("Music_Brd").GetComponentInChildren<exSpriteBorder>();
	}

	/// <summary>
	/// Sets all four platform Facebook button pairs, whichever group is visible, so that in each
	/// pair exactly one of connect or disconnect is active. For example, has_fb = true hides every
	/// connect button and shows every disconnect button.
	/// </summary>
	public void UpdateFBState(bool has_fb)
	{
        connectToFacebookAndroidButton.Widget.Active = !has_fb;
        disconnectFromFacebookAndroidButton.Widget.Active = has_fb;

        connectToFacebookIOSButton.Widget.Active = !has_fb;
        disconnectFromFacebookIOSButton.Widget.Active = has_fb;

        connectToFacebookAmazonButton.Widget.Active = !has_fb;
        disconnectFromFacebookAmazonButton.Widget.Active = has_fb;

        connectToFacebookWP8Button.Widget.Active = !has_fb;
        disconnectFromFacebookWP8Button.Widget.Active = has_fb;

        UpdateWidgets();
	}

    /// <summary>
    /// Same toggle for the single Google pair: the connect button is visible only while has_gc is
    /// false.
    /// </summary>
    public void UpdateGoogleState(bool has_gc)
    {
        connectToGoogleButton.Widget.Active = !has_gc;
        disconnectFromGoogleButton.Widget.Active = has_gc;
        UpdateWidgets();
    }

	public void SetTextForIOS(string text)
	{
		IosText.Text = text;
	}

	public void SetTextForAmazon(string text)
    {
        AmazonText.Text = text;
    }

    public void SetTextForAndroid(string text)
	{
		AndroidText.Text = text;
	}

	/// <summary>
	/// Moves the slider to the given value and refreshes the widgets. The volume delegate is
	/// reached only through the slider's OnValueChanged event, if the slider raises it.
	/// </summary>
	public void SetMusicVolume(float volume)
	{
		musicSlider.Value = volume;
		UpdateWidgets();
	}

	public void SetSFXVolume(float volume)
	{
		sfxSlider.Value = volume;
		UpdateWidgets();
	}

	/// <summary>
	/// Each click handler in this form does nothing if its delegate is unassigned, so callbacks can
	/// be left null safely.
	/// </summary>
	void OnFacebookClicked_PureMessage(object sender)
	{
		if (FacebookConnectCallback != null)
			FacebookConnectCallback();
	}

    void OnGooglePlusClicked_PureMessage(object sender)
    {
        if (GoogleConnectCallback != null)
            GoogleConnectCallback();
    }

    void OnSupportClicked_PureMessage(object sender)
	{
		if (SupportCallback != null)
			SupportCallback();
	}

	void OnFAQClicked_PureMessage(object sender)
	{
		if (FAQCallback != null)
			FAQCallback();
	}

	/// <summary>
	/// Runs on every music slider change while the form is enabled.
	/// </summary>
	void OnMusicVolumeChanged(object sender)
	{
		// Covers a change that arrives before InitWidgets has cached the border, which can happen
		// because OnEnable runs before Start.
		if (_musicBorder == null)
			_musicBorder = musicSlider.transform.FindChild("Music_Brd").GetComponentInChildren<exSpriteBorder>();

		// A sender that is not a PureSlider is ignored completely, and the volume callback is not
		// called either.
		var slider = sender as PureSlider;
		if (slider != null)
		{
			var value = slider.Value;
			if (MusicVolumeChangedCallback != null)
				MusicVolumeChangedCallback(value);

			if (_musicBorder != null)
			{
				// thumb_x is the thumb's local x plus half the slider width, which is its distance
				// from the slider's left edge when the slider is centred on its origin. For
				// example, a Width of 200 and a thumb at x = -40 give thumb_x = 60 and a border
				// width of 78 + 60 = 138.
				var thumb_x = musicSlider.Thumb.transform.localPosition.x + musicSlider.Transform.Width * 0.5f;
				_musicBorder.width = initialBorderWidth + thumb_x;
				// Widgets are refreshed only when a border was found; the callback has already run
				// either way.
				UpdateWidgets();
			}
		}
	}

	/// <summary>
	/// Mirrors OnMusicVolumeChanged for the SFX slider, its "SFX_Brd" border and
	/// SFXVolumeChangedCallback.
	/// </summary>
	void OnSFXVolumeChanged(object sender)
	{
		if (_sfxBorder == null)
			_sfxBorder = sfxSlider.transform.FindChild("SFX_Brd").GetComponentInChildren<exSpriteBorder>();

		var slider = sender as PureSlider;
		if (slider != null)
		{
			var value = slider.Value;
			if (SFXVolumeChangedCallback != null)
				SFXVolumeChangedCallback(value);

			if (_sfxBorder != null)
			{
				var thumb_x = sfxSlider.Thumb.transform.localPosition.x + sfxSlider.Transform.Width * 0.5f;
				_sfxBorder.width = initialBorderWidth + thumb_x;
				UpdateWidgets();
			}
		}
	}

	void OnCloseClicked_PureMessage(object sender)
	{
		if (CloseCallback != null)
			CloseCallback();
	}

	void OnFacebookDisconnectClicked_PureMessage(object sender)
	{
		if (FacebookDisconnectCallback != null)
			FacebookDisconnectCallback();
	}

    void OnGoogleDisconnectClicked_PureMessage(object sender)
    {
        if (GoogleDisconnectCallBack != null)
            GoogleDisconnectCallBack();
    }

    void SelectLanguageClicked_PureMessage(object sender)
    {
        if (SelectLanguageCallback != null)
            SelectLanguageCallback();
    }
}
