/// <summary>
/// A layout's stage: empty, unfinished or old, valid but inactive, or active.
/// </summary>
public enum LayoutState
{
	Empty,
	NotFinishedOrOld,
	ValidNotActive,
	Active
}
