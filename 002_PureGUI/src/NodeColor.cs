/// <summary>
/// Wave colours of PathFinderWalls; the zero value is an uncoloured cell.
/// </summary>
public enum NodeColor
{
	White = 1,
	Red,
	Orange,
	Yellow,
	Black
}
