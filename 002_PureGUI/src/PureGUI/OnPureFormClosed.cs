/*
 * Callback taking one PureForm argument and returning nothing.
 */
namespace PureGUI
{
	public delegate void OnPureFormClosed(PureForm in_form);
}
