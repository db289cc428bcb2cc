/*
 * Freezes enemy military buildings caught in the bomb's area for a configured time, and shows a
 * ground effect that lasts through activation, freeze and fade. PerformAttack filters
 * BuildingsTargets and checks each building's cells against _affectedPositions. Each building it
 * hits goes into a DeactivatedState. AfterInstantiate takes the ground effect lifetime from the
 * same FreezeTime property, converting milliseconds to seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class FreezeBombPerk : Perk
{
	public FreezeBombPerk()
	{
	}

	protected override void PerformAttack(long time)
	{
		InstantiateAttackEffectPerk();
		if (BuildingsTargets != null && BuildingsTargets.Count > 0)
		{
			FillAffectedPositions(true);
			List<MapObject> list = new List<MapObject>();
			// FreezeTime is in milliseconds. A missing or zero value ends the attack with nothing
			// more than the attack visual already spawned.
			int num = (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "FreezeTime", 0);
			if (num == 0)
			{
				return;
			}
			// Seconds are used only for the visual: 2500 ms gives 2.5 s, while the deactivated
			// state below keeps milliseconds.
			float freezeTime = (float)num / 1000f;
			foreach (KeyValuePair<int, MapObject> current in BuildingsTargets)
			{
				if (current.Value.GetObjectType() != MapObjectType.Military)
				{
					continue;
				}
				if (current.Value.ObjState is FreezeState)
				{
					continue;
				}
				// A sentry cannon is frozen only when it is triggered and is not in a building
				// process state.
				if (current.Value is SentryCannon && (!((current.Value as SentryCannon).Triggered & ((current.Value.GetObjStateBasedOnState(true) as BuildingProcessState) == null))))
				{
					continue;
				}
				if (current.Value is TowerWithLimitedShots && (current.Value as TowerWithLimitedShots).AttacksLeftInBattle() <= 0)
				{
					continue;
				}
				if (list.Contains(current.Value))
				{
					continue;
				}
				List<Int2> objectCoords = current.Value.GetObjectCoords();
				int i = 0;
				// One overlapping cell is enough, and the break means a building is frozen only
				// once.
				while (i < objectCoords.Count)
				{
					if (_affectedPositions.Contains(objectCoords[i]))
					{
						current.Value.LastActionAt = time;
						current.Value.SetState(new DeactivatedState(current.Value, time + (long)num, num), false);
						InstantiateDamageEffect(current.Value.GetFixedPosition(), current.Value.Width, current.Value.ObjectId, null, freezeTime, false);
						list.Add(current.Value);
						break;
					}
					else
					{
						i++;
					}
				}
			}
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		float num = (float)ActivationTime / 1000f;
		float num2 = (float)((int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "FreezeTime", 0)) / 1000f;
		float num3 = (float)((int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "TimeToLiveAfterDestroy", 0)) / 1000f;
		// For example, activation 1000 ms, freeze 3000 ms and fade 500 ms give a 4.5 s ground
		// effect.
		float timeout = num + num2 + num3;
		GameObject gameObject = ObjectsPool.instance.request_effect_instantiation("perk_freeze_ground", "1", Position.ToVector3_XZ(), Quaternion.identity, ObjectId, null, string.Empty, timeout, false, false);
		if (gameObject != null && gameObject != null)
		{
			GroundProgressViewControllerBase component = gameObject.GetComponent<GroundProgressViewControllerBase>();
			if (component != null)
			{
				component.SetupPerkProgressTimeProp(num, num2, num3);
			}
		}
	}
}
