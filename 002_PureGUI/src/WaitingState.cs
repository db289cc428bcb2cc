/// <summary>
/// A state whose action update does nothing; the rest is inherited.
/// </summary>
public class WaitingState : GameObjectState
{
	public WaitingState(MapObject obj)
		: base(obj)
	{
	}

	public override void UpdateAction()
	{
	}
}
