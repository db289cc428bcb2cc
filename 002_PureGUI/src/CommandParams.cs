/// <summary>
/// Keys of a command's parameters that the battle modifier reads and writes.
/// </summary>
public static class CommandParams
{
	public const string Hitpoints = "Hitpoints";
	public const string new_shield_times = "new_shield_times";
	public const string object_id = "object_id";
	public const string resource_collected_count = "resource_collected_count";
	public const string resource_lost = "resource_lost";
	public const string resource_type = "resource_type";
	public const string shield_time_cc = "shield_time_cc";
	public const string shield_time_p50 = "shield_time_p50";
}
