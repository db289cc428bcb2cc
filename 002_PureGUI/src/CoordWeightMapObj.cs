/// <summary>
/// A pathfinder grid cell, the map object standing on it and the wave weight it starts with.
/// </summary>
public struct CoordWeightMapObj
{
	public Int2 Coord;
	public MapObject Object;
	public int Weight;
}
