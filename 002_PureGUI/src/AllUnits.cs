/*
 * Builds and caches a table of unit details, keyed by class id, for the unit lists. On first use
 * GetAllUnits keeps one config entry per class from "units", taking only entries whose classes
 * include units, perks or special_perks. It adds the special perks listed in classToCode first,
 * then those units in factory_pos order, each through AddUnit. AddUnit reads the player's current
 * upgrade code for the class from the active world, looks up that code's config, and records the
 * lowest factory, lab and aurora levels that list the class. UpdateUnit refreshes one class, and
 * UpdateAllUnits clears the caches so the next call rebuilds everything.
 */
using System.Collections.Generic;
using System;

public static class AllUnits
{
    /// <summary>
    /// Keyed by class id as a string and filled on demand.
    /// </summary>
    private static Dictionary<string, UnitDetails> _unitsList = new Dictionary<string, UnitDetails>();
    /// <summary>
    /// Factory, new-factory and ship item configs, filled once by GetFactories.
    /// </summary>
    private static List<Dictionary<string, object>> _factoriesConfigs = new List<Dictionary<string, object>>();

    public static List<UnitDetails> GetAllUnitsByType(string productionType)
    {
        List<UnitDetails> unitList = new List<UnitDetails>();
        Dictionary<string, UnitDetails> allUnits = GetAllUnits();

        foreach (KeyValuePair<string, UnitDetails> item in allUnits)
        {
            // Result order follows the dictionary's enumeration.
            if (Array.IndexOf(item.Value.Classes, productionType) != -1)
            {
                unitList.Add(item.Value);
            }
        }

        return unitList;
    }

    public static Dictionary<string, UnitDetails> GetAllUnits()
    {
        // The table is rebuilt only while empty; a config yielding no units leaves it empty, so
        // every call rebuilds.
        if (_unitsList.Count == 0)
        {
            Dictionary<string, object> units = MonoSingleton<Config>.GetSingleton().Value<Dictionary<string, object>>("units");
            List<Dictionary<string, object>> factories = GetFactories();
            List<Dictionary<string, object>> labs = GetUnitsLabs();
            List<Dictionary<string, object>> aurora = GetAuroraLabs();

            // Sorted by factory_pos so units are added in that order; two kept entries with the
            // same factory_pos make Add throw.
            SortedDictionary<int, int> unitCodes = new SortedDictionary<int, int>();

            List<int> fillUnitsList = new List<int>();

            foreach (var item in units)
            {
                Dictionary<string, object> unitConfig = item.Value as Dictionary<string, object>;

                int class_ = (int)DictionaryUtils.GetValueOrDefault(unitConfig, "class_id", 0);

                // The first entry seen for a class wins, and the worker and predator classes are
                // always left out.
                if (fillUnitsList.Contains(class_) || class_ == (int)UnitType.worker || class_ == (int)UnitType.predator)
                {
                    continue;
                }

                string[] classes = DictionaryUtils.GetValueOrDefault(unitConfig, "classes", null) as string[];
                // Because && binds tighter than ||, an entry is skipped when classes is null or
                // holds none of the three class names.
                if (classes == null || Array.IndexOf(classes, "units") == -1 && Array.IndexOf(classes, "perks") == -1 && Array.IndexOf(classes, "special_perks") == -1)
                    continue;
                
                fillUnitsList.Add(class_);

                unitCodes.Add((int)DictionaryUtils.GetValueOrDefault(unitConfig, "factory_pos", 0), (int)DictionaryUtils.GetValueOrDefault(unitConfig, "code", 0));
            }

            // Special perks are added before the regular units.
            var specialPerks = DictionaryUtils.GetValueOrDefault(MonoSingleton<Config>.GetSingleton().classToCode, "special_perks");

            if (specialPerks != null)
            {
                for (int i = 0; i < specialPerks.Count; i++)
                {
                    int currCode = 0;
                    // Non-numeric perk codes are skipped.
                    if(!int.TryParse(specialPerks[i], out currCode)) continue;

                    var config = LibProcessor.GetConfigHeroPerkByCode(currCode);
                    int class_ = (int)DictionaryUtils.GetValueOrDefault(config, "class_id", 0);

                    // A class already taken by a unit or an earlier perk is skipped.
                    if (fillUnitsList.Contains(class_))
                        continue;

                    fillUnitsList.Add(class_);

                    AddUnit(config, factories, labs, aurora);
                }
            }

            foreach (KeyValuePair<int, int> item in unitCodes)
            {
                Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(item.Value);

                AddUnit(unitConfig, factories, labs, aurora);
            }
        }

        return _unitsList;
    }

    private static void AddUnit(Dictionary<string, object> unitConfig, List<Dictionary<string, object>> factoriesConfigs, List<Dictionary<string, object>> labsConfigs, List<Dictionary<string, object>> auroraConfigs)
    {
        if (unitConfig == null)
            return;

        string class_ = DictionaryUtils.GetValueOrDefault(unitConfig, "class_id", string.Empty).ToString();

        // This check repeats the GetAllUnits filter because perks and UpdateUnit reach AddUnit
        // without it.
        if (class_ == ((int)UnitType.worker).ToString() || class_ == ((int)UnitType.predator).ToString())
            return;

        int factoryLevel = GetMinRequiredLevel(factoriesConfigs, class_);
        int labLevel = GetMinRequiredLevel(labsConfigs, class_);
        int auroraLevel = GetMinRequiredLevel(auroraConfigs, class_);
        string[] classes = DictionaryUtils.GetValueOrDefault(unitConfig, "classes", null) as string[];
        bool labUnit = false;
        bool auroraPerk = false;

        if (classes != null)
        {
            labUnit = Array.IndexOf(classes, "lab_unit") != -1;
            auroraPerk = Array.IndexOf(classes, "aurora_perk") != -1;
        }

        Dictionary<string, object> worldObj = ClassSingleton<LibModel>.GetSingleton().world;

        // While visiting, the upgrade level is read from the visited world instead of the player's
        // own.
        if (MonoSingleton<App>.GetSingleton().AppState == AppState.Visit)
        {
            worldObj = ClassSingleton<LibModel>.GetSingleton().visit_world;
        }

        int unitCode = 0;
        ClassSingleton<LibModel>.GetSingleton().ExecuteOnWorld(worldObj, () =>
        {
            // ExecuteOnWorld runs the lookup against the chosen world; the result is the upgrade
            // code stored for this class.
            unitCode = ClassSingleton<LibModel>.GetSingleton().Get("user", "upgrades", class_);
        });

        if (unitCode == 0)
        {
            // With no stored upgrade, the code is class id plus one; for example, class 200
            // becomes unit code 201.
            unitCode = int.Parse(class_) + 1;
        }

        // The config passed in is replaced by the config for the resolved code, so any code of the
        // class gives the current upgrade's data.
        unitConfig = LibProcessor.GetConfigUnitByCode(unitCode);

        ResourceType resType;
		// A missing or unknown Resource falls back to uranium.
		if (!EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(unitConfig, "Resource", string.Empty).ToString(), out resType))
		{
			resType = ResourceType.uranium;
		}

		UnitDetails unit = new UnitDetails
			(
				int.Parse(class_),
				new CostValueType((int)DictionaryUtils.GetValueOrDefault(unitConfig, "Cost", 0), resType),
				unitCode,
				(int)DictionaryUtils.GetValueOrDefault(unitConfig, "level", 0),
				factoryLevel,
				labLevel,
				auroraLevel,
				true,
				classes
			);

        unit.LabUnit = labUnit;
        unit.AuroraPerk = auroraPerk;

		// The indexer overwrites any earlier entry, so UpdateUnit replaces the class in place.
		_unitsList[class_] = unit;
	}

	/// <summary>
	/// Returns the lowest level among configs whose CanBuildClasses lists the class. For example,
	/// buildings of levels 3 and 5 listing "200" give 3.
	/// </summary>
	public static int GetMinRequiredLevel(List<Dictionary<string, object>> configs, string class_)
	{
		int minLevel = int.MaxValue;
		foreach (Dictionary<string, object> factory in configs)
		{
			string[] factoryClass;
			factoryClass = DictionaryUtils.GetValueOrDefault(factory, "CanBuildClasses", null) as string[];

			if (factoryClass == null || Array.IndexOf(factoryClass, class_) == -1)
				continue;

			int level = (int)DictionaryUtils.GetValueOrDefault(factory, "level", 0);
			if (level < minLevel)
				minLevel = level;
		}
		// int.MaxValue left over means no config lists the class, and the result is then 0.
		return minLevel == int.MaxValue ? 0 : minLevel;
	}

	private static List<Dictionary<string, object>> GetUnitsLabs()
	{
		return GetItemsByClass("units_lab");
	}

	public static List<Dictionary<string, object>> GetAuroraLabs()
	{
		return GetItemsByClass("aurora");
	}

	private static List<Dictionary<string, object>> GetItemsByClass(string class_)
	{
		List<Dictionary<string, object>> itemsList = new List<Dictionary<string, object>>();
		// Before Config exists the result is an empty list.
		if (!MonoSingleton<Config>.isInstantinated)
		{
			return itemsList;
		}

		List<string> items = DictionaryUtils.GetValueOrDefault(MonoSingleton<Config>.GetSingleton().classToCode, class_);

		if (items == null)
			return itemsList;

		for (int i = 0; i < items.Count; i++)
		{
			Dictionary<string, object> item = LibProcessor.GetConfigItemByCode(items[i]);
			if (item == null)
				continue;
			itemsList.Add(item);
		}

		return itemsList;
	}

	private static List<Dictionary<string, object>> GetFactories()
	{
		// Once filled, the factory list stays cached until UpdateAllUnits; labs and aurora configs
		// are read again on every call.
		if (_factoriesConfigs.Count > 0)
			return _factoriesConfigs;

		Dictionary<string, object> items = MonoSingleton<Config>.GetSingleton().Value<Dictionary<string, object>>("items");

		foreach (var item in items)
		{
			Dictionary<string, object> itemConfig = item.Value as Dictionary<string, object>;

			string[] classes = DictionaryUtils.GetValueOrDefault(itemConfig, "classes", null) as string[];

			if (classes == null)
				continue;

			if (Array.IndexOf(classes, "factory") != -1 || Array.IndexOf(classes, "new_factory") != -1 || Array.IndexOf(classes, "ship") != -1)
			{
				_factoriesConfigs.Add(itemConfig);
			}
		}

		return _factoriesConfigs;
	}

    public static void UpdateUnit(int newCode)
    {
		// Only newCode's class matters, because AddUnit again resolves the stored upgrade code for
		// that class.
		Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(newCode);
		if(unitConfig == null)
			return;

		AddUnit(unitConfig, GetFactories(), GetUnitsLabs(), GetAuroraLabs());
    }

	public static void UpdateAllUnits()
	{
		// Both caches are emptied, so the next GetAllUnits or GetFactories rebuilds them from
		// config.
		_factoriesConfigs.Clear();
		_unitsList.Clear();
	}
}
