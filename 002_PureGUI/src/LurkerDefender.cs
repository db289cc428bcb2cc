/*
 * Defender counterpart of Lurker with the same hide rules: it deploys hidden and shielded, and
 * while hidden it ignores damage, disruption, targeting and move notifications. It unhides only on
 * Activate, since it has no attack-state entry override, and it treats walls as not walkable.
 */
using System.Collections.Generic;
using UnityEngine;

public class LurkerDefender: UnitTargeted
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

	/// <summary>
	/// Walls count as obstacles when this defender moves.
	/// </summary>
	public override bool WallsAreWalkable { get { return false; } }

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
