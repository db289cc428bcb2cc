/*
 * Runs a battle object's switch. Entering and leaving the state notify the object, and each action
 * update schedules either a delayed start or the switch itself.
 */
using UnityEngine;

public class SwitchingState : GameObjectState
{
	/// <summary>
	/// The rotation target is kept between plans. It is refreshed only when the delayed start is
	/// planned, so the switch planned after it reuses that target.
	/// </summary>
	private Vector3 _lastRotateTo = Vector3.zero;

	public SwitchingState(MapObject obj)
		: base(obj)
	{
	}

	public override void Enter()
	{
		_obj.EnterSwitchState();
		base.Enter();
	}

	public override void Leave()
	{
		_obj.LeaveSwitchState();
		base.Leave();
	}

	protected override void ApplyEffectsAndSound()
	{
		AttackerBattleMapObject attackerBattleMapObject = _obj as AttackerBattleMapObject;
		// Entry effects and sound are skipped only for an attacker with a positive SwitchDelay
		// whose DelaySwitch flag is already set.
		if (attackerBattleMapObject != null && attackerBattleMapObject.SwitchDelay > 0 && attackerBattleMapObject.DelaySwitch)
		{
			return;
		}
		base.ApplyEffectsAndSound();
	}

	public override void UpdateAction()
	{
		AttackerBattleMapObject attackerBattleMapObject = _obj as AttackerBattleMapObject;
		if (attackerBattleMapObject == null)
		{
			return;
		}
		// When the delay is not yet flagged, it schedules DelaySwitchBegin. For example,
		// SwitchDelay 500 and SwitchPeriod 1000 give a start 500 after LastActionAt and a period
		// of 1500. Otherwise Switch is scheduled SwitchPeriod after LastActionAt.
		if (attackerBattleMapObject.SwitchDelay > 0 && !attackerBattleMapObject.DelaySwitch)
		{
			PlanSwitchAction(attackerBattleMapObject, attackerBattleMapObject.SwitchDelay, attackerBattleMapObject.DelaySwitchBegin, attackerBattleMapObject.SwitchDelay + attackerBattleMapObject.SwitchPeriod, updateRotateTo: true);
		}
		else
		{
			PlanSwitchAction(attackerBattleMapObject, attackerBattleMapObject.SwitchPeriod, attackerBattleMapObject.Switch, attackerBattleMapObject.SwitchPeriod, updateRotateTo: false);
		}
	}

	private void PlanSwitchAction(AttackerBattleMapObject attacker, long actionlength, CallbackL action, long actionPeriod, bool updateRotateTo)
	{
		Unit unit = attacker as Unit;
		Vector3 destination;
		if (unit != null)
		{
			unit.UnitCheckMovementRotation();
			destination = unit.GetPositionWithOffset();
			if (updateRotateTo)
			{
				_lastRotateTo = unit.GetRotateTo();
			}
		}
		else
		{
			// A non-unit attacker acts at its map position on the XZ plane and keeps the last
			// rotation target.
			destination = attacker.Position.ToVector3_XZ();
		}
		_obj.NextAction = new AIAction(_obj.LastActionAt + actionlength, destination, action, actionPeriod, false, false, true, _lastRotateTo);
	}
}
