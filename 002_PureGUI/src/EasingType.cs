/// <summary>
/// The curves of Easing. inOutCubic and inOutSine name the cubic and sine curves for
/// Easing.EaseInOut.
/// </summary>
public enum EasingType
{
	Step,
	Linear,
	Sine,
	Quadratic,
	Cubic,
	Quartic,
	Quintic,
	inOutCubic = Cubic,
	inOutSine = Sine
}
