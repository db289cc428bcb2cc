/// <summary>
/// Handler that receives one DeployUnitWidget and returns nothing.
/// </summary>
public delegate void CallbackDUW(DeployUnitWidget widget);
