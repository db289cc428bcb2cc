/// <summary>
/// The interface texts a widget names by id; each id is also its key in the L10N dictionary.
/// </summary>
public class Localize
{
	public enum id
	{
		NewUnit
	}
}
