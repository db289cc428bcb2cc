/*
 * Limited-shot tower with two modes set by the "attack_ground" map flag: ground only, or ground
 * and air. The flag is read from the visited world in Visit state, from the opponent during battle
 * or replay, and from the player's own world otherwise. The mode picks the range property, whether
 * air targets are allowed, whether the idle turret spins and the colour of the charge effect. The
 * view controller is cached lazily, and the fill level is refreshed after instantiation, after
 * state changes and from the select tool.
 */
using UnityEngine;

public class IonCannon : TowerWithLimitedShots
{
	/// <summary>
	/// Converts config ranges to map units by integer division; an AttackRange of 400 becomes 10.
	/// </summary>
	private const int MAP_COORDINATES_SIZE_DIVIDER = 40;

	private bool m_viewControllerInited;
	private IonCannonViewController m_viewController;

	void TryInitIonCannonViewController()
	{
		if (m_viewControllerInited)
			return;

		m_viewControllerInited = true;

		if (GameObject != null)
		{
			m_viewController = GameObject.GetComponent<IonCannonViewController>();
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		m_viewControllerInited = false;
		UpdateFillLevel(false);
	}

	public override void UpdateFillLevelImpl(float in_lvl, bool in_smooth)
	{
		TryInitIonCannonViewController();

		if (m_viewController != null)
		{
			// A positive fill level shows the charge for the current mode; zero or below switches
			// the effect to DISABLE.
			if (in_lvl > 0f)
			{
				m_viewController.SetChargeValue(CanAttackAll() ? IonCannonViewController.ATTACK_TYPE_ENUM.GROUND_AND_AIR : IonCannonViewController.ATTACK_TYPE_ENUM.GROUND_ONLY, in_smooth);
			}
			else
			{
				m_viewController.SetChargeValue(IonCannonViewController.ATTACK_TYPE_ENUM.DISABLE, in_smooth);
			}
		}
	}

	/// <summary>
	/// Each mode's range is cached separately, and -1 means not computed yet. Nothing in this class
	/// resets these fields, so the first computed value is kept. For example, AttackRangeGround 300
	/// gives 300/40 = 7.
	/// </summary>
	private int _attackRangeGround = -1;
	private int _attackRangeAll = -1;
	public override int AttackRange
	{
		get
		{
			var isCanAttackAll = CanAttackAll();
			if (isCanAttackAll)
			{
				if (_attackRangeAll >= 0)
				{
					return _attackRangeAll;
				}

				_attackRangeAll = GetBuffedProperty("AttackRange", 0) / MAP_COORDINATES_SIZE_DIVIDER;
				return _attackRangeAll;
			}
			else
			{
				if (_attackRangeGround >= 0)
				{
					return _attackRangeGround;
				}

				_attackRangeGround = GetBuffedProperty("AttackRangeGround", 0) / MAP_COORDINATES_SIZE_DIVIDER;
				return _attackRangeGround;
			}
		}
	}

	public override bool CanAttackAirTargets
	{
		get
		{
			return CanAttackAll();
		}
	}

	/// <summary>
	/// Twice the range in map units, for example 7 gives 14.
	/// </summary>
	public override float GetMaxDiameter()
	{
		return AttackRange * 2;
	}

	/// <summary>
	/// An attack_ground value of 0 means the cannon can hit both ground and air.
	/// </summary>
	public bool CanAttackAll()
	{
		var owner = ClassSingleton<LibModel>.get.our_world;

		if (MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			owner = ClassSingleton<LibModel>.get.visit_world;
		}
		else if (MonoSingleton<App>.get.BattleOrReplay())
		{
			owner = ClassSingleton<LibModel>.get.opponent;
		}

		var canAttackAll = true;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(owner, () =>
		{
			canAttackAll = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "attack_ground") == 0;
		});

		return canAttackAll;
	}

	/// <summary>
	/// The turret spins while idle only in ground-and-air mode and only while shots remain.
	/// </summary>
	public override bool TurretRotationAroundOnIdle
	{
		get
		{
			return CanAttackAll() && AttacksLeftInBattle() > 0;
		}
	}

	/// <summary>
	/// Changing the attack mode sends the turret back to its idle state.
	/// </summary>
	internal override void OnSwitchAttackType()
	{
		SetState(new TurretIdleState(this));
	}

	public override void OnStateChanged()
	{
		base.OnStateChanged();
		// Runs after the base handling, so the charge effect reflects the new state.
		UpdateFillLevel(true);
	}

	/// <summary>
	/// Once no shots remain, the turret stops rotating.
	/// </summary>
	public override void RotateTurret(long time)
	{
		if (AttacksLeftInBattle() > 0)
		{
			base.RotateTurret(time);
		}
	}

	protected override void StopAnimation()
	{
	}

	/// <summary>
	/// The ray is scaled by the view controller toward the target's damage point. Nothing happens
	/// if the target has no damage point or there is no controller.
	/// </summary>
	protected override void ScaleAndRotateLaserToTarget(Transform in_laserTransform)
	{
		if (Target.DamagePoint != null)
		{
			TryInitIonCannonViewController();

			if (m_viewController != null)
			{
				m_viewController.ScaleRayToTarget(Target.DamagePoint.position);
			}
		}
	}

	public override void UpdateFillLevelBySelectTool()
	{
		UpdateFillLevel(true);
	}
}
