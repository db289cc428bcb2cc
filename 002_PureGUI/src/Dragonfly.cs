/*
 * Unit that hands its lift-down destroy check, rotation target and special animation case to the
 * inherited Dragonfly helpers.
 */
using UnityEngine;

public class Dragonfly : Unit
{
	protected override bool CanLiftDownDestroy()
	{
		return DragonflyCanLiftDownDestroy();
	}

	public override Vector3 GetRotateTo()
	{
		return DragonflyGetRotateTo();
	}

	protected override bool SpecialAnimationCase()
	{
		return DragonflySpecialAnimationCase();
	}
}
