/*
 * Direction of a motion: FORWARD, the zero default, or BACK.
 */
namespace PureGUI
{
	public enum MOTION_DIRECTION_ENUM
	{
		FORWARD,
		BACK
	}
}
