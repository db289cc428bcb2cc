/// <summary>
/// Callback given the input text and whether Enter was emulated; returns a string.
/// </summary>
public delegate string OnInputCompletedByEnterKey(string result, bool enterKeyPressedEmulation);
