using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit on the map: it is deployed on a cell, walks its path one cell per AI action (in battle
/// along the wave of its UnitPath map, in the builder straight to a rally point), picks targets,
/// may be directed by a controlled target and carries the shared logic of the unit kinds that
/// derive from it.
/// </summary>
public class Unit : AttackerBattleMapObject
{
	/// <summary>
	/// Deploy and stacking offsets stay inside the cell: a radius of 0.25 keeps a model within
	/// its own tile.
	/// </summary>
	private const float STACKING_RADIUS = 0.25f;
	/// <summary>
	/// The golden angle spreads successive indexes evenly around the cell centre.
	/// </summary>
	private const float STACKING_ANGLE = 2.39996f;

	private static readonly Dictionary<Int2, int> _deployIndexes = new Dictionary<Int2, int>();
	private static long _deployIndexesBattle = long.MinValue;

	#region Identity and flags

	public int UnitIndex;
	public bool IsDeployed;
	public bool SquadUnit;
	public bool DefenderSquadUnit;
	public bool DefenderUnit;
	public bool DefenderHero;
	public bool AttackerHero;
	public bool DeployIgnore;
	public bool DeployScheduled;
	public bool SummonedUnit;
	public bool HeroPerkUsed;
	public int SummonedUnitsCode;
	public int SquadId = -1;
	public long PrismaticAttackActiveTill;
	public Vector3? VectorDeployPosition;
	public MapObject UnitMilitaryBase;
	public bool UpdateMilitaryBaseWhenArrived;

	public CallbackMapObject Moved;
	public CallbackMapObject Retreated;
	public CallbackMapObjectLong UnitHide;
	public CallbackMapObjectLong UnitUnhide;
	public CallbackMapObjectInt2 LeavingCurrentPosition;
	public CallbackMapObjectInt2 MovingToPosition;

	protected long _deployTime;
	protected MapObject _savedTarget;
	protected int _attackerCodeForStats;
	/// <summary>
	/// The Hercules shield is raised until a switch releases it.
	/// </summary>
	protected bool _shieldReleased;

	private int _deployIndex;
	private long _retreatTime;
	private int _moveSpeed = -1;
	private bool _unitVersusUnitRangeIncreased;
	private bool _maverickNeedAirExplosion;
	private bool _sitting;
	private bool _seeresSummoned;
	private long _controlTargetTill;
	private readonly List<ApplyPerkData> _perkData = new List<ApplyPerkData>();
	private AtlasHeroViewController _atlasController;
	private KratosHeroViewController _kratosController;

	public long DeployTime
	{
		get { return _deployTime; }
	}

	public bool IsDefender()
	{
		return DefenderUnit || DefenderSquadUnit || DefenderHero;
	}

	public bool IsHero()
	{
		return this is Hero || this is HeroDefender;
	}

	public virtual bool IsHeroPerk()
	{
		return false;
	}

	public bool DeployedAndAlive()
	{
		return IsDeployed && !IsDestroyed;
	}

	/// <summary>
	/// Moves of attackers in battle or replay go to the battle log.
	/// </summary>
	public bool ShouldLog()
	{
		return !IsDefender() && MonoSingleton<App>.get.BattleOrReplay();
	}

	public virtual bool WallsAreWalkable
	{
		get { return (bool)DictionaryUtils.GetValueOrDefault(Properties, "WallsAreWalkable", false); }
	}

	public int GetHeroPerkCode()
	{
		return (int)DictionaryUtils.GetValueOrDefault(Properties, "perk_code", 0);
	}

	/// <summary>
	/// The units a hero perk summons are the owner's current upgrade of the perk's summoned class.
	/// </summary>
	public void SetDeployedUnitCode()
	{
		Dictionary<string, object> perkConfig = LibProcessor.GetConfigHeroPerkByCode(GetHeroPerkCode());
		int unitClass = (int)DictionaryUtils.GetValueOrDefault(perkConfig, "summoned_units_class_id", 0);
		SummonedUnitsCode = unitClass == 0 ? 0 : ClassSingleton<LibModel>.get.GetUnitCodeByClassFromWorld(unitClass, IsDefender());
	}

	public void SetAttackerCodeForStats(int code)
	{
		_attackerCodeForStats = code;
	}

	#endregion

	#region Speed and buffs

	public int MoveSpeed
	{
		get
		{
			if (_moveSpeed < 0)
			{
				_moveSpeed = GetBuffedProperty("MoveSpeed", 0);
			}
			return _moveSpeed;
		}
	}

	public void SetMoveSpeed(int speed)
	{
		_moveSpeed = speed;
	}

	public void ResetMoveSpeed()
	{
		_moveSpeed = -1;
	}

	/// <summary>
	/// Perk effects are kept until their expiry and applied again on every buff check.
	/// </summary>
	public void AddPerkData(Perk perk, long expiredAt, Action<MapObject> perkMethod)
	{
		_perkData.RemoveAll(d => d.PerkInstance == perk);
		_perkData.Add(new ApplyPerkData(perk, expiredAt, perkMethod));
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Unit;
	}

	/// <summary>
	/// With perk effects present, damage and speeds go back to their base values, expired effects
	/// are dropped and the others are applied again.
	/// </summary>
	public override void CheckAndAndApplyBuffsAndDebuffs(long time)
	{
		if (_perkData.Count == 0)
		{
			return;
		}
		ResetDamage();
		ResetAttackSpeed();
		ResetMoveSpeed();
		_perkData.RemoveAll(d => d.ExpiredAt <= time);
		for (int i = 0; i < _perkData.Count; i++)
		{
			_perkData[i].PerkMethod(this);
		}
	}

	public void IncreaseUnitVersusUnitRange()
	{
		if (_unitVersusUnitRangeIncreased)
		{
			return;
		}
		_unitVersusUnitRangeIncreased = true;
		SetRange(RealAttackRange + (IsDefender() ? ConfigConstants.range_increase_defender_units : ConfigConstants.range_increase_attacker_units));
	}

	#endregion

	#region Position and model

	public Vector3 PositionOffset;
	public Int2 ExternalNextPoint;

	public override Vector3 GetInstantiatePosition()
	{
		return GetPositionWithOffset();
	}

	public Vector3 GetPositionWithOffset()
	{
		return Position.ToVector3_XZ() + PositionOffset;
	}

	public Vector3 GetNextPositionWithOffset()
	{
		return GetNextPositionWithOffsetGeneral(NextPoint);
	}

	public Vector3 GetNextPositionWithOffsetGeneral(Int2 point)
	{
		return UpdateDestinationWithPointHeight(point.ToVector3_XZ() + PositionOffset, point);
	}

	public Vector3 UpdateDestinationWithPointHeight(Vector3 destination, Int2 point)
	{
		destination.y += MapView.GetPositionHeight(point, 0f);
		return destination;
	}

	/// <summary>
	/// Units deployed on the same cell get successive indexes, so their models stand apart. The
	/// indexes start again with each battle.
	/// </summary>
	public void SetDeployIndex(Int2 position)
	{
		long battle = BattleLogBuilder.Instance().BattleStartedTime;
		if (battle != _deployIndexesBattle)
		{
			_deployIndexes.Clear();
			_deployIndexesBattle = battle;
		}
		int index;
		_deployIndexes.TryGetValue(position, out index);
		_deployIndex = index;
		_deployIndexes[position] = index + 1;
	}

	/// <summary>
	/// On deploy the model is placed by its deploy index; while walking it keeps its offset.
	/// </summary>
	public virtual void UpdatePositionOffset(bool deploy = false)
	{
		if (deploy)
		{
			SetStackingOffset(_deployIndex);
		}
	}

	/// <summary>
	/// After an attack units that stood on one cell spread around it by their unit index.
	/// </summary>
	public void AddStackingOffsetToPosition()
	{
		SetStackingOffset(UnitIndex);
	}

	private void SetStackingOffset(int index)
	{
		float radius = index == 0 ? 0f : STACKING_RADIUS;
		PositionOffset.x = Mathf.Cos(index * STACKING_ANGLE) * radius;
		PositionOffset.z = Mathf.Sin(index * STACKING_ANGLE) * radius;
	}

	public void SyncModelPositionWithPositionOnce()
	{
		SyncModelPositionWithPosition();
		if (GameObject == null)
		{
			return;
		}
		Vector3 position = GetPositionWithOffset();
		GameObject.transform.position = new Vector3(position.x, GameObject.transform.position.y, position.z);
		if (ObjectTransform != null)
		{
			ObjectTransform.localPosition = new Vector3(0f, position.y, 0f);
		}
	}

	/// <summary>
	/// Turns the model about the vertical axis to face the point.
	/// </summary>
	public void RotateModel(Vector3 point)
	{
		Transform rotationTransform = RotationTransformBasic ?? RotationTransform;
		if (rotationTransform == null)
		{
			return;
		}
		Vector3 direction = point - rotationTransform.position;
		direction.y = 0f;
		if (direction.sqrMagnitude > 0f)
		{
			rotationTransform.rotation = Quaternion.LookRotation(direction);
		}
	}

	public void RotateModelInstant(Vector3 point)
	{
		RotateModel(point);
	}

	public void RandomRotate()
	{
		Transform rotationTransform = RotationTransformBasic ?? RotationTransform;
		if (rotationTransform != null)
		{
			rotationTransform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
		}
	}

	/// <summary>
	/// A new step uses its own time and destination, so the forced ones of the last step end here.
	/// </summary>
	public void UnitCheckMovementRotation()
	{
		_nextAtForced = null;
		_nextDestinationForced = null;
	}

	public virtual Vector3 GetRotateTo()
	{
		return Target != null ? Target.GetFixedPosition() : GetNextPositionWithOffset();
	}

	public void InstantiateUnit()
	{
		InstantiateUnit(Position);
	}

	public void CheckShadows()
	{
		ObjectsPool.instance.request_shadow_instance(this, FindPrefabCode(false));
	}

	public void Sit(bool sit, bool instant)
	{
		if (_sitting == sit)
		{
			return;
		}
		_sitting = sit;
		if (instant)
		{
			StopAnimation();
		}
		PlayAnimationForCurrentState();
	}

	#endregion

	#region Path

	protected List<Int2> _path = new List<Int2>();
	protected int _pathIndex;
	protected bool _checkPathEveryMove;
	private bool _pathChanged = true;

	public bool NeedNewPath;

	public List<Int2> Path
	{
		get { return _path; }
	}

	/// <summary>
	/// Units that walk the wave of a path map; target-driven units and perks find their own way.
	/// </summary>
	public bool NeedPath
	{
		get { return !(this is UnitTargeted) && !(this is Perk); }
	}

	public virtual Int2 NextPoint
	{
		get { return IsEndOfPath() ? new Int2() : _path[_pathIndex]; }
	}

	public bool IsEndOfPath()
	{
		return _pathIndex >= _path.Count;
	}

	public virtual bool CanMove()
	{
		return !IsEndOfPath();
	}

	public virtual bool CanMoveBattle()
	{
		return !IsEndOfPath();
	}

	public void PathChangedHandler()
	{
		_pathChanged = true;
	}

	public void UpdatePath()
	{
		_pathChanged = true;
	}

	/// <summary>
	/// In battle: the unit's path map is built again when it is dirty; a new path is needed after
	/// the path map changed or while the unit stands outside the last wave.
	/// </summary>
	public void BuildPath()
	{
		UnitPath pathMap = UnitPath.GetPathMap(Code);
		if (pathMap != null)
		{
			pathMap.BuildPaths();
		}
		NeedNewPath = _pathChanged || _checkPathEveryMove;
	}

	/// <summary>
	/// Outside battle: a straight path to the point.
	/// </summary>
	public void BuildPath(Int2 target)
	{
		_path.Clear();
		_pathIndex = 0;
		if (target.Inited)
		{
			UnitPath.AddStraightPathToDestination(Position.x, Position.y, target.x, target.y, _path);
		}
	}

	public virtual void GetNewPath()
	{
		_path.Clear();
		_pathIndex = 0;
		_pathChanged = false;
		NeedNewPath = false;
		GetNewPathInternal();
		// A path made of the unit's own cell means it already stands where it attacks from.
		if (_path.Count == 1 && _path[0] == Position)
		{
			_pathIndex = 1;
		}
	}

	protected virtual void GetNewPathInternal()
	{
		UnitPath pathMap = UnitPath.GetPathMap(Code);
		if (pathMap != null)
		{
			_checkPathEveryMove = pathMap.GetPath(Position, _path, new Int2());
		}
	}

	/// <summary>
	/// Logical length of the next step in hundredths of a cell: 100 straight, 141 diagonal.
	/// </summary>
	public int GetLogicalDistance()
	{
		Int2 next = NextPoint;
		return PathFinderFixed.ApproxDistance(next.x - Position.x, next.y - Position.y);
	}

	/// <summary>
	/// MoveSpeed is in hundredths of a cell a second: at 100 a straight step takes 1000 ms.
	/// </summary>
	public long GetMovePeriod()
	{
		return GetLogicalDistance() * 1000L / Math.Max(1, MoveSpeed);
	}

	public void OnLeavingPosition(Int2 position)
	{
		if (LeavingCurrentPosition != null)
		{
			LeavingCurrentPosition(this, position);
		}
	}

	public void OnMovingToPosition(Int2 position)
	{
		if (MovingToPosition != null)
		{
			MovingToPosition(this, position);
		}
	}

	public virtual void OnUnitMoved()
	{
		if (Moved != null)
		{
			Moved(this);
		}
	}

	protected virtual void ApplyMovingToTypeEffect(MapObjectType originalType)
	{
	}

	public virtual void MoveToNextPoint(long time)
	{
		if (IsEndOfPath())
		{
			return;
		}
		CheckAndAndApplyBuffsAndDebuffs(time);
		Position = _path[_pathIndex];
		_pathIndex++;
		if (ShouldLog() && ObjState is MovingState)
		{
			BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.M, IsHero(), !NotDeployIgnoreAndDefender(), Position, SquadUnit, null, 0, 0, 0, false, 0, string.Empty);
		}
		UnitPath pathMap = UnitPath.GetPathMap(Code);
		if (pathMap != null)
		{
			ApplyMovingToTypeEffect(pathMap.GetPointType(Position));
		}
		OnUnitMoved();
	}

	public virtual void MoveToNextPointBuilder(long time)
	{
		if (IgnoreEffectsAndAnimationLogic || IsEndOfPath())
		{
			return;
		}
		Position = _path[_pathIndex];
		_pathIndex++;
		OnUnitMoved();
		if (IsEndOfPath() && UpdateMilitaryBaseWhenArrived)
		{
			UpdateMilitaryBaseWhenArrived = false;
			AddToMilitaryBase();
		}
	}

	/// <summary>
	/// A step planned from outside, such as a knockback.
	/// </summary>
	public virtual void MoveToNextExternalPoint(long time)
	{
		Position = ExternalNextPoint;
		OnUnitMoved();
	}

	#endregion

	#region Builder roaming

	public virtual Int2 GetRallyPosition()
	{
		return default(Int2);
	}

	public void AddToMilitaryBase()
	{
		MilitaryBaseBuilderMapObject militaryBase = UnitMilitaryBase as MilitaryBaseBuilderMapObject;
		if (militaryBase != null && !militaryBase.Units.Contains(this))
		{
			militaryBase.Units.Add(this);
		}
	}

	/// <summary>
	/// The unit walks to the rally point of its military base, or to its own rally point.
	/// </summary>
	public virtual void ReadyToRoam(long time)
	{
		Int2 target = UnitMilitaryBase != null ? UnitMilitaryBase.UpdateRallyPosition(UnitMilitaryBase.Position, true) : GetRallyPosition();
		BuildPath(target);
		SetState(new RoamingState(this), false);
	}

	public void UpdateMilitaryBaseCoords()
	{
		UpdateMilitaryBaseWhenArrived = true;
		ReadyToRoam(GameObjectState.Now());
	}

	#endregion

	#region Deploy and retreat

	protected virtual void PlayDeploySound()
	{
		MapObjPlay3DSound(ClassId.ToString(), "deploy");
	}

	protected virtual void LogDeployAction(long time)
	{
		BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, IsHero(), !NotDeployIgnoreAndDefender(), Position, SquadUnit, null, 0, 0, 0, DeployIgnore, 0, string.Empty);
	}

	/// <summary>
	/// Attackers not ignored for deploy take the count of deployed units as their index and are
	/// logged; ignored attackers and defenders are numbered from their own counters.
	/// </summary>
	public virtual void Deploy(long time)
	{
		IsDeployed = true;
		LastActionAt = time;
		_deployTime = time;
		if (!IsDefender())
		{
			if (DeployIgnore)
			{
				BattleLogBuilder.Instance().IgnoreDeployUnitsDeployed++;
				UnitIndex = BattleLogBuilder.Instance().IgnoreDeployUnitsDeployed;
			}
			else
			{
				UnitIndex = BattleLogBuilder.Instance().UnitsDeployed;
				LogDeployAction(time);
				OnUnitDeployedNotIgnore();
			}
		}
		else
		{
			BattleLogBuilder.Instance().DefendersDeployed++;
			UnitIndex = BattleLogBuilder.Instance().DefendersDeployed;
		}
		UpdatePositionOffset(true);
		if (GameObject == null)
		{
			InstantiateUnit(Position);
		}
		SyncModelPositionWithPositionOnce();
		PlayDeploySound();
		OnMovingToPosition(Position);
		OnUnitMoved();
		SetStateAfterDeployed();
	}

	/// <summary>
	/// Squad units leave the squad ship only while they are still waiting and alive.
	/// </summary>
	public void DeployFromSquadWithChecks(long time)
	{
		if (IsDeployed || IsDestroyed)
		{
			return;
		}
		Deploy(time);
	}

	public virtual void SetStateAfterDeployed()
	{
		SetState(new MovingState(this), false);
	}

	public void SetRetreatTime(long time)
	{
		_retreatTime = time;
	}

	public void Retreat(long time)
	{
		LastActionAt = Math.Max(LastActionAt, _retreatTime);
		OnLeavingPosition(Position);
		if (Retreated != null)
		{
			Retreated(this);
		}
	}

	#endregion

	#region Targets

	/// <summary>
	/// True for a target to leave out: missing, not targetable, or a unit that is not deployed
	/// or cannot be reached in the air or on the ground.
	/// </summary>
	public bool FilterTarget(MapObject target)
	{
		if (target == null || !target.CanBeTarget())
		{
			return true;
		}
		Unit unit = target as Unit;
		return unit != null && (!unit.IsDeployed || !CanAttackTargetflyingOrGround(unit));
	}

	public int GetDistanceToPos(Int2 position)
	{
		return Position.GetDistanceSquared(position);
	}

	public bool CanAttackTarget()
	{
		return Target != null && CheckDistanceToPosition(Target.Position.ToVector2());
	}

	protected virtual bool CheckUnit(MapObject obj)
	{
		Unit unit = obj as Unit;
		return unit == null || CheckAlly(unit);
	}

	protected virtual bool CheckBuilding(MapObject target)
	{
		return true;
	}

	protected virtual bool CheckAlly(Unit unit)
	{
		return true;
	}

	protected int CheckAndSaveMinDistanceTarget(int minDistance, MapObject target)
	{
		int distance = GetDistanceToPos(target.Position);
		if (distance < minDistance)
		{
			Target = target;
			return distance;
		}
		return minDistance;
	}

	protected int SetMinDistanceTarget(int minDistance, SortedDictionary<int, List<MapObject>> targets)
	{
		if (targets == null)
		{
			return minDistance;
		}
		foreach (List<MapObject> list in targets.Values)
		{
			minDistance = SetMinDistanceTargetLIST(minDistance, list);
		}
		return minDistance;
	}

	protected virtual int SetMinDistanceTargetLIST(int minDistance, List<MapObject> targets)
	{
		if (targets == null)
		{
			return minDistance;
		}
		for (int i = 0; i < targets.Count; i++)
		{
			if (!FilterTarget(targets[i]) && CheckUnit(targets[i]))
			{
				minDistance = CheckAndSaveMinDistanceTarget(minDistance, targets[i]);
			}
		}
		return minDistance;
	}

	protected int SetMinDistanceTargetForBuildings(int minDistance, SortedDictionary<int, MapObject> targets)
	{
		if (targets == null)
		{
			return minDistance;
		}
		foreach (MapObject target in targets.Values)
		{
			if (!FilterTarget(target) && CheckBuilding(target))
			{
				minDistance = CheckAndSaveMinDistanceTarget(minDistance, target);
			}
		}
		return minDistance;
	}

	/// <summary>
	/// A controlled target comes first; otherwise the target is the object whose wave reached the
	/// unit's cell.
	/// </summary>
	public override void SearchForTarget()
	{
		ResetTargetAndCoord();
		if (HasControlledTarget(LastActionAt))
		{
			SetTargetAndSplashCoord(ControlTarget);
		}
		else
		{
			UnitPath pathMap = UnitPath.GetPathMap(Code);
			if (pathMap != null && pathMap.PathFinder != null && pathMap.IsPositionWithinTheLastWave(Position))
			{
				MapObject target = pathMap.GetTargetForPosition(new Int2(Position.x - pathMap.MapOffset, Position.y - pathMap.MapOffset));
				if (!FilterTarget(target))
				{
					SetTargetAndSplashCoord(target);
				}
			}
		}
		if (Target != null)
		{
			TargetUpdateBubble(Target);
		}
		EffectsControllerBaseHelper.OnTargetChange(EffectsController, this);
	}

	protected virtual void TargetUpdateBubble(MapObject target)
	{
		BattleMapObject battleTarget = target as BattleMapObject;
		if (battleTarget != null)
		{
			battleTarget.UpdateHitpointsBubble(false);
		}
	}

	/// <summary>
	/// An attacker that has a defender unit or hero in range turns to it. True when the unit
	/// switched to it.
	/// </summary>
	public bool CheckDefendersAndAttackIfPossible()
	{
		if (IsDefender())
		{
			return false;
		}
		MapObject defender = FindDefenderInRange(DefenderHeroes);
		if (defender == null && DefendersUnitsTargets != null)
		{
			foreach (List<MapObject> list in DefendersUnitsTargets.Values)
			{
				defender = FindDefenderInRange(list);
				if (defender != null)
				{
					break;
				}
			}
		}
		if (defender == null || defender == Target)
		{
			return false;
		}
		SetTargetAndSplashCoord(defender);
		SetState(ActivationTime == 0 ? (GameObjectState)new AttackState(this) : new ActivationState(this), false);
		return true;
	}

	private MapObject FindDefenderInRange(List<MapObject> defenders)
	{
		if (defenders == null)
		{
			return null;
		}
		for (int i = 0; i < defenders.Count; i++)
		{
			Unit defender = defenders[i] as Unit;
			if (!FilterTarget(defender) && CheckDistanceToPosition(GetTrueDistance(defender)))
			{
				return defender;
			}
		}
		return null;
	}

	public virtual void LeaveAttackState()
	{
		SetState(new MovingState(this), false);
	}

	public virtual bool IgnoreAllDamage()
	{
		return false;
	}

	public void SetSplashCoord()
	{
		if (Target != null)
		{
			SetNewSplashCoord(Target.Position);
		}
	}

	#endregion

	#region Controlled target

	public MapObject ControlTarget;

	public virtual bool SaveControlTarget(MapObject target, long targetTill)
	{
		if (FilterTarget(target))
		{
			return false;
		}
		ControlTarget = target;
		_controlTargetTill = targetTill;
		return true;
	}

	public bool HasControlledTarget(long time)
	{
		if (ControlTarget == null)
		{
			return false;
		}
		if (time >= _controlTargetTill || !ControlTarget.CanBeTarget())
		{
			ClearControlledTarget();
			ControlTargetCheckNoTarget();
			return false;
		}
		return true;
	}

	public virtual void ClearControlledTarget()
	{
		ControlTarget = null;
		_controlTargetTill = 0;
	}

	protected virtual void ControlTargetCheckNoTarget()
	{
	}

	public void SelectControlledTarget(long time)
	{
		if (!HasControlledTarget(time))
		{
			return;
		}
		LastActionAt = Math.Max(LastActionAt, time);
		SetTargetAndSplashCoord(ControlTarget);
		SetState(new ActivationState(this), false);
	}

	public void ResetControlledTargetOnCooldown(long time)
	{
		ClearControlledTarget();
		ControlTargetCheckNoTarget();
	}

	#endregion

	#region Shield and hiding

	/// <summary>
	/// The shield hides the unit: it is no target until ResetShield.
	/// </summary>
	public void SetShield(long time)
	{
		IsHidden = true;
		if (UnitHide != null)
		{
			UnitHide(this, time);
		}
	}

	public void ResetShield(long time)
	{
		if (!IsHidden)
		{
			return;
		}
		IsHidden = false;
		if (UnitUnhide != null)
		{
			UnitUnhide(this, time);
		}
	}

	protected void LurkerHideChanging(bool hide)
	{
		LurkerViewController view = GameObject != null ? GameObject.GetComponent<LurkerViewController>() : null;
		if (view != null)
		{
			view.SetVisibleState(hide);
		}
	}

	protected void LurkerSwitch(long time)
	{
		LurkerHideChanging(false);
		ResetShield(time);
		base.Switch(time);
	}

	/// <summary>
	/// Out of targets the lurker hides again before walking on.
	/// </summary>
	protected void LurkerLeaveAttackState()
	{
		LurkerHideChanging(true);
		SetShield(LastActionAt);
		SetState(new MovingState(this), false);
	}

	#endregion

	#region Unit kinds

	protected void BlastShot(long time, bool defender)
	{
		DealSplashDamage(time, GetFavouriteTarget());
	}

	protected int GetRavenDamage()
	{
		return Damage;
	}

	protected bool RavenCheckAlly(Unit unit)
	{
		return unit.IsDefender() != IsDefender();
	}

	/// <summary>
	/// Below half of its hitpoints the raven shows its transformed state.
	/// </summary>
	protected void CheckRageDamage()
	{
		RavenViewController view = GameObject != null ? GameObject.GetComponent<RavenViewController>() : null;
		if (view != null)
		{
			view.SetTransformationState(HP * 2 < HPMax);
		}
	}

	/// <summary>
	/// Once, the unit calls "summoned_units_count" helpers of its "summoned_units_class_id" class
	/// (the owner's upgrade of it) onto its cell.
	/// </summary>
	protected void SeeresSummonUnits(long time, bool defender = false)
	{
		BattleMapView view = MonoSingleton<App>.get.BattleMapView;
		if (_seeresSummoned || view == null)
		{
			return;
		}
		_seeresSummoned = true;
		int unitClass = (int)DictionaryUtils.GetValueOrDefault(Properties, "summoned_units_class_id", 0);
		int count = (int)DictionaryUtils.GetValueOrDefault(Properties, "summoned_units_count", 0);
		if (unitClass == 0)
		{
			return;
		}
		int unitCode = ClassSingleton<LibModel>.get.GetUnitCodeByClassFromWorld(unitClass, defender);
		for (int i = 0; i < count; i++)
		{
			view.AddUnitToBattle(unitCode, time, Position, Position, true, defender);
		}
	}

	public static void CheckSeeresSphereDestroyed(Unit unit)
	{
	}

	protected bool DragonflyCanLiftDownDestroy()
	{
		return base.CanLiftDownDestroy();
	}

	protected Vector3 DragonflyGetRotateTo()
	{
		return Target != null ? Target.GetFixedPosition() : GetNextPositionWithOffset();
	}

	protected bool DragonflySpecialAnimationCase()
	{
		return base.SpecialAnimationCase();
	}

	public virtual string GetAnimationForSwitchingState()
	{
		return GetAnimationForCurrentState();
	}

	protected void HerculesReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, Vector3 damageCenterPos)
	{
		base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, damageCenterPos);
	}

	/// <summary>
	/// A switch lowers the raised shield and raises the lowered one.
	/// </summary>
	protected void HecrulesSwitch(long time)
	{
		_shieldReleased = !_shieldReleased;
		base.Switch(time);
	}

	protected void HerculesDelaySwitchBegin(long time)
	{
	}

	protected void HerculesLeaveSwitchState()
	{
		ClearSwitchStateEffect();
		base.LeaveSwitchState();
	}

	protected void HerculesOnDestroyed(long time)
	{
		ClearSwitchStateEffect();
		base.OnDestroyed(time);
	}

	protected void ClearSwitchStateEffect()
	{
		UpdateHitpointsBubble(false);
	}

	protected void MorosOnDestroyed(long time)
	{
		base.OnDestroyed(time);
	}

	protected void MorosCacheForBattle()
	{
		UnitPath.GetPathMap(Code);
	}

	protected void SetMaverickNeedAirExplosion(bool need)
	{
		_maverickNeedAirExplosion = need;
	}

	/// <summary>
	/// A maverick that dies in the air explodes there once.
	/// </summary>
	protected string GetMaverickAnimationDeadState(string animation)
	{
		if (_maverickNeedAirExplosion && ObjState is DeadState)
		{
			_maverickNeedAirExplosion = false;
			MaverickViewController view = GameObject != null ? GameObject.GetComponent<MaverickViewController>() : null;
			if (view != null)
			{
				view.MakeExplosion(ObjectId, true);
			}
		}
		return animation;
	}

	protected bool MaverickDeadIsAnimationPlaying()
	{
		return base.IsAnimationPlaying();
	}

	#endregion

	#region Hero perks

	protected void CastPerkAtlas(bool defender, long time = -1)
	{
		SummonPerkUnits(defender, time);
	}

	protected void CastPerkKratos(bool defender, long time = -1)
	{
		SummonPerkUnits(defender, time);
	}

	/// <summary>
	/// A hero perk deploys "summoned_units_count" units of SummonedUnitsCode at the hero's cell.
	/// </summary>
	private void SummonPerkUnits(bool defender, long time)
	{
		BattleMapView view = MonoSingleton<App>.get.BattleMapView;
		if (view == null || SummonedUnitsCode == 0)
		{
			return;
		}
		if (time < 0)
		{
			time = LastActionAt;
		}
		Dictionary<string, object> perkConfig = LibProcessor.GetConfigHeroPerkByCode(GetHeroPerkCode());
		int count = (int)DictionaryUtils.GetValueOrDefault(perkConfig, "summoned_units_count", 0);
		for (int i = 0; i < count; i++)
		{
			view.AddUnitToBattle(SummonedUnitsCode, time, Position, Position, true, defender);
		}
	}

	protected void EnableAtlasPerkEffect(HeroPerk perk)
	{
		if (GetAtlasController() != null)
		{
			_atlasController.SetWrathState(true);
		}
	}

	protected void DisableAtlasPerkEffect(HeroPerk perk)
	{
		if (GetAtlasController() != null)
		{
			_atlasController.SetWrathState(false);
		}
	}

	protected void ResetAtlasController()
	{
		_atlasController = null;
	}

	private AtlasHeroViewController GetAtlasController()
	{
		if (_atlasController == null && GameObject != null)
		{
			_atlasController = GameObject.GetComponent<AtlasHeroViewController>();
		}
		return _atlasController;
	}

	protected void EnableKratosPerkEffect(HeroPerk perk)
	{
		if (GetKratosController() != null)
		{
			_kratosController.SetWrathState(true);
		}
	}

	protected void DisableKratosPerkEffect(HeroPerk perk)
	{
		if (GetKratosController() != null)
		{
			_kratosController.SetWrathState(false);
		}
	}

	protected void ResetKratosController()
	{
		_kratosController = null;
	}

	private KratosHeroViewController GetKratosController()
	{
		if (_kratosController == null && GameObject != null)
		{
			_kratosController = GameObject.GetComponent<KratosHeroViewController>();
		}
		return _kratosController;
	}

	#endregion
}
