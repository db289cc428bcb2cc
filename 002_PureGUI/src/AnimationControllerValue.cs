/*
 * Animates a float from StartValue to FinishValue over TimeSec seconds. The constructors and Init
 * set up a signed per-second Speed and the completion ratio, and then one Update method is called
 * per frame until it returns true. Each update advances CurrentValue, clamps overshoot and turns
 * the covered distance into progress 0..1. It snaps to the finish once less than about
 * ErrorThreshold seconds of travel remain. The variants differ in their time step and in whether
 * they also fill CurrentValueLerpFromSin. Reset and Reverse start a new run.
 */
using UnityEngine;

public class AnimationControllerValue
{
    public float StartValue;
    public float FinishValue;
    public float TimeSec;
    public float ErrorThreshold;

    public float CurrentValue;
    public float CurrentNormalValue;
    public float CurrentValueLerpFromSin;
    public float CurrentValueLerpFromNormalValue;
    public float CurrentAngleValue;

    public float CurrentDistance;
    public float AllDistance;

    public float CurrentSin;
    public float CurrentRadians;
        
    public float Speed;
    public float Distance;
    
    public bool Complete; 

    float m_ToRadians;
    /// <summary>
    /// Progress ratio above which a run counts as finished; it is computed in Init.
    /// </summary>
    float m_CoefficientDifference;

    public AnimationControllerValue()
    {
        m_ToRadians = Mathf.Deg2Rad;
        ErrorThreshold = 0.1f;
        TimeSec = 1f;

        StartValue = 0f;
        FinishValue = 1f;
        Init();
    }

    public AnimationControllerValue(float timeSec, float startValue, float finishValue)
    {
        m_ToRadians = Mathf.Deg2Rad;

        ErrorThreshold = 0.1f;
        TimeSec = timeSec;

        StartValue = startValue;
        FinishValue = finishValue;
        Init();
    }

    public void Init()
    {
        if (TimeSec < Mathf.Epsilon)
        {
            TimeSec = Mathf.Epsilon;
        }
        else
        {
            // The ratio is 1 minus the share of travel done in ErrorThreshold seconds: TimeSec 1
            // with threshold 0.1 gives 0.9, and TimeSec 2 gives 0.95.
            m_CoefficientDifference = 1f - ErrorThreshold / TimeSec;
        }

        Reset(0f);
    }

    /// <summary>
    /// Starts the run at a normalized position clamped to 0..1; 0.25 on a 0 to 8 range puts
    /// CurrentValue at 2.
    /// </summary>
    public void Init(float in_NormalPositionTimeline)
    {
        if (TimeSec < Mathf.Epsilon)
        {
            TimeSec = Mathf.Epsilon;
        }

        m_CoefficientDifference = 1f - ErrorThreshold / TimeSec;

        Reset(in_NormalPositionTimeline);
    }

    public void Reset(float in_NormalPositionTimeline)
    {
        // Speed is signed, so a falling range such as 10 to 0 over 2 s gives -5 per second.
        // AllDistance has a floor of Mathf.Epsilon so the progress divisions never divide by zero.
        Speed = FinishValue - StartValue;
        AllDistance = Mathf.Abs(Speed);
        if (AllDistance < Mathf.Epsilon) AllDistance = Mathf.Epsilon;
        Speed /= TimeSec;

        CurrentNormalValue = Mathf.Clamp01(in_NormalPositionTimeline);
        CurrentValueLerpFromNormalValue = Mathf.Lerp(StartValue, FinishValue, CurrentNormalValue);
        CurrentValue = CurrentValueLerpFromNormalValue;

        // Covered distance is rebuilt from CurrentValue on the next update, so zeroing it here
        // keeps a mid-timeline start intact.
        CurrentDistance = 0f;
        Complete = false;
    }

    /// <summary>
    /// CurrentValue is left where it is, so a run reversed halfway travels back toward the old
    /// start from its current point.
    /// </summary>
    public void Reverse()
    {
        float temp = FinishValue;
        FinishValue = StartValue;
        StartValue = temp;

        Speed = FinishValue - StartValue;
        AllDistance = Mathf.Abs(Speed);
        if (AllDistance < Mathf.Epsilon) AllDistance = Mathf.Epsilon;
        Speed /= TimeSec;

        CurrentDistance = 0f;
        Complete = false;
    }

    /// <summary>
    /// Shifts by at most one turn: 370 becomes 10 and -30 becomes 330, while 800 becomes 440.
    /// </summary>
    public static float ClampAngle(float in_angle)
    {
        if (in_angle > 360f)
        {
            in_angle -= 360f;
        }

        if (in_angle < 0f)
        {
            in_angle += 360f;
        }

        return in_angle;
    }

    public void CheckOutRange()
    {
        // Overshoot is judged by the sign of Speed, so a zero Speed never clamps.
        if ((Speed < 0f && CurrentValue < FinishValue) || (Speed > 0f && CurrentValue > FinishValue))
        {
            CurrentValue = FinishValue;
        }
    }

    public bool UpdateFunctionLinear()
    {
        // Once complete, calls return true without touching any value until Reset or Reverse
        // clears the flag.
        if (Complete)
        {
            return true;
        }

        CurrentValue += Speed * Time.smoothDeltaTime;
        CheckOutRange();

        // Distance covered from the start: for 0 to 10 with CurrentValue 9.5 this is 9.5, a ratio
        // of 0.95 above 0.9, so the run snaps to 10.
        CurrentDistance = AllDistance - Mathf.Abs(FinishValue - CurrentValue);
        if (Mathf.Abs(CurrentDistance) / AllDistance > m_CoefficientDifference)
        {
            Complete = true;
            CurrentDistance = AllDistance;
            CurrentValue = FinishValue;
        }

        CurrentNormalValue = CurrentDistance / AllDistance;
        CurrentNormalValue = Mathf.Clamp01(CurrentNormalValue);

        CurrentValueLerpFromNormalValue = Mathf.Lerp(StartValue, FinishValue, CurrentNormalValue);

        return Complete;
    }
    
    /// <summary>
    /// Same step as UpdateFunctionLinear, but it is driven by Time.unscaledDeltaTime, so it keeps
    /// moving while Time.timeScale is 0.
    /// </summary>
    public bool UpdateFunctionLinearUnscaledDeltaTime()
    {
        if (Complete)
        {
            return true;
        }

        CurrentValue += Speed * Time.unscaledDeltaTime;
        CheckOutRange();

        CurrentDistance = AllDistance - Mathf.Abs(FinishValue - CurrentValue);
        if (Mathf.Abs(CurrentDistance) / AllDistance > m_CoefficientDifference)
        {
            Complete = true;
            CurrentDistance = AllDistance;
            CurrentValue = FinishValue;
        }

        CurrentNormalValue = CurrentDistance / AllDistance;
        CurrentNormalValue = Mathf.Clamp01(CurrentNormalValue);

        CurrentValueLerpFromNormalValue = Mathf.Lerp(StartValue, FinishValue, CurrentNormalValue);

        return Complete;
    }

    public bool UpdateFunctionLinear(float maxDt)
    {
        if (Complete)
        {
            return true;
        }
        
        float dt = Time.smoothDeltaTime;
        // Caps one step: a 0.5 s frame with maxDt 0.05 advances only 0.05 s worth of travel.
        dt = System.Math.Min(dt, maxDt);

        CurrentValue += Speed * dt;
        CheckOutRange();

        CurrentDistance = AllDistance - Mathf.Abs(FinishValue - CurrentValue);
        if (Mathf.Abs(CurrentDistance) / AllDistance > m_CoefficientDifference)
        {
            Complete = true;
            CurrentDistance = AllDistance;
            CurrentValue = FinishValue;
        }

        CurrentNormalValue = CurrentDistance / AllDistance;
        CurrentNormalValue = Mathf.Clamp01(CurrentNormalValue);

        CurrentValueLerpFromNormalValue = Mathf.Lerp(StartValue, FinishValue, CurrentNormalValue);

        return Complete;
    }
    

    public bool UpdateFunction_Sin_90()
    {
        if (Complete)
        {
            return true;
        }

        CurrentValue += Speed * Time.smoothDeltaTime;
        CheckOutRange();

        CurrentDistance = AllDistance - Mathf.Abs(FinishValue - CurrentValue);
        if (Mathf.Abs(CurrentDistance) / AllDistance > m_CoefficientDifference)
        {
            Complete = true;
            CurrentDistance = AllDistance;
            CurrentValue = FinishValue;
        }

        CurrentNormalValue = CurrentDistance / AllDistance;
        CurrentNormalValue = Mathf.Clamp01(CurrentNormalValue);

        CurrentValueLerpFromNormalValue = Mathf.Lerp(StartValue, FinishValue, CurrentNormalValue);
        // Progress maps to 0..90 degrees, so the sine result eases out; at progress 0.5 it is
        // about 70.7% of the way.
        CurrentAngleValue = CurrentNormalValue * 90f;
        CurrentRadians = CurrentAngleValue * m_ToRadians;
        CurrentSin = Mathf.Sin(CurrentRadians);
        CurrentValueLerpFromSin = Mathf.Lerp(StartValue, FinishValue, CurrentSin);

        return Complete;
    }

    public bool UpdateFunction_Back_Sin_90()
    {
        if (Complete)
        {
            return true;
        }

        CurrentValue += Speed * Time.smoothDeltaTime;
        CheckOutRange();

        CurrentDistance = AllDistance - Mathf.Abs(FinishValue - CurrentValue);
        if (Mathf.Abs(CurrentDistance) / AllDistance > m_CoefficientDifference)
        {
            Complete = true;
            CurrentDistance = AllDistance;
            CurrentValue = FinishValue;
        }

        CurrentNormalValue = CurrentDistance / AllDistance;
        CurrentNormalValue = Mathf.Clamp01(CurrentNormalValue);

        CurrentValueLerpFromNormalValue = Mathf.Lerp(StartValue, FinishValue, CurrentNormalValue);
        // The angle runs from 90 down to 0 and the lerp goes from FinishValue back toward
        // StartValue, so the result eases in. Progress 0.5 gives sin 45° ≈ 0.707, which is about
        // 29% of the way from the start.
        CurrentAngleValue = (1f - CurrentNormalValue) * 90f;
        CurrentRadians = CurrentAngleValue * m_ToRadians;
        CurrentSin = Mathf.Sin(CurrentRadians);
        CurrentValueLerpFromSin = Mathf.Lerp(FinishValue, StartValue, CurrentSin);

        return Complete;
    }

    public bool UpdateFunction_Sin_180()
    {
        if (Complete)
        {
            return true;
        }

        CurrentValue += Speed * Time.smoothDeltaTime;
        CheckOutRange();

        CurrentDistance = AllDistance - Mathf.Abs(FinishValue - CurrentValue);
        if (Mathf.Abs(CurrentDistance) / AllDistance > m_CoefficientDifference)
        {
            Complete = true;
            CurrentDistance = AllDistance;
            CurrentValue = FinishValue;
        }

        CurrentNormalValue = CurrentDistance / AllDistance;
        CurrentNormalValue = Mathf.Clamp01(CurrentNormalValue);

        CurrentValueLerpFromNormalValue = Mathf.Lerp(StartValue, FinishValue, CurrentNormalValue);
        // Progress maps to -90..90 degrees and (sin+1)/2 rescales that to 0..1, easing both ends:
        // progress 0.25 gives about 0.146 and 0.5 gives exactly 0.5.
        CurrentAngleValue = (CurrentNormalValue - 0.5f) * 2f;
        CurrentAngleValue *= 90f;
        CurrentRadians = CurrentAngleValue * m_ToRadians;
        CurrentSin = Mathf.Sin(CurrentRadians);
        CurrentValueLerpFromSin = Mathf.Lerp(StartValue, FinishValue, (CurrentSin + 1) * 0.5f);

        return Complete;
    }
}
