/// <summary>
/// Handler that receives a MapObject and the Info it is set up with.
/// </summary>
public delegate void CallbackMapObjectSetup(MapObject obj, Info setup);
