/// <summary>
/// Defender healer that looks for damaged defender units and heroes first, and otherwise for the
/// nearest damaged non-wall building. It skips the search entirely while its current target is
/// still damaged.
/// </summary>
public class HealerDefender : Healer
{
	public HealerDefender()
	{
	}

	protected override void FillAllTargetsForSplash()
	{
		this.FillTargetsListForSplash(this.DefendersUnitsTargets);
		this.FillTargetsListForSplashLIST(this.DefenderHeroes);
		this.FillTargetsListForSplashForBuildings(this.BuildingsTargets);
	}

	protected override void SetMinDistanceTargets()
	{
		if (this.IsTargetOk())
		{
			return;
		}
		int num = 2147483647;
		num = this.SetMinDistanceTarget(num, this.DefendersUnitsTargets);
		num = this.SetMinDistanceTargetLIST(num, this.DefenderHeroes);
		// Buildings are searched only when no damaged defender unit or hero was found.
		if (!this.IsTargetOk())
		{
			num = 2147483647;
			num = this.SetMinDistanceTargetForBuildings(num, this.BuildingsTargets);
		}
	}

	/// <summary>
	/// A building qualifies only when it is below full HP and is not a wall.
	/// </summary>
	protected override bool CheckBuilding(MapObject target)
	{
		MapObjectType objectType = target.GetObjectType();
		return target.HP < target.HPMax && objectType != MapObjectType.Wall;
	}
}
