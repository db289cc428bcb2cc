/*
 * Holds the particle systems, per-state particle objects and colors of a hero-place effect, so a
 * controller can restyle a spawned instance.
 */
using UnityEngine;

public class HeroplaceEffectTransformHolder : MonoBehaviour
{
    public ParticleSystem PlateCircleParticle;
    public ParticleSystem UpCircleParticle;

    public GameObject HealParticleObj;
    public GameObject UpgradeParticleObj;
    public GameObject SleepParticleObj;

    public Color HealColor;
    public Color UpgradeColor;
    public Color SleepColor;
}
