public partial class SyncData
{
	/// <summary>
	/// The role numbers a squad info's role is compared with.
	/// </summary>
	public static class SquadMemberRole
	{
		public const int commander = (int)global::SquadMemberRole.commander;
		public const int founder = (int)global::SquadMemberRole.founder;
	}

	public static class SquadRole
	{
		public const int squad_commander = (int)global::SquadMemberRole.commander;
	}
}
