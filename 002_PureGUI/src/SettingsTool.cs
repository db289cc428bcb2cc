/*
 * Runs the settings screen: it opens the settings form, wires the form's events to handlers and
 * keeps the social connection indicators current. AddForm builds the form through a proxy whose
 * setup callback subscribes every form event and seeds the volume sliders and quality buttons from
 * stored values. Volume changes go straight to MasterAudio and are written to player prefs only
 * when Destroy runs. A quality change must be confirmed in a yes/no message box before it is
 * stored. SocialAPI events and disconnect callbacks all end in UpdateFBState or UpdateGoogleState,
 * which read the user's connection flags and push them to the form.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class SettingsTool : ToolBase
{
	#region Initialization
	public SettingsTool(MapView view) : base(view)
	{
	}
	
	/// <summary>
	/// The static SocialAPI events are hooked only when the singleton already exists.
	/// UnsubscribeToEvents makes the same check, so each += has a matching -= and no handler
	/// outlives the tool.
	/// </summary>
	protected override void Initialize()
	{
		if (MonoSingleton<SocialAPI>.isInstantinated)
		{
			SocialAPI.fbFailEvent += FacebookFailedHandler;
			SocialAPI.fbInitializedEvent += FacebookInitializedHandler;

			SocialAPI.gcFailEvent += GoogleFailedHandler;
			SocialAPI.gcInitializedEvent += GoogleInitializedHandler;
		}
	}

	protected override void UnsubscribeToEvents()
	{
		if (MonoSingleton<SocialAPI>.isInstantinated)
		{
			SocialAPI.fbFailEvent -= FacebookFailedHandler;
			SocialAPI.fbInitializedEvent -= FacebookInitializedHandler;

			SocialAPI.gcFailEvent -= GoogleFailedHandler;
			SocialAPI.gcInitializedEvent -= GoogleInitializedHandler;
		}
	}

	#endregion
	
	#region Form Setup

	/// <summary>
	/// Only the UIFormSettings type name is handled, and any other string is ignored. The proxy is
	/// registered first so the tool owns it. SetupFormSettings is then attached as its setup
	/// callback before SetupForm and ShowOrHide display the form.
	/// </summary>
	public override void AddForm(string type)
	{
		if(type == typeof(UIFormSettings).Name)
		{
			var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSettings));
			AddFormProxy(proxy);
			proxy.SetupWithNullParam(SetupFormSettings, false);
			proxy.SetupForm(true);
			proxy.ShowOrHide(true, String.Empty, null);
		}
	}

	/// <summary>
	/// Runs as the proxy's setup callback. If the form instance is null, nothing is subscribed or
	/// initialised.
	/// </summary>
	private void SetupFormSettings(UIFormProxy proxy, UIEventArgs param)
	{
		var form = proxy.GetFormInstance<UIFormSettings>();
		if (form == null)
		{
			return;
		}

		Subscribe(form.LanguageSelectEvent, SelectLanguageHandler, true);
		Subscribe(form.CloseFormEvent, OnCloseHandler, true);

		Subscribe(form.MusicValueChangedEvent, MusicVolumeChangedHandler, true);
		Subscribe(form.SFXValueChangedEvent, SFXVolumeChangedHandler, true);

		Subscribe(form.FAQClickEvent, FAQHandler, true);
		Subscribe(form.SupportClickEvent, SupportHandler, true);
		Subscribe(form.FacebookButtonClickEvent, FacebookClickHandler, true);
		Subscribe(form.GooglePlusButtonClickEvent, GooglePlusClickHandler, true);
		Subscribe(form.TOSButtonClickEvent, TOSHandler, true);
		Subscribe(form.PrivacyButtonClickEvent, PrivacyHandler, true);
		Subscribe(form.FraudButtonClickEvent, FraudHandler, true);
		Subscribe(form.ParentsButtonClickEvent, ForParentsHandler, true);

		Subscribe(form.HighQualityClickEvent, HighQualityHandler, true);
		Subscribe(form.LowQualityClickEvent, LowQualityHandler, true);
		Subscribe(form.AutoQualityClickEvent, AutoQualityHandler, true);

		Subscribe(form.BenchmarkEvent, BenchmarkEventHandler, true);

		Subscribe(form.TStoreCouponEvent, CouponHandler, true);
		
		// SaveSoundPrefs stores the volumes as strings, and an unparsable or null value falls back
		// to full volume, 1. The reset after TryParse is needed because a failed parse sets the
		// out value to 0, which would mute the sound.
		float musicVolume = 1f;
		if(!float.TryParse(PlayerPrefsManager.GetString("Music_Volume"), out musicVolume))
			musicVolume = 1f;
		
		float sfxVolume = 1f;
		if(!float.TryParse(PlayerPrefsManager.GetString("SFX_Volume"), out sfxVolume))
			sfxVolume = 1f;
		
		form.SetMusicVolume(musicVolume);
		form.SetSFXVolume(sfxVolume);

		form.SetQuality(AssetDownloaderSettings.GetQuality());
	}

	/// <summary>
	/// The tool is torn down first, which saves sound prefs through Destroy, and only then does the
	/// benchmark start. If App has no instance, only the teardown happens.
	/// </summary>
	private void BenchmarkEventHandler(UIEventArgs args)
	{
		Destroy();
		if(App.isInstantinated)
			App.Instance.StartBenchmark();
	}

	public override void AddAllForms()
	{

		AddForm(typeof(UIFormSettings).Name);

	}

	public override void RemoveAllForms()
	{
		CloseFormProxy<UIFormSettings>();
	}
	#endregion

	#region ViewHandler

	/// <summary>
	/// Re-runs a setup callback on the open settings form so its Facebook indicator matches
	/// SocialUser.has_fb(). A null form instance is skipped.
	/// </summary>
	private void UpdateFBState()
	{
		SetupUIForm<UIFormSettings>((p, a) =>
		{
			var form = p.GetFormInstance<UIFormSettings>();
			if (form == null)
			{
				return;
			}

			form.UpdateFBState(SocialAPI.Instance.SocialUser.has_fb());
		});
	}

	private void UpdateGoogleState()
	{
		SetupUIForm<UIFormSettings>((p, a) =>
		{
			var form = p.GetFormInstance<UIFormSettings>();
			if (form == null)
			{
				return;
			}

			form.UpdateGoogleState(SocialAPI.Instance.SocialUser.has_gc());
		});
	}


	#endregion

	/// <summary>
	/// Both failure and success only refresh the indicator, which comes from SocialUser and not
	/// from the event payload.
	/// </summary>
	private void FacebookFailedHandler(FxError err)
	{
		zalleZo.Warn(this, "Facebook connection failed");
		UpdateFBState();
	}

	private void FacebookInitializedHandler(SocialAPI.User user)
	{
		zalleZo.Debug(this, "Facebook initialized");
		UpdateFBState();
	}

	private void GoogleFailedHandler(string err)
	{
		zalleZo.Warn(this, "Google connection failed");
		UpdateGoogleState();
	}

	private void GoogleInitializedHandler(SocialAPI.User user)
	{
		zalleZo.Debug(this, "Google Initialized");
		UpdateGoogleState();
	}

	#region TStore

	/// <summary>
	/// Any existing child tool is removed before the coupon tool is set up and attached, so the
	/// coupon tool replaces whatever child was open.
	/// </summary>
	private void CouponHandler(UIEventArgs args)
	{
		RemoveChildTool();
		var childTool = new TStoreCouponTool(View);
		childTool.SetupTool();
		AddChildTool(childTool);
	}

	#endregion

	/// <summary>
	/// Toggles the link. If Facebook is connected it disconnects, and the Disconnected callback
	/// refreshes the indicators. Otherwise it starts a connection without a dialog and leaves the
	/// indicator to the SocialAPI event handlers.
	/// </summary>
	private void FacebookClickHandler(UIEventArgs args)
	{
		if (SocialAPI.Instance.SocialUser.has_fb())
		{
			zalleZo.Debug(this, "Disconnect from Facebook");
			MonoSingleton<SocialAPI>.Instance.DisconnectFB(Disconnected);
		}
		else
		{
			zalleZo.Debug(this, "Connect to Facebook");
			MonoSingleton<SocialConnectionHelper>.Instance.ConnectToFacebookWithoutDialog();
		}
	}

	private void GooglePlusClickHandler(UIEventArgs args)
	{
		if (SocialAPI.Instance.SocialUser.has_gc())
		{
			zalleZo.Debug(this, "Disconect from Google");
			MonoSingleton<SocialAPI>.Instance.DisconnectGC(Disconnected);
		}
		else
		{
			zalleZo.Debug(this, "Connect to Google");
			MonoSingleton<SocialConnectionHelper>.Instance.ConnectToGCWithoutDialog();
		}
	}

	private void SupportHandler(UIEventArgs args)
	{
		MonoSingleton<EmailManager>.Instance.composeZenDeskSupportEmail();        
	}

	/// <summary>
	/// The faq entry is a format string whose {0} becomes the current locale; a template
	/// ".../{0}/faq" with locale "en" gives ".../en/faq". With no faq entry the default is empty,
	/// so only the warning runs.
	/// </summary>
	private void FAQHandler(UIEventArgs args)
	{
		var urlsDict = LibProcessor.GetConfigUrlsByName("settings");
		string address = String.Format((string)urlsDict.GetValueOrDefault("faq", String.Empty), App.Instance.GetCurrentLocaleNotSafe());
		if (!String.IsNullOrEmpty(address))
		{
			Etcetera.showWebView(address);
		}
		else
		{
			zalleZo.Warn(this, "FAQ url is empty");
		}
	}

	/// <summary>
	/// A missing tos entry falls back to a built-in URL that has no {0}, so the locale is not
	/// inserted. The empty branch runs only when the configured value itself is empty.
	/// </summary>
	private void TOSHandler(UIEventArgs args)
	{
		var urlsDict = LibProcessor.GetConfigUrlsByName("settings");
		string url = String.Format((string)urlsDict.GetValueOrDefault("tos", "http://legal.example/posts/tos.html"), App.Instance.GetCurrentLocaleNotSafe());
		if (!String.IsNullOrEmpty(url))
		{
			Etcetera.showWebView(url);
		}
		else
		{
			zalleZo.Warn(this, "Term Of Sevices url is empty");
		}
	}

	/// <summary>
	/// Same pattern as TOSHandler, using the privacy key and its default.
	/// </summary>
	private void PrivacyHandler(UIEventArgs args)
	{
		var urlsDict = LibProcessor.GetConfigUrlsByName("settings");
		string url = String.Format((string)urlsDict.GetValueOrDefault("privacy", "http://legal.example/posts/pp.html"), App.Instance.GetCurrentLocaleNotSafe());
		if (!String.IsNullOrEmpty(url))
		{
			Etcetera.showWebView(url);
		}
		else
		{
			zalleZo.Warn(this, "Privacy Policy url is empty");
		}
	}
	
	/// <summary>
	/// Same pattern as TOSHandler, using the fraud key and its default.
	/// </summary>
	private void FraudHandler(UIEventArgs args)
	{
		var urlsDict = LibProcessor.GetConfigUrlsByName("settings");
		string url = String.Format((string)urlsDict.GetValueOrDefault("fraud", "http://legal.example/posts/fraud.html"), App.Instance.GetCurrentLocaleNotSafe());
		if (!String.IsNullOrEmpty(url))
		{
			Etcetera.showWebView(url);
		}
		else
		{
			zalleZo.Warn(this, "Fraud Complaints url is empty");
		}
	}
	
	/// <summary>
	/// Same pattern as TOSHandler, using the forparents key and its default.
	/// </summary>
	private void ForParentsHandler(UIEventArgs args)
	{
		var urlsDict = LibProcessor.GetConfigUrlsByName("settings");
		string url = String.Format((string)urlsDict.GetValueOrDefault("forparents", "http://legal.example/posts/forparents.html"), App.Instance.GetCurrentLocaleNotSafe());
		if (!String.IsNullOrEmpty(url))
		{
			Etcetera.showWebView(url);
		}
		else
		{
			zalleZo.Warn(this, "Fraud Complaints url is empty");
		}
	}

	#region HighQuality

	/// <summary>
	/// The chosen quality travels in UIEventArgsWithObj into the yes/no box, and nothing is stored
	/// until the yes handler runs. The Low and Auto handlers below differ only in the value they
	/// pass.
	/// </summary>
	private void HighQualityHandler(UIEventArgs args)
	{
		zalleZo.Debug(this, "HighQualityHandler");
		AddMessageBoxTool(true, SetupFormMessageBoxYesNoToQualityChange, new UIEventArgsWithObj(args.SenderForm, EAssetDownloaderSettingsQuality.HIGH) , YesToQualityChangeClickHandler, NoToQualityChangeClickHandler, null, true);
	}

	private void LowQualityHandler(UIEventArgs args)
	{
		zalleZo.Debug(this, "LowQualityHandler. " + args.SenderForm.ToString());
		AddMessageBoxTool(true, SetupFormMessageBoxYesNoToQualityChange, new UIEventArgsWithObj(args.SenderForm, EAssetDownloaderSettingsQuality.LOW), YesToQualityChangeClickHandler, NoToQualityChangeClickHandler, null, true);
	}

	private void AutoQualityHandler(UIEventArgs args)
	{
		zalleZo.Debug(this, "AutoQualityHandler");
		AddMessageBoxTool(true, SetupFormMessageBoxYesNoToQualityChange, new UIEventArgsWithObj(args.SenderForm, EAssetDownloaderSettingsQuality.AUTO), YesToQualityChangeClickHandler, NoToQualityChangeClickHandler, null, true);
	}

	/// <summary>
	/// Stores the quality and redraws the buttons only when the value actually changes; choosing
	/// the current quality just logs a warning.
	/// </summary>
	private void SetNewQuality(EAssetDownloaderSettingsQuality quality)
	{
		EAssetDownloaderSettingsQuality queality = AssetDownloaderSettings.GetQuality();
		if (queality != quality)
		{
			AssetDownloaderSettings.SetQuality(quality);
			UpdateRadioButtons();
		}
		else
		{
			zalleZo.Warn(this, "Trying to set same quality. Doing nothing. " + quality.ToString());
		}
	}

	/// <summary>
	/// Reads the quality back from the event args to fill the message box. If the args carry no
	/// quality value, the box is left without a message.
	/// </summary>
	private void SetupFormMessageBoxYesNoToQualityChange(UIFormProxy proxy, UIEventArgs args)
	{
		var instance = proxy.GetFormInstance<UIFormMessageBox>();
		if (instance == null)
		{
			zalleZo.Warn(this, "Proxy form is null");
			return;
		}
		EAssetDownloaderSettingsQuality quality;
		if (UIEventArgsWithObj.GetParamEnum(args, out quality))
		{
			instance.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, GlobalConstants.DialogStrings.ChangeQualityTitle, GlobalConstants.DialogStrings.ChangeQualityPrompt, quality, null, UIFormMessageBox.WindowMode.Normal, ResourceType.none);
		}
		else
		{
			zalleZo.Warn(this, "eventArgs are null");
		}
	}

	private void YesToQualityChangeClickHandler(UIEventArgs args)
	{
		EAssetDownloaderSettingsQuality quality;
		if (UIEventArgsWithObj.GetParamEnum(args, out quality))
		{
			SetNewQuality(quality);
		}
	}
	
	/// <summary>
	/// Declining re-syncs the radio buttons with the stored quality, which undoes the button the
	/// user clicked.
	/// </summary>
	private void NoToQualityChangeClickHandler(UIEventArgs args)
	{
		UpdateRadioButtons();
	}

	private void UpdateRadioButtons()
	{
		SetupUIForm<UIFormSettings>((p, a) =>
		{
			var instance = p.GetFormInstance<UIFormSettings>();
			if (instance != null)
			{
				instance.SetQuality(AssetDownloaderSettings.GetQuality());
			}
		});
	}

	#endregion
	
	
	#region Volume
	
	/// <summary>
	/// The param must be a boxed float, or the unboxing cast throws. The volume is applied live
	/// only when MasterAudio exists, and SaveSoundPrefs persists it later.
	/// </summary>
	private void MusicVolumeChangedHandler(UIEventArgs args)
	{
		var argsWithData = args as UIEventArgsWithObj;
		if (argsWithData != null)
		{
			float data = (float)argsWithData.param;

			if (MasterAudio.SafeInstance != null)
			{
				MasterAudio.PlaylistMasterVolume = data;
			}
		}
	}
	
	private void SFXVolumeChangedHandler(UIEventArgs args)
	{
		var argsWithData = args as UIEventArgsWithObj;
		if (argsWithData != null)
		{
			float data = (float)argsWithData.param;
			MasterAudioConstants.SetGlobalSFXValue(data);
		}
	}
	
	#endregion
	
	private void SelectLanguageHandler(UIEventArgs args)
	{
		var childTool = new LanguageSelectTool (View);
		childTool.SetupTool ();
		AddChildTool (childTool);
	}
	
	private void OnCloseHandler(UIEventArgs args)
	{
		Destroy();
	}
	
	/// <summary>
	/// Returns early once _isDestroying is set, so prefs are not saved twice. Sound prefs are saved
	/// and the main builder's sound button is refreshed before base.Destroy runs.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (_isDestroying)
		{
			return;
		}
		SaveSoundPrefs();
		
		var tool = View.ActiveTool as MainBuilderTool;
		if (tool != null)
		{
			tool.RefreshSoundButton();
		}
		
		base.Destroy(stopAllJobs);
	}
	
	/// <summary>
	/// Values are written with the current culture's ToString, and SetupFormSettings reads them
	/// back with float.TryParse. With no MasterAudio instance nothing is written, and the earlier
	/// values remain.
	/// </summary>
	private void SaveSoundPrefs()
	{
		//общее количество сохражений в prefs 12/sec, что бы не спамить будем сохранять только здесь
		if (MasterAudio.SafeInstance == null)
		{
			return;
		}
		PlayerPrefsManager.SetString("Music_Volume", MasterAudio.PlaylistMasterVolume.ToString());
		PlayerPrefsManager.SetString("SFX_Volume", MasterAudio.MasterVolumeLevel.ToString());
	}
	
	/// <summary>
	/// Serves as the callback for both disconnects, so it refreshes the Facebook and Google
	/// indicators alike.
	/// </summary>
	private void Disconnected()
	{
		zalleZo.Debug(this, "Disconnected]");
		UpdateFBState();
		UpdateGoogleState();
	}
}
