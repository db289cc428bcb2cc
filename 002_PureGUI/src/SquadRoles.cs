/// <summary>
/// The server's numbers for squad roles.
/// </summary>
public static class SquadRoles
{
	public const int SquadCommander = (int)SquadMemberRole.commander;
}
