/*
 * Sets up the gun effect for a hero placement view, always in unit-target mode aimed at the given
 * damage point.
 */
using UnityEngine;

public class CriusHeroplaceViewController : EffectsControllerBase
{
	public CriusGunEffectViewController GunEffectController;
	
	public void SetGunfireLenght(Transform in_damagePointTransform)
	{
		GunEffectController.SetupTargetMode(true, in_damagePointTransform);
	}
}
