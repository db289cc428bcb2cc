/*
 * A bullet that lands on its destination cell and hits whatever stands exactly there. Attack
 * clears Target and searches the landing cell again. A defender's bullet checks attacking units,
 * then squad units, then attacker heroes. An attacker's bullet checks defending units, then
 * defender heroes, then buildings. A hit goes ahead only if something is found and it is not the
 * saved target of an earlier attack. PerformAttack then deals splash or direct damage and shows an
 * effect, and BulletNoMoves makes the bullet spent.
 */
using UnityEngine;
using System.Collections.Generic;
using static AI;

public class BlastBullet : Bullet
{
    public override void BulletAttack(long time)
    {
        // The destination's x and z give the grid cell, so the search below looks at the landing
        // cell and not at wherever the bullet was last updated.
        Position = Int2.CreateFromFloat(NextAction.Destination.x, NextAction.Destination.z, true);
        Attack(time);
    }

    /// <summary>
    /// Picks where the hit effect appears: the bullet's own transform, else the target's damage
    /// point or fixed position, else the bullet's fixed position.
    /// </summary>
    private Vector3 GetCurrentDamageEffectPosition()
    {
        if (ObjectTransform != null)
        {
            return ObjectTransform.position;
        }
        else if (Target != null)
        {
            if (Target.DamagePoint != null)
            {
                return Target.DamagePoint.position;
            }
            else
            {
                return Target.GetFixedPosition();
            }
        }
        else
        {
            return this.GetFixedPosition();
        }
    }

    public override void BulletNoMoves(long time)
    {
        // Setting the counter to the limit lets the self-destruction check treat the bullet as
        // spent even though it hit nothing. The effect still shows where it stopped.
        AttacksCounter = AttacksBeforeDie;
        InstantiateDamageEffect(GetCurrentDamageEffectPosition(), 1.0f, GetAISortId());
        CheckAttackSelfDestruction(time);
    }

    public override void Attack(long time)
    {
        // Cleared first so a target from an earlier flight never survives; only what stands on the
        // current cell counts.
        Target = null;
        SearchForTarget();

        // Returns when the cell is empty, or when this bullet has already attacked and finds
        // _savedTarget again, so that object is not hit twice.
        if (Target == null || (AttacksCounter > 0 && Target == _savedTarget))
        {
            return;
        }
        SetNewSplashCoord(Position);

        base.Attack(time);
    }

    public override void SearchForTarget()
    {

        if (IsDefender())
        {
            MapObject mapObject = null;
            mapObject = GetUnitTarget(UnitsTargets, Position);
            if (mapObject != null)
            {
                Target = mapObject;
                return;
            }

            mapObject = GetUnitTarget(SquadUnitsTargets, Position);
            if (mapObject != null)
            {
                Target = mapObject;
                return;
            }

            mapObject = GetUnitTargetLIST(AttackerHeroes, Position);
            if (mapObject != null)
            {
                Target = mapObject;
                return;
            }
        }
        else
        {
            MapObject mapObject = null;
            mapObject = GetUnitTarget(DefendersUnitsTargets, Position);
            if (mapObject != null)
            {
                Target = mapObject;
                return;
            }

            mapObject = GetUnitTargetLIST(DefenderHeroes, Position);
            if (mapObject != null)
            {
                Target = mapObject;
                return;
            }

            // Buildings come last, and only for an attacker's bullet. A SentryCannon that has not
            // triggered is passed over, and so is every statue, decor, bomb or obstacle. Any other
            // building counts only when the bullet's cell lies inside it.
            foreach (var t in BuildingsTargets.Values)
            {
                if (t is SentryCannon && !(t as SentryCannon).Triggered)
                {
                    continue;
                }

                switch (t.GetObjectType())
                {
                    case MapObjectType.Statue:
                    case MapObjectType.Decor:
                    case MapObjectType.Bomb:
                    case MapObjectType.Obstacle:
                        break;
                    default:
                        if (t.CoordIsInsideObject(Position, true))
                        {
                            Target = t;
                            return;
                        }
                        break;
                }
            }
        }
    }

    protected override void PerformAttack(long time)
    {
        if (Target == null)
        {
            return;
        }
        var battleTarget = Target as BattleMapObject;

        if (battleTarget == null)
        {
            return;
        }

        // DealSplashDamage reads _splashCoords and _targetsCoords, so these calls run before it;
        // with a radius of zero only the single target is damaged.
        if (SplashRadius > 0)
        {
            FillSplashCoords(75);
            ClearSplashData();
            FillTargetsForUnitsSplash();
            MapObjectType favouriteTarget = GetFavouriteTarget();
            DealSplashDamage(time, favouriteTarget);
        }
        else
        {
            // Direct hit, with the bullet's own fixed position passed in as the hit point.
            battleTarget.ReceiveDamage(Damage, time, false, _attackerCodeForStats, true, false, this.GetFixedPosition());            
        }
        InstantiateDamageEffect(GetCurrentDamageEffectPosition(), 1.0f, battleTarget.GetAISortId());
    }

    /// <summary>
    /// Each cell that holds targets and also lies in the splash area gives every object on it that
    /// cell's splash value. The value is first adjusted by GetDamageForFavouriteTarget against the
    /// FavouriteClasses property.
    /// </summary>
    protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
    {
        foreach (Int2 coord in _targetsCoords.Keys)
        {
            if (_splashCoords.ContainsKey(coord))
            {
                for (int i = 0; i < _targetsCoords[coord].Count; ++i)
                {
                    MapObject mo = _targetsCoords[coord][i];
                    var battleMobj = mo as BattleMapObject;

                    var damage = _splashCoords[coord];

                    damage = GetDamageForFavouriteTarget(damage, mo, favouriteTarget, 
                        Properties.GetValueOrDefault("FavouriteClasses") as string[]);

                    battleMobj.ReceiveDamage(damage, time, true, _attackerCodeForStats,
                        IsItAttacker(),(this is Perk), _lastSplashCoord);
                }
            }
        }
    }
}
