/// <summary>
/// Slot i of the manage-base form is key i, and the name is the saved layout's key.
/// </summary>
public enum SquadWarLayoutKey
{
	SquadWar1,
	SquadWar2,
	SquadWar3
}
