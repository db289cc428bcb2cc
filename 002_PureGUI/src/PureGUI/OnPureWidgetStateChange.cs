/*
 * Callback given a widget and its from and to visual states.
 */
namespace PureGUI
{
	public delegate void OnPureWidgetStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState);
}
