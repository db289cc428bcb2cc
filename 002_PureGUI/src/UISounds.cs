global using FormSoundTags = UISounds;

public enum UISounds
{
	none,
	button,
	form,
	// The name GuiSoundController gives a silent form.
	None = none
}
