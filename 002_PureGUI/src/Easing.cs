/*
 * Maps a 0–1 progress value onto easing curves. EaseIn, EaseOut and EaseInOut clamp the input and
 * pick a Sine or Power curve by EasingType; Ease blends linear and eased values by an acceleration
 * amount, and EaseWithReturn goes out and back. MathHelper supplies the constants and an unclamped
 * Lerp.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public static class Easing
{
    /// <summary>
    /// Positive acceleration uses EaseIn, negative EaseOut, zero stays linear; the result is lerped
    /// by the absolute acceleration, so step 0.5, acceleration 0.5, Quadratic gives 0.25 eased and
    /// 0.375. The linear side is not clamped, and a magnitude above 1 extrapolates past the curve.
    /// </summary>
    public static float Ease(double linearStep, float acceleration, EasingType type)
    {
        var easedStep = acceleration > 0 ? EaseIn(linearStep, type) : acceleration < 0 ? EaseOut(linearStep, type) : (float)linearStep;
        return MathHelper.Lerp(linearStep, easedStep, Math.Abs(acceleration));
    }

    public static float EaseIn(double linearStep, EasingType type)
    {
        linearStep = Mathf.Clamp01((float)linearStep);
        switch (type)
        {
            // Step jumps from 0 to 1 at 0.5; any other type throws NotImplementedException.
            case EasingType.Step: return linearStep < 0.5 ? 0 : 1;
            case EasingType.Linear: return (float)linearStep;
            case EasingType.Sine: return Sine.EaseIn(linearStep);
            case EasingType.Quadratic: return Power.EaseIn(linearStep, 2);
            case EasingType.Cubic: return Power.EaseIn(linearStep, 3);
            case EasingType.Quartic: return Power.EaseIn(linearStep, 4);
            case EasingType.Quintic: return Power.EaseIn(linearStep, 5);
            default: throw new NotImplementedException();
        }
    }

    public static float EaseOut(double linearStep, EasingType type)
    {
        linearStep = Mathf.Clamp01((float)linearStep);
        switch (type)
        {
            case EasingType.Step: return linearStep < 0.5 ? 0 : 1;
            case EasingType.Linear: return (float)linearStep;
            case EasingType.Sine: return Sine.EaseOut(linearStep);
            case EasingType.Quadratic: return Power.EaseOut(linearStep, 2);
            case EasingType.Cubic: return Power.EaseOut(linearStep, 3);
            case EasingType.Quartic: return Power.EaseOut(linearStep, 4);
            case EasingType.Quintic: return Power.EaseOut(linearStep, 5);
            default: throw new NotImplementedException();
        }
    }

    public static float EaseWithReturn(double linearStep, EasingType ease)
    {
        linearStep = Mathf.Clamp01((float) linearStep);
        // Folds the step into a triangle 0→1→0 peaking at 0.5, so 0.75 becomes 0.5, and eases that
        // with EaseOut.
        var prevStep = linearStep > 0.5 ? 1 + (0.5 - linearStep) * 2 : linearStep * 2;
        return EaseOut(prevStep, ease);
    }

    public static float EaseInOut(double linearStep, EasingType easeInType, EasingType easeOutType)
    {
        linearStep = Mathf.Clamp01((float)linearStep);
        // The first half uses easeInType's own in-out curve and the second half easeOutType's,
        // both evaluated at the same step.
        return linearStep < 0.5 ? EaseInOut(linearStep, easeInType) : EaseInOut(linearStep, easeOutType);
    }

    public static float EaseInOut(double linearStep, EasingType type)
    {
        linearStep = Mathf.Clamp01((float)linearStep);
        switch (type)
        {
            case EasingType.Step: return linearStep < 0.5 ? 0 : 1;
            case EasingType.Linear: return (float)linearStep;
            case EasingType.Sine: return Sine.EaseInOut(linearStep);
            case EasingType.Quadratic: return Power.EaseInOut(linearStep, 2);
            case EasingType.Cubic: return Power.EaseInOut(linearStep, 3);
            case EasingType.Quartic: return Power.EaseInOut(linearStep, 4);
            case EasingType.Quintic: return Power.EaseInOut(linearStep, 5);
            default: throw new NotImplementedException();
        }
    }
    
    static class Sine
    {
        public static float EaseIn(double s)
        {
            // Shifted sine so 0 maps to 0 and 1 maps to 1.
            return (float) Math.Sin(s*MathHelper.HalfPi - MathHelper.HalfPi) + 1;
        }

        public static float EaseOut(double s)
        {
            return (float) Math.Sin(s*MathHelper.HalfPi);
        }

        public static float EaseInOut(double s)
        {
            // Half a sine period rescaled to 0–1; s 0.5 gives 0.5.
            return (float) (Math.Sin(s*MathHelper.Pi - MathHelper.HalfPi) + 1)/2;
        }
    }
    
    static class Power
    {
        public static float EaseIn(double s, int power)
        {
            return (float) Math.Pow(s, power);
        }

        public static float EaseOut(double s, int power)
        {
            // Both signs give 1 − (1 − s)^power: power 2 at s 0.5 gives −((−0.5)² − 1) = 0.75.
            var sign = power%2 == 0 ? -1 : 1;
            return (float) (sign*(Math.Pow(s - 1, power) + sign));
        }

        public static float EaseInOut(double s, int power)
        {
            // Each half squeezes the in or out curve into half the range: power 2 at s 0.75 gives
            // EaseOut(0.5) = 0.75, halved plus 0.5, so 0.875.
            return s < 0.5 ? EaseIn(s*2, power)/2 : (EaseOut((s - 0.5)*2, power)/2) + 0.5f;
        }
    }
}

public static class MathHelper
{
    public const float Pi = Mathf.PI;
    public const float HalfPi = Pi / 2;

    public static float Lerp(double from, double to, double step)
    {
        return (float) ((to - from)*step + from);
    }
    
}
