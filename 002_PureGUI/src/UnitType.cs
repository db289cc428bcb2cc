/// <summary>
/// Unit classes that are no army units: the builder's worker drones and the bots that MapView
/// creates from class 15.
/// </summary>
public enum UnitType
{
	worker = 1,
	predator = 15
}
