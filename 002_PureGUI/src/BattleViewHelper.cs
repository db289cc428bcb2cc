/*
 * Runs the attacker's side of a live battle. Before the fight it copies the player's resources,
 * buffs and heroes into three deploy-action lists, and every action built here passes those lists
 * on. For PVP battles it tracks the camera path and starts a coroutine that saves an intermediate
 * SaveBattleAction every BATTLE_SAVE_PERIOD seconds until the battle ends. FinishBattle stops that
 * saving job and starts an end routine. The end routine waits out an optional delay, then executes
 * the final BattleAction, updates the results and sets or clears the review flag.
 * SaveDataBeforeBattleAndStartMusic has to run before any save or final action, or the snapshot
 * lists are still empty.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleViewHelper : BattleViewHelperBase
{
	private const int TUTORIAL_BATTLE_CAMERAOFFSET_X = -7;
	private const int TUTORIAL_BATTLE_CAMERAOFFSET_Z = -5;

	/// <summary>
	/// Taken once in the constructor and passed unchanged to every intermediate save and to the
	/// final action in EndBattleRoutine, so all of them carry the same id; GetBattleAction passes 0
	/// instead.
	/// </summary>
	private int save_battle_action_id;
	
	/// <summary>
	/// Coroutine handles; each is killed before it is replaced, so at most one job of each kind
	/// runs at a time.
	/// </summary>
	private Job _startMusicJob;
	/// <summary>
	/// Created by the first StartCameraTracking call; until then GetWaypointsTracked yields null
	/// and the actions are built without waypoints.
	/// </summary>
	private WaypointTracker _tracker;
	private Job _battleSaveJob;

	FlyAwayFromAsteroid _away = new FlyAwayFromAsteroid();
	private Job _endBattleJob;

	/// <summary>
	/// Filled by the Save* methods before battle. Nothing here clears them, so a second call
	/// appends a second set of entries.
	/// </summary>
	private List<SyncData.DeployAction> _attackerResources = new List<SyncData.DeployAction>();
	private List<SyncData.DeployAction> _attackerHeroesAsDeployActions = new List<SyncData.DeployAction>();
	private List<SyncData.DeployAction> _attackerBuffs = new List<SyncData.DeployAction>();

    public BattleViewHelper() : base()
	{
		// The collect time is the server time at the moment the helper is constructed, not when
		// the battle ends, and it is reused for every action.
		TimeForCollect = MonoSingleton<SyncQueue>.get.serverTimeSec;
		save_battle_action_id = ActionBase.GetActionId();
	}

    public override void AfterViewInited(BattleMapView battleMapView)
    {
	    base.AfterViewInited(battleMapView);
        // The zoom needs both a command center and a waypoint captured by the base
        // AfterViewInited.
        if (battleMapView.CommandCenter != null && _initialWaypoint != null)
        {
	        var position = battleMapView.CommandCenter.Position.ToVector3_XZ();
            // Worked example: during the tutorial a command center at (20, 30) on XZ gives a zoom
            // target of (13, 25).
            if (!ClassSingleton<LibModel>.get.TutorialCompleted())
            {
                // sorry for magic numbers. we need battle camera in the center of island
                position.x += TUTORIAL_BATTLE_CAMERAOFFSET_X;
                position.z += TUTORIAL_BATTLE_CAMERAOFFSET_Z;
            }

            MonoSingleton<FlyBy>.get.CameraZoomIn(position, battleMapView.GetFlyByPercent());
        }

        // Only non-PVP battles get campaign badges and the pirate look on the command center.
        if (!battleMapView.PVP)
        {
            battleMapView.SetupCampaignBadges();
            
            if (battleMapView.CommandCenter != null)
			{
				PirateLookLikeMaterialSetter.SetPirateLook(battleMapView.CommandCenter.GameObject);
			}
        }
    }
    
    public override void FinishBattle(BattleMapView battleMapView)
	{
		// A test battle never starts EndBattleRoutine. The view closes the battle itself and runs
		// its replay check, so no BattleAction is executed.
		if (ClassSingleton<LibModel>.get.TestBattle)
		{//скип батла если запрошен тест батла
			battleMapView.UpdateBattleResults(false);
			battleMapView.SaveDataForReplayCheck();
			battleMapView.OnBattleEnd();
			battleMapView.RunReplayCheck();
			return;
		}

		if (battleMapView.PVP)
		{
			MonoSingleton<StatUtils>.get.scanBattleEnded();
		}
		
		ExecuteBattleAction(battleMapView);
	}

	private void StartMusic(BattleMapView battleMapView)
	{
		JobHelper.kill_job (_startMusicJob);
		_startMusicJob = new Job(StartMusicRoutine(battleMapView));
	}

	private IEnumerator StartMusicRoutine(BattleMapView battleMapView)
	{
		// Waits one frame before reading Stars. Any stars above zero picks victory music and zero
		// picks defeat.
		yield return null;
		
		if (battleMapView.Stars > 0)
		{
			MonoSingleton<MusicManager>.get.StartVictoryMusic();
		}
		else
		{
			MonoSingleton<MusicManager>.get.StartDefeatMusic();
		}
	}

	public override void StartCameraJobs(BattleMapView battleMapView, bool anyTouchHappend)
	{
        // Camera tracking and scan stats start only in PVP, so _tracker stays null for other
        // battle types.
        if (battleMapView.PVP)
        {
            // start scan func time stats
            MonoSingleton<StatUtils>.get.scanBattleStarted();
			
			StartCameraTracking(battleMapView);
        }
	}

	public override void InitForBattleAfterViewInitBase(BattleMapView battleMapView, Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
        battleMapView.TimeForBattle = ConfigConstants.battle_time;

		battleMapView.SetAttackerSquadCode(unitsWorld);

        // The upgrade level stored under this type id is used as a config code. The online unit
        // limit changes only if that config exists, and it falls back to 0 when the key is
        // missing.
        int squadBoostTypeId = 40100;
        int squadBoostLevel = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "upgrades", squadBoostTypeId.ToString());
        Dictionary<string, object> squadBoostConfig = LibProcessor.GetConfigItemByCode(squadBoostLevel);

        if (squadBoostConfig != null)
        {
            battleMapView.OnlineUnitsLimit = (int)DictionaryUtils.GetValueOrDefault(squadBoostConfig, "online_units_limit", 0);
        }
	}
	
	public void StartCameraTracking(BattleMapView battleMapView)
	{
		// An existing tracker is stopped and reused rather than replaced. Tracking restarts from
		// the battle's start time, not from the current time.
		if(_tracker != null) _tracker.Stop();
		else _tracker = new WaypointTracker();

		// trancking started from battle start
		_tracker.Start(battleMapView.BattleStartedTime);
	}

	public override void StopCameraJobs()
	{
		if(_away != null) _away.Stop();
		if(_tracker != null) _tracker.Stop();
	}
    
	public override void FlyAway(float time)
	{
		if(_away != null)
		{
			_away.Start(time);
		}
	}
    
    private Dictionary<long, Waypoint> GetWaypointsTracked()
    {
	    return _tracker?.GetWaypoints();
    }
    
	public override void SaveDataBeforeBattleAndStartMusic(BattleMapView battleMapView)
	{
		// Each list gets its own leading "ignore" entry, except the hero list when there are no
		// heroes.
		SaveAttackerResources();
		SaveAttackerBuffs(_attackerBuffs);
		SaveAttackerHeroes(battleMapView);
		
		MonoSingleton<MusicManager>.get.StartScanMusic();
    }
	
	/// <summary>
	/// Differs from the base version by passing the three snapshot lists, so the action carries the
	/// attacker's resources, buffs and heroes.
	/// </summary>
	internal override BattleAction GetBattleAction(BattleMapView battleMapView, RevengeT revenge_t, bool forDryMode)
	{
		var towersWithLimitedShots = battleMapView.TowersWithLimitedShots;
		var isSquadWarOpponent = battleMapView.IsSquadWarOpponent;
		var isOneStar = battleMapView.IsOneStar;
		
		return new BattleAction(ClassSingleton<LibModel>.get.OpponentUid, ClassSingleton<LibModel>.get.OpponentWorldId, ClassSingleton<LibModel>.get.OpponentWorldCreatedAt,
			battleMapView.DamageDone, battleMapView.DefendersLost, battleMapView.LostUnits, battleMapView.AttackerHeroesDamage, battleMapView.DefenderHeroesDamage,
			_attackerResources, _attackerBuffs, battleMapView.GetAttackerShipCode(), _attackerHeroesAsDeployActions, forDryMode,
			TimeForCollect, revenge_t, null, true, 0, false, towersWithLimitedShots, false, 0, true, battleMapView.AsteroidId, battleMapView.MissionCode, isSquadWarOpponent, isOneStar, battleMapView.RetreatAt);
	}

	private void SaveAttackerHeroes(BattleMapView battleMapView)
	{
		// With no heroes the list stays empty, with no "ignore" marker.
		if(battleMapView.AttackerHeroes.Count == 0)
		{
			return;
		}
		
		var saveHeroesAsDeployActions = _attackerHeroesAsDeployActions;
		saveHeroesAsDeployActions.Add(new SyncData.DeployAction().Add("ignore", 1));
		var heroes = new Dictionary<string, object>();
		saveHeroesAsDeployActions.Add(new SyncData.DeployAction().Add(BattleAction.HEROES_KEY, heroes));
		
		foreach (var hero in battleMapView.AttackerHeroes)
		{
			// Each hero is keyed by its object id as a string and keeps only its code; for
			// example, ObjectId 12 with Code 500 becomes "12": {code: 500}.
			heroes.Add(hero.ObjectId.ToString(), new Dictionary<string, object>() { { "code", hero.Code } });
		}
	}

	private void SaveAttackerResources()
	{
		// Only the "resources" and "limits" entries of our user are copied, each into its own
		// deploy action after the marker. Every other key is skipped, and the copied values go
		// into new dictionaries.
		var our_user = ClassSingleton<LibModel>.get.our_world["user"] as Dictionary<string, object>;
		var saveResources = _attackerResources;
		saveResources.Add(new SyncData.DeployAction().Add("ignore", 1));
		
		foreach(var world in our_user)
		{
			if(world.Key == "resources")
			{
				var _deployAction = new SyncData.DeployAction().Add("resources", new Dictionary<string, object>());
				
				_attackerResources.Add(_deployAction);
				
				foreach(var resource in (world.Value as Dictionary<string, object>))
				{
					(_deployAction["resources"] as Dictionary<string, object>).Add(resource.Key, resource.Value);
				}
			}
			else if(world.Key == "limits")
			{
				var _deployAction = new SyncData.DeployAction().Add("limits", new Dictionary<string, object>());
				
				_attackerResources.Add(_deployAction);
				
				foreach(var limit in (world.Value as Dictionary<string, object>))
				{
					(_deployAction["limits"] as Dictionary<string, object>).Add(limit.Key, limit.Value);
				}
			}
		}
	}
	
	/// <summary>
	/// Public and static, and it writes to the list passed in. It adds a marker and then one action
	/// each for "buffs" and "buffs_boosts".
	/// </summary>
	public static void SaveAttackerBuffs(List<SyncData.DeployAction> attackerBuffs)
	{
		var saveBuffs = attackerBuffs;
		saveBuffs.Add(new SyncData.DeployAction().Add("ignore", 1));
		SaveAttackerBuffsInternal(attackerBuffs, "buffs", BattleAction.ATTACKER_BUFFS_KEY);
		SaveAttackerBuffsInternal(attackerBuffs, "buffs_boosts", BattleAction.ATTACKER_BUFFS_BOOST_KEY);
	}

	private static void SaveAttackerBuffsInternal(List<SyncData.DeployAction> attackerBuffs, string buffsKeyInModel, string keyInDeployAction)
	{
		var buffs_ = ClassSingleton<LibModel>.get.our_world.GetValueOrDefault(buffsKeyInModel) as Dictionary<string, object>;

		// A missing model entry, or one that is not a dictionary, adds nothing for that key.
		if (buffs_ == null)
		{
			return;
		}
		
		var _buffs = new Dictionary<string, object>();
		var saveBuffs = attackerBuffs;
		
		saveBuffs.Add(new SyncData.DeployAction().Add(keyInDeployAction, _buffs));
		
		// Two-level copy: each outer key gets a new dictionary holding the same inner key/value
		// pairs.
		foreach(var world in buffs_)
		{
			_buffs.Add(world.Key, new Dictionary<string, object>());
			
			foreach(var buffType in (world.Value as Dictionary<string, object>))
			{
				(_buffs[world.Key] as Dictionary<string, object>).Add(buffType.Key, buffType.Value);
			}
		}
	}

	public override void BeginBattleSaveJob(BattleMapView battleMapView)
	{
		// Periodic saving runs only in non-test PVP battles.
		if (ClassSingleton<LibModel>.get.TestBattle || !battleMapView.PVP)
		{
			return;
		}

		JobHelper.kill_job(_battleSaveJob);

		_battleSaveJob = new Job(BattleSavingRoutine(battleMapView));
	}
	
	private IEnumerator BattleSavingRoutine(BattleMapView battleMapView)
	{
		// Real time is used, so the first save comes about 20 s after start. Each save pushes the
		// deadline forward, giving saves near 20, 40 and 60 s until the view reports BattleEnded.
		var timeAt = Time.realtimeSinceStartup + BATTLE_SAVE_PERIOD;

		while(Time.realtimeSinceStartup < timeAt && !battleMapView.BattleEnded)
		{
			yield return null;
			
			if(Time.realtimeSinceStartup >= timeAt && !battleMapView.BattleEnded)
			{
				timeAt = Time.realtimeSinceStartup + BATTLE_SAVE_PERIOD;
				
				// The clone is taken one frame before the action is built, and
				// ExecuteBattleForSave swaps it in as the opponent.
				var opponentClone = ClassSingleton<LibModel>.get.GetOpponentClone();

				yield return null;
				var action = ExecuteBattleForSave(battleMapView, opponentClone);

				SaveBattle(action);
			}
		}
	}

	public override void SaveBattleImmediately(BattleMapView battleMapView)
	{
		// An immediate save needs a PVP battle that has begun and not ended, and it is skipped for
		// test battles.
		if (!battleMapView.PVP || !battleMapView.BattleBegan || battleMapView.BattleEnded || ClassSingleton<LibModel>.get.TestBattle)
		{
			return;
		}

		var opponentClone = ClassSingleton<LibModel>.get.GetOpponentClone();
		var action = ExecuteBattleForSave(battleMapView, opponentClone);
		SaveBattle(action);
	}

	private SaveBattleAction ExecuteBattleForSave(BattleMapView battleMapView, Dictionary<string, object> opponentClone)
	{
		// Refreshes hero damage first so the action reads current damage values.
		battleMapView.UpdateHeroesDamage();

		// во избежании модификации отсылок в данных модели используем заранее скопированных оппонентов
		var prevOpponent = ClassSingleton<LibModel>.get.opponent;
		ClassSingleton<LibModel>.get.opponent = opponentClone;


		RevengeT revenge_t = null;
        if (ClassSingleton<LibModel>.get.RevengeId != 0)
        {
        	revenge_t = new RevengeT
	        {
		        replay_day = ClassSingleton<LibModel>.get.RevengeDay,
		        replay_id = ClassSingleton<LibModel>.get.RevengeId
	        };
        }
		
        var waypoints = this.GetWaypointsTracked();

        // The last AI action time is measured from battle start and clamped at 0. An action at 85
        // with the start at 100 gives 0; an action at 130 gives 30.
        var action = new SaveBattleAction(ClassSingleton<LibModel>.get.OpponentUid, ClassSingleton<LibModel>.get.OpponentWorldId, ClassSingleton<LibModel>.get.OpponentWorldCreatedAt,
			battleMapView.DamageDone, battleMapView.DefendersLost, battleMapView.LostUnits, battleMapView.AttackerHeroesDamage, battleMapView.DefenderHeroesDamage,
			_attackerResources, _attackerBuffs, battleMapView.GetAttackerShipCode(), _attackerHeroesAsDeployActions,
			TimeForCollect, revenge_t, waypoints, Math.Max(AI.LastPerformedActionTime - BattleLogBuilder.Instance().BattleStartedTime, 0),
			ClassSingleton<LibModel>.get.OpponentIsBot, battleMapView.TowersWithLimitedShots, save_battle_action_id, battleMapView.IsSquadWarOpponent, battleMapView.RetreatAt);

		// уничтожаем отосланные через тест батл команды
		ClassSingleton<LibProcessor>.get.ProcessRequests(true);
		// отменяем внесенные в модель ошибки, если такие вдруг появились
		ClassSingleton<LibModel>.get.Rollback();
		// возвращаем мир обратно
		ClassSingleton<LibModel>.get.opponent = prevOpponent;

		return action;
	}
	
	public void SaveBattle(SaveBattleAction action)
	{
		action.Execute();
	}

	public void ExecuteBattleAction(BattleMapView battleMapView)
	{
		// The periodic save job is killed here, so no intermediate save is built while the final
		// action is prepared.
		battleMapView.UpdateHeroesDamage();
		
		// Here we should wait till all the WP timer delays ends
		JobHelper.kill_job(_battleSaveJob);
		JobHelper.kill_job(_endBattleJob);
		_endBattleJob = new Job(EndBattleRoutine(battleMapView));
	}

	private IEnumerator EndBattleRoutine(BattleMapView battleMapView)
	{
		float startedAt = Time.realtimeSinceStartup;
		// The delay applies only when every building is destroyed and there is no victory scene.
		// It is given in milliseconds, so 1500 means 1.5 s of real time; with no delay the loop
		// never yields.
		float delay = battleMapView.AllBuildingsDestroyed() && !battleMapView.HasVictoryScene() ? battleMapView.DelayBeforeFormWithResultsAppeared / 1000f : 0;

		while (Time.realtimeSinceStartup < delay + startedAt)
		{
			yield return null;
		}

		RevengeT revenge_t = null;
		if (ClassSingleton<LibModel>.get.RevengeId != 0)
		{
			revenge_t = new RevengeT
			{
				replay_day = ClassSingleton<LibModel>.get.RevengeDay,
				replay_id = ClassSingleton<LibModel>.get.RevengeId
			};
		}
		
        var waypoints = this.GetWaypointsTracked();

		// Reuses the id sent with the intermediate saves.
		var current_action_id = save_battle_action_id;

		var action = new BattleAction(ClassSingleton<LibModel>.get.OpponentUid, ClassSingleton<LibModel>.get.OpponentWorldId, ClassSingleton<LibModel>.get.OpponentWorldCreatedAt,
			battleMapView.DamageDone, battleMapView.DefendersLost, battleMapView.LostUnits, battleMapView.AttackerHeroesDamage, battleMapView.DefenderHeroesDamage,
			this._attackerResources, this._attackerBuffs, battleMapView.GetAttackerShipCode(), this._attackerHeroesAsDeployActions, false,
			this.TimeForCollect, revenge_t, waypoints, false, battleMapView.GetBattleLength(), ClassSingleton<LibModel>.get.OpponentIsBot, battleMapView.TowersWithLimitedShots,
			true, current_action_id, true, battleMapView.AsteroidId, battleMapView.MissionCode, battleMapView.IsSquadWarOpponent, battleMapView.IsOneStar, battleMapView.RetreatAt);

        // added for rubber band
        action.AddCheckCmd();
        
		// Execute returns an error string. Actions are still sent one frame later, and At takes
		// the action's time even when there is an error.
		var err = action.Execute();
		yield return null;
		battleMapView.SendActions();

		At = action.At;

		if (!string.IsNullOrEmpty(err))
		{
			zalleZo.Warn(this, "Error processing final battle modifier: " + err);
		}
		else
		{
			// The attack is marked as revenged only if the final action succeeded.
			battleMapView.MarkAttackAsRevenged(revenge_t);
		}
		
		battleMapView.UpdateBattleResults(true, action);
		battleMapView.OnBattleEnd();
		
		if (battleMapView.Stars > 0)
		{
			// The daily revenge counts as done only for a revenge battle won with exactly 5 stars.
			if (ClassSingleton<LibModel>.get.RevengeId != 0 && battleMapView.Stars == 5)
			{
				var dailyRevengeAction = new SetDailyRevengeDone();
				dailyRevengeAction.ExecuteImmediatelyIfChanges();
			}

			AskForReviewSupport.SetJustFromBattleAndWonFlag();
		}
		else
		{
			AskForReviewSupport.ResetJustFromBattleAndWonFlag();
		}

		// Kills the music and save jobs; the end job is the one running this code.
		Clear();
	}
	
	public override void Clear()
	{
		JobHelper.kill_job(_startMusicJob);
		JobHelper.kill_job(_battleSaveJob);
	}
	
	public override int GetAttackerShipCode(int attackerShipCode)
	{
		// If our world has a nonzero building entry under this code, that key's upgrade value is
		// returned as the ship code; otherwise the base returns the code it was given.
		int shipFromOurWorld = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "buildings", "90100");
		return shipFromOurWorld > 0 ? 
			ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "upgrades", "90100" ) 
			: base.GetAttackerShipCode(attackerShipCode);
	}
}
