/*
 * A defending unit that never treats walls as walkable and cannot be force-destroyed. It reuses
 * the shared Maverick death-animation handling and substitutes idle_1 for any idle animation
 * during battle or replay.
 */
using System;
using UnityEngine;

public class MaverickDefender : UnitTargeted
{
	public override bool WallsAreWalkable
	{
		get
		{
			return false;
		}
	}

	internal override bool CanHaveForcedDestroy()
	{
		return false;
	}

	public override string GetAnimationForCurrentState()
	{
		string text = base.GetAnimationForCurrentState();
		text = base.GetMaverickAnimationDeadState(text);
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
