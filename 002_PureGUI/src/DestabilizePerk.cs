/*
 * Perk whose attack damages only walls that have a cell among its affected positions, each wall
 * once, for a percentage of that wall's HPMax.
 */
using System.Collections.Generic;

public class DestabilizePerk : Perk
{
	protected override void PerformAttack(long time)
	{
		if (BuildingsTargets != null && BuildingsTargets.Count > 0)
		{
			FillAffectedPositions();
			List<MapObject> list = new List<MapObject>();
			MapObjectType favouriteTarget = GetFavouriteTarget();
			foreach (KeyValuePair<int, MapObject> buildingsTarget in BuildingsTargets)
			{
				// The list check keeps a wall listed under several keys from being hit twice.
				if (!buildingsTarget.Value.IsWall() || list.Contains(buildingsTarget.Value))
				{
					continue;
				}
				List<Int2> objectCoords = buildingsTarget.Value.GetObjectCoords();
				for (int i = 0; i < objectCoords.Count; i++)
				{
					if (_affectedPositions.Contains(objectCoords[i]))
					{
						list.Add(buildingsTarget.Value);
						break;
					}
				}
			}
			for (int j = 0; j < list.Count; j++)
			{
				Target = list[j];
				DealDamage(time, favouriteTarget);
				InstantiateDamageEffect(list[j].GetFixedPosition(), list[j].Width, list[j].ObjectId);
			}
		}
		// Target is cleared even when nothing was hit.
		Target = null;
	}

	protected override int GetDamage(MapObjectType favouriteTarget)
	{
		int num = base.GetDamage(favouriteTarget);
		// Base damage is read as a percent of HPMax: HPMax 3000 with 20 gives 600.
		return Target.HPMax * num / 100;
	}
}
