/*
 * The four swipe directions; SWIPE_LEFT is the zero default value.
 */
namespace PureGUI
{
	public enum SwipeType
	{
		SWIPE_LEFT,
		SWIPE_RIGHT,
		SWIPE_UP,
		SWIPE_DOWN
	}
}
