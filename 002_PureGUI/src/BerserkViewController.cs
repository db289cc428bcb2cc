/*
 * Drives the blades, sounds and attack traces of one hero from its animation changes.
 * OnAnimationChangeImpl sorts each new animation name into one of three cases. An attack plays its
 * paired sound and shows that attack's trace object, which LateUpdate then samples in step with
 * the attack. The idle animation name starts a timed job that grows and shrinks each blade. Any
 * other name resets everything. The base class calls the attack start and stop overrides, which
 * grow the blades at once or shrink them after a delay through a job. Each BladeAnimationHelper
 * holds one blade's scale ramp, and Update advances both helpers every frame. TryInit builds these
 * lazily, because several entry points can run before or without OnEnable. GUI mode, set by
 * OnGUISetupImpl, switches timing to unscaled time, loops the idle job, and plays the idle sounds
 * as 2D sounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BerserkViewController : EffectsControllerBase
{
    public BerserkViewControllerPropHolder PropHolder;
    public GameObject BladeObjL;
    public GameObject BladeObjR;
    public GameObject[] TraceAttackObj;
    public Animation RootAnimation;

    private bool m_isInited;
    private BladeAnimationHelper m_bladeL;
    private BladeAnimationHelper m_bladeR;
    private bool m_targetStateIsTurnOn;
    private Job m_bladesAttackWaitScaleJob;
    private Job m_bladesIdleScaleJob;
    /// <summary>
    /// Filled by TryInit from PropHolder; Dictionary.Add throws if AttackAnimationName holds a
    /// duplicate.
    /// </summary>
    private Dictionary<string, string> m_attackAnimationNameSoundNamePair = new Dictionary<string, string>(2);

    /// <summary>
    /// -1 means no attack is playing; otherwise it indexes PropHolder.TraceAttackClip,
    /// TraceAttackObj and m_attackStateList in step.
    /// </summary>
    private int m_attackAnimationIndex = -1;
    private List<AnimationState> m_attackStateList = new List<AnimationState>();
    private bool m_forGUIMode;
    private GameObject m_lastTraceObj;

    void OnEnable()
    {
        ResetToDefaults();
    }

    void OnDisable()
    {
        ResetToDefaults();
    }

    /// <summary>
    /// Both helpers exist only after TryInit, so nothing moves before the first reset or event.
    /// </summary>
    void Update()
    {
        if(m_bladeL != null && m_bladeR != null)
        {
            m_bladeL.UpdateScale();
            m_bladeR.UpdateScale();
        }
    }

    /// <summary>
    /// This runs after the Animation component has advanced, so the trace object is posed at the
    /// attack state's current time on every frame.
    /// </summary>
    void LateUpdate()
    {
        if (m_attackAnimationIndex >= 0)
        {
            if(PropHolder.TraceAttackClip[m_attackAnimationIndex] != null)
            {
                var time = m_attackStateList[m_attackAnimationIndex].time;
                PropHolder.TraceAttackClip[m_attackAnimationIndex].SampleAnimation(TraceAttackObj[m_attackAnimationIndex], time);                  
            }
        }
    }

    /// <summary>
    /// Stops both blade jobs, snaps both blades to zero scale and hides the last trace; the attack
    /// index and GUI mode are left as they are.
    /// </summary>
    public void ResetToDefaults()
    {
        TryInit();

        JobHelper.kill_job(m_bladesAttackWaitScaleJob);
        m_bladesAttackWaitScaleJob = null;

        JobHelper.kill_job(m_bladesIdleScaleJob);
        m_bladesIdleScaleJob = null;

        m_targetStateIsTurnOn = false;
        m_bladeL.ResetToDefaults();
        m_bladeR.ResetToDefaults();

        if (m_lastTraceObj != null)
            m_lastTraceObj.SetActive(false);
    }

    /// <summary>
    /// Resetting first stops any jobs, so the idle job starts from a clean state in GUI timing.
    /// </summary>
    public override void OnGUISetupImpl(MapObject in_mapObject)
    {
        base.OnGUISetupImpl(in_mapObject);
        
        ResetToDefaults();
        m_forGUIMode = true;

        StartSpecialIdleAnimation();
    }

    public override void StartAttackContinuousffectsImpl()
    {
        WaitScaleBlade(true);
    }

    public override void StopAttackContinuousffectsImpl()
    {
        WaitScaleBlade(false);
    }

    /// <summary>
    /// With no App instance the event is ignored, and no init or reset happens.
    /// </summary>
    public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
    {
        if (MonoSingleton<App>.isInstantinated == false)
            return;

        TryInit();

        if (m_lastTraceObj != null)
            m_lastTraceObj.SetActive(false);

        m_attackAnimationIndex = -1;

        if (m_attackAnimationNameSoundNamePair.ContainsKey(animationName) == true)
        {
            PlaySound(m_attackAnimationNameSoundNamePair[animationName], false);
            // IndexOf returns the first match, so PropHolder.AttackAnimationName must line up with
            // TraceAttackObj, TraceAttackClip and the sound names.
            m_attackAnimationIndex = System.Array.IndexOf(PropHolder.AttackAnimationName, animationName);

            m_lastTraceObj = TraceAttackObj[m_attackAnimationIndex];
            if( m_lastTraceObj != null)
                m_lastTraceObj.SetActive(true);
        }
        else if(animationName == PropHolder.BladeIbleAnimationName)
        {
            // The early return skips the reset, so the previous trace is already hidden and the
            // idle job restarts.
            StartSpecialIdleAnimation();
            return;
        }
        else
        {
            ResetToDefaults();
        }
    }

    /// <summary>
    /// Runs once; AttackAnimationSoundName must be at least as long as AttackAnimationName, and
    /// each attack name is looked up in RootAnimation.
    /// </summary>
    private void TryInit()
    {
        if(m_isInited)
            return;

        m_isInited = true;
        m_bladeL = new BladeAnimationHelper(BladeObjL);
        m_bladeR = new BladeAnimationHelper(BladeObjR);

        for(int i = 0, count = PropHolder.AttackAnimationName.Length; i < count; ++i)
        {
            m_attackAnimationNameSoundNamePair.Add(PropHolder.AttackAnimationName[i], PropHolder.AttackAnimationSoundName[i]);
        }

        for (int i = 0, count = PropHolder.AttackAnimationName.Length; i < count; ++i)
        {
            m_attackStateList.Add(RootAnimation[PropHolder.AttackAnimationName[i]]);
        }
    }

    /// <summary>
    /// A repeated request for the same target state is ignored; a new target kills any pending
    /// delay job before starting another.
    /// </summary>
    private void WaitScaleBlade(bool in_isTurnOn)
    {
        TryInit();

        if (m_targetStateIsTurnOn == in_isTurnOn)
            return;
        
        m_targetStateIsTurnOn = in_isTurnOn;

        JobHelper.kill_job(m_bladesAttackWaitScaleJob);
        m_bladesAttackWaitScaleJob = Job.make(WaitScaleBladeJob(in_isTurnOn));
    }

    /// <summary>
    /// Turning off waits BladeTurnOffScaleDelay seconds before shrinking, while turning on starts
    /// at once; each change plays its sound as a 3D sound.
    /// </summary>
    private IEnumerator WaitScaleBladeJob(bool in_isTurnOn)
    {
        if(in_isTurnOn == false)
        {
            yield return new WaitForSeconds(PropHolder.BladeTurnOffScaleDelay);
        }

        PlaySound(in_isTurnOn == false ? PropHolder.BladeTurnOffSoundName : PropHolder.BladeTurnOnSoundName, false);

        m_bladeL.StartMove(in_isTurnOn, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
        m_bladeR.StartMove(in_isTurnOn, PropHolder.BladeScaleTimeLenght, m_forGUIMode);

        // The job drops its own reference once the blades have started moving.
        JobHelper.kill_job(m_bladesAttackWaitScaleJob);
        m_bladesAttackWaitScaleJob = null;
    }

    /// <summary>
    /// Any running idle job is replaced, so its timeline restarts from zero.
    /// </summary>
    public void StartSpecialIdleAnimation()
    {
        if (m_bladesIdleScaleJob != null)
            JobHelper.kill_job(m_bladesIdleScaleJob);
        m_bladesIdleScaleJob = Job.make(StartSpecialIdleAnimationJob());
    }
    /// <summary>
    /// The timeline is as long as RootAnimation's default clip; each blade grows after IdleBladeOnX
    /// seconds and shrinks after IdleBladeOffX, e.g. with length 3, OnL 0.5 and OffL 2 the left
    /// blade grows at 0.5 s and shrinks at 2 s.
    /// </summary>
    private IEnumerator StartSpecialIdleAnimationJob()
    {   
        m_bladeL.ResetToDefaults();
        m_bladeR.ResetToDefaults();
        
        float currentTime = 0;
        var bladeOnL = false;
        var bladeOnR = false;
        var bladeOffL = false;
        var bladeOffR = false;
        var animationTimeLenght = RootAnimation[RootAnimation.clip.name].length;

        while(currentTime < animationTimeLenght)
        {
            var dt = !m_forGUIMode ? Time.deltaTime : Time.unscaledDeltaTime;
            currentTime += dt;

            // The off time is checked only after the on step has fired on an earlier frame, so a
            // blade never shrinks before it has grown.
            if(bladeOnL == false)
            {
                if(currentTime > PropHolder.IdleBladeOnL)
                {
                    bladeOnL = true;
                    m_bladeL.StartMove(true, PropHolder.BladeScaleTimeLenght, m_forGUIMode);

                    if(m_forGUIMode == true)
                        PlaySound(PropHolder.BladeTurnOnSoundName, m_forGUIMode);
                }
            }
            else if(bladeOffL == false)
            {
                if(currentTime > PropHolder.IdleBladeOffL)
                {
                    bladeOffL = true;
                    m_bladeL.StartMove(false, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
                    if(m_forGUIMode == true)
                       PlaySound(PropHolder.BladeTurnOffSoundName, m_forGUIMode);
                }
            }

            if(bladeOnR == false)
            {
                if(currentTime > PropHolder.IdleBladeOnR)
                {
                    bladeOnR = true;
                    m_bladeR.StartMove(true, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
                    if(m_forGUIMode == true)
                        PlaySound(PropHolder.BladeTurnOnSoundName, m_forGUIMode);
                }
            }
            else if(bladeOffR == false)
            {
                if(currentTime > PropHolder.IdleBladeOffR)
                {
                    bladeOffR = true;
                    m_bladeR.StartMove(false, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
                    if(m_forGUIMode == true)
                        PlaySound(PropHolder.BladeTurnOffSoundName, m_forGUIMode);
                }
            }

            // In GUI mode the time wraps by one clip length and all four steps re-arm, so the loop
            // keeps running; otherwise the job ends once the clip length has passed.
            if(m_forGUIMode == true)
            {
                if(currentTime > animationTimeLenght)
                {
                    currentTime -= animationTimeLenght;
                    bladeOnL = false;
                    bladeOnR = false;
                    bladeOffL = false;
                    bladeOffR = false;
                }
            }
            yield return null;
        }
    }    

    /// <summary>
    /// GUI mode plays sounds as 2D sounds; all other calls play them as 3D sounds at this
    /// transform.
    /// </summary>
    private void PlaySound(string in_soundName, bool in_is2Dsound)
    {
        if (in_is2Dsound)
            MasterAudioHelper.Play2DSound(in_soundName);
        else
            MasterAudioHelper.Play3DSound(in_soundName, this.transform);
    }

    /// <summary>
    /// Ramps one blade's x scale between 0 and 1 and keeps the blade object active only while its
    /// scale is above zero.
    /// </summary>
    private class BladeAnimationHelper
    {
        public BladeAnimationHelper(GameObject in_bladeObj)
        {
            m_bladeObj = in_bladeObj;
            m_bladeTransform = in_bladeObj.transform;
            m_currentBladeScale = 0;
            m_targetStateIsTurnOn = false;

            if(m_bladeTransform != null)
                SetScale(0);
        }

        public void ResetToDefaults()
        {
            m_targetStateIsTurnOn = false;

            if (m_bladeTransform != null)
                SetScale(0);

            m_scaleDone = true;
            m_forGUIMode = false;
            m_startBladeScale = 0;
            m_scaleTimeLeft = 0;
            m_bladeScaleTimeLenght = 0;
        }

        /// <summary>
        /// The ramp runs from the start scale to the target as time runs out, e.g. length 0.4,
        /// start 0, target 1 and 0.1 s left gives Lerp(1, 0, 0.25) = 0.75; at zero time left it
        /// snaps to the target and stops.
        /// </summary>
        public void UpdateScale()
        {            
            if(m_scaleDone)
                return;

            var targetScale = m_targetStateIsTurnOn == true ? 1f : 0;

            if(m_scaleTimeLeft > 0)
            {
                var dt = !m_forGUIMode ? Time.deltaTime : Time.unscaledDeltaTime;

                m_scaleTimeLeft -= dt;

                SetScale(Mathf.Lerp(targetScale, m_startBladeScale, m_scaleTimeLeft / (float)m_bladeScaleTimeLenght));
            }
            else
            {
                m_scaleDone = true;
                SetScale(targetScale);
            }
        }

        /// <summary>
        /// A move toward the current target is ignored; a reversal starts from the current scale
        /// but still takes the full length, and a zero length snaps on the next update without
        /// dividing.
        /// </summary>
        public void StartMove(bool in_isTurnOn, float in_bladeScaleTimeLenght, bool in_forGUIMode)
        {
            if (m_targetStateIsTurnOn == in_isTurnOn)
                return;

            m_targetStateIsTurnOn = in_isTurnOn;
            m_scaleDone = false;
            m_forGUIMode = in_forGUIMode;
            m_startBladeScale = m_currentBladeScale;
            m_scaleTimeLeft = in_bladeScaleTimeLenght;
            m_bladeScaleTimeLenght = in_bladeScaleTimeLenght;
        }

        /// <summary>
        /// Stores the scale, applies it on x only, and hides the blade at zero.
        /// </summary>
        public void SetScale(float in_scale)
        {
            m_currentBladeScale = in_scale;
            m_bladeTransform.localScale = new Vector3(in_scale, 1, 1);
            m_bladeObj.SetActive(m_currentBladeScale > 0);
        }

        /// <summary>
        /// Reapplies the stored scale and visibility without changing them.
        /// </summary>
        public void CommitScale()
        {
            m_bladeTransform.localScale = new Vector3(m_currentBladeScale, 1, 1);
            m_bladeObj.SetActive(m_currentBladeScale > 0);
        }

        private bool m_scaleDone = true;
        private GameObject m_bladeObj;
        private Transform m_bladeTransform;
        private float m_currentBladeScale;
        private bool m_targetStateIsTurnOn;

        private bool m_forGUIMode;
        private float m_startBladeScale;
        private float m_scaleTimeLeft;
        private float m_bladeScaleTimeLenght;
    }
}
