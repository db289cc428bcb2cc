/*
 * Targeting unit that routes the same three overrides as Dragonfly to the inherited Dragonfly
 * helpers.
 */
using UnityEngine;

public class DragonflyDefender : UnitTargeted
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
