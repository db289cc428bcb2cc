/*
 * Holds force-touch state received as strings and turns it into thresholds and delays. String
 * handlers parse the current force, the maximum force and availability. NormalizedForce divides
 * the first by the second. Force touch counts as active at 25% of maximum.
 * BroadcastForceTouchIfNeeded raises ForceTouch once until ResetLastForceTouch clears it. The
 * delay getters blend between the constant limits by normalized force, with fixed defaults when
 * force touch is unavailable.
 */
using System;
using System.Globalization;
using UnityEngine;

public class iOSForceTouchSingleton : MonoSingleton<iOSForceTouchSingleton>
{
	public static readonly float FORCE_TOUCH_THRESHOLD = 0.25f;

	public const float FORCE_TOUCH_UI_SPEEDUP_COEFF = 0.2f;

	public const float FORCE_TOUCH_MAX_SPEEDUP_COEFF = 0.3f;

	public const float FORCE_TOUCH_MIN_SPEEDUP_COEFF = -0.1f;

	public const float FORCE_TOUCH_MAX_PRE_DELAY = 0.15f;

	public const float FORCE_TOUCH_MIN_PRE_DELAY = 0.01f;

	public const float FORCE_TOUCH_MAX_IDLE_DELAY = 0.5f;

	public const float FORCE_TOUCH_MIN_IDLE_DELAY = 0.1f;

	private float current_force;

	/// <summary>
	/// Starts at 1, so before any maximum arrives the normalized force equals the raw force.
	/// </summary>
	private float maximumPossibleForce = 1f;

	private bool available;

	/// <summary>
	/// Holds the normalized force at the first broadcast; while set, further broadcasts are
	/// suppressed.
	/// </summary>
	private float? _lastForceTouch;

	public event Action<Vector3, float> ForceTouch;

	public float AbsoluteForce
	{
		get
		{
			return this.current_force;
		}
	}

	public float NormalizedForce
	{
		get
		{
			return this.current_force / this.maximumPossibleForce;
		}
	}

	public bool IsForceTouchActive
	{
		get
		{
			return this.NormalizedForce >= iOSForceTouchSingleton.FORCE_TOUCH_THRESHOLD;
		}
	}

	public bool IsForceTouchAvailable
	{
		get
		{
			return this.available;
		}
	}

	private void __unity_message_set_force(string force)
	{
		float num = 0f;
		// Invariant culture keeps a decimal point working under any device locale; an unparsable
		// string leaves the previous force unchanged.
		if (float.TryParse(force, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
		{
			this.current_force = num;
		}
	}

	public bool ForceTouchAvailableAndActive
	{
		get
		{
			return this.IsForceTouchAvailable && this.IsForceTouchActive;
		}
	}

	public void ResetLastForceTouch()
	{
		this._lastForceTouch = null;
	}

	public void BroadcastForceTouchIfNeeded(Vector3 hit)
	{
		// Fires at most once per gesture, when force touch is available and at least 25% of
		// maximum. Example: a force of 3 with a maximum of 6 gives 0.5, so it fires with 0.5.
		if (this._lastForceTouch == null && this.ForceTouchAvailableAndActive)
		{
			this._lastForceTouch = new float?(this.NormalizedForce);
			if (this.ForceTouch != null)
			{
				this.ForceTouch(hit, this._lastForceTouch.Value);
			}
		}
	}

	private void __unity_message_set_maximum_force(string maximum_force)
	{
		float num = 0f;
		if (float.TryParse(maximum_force, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
		{
			this.maximumPossibleForce = num;
		}
	}

	private void __unity_message_set_force_touch_available(string force_touch_available)
	{
		zalleZo.Info(this, "Force touch available: " + force_touch_available);
		// Only the exact string "1" marks force touch available; anything else, including null,
		// marks it unavailable.
		this.available = (!string.IsNullOrEmpty(force_touch_available) && force_touch_available == "1");
	}

	internal float GetUITouchSpeedUpDelay()
	{
		if (!this.IsForceTouchAvailable)
		{
			return 0f;
		}
		// Shrinks linearly from 0.2 at no pressure to 0 at full pressure; at 0.5 it gives 0.1.
		return (1f - this.NormalizedForce) * 0.2f;
	}

	internal float GetTouchSpeedUpDelay()
	{
		if (!this.IsForceTouchAvailable)
		{
			return 0f;
		}
		// Blends 0.3 at no pressure to -0.1 at full pressure; at 0.5 it gives 0.15 - 0.05 = 0.1.
		// It goes negative above 0.75.
		return (1f - this.NormalizedForce) * 0.3f + this.NormalizedForce * -0.1f;
	}

	internal float GetTouchPreIdleDelay()
	{
		if (!this.IsForceTouchAvailable)
		{
			return 0.15f;
		}
		// Blends 0.15 down to 0.01; at 0.5 it gives 0.075 + 0.005 = 0.08. Without force touch it
		// returns the 0.15 maximum.
		return (1f - this.NormalizedForce) * 0.15f + this.NormalizedForce * 0.01f;
	}

	internal float GetTouchIdleDelay()
	{
		if (!this.IsForceTouchAvailable)
		{
			return 0.5f;
		}
		// Blends 0.5 down to 0.1; at 0.5 it gives 0.25 + 0.05 = 0.3. Without force touch it
		// returns the 0.5 maximum.
		return (1f - this.NormalizedForce) * 0.5f + this.NormalizedForce * 0.1f;
	}
}
