/*
 * Adds wall-walking to a unit. _aboveWall is set when movement reaches a wall position and cleared
 * when a move ends off walls, and each change restarts the animation. That lets
 * GetAnimationForCurrentState pick a self-destroy animation while the unit moves above a wall, or
 * an airborne death when it dies there. In battle or replay, any idle animation is replaced by
 * idle_1.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Maverick : Unit
{
	public const string FORCED_IDLE_ANIMATION_NAME_IN_BATTLE = "idle_1";

	private bool _aboveWall;

	protected override void ApplyMovingToTypeEffect(MapObjectType originalType)
	{
		if (!this.WallsAreWalkable || !base.IsGeneralMovingState())
		{
			return;
		}
		if (originalType == MapObjectType.Wall)
		{
			// The jump sound and special-move effect fire only on entering a wall, not on each
			// later wall step.
			if (!this._aboveWall)
			{
				base.MapObjPlay3DSound(this.ClassId.ToString(), "jump");
				EffectsControllerBaseHelper.OnStartSpecialMoveEffect(this.EffectsController, this);
			}
			this._aboveWall = true;
			this.RestartAnimation();
		}
		else
		{
			EffectsControllerBaseHelper.OnStopSpecialMoveEffect(this.EffectsController, this);
		}
	}

	public override void MoveToNextPoint(long time)
	{
		bool flag = false;
		UnitPath pathMap = UnitPath.GetPathMap(this.Code);
		if (pathMap != null)
		{
			// Wall status is captured before the move, so the animation restarts only when the
			// unit actually leaves a wall.
			flag = pathMap.IsPositionOfType(this.Position, MapObjectType.Wall);
		}
		base.MoveToNextPoint(time);
		if (pathMap != null && !pathMap.IsPositionOfType(this.Position, MapObjectType.Wall))
		{
			this._aboveWall = false;
			if (flag)
			{
				this.RestartAnimation();
			}
		}
	}

	private void RestartAnimation()
	{
		base.StopAnimation();
		base.PlayAnimationForCurrentState();
	}

	internal override bool CanHaveForcedDestroy()
	{
		return false;
	}

	public override string GetAnimationForCurrentState()
	{
		string text = base.GetAnimationForCurrentState();
		if (this._aboveWall)
		{
			if (base.IsGeneralMovingState())
			{
				text = MapObject.SelectRandomAnimation(this.SelfDestroyAnimationsList);
			}
			else if (this.ObjState is DeadState)
			{
				text = "die_fly_from_air";
				// Flags the death for an air explosion along with the airborne death animation.
				base.SetMaverickNeedAirExplosion(true);
			}
		}
		else
		{
			text = this.GetMaverickAnimationDeadState(text);
		}
		if (this.IdleAnimationsList != null && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay() && Array.IndexOf<string>(this.IdleAnimationsList, text) != -1)
		{
			text = "idle_1";
		}
		return text;
	}

	public override bool IsAnimationPlaying()
	{
		if (this.ObjState is DeadState && this.BasicAnimationItem != null)
		{
			return base.MaverickDeadIsAnimationPlaying();
		}
		return base.IsAnimationPlaying();
	}
}
