/// <summary>
/// A state whose action update does nothing; everything else is inherited.
/// </summary>
public class SearchingForTargetState : GameObjectState
{
	public SearchingForTargetState(MapObject obj)
		: base(obj)
	{
	}

	public override void UpdateAction()
	{
	}
}
