/*
 * Runs one battle scene on top of MapView: a live attack, a replay, a replay check or a scripted
 * campaign defence. Start first reads the mission data, which may rewrite the world into a defence
 * replay. It then picks a view helper for the app state and sorts buildings, units, heroes,
 * turrets, bombs and healers into role lists that the later handlers use to route targets and keep
 * counts. Each Update advances server time, runs deploys and the AI, refreshes results once per
 * server second, begins the battle after the countdown or the first deploy, and checks end
 * conditions, retreat and streamed-replay pauses. Attack and destroy handlers keep damage,
 * resources, stars and unit counters current through a dry-run battle action and
 * IntermediateBattleResults. OnDestroy and the victory cutscene both go through a one-time
 * ClearScene that unsubscribes handlers, stops jobs and returns pooled objects.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 1591

public class BattleMapView : MapView
{
    private const int MAX_COORDS_TO_CHECK = 5;
    /// <summary>
    /// Used in two places: as the cut-off of a 0 to 99 roll in GetRandomDeployCoord, and in
    /// MapObjectDestroyedHandler as a damage percent threshold past which every untriggered sentry
    /// cannon is triggered.
    /// </summary>
    private const int CLOSEST_TO_CC_POINT_SELECT_CHANCE = 50;
    /// <summary>
    /// Supplies both coordinates of _deployCenterOffset, so the tutorial deploy hint sits 10 cells
    /// below the command centre on x and on y before random jitter is added.
    /// </summary>
    private const int DEPLOY_ZONE = 10;
    /// <summary>
    /// Seconds of real time that WaitPlayCutscene waits before taking the covering screenshot and
    /// clearing the scene.
    /// </summary>
    private const int WAIT_SCENE_DELAY = 3;

    #region CHEATING

    public static bool ExtraHitpointsTEST = false; 

    /// <summary>
    /// Keyed first by side, then by unit code. Both tables are static, so they outlive the view;
    /// BeginBattle and ClearScene clear them so that one battle's figures do not carry into the
    /// next.
    /// </summary>
    public static Dictionary<bool, Dictionary<int, int>> DamageByCodes = new Dictionary<bool, Dictionary<int, int>>();
    public static Dictionary<bool, Dictionary<int, int>> DamageReceivedByCodes = new Dictionary<bool, Dictionary<int, int>>();

    internal static void AddDamageDoneStats(int attackerCode, int damage, bool attacker)
    {
    }

    internal static void AddDamageReceivedStats(int code, int damage, bool attacker)
    {
    }

    private static void AddDamageStats(Dictionary<bool, Dictionary<int, int>> data, int code, int damage, bool attacker)
    {
    }

    #endregion
    
    /// <summary>
    /// Mode object chosen by CreateViewHelper. The view hands battle-action building, unit init,
    /// camera jobs, retreat, saving and replay-log handling to it, so Start creates it before
    /// Initialize, which already calls into it.
    /// </summary>
    public BattleViewHelperBase ViewHelper { get; private set; }

    /// <summary>
    /// Chooses the helper from the App state. With no App instance the base helper is used, Battle
    /// gets BattleViewHelper, and Replay gets the checking helper when App.CHECK_MODE is set,
    /// otherwise the plain replay helper. Start calls this after CheckDefenceCampaign, which can
    /// switch the state to Replay, so a defence mission ends up with a replay helper.
    /// </summary>
    private void CreateViewHelper()
    {
        if (!MonoSingleton<App>.isInstantinated)
        {
            ViewHelper = new BattleViewHelperBase();
            return;
        }

        if (MonoSingleton<App>.instance.AppState == AppState.Battle)
        {
            ViewHelper = new BattleViewHelper();
        }
        else if (MonoSingleton<App>.instance.AppState == AppState.Replay)
        {
            if (App.CHECK_MODE)
            {
                ViewHelper = new CheckReplayViewHelper();
                // The static flag is consumed here, so only the one replay that follows a check
                // request runs in check mode.
                App.CHECK_MODE = false;
            }
            else
            {
                ViewHelper = new ReplayViewHelper();
            }
        }
    }

    #region DATA AND PREFABS

    /// <summary>
    /// When non-empty, HasVictoryScene returns true and uses this name as the cutscene, skipping
    /// the mission and victory checks.
    /// </summary>
    public static string TestScene = string.Empty;
    
    public static bool CompareReplayInTheEnd = false;
    /// <summary>
    /// Lets the defence-campaign paths run outside PVE. SaveResponseData then picks the first
    /// defence mission from config, CheckMissionType stops rejecting non-PVE battles, and
    /// BeginBattle sets no time limit.
    /// </summary>
    public static bool TestCampaignDefence = false;

    //Patrols
    private List<Devastator> _devastators = new List<Devastator>();
    private List<SentryCannon> _sentryCannons = new List<SentryCannon>();
    private List<TowerWithLimitedShots> _towersWithLimitedShots = new List<TowerWithLimitedShots>();
    private List<AttackerBattleMapObject> _groundTurrets = new List<AttackerBattleMapObject>();
    private List<AttackerBattleMapObject> _airTurrets = new List<AttackerBattleMapObject>();

    /// <summary>
    /// Class id to the live turrets of that class. Start fills it; MapObjectDestroyedHandler
    /// removes destroyed turrets but leaves the key, so a class can map to an empty list.
    /// </summary>
    private Dictionary<int, List<MapObject>> _turretsByClass = new Dictionary<int, List<MapObject>>();

    /// <summary>
    /// Bombs armed at Start, meaning those in their normal real state. CheckTargetForBombs
    /// activates them, destruction removes them, and dead or retreating units are taken off their
    /// target lists.
    /// </summary>
    private List<BombBattleMapObject> _bombs = new List<BombBattleMapObject>();

    /// <summary>
    /// Attacker healers. SetHealersTarget hands them each attacked or moved attacker; retreat and
    /// death remove entries.
    /// </summary>
    private List<UnitTargeted> _healers = new List<UnitTargeted>();
    /// <summary>
    /// Defender-side healers, fed when defenders or buildings are attacked or when a defender
    /// moves.
    /// </summary>
    private List<UnitTargeted> _defenderHealers = new List<UnitTargeted>();

    /// <summary>
    /// Defence-campaign perk code to uses left. The map is filled from the mission's user_perks
    /// pairs and counted down by DeployDefencePerk; a code at 0 can no longer be deployed.
    /// </summary>
    public SortedDictionary<int, int> DefenceCampaignPerks = new SortedDictionary<int, int>();
    
    /// <summary>
    /// Holds -1 until GetAttackerShipCode lets the helper resolve it; SetAttackerShipCode can
    /// preset it.
    /// </summary>
    private int _attackerShipCode = -1;

    /// <summary>
    /// Perk class ids as strings, gathered from the ship, one upgrade config and the special perk
    /// list; HasAttackPerks checks the configured attack perk classes against it.
    /// </summary>
    public List<string> AvailablePerks = new List<string>();

    /// <summary>
    /// Position where the crystal drop effect appears. MapObjectDestroyedHandler updates it only
    /// until the crystal has been checked, so it keeps the building whose destruction first
    /// produced stars.
    /// </summary>
    private Vector3 _lastBuildingDestroyedPos = Vector3.zero;
    /// <summary>
    /// Allows one defence perk in flight at a time: DeployDefencePerk clears it and
    /// PerkDeployedHandler sets it back when the perk lands.
    /// </summary>
    private bool _newPerkCanBeDeployed = true;

    #endregion

    #region SERVER ACTIONS

    /// <summary>
    /// Pending squad deploy effect. At is an offset in ms from battle start and Period is in ms;
    /// PerformDeploySquad plays the effect once server time passes start + At.
    /// </summary>
    private struct SquadDeployData
    {
        public long At;
        public SyncData.Badge Badge;
        public Int2 Position;
        public int Period;
    }
    private SquadDeployData _squadDeployData = new SquadDeployData();

    /// <summary>
    /// Milliseconds added to the camera fly-away before the results form appears;
    /// CameraControlsWithSceneCheck sets it to 0 when a victory cutscene will play.
    /// </summary>
    public long DelayBeforeFormWithResultsAppeared = 2500;

    /// <summary>
    /// Deployed attacker units that DoRetreat schedules to leave. UnitDestroyedHandler removes the
    /// ones that die, and OnBattleFinished reports what remains to the statistics.
    /// </summary>
    private List<Unit> _unitsForRetreat = new List<Unit>();

    private string _victorySceneName = string.Empty;

    #endregion

    /// <summary>
    /// Code to the number of attacker units available at start. It includes squad units, one entry
    /// per hero code, and units added later by AddUnitToBattle; SquadDeploy refuses a code once
    /// DeployedUnits reaches this count.
    /// </summary>
    public Dictionary<int, int> UnitsAtStart = new Dictionary<int, int>();
    public Dictionary<int, int> DeployedUnits = new Dictionary<int, int>();
    /// <summary>
    /// Defender squad units killed, by code; only units flagged DefenderSquadUnit are counted.
    /// </summary>
    public Dictionary<int, int> DefendersLost = new Dictionary<int, int>();
    /// <summary>
    /// Attacker units lost, by code, excluding heroes, perks and DeployIgnore units; AddToLostUnits
    /// raises LostUnitChanged on each change.
    /// </summary>
    public Dictionary<int, int> LostUnits = new Dictionary<int, int>();

    #region MODELS

    /// <summary>
    /// Player fame captured when the battle begins; -1 before that.
    /// </summary>
    public int OriginalFame = -1;
    /// <summary>
    /// Overwritten in UpdateBattleResults from the dry-run action. It decides the battle time
    /// limit, shield updates and whether the countdown can start the battle.
    /// </summary>
    public bool PVP = true;
    /// <summary>
    /// ObjectId as a string, mapped to damage taken. Damaged resource and command centre buildings
    /// store the HP lost; destroyed objects and activated bombs store their full HPMax. Values are
    /// overwritten, not summed.
    /// </summary>
    public Dictionary<string, int> DamageDone = new Dictionary<string, int>();

    /// <summary>
    /// Counts deploys from SquadDeploy, AddUnitToBattle and replayed perks. EndBattleCheck compares
    /// it with _totalAvailableUnitsAtStart to see whether everything has been used.
    /// </summary>
    private int _deployedUnitsCounter;
    /// <summary>
    /// Sum of army units, squad units and heroes at Start, raised by AddUnitToBattle.
    /// </summary>
    private int _totalAvailableUnitsAtStart;
    /// <summary>
    /// Starts equal to _totalAvailableUnitsAtStart. Retreats and deaths lower it; added units and
    /// non-focus perks in a live battle raise it. CheckUnits compares it with the size of a healer
    /// list.
    /// </summary>
    private int _aliveUnits;
    public int OnlineUnitsLimit;
    public Dictionary<int, int> AttackerHeroesDamage = new Dictionary<int, int>();
    public Dictionary<int, int> DefenderHeroesDamage = new Dictionary<int, int>();

    public int ReplaySpeed = 1;

    /// <summary>
    /// The value comes from the dry-run battle action in UpdateBattleResults and is stored on the
    /// helper.
    /// </summary>
    public int At
    {
        get { return ViewHelper.At; }
    }

    private int _currentDeployedUnits;
    /// <summary>
    /// Attacker units on the field, excluding perks and DeployIgnore units. Every assignment raises
    /// CurrentDeployedUnitsChanged, even when the value is unchanged.
    /// </summary>
    public int CurrentDeployedUnits
    {
        get
        {
            return _currentDeployedUnits;
        }
        set
        {
            _currentDeployedUnits = value;
            OnCurrentDeployedUnitsChanged();
        }
    }

    public Callback CurrentDeployedUnitsChanged;
    private void OnCurrentDeployedUnitsChanged()
    {
        if (CurrentDeployedUnitsChanged != null)
        {
            CurrentDeployedUnitsChanged();
        }
    }
    
    public int TotalBuildingsCount = 0;
    public int DestroyedBuildingsCount = 0;

    public int MineralsAvailable = 0;
    public int UraniumAvailable = 0;
    public int GoldOreAvailable = 0;

    public int MineralsEarned = 0;
    public int UraniumEarned = 0;
    public int GoldOreEarned = 0;
    public int Stars = 0;
    public int Fame = 0;
    public int TotalDamage = 0;
    /// <summary>
    /// In a campaign defence an immediate end also counts as a win; elsewhere only stars do.
    /// HasVictoryScene inverts this result for defence missions.
    /// </summary>
    public bool Victory
    {
        get
        {
            if (ClassSingleton<LibModel>.instance.CampaignDefence)
            {
                return Stars > 0
                       || EndBattleImmediatelyCalled;
            }
            return Stars > 0;
        }
    }
    
    /// <summary>
    /// Last shield length taken from the battle results, in seconds; UpdateAndNotifyShield compares
    /// against it to decide whether to show a message.
    /// </summary>
    public int ShieldSeconds = 0;

    private bool _battleEnded = false;
    public bool BattleEnded
    {
        get { return _battleEnded; }
    }

    public Callback BattleEnd;

    private Job _clearModeJob;

    /// <summary>
    /// Set by OnBattleFinished, so the Update that ends the battle skips SendActions once. That
    /// same Update resets the flag, and the next frame sends normally.
    /// </summary>
    private bool _skipSendActionsOneFrame;
    
    public CrystalType Crystal
    {
        get;
        private set;
    }

    public int LootBuff { get; private set; }

    public int BuffMinerals2 { get; private set; }
    public int BuffUranium2 { get; private set; }
    public int BuffGoldOre2 { get; private set; }

    public int DropChance { get; private set; }
    public bool HasCrystalBuff { get; private set; }

    public int MineralsBuff { get; private set; }
    public int UraniumBuff { get; private set; }
    public int GoldOreBuff { get; private set; }
    
    private Job _stopShipAndJoltsEffectsJob;

    #region REPLAY

    private bool _battleBegan = false;
    public bool BattleBegan
    {
        get { return _battleBegan; }
    }

    private long _battleStartedTime = 0;
    /// <summary>
    /// Milliseconds: 3 * 60 * 1000 = 180000, a three-minute battle. BeginBattle adds it to the
    /// start time for PVP.
    /// </summary>
    public long TimeForBattle = 3 * 60 * 1000;
    /// <summary>
    /// Milliseconds of countdown, counted from the first real Update, before the battle starts on
    /// its own.
    /// </summary>
    public long TimeBeforeBattleBegins = 30 * 1000;

    /// <summary>
    /// Countdown from _sceneLoadedTime in server ms, clamped at 0. A scene loaded at 5000, read at
    /// 20000, gives 30000 - 15000 = 15000. Update begins the battle when this reaches 0 in PVP or
    /// in replay.
    /// </summary>
    public long TimeLeftBeforeBattleBegins
    {
        get
        {
            long time_left = TimeBeforeBattleBegins - (MonoSingleton<SyncQueue>.instance.serverTime - _sceneLoadedTime);
            if (time_left < 0)
            {
                time_left = 0;
            }

            return time_left;
        }
    }

    public long BattleStartedTime
    {
        get { return _battleStartedTime; }
    }

    /// <summary>
    /// Milliseconds until _endBattleTime, or 0 once the battle has ended or the time is past.
    /// Before BeginBattle the field is 0, so this reads 0; without a PVP limit it is long.MaxValue,
    /// so this stays very large.
    /// </summary>
    public long TimeLeft
    {
        get
        {
            if (BattleEnded)
            {
                return 0;
            }

            long time_left = _endBattleTime - MonoSingleton<SyncQueue>.instance.serverTime;
            if (time_left < 0)
            {
                time_left = 0;
            }

            return time_left;
        }
    }

    public Callback BattleBegin;
    
    /// <summary>
    /// Runs once, from EndBattle. The end log entry is written here only if DoRetreat has not
    /// already written it. Objects are frozen with a flag that is false when a replay was cut short
    /// or a victory cutscene is pending, and the helper then finishes the battle.
    /// </summary>
    private void OnBattleFinished()
    {
        // A defence campaign never counts as a won battle here, whatever Victory returns.
        ClassSingleton<LibModel>.instance.LastBattleWon = Victory && !ClassSingleton<LibModel>.instance.CampaignDefence;
        CapsuleDeployHelper.Clear();
        StopShipAndjoltEffects();

        zalleZo.Debug(this, string.Format("Battle finished. AppState is {0}", MonoSingleton<App>.instance.AppState));
        if(!_retreatingCalled)
        {
            LogEndBattle();
        }
        // Reports the units still queued for retreat; the statistics are only sent in Battle
        // state.
        StatsAfterDoRetreat(_unitsForRetreat);
        
        AI.GetInstance().ClearQueue();
        bool freeze_at_replay_and_battle_ended_at_once =
            !ReplayAndImmediateEndBattle() && !HasVictoryScene();

        FreezeAllObjects(freeze_at_replay_and_battle_ended_at_once);
        ViewHelper.FinishBattle(this);
        _skipSendActionsOneFrame = true;
    }

    /// <summary>
    /// Public end hook. It notifies the screen timeout, writes the whole battle log to debug
    /// output, clears the log and the TestBattle flag, then raises BattleEnd.
    /// </summary>
    public void OnBattleEnd()
    {
        MonoSingleton<ScreenTimeout>.instance.BattleEnded();

        zalleZo.Debug(this, BattleLogBuilder.Instance().ToString());
        ClassSingleton<LibModel>.instance.TestBattle = false;
        BattleLogBuilder.Instance().Clear();
        if (BattleEnd != null)
        {
            BattleEnd();
        }
    }

    /// <summary>
    /// Restarts the delayed job. The routine waits one frame, sends the ship away, then clears
    /// camera jolts and ship effects.
    /// </summary>
    private void StopShipAndjoltEffects()
    {
        JobHelper.kill_job(_stopShipAndJoltsEffectsJob);
        _stopShipAndJoltsEffectsJob = new Job(StopShipAndJoltsRoutine());
    }

    IEnumerator StopShipAndJoltsRoutine()
    {
        yield return null;
        MoveShipAway();
        StopShipAndJoltsEffectsImmediate();
    }

    private void StopShipAndJoltsEffectsImmediate()
    {
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.instance.viewControl.ClearAllJolts();
        }

        ResetShipEffects();
    }

    /// <summary>
    /// The config value is both the switch, which must be above 0, and the delay in seconds passed
    /// to ClearModeRoutine. Nothing starts while the tutorial is being skipped.
    /// </summary>
    public void BeginClearJob()
    {
        int clear_on_complete = ClassSingleton<LibModel>.instance.GetSendClearOnComplete();
        if (clear_on_complete > 0 && !ClassSingleton<LibModel>.instance.SkippingTutorial)
        {
            _clearModeJob = new Job(ClearModeRoutine(ClassSingleton<LibModel>.instance.GetSendClearOnComplete()));
        }
    }

    /// <summary>
    /// Finds the first stored attack whose id matches the revenge replay id and turns off its
    /// revenge flag. A null revenge or a missing attack list does nothing.
    /// </summary>
    public void MarkAttackAsRevenged(RevengeT revenge)
    {
        if (revenge == null || ClassSingleton<LibModel>.instance.Attacks == null)
        {
            return;
        }
        for (int i = 0; i < ClassSingleton<LibModel>.instance.Attacks.Length; ++i)
        {
            SyncData.Attack att = ClassSingleton<LibModel>.instance.Attacks[i];
            if (att.id == revenge.replay_id)
            {
                att.can_revenge = false;
                break;
            }
        }
    }

    /// <summary>
    /// Waits delay seconds of scaled game time, then re-checks the tutorial skip, since it may have
    /// begun during the wait. The action is first executed with a leading true, like the dry
    /// actions elsewhere, and a non-empty result string restarts the app. Only after that is it
    /// executed for real and the loading blur shown.
    /// </summary>
    IEnumerator ClearModeRoutine(int delay)
    {
        float started_at = Time.time;
        while (Time.time < delay + started_at)
        {
            yield return null;
        }

        if (ClassSingleton<LibModel>.instance.SkippingTutorial)
        {
            yield break;
        }
        
        ClearModeAciton action = new ClearModeAciton();
        action.AddCheckCmd();
        string res_string = action.Execute(true, true, true, true);
        if (!string.IsNullOrEmpty(res_string))
        {
            MonoSingleton<App>.instance.RestartApp(false);
        }
        else
        {
            action.Execute(false, true, true, true);
            MonoSingleton<App>.instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false, false);
            // With this feature on, a response is built from the local world and the last response
            // is applied again.
            if (Feature.TutorialLessRequests())
            {
                MonoSingleton<App>.instance.CreateResponseWithOurWorld();
                MonoSingleton<App>.instance.ReReceiveLastResponse(true, false);
            }
        }
    }

    private void OnBattleBegin()
    {
        zalleZo.Debug(this, "Battle began");
        if (BattleBegin != null)
        {
            BattleBegin();
        }
    }

    #region BATTLE TIMER

    /// <summary>
    /// Whole server second at which OnBattleTimer last ran; Update fires the timer again once the
    /// current second is at least one past it.
    /// </summary>
    private int _battleTimer = 0;
    public Callback BattleTimer;

    /// <summary>
    /// Once-per-second tick from Update. After the battle begins it refreshes results, which does
    /// nothing unless BattleInfoDirty is set. Before that it refreshes the unavailable-cells mesh,
    /// except in the replay tutorial. Subscribers are called in both cases.
    /// </summary>
    private void OnBattleTimer()
    {
        if (BattleBegan)
        {
            UpdateBattleResults();
        }
        else if (!InReplayTutorial())
        {
            UpdateMeshOfUnavailableCells();
        }
        if (BattleTimer != null)
        {
            BattleTimer();
        }
    }

    #endregion

    /// <summary>
    /// Set by any touch outside demo battles and passed to StartCameraJobs in BeginBattle.
    /// </summary>
    private bool _anyTouchHappend;

    public override void TouchHandler()
    {
        if (!ClassSingleton<LibModel>.instance.DemoBattle)
        {
            ViewHelper.StopCameraJobsOnTouch();
            _anyTouchHappend = true;
        }
    }

    public List<TowerWithLimitedShots> TowersWithLimitedShots { get { return _towersWithLimitedShots; } }
    public Dictionary<int, List<MapObject>> TurretsByClass { get { return _turretsByClass; } }

    public Callback ResourcesUpdate;
    private void OnResourcesUpdate()
    {
        if (ResourcesUpdate != null)
        {
            ResourcesUpdate();
        }
    }

    /// <summary>
    /// Also stops the two init coroutines started by Start and Initialize, so a scene torn down
    /// during loading stops building.
    /// </summary>
    public override void StopAllInitJobs()
    {
        base.StopAllInitJobs();
        JobHelper.kill_job(_baseInitializeJob);
        JobHelper.kill_job(_initializeJob);
    }

    private int _asteroidId;
    private int _missionCode;
    private bool _isSquadWarOpponent;
    private bool _isSnowThemeIsSet;

    public int AsteroidId
    {
        get { return _asteroidId; }
    }

    public int MissionCode
    {
        get { return _missionCode; }
    }

    /// <summary>
    /// Only PVE missions can be one-star; a missing mission config or a missing OneStar key counts
    /// as false.
    /// </summary>
    public bool IsOneStar
    {
        get
        {
            if (PVP)
            {
                return false;
            }
            Dictionary<string, object> mission_config = LibProcessor.GetConfigCampaignMissionByCode(MissionCode.ToString());
            if (mission_config == null)
            {
                return false;
            }
            return (bool)DictionaryUtils.GetValueOrDefault(mission_config, "OneStar", false);
        }
    }

    public bool IsSquadWarOpponent
    {
        get { return _isSquadWarOpponent; }
    }

    /// <summary>
    /// Runs first in Start and copies asteroid, mission and squad-war data out of LibModel, so
    /// later steps read the mission code from this view. ShouldLoadAsteroidsOnStart is reset before
    /// the config lookup, which leaves it false when no mission config exists. The method ends with
    /// SaveIsRecapturing so that the recapture flag is cached.
    /// </summary>
    private void SaveResponseData()
    {
        if (!ClassSingleton<LibModel>.isInstantinated)
        {
            return;
        }
        _asteroidId = ClassSingleton<LibModel>.instance.AsteroidId;
        _missionCode = ClassSingleton<LibModel>.instance.MissionCode;
        ClassSingleton<LibModel>.instance.LastAsteroidId = _asteroidId;
        _isSquadWarOpponent = ClassSingleton<LibModel>.instance.IsSquadWarOpponent;

        // Test path: takes the code of the first defence-type mission in the config's enumeration
        // order.
        if (TestCampaignDefence)
        {
            Dictionary<string, object> missions = MonoSingleton<Config>.instance.Value<Dictionary<string, object>>(new string[] { "campaign_missions" });
            foreach (KeyValuePair<string, object> kvp in missions)
            {
                Dictionary<string, object> mission = kvp.Value as Dictionary<string, object>;
                if (mission == null)
                {
                    continue;
                }
                if (DictionaryUtils.GetValueOrDefault(mission, "mission_type", string.Empty).ToString() == MissionType.defence.ToString())
                {
                    _missionCode = (int)DictionaryUtils.GetValueOrDefault(mission, "code", 0);
                    break;
                }
            }
        }

        ClassSingleton<LibModel>.instance.ShouldLoadAsteroidsOnStart = false;

        Dictionary<string, object> mission_config = LibProcessor.GetConfigCampaignMissionByCode(MissionCode.ToString());
        if (mission_config == null)
        {
            return;
        }

        // The snow material is switched on at most once per view and only for a snow-themed
        // mission; OnDestroy switches it back off.
        if (!_isSnowThemeIsSet && SubsystemMgrBase<SceneRenderMgr>.Initialized && SubsystemMgrBase<SceneRenderMgr>.instance.GetSnowShaderSetter() != null)
        {
            string theme = DictionaryUtils.GetValueOrDefault(mission_config, "asteroid_theme", null) as string;
            if (!string.IsNullOrEmpty(theme) && theme == "snow")
            {
                _isSnowThemeIsSet = true;
                SubsystemMgrBase<SceneRenderMgr>.instance.GetSnowShaderSetter().SetLocalMapSnowMat(true);
            }
        }

        // Asteroids load on return when the mission asks for it after completion, or when an
        // asteroid is being recaptured.
        ClassSingleton<LibModel>.instance.ShouldLoadAsteroidsOnStart = (bool)DictionaryUtils.GetValueOrDefault(mission_config, "asteroids_after_complete", false) || IsRecapturing();
        _victorySceneName = DictionaryUtils.GetValueOrDefault(mission_config, "victory_cutscene", string.Empty).ToString();
        SaveIsRecapturing();
    }

    /// <summary>
    /// Applies only in PVE or the defence test. For non-defence missions the opponent gets the
    /// pirate badge, with its image replaced by defenders_squad_badge when that is set.
    /// </summary>
    public void SetupCampaignBadges()
    {
        if (!MonoSingleton<App>.instance.IsPVE() && !TestCampaignDefence)
        {
            return;
        }

        Dictionary<string, object> mission_config = LibProcessor.GetConfigCampaignMissionByCode(MissionCode.ToString());
        if (mission_config == null)
        {
            return;
        }

        string badge = DictionaryUtils.GetValueOrDefault(mission_config, "defenders_squad_badge", string.Empty).ToString();
        if (!CheckMissionType(MissionType.defence))
        {
            MonoSingleton<UserInfo>.instance.visitSquadBadge = global::SyncData.Badge.GetPirateBadge();
            if (!string.IsNullOrEmpty(badge))
            {
                MonoSingleton<UserInfo>.instance.visitSquadBadge.image = badge;
            }
        }
    }

    /// <summary>
    /// Audio object created in Start when the music manager's audio is not yet marked initialised;
    /// ClearScene destroys it.
    /// </summary>
    private UnityEngine.Object dynamicSGC;

    Job _initializeJob;
    /// <summary>
    /// Coroutine that builds the battle over many frames. Mission data is read first because the
    /// online refresh, defence setup, mission units and helper choice all depend on MissionCode.
    /// The defence setup can replace the opponent world and the app state, which is why it runs
    /// before CreateViewHelper and Initialize.
    /// </summary>
    public IEnumerator Start()
    {
        StopWatcher();
        SaveResponseData();
        RefreshOnline();
        CheckDefenceCampaign();
        AddMissionUnits();
        CreateViewHelper();

        GlobalConstants.ResetTargetFrameTime();
        
        TotalBuildingsCount = 0;

        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.instance.dragControl.DoubleClickEnabled = false;
        }

        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.instance.Paused += PausedHandler;
        }

        BattleLogBuilder.Instance().Clear();
        BattleInfoDirty = true;
        // Initialize builds the opponent base and the attacker units. In a defence mission the
        // opponent world is by now a clone of the player's own world.
        _initializeJob = new Job(Initialize(ClassSingleton<LibModel>.instance.opponent, ClassSingleton<LibModel>.instance.world));
        
        while (_initializeJob.running)
        {
            yield return null;
        }

        // Ship, ship state and perks are set up before the forced first UpdateBattleResults. That
        // call creates the intermediate results which the building attack and destroy handlers
        // later update.
        InstantiateShip();
        SetShipAttackState();
        InitPerks();
        UpdateBattleResults(true);
        yield return null;
        UpdateCollectorsPrefabs();
        yield return null;
        UpdateStoragesPrefabs();
        // Class ids seen so far, so each building class prefills its destroy-effect pool only
        // once.
        List<int> classIds = new List<int>();
        foreach (MapObject building in MapObjectsGeneral.Values)
        {
            if (building.IgnoredInBattle())
            {
                continue;
            }
            MapObjectType type = building.GetObjectType();
            if (!classIds.Contains(building.ClassId))
            {
                classIds.Add(building.ClassId);
                ObjectsPool.instance.check_and_fill(building.ClassId.ToString(), "1", ObjectPrefabType.DestroyEffect, 1, false);
            }
            
            if (Squads.Contains(building))
            {
                building.SetState(new SearchingForTargetState(building));
                building.ResetActionAndLastTime();
            }

            if (type == MapObjectType.Military)
            {
                // Only turrets that are idle or in their normal real state are wired for battle.
                // Sentry cannons wait for their trigger event, devastators wait for
                // CheckDevastators, and all other turrets start searching for targets.
                if (building.ObjState is TurretIdleState || building.RealStateIsNormal())
                {
                    AttackerBattleMapObject attacker = building as AttackerBattleMapObject;
                    if (attacker is SentryCannon)
                    {
                        attacker.ObjectTriggered += OnBuildingTriggered;
                        _sentryCannons.Add(attacker as SentryCannon);
                    }
                    else if (attacker is Devastator)
                    {
                        _devastators.Add(attacker as Devastator);
                    }
                    else
                    {
                        attacker.SetState(new SearchingForTargetState(attacker));
                    }
                    attacker.ResetActionAndLastTime();

                    // A limited-shot tower with no attacks left is frozen at once and dropped from
                    // the limited-shot and devastator lists.
                    if (attacker is TowerWithLimitedShots)
                    {
                        TowerWithLimitedShots tower = attacker as TowerWithLimitedShots;
                        _towersWithLimitedShots.Add(tower);
                        if (tower.AttacksLeft() <= 0)
                        {
                            tower.SetState(new FreezeState(tower));
                            _towersWithLimitedShots.Remove(tower);
                            if (attacker is Devastator)
                            {
                                _devastators.Remove(attacker as Devastator);
                            }
                        }
                    }

                    if (attacker != null)
                    {
                        // A turret can be in both the ground list and the air list; unit events
                        // look up only the list that matches the unit's flying state.
                        if (attacker.CanAttackGroundTargets)
                        {
                            _groundTurrets.Add(attacker);
                        }
                        if (attacker.CanAttackAirTargets)
                        {
                            _airTurrets.Add(attacker);
                        }

                        if (!_turretsByClass.ContainsKey(attacker.ClassId))
                        {
                            _turretsByClass[attacker.ClassId] = new List<MapObject>();
                        }
                        _turretsByClass[attacker.ClassId].Add(attacker);
                    }
                }
            }
            // Everything except walls and bombs counts toward TotalBuildingsCount, which
            // AllBuildingsDestroyed compares with DestroyedBuildingsCount, and reports its attacks
            // to OnBuildingAttackedHandler.
            if (type != MapObjectType.Wall && type != MapObjectType.Bomb)
            {
                building.Attacked += OnBuildingAttackedHandler;
                TotalBuildingsCount++;
            }

            if (type == MapObjectType.Bomb && building.RealStateIsNormal())
            {
                _bombs.Add(building as BombBattleMapObject);
                building.SetState(new SearchingForTargetState(building));
                building.ResetActionAndLastTime();
            }
        }
        yield return null;

        // Unit prefabs are pooled in advance only for a replay shown before the tutorial is
        // complete.
        bool addUnitsInstances = !ClassSingleton<LibModel>.instance.TutorialCompleted() &&
                                 MonoSingleton<App>.instance.AppState == AppState.Replay;
        foreach (int unitCode in UnitsGeneral.Keys)
        {
            // This first loop fills UnitsAtStart with Add, so each code enters once. The squad and
            // hero loops below use ContainsKey because they may share codes.
            UnitsAtStart.Add(unitCode, UnitsGeneral[unitCode].Count);
            if (addUnitsInstances)
            {
                ObjectsPool.instance.check_and_fill(unitCode.ToString(), "1", ObjectPrefabType.Unit, UnitsGeneral[unitCode].Count, false);
            }

            _totalAvailableUnitsAtStart += UnitsGeneral[unitCode].Count;

            for (int i = 0; i < UnitsGeneral[unitCode].Count; i++)
            {
                MapObject unit = UnitsGeneral[unitCode][i];
                unit.CacheForBattle();
                AddUnitAndSetup(unit);
            }
            // Yielding once per unit code spreads the setup over several frames.
            yield return null;
        }

        foreach (int unitCode in SquadUnitsGeneral.Keys)
        {
            if (!UnitsAtStart.ContainsKey(unitCode))
            {
                UnitsAtStart.Add(unitCode, 0);
            }
            UnitsAtStart[unitCode] += SquadUnitsGeneral[unitCode].Count;

            if (addUnitsInstances)
            {
                ObjectsPool.instance.check_and_fill(unitCode.ToString(), "1", ObjectPrefabType.Unit, SquadUnitsGeneral[unitCode].Count, false);
            }
            _totalAvailableUnitsAtStart += SquadUnitsGeneral[unitCode].Count;

            for (int i = 0; i < SquadUnitsGeneral[unitCode].Count; i++)
            {
                Unit unit = SquadUnitsGeneral[unitCode][i] as Unit;
                unit.CacheForBattle();
                CheckHealerAndIncreaseRange(unit, _healers);
            }
            yield return null;
        }

        for (int i = 0; i < AttackerHeroes.Count; i++)
        {
            if (!UnitsAtStart.ContainsKey(AttackerHeroes[i].Code))
            {
                UnitsAtStart.Add(AttackerHeroes[i].Code, 1);
            }
        }

        // Each hero adds one to the total, even when its code was already present. For example, 20
        // army units, 5 squad units and 2 heroes give a total and an alive count of 27.
        _totalAvailableUnitsAtStart += AttackerHeroes.Count;
        _aliveUnits = _totalAvailableUnitsAtStart;

        foreach (int unitCode in DefendersSquadUnitsGeneral.Keys)
        {
            for (int i = 0; i < DefendersSquadUnitsGeneral[unitCode].Count; i++)
            {
                MapObject unit = DefendersSquadUnitsGeneral[unitCode][i];
                CheckHealerAndIncreaseRange(unit, _defenderHealers);
            }
        }

        yield return null;

        SetHeroesRange();
        InitDefenderHeroesState();

        ViewHelper.SaveDataBeforeBattleAndStartMusic(this);
        ActiveTool = ViewHelper.GetTool(this);
        ProcessCampaignType();

        AI.GetInstance().SetTargets();

        // Prefills two bubble pools, with 20 and 2 instances, before play starts.
        ObjectsPool.instance.check_and_fill("800000", "1", ObjectPrefabType.Bubble, 20, false);
        ObjectsPool.instance.check_and_fill("800004", "1", ObjectPrefabType.Bubble, 2, false);

        this.OnCurrentDeployedUnitsChanged();
        MonoSingleton<App>.instance.SetProgressDone();

        yield return null;

        // The extra audio object is created only when the audio system exists, has a volume above
        // zero and was not yet marked initialised.
        if (!MonoSingleton<MusicManager>.instance.MasterAudioInited && DarkTonic.MasterAudio.MasterAudio.SafeInstance != null && DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel > 0f)
        {
            MonoSingleton<MusicManager>.instance.MasterAudioInited = true;
            dynamicSGC = Instantiate(Resources.Load("DynamicSGC"));
        }
        
        // Quest execution and its send happen before OnViewInitialized.
        ExecuteQuestMission();
        
        OnViewInitialized();
        if (ConfigConstants.tutor_version != 1)
        {
            TouchControl.CheckLock();
        }
    }

    /// <summary>
    /// Skips the online refresh only for a defence mission outside Battle state. When Start calls
    /// this, the defence setup has not yet switched the state to Replay.
    /// </summary>
    private void RefreshOnline()
    {
        if (!CheckMissionType(MissionType.defence) || MonoSingleton<App>.instance.AppState == AppState.Battle)
        {
            ClassSingleton<LibModel>.instance.RefreshOnlineInWorldFromManager(MonoSingleton<UserInfo>.instance.uniqueIdentifier, ClassSingleton<LibModel>.instance.our_world);
        }
    }

    /// <summary>
    /// The result is cached in _isRecapturing. SaveIsRecapturing does not cache its early false
    /// answers (non-PVE, asteroid 0), so those cases are worked out again on each call.
    /// </summary>
    private bool IsRecapturing()
    {
        if (_isRecapturing.HasValue)
        {
            return _isRecapturing.Value;
        }
        return SaveIsRecapturing();
    }

    private bool? _isRecapturing;

    private bool SaveIsRecapturing()
    {
        if (!MonoSingleton<App>.instance.IsPVE())
        {
            return false;
        }
        if (AsteroidId == 0)
        {
            return false;
        }
        int asteroid_state = ClassSingleton<LibModel>.instance.GetFromOurWorldNoDry("map", AsteroidId.ToString(), "state");
        _isRecapturing = asteroid_state == (int)AsteroidState.recapturing;
        return _isRecapturing.Value;
    }

    /// <summary>
    /// Offset in ms of the last deploy action written by CheckDefenceCampaign; CampaignDefenceCheck
    /// waits until this much time has passed since battle start.
    /// </summary>
    private int _lastCampaignDefenceDeployAtOffset;
    /// <summary>
    /// For a plain PVE mission, neither defence nor recapture, that has mission_units: replaces the
    /// player's online army with the scripted one. It can hide the real army and heroes, and sets
    /// up a squad with the mission badge and deploy icon.
    /// </summary>
    private void AddMissionUnits()
    {
        if (!MonoSingleton<App>.instance.IsPVE())
        {
            return;
        }
        if (IsRecapturing())
        {
            return;
        }

        if (CheckMissionType(MissionType.defence))
        {
            return;
        }
        
        Dictionary<string, object> mission_config = LibProcessor.GetConfigCampaignMissionByCode(MissionCode.ToString());

        if (mission_config == null)
        {
            return;
        }
        string[] mission_units_val = DictionaryUtils.GetValueOrDefault(mission_config, "mission_units", null) as string[];
        
        if (mission_units_val == null)
        {
            return;
        }
        bool dont_show_army = (bool)DictionaryUtils.GetValueOrDefault(mission_config, "dont_show_army", false);
        if (dont_show_army)
        {
            ClassSingleton<LibModel>.instance.our_world["army"] = null;
            ClassSingleton<LibModel>.instance.our_world["heroes"] = null;
        }
        
        Dictionary<string, object> units = new Dictionary<string, object>();
        Dictionary<string, object> online = new Dictionary<string, object>
        {
            {"dntu", units}
        };

        ClassSingleton<LibModel>.instance.our_world["online"] = online;

        // mission_units is a flat list of code, count pairs, and the inner ++i consumes the count.
        // For example 101, 3, 205, 1 gives units {101: 3, 205: 1}; a repeated code keeps its last
        // count.
        for (int i = 0; i < mission_units_val.Length; i++)
        {
            string unitCode = mission_units_val[i];
            int unitCount = int.Parse(mission_units_val[++i]);
            units[unitCode] = unitCount;
        }

        if (mission_units_val.Length > 0)
        {
            string badge = DictionaryUtils.GetValueOrDefault(mission_config, "squad_badge", string.Empty).ToString();
            ClassSingleton<LibModel>.instance.OurSquadBasicInfo =
                new global::SyncData.SquadBasicInfo();
            ClassSingleton<LibModel>.instance.OurSquadBasicInfo.badge = global::SyncData.Badge.GetDefaultBage();
            if (!string.IsNullOrEmpty(badge))
            {
                ClassSingleton<LibModel>.instance.OurSquadBasicInfo.badge.image = badge;
            }

            // Static field; OnDestroy resets it to null.
            LibModel.CAMPAIGN_SQUAD_DEPLOY_ICON = DictionaryUtils.GetValueOrDefault(mission_config, "deploy_icon", string.Empty).ToString();
        }
    }

    /// <summary>
    /// Nothing runs for mission code 0 or for a recapture. Otherwise the quest action is executed
    /// and actions are sent at once.
    /// </summary>
    private void ExecuteQuestMission()
    {
        if (MissionCode == 0)
        {
            return;
        }
        
        if (IsRecapturing())
        {
            return;
        }
        
        ExecuteQuestInBattleAction action = new ExecuteQuestInBattleAction(MissionCode);
        action.Execute(false, true, true, true);
        SendActions(false);
    }

    /// <summary>
    /// Non-PVE battles never match unless TestCampaignDefence is set. The check compares the
    /// config's mission_type string with the enum name.
    /// </summary>
    private bool CheckMissionType(MissionType type)
    {
        if (!MonoSingleton<App>.instance.IsPVE() && !TestCampaignDefence)
        {
            return false;
        }

        Dictionary<string, object> mission_config = LibProcessor.GetConfigCampaignMissionByCode(MissionCode.ToString());

        if (mission_config == null)
        {
            return false;
        }

        if (DictionaryUtils.GetValueOrDefault(mission_config, "mission_type", string.Empty).ToString() != type.ToString())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Deploy action holding the offset at, in ms, and the grid position x, y, in the form
    /// CheckDefenceCampaign writes them.
    /// </summary>
    private SyncData.DeployAction GetUnitDeployObj(int at, int x, int y)
    {
        SyncData.DeployAction action = new SyncData.DeployAction();
        action.Add("at", at);
        action.Add("x", x);
        action.Add("y", y);
        return action;
    }

    private void CheckDefenceCampaign()
    {
        if (IsRecapturing())
        {
            return;
        }

        if (!CheckMissionType(MissionType.defence))
        {
            return;
        }
        
        Dictionary<string, object> mission_config = LibProcessor.GetConfigCampaignMissionByCode(MissionCode.ToString());

        if (mission_config == null)
        {
            return;
        }

        string deploy_string = DictionaryUtils.GetValueOrDefault(mission_config, "waves", string.Empty).ToString();

        if (string.IsNullOrEmpty(deploy_string))
        {
            return;
        }
        
        int waves_interval = (int)DictionaryUtils.GetValueOrDefault(mission_config, "waves_interval", string.Empty);

        string[] wave_units = deploy_string.Split(new char[]{';'});
        
        Dictionary<string, SyncData.DeployAction[]> units = new Dictionary<string, SyncData.DeployAction[]>();
        Dictionary<string, List<SyncData.DeployAction>> tmp_units = new Dictionary<string, List<SyncData.DeployAction>>();

        List<Int2> used_coords = new List<Int2>();

        for (int i = 0; i < wave_units.Length; ++i)
        {
            string[] wave_unit = wave_units[i].Split(new char[]{'/'});

            // Empty or odd-length waves are skipped but still use up their index i, so their time
            // slot stays empty.
            if (wave_unit.Length == 0 || wave_unit.Length % 2 != 0)
            {
                continue;
            }

            int deploy_delay = waves_interval * i + ConfigConstants.campaign_defence_capsule_deploy_delay;

            // The last listed wave is sent to the point nearest the command centre when no earlier
            // wave has already taken that point.
            bool force_closest = (!_closestPointToCCSelected) && (i == (wave_units.Length - 1));
            
            Int2 deployCoord = GetRandomDeployCoord(force_closest);

            // Draws again until the point is not within one cell, on both axes, of any of the last
            // five used points (see CheckCoord).
            while (!CheckCoord(deployCoord, used_coords))
            {
                deployCoord = GetRandomDeployCoord(force_closest);
            }
            used_coords.Add(deployCoord);
            // Only the last five points are kept, so a wave may land near a point used six or more
            // waves earlier.
            if (used_coords.Count > 5)
            {
                used_coords.RemoveAt(0);
            }

            int resultUnitsCount = 0;
            
            for (int j = 0; j < wave_unit.Length; j += 2)
            {
                if (!tmp_units.ContainsKey(wave_unit[j]))
                {
                    tmp_units[wave_unit[j]] = new List<SyncData.DeployAction>();
                }
                int count = int.Parse(wave_unit[j + 1]);
                resultUnitsCount += count;
                for (int unit_count = 0; unit_count < count; ++unit_count)
                {
                    // After the loops this holds the offset of the final deploy action written.
                    _lastCampaignDefenceDeployAtOffset = deploy_delay + unit_count * ConfigConstants.campaign_defence_deploy_interval;
                    tmp_units[wave_unit[j]].Add(GetUnitDeployObj(_lastCampaignDefenceDeployAtOffset, deployCoord.x, deployCoord.y));
                }
            }

            // One capsule per wave, at the current server time plus the wave delay, lasting the
            // unit count times the deploy interval: 3 units at a 400 ms interval last 1200 ms.
            CapsuleDeployHelper.AddDeployData(new CapsuleDeployData(MonoSingleton<SyncQueue>.instance.serverTime + deploy_delay, deployCoord, resultUnitsCount * ConfigConstants.campaign_defence_deploy_interval));
        }
        
        foreach (KeyValuePair<string, List<SyncData.DeployAction>> kvp in tmp_units)
        {
           units[kvp.Key] = kvp.Value.ToArray(); 
        }

        FillDefencePerks(mission_config);
                
        // From here the battle is a replay of the scripted deploys. The state becomes Replay, and
        // the opponent world becomes a deep copy of the player's own world, so the player's base
        // is the one attacked. The attacker is shown as the mission, with the pirate squad name
        // and badge.
        MonoSingleton<App>.instance.AppState = AppState.Replay;
        ClassSingleton<LibModel>.instance.CampaignDefence = true;
        ClassSingleton<LibModel>.instance.opponent = ObjectCopy.DeepCloneJSON(ClassSingleton<LibModel>.instance.our_world);
        ClassSingleton<LibModel>.instance.ReplayAttackerName = L10N.GetLocalizedL10NInfo("name_mission_" + MissionCode, false);
        ClassSingleton<LibModel>.instance.ReplayDefenderName = MonoSingleton<UserInfo>.instance.userName;
        ClassSingleton<LibModel>.instance.ReplayAttackerSquadName = GlobalConstants.FormCampaignDefenceConstants.PiratesSquadName;
        ClassSingleton<LibModel>.instance.ReplayAttackerSquadBadge = global::SyncData.Badge.GetPirateBadge();
        SyncData.DeployAction shipAction = new SyncData.DeployAction();
        shipAction.Add("code", ClassSingleton<LibModel>.instance.GetFromOurWorldNoDry("user", "upgrades", 90100.ToString()));
        // The ship entry carries the code read from the player's upgrades; all deploy lists are
        // then stored in LibModel.DeployedUnits.
        units["ship"] = new SyncData.DeployAction[] { shipAction };
        ClassSingleton<LibModel>.instance.DeployedUnits = units;
    }

    /// <summary>
    /// A point is rejected when it is within one cell of a used point on both axes. With (10,10)
    /// used, (11,9) is rejected and (12,10) accepted. A null or empty list accepts any point.
    /// </summary>
    private bool CheckCoord(Int2 deployCoord, List<Int2> usedCoords)
    {
        if (usedCoords == null || usedCoords.Count == 0)
        {
            return true;
        }
        for (int i = 0; i < usedCoords.Count; ++i)
        {
            int deltaX = Math.Abs(usedCoords[i].x - deployCoord.x);
            int deltaY = Math.Abs(usedCoords[i].y - deployCoord.y);
            if (deltaX < 2 && deltaY < 2)
            {
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// user_perks is a flat code, count list and must have an even, non-zero length. Each code may
    /// appear once, since Dictionary.Add throws on a repeat.
    /// </summary>
    private void FillDefencePerks(Dictionary<string, object> missionConfig)
    {
        if (missionConfig == null)
        {
            return;
        }
        string[] perks = DictionaryUtils.GetValueOrDefault(missionConfig, "user_perks", null) as string[];
        if (perks != null && perks.Length > 0 && perks.Length % 2 == 0)
        {
            for (int i = 0; i < perks.Length; ++i)
            {
                DefenceCampaignPerks.Add(int.Parse(perks[i]), int.Parse(perks[++i]));
            }
        }
    }

    /// <summary>
    /// Deploys one defence perk at the tapped point. It is refused while the perk's own cooldown,
    /// the shared perk cooldown or another perk in flight blocks it, or when none are left.
    /// Otherwise the point is adjusted in place to a deployable cell, the count is lowered, and the
    /// perk waits in DeployWaitingState until PerkDeployedHandler re-enables deploys.
    /// </summary>
    public bool DeployDefencePerk(int perkCode, Vector3 hit)
    {
        long time = MonoSingleton<SyncQueue>.instance.serverTime;

        if (!Perk.PerkIsAvailable(perkCode, time) || PerkCooldownActive || !_newPerkCanBeDeployed)
        {
            return false;
        }
        
        int perksLeft = DictionaryUtils.GetValueOrDefault(DefenceCampaignPerks, perkCode, 0);

        if (perksLeft == 0)
        {
            return false;
        }
        
        Int2 hitPos = Int2.CreateFromFloat(hit.x, hit.z);
        CheckPositionDeployAvailability(ref hitPos, false);

        DefenceCampaignPerks[perkCode] = --perksLeft;
        _newPerkCanBeDeployed = false;
        MapObject perk = AddUnit(perkCode, false, false, new Int2(), true, false, false);
        
        AI.GetInstance().SetTargetForOneUnit(perk);
        perk.SetState(new DeployWaitingState(perk, time, hitPos));

        (perk as Perk).PerkDeployed += PerkDeployedHandler;
        return true;
    }

    /// <summary>
    /// The four map edges as low/high corner pairs, built once and reused for every wave.
    /// </summary>
    private List<CoordsPair> _defenceCampaignDeployCoords;
    private bool _closestPointToCCSelected;
    
    private void InitDefenceCampaignDeployCoords()
    {
        if (_defenceCampaignDeployCoords != null)
        {
            return;
        }
        _defenceCampaignDeployCoords = new List<CoordsPair>();
       
        // The deploy edges lie BorderForDeploy cells outside the inner map bounds. With MapOffset
        // 0, LeftOuterBorder 3, BorderForDeploy 1, MapSize 44 and RightOuterBorder 3, the edges
        // are at 2 and at 44 - 3 + 1 - 1 = 41.
        int mapBorder = MapOffset + LeftOuterBorder - BorderForDeploy;
        int mapRightBorder = MapSize + MapOffset - RightOuterBorder + BorderForDeploy - 1;
     
        CoordsPair topEdge = new CoordsPair(new Int2(mapBorder, mapBorder), new Int2(mapRightBorder, mapBorder));
        CoordsPair bottomEdge = new CoordsPair(new Int2(mapBorder, mapRightBorder), new Int2(mapRightBorder, mapRightBorder));
        CoordsPair leftEdge = new CoordsPair(new Int2(mapBorder, mapBorder), new Int2(mapBorder, mapRightBorder));
        CoordsPair rightEdge = new CoordsPair(new Int2(mapRightBorder, mapBorder), new Int2(mapRightBorder, mapRightBorder));
        
        _defenceCampaignDeployCoords.Add(leftEdge);
        _defenceCampaignDeployCoords.Add(rightEdge);
        _defenceCampaignDeployCoords.Add(topEdge);
        _defenceCampaignDeployCoords.Add(bottomEdge);
    }

    /// <summary>
    /// Picks one of the four edges uniformly, since Random.Range with int bounds excludes the upper
    /// bound. Until the closest point has been used, a roll of 51 to 99 out of 0 to 99 (49
    /// percent), or force, returns the point nearest the command centre. After that, every pick is
    /// a random point on the chosen edge.
    /// </summary>
    private Int2 GetRandomDeployCoord(bool force)
    {
        InitDefenceCampaignDeployCoords();
        
        int chooseDeployMapSide = UnityEngine.Random.Range(0, _defenceCampaignDeployCoords.Count);
        CoordsPair area = _defenceCampaignDeployCoords[chooseDeployMapSide];

        if (!_closestPointToCCSelected && (UnityEngine.Random.Range(0, 100) > CLOSEST_TO_CC_POINT_SELECT_CHANCE || force))
        {
            _closestPointToCCSelected = true;
            return GetClosestToCCDeployCoord(area);
        }

        return GetRandomCoordInArea(area);
    }

    /// <summary>
    /// Random.Range excludes the high bound, so the varying axis never reaches the far corner. On
    /// the fixed axis low equals high, and that value is returned.
    /// </summary>
    private Int2 GetRandomCoordInArea(CoordsPair area)
    {
        int x = UnityEngine.Random.Range(area.LowBorder.x, area.HighBorder.x);
        int y = UnityEngine.Random.Range(area.LowBorder.y, area.HighBorder.y);
        return new Int2(x, y);
    }

    /// <summary>
    /// Projects the command centre onto each of the four edge lines and keeps the nearest by
    /// squared distance; on a tie the earlier entry wins. With the centre at (20,15) and edges at 2
    /// and 41, the candidates score 324, 441, 169 and 676, so (20,2) is chosen. The random point
    /// from area is only a starting value, replaced by the first candidate.
    /// </summary>
    private Int2 GetClosestToCCDeployCoord(CoordsPair area)
    {
        Int2 ccCoord = GetCCCoord();

        int mapBorder = MapOffset + LeftOuterBorder - BorderForDeploy;
        int mapRightBorder = MapSize + MapOffset - RightOuterBorder + BorderForDeploy - 1;

        List<Int2> closestPointsCoords = new List<Int2>();
        closestPointsCoords.Add(new Int2(mapBorder, ccCoord.y));
        closestPointsCoords.Add(new Int2(mapRightBorder, ccCoord.y));
        closestPointsCoords.Add(new Int2(ccCoord.x, mapBorder));
        closestPointsCoords.Add(new Int2(ccCoord.x, mapRightBorder));

        int closestDistance = int.MaxValue;
        Int2 closestCoord = GetRandomCoordInArea(area);

        for (int i = 0; i < closestPointsCoords.Count; ++i)
        {
            int distance = closestPointsCoords[i].GetDistanceSquared(ccCoord);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestCoord = closestPointsCoords[i];
            }
        }

        return closestCoord;
    }

    /// <summary>
    /// Command centre position, read as the x and y of map entry 1 in the opponent world.
    /// </summary>
    private Int2 GetCCCoord()
    {
        int x = ClassSingleton<LibModel>.instance.GetFromOpponentWorldNoDry("map", "1", "x");
        int y = ClassSingleton<LibModel>.instance.GetFromOpponentWorldNoDry("map", "1", "y");
        return new Int2(x, y);
    }

    /// <summary>
    /// Clearance missions only. It picks up to max_squads squads as a consecutive run from a random
    /// start, wrapping around, then assigns defender squad units to them in turn. With 3 squads,
    /// max 2 and start 2, squads 2 and 0 are chosen and units alternate between them.
    /// </summary>
    private void ProcessCampaignType()
    {
        if (!CheckMissionType(MissionType.clearance))
        {
            return;
        }

        Dictionary<string, object> missionConfig = LibProcessor.GetConfigCampaignMissionByCode(MissionCode.ToString());

        int maxSquadsForAttack = (int)DictionaryUtils.GetValueOrDefault(missionConfig, "max_squads", 1);

        int needSquadsCount = Math.Min(maxSquadsForAttack, Squads.Count);

        List<MapObject> squads = new List<MapObject>();

        int randomIndex = UnityEngine.Random.Range(0, Squads.Count);
        for (int i = randomIndex; i < randomIndex + needSquadsCount; ++i)
        {
            int index = i % Squads.Count;
            squads.Add(Squads[index]);
        }

        if (squads.Count == 0)
        {
            return;
        }

        int counter = 0;
        foreach (KeyValuePair<int, List<MapObject>> kvp in DefendersSquadUnitsGeneral)
        {
            for (int i = 0; i < kvp.Value.Count; ++i)
            {
                Unit u = kvp.Value[i] as Unit;
                if (u == null)
                {
                    continue;
                }
                u.SquadId = squads[counter].ObjectId;
                counter = (counter + 1) % squads.Count;
            }

        }
    }
    #endregion

    #region AI ADD UNITS

    /// <summary>
    /// Non-units are ignored. Healers go to the list for their side and other units get the
    /// unit-versus-unit range boost; in replay, perks also report PerkDeployed so that the counters
    /// update.
    /// </summary>
    private void AddUnitAndSetup(MapObject unit)
    {
        Unit uUnit = unit as Unit;
        if (uUnit == null)
        {
            return;
        }
        List<UnitTargeted> healers;
        if (uUnit.IsDefender())
        {
            healers = _defenderHealers;
        }
        else
        {
            healers = _healers;
        }
        CheckHealerAndIncreaseRange(unit, healers);

        if (MonoSingleton<App>.instance.AppState == AppState.Replay && unit is Perk)
        {
            (unit as Perk).PerkDeployed += PerkDeployedHandler;
        }
    }

    #endregion

    #region SHIP MOVING

    public MapObject _attackerShip;

    private void SetShipAttackState()
    {
        if (_attackerShip != null && _attackerShip.GameObject != null)
        {
            var animationController = _attackerShip.GameObject.GetComponent<HyperionAnimationController>();
            if (animationController == null)
            {
                return;
            }
            animationController.SetHyperionToAttackState();
        }
    }

    /// <summary>
    /// Creates the ship from the helper's code and starts its moving routine with both flags true;
    /// MoveShipAway later restarts the same routine with both flags false.
    /// </summary>
    private void InstantiateShip()
    {
        int shipCode = GetAttackerShipCode();
        Dictionary<string, object> attackerShipConfig = new Dictionary<string, object>()
        {
            {"code", shipCode},
        };

        _attackerShip = MapObject.CreateBuilding(attackerShipConfig, -1);
        JobHelper.kill_job(_shipMovingJob);
        _shipMovingJob = new Job(ShipMovingRoutine(_attackerShip, true, true));
    }

    private void ResetShipEffects()
    {
        if (_attackerShip == null || _attackerShip.GameObject == null)
        {
            return;
        }

        var animationController = _attackerShip.GameObject.GetComponent<HyperionAnimationController>();
        if (animationController != null)
        {
            animationController.ResetAllStates();
        }
    }

    private BlurScreenHyperionEnv m_blurScreenEnv = null;

    /// <summary>
    /// The blur environment is created once per view and returned to its pool in
    /// DestroyAttackerShip. Energy level is the ship level minus one, not below 0: level 3 gives 2,
    /// and a missing level gives 0.
    /// </summary>
    protected override void SetupHyperionController(MapObject ship)
    {
        if (ship.GameObject == null)
        {
            return;
        }

        var animationController = ship.GameObject.GetComponent<HyperionAnimationController>();

        if (m_blurScreenEnv == null)
        {
            int layerIgnore = LayerMask.NameToLayer("Default");
            Transform cameraTransform = MonoSingleton<GameCamera>.instance.viewControl.mainCamera.transform;
            int energyLevel = Math.Max((int)DictionaryUtils.GetValueOrDefault(ship.Properties, "level", 1) - 1, 0);

            m_blurScreenEnv = BlurScreenHyperionEnv.GetFromPoolAndSetupEngineEffect(cameraTransform, layerIgnore,
                animationController.GetRootAnimationTransform(),
                new BlurScreenHyperionEnv.PartsDesc(energyLevel, false, false, false, false, true, true, false));

            if (m_blurScreenEnv != null)
            {
                m_blurScreenEnv.gameObject.SetActive(true);
            }
        }
    }

    private void DestroyAttackerShip()
    {
        if (m_blurScreenEnv != null)
        {
            m_blurScreenEnv.ReturnToPool();
            m_blurScreenEnv = null;
        }

        if (_attackerShip != null)
        {
            _attackerShip.Clear();
            _attackerShip.ReleaseGameObject();
            _attackerShip = null;
        }
    }

    public void InstantiateShipEffect(Perk perk)
    {
        if (_attackerShip == null || _attackerShip.GameObject == null)
        {
            return;
        }

        var animationController = _attackerShip.GameObject.GetComponent<HyperionAnimationController>();
        if (animationController != null)
        {
            animationController.AddPerkAnimation(perk);
        }
    }

    private bool ReplayAndImmediateEndBattle()
    {
        return MonoSingleton<App>.instance.AppState == AppState.Replay && _endBattleImmediatelyCalled;
    }

    /// <summary>
    /// The ship stays in place when a replay was cut short, when a victory cutscene will play, or
    /// in a campaign defence.
    /// </summary>
    private void MoveShipAway()
    {
        if (ReplayAndImmediateEndBattle() || HasVictoryScene() || ClassSingleton<LibModel>.instance.CampaignDefence)
        {
            return;
        }
        JobHelper.kill_job(_shipMovingJob);
        _shipMovingJob = new Job(ShipMovingRoutine(_attackerShip, false, false));

        if (m_blurScreenEnv != null)
        {
            m_blurScreenEnv.SetActiveToEngineMoveParts(true);
        }
    }

    public void SetAttackerShipCode(int val)
    {
        _attackerShipCode = val;
    }

    /// <summary>
    /// The helper may replace the stored code, and the result is kept for later calls.
    /// </summary>
    public int GetAttackerShipCode()
    {
        _attackerShipCode = ViewHelper.GetAttackerShipCode(_attackerShipCode);
        return _attackerShipCode;
    }
    
    /// <summary>
    /// Ship rotation and target position come from config strings; the battle-end pair is used once
    /// BattleEnded is set.
    /// </summary>
    protected override Vector3 GetShipDestinationEulerToRotation()
    {
        if (BattleEnded)
        {
            return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_end_ship_dest_rot);
        }
        return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_ship_dest_rot);
    }

    protected override void SetShipInitialRotation(MapObject ship)
    {
        if (!BattleEnded)
        {
            ship.GameObject.transform.rotation = Quaternion.Euler(GetShipDestinationEulerToRotation());
        }
    }
   
    /// <summary>
    /// Before the end the ship enters from the configured start. After the end it leaves from its
    /// current position, or from the origin when no ship object exists.
    /// </summary>
    protected override Vector3 GetShipStartPosition()
    {
        if (!BattleEnded)
        {
            return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_ship_start_coord);    
        }
        else if (_attackerShip != null && _attackerShip.GameObject != null)
        {
            return _attackerShip.GameObject.transform.position;
        }
        return Vector3.zero;
    }

    protected override Vector3 GetShipDestinationPosition()
    {
        if (BattleEnded)
        {
            return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_end_ship_dest_coord);
        }

        return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_ship_dest_coord);
    }

    #endregion

    /// <summary>
    /// Collects perk classes from the ship, from the upgrade under the player's 90300 key, and from
    /// the special perk list. Only the special list is checked against classes already present;
    /// codes there that do not parse or have no config are skipped.
    /// </summary>
    private void InitPerks()
    {
        if (_attackerShip != null)
        {
            string[] shipPerks = DictionaryUtils.GetValueOrDefault(_attackerShip.Properties, "CanBuildClasses", null) as string[];
            if (shipPerks != null)
            {                
                AvailablePerks.AddRange(shipPerks);
            }
        }
        int upgradeKey = ClassSingleton<LibModel>.instance.GetFromOurWorldNoDry("user", "upgrades", 90300.ToString());
        Dictionary<string, object> suppressAIupgradeConfig = LibProcessor.GetConfigItemByCode(upgradeKey);
        if (suppressAIupgradeConfig != null)
        {
            string[] suppressAIupgradePerks = DictionaryUtils.GetValueOrDefault(suppressAIupgradeConfig, "CanBuildClasses", null) as string[];
            if (suppressAIupgradePerks != null)
            {                
                AvailablePerks.AddRange(suppressAIupgradePerks);
            }
        }
        List<string> specialPerksCodes =
            DictionaryUtils.GetValueOrDefault(MonoSingleton<Config>.instance.classToCode, "special_perks", null) as List<string>;

        if (specialPerksCodes != null)
        {
            for (int i = 0; i < specialPerksCodes.Count; ++i)
            {
                int perkCode;
                if (!int.TryParse(specialPerksCodes[i], out perkCode))
                {
                    continue;
                }
                Dictionary<string, object> specialPerkConfig = LibProcessor.GetConfigAllUnitsByCode(perkCode);
                if (specialPerkConfig == null)
                {
                    continue;
                }
                string perkClass = DictionaryUtils.GetValueOrDefault(specialPerkConfig, "class_id", string.Empty).ToString();
                if (string.IsNullOrEmpty(perkClass) || AvailablePerks.Contains(perkClass))
                {
                    continue;
                }
                AvailablePerks.Add(perkClass);
            }
        }
    }

    /// <summary>
    /// Healers join the given side's list; every other unit gets the unit-versus-unit range boost
    /// instead.
    /// </summary>
    private void CheckHealerAndIncreaseRange(MapObject unit, List<UnitTargeted> healers)
    {
        if (!(unit is Healer))
        {
            (unit as Unit).IncreaseUnitVersusUnitRange();
        }
        else
        {
            healers.Add(unit as Healer);
        }
    }

    /// <summary>
    /// Plays the retreat sound and effect for units unless a screenshot is being taken. Every
    /// retreat lowers _aliveUnits, but CurrentDeployedUnits drops only for non-perk, non-ignored
    /// units. Afterwards the unit is removed from turret and bomb target lists.
    /// </summary>
    protected override void UnitRetreatedHandler(MapObject unit)
    {
        MapObjectType type = unit.GetObjectType();
        if (type == MapObjectType.Unit && UIScreenshoter.ScreenshotCounter == 0)
        {
            PlaySound2D("units", "placed");
            Vector3 objPosition = unit.GameObject != null ? unit.GameObject.transform.position : unit.Position.ToVector3_XZ();
            ObjectsPool.instance.request_effect_instantiation("4000000", "1", objPosition, Quaternion.identity, unit.GetAISortId());
        }
        if (unit is Healer)
        {
            _healers.Remove(unit as Healer);
        }
        _aliveUnits--;
        if (type != MapObjectType.Perk && !(unit as Unit).DeployIgnore)
        {
            CurrentDeployedUnits--;
        }

        base.UnitRetreatedHandler(unit);

        List<AttackerBattleMapObject> turrets = (unit as Unit).IsFlying ? _airTurrets : _groundTurrets;
        foreach (AttackerBattleMapObject turret in turrets)
        {
            turret.RemoveTarget(unit as Unit);
        }
        foreach (BombBattleMapObject bomb in _bombs)
        {
            bomb.Targets.Remove(unit as Unit);
        }
    }

    /// <summary>
    /// Perks are not targets, so hide, unhide and move events for perks are ignored.
    /// </summary>
    protected override void UnitUnhideHandler(MapObject obj, long time)
    {
        MapObjectType type = obj.GetObjectType();
        if (type == MapObjectType.Perk)
        {
            return;
        }
        CheckTargetForTurrets(obj, time);
    }

    protected override void UnitHideHandler(MapObject obj, long time)
    {
        MapObjectType type = obj.GetObjectType();
        if (type == MapObjectType.Perk)
        {
            return;
        }
        RemoveFromAllTargetsExceptBombs(obj);
    }

    protected override void UnitMovedHandler(MapObject obj)
    {
        MapObjectType type = obj.GetObjectType();
        if (type == MapObjectType.Perk)
        {
            return;
        }
        CheckTargetForTurrets(obj, obj.LastActionAt);
        MonoSingleton<BattleMusicController>.instance.UnitMoved();
    }

    /// <summary>
    /// Routes a moved or unhidden unit. Defenders only draw their own healers. Attackers draw the
    /// attacker healers and are checked against bombs before the CanBeTarget test; turrets, squads,
    /// defender squads and defender heroes get them only after that test passes.
    /// </summary>
    private void CheckTargetForTurrets(MapObject obj, long time)
    {
        Unit unit = obj as Unit;
        if (unit.IsDefender())
        {
            SetHealersTarget(_defenderHealers, unit, time);
        }
        else
        {
            SetHealersTarget(_healers, unit, time);

            List<AttackerBattleMapObject> turrets = unit.IsFlying ? _airTurrets : _groundTurrets;

            CheckTargetForBombs(unit, time);
            if (unit.CanBeTarget())
            {
                CheckTargetForTurrets(unit, turrets, time);
                CheckTargetForSquad(unit, time);
                CheckTargetForSquadDefenders(unit, time);
                CheckTargetForDefenderHeroes(unit, time);
            }
        }
    }

    /// <summary>
    /// Only deployed defender heroes receive the target.
    /// </summary>
    private void CheckTargetForDefenderHeroes(Unit unit, long time)
    {
        for (int i = 0; i < DefenderHeroes.Count; i++)
        {
            HeroDefender defenderHero = DefenderHeroes[i] as HeroDefender;
            if (defenderHero == null || !defenderHero.IsDeployed)
            {
                continue;
            }
            defenderHero.SetTarget(unit, time);
        }
    }

    /// <summary>
    /// Defender healers are skipped here, because SetHealersTarget feeds them.
    /// </summary>
    private void CheckTargetForSquadDefenders(Unit unit, long time)
    {
        foreach (KeyValuePair<int, List<MapObject>> kvp in DefendersSquadUnits)
        {
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                UnitTargeted defender = kvp.Value[i] as UnitTargeted;
                if (defender == null || !defender.IsDeployed || defender is HealerDefender)
                {
                    continue;
                }

                defender.SetTarget(unit, time);
            }
        }
    }

    /// <summary>
    /// A bomb fires only while it is searching, in range, able to hit the unit's air or ground
    /// kind, and not ignoring the unit. Activation records its full HPMax as damage before the
    /// target is set.
    /// </summary>
    private void CheckTargetForBombs(Unit unit, long time)
    {
        Vector2 pos = unit.Position.ToVector2();
        for (int i = 0; i < _bombs.Count; i++)
        {
            BombBattleMapObject bomb = _bombs[i];
            if (bomb.ObjState is SearchingForTargetState && bomb.CheckDistanceToPosition(pos) && bomb.CanAttackTargetflyingOrGround(unit) && bomb.TargetNotIgnored(unit))
            {
                BombActivated(bomb);
                bomb.SetTargetAndActivationState(unit, time);
            }
        }
    }

    private void CheckTargetForSquad(Unit unit, long time)
    {
        for (int i = 0; i < Squads.Count; i++)
        {
            SquadBattleMapObject squad = Squads[i] as SquadBattleMapObject;
            if (squad != null)
            {
                squad.CheckDistanceAndSetTargetForTurret(unit, time);
            }
        }
    }

    private static void CheckTargetForTurrets(Unit unit, List<AttackerBattleMapObject> turrets, long time)
    {
        for (int i = 0; i < turrets.Count; i++)
        {
            AttackerBattleMapObject turret = turrets[i];
            turret.CheckDistanceAndSetTargetForTurret(unit, time);
        }
    }

    /// <summary>
    /// Starts a replay early unless it has already begun or ended; before tutorial completion the
    /// battle music is started here first.
    /// </summary>
    public override void StartReplayManually()
    {
        if (BattleBegan || BattleEnded)
        {
            return;
        }
        if (!ClassSingleton<LibModel>.instance.TutorialCompleted())
        {
            MonoSingleton<MusicManager>.instance.StartBattleMusic();
        }
        BeginBattle();
    }

    private void BombActivated(BombBattleMapObject bomb)
    {
        if (!DamageDone.ContainsKey(bomb.ObjectId.ToString()))
        {
            DamageDone.Add(bomb.ObjectId.ToString(), bomb.HPMax);
        }
        else
        {
            DamageDone[bomb.ObjectId.ToString()] = bomb.HPMax;
        }
    }

    #region CRYSTALS

    private GameObject _crystalDropEffect = null;
    private GameObject _crystalBubble;
    private Job _crystalJob;

    /// <summary>
    /// The drop effect's controller is released before the object goes back to the pool under the
    /// crystal type key; the bubble is returned as well.
    /// </summary>
    private void ReturnCrystalToPool()
    {
        if (_crystalDropEffect != null)
        {
            CrystalDropEffectViewController script = _crystalDropEffect.GetComponent<CrystalDropEffectViewController>();
            script.Release();
            ObjectsPool.instance.disable_obj(_crystalDropEffect, Crystal.ToString(), "1", ObjectPrefabType.Effect);
            _crystalDropEffect = null;
        }
        ReturnCrystalBubbleToPool();
    }

    private void ReturnCrystalBubbleToPool()
    {
        if (_crystalBubble != null)
        {
            ObjectsPool.instance.disable_obj(_crystalBubble, "800005", "1", ObjectPrefabType.Bubble);
        }
    }

    #endregion

    bool _crystalChecked = false;

    private struct CoordsPair
    {
        public Int2 LowBorder;
        public Int2 HighBorder;

        public CoordsPair(Int2 low, Int2 high)
        {
            LowBorder = low;
            HighBorder = high;
        }
    }

    #region BATTLE RESULTS

    /// <summary>
    /// Snapshot taken by SaveDataForReplayCheck and passed on by RunReplayCheck.
    /// </summary>
    private BattleAction _actionForReplayCheck;
    private int _replayLengthForCheck;
    private int _mineralsForCheck;
    private int _uraniumForCheck;
    private int _goldOreForCheck;
    private int _starsForCheck;
    private int _crystalForCheck;

    IntermediateBattleResults _intermediate_battle_results;
    public IntermediateBattleResults intermediate_battle_results
    {
        get
        {
            return _intermediate_battle_results;
        }
    }

    /// <summary>
    /// Set when damage changes the results. UpdateBattleResults returns early unless this flag or
    /// forceUpdate is set, and clears the flag.
    /// </summary>
    public bool BattleInfoDirty = true;

    /// <summary>
    /// The first call builds the intermediate results from a dry-run battle action; in a replay
    /// even an error result is accepted. Later calls refresh the public figures from battleAction
    /// when one is passed, otherwise from the intermediate results, and then fire ResourcesUpdate.
    /// </summary>
    public void UpdateBattleResults(bool forceUpdate = false, BattleAction battleAction = null)
    {
        if (!BattleInfoDirty && !forceUpdate)
        {
            return;
        }

        BattleInfoDirty = false;

        RevengeT revenge = null;
        if (ClassSingleton<LibModel>.instance.RevengeId != 0)
        {
            revenge = new RevengeT { replay_day = ClassSingleton<LibModel>.instance.RevengeDay, replay_id = ClassSingleton<LibModel>.instance.RevengeId };
        }
        
        if (_intermediate_battle_results == null)
        {
            BattleAction dry_action = GetBattleAction(revenge);
            string res_string = dry_action.Execute(true, true, true, true);

            if (string.IsNullOrEmpty(res_string) || MonoSingleton<App>.instance.AppState == AppState.Replay)
            {
                PVP = dry_action.PVP && !ClassSingleton<LibModel>.instance.CampaignDefence;
                ViewHelper.At = dry_action.At;
                Crystal = dry_action.Crystal;
                LootBuff = dry_action.BuffLoot;
                BuffMinerals2 = dry_action.MineralsBuff2;
                BuffUranium2 = dry_action.UraniumBuff2;
                BuffGoldOre2 = dry_action.GoldOreBuff2;

                DropChance = dry_action.DropChance;
                HasCrystalBuff = dry_action.CrystalBuff;

                // The player's minerals are passed net of scan debt, not below 0: 3000 with a debt
                // of 500 gives 2500, and with a debt of 4000 gives 0.
                _intermediate_battle_results = new IntermediateBattleResults(dry_action.Parameters, Math.Max(MonoSingleton<UserInfo>.instance.minerals - ClassSingleton<LibModel>.instance.GetScanDebt(), 0), MonoSingleton<UserInfo>.instance.uranium, MonoSingleton<UserInfo>.instance.gold_ore);
                _intermediate_battle_results.intermediate_bt_run_parameters = dry_action.Parameters;
            }
            else
            {
                zalleZo.Error(this, "Error while executing BattleAction for update" + res_string);
            }
        }

        if (_intermediate_battle_results == null)
        {
            return;
        }

        // Test battles count as PVP unless they are a campaign defence.
        if (ClassSingleton<LibModel>.instance.TestBattle  && !ClassSingleton<LibModel>.instance.CampaignDefence)
        {
            PVP = true;
        }

        MineralsBuff = battleAction != null ? battleAction.MineralsBuff : 0;
        UraniumBuff = battleAction != null ? battleAction.UraniumBuff : 0;
        GoldOreBuff = battleAction != null ? battleAction.GoldOreBuff : 0;

        MineralsAvailable = battleAction != null ? battleAction.MineralsAvailable : _intermediate_battle_results.minerals_available;
        UraniumAvailable = battleAction != null ? battleAction.UraniumAvailable : _intermediate_battle_results.uranium_available;
        GoldOreAvailable = battleAction != null ? battleAction.GoldOreAvailable : _intermediate_battle_results.gold_ore_available;

        // UserInfo resources are replaced with the attacker totals that the intermediate results
        // now hold.
        MonoSingleton<UserInfo>.instance.minerals = _intermediate_battle_results.attacker_minerals;
        MonoSingleton<UserInfo>.instance.uranium = _intermediate_battle_results.attacker_uranium;
        MonoSingleton<UserInfo>.instance.gold_ore = _intermediate_battle_results.attacker_gold_ore;

        // Earned is the new total capped by storage, minus the amount at start: 9000 minerals with
        // an 8000 limit and 5000 at start gives 3000.
        int new_minerals_with_limits_on_server = Mathf.Min(MonoSingleton<UserInfo>.instance.minerals, MonoSingleton<UserInfo>.instance.mineralsLimit);
        MineralsEarned = battleAction != null ? battleAction.MineralsEarned : new_minerals_with_limits_on_server - _intermediate_battle_results.attacker_minerals_on_start;
        int new_uranium_with_limits_on_server = Mathf.Min(MonoSingleton<UserInfo>.instance.uranium, MonoSingleton<UserInfo>.instance.uraniumLimit);
        UraniumEarned = battleAction != null ? battleAction.UraniumEarned : new_uranium_with_limits_on_server - _intermediate_battle_results.attacker_uranium_on_start;
        int new_gold_ore_with_limits_on_server = Mathf.Min(MonoSingleton<UserInfo>.instance.gold_ore, MonoSingleton<UserInfo>.instance.goldOreLimit);
        GoldOreEarned = battleAction != null ? battleAction.GoldOreEarned : new_gold_ore_with_limits_on_server - _intermediate_battle_results.attacker_gold_ore_on_start;

        Stars = battleAction != null ? battleAction.Stars : _intermediate_battle_results.stars;

        // The crystal drop runs once, on the first update with stars, and only when the battle
        // carries a crystal.
        if(Stars > 0 && !_crystalChecked && Crystal != CrystalType.none)
        {
            _crystalChecked = true;
            BeginCrystalJob();
        }

        // Fame is the negative lose value when there are no stars, otherwise the win_ entry for
        // the star count, such as win_2 for two stars.
        if (ClassSingleton<LibModel>.instance.battle_trophies != null)
        {
            if (Stars == 0)
            {
                Fame = -ClassSingleton<LibModel>.instance.battle_trophies["on_lose_attacker_lose"];
            }
            else
            {
                Fame = ClassSingleton<LibModel>.instance.battle_trophies["win_" + Stars];
            }
        }

        TotalDamage = battleAction != null ? battleAction.DamagePercent : _intermediate_battle_results.damage_percent;

        // Shield updates apply only to PVP outside squad war.
        if (PVP && !IsSquadWarOpponent)
        {
            UpdateAndNotifyShield(_intermediate_battle_results.shield_seconds);
        }

        OnResourcesUpdate();
    }
    
    /// <summary>
    /// Milliseconds between the log's start entry and end entry.
    /// </summary>
    public int GetBattleLength()
    {
        return (int)(BattleLogBuilder.Instance().BattleEndTime - BattleLogBuilder.Instance().BattleStartedTime);
    }

    /// <summary>
    /// Resources and crystal count only on a win; with 0 stars they are stored as 0 and none.
    /// </summary>
    public void SaveDataForReplayCheck()
    {
        _actionForReplayCheck = GetBattleAction(null, false);
        _replayLengthForCheck = GetBattleLength();
        _mineralsForCheck = Stars > 0 ? MineralsEarned: 0;
        _uraniumForCheck = Stars > 0 ? UraniumEarned : 0;
        _goldOreForCheck = Stars > 0 ? GoldOreEarned : 0;
        _starsForCheck = Stars;
        _crystalForCheck = (int) (Stars > 0 ? Crystal : CrystalType.none);
    }

    /// <summary>
    /// Does nothing unless a snapshot exists and the battle began. It unpacks destroyed and attack
    /// info, fixed collect, the battle log and the deployed units from the snapshot's parameters.
    /// </summary>
    public void RunReplayCheck()
    {
        if (_actionForReplayCheck == null || !BattleBegan)
        {
            return;
        }

        MonoSingleton<App>.instance.RunCurrentBattleInCheckerMode(
            _replayLengthForCheck,
            (Dictionary<string, int>) DictionaryUtils.GetValueOrDefault(_actionForReplayCheck.Parameters, "attack_info_destroyed", null),
            (Dictionary<string, int>) DictionaryUtils.GetValueOrDefault(_actionForReplayCheck.Parameters, "attack_info", null), 
            (int) DictionaryUtils.GetValueOrDefault(_actionForReplayCheck.Parameters, "fixed_collect", 0), 
            _crystalForCheck.ToString(), _starsForCheck, _mineralsForCheck, _uraniumForCheck, _goldOreForCheck,
            DictionaryUtils.GetValueOrDefault(_actionForReplayCheck.Parameters, "battle_log", string.Empty).ToString(),
            DictionaryUtils.GetValueOrDefault(_actionForReplayCheck.Parameters, "deployed_units", null) as Dictionary<string, List<SyncData.DeployAction>>);
    }

    /// <summary>
    /// The helper builds the action. forDryMode is true for result previews and false for the
    /// replay-check snapshot.
    /// </summary>
    BattleAction GetBattleAction(RevengeT revenge_t, bool forDryMode = true)
    {
        return ViewHelper.GetBattleAction(this, revenge_t, forDryMode);
    }

    private void BeginCrystalJob()
    {
        ReturnCrystalToPool();
        JobHelper.kill_job(_crystalJob);
        _crystalJob = new Job(CrystalRoutine());
    }

    /// <summary>
    /// Waits one frame, then spawns the drop effect at the last recorded building position, plays
    /// the drop sound and sets the effect up for the crystal type.
    /// </summary>
    private IEnumerator CrystalRoutine()
    {
        yield return null;

        _crystalDropEffect = ObjectsPool.instance.request_obj_instance("crystal_drop", "1", _lastBuildingDestroyedPos, Quaternion.identity, ObjectPrefabType.Effect);

        PlaySound2D("buildings", "drop_crystal");
        if (_crystalDropEffect != null)
        {
            CrystalDropEffectViewController effectScript = _crystalDropEffect.GetComponent<CrystalDropEffectViewController>();
            effectScript.SetupAnimationByCrystalType(Crystal, false);
        }

        ReturnCrystalBubbleToPool();
    }

    #endregion

    /// <summary>
    /// A message is shown only when the value changes, and the hours shown are whole: 43200 seconds
    /// gives 12 and 5000 gives 1. The text depends on whether this is a streaming defence.
    /// </summary>
    private void UpdateAndNotifyShield(int shield_seconds)
    {
        int old_shield_time = ShieldSeconds;
        ShieldSeconds = shield_seconds;
        if (old_shield_time != ShieldSeconds)
        {
            ActiveTool.ShowMessage(L10N.Format(!ClassSingleton<LibModel>.instance.IsStreamingDefence() ?  GlobalConstants.BattleString.OpponentShiledActivatedForHoursNew : GlobalConstants.BattleString.ShiledActivatedForHours, ShieldSeconds / 3600));
        }
    }

    #endregion

    /// <summary>
    /// A triggered sentry cannon is added to its type index, the Any index and every path map.
    /// </summary>
    private void OnBuildingTriggered(MapObject obj)
    {
        AddToMapOjectsByType(obj, obj.GetObjectType());
        AddToMapOjectsByType(obj, MapObjectType.Any);
        RebuildMapObjectAdded(obj);
        foreach (var path in UnitPath.PathMaps)
        {
            path.Value.AddMapObject(obj);
        }
    }

    /// <summary>
    /// Any attacked building becomes the target of the defender healers and of the squads' healer
    /// check. Damage is only recorded after the tutorial, outside defence, for resource and command
    /// centre buildings below full HP. HPMax 1000 at HP 650 stores 350, overwriting any earlier
    /// figure, and the lost resources are updated.
    /// </summary>
    private void OnBuildingAttackedHandler(object building, int dmg, long time)
    {
        MapObject b = building as MapObject;
        SetHealersTarget(_defenderHealers, b, time);
        for (int i = 0; i < Squads.Count; i++)
        {
            SquadBattleMapObject squad = Squads[i] as SquadBattleMapObject;
            if (squad == null)
            {
                continue;
            }
            squad.CheckDistanceAndSetTargetForHealer(b, time);
        }
        MapObjectType type = b.GetObjectType();

        if (!ClassSingleton<LibModel>.instance.TutorialCompleted() || ClassSingleton<LibModel>.instance.CampaignDefence)
        {
            return;
        }

        if (type != MapObjectType.Resource && type != MapObjectType.CommandCenter)
        {
            return;
        }

        if (b.HP >= b.HPMax)
        {
            return;
        }

        if (!DamageDone.ContainsKey(b.ObjectId.ToString()))
        {
            DamageDone.Add(b.ObjectId.ToString(), b.HPMax - b.HP);
        }
        else
        {
            DamageDone[b.ObjectId.ToString()] = b.HPMax - b.HP;
        }
        
        int[] destroyed_minerals_uranium_gold_ore = _intermediate_battle_results.UpdateResourcesForBuildingForDamage(b.ObjectId, b.HP);
        b.UpdateResLost(destroyed_minerals_uranium_gold_ore);
        
        BattleInfoDirty = true;
    }

    /// <summary>
    /// Slot index for the next deploy-hint job, and the real time at which the last one started.
    /// </summary>
    private int _currentJob;
    private float _lastAdded = 0;

    /// <summary>
    /// In the replay tutorial with tutor_version 1, only the fly-by plays; the helper step, the
    /// capsule job and the base step are skipped.
    /// </summary>
    protected override void AfterViewInited()
    {
        if (InReplayTutorial() && ConfigConstants.tutor_version == 1)
        {
            MonoSingleton<FlyBy>.instance.Play();
            return;
        }
        
        ViewHelper.AfterViewInited(this);
        CapsuleDeployHelper.RunDeployCapsuleJob();

        base.AfterViewInited();
    }

    private bool _buildPathCalled = false;

    /// <summary>
    /// Marks this frame so Update skips EndBattleCheck, clears the static damage tables, records
    /// the start time and fame, and stops the tutorial deploy hint. Objects not active in battle
    /// are frozen, the S entry starts the log, and the camera, save and after-begin steps run
    /// through the helper.
    /// </summary>
    public void BeginBattle()
    {

        _battleBeganThisFrame = true;
        DamageByCodes.Clear();
        DamageReceivedByCodes.Clear();

        _battleStartedTime = MonoSingleton<SyncQueue>.instance.serverTime;

        AskForReviewSupport.ResetJustFromBattleAndWonFlag();
        
        OriginalFame = MonoSingleton<UserInfo>.instance.fame;

        KillDeployAnimation();

        if (!ClassSingleton<LibModel>.instance.CampaignDefence)
        {
            MonoSingleton<TargetWatcher>.instance.ResetTarget();
        }

        if (!ClassSingleton<LibModel>.instance.TutorialCompleted())
        {
            StopWatcher();
        }
        
        ViewHelper.BeginBattleInitUnits(this);

        // PVP battles end 180000 ms after start by default; other battles and the defence test
        // have no limit.
        _endBattleTime = PVP && !TestCampaignDefence ? _battleStartedTime + TimeForBattle : long.MaxValue;
        
        // for not deployed
        for (int i = 0; i < Freezables.Count; i++)
        {
            MapObject mapObject = Freezables[i];
            if (mapObject.ActiveInBattle())
            {
                continue;
            }
            if (!(mapObject.ObjState is FreezeState))
            {
                mapObject.SetState(new FreezeState(mapObject));
            }
        }

        // _battleTimer starts at the current whole second, so the first tick comes one second
        // later.
        _battleBegan = true;
        _battleTimer = MonoSingleton<SyncQueue>.instance.serverTimeSec;
        BattleLogBuilder.Instance().AddBattleEntry(_battleStartedTime, BattleLogAction.S);
        OnBattleBegin();
        MonoSingleton<MusicManager>.instance.StartBattleMusic();
        ViewHelper.StartCameraJobs(this, _anyTouchHappend);
        ViewHelper.BeginBattleSaveJob(this);

        ViewHelper.AfterBattleBegan(this);
    }
    
    private void SetHeroesRange()
    {
        SetHeroesRangeForList(AttackerHeroes);
        SetHeroesRangeForList(DefenderHeroes);
    }
    
    private void SetHeroesRangeForList(List<MapObject> heroes)
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            (heroes[i] as Unit).IncreaseUnitVersusUnitRange();
        }
    }
    
    /// <summary>
    /// Runs in Start, before BeginBattle sets _battleStartedTime, so each defender hero waits with
    /// that field's current value (0 on a fresh view) and heads for its hero place's entrance.
    /// </summary>
    private void InitDefenderHeroesState()
    {
        for (int i = 0; i < DefenderHeroes.Count; i++)
        {
            DefenderHeroes[i].SetState(new DeployWaitingState(DefenderHeroes[i], _battleStartedTime, (DefenderHeroes[i] as HeroDefender).Heroplace.GetEntrancePoint()));
        }
    }

    private Job _baseInitializeJob;
    
    /// <summary>
    /// Resets the AI and binds it to this view's collections before anything is built. In replay
    /// the units world is swapped for an empty dictionary, so no attacker units are built from
    /// world data. The helper runs before and after the base init, which runs as its own job.
    /// </summary>
    protected IEnumerator Initialize(Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
    {
        // flag to notify any units squad if it was deployed before - used in ai before spawaning squad
        SquadDeployed = false;

        AI.Reset();
        ai = AI.GetInstance(Units, MapObjects, SquadUnits, DefendersSquadUnits, AttackerHeroes, DefenderHeroes);

        if (MonoSingleton<App>.instance.AppState == AppState.Replay)
        {
            Dictionary<string, object> unitsDict = new Dictionary<string, object>();
            unitsWorld = unitsDict;
        }
        
        ViewHelper.InitForBattleBeforeViewInitBase(this, mapObjectsWorld, unitsWorld);
        
        yield return null;
        
        Config.InitBuffs(unitsWorld, mapObjectsWorld);
        
        _baseInitializeJob = new Job(InitializeBase(mapObjectsWorld, unitsWorld));
        
        while (_baseInitializeJob.running)
        {
            yield return null;
        }
        
        ViewHelper.InitForBattleAfterViewInitBase(this, mapObjectsWorld, unitsWorld);

        // The static squad war subscription made here is removed by UnsubscribeToEvents in
        // OnDestroy.
        SubscribeToEvents();
    }

    private void SubscribeToEvents()
    {
        SmartFoxManager.onSquadSquadWarBattle += SquadWarBattle;
    }

    private void UnsubscribeToEvents()
    {
        SmartFoxManager.onSquadSquadWarBattle -= SquadWarBattle;
    }

    /// <summary>
    /// While a streamed squad war defence is replayed without its full log, each event for this
    /// defender asks for the next deploy log.
    /// </summary>
    protected override void SquadWarBattle(SmartFoxManager.OnSquadSquadWarBattleData data)
    {
        base.SquadWarBattle(data);
        
        if (!BattleEnded && !ClassSingleton<LibModel>.instance.FullLog && ClassSingleton<LibModel>.instance.StreamingDefenceSW && data.defender_uid == ClassSingleton<LibModel>.instance.StreamingDefenceSWDefenderUID)
        {
            ViewHelper.SendGetNewDeployLogRequest();
        }
    }

    public int AttackerSquadCode;
    public int SquadDeployInterval;

    /// <summary>
    /// Runs against the given world. When the building at key 45200 has value 1, its upgrade value
    /// becomes the squad code and the interval comes from its AttackSpeed. PVE then overrides the
    /// interval with the campaign value.
    /// </summary>
    public void SetAttackerSquadCode(Dictionary<string, object> unitsWorld)
    {
        ClassSingleton<LibModel>.instance.ExecuteOnWorld(unitsWorld, () =>
                {
                    int isAesAttackerCode = ClassSingleton<LibModel>.instance.Get("user", "buildings", 45200.ToString());

                    if (isAesAttackerCode == 1)
                    {
                        AttackerSquadCode = ClassSingleton<LibModel>.instance.Get("user", "upgrades", 45200.ToString());
                        Dictionary<string, object> aesConfig = LibProcessor.GetConfigItemByCode(AttackerSquadCode);
                        if (aesConfig != null)
                        {
                            SquadDeployInterval = (int) DictionaryUtils.GetValueOrDefault(aesConfig, "AttackSpeed", 0);
                        }
                    }

                    return;
                });
        
        if(MonoSingleton<App>.instance.IsPVE())
        {
            SquadDeployInterval = ConfigConstants.campaign_squad_units_deploy_interval;
        }
    }
   
    /// <summary>
    /// Units with no pending action are ignored. Others are recorded if they are attacker heroes
    /// and then draw the healers of their side.
    /// </summary>
    protected override void UnitAttackedHandler(object obj, int val, long time)
    {
        Unit unit = obj as Unit;

        if (unit.NextAction == null)
        {
            return;
        }
        
        AddToAttackedHeroes(unit);

        if (unit.IsDefender())
        {
            SetHealersTarget(_defenderHealers, unit, time);
            return;
        }

        SetHealersTarget(_healers, unit, time);
    }
    
    /// <summary>
    /// Records each attacker hero once. SaveHeroesDamage later reads this list, so heroes that were
    /// hit but survived are included.
    /// </summary>
    private void AddToAttackedHeroes(Unit unit)
    {
        if (unit.AttackerHero && !_destroyedAndRetreatedAttackerHeroes.Contains(unit))
        {
            _destroyedAndRetreatedAttackerHeroes.Add(unit);
        }
    }

    /// <summary>
    /// Destroyed defenders do not draw healers.
    /// </summary>
    protected override void DefenderAttackedHandler(object obj, int dmg, long time)
    {
        Unit unit = obj as Unit;
        if (unit.IsDestroyed)
        {
            return;
        }

        SetHealersTarget(_defenderHealers, unit, time);
    }

    /// <summary>
    /// Healers that are not deployed are skipped.
    /// </summary>
    private void SetHealersTarget(List<UnitTargeted> healers, MapObject target, long time)
    {
        for (int i = 0; i < healers.Count; i++)
        {
            UnitTargeted healer = healers[i];
            if (!healer.IsDeployed)
            {
                continue;
            }

            healer.SetTarget(target, time);
        }
    }

    /// <summary>
    /// Removes the object from the role lists and lets the base class run. It then syncs a defender
    /// hero standing at a destroyed hero place, stops listening for attacks and records full HPMax
    /// as damage. For everything except walls and bombs it also updates resources, results and the
    /// destroyed count.
    /// </summary>
    protected override void MapObjectDestroyedHandler(MapObject obj, long time)
    {
        MonoSingleton<BattleMusicController>.instance.BuildingDestroyed();
        if (obj is BombBattleMapObject)
        {
            _bombs.Remove(obj as BombBattleMapObject);
        }
        else if (obj is AttackerBattleMapObject)
        {
            AttackerBattleMapObject turret = obj as AttackerBattleMapObject;
            turret.ObjectTriggered -= OnBuildingTriggered;
            _airTurrets.Remove(turret);
            _groundTurrets.Remove(turret);
            if (_turretsByClass.ContainsKey(turret.ClassId))
            {
                _turretsByClass[turret.ClassId].Remove(turret);
            }
            if (obj is SentryCannon)
            {
                _sentryCannons.Remove(obj as SentryCannon);
            }
            if (obj is Devastator)
            {
                _devastators.Remove(obj as Devastator);
            }
        }
        base.MapObjectDestroyedHandler(obj, time);
       
        // The defender hero at the hero place's position syncs its model position once; only the
        // first match is used.
        if (obj is HeroplaceBattleMapObject)
        {
            for (int i = 0; i < DefenderHeroes.Count; i++)
            {
                if (DefenderHeroes[i].Position == obj.Position)
                {
                    (DefenderHeroes[i] as Unit).SyncModelPositionWithPositionOnce();
                    break;
                }
            }
        }

		MapObjectType type = obj.GetObjectType();
        obj.Attacked -= OnBuildingAttackedHandler;
        if(!DamageDone.ContainsKey(obj.ObjectId.ToString()))
        {
            DamageDone.Add(obj.ObjectId.ToString(), obj.HPMax);
        }
        else
        {
            DamageDone[obj.ObjectId.ToString()] = obj.HPMax;
        }
        switch (type)
        {
            case MapObjectType.Wall:
                break;
            case MapObjectType.Bomb:
                break;
            default:
                // Resource loss is recorded for every building type here; only command centre and
                // resource buildings are updated with it, and not in defence.
                int[] destroyed_minerals_uranium_gold_ore = _intermediate_battle_results.UpdateResourcesForBuildingForDamage(obj.ObjectId, obj.HP);
                if (!ClassSingleton<LibModel>.instance.CampaignDefence)
                {
                    if (type == MapObjectType.CommandCenter || type == MapObjectType.Resource)
                    {
                        obj.UpdateResLost(destroyed_minerals_uranium_gold_ore);
                    }
                }
                BattleInfoDirty = true;
                // The position is taken before UpdateBattleResults, which may start the crystal
                // job that reads it.
                if(!_crystalChecked)
                {
                    _lastBuildingDestroyedPos = obj.GetFixedPosition();
                }
                UpdateBattleResults();
                DestroyedBuildingsCount++;

                // Uses the value 50 as a damage percent: past half damage, every untriggered
                // sentry cannon is triggered at this time.
                if (TotalDamage > CLOSEST_TO_CC_POINT_SELECT_CHANCE)
                {
                    for (int i = 0; i < _sentryCannons.Count; ++i)
                    {
                        if (_sentryCannons[i].Triggered)
                        {
                            continue;
                        }
                        _sentryCannons[i].SetTriggered(time);
                    }
                }
                break;
        }
    }

    public CallbackMapObject HeroDestroyed;
    public CallbackI LostUnitChanged;

    /// <summary>
    /// Attacker deaths adjust counters and target lists; defender deaths only update the defender
    /// healers and DefendersLost.
    /// </summary>
    protected override void UnitDestroyedHandler(MapObject obj, long time)
    {
        Unit unit = obj as Unit;

        MonoSingleton<BattleMusicController>.instance.UnitDestroyed(unit.Code);
        Unit.CheckSeeresSphereDestroyed(unit);
        base.UnitDestroyedHandler(obj, time);

        if (!unit.IsDefender())
        {
            AddToAttackedHeroes(unit);
            MapObjectType type = obj.GetObjectType();
            // _aliveUnits drops for each attacker death except hero perks, and except perks in a
            // defence campaign.
            if (!unit.IsHeroPerk() && (type != MapObjectType.Perk || !ClassSingleton<LibModel>.instance.CampaignDefence))
            {
                _aliveUnits--;
            }
            if (type != MapObjectType.Perk)
            {
                if (!unit.DeployIgnore)
                {
                    CurrentDeployedUnits--;
                }
                // Lost units exclude perks, heroes and DeployIgnore units.
                if (!unit.AttackerHero && !unit.DeployIgnore)
                {
                    AddToLostUnits(obj);
                }
            }
            _unitsForRetreat.Remove(unit);
            if (obj is Healer)
            {
                _healers.Remove(obj as Healer);
            }
            RemoveFromAllTargetsExceptBombs(obj);
            RemoveFromBombsTargets(obj);

            if (unit.AttackerHero && HeroDestroyed != null)
            {
                HeroDestroyed(unit);
            }
        }
        else
        {            
            if (obj is HealerDefender)
            {
                _defenderHealers.Remove(obj as HealerDefender);
            }
            if (unit.DefenderSquadUnit)
            {
                if (!DefendersLost.ContainsKey(unit.Code))
                {
                    DefendersLost[unit.Code] = 1;
                }
                else
                {
                    DefendersLost[unit.Code] = DefendersLost[unit.Code] + 1;
                }
            }
        }
    }

    private void RemoveFromBombsTargets(MapObject target)
    {
        foreach (BombBattleMapObject bomb in _bombs)
        {
            bomb.Targets.Remove(target);
        }
    }

    /// <summary>
    /// Removes the target from the matching turret list, the defender heroes, all defender squad
    /// units and the squads; bombs are handled separately by RemoveFromBombsTargets.
    /// </summary>
    private void RemoveFromAllTargetsExceptBombs(MapObject target)
    {
        List<AttackerBattleMapObject> turrets = target.IsFlying ? _airTurrets : _groundTurrets;
        foreach (AttackerBattleMapObject turret in turrets)
        {
            turret.RemoveTarget(target);
        }

        foreach (MapObject def in DefenderHeroes)
        {
            UnitTargeted hero = def as UnitTargeted;
            if (hero == null)
            {
                continue;
            }
            hero.Targets.Remove(target);
        }

        foreach (KeyValuePair<int, List<MapObject>> kvp in DefendersSquadUnitsGeneral)
        {
            for (int i = 0; i < kvp.Value.Count; i++)
            {
                UnitTargeted defender = kvp.Value[i] as UnitTargeted;
                if (defender == null)
                {
                    continue;
                }
                defender.Targets.Remove(target);
            }
        }
        for (int i = 0; i < Squads.Count; i++)
        {
            SquadBattleMapObject squad = Squads[i] as SquadBattleMapObject;
            if (squad != null)
            {
                squad.Targets.Remove(target);
            }
        }
    }

    public void AddToLostUnits(MapObject obj)
    {
        int unitCode = obj.Code;
        if (!LostUnits.ContainsKey(unitCode))
        {
            LostUnits.Add(unitCode, 0);
        }
        LostUnits[unitCode] += 1;
        if (LostUnitChanged != null)
        {
            LostUnitChanged(unitCode);
        }
    }

    public bool NewPerkCanBeDeployed { get { return _newPerkCanBeDeployed; } }

    /// <summary>
    /// Handles each perk once. It re-enables defence perk deploys and unsubscribes itself. Focus
    /// perks and defence campaigns leave the counters alone; otherwise a replay raises the deploy
    /// count and a live battle raises the alive count. It then adds the ship effect and refreshes
    /// the cooldown flag.
    /// </summary>
    protected override void PerkDeployedHandler(MapObject obj)
    {
        _newPerkCanBeDeployed = true;

        Perk perk = obj as Perk;

        if (perk == null)
        {
            return;
        }

        perk.PerkDeployed -= PerkDeployedHandler;

        bool perkIsFocus = perk is FocusPerk;
        
        if (!perkIsFocus && MonoSingleton<App>.instance.AppState == AppState.Replay && !ClassSingleton<LibModel>.instance.CampaignDefence)
        {
            _deployedUnitsCounter++;
        }
        else if (!perkIsFocus && MonoSingleton<App>.instance.AppState == AppState.Battle && !ClassSingleton<LibModel>.instance.CampaignDefence)
        {
            _aliveUnits++;
        }
        
        InstantiateShipEffect(perk);
        OnPerkCooldownChanged();
    }

    public void UpdateHeroesDamage()
    {
        SaveHeroesDamage(_destroyedAndRetreatedAttackerHeroes, AttackerHeroesDamage, false);
        SaveHeroesDamage(_destroyedDefenderHeroes, DefenderHeroesDamage, true);
    }
    
    /// <summary>
    /// Rebuilds the table from scratch. Undamaged heroes are skipped, and with onlyFullHPLost
    /// (defenders) only heroes at 0 HP count. A hero with HPMax 800 at 300 HP records 500. Crius
    /// heroes are keyed by their hero place's HeroId, all others by ObjectId.
    /// </summary>
    private void SaveHeroesDamage(List<MapObject> heroes, Dictionary<int, int> heroesDamage, bool onlyFullHPLost)
    {
        heroesDamage.Clear();
        for (int i = 0; i < heroes.Count; i++)
        {
            MapObject hero = heroes[i];
            int damageToHero = hero.HPMax - hero.HP;
            if (damageToHero <= 0)
            {
                continue;
            }
            if (onlyFullHPLost && hero.HP > 0)
            {
                continue;
            }
            if (hero.IsCrius())
            {
                CriusHeroplaceBattleMapObject criusHeroplace = hero as CriusHeroplaceBattleMapObject;

                if (criusHeroplace == null)
                {
                    continue;
                }

                heroesDamage[criusHeroplace.HeroId] = damageToHero;
            }
            else
            {
                heroesDamage[hero.ObjectId] = damageToHero;
            }
        }
    }

    #region FOCUS PERK

    /// <summary>
    /// The perk is created from the class's code before any check. It fails when the result is not
    /// a FocusPerk, when it is on cooldown, or when there is no valid object at the clamped point.
    /// On success the perk waits to deploy, and this deploy begins the battle if it has not begun.
    /// </summary>
    internal DeployFocusPerkResult DeployFocusPerk(Vector3 hit, int focusPerkClass)
    {
        int perkCode = ClassSingleton<LibModel>.instance.GetUnitCodeByClass(focusPerkClass);
        MapObject perk = AddUnit(perkCode);
        FocusPerk focusPerk = perk as FocusPerk;
        if (focusPerk == null)
        {
            return DeployFocusPerkResult.Fail;
        }
        bool available = Perk.PerkIsAvailable(perkCode, MonoSingleton<SyncQueue>.instance.serverTime);
        if (!available)
        {
            return DeployFocusPerkResult.CooldownIsActive;
        }
        
        Int2 pos = Int2.CreateFromFloat(hit.x, hit.z);

        SetPositionWithinBuildableBorders(ref pos);
        
        AI.GetInstance().SetTargetForOneUnit(focusPerk);

        bool targetSetSuccessfully = SetFocusTarget(focusPerk, pos);

        if (!targetSetSuccessfully)
        {
            return DeployFocusPerkResult.NoObjectsAtPosition;
        }

        long time = MonoSingleton<SyncQueue>.instance.serverTime;
        focusPerk.SetState(new DeployWaitingState(focusPerk, time, pos));

        focusPerk.PerkDeployed += PerkDeployedHandler;

        if (!BattleBegan)
        {
            BeginBattle();
        }
        return DeployFocusPerkResult.Success;
    }

    /// <summary>
    /// Uses the active tool's lookup when a tool exists, otherwise the view's own; empty, ignored
    /// and wall targets are refused.
    /// </summary>
    internal bool SetFocusTarget(FocusPerk focusPerk, Int2 pos)
    {
        MapObject target = null;
        if (ActiveTool != null)
        {
            target = ActiveTool.FindObjectForPosition(pos);
        }
        else
        {
            target = FindObjectForPosition(pos);
        }
        if (target == null || target.IgnoredInBattle() || target.GetObjectType() == MapObjectType.Wall)
        {
            return false;
        }
        focusPerk.SetTarget(target);
        return true;
    }

    #endregion

    #region HERO CONTROL BY CLASS

    /// <summary>
    /// The checks run in order, each with its own result. They are: a valid target at the clamped
    /// point; a deployed hero of the class with no queued actions; controls left; a new target; and
    /// the cooldown id built from the control perk and the hero code.
    /// </summary>
    internal DeployHeroControlResult DeployHeroControlByClass(Vector3 hit, int heroClass)
    {
        Int2 pos = Int2.CreateFromFloat(hit.x, hit.z);

        SetPositionWithinBuildableBorders(ref pos);

        MapObject target = null;
        if (ActiveTool != null)
        {
            target = ActiveTool.FindObjectForPosition(pos);
        }
        else
        {
            target = FindObjectForPosition(pos);
        }
        if (target == null || target.IgnoredInBattle() || target.GetObjectType() == MapObjectType.Wall)
        {
            return DeployHeroControlResult.NoObjectsAtPosition;
        }

        Hero hero = AttackerHeroes.Find(h => h.ClassId == heroClass) as Hero;

        if (hero == null || hero.HasQueuedExternalActions() || !hero.IsDeployed)
        {
            return DeployHeroControlResult.HeroIsBusy;
        }
        if (!hero.CanPerformUserControl())
        {
            return DeployHeroControlResult.NoMoreControls;
        }
        if (hero.ControlTarget == target)
        {
            return DeployHeroControlResult.HeroAlreadyAttackingThisTarget;
        }

        int heroPerkCode = (int) DictionaryUtils.GetValueOrDefault(hero.Properties, "control_perk_code", 0);
        
        int perkCooldownId = ControlPerk.GetHeroControlPerkCooldownId(heroPerkCode, hero.Code);
        bool available = Perk.PerkIsAvailable(perkCooldownId, MonoSingleton<SyncQueue>.instance.serverTime);
        if (!available)
        {
            return DeployHeroControlResult.Fail;
        }

        DeployHeroControlByIds(target.ObjectId, hero.ObjectId, heroPerkCode, MonoSingleton<SyncQueue>.instance.serverTime);
        
        return DeployHeroControlResult.Success;
    }

    /// <summary>
    /// Adds the control perk with the hero-perk flag, links it to the hero and the target, and
    /// queues it at time with an empty position.
    /// </summary>
    internal void DeployHeroControlByIds(int targetId, int heroId, int perkCode, long time)
    {
        ControlPerk heroControlPerk = AddUnit(perkCode, false, true, default(Int2)) as ControlPerk;
        if (heroControlPerk == null)
        {
            return;
        }

        SetHeroControlPerkTarget(heroControlPerk, targetId, heroId);

        heroControlPerk.SetState(new DeployWaitingState(heroControlPerk, time, new Int2()));
    }

    /// <summary>
    /// A control use is counted only when both hero and target are found; otherwise an error is
    /// logged and the perk gets no target.
    /// </summary>
    internal void SetHeroControlPerkTarget(ControlPerk heroControlPerk, int targetId, int heroId)
    {
        if (heroControlPerk == null)
        {
            return;
        }

        Hero internalHero = AttackerHeroes.Find(h => h.ObjectId == heroId) as Hero;
        
        MapObject target = DictionaryUtils.GetValueOrDefault(MapObjectsGeneral, targetId, null);

        if (internalHero == null || target == null)
        {
            zalleZo.Error(this, string.Format("Hero and/or target were not found. Hero id {0}, Target id {1}", heroId, targetId));
            return;
        }
        
        internalHero.IncrementControlUsed();
        heroControlPerk.SetHeroAndTarget(target, internalHero);
    }

    #endregion

    #region DEVASTATORS

    /// <summary>
    /// Activates each devastator that is not destroyed and not yet active once deployed housing
    /// space reaches its threshold. With a threshold of 50 and units of 20, 20 and 15, the third
    /// deploy (55) activates it.
    /// </summary>
    private void CheckDevastators(long time)
    {
        for (int i = 0; i < _devastators.Count; i++)
        {
            if (_devastators[i].IsDestroyed || _devastators[i].Activated)
            {
                continue;
            }
            if (_deployedHousingSpace < _devastators[i].ActivateHousingSpace)
            {
                continue;
            }
            _devastators[i].ActivateTower(time);
        }
    }

    #endregion

    private int _deployedHousingSpace;

    /// <summary>
    /// Adds the unit's housing space to the running total and rechecks devastators at the unit's
    /// action time.
    /// </summary>
    protected override void UnitDeployedNotIgnore(MapObject obj)
    {
        base.UnitDeployedNotIgnore(obj);
        _deployedHousingSpace += (int)DictionaryUtils.GetValueOrDefault(obj.Properties, "HousingSpace", 0);
        CheckDevastators(obj.LastActionAt);
    }

    public void AddDeployedUnit(int unitCode)
    {
        if (!DeployedUnits.ContainsKey(unitCode))
        {
            DeployedUnits.Add(unitCode, 0);
        }
        DeployedUnits[unitCode] += 1;
    }

    private bool _needDeploySquad = false;

    /// <summary>
    /// An unwalkable pos falls back to defaultPos. For attacker units the start, total, alive and
    /// deploy counts all rise together, keeping EndBattleCheck's comparison balanced. deployIgnore
    /// defaults to true, so the deaths of such units leave CurrentDeployedUnits and LostUnits
    /// unchanged.
    /// </summary>
    public Unit AddUnitToBattle(int unitCode, long deployTime, Int2 pos, Int2 defaultPos, bool summonedUnit, bool defenderUnit, bool squadArmy = false, bool setState = true, bool heroPerk = false, bool deployIgnore = true, Vector3? vectorDeployPosition = null)
    {
        Int2 dPos = pos;

        if (!IsPositionWalkable(pos))
        {
            dPos = defaultPos;
        }

        MapObject obj = AddUnit(unitCode, false, heroPerk, new Int2(), setState, squadArmy, defenderUnit, null, false);
        AI.GetInstance().SetTargetForOneUnit(obj);
        if (!defenderUnit)
        {
            if (!UnitsAtStart.ContainsKey(unitCode))
            {
                UnitsAtStart[unitCode] = 0;
            }
            UnitsAtStart[unitCode] += 1;
            _totalAvailableUnitsAtStart++;
            _aliveUnits++;
            _deployedUnitsCounter++;
        }
        
        AddUnitAndSetup(obj);
        Unit unit = obj as Unit;
        unit.DeployIgnore = deployIgnore;
        unit.SummonedUnit = summonedUnit;
        if (vectorDeployPosition != null)
        {
            unit.VectorDeployPosition = vectorDeployPosition;
        }
        if (setState)
        {
            obj.SetState(new DeployWaitingState(obj, deployTime, dPos));
        }
        return unit;
    }
    
    /// <summary>
    /// Runs each frame and plays once, after server time passes start + At. The effect lasts at
    /// least 4 seconds: a 2500 ms period becomes 4, and 6000 ms stays 6. A missing badge falls back
    /// to the default badge.
    /// </summary>
    private void PerformDeploySquad()
    {
        if (!BattleBegan || !_needDeploySquad || MonoSingleton<SyncQueue>.instance.serverTime <= (_battleStartedTime + _squadDeployData.At))
        {
            return;
        }
        _needDeploySquad = false;

        BattleLogBuilder.Instance().AddEntrySquadDeploy(AttackerSquadCode, -1, _battleStartedTime + _squadDeployData.At, UnitLogAction.Sq, _squadDeployData.Position, _squadDeployData.Badge, _squadDeployData.Period);

        float period = _squadDeployData.Period / 1000f;
        float EFFECT_DURATION = 4f;
        if (period < EFFECT_DURATION)
        {
            period = EFFECT_DURATION;
        }

        string prefabName = string.Format("{0}{1}", 45200, ".deploy");
        
        GameObject go = ObjectsPool.instance.request_effect_instantiation(prefabName, "1", _squadDeployData.Position.ToVector3_XZ(), Quaternion.identity, -1, null, 45200 + ".placed", period);
        
        if (go)
        {
            PerkTapUsageAnimation script = go.GetComponentInChildren<PerkTapUsageAnimation>();
            
            UIBadgeWidget b = Instantiate(badgePrefab);
            Canvas canvas = b.gameObject.AddComponent<Canvas>();
            b.InitRectTransform();
            
            canvas.worldCamera = MonoSingleton<GameCamera>.instance.BubblesCamera;

            if (_squadDeployData.Badge == null)
            {
                _squadDeployData.Badge = global::SyncData.Badge.GetDefaultBage();
            }
            b.InitWithBadge(_squadDeployData.Badge);
            
            b.SetScale(ConfigConstants.badge_dbl_deploy_perk_scale, ConfigConstants.badge_single_deploy_perk_scale);
            script.SetupBadgeWidget(b, period);
        }
    }

    /// <summary>
    /// Arms PerformDeploySquad; at is relative to battle start.
    /// </summary>
    public void InstantiateSquadDeployEffect(long at, SyncData.Badge badge, int period, Int2 position)
    {
        _needDeploySquad = true;
        _squadDeployData.Badge = badge;
        _squadDeployData.At = at;
        _squadDeployData.Badge = badge;
        _squadDeployData.Period = period;
        _squadDeployData.Position = position;
    }

    public UIBadgeWidget badgePrefab;

    /// <summary>
    /// Allows a deploy only while fewer units of this code have been deployed than were available.
    /// The position is corrected in place and kept even when the deploy is refused. Units at an
    /// unavailable point are refused, perks are not. Perks count toward _deployedUnitsCounter but
    /// not toward CurrentDeployedUnits.
    /// </summary>
    public bool SquadDeploy(MapObject unit)
    {
        if (!DeployedUnits.ContainsKey(unit.Code))
        {
            DeployedUnits.Add(unit.Code, 0);
        }
        if (UnitsAtStart[unit.Code] > DeployedUnits[unit.Code])
        {
            if (unit != null)
            {
                Int2 pos = unit.Position;

                bool isDeployed = CheckPositionDeployAvailability(ref pos, BattleBegan);
                
                unit.SetPosition(pos);

                if (unit.GetObjectType() == MapObjectType.Unit && !isDeployed)
                {
                   return false;
                }
                DeployedUnits[unit.Code] += 1;

                if (unit.GetObjectType() != MapObjectType.Perk)
                {
                    CurrentDeployedUnits++;
                }
                _deployedUnitsCounter++;

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This deploys an attacker of the class at the position: the next unit of that class not yet
    /// deployed (a hero with objectId -1 is any hero of the class). A hero already on the field
    /// casts its perk instead, once. The first deploy begins the battle.
    /// </summary>
    public bool DeployUnit(int unitClass, Int2 position, bool deployIgnore, int objectId)
    {
        long time = MonoSingleton<SyncQueue>.instance.serverTime;
        // objectId -1 matches any hero of the class.
        Unit unit = AttackerHeroes.Find(h => h.ClassId == unitClass && (objectId == -1 || h.ObjectId == objectId)) as Unit;
        if (unit != null && unit.IsDeployed)
        {
            Hero hero = unit as Hero;
            if (hero == null || hero.IsDestroyed || hero.UsedPerk() || hero.HasQueuedExternalActions())
            {
                return false;
            }
            // The perk is marked as used before casting is queued, so a second call returns false.
            hero.HeroPerkUsed = true;
            hero.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, new CallbackL(hero.StartCasting)));
            return true;
        }
        if (unit == null)
        {
            int unitCode = ClassSingleton<LibModel>.instance.GetUnitCodeByClass(unitClass);
            List<MapObject> candidates = DictionaryUtils.GetValueOrDefault(Units, unitCode, null);
            // Takes the first unit of the class's code that is not yet scheduled; setting
            // DeployScheduled below keeps it from being picked twice.
            unit = candidates == null ? null : candidates.Find(u => u is Unit && !(u as Unit).DeployScheduled) as Unit;
        }
        if (unit == null)
        {
            return false;
        }
        unit.Position = position;
        unit.DeployIgnore = deployIgnore;
        if (!SquadDeploy(unit))
        {
            return false;
        }
        unit.DeployScheduled = true;
        AI.GetInstance().SetTargetForOneUnit(unit);
        if (unit is Perk)
        {
            (unit as Perk).PerkDeployed += PerkDeployedHandler;
        }
        unit.SetState(new DeployWaitingState(unit, time, unit.Position));
        if (!BattleBegan)
        {
            BeginBattle();
        }
        return true;
    }

    /// <summary>
    /// Skips codes with no deploys and top-level hero perks. Heroes are inserted at the front in
    /// the order met, other units appended: deploys of unit A, hero H1, unit B and hero H2 give H1,
    /// H2, A, B.
    /// </summary>
    public List<DeployedUnits> GetLostUnitsInfo()
    {
        List<DeployedUnits> result = new List<DeployedUnits>();
        int heroCounter = 0;
        foreach (KeyValuePair<int, int> pair in DeployedUnits)
        {
            if (pair.Value == 0)
            {
                continue;
            }

            Dictionary<string, object> config = null;
            
            string strViewCode = pair.Key.ToString();
            bool isTopLevelPerk = MonoSingleton<Config>.instance.classToCode.ContainsKey("hero_perks") && MonoSingleton<Config>.instance.classToCode["hero_perks"].Contains(strViewCode);
            if (isTopLevelPerk)
            {
                continue;
            }
            bool hero = LibProcessor.IsHeroByCode(strViewCode);
            config = LibProcessor.GetConfigAllUnitsByCode(pair.Key);
            int level = (int) DictionaryUtils.GetValueOrDefault(config, "level", 0);
            int classId = (int) DictionaryUtils.GetValueOrDefault(config, "class_id", 0);
            int deployed = pair.Value;
            int lost = DictionaryUtils.GetValueOrDefault(LostUnits, pair.Key, 0);
            if (!hero)
            {
                result.Add(new DeployedUnits(classId, deployed, lost, level));
            }
            else
            {
                result.Insert(heroCounter, new DeployedUnits(classId, deployed, lost, level, true, false, true));
                ++heroCounter;
            }
        }
        return result;
    }
    #region TESTONLY

    private bool CheckOnlineUnitsLimit(MapObject unit)
    {
        return true;
    }
    #endregion

    #region RETREAT

    /// <summary>
    /// Decides each frame whether the battle is over. Streamed defence replays without the full log
    /// never end here, and a timeout ends the battle except in a replay without its full log.
    /// Otherwise the flag starts true and CheckUnits clears it while any unit list still has
    /// members. The nested check can set it again once every unit is deployed (or the defence waves
    /// are done) and nothing is being destroyed. The flag then stays true only with no attack perks
    /// left and all heroes dead; failing that, all buildings destroyed ends the battle.
    /// </summary>
    private void EndBattleCheck()
    {
        if (_battleEnded)
        {
            return;
        }
        
        if (MonoSingleton<App>.instance.AppState == AppState.Replay && !ClassSingleton<LibModel>.instance.FullLog && ClassSingleton<LibModel>.instance.IsStreamingDefence())
        {
            return;
        }
        
        _battleEnded = (TimeLeft <= 0) && (MonoSingleton<App>.instance.AppState != AppState.Replay || ClassSingleton<LibModel>.instance.FullLog);

        if (_battleEnded)
        {
            return;
        }

        _battleEnded = true;

        bool units_end = CheckUnits(UnitsGeneral);
        bool squad_units_end = CheckUnits(SquadUnitsGeneral);
        bool heroes_end = CheckHeroes(AttackerHeroes);

        if (units_end && squad_units_end)
        {
            if (_deployedUnitsCounter == _totalAvailableUnitsAtStart || CampaignDefenceCheck())
            {
                if (_destroyingObjects.Count == 0)
                {
                    _battleEnded = true;
                }
            }
        }

        _battleEnded = _battleEnded && !HasAttackPerks() ? heroes_end : false;

        if (_battleEnded)
        {
            return;
        }

        _battleEnded = AllBuildingsDestroyed();
        
        if (_battleEnded)
        {
            return;
        }
    }

    /// <summary>
    /// A base with no counted buildings counts as fully destroyed.
    /// </summary>
    public bool AllBuildingsDestroyed()
    {
        return TotalBuildingsCount == 0 || DestroyedBuildingsCount == TotalBuildingsCount;
    }

    /// <summary>
    /// PVE defence only: true once more time has passed since battle start than the offset of the
    /// last scripted deploy.
    /// </summary>
    private bool CampaignDefenceCheck()
    {
        if (PVP || !ClassSingleton<LibModel>.instance.CampaignDefence)
        {
            return false;
        }

        return MonoSingleton<SyncQueue>.instance.serverTime - BattleStartedTime > _lastCampaignDefenceDeployAtOffset;
    }

    /// <summary>
    /// True for an empty list.
    /// </summary>
    private bool CheckHeroes(List<MapObject> heroes)
    {
        for (int i = 0; i < heroes.Count; ++i)
        {
            if (!heroes[i].IsDestroyed)
            {
                return false;
            }
        }
        return true;
    }

    private int? _lastEnergyCheck = null;
    private bool _hasPerks;
    
    /// <summary>
    /// Always false in defence or replay. Otherwise the answer is cached per energy value. With no
    /// attack perk config it is true; otherwise it is true when an attack perk class is in
    /// AvailablePerks and PerksDeployHelper still allows deploying it.
    /// </summary>
    private bool HasAttackPerks()
    {
        if (ClassSingleton<LibModel>.instance.CampaignDefence || MonoSingleton<App>.instance.AppState == AppState.Replay)
        {
            return false;
        }
        if (_lastEnergyCheck != null && _lastEnergyCheck.Value == MonoSingleton<UserInfo>.instance.energy)
        {
            return _hasPerks;
        }
        _lastEnergyCheck = MonoSingleton<UserInfo>.instance.energy;
        _hasPerks = false;
        if (ConfigConstants.attack_perks_classes == null)
        {
            _hasPerks = true;
            return _hasPerks;
        }
        for (int i = 0; i < ConfigConstants.attack_perks_classes.Length; ++i)
        {
            if (!AvailablePerks.Contains(ConfigConstants.attack_perks_classes[i]))
            {
                continue;
            }

            if (PerksDeployHelper.get_available_for_deploy(int.Parse(ConfigConstants.attack_perks_classes[i])) > 0)
            {
                _hasPerks = true;
                break;
            }
        }
        return _hasPerks;
    }

    /// <summary>
    /// Looks at the first non-empty list in enumeration order, stops there and clears _battleEnded;
    /// area-healing perk lists are passed over. A healer list returns true only when its size
    /// equals _aliveUnits, meaning only healers are left; any other list returns false. With no
    /// non-empty list the result is true.
    /// </summary>
    private bool CheckUnits(Dictionary<int, List<MapObject>> units)
    {
        bool res = true;
        foreach (int unitCode in units.Keys)
        {
            if (units[unitCode].Count > 0)
            {
                if (units[unitCode][0] is AreaHealingPerk)
                {
                    continue;
                }
                res = (units[unitCode][0] is Healer) ? (_aliveUnits == units[unitCode].Count) : false;

                _battleEnded = false;
                break;
            }
        }

        return res;
    }

    private bool _endBattleImmediatelyCalled = false;

    public bool EndBattleImmediatelyCalled
    {
        get
        {
            return _endBattleImmediatelyCalled;
        }
    }

    /// <summary>
    /// In replay the battle ends on the next Update; in a live battle Update is asked to run
    /// DoRetreat.
    /// </summary>
    public void EndBattleImmediately()
    {
        _endBattleImmediatelyCalled = true;
        if (MonoSingleton<App>.instance.AppState == AppState.Replay)
        {
            _endBattle = true;
            return;
        }

        _needCallRetreat = true;
    }

    private long _retreatAt = 0;

    public long RetreatAt { get { return _retreatAt; } }

    /// <summary>
    /// Blocks the deploy or replay tool's GUI and writes the end log entry. With a retreat time set
    /// and retreat allowed, or a retreat already recorded, deployed units are gathered and pending
    /// deploys cancelled. If no units remain, a replay was cut short or a victory scene will play,
    /// the battle ends at once. Otherwise units leave in turn, highest HP first and ties by
    /// UnitIndex, while the cameras fly away over the retreat time plus the results delay.
    /// </summary>
    public void DoRetreat()
    {
        _retreatingCalled = true;

        if (ActiveTool is DeployTool)
        {
            (ActiveTool as DeployTool).BlockGUI();
        }
        if (ActiveTool is ReplayTool)
        {
            (ActiveTool as ReplayTool).BlockGUI();
        }

        long retreatAt = LogEndBattle();

        long timeForRetreat = ConfigConstants.retreat_time;
        if (timeForRetreat > 0 && (!_noRetreat || _retreatWas))
        {
            FillListOfDeployedUnits(UnitsGeneral, _unitsForRetreat);
            FillListOfDeployedUnits(SquadUnitsGeneral, _unitsForRetreat);
            FillListOfDeployedUnitsLIST(AttackerHeroes, _unitsForRetreat);

            StatsBeforeDoRetreat(_unitsForRetreat);
            
            if (_unitsForRetreat.Count == 0 || ReplayAndImmediateEndBattle() || HasVictoryScene())
            {
                CameraControlsWithSceneCheck();
                _endBattle = true;
                return;
            }

            _retreatAt = retreatAt;
            _unitsForRetreat.Sort((l, r) => l.HP == r.HP ? l.UnitIndex.CompareTo(r.UnitIndex) : r.HP.CompareTo(l.HP));
            // Total retreat time is capped at the unit count times the per-unit maximum.
            // retreat_time 3000, max interval 500 and 4 units give 2000, so units leave 500, 1000,
            // 1500 and 2000 ms after retreatAt, which is also when the battle ends.
            timeForRetreat = Math.Min(timeForRetreat, _unitsForRetreat.Count * ConfigConstants.max_retreat_interval);
            _endBattleTime = retreatAt + timeForRetreat;
            long retreatInterval = timeForRetreat / _unitsForRetreat.Count;
            for (int i = 0; i < _unitsForRetreat.Count; ++i)
            {
                _unitsForRetreat[i].SetState(new ReadyToRetreatState(_unitsForRetreat[i], retreatAt + retreatInterval * (i + 1)));
            }

            ViewHelper.Retreat(this);
        }
        else
        {
            _endBattle = true;
        }
        CamerasControl(timeForRetreat + DelayBeforeFormWithResultsAppeared);
    }

    /// <summary>
    /// TestScene wins outright. Otherwise a cutscene needs a begun PVE battle that is not a
    /// recapture, a configured scene name, and Victory, which is inverted for a defence.
    /// </summary>
    public bool HasVictoryScene()
    {
        if (!string.IsNullOrEmpty(TestScene))
        {
            _victorySceneName = TestScene;
            return true;    
        }
        
        if (!BattleBegan || !MonoSingleton<App>.isInstantinated || !MonoSingleton<App>.instance.IsPVE() || IsRecapturing())
        {
            return false;
        }

        var victory = !ClassSingleton<LibModel>.instance.CampaignDefence ? Victory : !Victory;
        
        return !string.IsNullOrEmpty(_victorySceneName) && victory;
    }

    /// <summary>
    /// The end entry uses the later of the last AI action and the battle start, so it never comes
    /// before the start.
    /// </summary>
    private long LogEndBattle()
    {
        long at = Math.Max(AI.LastPerformedActionTime, _battleStartedTime);
        BattleLogBuilder.Instance().AddBattleEntry(at, BattleLogAction.E);
        return at;
    }

    /// <summary>
    /// Statistics are sent only in Battle state; housing is summed from HousingSpace, counting 0
    /// when the key is missing.
    /// </summary>
    private void StatsAfterDoRetreat(List<Unit> units)
    {
        if (MonoSingleton<App>.instance.AppState != AppState.Battle)
        {
            return;
        }
        MonoSingleton<StatUtils>.instance.sendUnitsAfterDoRetreat(units.Count);
        int housingTotal = 0;
        for (int i = 0; i < units.Count; ++i)
        {
            housingTotal += (int)DictionaryUtils.GetValueOrDefault(units[i].Properties, "HousingSpace", 0);
        }
        MonoSingleton<StatUtils>.instance.sendHousingAfterDoRetreat(housingTotal);
    }

    private void StatsBeforeDoRetreat(List<Unit> units)
    {
        if (MonoSingleton<App>.instance.AppState != AppState.Battle)
        {
            return;
        }
        MonoSingleton<StatUtils>.instance.sendUnitsBeforeDoRetreat(units.Count);
        int housingTotal = 0;
        for (int i = 0; i < units.Count; ++i)
        {
            housingTotal += (int)DictionaryUtils.GetValueOrDefault(units[i].Properties, "HousingSpace", 0);
        }
        MonoSingleton<StatUtils>.instance.sendHousingBeforeDoRetreat(housingTotal);
    }

    private void FillListOfDeployedUnits(Dictionary<int, List<MapObject>> units, List<Unit> list)
    {
        foreach (int unitKey in units.Keys)
        {
            FillListOfDeployedUnitsLIST(units[unitKey], list);
        }
    }

    /// <summary>
    /// Only real units count. Deployed units are collected, and those still waiting to deploy go
    /// back to WaitingState, so nothing lands after the retreat starts.
    /// </summary>
    private void FillListOfDeployedUnitsLIST(List<MapObject> units, List<Unit> list)
    {
        for (int i = 0; i < units.Count; i++)
        {
            Unit u = units[i] as Unit;
            if (u == null || u.GetObjectType() != MapObjectType.Unit)
            {
                continue;
            }
            if (u.IsDeployed)
            {
                list.Add(u);
            }
            else
            {
                if (u.ObjState is SquadDeployWaitingState || u.ObjState is DeployWaitingState)
                {
                    u.SetState(new WaitingState(u));
                }
            }
        }
    }

    /// <summary>
    /// Absolute server ms at which the battle ends. It is start + TimeForBattle in PVP and
    /// long.MaxValue otherwise; DoRetreat moves it, and UpdateEndBattleTime sets it for replays.
    /// </summary>
    private long _endBattleTime;
    private bool _endBattle;
    private bool _endBattleCalled;
    private bool _realStartCalled;
    
    public long EndBattleTime { get { return _endBattleTime; } }
    
    #endregion

    /// <summary>
    /// Runs once, guarded by _endBattleCalled. The cameras fly away here only when no retreat
    /// already started them; game speed then resets and the battle finishes.
    /// </summary>
    private void EndBattle()
    {
        _endBattleCalled = true;
        _battleEnded = true;
        if (!_retreatingCalled)
        {
            CameraControlsWithSceneCheck();
        }
        MonoSingleton<App>.instance.Speed = 1;
        OnBattleFinished();
    }

    /// <summary>
    /// With a victory cutscene the results appear with no delay and the cameras stay; otherwise
    /// they fly away over the delay.
    /// </summary>
    private void CameraControlsWithSceneCheck()
    {
        if (HasVictoryScene())
        {
            DelayBeforeFormWithResultsAppeared = 0;
        }
        else
        {
            CamerasControl(DelayBeforeFormWithResultsAppeared);
        }
    }

    /// <summary>
    /// Converts ms to seconds: 4500 becomes 4.5.
    /// </summary>
    private void CamerasControl(long awayTime)
    {
        ViewHelper.StopCameraJobs();
        ViewHelper.FlyAway(awayTime / 1000.0f);
    }

    /// <summary>
    /// The replay end is the start plus the replay length known so far; streamed updates move it as
    /// the log grows.
    /// </summary>
    public void UpdateEndBattleTime()
    {
        _endBattleTime = _battleStartedTime + ClassSingleton<LibModel>.instance.ReplayLength;
    }

    #region STREAMING DEFENCE

    public bool Retreating()
    {
        return BattleBegan && !BattleEnded && _retreatingCalled;
    }

    internal void SaveReplayLength()
    {
        _lastReplayLength = ClassSingleton<LibModel>.instance.ReplayLength;
    }

    int _lastReplayLength = 0;
    public Callback StreamingReplayPaused = null;
    public Callback StreamingReplayUnpaused = null;

    private void OnStreamingReplayPaused()
    {
        if (StreamingReplayPaused != null)
        {
            StreamingReplayPaused();
        }
    }

    private void OnStreamingReplayUnpaused()
    {
        if (StreamingReplayUnpaused != null)
        {
            StreamingReplayUnpaused();
        }
    }

    float _lastStreamingPauseAt = 0f;

    /// <summary>
    /// Returns true to make Update stop for this frame. In a begun replay of a streamed defence,
    /// running out of time without the full log pauses the replay to wait. While waiting, a changed
    /// length or the full log resumes the replay and processes the new data. Otherwise, once the
    /// wait plus the known replay length passes the configured interval in seconds, the replay tool
    /// returns home. Each call that does not stop Update raises the unpaused callback.
    /// </summary>
    private bool CheckStreamingDefence()
    {
        if(BattleBegan && MonoSingleton<App>.instance.AppState == AppState.Replay)
        {
            if (_waitingForNextDeployLog || ClassSingleton<LibModel>.instance.IsStreamingDefence())
            {
                if (_waitingForNextDeployLog)
                {
                    if(_lastReplayLength != ClassSingleton<LibModel>.instance.ReplayLength || ClassSingleton<LibModel>.instance.FullLog)
                    {
                        _waitingForNextDeployLog = false;
                        ResumeReplay();
                        OnStreamingReplayUnpaused();
                        ProcessNewReplayData();
                    }
                    else
                    {
                        // A 60000 ms replay adds 60 seconds, so with a 90-second interval the tool
                        // returns home 30 seconds after pausing.
                        int replayLengthInSec = _lastReplayLength / 1000;

                        if ( _lastStreamingPauseAt > 0 && (Time.realtimeSinceStartup - _lastStreamingPauseAt + replayLengthInSec) > ConfigConstants.streaming_pause_wait_interval)
                        {
                            ReplayTool replayTool = ActiveTool as ReplayTool;
                            if (replayTool != null)
                            {
                                replayTool.ReturnHome();
                            }
                        }

                        return true;
                    }
                }
                else
                {
                    if (!ClassSingleton<LibModel>.instance.FullLog && TimeLeft <= 0)
                    {
                        _waitingForNextDeployLog = true;
                        OnStreamingReplayPaused();
                        PauseReplay();
                        _lastStreamingPauseAt = Time.realtimeSinceStartup;
                        return true;
                    }
                }

                if (_lastReplayLength != ClassSingleton<LibModel>.instance.ReplayLength)
                {
                    ProcessNewReplayData();
                }
            }
        }
        OnStreamingReplayUnpaused();
        return false;
    }

    /// <summary>
    /// Stores the new length, moves the end time, lets the helper apply the new deploys, and
    /// refreshes the replay tool's return-home state.
    /// </summary>
    private void ProcessNewReplayData()
    {
        SaveReplayLength();

        UpdateEndBattleTime();

        ViewHelper.ProcessDeployLog(this);

        ReplayTool replay = ActiveTool as ReplayTool;
        if (replay != null)
        {
            replay.CheckTimeAndReturnHomeButton();
        }
        zalleZo.Info(this, "REPLAY LENGTH CHANGED");
    }

    #endregion

    private bool _noRetreat;
    private bool _retreatWas;
    private bool _retreatingCalled;
    private bool _needCallRetreat;

    /// <summary>
    /// Once true it stays true, except that a streaming defence clears it when checkStreaming is
    /// set.
    /// </summary>
    public void NoRetreat(bool shouldNotRetreat, bool checkStreaming)
    {
        _noRetreat = _noRetreat ? true : shouldNotRetreat;
        if (checkStreaming && ClassSingleton<LibModel>.instance.IsStreamingDefence())
        {
            _noRetreat = false;
        }
    }

    /// <summary>
    /// When retreatWas is set, DoRetreat retreats even if _noRetreat is set.
    /// </summary>
    public void RetreatWas(bool retreatWas, long retreatAt)
    {
        _retreatWas = retreatWas;
        _retreatAt = retreatAt;
    }

    private bool _waitingForNextDeployLog = false;
    private bool _battleBeganThisFrame = false;
    private bool _dontBeginBattle;

    /// <summary>
    /// Per-frame battle loop. It returns early when the view is not initialised or the app is
    /// quitting, for a system-paused replay, for a streaming pause, and after a pause before the
    /// battle began. The first real frame only records the scene load time, which starts the
    /// countdown.
    /// </summary>
    private void Update()
    {
        if (!Initialized || MonoSingleton<App>.instance.isQuit)
        {
            return;
        }

        // A system-paused replay still sends actions each frame but does nothing else.
        if (_replayPaused && !_waitingForNextDeployLog)
        {
            SendActions(true);
            return;
        }

        if (CheckStreamingDefence())
        {
            return;
        }
        if (_waitingForNextDeployLog)
        {
            return;
        }
        if (_dontBeginBattle)
        {
            return;
        }
        if (!BattleEnded)
        {
            // Server time advances only until the battle ends.
            IncrementServerTime();
        }
        if (!_realStartCalled)
        {
            if (!InReplayTutorial())
            {
                ResetMeshTimer();
            }
            _sceneLoadedTime = MonoSingleton<SyncQueue>.instance.serverTime;
            _realStartCalled = true;
            return;
        }

        _battleBeganThisFrame = false;
        if (ActiveTool is DeployTool)
        {
            (ActiveTool as DeployTool).PerformDeploy();
        }

        PerformDeploySquad();

        // Before the battle the AI runs up to the current server time; once the battle has begun
        // it is given the end time.
        AIRun(!BattleBegan ? MonoSingleton<SyncQueue>.instance.serverTime : _endBattleTime);
        RenderModels();

        ShowMeshOfUnavailableCells();

        // On a PVP timeout the server clock is pinned to the end time and a retreat is requested;
        // when all buildings are already down, the retreat becomes no-retreat.
        if (PVP && BattleBegan && !BattleEnded && (TimeLeft <= 0))
        {
            MonoSingleton<SyncQueue>.instance.UpdateServerTime(_endBattleTime);
            if (CheckStreamingDefence())
            {
                return;
            }
            if (!_retreatingCalled)
            {
                _needCallRetreat = true;
                _noRetreat = _noRetreat || AllBuildingsDestroyed();
            }
        }

        if (!_retreatingCalled && _needCallRetreat)
        {
            DoRetreat();
        }

        // Deploy hints and the one-second timer run until the battle ends; after that the hint
        // arrow is cleared.
        if (!BattleBegan || !BattleEnded)
        {
            CheckDeployAnimation();
            if (MonoSingleton<SyncQueue>.instance.serverTimeSec - _battleTimer >= 1)
            {
                OnBattleTimer();
                _battleTimer = MonoSingleton<SyncQueue>.instance.serverTimeSec;
            }
        }
        else
        {
            DeployArrowData = null;
        }
        // The end runs once, after EndBattleImmediately or when BattleEnded is set. Otherwise a
        // PVP battle or replay that has not begun starts itself when the countdown reaches 0.
        if (!_endBattleCalled && (_endBattle || BattleEnded))
        {
            EndBattle();
            _endBattle = false;
        }
        else if(!BattleBegan && (PVP || MonoSingleton<App>.instance.AppState == AppState.Replay))
        {
            if (TimeLeftBeforeBattleBegins == 0)
            {
                BeginBattle();
            }
        }

        // Skipped on the frame in which BeginBattle ran, so a battle is never judged on the frame
        // it starts.
        if (BattleBegan && !BattleEnded && !_battleBeganThisFrame)
        {
            EndBattleCheck();
        }

        if (!_skipSendActionsOneFrame)
        {
            SendActions(true);    
        }
        else
        {
            _skipSendActionsOneFrame = false;
        }
    }

    /// <summary>
    /// Resets the static and shared state this view set, then clears the scene unless a cutscene
    /// already did.
    /// </summary>
    public void OnDestroy()
    {
        if (ClassSingleton<LibModel>.isInstantinated)
        {
            LibModel.CAMPAIGN_SQUAD_DEPLOY_ICON = null;
        }

        Perk.ClearCooldowns();
        
        UnsubscribeToEvents();

        if (_isSnowThemeIsSet && SubsystemMgrBase<SceneRenderMgr>.Initialized && SubsystemMgrBase<SceneRenderMgr>.instance.GetSnowShaderSetter() != null)
        {
            _isSnowThemeIsSet = false;
            SubsystemMgrBase<SceneRenderMgr>.instance.GetSnowShaderSetter().SetLocalMapSnowMat(false);
        }

        JobHelper.kill_job(_playCutsceneJob);
        
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.instance.EndCutsceneCallback -= EndCutsceneHandler;
        }
        
        ClearScene();

        if (MonoSingleton<FlyBy>.isInstantinated)
        {
            MonoSingleton<FlyBy>.instance.Clear();
        }
    }

    private bool _sceneCleared;
    /// <summary>
    /// Runs at most once: WaitPlayCutscene clears the scene before OnDestroy, and the flag stops a
    /// second run. It stops jobs, returns the ship, crystal and pooled objects, removes the
    /// building and pause handlers, resets the AI and paths, and can reset the whole pool.
    /// </summary>
    private void ClearScene()
    {
        if (_sceneCleared)
        {
            return;
        }
        
        _sceneCleared = true;

        CapsuleDeployHelper.Clear();
        
        StopShipAndJoltsEffectsImmediate();
        JobHelper.kill_job(_stopShipAndJoltsEffectsJob);
        DestroyAttackerShip();
        JobHelper.kill_job(_shipMovingJob);
        ReturnCrystalToPool();
        JobHelper.kill_job(_crystalJob);

        PerksDeployHelper.reset();
        StopAllInitJobs();
        ViewHelper.Clear();
        JobHelper.kill_job(_clearModeJob);

        KillDeployAnimation();
        LostUnits.Clear();

        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.instance.Paused -= PausedHandler;
        }

        AI.Reset();

        if (MonoSingleton<PerformanceMonitor>.isInstantinated)
        {
            MonoSingleton<PerformanceMonitor>.instance.SaveLastPerformanceStatus();
        }

        ViewHelper.StopCameraJobs();

        _turretsByClass.Clear();
        
        _devastators.Clear();
        _airTurrets.Clear();
        _groundTurrets.Clear();
        _sentryCannons.Clear();
        _towersWithLimitedShots.Clear();
        _bombs.Clear();
        _healers.Clear();
        _defenderHealers.Clear();

        ClassSingleton<LibModel>.instance.ModelChangedCallback -= GetChangesFromModelAndApply;
        ClassSingleton<LibModifiers>.instance.Callback -= OnModifiersCallback;

        ClassSingleton<LibProcessor>.instance.QuestStartedCallback -= OnQuestStarted;

        foreach (MapObject obj in MapObjectsGeneral.Values)
        {
            obj.Attacked -= OnBuildingAttackedHandler;
            if (obj is AttackerBattleMapObject)
            {
                (obj as AttackerBattleMapObject).ObjectTriggered -= OnBuildingTriggered;
            }
        }

        DestroyTool();
        DestroyPrefabsAndObjects();
        
        if (dynamicSGC)
        {
            Destroy(dynamicSGC);
        }
        
        SetStopAllCoroutines();
        UnitPath.Reset();
        
        ViewHelper.SetCameraToDefaultOrTargetPosition();
        
        DamageByCodes.Clear();
        DamageReceivedByCodes.Clear(); 
        if (MonoSingleton<App>.isInstantinated && App.ResetObjectsPool)
        {
            ObjectsPool.instance.reset(true);
        }

        ReleaseBadgesRTT();
    }

    private void ReleaseBadgesRTT()
    {
        BadgeWidgetHelper.ClearRTTTextures();
    }

    #region REPLAY PAUSE

    /// <summary>
    /// In Battle state, a pause before the battle begins sets _dontBeginBattle, which makes Update
    /// return early from then on. A pause mid-battle saves the battle at once and logs a stat.
    /// Replays pause and resume with the app unless they are waiting for the next streamed log.
    /// </summary>
    private void PausedHandler(bool pause)
    {
        Debug.LogWarning("PausedHandler " + pause);
        if(MonoSingleton<App>.instance.AppState == AppState.Battle && !BattleBegan)
        {
            _dontBeginBattle = true;
            return;
        }

        if (pause && MonoSingleton<App>.instance.AppState == AppState.Battle && BattleBegan && !BattleEnded)
        {
            Stat battle_stat = new Stat("system", "app", "battle", "saved_on_pause", 1, "battle action saved on pause", StatFlag.IMMEDIATELY);
            MonoSingleton<StatUtils>.instance.sendOneByFlag(battle_stat);
            ViewHelper.SaveBattleImmediately(this);
        }

        if (MonoSingleton<App>.instance.AppState != AppState.Replay || _waitingForNextDeployLog)
        {
            return;
        }

        if (pause)
        {   
            PauseReplay();
        }
        else
        {   
            ResumeReplay();
        }
    }

    #endregion

    #region DEPLOY ANIMATION

    /// <summary>
    /// Up to three hint jobs run at once, started at most once per second of real time, each around
    /// a point within a radius of 2 of the hint position.
    /// </summary>
    private List<Job> _deployAnimationJobs = new List<Job>();
    private const int MAX_DEPLOY_JOBS = 3;
    private float _jobsInterval = 1f;
    private const int DEPLOY_RADIUS = 2;

    /// <summary>
    /// Runs only before a tutorial battle begins and when units are present. It uses the lowest
    /// unit code for the ghost unit, builds paths once, and waits while a tutorial dialog is open.
    /// The jobs form a ring of three: once the ring is full, a slot is reused only when its job has
    /// finished, otherwise the arrow is cleared.
    /// </summary>
    private void CheckDeployAnimation()
    {
        bool tutorialComplete = ClassSingleton<LibModel>.instance.TutorialCompleted();

        if (BattleBegan || MonoSingleton<App>.instance.AppState != AppState.Battle || tutorialComplete || UnitsGeneral.Count == 0 || Time.realtimeSinceStartup - _lastAdded < _jobsInterval)
        {
            if (BattleBegan || BattleEnded)
            {
                DeployArrowData = null;
                if (!tutorialComplete)
                {
                    StopWatcher();
                }
            }
            return;
        }

        int unitCode = int.MaxValue;
        foreach (KeyValuePair<int, List<MapObject>> kvp in UnitsGeneral)
        {
            if (kvp.Key < unitCode)
            {
                unitCode = kvp.Key;
            }
        }
        if (unitCode == int.MaxValue)
        {
            return;
        }

        if (!_buildPathCalled)
        {
            BuildAllPaths();
            _buildPathCalled = true;
        }

        if (!tutorialComplete && ActiveTool != null && ActiveTool.FindToolInHierarchy<TutorialDialogsTool>() != null)
        {
            return;
        }

        if (_deployAnimationJobs.Count >= MAX_DEPLOY_JOBS)
        {
            if (!_deployAnimationJobs[_currentJob].running)
            {
                _deployAnimationJobs[_currentJob] = new Job(DeployAnimationRoutine(unitCode));
                _currentJob = (_currentJob + 1) % MAX_DEPLOY_JOBS;
                _lastAdded = Time.realtimeSinceStartup;
            }
            else
            {
                DeployArrowData = null;
            }
        }
        else
        {
            _deployAnimationJobs.Add(new Job(DeployAnimationRoutine(unitCode)));
            _currentJob = (_currentJob + 1) % MAX_DEPLOY_JOBS;
            _lastAdded = Time.realtimeSinceStartup;
        }
    }

    private bool _stopDeployAnimation = false;
    /// <summary>
    /// (-10,-10) from the command centre.
    /// </summary>
    private Int2 _deployCenterOffset = new Int2(-DEPLOY_ZONE, -DEPLOY_ZONE);
    private float _deployAnimationTime = 6f;

    public AnimationCurve DeployCircle;
    public AnimationCurve DeployInnerCircle;
    public AnimationCurve DeployCircleAlpha;
    public AnimationCurve DeployInnerCircleAlpha;

    /// <summary>
    /// Opacity of the ghost unit.
    /// </summary>
    private const float DEPLOY_ALPHA = 0.25f;
    private Color _innerColorStart = Color.white;
    private Color _colorStart = Color.gray;

    public ArrowData DeployArrowData;

    /// <summary>
    /// Each running hint routine stops at its next frame, and the arrow is cleared.
    /// </summary>
    private void KillDeployAnimation()
    {
        _stopDeployAnimation = true;
        DeployArrowData = null;
    }

    /// <summary>
    /// Looks for a free point, one try per frame, and shows the arrow there. Then, for up to six
    /// seconds, it animates a translucent ghost unit walking its path and scales the deploy rings
    /// by the curves. Afterwards the ghost and the ring are returned.
    /// </summary>
    private IEnumerator DeployAnimationRoutine(int unitCode)
    {
        MapObject _unit = null;
        GameObject _deployRadius = null;

        bool pointFound = false;
        Int2 point = new Int2();
        while (!pointFound)
        {
            pointFound = FillFreeRandomPosition(ref point);
            yield return null;
        }
        Vector3 vectorPoint = point.ToVector3_XZ();

        float startedAt = Time.realtimeSinceStartup;

        bool deployRadiusCompleted = false;
        float curveLength = 0;
        float curveLengthInner = 0;
        float curveLengthAlpha = 0;
        float curveLengthInnerAlpha = 0;

        float scalingTime = 0f;

        ObjectSelectionViewController properties = null;

        DeployArrowData = new ArrowData {Type = ArrowDataType.POSITION_DATA_KEY, Position = vectorPoint};

        CursorMarkerTool.Instance.Check();
        
        int jobIndex = _currentJob;
        while (!_stopDeployAnimation)
        {
            if (Time.realtimeSinceStartup - startedAt >= _deployAnimationTime)
            {
                break;
            }
            MonoSingleton<TargetWatcher>.instance.SetTarget(point.ToVector3_XZ(), transform, true, 0.75f);
            if (_unit == null)
            {
                _unit = MapObject.CreateUnit(unitCode, string.Empty);
                _unit.InstantiateUnit(point, true);
                _unit.SetAlpha(DEPLOY_ALPHA);
                _unit.Position = new Int2(point);
                (_unit as Unit).UnitIndex = _currentJob;
                (_unit as Unit).UpdatePositionOffset(true);
                (_unit as Unit).IsDeployed = true;
                (_unit as Unit).GetNewPath();
                (_unit as Unit).SetDamage(0);
                _unit.LastActionAt = MonoSingleton<SyncQueue>.instance.serverTime;
                _unit.IgnoreAIInStateMachine = true;
                Vector3 rotateTo = new Vector3(0, 0, 0);
                Int2 nextPoint = (_unit as Unit).NextPoint;
                if (nextPoint.Inited)
                {
                    rotateTo = (_unit as Unit).NextPoint.ToVector3_XZ();
                }
                (_unit as Unit).RotateModel(rotateTo);
                _unit.SetState(new MovingState(_unit));
            }
            _unit.Update(0);
            _unit.RenderModel();
            if (_deployRadius == null)
            {
                _deployRadius = ObjectsPool.instance.request_obj_instance("999999", "1", vectorPoint + new Vector3(0f, 0.012f, 0f), Quaternion.identity, ObjectPrefabType.Bubble);

                if (_deployRadius != null)
                {
                    properties = _deployRadius.GetComponent<ObjectSelectionViewController>();
                    if (properties != null)
                    {
                        properties.IsRepair = false;
                        properties.SetColor(ref _innerColorStart, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
                        properties.SetColor(ref _colorStart, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
                        // Each curve's length is the time of its last key. scalingTime advances by
                        // smoothDeltaTime and is clamped to the longest curve, after which the
                        // rings are hidden.
                        curveLength = DeployCircle[DeployCircle.length - 1].time;
                        curveLengthInner = DeployInnerCircle[DeployInnerCircle.length - 1].time;
                        curveLengthAlpha = DeployCircleAlpha[DeployCircleAlpha.length - 1].time;
                        curveLengthInnerAlpha = DeployInnerCircleAlpha[DeployInnerCircleAlpha.length - 1].time;
                    }
                }
            }
            if (_deployRadius != null && properties != null)
            {
                float maxCurve = Mathf.Max(curveLength, curveLengthInner, curveLengthAlpha, curveLengthInnerAlpha);
                deployRadiusCompleted = scalingTime >= maxCurve;

                if (!deployRadiusCompleted)
                {
                    scalingTime = Mathf.Clamp(scalingTime + Time.smoothDeltaTime, 0f, maxCurve);

                    float scale = DeployInnerCircle.Evaluate(scalingTime);
                    bool inearEnable = scale > Mathf.Epsilon;
                    properties.SetActive(inearEnable, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
                    if (inearEnable)
                    {
                        Color radiusColor = _innerColorStart * DeployCircleAlpha.Evaluate(scalingTime);
                        properties.SetColor(ref radiusColor, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
                        properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
                    }
                    scale = DeployCircle.Evaluate(scalingTime);
                    bool outerEnable = scale > Mathf.Epsilon;
                    properties.SetActive(outerEnable, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
                    if (outerEnable)
                    {
                        Color radiusColor = _colorStart * DeployCircleAlpha.Evaluate(scalingTime);
                        properties.SetColor(ref radiusColor, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
                        properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
                    }
                }
                else
                {
                    properties.SetActiveForAllElements(false);
                }
            }
            yield return null;
        }
        if (_unit != null)
        {
            _unit.SetAlpha(1f, true);
            _unit.SetState(new FreezeState(_unit));
            _unit.Clear();
            _unit.ReleaseGameObject();
            _unit = null;
        }
        if (_deployRadius != null && properties != null)
        {
            properties.SetColor(ref _colorStart, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
            properties.SetColor(ref _innerColorStart, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
            properties.SetActiveForAllElements(false);
            ObjectsPool.instance.disable_obj(_deployRadius, "999999", "1", ObjectPrefabType.Bubble);
            _deployRadius = null;
        }
    }

    /// <summary>
    /// Takes the command centre plus (-10,-10), then adds an int jitter in [-2, 1] on each axis,
    /// since Random.Range excludes the upper bound; with the centre at (30,30), x and y fall in 18
    /// to 21. With no command centre there is no point; otherwise the point is adjusted in place
    /// and its availability returned.
    /// </summary>
    private bool FillFreeRandomPosition(ref Int2 pos)
    {
        if (CommandCenter != null)
        {
            pos.x = CommandCenter.Position.x + _deployCenterOffset.x;
            pos.y = CommandCenter.Position.y + _deployCenterOffset.y;
        }
        else
        {
            return false;
        }
        pos.x += UnityEngine.Random.Range(-DEPLOY_RADIUS, DEPLOY_RADIUS);
        pos.y += UnityEngine.Random.Range(-DEPLOY_RADIUS, DEPLOY_RADIUS);

        return CheckPositionDeployAvailability(ref pos, false);
    }

    #endregion

    /// <summary>
    /// Time scale to restore on resume.
    /// </summary>
    private float _timeScaleWas = 1f;
    public bool IsOnPause { get { return _replayPaused; } }

    private int _speedBeforePause = MonoSingleton<App>.instance.Speed;

    /// <summary>
    /// System pause for replays. It is ignored while already paused, outside replay, or while the
    /// user has paused. It stops Unity time and remembers the server time; ResumeReplay restores
    /// the time scale and resets server time to that moment, so the pause does not advance the
    /// replay.
    /// </summary>
    public void PauseReplay()
    {
        if (_replayPaused)
        {
            return;
        }
        if (MonoSingleton<App>.instance.AppState != AppState.Replay)
        {
            return;
        }
        if (_replayPausedByUser)
        {
            return;
        }
        _timeScaleWas = Time.timeScale;
        Time.timeScale = 0f;
        _replayPausedTime = MonoSingleton<SyncQueue>.instance.serverTime;
        _replayPaused = true;
        MasterAudioConstants.PauseGlobalSFX();
        
        zalleZo.Debug(this, "REPLAY PAUSED");
    }

    public void ResumeReplay()
    {
        if (!_replayPaused)
        {
            return;
        }
        if (MonoSingleton<App>.instance.AppState != AppState.Replay)
        {
            return;
        }
        if (_replayPausedByUser)
        {
            return;
        }
        Time.timeScale = _timeScaleWas;
        _replayPaused = false;
        MonoSingleton<SyncQueue>.instance.UpdateServerTime(_replayPausedTime);
        MasterAudioConstants.ResumeGlobalSFX();
        
        zalleZo.Debug(this, "REPLAY RESUMED");
    }

    private bool _replayPausedByUser;
    public bool ReplayPausedByUser { get { return _replayPausedByUser; } }

    /// <summary>
    /// Toggles a user pause through App.Speed 0 and restores the earlier speed when switched off;
    /// while it is on, PauseReplay and ResumeReplay do nothing.
    /// </summary>
    public void UserReplayPause()
    {
        _replayPausedByUser = !_replayPausedByUser;
        if (_replayPausedByUser)
        {
            _speedBeforePause = MonoSingleton<App>.instance.Speed;
            MonoSingleton<App>.instance.Speed = 0;
            MasterAudioConstants.PauseGlobalSFX();
        }
        else
        {
            MonoSingleton<App>.instance.Speed = _speedBeforePause;
            MasterAudioConstants.ResumeGlobalSFX();
        }
    }

    /// <summary>
    /// Test variants that set _replayPaused and server time without touching time scale or audio.
    /// </summary>
    public void PauseReplayTESTONLY()
    {
        if (MonoSingleton<App>.instance.AppState != AppState.Replay)
        {
            return;
        }
        _replayPausedTime = MonoSingleton<SyncQueue>.instance.serverTime;
        _replayPaused = true;
    }

    public void ResumeReplayTESTONLY()
    {
        if (MonoSingleton<App>.instance.AppState != AppState.Replay)
        {
            return;
        }
        _replayPaused = false;
        MonoSingleton<SyncQueue>.instance.UpdateServerTimeTESTONLY(_replayPausedTime);
    }

    protected long _replayPausedTime = 0;

    protected bool _replayPaused = false;

    #region Perk cooldown

    private long _cooldownAt = 0;
    private bool _perkCooldownActive = false;
    public bool PerkCooldownActive { get { return _perkCooldownActive; } }
    public CallbackB PerkCooldownChanged;

    /// <summary>
    /// Stores the absolute cooldown end and recomputes the flag.
    /// </summary>
    private void SetPerkCooldown(long time)
    {
        _cooldownAt = time;
        OnPerkCooldownChanged();
    }

    /// <summary>
    /// The cooldown is active while server time is before _cooldownAt; the flag only changes when
    /// this method runs.
    /// </summary>
    private void OnPerkCooldownChanged()
    {
        _perkCooldownActive = MonoSingleton<SyncQueue>.instance.serverTime < _cooldownAt;
        if (PerkCooldownChanged != null)
        {
            PerkCooldownChanged(_perkCooldownActive);
        }
    }
    #endregion

    #region BATTLE VIEW
    public int GetTotalDeployedUnits()
    {
        return _deployedUnitsCounter;
    }

    public int GettotalAvailableUnitsAtStart()
    {
        return _totalAvailableUnitsAtStart;
    }

    public int GetMineralsEarned()
    {
        return MineralsEarned;
    }

    public int GetUraniumEarned()
    {
        return UraniumEarned;
    }

    public int GetGoldOreEarned()
    {
        return GoldOreEarned;
    }

    #endregion
    
    #region MISION UNITS
    
    /// <summary>
    /// Subscribes to the cutscene end and removes the tool. The job is created unstarted so that
    /// jobComplete is hooked before it runs.
    /// </summary>
    internal void PlayMissionCutscene()
    {
        zalleZo.Debug(this, "PlayMissionCutscene " + _victorySceneName);
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.instance.EndCutsceneCallback += EndCutsceneHandler;    
        }

        DestroyTool();

        JobHelper.kill_job(_playCutsceneJob);
        _playCutsceneJob = new Job(WaitPlayCutscene(), false);
        _playCutsceneJob.jobComplete += PlayCutsceneCompleted;
        _playCutsceneJob.start();
    }

    /// <summary>
    /// Unhooks itself and releases the covering screenshot, also when the job was killed.
    /// </summary>
    private void PlayCutsceneCompleted(bool killed)
    {
        _playCutsceneJob.jobComplete -= PlayCutsceneCompleted;
        UIFormManager.Instance.ReleaseTopCanvasScreenshoter();
    }

    /// <summary>
    /// Runs once: it unhooks itself, requests the world and shows the returning-home screen.
    /// </summary>
    private void EndCutsceneHandler()
    {
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.instance.EndCutsceneCallback -= EndCutsceneHandler;
            MonoSingleton<App>.instance.SendNeedWorldRequest(false, false);
            MonoSingleton<App>.instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome, true, false, false);
        }
    }

    private Job _playCutsceneJob;
    /// <summary>
    /// Waits WAIT_SCENE_DELAY real seconds, covers the UI with a screenshot and clears the scene.
    /// It then loads the cutscene and waits until it is ready, removes the cover and plays it.
    /// </summary>
    private IEnumerator WaitPlayCutscene()
    {
        float startedAt = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startedAt < WAIT_SCENE_DELAY)
        {
            yield return null;
        }
        UIFormManager.Instance.MakeTopCanvasScreenshot();
        yield return null;
        ClearScene();
        MonoSingleton<FlyBy>.instance.Init(_victorySceneName);
        while (MonoSingleton<FlyBy>.isInstantinated && !MonoSingleton<FlyBy>.instance.Initialized())
        {
            yield return null;
        }
        UIFormManager.Instance.ReleaseTopCanvasScreenshoter();
        yield return null;
        if (MonoSingleton<FlyBy>.isInstantinated)
        {
            MonoSingleton<FlyBy>.instance.Play();
        }
    }
    
    #endregion
}

#pragma warning restore 1591
