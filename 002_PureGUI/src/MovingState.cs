/// <summary>
/// Moves a unit step by step. A targeted unit plans its next step while it can still move and
/// otherwise switches to ActivationState. Other units first try to attack defenders, then move if
/// they can. Failing that, they search for a target: with one found, they enter AttackState when
/// ActivationTime is zero and ActivationState otherwise; with none found, they only stamp
/// LastActionAt. Each step is scheduled at LastActionAt plus the move period, and leaving resets a
/// targeted unit's next point.
/// </summary>
public class MovingState : GameObjectState
{
	public MovingState(MapObject obj)
		: base(obj)
	{
	}

	protected override void CheckPathOnEnterIfNeeded()
	{
		CheckPaths();
	}

	public override void UpdateAction()
	{
		Unit unit = _obj as Unit;
		if (_obj is UnitTargeted)
		{
			if (!unit.CanMoveBattle())
			{
				_obj.SetState(new ActivationState(_obj));
			}
			else
			{
				PlanMoveAction();
			}
		}
		else
		{
			if (unit.CheckDefendersAndAttackIfPossible())
			{
				return;
			}
			if (unit != null && unit.CanMoveBattle())
			{
				PlanMoveAction();
				return;
			}
			unit.SearchForTarget();
			if (unit.Target != null)
			{
				if (unit.ActivationTime == 0)
				{
					_obj.SetState(new AttackState(_obj));
				}
				else
				{
					_obj.SetState(new ActivationState(_obj));
				}
			}
			else
			{
				_obj.LastActionAt = Now();
			}
		}
	}

	private void PlanMoveAction()
	{
		Unit unit = _obj as Unit;
		unit.UnitCheckMovementRotation();
		unit.UpdatePositionOffset();
		if (unit.IsDefender())
		{
			unit.OnLeavingPosition(unit.Position);
			unit.OnMovingToPosition(unit.NextPoint);
		}
		long movePeriod = unit.GetMovePeriod();
		_obj.NextAction = new AIAction(_obj.LastActionAt + movePeriod, unit.GetNextPositionWithOffset(), unit.MoveToNextPoint, movePeriod);
	}

	public override void Leave()
	{
		if (_obj is UnitTargeted)
		{
			(_obj as UnitTargeted).ResetNextPoint();
		}
		base.Leave();
	}
}
