/*
 * Buffs friendly units in its splash area. Each unit hit gets perk data that runs until one attack
 * interval plus 100 past the current time. That perk data applies percentage increases to damage
 * and move speed. Both percentages come from buffed config and are cached after the first nonzero
 * read. On instantiate, the view controller is started with the perk's total lifetime in seconds.
 */
using UnityEngine;

public class StimpackPerk : FriendlySplashPerk
{
	private int _damageIncrease;

	private int _moveSpeedIncrease;

	private const int _attackDurationAddition = 100;

	private bool m_viewControllerInited;

	private PerkStimpackViewController m_viewController;

	protected override bool UnitCanNOTBeTarget(Unit unit)
	{
		// Undeployed units, perks, destroyed units, heroes with their hero perk active, and units
		// ignoring all damage are excluded.
		if (!unit.IsDeployed || unit is Perk || unit.IsDestroyed || (unit is Hero && (unit as Hero).HeroPerkActive) || unit.IgnoreAllDamage())
		{
			return true;
		}
		return false;
	}

	public int DamageIncrease
	{
		get
		{
			// Zero doubles as "not loaded", so a configured value of 0 is read from config again
			// on every access.
			if (_damageIncrease != 0)
			{
				return _damageIncrease;
			}
			_damageIncrease = Config.GetBuffedValueForItem(ClassId, "DamageIncrease", Properties, !IsDefender());
			return _damageIncrease;
		}
	}

	public int MoveSpeedIncrease
	{
		get
		{
			if (_moveSpeedIncrease != 0)
			{
				return _moveSpeedIncrease;
			}
			_moveSpeedIncrease = Config.GetBuffedValueForItem(ClassId, "MoveSpeedIncrease", Properties, !IsDefender());
			return _moveSpeedIncrease;
		}
	}

	protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
	{
		// The perk data lasts until time + AttackSpeed + 100. With time 5000 and AttackSpeed 1000,
		// that is 6100.
		long arg = time + AttackSpeed + 100;
		foreach (Int2 key in _targetsCoords.Keys)
		{
			if (!_splashCoords.ContainsKey(key))
			{
				continue;
			}
			for (int i = 0; i < _targetsCoords[key].Count; i++)
			{
				Unit unit = _targetsCoords[key][i] as Unit;
				if (unit != null)
				{
					int aISortId = unit.GetAISortId();
					// Target is set for each unit so DoDamage, which is empty here, acts on it.
					// Target is cleared after the loop.
					base.Target = unit;
					DoDamage(time, favouriteTarget);
					if (unit.DamagePoint != null)
					{
						InstantiateDamageEffect(unit.DamagePoint.position, unit.Width, aISortId, unit.DamagePoint);
					}
					unit.AddPerkData(this, arg, ApplyPerk);
				}
			}
		}
		base.Target = null;
	}

	protected virtual void DoDamage(long time, MapObjectType favouriteTarget)
	{
	}

	public override void ApplyPerk(MapObject target)
	{
		base.ApplyPerk(target);
		Unit unit = target as Unit;
		if (unit != null)
		{
			unit.SetDamage(GetBuffedDamage(unit.Damage));
			unit.SetMoveSpeed(GetBuffedSpeed(unit.MoveSpeed));
		}
	}

	protected virtual int GetBuffedSpeed(int speed)
	{
		// This is integer percentage math, so results truncate. Speed 200 with 25 gives 250, and
		// 15 with 10 gives 15 + 1 = 16.
		return speed + speed * MoveSpeedIncrease / 100;
	}

	protected virtual int GetBuffedDamage(int dmg)
	{
		return dmg + dmg * DamageIncrease / 100;
	}

	private void TryInitViewController()
	{
		if (!m_viewControllerInited)
		{
			m_viewControllerInited = true;
			if (GameObject != null)
			{
				m_viewController = GameObject.GetComponent<PerkStimpackViewController>();
			}
			// If the component is missing, the flag is cleared again, so the lookup is retried on
			// the next call.
			m_viewControllerInited = m_viewController != null;
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		m_viewControllerInited = false;
		TryInitViewController();
		if (!(m_viewController == null))
		{
			// The product is taken in long so a large AttackSpeed × AttacksBeforeDie cannot
			// overflow int. AttackSpeed 1000, AttacksBeforeDie 5 and ActivationTime 500 give 5500,
			// which becomes 5 after integer division.
			long num = (long)AttackSpeed * (long)AttacksBeforeDie + ActivationTime;
			m_viewController.StartPerk(num / 1000);
		}
	}

	protected override void ResetViewController()
	{
		m_viewControllerInited = false;
		m_viewController = null;
	}

	protected override Quaternion GetDamageEffectRotation(Vector3 direction)
	{
		return Quaternion.identity;
	}
}
