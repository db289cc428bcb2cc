/// <summary>
/// The button colours the client writes into an inbox message's "button_color".
/// </summary>
public enum InboxModelColor
{
	COLOR_BLUE = ColorsValues.Blue
}
