/*
 * Declares no members; PureTransform.ExpandType defaults to the zero value.
 */
namespace PureGUI
{
	public enum TransformExpandType
	{
	}
}
