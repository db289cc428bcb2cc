/*
 * A hero perk that, when its hero is alive, deploys and queues a casting action on the hero. It
 * then makes every deployed, non-perk attacking unit, squad unit and hero within the hero's attack
 * range invulnerable until deploy time plus AttackSpeed.
 */
using System.Collections.Generic;
using UnityEngine;


public class PolarizationPerk : HeroPerk
{
    public override void Deploy(long time) {
        // Returning before base.Deploy means no cooldown, log entry or deploy effect when the hero
        // is down or AttackSpeed is 0.
        if (!HeroIsDeployedAndAlive() || AttackSpeed == 0)
            return;

        base.Deploy(time);

        PerkHero.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, new CallbackL(((Hero)PerkHero).StartCasting), 0));

        var timeOnEnd = time + AttackSpeed;

        ApplyPerkToTargets(UnitsTargets, timeOnEnd);
        ApplyPerkToTargets(SquadUnitsTargets, timeOnEnd);
        ApplyPerkToTargetsLIST(AttackerHeroes, timeOnEnd);
    }

    private void ApplyPerkToTargets(SortedDictionary<int, List<MapObject>> targets, long invulnerableTill) {
        if (targets == null)
            return;

        foreach (var key in targets.Keys) {
            ApplyPerkToTargetsLIST(targets[key], invulnerableTill);
        }
    }

    private void ApplyPerkToTargetsLIST(List<MapObject> targets, long invulnerableTill) {
        if (targets == null)
            return;

        for (var i = 0; i < targets.Count; i++) {
            var unit = targets[i] as Unit;

            if (unit == null || !unit.IsDeployed || unit is Perk)
                continue;

            // Compares squared distance from the hero, not from the perk, with the squared attack
            // range, which avoids a square root.
            if (PerkHero.Position.GetDistanceSquared(unit.Position) > GetAttackRangePow2())
                continue;

            unit.SetInvulnerable(invulnerableTill);
        }
    }
}
