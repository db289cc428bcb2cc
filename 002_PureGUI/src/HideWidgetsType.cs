/// <summary>
/// Tells whether the widgets are to be hidden or returned.
/// </summary>
public enum HideWidgetsType
{
	HideWidgets,
	ReturnWidgets
}
