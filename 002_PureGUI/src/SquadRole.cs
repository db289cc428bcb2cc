/// <summary>
/// Our role in the squad, by the server's number, as the older squad form names it: SUPER is the
/// squad's commander, COMMANDER the rank below.
/// </summary>
public enum SquadRole
{
	SUPER = 0,
	COMMANDER = 1
}
