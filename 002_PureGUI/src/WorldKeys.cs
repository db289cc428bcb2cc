/// <summary>
/// Keys of the world (the model) that the map view reads.
/// </summary>
public static class WorldKeys
{
	public const string MAP = "map";
	public const string MAP_OBJ_STATE = "state";
	public const string HEROES = "heroes";
	public const string HEROES_HEROPLACE_ID = "heroplace_id";
	public const string ARMY_UNIT_COUNT = "count";
	public const string ONLINE = "online";
	// Units donated by the squad, and donated for the squad war (see DonateData).
	public const string ONLINE_DNT = "dntu";
	public const string ONLINE_DNTW = "dntwu";
}
