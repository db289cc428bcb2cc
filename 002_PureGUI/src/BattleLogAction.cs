/// <summary>
/// Battle log entry kinds: S start, E end.
/// </summary>
public enum BattleLogAction
{
	S,
	E
}
