/// <summary>
/// Callback given the changed text, returning a string in turn.
/// </summary>
public delegate string OnInputStringChanged(string text);
