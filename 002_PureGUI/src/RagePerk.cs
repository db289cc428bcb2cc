/*
 * A hero perk that heals the hero, sets its move speed and adds damage on deploy, then resets
 * speed and damage when the perk self-destructs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RagePerk : HeroPerk
{
    public override void Deploy(long time) {
        // base.Deploy runs before the hero check, so cooldown and log entries are recorded even if
        // the hero is down.
        base.Deploy(time);

        if (!HeroIsDeployedAndAlive())
            return;

        PerkHero.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, new CallbackL(((Hero)PerkHero).StartCasting), 0));
        var hero = PerkHero as Hero;
        CastPerkOnHero(hero, time);
        hero.NotifyOnHPChange();
        hero.UpdateHitpointsBubble(false);
    }

    public override void CastPerkOnHero(Unit hero, long time) {
        if (hero == null || !hero.DeployedAndAlive())
            return;

        // Healing is capped: HP 80 plus hp_restore 50 with HPMax 100 gives 100.
        hero.HP = Math.Min(hero.HP + (int)Properties.GetValueOrDefault("hp_restore", 0), hero.HPMax);

        hero.ResetMoveSpeed();
        hero.SetMoveSpeed((int)Properties.GetValueOrDefault("new_speed", 0));

        // Damage is reset before adding, so a second cast does not stack damage_increase on top of
        // the first.
        hero.ResetDamage();
        hero.SetDamage(hero.Damage + (int)Properties.GetValueOrDefault("damage_increase", 0));
    }

    public override void ResetPerkOnHero(Unit hero, long time) {
        if (hero == null || !hero.DeployedAndAlive())
            return;

        hero.ResetMoveSpeed();
        hero.ResetDamage();
    }

    protected override void CheckAttackSelfDestruction(long time) {
        // Only perks with an attack limit that has been reached undo the effect and self-destruct.
        // Perks without a limit never reach this path.
        if (AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie) {
            var hero = PerkHero as Hero;
            ResetPerkOnHero(hero, time);
            base.CheckAttackSelfDestruction(time);
        }
    }
}
