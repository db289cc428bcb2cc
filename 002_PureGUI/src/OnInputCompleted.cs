/// <summary>
/// Callback given one string result and returning nothing.
/// </summary>
public delegate void OnInputCompleted(string result);
