/*
 * Inspector-tunable settings for a unit's view: two effect names for destruction on ground or in
 * air, plus animation curves and ranges for jet flame scaling, idle motion, height, side, spiral
 * and rotation movement. It holds data only and has no behaviour of its own.
 */
using System;
using UnityEngine;

public class MaverickViewControllerPropHolder : MonoBehaviour
{
    public String ExplosionOnGroundEffectName = "maverick_ground_destroy";
    public String ExplosionOnAirEffectName = "maverick_air_destroy";

    public AnimationCurve NoiseScaleJetCurve;
    public float SwitchJetAnimationTimeLenght = 0.416f;
    public Vector3[] JetFlameStartScale;
    public float NoiseScaleAnimationSpeed = 1.0f; 

    public AnimationCurve SpecialIdleAnimationAmpCurve;
    public float FlyAnimationReferenceTime;

    public AnimationCurve HeightVelocityCurve;
    public Vector2 HeightMulRange;

    public AnimationCurve SplineAngleCurve;
    public Vector2 SideMulRange;

    public AnimationCurve SpiralMoveAmplitudeCurve;
    public Vector2 SpiralOffsetAmplitudeRange;
    public Vector2 SpiralTurnCountRange;

    public AnimationCurve MoveRotationAngleCurve;
}
