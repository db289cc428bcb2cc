/*
 * Attacking unit that deploys hidden and shielded. While hidden it ignores all damage, cannot be
 * disrupted or targeted and does not report movement. Activation or entering the attack state
 * unhides it and resets the shield. Switching and leaving the attack state go to the lurker
 * helpers, and forced destruction is never allowed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lurker : Unit
{
	public override bool IgnoreAllDamage()
	{
		return IsHidden;
	}

	public override void Activate(long time)
	{
		LurkerHideChanging(false);
		ResetShield(time);
		base.Activate(time);
	}

	public override void OnEnterAttackState()
	{
		LurkerHideChanging(false);
		// No time is passed in here, so LastActionAt is used as the shield reset time.
		ResetShield(LastActionAt);
		base.OnEnterAttackState();
	}

	public override void Deploy(long time)
	{
		// Hidden is set before the base deploy; hide visuals and the shield are applied only if
		// the unit is still hidden afterwards.
		IsHidden = true;
		base.Deploy(time);
		if (IsHidden)
		{
			LurkerHideChanging(true);
			SetShield(time);
		}
	}

	public override void Switch(long time)
	{
		LurkerSwitch(time);
	}

	public override void LeaveAttackState()
	{
		LurkerLeaveAttackState();
	}

	internal override bool CanHaveForcedDestroy()
	{
		return false;
	}

	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, Vector3 damageCenterPos)
	{
		// While hidden, damage is dropped before any base handling.
		if (IsHidden) return;
		base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, damageCenterPos);
	}

	public override bool SetToDisruptedState(List<AtCoordPair> coords, Vector3 attackerPosition, bool canMove)
	{
		// While hidden, it reports not disrupted.
		if (IsHidden) return false;
		return base.SetToDisruptedState(coords, attackerPosition, canMove);
	}

	public override bool CanBeTarget()
	{
		return !IsHidden && base.CanBeTarget();
	}

	public override void OnUnitMoved()
	{
		if (!IsHidden) base.OnUnitMoved();
	}
}
