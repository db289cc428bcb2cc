/*
 * Plays back a recorded battle from the deploy log held in LibModel.
 * InitForBattleBeforeViewInitBase parses the DeployedUnits entries. It writes logged limits,
 * resources, heroes, buffs and unit counts into the world dictionaries, and it fills _deployData
 * with one entry per deploy. InitUnitsForReplay then matches each entry to a pre-created unit or
 * hero and puts it into DeployWaitingState for its logged time. Camera waypoints from the model
 * play through a CameraPlayer until a touch or StopCameraJobs stops them. For streaming defence, a
 * job asks the server for new log chunks every 20 seconds, and ProcessDeployLog adds only deploys
 * newer than _lastAt as new units.
 */
using System;
using System.Collections;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
public class ReplayViewHelper : BattleViewHelperBase
{
	/// <summary>
	/// One parsed deploy from the log, filled by AddDeployData from the action's keys.
	/// </summary>
	private struct DeployData
	{
		public int Code;
		/// <summary>
		/// Offset in the log's "at" units, added to BattleStartedTime to get the absolute deploy
		/// time.
		/// </summary>
		public int DeployTime;
		public Int2 DeployPosition;
		public bool Hero;
		public int HeroId;
		public int PerkUnitCode;
		public int TargetId;
		public bool SquadUnit;

		public DeployData(int code, int deployTime, Int2 deployPosition, bool hero, int heroId, int perkUnitCode, int targetId, bool squadUnit)
		{
			Code = code;
			DeployTime = deployTime;
			DeployPosition = deployPosition;
			Hero = hero;
			HeroId = heroId;
			PerkUnitCode = perkUnitCode;
			TargetId = targetId;
			SquadUnit = squadUnit;
		}
	}

	private const long DELAY_BEFORE_REPLAY_BEGINS = 1000L;

	private const long DELAY_BEFORE_REPLAY_BEGINS_TUTORIAL = 1000L;

	/// <summary>
	/// Stays false until the first parse finishes. While false, the parse resets "army" and
	/// "online" and AddUnitsToWorld builds fresh unit entries instead of adding to existing counts.
	/// </summary>
	private bool _worldInited;

	/// <summary>
	/// Cleared at the start of every parse, so after a streaming re-parse it holds only the deploys
	/// from that pass.
	/// </summary>
	private List<DeployData> _deployData = new List<DeployData>();

	private CameraPlayer _player;

	/// <summary>
	/// Highest "at" among the regular deploys parsed so far. It starts at -1 so a deploy at 0 is
	/// accepted on the first pass. Later passes skip any deploy at or below it, so each streamed
	/// chunk adds only new deploys.
	/// </summary>
	private int _lastAt = -1;

	/// <summary>
	/// Set by StopCameraJobs and not reset in this class. Once set, ProcessDeployLog stops adding
	/// waypoints.
	/// </summary>
	private bool _stopCalled;

	private Job _streamingDefenceRequestJob;

	public ReplayViewHelper()
	{
		TimeForCollect = ClassSingleton<LibModel>.get.ReplayFixedCollect;
	}

	/// <summary>
	/// Kills the chunk-request job first so no request goes out during teardown. Then it updates
	/// results, starts clearing, validates the replay, sends the campaign defence action and ends
	/// the battle.
	/// </summary>
	public override void FinishBattle(BattleMapView battleMapView)
	{
		JobHelper.kill_job(_streamingDefenceRequestJob);
		battleMapView.UpdateBattleResults(true, null);
		battleMapView.BeginClearJob();
		CheckReplay(battleMapView);
		ExecuteCampaignDefenceAction(battleMapView);
		battleMapView.OnBattleEnd();
	}

	private void ExecuteCampaignDefenceAction(BattleMapView battleMapView)
	{
		if (!ClassSingleton<LibModel>.get.CampaignDefence)
		{
			return;
		}
		battleMapView.UpdateHeroesDamage();
		CampaignDefenceBattleAction campaignDefenceBattleAction = new CampaignDefenceBattleAction(battleMapView.DamageDone, battleMapView.DefendersLost, battleMapView.DefenderHeroesDamage, battleMapView.TowersWithLimitedShots, battleMapView.AsteroidId, battleMapView.MissionCode, battleMapView.IsOneStar);
		// A battle ended immediately is reported with asteroid_id 0 and loss 1 on top of the
		// constructor's values.
		if (battleMapView.EndBattleImmediatelyCalled)
		{
			campaignDefenceBattleAction.AddParameter("asteroid_id", 0);
			campaignDefenceBattleAction.AddParameter("loss", 1);
		}
		campaignDefenceBattleAction.Execute(false, true, true, true);
		battleMapView.SendActions(false);
	}

	public override ToolBase GetTool(BattleMapView battleMapView)
	{
		ReplayTool replayTool = new ReplayTool(battleMapView);
		replayTool.SetupTool();
		return replayTool;
	}

	public override void BeginBattleInitUnits(BattleMapView battleMapView)
	{
		InitUnitsForReplay(battleMapView);
	}

	public virtual void CheckReplay(BattleMapView battleMapView)
	{
		if (!AreReplayBattleResultsEqualToReplayInfo(battleMapView))
		{
			MonoSingleton<StatUtils>.get.sendReplayError(ClassSingleton<LibModel>.get.ReplayIdent);
		}
	}

	/// <summary>
	/// Returns true without comparing anything while the tutorial is unfinished, while the battle
	/// has not ended, or after an immediate end. Otherwise stars must match exactly, the losses
	/// must not exceed the recorded ones, and with at least one recorded star the resources must
	/// stay within the configured tolerance while crystal must match exactly. Example: recorded
	/// minerals 1000, replay 1003, tolerance 5 gives a difference of 3, so the check passes.
	/// </summary>
	public static bool AreReplayBattleResultsEqualToReplayInfo(BattleMapView battleMapView)
	{
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return true;
		}
		if (!battleMapView.BattleEnded)
		{
			return true;
		}
		if (battleMapView.EndBattleImmediatelyCalled)
		{
			return true;
		}
		if (App.TEST_CHECK_MODE && BattleLogBuilder.Instance().ErrorWas)
		{
			return false;
		}
		if (battleMapView.Stars != ClassSingleton<LibModel>.get.ReplayEarnedStars)
		{
			return false;
		}
		// Only losing more units than recorded fails; fewer losses pass.
		if (GetLostUnitsCount(battleMapView.LostUnits) > GetLostUnitsCount(ClassSingleton<LibModel>.get.ReplayLostUnits))
		{
			return false;
		}
		if (ClassSingleton<LibModel>.get.ReplayEarnedStars > 0)
		{
			if (Math.Abs(battleMapView.MineralsEarned - ClassSingleton<LibModel>.get.ReplayEarnedMinerals) > ConfigConstants.check_replay_resources_allowed_difference)
			{
				return false;
			}
			if (Math.Abs(battleMapView.UraniumEarned - ClassSingleton<LibModel>.get.ReplayEarnedUranium) > ConfigConstants.check_replay_resources_allowed_difference)
			{
				return false;
			}
			if (Math.Abs(battleMapView.GoldOreEarned - ClassSingleton<LibModel>.get.ReplayEarnedGoldOre) > ConfigConstants.check_replay_gold_ore_allowed_difference)
			{
				return false;
			}
			if (battleMapView.Crystal != ClassSingleton<LibModel>.get.ReplayEarnedCrystal)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Sums every value, so {a:2, b:3} gives 5; a null dictionary gives 0.
	/// </summary>
	protected static int GetLostUnitsCount<T>(Dictionary<T, int> LostUnits)
	{
		if (LostUnits == null)
		{
			return 0;
		}
		int count = 0;
		foreach (KeyValuePair<T, int> LostUnit in LostUnits)
		{
			count += LostUnit.Value;
		}
		return count;
	}

	public override void SaveDataBeforeBattleAndStartMusic(BattleMapView battleMapView)
	{
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			MonoSingleton<MusicManager>.get.StartBattleMusic();
		}
		else
		{
			MonoSingleton<MusicManager>.get.StartScanMusic();
		}
		battleMapView.SaveReplayLength();
	}

	/// <summary>
	/// Reads every field with a default of 0. The squad and hero flags are true only when the value
	/// is exactly 1. Non-hero deploys bump a per-code count in units or squadUnits, which
	/// AddUnitsToWorld later writes into the world so that enough units exist to be matched. Hero
	/// deploys are not counted.
	/// </summary>
	private void AddDeployData(SyncData.DeployAction action, int unitCode, Dictionary<int, int> units, Dictionary<int, int> squadUnits)
	{
		int deployTime = (int)DictionaryUtils.GetValueOrDefault(action, "at", 0);
		int x = (int)DictionaryUtils.GetValueOrDefault(action, "x", 0);
		int y = (int)DictionaryUtils.GetValueOrDefault(action, "y", 0);
		bool squad = (int)DictionaryUtils.GetValueOrDefault(action, "squad", 0) == 1;
		bool hero = (int)DictionaryUtils.GetValueOrDefault(action, "hero", 0) == 1;
		int heroId = (int)DictionaryUtils.GetValueOrDefault(action, "hero_id", 0);
		int perkUnitCode = (int)DictionaryUtils.GetValueOrDefault(action, "perk_unit_code", 0);
		int targetId = (int)DictionaryUtils.GetValueOrDefault(action, "target_id", 0);
		if (!hero)
		{
			Dictionary<int, int> counts = (!squad) ? units : squadUnits;
			if (!counts.ContainsKey(unitCode))
			{
				counts.Add(unitCode, 0);
			}
			counts[unitCode] = counts[unitCode] + 1;
		}
		_deployData.Add(new DeployData(unitCode, deployTime, new Int2(x, y, true), hero, heroId, perkUnitCode, targetId, squad));
	}

	/// <summary>
	/// Hero entries are matched by hero id. Other entries take the first unit under their code, in
	/// Units or SquadUnits, whose DeployScheduled is still false, so two deploys of one code claim
	/// two different units in log order. An entry with no list for its code, or no free unit, is
	/// skipped.
	/// </summary>
	public void InitUnitsForReplay(BattleMapView battleMapView)
	{
		for (int i = 0; i < _deployData.Count; i++)
		{
			if (_deployData[i].Hero)
			{
				InitHero(battleMapView, _deployData[i]);
				continue;
			}
			SortedDictionary<int, List<MapObject>> unitsByCode = (!_deployData[i].SquadUnit) ? battleMapView.Units : battleMapView.SquadUnits;
			List<MapObject> candidates = DictionaryUtils.GetValueOrDefault<int, List<MapObject>>(unitsByCode, _deployData[i].Code, null);
			if (candidates == null)
			{
				continue;
			}
			MapObject unit = candidates.Find((MapObject u) => u is Unit && !(u as Unit).DeployScheduled);
			if (unit != null)
			{
				InitUnitForReplay(battleMapView, unit, _deployData[i]);
			}
		}
		// Passes false here, while Clear and StopCameraJobsOnTouch pass true.
		if (GameCamera.isInstantinated)
		{
			GameCamera.get.heightControl.CheckOutback(false);
		}
	}

	private void InitUnitForReplay(BattleMapView battleMapView, MapObject unit, DeployData deployData)
	{
		SetDeployWaitingState(battleMapView, unit, deployData);
	}

	private void InitHero(BattleMapView battleMapView, DeployData deployData)
	{
		// A hero whose ObjectId does not match the logged hero_id is left uninitialised.
		Hero hero = battleMapView.AttackerHeroes.Find((MapObject h) => h.ObjectId == deployData.HeroId) as Hero;
		if (!(hero == null))
		{
			InitUnitForReplay(battleMapView, hero, deployData);
			hero.SummonedUnitsCode = deployData.PerkUnitCode;
		}
	}

	/// <summary>
	/// A perk gets its deploy offset and a target chosen by subtype. A ControlPerk targets by
	/// TargetId and HeroId, a FocusPerk targets the position, and a HeroPerk binds to the attacker
	/// hero. Every unit then waits until BattleStartedTime + DeployTime; for example, a start of
	/// 5000 and "at" 1200 give 6200. Setting DeployScheduled hides the unit from later matching in
	/// InitUnitsForReplay.
	/// </summary>
	private void SetDeployWaitingState(BattleMapView battleMapView, MapObject unit, DeployData deployData)
	{
		if (unit.GetObjectType() == MapObjectType.Perk)
		{
			(unit as Perk).DeployOffsetTime = deployData.DeployTime;
			if (unit is ControlPerk)
			{
				battleMapView.SetHeroControlPerkTarget(unit as ControlPerk, deployData.TargetId, deployData.HeroId);
			}
			else if (unit is FocusPerk)
			{
				battleMapView.SetFocusTarget(unit as FocusPerk, deployData.DeployPosition);
			}
			else if (unit is HeroPerk)
			{
				(unit as HeroPerk).PerkHero = battleMapView.AttackerHeroes.Find((MapObject h) => h.ObjectId == deployData.HeroId);
			}
		}
		(unit as Unit).SetState(new DeployWaitingState(unit, battleMapView.BattleStartedTime + deployData.DeployTime, deployData.DeployPosition), false);
		(unit as Unit).DeployScheduled = true;
		battleMapView.AddDeployedUnit(unit.Code);
	}

	public override void StartCameraJobs(BattleMapView battleMapView, bool anyTouchHappend)
	{
		if (!anyTouchHappend)
		{
			// Waypoint playback starts only when no touch has happened yet.
			PlayWaypoints();
		}
	}

	public override void Clear()
	{
		zalleZo.Debug(this, "Clear()");
		base.Clear();
		if (GameCamera.isInstantinated)
		{
			GameCamera.get.heightControl.CheckOutback(true);
		}
		JobHelper.kill_job(_streamingDefenceRequestJob);
	}

	/// <summary>
	/// Used only once the tutorial is completed; the tutorial path sets a fixed 1000.
	/// </summary>
	protected virtual long GetDelayBeforeReplay()
	{
		return 1000L;
	}

	/// <summary>
	/// The keys of DeployedUnits are either special section keys or unit codes written as text. The
	/// special sections rewrite world or view state. Every other key goes through the deploy
	/// branch, where actions are squad deploys or regular unit deploys.
	/// </summary>
	public override void InitForBattleBeforeViewInitBase(BattleMapView battleMapView, Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		ClearAllPlannedData();
		// _lastAt stays the old threshold for the whole pass, and this local collects the new
		// maximum, which is stored at the end.
		int lastAt = _lastAt;
		Dictionary<int, int> units = new Dictionary<int, int>();
		Dictionary<int, int> squadUnits = new Dictionary<int, int>();
		// On the first pass, army and online are replaced with empty dictionaries so that they
		// hold only the units from the log.
		if (!_worldInited)
		{
			unitsWorld["army"] = new Dictionary<string, object>();
			unitsWorld["online"] = new Dictionary<string, object>();
		}
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			battleMapView.TimeBeforeBattleBegins = GetDelayBeforeReplay();
		}
		else
		{
			battleMapView.TimeBeforeBattleBegins = 1000L;
		}
		if (ClassSingleton<LibModel>.get.DeployedUnits != null)
		{
			// Stays 0 unless a RETREAT_AT entry sets it. After the loop, 0 together with
			// RetreatSavedInLogs calls NoRetreat(true, false).
			long deployTime = 0L;
			foreach (KeyValuePair<string, SyncData.DeployAction[]> deployedUnit in ClassSingleton<LibModel>.get.DeployedUnits)
			{
				int unitCode;
				// On failure unitCode becomes 0. Non-numeric keys reaching the deploy branch are
				// used only for squad entries.
				bool isUnitCode = int.TryParse(deployedUnit.Key, out unitCode);
				SyncData.DeployAction[] actions = deployedUnit.Value;
				foreach (SyncData.DeployAction deployAction in actions)
				{
					if (deployedUnit.Key == BattleAction.ATTACKER_LIMITS_KEY)
					{
						// The values are written into our_world["user"] first, so the Get calls
						// below read the logged limits or resources back into UserInfo.
						Dictionary<string, object> user = ClassSingleton<LibModel>.get.our_world["user"] as Dictionary<string, object>;
						if (deployAction.ContainsKey("limits"))
						{
							user["limits"] = deployAction["limits"];
							MonoSingleton<UserInfo>.get.uraniumLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "uranium");
							MonoSingleton<UserInfo>.get.mineralsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "minerals");
							MonoSingleton<UserInfo>.get.goldOreLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "gold_ore");
						}
						else if (deployAction.ContainsKey("resources"))
						{
							user["resources"] = deployAction["resources"];
							MonoSingleton<UserInfo>.get.minerals = ClassSingleton<LibModel>.get.Get("user", "resources", "minerals");
							MonoSingleton<UserInfo>.get.uranium = ClassSingleton<LibModel>.get.Get("user", "resources", "uranium");
							MonoSingleton<UserInfo>.get.gold_ore = ClassSingleton<LibModel>.get.Get("user", "resources", "gold_ore");
						}
					}
					else if (deployedUnit.Key == BattleAction.HEROES_KEY)
					{
						if (deployAction.ContainsKey(BattleAction.HEROES_KEY))
						{
							unitsWorld["heroes"] = deployAction[BattleAction.HEROES_KEY];
							ClassSingleton<LibModel>.get.our_world["heroes"] = deployAction[BattleAction.HEROES_KEY];
						}
					}
					else if (deployedUnit.Key == BattleAction.SHIP_KEY)
					{
						battleMapView.SetAttackerShipCode((int)DictionaryUtils.GetValueOrDefault(deployAction, "code", -1));
					}
					else if (deployedUnit.Key == BattleAction.ATTACKER_BUFFS_KEY)
					{
						if (deployAction.ContainsKey(BattleAction.ATTACKER_BUFFS_KEY))
						{
							ReadBuffs(unitsWorld, ClassSingleton<LibModel>.get.our_world, "buffs", deployAction[BattleAction.ATTACKER_BUFFS_KEY]);
						}
						if (deployAction.ContainsKey(BattleAction.ATTACKER_BUFFS_BOOST_KEY))
						{
							ReadBuffs(unitsWorld, ClassSingleton<LibModel>.get.our_world, "buffs_boosts", deployAction[BattleAction.ATTACKER_BUFFS_BOOST_KEY]);
						}
					}
					else if (deployedUnit.Key == BattleAction.SAVE_BATTLE_KEY)
					{
						battleMapView.NoRetreat((bool)DictionaryUtils.GetValueOrDefault(deployAction, "saved", false), true);
					}
					else if (deployedUnit.Key == BattleAction.RETREAT_AT_KEY)
					{
						deployTime = (long)DictionaryUtils.GetValueOrDefault(deployAction, "at", 0);
						// The first argument is true when the logged retreat time is 0.
						battleMapView.RetreatWas(deployTime == 0L, deployTime);
					}
					else
					{
						int at = (int)DictionaryUtils.GetValueOrDefault(deployAction, "at", 0);
						// Skips a deploy already handled in an earlier pass.
						if (_lastAt >= at)
						{
							continue;
						}
						if (at > lastAt)
						{
							lastAt = at;
						}
						// Squad deploys carry a badge, and an entry without a badge dictionary is
						// skipped. Missing or null badge strings become empty, and missing colours
						// become 0.
						bool isSquad = (int)DictionaryUtils.GetValueOrDefault(deployAction, "this_is_squad", 0) == 1;
						if (isSquad)
						{
							int period = (int)DictionaryUtils.GetValueOrDefault(deployAction, "period", 0);
							Dictionary<string, object> badgeData = DictionaryUtils.GetValueOrDefault(deployAction, "badge") as Dictionary<string, object>;
							if (badgeData == null)
							{
								continue;
							}
							int x = (int)DictionaryUtils.GetValueOrDefault(deployAction, "x", 0);
							int y = (int)DictionaryUtils.GetValueOrDefault(deployAction, "y", 0);
							SyncData.Badge badge = new SyncData.Badge();
							object back = DictionaryUtils.GetValueOrDefault(badgeData, "b", string.Empty);
							badge.back = ((back == null) ? string.Empty : back.ToString());
							object decor = DictionaryUtils.GetValueOrDefault(badgeData, "d", string.Empty);
							badge.decor = ((decor == null) ? string.Empty : decor.ToString());
							object image = DictionaryUtils.GetValueOrDefault(badgeData, "i", string.Empty);
							badge.image = ((image == null) ? string.Empty : image.ToString());
							badge.back_color = (int)DictionaryUtils.GetValueOrDefault(badgeData, "bc", 0);
							badge.decor_color = (int)DictionaryUtils.GetValueOrDefault(badgeData, "dc", 0);
							badge.image_color = (int)DictionaryUtils.GetValueOrDefault(badgeData, "ic", 0);
							battleMapView.AttackerSquadCode = unitCode;
							battleMapView.InstantiateSquadDeployEffect(at, badge, period, new Int2(x, y, true));
						}
						else
						{
							// A break leaves the loop over this key's actions. An "ignore" action,
							// or any regular deploy under a non-numeric key, therefore drops every
							// later action under the same key. lastAt has already counted this
							// action.
							if (!isUnitCode || (int)DictionaryUtils.GetValueOrDefault(deployAction, "ignore", 0) == 1)
							{
								break;
							}
							AddDeployData(deployAction, unitCode, units, squadUnits);
						}
					}
				}
			}
			// Regular counts go under "army" and squad counts under "online".
			AddUnitsToWorld(unitsWorld, units, "army", false);
			AddUnitsToWorld(unitsWorld, squadUnits, "online", true);
			if (AIVersionHelper.RetreatSavedInLogs() && deployTime == 0L)
			{
				battleMapView.NoRetreat(true, false);
			}
		}
		_lastAt = lastAt;
		_worldInited = true;
	}

	private void ReadBuffs(Dictionary<string, object> unitsWorld, Dictionary<string, object> ourWorld, string sectionName, object v)
	{
		unitsWorld[sectionName] = v;
		ourWorld[sectionName] = v;
	}

	/// <summary>
	/// Squad counts are added into section["dntu"], keyed by the code as a string. Regular counts
	/// go into a per-code entry's "count". On the first pass a fresh entry replaces any existing
	/// one; on later passes the new count adds to it. Example: "12" holds count 3 and this pass
	/// adds 2 of code 12, giving 5. A null unitsWorld writes nothing.
	/// </summary>
	private void AddUnitsToWorld(Dictionary<string, object> unitsWorld, Dictionary<int, int> units, string worldKey, bool squadUnits)
	{
		if (unitsWorld == null)
		{
			return;
		}
		Dictionary<string, object> section = DictionaryUtils.GetValueOrDefault(unitsWorld, worldKey) as Dictionary<string, object>;
		Dictionary<string, object> dictionaryToAdd;
		if (section == null)
		{
			section = new Dictionary<string, object>();
			unitsWorld[worldKey] = section;
		}
		dictionaryToAdd = null;
		if (squadUnits)
		{
			string squadKey = "dntu";
			dictionaryToAdd = (DictionaryUtils.GetValueOrDefault(section, squadKey) as Dictionary<string, object>);
			if (dictionaryToAdd == null)
			{
				dictionaryToAdd = new Dictionary<string, object>();
			}
			section[squadKey] = dictionaryToAdd;
		}
		foreach (KeyValuePair<int, int> unit in units)
		{
			string key = unit.Key.ToString();
			if (squadUnits)
			{
				dictionaryToAdd[key] = (int)DictionaryUtils.GetValueOrDefault(dictionaryToAdd, key, 0) + unit.Value;
				continue;
			}
			Dictionary<string, object> unitEntry = (!_worldInited) ? new Dictionary<string, object>() : (DictionaryUtils.GetValueOrDefault(section, key) as Dictionary<string, object>);
			if (unitEntry == null)
			{
				unitEntry = new Dictionary<string, object>();
			}
			int count = (int)DictionaryUtils.GetValueOrDefault(unitEntry, "count", 0);
			unitEntry["count"] = count + unit.Value;
			section[key] = unitEntry;
		}
	}

	private void ClearAllPlannedData()
	{
		_deployData.Clear();
	}

	public override void InitForBattleAfterViewInitBase(BattleMapView battleMapView, Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		// The battle timer runs for the recorded replay length.
		battleMapView.TimeForBattle = ClassSingleton<LibModel>.get.ReplayLength;
	}

	public override void StopCameraJobs()
	{
		_stopCalled = true;
		if (_player != null)
		{
			_player.Stop();
		}
	}

	public override void StopCameraJobsOnTouch()
	{
		StopCameraJobs();
		if (GameCamera.isInstantinated)
		{
			GameCamera.get.heightControl.CheckOutback(true);
		}
	}

	/// <summary>
	/// Model keys are converted to long with Convert.ToInt64 for CameraPlayer.
	/// </summary>
	private Dictionary<long, Waypoint> GetWaypointsFromModel()
	{
		Dictionary<long, Waypoint> waypoints = new Dictionary<long, Waypoint>();
		foreach (KeyValuePair<string, Waypoint> cameraWaypoint in ClassSingleton<LibModel>.get.CameraWaypoints)
		{
			waypoints.Add(Convert.ToInt64(cameraWaypoint.Key), cameraWaypoint.Value);
		}
		return waypoints;
	}

	/// <summary>
	/// With no player yet, this starts playback; otherwise it appends the model's waypoints as
	/// tracks to the running player.
	/// </summary>
	public override void AddWaypoints()
	{
		if (_player == null)
		{
			PlayWaypoints();
		}
		else if (ClassSingleton<LibModel>.get.CameraWaypoints != null && ClassSingleton<LibModel>.get.CameraWaypoints.Count > 0)
		{
			Dictionary<long, Waypoint> waypointsFromModel = GetWaypointsFromModel();
			if (waypointsFromModel.Count > 0)
			{
				_player.AddTracks(waypointsFromModel);
			}
		}
	}

	/// <summary>
	/// A player is created only when the model has at least one waypoint; otherwise _player stays
	/// null.
	/// </summary>
	private void PlayWaypoints()
	{
		if (ClassSingleton<LibModel>.get.CameraWaypoints != null && ClassSingleton<LibModel>.get.CameraWaypoints.Count > 0)
		{
			Dictionary<long, Waypoint> waypointsFromModel = GetWaypointsFromModel();
			if (waypointsFromModel.Count > 0)
			{
				_player = new CameraPlayer(waypointsFromModel);
				_player.Play();
			}
		}
	}

	/// <summary>
	/// Polling starts only for streaming defence without a full log. Any previous job is killed
	/// first, so one job runs at a time.
	/// </summary>
	public override void AfterBattleBegan(BattleMapView battleMapView)
	{
		if (ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.get.FullLog && ClassSingleton<LibModel>.get.StreamingDefence)
		{
			JobHelper.kill_job(_streamingDefenceRequestJob);
			_streamingDefenceRequestJob = new Job(StreamingDefenceRequestRoutine(battleMapView));
		}
	}

	/// <summary>
	/// Checks every frame until the battle ends, the full log arrives or streaming stops. The first
	/// request comes 20 seconds of real time after start, unaffected by time scale, and each later
	/// one comes 20 seconds after the one before.
	/// </summary>
	private IEnumerator StreamingDefenceRequestRoutine(BattleMapView battleMapView)
	{
		float timeAt = UnityEngine.Time.realtimeSinceStartup + 20f;
		while (!battleMapView.BattleEnded && (!ClassSingleton<LibModel>.get.FullLog && ClassSingleton<LibModel>.get.IsStreamingDefence()))
		{
			yield return null;
			if (UnityEngine.Time.realtimeSinceStartup >= timeAt && !battleMapView.BattleEnded && !ClassSingleton<LibModel>.get.FullLog && ClassSingleton<LibModel>.get.IsStreamingDefence())
			{
				zalleZo.Info(this, "REQUESTING a new streaming replay chunk");
				timeAt = UnityEngine.Time.realtimeSinceStartup + 20f;
				SendGetNewDeployLogRequest();
			}
		}
		zalleZo.Debug(this, string.Format("REPLAY CHUNKS JOB COMPLETED. Battle ended = {0} FullLog = {1} StreamingDefence = {2}", battleMapView.BattleEnded, ClassSingleton<LibModel>.get.FullLog, ClassSingleton<LibModel>.get.IsStreamingDefence()));
	}

	/// <summary>
	/// Builds an immediate server request flagged for either the SW variant, with the defender uid,
	/// or plain streaming defence. The world id comes from the last response with an opponent.
	/// Nothing is sent when SyncQueue does not exist.
	/// </summary>
	public override void SendGetNewDeployLogRequest()
	{
		SyncData.SystemRequest systemRequest = new SyncData.SystemRequest();
		systemRequest.immediate_request = true;
		if (ClassSingleton<LibModel>.get.StreamingDefenceSW)
		{
			systemRequest.streaming_defence_playing_sw = true;
			systemRequest.streaming_defence_playing_sw_defender_uid = ClassSingleton<LibModel>.get.StreamingDefenceSWDefenderUID;
		}
		else
		{
			systemRequest.streaming_defence_playing = true;
		}
		systemRequest.streaming_defence_world_id = ClassSingleton<LibModel>.get.OpponentWorldIdFromLastResponseWithOpponent;
		if (SyncQueue.isInstantinated)
		{
			MonoSingleton<SyncQueue>.get.SendAction(systemRequest, ActionType.server);
		}
	}

	/// <summary>
	/// Re-parses the log into a throwaway world dictionary with null map objects, which leaves only
	/// deploys newer than _lastAt in _deployData. Non-hero entries are created as new units through
	/// AddUnitToBattle rather than matched to existing ones, then scheduled like the others.
	/// </summary>
	public override void ProcessDeployLog(BattleMapView battleMapView)
	{
		InitForBattleBeforeViewInitBase(battleMapView, null, new Dictionary<string, object>());
		for (int i = 0; i < _deployData.Count; i++)
		{
			DeployData deployData = _deployData[i];
			if (deployData.Hero)
			{
				InitHero(battleMapView, deployData);
			}
			else
			{
				Unit unit = battleMapView.AddUnitToBattle(deployData.Code, deployData.DeployTime, deployData.DeployPosition, deployData.DeployPosition, false, false, deployData.SquadUnit, false, deployData.HeroId != 0, false, null);
				InitUnitForReplay(battleMapView, unit, deployData);
			}
		}
		if (!_stopCalled)
		{
			AddWaypoints();
		}
	}
}
