/// <summary>
/// How a squad takes new members; the server sends the number.
/// </summary>
public enum SquadType
{
	open,
	request,
	closed
}
