/*
 * Tilts a building away from a hit and shakes it while the tilt decays, and spawns a damage effect
 * whenever health drops into a lower band. TryInitImpl builds the amplitude animation over
 * Setup.RecoveryTimeSec and a looping jolt phase over the holder's JoltingTimeSec. SetDamageImpl
 * chooses the band and the tilt axis, UpdateImpl composes the rotation each frame, and completion
 * restores the start rotation. Setup must be assigned before the first SetDamage.
 */
using System;
using UnityEngine;

public class UniversalDamageViewControllerForBuilding : UniversalDamageViewControllerBase
{
    [NonSerialized]
    public UniversalDamageHolder.UniversalDamageBuildingSetup Setup;
    private AnimationControllerLinear m_joltingLoopAnimation;

    private Vector3 m_hitRotationVector;
    private Quaternion m_startRotation;

    private float m_startDamageAmplitude;

    private Transform m_transform;

    private int m_currentHealthPointStepIntervalIndex;
    private float m_currentIntervalEndValue;
    private float m_currentIntervalStartValue;
    /// <summary>
    /// Width of one band in normalized HP; with HealthPointStepCount 2 it is 1/3.
    /// </summary>
    private float m_healthPointStepIntervalLenght = 1.0f;

    protected override void OnDisableImpl()
    {
        m_joltingLoopAnimation = null;
        m_transform = null;
    }

    protected override void TryInitImpl()
    {
        m_damageAmplitudeAnimation = new AnimationControllerEasingIn(Setup.RecoveryTimeSec, AnimationControllerValueBase.LOOP_MODE.ONCE, EasingType.Cubic);
        m_damageAmplitudeAnimation.IsReverseAnimation = true;

        m_joltingLoopAnimation = new AnimationControllerLinear(SubsystemMgrBase<UniversalDamageMgr>.instance.GetHolder().JoltingTimeSec, AnimationControllerValueBase.LOOP_MODE.LOOP, 0.0f, 1.0f);

        m_transform = transform;
        // Starting at the top band index means the first drop into any lower band spawns the
        // effect.
        m_currentHealthPointStepIntervalIndex = Setup.HealthPointStepCount;
        m_healthPointStepIntervalLenght = 1f / (Setup.HealthPointStepCount + 1);
        // Captured once per initialization; each frame's rotation is built from it, so tilts never
        // add up.
        m_startRotation = m_transform.localRotation;
    }

    protected override void SetDamageImpl(Vector3 in_damageDirection, float in_damagePower, float in_normalizedHpLeft)
    {
        if (in_normalizedHpLeft < 1f && in_normalizedHpLeft >= 0f)
        {
            // Recomputes only when HP leaves the cached band (end, start], and both bounds start
            // at 0. Example with width 1/3: HP 0.5 gives index floor(1.5) = 1, so the band is
            // 0.333 to 0.667, and 1 < 2 spawns the effect. HP 0.4 then stays in the band and is
            // skipped. HP 0.2 gives index 0 and spawns the effect again.
            if (in_normalizedHpLeft <= m_currentIntervalEndValue || in_normalizedHpLeft > m_currentIntervalStartValue)
            {
                int curIntervalIndex = Mathf.FloorToInt(in_normalizedHpLeft / m_healthPointStepIntervalLenght);

                m_currentIntervalEndValue = curIntervalIndex * m_healthPointStepIntervalLenght;
                m_currentIntervalStartValue = (curIntervalIndex + 1) * m_healthPointStepIntervalLenght;

                if (curIntervalIndex < m_currentHealthPointStepIntervalIndex)
                {
                    ObjectsPool.instance.request_effect_instantiation(Setup.DamageEffectName, string.Empty, transform.position, Quaternion.identity, gameObject.GetInstanceID(), null, string.Empty, 0f, false,false);
                }
                m_currentHealthPointStepIntervalIndex = curIntervalIndex;
            }
        }

        // A hit with no horizontal component gets a random horizontal direction.
        if (in_damageDirection.x == 0f && in_damageDirection.z == 0f)
        {
            Vector2 randomVector = UnityEngine.Random.insideUnitCircle;
            in_damageDirection = new Vector3(randomVector.x, 0f, randomVector.y);
        }
        else
        {
            in_damageDirection.y = 0f;
            in_damageDirection.Normalize();
        }

        // Negated and clamped; with the default limits 0.01 to 0.1, a power of 0.5 becomes -0.1
        // degrees of tilt at full amplitude.
        m_startDamageAmplitude = -Mathf.Clamp(in_damagePower, Setup.MinPower, Setup.MaxPower);
        Vector3 rotationInLocSpace = Quaternion.Inverse(m_startRotation) * in_damageDirection;
        // This axis is horizontal and perpendicular to the hit direction in local space, so the
        // rotation tips the building along the line of the hit.
        m_hitRotationVector = Vector3.Cross(Vector3.up, rotationInLocSpace);
    }

    protected override void UpdateImpl()
    {
        m_joltingLoopAnimation.Update();
        float distanceValue = m_startDamageAmplitude * m_damageAmplitudeAnimation.CurrentValue;
        float joltingAmplitude = Setup.JoltingPowerFactor * m_damageAmplitudeAnimation.CurrentValue;
        float joltingValueX = SubsystemMgrBase<UniversalDamageMgr>.instance.GetHolder().JoltingCurveNoiseX.Evaluate(m_joltingLoopAnimation.CurrentValue) * joltingAmplitude;
        float joltingValueZ = SubsystemMgrBase<UniversalDamageMgr>.instance.GetHolder().JoltingCurveNoiseY.Evaluate(m_joltingLoopAnimation.CurrentValue) * joltingAmplitude;
        Quaternion distanceRotation = Quaternion.AngleAxis(distanceValue, m_hitRotationVector);
        Quaternion joltingRotation = Quaternion.identity;
        // The jolt goes into the raw x and z components of an identity quaternion, scaled by the
        // same decaying amplitude.
        joltingRotation.x = joltingValueX;
        joltingRotation.z = joltingValueZ;

        m_transform.localRotation = m_startRotation * distanceRotation * joltingRotation;
    }

    protected override void OnDamageAnimationCompliteImpl()
    {
        if (m_transform == null)
            return;
        m_transform.localRotation = m_startRotation;
    }
}
