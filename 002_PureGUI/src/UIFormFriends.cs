/*
 * Drives a tabbed social and settings panel: a friends list, a favourite-squads list, and a
 * settings page with help links, audio sliders, graphics quality toggles and account buttons. Each
 * button handler only raises a matching UIAction, and an outside controller pushes state back
 * through the public Refresh, Set and Update methods. Both lists share one ButtonsMenu popup; the
 * row it is open for is held in _friend or _favoriteSquad, and CloseMenu clears both. Scroll
 * events reach the form only after Start subscribes to them, and OnDestroy detaches them. Labels
 * are refilled from GlobalConstants on every enable, with per-platform choices keyed by the
 * platform read at construction.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class UIFormFriends : UIForm
{
    #region Invoked Methods

    /// <summary>
    /// The form raises each of these through InvokeUIAction and does nothing else for them, so the
    /// effect of every click lives in whoever listens.
    /// </summary>
    public UIAction   CloseEvent = new UIAction();
    public UIAction   VisitEvent = new UIAction();
    public UIAction   ViewSquadEvent = new UIAction();
    public UIAction   InviteEvent = new UIAction();
    public UIAction   AchievementsEvent = new UIAction();
    public UIAction   FbInviteEvent = new UIAction();
    public UIAction   GpInviteEvent = new UIAction();
    public UIAction   FriendsTabEvent = new UIAction();
    public UIAction   SquadsTabEvent = new UIAction();
    public UIAction   SettingsTabEvent = new UIAction();
    public UIAction   SupportClickEvent = new UIAction();
    public UIAction   FAQClickEvent = new UIAction();
    public UIAction   TOSButtonClickEvent = new UIAction();
    public UIAction   PrivacyButtonClickEvent = new UIAction();
    public UIAction   FraudButtonClickEvent = new UIAction();
    public UIAction   ParentsButtonClickEvent = new UIAction();
    public UIAction   LanguageSelectEvent = new UIAction();
    public UIAction   MusicValueChangedEvent = new UIAction();
    public UIAction   SFXValueChangedEvent = new UIAction();
    public UIAction   HighQualityClickEvent = new UIAction();
    public UIAction   LowQualityClickEvent = new UIAction();
    public UIAction   AutoQualityClickEvent = new UIAction();
    public UIAction   FacebookButtonClickEvent = new UIAction();
    public UIAction   GooglePlusButtonClickEvent = new UIAction();

    #endregion

    #region Labels

    /// <summary>
    /// Filled with localized strings by InitForm on every OnEnable, and the account button texts
    /// also by UpdateWidgets, UpdateFBState and UpdateGoogleState.
    /// </summary>
    public FxText     SupportButtonText;
    public FxText     FaqButtonText;
    public FxText     TermsOfServices;
    public FxText     Privacy;
    public FxText     Fraud;
    public FxText     Parents;
    public FxText     PlatformDependentText;
    public FxText     SelectLanguageButtonText;
    public FxText     MusicLabelText;
    public FxText     SfxLabelText;
    public FxText     YouArePlayingText;
    public FxText     FacebookButtonText;
    public FxText     GooglePlusButtonText;
    public FxText     GraphicsQualityText;
    public FxText     HighQualityText;
    public FxText     LowQualityText;
    public FxText     AutoQualityText;

    // Friends tab widgets
    public FX_Btn     fbInviteButton;
    public FxText     fbButtonText;
    public FxText     gpButtonText;
    public FxText     titleText;
    public FxText     friendsLoadingText;
    public FxText     squadsLoadingText;
    public FxText     noFavoriteSquadsText;

    /// <summary>
    /// Their move, mouse wheel and populated events are hooked in SubscribeToScrolls; friendsScroll
    /// is also activated in AfterFormOpened.
    /// </summary>
    public UIScrollList friendsScroll;
    public UIScrollList squadsScroll;
    public Slider       MusicSlider;
    public Slider       SFXSlider;

    /// <summary>
    /// One popup shared by friend rows and squad rows; it is set up again on every open, and
    /// CloseMenu hides it.
    /// </summary>
    public UIButtonsMenu ButtonsMenu;
    /// <summary>
    /// menuOffset places the popup for friend rows, squadMenuOffset for favourite-squad rows.
    /// </summary>
    public Vector2       menuOffset;
    public Vector2       squadMenuOffset;

    /// <summary>
    /// UpdateWidgets keeps exactly one of these two active, chosen by whether the social user has
    /// gc.
    /// </summary>
    public GameObject gpIcon;
    public GameObject gpGamepadIcon;

    /// <summary>
    /// Containers for the scroll arrow buttons, shown only when the list content overflows its
    /// viewport.
    /// </summary>
    public GameObject friendsScrollButtons;
    public GameObject squadsScrollButtons;

    public UIResourceSprite Flag; 
    #endregion
    /// <summary>
    /// Read once in the constructor and used by Start, InitForm and SetupTabModeButtons to pick
    /// per-platform content.
    /// </summary>
    private Platforms   platform;

    public UIFormFriends()
    {
        platform = PlatformHelper.currentPlatform();
    }

    #region UIForm

    protected override void Start()
    {
        // Turns every logical group off and then on only the one whose name matches the platform
        // enum's text, so each platform sees just its own widgets.
        DisableAllLogicalGroups();
        EnableLogicalGroup(platform.ToString());

        // Guarded by _subscribedToScrolls, so a second call adds no duplicate handlers.
        SubscribeToScrolls();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Hides without animation and drops any remembered friend or squad, so the form never
        // reopens with a stale popup.
        CloseMenu(false);

        // Labels are reapplied on each enable, so a locale change made while the form was hidden
        // shows up.
        InitForm();

        // The favourite-squads list is rebuilt only when FavouriteSquads reports a pending
        // refresh.
        if (FavouriteSquads.get.shouldRefresh)
            RefreshSquadsScroll(FavouriteSquads.get.Squads);
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        friendsScroll.gameObject.SetActive(true);
    }

    #endregion

    #region Social Menu
    /// <summary>
    /// The popup was placed against a row's rect, so once the list moves it is closed rather than
    /// left at the old spot; the other scroll handlers below do the same.
    /// </summary>
    private void ScrollMoved(UIScrollList scrollList)
    {
        CloseMenu();
    }

    private void SquadScrollMoved(UIScrollList scrollList)
    {
        CloseMenu();
    }

    private void MouseWheelHappendHandler(UIScrollList scrollList)
    {
        CloseMenu();
    }

    public void OnFbInvite()
    {
        InvokeUIAction(FbInviteEvent);
    }

    public void OnGpInvite()
    {
        InvokeUIAction(GpInviteEvent);
    }

    public void OnFacebookClick()
    {
        InvokeUIAction(FacebookButtonClickEvent);
    }

    public void OnGooglePlusClick()
    {
        InvokeUIAction(GooglePlusButtonClickEvent);
    }

    public void OnSupportClick()
    {
        InvokeUIAction(SupportClickEvent);
    }

    public void OnFAQClick()
    {
        InvokeUIAction(FAQClickEvent);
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

    public void OnLanguageSelectClick()
    {
        InvokeUIAction(LanguageSelectEvent);
    }

    public void OnMusicValueChanged(float value)
    {
        // The slider value goes to listeners boxed in UIEventArgsWithObj and must be unboxed as
        // float.
        InvokeUIAction(MusicValueChangedEvent, new UIEventArgsWithObj(this, value));
    }

    public void OnSFXValueChanged(float value)
    {
        InvokeUIAction(SFXValueChangedEvent, new UIEventArgsWithObj(this, value));
    }

    /// <summary>
    /// Besides hiding, clears both selection fields; OnMenu and OnSquadMenu treat a null field as
    /// nothing open, so the next row click opens the popup.
    /// </summary>
    public void CloseMenu(bool animation = true)
    {
        ButtonsMenu.Hide(animation);
        _friend = null;
        _favoriteSquad = null;
    }

    private void FriendsScrollPopulated(UIScrollList scrollList)
    {
        // ContentSizeLessThenScrollSize true means everything fits, so the arrows are hidden.
        friendsScrollButtons.SetActive(!friendsScroll.ContentSizeLessThenScrollSize);
    }

    private void SquadsScrollPopulated(UIScrollList scrollList)
    {
        squadsScrollButtons.SetActive(!squadsScroll.ContentSizeLessThenScrollSize);
    }

    protected override void OnDestroy()
    {
        // The avatar job is stopped before the scroll handlers are removed.
        JobHelper.kill_job(_loadAvatarsJob);
        UnsubscribeFromScrolls();
    }

    #endregion

    #region Friends Tab

    /// <summary>
    /// Stopped through JobHelper in OnDestroy.
    /// </summary>
    private Job             _loadAvatarsJob;
    
    /// <summary>
    /// The friend whose popup is open, or null; read by MenuItemClicked.
    /// </summary>
    private SocialAPI.Friend _friend;
    /// <summary>
    /// The favourite squad whose popup is open, or null; used for the squad id only when _friend is
    /// null.
    /// </summary>
    private SyncData.SquadInfo _favoriteSquad;

    /// <summary>
    /// Reads the social user's fb and gc flags and sets both the friends-tab buttons and the
    /// settings-tab buttons: without fb the friends button reads the connect text, with it the
    /// invite text, while the settings button switches between connect and logout; gc works the
    /// same way with sign-in, invite and disconnect.
    /// </summary>
    public void UpdateWidgets()
    {
        gpButtonText.text          = !MonoSingleton<SocialAPI>.get.SocialUser.has_gc() ?
            GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText : GlobalConstants.FormFriendsStrings.InviteFriendsButtonText;
        gpIcon.SetActive(!MonoSingleton<SocialAPI>.get.SocialUser.has_gc());
        gpGamepadIcon.SetActive(MonoSingleton<SocialAPI>.get.SocialUser.has_gc());

        fbButtonText.text          = !MonoSingleton<SocialAPI>.get.SocialUser.has_fb() ?
            GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText : GlobalConstants.FormFriendsStrings.InviteFriendsButtonText;
        FacebookButtonText.text    = !MonoSingleton<SocialAPI>.get.SocialUser.has_fb() ?
            GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText : GlobalConstants.FormSettingsConstants.LogoutButtonText;
        GooglePlusButtonText.text  = !MonoSingleton<SocialAPI>.get.SocialUser.has_gc() ?
            GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText : GlobalConstants.FormSettingsConstants.DisconnectButtonText;
    }

    public void RefreshFriendsScroll(List<IScrollItemData> data)
    {
        friendsScroll.Refresh(data);
    }

    public void RefreshSquadsScroll(List<IScrollItemData> data)
    {
        squadsScroll.Refresh(data);
        // The "no favourite squads" hint shows when the list is null or has zero items.
        noFavoriteSquadsText.gameObject.SetActive(data == null || data.Count == 0);
    }

    public void OnClose()
    {
        InvokeUIAction(CloseEvent);
    }

    public void OnAchievements()
    {
        InvokeUIAction(AchievementsEvent);
    }

    public void OnFriendsTabButton()
    {
        InvokeUIAction(FriendsTabEvent);
    }

    public void OnSquadsTabButton()
    {
        InvokeUIAction(SquadsTabEvent);
    }
    public void OnSettingsTabButton()
    {
        InvokeUIAction(SettingsTabEvent);
    }

    public void SetMusicVolume(float value)
    {
        // Setting Slider.value raises the slider's onValueChanged when the value changes, so a
        // handler wired to it such as OnMusicValueChanged may run as well.
        MusicSlider.value = value;
    }

    public void SetSFXVolume(float value)
    {
        SFXSlider.value = value;
    }

    public void UpdateFBState(bool has_fb)
    {
        // Same choice as the settings button in UpdateWidgets, but from a flag passed in rather
        // than read from SocialAPI.
        FacebookButtonText.text    = !has_fb ? GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText : GlobalConstants.FormSettingsConstants.LogoutButtonText;
    }

    public void UpdateGoogleState(bool has_gc)
    {
        GooglePlusButtonText.text  = !has_gc ? GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText : GlobalConstants.FormSettingsConstants.DisconnectButtonText;
    }

    /// <summary>
    /// Works as a toggle: clicking the row whose popup is already open closes it; another row moves
    /// the popup there with actions built for that friend.
    /// </summary>
    private void OnMenu(UIFriend friendWidget)
    {
        if (_friend == friendWidget.Friend)
        {
            CloseMenu();
            return;
        }
        _friend = friendWidget.Friend;

        // Anchors the popup to the clicked row inside friendsScroll, shifted by menuOffset and
        // aligned to the bottom.
        ButtonsMenu.SetupButtonsWidgetCustomCenter(friendWidget.rectTransform,
                                                    friendsScroll, menuOffset,
                                                    true,
                                                    UIButtonsMenu.VerticalAlingmentMode.Bottom,
                                                    GetButtonsMenuActions(_friend));
        ButtonsMenu.Show();
    }

    /// <summary>
    /// Same toggle as OnMenu, for favourite-squad rows, with a menu that offers only ViewSquad.
    /// </summary>
    private void OnSquadMenu(UIFavoriteSquadWidget widget)
    {
        if (_favoriteSquad == widget.Squad)
        {
            CloseMenu();
            return;
        }
        _favoriteSquad = widget.Squad;

        ButtonsMenu.SetupButtonsWidgetCustomCenter(widget.rectTransform,
                                                    squadsScroll, squadMenuOffset,
                                                    true,
                                                    UIButtonsMenu.VerticalAlingmentMode.Bottom,
                                                    GetSquadsMenuActions());
        ButtonsMenu.Show();
    }

    /// <summary>
    /// Handles a popup button: the pressed button's ContentString picks the event, matched against
    /// the same constants used to build the menu.
    /// </summary>
    private void MenuItemClicked(object sender)
    {
        FX_Btn button = sender as FX_Btn;
        if (button == null)
            return;

        // Stays 0 when neither selection is set; a friend's squad takes precedence over a
        // favourite squad.
        int squadId = 0;
        if (_friend != null)
            squadId = _friend.squad_id;
        else if (_favoriteSquad != null)
            squadId = _favoriteSquad.id;

        // A content string that matches none of the three constants raises nothing, but the menu
        // still closes below.
        string content = button.ContentString;
        if (content == GlobalConstants.SelectedItemMenuConstants.Visit)
        {
            InvokeUIAction(VisitEvent, new UIEventArgsWithObj(this, _friend));
        }
        else if (content == GlobalConstants.SelectedItemMenuConstants.ViewSquad)
        {
            InvokeUIAction(ViewSquadEvent, new UIEventArgsWithObj(this, squadId));
        }
        else if (content == GlobalConstants.SelectedItemMenuConstants.InviteToSquad)
        {
            InvokeUIAction(InviteEvent, new UIEventArgsWithObj(this, _friend));
        }
        // Runs after the event is raised, because CloseMenu nulls _friend and _favoriteSquad,
        // which the event payloads are built from.
        CloseMenu(false);
    }

    /// <summary>
    /// Visit is always offered; ViewSquad only if the friend's squad_id is above 0; InviteToSquad
    /// only if the friend has not been invited by name, the local player is in a squad, and that
    /// squad differs from the friend's. Example: friend in squad 0, player in squad 5, not invited,
    /// gives Visit and InviteToSquad.
    /// </summary>
    private static string[] GetButtonsMenuActions(SocialAPI.Friend _friend)
    {
        List<string> actions = new List<string>();
        actions.Add(GlobalConstants.SelectedItemMenuConstants.Visit);
        if (_friend.squad_id > 0)
        {
            actions.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }
        if (!InviteToSquadHelper.IsInvited(_friend.name) && LibModel.get.IsInSquad && LibModel.get.squadId != _friend.squad_id)
        {
            actions.Add(GlobalConstants.SelectedItemMenuConstants.InviteToSquad);
        }
        
        return actions.ToArray();
    }

    private static string[] GetSquadsMenuActions()
    {
        List<string> actions = new List<string>();
        actions.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);

        return actions.ToArray();
    }
    #endregion

    #region Quality 
    /// <summary>
    /// Set by SetQuality so that only the toggle for the current quality is on.
    /// </summary>
    public Toggle highToggle;
    public Toggle lowToggle;
    public Toggle autoToggle;
    /// <summary>
    /// Lets the click handlers skip raising an event for the quality already in use.
    /// </summary>
    private EAssetDownloaderSettingsQuality _currentQuality;

    /// <summary>
    /// HIGH and LOW switch on their own toggle; MEDIUM and any other value switch on the auto
    /// toggle and are stored as AUTO, so a later auto click raises no event.
    /// </summary>
    public void SetQuality(EAssetDownloaderSettingsQuality quality)
    {
        _currentQuality = quality;
        switch (_currentQuality)
        {
            case EAssetDownloaderSettingsQuality.HIGH:
                lowToggle.isOn = false;
                autoToggle.isOn = false;
                highToggle.isOn = true;
                break;
            case EAssetDownloaderSettingsQuality.LOW:
                lowToggle.isOn = true;
                autoToggle.isOn= false;
                highToggle.isOn = false;
                break;
            case EAssetDownloaderSettingsQuality.MEDIUM:
            default:
                lowToggle.isOn = false;
                autoToggle.isOn = true;
                highToggle.isOn = false;
                _currentQuality = EAssetDownloaderSettingsQuality.AUTO;
                break;
        }
    }

    public void OnHighClick()
    {
        // Each click adds one to this button's streak and zeroes the other two, whether or not the
        // quality changes.
        UpdateQualityButtonsClicksCount(_highQualityClickCount + 1, 0, 0);

        // The change event is raised only when the clicked quality differs from the stored one.
        if (_currentQuality != EAssetDownloaderSettingsQuality.HIGH)
        {
            InvokeUIAction(HighQualityClickEvent, new UIEventArgs(this));
        }
        
    }

    public void OnAutoClick()
    {
        UpdateQualityButtonsClicksCount(0, _autoQualityClickCount + 1, 0);

        if (_currentQuality != EAssetDownloaderSettingsQuality.AUTO)
        {
            InvokeUIAction(AutoQualityClickEvent, new UIEventArgs(this));
        }
    }

    public void OnLowClick()
    {
        UpdateQualityButtonsClicksCount(0, 0, _lowQualityClickCount + 1);

        if (_currentQuality != EAssetDownloaderSettingsQuality.LOW)
        {
            InvokeUIAction(LowQualityClickEvent, new UIEventArgs(this));
        }
    }
    #endregion

    #region Scroll Subscriptions Control
    /// <summary>
    /// Set by SubscribeToScrolls and cleared by UnsubscribeFromScrolls.
    /// </summary>
    private bool _subscribedToScrolls;

    private void SubscribeToScrolls()
    {
        if (_subscribedToScrolls)
        {
            return;
        }

        friendsScroll.ScrollMoved += ScrollMoved;
        friendsScroll.MouseWheelHappend += MouseWheelHappendHandler;
        friendsScroll.ScrollPopulated += FriendsScrollPopulated;

        squadsScroll.ScrollPopulated += SquadsScrollPopulated;
        squadsScroll.ScrollMoved += SquadScrollMoved;
        squadsScroll.MouseWheelHappend += MouseWheelHappendHandler;
        _subscribedToScrolls = true;
    }

    private void UnsubscribeFromScrolls()
    {
        friendsScroll.ScrollMoved -= ScrollMoved;
        friendsScroll.MouseWheelHappend -= MouseWheelHappendHandler;
        friendsScroll.ScrollPopulated -= FriendsScrollPopulated;

        squadsScroll.ScrollPopulated -= SquadsScrollPopulated;
        squadsScroll.ScrollMoved -= SquadScrollMoved;
        squadsScroll.MouseWheelHappend -= MouseWheelHappendHandler;

        _subscribedToScrolls = false;
    }
    #endregion

    #region Benchmark

    /// <summary>
    /// Raised after ten consecutive clicks on the same quality button.
    /// </summary>
    public UIAction BenchmarkEvent = new UIAction();

    /// <summary>
    /// Threshold of same-button clicks in a row that raises BenchmarkEvent.
    /// </summary>
    private const int   RISE_BENCHMARK_EVENT_CLICKS_COUNT = 10; 

    /// <summary>
    /// Consecutive-click streaks, one per quality button; at most one is non-zero, since each click
    /// zeroes the other two.
    /// </summary>
    private int         _highQualityClickCount;
    private int         _autoQualityClickCount;
    private int         _lowQualityClickCount;

    /// <summary>
    /// Stores the three counts and fires once any reaches 10. Example: nine high clicks then one
    /// auto click give 0, 1, 0 and no event; ten high clicks in a row give 10, 0, 0, which raises
    /// BenchmarkEvent and resets.
    /// </summary>
    private void UpdateQualityButtonsClicksCount(int highQualityClickCount, int autoQualityClickCount, int lowQualityClickCount)
    {
        _highQualityClickCount = highQualityClickCount;
        _autoQualityClickCount = autoQualityClickCount;
        _lowQualityClickCount  = lowQualityClickCount;

        if (_highQualityClickCount >= RISE_BENCHMARK_EVENT_CLICKS_COUNT || 
            _autoQualityClickCount >= RISE_BENCHMARK_EVENT_CLICKS_COUNT || 
            _lowQualityClickCount  >= RISE_BENCHMARK_EVENT_CLICKS_COUNT)
        {
            InvokeUIAction(BenchmarkEvent, new UIEventArgs(this));
            // Resets through this same method with zeros, which cannot reach the threshold, so the
            // recursion stops after one step.
            ResetQualityButtonsClicksCount();
        }
    }

    private void ResetQualityButtonsClicksCount()
    {
        UpdateQualityButtonsClicksCount(0, 0, 0);
    }

    #endregion

    #region Setup

    /// <summary>
    /// Fills every label from GlobalConstants, then applies the social state, the platform message,
    /// the locale flag and the coupon button visibility.
    /// </summary>
    private void InitForm()
    {
        titleText.text          = GlobalConstants.FormFriendsStrings.TitleText;
        friendsLoadingText.text = GlobalConstants.DialogStrings.Loading;
        squadsLoadingText.text  = GlobalConstants.DialogStrings.Loading;

        settingsTabText.text = GlobalConstants.FormSettingsConstants.TitleText;

        friendsTabText.text = GlobalConstants.FormFriendsStrings.FriendsTabText;
        squadsTabText.text  = GlobalConstants.FormFriendsStrings.SquadsTabText;

        noFavoriteSquadsText.text = GlobalConstants.FormFriendsStrings.NoFavoriteSquadsText;

        SupportButtonText.text  = GlobalConstants.FormSettingsConstants.SupportButtonText;
        FaqButtonText.text      = GlobalConstants.FormSettingsConstants.FaqButtonText;

        tstoreContactText  .text = GlobalConstants.FormSettingsConstants.TStoreContactText;
        tstoreForumText    .text = GlobalConstants.FormSettingsConstants.TStoreForumText;
        tstoreAgreementText.text = GlobalConstants.FormSettingsConstants.TStoreAgreementText;
        tstorePrivacyText  .text = GlobalConstants.FormSettingsConstants.TStorePrivacyText;
        tstoreCouponText   .text = GlobalConstants.FormSettingsConstants.TStoreCouponText;
        
        TermsOfServices.text    = GlobalConstants.FormSettingsConstants.TosButtonText;
        Privacy.text            = GlobalConstants.FormSettingsConstants.PrivacyButtonText;
        Fraud.text              = GlobalConstants.FormSettingsConstants.FraudButtonText;
        Parents.text            = GlobalConstants.FormSettingsConstants.ParentsButtonText;
        SelectLanguageButtonText.text = GlobalConstants.DialogStrings.SelectLanguageButtonText;

        MusicLabelText.text     = GlobalConstants.FormSettingsConstants.MusicLabel;
        SfxLabelText.text       = GlobalConstants.FormSettingsConstants.SfxLabel;

        GraphicsQualityText.text = GlobalConstants.FormSettingsConstants.GraphicsQualityText;
        HighQualityText.text     = GlobalConstants.FormSettingsConstants.HighButtonText;
        LowQualityText.text      = GlobalConstants.FormSettingsConstants.LowButtonText;
        AutoQualityText.text     = GlobalConstants.FormSettingsConstants.AutoButtonText;

        couponText.text          = GlobalConstants.FormSettingsConstants.TStoreCouponText;

        // Social button texts are touched only when the SocialAPI singleton already exists, so
        // opening the form does not depend on it.
        if (MonoSingleton<SocialAPI>.isInstantinated)
        {
            UpdateFBState(MonoSingleton<SocialAPI>.get.SocialUser.has_fb());
            UpdateGoogleState(MonoSingleton<SocialAPI>.get.SocialUser.has_gc());
        }

        // Android and tstore share one message, iphone gets its own, amazon, samsung and win8 get
        // an empty text, and any other platform also fills YouArePlayingText.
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
                YouArePlayingText.text     = GlobalConstants.FormSettingsConstants.YouArePlayingGalaxyControl;
                PlatformDependentText.text = GlobalConstants.FormSettingsConstants.ChangeYourLanguage;
                break;
        }

        string local = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
        // The current locale fills the flag path format, so the flag image follows the active
        // language.
        Flag.Uri = string.Format(ConfigConstants.flags_pics_path_format, local);

        // The coupon button is hidden on iphone and win8.
        CouponButton.SetActive(platform != Platforms.iphone && platform != Platforms.win8);
    }


    #endregion

    #region Tab system


    #region Texts
    /// <summary>
    /// Filled in InitForm with the other labels.
    /// </summary>
    public FxText friendsTabText;
    public FxText squadsTabText;
    public FxText settingsTabText;

    public FxText tstoreAgreementText;
    public FxText tstorePrivacyText  ;
    public FxText tstoreCouponText   ;
    public FxText tstoreContactText  ;
    public FxText tstoreForumText    ;
    public FxText couponText;

    #endregion

    /// <summary>
    /// Content panes; SetupTabModeButtons leaves exactly one of the first three active, and
    /// qualityTab is shown per platform.
    /// </summary>
    public GameObject friendsTab;
    public GameObject squadsTab;
    public GameObject settingsTab;
    public GameObject qualityTab;

    /// <summary>
    /// Tab buttons whose anchored position marks the selected tab.
    /// </summary>
    public RectTransform friendsTabButton;
    public RectTransform squadsTabButton;
    public RectTransform settingsTabButton;

    /// <summary>
    /// How far the selected tab's button is shifted; by default 10 units up.
    /// </summary>
    public Vector2 tabButtonOffset = new Vector2(0, 10);
    /// <summary>
    /// Switches the visible tab: the selected button gets tabButtonOffset added to its anchored
    /// position and the others return to zero, only the matching pane is active, and any open popup
    /// closes.
    /// </summary>
    public void SetupTabModeButtons(FriendsTool.TabMode mode)
    {
        switch (mode)
        {
            case FriendsTool.TabMode.friends:
                friendsTabButton.anchoredPosition  += tabButtonOffset;
                squadsTabButton.anchoredPosition    = Vector2.zero;
                settingsTabButton.anchoredPosition  = Vector2.zero;
                break;
            case FriendsTool.TabMode.squads:
                squadsTabButton.anchoredPosition   += tabButtonOffset;
                friendsTabButton.anchoredPosition   = Vector2.zero;
                settingsTabButton.anchoredPosition  = Vector2.zero;
                break;
            case FriendsTool.TabMode.settings:
                squadsTabButton.anchoredPosition   = Vector2.zero;
                friendsTabButton.anchoredPosition  = Vector2.zero;
                settingsTabButton.anchoredPosition += tabButtonOffset;
                break;
        }

        friendsTab.SetActive(  mode == FriendsTool.TabMode.friends  );
        squadsTab.SetActive(   mode == FriendsTool.TabMode.squads   );
        settingsTab.SetActive( mode == FriendsTool.TabMode.settings );

        // The quality tab is hidden on steam and canvas and shown on every other platform,
        // whatever tab is selected.
        bool shouldShowQualityTab = platform != Platforms.steam && platform != Platforms.canvas;
        qualityTab.SetActive(shouldShowQualityTab);

        // Arrows appear only for the tab in view and only when its list overflows.
        friendsScrollButtons.SetActive(!friendsScroll.ContentSizeLessThenScrollSize && mode == FriendsTool.TabMode.friends);
        squadsScrollButtons.SetActive( !squadsScroll.ContentSizeLessThenScrollSize && mode == FriendsTool.TabMode.squads);

        CloseMenu();
    }

    #endregion


    #region TStore Menu
    /// <summary>
    /// Shown or hidden in InitForm by platform.
    /// </summary>
    public GameObject CouponButton;

    public void OnTStoreSupport()
    {
        // Opens a support email through EmailManager's composer; no UIAction is raised here.
        MonoSingleton<EmailManager>.get.composeZenDeskSupportEmail();
    }

    /// <summary>
    /// Looks up a URL template by key in the "settings" config URLs, falling back to a built-in
    /// template, fills in the current locale, and opens the result in a web view; an empty result
    /// only logs a warning. OnTStoreAgreement and OnTStorePrivacy work the same with their own
    /// keys.
    /// </summary>
    public void OnTStoreForum()
    {
        var tstore_urls = LibProcessor.GetConfigUrlsByName("settings");
        var agreement_url = string.Format((string) DictionaryUtils.GetValueOrDefault<string, object>(tstore_urls, "tstore_forum", "http://forum.example/community"), MonoSingleton<App>.get.GetCurrentLocaleNotSafe());
        if (!string.IsNullOrEmpty(agreement_url))
        {
            Etcetera.showWebView(agreement_url);
        }
        else
        {
            zalleZo.Warn(this, "TSTore Agreement url is empty");
        }
    }

    public void OnTStoreAgreement()
    {
        var tstore_urls = LibProcessor.GetConfigUrlsByName("settings");
        var agreement_url = string.Format((string) DictionaryUtils.GetValueOrDefault<string, object>(tstore_urls, "tstore_agreement", "http://terms.example/01.html"), MonoSingleton<App>.get.GetCurrentLocaleNotSafe());
        if (!string.IsNullOrEmpty(agreement_url))
        {
            Etcetera.showWebView(agreement_url);
        }
        else
        {
            zalleZo.Warn(this, "TSTore Agreement url is empty");
        }
    }

    public void OnTStorePrivacy()
    {
        var tstore_urls = LibProcessor.GetConfigUrlsByName("settings");
        var privacy = string.Format((string) DictionaryUtils.GetValueOrDefault<string, object>(tstore_urls, "tstore_privacy", "http://terms.example/02.html"), MonoSingleton<App>.get.GetCurrentLocaleNotSafe());
        if (!string.IsNullOrEmpty(privacy))
        {
            Etcetera.showWebView(privacy);
        }
        else
        {
            zalleZo.Warn(this, "TSTore Agreement url is empty");
        }
    }

    /// <summary>
    /// Unlike the other tstore handlers, this one only raises CouponEvent for a listener to handle.
    /// </summary>
    public void OnTStoreCoupon()
    {
        InvokeUIAction(CouponEvent);
    }
    #endregion
    public UIAction CouponEvent = new UIAction();
}
