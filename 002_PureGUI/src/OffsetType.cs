/// <summary>
/// Two offset choices: Interpolated, the zero default, or AtFirstPoint.
/// </summary>
public enum OffsetType
{
	Interpolated,
	AtFirstPoint
}
