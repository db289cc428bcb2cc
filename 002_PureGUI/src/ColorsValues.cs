/// <summary>
/// Color choices, with None first so that the default value means no color.
/// </summary>
public enum ColorsValues
{
	None,
	Green,
	Yellow,
	Red,
	Blue,
	Gray
}
