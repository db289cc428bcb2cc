/// <summary>
/// Handler that receives one Changes object and returns nothing.
/// </summary>
public delegate void CallbackChanges(Changes changes);
