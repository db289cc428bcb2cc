/// <summary>
/// A builder-mode storage that reports itself as a Resource and plays a tap sound when selected.
/// </summary>
public class StorageBuilderMapObject : BuilderMapObject
{
	protected override void DefaultSelectedSound()
	{
		if (Selected)
		{
			MapObjPlay3DSound("buildings", "tap_resource");
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Resource;
	}
}
