/// <summary>
/// A member's role in a squad; the server sends the number (0 is the commander, 3 a member who
/// asked to join and waits for an answer).
/// </summary>
public enum SquadMemberRole
{
	unknown = -1,
	commander = 0,
	sergeant = 1,
	recruit = 2,
	invitee = 3,
	apprentice = 4,
	founder = commander,
	leader = commander,
	joiner = invitee,
	Commander = commander,
	Sergeant = sergeant,
	Recruit = recruit
}
