/// <summary>
/// Splash perk that picks its side by campaign mode. In a campaign defence it gathers defender
/// units and defender heroes, otherwise attacker units, squad units and attacker heroes, then deals
/// splash damage with coefficient 1 against the favourite target type.
/// </summary>
public class FriendlySplashPerk : Perk
{
	public FriendlySplashPerk()
	{
	}

	protected virtual int GetSplashCoeff()
	{
		return 1;
	}

	protected override void PerformAttack(long time)
	{
		FillSplashCoords(GetSplashCoeff(), -1, -1);
		ClearSplashData();
		FillTargetsForUnitsSplash();
		MapObjectType favouriteTarget = GetFavouriteTarget();
		DealSplashDamage(time, favouriteTarget);
	}

	protected override void FillTargetsForUnitsSplash()
	{
		if (ClassSingleton<LibModel>.get.CampaignDefence)
		{
			FillTargetsForUnitsSplashForUnits(DefendersUnitsTargets);
			FillTargetsForUnitsSplashForUnitsLIST(DefenderHeroes);
		}
		else
		{
			FillTargetsForUnitsSplashForUnits(UnitsTargets);
			FillTargetsForUnitsSplashForUnits(SquadUnitsTargets);
			FillTargetsForUnitsSplashForUnitsLIST(AttackerHeroes);
		}
	}
}
