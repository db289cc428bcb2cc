/*
 * Default battle-view helper: its hooks each take a BattleMapView, and most of them do nothing, so
 * subclasses such as BattleViewHelper supply the behaviour. DeployData holds the data of one
 * deployment. Only three methods carry logic here: camera placement, creating the deploy tool, and
 * building a bare battle action. AfterViewInited stores the current camera waypoint, and
 * SetCameraToDefaultOrTargetPosition and subclasses read it later.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeployData
{
	public long At;
	public Int2 Position;
	public int Code;
	public string OwnerId;
	public int HeroId;
	public bool Ignore;
}

public class BattleViewHelperBase
{
	/// <summary>
	/// Real-time seconds between intermediate battle saves.
	/// </summary>
	public const float BATTLE_SAVE_PERIOD = 20f;

	/// <summary>
	/// последнее время, в котором производилось действие пользователя (развертывание или раштыг?реливание отрядов)
	/// </summary>
	public int At;

	/// <summary>
	/// время, по которому будут производиться начисления ресурсов после боя
	/// </summary>
	public int TimeForCollect;

	/// <summary>
	/// Set in AfterViewInited; null before that, or when the camera has no current waypoint.
	/// </summary>
	protected Waypoint _initialWaypoint;

	public BattleViewHelperBase()
	{
	}

	public virtual void PerformDeployAction(BattleMapView battleMapView, DeployData data)
	{
	}
	
	public virtual void FinishBattle(BattleMapView battleMapView)
	{
	}

	public virtual ToolBase GetTool(BattleMapView battleMapView)
	{
		// The default tool is a DeployTool that is already set up.
		var deployTool = new DeployTool(battleMapView);
		deployTool.SetupTool();
		return deployTool;
	}

	public virtual int GetAttackerShipCode(int attackerShipCode)
	{
		return attackerShipCode;
	}

	public virtual void AddWaypoints()
	{
	}

	public virtual void AfterViewInited(BattleMapView battleMapView)
	{
		_initialWaypoint = CameraPlayer.GetCurrentWaypoint();

		if (ClassSingleton<LibModel>.get.CameraWaypoints != null && ClassSingleton<LibModel>.get.CameraWaypoints.Count > 0)
		{
			var waypointShortestKey = new List<string>();

			// During the tutorial (outside streaming defence, with tutor_version above 1) the
			// initial waypoint is added under key "0" to the shared CameraWaypoints.
			if (!ClassSingleton<LibModel>.get.IsStreamingDefence() && !ClassSingleton<LibModel>.get.TutorialCompleted() && ConfigConstants.tutor_version > 1 && _initialWaypoint != null)
			{
				ClassSingleton<LibModel>.get.CameraWaypoints.Add("0", _initialWaypoint);
			}
			
			foreach (var key in ClassSingleton<LibModel>.get.CameraWaypoints.Keys)
			{
				waypointShortestKey.Add(key);
			}
			
			// Keys are sorted as strings, not numbers, so "10" comes before "2". The camera jumps
			// to the waypoint under the first key.
			waypointShortestKey.Sort();
			
			var elementZero = waypointShortestKey[0];
			Track.SetCameraToTheTargetPosition(ClassSingleton<LibModel>.get.CameraWaypoints[elementZero]);
		}
	}

	public virtual void BeginBattleInitUnits(BattleMapView battleMapView)
	{

	}

	public virtual void StartCameraJobs(BattleMapView battleMapView, bool anyTouchHappened)
	{

	}

	public virtual void InitForBattleBeforeViewInitBase (BattleMapView battleMapView, Dictionary<string, object>  mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		
	}

	public virtual void InitForBattleAfterViewInitBase (BattleMapView battleMapView, Dictionary<string, object>  mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		
	}

	public virtual void StopCameraJobs()
	{

	}

	public virtual void FlyAway(float time)
	{
	}

	public virtual void SetCameraToDefaultOrTargetPosition()
	{
		// Resets to the default position only when both singletons exist and the model asks for
		// it. Otherwise it returns to the initial waypoint, or does nothing if there is none.
		if(ClassSingleton<LibModel>.isInstantinated 
		   && MonoSingleton<GameCamera>.isInstantinated 
		   && ClassSingleton<LibModel>.get.ShouldResetCamera())
		{
			MonoSingleton<GameCamera>.get.dragControl.CameraToDefaultPosition();
		}
		else if (_initialWaypoint != null)
		{
			Track.SetCameraToTheTargetPosition (_initialWaypoint);
		}
	}
	
	public virtual void StopCameraJobsOnTouch()
	{

	}
	
	public virtual void BeginBattleSaveJob(BattleMapView battleMapView)
	{
		
	}

	public virtual void SaveBattleImmediately(BattleMapView battleMapView)
	{

	}

	public virtual void SaveDataBeforeBattleAndStartMusic(BattleMapView battleMapView)
	{

	}

	public virtual void Clear()
	{
		
	}
	
	public virtual void AfterBattleBegan(BattleMapView battleMapView)
	{
		
	}
	
	public virtual void Retreat(BattleMapView battleMapView)
	{
		
	}
	
	public virtual void SendGetNewDeployLogRequest()
	{
		
	}
	
	public virtual void ProcessDeployLog(BattleMapView battleMapView)
	{
		
	}
	
	/// <summary>
	/// The base action carries no resource, buff or hero snapshots and is always flagged as an
	/// intermediate run.
	/// </summary>
	internal virtual BattleAction GetBattleAction(BattleMapView battleMapView, RevengeT revenge_t, bool forDryMode)
	{
		var towersWithLimitedShots = battleMapView.TowersWithLimitedShots;
		var isSquadWarOpponent = battleMapView.IsSquadWarOpponent;
		var isOneStart = battleMapView.IsOneStar;
		
		return new BattleAction(ClassSingleton<LibModel>.get.OpponentUid, ClassSingleton<LibModel>.get.OpponentWorldId, ClassSingleton<LibModel>.get.OpponentWorldCreatedAt,
			battleMapView.DamageDone, battleMapView.DefendersLost, battleMapView.LostUnits, battleMapView.AttackerHeroesDamage, battleMapView.DefenderHeroesDamage,
			attackerResources: null, attackerBuffs: null, attackerHeroes: null,
			forDryMode: forDryMode, collectAt: TimeForCollect, revenge: revenge_t, intermediate_run: true, towersWithLimitedShots: towersWithLimitedShots,
			attackerShipCode: battleMapView.GetAttackerShipCode(), squadwar: isSquadWarOpponent, oneStar: isOneStart, asteroidId: battleMapView.AsteroidId, missionCode: battleMapView.MissionCode, retreatAt: battleMapView.RetreatAt);
	}
}
