/// <summary>
/// A state whose per-frame and action updates both do nothing.
/// </summary>
public class RegenState : GameObjectState
{
	public RegenState(MapObject obj)
		: base(obj)
	{
	}

	public override void Update()
	{
	}

	public override void UpdateAction()
	{
	}
}
