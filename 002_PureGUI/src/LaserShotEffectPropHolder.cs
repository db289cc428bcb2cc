/*
 * Holds the effect prefab, opacity curves, cycle timings and sound name that the laser shot
 * controller reads.
 */
using UnityEngine;

public class LaserShotEffectPropHolder : MonoBehaviour {
	public GameObject LaserShotEffectTransformHolderObj;

	public AnimationCurve GlowOpacityCurve;
	public AnimationCurve RayAndBlinkOpacityCurve;

	public float AttackTimeInterval;
	public float EffectAnimationDelayFromStartAttack;

    public string ShotSoundName;
}
