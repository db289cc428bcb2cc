/*
 * Schedules a unit's Retreat once, at the given retreat time and at the object's current position.
 */
using UnityEngine;

public class ReadyToRetreatState : GameObjectState
{
	private long _retreatTime;

	private bool _actionPlanned;

	public ReadyToRetreatState(MapObject obj, long retreatTime)
		: base(obj)
	{
		_retreatTime = retreatTime;
	}

	public override bool ClearExternalActions()
	{
		return true;
	}

	public override bool CanForceInterrupt()
	{
		return true;
	}

	/// <summary>
	/// It cannot be interrupted normally, but CanForceInterrupt allows a forced interruption.
	/// </summary>
	public override bool CanBeInterrupted()
	{
		return false;
	}

	public override void UpdateAction()
	{
		Unit unit = _obj as Unit;
		// _actionPlanned stops later updates from rescheduling; a non-unit never gets an action.
		if (!_actionPlanned && unit != null)
		{
			unit.SetRetreatTime(_retreatTime);
			// Uses the live transform position when a GameObject exists, otherwise the map
			// position on the XZ plane.
			Vector3 vector = ((!(_obj.GameObject != null)) ? _obj.Position.ToVector3_XZ() : _obj.GameObject.transform.position);
			_obj.NextAction = new AIAction(_retreatTime, vector, (_obj as Unit).Retreat, 0L, true, true, true, vector);
			_actionPlanned = true;
		}
	}
}
