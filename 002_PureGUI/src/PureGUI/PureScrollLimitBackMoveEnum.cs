/*
 * Where a PureScrollList shorter than its size rests: start or centre.
 */
namespace PureGUI
{
	public enum PureScrollLimitBackMoveEnum
	{
		TO_BEGIN,
		TO_CENTER
	}
}
