/*
 * A unit that steers toward favourite turrets. On deploy it loads the battle map's turrets of its
 * FavouriteClass and hands them to its path map as forced targets. Each new path is then requested
 * with the nearest favourite that FilterTarget does not reject as the priority point. Destruction
 * and battle caching go through the shared Moros helpers in the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class Moros : Unit
{
	private List<MapObject> _favourites;

	public override void Deploy(long time)
	{
		this.InitFavourites();
		base.Deploy(time);
	}

	private bool HasFavouriteTargetByClass()
	{
		this.InitFavourites();
		return this._favourites != null && this._favourites.Count > 0;
	}

	private MapObject GetMorosFavouriteTarget()
	{
		if (!this.HasFavouriteTargetByClass())
		{
			return null;
		}
		// Keeps the favourite with the smallest squared distance; on a tie the earlier entry wins,
		// because the comparison is strict.
		int num = int.MaxValue;
		MapObject result = null;
		for (int i = 0; i < this._favourites.Count; i++)
		{
			MapObject mapObject = this._favourites[i];
			if (!this.FilterTarget(mapObject))
			{
				int distanceSquared = this.Position.GetDistanceSquared(this._favourites[i].Position);
				if (distanceSquared < num)
				{
					result = mapObject;
					num = distanceSquared;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Runs once; a FavouriteClass of 0 leaves the list null, and HasFavouriteTargetByClass treats
	/// that as no favourites.
	/// </summary>
	private void InitFavourites()
	{
		if (this._favourites != null || this.FavouriteClass == 0)
		{
			return;
		}
		// Assigned before the app checks, so outside battle the list stays empty and is never
		// rebuilt.
		this._favourites = new List<MapObject>();
		if (!MonoSingleton<App>.isInstantinated || !MonoSingleton<App>.get.BattleOrReplay() || MonoSingleton<App>.get.BattleMapView == null || MonoSingleton<App>.get.BattleMapView.TurretsByClass == null)
		{
			return;
		}
		// When TurretsByClass has no entry for the class, the empty list stays in place.
		this._favourites = DictionaryUtils.GetValueOrDefault<int, List<MapObject>>(MonoSingleton<App>.get.BattleMapView.TurretsByClass, this.FavouriteClass, this._favourites);
		UnitPath pathMap = UnitPath.GetPathMap(this.Code);
		pathMap.SetForcedTargets(this._favourites);
	}

	protected override void GetNewPathInternal()
	{
		UnitPath pathMap = UnitPath.GetPathMap(this.Code);
		this._checkPathEveryMove = pathMap.GetPath(this.Position, this._path, this.GetPriorityPoint());
	}

	private Int2 GetPriorityPoint()
	{
		MapObject morosFavouriteTarget = this.GetMorosFavouriteTarget();
		if (morosFavouriteTarget != null)
		{
			return morosFavouriteTarget.Position;
		}
		// With no favourite, the default Int2 is passed to GetPath.
		return default(Int2);
	}

	protected override void OnDestroyed(long time)
	{
		base.MorosOnDestroyed(time);
	}

	protected override bool CheckIfSplashDoesntReachCoord(int x, int y)
	{
		// A cell is missed when x² + y² - 1 exceeds the squared radius; with a value of 4, offset
		// (2,1) gives 4 and is reached, while (2,2) gives 7 and is not. A null radius never
		// blocks.
		return this._squareRadius != null && this._squareRadius.Value < x * x + y * y - 1;
	}

	internal override void CacheForBattle()
	{
		base.CacheForBattle();
		base.MorosCacheForBattle();
	}
}
