/*
 * Builds statue item data from config and caches it in a static dictionary grouped by StatueType.
 * GetAllStatues fills the cache once, from the codes listed under "statue" in classToCode, and
 * turns each code into data through GetStatueDataByCode. Later calls return the cached contents
 * until Reset clears them. When a tech lab is given, lock state and build time come from a
 * CreateAction checked against that lab; without one, build time comes from config. GetPrefabCode
 * derives a prefab code from a statue code and a buff code.
 */
using System;
using System.Collections.Generic;

public static class AllStatues
{
    /// <summary>
    /// Empty until a GetAllStatues call with a non-null tech lab fills it.
    /// </summary>
    private static Dictionary<StatueType, List<StatueItemData>> _statuesList = new Dictionary<StatueType, List<StatueItemData>>();
    public static List<StatueItemData> GetAllStatuesByType(StatueType type, MapObject techLab)
    {
        Dictionary<StatueType, List<StatueItemData>> statues = GetAllStatues(techLab);
        // A type with no statues yields whatever DictionaryUtils.GetValueOrDefault returns for a
        // missing key, not a new list.
        return DictionaryUtils.GetValueOrDefault(statues, type);
    }

    public static Dictionary<StatueType, List<StatueItemData>> GetAllStatues(MapObject techLab)
    {
        // A null tech lab returns the cache as it is, possibly empty, and never fills it.
        if(techLab == null)
            return _statuesList;

        // The cache is built with the tech lab of the first call that finds it empty. Later calls
        // return that data whatever lab they pass, until Reset.
        if (_statuesList.Count == 0)
        {
            List<string> statuivsList = DictionaryUtils.GetValueOrDefault(MonoSingleton<Config>.GetSingleton().classToCode, "statue");

            // With no statue codes in config the cache stays empty, so the next call tries again.
            if (statuivsList == null)
            {
                return _statuesList;
            }

            foreach (string s in statuivsList)
            {
                // int.Parse throws on a non-numeric code.
                int code = int.Parse(s);

                StatueItemData data = GetStatueDataByCode(code, techLab);

                // Codes without a config item are skipped.
                if(data == null)
                    continue;

                if (!_statuesList.ContainsKey(data.Type))
                {
                    _statuesList.Add(data.Type, new List<StatueItemData>());
                }

                _statuesList[data.Type].Add(data);
            }
        }
        return _statuesList;
    }

    public static StatueItemData GetStatueDataByCode(int code, MapObject techLab = null)
    {
        Dictionary<string, object> configStatue = LibProcessor.GetConfigItemByCode(code);

        if (configStatue == null)
            return null;

        StatueItemData data = new StatueItemData();

        data.ItemCode = code;
        data.ClassId = (int)DictionaryUtils.GetValueOrDefault(configStatue, "class_id", 0);
        data.ItemName = L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, code.ToString(), "shop_item_");

        CrystalType crystalType = CrystalType.none;
        // A missing RequiredCrystal falls back to the name of CrystalType.none before parsing.
        EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(configStatue, "RequiredCrystal", CrystalType.none.ToString()), out crystalType);
        // The cost pairs the configured amount with the parsed crystal type; the reclaim value
        // below is built the same way.
        data.Cost = new CrystalCost((int)DictionaryUtils.GetValueOrDefault(configStatue, "CrystalCost", 0), crystalType);

        CrystalType reclaimType = CrystalType.none;
        EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(configStatue, "ReclaimCrystal", CrystalType.none.ToString()), out reclaimType);
        data.ReclaimCrystal = new CrystalCost((int)DictionaryUtils.GetValueOrDefault(configStatue, "ReclaimValue", 0), reclaimType);

        if (techLab != null)
        {
            CreateAction checker = new CreateAction(techLab.Code, techLab.State, techLab.ObjectId, code);
            // Execute returns an error string; any non-empty result marks the statue as locked for
            // this lab.
            string error = checker.Execute(true, true, true, true);
            data.Locked = !string.IsNullOrEmpty(error);
            data.BuildTime = checker.BuildTime;

            data.LockedTextBlue = string.Empty;
            data.LockedTextWhite = string.Empty;

            Dictionary<string, object> errorData = checker.GetFirstError();
            string errorCode = checker.ErrorCode(errorData);

            // Any error code gets the insufficient-resources text, and the white text names the
            // required crystal type in its plural form, using int.MaxValue as the count.
            if (errorCode != null)
            {
                data.LockedTextBlue = GlobalConstants.ActionsErrorsCodes.LocalizationCodes["err_aec_insufficient_resources"];
                data.LockedTextWhite = string.Format(GlobalConstants.FormTechLabConstants.StatueWidgetErrorDescription, L10N.GetPluralOfCrystalTypeEnum(int.MaxValue, crystalType, true, true));
            }
        }
        else
        {
            // Without a lab the build time comes from config, and Locked keeps its default.
            data.BuildTime = (int)DictionaryUtils.GetValueOrDefault(configStatue, "BuildTime", 0);
        }

        // Type is parsed from the same class_id that was stored in ClassId above.
        EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(configStatue, "class_id", 0), out data.Type);

        return data;
    }

    public static void Reset()
    {
        _statuesList.Clear();
    }

    /// <summary>
    /// Resource, loot and crystal-drop buffs give "statue.buff", damage buffs add "a", HP buffs add
    /// "d", and any other buff leaves the code unchanged. For example, code "500" with a damage
    /// buff gives "500a".
    /// </summary>
    public static string GetPrefabCode(string statueCode, string buffCode)
    {
        string prefabCode = statueCode;

        if (GlobalConstants.ResourcesProductionBuffsCodes.Contains(buffCode) ||
            GlobalConstants.BattleLootBuffsCodes.Contains(buffCode) ||
            GlobalConstants.CrystalDropBuffsCodes.Contains(buffCode))
        {
            prefabCode = string.Format("{0}.{1}", prefabCode, buffCode);
        }
        else if (GlobalConstants.UnitsDMGBuffsCodes.Contains(buffCode) || GlobalConstants.BuildingsDMGBuffsCodes.Contains(buffCode))
        {
            prefabCode = string.Format("{0}a", prefabCode);
        }
        else if (GlobalConstants.UnitsHPBuffsCodes.Contains(buffCode) || GlobalConstants.BuildingsHPBuffsCodes.Contains(buffCode))
        {
            prefabCode = string.Format("{0}d", prefabCode);
        }

        return prefabCode;
    }
}
