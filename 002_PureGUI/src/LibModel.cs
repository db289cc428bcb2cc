/*
 * Holds the client's game state as one shared instance: nested dictionaries for the current, our,
 * opponent and visit worlds, plus squad, attack, replay, session and inbox data. World values are
 * addressed by three string keys and read back as ints. Set writes through a log that keeps each
 * key's first old value, so Commit can compare the log with current values, queue the resulting
 * changes, and NotifyAboutAllChanges later hands them to ModelChangedCallback. Dry mode sends
 * writes into a separate overlay dictionary and log, so changes can be computed and discarded
 * without touching the world. Squad setters keep derived state in step, and the inbox methods
 * build, deduplicate, schedule, sort and execute message records.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reached through ClassSingleton&lt;LibModel&gt;.get. The static helpers below that read world
/// values call .get without checking isInstantinated, so callers must make sure the instance exists
/// first. Only CanNotEditWarBaseAllChecks checks that before reading.
/// </summary>
public class LibModel : ClassSingleton<LibModel>
{
    /// <summary>
    /// Sentinel key for the shop enable lists. If it is present in shop_categories_enabled or
    /// shop_items_enabled, CategoryEnabled and ItemEnabled report everything as disabled.
    /// </summary>
    private const string           ALL_DISABLED_KEY    = "None";
    public const int               INFINITE_CUT_SCENE  = 9999;
    public const string            ONLINE_VERSION_KEY  = "version";
    /// <summary>
    /// These quest ids are read as quests/&lt;id&gt;/status, and their string form is used as the
    /// questId of inbox messages, which is the key that inbox deduplication and removal match on.
    /// </summary>
    public const int               VIDEO_REWARD_QUEST_ID = 3101;
    public const int               BONUS_REDMINE_QUEST_ID = 3201;
    public const int               SPECIAL_REDMINE_QUEST_ID = 3301;

    #region Preview mode
    public static bool PreviewMode = false;
    #endregion

    public LibModel()
    {
        // _our_world is not created here. It stays null until something assigns it, and
        // OurWorldLoaded reports false until then.
        _world      = new Dictionary<string, object>();
        _opponent   = new Dictionary<string, object>();
        _battle_trophies = new Dictionary<string, int>();
        _visit_world = new Dictionary<string, object>();
        _dryWorld   = new Dictionary<string, object>();
        _log        = new TLog();
        _dryLog     = new TLog();

        // Change notification starts enabled. If this is turned off, NotifyAboutAllChanges still
        // dequeues pending changes but passes none to the callback, so those changes are dropped.
        RaiseModelChangedEvent = true;

        UniqueGets = new List<string>();

        _changesToApply = new Queue<Changes>();

        ProcessedDelayedActions = new List<int>();

        _inboxActions = new List<SyncData.InboxMessage>();

        // Maps asteroid campaign config codes to the tool method their inbox message invokes.
        // CheckAsteroidCampaignInboxMessage uses ShowAsteroidMap for any code that is not listed
        // here.
        _asteroidToShowOnMap = new Dictionary<int, string>
                                          {
                                              { 500201, "ShowHyperionAsteroid" },
                                              { 500202, "ShowEndymionAsteroid" }
                                          };
    }

    #region Squads Search Results
    private SyncData.SquadInfo[]    _squadSearchResults;
    
    public SyncData.SquadInfo[] SquadSearchResults
    {
        get
        {
            return _squadSearchResults;
        }
        // Assigning null leaves SquadsSearchLoadingState as it was, so ResetSquadsSearchResults
        // sets EMPTY explicitly after clearing.
        set
        {
            _squadSearchResults = value;
            if (_squadSearchResults != null)
            {
                zalleZo.Debug(this, "SquadSearchResults has been loaded");
                SquadsSearchLoadingState = LoadingStateEnum.LOADED;
            }
        }
    }

    public LoadingStateEnum SquadsSearchLoadingState;
    #endregion

    #region Squad Find to Join
    private SyncData.SquadInfo[]    _squadSearchResultsRandom;

    public SyncData.SquadInfo[] SquadSearchResultsRandom
    {
        get
        {
            return _squadSearchResultsRandom;
        }
        // As with SquadSearchResults, a null value does not change the loading state, and
        // ResetSquadsFindToJoinResults resets it itself.
        set
        {
            _squadSearchResultsRandom = value;
            if (_squadSearchResultsRandom != null)
            {
                zalleZo.Debug(this, "SquadSearchResultsRandom has been loaded");
                SquadsSearchRandomLoadingState = LoadingStateEnum.LOADED;
            }
        }
    }

    public LoadingStateEnum SquadsSearchRandomLoadingState;
    #endregion

    /// <summary>
    /// True only when all three conditions hold: we are in a squad, object "1" of our map_sw
    /// carries our own squadId, and we appear in our squad's war roster.
    /// </summary>
    public bool CanEditWarBase()
    {
        if (!IsInSquad)
        {
            return false;
        }
        // UpdateSquadWarSection writes squadId into map_sw object "1" when it copies the map for
        // the preparing war state. A value of 0 means no such copy exists, for example because
        // map_sw or its key is missing.
        int our_squad_id = GetFromOurWorldNoDry("map_sw", "1", "squad_id");
        if (our_squad_id == 0 || our_squad_id != squadId)
        {
            return false;
        }

        // The roster lookup goes through OurSquadInfo.squad_war, so this is also false while
        // detailed squad info is not loaded.
        var ourMemberData = GetOurSquadWarMemberData();
        if (ourMemberData == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Picks the badge shown on the squad building for the current app state. Any state not handled
    /// below, or Builder without a squad, returns the default badge. It returns null only when App
    /// or UserInfo does not exist yet.
    /// </summary>
    internal SyncData.Badge GetBadgeForSquadBuilding()
    {
        if (!App.isInstantinated || !MonoSingleton<UserInfo>.isInstantinated)
        {
            return null;
        }
		
        SyncData.Badge badge = SyncData.Badge.GetDefaultBage();
        switch (App.get.AppState)
        {
            case AppState.Builder:
                // OurSquadBasicInfo is checked as well as squadId, because the two are loaded
                // separately and one can be set without the other.
                if (OurSquadBasicInfo != null && IsInSquad)
                {
                    badge = OurSquadBasicInfo.badge;
                }
                break;
            case AppState.Battle:
            case AppState.Replay:
                badge = GetDefenderSquadBadge();
                break;
            case AppState.Visit:
                // Visit returns visitSquadBadge as it is. Unlike the Battle and Replay branch,
                // there is no default badge if it is null.
                badge = MonoSingleton<UserInfo>.get.visitSquadBadge;
                break;
        }
        return badge;
    }

    internal int GetScanDebt()
    {
        // Read from our world directly, bypassing dry mode and any world swapped in by
        // ExecuteOnWorld.
        return GetFromOurWorldNoDry("online", "sc", "sd");
    }

    /// <summary>
    /// Returns true as soon as any check fails. The instance check comes first and the || chain
    /// short-circuits, so the later checks never touch a missing singleton.
    /// </summary>
    public static bool CanNotEditWarBaseAllChecks()
    {
        return !ClassSingleton<LibModel>.isInstantinated ||
               !ClassSingleton<LibModel>.get.IsInSquad ||
               !ClassSingleton<LibModel>.get.CanEditWarBase() ||
               GetWarState() != SyncData.SquadWarState.preparing;
    }

    #region Our Squad Basic Info
    private SyncData.SquadBasicInfo m_ourSquadBasicInfo;

    public SyncData.SquadBasicInfo OurSquadBasicInfo
    {
        get
        {
            return m_ourSquadBasicInfo;
        }
        set
        {
            m_ourSquadBasicInfo = value;
        }
    }
    #endregion

    #region Squads
    /// <summary>
    /// Set to null by ResetSquadsInfo, so readers must handle a missing dictionary.
    /// </summary>
    public Dictionary<string, SyncData.SquadInfo>   Squads;
    #endregion

    #region Our Squad Info
    private SyncData.SquadInfo   _ourSquadInfo;

    public bool SavedCommands;
    public bool RequestSquadInfo;
    public bool ReceivedSquadInfo;
    public bool SquadWarVisit;
    public bool SquadWarReplay;
    public bool SquadWarAttack;

    /// <summary>
    /// Invoked at the end of every OurSquadInfo assignment, including assignments of null made by
    /// the reset methods.
    /// </summary>
    public Callback SquadInfoChanged;
    public LoadingStateEnum OurSquadInfoLoadingState;
    /// <summary>
    /// Our squad id. Zero means we are not in a squad; this is what IsInSquad tests, and
    /// CanEditWarBase compares it with the id stamped into map_sw.
    /// </summary>
    public int squadId;

    public SyncData.SquadInfo OurSquadInfo
    {
        get
        {
            return _ourSquadInfo;
        }
        // Replacing the detailed info also refreshes everything derived from it: the loading
        // state, the fields copied onto OurSquadBasicInfo, our role, the member order, and the war
        // rosters.
        set
        {
            var squadWarStateChanged = false;
            if(_ourSquadInfo != null)
            {
                // The outgoing info has its attacks cleared before it is released.
                _ourSquadInfo.ClearAttacks();
                // A war state change is detected only when both the old and the new info are
                // non-null. The first load after a reset therefore never triggers
                // UpdateSquadWarSection.
                if(value != null && _ourSquadInfo.squad_war_state != value.squad_war_state)
                {
                    squadWarStateChanged = true;
                }
            }
            _ourSquadInfo = value;
            // This must run after the assignment, because UpdateSquadWarSection finds us through
            // GetOurSquadWarMemberData, which reads the new OurSquadInfo.squad_war.
            if(squadWarStateChanged)
            {
                UpdateSquadWarSection(_ourSquadInfo.squad_war_state);
            }
            if (_ourSquadInfo != null)
            {
                zalleZo.Debug(this, "Our squad info has been loaded");
                OurSquadInfoLoadingState = LoadingStateEnum.LOADED;
                // The copying and sorting below run only when basic info exists. Without it, the
                // war rosters are left in server order and member_rank is not assigned.
                if (OurSquadBasicInfo != null)
                {
                    OurSquadBasicInfo.last_matchmaking_run = _ourSquadInfo.last_matchmaking_run;
                    OurSquadBasicInfo.squad_war_state = _ourSquadInfo.squad_war_state;
                    OurSquadBasicInfo.badge = _ourSquadInfo.badge;
                    OurSquadBasicInfo.lvl = _ourSquadInfo.lvl;
                    OurSquadBasicInfo.exp = _ourSquadInfo.exp;
                    // Role 2 is assigned when the member list is empty, or when our
                    // uniqueIdentifier is not found in it.
                    if (_ourSquadInfo == null || _ourSquadInfo.members == null || _ourSquadInfo.members.Length == 0)
                    {
                        OurSquadBasicInfo.role = 2;
                    }
                    else
                    {
                        // Members are sorted before the lookup so that the array is already
                        // ordered for the UI. The role comes from our own entry's type.
                        SquadTool.SortSquadMembers(_ourSquadInfo.members);
                        var mem = System.Array.Find(_ourSquadInfo.members, m => m.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier);
                        if (mem == null)
                        {
                            OurSquadBasicInfo.role = 2;
                        }
                        else
                        {
                            OurSquadBasicInfo.role = mem.type;
                        }
                        _ourSquadInfo.RefreshOnlines();
                    }
                    // sort all squad war members
                    SortSquadWarMembers(_ourSquadInfo.squad_war);
                    SortSquadWarMembers(_ourSquadInfo.squad_war_enemy);
                }
            }
            else
            {
                OurSquadInfoLoadingState = LoadingStateEnum.EMPTY;
            }

            // Listeners are notified for both a loaded and an emptied squad info, after all the
            // derived state above has been updated.
            OurSquadInfoChanged();
        }
    }

    /// <summary>
    /// Orders a war roster by ascending sort_id and stores 1-based positions in member_rank. For
    /// example, sort_ids 30, 10, 20 become 10, 20, 30 with ranks 1, 2, 3. A null roster is left
    /// alone.
    /// </summary>
    private void SortSquadWarMembers(SyncData.SquadWarMember[] squadWarMembers)
    {
        if (squadWarMembers == null)
        {
            return;
        }

        Array.Sort(squadWarMembers, (l, r) => l.sort_id.CompareTo(r.sort_id));
        for (int i = 0; i < squadWarMembers.Length; i++)
        {
            squadWarMembers[i].member_rank = i + 1; // ranks start with 1
        }
    }

    /// <summary>
    /// Looks up our own entry in our squad's war roster, using the current user's uniqueIdentifier.
    /// </summary>
    internal SyncData.SquadWarMember GetOurSquadWarMemberData()
    {
        return GetSquadWarMemberData(MonoSingleton<UserInfo>.get.uniqueIdentifier);
    }

    internal SyncData.SquadWarMember GetSquadWarMemberData(string uid)
    {
        return GetSquadWarMemberData(true, uid);
    }

    /// <summary>
    /// Reads the war state from basic info and falls back to none when basic info is null. It does
    /// not check that the singleton exists.
    /// </summary>
    internal static SyncData.SquadWarState GetWarState()
    {
        var squadWarState = (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null
                                 ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.squad_war_state
                                 : SyncData.SquadWarState.none);
        return squadWarState;
    }

    /// <summary>
    /// Linear search by uid in either our roster (our == true) or the enemy roster. Returns null
    /// when detailed info or the chosen roster is missing, or when no member matches.
    /// </summary>
    internal SyncData.SquadWarMember GetSquadWarMemberData(bool our, string uid)
    {
        if (OurSquadInfo == null)
        {
            return null;
        }
        SyncData.SquadWarMember[] members = null;
        if (our)
        {
            members = OurSquadInfo.squad_war;
        }
        else
        {
            members = OurSquadInfo.squad_war_enemy;
        }

        if (members == null)
        {
            return null;
        }

        for (int i = 0; i < members.Length; i++)
        {
            if (members[i].uid == uid)
            {
                return members[i];
            }
        }

        return null;
    }

    private void OurSquadInfoChanged()
    {
        if (SquadInfoChanged != null)
        {
            SquadInfoChanged();
        }
    }
    #endregion


    #region isInSquad()

    /// <summary>
    /// Derived from squadId alone. It does not depend on whether squad info has been loaded.
    /// </summary>
    public bool IsInSquad
    {
        get
        {
            return !(squadId == 0);
        }
    }

    #endregion

    #region Battle state
    public bool SkippingTutorial;

    public int ReplayId;
    public int HasReplay;
    public int ReplayLength;
    public int ReplayAIVersion;

    public int RevengeId;
    public int RevengeDay;

    public bool TestBattle;

    public Dictionary<string, SyncData.DeployAction[]> DeployedUnits;
    public Dictionary<string, int> ReplayAttackInfo;

    public bool FullLog = true;
    #endregion

    #region Streaming defence

    public bool StreamingDefence;
    public bool StreamingDefenceSW;
    /// <summary>
    /// Cleared, together with StreamingDefenceSW, by ClearStreamingDefenceSWData.
    /// </summary>
    public string StreamingDefenceSWDefenderUID = string.Empty;

    public string BattleLog = string.Empty;

    public Dictionary<string, Waypoint> CameraWaypoints;

    /// <summary>
    /// When this returns true, TutorialCompleted reports the tutorial as completed without reading
    /// the world.
    /// </summary>
    public bool IsStreamingDefence()
    {
        return StreamingDefence
               || StreamingDefenceSW;
    }

    internal void ClearStreamingDefenceSWData()
    {
        StreamingDefenceSW = false;
        StreamingDefenceSWDefenderUID = string.Empty;
    }

    /// <summary>
    /// Clears both streaming flags and the squad-war defender uid.
    /// </summary>
    internal void ClearStreamingData()
    {
        ClearStreamingDefenceSWData();
        StreamingDefence = false;
    }

    #endregion

    #region Attacks
    private SyncData.Attack[]   _attacks;

    public SyncData.Attack[] Attacks
    {
        get
        {
            return _attacks;
        }
        // A null value leaves AttacksLoadingState untouched, which is why ResetAttacks sets EMPTY
        // before clearing.
        set
        {
            _attacks = value;
            if (_attacks != null)
            {
                zalleZo.Debug(this, "Attacks has been loaded");
                AttacksLoadingState = LoadingStateEnum.LOADED;
            }
        }
    }

    private SyncData.Attack[] _attacksByUs;

    public SyncData.Attack[] AttacksByUs
    {
        get
        {
            return _attacksByUs;
        }
        // Every attack in the incoming array is flagged attacks_by_us, so later code can tell
        // these attacks apart from those in Attacks.
        set
        {
            _attacksByUs = value;
            if (_attacksByUs != null)
            {
                zalleZo.Debug(this, "Attacks by Us have been loaded");
                AttacksByUsLoadingState = LoadingStateEnum.LOADED;
                for (int i = 0; i < _attacksByUs.Length; i++)
                {
                    _attacksByUs[i].attacks_by_us = true;
                }
            }
        }
    }

    public LoadingStateEnum AttacksLoadingState;
    public LoadingStateEnum AttacksByUsLoadingState;

    public long DownloadTime;
    #endregion

    #region SmartScan
    public FixedSizedQueue<string> LastOppenentsIDs;

    /// <summary>
    /// Creates a new queue each time it is called, so any opponent ids held before are discarded.
    /// Convert.ToInt32 accepts whatever numeric type the config parser produced.
    /// </summary>
    public void ReadNumberOfSavedOppenentsID()
    {
        Int32 value = Convert.ToInt32(MonoSingleton<Config>.get.Value<Dictionary<string, object>>("other", "scan").GetValueOrDefault("numberOfOppenentsID", 3)); // 3 - is default value
        LastOppenentsIDs = new FixedSizedQueue<string>(value);
    }
    #endregion

    #region World data
    /// <summary>
    /// The dictionary that Get, Set and RemoveKey act on outside dry mode. ExecuteOnWorld can point
    /// it at another dictionary for the length of one call.
    /// </summary>
    private Dictionary<string, object> _world;
    private Dictionary<string, object> _our_world;
    private Dictionary<string, object> _opponent;
    private Dictionary<string, int> _battle_trophies;
    private Dictionary<string, object> _visit_world;
    /// <summary>
    /// Overlay used in dry mode. Dry writes land here, and dry reads check it before falling back
    /// to world. DryCommit(true) empties it.
    /// </summary>
    private Dictionary<string, object> _dryWorld;

    /// <summary>
    /// Maps "p1,p2,p3" keys to the value a key had before its first write since the last Commit,
    /// Rollback or clear. _dryLog plays the same role for dry writes.
    /// </summary>
    private TLog _log;
    private TLog _dryLog;

    public int AsteroidId;
    public int MissionCode;
    public bool CampaignDefence;

    public string ResponseTextWithOpponent;
    public string OpponentUid;
    public bool OpponentIsBot;
    public int OpponentWorldId;
    public bool IsSquadWarOpponent;
    public bool IsSquadWarVisit;
    public int OpponentWorldIdFromLastResponseWithOpponent;
    public double OpponentWorldCreatedAt;

    public bool DemoBattle;

    public CallbackChanges ModelChangedCallback;
    public bool RaiseModelChangedEvent;
    /// <summary>
    /// When set, Get, Set, RemoveKey, Commit and GetChangesForServer all go through _dryWorld and
    /// _dryLog instead of world and _log.
    /// </summary>
    public bool DryMode;

    /// <summary>
    /// Distinct "p1/p2/p3" paths read through GetFromWorld while LogGets is on.
    /// </summary>
    public List<string> UniqueGets;
    private bool _logGets;
    #endregion

    #region World
    public Dictionary<string, object> world
    {
        get
        {
            return _world;
        }

        set
        {
            _world = value;
        }
    }
    #endregion

    #region Opponent
    public Dictionary<string, object> opponent
    {
        get
        {
            return _opponent;
        }

        set
        {
            _opponent = value;
        }
    }
    #endregion

    #region Our world
    public Dictionary<string, object> our_world
    {
        get
        {
            return _our_world;
        }

        set { _our_world = value; }
    }
    #endregion

    #region MAX LEVEL SUPPORT: Arena trophies result for chests
    public Dictionary<string, int> battle_trophies
    {
        get
        {
            return _battle_trophies;
        }
        set
        {
            _battle_trophies = value;
        }
    }

    /// <summary>
    /// Replaces battle_trophies with a fresh copy of data["battle_trophies"], with each value
    /// unboxed to int. If data is null or has no such key, the current dictionary is kept.
    /// </summary>
    public void SetBattleTrophies(Dictionary<string, object> data)
    {
        if (data == null || !data.ContainsKey("battle_trophies"))
        {
            return;
        }
        var copyData = new Dictionary<string, int>();
        foreach (var kvp in data["battle_trophies"] as Dictionary<string, object>)
        {
            copyData.Add(kvp.Key, (int)kvp.Value);
        }
        battle_trophies = copyData;
    }
    #endregion

    #region Our Squad Info second world
    public Dictionary<string, object> visit_world
    {
        get
        {
            return _visit_world;
        }

        set
        {
            _visit_world = value;
        }
    }
    #endregion

    /// <summary>
    /// Deserializes the stored response text on every call, so the caller gets a new dictionary
    /// that does not share objects with opponent.
    /// </summary>
    public Dictionary<string, object> GetOpponentClone()
    {
        return JsonReader.Deserialize<SyncData>(ClassSingleton<LibModel>.get.ResponseTextWithOpponent).opponent;
    }


    #region LogGets
    public bool LogGets
    {
        get
        {
            return _logGets;
        }
        // Any assignment, including assigning the same value again, empties the collected paths.
        set
        {
            _logGets = value;
            UniqueGets.Clear();
        }
    }
    #endregion

    #region SessionId
    public string   SessionId;      // This value have 2 meaning: 1. new_session 2. real sessionId == token
    public string   SessionToken;

    public string   uid_token;
    public string   SFLoginPassword;
    public string   LastPaymentTransactionId;

    public static readonly string NEW_SESSION_ID = "new_session";
    public static readonly string BATTLE_SESSION_ID = "battle";

    /// <summary>
    /// Drops per-session state first: squad invites, attacks, our squad info and the random squad
    /// search results. It then marks the session as new and uses the device id as the token.
    /// </summary>
    public void ResetSessionIdToNewSession(bool sendLogin = true)
    {
        InviteToSquadHelper.Clear();
        ResetAttacks();
        ResetOurSquadInfo();
        ResetSquadsFindToJoinResults();

        SessionId = NEW_SESSION_ID; // NEW_SESSION
        // The device unique identifier serves as the token until a real session exists.
        SessionToken = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        if (sendLogin)
        {
            StatUtils.get.sendLogin();
        }
    }
    #endregion

    #region Reset squads
    public void ResetSquadsInfo()
    {
        Squads = null;
    }

    public void ResetOurSquadInfo()
    {
        OurSquadBasicInfo = null;
        ResetOurSquadDetailedInfo();
    }

    /// <summary>
    /// The state is set to EMPTY before the assignment. The OurSquadInfo setter then sets EMPTY
    /// again for null and raises SquadInfoChanged.
    /// </summary>
    public void ResetOurSquadDetailedInfo()
    {
        OurSquadInfoLoadingState = LoadingStateEnum.EMPTY;
        OurSquadInfo = null;
    }
    #endregion

    #region Reset attacks
    /// <summary>
    /// Clears both attack lists and their loading states. The explicit EMPTY is needed because the
    /// setters do not change the state when given null.
    /// </summary>
    public void ResetAttacks()
    {
        AttacksLoadingState = LoadingStateEnum.EMPTY;
        Attacks = null;
        ResetByUsAttacks();
    }

    public void ResetSquadsSearchResults()
    {
        SquadSearchResults = null;
        SquadsSearchLoadingState = LoadingStateEnum.EMPTY;
    }

    public void ResetSquadsFindToJoinResults()
    {
        SquadSearchResultsRandom = null;
        SquadsSearchRandomLoadingState = LoadingStateEnum.EMPTY;
    }

    public void ResetByUsAttacks()
    {
        AttacksByUsLoadingState = LoadingStateEnum.EMPTY;
        AttacksByUs = null;
    }
    #endregion

    #region SetWorld
    /// <summary>
    /// Points world at useWorld while method runs, then restores the previous dictionary. This lets
    /// Get and Set code target another world. In dry mode, reads still check _dryWorld first.
    /// </summary>
    public void ExecuteOnWorld(Dictionary<string, object> useWorld, Action method)
    {
        Dictionary<string, object>  oldWorld = world;

        world = useWorld;
        if (method != null)
            method();
        world = oldWorld;
    }
    #endregion

    /// <summary>
    /// Reads world[p1][p2][p3] as an int. Missing levels and non-int values give 0. In dry mode the
    /// overlay is consulted first.
    /// </summary>
    public int Get(string p1, string p2, string p3)
    {
        if (DryMode)
            return DryGet(p1, p2, p3);

        // Non-dry reads have no use for the found flag that GetFromWorld reports.
        bool    unused = false;

        return GetFromWorld(p1, p2, p3, world, ref unused);
    }

    public bool OurWorldLoaded()
    {
        return (our_world != null);
    }

    /// <summary>
    /// Reads the visit world while the app is in Visit state, and our world otherwise. Returns 0
    /// before App exists.
    /// </summary>
    public int GetOurOrVisitValue(string p1, string p2, string p3)
    {
        if (!App.isInstantinated)
        {
            return 0;
        }

        int myOwnOrVisitedValue = 0;

        if (App.get.AppState == AppState.Visit)
        {
            myOwnOrVisitedValue = GetFromVisitWorldNoDry(p1, p2, p3);
        }
        else
        {
            myOwnOrVisitedValue = GetFromOurWorldNoDry(p1, p2, p3);
        }

        return myOwnOrVisitedValue;
    }

    /// <summary>
    /// Reads our_world directly, ignoring both dry mode and any dictionary swapped into world.
    /// </summary>
    public int GetFromOurWorldNoDry(string p1, string p2, string p3)
    {
        bool unused = false;
        return GetFromWorld(p1, p2, p3, our_world, ref unused);
    }


    public int GetFromOpponentWorldNoDry(string p1, string p2, string p3)
    {
        bool unused = false;
        return GetFromWorld(p1, p2, p3, opponent, ref unused);
    }

    public int GetFromVisitWorldNoDry(string p1, string p2, string p3)
    {
        bool unused = false;
        return GetFromWorld(p1, p2, p3, visit_world, ref unused);
    }

    /// <summary>
    /// A key present in _dryWorld wins even when its value is 0. Only keys absent from the overlay
    /// fall back to world.
    /// </summary>
    private int DryGet(string p1, string p2, string p3)
    {
        bool found = false;
        int result = GetFromWorld(p1, p2, p3, _dryWorld, ref found);
        if (!found)
            result = GetFromWorld(p1, p2, p3, world, ref found);
        return result;
    }

    /// <summary>
    /// Walks the three dictionary levels and returns 0 at the first level that is missing or is not
    /// a dictionary. A null world is logged as an error and also returns 0.
    /// </summary>
    private int GetFromWorld(string p1, string p2, string p3, Dictionary<string, object> fromWorld, ref bool found)
    {
        if (fromWorld == null)
        {
            zalleZo.Error(this, string.Format("World in null! While trying to get {0}/{1}/{2}", p1, p2, p3));
            return 0;
        }

        // Each distinct path is recorded once, in the order it is first read.
        if (LogGets)
        {
            string val = string.Join("/", new string[] { p1, p2, p3 });
            if (!UniqueGets.Contains(val))
                UniqueGets.Add(val);
        }

        // found is reset to false before the walk, so every early return leaves it false.
        found   = false;

        Dictionary<string, object>  o1, o2;

        if ((o1 = DictionaryUtils.GetValueOrDefault(fromWorld, p1) as Dictionary<string, object>) == null)
            return 0;

        if ((o2 = DictionaryUtils.GetValueOrDefault(o1, p2) as Dictionary<string, object>) == null)
            return 0;

        object  res;

        if ((res = DictionaryUtils.GetValueOrDefault(o2, p3)) == null)
            return 0;

        // found becomes true once p3 exists, even if its value is not a boxed Int32 (for example a
        // long or a string). In that case the value reads as 0, but DryGet still treats it as a
        // hit and does not fall back to world.
        Int32?  value = res as Int32?;

        found = true;

        return (value == null) ? 0 : (int)value;
    }

    /// <summary>
    /// Removes a value, an object, or a whole section, depending on how many keys are given. With
    /// make_changes, the removed values are first recorded in the log so Commit reports them.
    /// </summary>
    public void RemoveKey(string p1, string p2, string p3, bool make_changes)
    {
        if (DryMode)
            DryRemoveKey(p1, p2, p3, make_changes);
        else
            RemoveKeyFromWorld(p1, p2, p3, world, false, make_changes);
    }

    private void DryRemoveKey(string p1, string p2, string p3, bool make_changes)
    {
        RemoveKeyFromWorld(p1, p2, p3, _dryWorld, true, make_changes);
    }

    /// <summary>
    /// With three keys, one value is removed. With p1 and p2, the object p2 is removed. With p1
    /// only, the whole section is removed. Containers left empty are pruned upward, so no empty
    /// dictionaries remain.
    /// </summary>
    private void RemoveKeyFromWorld(string p1, string p2, string p3, Dictionary<string, object> world, bool dry, bool make_changes)
    {
        if (!string.IsNullOrEmpty(p1) && !string.IsNullOrEmpty(p2) && !string.IsNullOrEmpty(p3))
        {
            Dictionary<string, object>  o1 = DictionaryUtils.GetValueOrDefault(world, p1) as Dictionary<string, object>;

            if (o1 == null)
                return;

            Dictionary<string, object>  o2 = DictionaryUtils.GetValueOrDefault(o1, p2) as Dictionary<string, object>;

            if (o2 == null)
                return;

            object  res = DictionaryUtils.GetValueOrDefault(o2, p3);

            if (res != null)
            {
                // The initial value is recorded before removal so the log keeps the old value.
                // Once removed, a Get on that key reads 0.
                if (make_changes)
                    SaveInitialValue(p1, p2, p3, (int)res, dry);

                bool    r1 = o2.Remove(p3);

                // Parents are pruned only after a successful removal that leaves them empty. For
                // example, removing the last p3 under p2 also removes p2, and then p1 if p1
                // becomes empty.
                if (r1 && o2.Count == 0)
                {
                    bool    r2 = o1.Remove(p2);

                    if (r2 && o1.Count == 0)
                        world.Remove(p1);
                }
            }
        }
        else if (!string.IsNullOrEmpty(p1) && !string.IsNullOrEmpty(p2))
        {
            // This branch logs each value of the object before dropping it. It uses int.Parse on
            // the text form, so the values must be integer-like.
            Dictionary<string, object>  o1 = DictionaryUtils.GetValueOrDefault(world, p1) as Dictionary<string, object>;

            if (o1 == null)
                return;

            Dictionary<string, object>  subWorld = DictionaryUtils.GetValueOrDefault(o1, p2) as Dictionary<string, object>;

            if (subWorld != null)
            {
                foreach (KeyValuePair<string, object> pair in subWorld)
                {
                    if (make_changes)
                        SaveInitialValue(p1, p2, pair.Key, int.Parse(pair.Value.ToString()), dry);
                }
            }

            // The object is removed whether or not its value was a dictionary. p1 is then dropped
            // if nothing else is left in it.
            bool    r = o1.Remove(p2);

            if (r && o1.Count == 0)
                world.Remove(p1);
        }
        else if (!string.IsNullOrEmpty(p1))
        {
            // Logs every value of every object in the section, then drops the whole section in one
            // step.
            Dictionary<string, object>  o1 = DictionaryUtils.GetValueOrDefault(world, p1) as Dictionary<string, object>;

            if (o1 == null)
                return;

            foreach (KeyValuePair<string, object> pair in o1)
            {
                Dictionary<string, object>  o2 = pair.Value as Dictionary<string, object>;

                if (o2 != null)
                {
                    foreach (KeyValuePair<string, object> p in o2)
                    {
                        if (make_changes)
                            SaveInitialValue(p1, pair.Key, p.Key, int.Parse(p.Value.ToString()), dry);
                    }
                }
            }

            world.Remove(p1);
        }
    }

    /// <summary>
    /// Writes an int at p1/p2/p3, in the current world or in the dry overlay, and logs the first
    /// old value of the key.
    /// </summary>
    public void Set(string p1, string p2, string p3, int v)
    {
        if (DryMode)
            DrySet(p1, p2, p3, v);
        else
            SetToWorld(p1, p2, p3, v, world);
    }

    private void DrySet(string p1, string p2, string p3, int v)
    {
        SetToWorld(p1, p2, p3, v, _dryWorld, true);
    }

    /// <summary>
    /// Outside dry mode, writing 0 removes the key instead of storing it, and empty containers are
    /// pruned. Dry writes always store the value, including 0.
    /// </summary>
    private void SetToWorld(string p1, string p2, string p3, int v, Dictionary<string, object> toWorld, bool dry = false)
    {
        // The online section cannot be written through the model and is rejected with an error.
        if (p1 == "online")
        {
            zalleZo.Error(this, string.Format("Trying to write to online section! {0}/{1}/{2}", p1, p2, p3));
            return;
        }

        if (string.IsNullOrEmpty(p1) || string.IsNullOrEmpty(p2) || string.IsNullOrEmpty(p3))
        {
            zalleZo.Error(this, string.Format("Undefined key! {0}/{1}/{2}", p1, p2, p3));
            return;
        }

        // Logged before the write, so the log sees the old value. A write of 0 is logged even when
        // it then returns early and changes nothing.
        SaveInitialValue(p1, p2, p3, v, dry);
        object  section;
        Dictionary<string, object>  sectionDict;

        if (!toWorld.TryGetValue(p1, out section))
        {
            // Writing 0 to a section that does not exist creates nothing, because a missing key
            // already reads as 0.
            if (v == 0 && !dry)
                return;

            toWorld.Add(p1, new Dictionary<string, object>());
            sectionDict = toWorld[p1] as Dictionary<string, object>;
        }
        else
        {
            sectionDict = section as Dictionary<string, object>;
        }

        Dictionary<string, object>  subSectionDict;

        if (!sectionDict.TryGetValue(p2, out section))
        {
            if (v == 0 && !dry)
                return;

            sectionDict.Add(p2, new Dictionary<string, object>());
            subSectionDict = sectionDict[p2] as Dictionary<string, object>;
        }
        else
        {
            subSectionDict = section as Dictionary<string, object>;
        }

        // The dry overlay stores 0 explicitly. A dry zero therefore shadows a non-zero value in
        // world, because DryGet counts it as found.
        if (v != 0 || dry)
        {
            subSectionDict[p3] = v;
        }
        else
        {
            // Zeroing a real key removes it, and then prunes p2 and p1 if they have become empty.
            bool    r1 = subSectionDict.Remove(p3);

            if (r1 && subSectionDict.Count == 0)
            {
                bool    r2 = sectionDict.Remove(p2);

                if (r2 && sectionDict.Count == 0)
                    toWorld.Remove(p1);
            }
        }
    }

    /// <summary>
    /// Re-records changes as if they had been made locally. Writing the old values and committing
    /// resets the log. Writing the new values then logs each key with OldValue as its initial
    /// value, so the next Commit reports exactly these changes. The intermediate commit also queues
    /// its own Changes.
    /// </summary>
    public void ApplyChangesToLog(Changes changes)
    {
        for (int i = 0; i < changes.Count; i++)
        {
            Set(changes[i].Class, changes[i].Object, changes[i].Name, changes[i].OldValue);  // Set old value
        }
        Commit(true, true);                                                                    // Commit it
        for (int i = 0; i < changes.Count; i++)
        {
            Set(changes[i].Class, changes[i].Object, changes[i].Name, changes[i].Value);      // Set new value
        }
    }

    /// <summary>
    /// The first write to a key since the log was cleared wins, and later writes keep the original
    /// v0. For example, writes of 5 and then 9 over an original 3 leave v0 = 3.
    /// </summary>
    private void SaveInitialValue(string p1, string p2, string p3, int v, bool dry)
    {
        // Keys are joined with commas here and split on commas again when the log is read back.
        string key = string.Join(",", new string[] { p1, p2, p3 });
        if (!dry)
        {
            // v0 comes from Get, so a key that is absent is logged with 0 as its original value.
            if (!_log.ContainsKey(key))
                _log.Add(key, new LogValue(p1, p2, p3, Get(p1, p2, p3), v));
        }
        else
        {
            if (!_dryLog.ContainsKey(key))
                _dryLog.Add(key, new LogValue(p1, p2, p3, DryGet(p1, p2, p3), v));
        }
    }

    /// <summary>
    /// Builds the text form of the pending changes from the log matching the current mode. It does
    /// not clear the log.
    /// </summary>
    public string GetChangesForServer()
    {
        if (DryMode)
            return GetChangesForServerForLog(_dryLog);
        else
            return GetChangesForServerForLog(_log);
    }

    /// <summary>
    /// Lists only keys whose current value differs from their logged original. A key that was
    /// changed and then set back is left out. Returns an empty string when nothing differs.
    /// </summary>
    private string GetChangesForServerForLog(TLog log)
    {
        List<LogValue>  valuesToSend = new List<LogValue>();
        foreach (string key in log.Keys)
        {
            string[]    p = key.Split(',');

            if (Get(p[0], p[1], p[2]) != log[key].v0)
            {
                valuesToSend.Add(log[key]);
            }
        }

        if (valuesToSend.Count == 0)
            return string.Empty;

        List<string>    result = new List<string>();
        foreach (LogValue lv in valuesToSend)
        {
            // Each entry has the form path=current. For example, a key user,stats,a logged with 5
            // and now 7 gives "user/stats/a=7".
            result.Add(string.Format("{0}/{1}/{2}={3}", lv.p1, lv.p2, lv.p3, Get(lv.p1, lv.p2, lv.p3)));
        }
        
        // Ordinal sorting makes the output independent of dictionary order and of culture.
        result.Sort(StringComparer.Ordinal);

        // When this static flag is set, a trailing "~" is appended to the joined list.
        if (TESTING_FOR_CHANGES)
            return string.Join(",", result.ToArray()) + "~";

        return string.Join(",", result.ToArray());
    }


    /// <summary>
    /// Always diffs the real _log, whatever DryMode is, and leaves the log intact.
    /// </summary>
    public Changes GetChangesForView()
    {
        return GetChangesForLog(_log);
    }

    /// <summary>
    /// Each changed key becomes a ChangeValue carrying the current value and the logged original.
    /// In dry mode, current values are read through DryGet so the overlay counts.
    /// </summary>
    private Changes GetChangesForLog(TLog log, bool dry = false)
    {
        Changes changes = new Changes();

        foreach (string key in log.Keys)
        {
            string[]    p = key.Split(',');
            int         v = dry ? DryGet(p[0], p[1], p[2]) : Get(p[0], p[1], p[2]);

            if (v != log[key].v0)
                changes.Add(new ChangeValue(p[0], p[1], p[2], v, log[key].v0));
        }

        return changes;                                                                    // return changes for view
    }

    /// <summary>
    /// Outside dry mode, diffs and clears _log. With saveChangesToApply, the Changes are also
    /// queued for NotifyAboutAllChanges. In dry mode it returns DryCommit(clear), and
    /// saveChangesToApply has no effect.
    /// </summary>
    public Changes Commit(bool clear = true, bool saveChangesToApply = true)
    {
        if (DryMode)
            return DryCommit(clear);
        else
        {
            Changes changes = GetChangesForLog(_log);
            if (saveChangesToApply)
            {
                _changesToApply.Enqueue(changes);
            }
            _log.Clear();
            return changes;
        }
    }

    /// <summary>
    /// Drains the queue in commit order, delivering each Changes separately. Changes are dequeued
    /// even when they cannot be delivered.
    /// </summary>
    public void NotifyAboutAllChanges()
    {
        while (_changesToApply.Count > 0)
        {
            OnModelChanged(_changesToApply.Dequeue());
        }
    }

    private void OnModelChanged(Changes changes)
    {
        if (RaiseModelChangedEvent && ModelChangedCallback != null)
        {
            ModelChangedCallback(changes);
        }
    }

    /// <summary>
    /// Returns the dry diff. With clear, both the dry log and the overlay are emptied, which
    /// discards every dry write.
    /// </summary>
    public Changes DryCommit(bool clear)
    {
        Changes changes = GetChangesForLog(_dryLog, true);

        if (clear)
        {
            _dryLog.Clear();
            _dryWorld.Clear();
        }

        return changes;
    }

    /// <summary>
    /// Writes each logged original back where it differs from the current value. Set keeps the
    /// already-logged v0, and the log is then cleared, so nothing remains to commit.
    /// </summary>
    public void Rollback()
    {
        foreach (string key in _log.Keys)
        {
            string[]    p = key.Split(',');

            if (Get(p[0], p[1], p[2]) != _log[key].v0)
                Set(p[0], p[1], p[2], _log[key].v0);
        }

        _log.Clear();
    }

    public void ClearLogTEST()
    {
        _log.Clear();
    }

    /// <summary>
    /// Reads the enable list from world["user"], so world must contain a user section. A missing or
    /// non-dictionary list enables every category. The None key disables all of them. Otherwise
    /// only the listed categories are enabled.
    /// </summary>
    public bool CategoryEnabled(string shopCategory)
    {
        object  o1 = world["user"];
        object  o2 = DictionaryUtils.GetValueOrDefault(o1 as Dictionary<string, object>, "shop_categories_enabled");

        if (o2 == null)
            return true;

        Dictionary<string, object>  o3 = o2 as Dictionary<string, object>;
        
        if (o3 == null)
            return true;

        if (o3.ContainsKey(ALL_DISABLED_KEY))
            return false;

        return o3.ContainsKey(shopCategory);
    }

    /// <summary>
    /// Uses the same rules as CategoryEnabled, applied to shop_items_enabled.
    /// </summary>
    public bool ItemEnabled(string itemCode)
    {
        object  o1 = world["user"];
        object  o2 = DictionaryUtils.GetValueOrDefault(o1 as Dictionary<string, object>, "shop_items_enabled");

        if (o2 == null)
            return true;

        Dictionary<string, object>  o3 = o2 as Dictionary<string, object>;

        if (o3 == null)
            return true;
        
        if (o3.ContainsKey(ALL_DISABLED_KEY))
            return false;

        return o3.ContainsKey(itemCode);       
    }

    /// <summary>
    /// The campaign is enabled unless disable_campaign/value is non-zero, so a missing key counts
    /// as enabled.
    /// </summary>
    public bool CampaignEnabled()
    {
        return (Get("user", "disable_campaign", "value") == 0);
    }

    public int GetSendClearOnComplete()
    {
        return Get("user", "replay", "send_clear_on_complete");
    }

    public int ShouldExecuteQuest()
    {
        return Get("user", "execute_quest_on_start", "quest_id");
    }

    public bool ShouldResetCamera()
    {
        return (Get("user", "camera", "reset") == 1);
    }

    /// <summary>
    /// Returns the raw value, which is 0 when the key is absent.
    /// </summary>
    public int ShowCutScene()
    {
        return Get("user", "show_cut_scene", "value");
    }

    /// <summary>
    /// true unless not_builder is set, so a missing key allows the cut scene in the builder.
    /// </summary>
    public bool CutSceneInBuilder()
    {
        return Get("user", "show_cut_scene", "not_builder") == 0;
    }

    /// <summary>
    /// Like CutSceneInBuilder, this reads as true when the dont_exec_on_quest_start key is absent.
    /// </summary>
    public bool ShouldExecuteQuestOnStart()
    {
        return Get("user", "execute_quest_on_start", "dont_exec_on_quest_start") == 0;
    }

    /// <summary>
    /// Returns the whole allowed_action dictionary from the current world, or null when world,
    /// user, or the entry is missing or is not a dictionary.
    /// </summary>
    public Dictionary<string, object> GetAllowedAction()
    {
        if (world == null)
            return null;

        Dictionary<string, object>  o1 = DictionaryUtils.GetValueOrDefault(world, "user") as Dictionary<string, object>;

        if (o1 == null)
            return null;

        object  o2 = DictionaryUtils.GetValueOrDefault(o1, "allowed_action");

        return o2 as Dictionary<string, object>;
    }

    public bool ShowBlurScreenForExecuteQuestOnStart()
    {
        return (Get("user", "execute_quest_on_start", "show_blur_screen") == 1);
    }

    public bool CameraLock()
    {
        return (Get("user", "camera", "lock") == 1);
    }

    public bool DoNotLockGUI()
    {
        return (Get("user", "camera", "do_not_lock_gui") == 1);
    }
    public bool CameraCutSceneControl()
    {
        return (Get("user", "camera", "cut_scene_control") == 1);
    }

    public bool FlyOnStart()
    {
        return (Get("user", "camera", "fly") == 1);
    }

    /// <summary>
    /// A default Int2 is returned when cmd_build is 0, or when x and y are both 0. Note that the z
    /// coordinate is read from the key "y".
    /// </summary>
    public Int2 GetBuildPosition()
    {
        if (Get("user", "allowed_action", "cmd_build") == 0)
            return new Int2();

        int x = Get("user", "allowed_action", "x");
        int z = Get("user", "allowed_action", "y");

        if (x == 0 && z == 0)
            return new Int2();

        return new Int2(x, z, true);
    }

    /// <summary>
    /// Replay uses the badge stored from the replay data, and Battle uses our own squad badge.
    /// Every other state, and any null result, yields the default badge, so this never returns
    /// null.
    /// </summary>
    public SyncData.Badge GetAttakerSquadBadge()
    {
        SyncData.Badge badge = null;
        if (App.isInstantinated)
        {
            switch (App.get.AppState)
            {
                case AppState.Replay:
                    badge = ReplayAttackerSquadBadge;
                    break;
 
                case AppState.Battle:
                    if (OurSquadBasicInfo != null)
                    {
                        badge = OurSquadBasicInfo.badge;
                    }
                    break;
            }
        }
        if (badge == null)
        {
            badge = SyncData.Badge.GetDefaultBage();
        }
        return badge;
    }

    /// <summary>
    /// Replay uses the stored defender badge, and Battle uses the visited player's squad badge. As
    /// with the attacker badge, a missing result falls back to the default.
    /// </summary>
    public SyncData.Badge GetDefenderSquadBadge()
    {
        SyncData.Badge badge = null;
        if (App.isInstantinated && MonoSingleton<UserInfo>.isInstantinated)
        {
            switch (App.get.AppState)
            {
                case AppState.Replay:
                    badge = ReplayDefenderSquadBadge;
                    break;
 
                case AppState.Battle:
                    if (MonoSingleton<UserInfo>.isInstantinated)
                    {
                        badge = MonoSingleton<UserInfo>.get.visitSquadBadge;
                    }
                    break;
            }
        }
        if (badge == null)
        {
            badge = SyncData.Badge.GetDefaultBage();
        }
        return badge;
    }
	
    #region Replay data fill by *cmd_load_battle_log_by_id* response

    public string ReplayIdent;

    public string ReplayAttackerUid;
    public string ReplayDefenderUid;

    public int ReplayMinerals;
    public int ReplayUranium;
    public int ReplayGoldOre;

    public int ReplayEarnedMinerals;
    public int ReplayEarnedUranium;
    public int ReplayEarnedGoldOre;
    public CrystalType ReplayEarnedCrystal;
    public int ReplayEarnedStars;

    public Dictionary<string, int>    ReplayLostUnits;

    public int ReplayDay;
    public int ReplayFixedCollect;

    public string ReplayAttackerName;
    public int ReplayDamagePercent;

    public int ReplayAttackerEarnedFame;
    public int ReplayDefenderEarnedFame;

    public int ReplayAttackerFameBeforeBattle;
    public int ReplayDefenderFameBeforeBattle;

    public int ReplayAttackerLevel;
    public int ReplayDefenderLevel;
    public int ReplayAttackerCCLevel;
    
    public Dictionary<string, object>   ReplayAttackerStats;    // world.stats with Battle_W/Battle_L/... changes

    public string ReplayDefenderName;

    public string ReplayAttackerSquadName;
    public int ReplayAttackerSquadLevel;

    public string ReplayDefenderSquadName;
    public SyncData.Badge ReplayAttackerSquadBadge;
    public SyncData.Badge ReplayDefenderSquadBadge;

    public int ReplayDefenderSquadLevel;

    #endregion

    #region Battle Action
    public bool NeedBattleAction;
    #endregion

    #region Battle ids
    public int BattleId;
    public string BattleUid;
    public int ServerBattleId;
    #endregion

    public bool ShouldLoadAsteroidsOnStart = false;
    
    public int LastAsteroidId           = 0;
    public bool LastBattleWon           = false;

    public static bool TESTING_FOR_CHANGES = false;

    /// <summary>
    /// Changes captured by Commit and waiting for NotifyAboutAllChanges, in FIFO order.
    /// </summary>
    private Queue<Changes>  _changesToApply;

    #region InboxActions

    public static string CAMPAIGN_SQUAD_DEPLOY_ICON = "campaign_squad_deploy_icon";

    /// <summary>
    /// Action ids already executed and removed by ExecuteInboxMessage. An id in this list is not
    /// executed again unless its message is marked dont_remove.
    /// </summary>
    public List<int> ProcessedDelayedActions;

    private List<SyncData.InboxMessage> _inboxActions;

    public List<SyncData.InboxMessage> InboxActions
    {
        get
        {
            return _inboxActions;
        }
    }

    /// <summary>
    /// Raised after inbox contents change, whether messages were added or removed.
    /// </summary>
    public Callback InboxMessageAdded;

    /// <summary>
    /// Parses the stored inbox_last_msg preference. A missing or non-numeric value gives 0.
    /// </summary>
    public static Int64 GetLastInboxTimeStamp() {
        String timestampStr = PlayerPrefsManager.HasKey("inbox_last_msg") ? PlayerPrefsManager.GetString("inbox_last_msg") : "0";
        Int64 timestamp = 0;
        if (!Int64.TryParse(timestampStr, out timestamp)) {
            timestamp = 0;
        }
        return timestamp;
    }

    /// <summary>
    /// Cancels the inboxMsg timers registered by AddInboxMessage as well as emptying the list, so
    /// no timer fires for a message that is gone.
    /// </summary>
    public void ClearInboxMessages() {
        TimerManager.Instance.ClearOfType(TimerManager.TimerDataType.inboxMsg);
        _inboxActions.Clear();
    }

    private void OnInboxMessageAdded()
    {
        if (InboxMessageAdded != null)
            InboxMessageAdded();
    }

    /// <summary>
    /// The subscription messages are collected first and then removed one by one from the live
    /// list.
    /// </summary>
    public void RemoveSubsriptionFromInbox()
    {
        List<SyncData.InboxMessage> inboxActions = _inboxActions.FindAll((SyncData.InboxMessage a) => {
            return a.subscription;
        });
        if (inboxActions != null)
        {
            for (int i = 0; i < inboxActions.Count; i++)
            {
                 _inboxActions.Remove(inboxActions[i]);
            }
        }
    }

    public void RemoveSpecialRedminFromInbox()
    {
        SyncData.InboxMessage msg = _inboxActions.Find((SyncData.InboxMessage a) => {
            return a.questId == SPECIAL_REDMINE_QUEST_ID.ToString();
        });
        if (msg != null)
        {
            _inboxActions.Remove(msg);
        }
    }

    /// <summary>
    /// The existing message is always removed, so a new one is built with current values. If the
    /// quest is not running or its end time has passed, only the removal stays and listeners are
    /// still notified. On success the message carries the end time as its text parameter.
    /// </summary>
    public bool CheckAndAddSpecialRedminMessageToInbox()
    {
        SyncData.InboxMessage msg = _inboxActions.Find((SyncData.InboxMessage a) => {
            return a.questId == SPECIAL_REDMINE_QUEST_ID.ToString();
        });
        // The old entry must go before AddToInbox runs, because AddInboxMessage rejects a second
        // message with the same questId.
        _inboxActions.Remove(msg);
        if (!SpecialRedminQuestIsStarted() || MonoSingleton<SyncQueue>.get.serverTimeSec > SpecialRedminAvailableTill())
        {
            OnInboxMessageAdded();
            return false;
        }
        AddToInbox(LibModel.SPECIAL_REDMINE_QUEST_ID, true, LibModel.SPECIAL_REDMINE_QUEST_ID.ToString(), true, false,
            GlobalConstants.FormInboxConstants.InboxRedminSpecialTitle, null,
            GlobalConstants.FormInboxConstants.InboxRedminSpecialText,
            new string[] { SpecialRedminAvailableTill().ToString() },
            GlobalConstants.FormTaskManagerConstants.OptionalButtonText, "BuySpiceHandler", MonoSingleton<SyncQueue>.get.serverTime, "r:Inbox/Icons/inbox_bonus_icon", SyncData.InboxMessage.Priority.High);
        OnInboxMessageAdded();
        return true;
    }

    public void RemoveBonusRedminFromInbox()
    {
        SyncData.InboxMessage msg = _inboxActions.Find((SyncData.InboxMessage a) => {
            return a.questId == BONUS_REDMINE_QUEST_ID.ToString();
        });
        if (msg != null)
        {
            _inboxActions.Remove(msg);
        }
    }

    /// <summary>
    /// Follows the same flow as the special message. It is also withheld while the last response
    /// reports a non-empty sale type. Its text parameters are the bonus value and the end time.
    /// </summary>
    public bool CheckAndAddBonusRedminMessageToInbox()
    {
        SyncData.InboxMessage msg = _inboxActions.Find((SyncData.InboxMessage a) => {
            return a.questId == BONUS_REDMINE_QUEST_ID.ToString();
        });
        _inboxActions.Remove(msg);
        if (!BonusRedminQuestIsStarted() || MonoSingleton<SyncQueue>.get.serverTimeSec > BonusRedminAvailableTill()
                || !String.IsNullOrEmpty(App.get.LastResponse.GetSaleType()))
        {
            OnInboxMessageAdded();
            return false;
        }
        AddToInbox(LibModel.BONUS_REDMINE_QUEST_ID, true, LibModel.BONUS_REDMINE_QUEST_ID.ToString(), true, false,
            GlobalConstants.FormInboxConstants.InboxRedminBonusTitle, null,
            GlobalConstants.FormInboxConstants.InboxRedminBonusText, 
            new string[] { BonusRedminValue().ToString(), BonusRedminAvailableTill().ToString() },
            GlobalConstants.FormTaskManagerConstants.OptionalButtonText, "BuySpiceHandler", MonoSingleton<SyncQueue>.get.serverTime, "r:Inbox/Icons/inbox_bonus_icon", SyncData.InboxMessage.Priority.High);
        OnInboxMessageAdded();
        return true;
    }

    /// <summary>
    /// Rebuilds the subscription messages without raising an event for each one, then raises a
    /// single event if any message was added.
    /// </summary>
    public void RefreshSubscriptionsInInbox()
    {
        List<SyncData.InboxMessage> subscriptionsMsg = _inboxActions.FindAll((SyncData.InboxMessage a) => {
            return a.subscription;
        });
        if (subscriptionsMsg != null)
        {
            bool messageAdded = false;
            for (int i = 0; i < subscriptionsMsg.Count; i++)
            {
                 messageAdded = messageAdded || CheckAndAddSubscriptionToInbox(subscriptionsMsg[i].code, false);
            }
            if (messageAdded)
            {
                OnInboxMessageAdded();
            }
        }
    }

    /// <summary>
    /// Rebuilds the inbox message for a subscription config item. Returns false when the code has
    /// no config, the item is not a subscription, or the quest is neither active nor claimable.
    /// Removing the old message first lets the new one pass questId deduplication.
    /// </summary>
    public bool CheckAndAddSubscriptionToInbox(Int32 code, bool raiseEvent = true)
    {
        Dictionary<string, object>  config = LibProcessor.GetConfigItemByCode(code);
        if (config == null)
        {
            return false;
        }
        bool isSubscription = (bool)config.GetValueOrDefault("is_subscription", false);
        if (!isSubscription)
        {
            return false;
        }
        int amountTotal = (int)config.GetValueOrDefault("subscription_amount", 0);
        int days = (int)config.GetValueOrDefault("subscription_days", 0);
        int everydayAmount = (int)config.GetValueOrDefault("everyday_reward", 0);
        int questsId = (int)config.GetValueOrDefault("subscription_quest_id", 0);

        string questIdStr = questsId.ToString();
        SyncData.InboxMessage message = _inboxActions.Find((SyncData.InboxMessage a) => {
            return a.questId == questIdStr;
        });
        _inboxActions.Remove(message);

        var reward = new GetQuestRewardAction(questsId);
        var result = reward.Execute(true, true, true, true);
        // An empty result from the reward check is treated as a claimable reward. That result
        // alone keeps the message, and it is also what shows the claim button.
        bool questIsActive = reward.IsActive || String.IsNullOrEmpty(result);
        if (!questIsActive)
        {
            return false;
        }
        // When the button is shown, a previous message keeps its applied_at, so its place in the
        // time-sorted inbox does not change. Otherwise the message is stamped with the current
        // server time.
        long apply_at = message == null ? (!String.IsNullOrEmpty(result) ? GetLastInboxTimeStamp() : MonoSingleton<SyncQueue>.get.serverTime) : message.applied_at;
        int ourOwnSubscriptions = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "subscriptions", "total_active_claimed");
        // Days left equals total days minus claimed days, clamped to the range 0 to days. For
        // example, 30 days with 12 claimed gives 18, and 35 claimed gives 0.
        int subscriptionsLastsDays = Mathf.Clamp(days - ourOwnSubscriptions, 0, days);
        bool showButton = String.IsNullOrEmpty(result);
        string text = GlobalConstants.FormInboxConstants.InboxSubsciptionText;
        // Appends the claimed-and-total line, computed from the currently active subscription
        // rather than from the code passed in.
        text += "\n" + string.Format(GlobalConstants.DialogStrings.RedminsGotCurrentTotal, ClassSingleton<LibModel>.get.ActiveSubscriptionRedminClaimed(), ClassSingleton<LibModel>.get.ActiveSubscriptionRedminTotal());
        AddToInbox(code, showButton, questsId.ToString(), true, true,
                GlobalConstants.FormInboxConstants.InboxSubsciptionTitle, null,
                text,
                new string[] { everydayAmount.ToString(), subscriptionsLastsDays.ToString() },
                GlobalConstants.FormEarnRedminsConstants.ClaimButtonText, "OpenEarnRedmin", showButton ? apply_at : MonoSingleton<SyncQueue>.get.serverTime, "ui_bbl_ruby", SyncData.InboxMessage.Priority.High);
        if (raiseEvent)
        {
            OnInboxMessageAdded();
        }
        return true;
    }

    /// <summary>
    /// Wraps the arguments in the action dictionary format that AddInboxMessage parses, with cmd
    /// invoke_tool_method_no_prms naming the handler method. The message is inserted at the front
    /// without raising an event, then the inbox is re-sorted. Callers raise the event themselves.
    /// </summary>
    private void AddToInbox(int code, bool showButton, String questId, bool dontRemove, bool subscription,
                            String title, String[] titleParams, String text, String[] textParams, String buttonText,
                            String method, long appliedAt, string imageId, SyncData.InboxMessage.Priority priority)
    {
        Dictionary<string, object>  dict = new Dictionary<string, object>()
                                           {
                                               {"code",                  code},
                                               {"object_id",             1},
                                               {"object_code",           40101},
                                               {"cmd",                   "invoke_tool_method_no_prms"},
                                               {"method",                method},
                                               {"dont_remove",           dontRemove},
                                               {"subscription",          subscription},
                                               {"apply_at",              appliedAt},
                                               {"priority",              (int)priority},
                                               {"inbox_params",          new Dictionary<string, object>()
                                                                         {
                                                                             {"show_button", showButton},
                                                                             {"image_id", imageId},
                                                                             {"button_text", buttonText},
                                                                             {"title", title},
                                                                             {"title_params", titleParams},
                                                                             {"text", text},
                                                                             {"text_params", textParams},
                                                                             {"questId", questId}
                                                                         }
                                               }
                                           };
        AddInboxMessage(dict, true, false);
        SortInboxActions();
    }

    /// <summary>
    /// Replaces all ShopInventory messages with one message for each unit held. The event is raised
    /// if anything was removed or added. Items without a config entry get no message.
    /// </summary>
    public void UpdateInventoryInbox()
    {
        bool messageAdded = false;
        List<SyncData.InboxMessage> oldInventoryMsgs = _inboxActions.FindAll((SyncData.InboxMessage a) => {
            return a.type == SyncData.InboxMessage.Type.ShopInventory;
        });
        if (oldInventoryMsgs != null && oldInventoryMsgs.Count > 0)
        {
            for (int i = 0; i < oldInventoryMsgs.Count; i++)
            {
                _inboxActions.Remove(oldInventoryMsgs[i]);
            }
            messageAdded = true;
        }

        Dictionary<string, int> ourInventory = GetShopInventory();
        if (ourInventory == null || ourInventory.Count == 0)
        {
            if (messageAdded)
            {
                OnInboxMessageAdded();
            }
            return;
        }

        // The stored value is in seconds and is multiplied by 1000, matching the millisecond
        // applied_at used elsewhere.
        long appliedAt = GetFromOurWorldNoDry("user", "other", "shop_inventory_updated_at") * 1000L;
        foreach (KeyValuePair<string, int> item in ourInventory)
        {
            Dictionary<string, object> itemConfig = LibProcessor.GetConfigItemByCode(item.Key);
            if (itemConfig == null)
            {
                continue;
            }
            // A count of 3 adds three separate messages. Each gets a fresh action id, so the
            // action_id duplicate check does not merge them.
            for (int i = 0; i < item.Value; i++)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>()
                                                  {
                                                 {"code",                  ((int)itemConfig.GetValueOrDefault("code", -1))},
                                                 {"object_id",             1},
                                                 {"object_code",           40101},
                                                 {"cmd",                   itemConfig.GetValueOrDefault("action", string.Empty)},
                                                 {"inventory_item_code",   itemConfig.GetValueOrDefault("code", string.Empty)},
                                                 {"dont_remove",           false},
                                                 {"action_id",             ActionBase.GetActionId()},
                                                 {"apply_at",              appliedAt},
                                                 {"priority",              (int)SyncData.InboxMessage.Priority.Normal},
                                                 {"inbox_params",          new Dictionary<string, object>()
                                                                           {
                                                                               {"show_button", true},
                                                                               {"image_id", itemConfig.GetValueOrDefault("inbox_icon", string.Empty)},
                                                                               {"button_text", itemConfig.GetValueOrDefault("inbox_btn_text", string.Empty)},
                                                                               {"title", itemConfig.GetValueOrDefault("inbox_title", string.Empty)},
                                                                               {"title_params", itemConfig.GetValueOrDefault("inbox_title_params", string.Empty)},
                                                                               {"text", itemConfig.GetValueOrDefault("inbox_msg", string.Empty)},
                                                                               {"text_params", itemConfig.GetValueOrDefault("inbox_msg_params", string.Empty)},
                                                                               {"type", SyncData.InboxMessage.Type.ShopInventory},
                                                                               {"sound_id", itemConfig.GetValueOrDefault("inbox_sound_id", string.Empty)}
                                                                           }
                                                 }
                                                  };

                // Copies up to four optional key and value pairs from the item config into the
                // action dictionary.
                AddToDictionaryIfNotEmpty(dict, itemConfig, "p1", "v1");
                AddToDictionaryIfNotEmpty(dict, itemConfig, "p2", "v2");
                AddToDictionaryIfNotEmpty(dict, itemConfig, "p3", "v3");
                AddToDictionaryIfNotEmpty(dict, itemConfig, "p4", "v4");

                AddInboxMessage(dict, true, false);
            }
        }

        SortInboxActions();
        OnInboxMessageAdded();
    }

    /// <summary>
    /// The config entry p holds the name of a key, and v holds its value. For example, p1 = "k" and
    /// v1 = "x" set dict["k"] = "x". An empty or missing name adds nothing.
    /// </summary>
    private void AddToDictionaryIfNotEmpty(Dictionary<string, object> dict, Dictionary<string, object> itemConfig,
                                           string p, string v)
    {
        string value = itemConfig.GetValueOrDefault(p, string.Empty).ToString();
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        dict[value] = itemConfig.GetValueOrDefault(v, string.Empty).ToString();
    }

    private Dictionary<int, string> _asteroidToShowOnMap;

    /// <summary>
    /// Parses an action dictionary into an inbox message. It is not added if its action_id or
    /// non-empty questId is already in the inbox, or if it has a time parameter in the past. insert
    /// puts it at the front. A positive execute_at also registers a timer.
    /// </summary>
    public void AddInboxMessage(Dictionary<string, object> item, bool insert = false, bool raiseEvent = true)
    {
        SyncData.InboxMessage inboxAction = new SyncData.InboxMessage();

        inboxAction.code = (int)DictionaryUtils.GetValueOrDefault(item, "code", 0);
        inboxAction.subscription = (bool)DictionaryUtils.GetValueOrDefault(item, "subscription", false);

        // Messages without an action_id skip this check and keep the default action_id.
        if (item.ContainsKey("action_id"))
        {
            var actionId = (int)item["action_id"];
            var exists = _inboxActions.Find(a => a.action_id == actionId);
            if (exists != null)
            {
                return;
            }

            inboxAction.action_id = actionId;
        }
        // The raw dictionary is kept as the action, because ExecuteInboxMessage reads action_id,
        // dont_remove and the command from it later.
        inboxAction.action = item;

        Dictionary<string, object>  inboxParams = DictionaryUtils.GetValueOrDefault(item, "inbox_params", null) as Dictionary<string, object>;

        if (inboxParams != null)
        {
            EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(inboxParams, "button_color", ColorsValues.Green), out inboxAction.button_color);
            inboxAction.button_text = DictionaryUtils.GetValueOrDefault(inboxParams, "button_text", "").ToString();
            inboxAction.image_id = DictionaryUtils.GetValueOrDefault(inboxParams, "image_id", "").ToString();
            inboxAction.show_button = Boolean.Parse(DictionaryUtils.GetValueOrDefault(inboxParams, "show_button", false).ToString());
            inboxAction.text = DictionaryUtils.GetValueOrDefault(inboxParams, "text", "").ToString();
            inboxAction.text_params = DictionaryUtils.GetValueOrDefault(inboxParams, "text_params", null) as string[];
            inboxAction.title = DictionaryUtils.GetValueOrDefault(inboxParams, "title", "").ToString();
            inboxAction.title_params = DictionaryUtils.GetValueOrDefault(inboxParams, "title_params", null) as string[];
            inboxAction.sender_name = (string) inboxParams.GetValueOrDefault("sender_name");
            inboxAction.empty_timer_strings = (bool)DictionaryUtils.GetValueOrDefault(inboxParams, "empty_timer_strings", false);
            inboxAction.alternative_timer_strings = (bool)DictionaryUtils.GetValueOrDefault(inboxParams, "alternative_timer_strings", false);
            inboxAction.time_in_future_string = DictionaryUtils.GetValueOrDefault(inboxParams, "time_in_future_string", "").ToString();
            inboxAction.time_in_past_string = DictionaryUtils.GetValueOrDefault(inboxParams, "time_in_past_string", "").ToString();
            inboxAction.questId = DictionaryUtils.GetValueOrDefault(inboxParams, "questId", "").ToString();
            inboxAction.google_quest = (bool)DictionaryUtils.GetValueOrDefault(inboxParams, "google_quest", false);
            inboxAction.squad_id = (int) DictionaryUtils.GetValueOrDefault(inboxParams, "squad_id", -1);
            inboxAction.sound_id = (string) DictionaryUtils.GetValueOrDefault(inboxParams, "sound_id", string.Empty);

            var badge = DictionaryUtils.GetValueOrDefault(inboxParams, "squad_badge", null) as Dictionary<string, object>;
            if (badge != null)
            {
                string badgeStr = DictionaryUtils.ToFxJson(badge);
                inboxAction.squad_badge = JsonReader.Deserialize<SyncData.Badge>(badgeStr);
            }


            long    appliedAt = 0;

            // apply_at is parsed only when inbox_params is present. Messages without params get
            // applied_at only from __delayed_apply_at.
            if (Int64.TryParse(DictionaryUtils.GetValueOrDefault(item, "apply_at", "").ToString(), out appliedAt))
                inboxAction.applied_at = appliedAt;

            EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(inboxParams, "type", SyncData.InboxMessage.Type.DefaultMessage), out inboxAction.type);
        }
        EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(item, "priority", SyncData.InboxMessage.Priority.Normal), out inboxAction.priority);
        DateTime    localTime;

        // A parseable __delayed_apply_at overrides apply_at. It is converted to a timestamp and
        // multiplied by 1000, giving the same millisecond scale.
        if (DateTime.TryParse(DictionaryUtils.GetValueOrDefault(item, "__delayed_apply_at", "").ToString(), out localTime))
            inboxAction.applied_at = DateTimeUtils.ConvertToTimestamp(localTime) * 1000L;

        // The questId check runs after parsing, so the sort fields are known but the message is
        // thrown away if another message already has this questId.
        if (!string.IsNullOrEmpty(inboxAction.questId) && _inboxActions.Find((SyncData.InboxMessage a) => {
            return a.questId == inboxAction.questId;
        }) != null) {
            return;
        }

        if (inboxAction.HasTimeParameterAndInThePast())
        {
            return;
        }

        if (insert)
            _inboxActions.Insert(0, inboxAction);
        else
            _inboxActions.Add(inboxAction);

        int     execAt = 0;

        // execute_at is read from the action dictionary, and only a positive integer registers a
        // timer.
        string executeAtStr = (inboxAction.action != null ? DictionaryUtils.GetValueOrDefault(inboxAction.action, "execute_at", "") : "").ToString();
        if (!string.IsNullOrEmpty(executeAtStr) && Int32.TryParse(executeAtStr, out execAt))
        {
            if (execAt > 0)
            {
                // The timer is keyed by action_id and calls ExecuteInboxMessage with executeAtCmd
                // set, which ignores dont_remove and removes the message on success.
                TimerManager.Instance.Register(inboxAction.action_id, execAt, () => {
                    ExecuteInboxMessage(inboxAction, true);
                }, TimerManager.TimerDataType.inboxMsg);
            }
        }
        if (raiseEvent)
        {
            OnInboxMessageAdded();
        }
    }

    /// <summary>
    /// Runs the message's action through App.ExecuteDelayedAction and returns its error text. An
    /// empty string means success, or that the message was null.
    /// </summary>
    public string ExecuteInboxMessage(SyncData.InboxMessage msg, bool executeAtCmd=false)
    {
        string  error = string.Empty;

        if (msg == null)
            return error;

        Int32   action_id = Int32.Parse(DictionaryUtils.GetValueOrDefault(msg.action, "action_id", 0).ToString());
        // dont_remove applies only to manual execution. A timed run (executeAtCmd) always consumes
        // the message.
        bool dontRemove = (bool)DictionaryUtils.GetValueOrDefault(msg.action, "dont_remove", false) && !executeAtCmd;

        // A dont_remove message runs every time it is executed. Any other message runs only if its
        // action id has not been processed before. Already-processed ones skip the action but are
        // still removed below.
        if (!ProcessedDelayedActions.Contains(action_id) || dontRemove)
        {
            ProcessedDelayedActions.Remove(action_id);
            error = App.get.ExecuteDelayedAction(msg.action, executeAtCmd);
        }

        // On failure the message stays in the inbox and its id is not recorded, so it can be
        // executed again.
        if (string.IsNullOrEmpty(error) && !dontRemove)
        {
            ProcessedDelayedActions.Add(action_id);
            _inboxActions.Remove(msg);
        }

        return error;
    }

    /// <summary>
    /// When sort_inbox_messages_by_priority is 1, higher priority comes first. Otherwise, or on a
    /// tie, newer applied_at comes first, then the higher action_id. For example, equal priorities
    /// at 200 and 100 put 200 first.
    /// </summary>
    internal void SortInboxActions()
    {
        if (InboxActions.Count > 0)
        {
            InboxActions.Sort((l, r) =>
                                  {
                                      if (ConfigConstants.sort_inbox_messages_by_priority == 1 && r.priority != l.priority)
                                          return r.priority.CompareTo(l.priority);
                                      return (r.applied_at != l.applied_at)
                                                 ? r.applied_at.CompareTo(l.applied_at)
                                                 : r.action_id.CompareTo(l.action_id);
                                  });
        }
    }
    #endregion

    /// <summary>
    /// A quest counts as active when quests/&lt;id&gt;/status is 1 in our world. A missing quest
    /// reads as 0.
    /// </summary>
    public bool IsQuestActive(String id)
    {
        return (GetFromOurWorldNoDry("quests", id, "status") == 1);
    }

    /// <summary>
    /// Reads our world directly, so dry writes and ExecuteOnWorld swaps have no effect here.
    /// </summary>
    public int GetBuildingsCount(String classId)
    {
        return GetFromOurWorldNoDry("user", "buildings", classId);
    }

    /// <summary>
    /// Returns the code stored in upgrades for this class. When there is no entry, it returns the
    /// class plus one, so class 100 gives 101.
    /// </summary>
    public int GetUnitCodeByClass(Int32 unitClass)
    {
        Int32   value = GetFromOurWorldNoDry("user", "upgrades", unitClass.ToString());

        if (value == 0)
            value = unitClass + 1;

        return value;
    }

    /// <summary>
    /// Same as GetUnitCodeByClass, but the source can be switched between the opponent world and
    /// our world.
    /// </summary>
    public int GetUnitCodeByClassFromWorld(Int32 unitClass, bool opponentWorld)
    {
        Int32   value = 0;
        if (opponentWorld)
        {
            value = GetFromOpponentWorldNoDry("user", "upgrades", unitClass.ToString());
        }
        else
        {
            value = GetFromOurWorldNoDry("user", "upgrades", unitClass.ToString());
        }
        if (value == 0)
            value = unitClass + 1;

        return value;
    }

    #region Command Center
    /// <summary>
    /// Looks up the code stored under upgrades key 40100, then reads level from that code's config
    /// item. Returns 0 when the config is not loaded or the code has no config.
    /// </summary>
    public int GetCommandCenterLevel()
    {
        if (!Config.isInstantinated || !Config.get.ConfigLoaded)
        {
            return 0;
        }

        Int32   code = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "upgrades", 40100.ToString());


        Dictionary<string, object>  configItem = LibProcessor.GetConfigItemByCode(code);
        if (configItem == null)
        {
            return 0;
        }
        return (Int32)configItem.GetValueOrDefault("level", 0);
    }

    /// <summary>
    /// Uses the same upgrades lookup as GetCommandCenterLevel, but reads asteroid_radius from the
    /// config item.
    /// </summary>
    internal int GetOurAsteroidScanRadius()
    {
        if (!Config.isInstantinated || !Config.get.ConfigLoaded)
        {
            return 0;
        }
        
        Int32 code = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "upgrades", 40100.ToString());

        Dictionary<string, object> configItem = LibProcessor.GetConfigItemByCode(code);
        if (configItem == null)
        {
            return 0;
        }
        return (Int32)configItem.GetValueOrDefault("asteroid_radius", 0);
    }
    #endregion

    /// <summary>
    /// Marks every loaded received attack as seen. Does nothing when attacks are not loaded.
    /// </summary>
    internal void SetLastAttacksSeen()
    {
        if (Attacks != null)
        {
            foreach (var atk in Attacks)
            {
                atk.seen = true;
            }
        }
    }

    #region Find Squad message
    
    /// <summary>
    /// Returns false when no city map or squad object exists. Otherwise it runs a
    /// SendMessageToSquadAction for that object and returns true when the action reports a
    /// non-empty error.
    /// </summary>
    internal bool CommanderSquadMessageAvailable()
    {
        if (!App.isInstantinated || App.get.CityMapView == null)
        {
            return false;
        } 
        MapObject squadObject = App.get.CityMapView.FindSquad();
        if (squadObject != null)
        {
            SendMessageToSquadAction msg =
                new SendMessageToSquadAction(squadObject.Code, squadObject.State,
                                             squadObject.ObjectId);
            string error = msg.Execute(true, true, true, true);
            return !String.IsNullOrEmpty(error);
        }

        return false;
    }

    #endregion

    #region Adjust squad war value
    /// <summary>
    /// The state is written straight into both infos, bypassing the OurSquadInfo setter, so
    /// UpdateSquadWarSection is not triggered here. A squad info request is then made.
    /// </summary>
    internal void UpdateSquadwarState(SyncData.SquadWarState newState)
    {
        if (OurSquadBasicInfo != null)
        {
            OurSquadBasicInfo.squad_war_state = newState;
        }
        if (OurSquadInfo != null)
        {
            OurSquadInfo.squad_war_state = newState;
        }

        SquadDataLoaderHelper.Instance.GetSquadInfo(true);
    }

    /// <summary>
    /// When the war enters preparing and we are on our squad's roster, this replaces map_sw with a
    /// deep copy of our map, stamps our squadId on object "1", and resets the copied objects.
    /// Failures are logged and the state is left as it was at the point of failure.
    /// </summary>
    internal void UpdateSquadWarSection(SyncData.SquadWarState newState)
    {
        if (newState == SyncData.SquadWarState.preparing && GetOurSquadWarMemberData() != null && our_world != null)
        {
            try
            {
                Dictionary<string, object> originalMap = DictionaryUtils.GetValueOrDefault(our_world, "map", null) as Dictionary<string, object>;
                if (originalMap == null)
                {
                    return;
                }

                // A deep clone keeps later changes to map_sw from altering the objects in map.
                our_world["map_sw"] = ObjectCopy.DeepCloneJSON(originalMap);
                Dictionary<string, object> mapSw = DictionaryUtils.GetValueOrDefault(our_world, "map_sw", null) as Dictionary<string, object>;
                if (mapSw == null)
                {
                    return;
                }

                Dictionary<string, object> baseCenter = DictionaryUtils.GetValueOrDefault(mapSw, "1", null) as Dictionary<string, object>;
                if (baseCenter == null)
                {
                    return;
                }

                // CanEditWarBase reads this value back to confirm the copy belongs to our current
                // squad.
                baseCenter["squad_id"] = squadId;
                MangleSquadWarMap(mapSw);
            }
            catch
            {
                zalleZo.Error(this, "Error trying to copy map_sw to map after war state changed to preparing");
            }
        }
    }

    /// <summary>
    /// Only objects whose state is 1 and whose code has a config entry are changed. Any other
    /// object is left as copied.
    /// </summary>
    private void MangleSquadWarMap(Dictionary<string, object> mapSw)
    {
        if (mapSw == null)
        {
            return;
        }

        foreach (var mapObj in mapSw)
        {
            var obj = mapObj.Value as Dictionary<string, object>;
            if (obj == null)
            {
                continue;
            }

            var code = (int)DictionaryUtils.GetValueOrDefault(obj, "code", 0);
            var configItem = LibProcessor.GetConfigItemByCode(code);
            if (configItem == null)
            {
                continue;
            }

            var state = (int)DictionaryUtils.GetValueOrDefault(obj, "state", 0);
            if (state != 1)
            {
                continue;
            }

            // An object of level 2 or higher with a positive UpgradeFrom gets that code. For
            // example, a level 3 object with UpgradeFrom X becomes code X. Level 1 objects keep
            // their code.
            var level = (int)DictionaryUtils.GetValueOrDefault(configItem, "level", 0);
            if (level > 1)
            {
                var upgradeFrom = (int)DictionaryUtils.GetValueOrDefault(configItem, "UpgradeFrom", 0);
                if (upgradeFrom > 0)
                {
                    obj["code"] = upgradeFrom;
                }
            }
            // Every changed object is set to the Built state, with at set to 0.
            obj["state"] = (int)StateType.Built;
            obj["at"] = 0;
        }
    }

    #endregion

    
    /// <summary>
    /// Passes the world's online section and its version to OnlineStateManager, then writes back
    /// the manager's current copy. A world without an online section is left unchanged.
    /// </summary>
    internal void CheckOnlineSection(string uid, Dictionary<string, object> worldToCheck, bool force = false)
    {
        Dictionary<string, object>  onlineObj = DictionaryUtils.GetValueOrDefault(worldToCheck, "online", null) as Dictionary<string, object>;
        if (onlineObj == null)
        {
            return;
        }
        int version = (int) DictionaryUtils.GetValueOrDefault(onlineObj, ONLINE_VERSION_KEY, 0);
        OnlineStateManager.Instance.UpdateOnlineState(uid, onlineObj, version, force);
        var latestOnline = OnlineStateManager.Instance.GetOnline(uid);
        if (latestOnline != null)
        {
            worldToCheck["online"] = latestOnline.online;
        }
    }

    public int GetOurOnlineVersion()
    {
        if (!MonoSingleton<UserInfo>.isInstantinated)
        {
            return 0;
        }
        return GetOnlineVersion(MonoSingleton<UserInfo>.get.uniqueIdentifier, our_world);
    }

    /// <summary>
    /// Returns the version number inside the online section, or 0 when the world, the section or
    /// the key is missing.
    /// </summary>
    public int GetOnlineVersion(string uid, Dictionary<string, object> worldToCheck)
    {
        if (worldToCheck == null)
        {
            return 0;
        }
        Dictionary<string, object> onlineObj = DictionaryUtils.GetValueOrDefault(worldToCheck, "online", null) as Dictionary<string, object>;
        if (onlineObj == null)
        {
            return 0;
        }
        return (int)DictionaryUtils.GetValueOrDefault(onlineObj, ONLINE_VERSION_KEY, 0);
    }


    /// <summary>
    /// Unlike CheckOnlineSection, this sets online to null when the manager has nothing for the
    /// uid.
    /// </summary>
    internal void RefreshOnlineInWorldFromManager(string uid, Dictionary<string, object> worldToCheck)
    {
        var latestOnline = OnlineStateManager.Instance.GetOnline(uid);
        if(latestOnline == null)
        {
            worldToCheck["online"] = null;
            return;
        }
        worldToCheck["online"] = latestOnline.online;
    }

    /// <summary>
    /// Returns the total subscription_amount of the active subscription, or 0 when there is none or
    /// its config is missing.
    /// </summary>
    public int ActiveSubscriptionRedminTotal()
    {
        int activeCode = GetFromOurWorldNoDry("user", "subscriptions", "active");
        if (activeCode == 0)
        {
            return 0;
        }

        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(activeCode);
        if (config == null)
        {
            return 0;
        }
        return (int)config.GetValueOrDefault("subscription_amount", 0);
    }

    /// <summary>
    /// Claimed days times the daily reward. If the reward is claimable now, one day is subtracted.
    /// For example, a daily reward of 10 with 5 days claimed gives 40 when claimable and 50
    /// otherwise.
    /// </summary>
    public int ActiveSubscriptionRedminClaimed()
    {
        int activeCode = GetFromOurWorldNoDry("user", "subscriptions", "active");
        if (activeCode == 0)
        {
            return 0;
        }

        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(activeCode);
        if (config == null)
        {
            return 0;
        }

        int questId = (int)config.GetValueOrDefault("subscription_quest_id", 0);
        var reward = new GetQuestRewardAction(questId);
        string result = reward.Execute(true, true, true, true);
        bool rewardUnavailable = !String.IsNullOrEmpty(result);
        int claimedDays = GetFromOurWorldNoDry("user", "subscriptions", "total_active_claimed");
        if (!rewardUnavailable)
        {
            claimedDays--;
        }
        int everydayAmount = (int)config.GetValueOrDefault("everyday_reward", 0);
        return everydayAmount * claimedDays;
    }

    /// <summary>
    /// Returns the highest numeric key in map_sw. Keys "1", "7" and "12" give 12, because they are
    /// compared as numbers. Non-numeric keys are skipped, and an empty or missing map gives 0.
    /// </summary>
    internal int GetLastSquadWarId()
    {
        if (our_world == null)
        {
            return 0;
        }

        Dictionary<string, object> mapSw = DictionaryUtils.GetValueOrDefault(our_world, "map_sw", null) as Dictionary<string, object>;
        if (mapSw == null)
        {
            return 0;
        }

        int lastId = 0;
        foreach (var mapObj in mapSw)
        {
            int id;
            if (int.TryParse(mapObj.Key, out id) && id > lastId)
            {
                lastId = id;
            }
        }
        return lastId;
    }

    internal int GetSquadLevelInModel()
    {
        return GetFromOurWorldNoDry("user", "squad", "lvl");
    }

    internal int GetSquadLevelCodeInModel()
    {
        return GetFromOurWorldNoDry("user", "squad", "lvl_code");
    }

    /// <summary>
    /// Rebuilds the inbox message for an asteroid campaign. The old message is removed, and a new
    /// one is added only while start &lt;= now &lt; end and the campaign is not yet marked in
    /// user/campaign. No event is raised here.
    /// </summary>
    internal void CheckAsteroidCampaignInboxMessage(int code, int objectId)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(code);
        if (config == null)
        {
            return;
        }

        int campaignStart = (int)config.GetValueOrDefault("campaign_start", 0);
        // The campaign end is read from the at value of the asteroid map object, not from the
        // config.
        int campaignEnd = GetFromOurWorldNoDry("map", objectId.ToString(), "at");
        int now = MonoSingleton<SyncQueue>.get.serverTimeSec;
        int campaignId = (int)config.GetValueOrDefault("campaign_id", 0);

        string campaignIdStr = string.Format("campaign_{0}", campaignId);
        SyncData.InboxMessage message = _inboxActions.Find((SyncData.InboxMessage a) => {
            return a.questId == campaignIdStr;
        });
        // An existing message keeps its applied_at, so re-adding it does not move it to the top of
        // the time-sorted inbox.
        long appliedAt = message == null ? MonoSingleton<SyncQueue>.get.serverTime : message.applied_at;
        if (message != null)
        {
            _inboxActions.Remove(message);
        }

        // If the campaign is inactive, the old message stays removed and nothing replaces it.
        bool campaignActive = now >= campaignStart && now < campaignEnd && GetFromOurWorldNoDry("user", "campaign", campaignId.ToString()) == 0;
        if (!campaignActive)
        {
            return;
        }

        string title = L10N.GetLocalizedL10NInfo(string.Format("inbox_campaign_{0}_title", campaignId), false);
        string text = L10N.GetLocalizedL10NInfo(string.Format("inbox_campaign_{0}_text", campaignId), false);
        // The handler method comes from _asteroidToShowOnMap, with ShowAsteroidMap used for codes
        // not in the table.
        AddToInbox(code, true, campaignIdStr, true, false,
            title, null,
            text,
            new string[] { campaignEnd.ToString() },
            GlobalConstants.DialogStrings.Show, DictionaryUtils.GetValueOrDefault(_asteroidToShowOnMap, code, "ShowAsteroidMap"), appliedAt,
            config.GetValueOrDefault("inbox_img", string.Empty).ToString(), SyncData.InboxMessage.Priority.High);
    }

    #region Subscriptions

    /// <summary>
    /// These static helpers read single values from our world through the singleton. Quests count
    /// as started when their status is 1, and missing keys read as 0.
    /// </summary>
    public static bool VideoQuestIsStarted()
    {
        return (ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("quests", VIDEO_REWARD_QUEST_ID.ToString(), "status") == 1);
    }

    public static bool IsVideoReward(int questsId)
    {
        return VIDEO_REWARD_QUEST_ID == questsId;
    }

    public static bool BonusRedminQuestIsStarted()
    {
        return (ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("quests", BONUS_REDMINE_QUEST_ID.ToString(), "status") == 1);
    }

    public static int BonusRedminAvailableTill()
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "other", "bonus_redmin_end_at");
    }

    public static int BonusRedminValue()
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "bonus_redmin", "bonus_value");
    }

    public static int BonusRedminValueByCode(int code)
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "bonus_redmin", code.ToString());
    }

    private static int GetLastRedminAt()
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "stats", "last_redmine_at");
    }

    public static bool SpecialRedminQuestIsStarted()
    {
        return (ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("quests", SPECIAL_REDMINE_QUEST_ID.ToString(), "status") == 1);
    }

    public static int SpecialRedminAvailableTill()
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "special_redmin", "special_redmin_end_at");
    }

    public static int SpecialRedminAvailableAt()
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "special_redmin", "special_redmin_at");
    }

    public static int GetFirstRunAt()
    {
        return ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "stats", "first_run_at");
    }

    public static bool IsSpecialRedminAvailableByCode(String code)
    {
        return SpecialRedminQuestIsStarted() && (ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "special_redmin", code) != 0);
    }

    /// <summary>
    /// Copies the shop_inventory entries into a new dictionary, reading each one through
    /// GetFromOurWorldNoDry, so non-int counts become 0. Returns null when our world, user or the
    /// inventory is missing.
    /// </summary>
    public Dictionary<string, int> GetShopInventory()
    {
        if (our_world == null)
        {
            return null;
        }

        object o1 = DictionaryUtils.GetValueOrDefault(our_world, "user");
        if (o1 == null)
        {
            return null;
        }

        Dictionary<string, object> o2 = DictionaryUtils.GetValueOrDefault(o1 as Dictionary<string, object>, "shop_inventory") as Dictionary<string, object>;
        if (o2 == null)
        {
            return null;
        }

        Dictionary<string, int> result = new Dictionary<string, int>();
        foreach (var kvp in o2)
        {
            result[kvp.Key] = GetFromOurWorldNoDry("user", "shop_inventory", kvp.Key);
        }

        return result;
    }

    #endregion

    /// <summary>
    /// The flag is read from our world, or from world while our_world is null. A missing completed
    /// key counts as not completed.
    /// </summary>
    public bool TutorialCompleted()
    {
        if(IsStreamingDefence())
        {
            return true;
        }

        bool tutorialCompleted = true;
        ExecuteOnWorld(our_world ?? world, () => {
            tutorialCompleted = !(Get("user", "tutor", "completed") == 0);
        });
        return tutorialCompleted;
    }
}
