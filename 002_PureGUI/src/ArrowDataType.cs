/// <summary>
/// Kinds of help-arrow data. Their holders are sorted dictionaries, so a lower value is shown
/// first: the target object before the form widgets.
/// </summary>
public enum ArrowDataType
{
	NONE,
	OBJECTS_DATA_KEY,
	FORMS_DATA_KEY,
	POSITION_DATA_KEY
}
