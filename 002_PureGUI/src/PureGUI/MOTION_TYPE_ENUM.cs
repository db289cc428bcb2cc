/*
 * Kinds of motion: enable, disable, and logic show or hide.
 */
namespace PureGUI
{
	public enum MOTION_TYPE_ENUM
	{
		ENABLE,
		DISABLE,
		LogicShow,
		LogicHide
	}
}
