/// <summary>
/// A battle resource object that plays its class's steal sound on every hit, before the normal
/// damage handling.
/// </summary>
public class MineBattleMapObject : ResourceBattleMapObject
{
	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, UnityEngine.Vector3 in_damageCenterPos)
	{
		base.MapObjPlay3DSound(this.ClassId.ToString(), "steal");
		base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, in_damageCenterPos);
	}
}
