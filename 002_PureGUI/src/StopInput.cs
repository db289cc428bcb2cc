/// <summary>
/// A parameterless callback that answers with a bool.
/// </summary>
public delegate bool StopInput();
