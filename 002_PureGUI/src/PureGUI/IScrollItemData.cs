/*
 * Data of one PureScrollList entry with a Name, aliased for every file.
 */
global using IScrollItemData = PureGUI.IScrollItemData;
namespace PureGUI
{
	public interface IScrollItemData
	{
		string Name { get; }
	}
}
