/*
 * Screen anchor PureTransform applies to a root widget; Off is the default.
 */
namespace PureGUI
{
	public enum PureAnchorAlign
	{
		Off,
		Left,
		Right,
		Top,
		Bottom,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
