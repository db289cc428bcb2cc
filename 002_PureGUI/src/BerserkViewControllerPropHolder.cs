/*
 * Holds the settings BerserkViewController reads: attack animation names with their sounds and
 * trace clips, blade timing and sounds, the idle animation name, and idle blade times.
 */
using UnityEngine;

public class BerserkViewControllerPropHolder : MonoBehaviour
{
    /// <summary>
    /// Names must be unique; AttackAnimationSoundName and TraceAttackClip are read by the same
    /// index as this array.
    /// </summary>
    public string[] AttackAnimationName;
    public string[] AttackAnimationSoundName;
    public float[] BladeTurnOnScaleDelayAttack;
    public AnimationClip[] TraceAttackClip;
    public float BladeTurnOffScaleDelay;
    public float BladeScaleTimeLenght;
    public string BladeTurnOnSoundName;
    public string BladeTurnOffSoundName;
    public string BladeIbleAnimationName;


    /// <summary>
    /// Seconds from the start of the idle job; each off time takes effect only after that blade's
    /// on time has fired.
    /// </summary>
    public float IdleBladeOnL;
    public float IdleBladeOnR;
    public float IdleBladeOffL;
    public float IdleBladeOffR;
}
