/// <summary>
/// A builder-mode resource building that always allows collecting and reports itself as a Resource.
/// When selected, it plays a tap sound chosen by its stored resource, falling back to tap_resource.
/// </summary>
public class MineBuilderMapObject : BuilderMapObject, IResourceBubble
{
	protected override void DefaultSelectedSound()
	{
		if (this.Selected)
		{
			string key = "tap_resource";
			switch (this.GetStoringResource())
			{
			case ResourceType.minerals:
				key = "tap_minerals_extractor";
				break;
			case ResourceType.uranium:
				key = "tap_uranium_reactor";
				break;
			case ResourceType.gold_ore:
				key = "tap_gold_ore_extractor";
				break;
			}
			base.MapObjPlay3DSound("buildings", key);
		}
	}

	protected override bool CanHaveCollectAction()
	{
		return true;
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Resource;
	}
}
