/*
 * Animates a turret's missile bones one attack at a time. Each attack restarts the fire effect and
 * launches a coroutine that drives the next bone's local z along MissleAnimationCurve, cycling
 * through the bones in order. Each bone's state lives in a MissleBoneStructHelper struct held in a
 * list, so every change is made on a copy and written back. Enabling the component kills all
 * running animations and returns the bones to z 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissleTurretViewController : EffectsControllerBase 
{
    public Transform[] BoneMissleTransforms;
    public AnimationCurve MissleAnimationCurve;
    public GameObject FireEffectObj;

    private int nextMissleBoneIndex;
    private List<MissleBoneStructHelper> m_strictHelperList = new List<MissleBoneStructHelper>();
    private float m_missleAnimationTimeLenght;

    private void Awake()
    {
        foreach (Transform boneTransform in BoneMissleTransforms)
        {
            MissleBoneStructHelper newHelper = new MissleBoneStructHelper(boneTransform);
            m_strictHelperList.Add(newHelper);
        }
        
        // The animation length is the last key's time, so the curve needs at least one key.
        m_missleAnimationTimeLenght = MissleAnimationCurve.keys[MissleAnimationCurve.length - 1].time;
    }

    void OnEnable()
    {
        ResetAll();
    }

    IEnumerator StartMissleAnimation(MissleBoneStructHelper in_helper)
    {
        float currentAnimationTime = 0.0f;

        // Only z is animated; x and y keep their values from the start of the animation.
        Vector3 cacheLocalPos = in_helper.boneTransform.localPosition;
        while(currentAnimationTime < m_missleAnimationTimeLenght)
        {
            currentAnimationTime += Time.deltaTime;

            float zPos = MissleAnimationCurve.Evaluate(currentAnimationTime);
            cacheLocalPos.z = zPos;
            in_helper.boneTransform.localPosition = cacheLocalPos;

            yield return null;
        }

        // This copy was taken before the job was assigned, so here Reset only zeroes the bone's z.
        Reset(ref in_helper);
    }

    public override void StartAttackRepeatableEffectsImpl()
    {
        // Toggling off and then on restarts the effect object even when it is already active.
        FireEffectObj.SetActive(false);
        FireEffectObj.SetActive(true);

        // The struct is copied, so bs is written back to the list to keep the job for a later
        // Reset that kills that coroutine.
        MissleBoneStructHelper bs = m_strictHelperList[nextMissleBoneIndex];
        Reset(ref bs);
        bs.animationJob = Job.make(StartMissleAnimation(bs));
        m_strictHelperList[nextMissleBoneIndex] = bs;

        // Round robin: with three bones the order is 0, 1, 2, 0.
        ++nextMissleBoneIndex;

        if (nextMissleBoneIndex >= m_strictHelperList.Count)
        {
            nextMissleBoneIndex = 0;
        }
    }

    /// <summary>
    /// Kills any running job and returns the bone to local z 0; the caller must write the struct
    /// back to the list.
    /// </summary>
    private void Reset(ref MissleBoneStructHelper in_helper)
    {
        if (in_helper.animationJob != null)
        {
            in_helper.animationJob.kill();
            in_helper.animationJob = null;
        }

        Vector3 localPos = in_helper.boneTransform.localPosition;
        localPos.z = 0.0f;
        in_helper.boneTransform.localPosition = localPos;
    }

    private void ResetAll()
    {
        nextMissleBoneIndex = 0;

        FireEffectObj.SetActive(false);
        for (int i = 0; i < m_strictHelperList.Count; ++i)
        {
            MissleBoneStructHelper bs = m_strictHelperList[i];
            Reset(ref bs);
            m_strictHelperList[i] = bs;
        }
    }

    private struct MissleBoneStructHelper
    {
        public Transform boneTransform;
        public Job animationJob;

        public MissleBoneStructHelper(Transform in_transfom)
        {
            boneTransform = in_transfom;
            animationJob = null;
        }
    }
}
