/// <summary>
/// The model's numbers for a map object's "state" (MapObject.GetObjStateBasedOnState reads the
/// same numbers: 1 building, 2 built, 4 broken, 8 captured).
/// </summary>
public static class LibBuildings
{
	public const int under_constraction = 1;
	public const int constructed = 2;
	public const int exploded = 4;
	public const int mission_capturing_base = 8;
}
