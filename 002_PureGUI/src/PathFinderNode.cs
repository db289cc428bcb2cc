/// <summary>
/// One cell of a pathfinder grid. Status and ColorStatus hold the generation counters of
/// PathFinderFixed and SmallAStar; PX, PY point to the parent cell.
/// </summary>
public struct PathFinderNode
{
	public int F;
	public int G;
	public ushort PX;
	public ushort PY;
	public int Status;
	public int ColorStatus;
	public NodeColor Color;
	public int Radius;
	public int ObjId;
	public bool Occupied;
	public int OccupiedWeight;
	public bool StartPoint;
}
