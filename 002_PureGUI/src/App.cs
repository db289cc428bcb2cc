using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;

#if UNITY_IOS
using GA;
#endif // UNITY_IOS

#if UNITY_WINRT && !UNITY_EDITOR
using GA;
#endif

public class App : MonoSingleton<App> {
    public static bool CHECK_MODE = false;
    public static bool TEST_CHECK_MODE = false;
    public const int TARGET_FPS = 30;
    private const string CITY_SCENE_NAME = "CityScene";
    private const string BATTLE_SCENE_NAME = "BattleScene";
    private const string ENTRY_SCENE_NAME = "EntryScene";
    public static float TIME_Z = 0;
    public static readonly double BUILD_TIME = DateTimeUtils.GetCurrentUNIXTimestamp();
    private const float DO_NOT_RESYNC_INTERVAL = 30f;
    private const float MAX_SEND_WAITING_TIME = 5f;

    [HideInInspector]
    public static string customServerUrlFromURLSCHEME = null;
    public static float INSTANTIATE_VIEW_OBJECTS_TIME = 0f;
    public static float LOADING_COMPLETE_TIME = 0f;

    public bool isFbFormShowing = false;

    public static bool HIJACK_ENABLED = false;
    public static bool TEST_HIJACK_MODE = false;

    private BattleMapView BattleMapViewInst = null;

    private BuilderMapView BuilderMapViewInst = null;

    private Hijack.HijackMapView HijackMapViewInst = null;


    private string BattleMapViewPrefabName = "BattleMapView";
    private string BuilderMapViewPrefabName = "BuilderMapView";
    private string HijackMapViewPrefabName = "HijackMapView";
    private bool GameIsReadyToStart = false;
    private bool _FirstSyncInProcess = false;
    public bool FirstSyncInProcess { get { return _FirstSyncInProcess; } }
    private bool _FirstSyncSent = false;
    public bool FirstSyncSent { get { return _FirstSyncSent; } }

    public int no_replay_timeout = 60; // battle result screen will be shown until replay is downloaded if enabled and timeout has passed

    public Callback AndroidBackButtonPressed;

    public static event Action TutorialCompleted;
    public static void OnTutorialCompleted()
    {
        TutorialCompleted.fire();
    }

    public static event Action OnApplicationLeaving;// Javascript event. after such event call page could be leaving;

    private bool startAfterAwake = false;

    private bool wasInPauseInThisSession = false;
    private bool _appStartDoneCriticalSteps = false;
    public bool AppStartDoneCriticalSteps { get { return _appStartDoneCriticalSteps; } }

    public string force_ident_for_replay_checker;
    public bool is_saved_battle_checker;
    public string http_server_port;

    private AtlasManager _atlasesList;

    public bool AudioBundleLoaded { get { return MusicManager.get.AudioBundleLoaded; } }

    public AtlasManager AtlasesList
    {
        get
        {
            if (_atlasesList == null)
            {
                _atlasesList = App.get.GetComponent<AtlasManager>();
            }
            return _atlasesList;
        }
    }

    private SyncData _lastResponseWithOpponent = null;
    private SyncData _lastResponseWithWorld = null;
    private SyncData _lastResponse = null;

    public static void DisableCamera()
    {

        if (GameCamera.isInstantinated)
        {
            GameCamera.get.viewControl.SetEnableStateForSceneCameras(false);
        }
    }
    public static void EnableCamera()
    {
        if (GameCamera.isInstantinated)
        {
            var viewControl = GameCamera.get.viewControl;
            if (viewControl != null)
            {
                viewControl.SetEnableStateForSceneCameras(true);
            }
        }
    }

    public AppState AppState { get; set; }

    public bool BuilderOrVisit()
    {
        return AppState == AppState.Builder || AppState == AppState.Visit || AppState == AppState.BaseEditor;
    }

    public bool BattleOrReplay()
    {
        return AppState == AppState.Battle || AppState == AppState.Replay;
    }

    public bool HijackBattleOrReplay()
    {
        return AppState == AppState.HijackBattle || AppState == AppState.HijackReplay;
    }

    private int _speed = 1;
    public int Speed
    {
        get { return _speed; }
        set
        {
            _speed = value;
            Time.timeScale = value;
        }
    }

    public string customServerUrl = "";

    public string serverUrl
    {
        get
        {
            if (customServerUrlFromURLSCHEME != null)
            {
                return customServerUrlFromURLSCHEME;
            }
            else if (!string.IsNullOrEmpty(customServerUrl))
            {
                return customServerUrl;
            }
            else
            {
                return BuildSettings.SERVER_URL;
            }
        }
    }

    public bool IsOnBuildSettingsServer()
    {
        return BuildSettings.SERVER_URL == serverUrl;
    }

    public SyncData LastResponse {
        get {
            return _lastResponse;
        }

        private set {
            _lastResponse = value;
        }
    }

    public CallbackS ServerResponseErrorCallback;

    private void OnError(string msg)
    {
        if (ServerResponseErrorCallback != null)
        {
            ServerResponseErrorCallback(msg);
        }
    }

    public Callback IntroCompletedCallback;
    public Callback EndCutsceneCallback;

    public static void GlobalLogHandler(string logString, string stackTrace, LogType type)
    {
        GA.API.Debugging.HandleLog(logString, stackTrace, type);
        zalleZo.GlobalLogHandler(logString, stackTrace, type);
    }

    public void IntroCompleted()
    {
        zalleZo.Debug(this, "Intro completed");
        if (GameCamera.isInstantinated)
        {
            GameCamera.get.dragControl.CameraToDefaultPosition();
        }
        if (IntroCompletedCallback != null)
        {
            IntroCompletedCallback();
        }
        if (FlyBy.isInstantinated)
        {
            FlyBy.get.Clear();
        }
    }

    public void EndCutscene()
    {
        zalleZo.Debug(this, "EndCutscene");
        if (GameCamera.isInstantinated)
        {
            GameCamera.get.dragControl.CameraToDefaultPosition();
        }
        if (FlyBy.isInstantinated)
        {
            FlyBy.get.Clear();
        }
        if (EndCutsceneCallback != null)
        {
            EndCutsceneCallback();
        }
    }

    private bool _awakeCompleted = false;
    private bool _startCalled = false;

    private void playIntroSound()
    {
        UnityEngine.Object resAudioGetObject = Resources.Load("intro_sounds/0");
        AudioClip introClip = resAudioGetObject as AudioClip;

        if (introClip != null)
        {
            AudioSource.PlayClipAtPoint(introClip, Vector3.zero);
        }
    }

    [HideInInspector]
    public DarkTonic.MasterAudio.PlaylistController AudioPlayListController;

    void Awake()
    {
        zalleZo.current_platform = ((Platforms)PlatformHelper.currentPlatform()).ToString();

        JobManager.Create();
        PlayerPrefsManager.Create();

        StartCoroutine(WaitForPrefsInitialize());
    }

    IEnumerator WaitForPrefsInitialize()
    {
        while (!PlayerPrefsManager.Initialized())
            yield return null;

        StatUtils.get.sendAppActivateStarted();

        GA.SettingsGA.SetCustomUserID(UnityEngine.SystemInfo.deviceUniqueIdentifier);
        Application.logMessageReceived += GlobalLogHandler;
        ShaderPropertyIDHolder.InitPropertyID();
        Bugsnag.initBugsnag();

        startAfterAwake = true;
        zalleZoHolder.BuildVersion = BuildSettings.VERSION;
        zalleZoHolder.BuildVersionNumber = BuildSettings.VERSION_NUMBER;

        UIFormManager.Create();

        UICamera.Create();
        TopCamera.Create();

        StatUtils.get.trackLaunchStart();
        UIDHelper.Create();
        UIDHelper.get.initialize();
        ScreenTimeout.get.Loading();

        if (PlatformHelper.currentPlatform() == Platforms.canvas)
        {
            Job.make(InjectFacebookJSWrapper());
        }

        FlurryCombo.startSession();

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            initBugsnag();
        }

        bool plugin_debug_mode = true;
        plugin_debug_mode = false;
        setAndroidPluginDebugMode(plugin_debug_mode);

        readCommandLineArgs();

        fxUnityAds.Initialize();

        SubsystemMgrBase<AssetsDownloadManagerSysManager>.instance.StartDownload();

        Application.backgroundLoadingPriority = ThreadPriority.Low;
        UnityEngine.Caching.maximumAvailableDiskSpace = 200L * 1024L * 1024L;

        _awakeCompleted = true;
    }

    void readCommandLineArgs()
    {
    }

    void onWebFbLoggedIn()
    {
    }

    private IEnumerator Start()
    {
        zalleZo.Debug(this, "Starting app");
        _startCalled = true;

        ResourcesManager.Create();

        ShowFormPreloader();

        while (!_awakeCompleted)
            yield return null;

        for (int i = 0; i < 2; i++) // Wait some time so that preloader will be instantiated correctly
            yield return null;

        if (_preloaderTool != null)
            _preloaderTool.SetState(PreloaderState.InitializingGUI);

        ProtocolCipher.get.waitForProtocolOrExecuteImmediately(() => {
            UserInfo.get.restorePreferedIdentifier(() => {
                _appStartDoneCriticalSteps = true;
                UnityAdsHelper.SetGamerSID(UserInfo.get.uniqueIdentifier);
                setHTMLWrapperLanguage();
                Job.make(FirstSync());
            });
        });
        Job.make(CatchAndroidBackButton());
    }

    private void setHTMLWrapperLanguage()
    {
    }
    private void setHTMLWrapperTutorialCompleted()
    {
    }

    IEnumerator InjectFacebookJSWrapper()
    {
        while (!URLSchemeManager.get.WebParamsParsed)
        {
            yield return null;
        }

        string assets_version = !string.IsNullOrEmpty(URLSchemeManager.get.WebJSAssetsVersion)
                                    ? URLSchemeManager.get.WebJSAssetsVersion
                                    : BuildSettings.VERSION_NUMBER.ToString();
        zalleZo.Debug(this, "Injecting JS Wrapper ver: " + assets_version);

        var js_url = GlobalConstants.fb_inject_url + "?ver=" + assets_version;
        if (Feature.IsItStage() || Feature.IsItFBStageApp()) {
            js_url = "https://static.game.example/fb_inject_dev/fb_inject.js?ver=" + assets_version;
        }

        WWW www = new WWW(js_url);

        yield return www;

        if (www.error != null)
        {
            zalleZo.Error(this, "Error downloading js wrapper: " + www.error);
        }
        else
        {
            try
            {
                zalleZo.Debug(this, "Evaling js from server");
                Application.ExternalEval(www.text);
            }
            catch (Exception ex)
            {
                zalleZo.Error(ex);
            }
        }
    }

    void StartApp()
    {
        zalleZo.Debug(this, "StartApp");
        TIME_Z = Time.realtimeSinceStartup;
        Push.get.checkPushes();
        PushManager.get.debugLocalNotificationsInfo();
        Push.get.removeAllLocalPushes();
        PushManager.get.debugLocalNotificationsInfo();
        AppsFlyerWrapper.setUserId(UIDHelper.get.ODIN2());

        FpsCounter.get.Init();

        FlurryCombo.setUserId(UserInfo.get.uniqueIdentifier);
        StatUtils.get.trackDebugFlurry();

        StatUtils.get.sendCurrentIME();
    }

    void InitApp()
    {
        zalleZo.Debug(this, "InitApp");
        Speed = 1;
        AppState = AppState.Loading;

        ProtocolCipher.Create();

        StatUtils.Create();

        RenderCamera.Create();

        ScreenTimeout.Create();
        SocialAPI.Create();
        Push.Create();
        TextureDownloadManager.Create();

        EmailManager.Create();
        Payments.Create();

        TouchControl.Create();
        FpsCounter.Create();

        DebugInfo.Create();

        fxSupportManager.Create();
        SupportEventListener.Create();

        ClipboardManager.Create();

        MusicManager.Create();

        SocialConnectionHelper.Create();
        SocialConnectionHelper.get.Initialize();

        PerformanceMonitor.Create();

        if (PlatformHelper.currentPlatform() == Platforms.canvas || PlatformHelper.currentPlatform() == Platforms.steam) {
            FullScreenManager.Create();
        }

        FlyBy.Create();

        GZipHelper.Create();

        SmartFoxManager.Create();
        SmartFoxManager.onUDPInit += onRealtimeSquadManagerLogin;
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.Start();
        SubsystemMgrHelper.InitAllSubsystemMgrs();

        TutorialCompleted += StatUtils.get.tutorialComplete;
        TutorialCompleted += setHTMLWrapperTutorialCompleted;

        StatUtils.get.sendAppActivateSuccess();
    }

    private void onRealtimeSquadManagerLogin(bool udp_status) {
        if (ClassSingleton<LibModel>.get.IsInSquad) {
            zalleZo.Debug(this, "Connecting to squad after login");
            SmartFoxManager.get.ConnectToSquad(ClassSingleton<LibModel>.get.squadId);
        }
    }

    public static bool isBugsnagPlatform() {
        return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }

    private void initBugsnag() {
        if (!isBugsnagPlatform()) {
            return;
        }

        setBugsnagData();
    }

    public void setBugsnagData(bool with_user_data = false) {
        if (!isBugsnagPlatform()) {
            return;
        }

        Bugsnag.AddToTab("user", "uid", UserInfo.get.uniqueIdentifier);
        Bugsnag.AddToTab("user", "original_uid", SystemInfo.deviceUniqueIdentifier);

        string userName = null;
        if (with_user_data) {
            userName = SystemInfo.deviceUniqueIdentifier;
            if (!string.IsNullOrEmpty(UserInfo.get.userName)) {
                userName = UserInfo.get.userName;
            }
            userName = userName.Substring(0, Math.Min(userName.Length, 32));
        }

        if (with_user_data) {
            Bugsnag.AddToTab("user", "name", userName);
            Bugsnag.AddToTab("user", "gc_id", UserInfo.get.gc_id ?? string.Empty);
            Bugsnag.AddToTab("user", "fb_id", UserInfo.get.fb_id ?? string.Empty);
        }
    }

    private bool _canSendIAPPredictFail = true;
    public bool CanSendIAPPredictFail {
        get { return _canSendIAPPredictFail; }
    }

    public void SetCanSendIAPPredictFail(bool val) {
        _canSendIAPPredictFail = val;
    }

    private bool _canSendIAPPredictSuccess = true;
    public bool CanSendIAPPredictSuccess {
        get { return _canSendIAPPredictSuccess; }
    }

    public void SetCanSendIAPPredictSuccess(bool val) {
        _canSendIAPPredictSuccess = val;
    }

    public void ResetIAPPredictFlags() {
        _canSendIAPPredictFail = true;
        _canSendIAPPredictSuccess = true;
    }

    public void RestartApp(bool drop_saved_actions = false)
    {
        zalleZo.Info(this, "Restatring app");
        ResetIAPPredictFlags();

        UIFormManager.Instance.ReleaseTopCanvasScreenshoter();

        MasterAudioConstants.DisableSounds();

        StopAll();
        SyncQueue.get.ServerResponse = null;
        SyncQueue.get.ResetRestartAppFormShown();

        LibProcessor.get.ProcessRequests(true);
        LibProcessor.get.ClearQuestsHash();
        LibProcessor.get.ResetCommandCounter();

        zalleZo.Debug(this, "APP is restarting! All queues are cleared");
        ClassSingleton<LibModel>.get.ResetSessionIdToNewSession(true);

        if (_blurScreenTool != null) {
            _blurScreenTool.Destroy();
            _blurScreenTool = null;
        }

        if (_preloaderTool != null)
            _preloaderTool.ReloadData();

        setBugsnagData(true);

        setHTMLWrapperLanguage();

        Synchronize(drop_saved_actions);
    }

    public void StopConfigJobs()
    {
        JobHelper.kill_job(_loadMainConfigJob);
        JobHelper.kill_job(_loadCurrentLocaleJob);
        JobHelper.kill_job(_checkServerJob);

        _loadMainConfigJob = null;
        _loadCurrentLocaleJob = null;
        _checkServerJob = null;
        Config.get.KillLoadConfigAndLocaleJobs();
    }

    private Job _downloadSoundJob;
    private Job _checkServerJob;
    private Job _loadCurrentLocaleJob;
    private Job _loadMainConfigJob;

    private void CreateDownloadSoundJob()
    {
        if (_downloadSoundJob == null)
        {
            _downloadSoundJob = new Job(MusicManager.get.DownloadSound());
        }
    }

    private bool _syncIsInProgress = true;

    public bool IsSyncInProgress
    {
        get { return _syncIsInProgress; }
        private set
        {
            _syncIsInProgress = value;
            if (PerformanceMonitor.isInstantinated)
            {
                PerformanceMonitor.get.ChangeStatusInUpdateStatus = !_syncIsInProgress;
            }
        }
    }

    private BlurScreenTool _blurScreenTool;

    public void SetBlurScreen(string text, bool disableCurrentView = true, bool showButton = true, bool isScan = false)
    {
        zalleZo.Info(this, "Setting blur screen");

        if (IsSyncInProgress)
        {
            return;
        }

        IsSyncInProgress = true;
        LibProcessor.get.ProcessRequests(true);

        if (disableCurrentView)
        {
            DisableViews();
        }

        GuiSoundController.PlayGuiSounds = false;

        if (_blurScreenTool == null)
        {
            _blurScreenTool = new BlurScreenTool();
            _blurScreenTool.SetupTool();
        }

        _blurScreenTool.ShowBlurScreen();
        _blurScreenTool.SetText(text);

        if (ClassSingleton<LibModel>.get.TutorialCompleted() && showButton)
        {
            _blurScreenTool.ShowButton();
        }
        else
        {
            _blurScreenTool.HideButton();
        }

        ScreenTimeout.get.Loading();
    }

    public void DisableBlurScreen()
    {
        GuiSoundController.PlayGuiSounds = true;
        if (_blurScreenTool != null)
        {
            _blurScreenTool.Destroy();
            _blurScreenTool = null;
        }
        if (BattleOrReplay())
        {
            ScreenTimeout.get.InBattle();
        }
        else
        {
            ScreenTimeout.get.InBuilder();
        }
    }

    private PreloaderTool _preloaderTool;
    public void ShowFormPreloader()
    {
        if (_preloaderTool == null)
        {
            _preloaderTool = new PreloaderTool();
            _preloaderTool.SetupTool();
        }

        if (_preloaderTool != null)
        {
            _preloaderTool.ShowPreloader();
            _preloaderTool.Reset();
            _preloaderTool.SetState(PreloaderState.Initializing);
        }
    }

    private IEnumerator WaitForTcpTransportInitialization()
    {
        zalleZo.Debug(this, "Wating for tcp transport to connect");
        if (TcpTransport.get.is_connected) {
            yield return null;
        }

        bool connected = false;
        float start = Time.realtimeSinceStartup;
        while (!TcpTransport.get.is_connected && Time.realtimeSinceStartup - start < GlobalConstants.TCP_TRANSPORT_INITIALIZATION_TIMEOUT_SEC) {
            yield return null;
        }

        if (TcpTransport.get.is_connected) {
            zalleZo.Info(this, "Successfully connected to TCP");
            SyncQueue.UsingTcpTransport = true;
        }
        else {
            zalleZo.Warn(this, "TCP failed to initialize in " + GlobalConstants.TCP_TRANSPORT_INITIALIZATION_TIMEOUT_SEC);
            SyncQueue.UsingTcpTransport = false;
        }
    }

    private IEnumerator FirstSync()
    {
        zalleZo.Debug(this, "First sync has started");

        ClassSingleton<LibModel>.get.ResetSessionIdToNewSession(true); // just sent to server app has started, no session collision expected
        _FirstSyncSent = true;
        _FirstSyncInProcess = true;
        Synchronize();
        yield return null;

        ObjectsPool.instance.preload_objects();
        SelectedObjectPool.Create();
        SharedScrollItemsPool.PrewarmWidget<UITypedItemWidget>(13);
        SharedScrollItemsPool.PrewarmWidget<UIChatMessageWidget>(12);

        InitApp();
        StartApp();

        if (_preloaderTool == null)
        {
            zalleZo.Warn(this, "FormPreloader is null");
            ShowFormPreloader();
        }

        CreateDownloadSoundJob();
        // We need to wait initial download only in builder mode now
        if (!MusicManager.ShouldDownloadSounds())
        {
            _downloadSoundJob.start();
        }

        if (_preloaderTool != null)
            _preloaderTool.SetState(PreloaderState.WaitingForServerData);

        while (_FirstSyncInProcess)
        {
            yield return null;
        }

        GameIsReadyToStart = true;
        yield return null;
    }

    private void Synchronize(bool drop_saved_actions = false)
    {
        StopAll();
        if (SocialConnectionHelper.isInstantinated) {
            SocialConnectionHelper.get.Reset();
        }

        MasterAudioConstants.DisableSounds();
        IsSyncInProgress = true;
        GuiSoundController.PlayGuiSounds = false;
        if (!_FirstSyncInProcess)
        {
            ShowFormPreloader();

            _preloaderTool.SetState(PreloaderState.WaitingForServerData);
        }

        bool dry = FirstSyncInProcess == false; // dry request if it is not first sync

        SyncQueue.get.StopAll(dry, drop_saved_actions);
        SyncQueue.get.ServerResponse = OnAuthResult;

        bool loadActionsFromFile = true;
        GetNeedWorldRequest(loadActionsFromFile, (request) => {
            request.immediate_request = true;
            SyncQueue.get.SendAction(request, ActionType.server);
        });
    }

    public void FillModel(SyncData response, AppState state)
    {
        LibModel model = ClassSingleton<LibModel>.get;

        if (response.world != null)
        {
            _lastResponseWithWorld = response;
            model.world = response.world;
            model.our_world = response.world;
            model.CheckOnlineSection(UserInfo.get.uniqueIdentifier, response.world, false);
        }

        if (response.visit_world != null)
        {
            model.CheckOnlineSection("__VISIT_UID__", response.visit_world, true);
        }

        if (response.opponent != null)
        {
            _lastResponseWithOpponent = response;
            if ((response.streaming_defence || response.streaming_defence_sw) && response.world == null)
            {
                model.world = new Dictionary<string, object>();
                model.world["user"] = new Dictionary<string, object>();
                model.our_world = model.world;
                model.OpponentWorldIdFromLastResponseWithOpponent = response.system.opponent_world_id;
            }
        }

        model.AsteroidId = response.asteroid_id;
        model.MissionCode = response.mission_code;
        model.CampaignDefence = false;
        model.opponent = response.opponent;
        model.battle_trophies = response.battle_trophies;
        model.visit_world = response.visit_world;
        model.OpponentUid = response.system.opponent_uid;
        model.OpponentIsBot = response.opponent_is_bot;
        model.ReplayId = response.replay_id;
        model.HasReplay = response.system.has_replay;
        model.RevengeId = response.system.revenge_id;
        model.RevengeDay = response.system.revenge_day;
        model.ReplayLength = response.system.replay_length;
        model.ReplayAIVersion = response.replay_ai_version;
        model.DeployedUnits = response.deployed_units;
        model.ReplayAttackInfo = response.replay_attack_info;
        model.ReplayLostUnits = response.replay_attack_info_destroyed;
        model.BattleLog = response.battle_log;

        TEST_CHECK_MODE = response.check_replay_test;
        if (TEST_CHECK_MODE)
        {
            CHECK_MODE = true;
        }

        model.FullLog = response.full_replay;
        model.StreamingDefence = response.streaming_defence;
        model.CameraWaypoints = response.camera_waypoints;
        model.SessionId = response.system.session_id;
        model.DemoBattle = response.system.demo_battle;
        model.ReplayIdent = response.replay_ident;
        model.ReplayFixedCollect = response.replay_fixed_collect;
        model.ReplayAttackerUid = response.replay_attacker_uid;
        model.ReplayDefenderUid = response.replay_defender_uid;
        model.ReplayAttackerName = response.replay_attacker_name;
        model.ReplayDefenderName = response.replay_defender_name;
        model.ReplayDamagePercent = response.replay_damage_percent;
        model.ReplayAttackerEarnedFame = response.replay_attacker_fame;
        model.ReplayDefenderEarnedFame = response.replay_defender_fame;
        model.ReplayAttackerFameBeforeBattle = response.replay_attacker_fame_before_battle;
        model.ReplayDefenderFameBeforeBattle = response.replay_defender_fame_before_battle;
        model.ReplayAttackerLevel = response.replay_attacker_level;
        model.ReplayDefenderLevel = response.replay_defender_level;
        model.ReplayAttackerCCLevel = response.replay_attacker_cc_level;
        model.ReplayAttackerStats = response.replay_attacker_stats;
        model.ReplayMinerals = response.replay_minerals;
        model.ReplayUranium = response.replay_uranium;
        model.ReplayGoldOre = response.replay_gold_ore;
        model.ReplayEarnedMinerals = response.replay_attacker_minerals;
        model.ReplayEarnedUranium = response.replay_attacker_uranium;
        model.ReplayEarnedGoldOre = response.replay_attacker_gold_ore;
        model.ReplayDay = response.replay_day;
        model.ReplayEarnedCrystal = FormUtility.ConvertStringToCrystalType(response.replay_crystal);
        model.ReplayEarnedStars = response.replay_stars;
        model.ReplayAttackerSquadName = response.replay_attacker_squad_name;
        model.ReplayDefenderSquadName = response.replay_defender_squad_name;
        model.ReplayAttackerSquadBadge = response.replay_attacker_squad_badge;
        model.ReplayDefenderSquadBadge = response.replay_defender_squad_badge;
        model.ReplayAttackerSquadLevel = response.replay_attacker_squad_lvl;
        model.ReplayDefenderSquadLevel = response.replay_defender_squad_lvl;
        model.NeedBattleAction = response.replay_check_need_battle_action;
        model.BattleId = response.battle_id;
        model.BattleUid = response.battle_uid;
        model.ServerBattleId = response.server_battle_id;

        LibModel.PreviewMode = model.world != null && (bool)model.world.GetValueOrDefault("preview", false);

        model.ClearInboxMessages();
        model.ProcessedDelayedActions.Clear();
        if (state == AppState.Builder)
        {
            AddDelayedActions(response);
        }

        if (response.attacks != null)
        {
            model.Attacks = response.attacks;
        }

        FillSquadInfo(response);

        model.OpponentWorldId = response.system.opponent_world_id;
        model.OpponentWorldCreatedAt = response.system.opponent_world_created_at;
        model.DownloadTime = response.system.download_time;
        model.uid_token = response.uid_token;
        model.IsSquadWarOpponent = response.system.squadwar_opponent;
        model.IsSquadWarVisit = response.visit_squadbase;

        if (!string.IsNullOrEmpty(response.last_transaction_id))
        {
            model.LastPaymentTransactionId = response.last_transaction_id;
        }
        if (!string.IsNullOrEmpty(response.login_password))
        {
            model.SFLoginPassword = response.login_password;
        }

        FillUserInfo(response, model.visit_world ?? model.world);

        PerformanceMonitor.get.LoadLastPerformanceStatus();
        DeviceFeatures.SetFeatures(response.perf_settings);

        if (PlatformHelper.IsMobilePlatform && !PlatformHelper.IsWindowsPlatform)
        {
            zalleZo.Info(this, "IGNORE setup TRUE_COLOR GUI (#GI-7966)");
        }
        else if (PlatformHelper.IsMobilePlatform)
        {
            AtlasesList.ChangeTexture(DeviceFeatures.IsLowMemoryDevice);
        }

        if (SocialAPI.isInstantinated && response.world != null)
        {
            SocialAPI.get.repostAllLeaderboards();
            setBugsnagData(true);
            SocialAPI.get.android_loadAllQuests();
        }
    }

    private void AddDelayedActions(SyncData response)
    {
        if (response.actions_to_execute == null)
        {
            return;
        }

        bool modelReady = ClassSingleton<LibModel>.isInstantinated;
        bool inboxChanged = false;
        for (int i = 0; i < response.actions_to_execute.Length; i++)
        {
            Dictionary<string, object> action = response.actions_to_execute[i];
            if (action == null)
            {
                continue;
            }

            int actionId = int.Parse(action.GetValueOrDefault("action_id", 0).ToString());
            if (actionId != 0 && modelReady && ClassSingleton<LibModel>.get.ProcessedDelayedActions.Contains(actionId))
            {
                continue;
            }

            bool isInbox = bool.Parse(action.GetValueOrDefault("inbox", false).ToString());
            if (isInbox)
            {
                if (modelReady)
                {
                    ClassSingleton<LibModel>.get.AddInboxMessage(action, false, true);
                    inboxChanged = true;
                }
            }
            else
            {
                ExecuteDelayedAction(action);
            }
        }

        LibProcessor.get.ProcessRequests(true);
        if (modelReady)
        {
            ClassSingleton<LibModel>.get.SortInboxActions();
        }
        if (inboxChanged)
        {
            UpdateInboxCounter();
        }
    }

    public void UpdateInboxCounter()
    {
        if (CityMapView != null && AppState == AppState.Builder)
        {
            CityMapView.UpdateInboxCounter();
        }
    }

    public string ExecuteDelayedAction(Dictionary<string, object> action, bool executeAtCmd = false)
    {
        string cmd = action.GetValueOrDefault("cmd", string.Empty).ToString();
        if (executeAtCmd)
        {
            cmd = action.GetValueOrDefault("execute_at_cmd", string.Empty).ToString();
        }

        if (cmd == "battle")
        {
            return string.Empty;
        }

        int objectId = int.Parse(action.GetValueOrDefault("object_id", 1).ToString());
        int objectCode = int.Parse(action.GetValueOrDefault("object_code", 0).ToString());
        if (string.IsNullOrEmpty(cmd) || objectCode == 0)
        {
            return string.Empty;
        }

        action["at"] = SyncQueue.get.serverTimeSec;
        BasicAction basicAction = new BasicAction(objectCode, objectId, -1, action, cmd);
        string error = basicAction.Execute(true, true, true, true);
        if (!string.IsNullOrEmpty(error))
        {
            return error;
        }

        int actionId = int.Parse(action.GetValueOrDefault("action_id", 0).ToString());
        if (actionId == 0)
        {
            basicAction.Execute(false, true, true, true);
        }
        else if (ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.get.ProcessedDelayedActions.Contains(actionId))
        {
            ClassSingleton<LibModel>.get.ProcessedDelayedActions.Add(actionId);
            basicAction.Execute(false, true, true, true);
        }

        if (executeAtCmd)
        {
            LibProcessor.get.ProcessRequests(true);
            SyncQueue.get.SendAllRequestsImmediately(true, true);
        }
        return string.Empty;
    }

    public static void ResetLastChatMessageTimestamp()
    {
        PlayerPrefsManager.SetInt("chat_last_msg", 0);
    }

    private void FillSquadInfo(SyncData response)
    {
        LibModel model = ClassSingleton<LibModel>.get;
        bool squadChanged = model.squadId != response.system.squad_id || response.world != null;
        model.squadId = response.system.squad_id;
        if (response.system.squad_id == 0)
        {
            ResetLastChatMessageTimestamp();
        }
        if (squadChanged)
        {
            model.ResetOurSquadInfo();
        }

        if (response.squad != null)
        {
            model.OurSquadBasicInfo = response.squad;
        }
        if (response.squads != null)
        {
            model.Squads = response.squads;
        }

        if (response.squad_search_results != null)
        {
            model.SquadSearchResults = response.squad_search_results;
        }
        else if (response.world != null)
        {
            model.ResetSquadsSearchResults();
        }

        if (response.squad_search_results_random != null)
        {
            model.SquadSearchResultsRandom = response.squad_search_results_random;
        }

        if (response.squads != null && model.OurSquadBasicInfo != null && response.squads.ContainsKey(model.OurSquadBasicInfo.id.ToString()))
        {
            model.OurSquadInfo = response.squads[model.OurSquadBasicInfo.id.ToString()];
        }
        else if (model.OurSquadInfoLoadingState == LoadingStateEnum.LOADING && model.OurSquadInfo == null)
        {
            model.OurSquadInfoLoadingState = LoadingStateEnum.EMPTY;
        }

        RefreshSquadLevelInWorld();
    }

    public void RefreshSquadLevelInWorld()
    {
        if (AppState != AppState.Builder || !ClassSingleton<LibModel>.isInstantinated || Benchmark.RUNNING_IN_BENCHMARK_MODE)
        {
            return;
        }

        int levelInModel = ClassSingleton<LibModel>.get.GetSquadLevelInModel();
        int actualLevel = ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.lvl : 0;
        if (actualLevel != levelInModel)
        {
            SetSquadLevelAction.ExecuteAction(actualLevel);
        }
    }

    private static void FillUserInfo(SyncData response, Dictionary<string, object> world)
    {
        LibModel model = ClassSingleton<LibModel>.get;
        model.ExecuteOnWorld(world, () => {
            UserInfo user = UserInfo.get;
            user.userName = response.system.name;
            user.visitUserName = response.system.visit_username;
            user.visitUserLevel = response.system.visit_userlevel;
            user.visitSquadBadge = response.system.visit_squad_badge;
            user.visitSquadName = response.system.visit_squad_name;
            user.visitSquadLevel = response.system.visit_squad_lvl;
            user.global_chat_banned = response.system.global_chat_banned;

            user.uraniumLimit = model.Get("user", "limits", "uranium");
            user.goldOreLimit = model.Get("user", "limits", "gold_ore");
            user.mineralsLimit = model.Get("user", "limits", "minerals");
            user.buildersLimit = model.Get("user", "limits", "builders");

            user.minerals = model.Get("user", "resources", "minerals");
            user.uranium = model.Get("user", "resources", "uranium");
            user.gold_ore = model.Get("user", "resources", "gold_ore");
            user.energy = model.Get("user", "resources", "energy");
            user.spice = model.Get("user", "resources", "spice");
            user.builders = model.Get("user", "resources", "builders");

            user.experience = model.Get("user", "stats", "exp");
            user.level = model.Get("user", "stats", "level");
            user.fame = model.Get("user", "stats", "fame");
            user.win_attacks = model.Get("user", "stats", "win_attacks");

            user.entity_fr = model.Get("user", "resources", CrystalType.entity_fr.ToString());
            user.entity_sh = model.Get("user", "resources", CrystalType.entity_sh.ToString());
            user.entity_cr = model.Get("user", "resources", CrystalType.entity_cr.ToString());
            user.impulse_fr = model.Get("user", "resources", CrystalType.impulse_fr.ToString());
            user.impulse_sh = model.Get("user", "resources", CrystalType.impulse_sh.ToString());
            user.impulse_cr = model.Get("user", "resources", CrystalType.impulse_cr.ToString());
            user.spirit_fr = model.Get("user", "resources", CrystalType.spirit_fr.ToString());
            user.spirit_sh = model.Get("user", "resources", CrystalType.spirit_sh.ToString());
            user.spirit_cr = model.Get("user", "resources", CrystalType.spirit_cr.ToString());
            user.shadow_fr = model.Get("user", "resources", CrystalType.shadow_fr.ToString());
            user.shadow_sh = model.Get("user", "resources", CrystalType.shadow_sh.ToString());
            user.shadow_cr = model.Get("user", "resources", CrystalType.shadow_cr.ToString());
            user.statue_booster = model.Get("user", "resources", CrystalType.statue_booster.ToString());
        });
    }

    private void GetNeedWorldRequest(bool loadActionsFromFile, Action<SyncData.SystemRequest> cb)
    {
        Action<SyncData.SystemRequest> prepareRequest = (request) => {
            request.need_world = 1;
            request.user_id = UserInfo.get.uniqueIdentifier;
            request.name = UserInfo.get.userName;
            cb(request);
        };

        if (loadActionsFromFile)
        {
            SyncQueue.get.LoadSavedActions((savedRequest) => {
                if (savedRequest == null || savedRequest.actions.Count == 0)
                {
                    prepareRequest(new SyncData.SystemRequest());
                }
                else
                {
                    savedRequest.saved_commands = true;
                    prepareRequest(savedRequest);
                }
            });
        }
        else
        {
            prepareRequest(new SyncData.SystemRequest());
        }
    }

    public static void LocalizeConstantMessages()
    {
        L10N.LocalizeMessagesInTypes(new Type[] {
            typeof(GlobalConstants.ObjectsManipulationStrings),
            typeof(GlobalConstants.LoadingTextStrings),
            typeof(GlobalConstants.QuestsTitles),
            typeof(GlobalConstants.FactoryStrings),
            typeof(GlobalConstants.DialogStrings),
            typeof(GlobalConstants.ShareStrings),
            typeof(GlobalConstants.TaskNames),
            typeof(GlobalConstants.BattleString),
            typeof(GlobalConstants.ShopStrings),
            typeof(GlobalConstants.FormFriendsStrings),
            typeof(GlobalConstants.FormSelectedObjectConstants),
            typeof(GlobalConstants.FormSettingsConstants),
            typeof(GlobalConstants.FormLoginInputConstants),
            typeof(GlobalConstants.FormProblemReportRefreshConstants),
            typeof(GlobalConstants.FormScanAndHistoryConstants),
            typeof(GlobalConstants.PushManagerMessages),
            typeof(GlobalConstants.FormEarnRedminsConstants),
            typeof(GlobalConstants.FormUniversalConstants),
            typeof(GlobalConstants.FormHijackBattleResultConstants),
            typeof(GlobalConstants.FormSquadControlConstants),
            typeof(GlobalConstants.FormSearchJoinCreateSquadConstants),
            typeof(GlobalConstants.FormBuildingUpgradeConstants),
            typeof(GlobalConstants.AskForReviewConstants),
            typeof(GlobalConstants.FormTopConstants),
            typeof(GlobalConstants.FormDonateUnitsConstants),
            typeof(GlobalConstants.FormTaskManagerConstants),
            typeof(GlobalConstants.FormCampaignConstants),
            typeof(GlobalConstants.GuiButtons),
            typeof(GlobalConstants.GuiHintsButtons),
            typeof(GlobalConstants.SquadItemWidgetConstants),
            typeof(GlobalConstants.FormResourcesInBattleConstants),
            typeof(GlobalConstants.FormAttackTimerConstants),
            typeof(GlobalConstants.FormBattleButtonsConstants),
            typeof(GlobalConstants.FormBattleResultConstants),
            typeof(GlobalConstants.FormDeployUnitsConstants),
            typeof(GlobalConstants.FormPlayingReplayConstants),
            typeof(GlobalConstants.BubblesStrings),
            typeof(GlobalConstants.FormUtilityConstants),
            typeof(GlobalConstants.FormScienceFacilityConstants),
            typeof(GlobalConstants.FormLaboratoryResearchConstants),
            typeof(GlobalConstants.FormInboxConstants),
            typeof(GlobalConstants.SelectedItemMenuConstants),
            typeof(GlobalConstants.FormReinforceConfirmationConstants),
            typeof(GlobalConstants.FormOrderUnitsConstants),
            typeof(GlobalConstants.SquadErrorCodes),
            typeof(GlobalConstants.FormVisitConstants),
            typeof(GlobalConstants.FormPlayerConstants),
            typeof(GlobalConstants.FormSharingReplayConstants),
            typeof(GlobalConstants.FormLastAttacksConstants),
            typeof(GlobalConstants.FormGPConnectConstants),
            typeof(GlobalConstants.FormTechLabConstants),
            typeof(GlobalConstants.FormAccountSelectConstants),
            typeof(GlobalConstants.FormConnectMessageStrings),
            typeof(GlobalConstants.FormBaseEditorConstants),
            typeof(GlobalConstants.AsteroidBubbleConstants),
            typeof(GlobalConstants.FormSelectedMemberInfoConstants),
            typeof(GlobalConstants.FormCampaignDefenceConstants),
            typeof(GlobalConstants.FormShowVideoConstants),
            typeof(GlobalConstants.FormSquadWarMainConstants),
            typeof(GlobalConstants.AsteroidBubbleSqaudWarConstants),
            typeof(GlobalConstants.FormSquadWarResultConstants),
            typeof(GlobalConstants.FormSquadsWarInfoConstants),
            typeof(GlobalConstants.FormSquadWarFAQConstants),
            typeof(GlobalConstants.FormManageBaseConstants),
            typeof(GlobalConstants.FormCustomSupportStrings),
            typeof(GlobalConstants.FormSelectWarMembersConstants),
            typeof(GlobalConstants.FormTVConstants),
            typeof(GlobalConstants.FormChatConstants),
            typeof(GlobalConstants.FormSelectRewardConstants),
            typeof(GlobalConstants.FormSkipTutorialConstants)
        });

        GlobalConstants.ActionsErrorsCodes.LocalizationCodes = L10N.LocalizeMessagesInLocalizeCodesDictionary(typeof(GlobalConstants.ActionsErrorsCodes));
        GlobalConstants.ResourceTypeLocalizationValues.LocalizationCodes = L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.ResourceTypeLocalizationValues));
        GlobalConstants.MapObjectTypeLocalizationValues.LocalizationCodes = L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.MapObjectTypeLocalizationValues));
        GlobalConstants.ShopCategoryLocalizationValues.LocalizationCodes = L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.ShopCategoryLocalizationValues));
        GlobalConstants.SquadMemberRoleLocalizationValues.LocalizationCodes = L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.SquadMemberRoleLocalizationValues));
        GlobalConstants.SquadTypeLocalizationValues.LocalizationCodes = L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.SquadTypeLocalizationValues));
        GlobalConstants.DeployHeroControlResultLocalizationValues.LocalizationCodes = L10N.LocalizeEnumValuesInLocalizeCodesDictionary(typeof(GlobalConstants.DeployHeroControlResultLocalizationValues));
    }

    private void InitializeGAIfNeeded()
    {
        if (!Config.isInstantinated || !Config.get.ConfigLoaded)
        {
            return;
        }

        Dictionary<string, object> gaConfig = Config.get.Value<Dictionary<string, object>>("ga", Feature.Env());
        string gameKey = gaConfig.GetValueOrDefault("game_key", string.Empty).ToString();
        string secretKey = gaConfig.GetValueOrDefault("secret_key", string.Empty).ToString();
        if (string.IsNullOrEmpty(gameKey) || string.IsNullOrEmpty(secretKey))
        {
            zalleZo.Warn(this, "GA Either game_key or secret_key is empty.");
        }
        else
        {
            GA.SettingsGA.GameKey = gameKey;
            GA.SettingsGA.SecretKey = secretKey;
        }
    }

    private void CheckForFreeDiskSpace()
    {
        zalleZo.Debug(this, "CheckForFreeDiskSpace");
        int? freeDiskSpace = Etcetera.GetFreeDiskSpace();
        if (!freeDiskSpace.HasValue)
        {
            return;
        }

        if (freeDiskSpace.Value < ConfigConstants.min_disk_space)
        {
            string locale = App.get.GetCurrentLocaleNotSafe();
            string messagesLocale = !GlobalConstants.HintsStrings.Hints.ContainsKey(locale) ? "en" : locale;
            Dictionary<string, string> messages = GlobalConstants.HintsStrings.PreloaderMessages[messagesLocale];
            if (!messages.ContainsKey("low_disk_space_popup_title"))
            {
                messages = GlobalConstants.HintsStrings.PreloaderMessages["en"];
            }

            ShowPopups(new PopupParameters[] {
                new PopupParameters() {
                    popup_type = "info",
                    description = messages["low_disk_space_popup_warning"],
                    title = messages["low_disk_space_popup_title"],
                    buttons = new PopupButton[] { new PopupButton() { text = messages["low_disk_space_popup_button_text"] } }
                }
            });
        }
    }

    private IEnumerator OnAuthResult(SyncData response, QueueStatus status)
    {
        DestroyMainPopupTool();
        DestroyCustomSupportTool();
        _FirstSyncInProcess = false;
        bool need_resync = false;
        _checkServerJob = new Job(URLSchemeManager.get.checkServer(() =>
            {
                need_resync = true;
                _FirstSyncInProcess = true;
            }));
        while (_checkServerJob.running) {
            yield return null;
        }

        if (need_resync) {
            yield break;
        }

        RememberBenchmarkPerfSettings(response);

        while (!GameIsReadyToStart) { // if blur and resume happend in a pair then this might happen
            yield return null;
        }

        CheckForFreeDiskSpace();

        SendStatsIfWorldInResponseAndActionsInQueue(response);

        // Filling model to compare version in Congig
        if (status == QueueStatus.Completed)
        {
            LastResponse = response;
            Config.get.CheckConfig();
            if (!Config.get.ConfigLoaded)
            {
                if (_preloaderTool == null)
                {
                    ShowFormPreloader();
                }
                _preloaderTool.SetState(PreloaderState.UpdatingConfig);
                _loadMainConfigJob = new Job(Config.get.LoadMainConfig(serverUrl, response.system.configs));
                while (_loadMainConfigJob.running)
                {
                    yield return null;
                }
                _loadMainConfigJob = null;
            }
            Config.get.CheckLocale();

            if (!Config.get.LocaleLoaded)
            {
                _loadCurrentLocaleJob = new Job(Config.get.LoadCurrentLocale(serverUrl, GetCurrentLocale(), response.system.configs.locales));
                while (_loadCurrentLocaleJob.running)
                {
                    yield return null;
                }
                _loadCurrentLocaleJob = null;
            }

            if (SyncQueue.isInstantinated)
            {
                SyncQueue.get.ServerResponse = null;
            }

            if (Config.get.ConfigLoaded && Config.get.LocaleLoaded)
            {
                ConfigConstants.InitConstants();
                InfoUpgradeSetup.get.ReinitializeClassesInfo();
                URLSchemeManager.get.checkSavedInNativeUrl();
                yield return null;

                if (MusicManager.ShouldDownloadSounds())
                {
                    _downloadSoundJob.start();
                    if (MusicManager.get.WouldPerformActualSoundsDownload())
                    {
                        _preloaderTool.SetState(PreloaderState.DownloadingAssets);
                    }

                    while (_downloadSoundJob.running)
                    {
                        yield return null;
                    }
                }
                SubsystemMgrBase<SceneRenderMgr>.instance.PrepareLight();
                SubsystemMgrBase<BoostGameObjectRenderMgr>.instance.Create();

                LocalizeConstantMessages();
                Breadcrumb.InitBreadcrumbActions();

                ClassSingleton<LibModel>.get.ReadNumberOfSavedOppenentsID();

                InitializeGAIfNeeded();

                ResetTimers();
                var state = AppState.Builder;
                if (response.opponent != null && response.world != null)
                {
                    state = AppState.Battle;
                }
                FillModel(response, state);

                if (PlatformHelper.currentPlatform() == Platforms.canvas)
                {
                    MouseOutOfScreenListener.get.StartListen();
                }

                // connect to smartfox
                if (CanConnectToSmartFox())
                {
                    SmartFoxManager.get.Connect();
                }
                Payments.get.init();
                setBugsnagData(true);
                if (Feature.TwitterEnabled())
                {
                    SocialAPI.get.InitializeTwitter();
                }
                FlurryCombo.setUserId(UserInfo.get.uniqueIdentifier);
                if (response.opponent != null)
                {
                    FirstTimeLoadScene(false);
                }
                else if (response.world != null || response.visit_world != null)
                {
                    FirstTimeLoadScene();
                }
                Job.make(requestPrices());

                InitSecChecks();
            }
            else
            {
                zalleZo.Error(this, "Could not load configuration file");
                ShowRestartAppForm(GlobalConstants.DialogStrings.ConnectionLost, GlobalConstants.DialogStrings.NetworkError, GlobalConstants.DialogStrings.Restart);
            }

            if (_lastResponse != null && _lastResponse.system != null && _lastResponse.system.popups != null)
            {
                ShowPopups(_lastResponse.system.popups);
            }

            if (Payments.get != null && response.products_to_consume != null && response.products_to_consume.Length > 0) {
                List<string> products_to_consume = new List<string>(response.products_to_consume);
                List<string> ingame_id_products_to_consume = new List<string>();
                if (response.ingame_id_products_to_consume != null && response.ingame_id_products_to_consume.Length > 0) {
                    ingame_id_products_to_consume = new List<string>(response.ingame_id_products_to_consume);
                }

                Payments.get.consumeProducts(products_to_consume, ingame_id_products_to_consume);
            }
        }
        else
        {
            if (_preloaderTool != null)
            {
                _preloaderTool.SetLoadingText("Failed to process server response");
            }
            if (SyncQueue.isInstantinated)
            {
                SyncQueue.get.StopAll(true);
                Synchronize();
            }
            else throw new Exception("error loading");
        }
    }

    private static void RememberBenchmarkPerfSettings(SyncData response) {
        if (Benchmark.PERF_SETTINGS == null && response != null && response.perf_settings != null) {
            Benchmark.PERF_SETTINGS = response.perf_settings;
        }
    }

    private IEnumerator requestPrices() {
        Payments.get.requestPriceForItemsWithIapCodes();
        yield break;
    }

    private void InitSecChecks() {
        string salt = Config.get.Value<Dictionary<string, object>>("sec", "salts")
                                    .GetValueOrDefault(((Platforms)PlatformHelper.currentPlatform()).ToString(), "").ToString();
        SecUtils.check_classes(salt);
    }

    private void SendStatsIfWorldInResponseAndActionsInQueue(SyncData response) {
        if (response == null || response.world == null || !SyncQueue.isInstantinated || !StatUtils.isInstantinated) {
            return;
        }

        if (SyncQueue.get.actionQueueCount() == 0) {
            return;
        }

        StatUtils.get.sendWorldInResponseAndActionsInQueue();
    }

    private void FirstTimeLoadScene(bool builder = true)
    {
        GameCamera.get.gameObject.SetActive(false);
        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.ServerResponse = null;
        }

        if (_preloaderTool != null)
        {
            _preloaderTool.SetPause(false);
            _preloaderTool.SetState(PreloaderState.LoadingScene);
        }
        // once response is made it will be passed to onResponse function
        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.ServerResponse = OnResponse;
        }
        if (builder)
        {
            LoadCityBuilderScene();
        }
        else
        {
            LoadBattleScene();
        }
        ResetObjectsPool = false;
        StatUtils.get.trackLaunchDone();
        StatUtils.get.sendAppActivated();
        if (TouchControl.isInstantinated)
        {
            TouchControl.get.LastTouchTime = Time.realtimeSinceStartup;
        }
    }

    public void SetProgressDone()
    {
        if (_preloaderTool != null)
            _preloaderTool.SetState(PreloaderState.Final);
    }

    public void DisablePreloaderAndBlur()
    {
        GuiSoundController.PlayGuiSounds = true;
        DestroyPreloader();
        DisableBlurScreen();
    }

    private void LoadCityBuilderScene()
    {
        zalleZo.Info(this, "Loading city scene");

        MasterAudioConstants.DisableSounds();
        Bugsnag.leaveBreadcrumb("load_city_builder_scene");

        DisableViews();
        ScreenTimeout.get.InBuilder();
        GameCamera.get.LockCamera();

        if (ClassSingleton<LibModel>.get.visit_world != null)
        {
            AppState = AppState.Visit;
        }
        else
        {
            AppState = AppState.Builder;
        }

        if (PlatformHelper.currentPlatform() == Platforms.canvas)
        {
            SocialAPI.get.onStartCheck();
        }
        _instantiateViewJob = new Job(InstantiateView());
        IsSyncInProgress = false;

        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            Push.get.registerForRemotePushes();
            setHTMLWrapperTutorialCompleted();
        }
        if (PlatformHelper.currentPlatform() != Platforms.canvas)
        {
            if (ClassSingleton<LibModel>.get.TutorialCompleted())
            {
                SocialAPI.get.onStartCheck();
            }
        }
        GA.SettingsGA.SetCustomArea("builder");
        Bugsnag.Context = "builder";
    }

    private void LoadBattleScene()
    {
        zalleZo.Info(this, "Loading battle scene");

        MasterAudioConstants.DisableSounds();
        Bugsnag.leaveBreadcrumb("load_battle_scene");

        DisableViews();
        ScreenTimeout.get.InBattle();
        GameCamera.get.LockCamera();
        if (ClassSingleton<LibModel>.get.HasReplay != 0)
        {
            AppState = AppState.Replay;
        }
        else
        {
            AppState = AppState.Battle;
        }

        _instantiateViewJob = new Job(InstantiateView());
        IsSyncInProgress = false;
        GA.SettingsGA.SetCustomArea("battle");
        Bugsnag.Context = "battle";
    }

    private void LoadHijackScene() {
        zalleZo.Info(this, "Loading hijack scene");

        MasterAudioConstants.DisableSounds();
        Bugsnag.leaveBreadcrumb("load_hijack_scene. uid: " + (ClassSingleton<LibModel>.get.OpponentUid ?? "n/a"));

        DisableViews();
        ScreenTimeout.get.InBattle();
        GameCamera.get.LockCamera();

        AppState = AppState.HijackBattle;

        _instantiateViewJob = new Job(InstantiateView());
        IsSyncInProgress = false;
        GA.SettingsGA.SetCustomArea("hijack_battle");
        Bugsnag.Context = "hijack_battle";
    }

    private Job _instantiateViewJob;
    private int? _lastGeneration = null;

    IEnumerator InstantiateView()
    {
        bool tutorReplay = AppState == AppState.Replay && ClassSingleton<LibModel>.isInstantinated &&
                            ClassSingleton<LibModel>.get.our_world != null && !ClassSingleton<LibModel>.get.TutorialCompleted();

        if (tutorReplay) {
            UIFormManager.Instance.MakeTopCanvasScreenshot(null, false);
            yield return null;
        }

        if (HideReturnHomeButton())
            yield return null;

        while (BuilderMapViewInst != null ||
              BattleMapViewInst != null ||
              HijackMapViewInst != null)
            yield return null;

        BuilderMapViewInst = null;
        BattleMapViewInst = null;
        HijackMapViewInst = null;

        // Prevent GC from happening during the first frame of mapview instantiation by * manually *
        // running GC before instantiating the map. The issue was specific to the first map
        // init/Awake/Start, and a manual GC run solved it. Relevant info from the Unity forum:
        //
        // http://forum.unity3d.com/threads/music-stutters-when-object-instantiation-occurs.405757/#post-2616208

        GC.Collect(_lastGeneration ?? GC.MaxGeneration, GCCollectionMode.Forced);
        yield return null;
        _lastGeneration = GC.MaxGeneration;
        if (BattleOrReplay())
        {
            BattleMapViewInst = (Instantiate(Resources.Load(BattleMapViewPrefabName)) as GameObject).GetComponent<BattleMapView>() as BattleMapView;
            yield return null;

        }
        else if (HijackBattleOrReplay())
        {
            HijackMapViewInst = (Instantiate(Resources.Load(HijackMapViewPrefabName)) as GameObject).GetComponent<Hijack.HijackMapView>() as Hijack.HijackMapView;
            yield return null;

        }
        else
        {
            BuilderMapViewInst = (Instantiate(Resources.Load(BuilderMapViewPrefabName)) as GameObject).GetComponent<BuilderMapView>() as BuilderMapView;
            yield return null;
        }

        if (tutorReplay) {
           UIFormManager.Instance.ReleaseTopCanvasScreenshoter();
        }
    }

    private void DisableViews()
    {
        zalleZo.Debug(this, "DisableViews");
        ResetTimers();
        LibProcessor.get.ProcessRequests(true);

        if (BattleMapViewInst != null)
            DisableBattle();
        if (BuilderMapViewInst != null)
            DisableBuilder();
        if (HijackMapViewInst != null)
            DisableHijack();
    }

    private void DisableBattle()
    {
       Destroy(BattleMapViewInst.gameObject);
    }

    private void DisableBuilder()
    {
        Destroy(BuilderMapViewInst.gameObject);
    }

    private void DisableHijack()
    {
        Destroy(HijackMapViewInst.gameObject);
    }

    private void DestroyPreloader()
    {
        zalleZo.Warn(this, "DestroyPreloader");
        if (_preloaderTool == null)
        {
            return;
        }
        _preloaderTool.Destroy();
        _preloaderTool = null;
    }

    public void SendRequest(SyncData.SystemRequest request, ActionType type = ActionType.dry)
    {
        if (SyncQueue.isInstantinated)
        {
            if (request != null && request.actions != null)
            {
                for (int i = 0; i < request.actions.Count; i++)
                {
                    request.actions[i].Add("action_num", ++_sentActionsCounter);
                }
            }
            SyncQueue.get.SendAction(request, type);
        }
    }

    private int _sentActionsCounter;

    public void StopAll()
    {
        zalleZo.Info(this, "Stopping all");
        DestroyMainPopupTool();
        DestroyCustomSupportTool();
        DisableViews();
        SyncQueue.get.StopServerResponse();
        JobHelper.kill_job(_instantiateViewJob);
    }

    private Job _needWorldRequestJob;
    private Job _onRerecieveResponseJob;

    public void StopReReceiveResponse() {
        JobHelper.kill_job(_onRerecieveResponseJob);
    }

    public Callback ResponseReceived;

    public void SendNeedWorldRequest(bool loadActionsFromDisc = false, bool tellAboutSavedCommands=false)
    {
        ControlBenchmarkCompletedEvent();
        zalleZo.Debug(this, "Requesting need world. Load actions from disc?:" + loadActionsFromDisc);

        StopAll();

        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.StopAll(false);
        }

        JobHelper.kill_job(_needWorldRequestJob);
        _needWorldRequestJob = new Job(NeedWorldRequestRoutine(loadActionsFromDisc, tellAboutSavedCommands));
    }

    private IEnumerator NeedWorldRequestRoutine(bool loadActionsFromDisc, bool tellAboutSavedCommands)
    {
        SyncData.SystemRequest request = null;
        bool got_need_world_request = false;
        GetNeedWorldRequest(loadActionsFromDisc, (req) => {
            request = req;
            request.immediate_request = true;
            got_need_world_request = true;
        });

        while (!got_need_world_request) {
            yield return null;
        }

        if (tellAboutSavedCommands && SyncQueue.get.actionQueueCount() > 0) {
            request.saved_commands = true;
        }

        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.SendAction(request, ActionType.server);
        }
        yield return null;
    }

    public Callback ScanOrSquadCreateFailureCallback;

    public void RunCurrentBattleInCheckerMode(int replayLength, Dictionary<string, int> attackInfoDestroyed,
            Dictionary<string, int> attackInfo, int fixedCollect, string crystal, int stars, int attackerMinerals,
            int attackerUranium, int attackerGoldOre, string battleLog,
            Dictionary<string, List<SyncData.DeployAction>> deployLog) {

        if (deployLog == null)
        {
            return;
        }

        Dictionary<string, string> locale = new Dictionary<string, string>();
        locale.Add("md5", Config.get.LocaleHash);
        Dictionary<string, Dictionary<string, string>> locales = new Dictionary<string, Dictionary<string, string>>();
        locales.Add(Config.get.CurrentLocale, locale);

        Dictionary<string, SyncData.DeployAction[]> deployed_units = new Dictionary<string, SyncData.DeployAction[]>();
        foreach (KeyValuePair<string, List<SyncData.DeployAction>> pair in deployLog) {
            deployed_units[pair.Key] = pair.Value.ToArray();
        }

        SyncData response = new SyncData {
            replay_attack_info_destroyed = attackInfoDestroyed,
            replay_attack_info = attackInfo,
            replay_fixed_collect = fixedCollect,
            replay_crystal = crystal,
            replay_stars = stars,
            replay_attacker_minerals = attackerMinerals,
            replay_attacker_uranium = attackerUranium,
            replay_attacker_gold_ore = attackerGoldOre,
            battle_log = battleLog,
            deployed_units = deployed_units,
            check_replay_test = true,
            replay_ai_version = 20,
            system = new SyncData.SystemResponse() {
                configs = LastResponse.system.configs,
                session_id = LastResponse.system.session_id,
                squad_id = ClassSingleton<LibModel>.get.squadId,
                visit_squad_badge = ClassSingleton<LibModel>.get.OurSquadBasicInfo == null ? null : ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge,
                has_replay = 1,
                replay_length = replayLength
            },
            opponent = ObjectCopy.DeepCloneJSON<Dictionary<string, object>>(ClassSingleton<LibModel>.get.opponent)
        };

        StartCoroutine(OnResponse(response, QueueStatus.Completed));
    }

    public void ApplyResponse(string response)
    {
        try
        {
            StopAll();
            SyncData data = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<SyncData>(response);
            zalleZo.Debug(this, "Processing response");
            JobManager.get.StartCoroutine(OnResponse(data, QueueStatus.Completed));
        }
        catch (Exception ex)
        {
            zalleZo.Error(ex);
        }
    }

    public void AttackYourself()
    {
        Dictionary<string, string> locale = new Dictionary<string, string> ();
        locale.Add ("md5", Config.get.LocaleHash);
        Dictionary<string, Dictionary<string, string>> locales = new Dictionary<string, Dictionary<string, string>> ();
        locales.Add (Config.get.CurrentLocale, locale);

        SyncData response = new SyncData () {
            system = new SyncData.SystemResponse () {
                configs = LastResponse.system.configs,
                session_id = LastResponse.system.session_id,
                squad_id = ClassSingleton<LibModel>.get.squadId,
                visit_squad_badge = ClassSingleton<LibModel>.get.OurSquadBasicInfo == null ? null : ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge
            },
            opponent = ObjectCopy.DeepCloneJSON<Dictionary<string, object>> (ClassSingleton<LibModel>.get.world)
        };

        ClassSingleton<LibModel>.get.TestBattle = true;
        StartCoroutine (OnResponse (response, QueueStatus.Completed));
    }

    public void CreateResponseWithOurWorld()
    {
        if (_lastResponseWithWorld != null)
        {
            _lastResponseWithWorld.opponent = null;
            _lastResponseWithWorld.system.has_replay = 0;
            _lastResponseWithWorld.system.download_time = SyncQueue.get.serverTime;
            _lastResponseWithWorld.visit_world = null;
            _lastResponseWithWorld.world = ClassSingleton<LibModel>.get.our_world;
        }
    }

    public void CreateResponseWithTutorialReplay()
    {
        if (_lastResponseWithWorld == null)
        {
            zalleZo.Error(this, "CreateResponseWithOpponent without any response");
            SendNeedWorldRequest(false);
            return;
        }

        _lastResponseWithOpponent = new SyncData();
        _lastResponseWithOpponent.system = _lastResponseWithWorld.system;
        _lastResponseWithOpponent.opponent_is_bot = false;
        string worldSerialized = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(ClassSingleton<LibModel>.get.our_world);
        _lastResponseWithOpponent.opponent = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, object>>(worldSerialized);

        Dictionary<string, object> tutorial_battle_config = Config.get.Value<Dictionary<string, object>>("tutorial_battle");

        _lastResponseWithOpponent.system.demo_battle = true;
        _lastResponseWithOpponent.system.has_replay = 1;
        _lastResponseWithOpponent.system.replay_length = (int)tutorial_battle_config.GetValueOrDefault ("battle_length", 0);
        string tutorDeployLog = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize (tutorial_battle_config.GetValueOrDefault ("deployed_units", null));
        _lastResponseWithOpponent.deployed_units = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, SyncData.DeployAction[]>> (tutorDeployLog);
        string tutorWaypoints = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize (tutorial_battle_config.GetValueOrDefault ("camera_waypoints", null));
        _lastResponseWithOpponent.camera_waypoints = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, Waypoint>> (tutorWaypoints);
        _lastResponseWithOpponent.system.download_time = SyncQueue.get.serverTime;
        _lastResponseWithOpponent.system.opponent_world_id = 1;
        _lastResponseWithOpponent.system.opponent_world_created_at = 0;
        ClassSingleton<LibModel>.get.ResponseTextWithOpponent = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(_lastResponseWithOpponent);
    }

    public void CreateResponseWithOpponent(string tutorialMission, int asteroidId)
    {
        if (_lastResponseWithWorld == null)
        {
            zalleZo.Error(this, "CreateResponseWithOpponent without any response");
            SendNeedWorldRequest(false);
            return;
        }

        _lastResponseWithOpponent = new SyncData();
        _lastResponseWithOpponent.system = _lastResponseWithWorld.system;
        _lastResponseWithOpponent.opponent_is_bot = false;
        _lastResponseWithOpponent.opponent = Config.get.Value<Dictionary<string, object>>("tutorial", tutorialMission);
        _lastResponseWithOpponent.system.download_time = SyncQueue.get.serverTime;
        _lastResponseWithOpponent.system.visit_username = "name_mission_" + tutorialMission;
        _lastResponseWithOpponent.system.opponent_uid = "campaign_" + tutorialMission;
        _lastResponseWithOpponent.system.opponent_world_id = 1;
        _lastResponseWithOpponent.system.opponent_world_created_at = 0;
        _lastResponseWithOpponent.asteroid_id = asteroidId;
        _lastResponseWithOpponent.mission_code = int.Parse(tutorialMission);
        ClassSingleton<LibModel>.get.ResponseTextWithOpponent = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(_lastResponseWithOpponent);
    }

    private bool _clearQueueWhenWorldInResponse = true;

    public void ReReceiveLastResponse(bool lastNeedWorld = false, bool lastOpponent = false) {
        StopReReceiveResponse();

        if (lastNeedWorld && _lastResponseWithWorld != null) {
            _clearQueueWhenWorldInResponse = false;
            _onRerecieveResponseJob = new Job(OnResponse(_lastResponseWithWorld, QueueStatus.Completed));
        }
        else if (lastOpponent && _lastResponseWithOpponent != null) {
            _onRerecieveResponseJob = new Job(OnResponse(_lastResponseWithOpponent, QueueStatus.Completed));
        }
        else {
            _onRerecieveResponseJob = new Job(OnResponse(LastResponse, QueueStatus.Completed));
        }
    }

    public void ForceReloadLocaleAndRestart(string locale)
    {
        PlayerPrefsManager.SetString(UserInfo.LOCALE_SET_KEY, locale);
        PlayerPrefsManager.Save();
        Config.get.LocaleLoaded = false;
        RestartApp();
    }

    public string GetCurrentLocaleNotSafe()
    {
        return !GlobalConstants.languageMap.ContainsKey(App.get.GetCurrentLocale()) ? "en" : GlobalConstants.languageMap[App.get.GetCurrentLocale()];
    }

    public string GetCurrentLocale()
    {
        string locale = PlayerPrefsManager.GetString(UserInfo.LOCALE_SET_KEY);
        return !string.IsNullOrEmpty(locale) ? locale : SystemLanguageHelper.CurrentLanguage();
    }

    public void EnterHijackModeOffline() {
        AppState = AppState.HijackBattle;
        Hijack.HijackMapView.OfflineMode = true;
        LoadHijackScene();
    }

    private IEnumerator OnResponse(SyncData response, QueueStatus status)
    {
        zalleZo.Debug(this, "In OnResponse. Response present? " + !(response == null));

        LastResponse = response;

        if (LastResponse != null && LastResponse.short_response) {
            if (ResponseReceived != null) {
                ResponseReceived();
            }
            yield break;
        }

        SendStatsIfWorldInResponseAndActionsInQueue(response);

        RememberBenchmarkPerfSettings(response);

        if (!BattleOrReplay() && !Config.get.CheckConfig())
        {
            zalleZo.Debug(this, "Config version mismatch. Restarting");
            RestartApp(true);
        }
        else
        {
            if (!BattleOrReplay() && !Config.get.CheckLocale())
            {
                RestartApp();
                yield break;
            }
            bool delayedAdded = false;

            ClassSingleton<LibModel>.get.ReceivedSquadInfo = ClassSingleton<LibModel>.get.world != null && response.full_squad_info;

            if (LastResponse != null && LastResponse.opponent != null)
            {
                zalleZo.Debug(this, "Got opponent in response");
                ResetTimers();
                delayedAdded = true;
                FillModel(LastResponse, LastResponse.system.has_replay == 0 ? AppState.Battle : AppState.Replay);
                if (!ClassSingleton<LibModel>.get.OpponentIsBot && !string.IsNullOrEmpty(ClassSingleton<LibModel>.get.OpponentUid))
                {
                    ClassSingleton<LibModel>.get.LastOppenentsIDs.Enqueue(ClassSingleton<LibModel>.get.OpponentUid);
                }
                LoadBattleScene();
                if (status == QueueStatus.Failed)
                {
                    OnError("Error, Response status: " + status);
                }
            }
            else if (LastResponse != null && (LastResponse.world != null || LastResponse.visit_world != null))
            {
                if (_clearQueueWhenWorldInResponse) {
                    SyncQueue.get.StopAll(true, true);
                }
                _clearQueueWhenWorldInResponse = true;
                ResetTimers();

                delayedAdded = true;
                FillModel(LastResponse, LastResponse.visit_world == null ? AppState.Builder : AppState.Visit);

                LoadCityBuilderScene();
                if (status == QueueStatus.Failed)
                {
                    OnError("Error, Response status: " + status);
                }

                ClassSingleton<LibModel>.get.ResetByUsAttacks();
            }
            else
            {
                if (status == QueueStatus.Failed)
                {
                    OnError("Error, Response status: " + status);
                    RestartApp();
                }
                else
                {
                    IsSyncInProgress = false;
                    if (LastResponse.scan_failure || LastResponse.squad_create_failure || LastResponse.replay_failure)
                    {
                        if (LastResponse.replay_failure)
                        {
                            ClassSingleton<LibModel>.get.SquadWarReplay = false;
                        }
                        if (LastResponse.resources != null)
                        {
                            if (LastResponse.resources.ContainsKey(ResourceType.minerals.ToString())) {
                                ClassSingleton<LibModel>.get.Set("user", "resources", ResourceType.minerals.ToString(), LastResponse.resources[ResourceType.minerals.ToString()]);
                            }
                            if (LastResponse.resources.ContainsKey(ResourceType.uranium.ToString())) {
                                ClassSingleton<LibModel>.get.Set("user", "resources", ResourceType.uranium.ToString(), LastResponse.resources[ResourceType.uranium.ToString()]);
                            }
                            if (LastResponse.resources.ContainsKey(ResourceType.spice.ToString())) {
                                ClassSingleton<LibModel>.get.Set("user", "resources", ResourceType.spice.ToString(), LastResponse.resources[ResourceType.spice.ToString()]);
                            }

                            ClassSingleton<LibModel>.get.Set("user", "other", "shield", LastResponse.shield);
                        }

                        LibModifiers.get.PingCallback();
                        ClassSingleton<LibModel>.get.Commit(true, true);
                        if (AppState == AppState.Battle)
                        {
                            if ((ClassSingleton<LibModel>.isInstantinated) && (ClassSingleton<LibModel>.get.LastOppenentsIDs != null))
                            {
                                ClassSingleton<LibModel>.get.LastOppenentsIDs.Clear();
                            }
                            SetBlurScreen("Scan failure. Returning home ...", true, false);
                            if (SyncQueue.isInstantinated) {
                                SyncQueue.get.StopAll(true);
                            }
                            SendNeedWorldRequest(true, true);
                        }
                        else
                        {
                            DisableBlurScreen();
                        }
                        MusicManager.get.StartBuilderMusic();
                        if (ScanOrSquadCreateFailureCallback != null)
                        {
                            ScanOrSquadCreateFailureCallback();
                        }
                    }
                    if (ClassSingleton<LibModel>.get.TutorialCompleted())
                    {
                        SocialAPI.get.onStartCheck();
                        setHTMLWrapperTutorialCompleted();
                    }
                }
            }

            if (LastResponse != null)
            {
                if (LastResponse.system != null && LastResponse.system.popups != null)
                {
                    if (AppState == AppState.Battle)
                    {
                        ShowPopupMessageInBattle(LastResponse.system.popups);
                    }
                    else
                    {
                        ShowPopups(LastResponse.system.popups);
                    }
                }

                if (ClassSingleton<LibModel>.get.Attacks == null && LastResponse.attacks != null)
                {
                    ClassSingleton<LibModel>.get.Attacks = LastResponse.attacks;
                }

                if (LastResponse.attacks_by_us != null && ClassSingleton<LibModel>.get.AttacksByUs == null)
                {
                    ClassSingleton<LibModel>.get.AttacksByUs = LastResponse.attacks_by_us;
                }

                if (Payments.get != null && response.products_to_consume != null && response.products_to_consume.Length > 0) {
                    List<string> products_to_consume = new List<string>(response.products_to_consume);
                    List<string> ingame_id_products_to_consume = new List<string>();
                    if (response.ingame_id_products_to_consume != null && response.ingame_id_products_to_consume.Length > 0) {
                        ingame_id_products_to_consume = new List<string>(response.ingame_id_products_to_consume);
                    }
                    Payments.get.consumeProducts(products_to_consume, ingame_id_products_to_consume);
                }

                if (LastResponse.world == null && LastResponse.online != null) {
                    if (AppState == AppState.Builder || LastResponse.opponent != null) {
                        int version = (int)LastResponse.online.GetValueOrDefault("version", 0);
                        OnlineStateManager.Instance.UpdateOnlineState(UserInfo.get.uniqueIdentifier, LastResponse.online, version);
                        ClassSingleton<LibModel>.get.CheckOnlineSection(UserInfo.get.uniqueIdentifier, ClassSingleton<LibModel>.get.our_world);
                    }
                }

                FillSquadInfo(LastResponse);
                FillStreamingDefenceData(LastResponse);
                if (!delayedAdded && AppState == AppState.Builder)
                {
                    AddDelayedActions(LastResponse);
                }
            }
        }
        if (ResponseReceived != null)
        {
            ResponseReceived();
        }

        yield return null;
    }

    private void ShowPopupMessageInBattle(PopupParameters[] popupParameters)
    {
        if (popupParameters == null || popupParameters.Length == 0 || BattleMapView == null || BattleMapView.ActiveTool == null)
        {
            return;
        }
        var popup_p = popupParameters[0];
        BattleMapView.ActiveTool.ShowMessage(!popup_p.localized ? popup_p.GetDescription() : popup_p.description, MessageDetailsType.Normal);
    }

    /// <summary>
    /// Streaming defence is actually replay, but streamed from server during defence :)
    /// </summary>
    /// <param name="response"></param>
    private void FillStreamingDefenceData(SyncData response)
    {
        if (!response.streaming_defence && !response.streaming_defence_sw)
        {
            return;
        }

        ClassSingleton<LibModel>.get.ReplayLength = response.system.replay_length;
        ClassSingleton<LibModel>.get.DeployedUnits = response.deployed_units;
        ClassSingleton<LibModel>.get.BattleLog = response.battle_log;
        ClassSingleton<LibModel>.get.FullLog = response.full_replay;
        ClassSingleton<LibModel>.get.StreamingDefence = response.streaming_defence;
        ClassSingleton<LibModel>.get.CameraWaypoints = response.camera_waypoints;

        ClassSingleton<LibModel>.get.ReplayAttackerLevel = response.replay_attacker_level;
        ClassSingleton<LibModel>.get.ReplayAttackerEarnedFame = response.replay_attacker_fame;
        ClassSingleton<LibModel>.get.ReplayAttackerFameBeforeBattle = response.replay_attacker_fame_before_battle;
        ClassSingleton<LibModel>.get.ReplayDefenderLevel = response.replay_defender_level;
        ClassSingleton<LibModel>.get.ReplayDefenderEarnedFame = response.replay_defender_fame;
        ClassSingleton<LibModel>.get.ReplayDefenderFameBeforeBattle = response.replay_defender_fame_before_battle;
    }

    private bool HideReturnHomeButton() {
        if (_blurScreenTool != null) {
            _blurScreenTool.HideButton();
            return true;
        }
        return false;
    }

    private void ResetTimers()
    {
        if (CityMapView != null) {
            CityMapView.KillAllTimers();
        }
    }

    public bool isQuit;

    private bool lastActionsDone = false;

    IEnumerator OnApplicationPause(bool pause)
    {
        if (AppState == AppState.HijackBattle)
        {
            // do nothing for Mediator server as we are the only client and are not sending anything to it
            yield break;
        }

        if (!_startCalled) {
            zalleZo.Warn(this, "OnApplicationPause called before Start(). Ignore it!");
            yield break;
        }

        zalleZo.Debug(this, string.Format("Game is paused: {0}", pause));

        if (!ControlOnApplicationPauseFirstTimeWP8(pause))
        {
            yield break;
        }

        if (!pause)
        {
            IsBlurScreenOrPreloaderNotActive = _blurScreenTool == null && _preloaderTool == null;
            zalleZo.Info(this, "ApplicationPause - restore");
            Bugsnag.leaveBreadcrumb("ApplicationPause - restore");
            StatUtils.get.sendAppActivated();
            SubsystemMgrBase<LostDeviceCheckerMgr>.instance.MarkWhatCouldBeLostDevice();
            if (!_appStartDoneCriticalSteps) {
                zalleZo.Warn(this, "App not done it Start(); doing nothing");
                yield break;
            }

            StatUtils.get.trackDebugFlurry();

            Push.get.checkPushes();
            PushManager.get.debugLocalNotificationsInfo();
            Push.get.removeAllLocalPushes();
            PushManager.get.debugLocalNotificationsInfo();
            SocialAPI.get.processFbAppRequests();
            if (CanConnectToSmartFox()) {
                SmartFoxManager.get.Connect();
                if (AppState == AppState.HijackBattle && !Hijack.HijackMapView.OfflineMode && HijackMapViewInst != null) {
                    SmartFoxManager.get.HijackModeJoinRoom(HijackMapViewInst.BattleId);
                }
            }
            ResumeGame();
        }
        else
        {
            IsBlurScreenOrPreloaderNotActive = false;
            zalleZo.Info(this, "ApplicationPause - pause");
            StatUtils.get.sendAppDeactivated();
            Bugsnag.leaveBreadcrumb("ApplicationPause - pause");
            if (AppState == AppState.Builder) {
                ObjectsPool.instance.save_loaded_objects_info();
            }
            ForceSubmitGAQueue();
            wasInPauseInThisSession = true;
            _timePaused = Time.realtimeSinceStartup;

            LibProcessor.get.ProcessRequests(true);

            bool builderOrBattle = AppState == AppState.Builder || AppState == AppState.Battle;
            bool hasResponse = SyncQueue.isInstantinated && SyncQueue.get.LastResponseTime > 0;

            if (SyncQueue.isInstantinated) {
                if (builderOrBattle) {
                    if (hasResponse) {
                        SyncQueue.get.onQuit();
                    }
                }
            }

            ResetTimers();
            PushManager.get.processPushes();
            SmartFoxManager.get.Disconnect();
            PlayerPrefsManager.Save();

        }
        OnPaused(pause);

        yield return null;
        yield return null;
    }

    private void ForceSubmitGAQueue() {
        try {
            GA_Queue.ForceSubmit();
        } catch (Exception ex) {
            zalleZo.Error(this, ex.ToString());
        }
    }

    private bool ControlOnApplicationPauseFirstTimeWP8(bool pause)
    {
        if (pause)
        {
            _wasInPause = true;
        }
        return _wasInPause;
    }

    public CallbackB Paused;// just pass pause or not pause value;

    private void OnPaused(bool pause) {
        if (Paused != null) {
            Paused(pause);
        }
    }

    private float _timePaused;
    private bool _wasInPause;

    void ResumeGame()
    {
        if (TouchControl.isInstantinated)
            TouchControl.get.LastTouchTime = Time.realtimeSinceStartup;
        bool waitingActionResponse = false;
        if (this.BattleMapView != null)
        {
            waitingActionResponse = this.BattleMapView.BattleBegan;
        }

        bool hasLastResponses = SyncQueue.isInstantinated && SyncQueue.get.LastResponseTime > 0;

        if ((!hasLastResponses && SyncQueue.isInstantinated && SyncQueue.get.SyncIsInProgress) ||
                AppState == AppState.BaseEditor ||
                AppState == AppState.Replay ||
                (AppState == AppState.Battle && waitingActionResponse)
           )
        {
            if (AppState == AppState.Battle)
            {
                if (waitingActionResponse)
                {
                    ClassSingleton<LibModel>.get.SavedCommands = true;
                }
            }
        }
        else if (IsSyncInProgress)
        {
            RestartApp();
        }
        else if (SyncQueue.isInstantinated && !SyncQueue.get.ShouldResyncAfterPause())
        {
            OnGameResumedNoResync();
        }
        else
        {
            Resync();
        }
    }

    public Callback GameResumedNoResync;

    private void OnGameResumedNoResync()
    {
        CheckRequests();
        if (GameResumedNoResync != null)
        {
            GameResumedNoResync();
        }
    }

    public void CheckRequests()
    {
        if (SyncQueue.isInstantinated)
        {
            if (SyncQueue.get.actionQueueCount() > 0)
            {
                bool loadActionsFromFile = false;
                GetNeedWorldRequest(loadActionsFromFile, (request) => {
                    request.need_world = 0;
                    request.saved_commands = true;
                    SyncQueue.get.SendAction(request, ActionType.server);
                });
            }
            else
            {
                SyncQueue.get.SendAllRequestsImmediately();
            }
        }
    }

    public void Resync()
    {
        MasterAudioConstants.DisableSounds();
        ClassSingleton<LibModel>.get.ResetSessionIdToNewSession(true);

        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.StopAll(false);
        }
        SendNeedWorldRequest(false, true);
        SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false);
    }

    private IEnumerator WaitForActionsDone(float waiting_time)
    {
        float target_time = Time.realtimeSinceStartup + waiting_time;
        zalleZo.Warn(this, "=== Wait for sending actions ===");
        while (SyncQueue.get.HasWaitingRoutes && Time.realtimeSinceStartup < target_time)
        {
            yield return null;
        }
        zalleZo.Warn(this, "=== Ok ===");
    }

    IEnumerator OnApplicationQuit()
    {
        zalleZo.Debug(this, "OnApplicationQuit");
        PlayerPrefsManager.Save();
        if (isQuit)
        {
            IsBlurScreenOrPreloaderNotActive = false;

            if (lastActionsDone)
            {
                yield break;
            }
            Time.timeScale = 1;

            SubsystemMgrBase<LostDeviceCheckerMgr>.instance.ShutDown();
        }
        else
        {
            MapView currentView = GetCurrentMapView();
            Application.CancelQuit();
            var exit_tool_not_exists = currentView != null && currentView.ActiveTool != null &&
                                       currentView.ActiveTool.FindToolInHierarchy<ExitTool>() == null;
            var has_not_popups = _mainPopupTool == null;

            if ( ClassSingleton<LibModel>.get.TutorialCompleted() &&
                 exit_tool_not_exists &&
                 has_not_popups )
            {
                ExitTool exitTool = new ExitTool(currentView);
                exitTool.SetupTool();
                currentView.ActiveTool.GetLatestChildOrOurself().AddChildTool(exitTool);
            } else if (currentView == null)
            {
                isQuit = true;
                Application.Quit();
            }
        }
    }
    private void StopProcess()
    {
        zalleZo.Debug(this, "Kill process");
        System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
        p.Kill();
    }

    private float _last_onLowMemory_call;
    private readonly float ON_LOW_MEMORY_THROTTLE = 60f;

    public void native_onLowMemory(string message)
    {
        PlayerPrefsManager.SetInt("low_memory", 1);
        float _call = Time.realtimeSinceStartup;
        if (_call - _last_onLowMemory_call > ON_LOW_MEMORY_THROTTLE)
        {
            StatUtils.get.sendLowMemory();
            ResourcesManager.get.CleanupMemory();

            Bugsnag.leaveBreadcrumb("low memory");
            zalleZo.Error(new Exception("Low memory warning"));
            if (Feature.IsItStage())
            {
                ShowMessage("Low memory warning", MessageDetailsType.Normal);
            }
        }
        _last_onLowMemory_call = _call;
    }

    public void ShowMessage(string msg, MessageDetailsType type = MessageDetailsType.Normal) {
        var activeMapview = GetCurrentMapView();
        if (activeMapview != null) {
            activeMapview.ShowMessage(msg, type);
        }
    }


    public CallbackB AllUnitsCallback;
    private bool _unitShowed;

    public void OnShowUnits()
    {
        _unitShowed = !_unitShowed;
        if(AllUnitsCallback!=null)
        {
            AllUnitsCallback(_unitShowed);
        }
    }

    public void ShowRestartAppForm(string message, string title, string button, bool noButton = false)
    {
        zalleZo.Debug(this, "dialog appeared with message: " + message);
        ShowPopups(new PopupParameters[]
             {
                new PopupParameters() {
                    title = title,
                    description = message,
                    no_close=true,
                    error=true,
                    popup_type = "info",
                    buttons = noButton ? null : new PopupButton [] { new PopupButton() { text = button, action = "restart" } }
                }
             }
        );
        DisableBlurScreen3DRenderer();
        GameCamera.get.UnlockCamera();
        if (SmartFoxManager.isInstantinated) {
            SmartFoxManager.get.Disconnect();
        }
    }

    public void ShowHouston(List<SyncData.SystemResponse.Errors> errors=null)
    {
        ShowPopups(new PopupParameters[] {
            new PopupParameters() {
                errors = errors,
                popup_type = "houston"
            }
        });
    }

    public void setNewPreferedIdAndRestart(string id)
    {
        zalleZo.Debug(this, "Setting new prefered user_id to " + id + " and reconnecting");
        Bugsnag.leaveBreadcrumb("setNewPreferedIdAndRestart: " + id);
        if (id == UserInfo.get.uniqueIdentifier) {
            return;
        }

        UserInfo.get.setPreferedUserId(id, () => {
            GA.SettingsGA.SetCustomUserID(id);
            if (SmartFoxManager.isInstantinated) {
                SmartFoxManager.get.Disconnect();
            }
            RestartApp(true);
        });
    }

    private IEnumerator CatchAndroidBackButton()
    {
        while (Application.isPlaying)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && AndroidBackButtonPressed != null)
            {
                AndroidBackButtonPressed();
            }
            yield return null;
        }
    }

    public void HidePreloader()
    {
        zalleZo.Warn(this, "HidePreloader");
        if (_preloaderTool == null)
        {
            return;
        }
        _preloaderTool.SetPause(true);
    }

    public void ShowPreloader()
    {
        zalleZo.Warn(this, "ShowPreloader");
        if (_preloaderTool == null)
        {
            return;
        }
        _preloaderTool.SetPause(false);
    }

    private CustomSupportTool _customSupportTool;

    public void ShowCustomSupportDialog(Dictionary<string, string> dataToSend)
    {
        DestroyCustomSupportTool();
        _customSupportTool = new CustomSupportTool(null, dataToSend);
        _customSupportTool.SetupTool();
    }

    public void DestroyCustomSupportTool()
    {
        if (_customSupportTool == null)
        {
            return;
        }
        _customSupportTool.Destroy();
        _customSupportTool = null;
    }

    /// <summary>
    /// For low-level classes that cannot send user action through SendRequest()
    /// This function is just for special cases not for general using
    /// </summary>
    /// <param name="post_data">Serilized json</param>
    public void SendSupportDataImmediately(string post_data)
    {
        try
        {
            HttpRequest request = new HttpRequest(RequestType.POST, new Uri(ConfigConstants.custom_support_url), null);
            request.setContentType(HttpRequest.MIME_JSON);
            request.post_data = (new System.Text.UTF8Encoding()).GetBytes(post_data);
            request.options.syncWait = true;
            request.options.doResponseCallback = true;
            zalleZo.Debug(this, "SendSupportDataImmediately -> start sending data to support ....");
            PlainHttpTransport httpTransport = new PlainHttpTransport();
            httpTransport.sendRest(request, (error, text) => {
                if (!string.IsNullOrEmpty(error))
                {
                    zalleZo.Error(this, "SendSupportDataImmediately-> sending data to support error: " + error);
                    return;
                }
            });
        }
        catch (Exception e)
        {
            zalleZo.Error(this, "SendSupportDataImmediately-> unknon error: " + e.ToString());
        }
    }

    /// <summary>
    /// For low-level classes that cannot send user action through SendRequest()
    /// The result of function shouldn't affect on the gameplay 
    /// </summary>
    public void SendDataToSupportImmediately(Dictionary<string, string> dataToSend)
    {
        try
        {
            dataToSend["uid"] = UserInfo.get.uniqueIdentifier;
            dataToSend["name"] = UserInfo.get.userName;
            dataToSend["device_uid"] = SystemInfo.deviceUniqueIdentifier;

            string serializedString = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(dataToSend);

            SendSupportDataImmediately(serializedString);
        }
        catch (Exception e)
        {
            zalleZo.Error(this, "SendDataToSupportImmediately -> unknon error: " + e.ToString());
        }
    }

    public void ShowPopups(PopupParameters[] parameters)
    {
        zalleZo.Debug(this, "Showing popups");
        DisableBlurScreen3DModelAndHideText();
        foreach (var popup_parameters in parameters)
        {
            if (_mainPopupTool == null)
            {
                _mainPopupTool = new MainPopupTool(null, popup_parameters);
                _mainPopupTool.SetupTool();
            }
            else
            {
                var latestChild = _mainPopupTool.GetLatestChildOrOurself();
                MainPopupTool mainPopupTool = new MainPopupTool(null, popup_parameters);
                latestChild.AddChildTool(mainPopupTool);
                mainPopupTool.SetupTool();
            }
        }
    }

    /// <summary>
    /// Opens a PureGUI popup form with the parameters; its button runs the action as
    /// MainPopupTool's does.
    /// </summary>
    public void ShowPopup(PopupParameters pp, PopupInterface popup)
    {
        OnPopupActionQuery onAction = MainPopupTool.RunPopupAction;
        if (popup is FormCustomWindow custom) { custom.InitializePopup(pp, onAction); custom.ShowPopup(); }
        else if (popup is FormPopupWarning warning) { warning.InitializePopup(pp, onAction); warning.ShowPopup(); }
        else if (popup is FormPopup info) { info.InitializePopup(pp, onAction); info.ShowPopup(); }
    }

    public void UpdatePopupMsg(string message)
    {
        if (_mainPopupTool == null)
            return;

        MainPopupTool latestChild = _mainPopupTool.GetLatestChildOrOurself() as MainPopupTool;
        if (latestChild == null)
            return;

        latestChild.UpdateMessageTextFormPopup(message);
    }

    private MainPopupTool _mainPopupTool;
    public void DestroyMainPopupTool()
    {
        if (_mainPopupTool != null)
        {
            _mainPopupTool.Destroy();
            _mainPopupTool = null;
        }
        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.ResetRestartAppFormShown();
        }
    }

    public void DisableBlurScreen3DRenderer()
    {
        if (_blurScreenTool == null)
        {
            return;
        }
        _blurScreenTool.Disable3DRenderer();
    }

    public void DisableBlurScreen3DModelAndHideText()
    {
        if (_blurScreenTool == null)
        {
            return;
        }
        _blurScreenTool.Hide3DModel();
        _blurScreenTool.HideText();
    }

    public BuilderMapView CityMapView
    {
        get { return BuilderMapViewInst;}
    }
    public BattleMapView BattleMapView
    {
        get { return BattleMapViewInst; }
    }
    public Hijack.HijackMapView HijackMapView
    {
        get { return HijackMapViewInst; }
    }

    public MapView GetCurrentMapView()
    {
        if (BuilderOrVisit())
        {
            return CityMapView;
        }
        else if (BattleOrReplay())
        {
            return BattleMapView;
        }
        return null;
    }

    public bool IsPVE()
    {
        return BattleOrReplay() && BattleMapView != null && BattleMapView.MissionCode != 0;
    }

    public void SimulateBattle(SyncData response)
    {
        SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false);
        ResetTimers();
        FillModel(response, AppState.Battle);
        LoadTestBattleScene();
    }

    private void LoadTestBattleScene()
    {
        zalleZo.Info(this, "Loading test battle scene");

        DisableViews();
        ScreenTimeout.get.InBattle();
        if (ClassSingleton<LibModel>.get.HasReplay != 0)
        {
            AppState = AppState.Replay;
        }
        else
        {
            AppState = AppState.Battle;
        }

        StartCoroutine(InstantiateBattleView());
        IsSyncInProgress = false;
    }

    private IEnumerator InstantiateBattleView()
    {
        while (BuilderMapViewInst != null ||
              BattleMapViewInst != null ||
              HijackMapViewInst != null)
            yield return null;
        BattleMapViewInst = (Instantiate(Resources.Load(BattleMapViewPrefabName)) as GameObject).GetComponent<BattleMapView>() as BattleMapView;
        while (BattleMapView == null || !BattleMapView.Initialized)
        {
            yield return null;
        }

        DisablePreloaderAndBlur();

        if (OnBattleInstantiated != null) {
            OnBattleInstantiated(BattleMapViewInst);
        }
    }

    public void OpenSettings()
    {
        if (BuilderMapViewInst != null && (BuilderMapViewInst.ActiveTool as MainBuilderTool) != null)
        {
            (BuilderMapViewInst.ActiveTool as MainBuilderTool).OpenSettings();
        }
    }

    public delegate void OnBattleViewInstantiated(BattleMapView battle);
    public OnBattleViewInstantiated OnBattleInstantiated;
    public static bool ResetObjectsPool = false;

    void setAndroidPluginDebugMode(bool mode) {
        if (Application.platform == RuntimePlatform.Android) {
            try
            {
                using (var klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                {
                    if (klass != null)
                    {
                        klass.SetStatic("DEBUG_MODE", mode);
                    }
                    else {
                        zalleZo.Error(new Exception("klass is null!"));
                    }
                }
            }
            catch (Exception ex)
            {
                zalleZo.Error(ex);
            }
        }
    }

    void externaljs__addRedminButton(string message) {
        zalleZo.Debug(this, "externaljs__addRedminButton");
        if (ClassSingleton<LibModel>.get.TutorialCompleted() && BuilderMapViewInst != null && BuilderMapViewInst.ActiveTool as MainBuilderTool != null)
        {
            (BuilderMapViewInst.ActiveTool as MainBuilderTool).OpenShopCategory(ShopCategory.Supply);
        }
    }

    void externaljs__inviteFriendsButton(string message) {
        zalleZo.Debug(this, "externaljs__inviteFriendsButton");
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            SocialAPI.get.fbInviteDialog();
        }
    }

    void externaljs__onSupportButtonClick(string message) {
        zalleZo.Debug(this, "externaljs__onSupportButtonClick");
        SupportEventListener.get.Compose();
    }

    void externaljs__onSettingsButtonClick(string message) {
        zalleZo.Debug(this, "externaljs__onSettingsButtonClick");
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            OpenSettings();
        }
    }

    void externaljs__onJSWrapperInitialized() {
        zalleZo.Debug(this, "externaljs__onJSWrapperInitialized");
        setHTMLWrapperLanguage();
    }

    void externaljs__onApplicationLeaving() {
        zalleZo.Debug(this, "externaljs__onJSWrapperInitialized");
        OnApplicationLeaving.fire();
    }

    void externaljs__onDisableGUIClick() {
        zalleZo.Debug(this, "externaljs__onDisableGUIClick");
        UICamera.get.ShowHideGUI();
    }

    public bool CanConnectToSmartFox() {
        if (!Config.isInstantinated ||!Config.get.ConfigLoaded || ClassSingleton<LibModel>.get.IsStreamingDefence()) {
            return false;
        }

        return true;
    }

    // BENCHMARK
    public List<BenchmarkScrollData> BenchmarkResults {
        get {
            return _benchmarkResults;
        }
    }

    private GameObject _benchmarkObject;
    private List<BenchmarkScrollData> _benchmarkResults = null;
    private const string BENCHMARK_NAME = "Benchmark(generated)";
    public void StartBenchmark(bool full = false) {
        // Disable request stats for the time of benchmark
        StatUtils.DisableStats = true;

        // Clear last results
        BenchmarkCompletedEventHandler(null);

        _benchmarkObject = new GameObject(BENCHMARK_NAME);
        var _benchmarkComponent = _benchmarkObject.AddComponent<Benchmark>();

        _benchmarkComponent.AllCompletedEvent += BenchmarkCompletedEventHandler;
        _benchmarkComponent.StartReplays(full);
    }

    private void BenchmarkCompletedEventHandler(List<BenchmarkScrollData> data) {
        // Enable stats back
        if (URLSchemeManager.isInstantinated && !URLSchemeManager.get.BENCHMARK) {
            StatUtils.DisableStats = false;
        }

        // Remove benchmark object if any
        if (_benchmarkObject != null) {
            var benchmarkComponent = _benchmarkObject.GetComponent<Benchmark>();
            if (benchmarkComponent != null) {
                benchmarkComponent.AllCompletedEvent -= BenchmarkCompletedEventHandler;
            }

            Destroy(_benchmarkObject);
            _benchmarkObject = null;
        }

        ClearBenchmarkResultsData();
        _benchmarkResults = data;
    }

    public void DestroyBenchmarkData() {
        BenchmarkCompletedEventHandler(null);
    }

    private void ClearBenchmarkResultsData()
    {
        if (_benchmarkResults != null)
        {
            _benchmarkResults.Clear();
            _benchmarkResults = null;
        }
    }

    public void ControlBenchmarkCompletedEvent() {
        if (_benchmarkObject != null)
        {
            var _benchmarkComponent = _benchmarkObject.GetComponent<Benchmark>();
            if (_benchmarkComponent != null)
            {
                _benchmarkComponent.CallBenchmarkCompletedEvent();
            }
        }
    }

    public void ReportToBenchmarkWasPausedOrSpeedChanged() {
        if (_benchmarkObject != null)
        {
            var _benchmarkComponent = _benchmarkObject.GetComponent<Benchmark>();
            if (_benchmarkComponent != null)
            {
                _benchmarkComponent.ReportToBenchmarkWasPausedOrSpeedChanged();
            }
        }
    }

    private static bool _isBlurScreenOrPreloaderNotActive = true;
    private static  float _blurScreenOrPreloaderNotActiveDelayTime = float.MinValue;
    private const int BLUR_PRELOADER_NOT_ACTIVE_GET_DELAY_INTERVAL_IN_SECONDS = 10;
    public static bool IsBlurScreenOrPreloaderNotActive
    {
        get
        {
            return _isBlurScreenOrPreloaderNotActive && Time.realtimeSinceStartup > _blurScreenOrPreloaderNotActiveDelayTime;
        }
        set
        {
            _isBlurScreenOrPreloaderNotActive = value;
            if (_isBlurScreenOrPreloaderNotActive == true)
            {
                _blurScreenOrPreloaderNotActiveDelayTime = Time.realtimeSinceStartup + BLUR_PRELOADER_NOT_ACTIVE_GET_DELAY_INTERVAL_IN_SECONDS;
            }
        }
    }
}
