/*
 * Callback taking the sender as a plain object; returns nothing.
 */
namespace PureGUI
{
	public delegate void OnPureWidgetClicked(object sender);
}
