/*
 * Callback PureScrollList raises with itself passed as the sender object.
 */
namespace PureGUI
{
	public delegate void PureCallback(object sender);
}
