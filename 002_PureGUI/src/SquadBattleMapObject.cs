/*
 * Holds a queue of defending units and releases one of them each time this object attacks its
 * target. SetDefenders keeps only units that are unassigned or already assigned to this object. It
 * sorts them by Code and stores each unit's list position in UnitIndex. Attack then uses
 * GetDefender to take one defender suited to the target, removes it from the list and puts it into
 * a deploy-waiting state at a deploy position that is computed once. When the list is empty, the
 * object freezes instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class SquadBattleMapObject : AttackerBattleMapObject
{
	private List<UnitTargeted> _defenders = new List<UnitTargeted>();

	protected Int2 _deployPosition = new Int2();

	protected bool m_attackAnimationWasPlayed;

	internal override void SetDefenders(SortedDictionary<int, List<MapObject>> defenders)
	{
		if (defenders.Count == 0)
		{
			return;
		}
		foreach (KeyValuePair<int, List<MapObject>> defender in defenders)
		{
			for (int i = 0; i < defender.Value.Count; i++)
			{
				UnitTargeted unitTargeted = defender.Value[i] as UnitTargeted;
				if (unitTargeted == null)
				{
					continue;
				}
				// A SquadId of -1 marks an unassigned unit, and this object claims it here. A unit
				// already assigned to a different object fails the next check and is skipped.
				if (unitTargeted.SquadId == -1)
				{
					unitTargeted.SquadId = base.ObjectId;
				}
				if (unitTargeted.SquadId == base.ObjectId)
				{
					_defenders.Add(unitTargeted);
				}
			}
		}
		// The list is sorted before numbering, so UnitIndex follows Code order and not the
		// dictionary's key order.
		_defenders.Sort((UnitTargeted l, UnitTargeted r) => l.Code.CompareTo(r.Code));
		for (int j = 0; j < _defenders.Count; j++)
		{
			_defenders[j].UnitIndex = j;
		}
	}

	public UnitTargeted GetDefender()
	{
		if (!HasDefenders())
		{
			return null;
		}
		Unit unit = base.Target as Unit;
		UnitTargeted unitTargeted = null;
		// If the target is not a Unit, only a defender with ClassId 800 may be released. If there
		// is none, the method returns null and Attack drops that target.
		if (unit == null)
		{
			int num = _defenders.FindIndex((UnitTargeted h) => h.ClassId == 800);
			if (num == -1)
			{
				return null;
			}
			unitTargeted = _defenders[num];
			_defenders.RemoveAt(num);
		}
		else if (unit.IsFlying)
		{
			for (int i = 0; i < _defenders.Count; i++)
			{
				if (_defenders[i].CanAttackAirTargets)
				{
					unitTargeted = _defenders[i];
					_defenders.RemoveAt(i);
					break;
				}
			}
		}
		else
		{
			// A ground target takes the defender at the front of the sorted list.
			unitTargeted = _defenders[0];
			_defenders.RemoveAt(0);
		}
		return unitTargeted;
	}

	private bool HasDefenders()
	{
		return _defenders.Count > 0;
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		SetForcedAnimation(base.IdleAnimationsList);
	}

	public override string GetAnimationForCurrentState()
	{
		if (base.AnimationItem == null && base.BasicAnimationItem == null)
		{
			return string.Empty;
		}
		string result = string.Empty;
		// The flag lets the attack animation be chosen only on the first call made in AttackState.
		// Every other call returns an empty string.
		if (base.ObjState is AttackState && !m_attackAnimationWasPlayed)
		{
			m_attackAnimationWasPlayed = true;
			result = MapObject.SelectRandomAnimation(base.AttackAnimationsList);
		}
		return result;
	}

	public override void Attack(long time)
	{
		DelayAttackBegin();
		if (base.Target == null || !base.Target.CanBeTarget())
		{
			ResetTargetAndCoord();
		}
		else
		{
			if (!HasDefenders())
			{
				SetState(new FreezeState(this));
				return;
			}
			UnitTargeted defender = GetDefender();
			if (defender == null)
			{
				// No defender fits this target, so the target is removed from Targets and will not
				// be picked again.
				Targets.Remove(base.Target);
				ResetTargetAndCoord();
				return;
			}
			ResetTargetAndCoord();
			// The deploy position is computed lazily on the first release and then reused for
			// every later defender.
			if (!_deployPosition.Inited)
			{
				UpdateDeployPosition();
			}
			defender.SetState(new SquadDeployWaitingState(defender, time, _deployPosition));
		}
	}

	protected virtual void UpdateDeployPosition()
	{
		_deployPosition = base.Position;
		// The offset is Height/2 + Height%2 - 1. Height 3 gives 1 + 1 - 1 = 1, Height 4 gives 2 +
		// 0 - 1 = 1, and Height 2 gives 1 + 0 - 1 = 0.
		_deployPosition.y += base.Height / 2 + base.Height % 2 - 1;
	}

	public void CheckDistanceAndSetTargetForHealer(MapObject obj, long time)
	{
		// An object in range is added to Targets only once. It becomes the current target
		// immediately only if this object is still searching for one.
		if (CheckDistanceToPosition(obj.Position.ToVector2()))
		{
			if (!Targets.Contains(obj))
			{
				Targets.Add(obj);
			}
			if (base.ObjState is SearchingForTargetState)
			{
				SetTargetAndActivationState(obj, time);
			}
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Squad;
	}
}
