/// <summary>
/// A map object's "state" in the model; see LibBuildings.
/// </summary>
public enum StateType
{
	Built = LibBuildings.constructed
}
