/// <summary>
/// Takes the sending FxTextInput and a string value, and returns a string.
/// </summary>
public delegate string InputOwnerTextControl(FxTextInput sender, string val);
