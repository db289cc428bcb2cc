/// <summary>
/// Same shape as OnInputCompleted: one string result, nothing returned.
/// </summary>
public delegate void OnInputCompletedByBreakOrWasCanceled(string result);
