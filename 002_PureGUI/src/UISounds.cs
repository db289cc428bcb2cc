public enum UISounds
{
	none,
	button,
	form
}
