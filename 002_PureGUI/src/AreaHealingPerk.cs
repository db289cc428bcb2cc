using System;
using System.Collections.Generic;

/// <summary>
/// Perk that heals the attacking units, squads and heroes standing in its splash area by its
/// Damage value on every attack, up to their full hitpoints.
/// </summary>
public class AreaHealingPerk : Perk
{
	protected override void PerformAttack(long time)
	{
		SetNewSplashCoord(Position);
		FillSplashCoords();
		ClearSplashData();
		FillTargetsForUnitsSplashForUnits(UnitsTargets);
		FillTargetsForUnitsSplashForUnits(SquadUnitsTargets);
		FillTargetsForUnitsSplashForUnitsLIST(AttackerHeroes);
		foreach (List<MapObject> targets in _targetsCoords.Values)
		{
			for (int i = 0; i < targets.Count; i++)
			{
				Unit unit = targets[i] as Unit;
				unit.HP = Math.Min(unit.HP + Damage, unit.HPMax);
				unit.UpdateHitpointsBubble(false);
			}
		}
	}
}
