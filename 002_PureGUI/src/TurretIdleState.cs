/*
 * Idle behaviour outside battle that repeatedly rotates a turret toward a random point near it.
 */
using UnityEngine;

public class TurretIdleState : GameObjectState
{
	private long _minTimeBetweenRotates = 5000L;

	private long _maxTimeBetweenRotates = 15000L;

	private bool _firstTime = true;

	public TurretIdleState(MapObject obj)
		: base(obj)
	{
	}

	protected override bool DoNotCallInBattle()
	{
		return true;
	}

	/// <summary>
	/// Replaces the base leave without calling it: it clears the pending action and stops any
	/// rotation.
	/// </summary>
	public override void Leave()
	{
		_obj.NextAction = null;
		AttackerBattleMapObject attackerBattleMapObject = _obj as AttackerBattleMapObject;
		if (attackerBattleMapObject != null)
		{
			attackerBattleMapObject.StopRotating();
		}
	}

	public override void UpdateAction()
	{
		AttackerBattleMapObject attackerBattleMapObject = _obj as AttackerBattleMapObject;
		if (attackerBattleMapObject != null)
		{
			// The delay is drawn between 5000 and 15000. On the first update, a turret with
			// TurretRotationAroundOnIdle rotates at once.
			long num = (long)UnityEngine.Random.Range((float)_minTimeBetweenRotates, (float)_maxTimeBetweenRotates);
			if (_firstTime && attackerBattleMapObject.TurretRotationAroundOnIdle)
			{
				num = 0L;
			}
			// The target comes from the object's position, the larger of its width and height, and
			// the map size.
			Int2 randomPosOnRange = Int2.GetRandomPosOnRange(_obj.Position, Mathf.Max(_obj.Width, _obj.Height), MapView.MapSize);
			_obj.NextAction = new AIAction(Now() + num, randomPosOnRange.ToVector3_XZ(), attackerBattleMapObject.RotateTurret, num);
			_firstTime = false;
		}
		else
		{
			_obj.NextAction = null;
		}
	}
}
