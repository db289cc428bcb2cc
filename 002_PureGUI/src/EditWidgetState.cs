/// <summary>
/// State of an edit widget, normal or selected, with Normal as the default.
/// </summary>
public enum EditWidgetState
{
	Normal,
	Selected
}
