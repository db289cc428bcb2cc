/// <summary>
/// Maximum diameter spans DroneBayBuffRange on each side plus the centre, so a range of 4 gives 9;
/// the minimum is 0.
/// </summary>
public class DronBayBuilderMapObject : BuilderMapObject
{
	public override float GetMaxDiameter()
	{
		return DroneBayBuffRange * 2 + 1;
	}

	public override float GetMinDiameter()
	{
		return 0f;
	}
}
