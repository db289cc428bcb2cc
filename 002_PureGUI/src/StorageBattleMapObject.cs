/*
 * Every hit on this storage plays a "steal" sound keyed by its ClassId, before the base damage
 * handling runs.
 */
using UnityEngine;

public class StorageBattleMapObject : ResourceBattleMapObject
{
	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, Vector3 in_damageCenterPos)
	{
		MapObjPlay3DSound(ClassId.ToString(), "steal");
		base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, in_damageCenterPos);
	}
}
