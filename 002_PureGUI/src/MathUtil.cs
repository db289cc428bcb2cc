/*
 * Static helpers for Unity vectors and numbers: swapping two variables, picking a point on a
 * circle, comparing points by box distance or rounded components, rounding offsets, a hex id, and
 * a signed angle around an axis. The angle helpers chain together. The origin variant shifts the
 * point and passes it to the forward variant. That one fixes forward as the reference and up as
 * the normal, and AngleBetween does the work.
 */
using System;
using UnityEngine;

public class MathUtil
{
	public static bool Swap<T>(ref T x, ref T y)
	{
		try
		{
			var z = y;
			y = x;
			x = z;

			return true;
		}
		catch
		{
			return false;
		}
	}

	public static Vector2 RandomPointInRadius(float radius, float randomValue = float.MaxValue)
	{
		// The float.MaxValue default means no value was passed, so Random.value is drawn instead.
		// A passed value in 0..1 maps onto one full turn. The point always lies on the circle of
		// the given radius, never inside it.
		float theta = randomValue != float.MaxValue ? 2 * Mathf.PI * randomValue : 2 * Mathf.PI * UnityEngine.Random.value;

		var x = radius * Mathf.Cos(theta);
        var y = radius * Mathf.Sin(theta);
        return new Vector2(x, y);
	}

	public static bool IsPointInBox(Vector3 v0, Vector3 v1, float size)
	{
		return (Mathf.Abs(v0.x - v1.x) < size && Mathf.Abs(v0.y - v1.y) < size && Mathf.Abs(v0.z - v1.z) < size);
	}

	/// <summary>
	/// Returns the amount to add to x to reach the nearest multiple of y. For x=7, y=5: n=2, n1=-3,
	/// and |2|&lt;|-3|, so the result is -2 and 7-2=5. For x=8: n=3, n1=-2, so the result is 2 and
	/// 8+2=10. For x=-7 the result is 2, giving -5. On a tie it moves toward zero.
	/// </summary>
	public static float RoundMod(float x, float y)
	{
		float absX = Mathf.Abs(x);
		float n = absX % y;
		var n1 = (absX % y) - y;

		if (x > 0)
		{
			return (Mathf.Abs(n) > Mathf.Abs(n1)) ? -n1 : -n;
		}
		else
		{
			return (Mathf.Abs(n) > Mathf.Abs(n1)) ? n1 : n;
		}
	}

	public static bool Vector3RoundEqual(Vector3 v0, Vector3 v1)
	{
		return Mathf.Round(v0.x) == Mathf.Round(v1.x) && Mathf.Round(v0.y) == Mathf.Round(v1.y) && Mathf.Round(v0.z) == Mathf.Round(v1.z);
	}

	public static string GenerateId()
	{
		// Multiplies (byte+1) over the GUID bytes. In the default unchecked context the long
		// product wraps on overflow. Current ticks are then subtracted, and the result is printed
		// as lowercase hex.
		long i = 1;
		foreach (byte b in Guid.NewGuid().ToByteArray())
		{
			i *= b + 1;
		}
		return string.Format("{0:x}", (i - DateTime.Now.Ticks));
	}

	// roundToNumberFloor(45, 1000) = 0
	// roundToNumberFloor(4560, 1000) = 4000
	public static int roundToNumberFloor(float number, int base_number)
	{
		// Math.Floor rounds toward negative infinity, so (-45, 1000) gives -1000, not 0.
		return ((int)Math.Floor((double)(number / base_number))) * base_number;
	}

	public static int AngleBetweenForwardUpWithOrigin(Vector3 a, Vector3 origin)
	{
		Matrix4x4 m = new Matrix4x4();
		// A translation by -origin makes the angle measured around origin rather than around the
		// world zero.
		m.SetTRS(-origin, Quaternion.identity, Vector3.one);
		Vector3 newA = m.MultiplyPoint(a);
		return AngleBetweenForwardUp(newA);
	}

	public static int AngleBetween(Vector3 a, Vector3 b, Vector3 n)
	{
		float angle = Vector3.Angle(a, b);
		// Vector3.Angle is unsigned (0..180). The sign of n·(a×b) tells which way b lies around n,
		// and Mathf.Sign treats 0 as positive.
		float sign = Mathf.Sign(Vector3.Dot(n, Vector3.Cross(a, b)));
		float signedAngle = angle * sign;

		// Negative angles move into 0..360, e.g. -90 becomes 270. After flooring, 360 wraps to 0,
		// so results are 0..359.
		if (signedAngle < 0)
		{
			signedAngle += 360;
		}

		int angleInt = Mathf.Clamp(Mathf.FloorToInt(signedAngle), 0, 360);

		if (angleInt == 360)
		{
			angleInt = 0;
		}

		return angleInt;
	}

	public static int AngleBetweenForwardUp(Vector3 a)
	{
		return AngleBetween(Vector3.forward, a, Vector3.up);
	}
}
