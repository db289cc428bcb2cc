/*
 * Inspector tuning values for lab visuals: state colors, curves, alpha multipliers, timings and
 * wave sizes. StatueViewController reads RotateSpeedMultiplier as degrees per second at full
 * speed, and WorkingRotationChangeSpeed as the fraction of that speed gained or lost per second.
 */
using UnityEngine;

public class TechLabViewPropHolder : MonoBehaviour
{
    public Color IdleColor;
    public Color EntityColor;
    public Color ImpulseColor;
    public Color SpiritColor;
    public Color ShadowColor;
    public AnimationCurve LensGlowFocus;
    public AnimationCurve RotateSpeedMultiplierCurve;
    public float RingInearAlphaMultiplier = 0.5f;
    public float GlowAlphaMultiplier = 0.5f;
    public float ProjectorGlowOffsetSpeed = 1f;
    public float Color1AlphaMultiplier = 0.5f;
    public float DropFadeInAnimationTime = 1f;
    public float RotateSpeedMultiplier = 1f;
    public float EnergyExplosionTime = 9.8f;
    public float GodRayParticleSpeed = -3f;
    public float GodRayParticlePosReclaim = 7f;
    public float GodRayParticlePosDrop;
    public float GodRayParticleEmissionRateDrop = 50f;
    public float WorkingRotationChangeSpeed = 0.25f;
    public float SmallWaveSize = 3f;
    public float MiddleWaveSize = 4f;
    public float BigWaveSize = 5f;
}
