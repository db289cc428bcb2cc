/// <summary>
/// Holds string constants in the nested ConfigConsts class, so callers write
/// BasicConstants.ConfigConsts.Name. Each value is the config key it reads. Every value is lower
/// case with underscores, though the constant names mix styles, as models_part, QuestsKey and
/// Optional_step show. A caller's constant name tells nothing about the key's spelling. Changing a
/// value changes which config field every caller of that constant reads.
/// </summary>
public static class BasicConstants
{
	/// <summary>
	/// Keys of a quest's config.
	/// </summary>
	public static class ConfigConsts
	{
		public const string models_part = "models";
		public const string QuestsKey = "quests";
		public const string Type = "type";
		public const string Name = "name";
		public const string Title = "title";
		public const string Description = "description";
		public const string Mission = "mission";
		public const string MissionIdx = "mission_idx";
		public const string SortId = "sort_id";
		public const string button_name = "button_name";
		public const string Optional_step = "optional_step";
		public const string Optional_btn_check_method = "optional_btn_check_method";
		public const string OfferChallenge = "offer_challenge";
		public const string AlwaysVisible = "always_visible";
		public const string HasProgress = "has_progress";
		public const string Repeatable = "repeatable";
		public const string Countdown = "countdown";
		public const string Add_to_finish_manager = "add_to_finish_manager";
		public const string ShowOnce = "show_once";
		public const string DontShowFinished = "dont_show_finished";
		public const string HideIfNotAvailable = "hide_if_not_available";
		public const string KeepProgress = "keep_progress";
	}
}
