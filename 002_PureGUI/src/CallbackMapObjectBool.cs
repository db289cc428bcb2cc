/// <summary>
/// Handler that receives a MapObject and a bool flag.
/// </summary>
public delegate void CallbackMapObjectBool(MapObject obj, bool b);
