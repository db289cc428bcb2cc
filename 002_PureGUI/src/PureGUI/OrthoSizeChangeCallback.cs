/*
 * Callback taking one float size and returning nothing.
 */
namespace PureGUI
{
	public delegate void OrthoSizeChangeCallback(float in_size);
}
