/// <summary>
/// Nine anchor positions, clockwise from top left, then center.
/// </summary>
public enum Alignment
{
	lefttop,
	top,
	righttop,
	right,
	rightbottom,
	bottom,
	leftbottom,
	left,
	center
}
