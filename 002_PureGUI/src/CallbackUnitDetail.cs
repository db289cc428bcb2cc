/// <summary>
/// Handler that receives one UnitDetails item and returns nothing.
/// </summary>
public delegate void CallbackUnitDetail(UnitDetails item);
