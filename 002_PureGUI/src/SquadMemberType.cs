/// <summary>
/// A member's rank, by the server's number, as the older squad form names it; WAIT is a player who
/// asked to join.
/// </summary>
public enum SquadMemberType
{
	COMMANDER = 1,
	SERGEANT = 2,
	WAIT = 3
}
