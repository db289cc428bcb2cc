/*
 * Gatling tower that scatters each shot to a pseudo-random cell around its splash coordinate. The
 * generator is seeded from the shot time relative to battle start, so the same time always yields
 * the same cell. The bullet destination, the splash coordinate list and the damage effect position
 * all come from GetSpecialSplashCoord. The trace effect view controller is looked up lazily, once
 * per instantiation.
 */
using System.Collections.Generic;
using LibPVP;
using UnityEngine;

public class Gatling : AttackerBattleMapObject
{
	private bool m_viewControllerInited;

	private GatlingTowerViewController m_viewController;

	private int _radiusRemainder;

	public Gatling()
	{
	}

	/// <summary>
	/// The flag is set before the lookup, so a missing component is not searched for again until
	/// AfterInstantiate clears the flag.
	/// </summary>
	private void TryInitIonCannonViewController()
	{
		if (this.m_viewControllerInited)
		{
			return;
		}
		this.m_viewControllerInited = true;
		if (this.GameObject != null)
		{
			this.m_viewController = this.GameObject.GetComponent<GatlingTowerViewController>();
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		this.m_viewControllerInited = false;
	}

	protected override void ScaleAndRotateLaserToTarget(Transform in_laserTransform)
	{
		if (this.Target.DamagePoint != null)
		{
			this.TryInitIonCannonViewController();
			if (this.m_viewController != null)
			{
				this.m_viewController.SetupTraceEffect(this.Target.DamagePoint.position);
			}
		}
	}

	protected override void FillSplashCoords(int reductionCoeff, int splashRadius = -1, int damage = -1)
	{
		this._splashCoords.Clear();
		// Only one splash cell is kept, and it receives the full Damage; the reductionCoeff and
		// damage arguments are not used.
		this._splashCoords.Add(this.GetSpecialSplashCoord(this.LastActionAt, splashRadius), this.Damage);
	}

	protected Int2 GetSpecialSplashCoord(long time, int splashRadius = -1)
	{
		if (splashRadius == -1)
		{
			splashRadius = this.SplashRadius;
		}
		// Reseeding from the elapsed time on every call makes the offset reproducible for a given
		// time. An elapsed time of zero is replaced by a fixed nonzero seed.
		uint num = (uint)(time - BattleLogBuilder.Instance().BattleStartedTime);
		if (num == 0u)
		{
			num = 5489u;
		}
		MersenneTwister mersenneTwister = new MersenneTwister(num);
		if (this._radiusRemainder == 0)
		{
			// This is computed only while the field is zero. An even radius therefore recomputes 0
			// on each call, while an odd one keeps 1: radius 3 passes bounds -3 and 4.
			this._radiusRemainder = splashRadius % 2;
		}
		// The first draw is discarded before the two offsets are taken.
		mersenneTwister.Next();
		int x = mersenneTwister.Next(-splashRadius, splashRadius + this._radiusRemainder);
		int y = mersenneTwister.Next(-splashRadius, splashRadius + this._radiusRemainder);
		return new Int2(this.splashCoord.x + x, this.splashCoord.y + y, true);
	}

	protected override Vector3 GetBulletDestinationSpecial(Vector3 defaultValue, int bulletIndex)
	{
		// Uses the pending action's time when there is one, so the bullet flies to the cell that
		// time will select.
		Vector3 vector_XZ = this.GetSpecialSplashCoord((this.NextAction != null) ? this.NextAction.At : this.LastActionAt, this.SplashRadius).ToVector3_XZ();
		vector_XZ.y = defaultValue.y;
		return vector_XZ;
	}

	protected override bool BulletDestinationSpecial()
	{
		return true;
	}

	public override void InstantiateDamageEffectAnyway(bool useInPos = false, Vector3 inPos = default(Vector3), Transform targetTransform = null, bool prolongEffect = false)
	{
		Vector3 vector_XZ = this.splashCoord.ToVector3_XZ();
		// Only the first splash cell is used; if the list is empty, splashCoord is used instead.
		foreach (KeyValuePair<Int2, int> current in this._splashCoords)
		{
			vector_XZ = current.Key.ToVector3_XZ();
			break;
		}
		float num = 1f;
		int num2 = this.GetAISortId();
		if (this.Target != null)
		{
			num2 = this.Target.GetAISortId();
			num = this.Target.Width;
			if (this.Target.IsFlying && this.Target.DamagePoint != null)
			{
				vector_XZ.y = this.Target.DamagePoint.position.y;
			}
		}
		this.InstantiateDamageEffect(vector_XZ, num, num2, targetTransform, 0f, false);
	}
}
