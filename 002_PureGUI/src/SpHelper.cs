using UnityEngine;

/// <summary>
/// Divide(5, 0) returns 0 rather than infinity.
/// </summary>
public static class SpHelper
{
	/// <summary>
	/// Comfy function for working around a division by zero, if the 'b' is zero.
	/// </summary>

	public static float Divide (float a, float b) { return b == 0 ? 0 : a / b; }
}
