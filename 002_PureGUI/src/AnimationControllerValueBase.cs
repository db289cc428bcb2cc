/*
 * Time-driven scalar animations. The base class accumulates elapsed time, wraps or clamps it by
 * loop mode and raises a completion event. It then passes a normalized time from 0 to 1 to a
 * virtual CalculateValueImpl, which subclasses override with linear, sine or easing formulas.
 * Callers advance it each frame with Update or UpdateWithMaxDeltaTime and read CurrentValue.
 * Setting CurrentTime recalculates at once. ClampAngle is a standalone static helper that wraps
 * degrees.
 */
using System;


using UnityEngine;


public class AnimationControllerValueBase
{
    public enum LOOP_MODE
    {
        ONCE,
        LOOP,
        PINPONG
    }
    
    protected float m_animationTimeLenght;
    protected float m_currentTime;
    
    /// <summary>
    /// It starts true so that reading CurrentValue before any Update still computes a value.
    /// CalculateValue clears it.
    /// </summary>
    protected bool m_needRecalculateValue = true;

    private float m_currentValue;

    private LOOP_MODE m_loopMode;
    private bool m_isReverseAnimation;

    public event Action AnimationCompliteEvent;
    
	protected AnimationControllerValueBase (float in_timeLenght, LOOP_MODE in_loopMode)
	{
        m_animationTimeLenght = in_timeLenght;
        m_loopMode = in_loopMode;
	}
    
    public bool IsReverseAnimation
    {
        get
        {
            return m_isReverseAnimation;
        }
        set
        {
            m_isReverseAnimation = value;
        }
    }

    public float CurrentTime
    {
        get
        {
            return m_currentTime;
        }
        set
        {
            // Assigning the same time is ignored. Otherwise Update(0) wraps the new time and
            // recomputes the value immediately.
            if (m_currentTime == value)
            {
                return;
            }

            m_currentTime = value;
            m_needRecalculateValue = true;
            Update(0.0f);
        }
    }
    
    public float CurrentValue
    {
        get
        {
            if (m_needRecalculateValue)
            {
                CalculateValue(m_currentTime / m_animationTimeLenght);
            }

            return m_currentValue;
        }
    }

    public void UpdateWithMaxDeltaTime(float in_maxDeltaTime)
    {
        // Caps the smoothed frame delta so that one long frame advances the animation by at most
        // in_maxDeltaTime.
        float deltaTime = Mathf.Min(Time.smoothDeltaTime, in_maxDeltaTime);
        Update(deltaTime);
    }

	public void Update()
    {
        Update(Time.smoothDeltaTime);
	}
    
    private void Update(float in_deltaTime)
    {
        m_currentTime += in_deltaTime;
        float normalizedTime = m_currentTime / m_animationTimeLenght;
        
        // A normalized time of exactly 1 is not wrapped. For example, in LOOP with a length of 2,
        // a time of 5 gives 2.5: loopTimes is 2, the event fires twice, normalized time becomes
        // 0.5 and m_currentTime becomes 1.
        if (normalizedTime > 1.0f)
        {  
            if (m_loopMode != LOOP_MODE.ONCE)
            {
                int loopTimes = (int)Math.Truncate(normalizedTime);
                
                for (int i = 0; i < loopTimes; ++i)
                {
                    OnAnimationComplite();
                }
                
                normalizedTime -= loopTimes;
                
                if (m_loopMode == LOOP_MODE.PINPONG)
                {
                    // Only an odd number of completed cycles flips the direction, since an even
                    // number leaves it where it was.
                    bool isRevertAnimation = (loopTimes % 2 == 1);
                    
                    if (isRevertAnimation)
                    {
                        m_isReverseAnimation = !m_isReverseAnimation;
                    }
                }
            }
            else
            {
                // Time is held at the end, so each later Update that adds time passes 1 again and
                // raises the event again.
                normalizedTime = 1.0f;
                OnAnimationComplite();
            }
            
            m_currentTime = normalizedTime * m_animationTimeLenght;
        }
        
        // Mirroring the normalized time makes PINPONG run back from end to start on alternate
        // cycles.
        if (m_isReverseAnimation)
        {
            normalizedTime = 1.0f - normalizedTime;
        }
        
        CalculateValue(normalizedTime);
    }
    
    private void CalculateValue(float in_normalizedTime)
    {
        m_needRecalculateValue = false;
        m_currentValue = CalculateValueImpl(in_normalizedTime);
    }
    
    protected virtual float CalculateValueImpl(float in_normalizedTime)
    {
        return 0.0f;
    }

    protected void OnAnimationComplite()
    {
        if (AnimationCompliteEvent != null)
        {
            AnimationCompliteEvent();
        }
    }

    /// <summary>
    /// Wraps values outside 0 to 360: 720 becomes 0, and -30 becomes -30 % 360 + 360 = 330. Values
    /// from 0 to 360 inclusive pass through unchanged.
    /// </summary>
    static public float ClampAngle (float in_angle)
    {
        if (in_angle > 360u)
        {
            in_angle %= 360u;
        }
        else if (in_angle < 0u)
        {
            in_angle %= 360u;
            in_angle = 360u + in_angle;
        }

        return in_angle;
    }
}

public class AnimationControllerLinear : AnimationControllerValueBase
{
    private float m_startValue;
    private float m_finishValue;

    public AnimationControllerLinear (float in_timeLenght
                                      , LOOP_MODE in_loopMode
                                      , float in_startValue
                                      , float in_finishValue)
        : base(in_timeLenght, in_loopMode)
    {
        m_startValue = in_startValue;
        m_finishValue = in_finishValue;
    }

    protected override float CalculateValueImpl(float in_normalizedTime)
    {
        // Mathf.Lerp clamps t to 0..1, so the result stays between the start and finish values.
        return Mathf.Lerp(m_startValue, m_finishValue, in_normalizedTime);
    }
}

public class AnimationControllerSin : AnimationControllerValueBase
{
    private float m_angle;

    public AnimationControllerSin (float in_timeLenght
                                   , LOOP_MODE in_loopMode
                                   , float in_angle)
        : base(in_timeLenght, in_loopMode)
    {
        m_angle = in_angle;
    }

    protected override float CalculateValueImpl(float in_normalizedTime)
    {
        // m_angle is in degrees and is swept from 0 over the animation. With 180, the value rises
        // from 0 to 1 at the midpoint and falls back to 0.
        float radions = Mathf.Deg2Rad * in_normalizedTime * m_angle;
        return Mathf.Sin(radions);
    }
}

#region --EasingControllers--

public class AnimationControllerEasingIn : AnimationControllerValueBase
{
    private EasingType m_type;

    public AnimationControllerEasingIn (float in_timeLenght
                                        , LOOP_MODE in_loopMode
                                        , EasingType in_type)
        : base(in_timeLenght, in_loopMode)
    {
        m_type = in_type;
    }
    
    protected override float CalculateValueImpl(float in_normalizedTime)
    {
        // Delegates to Easing, using the easing type stored at construction.
        return Easing.EaseIn(in_normalizedTime, m_type);
    }
}

public class AnimationControllerEasingOut : AnimationControllerValueBase
{
    private EasingType m_type;
    
    public AnimationControllerEasingOut (float in_timeLenght
                                         , LOOP_MODE in_loopMode
                                         , EasingType in_type)
        : base(in_timeLenght, in_loopMode)
    {
        m_type = in_type;
    }
    
    protected override float CalculateValueImpl(float in_normalizedTime)
    {
        return Easing.EaseOut(in_normalizedTime, m_type);
    }
}

#endregion
