/// <summary>
/// Keys of an item's config.
/// </summary>
public static class ConfigParams
{
	/// <summary>
	/// The first four keys keep their capitals as in the config, and each value equals its
	/// constant's name.
	/// </summary>
	public const string HousingSpace = "HousingSpace";
	public const string MaxStored = "MaxStored";
	public const string ResourcePerHour = "ResourcePerHour";
	/// <summary>
	/// This is one of the keys that ConfigSearchHelper's chain methods can follow from config to
	/// config.
	/// </summary>
	public const string UpgradeFrom = "UpgradeFrom";
	public const string base_energy = "base_energy";
	public const string class_id = "class_id";
	public const string classes = "classes";
	public const string hero_id = "hero_id";
	public const string resource_percent = "resource_percent";
	public const string reuse_penalty = "reuse_penalty";
}
