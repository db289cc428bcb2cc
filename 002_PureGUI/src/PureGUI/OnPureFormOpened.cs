/*
 * Callback that receives a PureForm and returns nothing.
 */
namespace PureGUI
{
	public delegate void OnPureFormOpened(PureForm in_form);
}
