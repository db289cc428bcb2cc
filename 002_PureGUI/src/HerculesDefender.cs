/*
 * Targeted defender form of the Hercules unit. Damage, switching, destruction and switch delay go
 * through Hercules-specific base methods. A lazily found view controller moves the damage point to
 * the chest on entering attack and back to the shield on leaving it. It also starts the switch
 * animation when the unit enters the switch state.
 */
using UnityEngine;

public class HerculesDefender : UnitTargeted
{
	private bool m_viewControllerInited;

	private HerculesViewController m_viewController;

	public HerculesDefender()
	{
	}

	/// <summary>
	/// Until the shield is released, the hitpoint colour is the fixed Hercules colour.
	/// </summary>
	protected override Color? GetForceColor()
	{
		if (this._shieldReleased)
		{
			return base.GetForceColor();
		}
		return new Color?(GlobalConstants.HitpointsBubbleColors.HerculesSpriteColor);
	}

	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker, bool perk, Vector3 in_damageCenterPos)
	{
		base.HerculesReceiveDamage(damage, time, splash, attackerCode, attacker, perk, in_damageCenterPos);
	}

	public override string GetAnimationForSwitchingState()
	{
		return MapObject.SelectRandomAnimation(this.ActivationAnimationsList);
	}

	public override void OnEnterAttackState()
	{
		this.TryInitViewController();
		if (this.m_viewControllerInited)
		{
			this.m_viewController.SetDamagePointToChest();
		}
		base.OnEnterAttackState();
	}

	public override void OnLeaveAttackState()
	{
		this.TryInitViewController();
		if (this.m_viewControllerInited)
		{
			this.m_viewController.SetDamagePointToShield();
		}
		base.OnLeaveAttackState();
	}

	internal override void EnterSwitchState()
	{
		this.TryInitViewController();
		if (this.m_viewControllerInited)
		{
			this.m_viewController.StartPlaySwitchAnimation();
		}
	}

	internal override void LeaveSwitchState()
	{
		base.HerculesLeaveSwitchState();
	}

	public override void Clear()
	{
		this.ClearSwitchStateEffect();
		base.Clear();
	}

	protected override void ResetViewController()
	{
		this.m_viewControllerInited = false;
		this.m_viewController = null;
	}

	protected override void OnDestroyed(long time)
	{
		base.HerculesOnDestroyed(time);
	}

	protected override bool CheckIfSplashDoesntReachCoord(int x, int y)
	{
		int? squareRadius = this._squareRadius;
		// A coordinate is out of reach only when its squared distance minus one exceeds the
		// squared radius. With squared radius 9, (3,1) gives 10 - 1 = 9 and is reached. A null
		// radius reaches every coordinate.
		return (squareRadius != null) && squareRadius.Value < x * x + y * y - 1;
	}

	public override void Switch(long time)
	{
		base.HecrulesSwitch(time);
	}

	public override void DelaySwitchBegin(long time)
	{
		base.DelaySwitchBegin(time);
		base.HerculesDelaySwitchBegin(time);
	}

	private void TryInitViewController()
	{
		if (this.m_viewControllerInited)
		{
			return;
		}
		this.m_viewControllerInited = true;
		if (this.GameObject != null)
		{
			this.m_viewController = this.GameObject.GetComponent<HerculesViewController>();
		}
		// Left false when the component is absent, so later calls try the lookup again.
		this.m_viewControllerInited = (this.m_viewController != null);
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		// Forces a new lookup for the freshly instantiated object, then resets whatever controller
		// it finds.
		this.m_viewControllerInited = false;
		this.TryInitViewController();
		if (this.m_viewControllerInited)
		{
			this.m_viewController.Reset();
		}
	}
}
