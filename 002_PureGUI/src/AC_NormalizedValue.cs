/*
 * Moves Value between 0 and 1 at one full span per timePlay seconds, stepping by smoothed frame
 * time on each update and easing the result through a quarter sine.
 */
using UnityEngine;

public class AC_NormalizedValue
{
    public const float HalfPi = Mathf.PI / 2;

    public float TimePlay = 0f;
    public float Speed;
    public float Value;
    public float ValueSin;

    public AC_NormalizedValue(float timePlay, bool playForward)
    {
        SetValue(timePlay, playForward);
    }

    public void SetValue(float timePlay, bool playForward)
    {
        timePlay = (timePlay > 0f) ? timePlay : Mathf.Epsilon;
        Speed = 1f / timePlay;
        Value = (playForward) ? 0f : 1f;
    }

    public float UpdateValue_sin_180(bool playForward)
    {
        Value += Speed * Time.smoothDeltaTime * ((playForward) ? 1f : -1f);
        Value = Mathf.Clamp01(Value);

        // With Value in 0..1 the sine already lies in 0..1, so the Lerp passes it through
        // unchanged; Value 0.5 gives about 0.707.
        ValueSin = Mathf.Lerp(0f, 1f, Mathf.Sin(Value * HalfPi));

        return ValueSin;
    }


}
