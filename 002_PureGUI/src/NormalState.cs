/// <summary>
/// A state with STATE_ID 2 whose per-frame and action updates do nothing.
/// </summary>
public class NormalState : GameObjectState
{
	public const int STATE_ID = 2;

	public NormalState(MapObject obj)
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
