/*
 * Holds references to the laser effect's parts, which the controller finds after instantiating it.
 */
using UnityEngine;

public class LaserShotEffectTransformHolder : MonoBehaviour {
	public Transform GlowGroupTransform;
	public GameObject ShotGlow;
	public GameObject ShotBlink;
	public GameObject Ray;
	public GameObject DamageParticle;
}
