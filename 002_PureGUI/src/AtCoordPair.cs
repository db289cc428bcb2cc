/// <summary>
/// A planned step: the cell to be at, when, and the step's period.
/// </summary>
public struct AtCoordPair
{
	public long At;
	public Int2 Coord;
	public long Period;
}
