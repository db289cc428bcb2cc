/*
 * Callback that receives one SwipeType: left, right, up or down.
 */
namespace PureGUI
{
	public delegate void GestureSwipeCallback(SwipeType in_swipe);
}
