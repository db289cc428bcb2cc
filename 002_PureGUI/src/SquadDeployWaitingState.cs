/// <summary>
/// Waits for a squad unit's deploy time. On the first update for an undeployed unit, it places the
/// unit at the deploy position, sets its deploy index, and schedules DeployFromSquadWithChecks at
/// that time. Any other update clears NextAction.
/// </summary>
public class SquadDeployWaitingState : GameObjectState
{
	private long _deployTime;

	private Int2 _deployPosition;

	private bool _deployScheduled;

	public SquadDeployWaitingState(MapObject obj, long deployTime, Int2 deployPosition)
		: base(obj)
	{
		_deployTime = deployTime;
		_deployPosition = deployPosition;
	}

	public override void UpdateAction()
	{
		Unit unit = _obj as Unit;
		if (unit != null && !unit.IsDeployed && !_deployScheduled)
		{
			_deployScheduled = true;
			unit.Position = _deployPosition;
			unit.SetDeployIndex(_deployPosition);
			_obj.NextAction = new AIAction(_deployTime, unit.UpdateDestinationWithPointHeight(_deployPosition.ToVector3_XZ(), _deployPosition), unit.DeployFromSquadWithChecks);
		}
		else
		{
			_obj.NextAction = null;
		}
	}
}
