/*
 * Carries out a map-sensing perk attack. After spawning its attack effect, it walks the building
 * targets whose positions fall in the affected area. Sentry cannons that are not yet triggered and
 * not in a BuildingProcessState are set to triggered. Bombs still searching for targets are
 * revealed and deactivated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapSensingPerk : Perk
{
	protected override void PerformAttack(long time)
	{
		InstantiateAttackEffectPerk();
		if (this.BuildingsTargets != null && this.BuildingsTargets.Count > 0)
		{
			// Must run before the loop, which tests each target against _affectedPositions.
			this.FillAffectedPositions(false);
			int num = 0;
			List<MapObject> list = new List<MapObject>();
			foreach (KeyValuePair<int, MapObject> current in this.BuildingsTargets)
			{
				if (this._affectedPositions.Contains(current.Value.Position))
				{
					if (current.Value is SentryCannon)
					{
						if ((current.Value as SentryCannon).Triggered)
						{
							continue;
						}
						if (current.Value.GetObjStateBasedOnState(true) is BuildingProcessState)
						{
							continue;
						}
						current.Value.LastActionAt = time;
						current.Value.SetState(new TriggeredState(current.Value), false);
					}
					else
					{
						if (current.Value.GetObjectType() != MapObjectType.Bomb || !(current.Value.ObjState is SearchingForTargetState))
						{
							continue;
						}
						// The list makes sure a bomb is handled only once in this call.
						if (list.Contains(current.Value))
						{
							continue;
						}
						current.Value.LastActionAt = time;
						base.InstantiateDamageEffect(current.Value.GetFixedPosition(), current.Value.Width, current.Value.ObjectId, null, (float)ConfigConstants.battle_time * 10f / 1000f, false);
						current.Value.Reveal();
						// Both deactivation times are long.MinValue.
						current.Value.SetState(new DeactivatedState(current.Value, -9223372036854775808L, -9223372036854775808L), false);
						list.Add(current.Value);
						num++;
					}
				}
			}
		}
	}
}
