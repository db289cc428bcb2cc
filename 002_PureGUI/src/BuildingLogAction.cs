/// <summary>
/// Building log entry kinds A and De, numbered 0 and 1.
/// </summary>
public enum BuildingLogAction
{
	A,
	De
}
