/// <summary>
/// The classes (in an item config's "classes") that the battle modifier looks for.
/// </summary>
public static class TriggerClasses
{
	/// <summary>
	/// Each value is the field's own name written as a string, so renaming a field does not change
	/// the string matched in the configs.
	/// </summary>
	public const string asteroid = "asteroid";
	public const string aurora = "aurora";
	public const string bomb = "bomb";
	/// <summary>
	/// bomb_new and bomb are two distinct strings; one does not equal the other.
	/// </summary>
	public const string bomb_new = "bomb_new";
	public const string broken_mil_base = "broken_mil_base";
	public const string broken_ship = "broken_ship";
	public const string collector = "collector";
	public const string command_center = "command_center";
	public const string decor = "decor";
	public const string military_base = "military_base";
	public const string new_factory = "new_factory";
	public const string obstacle = "obstacle";
	public const string research_center = "research_center";
	public const string ship = "ship";
	/// <summary>
	/// spaceport_storage and storage are likewise two distinct strings.
	/// </summary>
	public const string spaceport_storage = "spaceport_storage";
	public const string statue = "statue";
	public const string storage = "storage";
	public const string units_lab = "units_lab";
	public const string upgrade = "upgrade";
	public const string wall = "wall";
}
