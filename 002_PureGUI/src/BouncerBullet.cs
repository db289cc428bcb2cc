/*
 * A bullet that hops between units. It hits its target, remembers it, then searches a square
 * around its cell for another deployed unit it has not hit and flies there. It stops when none is
 * left. SetBulletTarget aims the flight and schedules one BulletState action at the target's cell,
 * AttackSpeed after the current time. The remembered list acts as the search filter, so a unit is
 * hit at most once per bullet.
 */
using UnityEngine;
using static AI;
using System.Collections.Generic;

public class BouncerBullet : Bullet
{
    private List<MapObject> _rememberedTargets = new List<MapObject>();

    public override void BulletAttack(long time)
    {
        Position = Int2.CreateFromFloat(NextAction.Destination.x, NextAction.Destination.z, true);
        Attack(time);
    }

    /// <summary>
    /// Prefers the target's damage point, then the target's fixed position, then the bullet's own
    /// transform or position.
    /// </summary>
    private Vector3 GetCurrentDamageEffectPosition()
    {
        if (Target != null)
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
        else if (ObjectTransform != null)
        {
            return ObjectTransform.position;
        }
        else
        {
            return this.GetFixedPosition();
        }
    }

    public override void BulletNoMoves(long time)
    {
        Target = null;
        SearchForTarget();

        if (Target != null && Target.CanBeTarget())
        {
            SetBulletTarget(time, Target);
            return;
        }

        // With no next unit, the counter is set to its limit so the self-destruction check ends
        // the bullet.
        AttacksCounter = AttacksBeforeDie;
        CheckAttackSelfDestruction(time);
    }

	/// <summary>
	/// Checks attacking units, then squad units, then attacker heroes, looking only for a unit
	/// exactly on the given cell and skipping remembered ones.
	/// </summary>
	private void SearchNextTarget(Int2 position)
	{
		MapObject mapObject = null;
        mapObject = GetUnitTarget(UnitsTargets, position, _rememberedTargets);
		if (mapObject == null)
        {
            mapObject = GetUnitTarget(SquadUnitsTargets, position, _rememberedTargets);
            
            if (mapObject == null)
            {
                mapObject = GetUnitTargetLIST(AttackerHeroes, position, _rememberedTargets);
            }
        }
        
		if (mapObject == null) return;
        
        Target = mapObject;
        SetNewSplashCoord(Target.Position);
	}

    /// <summary>
    /// Scans (2R+1)² cells, column offset i outward and row offset j inward, from (-R,-R), and the
    /// first cell holding a unit wins. With R 1, nine cells are tried from x-1,y-1. With R 0, only
    /// the bullet's own cell is tried.
    /// </summary>
    public override void SearchForTarget()
    {
		var isBreak = false;
		for (var i = -SplashRadius; i <= SplashRadius; ++i)
			{
				for (var j = -SplashRadius; j <= SplashRadius; ++j)
				{
					Int2 searchPosition;
					var basePosition = Position;
                    searchPosition = new Int2(basePosition.x + i, Position.y + j, true);
					SearchNextTarget(searchPosition);
					if (Target != null)
					{
						isBreak = true;
						break;
					}
				}
				if (isBreak) break;
			}
	}

    internal void SetBulletTarget(long time, MapObject target)
    {
        Target = target;
        SetSplashCoord();

        var testingBaseVector = Target.GetFixedPosition();

		// The flight aims at the damage point when the target has one.
		if (Target.DamagePoint != null)
		{
			testingBaseVector = Target.DamagePoint.position;
		}

        SetNextDestinationForced(testingBaseVector);

        List<AtCoordPair> toDoOnNoMoreMoves = new List<AtCoordPair>();
        var period = AttackSpeed;
        // With time 1000 and AttackSpeed 300, the arrival action is due at 1300.
        long at = time + period;
        toDoOnNoMoreMoves.Add(new AtCoordPair { At = at, Coord = Target.Position, Period = period });
        SetState(new BulletState(this, toDoOnNoMoreMoves, false, Vector3.zero), false);
    }

    /// <summary>
    /// Lets a caller exclude a unit from future bounces before it is hit.
    /// </summary>
    internal void RememberTarget(MapObject target)
    {
        _rememberedTargets.Add(target);
    }

    protected override void PerformAttack(long time)
    {
        if (Target == null)
        {
            return;
        }

		// Remembered before damage, so later searches skip this unit.
		_rememberedTargets.Add(Target);
        var favouriteTarget = GetFavouriteTarget();
        DealDamage(time, favouriteTarget);
        // Checked again because the effect call below reads Target after DealDamage.
        if (Target == null)
        {
            return;
        }
        InstantiateDamageEffect(GetCurrentDamageEffectPosition(), 1.0f, Target.GetAISortId());
    }
}
