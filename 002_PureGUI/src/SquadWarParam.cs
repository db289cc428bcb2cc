/// <summary>
/// none is zero and the default; the others start or stop.
/// </summary>
public enum SquadWarParam
{
	none,
	start_squad_war,
	stop_squad_war
}
