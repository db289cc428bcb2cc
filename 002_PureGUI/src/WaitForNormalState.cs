/// <summary>
/// Outside battle, schedules ReadyForNormalState once, after a random delay from 100 up to but not
/// including 1000, at the object's map position; later updates leave that action alone.
/// </summary>
public class WaitForNormalState : GameObjectState
{
	private const int MIN_STOPPED_TIME = 100;

	private const int MAX_STOPPED_TIME = 1000;

	private bool _actionPlanned;

	public WaitForNormalState(MapObject obj)
		: base(obj)
	{
	}

	protected override bool DoNotCallInBattle()
	{
		return true;
	}

	public override void UpdateAction()
	{
		if (!_actionPlanned)
		{
			int num = UnityEngine.Random.Range(MIN_STOPPED_TIME, MAX_STOPPED_TIME);
			_obj.NextAction = new AIAction(Now() + num, _obj.Position.ToVector3_XZ(), _obj.ReadyForNormalState, num);
			_actionPlanned = true;
		}
	}
}
