
/// <summary>
/// A builder-mode obstacle with its own object and prefab type, an empty level string, no
/// resource-change sound and a tap sound when selected. Class 91200 never updates its progress
/// bubble.
/// </summary>
public class Obstacle : BuilderMapObject
{
	protected override void DefaultSelectedSound()
	{
		if (this.Selected)
		{
			base.MapObjPlay3DSound("buildings", "tap_obstacle");
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Obstacle;
	}

	public override ObjectPrefabType GetPrefabType()
	{
		return ObjectPrefabType.Obstacle;
	}

	public override string GetStringLevel()
	{
		return string.Empty;
	}

	internal override bool IgnoreResChangedSound()
	{
		return true;
	}

	public override void UpdateProgressBubble()
	{
		if (this.ClassId == 91200)
		{
		    return;
		}
		base.UpdateProgressBubble();
	}
}
