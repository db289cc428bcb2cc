/*
 * Drives the home-base map scene for both the player's own base and a visited base. Start fills in
 * model flags and runs Initialize as a job, which first settles timers that ran out while away,
 * then builds the base and, in Builder state, subscribes to server events and picks the active
 * tool for the starting mode. Update then runs every frame: it advances server time, runs AI and
 * rendering unless a screenshot has frozen time, fires OnBuilderTimer about once per second,
 * rearms bombs and flushes queued actions. Mode changes to the asteroid campaign, the squad war
 * view or back to the builder first take a top-canvas screenshot, then run a switching job whose
 * completion clears the shared entering flags. Star-bonus quest helpers, obstacle generation and
 * OnDestroy teardown share the same model, sync queue and job fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using LibPVP;
using UnityEngine;

/// <summary>
/// The base MapView supplies the object collections, tools, camera helpers and SendActions used
/// throughout; this class adds builder timing, mode switching and the server event wiring.
/// </summary>
public class BuilderMapView : MapView
{
    /// <summary>
    /// Counted in OnBuilderTimer ticks. The counter must exceed this value, so collectors refresh
    /// on every 31st tick, not every 30th.
    /// </summary>
    const int COLLECTORS_UPDATE_FREQUENCY = 30;
    /// <summary>
    /// The boost counter must exceed 5, so boostable buildings refresh on every 6th OnBuilderTimer
    /// tick.
    /// </summary>
    const int BOOST_UPDATE_FREQUENCY = 5;
    /// <summary>
    /// Counted in ProcessRearmAll calls, which happen once per frame. Calls with _lastRearm at 0, 1
    /// and 2 only increment it, and the call that sees 3 does the work, so at most one bomb is
    /// rearmed every fourth frame.
    /// </summary>
    const int REARM_INTERVAL = 3;
    /// <summary>
    /// Quest id under the "quests" key of our world. Its "status" and "last_started_at" values
    /// drive all the star-bonus helpers below.
    /// </summary>
    const int STAR_BONUS_QUEST_CODE = 3001;

    /// <summary>
    /// When set, GenerateObstacles returns at once.
    /// </summary>
    public bool DoNotGenerateObstaclesTESTONLY;
    /// <summary>
    /// When set, Update keeps running AI and rendering even while UIScreenshoter.ScreenshotCounter
    /// is above zero.
    /// </summary>
    public bool DoNotStopTimeTESTONLY;

    /// <summary>
    /// Set by RunRearmAll. ProcessRearmAll clears it only after a pass finds no broken bomb or
    /// after a rearm error.
    /// </summary>
    bool _rearmAllBombs;

    /// <summary>
    /// Filled by OnShowGUI from the LibProcessor ShowGUI event during initialization.
    /// ProcessShowGUIParams drains it in arrival order once the view is ready.
    /// </summary>
    private Queue<Dictionary<string, object>> _showGUIParams = new Queue<Dictionary<string, object>>();

    /// <summary>
    /// Stamp in SyncQueue serverTime units. Update fires OnBuilderTimer when serverTime has moved
    /// at least 1000 past it, then resets the stamp.
    /// </summary>
    long _builderTimer = 0;

    /// <summary>
    /// Both counters count OnBuilderTimer ticks and reset to zero after their refresh runs.
    /// </summary>
    int _collectorsUpdateCounter = 0;
    int _boostUpdateCounter = 0;
    /// <summary>
    /// Upper bound on random cells tried by FillFreeRandomPosition for each obstacle before it
    /// gives up.
    /// </summary>
    int _attemptsToFindPos = 2;

    /// <summary>
    /// Screenshot string of the main base, stored by SaveLastBuilderScreenshot just before the
    /// squad war view is built.
    /// </summary>
    public static string LastMainBuilderBaseScreeenshot = string.Empty;

    //save star bonus count for calculation difference before and after spin
    public static int LastBonusStarsCount = 0;

    /// <summary>
    /// Only raises the flag. The rearming itself happens over later frames in ProcessRearmAll.
    /// </summary>
    public void RunRearmAll()
    {
        _rearmAllBombs = true;
    }

    /// <summary>
    /// Raised at the end of each OnBuilderTimer tick, after the periodic refreshes.
    /// </summary>
    public Callback BuilderTimer;

    /// <summary>
    /// Runs from Update about once per second of server time, and only while the app exists and is
    /// in Builder state. Example: after ResetCollectorsCounter sets the counter to 30, the next
    /// tick raises it to 31 and refreshes collectors at once.
    /// </summary>
    private void OnBuilderTimer()
    {
        if (!App.isInstantinated)
        {
            return;
        }
        if (App.Get().AppState != AppState.Builder)
        {
            return;
        }
        _collectorsUpdateCounter++;
        if (_collectorsUpdateCounter > COLLECTORS_UPDATE_FREQUENCY)
        {
            UpdateCollectorsPrefabs();
            _collectorsUpdateCounter = 0;
        }
        _boostUpdateCounter++;
        if (_boostUpdateCounter > BOOST_UPDATE_FREQUENCY)
        {
            UpdateBoostableBuildings();
            _boostUpdateCounter = 0;
        }
        // Bubbles are refreshed on every tick, unlike collectors and boosts.
        UpdateProgressBubbles();
        if (BuilderTimer != null)
            BuilderTimer();

    }

    /// <summary>
    /// Frame counter for the rearm pacing. It resets to 0 each time a rearm pass runs.
    /// </summary>
    private int _lastRearm = 0;
    /// <summary>
    /// Handles one broken bomb per pass. On success it returns with the flag still set, so the next
    /// broken bomb is handled four frames later. When a pass finds no BrokenState bomb, or a rearm
    /// fails, the flag is cleared and the run ends.
    /// </summary>
    void ProcessRearmAll()
    {
        if (!_rearmAllBombs)
        {
            return;
        }
        if (_lastRearm < REARM_INTERVAL)
        {
            _lastRearm++;
            return;
        }
        _lastRearm = 0;
        // Queued actions are sent before a new rearm action is added.
        SendActions();
        for (int i = 0; i < Bombs.Count; i++)
        {
            MapObject mo = Bombs[i];
            if (mo.ObjState is BrokenState)
            {
                RearmAction action = new RearmAction(mo.Code, mo.State, mo.ObjectId);
                // The first run, with the first flag true, only returns an error string. On an
                // error, the parameters are logged as JSON, the message is shown, and the break
                // ends the whole rearm run.
                string error = action.Execute(true, true, true, true);
                if (!String.IsNullOrEmpty(error))
                {
                    Debug.LogError(DictionaryUtils.ToFxJson(action.Parameters));
                    ShowMessage(error, MessageDetailsType.Normal);
                    break;
                }
                // The action is run for real only after the first run came back without an error.
                action.Execute(false, true, true, true);
                return;
            }
        }
        _rearmAllBombs = false;
    }
    /// <summary>
    /// Makes the next OnBuilderTimer tick refresh collectors at once, because 31 will exceed the
    /// threshold of 30.
    /// </summary>
    public void ResetCollectorsCounter()
    {
        _collectorsUpdateCounter = COLLECTORS_UPDATE_FREQUENCY;
    }
    /// <summary>
    /// Skipped while UIScreenshoter.ScreenshotCounter is above zero, the same condition under which
    /// Update stops time. Otherwise it refreshes the progress, hint and name-level bubbles of every
    /// general map object.
    /// </summary>
    private void UpdateProgressBubbles()
    {
        if (UIScreenshoter.ScreenshotCounter > 0)
        {
            return;
        }
        foreach (MapObject m in MapObjectsGeneral.Values)
        {
            m.UpdateProgressBubble();
            m.UpdateHintBubble();
            m.UpdateNameLevelBubble();
        }
    }

    /// <summary>
    /// Subscribed in Start only in Builder state. It advances server time first, so that due timers
    /// on map objects and asteroids are judged against the current second, then finishes them and
    /// forces a send.
    /// </summary>
    private void GameResumedNoResyncHandler()
    {
        if (!App.isInstantinated || App.Get().AppState != AppState.Builder)
        {
            return;
        }
        IncrementServerTime();
        foreach (MapObject m in MapObjectsGeneral.Values)
        {
            ExecuteOnFinishOrResetAt(m);
        }
        for (int i = 0; i < Asteroids.Count; i++)
        {
            ExecuteOnFinishOrResetAt(Asteroids[i]);
        }
        SendActions(true);
    }

    /// <summary>
    /// A non-positive At means no pending timer. ExecuteOnFinish runs only when At is positive and
    /// not after the current server second, so At 1000 with serverTimeSec 1000 finishes.
    /// </summary>
    private void ExecuteOnFinishOrResetAt(MapObject obj)
    {
        if (obj.At > 0)
        {
            if (obj.At > SyncQueue.Get().serverTimeSec)
            {
                obj.At = obj.At;
            }
            else
            {
                obj.ExecuteOnFinish();
            }
        }
    }

    /// <summary>
    /// Stops the timer of every object in MapObjectsGeneral without touching the objects' visuals.
    /// </summary>
    public void KillAllTimers()
    {
        foreach (KeyValuePair<int, MapObject> kvp in MapObjectsGeneral)
        {
            kvp.Value.KillTimer();
        }
    }

    /// <summary>
    /// Used when entering edit mode. Besides stopping timers, it puts each object into its
    /// buildsite editor state for the squad-war or normal layout.
    /// </summary>
    private void KillAllTimersAndFinishBuildingAnimation(bool forSquadWar)
    {
        foreach (KeyValuePair<int, MapObject> kvp in MapObjectsGeneral)
        {
            kvp.Value.KillTimer();
            kvp.Value.SetBuildsiteForEditorMode(forSquadWar);
        }
    }

    /// <summary>
    /// Also stops the two initialization jobs this class starts, so a scene torn down mid-load does
    /// not keep building.
    /// </summary>
    public override void StopAllInitJobs()
    {
        base.StopAllInitJobs();
        JobHelper.kill_job(_baseInitializeJob);
        JobHelper.kill_job(_initializeJob);
    }

    /// <summary>
    /// Every Job field below is killed before being replaced, so at most one of each runs at a
    /// time.
    /// </summary>
    private Job _initializeJob = null;

    private bool _triedToConnectToGC = false;

    private Job _updateAsteroidBubblesJob = null;
    private Job _upgradeBubblesJob = null;
    private Job _baseInitializeJob = null;
    private Job _startAsteroidCampaignJob = null;

    /// <summary>
    /// Public hooks raised by the server-event handlers below. Each is checked for null before it
    /// is invoked.
    /// </summary>
    public Callback SquadWarStateChangedCallback;
    public CallbackB PauseCallback;
    public CallbackS OnlineUpdatedForUid;
    public Callback KickedFromSquad;
    public CallbackSS InfoUnitDonated;
    public CallbackSS InfoUnitSquadWarDonated;
    public Callback UnitDonateCallback;
    public Callback SquadChanged;

    /// <summary>
    /// Set by Initialize, the switching routines and EnterEditMode. SetCamera, SetSquadWarZoom and
    /// SetEditModeZoom read it.
    /// </summary>
    public BuilderMode Mode;

    /// <summary>
    /// Unity coroutine that runs once when the scene starts. It resets the per-battle model flags,
    /// starts Initialize for either the visited or our own world and waits for it, then fills in
    /// bubbles, the ship, the progress state, the optional intro fly-by, the builder timer, music
    /// and the camera, in that order.
    /// </summary>
    public IEnumerator Start()
    {
        LibModel.Get().TestBattle = false;
        LibModel.Get().SkippingTutorial = false;
        LibModel.Get().SquadWarAttack = false;
        LibModel.Get().ClearStreamingDefenceSWData();
        GlobalConstants.ResetTargetFrameTime();
        // The rate-me prompt is enabled for this session only after the tutorial is done and the
        // RateMe feature is on.
        AskForReviewSupport.ShowRateMeThisSession = LibModel.Get().TutorialCompleted() && Feature.RateMe();
        if (App.isInstantinated && App.Get().AppState == AppState.Builder)
        {
            // Paired with the removal in UnsubscribeToModelChangedAndResyncEvents.
            App.Get().GameResumedNoResync += GameResumedNoResyncHandler;
        }
        App.Get().Speed = 1;

        if (App.Get().AppState == AppState.Visit)
        {
            // Visit mode passes both worlds to InitBuffs and uses visit_world for both the map and
            // the units, then points the model's current world at it.
            Config.InitBuffs(LibModel.Get().our_world, LibModel.Get().visit_world);
            AllStatues.Reset();
            _initializeJob = new Job(Initialize(LibModel.Get().visit_world, LibModel.Get().visit_world));
            LibModel.Get().world = LibModel.Get().visit_world;
        }
        else
        {
            // Our own base passes no second world and builds from the model's current world.
            Config.InitBuffs(LibModel.Get().our_world, null);
            AllStatues.Reset();
            _initializeJob = new Job(Initialize(LibModel.Get().world, LibModel.Get().world));
        }
        TouchControl.CheckLock();
        // Polls once per frame until the initialization job stops running.
        while (_initializeJob.running)
        {
            yield return null;
        }
        bool builderMode = App.Get().AppState == AppState.Builder;
        if (builderMode)
        {
            // Upgrade and asteroid bubbles are only filled in for our own base, not for a visit.
            UpdateUpgradeBubbles();
            UpdateAsteroidBubbles();
        }
        MoveShip();

        App.Get().SetProgressDone();
        yield return null;
        // When the intro fly-by is due, queued actions are flushed first, and Start waits until
        // the fly-by reports it is initialized.
        if (LibModel.Get().FlyOnStart())
        {
            SendActions(true);
            FlyBy.Get().Init("Intro");
            while (!FlyBy.Get().Initialized())
            {
                yield return null;
            }
        }
        // Baseline for the one-second builder tick, so the first OnBuilderTimer fires a second
        // after setup ends.
        _builderTimer = SyncQueue.Get().serverTime;
        OnViewInitialized();
        MusicManager.Get().StartBuilderMusic();
        SetCamera();
    }

    /// <summary>
    /// Picks the camera mode for the current Mode. Outside a fly-on-start it zooms toward the
    /// command center, or a configured start point when there is none, but only in builder mode or
    /// in squad war with no saved waypoint. The asteroids-on-start request is cleared even when no
    /// camera exists.
    /// </summary>
    private void SetCamera()
    {
        if (GameCamera.isInstantinated)
        {

            if (Mode == BuilderMode.asteroids)
            {
                SetAsteroidsZoom();
                SetCameraToAsteroidsMode();
            }
            else if (Mode == BuilderMode.squad_war)
            {
                SetCameraToSquadWarMode();
                SetSquadWarZoom();
                SquadWarTool.RestoreCameraPosition();
            }
            else
            {
                SetCameraToNormalMode();
            }
            GameCamera.instance.dragControl.DoubleClickEnabled = true;

            if (!LibModel.Get().FlyOnStart())
            {
                Vector3 startPos = CommandCenter == null ? ConfigConstants.ConvertStringToVector(ConfigConstants.flyby_drag_control_start_pos) : CommandCenter.Position.ToVector3_XZ();
                if (Mode != BuilderMode.asteroids && (Mode != BuilderMode.squad_war || SquadWarTool.LastWaypoint == null))
                {
                    FlyBy.Get().CameraZoomIn(startPos, GetFlyByPercent());
                }
            }
            else
            {
                // During a fly-on-start before the tutorial is done, scan music replaces the zoom.
                if (!LibModel.Get().TutorialCompleted())
                {
                    MusicManager.Get().StartScanMusic();
                }
            }
        }
        LibModel.Get().ShouldLoadAsteroidsOnStart = false;
    }
    protected override void OnViewInitialized()
    {
        base.OnViewInitialized();
    }

    /// <summary>
    /// Restarts the bubble job, so a second call drops a half-finished pass.
    /// </summary>
    protected override void UpdateAsteroidBubbles()
    {
        JobHelper.kill_job(_updateAsteroidBubblesJob);
        _updateAsteroidBubblesJob = new Job(UpdateAsteroidBubblesRoutine());
    }

    /// <summary>
    /// Spreads the work over frames: one asteroid's bubble per frame, with an idle frame before and
    /// after.
    /// </summary>
    private IEnumerator UpdateAsteroidBubblesRoutine()
    {
        yield return null;
        foreach (MapObject asteroid in Asteroids)
        {
            asteroid.UpdateAsteroidBubble();
            yield return null;
        }
        yield return null;
        yield break;
    }

    /// <summary>
    /// Restarts the upgrade-bubble job in the same way as the asteroid bubbles.
    /// </summary>
    protected override void UpdateUpgradeBubbles()
    {
        JobHelper.kill_job(_upgradeBubblesJob);
        _upgradeBubblesJob = new Job(UpdateUpgradeBubblesRoutine());
    }

    /// <summary>
    /// The first frame only collects the objects showing an upgrade arrow. The second loop walks
    /// that list, not the dictionary, and sets one bubble per frame.
    /// </summary>
    private IEnumerator UpdateUpgradeBubblesRoutine()
    {
        yield return null;
        List<MapObject> objects = new List<MapObject>();
        foreach (MapObject obj in MapObjectsGeneral.Values)
        {
            if (!obj.HasUpgradeArrow())
            {
                continue;
            }
            objects.Add(obj);
        }
        yield return null;
        foreach (MapObject obj in objects)
        {
            obj.SetUpgradeBubble();
            yield return null;
        }
        yield return null;
        yield break;
    }

    /// <summary>
    /// Reads as !a || (!b &amp;&amp; c): the ship is not moved when LibModel is missing, or when
    /// the tutorial is unfinished and a fly-on-start is pending.
    /// </summary>
    private void MoveShip()
    {
        JobHelper.kill_job(_shipMovingJob);
        if (!LibModel.isInstantinated || !LibModel.Get().TutorialCompleted() && LibModel.Get().FlyOnStart()) { return; }
        _shipMovingJob = new Job(ShipMovingRoutine(Ship));
    }

    /// <summary>
    /// Settles offline progress before the base is built, then builds it and, in Builder state,
    /// wires events and picks the tool. Visit state skips both Builder-only blocks and ends with
    /// VisitTool.
    /// </summary>
    protected IEnumerator Initialize(Dictionary<string , object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
    {
        SubscribeToShowGUI();
        ai = AI.GetInstance(Units, MapObjects, SquadUnits, DefendersSquadUnits,
                                      AttackerHeroes, DefenderHeroes);
        if (App.Get().AppState == AppState.Builder)
        {
            bool needRefreshTime = false;

            // Builder state only. It walks the raw "map" entries, finishes timers already due and
            // collects asteroids and spaceport storages for the second pass.
            if (mapObjectsWorld != null && mapObjectsWorld["map"] != null)
            {

                List<string> asteroids = new List<string>();
                List<string> storages = new List<string>();

                // Captured once, so every OnFinishAction in the first loop gets the same time even
                // if server time advances.
                int currentTime = SyncQueue.Get().serverTimeSec;

                foreach (KeyValuePair<string, object> obj in (Dictionary<string, object>)mapObjectsWorld["map"])
                {

                    // The timer and state come from LibModel, while the code comes from the raw
                    // entry and falls back to 0.
                    int at = LibModel.Get().Get("map", obj.Key, "at");
                    int state = LibModel.Get().Get("map", obj.Key, "state");
                    int code = (int)DictionaryUtils.GetValueOrDefault<string, object>(obj.Value as Dictionary<string, object>, "code", 0);
                    Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(code);
                    if (config != null)
                    {
                        string[] classArray = DictionaryUtils.GetValueOrDefault<string, object>(config, "classes", null) as string[];
                        // Both asteroid and storage detection look for a name in the config's
                        // "classes" array. A config without that array matches neither.
                        bool isAsteroid = classArray != null && Array.IndexOf(classArray, "asteroid") != -1;
                        // The entry key is the object id and must parse as an int.
                        int objectId = int.Parse(obj.Key);
                        // Due means a positive At that is not after now. Example: at 500 with now
                        // 600 is due, and at 0 is never due.
                        if (at > 0 && at <= SyncQueue.Get().serverTimeSec)
                        {
                            if (isAsteroid)
                            {
                                asteroids.Add(obj.Key);
                            }
                            // Only these three states get an OnFinishAction here. Due asteroids
                            // are finished in the second pass so a storage can be attached.
                            if (state == (int)MapObjectState.Construction
                                || state == (int)MapObjectState.Repairing 
                                || state == (int)MapObjectState.Upgrading)
                            {
                                OnFinishAction action = new OnFinishAction(code, state, objectId, currentTime);
                                action.Execute();
                            }
                        }
                        else if (isAsteroid && LibModel.Get().TutorialCompleted())
                        {
                            // A timer not yet due on an asteroid may start or schedule its
                            // campaign, but only after the tutorial.
                            StartAsteroidCampaignIfNeeded(objectId, code, state);
                        }
                        bool isSpaceportStorage = classArray != null && Array.IndexOf(classArray, "spaceport_storage") != -1;
                        if (isSpaceportStorage)
                        {
                            storages.Add(obj.Key);
                        }
                    }
                    // Checked for every entry, even one whose config lookup failed, so any due
                    // timer triggers the refresh below.
                    if (at > 0 && at <= SyncQueue.Get().serverTimeSec)
                    {
                        needRefreshTime = true;
                    }
                }
                // Each due asteroid is matched to the first collected storage whose "Resource"
                // equals its own. Asteroids with no config, an empty Resource or no matching
                // storage are skipped without an action.
                for (int i = 0; i < asteroids.Count; i++)
                {
                    int state = LibModel.Get().Get("map", asteroids[i], "state");
                    int code = LibModel.Get().Get("map", asteroids[i], "code");
                    Dictionary<string, object> asteroidConfig = LibProcessor.GetConfigItemByCode(code);
                    if (asteroidConfig == null)
                    {
                        continue;
                    }
                    string resource = DictionaryUtils.GetValueOrDefault<string, object>(asteroidConfig, "Resource", string.Empty).ToString();
                    if (string.IsNullOrEmpty(resource))
                    {
                        continue;
                    }
                    string storageId = string.Empty;
                    for (int j = 0; j < storages.Count; j++)
                    {
                        int storageCode = LibModel.Get().Get("map", storages[j], "code");
                        Dictionary<string, object> storageConfig = LibProcessor.GetConfigItemByCode(storageCode);
                        if (storageConfig == null)
                        {
                            continue;
                        }
                        string storageResource = DictionaryUtils.GetValueOrDefault<string, object>(storageConfig, "Resource", string.Empty).ToString();
                        if (storageResource == resource)
                        {
                            storageId = storages[j];
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(storageId))
                    {
                        continue;
                    }
                    // Uses the live server second, not the time captured before the first loop.
                    OnFinishAction action = new OnFinishAction(code, state, int.Parse(asteroids[i]), SyncQueue.Get().serverTimeSec);
                    int id;
                    // A storage id that does not parse leaves the action without a spaceport_id.
                    if (int.TryParse(storageId, out id))
                    {
                        action.AddParameter("spaceport_id", id);
                    }
                    action.Execute();
                }
            }

            // Sends the finish actions and reapplies modifiers only when something had come due.
            if (needRefreshTime)
            {
                SendActions(true);
                OnModifiersCallback();
            }
        }

        yield return null;
        // Base construction runs as its own job so StopAllInitJobs can cancel it. Initialize waits
        // for it before touching the spaceport storages.
        _baseInitializeJob = new Job(InitializeBase(mapObjectsWorld, unitsWorld));
        while (_baseInitializeJob.running)
        {
            yield return null;
        }

        // Each storage marks itself ready, collects asteroid output and checks harvest, one
        // storage per frame. Entries that are not SpaceportStorageBuilderMapObject are skipped.
        for (int i = 0; i < SpaceportStorages.Count; i++)
        {
            SpaceportStorageBuilderMapObject ss = SpaceportStorages[i] as SpaceportStorageBuilderMapObject;
            if (ss == null)
            {
                continue;
            }
            ss.SetReadyToHarvest();
            ss.CollectAsteroidsImmediate();
            ss.CheckHarvest(false, true);
            yield return null;
        }

        // Targets are set only after base construction, once the map objects exist.
        AI.GetInstance().SetTargets();

        if (App.Get().AppState == AppState.Builder)
        {
            // Server events are only wired for our own base, so a visit never reacts to squad or
            // donation messages.
            SubscribeToEvents();
            // Resumes factories and generates obstacles before quests are checked and actions
            // sent.
            SyncAllProcessesAndGenerateObstacles();
            ClassSingleton<LibProcessor>.Get().CheckQuests(null, SyncQueue.Get().serverTimeSec, true);
            SendActions(true);
            TouchControl.CheckLock();
            UpdateDailyActivity();
            // The starting tool follows a priority: a pending asteroid load first, then an active,
            // preparing or results-stage squad war, then the main builder. The saved squad war
            // waypoint is cleared in the other two branches, so it survives only into the squad
            // war view.
            if (LibModel.Get().ShouldLoadAsteroidsOnStart)
            {
                ActiveTool = new AsteroidsCampaignTool(this);
                Mode = BuilderMode.asteroids;
                SquadWarTool.ResetLastWaypoint();
            }
            else if (LibModel.Get().ReceivedSquadInfo && LibModel.Get().OurSquadInfo != null
                && SyncData.WarStateIsActiveOrPreparingOrResults(LibModel.Get().OurSquadInfo.squad_war_state))
            {
                ActiveTool = new SquadWarTool(this);
                Mode = BuilderMode.squad_war;
            }
            else
            {
                ActiveTool = new MainBuilderTool(this);
                Mode = BuilderMode.builder;
                SquadWarTool.ResetLastWaypoint();
            }
            // The tool must be assigned before SetupTool, because setup goes through ActiveTool.
            ActiveTool.SetupTool();

            // These prompts only run in Builder state, after the tool exists.
            if (MapView.CheckGPConnection)
            {
                ShowGPConnect();
            }
            CheckFBConnection();
            SocialConnectionHelper.Get().ShowPermissionFormIfNeeded();
            CheckHasName();
        }
        else if (App.Get().AppState == AppState.Visit)
        {
            // A visit uses its own tool and skips events, obstacles and quests.
            ActiveTool = new VisitTool(this);
            ActiveTool.SetupTool();
        }
    }

    /// <summary>
    /// The campaign window is [campaign_start, campaign_end). Example: with 1000 and 2000, now 999
    /// schedules a wait, now 1000 runs the check action and now 2000 does nothing. Missing keys
    /// give 0 and 0, which matches neither branch.
    /// </summary>
    protected override void StartAsteroidCampaignIfNeeded(int objectId, int code, int state)
    {
        if (!SyncQueue.isInstantinated)
        {
            return;
        }
        int now = SyncQueue.Get().serverTimeSec;
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(code);
        if (config == null)
        {
            return;
        }
        int campaign_start = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "campaign_start", 0);
        int campaign_end = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "campaign_end", 0);
        if (now >= campaign_start && now < campaign_end)
        {
            CheckAsteroidCampaign action = new CheckAsteroidCampaign(code, state, objectId);
            // The action runs for real and is sent only when the first run returns no error.
            string err = action.Execute(true, true, true, true);
            if (String.IsNullOrEmpty(err))
            {
                action.Execute(false, true, true, true);
                SendActions(true);
            }
        }
        else if (now < campaign_start)
        {
            // A new wait replaces any earlier one, so only the most recently scheduled asteroid
            // keeps a waiting job.
            JobHelper.kill_job(_startAsteroidCampaignJob);
            _startAsteroidCampaignJob = new Job(AsteroidCampaignStartWaitingJob(objectId, code, state, campaign_start));
        }
    }

    /// <summary>
    /// Polls server time each frame, waits one more frame, then re-enters
    /// StartAsteroidCampaignIfNeeded, where now falls inside the window or past it.
    /// </summary>
    private IEnumerator AsteroidCampaignStartWaitingJob(int objectId, int code, int state, int campaignStart)
    {
        while (SyncQueue.Get().serverTimeSec < campaignStart)
        {
            yield return null;
        }
        yield return null;
        StartAsteroidCampaignIfNeeded(objectId, code, state);
    }

    /// <summary>
    /// Called only from Initialize in Builder state. Both donate-limit events share one handler.
    /// </summary>
    private void SubscribeToEvents()
    {
        SmartFoxManager.onDisconnect += SmartFoxDisconnectHandler;
        SmartFoxManager.onSquadChanged += SquadChangedHandler;
        SmartFoxManager.onNewPublicMessage += NewMessageHandler;
        SmartFoxManager.onDonateUnit += DonateUnitHandler;
        SmartFoxManager.onSquadWarDonateUnit += SquadWarDonateUnitHandler;
        SmartFoxManager.onUnitDonated += UnitDonated;
        SmartFoxManager.onUnitDonatedToSquadWar += UnitDonatedToSquadWar;
        SmartFoxManager.onInfoUnitDonated += InfoUnitDonatedHandler;
        SmartFoxManager.onInfoUnitDonatedToSquadWar += InfoUnitDonatedToSquadWarHandler;
        SmartFoxManager.onOnlineUpdated += OnlineUpdated;
        SmartFoxManager.onDonateLimitReached += DonateLimitReached;
        SmartFoxManager.onSquadWarDonateLimitReached += DonateLimitReached;
        SmartFoxManager.onSquadSquadWarBattle += SquadWarBattle;
        SmartFoxManager.onKickedFromSquad += KickedFromSquadHandler;
        SmartFoxManager.onSquadSquadWarStateChanged += SquadWarStateChanged;
        OnlineStateManager.Instance.OnlineChanged += OnOnlineChangedForUid;
        App.Get().Paused += PausedHandler;
        ClassSingleton<LibProcessor>.Get().QuestFinishedCallback += QuestFinishedHandler;
        ClassSingleton<LibProcessor>.Get().QuestStartedCallback += QuestStarteddHandler;
    }

    /// <summary>
    /// Removes exactly the handlers SubscribeToEvents adds, and removing a delegate that was never
    /// added does nothing. App and LibProcessor are checked first because OnDestroy may run after
    /// they are gone.
    /// </summary>
    private void UnsubscribeToEvents()
    {
        SmartFoxManager.onDisconnect -= SmartFoxDisconnectHandler;
        SmartFoxManager.onSquadChanged -= SquadChangedHandler;
        SmartFoxManager.onNewPublicMessage -= NewMessageHandler;
        SmartFoxManager.onDonateUnit -= DonateUnitHandler;
        SmartFoxManager.onSquadWarDonateUnit -= SquadWarDonateUnitHandler;
        SmartFoxManager.onUnitDonated -= UnitDonated;
        SmartFoxManager.onUnitDonatedToSquadWar -= UnitDonatedToSquadWar;
        SmartFoxManager.onInfoUnitDonated -= InfoUnitDonatedHandler;
        SmartFoxManager.onInfoUnitDonatedToSquadWar -= InfoUnitDonatedToSquadWarHandler;
        SmartFoxManager.onOnlineUpdated -= OnlineUpdated;
        SmartFoxManager.onDonateLimitReached -= DonateLimitReached;
        SmartFoxManager.onSquadWarDonateLimitReached -= DonateLimitReached;
        SmartFoxManager.onSquadSquadWarBattle -= SquadWarBattle;
        SmartFoxManager.onKickedFromSquad -= KickedFromSquadHandler;
        SmartFoxManager.onSquadSquadWarStateChanged -= SquadWarStateChanged;
        OnlineStateManager.Instance.OnlineChanged -= OnOnlineChangedForUid;
        if (App.isInstantinated)
        {
            App.Get().Paused -= PausedHandler;
        }
        if (ClassSingleton<LibProcessor>.isInstantinated)
        {
            ClassSingleton<LibProcessor>.Get().QuestFinishedCallback -= QuestFinishedHandler;
            ClassSingleton<LibProcessor>.Get().QuestStartedCallback -= QuestStarteddHandler;
        }
    }

    /// <summary>
    /// Only quests whose config sets add_to_finish_manager and gives a path of at least three keys
    /// are tracked. The path's value in our world is the finish time, and a positive value
    /// registers a timer under the quest id that finishes the quest and sends.
    /// </summary>
    private void QuestStarteddHandler(int id)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigQuestByCode(id);
        if (config == null)
        {
            return;
        }
        bool addToFinishMgr = (bool)DictionaryUtils.GetValueOrDefault<string, object>(config, "add_to_finish_manager", false);
        string[] pathAtFinishMgr = DictionaryUtils.GetValueOrDefault<string, object>(config, "path_at_finish_mgr", null) as string[];
        if (!addToFinishMgr || pathAtFinishMgr == null || pathAtFinishMgr.Length < 3)
        {
            return;
        }
        int at = ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry(pathAtFinishMgr[0], pathAtFinishMgr[1], pathAtFinishMgr[2]);
        if (at > 0)
        {
            TimerManager.Instance.Register(id, at, delegate
            {
                // The closure captures this call's id and at, so the finish uses the time read
                // when the quest started.
                FinishQuestAction action = new FinishQuestAction(id, at);
                action.Execute(false, true, true, true);
                SendActions(true);
            }, TimerManager.TimerDataType.quest);
        }
    }

    /// <summary>
    /// Inbox messages are refreshed for every finished quest. A missing config or an unparsable
    /// type returns before TimerManager.Unregister, so such a quest's timer stays registered.
    /// </summary>
    private void QuestFinishedHandler(int id)
    {
        ClassSingleton<LibModel>.Get().CheckAndAddBonusRedminMessageToInbox();
        ClassSingleton<LibModel>.Get().CheckAndAddSpecialRedminMessageToInbox();
        Dictionary<string, object> config = LibProcessor.GetConfigQuestByCode(id);
        QuestType type = QuestType.quest;
        if (config == null || !EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault<string, object>(config, "type", string.Empty), out type))
        {
            return;
        }
        // Only bonus_redmin quests close an open shop, treasure or recommended-achievement child
        // tool, clear shop items and call KillJimCall on the main builder tool.
        if (type == QuestType.bonus_redmin && ActiveTool != null)
        {
            ShopTool shop = ActiveTool.FindToolInHierarchy<ShopTool>();
            ShopTreasureTool treasure = ActiveTool.FindToolInHierarchy<ShopTreasureTool>();
            RecommendedAchDialogsTool ach = ActiveTool.FindToolInHierarchy<RecommendedAchDialogsTool>();
            if (shop != null || treasure != null || ach != null)
            {
                ActiveTool.RemoveChildTool();
            }
            ActiveTool.ClearShopItems();
            MainBuilderTool main = ActiveTool as MainBuilderTool;
            if (main != null)
            {
                main.KillJimCall();
            }
        }
        TimerManager.Instance.Unregister(id);
    }

    /// <summary>
    /// Clears the pending patch for both the token and its secondary form, the same form the donate
    /// actions send.
    /// </summary>
    private void DonateLimitReached(string recipientUid, string unitCode, string token)
    {
        OnlineStateManager.Instance.ResetPatch(recipientUid, token);
        OnlineStateManager.Instance.ResetPatch(recipientUid, OnlineStateManager.Instance.ToSecondary(token));
    }

    /// <summary>
    /// The model is updated before the callback, so listeners read the new state. Reaching results
    /// also refreshes the inbox.
    /// </summary>
    private void SquadWarStateChanged(SyncData.SquadWarState newState)
    {
        if (LibModel.isInstantinated)
        {
            LibModel.Get().UpdateSquadwarState(newState);
        }
        if (App.isInstantinated && newState == SyncData.SquadWarState.results)
        {
            new UpdateInboxAction().Execute();
        }
        if (SquadWarStateChangedCallback != null)
        {
            SquadWarStateChangedCallback();
        }
    }

    /// <summary>
    /// On resume, not on pause, squad info is reloaded when in a squad. The flag is forwarded
    /// either way.
    /// </summary>
    private void PausedHandler(bool pause)
    {
        if (!pause && LibModel.Get().IsInSquad)
        {
            SquadDataLoaderHelper.Instance.GetSquadInfo(true);
        }
        if (PauseCallback != null)
        {
            PauseCallback(pause);
        }
    }

    /// <summary>
    /// The online payload is JSON. The patch for this token is reset before the new state and
    /// version are applied.
    /// </summary>
    private void OnlineUpdated(string uid, string onlineData, int onlineVersion, string token)
    {
        if (!LibModel.isInstantinated)
        {
            return;
        }
        var map = JsonReader.Deserialize<Dictionary<string, object>>(onlineData);
        OnlineStateManager.Instance.ResetPatch(uid, token);
        OnlineStateManager.Instance.UpdateOnlineState(uid, map, onlineVersion);
    }

    private void OnOnlineChangedForUid(string uid)
    {
        if (OnlineUpdatedForUid != null)
        {
            OnlineUpdatedForUid(uid);
        }
    }

    /// <summary>
    /// Local squad state is cleared and pending requests are flushed at once, before listeners are
    /// told.
    /// </summary>
    private void KickedFromSquadHandler()
    {
        LibModel.Get().ResetOurSquadInfo();
        LibModel.Get().squadId = 0;
        App.ResetLastChatMessageTimestamp();

        SyncQueue.Get().SendAllRequestsImmediately(true, true);
        if (KickedFromSquad != null)
        {
            KickedFromSquad();
        }
    }

    /// <summary>
    /// Applies a donation notice to our cached squad members. The donor's weekly total grows by the
    /// unit's HousingSpace, so a unit with HousingSpace 5 takes a donor from 20 to 25. The notice
    /// is ignored when we are not in a squad, the donor is not found or the unit code has no
    /// config.
    /// </summary>
    private void InfoUnitDonatedHandlerInternal(string donorUid, string recipientUid, string unitCode, bool squadWar)
    {
        if (!LibModel.Get().IsInSquad || LibModel.Get().OurSquadInfo == null || LibModel.Get().OurSquadInfo.members == null)
        {
            return;
        }
        SyncData.SquadMember foundMember = Array.Find<SyncData.SquadMember>(LibModel.Get().OurSquadInfo.members, m => m.uid == donorUid);
        if (foundMember == null)
        {
            return;
        }
        int code = Int32.Parse(unitCode);
        Dictionary<string, object> config = LibProcessor.GetConfigUnitByCode(code);
        if (config == null)
        {
            return;
        }
        int spaceRequired = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "HousingSpace", 0);
        foundMember.squad_units_donated_weekly += spaceRequired;
        // Listeners receive the recipient first, then the donor.
        CallbackSS callb = squadWar ? InfoUnitSquadWarDonated : InfoUnitDonated;
        if (callb != null)
        {
            callb(recipientUid, donorUid);
        }
    }

    private void InfoUnitDonatedHandler(string donorUid, string recipientUid, string unitCode)
    {
        InfoUnitDonatedHandlerInternal(donorUid, recipientUid, unitCode, false);
    }

    private void InfoUnitDonatedToSquadWarHandler(string donorUid, string recipientUid, string unitCode)
    {
        InfoUnitDonatedHandlerInternal(donorUid, recipientUid, unitCode, true);
    }

    private void UnitDonated(SmartFoxManager.onUnitDonatedStruct data)
    {
        UnitDonatedInternal(data, false);
    }

    private void UnitDonatedToSquadWar(SmartFoxManager.onUnitDonatedStruct data)
    {
        UnitDonatedInternal(data, true);
    }

    /// <summary>
    /// Prefers the localized "unit_" plus class_id name and falls back to the config Name when the
    /// localized text is empty.
    /// </summary>
    private void UnitDonatedInternal(SmartFoxManager.onUnitDonatedStruct data, bool forSquadwar)
    {
        int code = Int32.Parse(data.unit_code);
        Dictionary<string, object> config = LibProcessor.GetConfigUnitByCode(code);
        if (config == null)
        {
            return;
        }
        string unitName = L10N.GetLocalizedL10NInfo("unit_" + DictionaryUtils.GetValueOrDefault<string, object>(config, "class_id", 0));
        string unitNameTranslit = String.IsNullOrEmpty(unitName) ? DictionaryUtils.GetValueOrDefault<string, object>(config, "Name", string.Empty).ToString() : unitName;
        int level = (int)DictionaryUtils.GetValueOrDefault<string, object>(config, "level", 0);

        if (ActiveTool != null)
        {
            ActiveTool.ShowMessage(string.Format(GlobalConstants.DialogStrings.UnitDonatedFormat, unitNameTranslit, level, data.donor_name));
        }
    }

    private void DonateUnitHandler(string recipient_uid, string unit_code, string token)
    {
        ExecuteDonateUnitAction(recipient_uid, unit_code, token, false);
    }

    private void SquadWarDonateUnitHandler(string recipient_uid, string unit_code, string token)
    {
        ExecuteDonateUnitAction(recipient_uid, unit_code, token, true);
    }

    /// <summary>
    /// Handles a donation request addressed to us. The donation is confirmed with the token before
    /// any check, so it is confirmed even when no squad building exists. The action is sent with
    /// the secondary token and the callback fires only after a successful real run.
    /// </summary>
    private void ExecuteDonateUnitAction(string recipient_uid, string unit_code, string token, bool for_squad_war)
    {
        DonateData.ConfirmDonate(recipient_uid, token);
        MapObject squad = FindSquad();
        // Needs a squad building of at least level one, plus a squad object on this map.
        if (!SquadBuilderMapObject.AtLeastSquadLevelOneBuilt() || squad == null)
        {
            return;
        }
        ActionBase action = null;
        if (for_squad_war)
        {
            action = new DonateUnitToSquadWarAction(squad.Code, squad.State, squad.ObjectId, Int32.Parse(unit_code), recipient_uid,
                                           UserInfo.Get().userName, OnlineStateManager.Instance.ToSecondary(token));
        }
        else
        {
            action = new DonateUnitAction(squad.Code, squad.State, squad.ObjectId, Int32.Parse(unit_code), recipient_uid,
                                           UserInfo.Get().userName, OnlineStateManager.Instance.ToSecondary(token));
        }
        string error = action.Execute(true, true, true, true);
        if (!String.IsNullOrEmpty(error))
        {
            if (ActiveTool != null)
            {
                ActiveTool.ShowMessage(error);
            }
            return;
        }
        action.Execute(false, true, true, true);
        if (UnitDonateCallback != null)
        {
            UnitDonateCallback();
        }
    }

    /// <summary>
    /// Donation messages and our own messages play the sent sound. Every other message plays the
    /// received sound.
    /// </summary>
    private void NewMessageHandler(SyncData.ChatMessage message)
    {
        if (message.type == ChatMessageMode.DonateMessage)
        {
            MapView.PlaySound2D("gui", "message_sent");
            return;
        }
        else if (message.IsItOurs())
        {
            MapView.PlaySound2D("gui", "message_sent");
            return;
        }
        else
        {
            MapView.PlaySound2D("gui", "message_recd");
            return;
        }
    }

    /// <summary>
    /// Reloads squad info when still in a squad, refreshes the squad level in the world, then tells
    /// listeners.
    /// </summary>
    private void SquadChangedHandler()
    {
        if (LibModel.Get().IsInSquad)
        {
            SquadDataLoaderHelper.Instance.GetSquadInfo(true);
        }
        if (App.isInstantinated)
        {
            App.Get().RefreshSquadLevelInWorld();
        }
        if (SquadChanged != null)
        {
            SquadChanged();
        }
    }

    /// <summary>
    /// Pending online patches are marked for reset when the connection drops.
    /// </summary>
    private void SmartFoxDisconnectHandler()
    {
        OnlineStateManager.Instance.SetResetPatches();
    }

    /// <summary>
    /// Zooms to our asteroid's scene position with 50 as the fly-by amount, and only when its
    /// GameObject exists.
    /// </summary>
    private void SetAsteroidsZoom()
    {
        if (OurAsteroid != null && OurAsteroid.GameObject != null)
        {
            FlyBy.Get().CameraZoomIn(OurAsteroid.GameObject.transform.position, 50);
        }
    }

    /// <summary>
    /// Unsubscribes first, so nothing new is queued while draining. If LibProcessor is gone the
    /// queue is left as it is, otherwise each stored request is replayed in order.
    /// </summary>
    private void ProcessShowGUIParams()
    {
        UnsubscribeToShowGUI();
        if (!ClassSingleton<LibProcessor>.isInstantinated)
        {
            return;
        }
        while (_showGUIParams.Count > 0)
        {
            Dictionary<string, object> params_ = _showGUIParams.Dequeue();
            ClassSingleton<LibProcessor>.Get().InvokeShowGUI(params_);
        }
    }

    private void OnShowGUI(Dictionary<string, object> params_)
    {
        _showGUIParams.Enqueue(params_);
    }

    /// <summary>
    /// Runs once the view is up. Queued GUI requests are replayed only in Builder state. With a
    /// fly-on-start it sends and plays the fly-by and returns before the star bonus check.
    /// Otherwise it stops any running fly-by and clears the squad info and replay request flags.
    /// </summary>
    protected override void AfterViewInited()
    {
        if (App.Get().AppState == AppState.Builder)
        {
            ProcessShowGUIParams();
        }
        ReplayTool._resetSavedOffset = true;
        base.AfterViewInited();
        Etcetera.SetApplicationLoaded();

        if(GameCamera.isInstantinated)
            GameCamera.Get().heightControl.CheckOutback(true);

        // The chess grid is hidden here and shown again only by EnterEditMode.
        SceneChessViewController chessController = SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController();
        if (chessController != null)
            chessController.HideChess(false);

        if (LibModel.isInstantinated && LibModel.Get().FlyOnStart())
        {
            SendActions(true);
            FlyBy.Get().Play();
            return;
        }
        else
        {
            if (FlyBy.Get().Playing)
            {
                FlyBy.Get().Stop();
            }
            if (LibModel.isInstantinated)
            {
                LibModel.Get().RequestSquadInfo = false;
                LibModel.Get().SquadWarReplay = false;
            }
        }

        CheckStarBonus();
    }

    /// <summary>
    /// Each gate returns early. A player already linked to FB is just marked as shown. Otherwise
    /// the invite runs only on iPhone, with the FB app installed, never shown before, right after a
    /// won battle and with enough wins. Example: wins_for_fb 3 and win_attacks 2 returns.
    /// </summary>
    private void CheckFBConnection()
    {
        if (SocialAPI.Get().SocialUser.has_fb())
        {
            SocialConnectionHelper.Get().SetFBShowed();
            return;
        }
        if (PlatformHelper.currentPlatform() != Platforms.iphone)
        {
            return;
        }
        if (!SocialConnectionHelper.fbInstalled())
        {
            return;
        }
        if (PlayerPrefsManager.HasKey("FBShowed"))
        {
            return;
        }
        if (!AskForReviewSupport.JustFromBattleAndWon)
        {
            return;
        }
        int wins = LibProcessor.GetReviewOpts("wins_for_fb", 1);
        if (UserInfo.Get().win_attacks < wins)
        {
            return;
        }
        SocialConnectionHelper.Get().CheckConnection(SocialType.fb_invite);
        SocialConnectionHelper.Get().ShowConnectionDialogIfNeeded();
    }

    /// <summary>
    /// A non-empty user name runs SetHasNameAction. On success our asteroid's bubble is refreshed
    /// to reflect it.
    /// </summary>
    public void CheckHasName()
    {
        if (!string.IsNullOrEmpty(UserInfo.Get().userName))
        {
            SetHasNameAction action = new SetHasNameAction();
            string err = action.Execute(true, true, true, true);
            if (String.IsNullOrEmpty(err))
            {
                action.Execute(false, true, true, true);
                if (OurAsteroid != null)
                {
                    OurAsteroid.UpdateAsteroidBubble();
                }
            }
        }
    }

    /// <summary>
    /// Each run also schedules the next one through SetTimerForDaysUpdate, so the daily refresh
    /// repeats for as long as the view lives.
    /// </summary>
    private void UpdateDailyActivity()
    {
        SetDaysInRowCounterAction action = SyncQueue.Get().UpdateUserActivity();
        SetTimerForDaysUpdate(action);
        SendActions(true); //needed to force send actions that UpdateUserActivity produces before they will change (ApplyActionsFromServer schedules new sync process)
        ClassSingleton<LibModel>.Get().RefreshSubscriptionsInInbox();
        ClassSingleton<LibModel>.Get().CheckAndAddBonusRedminMessageToInbox();
        ClassSingleton<LibModel>.Get().CheckAndAddSpecialRedminMessageToInbox();
        ClassSingleton<LibModel>.Get().UpdateInventoryInbox();
    }

    private Job _daysUpdateJob = null;

    /// <summary>
    /// Waits on real time since startup, not server time. Example: day starts 86400 and 172800 give
    /// 86400 seconds, so with realtime 12.3 the target is 13 + 86400. A zero or negative gap makes
    /// the target the next whole second.
    /// </summary>
    private void SetTimerForDaysUpdate(SetDaysInRowCounterAction action)
    {
        JobHelper.kill_job(_daysUpdateJob);
        // A missing action gives zero for both day boundaries.
        int beginOfTheCurrentDay = action != null ? action.At : 0;
        int beginOfTheNextDay = action != null ? (int)DictionaryUtils.GetValueOrDefault<string, object>(action.Parameters, "begin_of_the_next_day", 0) : 0;
        int secToTheNextDay = beginOfTheNextDay - beginOfTheCurrentDay;
        if (beginOfTheCurrentDay == 0 || beginOfTheNextDay == 0 || secToTheNextDay < 0)
        {
            secToTheNextDay = 0;
        }
        _daysUpdateJob = new Job(TimerRoutine(Mathf.CeilToInt(Time.realtimeSinceStartup) + secToTheNextDay));
    }

    /// <summary>
    /// One frame is always skipped before polling, then it polls until real time reaches the
    /// target.
    /// </summary>
    private IEnumerator TimerRoutine(int atRealTime)
    {
        yield return null;
        while (Time.realtimeSinceStartup < atRealTime)
        {
            yield return null;
        }
        UpdateDailyActivity();
    }

    /// <summary>
    /// _realStartCalled makes the first-frame setup in Update run once. _pausedTime and
    /// _timeWasStopped record the screenshot time freeze.
    /// </summary>
    private bool _realStartCalled = false;
    private long _pausedTime = 0;
    private bool _timeWasStopped = false;

    /// <summary>
    /// Adds random obstacles owed since the last generation, up to the cap from the current
    /// upgrade's config. The interval and the cap both come from that config. Free cells must
    /// already be collected, since an empty list skips generation.
    /// </summary>
    private void GenerateObstacles()
    {
        if (DoNotGenerateObstaclesTESTONLY)
        {
            return;
        }
        if (!LibModel.Get().TutorialCompleted() || _freeCellsForObstacles.Count == 0)
        {
            return;
        }
        // Reads the last generation time, the current obstacle count and the upgrade code from the
        // user's model under these keys.
        int lastGen = LibModel.Get().Get("user", "obst", "last_gen");
        int obstIndex = LibModel.Get().Get("user", "buildings", 91100.ToString());
        int upgradeCode = LibModel.Get().Get("user", "upgrades", 40100.ToString());
        Dictionary<string, object> upgradeItem = LibProcessor.GetConfigItemByCode(upgradeCode);
        if (upgradeItem == null)
        {
            return;
        }
        int interval = (int)DictionaryUtils.GetValueOrDefault<string, object>(upgradeItem, "obst_gen_interval", 0);
        // A zero interval, or one that has not elapsed since last_gen, means nothing is owed yet.
        if (interval == 0 || lastGen + interval > SyncQueue.Get().serverTimeSec)
        {
            return;
        }
        bool anyObstacleGeneratedInThisIteration = false;
        int maxTotalObstacles = (int)DictionaryUtils.GetValueOrDefault<string, object>(upgradeItem, 91100.ToString(), 0);
        // At or over the cap, the finish step is still called, but with false it sends nothing.
        if (maxTotalObstacles == 0 || maxTotalObstacles <= obstIndex)
        {
            SendFinishGeneration(anyObstacleGeneratedInThisIteration);
            return;
        }
        List<string> obstaclesCodes = DictionaryUtils.GetValueOrDefault<string, List<string>>(Config.Get().classToCode, "obstacle", null);
        if (obstaclesCodes == null)
        {
            return;
        }
        // Builds cumulative weights from can_spawn. Example: weights 2, 3 and 5 give keys 2, 5 and
        // 10, so a roll below 2 picks the first obstacle, 2 to 4 the second and the rest the
        // third. Non-positive weights are left out.
        int canSpawnSum = 0;
        SortedDictionary<int, int> tempDict = new SortedDictionary<int, int>();
        foreach (string obstacle in obstaclesCodes)
        {
            Dictionary<string, object> item = LibProcessor.GetConfigItemByCode(obstacle);
            if (item == null)
            {
                continue;
            }
            int canSpawn = (int)DictionaryUtils.GetValueOrDefault<string, object>(item, "can_spawn", 0);
            if (canSpawn > 0)
            {
                canSpawnSum += canSpawn;
                tempDict.Add(canSpawnSum, int.Parse(obstacle));
            }
        }

        //detect the number of generations to make
        MersenneTwister rnd = new MersenneTwister((uint)SyncQueue.Get().serverTimeSec);
        // Number of obstacle spawns owed since the last generation, e.g. 95 s elapsed with a 30 s
        // interval gives 3; a zero interval has already returned above.
        int numberOfGenerations = (SyncQueue.Get().serverTimeSec - lastGen) / interval;
        // Capped by the room left. Example: a cap of 10 with 8 already placed allows at most 2.
        numberOfGenerations = Mathf.Min(numberOfGenerations, maxTotalObstacles - obstIndex);
        // A never-generated user (last_gen 0) would owe a huge count, so the first generation
        // places at most one.
        if (LibModel.Get().Get("user", "obst", "last_gen") == 0)
        {
            numberOfGenerations = Mathf.Min(numberOfGenerations, 1);
        }
        for (int i = 0; i < numberOfGenerations; i++)
        {
            // The first cumulative key above the roll picks the code. Code stays 0 only if no key
            // is above it, and GenerateObstacle then warns and fails.
            int randomNumber = rnd.Next(0, canSpawnSum);
            int code = 0;
            foreach (KeyValuePair<int, int> kvp in tempDict)
            {
                if (kvp.Key > randomNumber)
                {
                    code = kvp.Value;
                    break;
                }
            }
            // Stays true once any obstacle succeeds, so one finish action covers the whole batch.
            anyObstacleGeneratedInThisIteration = GenerateObstacle(code) ? true : anyObstacleGeneratedInThisIteration;
        }
        SendFinishGeneration(anyObstacleGeneratedInThisIteration);
    }

    /// <summary>
    /// FinishGenerationAction is sent only when at least one obstacle was placed.
    /// </summary>
    private void SendFinishGeneration(bool atLeastOneCmdSucceeded)
    {
        if (atLeastOneCmdSucceeded)
        {
            FinishGenerationAction action = new FinishGenerationAction();
            action.Execute();
            SendActions(true);
        }
    }

    /// <summary>
    /// Places one obstacle of the given code. The new object takes LastObjectId + 1, and the
    /// counter is raised only after a successful real run, so a failed placement does not use up an
    /// id.
    /// </summary>
    private bool GenerateObstacle(int code)
    {
        Dictionary<string, object> item = LibProcessor.GetConfigItemByCode(code);
        if (item == null)
        {
            zalleZo.Warn(this, String.Format("Bad obstacle code {0}", code));
            return false;
        }
        int width = (int)item["Width"];
        int height = (int)item["Height"];

        Int2 pos = new Int2();

        if (FillFreeRandomPosition(ref pos, width, height))
        {
            BuildObstAction action = new BuildObstAction(code, LastObjectId + 1, pos.x, pos.y, SyncQueue.Get().serverTimeSec);
            string error = action.Execute(true, true, true, true);
            if (string.IsNullOrEmpty(error))
            {
                action.Execute(false, true, true, true);
                SendActions(true);
                LastObjectId++;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The footprint is centered on a random free cell. Example: width 3 at x 10 spans 9 to 11, and
    /// width 2 spans 9 to 10. A cell is used only when both corners lie inside the map, the cell
    /// has no unavailable entries and no object overlaps the rectangle.
    /// </summary>
    private bool FillFreeRandomPosition(ref Int2 pos, int width, int height)
    {
        int rnd = 0;
        int posX = 0;
        int posY = 0;
        Int2 minPos = new Int2(0, 0);
        Int2 maxPos = new Int2(0, 0);
        int halfWidth = width / 2;
        int halfHeight = height / 2;
        int oddWidth = width % 2;
        int oddHeight = height % 2;

        for (int attempts = 0; attempts < _attemptsToFindPos; attempts++)
        {
            rnd = UnityEngine.Random.Range(0, _freeCellsForObstacles.Count-1);
            posX = _freeCellsForObstacles[rnd].x;
            posY = _freeCellsForObstacles[rnd].y;
            minPos.x = (-halfWidth + posX);
            minPos.y = (-halfHeight + posY);
            maxPos.x = (halfWidth + oddWidth - 1 + posX);
            maxPos.y = (halfHeight + oddHeight - 1 + posY);
            if (!PositionIsInsideMap(minPos) || !PositionIsInsideMap(maxPos)
                || (_unavailableCells.ContainsKey(_freeCellsForObstacles[rnd]) 
                && _unavailableCells[_freeCellsForObstacles[rnd]].Count > 0))
            {
                continue;
            }
            List<MapObject> found = FindObjectsForRect(minPos, maxPos);
            if (found.Count == 0)
            {
                pos.x = posX;
                pos.y = posY;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the donate queue and resumes stopped factories. After the tutorial it also generates
    /// obstacles, then empties the free-cell list so it is not used again.
    /// </summary>
    public void SyncAllProcessesAndGenerateObstacles()
    {
        ResetDonateData();
        ResumeProduction();
        if (LibModel.Get().TutorialCompleted())
        {
            GenerateObstacles();
            _freeCellsForObstacles.Clear();
        }
    }

    private void ResetDonateData()
    {
        DonateData.ResetDonateQueue();
    }

    /// <summary>
    /// Only factories flagged stopped == 1 are resumed. A real run happens only when the first run
    /// had no error and produced dry changes. LibProcessor requests are processed afterwards in
    /// every case.
    /// </summary>
    private bool ResumeProduction()
    {
        bool atLeastOneActionExecuted = false;
        for (int i = 0; i < Factories.Count; i++)
        {
            MapObject factory = Factories[i];
            if (LibModel.Get().Get("map", factory.ObjectId.ToString(), "stopped") == 1)
            {
                ResumeProductionAction action = new ResumeProductionAction(factory.Code, factory.State, factory.ObjectId, SyncQueue.Get().serverTimeSec);
                string error = action.Execute(true, true, true, true);
                if (String.IsNullOrEmpty(error) && action.DryChanges != null && action.DryChanges.Count > 0)
                {
                    atLeastOneActionExecuted = true;
                    action.Execute(false, true, true, true);
                }
            }
        }
        ClassSingleton<LibProcessor>.Get().ProcessRequests(true);
        return atLeastOneActionExecuted;
    }

    /// <summary>
    /// Left border on the low side, right border on the high side, for both axes. Example: offset
    /// 0, size 40 and borders 2 give valid coordinates 2 to 37.
    /// </summary>
    public override bool PositionIsInsideMap(Int2 position)
    {
        return (position.x >= MapOffset + LeftOuterBorder
            && position.x < MapSize + MapOffset - RightOuterBorder
            && position.y >= MapOffset + LeftOuterBorder
            && position.y < MapSize + MapOffset - RightOuterBorder);
    }

    /// <summary>
    /// Unity per-frame loop, which does nothing until the view is initialized and while the app
    /// quits or the FB form shows.
    /// </summary>
    private void Update()
    {
        if (!Initialized || App.Get().isQuit)
        {
            return;
        }
        if (App.Get().isFbFormShowing)
        {
            return;
        }
        OnlineStateManager.Instance.NotifyIfDirty();
        if (AskForReviewSupport.FirstTimeUpdateControlForRateMe)
        {
            TouchControl.Get().LastTouchTime = Time.realtimeSinceStartup;
            AskForReviewSupport.FirstTimeUpdateControlForRateMe = false;
        }
        AskForReviewSupport.ShowRateMeDialogIfNeed();
        IncrementServerTime();
        // Runs on the first active frame only. The mesh timer is reset only after the tutorial.
        if (!_realStartCalled)
        {
            if (LibModel.Get().TutorialCompleted()) { ResetMeshTimer(); }
            _sceneLoadedTime = SyncQueue.Get().serverTime;
            _realStartCalled = true;
        }
        // While a screenshot is counted, time scale is 0 and AI and rendering stop. The first
        // frame of the freeze saves the framerate and server time, and the first frame after it
        // restores both scale and framerate.
        if (UIScreenshoter.ScreenshotCounter == 0 || DoNotStopTimeTESTONLY)
        {
            if (_timeWasStopped)
            {
                Time.timeScale = 1;
                _timeWasStopped = false;
                RestorePreferredFramerate();
            }
            AIRun(Int64.MaxValue);
            RenderModels(false);
        }
        else
        {
            if (!_timeWasStopped)
            {
                Time.timeScale = 0;
                SetMaxFramerate();
                _pausedTime = SyncQueue.Get().serverTime;
                _timeWasStopped = true;
            }
        }

        if (App.Get().AppState != AppState.BaseEditor)
        {
            ShowMeshOfUnavailableCells();
        }
        // About once per 1000 units of serverTime, which feeds the collector and boost counters.
        if (SyncQueue.Get().serverTime - _builderTimer >= 1 * 1000)
        {
            OnBuilderTimer();
            _builderTimer = SyncQueue.Get().serverTime;
        }

        ProcessRearmAll();

        if (PreviewObject != null)
        {
            PreviewObject.Update(0, false);
        }

        // Model change notices go out before queued actions are sent in the same frame.
        LibModel.Get().NotifyAboutAllChanges();
        SendActions();
        if (LibModel.Get().TutorialCompleted() && App.Get().AppState == AppState.Builder)
        {
            SyncQueue.Get().CheckLastSync();
        }
    }

    /// <summary>
    /// -1 means no saved value, so RestorePreferredFramerate leaves the rate alone.
    /// </summary>
    private int _preferredFramerate = -1;

    /// <summary>
    /// Saves the current target before switching to the GUI target, so the restore returns to it.
    /// </summary>
    private void SetMaxFramerate()
    {
        _preferredFramerate = Application.targetFrameRate;
        Application.targetFrameRate = DeviceFeatures.GUITargetFPS;
    }

    private void RestorePreferredFramerate()
    {
        if (_preferredFramerate == -1)
        {
            return;
        }
        Application.targetFrameRate = _preferredFramerate;
    }

    /// <summary>
    /// Shows the restart prompt when more than 240 seconds of real time have passed since the last
    /// touch.
    /// </summary>
    private void CheckTimeOut()
    {
        if (TouchControl.isInstantinated && Time.realtimeSinceStartup - TouchControl.Get().LastTouchTime > 240f && SyncQueue.isInstantinated)
        {
            App.Get().ShowRestartAppForm(GlobalConstants.DialogStrings.AreYouHereQuestion, GlobalConstants.DialogStrings.AreYouHereTitle, GlobalConstants.DialogStrings.YesIAmAnswer);
        }
    }

    public bool Destroying = false;

    /// <summary>
    /// Teardown. Timers, squad loading, events and donate data are released before jobs are killed
    /// and the tool and objects are destroyed. Time scale is restored only if a screenshot froze
    /// it.
    /// </summary>
    public void OnDestroy()
    {
        TimerManager.Instance.Clear();
        SquadDataLoaderHelper.Instance.Release();
        ResetHighlightClassAndAction();
        UnsubscribeToEvents();
        ResetDonateData();
        RestorePreferredFramerate();
        Destroying = true;
        KillSwitchingJobs();
        SetCameraToNormalMode();
        JobHelper.kill_job(_upgradeBubblesJob);
        JobHelper.kill_job(_updateAsteroidBubblesJob);
        JobHelper.kill_job(_shipMovingJob);
        JobHelper.kill_job(_daysUpdateJob);
        JobHelper.kill_job(_startAsteroidCampaignJob);
        StopAllInitJobs();
        JobHelper.kill_job(_starBonusJob);
        _asteroidToFocus = null;
        if (FlyBy.isInstantinated)
        {
            FlyBy.Get().Stop();
        }
        AI.Reset();
        if (_timeWasStopped)
        {
            Time.timeScale = 1;
        }
        if (PerformanceMonitor.isInstantinated)
        {
            PerformanceMonitor.Get().SaveLastPerformanceStatus();
        }
        UnsubscribeToModelChangedAndResyncEvents();
        // Called on both sides of DestroyTool, so a deselect job left after tool teardown is also
        // killed.
        SelectObjectTool.KillLastDeselectJob();
        DestroyTool();
        SelectObjectTool.KillLastDeselectJob();
        DestroyPrefabsAndObjects();
        UnitPath.Reset();
        if (LibModel.isInstantinated)
        {
            LibModel.Get().SetLastAttacksSeen();
            LibModel.Get().RemoveSubsriptionFromInbox();
            LibModel.Get().RemoveBonusRedminFromInbox();
            LibModel.Get().RemoveSpecialRedminFromInbox();
        }
        // The pool reset runs once per request, and the flag is then cleared.
        if (App.ResetObjectsPool)
        {
            ObjectsPool.instance.reset(true);
            App.ResetObjectsPool = false;
        }
    }

    /// <summary>
    /// Removes the completion handler before killing, so these jobs no longer reach
    /// LoadingModeComplete, and clears the references.
    /// </summary>
    private void KillSwitchingJobs()
    {
        UnsubscribeSwitchingJobs();
        JobHelper.kill_job(_switchingToCampaignModeJob);
        JobHelper.kill_job(_switchingToNormalModeJob);
        JobHelper.kill_job(_switchingToSquadWarModeJob);
        _switchingToCampaignModeJob = null;
        _switchingToNormalModeJob = null;
        _switchingToSquadWarModeJob = null;
    }

    private void UnsubscribeSwitchingJobs()
    {
        if (_switchingToCampaignModeJob != null)
        {
            _switchingToCampaignModeJob.jobComplete -= LoadingModeComplete;
        }
        if (_switchingToNormalModeJob != null)
        {
            _switchingToNormalModeJob.jobComplete -= LoadingModeComplete;
        }
        if (_switchingToSquadWarModeJob != null)
        {
            _switchingToSquadWarModeJob.jobComplete -= LoadingModeComplete;
        }
    }

    /// <summary>
    /// Called on entering edit mode and on destroy, so model changes, modifiers, quest starts,
    /// resumes and GUI requests no longer reach this view.
    /// </summary>
    private void UnsubscribeToModelChangedAndResyncEvents()
    {
        if (App.isInstantinated)
        {
            App.Get().GameResumedNoResync -= GameResumedNoResyncHandler;
        }
        UnsubscribeToShowGUI();
        LibModifiers.Get().Callback -= OnModifiersCallback;
        LibModel.Get().ModelChangedCallback -= GetChangesFromModelAndApply;
        ClassSingleton<LibProcessor>.Get().QuestStartedCallback -= OnQuestStarted;
    }

    /// <summary>
    /// GUI requests are only queued for our own base.
    /// </summary>
    private void SubscribeToShowGUI()
    {
        if (App.isInstantinated && App.Get().AppState == AppState.Builder)
        {
            LibProcessor.Get().ShowGUI += OnShowGUI;
        }
    }

    private void UnsubscribeToShowGUI()
    {
        if (LibProcessor.isInstantinated)
        {
            LibProcessor.Get().ShowGUI -= OnShowGUI;
        }
    }

    /// <summary>
    /// Switches to the base editor. It sets Mode, flushes and stops syncing, disables chat and sets
    /// AppState to BaseEditor, which makes OnBuilderTimer and the resume handler return early. It
    /// then strips timers, jobs, units, bubbles and model subscriptions before building
    /// BaseEditorTool and showing the chess grid.
    /// </summary>
    public void EnterEditMode(bool forSquadWar, SaveData layoutData)
    {
        zalleZo.Debug(this, String.Format("ENTERING EDIT MODE. ForSquad = {0} StateSuffix = {1}", forSquadWar, layoutData.Key));
        Mode = BuilderMode.base_edit;
        SendActions();

        // A sync in progress is stopped before all requests are sent at once.
        if (SyncQueue.Get().SyncIsInProgress)
        {
            SyncQueue.Get().StopAll();
        }
        SyncQueue.Get().SendAllRequestsImmediately();

        if (ChatTool != null)
        {
            ChatTool.SetChatFormActivity(false);
        }

        App.Get().AppState = AppState.BaseEditor;
        JobHelper.kill_job(_upgradeBubblesJob);
        JobHelper.kill_job(_updateAsteroidBubblesJob);
        StopWatcher();
        KillAllTimersAndFinishBuildingAnimation(forSquadWar);
        ResetHighlightClassAndAction();
        KillAddUnitsJob();
        KillHeroAppearingJob();
        KillSpaceportJobs();
        ClearDronesAndBots();
        ClearHeroes(DefenderHeroes);

        ClearAllObjectsBubbles();
        UnsubscribeToModelChangedAndResyncEvents();
        if (ActiveTool != null)
        {
            ActiveTool.Destroy(false);
        }
        ControlMeshVisibility(true, 0.5f);
        // The old tool is destroyed first, so only the editor tool remains active.
        ActiveTool = new BaseEditorTool(this, forSquadWar, layoutData);

        ActiveTool.SetupTool();

        SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().ShowChess();

        SubsystemMgrBase<SceneRenderMgr>.instance.DisableShadows();
    }

    private void KillSpaceportJobs()
    {
        for (int i = 0; i < SpaceportStorages.Count; i++)
        {
            SpaceportStorageBuilderMapObject storage = SpaceportStorages[i] as SpaceportStorageBuilderMapObject;
            if (storage == null)
            {
                continue;
            }
            storage.ReleaseHarvestersAndKillAllJobs();
        }
    }

    /// <summary>
    /// The three entering flags are set on a request and cleared together in LoadingModeComplete or
    /// BackToMainBuilderMode. While any is set, IsSwitchingActive blocks new campaign and squad war
    /// requests.
    /// </summary>
    private bool _enteringCampaignMode;
    private MapObject _asteroidToFocus;
    private Job _switchingToCampaignModeJob;
    private bool _enteringNormalMode;
    private Job _switchingToNormalModeJob;
    private bool _enteringSquadWarMode;
    private Job _switchingToSquadWarModeJob;

    public MapObject AsteroidToFocus
    {
        get
        {
            return _asteroidToFocus;
        }
    }

    /// <summary>
    /// Ignored while another switch is pending. Without an argument, a forced asteroid code from
    /// RecommendedAchDialogsTool is used and cleared, but only after the tutorial. Otherwise the
    /// argument, possibly null, becomes the focus.
    /// </summary>
    public void EnterCampaignMode(MapObject asteroidToFocus = null)
    {
        if (IsSwitchingActive())
        {
            return;
        }
        if (asteroidToFocus == null
            && RecommendedAchDialogsTool.ForceAsteroidCode != 0
            && LibModel.Get().TutorialCompleted())
        {
            _asteroidToFocus = GetAsteroidByCode(RecommendedAchDialogsTool.ForceAsteroidCode);
            RecommendedAchDialogsTool.ForceAsteroidCode = 0;
        }
        else
        {
            _asteroidToFocus = asteroidToFocus;
        }
        _enteringCampaignMode = true;
        zalleZo.Debug(this, "ENTERING CAMPAIGN MODE");
        List<Action> afterScreenshotCallbacks = new List<Action>();
        afterScreenshotCallbacks.Add(BeginSwitchingToCampaignCameraMode);
        ShowLoadingMessage(afterScreenshotCallbacks);
    }

    /// <summary>
    /// The callbacks run after the top canvas screenshot is taken. LoadingModeComplete releases the
    /// screenshoter.
    /// </summary>
    private static void ShowLoadingMessage(List<Action> afterScreenshotCallbacks)
    {
        UIFormManager.Instance.MakeTopCanvasScreenshot(afterScreenshotCallbacks);
    }

    /// <summary>
    /// The switching job starts only once the screenshot exists, and it reports completion to
    /// LoadingModeComplete.
    /// </summary>
    private void BeginSwitchingToCampaignCameraMode()
    {
        KillSwitchingJobs();
        _switchingToCampaignModeJob = new Job(SwitchingToCampaignRoutine());
        _switchingToCampaignModeJob.jobComplete += LoadingModeComplete;
    }

    /// <summary>
    /// Runs whether or not the job was killed. Only the normal-mode switch gets the builder tool's
    /// pending-data check.
    /// </summary>
    private void LoadingModeComplete(bool killed)
    {
        UnsubscribeSwitchingJobs();
        if (_enteringNormalMode)
        {
            RunAfterEnteringNormalModeProcessing();
        }
        ResetSwitchingModeFlags();
        UIFormManager.Instance.ReleaseTopCanvasScreenshoter();
    }

    private void ResetSwitchingModeFlags()
    {
        _enteringSquadWarMode = false;
        _enteringCampaignMode = false;
        _enteringNormalMode = false;
    }

    private void RunAfterEnteringNormalModeProcessing()
    {
        MainBuilderTool builderTool = ActiveTool as MainBuilderTool;
        if (builderTool != null)
        {
            builderTool.CheckAndExecuteData();
        }
    }

    /// <summary>
    /// The old tool is destroyed one frame before the new one is created. Zoom is applied a frame
    /// before the camera mode, with one more frame when our asteroid has a GameObject.
    /// </summary>
    private IEnumerator SwitchingToCampaignRoutine()
    {
        zalleZo.Debug(this, "SwitchingToCampaignRoutine");
        Mode = BuilderMode.asteroids;
        ResetHighlightClassAndAction();
        if (ActiveTool != null)
        {
            ActiveTool.Destroy(false);
        }
        yield return null;
        StopWatcher();
        ActiveTool = new AsteroidsCampaignTool(this);
        ActiveTool.SetupTool();
        yield return null;
        SetAsteroidsZoom();
        if (OurAsteroid != null && OurAsteroid.GameObject != null)
        {
            yield return null;
        }
        SetCameraToAsteroidsMode();
    }

    /// <summary>
    /// The asteroid and squad war camera modes fix the height scale at 1. SetCameraToNormalMode
    /// restores the saved scale.
    /// </summary>
    private static void SetCameraToAsteroidsMode()
    {
        GameCamera.instance.GameCameraMode = GameCamera.CameraMode.Asteroids;
        GameCamera.instance.heightControl.scaleFactor = 1f;
    }

    /// <summary>
    /// A touch cancels the fly-by camera move, but only after the tutorial.
    /// </summary>
    public override void TouchHandler()
    {
        if (FlyBy.isInstantinated && LibModel.isInstantinated && LibModel.Get().TutorialCompleted())
        {
            FlyBy.Get().KillMove();
        }
    }

    /// <summary>
    /// Not blocked by IsSwitchingActive. It cancels any pending switch and its flags before
    /// starting the normal-mode switch.
    /// </summary>
    public void BackToMainBuilderMode()
    {
        UnsubscribeSwitchingJobs();
        KillSwitchingJobs();
        ResetSwitchingModeFlags();
        _enteringNormalMode = true;
        zalleZo.Debug(this, "ENTERING NORMAL MODE");
        List<Action> afterScreenshotCallbacks = new List<Action>();
        afterScreenshotCallbacks.Add(BeginSwitchingToNormalCameraMode);
        ShowLoadingMessage(afterScreenshotCallbacks);
    }

    private void BeginSwitchingToNormalCameraMode()
    {
        KillSwitchingJobs();
        _switchingToNormalModeJob = new Job(SwitchingToNormalRoutine());
        _switchingToNormalModeJob.jobComplete += LoadingModeComplete;
    }

    /// <summary>
    /// SetCamera already sets normal mode for the builder, so the later SetCameraToNormalMode
    /// returns early in that case.
    /// </summary>
    private IEnumerator SwitchingToNormalRoutine()
    {
        Mode = BuilderMode.builder;
        if (ActiveTool != null)
        {
            ActiveTool.Destroy(false);
        }
        yield return null;
        StopWatcher();
        ActiveTool = new MainBuilderTool(this);
        ActiveTool.SetupTool();
        yield return null;
        SetCamera();
        yield return null;
        ClassSingleton<LibProcessor>.Get().CheckQuests(null, SyncQueue.Get().serverTimeSec, true);
        yield return null;
        SetCameraToNormalMode();
    }

    /// <summary>
    /// The early return keeps RestoreScaleFactor from running twice when the camera is already
    /// normal.
    /// </summary>
    public void SetCameraToNormalMode()
    {
        if (!GameCamera.isInstantinated || GameCamera.instance.GameCameraMode == GameCamera.CameraMode.Normal)
        {
            return;
        }
        GameCamera.instance.GameCameraMode = GameCamera.CameraMode.Normal;
        GameCamera.instance.heightControl.RestoreScaleFactor();
        zalleZo.Debug(this, "SetCameraToNormalMode");
    }

    /// <summary>
    /// With a command center, the value is its fly_by_percent_from_asteroids property, or 0 when
    /// missing. Otherwise it falls back to GetFlyByPercent.
    /// </summary>
    private int GetFlyByPercentReturnFromAsteroids()
    {
        return CommandCenter == null ? GetFlyByPercent() : (int)DictionaryUtils.GetValueOrDefault<string, object>(CommandCenter.Properties, "fly_by_percent_from_asteroids", 0);
    }

    /// <summary>
    /// Walls also copy their model position to the object and snap to their height, on top of
    /// returning bubbles.
    /// </summary>
    private void ClearAllObjectsBubbles()
    {
        foreach (KeyValuePair<int, MapObject> kvp in MapObjectsGeneral)
        {
            kvp.Value.ReturnAllBubbles();
            if (kvp.Value.GetObjectType() == MapObjectType.Wall)
            {
                kvp.Value.SyncModelPositionWithPosition();
                kvp.Value.MoveGameObjectToYImmediate();
            }
        }
    }

    /// <summary>
    /// Returns the id of the first storage whose Resource text equals the enum name, or 0 when none
    /// does.
    /// </summary>
    internal int GetSpaceportIdForResource(ResourceType res)
    {
        for (int i = 0; i < SpaceportStorages.Count; i++)
        {
            if(DictionaryUtils.GetValueOrDefault<string, object>(SpaceportStorages[i].Properties, "Resource", string.Empty).ToString() == res.ToString())
            {
                return SpaceportStorages[i].ObjectId;
            }
        }
        return 0;
    }

    internal void UpdateInboxCounter()
    {
        MainBuilderTool builderTool = ActiveTool as MainBuilderTool;
        if (builderTool != null)
        {
            builderTool.UpdateInboxCounter();
        }
    }

    private bool IsSwitchingActive()
    {
        return _enteringNormalMode || _enteringCampaignMode || _enteringSquadWarMode;
    }

    /// <summary>
    /// Ignored while another switch is pending.
    /// </summary>
    internal void SwitchToSquadWarView()
    {
        if (IsSwitchingActive())
        {
            return;
        }
        _enteringSquadWarMode = true;
        zalleZo.Debug(this, "ENTERING SQUAD WAR MODE");
        List<Action> afterScreenshotCallbacks = new List<Action>();
        afterScreenshotCallbacks.Add(StartEnteringSquadWarMode);
        ShowLoadingMessage(afterScreenshotCallbacks);
    }

    private void StartEnteringSquadWarMode()
    {
        KillSwitchingJobs();
        _switchingToSquadWarModeJob = new Job(SwitchingToSquadWarRoutine());
        _switchingToSquadWarModeJob.jobComplete += LoadingModeComplete;
    }

    /// <summary>
    /// The base screenshot is taken before the mode or tool changes. The camera waits until the
    /// squad war tool reports ready.
    /// </summary>
    private IEnumerator SwitchingToSquadWarRoutine()
    {
        SaveLastBuilderScreenshot();
        yield return null;
        Mode = BuilderMode.squad_war;
        ResetHighlightClassAndAction();
        if (ActiveTool != null)
        {
            ActiveTool.Destroy(false);
        }
        yield return null;
        StopWatcher();
        SquadWarTool squadWarTool = new SquadWarTool(this);
        ActiveTool = squadWarTool;
        ActiveTool.SetupTool();
        yield return null;
        while (!squadWarTool.Ready())
        {
            yield return null;
        }
        SetCameraToSquadWarMode();
        SetSquadWarZoom();
    }

    /// <summary>
    /// Only the screenshot string is kept, and the texture is destroyed at once.
    /// </summary>
    private void SaveLastBuilderScreenshot()
    {
        SaveData data = new SaveData();
        Texture2D tex = BaseEditorHelper.MakeBaseScreenshot(data, this);
        LastMainBuilderBaseScreeenshot = data.Screenshot;
        Destroy(tex);
    }

    /// <summary>
    /// Mirrors asteroid_0 through the origin on X and Z. Example: (10, 5, 20) gives base (-10, 5,
    /// -20) and translate (-20, 0, -40). Only used when no waypoint is saved.
    /// </summary>
    private void SetSquadWarZoom()
    {
        if (Mode == BuilderMode.squad_war && SquadWarTool.LastWaypoint == null)
        {
            Vector3 negCoords = ConfigConstants.ConvertStringToVector(ConfigConstants.asteroid_0);
            Vector3 BaseCoordsForMap = new Vector3((-1) * negCoords.x, negCoords.y, (-1) * negCoords.z);
            Vector3 translate = BaseCoordsForMap - negCoords;
            FlyBy.Get().CameraZoomIn(translate, 100);
        }
    }

    /// <summary>
    /// Zooms like SetCamera's builder start, but only in base_edit mode.
    /// </summary>
    public void SetEditModeZoom()
    {
        if (Mode == BuilderMode.base_edit)
        {
            Vector3 startPos = CommandCenter == null ? ConfigConstants.ConvertStringToVector(ConfigConstants.flyby_drag_control_start_pos) : CommandCenter.Position.ToVector3_XZ();
            FlyBy.Get().CameraZoomIn(startPos, GetFlyByPercent());
        }
    }

    private static void SetCameraToSquadWarMode()
    {
        GameCamera.instance.GameCameraMode = GameCamera.CameraMode.SquadWar;
        GameCamera.instance.heightControl.scaleFactor = 1f;
    }

    /// <summary>
    /// An unparsable status does nothing. The rewards query runs for its own effect and its result
    /// is discarded, and an Idle quest gets its delayed start.
    /// </summary>
    protected override void CheckStarBonus()
    {
        QuestStatus status;
        if (!EnumUtils.TryParse<QuestStatus>(ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry("quests", STAR_BONUS_QUEST_CODE.ToString(), "status"), out status))
        {
            return;
        }
        GetAvailableRewards();
        if (status == QuestStatus.Idle)
        {
            TryToStartStarBonusQuest();
        }
    }

    /// <summary>
    /// Example: last start 1000 with a period of 3600 gives 4600.
    /// </summary>
    public static int NextStarBonusAt()
    {
        return ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry("quests", STAR_BONUS_QUEST_CODE.ToString(), "last_started_at") + ConfigConstants.star_bonus_period;
    }

    private Job _starBonusJob = null;

    /// <summary>
    /// Restarts the waiting job from the stored last start time.
    /// </summary>
    public void TryToStartStarBonusQuest()
    {
        JobHelper.kill_job(_starBonusJob);
        int lastStartedAt = ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry("quests", STAR_BONUS_QUEST_CODE.ToString(), "last_started_at");
        _starBonusJob = Job.make(ControlStarBonusQuestBeginning(lastStartedAt), true);
    }

    /// <summary>
    /// Polls each frame until the period has passed since lastStartedAt, then starts the quest.
    /// </summary>
    private IEnumerator ControlStarBonusQuestBeginning(int lastStartedAt)
    {
        while (SyncQueue.Get().serverTimeSec - lastStartedAt < ConfigConstants.star_bonus_period)
        {
            yield return null;
        }
        StartBonusQuest();
    }

    public System.Action StarBonusQuestStartedEvent;

    /// <summary>
    /// On success the star baseline is reset to 0, so the next progress read counts from zero.
    /// Listeners are told after the send.
    /// </summary>
    public void StartBonusQuest()
    {
        StartQuestAction action = new StartQuestAction(STAR_BONUS_QUEST_CODE, SyncQueue.Get().serverTimeSec);
        string error = action.Execute(true, true, true, true);
        if (string.IsNullOrEmpty(error))
        {
            action.Execute(false, true, true, true);
            LastBonusStarsCount = 0;
            SendActions(true);
            if (StarBonusQuestStartedEvent != null)
            {
                StarBonusQuestStartedEvent();
            }
        }
    }

    /// <summary>
    /// An unparsable status counts as not started. StarBonusQuestCompleted treats it the same way.
    /// </summary>
    public bool StarBonusQuestStarted()
    {
        QuestStatus status;
        return EnumUtils.TryParse<QuestStatus>(ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry("quests", STAR_BONUS_QUEST_CODE.ToString(), "status"), out status)
            && status == QuestStatus.Started;
    }

    public bool StarBonusQuestCompleted()
    {
        QuestStatus status;
        return EnumUtils.TryParse<QuestStatus>(ClassSingleton<LibModel>.Get().GetFromOurWorldNoDry("quests", STAR_BONUS_QUEST_CODE.ToString(), "status"), out status)
            && status == QuestStatus.Finished;
    }

    /// <summary>
    /// Claims one resource with the limit check on. Returns the first run's error, which is empty
    /// on success, after the real run and send.
    /// </summary>
    public string GetStarBonusReward(string resource)
    {
        GetQuestRewardAction action = new GetQuestRewardAction(STAR_BONUS_QUEST_CODE);
        action.AddParameter("reward_resource", resource);
        action.AddParameter("check_limit", true);
        string error = action.Execute(true, true, true, true);
        if (string.IsNullOrEmpty(error))
        {
            action.Execute(false, true, true, true);
            SendActions(true);
        }
        return error;
    }

    public List<CostValueType> GetAvailableRewards()
    {
        //get available resources (with sum != 0)
        GetQuestRewardAction action = new GetQuestRewardAction(STAR_BONUS_QUEST_CODE);
        // Only first runs are done here, so nothing is claimed. The list of resources is read from
        // the action's parameters after that run. A null result means the first query failed or
        // gave no list.
        action.AddParameter("check_limit", false);
        string error = action.Execute(true, true, true, true);
        if (!string.IsNullOrEmpty(error))
        {
            return null;
        }
        string[] resList = DictionaryUtils.GetValueOrDefault<string, object>(action.Parameters, "_available_resources", null) as string[];
        if (resList == null)
        {
            return null;
        }
        List<CostValueType> costs = new List<CostValueType>();
        //get rewards
        for (int i = 0; i < resList.Length; i++)
        {
            // Resources whose query fails or whose name is not a ResourceType are left out of the
            // result.
            action = new GetQuestRewardAction(STAR_BONUS_QUEST_CODE);
            action.AddParameter("reward_resource", resList[i]);
            action.AddParameter("check_limit", false);
            error = action.Execute(true, true, true, true);
            if (!string.IsNullOrEmpty(error))
            {
                continue;
            }
            ResourceType r;
            if (!EnumUtils.TryParse(resList[i], out r))
            {
                continue;
            }
            int reward = (int)DictionaryUtils.GetValueOrDefault<string, object>(action.Parameters, "_reward", 0);
            costs.Add(new CostValueType(reward, r));
        }
        return costs;
    }

    /// <summary>
    /// Returns the stars gained since the last call and stores the new baseline. Example: baseline
    /// 3, progress 7 and target 10 return 4 and store 7. Progress above the target is clamped to
    /// it, and a drop below the baseline returns 0.
    /// </summary>
    public int GetStarsCurrentBonusProgress(out int currentProgress, out int totalProgressValue)
    {
        int starsForBonus = 0;
        currentProgress = 0;
        totalProgressValue = 0;
        QuestProgress progress = new QuestProgress(STAR_BONUS_QUEST_CODE);
        progress.Execute(false, true, true, true);

        totalProgressValue = progress.target;
        currentProgress = Math.Min(progress.progress, totalProgressValue);

        starsForBonus = Mathf.Max(currentProgress - LastBonusStarsCount, 0);
        LastBonusStarsCount = currentProgress;
        // Only the reported value is floored at 0. The stored baseline keeps the unclamped number.
        currentProgress = Math.Max(currentProgress, 0);

        return starsForBonus;
    }

    /// <summary>
    /// With a ship present, the destination rotation is zero. Otherwise the base view decides.
    /// </summary>
    protected override Vector3 GetShipDestinationEulerToRotation()
    {
        if (Ship != null)
        {
            return Vector3.zero;
        }
        return base.GetShipDestinationEulerToRotation();
    }

    /// <summary>
    /// The builder ship starts at a fixed configured coordinate and with identity rotation.
    /// </summary>
    protected override Vector3 GetShipStartPosition()
    {
        return ConfigConstants.ConvertStringToVector(ConfigConstants.builder_ship_start_coord);
    }

    protected override void SetShipInitialRotation(MapObject ship)
    {
        ship.GameObject.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// With a ship, the destination is its map position plus a configured offset. Otherwise the
    /// base view decides.
    /// </summary>
    protected override Vector3 GetShipDestinationPosition()
    {
        if (Ship != null)
        {
            return Ship.Position.ToVector3_XZ() + ConfigConstants.ConvertStringToVector(ConfigConstants.builder_ship_dest_offset);
        }
        return base.GetShipDestinationPosition();
    }
}
