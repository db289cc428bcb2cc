/*
 * Hero-place building that counts as a military object while in defend state, with an attack range
 * taken from DefenceAttackRange. Outside that state its prefab code gets builder_suffix appended.
 * Perk config found through the perk_code property supplies a defence aura. SetupAuraForBuildings
 * clears every object's aura bonus, then raises the damage of each attacking building that has a
 * cell inside DefenceModeAuraRadius. Attack range and its squared value are cached in fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class CriusHeroplaceBattleMapObject : HeroplaceBattleMapObject
{
	public override string FindPrefabCode(bool buildingProcessPrefab = false)
	{
		// In the builder or base editor, or when not defending, builder_suffix is appended
		// (nothing is added if it is unset).
		if (App.get.AppState == AppState.Builder || App.get.AppState == AppState.BaseEditor || !IsDefendState())
		{
			return string.Format("{0}{1}", Code, Properties.GetValueOrDefault("builder_suffix", string.Empty));
		}
		return Code.ToString();
	}

	protected override int GetActivationTime()
	{
		return (int)Properties.GetValueOrDefault("defence_activate_time", 0);
	}

	protected override int GetAttackRangePow2()
	{
		// Computed once; a range of 5 gives (5 + 1) squared = 36.
		if (_attackRangePow2 < 0)
		{
			_attackRangePow2 = (AttackRange + 1) * (AttackRange + 1);
		}
		return _attackRangePow2;
	}

	public override MapObjectType GetObjectType()
	{
		if (IsDefendState())
		{
			return MapObjectType.Military;
		}
		return base.GetObjectType();
	}

	private int GetPerkAuraValue(string propertyName)
	{
		Dictionary<string, object> configData = GetPerkConfigData();
		if (configData == null)
		{
			return 0;
		}
		return (int)configData.GetValueOrDefault(propertyName, 0);
	}

	private Dictionary<string, object> GetPerkConfigData()
	{
		return LibProcessor.GetConfigHeroPerkByCode(GetHeroPerkCode());
	}

	public int GetHeroPerkCode()
	{
		return (int)Properties.GetValueOrDefault("perk_code", 0);
	}

	public int DefenceModeAuraRadius
	{
		get
		{
			return GetPerkAuraValue("DefenceModeAuraRadius");
		}
	}

	public int AuraDmgIncrease
	{
		get
		{
			return GetPerkAuraValue("AuraDmgIncrease");
		}
	}

	public override int AttackRange
	{
		get
		{
			if (_attackRange >= 0)
			{
				return _attackRange;
			}
			// Buffed DefenceAttackRange divided by 40 with integer division, so 220 gives 5; the
			// result is cached while it is non-negative.
			_attackRange = GetBuffedProperty("DefenceAttackRange", 0) / 40;
			return _attackRange;
		}
	}

	protected override void AuraDmgChanged()
	{
		ResetDamage();
		base.AuraDmgChanged();
	}

	internal void SetupAuraForBuildings()
	{
		if (!App.isInstantinated || !App.get.BattleOrReplay())
		{
			return;
		}
		BattleMapView battleMapView = App.get.BattleMapView;
		if (battleMapView == null)
		{
			return;
		}
		// Squared radius so cell distances can be compared without a root; a radius of 6 gives 36.
		int num = DefenceModeAuraRadius * DefenceModeAuraRadius;
		foreach (MapObject value in battleMapView.MapObjectsGeneral.Values)
		{
			// Every object loses its previous aura bonus first, so objects now out of range, bombs
			// and buildings for which IsCrius is true all end with 0.
			value.AuraDmgIncreaseApplied(0);
			AttackerBattleMapObject attackerBattleMapObject = value as AttackerBattleMapObject;
			if (attackerBattleMapObject == null || value.GetObjectType() == MapObjectType.Bomb || attackerBattleMapObject.IsCrius())
			{
				continue;
			}
			List<Int2> objectCoords = attackerBattleMapObject.GetObjectCoords();
			for (int i = 0; i < objectCoords.Count; i++)
			{
				float distanceSquared = Position.GetDistanceSquared(objectCoords[i]);
				// One cell in range is enough; the break keeps the bonus from being applied once
				// per cell.
				if (distanceSquared <= (double)num)
				{
					attackerBattleMapObject.AuraDmgIncreaseApplied(AuraDmgIncrease);
					int val = attackerBattleMapObject.Damage + attackerBattleMapObject.GetAuraDmgIncreaseVal();
					attackerBattleMapObject.SetDamage(val);
					break;
				}
			}
		}
	}

	protected override void ScaleAndRotateLaserToTarget(Transform in_laserTransform)
	{
		// Does nothing without a damage point or when the effects controller is of another type.
		if (Target.DamagePoint != null)
		{
			CriusHeroplaceViewController criusHeroplaceViewController = EffectsController as CriusHeroplaceViewController;
			if (criusHeroplaceViewController != null)
			{
				criusHeroplaceViewController.SetGunfireLenght(Target.DamagePoint);
			}
		}
	}
}
