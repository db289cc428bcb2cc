/// <summary>
/// Four compass directions for the cursor marker, clockwise from North.
/// </summary>
public enum CursorMarkerDirection
{
	North,
	East,
	South,
	West
}
