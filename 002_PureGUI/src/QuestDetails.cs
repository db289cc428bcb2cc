/*
 * Holds one quest's data for scroll lists and detail forms: identity, status, stars, progress,
 * reward and display flags, mostly set from outside. The reward helpers check spice before
 * minerals, so a quest rewarding both reports the spice amount and sound. IsVideoAds is worked out
 * from Id on every read.
 */
using System.Collections.Generic;

public class QuestDetails : IScrollItemData {
    public bool DontShowFinished = false;

	// Variable for quests that should be added to the finish manager popup
	public bool add_to_finish_manager = false;

    public bool show_once = false;

    public QuestDetails()
    {
    }

    /// <summary>
    /// Sets only Id; every other member keeps its default.
    /// </summary>
    public QuestDetails(int id)
    {
        Id = id;
    }

    public int Id
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public QuestStatus Status
    {
        get;
        set;
    }

    public bool Seen
    {
        get;
        set;
    }

    public QuestType Type
    {
        get;
        set;
    }

    public bool Rewarded
    {
        get;
        set;
    }

    public bool Repeatable
    {
        get;
        set;
    }

    public bool IsRecommended
    {
        get;
        set;
    }

    public int Mission
    {
        get;
        set;
    }

    public int MissionIdx
    {
        get;
        set;
    }

    public int MaxStars
    {
        get;
        set;
    }

    public int PreviousStars
    {
        get;
        set;
    }

    public int AchievementsCount
    {
        get;
        set;
    }

    public int Stars
    {
        get;
        set;
    }

    public int RecommendedId
    {
        get;
        set;
    }

    public int SortId
    {
        get;
        set;
    }

    public string Title
    {
        get;
        set;
    }

    public string Description
    {
        get;
        set;
    }

	public string[] path_at_finish_mgr;
    public bool isAchievementsCompleteInfo = false;
	public bool last_item;
	public bool last_finished_item;
    public bool countdown;
	public bool optional_step;
	public bool has_progress;
    public CrystalType available_loot_crystal = CrystalType.none;
    public string button_name;
	public bool always_visible;
    /// <summary>
    /// Keyed by ResourceType names; starts empty so the reward helpers find no key rather than a
    /// null dictionary.
    /// </summary>
    public Dictionary<string, int> reward = new Dictionary<string, int>();
    public string reward_res_if_no_changes;
    public bool no_changes_reward;
    public bool hide_if_not_available;
    public bool keep_progress;
    public int value_progress { get; set; }
    public int value_target { get; set; }
    public int available_loot_minerals { get; set; }
    public int available_loot_uranium { get; set; }

    public int TotalAchievementsStars = 0;

    public int CurrentTotalAchievementsStars = 0; 
    public string optional_btn_check_method { get; set; }

    public bool offer_challenge { get; set; }

	public int StartAfter { get; set; }

    // Custom header text for quest details form header, can be used for achievemets
    public string HeaderCustomText { get; set; }

    //Получает информацию о том, является ли задание видеонаградой
    public bool IsVideoAds { get { return LibModel.IsVideoReward(Id); } }

    public bool first_not_recommended_achievement;

    public override string ToString()
    {
        // Shows a fixed subset of members, including countdown and both progress values.
        string format = "[QuestDetails: Id={0}, Name={1}, Status={2}, Seen={3}, Type={4}, Rewarded={5}, Mission={6}, Stars={7}, RecommendedId={8}, Title={9}, Description={10}, Repeatable={11}, Countdown={12}, ValueTarget={13}, ValueProgress={14}]";
        return string.Format(format, Id, Name, Status, Seen, Type, Rewarded, Mission, Stars, RecommendedId, Title, Description, Repeatable, countdown, value_target, value_progress);
    }

    public string GetRewardString()
    {
        // Example: a reward of {"minerals": 1500} returns 1500 in separated form; a reward with
        // neither key returns an empty string.
        if (reward.ContainsKey(ResourceType.spice.ToString()))
        {
            return FormUtility.FormatedDigitsToSeparatoredText(reward[ResourceType.spice.ToString()]);
        }
        else if (reward.ContainsKey(ResourceType.minerals.ToString()))
        {
            return FormUtility.FormatedDigitsToSeparatoredText(reward[ResourceType.minerals.ToString()]);
        }
        return string.Empty;
    }

    public string GetRewardSound()
    {
        if (reward.ContainsKey(ResourceType.spice.ToString()))
        {
            // Sound keys are joined with a dot: "gui.buy_rubin" for spice, "30300.collect" for
            // minerals.
            return string.Format("{0}.{1}", "gui", "buy_rubin");
        }
        else if (reward.ContainsKey(ResourceType.minerals.ToString()))
        {
            return string.Format("{0}.{1}", 30300.ToString(), "collect");
        }
        return string.Empty;
    }
}
