/*
 * In battle the tech lab always shows the neutral StatueType.None look, on its child
 * TechLabViewController, both when state effects are enabled and when they are disabled.
 */
using UnityEngine;

public class TechLabBattleMapObject : BattleMapObject
{
	public override void EnableCurrentStateEffects()
	{
		base.EnableCurrentStateEffects();
		SetTechLabControllerState(StatueType.None);
	}

	public override void DisableCurrentStateEffects()
	{
		base.DisableCurrentStateEffects();
		SetTechLabControllerState(StatueType.None);
	}

	private void SetTechLabControllerState(StatueType type)
	{
		if (!(GameObject == null))
		{
			TechLabViewController componentInChildren = GameObject.GetComponentInChildren<TechLabViewController>();
			if (componentInChildren != null)
			{
				componentInChildren.SetColorAndWorkingByCrystalType(type);
			}
		}
	}
}
