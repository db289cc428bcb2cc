/*
 * A defending unit that uses the shared Moros destruction and battle-caching helpers.
 */
using UnityEngine;

public class MorosDefender : UnitTargeted
{
	protected override void OnDestroyed(long time)
	{
		base.MorosOnDestroyed(time);
	}

	internal override void CacheForBattle()
	{
		base.CacheForBattle();
		base.MorosCacheForBattle();
	}
}
