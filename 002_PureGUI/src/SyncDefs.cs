/// <summary>
/// Names of the server's numbers, as the squad info tool uses them.
/// </summary>
public static class SyncDefs
{
	public enum SquadType
	{
		Open = global::SquadType.open,
		Request = global::SquadType.request,
		Closed = global::SquadType.closed
	}
}
