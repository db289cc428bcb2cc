/// <summary>
/// Map object reported as decor type and decor prefab, with an empty level string.
/// </summary>
public class Decor : BuilderMapObject
{
	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Decor;
	}

	public override ObjectPrefabType GetPrefabType()
	{
		return ObjectPrefabType.Decor;
	}

	public override string GetStringLevel()
	{
		return string.Empty;
	}
}
