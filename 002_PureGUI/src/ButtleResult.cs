/// <summary>
/// How a battle ended.
/// </summary>
public enum ButtleResult
{
	Victory,
	Defeated,
	Draw
}
