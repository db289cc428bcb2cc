/*
 * Holds one unit type's deployment figures (count, losses, level, flags) as a scroll-list item and
 * orders such items for display. The main constructor derives SortId from the unit's config,
 * GetItem builds an item from a unit code, and CompareTo puts heroes before non-heroes and then
 * orders by SortId.
 */
using System;

public class DeployedUnits : IScrollItemData, IComparable
{
	public int UnitClass;
	public int UnitsCount;
	public int UnitLevel;
	public int UnitsLost;
	public bool ShowLostUnits;
	public bool Energy;
	public bool IsHero;

	public int SortId;
	public string LayerName;

	public DeployedUnits(int unitClass, int unitsCount, int unitsLost, int unitLevel, bool showLostUnits = true, bool energy = false, bool isHero = false)
	{
		UnitClass = unitClass;
		UnitsCount = unitsCount;
		UnitsLost = unitsLost;
		UnitLevel = unitLevel;
		ShowLostUnits = showLostUnits;
		Energy = energy;
		IsHero = isHero;

		// SortId is the config's "factory_pos" for the code the model holds under user upgrades
		// for this class; with no config or no such key it falls back to the class id.
		int code = ClassSingleton<LibModel>.get.Get("user", "upgrades", unitClass.ToString());
		var unitDetail = LibProcessor.GetConfigAllUnitsByCode(code);
		if (unitDetail == null)
		{
			SortId = unitClass;
		}
		else
		{
			SortId = (int)unitDetail.GetValueOrDefault("factory_pos", (object)unitClass);
		}
	}

	/// <summary>
	/// Forwards showMutations into ShowLostUnits and IsSpecial into Energy.
	/// </summary>
	public DeployedUnits(int unitClass, int unitsCount, int unitsLost, int unitLevel, string layerName, bool showMutations, bool IsSpecial, bool IsHero)
		: this(unitClass, unitsCount, unitsLost, unitLevel, showMutations, IsSpecial, IsHero)
	{
		LayerName = layerName;
	}

	public static DeployedUnits GetItem(int unitCode, int unitsCount, int unitsLost)
	{
		var unitDetail = LibProcessor.GetConfigAllUnitsByCode(unitCode);
		// Returns null for unknown codes and for hero perks, so callers must skip null items.
		if (unitDetail == null || LibProcessor.IsHeroPerkByCode(unitCode.ToString()))
		{
			return null;
		}

		int unitLevel = (int)unitDetail.GetValueOrDefault("level", (object)0);
		int unitclass = (int)unitDetail.GetValueOrDefault("class_id", (object)0);
		bool isHero = LibProcessor.IsHeroByCode(unitCode.ToString());

		return new DeployedUnits(unitclass, unitsCount, unitsLost, unitLevel, true, false, isHero);
	}

	#region IComparable 

	public int CompareTo(object obj)
	{
		if (obj == null)
		{
			return 1;
		}

		DeployedUnits obj2 = obj as DeployedUnits;
		if (obj2 == null)
		{
			return 1;
		}

		if (IsHero && !obj2.IsHero)
		{
			return -1;
		}

		if (!IsHero && obj2.IsHero)
		{
			return 1;
		}

		return SortId.CompareTo(obj2.SortId);
	}

	#endregion

	#region IScrollItemData implementation

	public string Name
	{
		get
		{
			return null;
		}
	}

	#endregion
}
