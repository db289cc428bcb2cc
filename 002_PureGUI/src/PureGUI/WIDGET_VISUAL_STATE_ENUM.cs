/*
 * Normal, Active and Disable states, each with a Marked form; None is zero.
 */
namespace PureGUI
{
	public enum WIDGET_VISUAL_STATE_ENUM
	{
		None,
		Normal,
		NormalMarked,
		Active,
		ActiveMarked,
		Disable,
		DisableMarked
	}
}
