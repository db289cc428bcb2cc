/*
 * Drives a unit that picks the nearest target among attacker units, squad units and attacker
 * heroes and walks to it one step at a time, without keeping a stored path. NextPoint works out
 * the next step when it is read and caches it in _nextPoint. MoveToNextPoint then uses that step
 * and clears the cache. Splash targeting first groups candidates by grid position in
 * _targetsByCoords, then keeps those on splash coordinates that pass CheckUnit and are not yet
 * added. After deployment or leaving attack the unit goes to ActivationState, and Activate moves
 * it to DefendState only when the target is valid and no further movement is needed.
 */
using System;
using System.Collections.Generic;

public class UnitTargeted : Unit
{
	/// <summary>
	/// Scratch map from grid cell to the candidate objects standing there; it is rebuilt on every
	/// FillTargetsForUnitsSplash call.
	/// </summary>
	private Dictionary<Int2, List<MapObject>> _targetsByCoords = new Dictionary<Int2, List<MapObject>>();
	/// <summary>
	/// Cached next step; an uninitialized Int2 means no step is cached.
	/// </summary>
	private Int2 _nextPoint;

	public override void SetStateAfterDeployed()
	{
		SetState(new ActivationState(this), false);
	}

	public override void LeaveAttackState()
	{
		SetState(new ActivationState(this), false);
	}

	/// <summary>
	/// FillTargetsListForSplashLIST skips objects for which FilterTarget returns true, so here a
	/// false result means the target is accepted.
	/// </summary>
	public virtual void SetTarget(MapObject target, long time)
	{
		if (ObjState is SearchingForTargetState)
		{
			if (!FilterTarget(target))
			{
				// LastActionAt only moves forward, never back to an earlier time.
				LastActionAt = Math.Max(LastActionAt, time);

				SetTargetAndSplashCoord(target);
				SetState(new ActivationState(this), false);
			}
		}
		else if (ObjState is MovingState && !FilterTarget(target) &&
			GetDistanceToPos(Target.Position) > GetDistanceToPos(target.Position))
		{
			SetTargetAndSplashCoord(target);
		}
	}

	protected override void FillTargetsForUnitsSplash ()
	{
		// Only the scratch map is cleared. _targetsCoords and _addedObjects keep earlier entries,
		// and the _addedObjects check stops any object from being added twice.
		_targetsByCoords.Clear();
		FillAllTargetsForSplash();
		
		foreach (Int2 pos in _splashCoords.Keys)
		{
			if (!_targetsByCoords.ContainsKey(pos))
				continue;

			for (int i = 0; i < _targetsByCoords[pos].Count; i++)
			{
				MapObject target = _targetsByCoords[pos][i];
				if (_addedObjects.Contains(target))
					continue;
				if (!CheckUnit(target))
					continue;
				if (!_targetsCoords.ContainsKey(pos))
					_targetsCoords.Add(pos, new List<MapObject>());
				_targetsCoords[pos].Add(target);
				_addedObjects.Add(target);
			}
		}
	}

	protected virtual void FillAllTargetsForSplash()
	{
		// Buildings, defender units and defender heroes are not gathered here.
		FillTargetsListForSplash(UnitsTargets);
		FillTargetsListForSplash(SquadUnitsTargets);
		FillTargetsListForSplashLIST(AttackerHeroes);
	}

	/// <summary>
	/// Unlike the list version, this does not check whether Position is initialized.
	/// </summary>
	protected void FillTargetsListForSplashForBuildings(SortedDictionary<int, MapObject> targets)
	{
		if (targets == null)
			return;
		
		foreach (int pos in targets.Keys)
		{
			MapObject target = targets[pos];
			if (FilterTarget(target))
				continue;
			if (!_splashCoords.ContainsKey(target.Position))
				continue;
			AddToTargetsByCoords(target);
		}
	}

	protected void FillTargetsListForSplash(SortedDictionary<int, List<MapObject>> targets)
	{
		if (targets == null)
			return;
		
		foreach (int key in targets.Keys)
		{
			FillTargetsListForSplashLIST(targets[key]);
		}
	}

	protected void FillTargetsListForSplashLIST(List<MapObject> targets)
	{
		if (targets == null)
			return;
		
		for (int i = 0; i < targets.Count; i++)
		{
			MapObject target = targets[i];

			if (FilterTarget(target))
				continue;
			// An object whose position was never set is logged and skipped, so it is never stored
			// under an invalid cell.
			if (!target.Position.Inited)
			{
				zalleZo.Error(this, string.Format("Target Position not inited. Our code = {0} Target.Code = {1}", Code, target.Code));
				continue;
			}
			if (!_splashCoords.ContainsKey(target.Position))
				continue;
			AddToTargetsByCoords(target);
		}
	}

	private void AddToTargetsByCoords(MapObject target)
	{
		if (!_targetsByCoords.ContainsKey(target.Position))
			_targetsByCoords.Add(target.Position, new List<MapObject>());
		_targetsByCoords[target.Position].Add(target);
	}

	public override void SearchForTarget()
	{
		ResetTargetAndCoord();
		// When every target collection is null there is nothing to search, and the target stays
		// reset.
		if (UnitsTargets == null && SquadUnitsTargets == null && BuildingsTargets == null &&
			DefendersUnitsTargets == null && AttackerHeroes == null && DefenderHeroes == null)
			return;

		SetMinDistanceTargets();
		if (Target == null)
			return;
		SetNewSplashCoord(Target.Position);
	}

	protected virtual void SetMinDistanceTargets()
	{
		// The running minimum is passed through all three collections, so the nearest candidate
		// across all of them wins.
		int minDist = Int32.MaxValue;
		minDist = SetMinDistanceTarget(minDist, UnitsTargets);
		minDist = SetMinDistanceTarget(minDist, SquadUnitsTargets);
		minDist = SetMinDistanceTargetLIST(minDist, AttackerHeroes);
	}

	public override bool CanMoveBattle()
	{
		// Movement is needed only when there is a valid target that is not yet attackable from
		// here and still passes CheckUnit.
		return HasTarget() && !CanAttackTarget() && CheckUnit(Target);
	}

	public override void Activate(long time)
	{
		if (TargetIsOkAndReachable())
			SetState(new DefendState(this), false);
		else
			SetState(new ActivationState(this), false);
	}

	public bool TargetIsOkAndReachable()
	{
		return IsTargetOk() && !CanMoveBattle();
	}

	public bool HasTarget()
	{
		return Target != null && Target.CanBeTarget();
	}

	public virtual bool IsTargetOk()
	{
		return HasTarget();
	}

	public override bool CanMove()
	{
		return !IsEndOfPath();
	}

	public override Int2 NextPoint
	{
		get
		{
			// In builder or visit mode, stepping falls back to the base behaviour.
			if (MonoSingleton<App>.get.BuilderOrVisit())
				return base.NextPoint;
			// A cached step is reused until MoveToNextPoint consumes it. With no target, the cache
			// is returned as it is, possibly uninitialized.
			if (_nextPoint.Inited || Target == null)
				return _nextPoint;
			// When a target unit stands on this very cell, the unit steps off to the first of the
			// eight neighbours, in PathFinderFixed.Directions order, that is in bounds and
			// walkable or a wall. MapOffset converts map coordinates into OriginalMap indices.
			if (Target != null && Target is Unit && Target.Position == Position)
			{
				// Any movement allowed
				UnitPath path = UnitPath.GetPathMap(100000);
				for (int i = 0; i < 8; i++)
				{
					int posX = Position.x + PathFinderFixed.Directions[i,0];
					int posY = Position.y + PathFinderFixed.Directions[i,1];
					int x = posX - path.MapOffset;
					int y = posY - path.MapOffset;
					if (path.OutBoundsForOriginalMap(x, y))
						continue;
					MapObjectType type = path.OriginalMap[x, y];
					if (UnitPath.WalkableType(type) || type == MapObjectType.Wall)
					{
						_nextPoint = new Int2(posX, posY, true);
						return _nextPoint;
					}
				}
			}
			// Otherwise the unit plans a path to the target and takes only its first point. An
			// empty path clears the cache, so NextPoint stays uninitialized.
			List<Int2> path1 = new List<Int2>();
			GetPath(path1);
			if (path1.Count > 0)
			{
				if (_nextPoint != path1[0])
				{
					_nextPoint = path1[0];
				}
			}
			else
			{
				ResetNextPoint();
			}
			return _nextPoint;
		}
	}

	protected override bool CheckUnit(MapObject obj)
	{
		// A ground unit accepts a target on an unwalkable cell only if it has a walkable next
		// step. Reading NextPoint here may compute and cache that step.
		if (!IsFlying)
		{
			UnitPath path = UnitPath.GetPathMap(100000);

			if (!path.PositionIsWalkable(obj.Position, IsDefender()))
			{
				if (!NextPoint.Inited || !path.PositionIsWalkable(NextPoint, IsDefender()))
				{
					return false;
				}
			}
		}

		return base.CheckUnit(obj);
	}

	protected void GetPath(List<Int2> path)
	{
		// Flying units take a straight line; ground units search the path map.
		if (IsFlying)
		{
			UnitPath.AddStraightPathToDestination(Position.x, Position.y,
				Target.Position.x, Target.Position.y, path, 1);
		}
		else
		{
			UnitPath.GetPathMap(100000).GetPathBetweenTwoPoints(Position, Target.Position, path, IsFlying, true,
				true, null, 1000d, 0);
		}
	}

	public override void MoveToNextPoint(long time)
	{
		// Buffs are applied before the move. Position comes from the cache directly, so NextPoint
		// must already have been read; clearing the cache makes the next read recompute.
		CheckAndAndApplyBuffsAndDebuffs(time);
		Position = _nextPoint;
		ResetNextPoint();

		// Moves are logged only for attackers during battle or replay while in MovingState.
		if(!IsDefender() && MonoSingleton<App>.get.BattleOrReplay() && ObjState is MovingState)
		{
			BattleLogBuilder.Instance().AddEntryUnit(Code,
			                                         UnitIndex,
			                                         time, UnitLogAction.M,
			                                         IsHero(),
			                                         !NotDeployIgnoreAndDefender(),
			                                         Position,
			                                         false, null, 0, 0, 0, false, 0, string.Empty);
		}
		
		OnUnitMoved();
	}

	/// <summary>
	/// Left empty because NextPoint recomputes the route at every step.
	/// </summary>
	public override void GetNewPath()
	{
		// Do nothing
	}

	public void ResetNextPoint()
	{
		_nextPoint = new Int2();
	}
}
