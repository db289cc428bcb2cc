/// <summary>
/// Handler that receives a MapObject and an Int2 cell position.
/// </summary>
public delegate void CallbackMapObjectInt2(MapObject obj, Int2 pos);
