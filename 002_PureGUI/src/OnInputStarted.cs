/// <summary>
/// Callback with no arguments and no return value.
/// </summary>
public delegate void OnInputStarted();
