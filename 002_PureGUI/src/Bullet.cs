/*
 * The base bullet is a perk-derived unit that cannot be targeted, shows no hit-point bubble, and
 * skips buffs and position offsets. Deploy takes its battle-log unit index from counters on
 * BattleLogBuilder, chosen by side and DeployIgnore, then instantiates the model at its position.
 * GetUnitTarget walks each list of a sorted dictionary in key order through GetUnitTargetLIST,
 * which returns the first eligible unit standing exactly on a cell. Subclasses use these to find
 * their next target.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using static AI;

public class Bullet : Perk
{
    protected override bool NoHitpointsBubble()
    {
        return true;
    }

    public override bool CanBeTarget()
    {
        return false;
    }

    public override void Deploy(long time)
    {
        IsDeployed = true;
        LastActionAt = time;
        _deployTime = time;

        // A non-ignored attacker takes the current UnitsDeployed value and logs its deployment. An
        // ignored attacker or a defender raises its own counter first, so the first defender gets
        // index 1.
        if (!IsDefender())
        {
            if (DeployIgnore)
            {
                BattleLogBuilder.Instance().IgnoreDeployUnitsDeployed++;
                UnitIndex = BattleLogBuilder.Instance().IgnoreDeployUnitsDeployed;
            }
            else
            {
                UnitIndex = BattleLogBuilder.Instance().UnitsDeployed;
                LogDeployAction(time);
            }
        }
        else
        {
            BattleLogBuilder.Instance().DefendersDeployed++;
            UnitIndex = BattleLogBuilder.Instance().DefendersDeployed;
        }

        UpdatePositionOffset(true);

        InstantiateUnit(Position);
        SyncModelPositionWithPositionOnce();
    }

    public override void UpdatePositionOffset(bool deploy)
    {
        return;
    }

    /// <summary>
    /// A null dictionary gives null. Lists are tried in ascending key order, and the first match in
    /// any list is returned.
    /// </summary>
    protected MapObject GetUnitTarget(SortedDictionary<int, List<MapObject>> targets, Int2 searchPos, List<MapObject> filter = null)
    {
        if (targets == null)
        {
            return null;
        }

        foreach (var targetList in targets.Values)
        {
            var target = GetUnitTargetLIST(targetList, searchPos,filter);
            if (target != null)
            {
                return target;
            }
        }

        return null;
    }

    protected MapObject GetUnitTargetLIST(List<MapObject> targets, Int2 searchPos, List<MapObject> filter = null)
    {
        if (targets == null)
        {
            return null;
        }

        // A candidate is skipped if it is not a deployed unit or is a perk, is already in
        // _addedObjects, or cannot be attacked by flight type. It is also skipped if its position
        // is not initialised (which logs an error) or it is in the filter.
        for (int i = 0; i < targets.Count; ++i)
        {
            var mapObj = targets[i];

            var unit = mapObj as Unit;
            if (unit == null || !unit.IsDeployed || (unit is Perk))
            {
                continue;
            }

            if (_addedObjects.Contains(mapObj))
            {
                continue;
            }

            var canAttack = CanAttackTargetflyingOrGround(unit);

            if (!canAttack)
            {
                continue;
            }

            if (!mapObj.Position.Inited)
            {
                zalleZo.Error(this, string.Format("Target Position is not inited. Our code = {0} Target.Code = {1}", Code, mapObj.Code));
                continue;
            }

            if(filter != null && filter.Contains(mapObj))
            {
                continue;
            }

            if (mapObj.Position == searchPos)
            {
                return mapObj;
            }
        }

        return null;
    }

    protected override void FillTargetsForUnitsSplash()
    {
        // An attacker's bullet splashes buildings along the path map as well as defending units
        // and heroes. A defender's bullet splashes attacking units, squads and heroes.
        if (!IsDefender()) //Player Attacker
        {
            FillSplashBuildingsTargets(UnitPath.GetPathMap(100000));
            FillTargetsForUnitsSplashForUnits(DefendersUnitsTargets);
            FillTargetsForUnitsSplashForUnitsLIST(DefenderHeroes);
        }
        else
        {
            FillTargetsForUnitsSplashForUnits(UnitsTargets);
            FillTargetsForUnitsSplashForUnits(SquadUnitsTargets);
            FillTargetsForUnitsSplashForUnitsLIST(AttackerHeroes);
        }
    }

    protected override bool ShouldUpdatePosition()
    {
        return true;
    }

    public override void CheckAndAndApplyBuffsAndDebuffs(long time)
    {
        return;
    }
}
