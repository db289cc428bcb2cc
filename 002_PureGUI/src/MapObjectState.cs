/// <summary>
/// Numeric states of a map object in the world model, as MapObject.GetObjStateBasedOnState reads
/// them: 1 building, 2 normal, 3 working, 4 broken.
/// </summary>
public enum MapObjectState
{
	Construction = 1,
	Normal = 2,
	Upgrading = 3,
	Repairing = 4
}
