/// <summary>
/// Handler that receives a MapObject and a long time value.
/// </summary>
public delegate void CallbackMapObjectLong(MapObject obj, long time);
