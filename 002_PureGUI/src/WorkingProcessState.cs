/// <summary>
/// A state with STATE_ID 3 whose per-frame and action updates do nothing.
/// </summary>
public class WorkingProcessState : GameObjectState
{
	public const int STATE_ID = 3;

	public WorkingProcessState(MapObject obj)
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
