/*
 * Picks the heroplace visual effect from the object's state: a broken state shows heal, a
 * working-process state shows upgrade, and any other state shows sleep when the heroplace is not
 * defending and disable when it is. A null heroplace or a missing view controller leaves
 * everything unchanged.
 */
using UnityEngine;

public static class HeroplaceHelperMapObject
{
	public static void SetVisualEffect(IHeroplaceMapObject heroplace, GameObjectState in_gameObjState)
	{
		if (heroplace == null)
		{
			return;
		}
		
		HeroplaceEffectViewController view = heroplace.GetViewController();
		
		if (view == null)
		{
			return;
		}
		
		if ((in_gameObjState as BrokenState) != null)
		{
			view.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.HEAL);
		}
		else if ((in_gameObjState as WorkingProcessState) != null)
		{
			view.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.UPGRADE);
		}
		else
		{
			if (!heroplace.IsDefendState())
			{
				view.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.SLEEP);
			}
			else
			{
				view.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.DISABLE);
			}
		}
	}
}
