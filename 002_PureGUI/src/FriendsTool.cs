/*
 * Runs the friends and settings panel of the map view: it opens the UIFormFriends form, wires the
 * form's many UI events to handlers, and reacts to Facebook and Google sign-in events from
 * SocialAPI. Form updates go through SetupUIForm callbacks that look up the live form instance and
 * do nothing when it is gone. The tab choice is kept in a static field, so it carries over between
 * instances of the tool. Volume and quality settings are loaded into the form when it opens,
 * quality changes need a yes/no confirmation, and the sound volumes are saved to player prefs when
 * the tool is destroyed.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class FriendsTool : ToolBase
{
  /// <summary>
  /// Tabs of the friends form; the value is passed to the form's SetupTabModeButtons to choose
  /// which tab's buttons show as active.
  /// </summary>
  public enum TabMode
  {
    friends,
    squads,
    settings,
  }

  /// <summary>
  /// Static, so it outlives one tool instance: reopening the tool with the one-argument constructor
  /// shows the tab that was last chosen, starting with settings.
  /// </summary>
  private static FriendsTool.TabMode _tabMode = FriendsTool.TabMode.settings;

  public FriendsTool(MapView view) : base (view) {}

  public FriendsTool(MapView view, FriendsTool.TabMode mode)
    : base (view) {
    _tabMode = mode;
  }

  /// <summary>
  /// Acts only when type matches the UIFormFriends class name; any other name is ignored, and
  /// nothing happens when the form manager has no proxy for that form.
  /// </summary>
  public override void AddForm (string type)
  {
    if (type == typeof(UIFormFriends).Name) {
      UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormFriends));
      if (proxy != null) {
        AddFormProxy(proxy);
        SetupUIFormAndSetModal<UIFormFriends>(SetupFormFriends, null);
        proxy.ShowOrHide(true, string.Empty);
      }
    }
  }

  /// <summary>
  /// Runs as the setup callback of the modal form, so every subscription and initial value is
  /// applied before the proxy is shown.
  /// </summary>
  private void SetupFormFriends(UIFormProxy proxy, UIEventArgs args) {
    UIFormFriends form = proxy.GetFormInstance<UIFormFriends>();
    if (form != null) {
      Subscribe(form.CloseEvent, CloseHandler);
      Subscribe(form.VisitEvent, VisitHandler);
      Subscribe(form.ViewSquadEvent, ViewSquadHandler);
      Subscribe(form.InviteEvent, InviteHandler);
      Subscribe(form.AchievementsEvent, AchievmentsHandler);
      Subscribe(form.FbInviteEvent, FBInviteHandler);
      Subscribe(form.GpInviteEvent, GpInviteHandler);
      Subscribe(form.FriendsTabEvent, FriendsTabButtonHandler);
      Subscribe(form.SquadsTabEvent, SquadsTabButtonHandler);
      Subscribe(form.SettingsTabEvent, SettingsTabBattonHandler);
      Subscribe(form.SupportClickEvent, SupportHandler);
      Subscribe(form.FAQClickEvent, FAQHandler);
      Subscribe(form.TOSButtonClickEvent, TOSHandler);
      Subscribe(form.PrivacyButtonClickEvent, PrivacyHandler);
      Subscribe(form.FraudButtonClickEvent, FraudHandler);
      Subscribe(form.ParentsButtonClickEvent, ForParentsHandler);
      Subscribe(form.LanguageSelectEvent, SelectLanguageHandler);
      Subscribe(form.SFXValueChangedEvent, SFXVolumeChangedHandler);
      Subscribe(form.MusicValueChangedEvent, MusicVolumeChangedHandler);
      Subscribe(form.HighQualityClickEvent, HighQualityHandler);
      Subscribe(form.LowQualityClickEvent, LowQualityHandler);
      Subscribe(form.AutoQualityClickEvent, AutoQualityHandler);
      Subscribe(form.BenchmarkEvent, BenchmarkEventHandler);
      Subscribe(form.FacebookButtonClickEvent, FacebookClickHandler);
      Subscribe(form.GooglePlusButtonClickEvent, GooglePlusClickHandler);
      Subscribe(form.CouponEvent, CouponHandler);

      // Volumes are stored as strings; a missing or unparsable entry falls back to full volume 1,
      // while a stored "0.5" parses to 0.5.
      float musicVol;
      if (!float.TryParse(PlayerPrefsManager.GetString("Music_Volume"), out musicVol))
        musicVol = 1;
      float sfxVol;
      if (!float.TryParse(PlayerPrefsManager.GetString("SFX_Volume"), out sfxVol))
        sfxVol = 1;
      form.SetMusicVolume(musicVol);
      form.SetSFXVolume(sfxVol);
      form.SetQuality(AssetDownloaderSettings.GetQuality());

      form.UpdateWidgets();
      form.SetupTabModeButtons(_tabMode);
      // Loads the friend list and then fills both the friends and squads scrolls, so the form
      // starts with current data whichever tab is active.
      RefreshScrolls();
    }
  }

  public override void AddAllForms ()
  {
    AddForm(typeof(UIFormFriends).Name);
  }

  public override void RemoveAllForms ()
  {
    CloseFormProxy<UIFormFriends>();
  }

  /// <summary>
  /// Sign-in events are hooked only when SocialAPI already exists; UnsubscribeToEvents removes the
  /// same six handlers under the same check.
  /// </summary>
  protected override void Initialize()
  {
    if (SocialAPI.isInstantinated) {
      // social setup
      SocialAPI.fbFailEvent += FacebookFailedHandler;
      SocialAPI.fbInitializedEvent += FacebookInitializedHandler;
      SocialAPI.fbFriendsGotEvent += RefreshScrolls;
      SocialAPI.gcFailEvent += GoogleFailedHandler;
      SocialAPI.gcInitializedEvent += GoogleInitializedHandler;
      SocialAPI.gcFriendsGotEvent += RefreshScrolls;
    }
  }

  protected override void UnsubscribeToEvents()
  {
    if (SocialAPI.isInstantinated) {
      SocialAPI.fbFailEvent -= FacebookFailedHandler;
      SocialAPI.fbInitializedEvent -= FacebookInitializedHandler;
      SocialAPI.fbFriendsGotEvent -= RefreshScrolls;
      SocialAPI.gcFailEvent -= GoogleFailedHandler;
      SocialAPI.gcInitializedEvent -= GoogleInitializedHandler;
      SocialAPI.gcFriendsGotEvent -= RefreshScrolls;
    }
  }

  private void CouponHandler(UIEventArgs args) {
    // The existing child tool is removed first so the coupon tool becomes the single child.
    RemoveChildTool(false);
    TStoreCouponTool tool = new TStoreCouponTool(View);
    tool.SetupTool();
    AddChildTool(tool);
  }

  private void GoogleInitializedHandler(SocialAPI.User obj)
  {
    zalleZo.Debug(this, "[FriendsTool] Google Initialized");
    UpdateSocialState();
  }

  private void GoogleFailedHandler(string obj)
  {
    zalleZo.Warn(this, "[FriendsTool] Google connection failed");
    UpdateSocialState();
  }

  /// <summary>
  /// Clicking the tab that is already active does nothing; the stored tab changes only when the
  /// form instance is found.
  /// </summary>
  private void FriendsTabButtonHandler(UIEventArgs arg) {
    if (_tabMode == FriendsTool.TabMode.friends) {
      return;
    }
    SetupUIForm<UIFormFriends>((p, a) => {
        var form = p.GetFormInstance<UIFormFriends>();
        if (form == null)
          return;
        _tabMode = FriendsTool.TabMode.friends;
        form.SetupTabModeButtons(_tabMode);
      }, null, false);
  }

  private void SquadsTabButtonHandler(UIEventArgs args) {
    if (_tabMode == FriendsTool.TabMode.squads) {
      return;
    }
    SetupUIForm<UIFormFriends>((p, a) => {
        var form = p.GetFormInstance<UIFormFriends>();
        if (form == null)
          return;
        _tabMode = FriendsTool.TabMode.squads;
        form.SetupTabModeButtons(_tabMode);
        // The squads tab reloads its list from FavouriteSquads each time it is entered, while the
        // friends tab relies on RefreshScrolls.
        form.RefreshSquadsScroll(FavouriteSquads.instance.Squads);
      }, null, false);
  }

  private void SettingsTabBattonHandler(UIEventArgs args) {
    if (_tabMode == FriendsTool.TabMode.settings) {
      return;
    }
    SetupUIForm<UIFormFriends>((p, a) => {
        var form = p.GetFormInstance<UIFormFriends>();
        if (form == null)
          return;
        _tabMode = FriendsTool.TabMode.settings;
        form.SetupTabModeButtons(_tabMode);
      }, null, false);
  }

  private void SupportHandler(UIEventArgs args) {
    EmailManager.instance.composeZenDeskSupportEmail();
  }

  /// <summary>
  /// Reads the "faq" entry of the settings URL config and inserts the current locale at its {0}
  /// placeholder; with no entry the format string is empty, so the empty-URL warning is logged
  /// instead of opening a web view.
  /// </summary>
  private void FAQHandler(UIEventArgs args) {
    var configUrls = LibProcessor.GetConfigUrlsByName("settings");
    string url2 = string.Format(configUrls.GetValueOrDefault("faq", string.Empty) as string, App.instance.GetCurrentLocaleNotSafe());
    if(!string.IsNullOrEmpty(url2))
      Etcetera.showWebView(url2);
    else
      zalleZo.Warn(this, "FAQ url is empty");
  }

  private void TOSHandler(UIEventArgs args) {
    var configUrls = LibProcessor.GetConfigUrlsByName("settings");
    // Same lookup as FAQHandler, but a missing "tos" entry falls back to a built-in address, so
    // the result is empty only if the config holds an empty string.
    string url2 = string.Format(configUrls.GetValueOrDefault("tos", "http://legal.publisher.example/posts/tos.html") as string, App.instance.GetCurrentLocaleNotSafe());
    if(!string.IsNullOrEmpty(url2))
      Etcetera.showWebView(url2);
    else
      zalleZo.Warn(this, "Term Of Sevices url is empty");
  }

  private void PrivacyHandler(UIEventArgs args) {
    var configUrls = LibProcessor.GetConfigUrlsByName("settings");
    // Same lookup pattern with the "privacy" key and its own built-in fallback.
    string url2 = string.Format(configUrls.GetValueOrDefault("privacy", "http://legal.publisher.example/posts/pp.html") as string, App.instance.GetCurrentLocaleNotSafe());
    if(!string.IsNullOrEmpty(url2))
      Etcetera.showWebView(url2);
    else
      zalleZo.Warn(this, "Privacy Policy url is empty");
  }

  private void FraudHandler(UIEventArgs args) {
    var configUrls = LibProcessor.GetConfigUrlsByName("settings");
    // Same lookup pattern with the "fraud" key and its own built-in fallback.
    string url2 = string.Format(configUrls.GetValueOrDefault("fraud", "http://legal.publisher.example/posts/fraud.html") as string, App.instance.GetCurrentLocaleNotSafe());
    if(!string.IsNullOrEmpty(url2))
      Etcetera.showWebView(url2);
    else
      zalleZo.Warn(this, "Fraud Complaints url is empty");
  }

  private void ForParentsHandler(UIEventArgs args) {
    var configUrls = LibProcessor.GetConfigUrlsByName("settings");
    // Same lookup pattern with the "forparents" key and its own built-in fallback.
    string url2 = string.Format(configUrls.GetValueOrDefault("forparents", "http://legal.publisher.example/posts/forparents.html") as string, App.instance.GetCurrentLocaleNotSafe());
    if(!string.IsNullOrEmpty(url2))
      Etcetera.showWebView(url2);
    else
      zalleZo.Warn(this, "For Parents url is empty");
  }

  private void SelectLanguageHandler(UIEventArgs args)
  {
    // Unlike CouponHandler, no child tool is removed before the language tool is added.
    LanguageSelectTool tool = new LanguageSelectTool(View);
    tool.SetupTool();
    AddChildTool(tool);
  }

  private void MusicVolumeChangedHandler(UIEventArgs args) {
    UIEventArgsWithObj objParam = args as UIEventArgsWithObj;
    if (objParam != null){
      // The event parameter is unboxed as a float volume; music volume is applied only while a
      // MasterAudio instance exists, so the change is skipped otherwise.
      float val = (float)objParam.param;
      if(DarkTonic.MasterAudio.MasterAudio.SafeInstance != null) {
        DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = val;
      }
    }
  }

  private void SFXVolumeChangedHandler(UIEventArgs args) {
    UIEventArgsWithObj objParam = args as UIEventArgsWithObj;
    if (objParam != null){
      float val = (float)objParam.param;
      // Sound-effect volume goes through MasterAudioConstants rather than the MasterAudio playlist
      // volume used for music.
      MasterAudioConstants.SetGlobalSFXValue(val);
    }
  }

  private void HighQualityHandler(UIEventArgs args) {
    zalleZo.Debug(this, "HighQualityHandler");
    // The chosen quality travels inside the event arguments to the message box, where both the
    // setup callback and the Yes handler read it back with GetParamEnum.
    AddMessageBoxTool(true, SetupFormMessageBoxYesNoToQualityChange, new UIEventArgsWithObj(args.SenderForm, EAssetDownloaderSettingsQuality.HIGH), YesToQualityChangeClickHandler, NoToQualityChangeClickHandler);
  }

  private void LowQualityHandler(UIEventArgs args) {
    zalleZo.Debug(this, "LowQualityHandler. " + args.SenderForm.ToString());
    AddMessageBoxTool(true, SetupFormMessageBoxYesNoToQualityChange, new UIEventArgsWithObj(args.SenderForm, EAssetDownloaderSettingsQuality.LOW), YesToQualityChangeClickHandler, NoToQualityChangeClickHandler);
  }

  private void AutoQualityHandler(UIEventArgs args) {
    zalleZo.Debug(this, "AutoQualityHandler");
    AddMessageBoxTool(true, SetupFormMessageBoxYesNoToQualityChange, new UIEventArgsWithObj(args.SenderForm, EAssetDownloaderSettingsQuality.AUTO), YesToQualityChangeClickHandler, NoToQualityChangeClickHandler);
  }

  /// <summary>
  /// Fills the yes/no box with the quality prompt and passes the requested quality along; when the
  /// arguments carry no quality enum the box is left without a message and only a warning is
  /// logged.
  /// </summary>
  private void SetupFormMessageBoxYesNoToQualityChange(UIFormProxy proxy, UIEventArgs args) {
    UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
    if (form == null) {
      zalleZo.Warn(this, "Proxy form is null");
      return;
    }
    EAssetDownloaderSettingsQuality value;
    if (UIEventArgsWithObj.GetParamEnum(args, out value)) {
      form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, GlobalConstants.DialogStrings.ChangeQualityTitle, GlobalConstants.DialogStrings.ChangeQualityPrompt, value );
    } else {
      zalleZo.Warn(this, "eventArgs are null");
    }
  }

  private void YesToQualityChangeClickHandler(UIEventArgs args) {
    EAssetDownloaderSettingsQuality q;
    if (UIEventArgsWithObj.GetParamEnum(args, out q)) {
      SetNewQuality(q);
    }
  }

  /// <summary>
  /// Declining puts the form's quality selection back to the stored setting.
  /// </summary>
  private void NoToQualityChangeClickHandler(UIEventArgs args) {
    UpdateRadioButtons();
  }

  /// <summary>
  /// Saving the same quality as the stored one is skipped with a warning; otherwise the new value
  /// is stored and the form's radio buttons are synced to it.
  /// </summary>
  private void SetNewQuality(EAssetDownloaderSettingsQuality quality) {
    var current = AssetDownloaderSettings.GetQuality();
    if (current == quality) {
      zalleZo.Warn(this, "Trying to set same quality. Doing nothing. " + quality.ToString());
      return;
    }
    AssetDownloaderSettings.SetQuality(quality);
    UpdateRadioButtons();
  }

  private void UpdateRadioButtons()
  {
    SetupUIForm<UIFormFriends>((p, a) => {
        var form = p.GetFormInstance<UIFormFriends>();
        if (form != null) {
          form.SetQuality(AssetDownloaderSettings.GetQuality());
        }
      }, null, false);
  }

  /// <summary>
  /// Called after any Facebook or Google sign-in success, failure or disconnect so the widgets and
  /// both connection indicators match the current user.
  /// </summary>
  private void UpdateSocialState()
  {
    SetupUIForm<UIFormFriends>((p, a) => {
        var form = p.GetFormInstance<UIFormFriends>();
        if (form != null) {
          form.UpdateWidgets();
          form.UpdateFBState(SocialAPI.instance.SocialUser.has_fb());
          form.UpdateGoogleState(SocialAPI.instance.SocialUser.has_gc());
        }
      }, null, false);
  }

  private void BenchmarkEventHandler(UIEventArgs args) {
    // The tool is destroyed before the benchmark starts, which also saves the sound settings; the
    // benchmark starts only if the App instance exists.
    Destroy(false);
    if (App.isInstantinated) {
      App.instance.StartBenchmark();
    }
  }

  private void FacebookInitializedHandler(SocialAPI.User user)
  {
    zalleZo.Debug(this, "[FriendsTool] Facebook initialized");
    UpdateSocialState();
  }

  private void FacebookFailedHandler(FxError error)
  {
    zalleZo.Warn(this, "[FriendsTool] Facebook connection failed");
    
    UpdateSocialState();
  }

  /// <summary>
  /// Hooked to both the Facebook and Google friend-list events and also called on open and after a
  /// disconnect; the form is refreshed only after bindFriends invokes its callback.
  /// </summary>
  private void RefreshScrolls() {
    // we always update scrolls data
    SocialAPI.instance.bindFriends(()=>
      {
        SetupUIForm<UIFormFriends>((p, a) => {
            var form = p.GetFormInstance<UIFormFriends>();
            if (form != null){
              form.RefreshFriendsScroll(SocialAPI.instance.GetFriends());
              form.RefreshSquadsScroll(FavouriteSquads.instance.Squads);
            }
          }, null, false);
      }
      );
  }

  private void VisitHandler(UIEventArgs args)
  {
    // The event parameter is taken to be a SocialAPI.Friend, and its name is passed as both
    // arguments to Visit.
    SocialAPI.Friend friend = (args as UIEventArgsWithObj).param as SocialAPI.Friend;
    Visit(friend.name, friend.name);
  }

  private void ViewSquadHandler(UIEventArgs args)
  {
    int squadId = (int)(args as UIEventArgsWithObj).param;
    // For the player's own squad, with a squad object on the map and at least a level-one squad
    // builder, a SquadTool opens as a child of the view's active tool and this method returns
    // early.
    if (squadId == LibModel.instance.squadId) {
      MapObject obj = View.FindSquad();
      if (obj != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt()) {
        ToolBase current = View.ActiveTool;
        current.RemoveChildTool();
        SquadTool squadTool = new SquadTool(current.GetToolView(), obj);
        squadTool.SetupTool();
        current.AddChildTool(squadTool);

        return;
      }
    }

    // Any other squad, or the player's own squad when the early path does not apply, opens
    // SquadInfoTool, but only when the active tool is a MainBuilderTool whose login check passes.
    RemoveChildTool();
    if (View.ActiveTool != null && View.ActiveTool is MainBuilderTool &&
      (View.ActiveTool as MainBuilderTool).OpenLoginCheck()) {
      SquadInfoTool tool = new SquadInfoTool(View, null, squadId);
      tool.SetupTool();
      AddChildTool(tool);
    }
  }

  private void InviteHandler(UIEventArgs args)
  {
    SocialAPI.Friend friend = (args as UIEventArgsWithObj).param as SocialAPI.Friend;
    MapObject squadObj = View.FindSquad();
    // An invitation is sent only when the helper allows inviting this friend and the player's
    // squad exists on the map; after sending, a message is shown and the form menu is closed.
    if (InviteToSquadHelper.CanSendInvitation(friend.name) && squadObj != null) {
      SquadInviteFriend action = new SquadInviteFriend(squadObj.Code, squadObj.State, squadObj.ObjectId, friend.name);
      ExecuteAction(action);
      ShowMessage(GlobalConstants.FormFriendsStrings.InvitationHasBeenSent);
      SetupUIForm<UIFormFriends>((p, a) => {
          var form = p.GetFormInstance<UIFormFriends>();
          if (form != null) {
            form.CloseMenu();
          }
        }, null, false);
    }
  }

  private void FBInviteHandler(UIEventArgs args)
  {
    // When Facebook is already connected, the invite dialog opens; otherwise the click starts a
    // Facebook connection and no invite is sent.
    if (SocialAPI.instance.SocialUser.has_fb())
      SocialAPI.instance.fbInviteDialog();
    else
      SocialConnectionHelper.instance.ConnectToFacebookWithoutDialog();
  }

  private void GpInviteHandler(UIEventArgs args)
  {
    if (SocialAPI.instance.SocialUser.has_gc()) {
      // Google invites need the Android social implementation; on any other implementation only an
      // error is logged.
      if (SocialAPI.instance.SocialAPIImpl is SocialAPI_Android) {
        SocialAPI.instance.sendAndroidInviteFromCurrentUser(GlobalConstants.ShareStrings.GPSInviteTitle, GlobalConstants.ShareStrings.GPSInviteGiftMessage, GlobalConstants.ShareStrings.GPSInviteCallToActionText);
      } else {
        zalleZo.Error(this, "Trying to use google api not on android");  
      }
    } else {
      zalleZo.Debug(this, "[FriendsTool] Connect to Google");

      SocialConnectionHelper.instance.ConnectToGCWithoutDialog();
    }
  }

  private void AchievmentsHandler(UIEventArgs args)
  {
    // The achievements screen opens only with a Google connection, but the connection dialog check
    // runs either way.
    if (SocialConnectionHelper.instance.CheckConnection(SocialType.gc)) {
      SocialAPI.instance.showAchievementGUI();
    }
    SocialConnectionHelper.instance.ShowConnectionDialogIfNeeded();
  }

  private void CloseHandler(UIEventArgs args)
  {
    Destroy(false);
  }

  private void FacebookClickHandler(UIEventArgs args)
  {
    // Works as a toggle: a connected user is disconnected, and Disconnected refreshes the form
    // once the disconnect callback runs; otherwise a Facebook connection is started.
    if (SocialAPI.instance.SocialUser.has_fb()) {
      zalleZo.Debug(this, "Disconnect from Facebook");
      SocialAPI.instance.DisconnectFB(()=>
        {Disconnected();});
    } else {
      zalleZo.Debug(this, "Connect to Facebook");

      SocialConnectionHelper.instance.ConnectToFacebookWithoutDialog();
    }
  }

  private void GooglePlusClickHandler(UIEventArgs args)
  {
    // Same toggle as FacebookClickHandler, applied to the Google connection.
    if (SocialAPI.instance.SocialUser.has_gc()) {
      zalleZo.Debug(this, "Disconect from Google");
      SocialAPI.instance.DisconnectGC(()=>
        {Disconnected();});
    } else {
      zalleZo.Debug(this, "Connect to Google");

      SocialConnectionHelper.instance.ConnectToGCWithoutDialog();
    }
  }

  /// <summary>
  /// Refreshes the connection indicators and reloads the friend and squad lists, since
  /// disconnecting changes which friends are available.
  /// </summary>
  private void Disconnected() {
    zalleZo.Debug(this, "Disconnected]");
    UpdateSocialState();
    RefreshScrolls();
  }

  /// <summary>
  /// Updates only the Facebook indicator, unlike UpdateSocialState, which refreshes all widgets and
  /// both indicators.
  /// </summary>
  private void UpdateFBState()
  {
    SetupUIForm<UIFormFriends>((p, a) => {
        var form = p.GetFormInstance<UIFormFriends>();
        if (form == null)
          return;
        form.UpdateFBState(SocialAPI.instance.SocialUser.has_fb());
      }, null, false);
  }

  private void UpdateGoogleState()
  {
    SetupUIForm<UIFormFriends>((p, a) => {
        var form = p.GetFormInstance<UIFormFriends>();
        if (form == null)
          return;
        form.UpdateGoogleState(SocialAPI.instance.SocialUser.has_gc());
      }, null, false);
  }

  /// <summary>
  /// Sound prefs are saved and the main builder's sound button refreshed before the base teardown
  /// runs, so the button reflects volumes changed in this panel.
  /// </summary>
  public override void Destroy (bool stopAllJobs=false)
  {
    SaveSoundPrefs();
    MainBuilderTool mainBuilderTool = View.ActiveTool as MainBuilderTool;
    if (mainBuilderTool != null) {
      mainBuilderTool.RefreshSoundButton();
    }
    base.Destroy(stopAllJobs);
  }

  private void SaveSoundPrefs()
  {
    // Without a MasterAudio instance nothing is written, so the prefs keep their previous values.
    if (DarkTonic.MasterAudio.MasterAudio.SafeInstance == null)
      return;
    // Values are written as strings to match the float.TryParse reads in SetupFormFriends, and
    // Save writes both entries to storage.
    PlayerPrefsManager.SetString("Music_Volume", DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume.ToString());
    PlayerPrefsManager.SetString("SFX_Volume", DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel.ToString());
    PlayerPrefsManager.Save();
  }
}
