/// <summary>
/// While the unit can move, it schedules each step at the current time plus the move period and
/// reports the positions it leaves and enters. Otherwise it switches to the stopped state. Leaving
/// adds a Unit-type object to its military base.
/// </summary>
public class RoamingState : GameObjectState
{
	public RoamingState(MapObject obj)
		: base(obj)
	{
	}

	public override void UpdateAction()
	{
		Unit unit = _obj as Unit;
		if (unit != null && unit.CanMove())
		{
			unit.UnitCheckMovementRotation();
			unit.UpdatePositionOffset();
			unit.OnLeavingPosition(unit.Position);
			unit.OnMovingToPosition(unit.NextPoint);
			long movePeriod = unit.GetMovePeriod();
			_obj.NextAction = new AIAction(Now() + movePeriod, unit.GetNextPositionWithOffset(), unit.MoveToNextPointBuilder, movePeriod);
		}
		else
		{
			_obj.SetStoppedState();
		}
	}

	public override void Leave()
	{
		if (_obj.GetObjectType() == MapObjectType.Unit)
		{
			Unit unit = _obj as Unit;
			unit.AddToMilitaryBase();
		}
		base.Leave();
	}
}
