/*
 * Hero perk that, when deployed for a living hero, queues the hero's casting action and at once
 * restores HP, raises damage and grants a shield. After AttacksBeforeDie attacks it removes the
 * shield and the damage bonus before the base self-destruction runs.
 */
using System;
using UnityEngine;

public class DefencePerk : HeroPerk
{
	public override void Deploy(long time)
	{
		base.Deploy(time);
		if (!HeroIsDeployedAndAlive())
		{
			return;
		}
		PerkHero.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, new CallbackL((PerkHero as Hero).StartCasting)));
		Hero hero = PerkHero as Hero;
		CastPerkOnHero(hero, time);
		hero.UpdateHitpointsBubble(false);
		hero.NotifyOnHPChange();
	}

	public override void CastPerkOnHero(Unit hero, long time)
	{
		if (hero != null && hero.DeployedAndAlive())
		{
			// HP is capped at HPMax, so 400 HP plus 300 hp_restore with a maximum of 600 gives
			// 600.
			hero.HP = Math.Min(hero.HP + (int)Properties.GetValueOrDefault("hp_restore", 0), hero.HPMax);
			hero.ResetDamage();
			hero.SetDamage(hero.Damage + (int)Properties.GetValueOrDefault("damage_increase", 0));
			hero.SetShield(time);
		}
	}

	public override void ResetPerkOnHero(Unit hero, long time)
	{
		if (hero != null && hero.DeployedAndAlive())
		{
			hero.ResetShield(time);
			hero.ResetDamage();
		}
	}

	protected override void CheckAttackSelfDestruction(long time)
	{
		// A limit of 0 or less never triggers, so the base check is skipped as well.
		if (AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie)
		{
			Hero hero = PerkHero as Hero;
			ResetPerkOnHero(hero, time);
			base.CheckAttackSelfDestruction(time);
		}
	}
}
