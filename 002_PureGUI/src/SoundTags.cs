/// <summary>
/// The sound a widget plays when touched.
/// </summary>
public enum SoundTags
{
	None,
	Button,
	AutoButton,
	CheckBox,
	Icon
}
