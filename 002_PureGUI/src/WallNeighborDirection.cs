/// <summary>
/// Slots of a wall's neighbour arrays; MapView reads the neighbours at (0,1), (1,0), (-1,0) and
/// (0,-1) in this order.
/// </summary>
public enum WallNeighborDirection
{
	Top,
	Right,
	Left,
	Bottom
}
