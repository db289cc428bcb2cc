/*
 * Builds scroll-list rows for the squad levels in config and works out, per row, which buff values
 * change from the previous level. GetSquadLevelsData creates one SquadLevelPerkData per configured
 * level above 1 and marks it completed from the squad's current lvl. Each row fills its buff list
 * lazily on its first InitNewBuffs call, by comparing every buff key with the previous level's
 * config. GetDescription joins those texts with newlines.
 */
using System.Collections.Generic;

public static class SquadLevelsHelper
{
    /// <summary>
    /// Returns an empty list for a null squad; entries that are not dictionaries or have level 1 or
    /// lower are skipped. With squad lvl 3, the rows for levels 2 and 3 are Completed and level 4
    /// is not.
    /// </summary>
    internal static List<SquadLevelPerkData> GetSquadLevelsData(SyncData.SquadInfo squadData)
    {
        var squadLevels = LibProcessor.GetConfigSquadLevels();
        var squadDatas = new List<SquadLevelPerkData>();
        if (squadData == null)
        {
            return squadDatas;
        }

        foreach (var kv in squadLevels)
        {
            var sData = kv.Value as Dictionary<string, object>;

            if (sData == null)
            {
                continue;
            }

            var level = (int)DictionaryUtils.GetValueOrDefault(sData, "level", 0);

            if (level <= 1)
            {
                continue;
            }

            squadDatas.Add(new SquadLevelPerkData()
            {
                Code = (int)DictionaryUtils.GetValueOrDefault(sData, "code", 0),
                Level = level,
                NextExp = (int)DictionaryUtils.GetValueOrDefault(sData, "exp_required", 0),
                HeaderText = level == 2 ? GlobalConstants.DialogStrings.RiseSquadLevelText : string.Empty,
                Completed = squadData.lvl >= level,
            });
        }

        return squadDatas;
    }
}

public class SquadLevelPerkData : IScrollItemData
{
    public string HeaderText;
    public int Code;
    public int Level;
    public bool Completed;
    private bool _newBuffsInited;
    public int NextExp;
    private List<string> _newBuffs = new List<string>();

    /// <summary>
    /// Runs its body once: the flag is set only after the config is found, so a missing config is
    /// retried on the next call.
    /// </summary>
    public void InitNewBuffs()
    {
        if(_newBuffsInited)
            return;

        var config = LibProcessor.GetConfigSquadLevelByCode(Code);
        if(config == null)
            return;

        _newBuffsInited = true;
        // previous_lvl_code defaults to this row's own code, so a level without a predecessor
        // compares equal to itself and lists no new buffs.
        var prevConfig = LibProcessor.GetConfigSquadLevelByCode(
            (int)DictionaryUtils.GetValueOrDefault(config, "previous_lvl_code", Code));

        var keys = DictionaryUtils.GetValueOrDefault(config, "all_buffs_keys", null) as string[];

        if(keys == null)
            return;

        for(int i = 0; i < keys.Length; i++)
        {
            var curV = (int)DictionaryUtils.GetValueOrDefault(config, keys[i], 0);
            var prevV = (int)DictionaryUtils.GetValueOrDefault(prevConfig, keys[i], 0);

            // Only changed values are listed; e.g. a key at 10 with 5 on the previous level adds
            // its localized text formatted with 10.
            if(curV != prevV)
            {
                _newBuffs.Add(
                    L10N.Format(L10N.GetLocalizedOrInputValue(keys[i].Trim()), curV));
            }
        }
    }

    public SquadLevelPerkData()
    {
        
    }

    /// <summary>
    /// The player's own squad experience, or 0 when not in a squad or the basic info is not loaded.
    /// </summary>
    public int CurrentExp
    {
        get
        {
            if (ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.get.IsInSquad &&
                ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
            {
                return ClassSingleton<LibModel>.get.OurSquadBasicInfo.exp;
            }
            return 0;
        }
    }

    public string GetTitle()
    {
        return string.Empty;
    }

    public string GetDescription()
    {
        InitNewBuffs();

        var config = LibProcessor.GetConfigSquadLevelByCode(Code);
        if(config == null)
            return string.Empty;
        
        var sb =  new System.Text.StringBuilder();

        for(int i = 0; i < _newBuffs.Count; i++)
        {
            sb.Append(string.Format(_newBuffs[i],
                (int)DictionaryUtils.GetValueOrDefault(config, _newBuffs[i], 0)));

            if (i < _newBuffs.Count - 1)
            {
                sb.Append("\n");
            }
        }

        return sb.ToString();
    }

    #region IScrollItemData implementation

    public string Name
    {
        get { return default(string); }
    }

    #endregion
}
