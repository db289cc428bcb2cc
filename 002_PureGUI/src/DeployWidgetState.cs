/// <summary>
/// State of a deploy widget: normal, selected or locked, with Normal as default.
/// </summary>
public enum DeployWidgetState
{
	Normal,
	Selected,
	Locked
}
