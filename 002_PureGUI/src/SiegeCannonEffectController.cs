/*
 * Animates a multi-barrel cannon. Starting or stopping continuous attack effects swings a pivot
 * between the min and max vertical angles over VerticalRotationTime, and a reversal mid-swing
 * continues from the current angle. While repeatable attack effects run, the first gun fires after
 * FirstShotDelayFromStartAttack, and one more fires every NextShotInterval until the last gun has
 * fired. Each fired gun shows its shot effect and is pushed along local z by the rollback curve.
 * When the curve ends, the gun is reset and its effect hidden. Per-gun progress lives in
 * m_GunAnimationList, which Update advances.
 */
using UnityEngine;
using System.Collections.Generic;

public class SiegeCannonEffectController : EffectsControllerBase
{
    public Transform VRotateTransform;

    public float MaxVerticalAngle = 80f;
    public float MinVerticalAngle = 50f;
    /// <summary>
    /// Seconds for a full swing between the two angles; a partial swing takes a proportional share.
    /// </summary>
    public float VerticalRotationTime = 0.8f;

    public float FirstShotDelayFromStartAttack = 0.5f;
    public float NextShotInterval = 0.3f;

    public AnimationCurve GunRollbackOffsetCurve;
    public float GunRollbackAmplitude = 1f;

    public Transform[] GunTransforms;

    public GameObject[] ShotEffectObjects;

    #region INTERNAL LOGIC
    private float m_currentVericalAngle;
    private float m_targetVericalAngle;
    /// <summary>
    /// True while swinging up toward MaxVerticalAngle, false while lowering toward
    /// MinVerticalAngle.
    /// </summary>
    private bool m_targetIsVertical;

    private float m_currentTime;
    private float m_GunRollbackAnimationTimeLenght;
    /// <summary>
    /// True when no swing is in progress; Update only rotates the pivot while this is false.
    /// </summary>
    private bool m_targetReached = true;

    private bool m_waitFirstDelay;
    private float m_currentWaitFirstDelayTime;
    /// <summary>
    /// -1 means no gun has fired in this burst; it is incremented before use, so the first shot
    /// uses index 0.
    /// </summary>
    private int m_currentActiveShotIndex = -1;
    private float m_currentTimeAfterLastShot;

    private bool m_isShotNow = false;

    /// <summary>
    /// Guns whose rollback is still playing, each with its own elapsed time.
    /// </summary>
    private List<GunAnimationStruct> m_GunAnimationList = new List<GunAnimationStruct>();
    #endregion

    bool IsShotNow
    {
        // Setting true restarts the burst: the first delay counts from zero and the gun index goes
        // back to -1. Setting false only stops Update's shooting branch.
        set
        {
            m_isShotNow = value;
            if (m_isShotNow == true)
            {
                m_waitFirstDelay = true;
                m_currentWaitFirstDelayTime = 0f;

                m_currentTimeAfterLastShot = 0f;
                m_currentActiveShotIndex = -1;
            }
        }
    }

    void Awake()
    {
        // The rollback lasts until the curve's last key, so the curve needs at least one key.
        m_GunRollbackAnimationTimeLenght = GunRollbackOffsetCurve.keys[GunRollbackOffsetCurve.length - 1].time;
    }

    void OnEnable()
    {
        ResetShotEffect();
        // Each enable starts the pivot lowered at the minimum angle, in step with
        // m_currentVericalAngle.
        VRotateTransform.localRotation = Quaternion.AngleAxis(MinVerticalAngle, Vector3.left);
        m_currentVericalAngle = MinVerticalAngle;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        //UPDATE VERTICAL ROTATION
        if (m_targetReached == false)
        {
            m_currentTime += dt;

            float lerpValue = 0f;

            // Clamps at the end so the final angle lands exactly on the target and the swing
            // stops.
            if (m_currentTime >= VerticalRotationTime)
            {
                lerpValue = 1f;
                m_targetReached = true;
            }
            else
            {
                lerpValue = m_currentTime / VerticalRotationTime;
            }

            // The swing always runs from a to b, with m_currentTime as progress along that path.
            // For example, while lowering at time 0.4 of 0.8, the angle is Lerp(80, 50, 0.5),
            // which is 65.
            float a = m_targetIsVertical ? MinVerticalAngle : MaxVerticalAngle;
            float b = m_targetIsVertical ? MaxVerticalAngle : MinVerticalAngle;

            m_currentVericalAngle = Mathf.Lerp(a, b, lerpValue);

            VRotateTransform.localRotation = Quaternion.AngleAxis(m_currentVericalAngle, Vector3.left);
        }

        if (m_isShotNow == true)
        {
            if (m_waitFirstDelay == true)
            {
                m_currentWaitFirstDelayTime += dt;

                // The first shot needs only the initial delay; the interval timer then starts from
                // zero for the next gun.
                if (m_currentWaitFirstDelayTime >= FirstShotDelayFromStartAttack)
                {
                    m_waitFirstDelay = false;

                    ++m_currentActiveShotIndex;
                    ShotEffectObjects[m_currentActiveShotIndex].SetActive(true);
                    m_GunAnimationList.Add(new GunAnimationStruct(m_currentActiveShotIndex, 0f));
                }
            }
            else
            {
                //UPDATE GUNS ROLLBACK OFFSETS
                m_currentTimeAfterLastShot += dt;
                if (m_currentTimeAfterLastShot >= NextShotInterval)
                {
                    // Firing stops after the last gun. ShotEffectObjects is indexed with the same
                    // value, so it needs at least as many entries as GunTransforms.
                    if (m_currentActiveShotIndex < GunTransforms.Length - 1)
                    {
                        m_currentTimeAfterLastShot = 0f;
                        ++m_currentActiveShotIndex;
                        ShotEffectObjects[m_currentActiveShotIndex].SetActive(true);
                        m_GunAnimationList.Add(new GunAnimationStruct(m_currentActiveShotIndex, 0f));
                    }
                }

                // Each entry's time is advanced inside the predicate, and the change persists
                // because GunAnimationStruct is a class. Finished guns return to the curve's start
                // offset and are hidden, then removed from the list.
                m_GunAnimationList.RemoveAll((GunAnimationStruct pair) =>
                {
                    pair.time += dt;
                    if (pair.time >= m_GunRollbackAnimationTimeLenght)
                    {
                        GunRollbackOffset(GunTransforms[pair.index], 0f);
                        ShotEffectObjects[pair.index].SetActive(false);
                        return true;
                    }
                    else
                    {
                        GunRollbackOffset(GunTransforms[pair.index], pair.time);
                        return false;
                    }
                });
            }
        }
    }

    #region API
    public override void StartAttackRepeatableEffectsImpl()
    {
        IsShotNow = true;
    }

    public override void StopAttackRepeatableEffectsImpl()
    {
        IsShotNow = false;
    }

    public override void StartAttackContinuousffectsImpl()
    {
        OnAttackContinuous(true);
    }

    public override void StopAttackContinuousffectsImpl()
    {
        OnAttackContinuous(false);
    }
    #endregion

    #region INTERNAL LOGIC
    private void OnAttackContinuous(bool in_start)
    {
        m_targetVericalAngle = in_start ? MaxVerticalAngle : MinVerticalAngle;
        m_targetIsVertical = in_start;

        // If the pivot already sits at the target angle, no swing starts.
        if (m_targetVericalAngle != m_currentVericalAngle)
        {
            m_targetReached = false;
            // m_targetIsVertical must be set before this call, because the time mapping reads it.
            m_currentTime = GetAnimationTimeByAngle();
        }
    }

    /// <summary>
    /// Maps the current angle to an elapsed time so a reversed move continues from where it is;
    /// e.g. angle 65 between min 50 and max 80 with time 0.8 gives 0.4 when raising.
    /// </summary>
    private float GetAnimationTimeByAngle()
    {
        float valueTime = Mathf.InverseLerp(MinVerticalAngle, MaxVerticalAngle, m_currentVericalAngle); //#1 Value 0..1

        if(m_targetIsVertical == false)
        {
            // When lowering, progress counts from the max end: angle 74 gives 0.8, which becomes
            // 0.2, so the time is 0.16 of 0.8, and Lerp(80, 50, 0.2) is 74 again.
            valueTime = 1f - valueTime;
        }

        valueTime *= VerticalRotationTime; //#2 Value 0..VerticalRotationTime

        return valueTime;
    }

    private void ResetShotEffect()
    {
        // Puts every gun still in the list back to its curve-start offset and hides its effect;
        // the list keeps its entries.
        foreach(GunAnimationStruct gunAnimationStruct in m_GunAnimationList)
        {
            GunRollbackOffset(GunTransforms[gunAnimationStruct.index], 0f);
            ShotEffectObjects[gunAnimationStruct.index].SetActive(false);
        }
    }

    private void GunRollbackOffset(Transform in_gunTransform, float in_animationTime)
    {
        // Only local z changes. A curve value of 0.5 with amplitude 2 gives z = 1, and the rest
        // position is the curve value at time 0 times the amplitude.
        float offset = GunRollbackOffsetCurve.Evaluate(in_animationTime)*GunRollbackAmplitude;

        Vector3 gunLocalPosition = in_gunTransform.localPosition;
        gunLocalPosition.z = offset;

        in_gunTransform.localPosition = gunLocalPosition;
    }

    /// <summary>
    /// A class rather than a struct, so the updates made in the RemoveAll predicate are stored in
    /// the list entries.
    /// </summary>
    private class GunAnimationStruct
    {
        public int index;
        public float time;

        public GunAnimationStruct(int in_index, float in_time)
        {
            index = in_index;
            time = in_time;
        }
    }
    #endregion
}
