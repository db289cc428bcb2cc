/*
 * Size modes of PureTransform.SizeMode; Manual, the only one, is zero.
 */
namespace PureGUI
{
	public enum TransformSizeMode
	{
		Manual
	}
}
