/// <summary>
/// Handler that receives one MapObject and returns nothing.
/// </summary>
public delegate void CallbackMapObject(MapObject obj);
