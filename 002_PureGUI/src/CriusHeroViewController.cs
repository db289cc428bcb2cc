/*
 * Routes a hero's animation, target and wrath-state events to its jet, shield ability, gun effect
 * and colour sub-controllers. Wrath changes recolour the hero and start or stop the shield
 * animation; once the hero is set up for GUI rendering, the shield calls receive false. Animation
 * changes pick the jet mode. Entering the dead state plays the ability's death animation and
 * spawns an air or ground explosion from the pool. Target changes store the attacker's target,
 * which is passed to the gun effect when continuous attack effects start.
 */
using UnityEngine;

public class CriusHeroViewController : EffectsControllerBase 
{
	public const string  DEATH_ON_FLY_ANIMATION_NAME = "Death_on_wall";
	
	public HeroColorController HeroColor;
	
	public CriusHeroJetViewController JetController;
	
	public CriusHeroAbilityViewController AbilityController;
	
	public CriusGunEffectViewController GunEffectController;
	
	//AirDeathExplosion
	public string AirDeathExplosionPrefabName;
	public Transform AirDeathExplosionTransform;
	
	//GroundDeathExplosion
	public string GroundDeathExplosionPrefabName;
	public Transform GroundDeathExplosionTransform;
	
	private bool m_isInit;
	
	private bool m_wrathStateEnable;
	
	private bool m_setupForGuiRender;
	
	private bool m_effectObjectEnable;

	private MapObject m_target;
	
	private void OnEnable()
	{
		// Invert the stored value so the call below differs from it and gets past the early
		// return. This reapplies the state the hero had before the enable.
		m_wrathStateEnable = !m_wrathStateEnable;
		SetWrathState(!m_wrathStateEnable);
        // The ability object is active only during battle or replay.
        AbilityController.gameObject.SetActive(MonoSingleton<App>.get.BattleOrReplay());
	}
	
	private void OnDisable()
	{
		SetWrathState(false);
	}
	
	/// <summary>
	/// Returns early when the requested state already holds, so repeated calls do not restart the
	/// shield animation.
	/// </summary>
	public void SetWrathState(bool in_wrathStateEnable)
	{
		if (m_wrathStateEnable == in_wrathStateEnable)
		{
			return;
		}
		
		m_wrathStateEnable = in_wrathStateEnable;
		
		TryInit();
		
		HeroColor.SetColorMode(m_wrathStateEnable);
		
		if (in_wrathStateEnable == true)
		{
			AbilityController.StartAbilityShieldAnimation(!m_setupForGuiRender);
		}
		else
		{
			AbilityController.StopAbilityShieldAnimation(!m_setupForGuiRender);
		}
	}
	
	public void SetWrathStateForGuiRender(bool in_wrathStateEnable)
	{
		// Nothing in this class clears this flag, so every later wrath change passes false to the
		// shield calls.
		m_setupForGuiRender = true;
		SetWrathState(in_wrathStateEnable);
	}

	public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
	{
		if (animationName == "Idle_02")
		{
			JetController.PlayIdleJetAnimation();
		}
		else if (animationName == "RunUP")
		{
			JetController.StartJetAnimation();
		}
		else
		{
			JetController.StopJetAnimation();
		}

        // Runs on every animation change while dead. The explosion counts as airborne only when
        // the death animation is the Death_on_wall clip; any other name uses the ground explosion.
        if (in_target.ObjState is DeadState)
		{
			AbilityController.PlayOnDeathAnimation();
			
			MakeDeathExplosion(animationName == DEATH_ON_FLY_ANIMATION_NAME);
		}
	}
	
	public void MakeDeathExplosion(bool in_isOnAir)
	{
		Vector3 pos = in_isOnAir == true ? AirDeathExplosionTransform.position : GroundDeathExplosionTransform.position;
		Quaternion rot = in_isOnAir == true ? AirDeathExplosionTransform.rotation : GroundDeathExplosionTransform.rotation;
		
		ObjectsPool.instance.request_effect_instantiation(in_isOnAir  == true ? AirDeathExplosionPrefabName : GroundDeathExplosionPrefabName,
		                                                  "1", 
		                                                  pos, 
		                                                  rot, 
		                                                  1,
		                                                  null,
		                                                  string.Empty,
		                                                  1.5f);
	}
	
	private void TryInit()
	{
		if (m_isInit == true)
		{
			return;
		}
		
		m_isInit = true;
	}

	public override void OnTargetChangeImpl(AttackerBattleMapObject in_attacker)
	{
		// A null attacker resets the gun effect to non-unit mode with no damage point; m_target
		// keeps its previous value.
		if (in_attacker == null)
		{
			GunEffectController.SetupTargetMode(false, null);
		}
		else if (in_attacker.Target != null)
		{
			m_target = in_attacker.Target;
		}
		else
		{
			m_target = null;
		}
	}

	public override void StartAttackContinuousffectsImpl()
	{
		if (m_target != null)
		{
			// Unit targets and other map objects get different gun modes.
			bool isUnitTarget = m_target is Unit;
			
			GunEffectController.SetupTargetMode(isUnitTarget, m_target.DamagePoint);
		}
	}
	
	public override void StopAttackContinuousffectsImpl()
	{
		m_target = null;
	}
}
