/*
 * Hides this unit behind a shield. Attacking, or taking damage while hidden, records the time and
 * drops the shield. On deploy and on each move, the shield returns once more than VisibilityPeriod
 * has passed. For example, with a period of 500 and a last attack at 1000, the unit stays visible
 * at 1500 and is shielded at 1501.
 */
using UnityEngine;

public class Wasp : Unit
{
	private long _lastAttack;
	private int VisibilityPeriod { get { return GetBuffedProperty("WaspVisibilityPeriod", 0); } }

	public override void Attack(long time)
	{
		ResetShieldInternal(time);
		base.Attack(time);
	}

	private void ResetShieldInternal(long time)
	{
		_lastAttack = time;
		ResetShield(time);
	}

	public override void ReceiveDamage(
	  int damage,
	  long time,
	  bool splash,
	  int attackerCode,
	  bool attacker,
	  bool perk = false,
	  Vector3 in_damageCenterPos = default(Vector3))
	{
		base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, in_damageCenterPos);
		// Zero or negative damage, damage taken while already visible, and damage that destroyed
		// the unit do not reset the shield.
		if (damage <= 0 || !IsHidden || IsDestroyed)
			return;
		ResetShieldInternal(time);
	}

	public override void Deploy(long time)
	{
		CheckShield(time);
		base.Deploy(time);
	}

	public override void MoveToNextExternalPoint(long time)
	{
		CheckShield(time);
		base.MoveToNextExternalPoint(time);
	}

	public override void MoveToNextPoint(long time)
	{
		CheckShield(time);
		base.MoveToNextPoint(time);
	}

	private void CheckShield(long time)
	{
		if (time - _lastAttack <= VisibilityPeriod)
			return;
		SetShield(time);
	}
}
