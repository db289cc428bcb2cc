/// <summary>
/// Keys that the battle modifier writes into a command for the server.
/// </summary>
public static class Commands
{
	/// <summary>
	/// Each value equals its constant's name, and the list runs alphabetically.
	/// </summary>
	public const string battle_started_at = "battle_started_at";
	public const string check_drop = "check_drop";
	/// <summary>
	/// Each resource has a pair of keys, one for the amount after splicing and one for the
	/// available amount: gold ore, minerals and uranium.
	/// </summary>
	public const string gold_ore_after_splicing = "gold_ore_after_splicing";
	public const string gold_ore_available = "gold_ore_available";
	public const string ignore = "ignore";
	public const string lx = "lx";
	public const string ly = "ly";
	public const string minerals_after_splicing = "minerals_after_splicing";
	public const string minerals_available = "minerals_available";
	/// <summary>
	/// There are two opponent keys, a code and a set of changes.
	/// </summary>
	public const string opponent_cc_code = "opponent_cc_code";
	public const string opponent_changes = "opponent_changes";
	public const string pvp = "pvp";
	public const string unit_limits_new_at = "unit_limits_new_at";
	public const string uranium_after_splicing = "uranium_after_splicing";
	public const string uranium_available = "uranium_available";
}
