/*
 * Inspector-set curves and durations for a boost animation; data only.
 */
using UnityEngine;

public class BoostAnimationProperties : MonoBehaviour
{
	public AnimationCurve BoostAnimationHighlightCurve;
	public AnimationCurve BoostAnimationRimHighlightCurve;
	public float attackEffectTimeLong = 1.0f;
	public float pulseHoldTimeLong = 1.0f;
}
