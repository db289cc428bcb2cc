/*
 * Shows exactly one of four indicator lights for a color value and replays or rewinds the gate
 * animation on the gate object. Setting LightColor hides every light and then enables one, but
 * does nothing when the color has not changed. OnEnable falls back to gray only if no color was
 * ever assigned, so a color set before the object is enabled is kept. The gate methods look up the
 * Animation component on each call and skip silently when the object or component is absent.
 */
using UnityEngine;

public class FactoryController : MonoBehaviour
{
    public GameObject    LightGray;
    public GameObject    LightGreen;
    public GameObject    LightYellow;
    public GameObject    LightRed;

    public GameObject    GateDummy;

    /// <summary>
    /// Set by any assignment, even one that repeats the current value, so OnEnable will not
    /// override it.
    /// </summary>
    private bool            m_isColorInited;
    /// <summary>
    /// Starting at None lets a first assignment of any other value, such as Gray from OnEnable,
    /// pass the change check; assigning None first leaves the lights untouched.
    /// </summary>
    private ColorsValues    m_colorValue = ColorsValues.None;
    public ColorsValues LightColor
    {
        set
        {
            m_isColorInited = true;
            if (m_colorValue != value)
            {
                m_colorValue = value;
                // hide all first
                LightGray.SetActive(false);
                LightGreen.SetActive(false);
                LightYellow.SetActive(false);
                LightRed.SetActive(false);

                // enable current color light
                switch(m_colorValue)
                {
                    case ColorsValues.Green:
                        LightGreen.SetActive(true);
                        break;
                    case ColorsValues.Yellow:
                        LightYellow.SetActive(true);
                        break;
                    case ColorsValues.Red:
                        LightRed.SetActive(true);
                        break;
                    // Gray, None and any other value all fall back to the gray light.
                    default:
                        LightGray.SetActive(true);
                        break;
                }
            }    
        }
    }

    void OnEnable()
    {
        if (!m_isColorInited)
        {
            LightColor = ColorsValues.Gray;
        }
    }

    public void PlayOpenGateAnimation()
    {
        if(null != GateDummy)
        {
            Animation animationComponent = GateDummy.GetComponent<Animation>();
            if(null != animationComponent)
            {
                // Rewinding before Play restarts the clip from its first frame even when it is
                // mid-play or finished.
                animationComponent.Rewind();
                animationComponent.Play();
            }
        }
    }

    public void ResetGates()
    {
        if(null != GateDummy)
        {
            Animation animationComponent = GateDummy.GetComponent<Animation>();
            if(null != animationComponent)
            {
                // Uses the component's default clip, so the gate is posed at the start of that
                // clip without playing it.
                ResetAnimationClipByName(animationComponent, animationComponent.clip.name);
            }
        }
    }

    private void ResetAnimationClipByName(Animation in_animation, string in_clipName)
    {
        if(null != in_animation)
        {
            AnimationClip animationClip = in_animation.GetClip(in_clipName) as AnimationClip;
            if(null != animationClip)
            {
                // Sampling at time zero writes the clip's first-frame values straight onto the
                // object.
                animationClip.SampleAnimation(in_animation.gameObject, 0.0f);
            }
        }
    }
}
