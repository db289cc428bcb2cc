/*
 * A stimpack-style perk that damages its target, reduced by the target's NuclearStrikeDamageReduce
 * percentage. When applied to a unit, it slows movement and raises attack speed and delay by
 * configured percentages. Its splash reaches defender and attacker units and heroes alike. The
 * attack effect is spawned only on the first PerformAttack of each perk.
 */
using System;
using UnityEngine;

public class NuclearStrikePerk : StimpackPerk
{
	private int _attackSpeedDecrease;

	private int _moveSpeedDecrease;

	private bool _effectHasBeenCreated;

	public int AttackSpeedDecrease
	{
		get
		{
			// Zero means not loaded yet, so a configured value of 0 is looked up again on every
			// read; the same holds for MoveSpeedDecrease.
			if (this._attackSpeedDecrease != 0)
			{
				return this._attackSpeedDecrease;
			}
			this._attackSpeedDecrease = Config.GetBuffedValueForItem(this.ClassId, "AttackSpeedDecrease", this.Properties, !this.IsDefender(), 0, false);
			return this._attackSpeedDecrease;
		}
	}

	public int MoveSpeedDecrease
	{
		get
		{
			if (this._moveSpeedDecrease != 0)
			{
				return this._moveSpeedDecrease;
			}
			this._moveSpeedDecrease = Config.GetBuffedValueForItem(this.ClassId, "MoveSpeedDecrease", this.Properties, !this.IsDefender(), 0, false);
			return this._moveSpeedDecrease;
		}
	}

	protected override void FillTargetsForUnitsSplash()
	{
		base.FillTargetsForUnitsSplashForUnits(base.DefendersUnitsTargets);
		base.FillTargetsForUnitsSplashForUnitsLIST(base.DefenderHeroes);
		base.FillTargetsForUnitsSplashForUnits(this.UnitsTargets);
		base.FillTargetsForUnitsSplashForUnits(this.SquadUnitsTargets);
		base.FillTargetsForUnitsSplashForUnitsLIST(this.AttackerHeroes);
	}

	protected override void PerformAttack(long time)
	{
		base.PerformAttack(time);
		if (this._effectHasBeenCreated)
		{
			return;
		}
		this._effectHasBeenCreated = true;
		this.InstantiateAttackEffectPerk();
	}

	protected override void DoDamage(long time, MapObjectType favouriteTarget)
	{
		if (this.Target == null)
		{
			zalleZo.Warn(this, "WARN: Trying to deal damage without having a target");
			return;
		}
		int num = this.GetDamage(favouriteTarget);
		if (!(this.Target is BattleMapObject))
		{
			zalleZo.Warn(this, string.Format("Target is not BattleMapObject. Target is {0}. Attacker is {1}. Attacker ObjId {2}", this.Target, this, this.ObjectId));
		}
		else
		{
			(this.Target as BattleMapObject).ReceiveDamage(num, time, false, this.Code, base.IsItAttacker(), this is Perk, base.GetFixedPosition());
		}
		// Self-destruction is checked even when the target is not a BattleMapObject.
		base.CheckAttackSelfDestruction(time);
	}

	protected override int GetDamage(MapObjectType favouriteTarget)
	{
		int num = this.Damage;
		int num2 = (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Target.Properties, "NuclearStrikeDamageReduce", 0);
		// Integer percent reduction: damage 250 with a reduce of 30 loses 250*30/100 = 75, leaving
		// 175.
		num -= num * num2 / 100;
		// The favourite multiplier applies after the reduction.
		if (favouriteTarget == this.Target.GetObjectType() || base.TargetIsUnitAndFavourite(this.Target, favouriteTarget))
		{
			num *= this.PreferedTargetDamageMod;
		}
		return num;
	}

	public override void ApplyPerk(MapObject target)
	{
		base.ApplyPerk(target);
		Unit unit = target as Unit;
		if (unit == null)
		{
			return;
		}
		unit.SetMoveSpeed(this.GetBuffedSpeed(unit.MoveSpeed));
		unit.SetAttackSpeed(this.GetBuffedAttackSpeed(unit.AttackSpeed));
		unit.SetAttackDelay(this.GetBuffedAttackDelay(unit.AttackDelay));
	}

	private int GetBuffedAttackSpeed(int attackSpeed)
	{
		// The decrease is added, not subtracted: attack speed 100 with AttackSpeedDecrease 20
		// becomes 120; results are clamped at 0.
		return Math.Max(attackSpeed + this.AttackSpeedDecrease * attackSpeed / 100, 0);
	}

	private int GetBuffedAttackDelay(int attackDelay)
	{
		return Math.Max(attackDelay + this.AttackSpeedDecrease * attackDelay / 100, 0);
	}

	protected override int GetBuffedSpeed(int speed)
	{
		// Speed 200 with MoveSpeedDecrease 25 becomes 200 - 50 = 150; a decrease above 100 clamps
		// to 0.
		return Math.Max(speed - this.MoveSpeedDecrease * speed / 100, 0);
	}

	protected override int GetBuffedDamage(int dmg)
	{
		// Returns damage unchanged, so applying this perk never alters a unit's damage.
		return dmg;
	}
}
