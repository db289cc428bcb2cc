/// <summary>
/// The game's resources, by the names the configs and the server use. none (the default) is no
/// resource.
/// </summary>
public enum ResourceType
{
	none,
	minerals,
	uranium,
	gold,
	gold_ore,
	spice,
	energy,
	currency,
	builders,
	NOT_RESOURCE_TYPE
}
