/*
 * Collects one battle's event log in memory, with separate lists per battle, unit and building.
 * Unit and building times are stored relative to the battle start. A shared instance from
 * Instance() receives the Add calls, and each entry type's ToString gives a compact
 * slash-separated form. On stage, or when full logs are sent, unit and building entries are also
 * appended to LOG as key:entry; pairs. During stage replays that text is checked against the
 * stored battle log to flag a mismatch. Clear resets everything and drops unit, building and squad
 * entries until the next S battle entry.
 */
using System.Collections.Generic;
using System;
using System.Text;

public class BattleLogBuilder
{
    private BattleLogBuilder()
    {
        
    }

    /// <summary>
    /// Created on the first call and reused afterwards. Clear empties this instance rather than
    /// replacing it.
    /// </summary>
    public static BattleLogBuilder Instance()
    {
        if (_log == null)
            _log = new BattleLogBuilder();
        return _log;
    }

    private const string BATTLE_KEY = "battle";
    private long _battleStartedTime;
    private long _battleEndTime;
    public long BattleStartedTime { get {return _battleStartedTime;} }
    /// <summary>
    /// Falls back to the start time until an E entry arrives, so a duration computed from the two
    /// is zero rather than negative.
    /// </summary>
    public long BattleEndTime { get { return _battleEndTime != 0 ? _battleEndTime : _battleStartedTime; } }
    /// <summary>
    /// Within this class, only the single key "battle" is used.
    /// </summary>
    public Dictionary<string, List<LogEntry>> BattleLog = new Dictionary<string, List<LogEntry>>();
    public Dictionary<string, List<LogEntry>> UnitsLog = new Dictionary<string, List<LogEntry>>();
    public Dictionary<string, List<LogEntry>> BuildingsLog = new Dictionary<string, List<LogEntry>>();
    /// <summary>
    /// Counts D unit entries. The two counters below are only zeroed by Clear within this class.
    /// </summary>
    public int UnitsDeployed;
    public int DefendersDeployed;
    public int IgnoreDeployUnitsDeployed;
    /// <summary>
    /// Holds only the latest squad deploy, since each Sq call replaces it. It is never added to
    /// UnitsLog or LOG.
    /// </summary>
    public LogEntry SquadDeploy;
    public StringBuilder LOG = new StringBuilder();
    private char ID_SEPARATOR = ':';
    private char LOGS_SEPARATOR = ';';
    private bool _errorWas;
    /// <summary>
    /// Set by Clear and reset by an S battle entry. While it is set, unit, building and squad
    /// entries are dropped.
    /// </summary>
    private bool _logEnded;

    private static BattleLogBuilder _log = null;

    /// <summary>
    /// S sets the base for every relative time, and E sets the end. Battle entries keep absolute
    /// timestamps and never go into LOG.
    /// </summary>
    public void AddBattleEntry(long timeStamp, BattleLogAction action)
    {
        if (!BattleLog.ContainsKey(BATTLE_KEY))
            BattleLog.Add(BATTLE_KEY, new List<LogEntry>());
        LogEntryBattle le = new LogEntryBattle(timeStamp, action);
        BattleLog[BATTLE_KEY].Add(le);

        if (action == BattleLogAction.S)
        {
            _logEnded = false;
            _battleStartedTime = timeStamp;
        }
        else if (action == BattleLogAction.E)
        {
            _battleEndTime = timeStamp;
        }

        // The replay comparison runs only on stage builds, once for each battle entry.
        if (!Feature.IsItStage())
            return;

        CompareLogs();
    }

    public void AddEntryUnit(int unitCode, int unitNumber, long timeStamp, UnitLogAction action, bool hero, bool ignoreLog, object param = null, bool squad = false, SyncData.Badge badge = null, int period = 0, int heroId = 0, int targetId = 0, bool ignore = false, int perkUnitCode = 0, string keySuffix = "")
    {
        if (_logEnded)
            return;

        // Joins unit code, "i", number, an optional "g" for ignoreLog, then the suffix. For
        // example, code 12, number 3 and ignoreLog true give "12i3g".
        string key = string.Format("{0}i{1}{2}{3}", unitCode.ToString(), unitNumber.ToString(),
            ignoreLog ? "g" : string.Empty, keySuffix);
        if (!UnitsLog.ContainsKey(key))
            UnitsLog.Add(key, new List<LogEntry>());

        LogEntryUnit le;
        // param must box the type each action expects: an int target for A and an Int2 position
        // for D, M and De. Any other type throws on the cast.
        if (action == UnitLogAction.A)
        {
            // Times are relative to the start, e.g. a stamp of 15300 with a start of 15000 gives
            // 300.
            le = new LogEntryUnitAttack(timeStamp - _battleStartedTime, action, (int)param);
            UnitsLog[key].Add(le);
        }
        else if (action == UnitLogAction.D || action == UnitLogAction.M || action == UnitLogAction.De)
        {
            if (action == UnitLogAction.D)
                UnitsDeployed++;

            Int2 pos = (Int2)param;
            le = new LogEntryUnitMoveDeploy(timeStamp - _battleStartedTime, action, pos.x, pos.y, squad, hero, heroId, targetId, ignore, perkUnitCode);
            UnitsLog[key].Add(le);
        }
        else
        {
            le = new LogEntryUnit(timeStamp - _battleStartedTime, action);
            UnitsLog[key].Add(le);
        }

        log_it(key, le);
    }

    public void AddEntrySquadDeploy(int unitCode, int unitNumber, long timeStamp, UnitLogAction action, object param = null,
        SyncData.Badge badge = null, int period = 0)
    {
        if (_logEnded)
            return;

        // Same key shape as AddEntryUnit, without the ignore marker or suffix. Actions other than
        // Sq are ignored.
        string key = unitCode.ToString() + "i" + unitNumber.ToString();

        if (action == UnitLogAction.Sq)
        {
            var pos = (Int2) param;
            SquadDeploy = new LogEntrySquadDeploy(timeStamp - _battleStartedTime, action, period, badge, pos.x, pos.y, key);
        }
    }

    public void AddEntryBuilding(int objectId, long timeStamp, BuildingLogAction action, object param = null)
    {
        if (_logEnded)
            return;

        string key = objectId.ToString();
        if (!BuildingsLog.ContainsKey(key))
            BuildingsLog.Add(key, new List<LogEntry>());

        LogEntryBuilding le;
        if (action == BuildingLogAction.A)
        {
            // An A entry needs a non-null param, whose string form becomes the target.
            le = new LogEntryBuildingAttack(timeStamp - _battleStartedTime, action, param.ToString());
            BuildingsLog[key].Add(le);
        }
        else
        {
            le = new LogEntryBuilding(timeStamp - _battleStartedTime, action);
            BuildingsLog[key].Add(le);
        }

        log_it(key, le);
    }

    /// <summary>
    /// Appends "key:entry;", e.g. key "12i3" with a move entry gives "12i3:300/M/4.7;".
    /// </summary>
    private void log_it(string key, LogEntry entry)
    {
        // Outside stage builds, LOG grows only when SendFullBattleLog is set.
        if (!Feature.IsItStage() && !DeviceFeatures.SendFullBattleLog)
            return;

        LOG.Append(key);
        LOG.Append(ID_SEPARATOR);
        LOG.Append(entry.ToString());
        LOG.Append(LOGS_SEPARATOR);
    }

    public bool ErrorWas { get { return _errorWas; } }
    /// <summary>
    /// Runs only with CompareReplayInTheEnd set, a replay in progress and a non-empty stored log.
    /// The test is a substring match, so a partial log matching part of the stored one passes. On
    /// the first miss, _errorWas latches and later checks are skipped until Clear. The message
    /// appears only while a battle view with an active tool exists.
    /// </summary>
    private void CompareLogs()
    {
        if (!BattleMapView.CompareReplayInTheEnd)
            return;

        if (_errorWas)
            return;

        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Replay && ClassSingleton<LibModel>.isInstantinated &&
            !string.IsNullOrEmpty(ClassSingleton<LibModel>.get.BattleLog))
        {
            string origJson = LOG.ToString();
            if (!ClassSingleton<LibModel>.get.BattleLog.Contains(origJson))
            {
                _errorWas = true;
                if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleMapView != null && MonoSingleton<App>.get.BattleMapView.ActiveTool != null)
                {
                    MonoSingleton<App>.get.ShowMessage("BATTLE LOG MISMATCH", MessageDetailsType.Critical);
                }
            }
        }
    }

    public override string ToString()
    {
        return LOG.ToString();
    }

    /// <summary>
    /// Ignores LOG and SquadDeploy.
    /// </summary>
    public bool IsEmpty { get { return BattleLog.Count == 0 && BuildingsLog.Count == 0 && UnitsLog.Count == 0; } }

    /// <summary>
    /// Also sets _logEnded, so entries that arrive late from a finished battle are dropped until a
    /// new S entry.
    /// </summary>
    public void Clear()
    {
        _logEnded = true;
        _battleStartedTime = 0;
        _battleEndTime = 0;
        LOG.Length = 0;
        _errorWas = false;
        UnitsDeployed = 0;
        DefendersDeployed = 0;
        IgnoreDeployUnitsDeployed = 0;
        BattleLog.Clear();
        BuildingsLog.Clear();
        UnitsLog.Clear();
        SquadDeploy = null;
    }
}

/// <summary>
/// Absolute for battle entries, and relative to the battle start for unit and building entries.
/// </summary>
public abstract class LogEntry
{
    public LogEntry(long time)
    {
        TimeStamp = time;
    }

    public long TimeStamp;
}

public class LogEntryBattle : LogEntry
{
    public LogEntryBattle(long time, BattleLogAction action)
        : base(time)
    {
        Action = action;
    }

    public BattleLogAction Action;

    public override string ToString()
    {
        return string.Format("{0}/{1}", TimeStamp.ToString(), Action.ToString());
    }
}
public class LogEntryBuilding : LogEntry
{
    public LogEntryBuilding(long time, BuildingLogAction action) : base(time)
    {
        Action = action;
    }

    public BuildingLogAction Action;

    public override string ToString()
    {
        return string.Format("{0}/{1}", TimeStamp.ToString(), Action.ToString());
    }
}
public class LogEntryBuildingAttack : LogEntryBuilding
{
    public LogEntryBuildingAttack(long time, BuildingLogAction action, string target) : base(time, action)
    {
        TargetIndex = target;
    }

    public string TargetIndex;

    public override string ToString()
    {
        return string.Format("{0}/{1}/{2}", TimeStamp.ToString(), Action.ToString(), TargetIndex);
    }
}
public class LogEntryUnit : LogEntry
{
    public LogEntryUnit(long time, UnitLogAction action) : base(time)
    {
        Action = action;
    }

    public UnitLogAction Action;

    public override string ToString()
    {
        return string.Format("{0}/{1}", TimeStamp.ToString(), Action.ToString());
    }
}

public class LogEntrySquadDeploy : LogEntryUnit
{
    public LogEntrySquadDeploy(long time, UnitLogAction action, int period, SyncData.Badge badge, int x, int y, string key)
        : base(time, action)
    {
        Period = period;
        Badge = badge;
        X = x;
        Y = y;
        Key = key;
    }

    public int Period;
    public int X;
    public int Y;
    public SyncData.Badge Badge;
    public string Key;

    /// <summary>
    /// Writes only time, action and period. Badge, position and key stay in fields.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}/{1}/{2}", TimeStamp.ToString(), Action.ToString(), Period.ToString());
    }
}

public class LogEntryUnitAttack : LogEntryUnit
{
    public LogEntryUnitAttack(long time, UnitLogAction action, int target) : base(time, action)
    {
        TargetId = target;
    }

    public int TargetId;

    public override string ToString()
    {
        return string.Format("{0}/{1}/{2}", TimeStamp.ToString(), Action.ToString(), TargetId.ToString());
    }
}

public class LogEntryUnitMoveDeploy : LogEntryUnit
{
    public LogEntryUnitMoveDeploy(long time, UnitLogAction action, int x, int y, bool squad, bool hero, int heroId, int targetId, bool ignore, int perkUnitCode) : base(time, action)
    {
        X = x;
        Y = y;
        Squad = squad;
        Hero = hero;
        HeroId = heroId;
        TargetId = targetId;
        Ignore = ignore;
	    this.PerkUnitCode = perkUnitCode;
	}

    public int X;
    public int Y;
    public bool Squad;
    public bool Hero;
    public int HeroId;
    public int TargetId;
    public bool Ignore;
	public int PerkUnitCode;

    /// <summary>
    /// Writes time/action/x.y plus optional flags, e.g. "300/D/4.7 sq: 1". HeroId and TargetId are
    /// added without a leading space, e.g. "300/D/4.7h_id: 5".
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append(TimeStamp.ToString());
        sb.Append("/");
        sb.Append(Action.ToString());
        sb.Append("/");
        sb.Append(X.ToString());
        sb.Append(".");
        sb.Append(Y.ToString());
        if (Squad)
            sb.Append(" sq: 1");
        if (Hero)
            sb.Append(" h: 1");
        if (HeroId != 0)
        {
            sb.Append("h_id: ");
            sb.Append(HeroId);
        }
        if (TargetId != 0)
        {
            sb.Append("t_id: ");
            sb.Append(TargetId);
        }
        if (Ignore)
            sb.Append(" ign: 1");
		// Only positive codes are written.
		if (PerkUnitCode > 0)
		{
			sb.Append(" puc: ");
			sb.Append(PerkUnitCode);
		}
        
        return sb.ToString();
    }
}
