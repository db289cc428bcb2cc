/*
 * Raises a wall out of the way while units pass. Each ClearPathForUnit call counts one more
 * passing unit and, unless the wall is selected, sets a raised destination and restarts the wait
 * timer. UnitWentAway lowers the count, never below zero. MoveY lowers the wall once no units
 * pass, it is not selected, and more than three real-time seconds have passed.
 */
using UnityEngine;

public class WallMapObject : BattleMapObject
{
	private Vector3 _offset = new Vector3(0f, 0.2f, 0f);

	private const float WAITING_INTERVAL = 3f;

	protected override void DefaultSelectedSound()
	{
		if (Selected)
		{
			MapObjPlay3DSound("buildings", "tap_wall");
		}
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Wall;
	}
	
	private float _timeWaitingStarted;
	private int UnitMoving;
	private Vector3 _lastDestination;

	protected override void MoveY()
	{
		base.MoveY();
		if (UnitMoving == 0 && !Selected && Time.realtimeSinceStartup - _timeWaitingStarted > WAITING_INTERVAL)
		{
			MoveTransformsBack();
		}
	}

	public void ClearPathForUnit()
	{
		if (!Selected)
		{
			_timeWaitingStarted = Time.realtimeSinceStartup;
			_lastDestination = -BubbleOffset + _offset;
			DestinationY = _lastDestination;
		}
		++UnitMoving;
	}

	public void UnitWentAway()
	{
		--UnitMoving;
		if (UnitMoving < 0)
			UnitMoving = 0;
	}

	public void MoveTransformsBack()
	{
		// The wall is reset only if the destination is still the one ClearPathForUnit set, so any
		// other destination is left alone.
		if (DestinationY == _lastDestination)
			DestinationY = Vector3.zero;
	}

	public override bool ReleaseEvenBeforeFinishLastAction()
	{
		return true;
	}

	public override bool IgnoreHighlight()
	{
		return true;
	}
}
