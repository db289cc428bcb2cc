/// <summary>
/// Handler that receives one EditObjectData item and returns nothing.
/// </summary>
public delegate void CallbackEditObjectData(EditObjectData item);
