/// <summary>
/// Who or what sends a command to the server, by the names the command configs use.
/// </summary>
public enum ActionType
{
	user,
	auto,
	server,
	dry,
	fast,
	request,
	results,
	attack,
	donate
}
