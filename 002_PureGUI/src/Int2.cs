using UnityEngine;

/// <summary>
/// A cell on the map grid: world x and z taken as whole numbers. A default Int2 is not inited and
/// stands for "no position".
/// </summary>
public struct Int2
{
	public int x;
	public int y;
	public bool Inited;

	public Int2(int x, int y, bool inited = true)
	{
		this.x = x;
		this.y = y;
		Inited = inited;
	}

	public Int2(Int2 other) : this(other.x, other.y, other.Inited)
	{
	}

	// The nearest cell: a cell's middle is its whole x and y, so a point half a cell back (the middle
	// of an even-sized object, MapObject.GetFixedPosition) belongs to the cell ahead.
	public static Int2 CreateFromFloat(float x, float y, bool inited = true)
	{
		return new Int2(Mathf.FloorToInt(x + .5f), Mathf.FloorToInt(y + .5f), inited);
	}

	public int GetDistanceSquared(Int2 other)
	{
		int dx = x - other.x;
		int dy = y - other.y;
		return dx * dx + dy * dy;
	}

	/// <summary>
	/// A random cell at range plus up to spread cells from center, in any direction.
	/// </summary>
	public static Int2 GetRandomPosOnRange(Int2 center, int range, int spread)
	{
		float angle = Random.Range(0f, 2f * Mathf.PI);
		float distance = range + Random.Range(0, spread + 1);
		return CreateFromFloat(center.x + Mathf.Cos(angle) * distance, center.y + Mathf.Sin(angle) * distance);
	}

	public Vector3 ToVector3_XZ()
	{
		return new Vector3(x, 0f, y);
	}

	public Vector2 ToVector2()
	{
		return new Vector2(x, y);
	}

	public static bool operator ==(Int2 a, Int2 b)
	{
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(Int2 a, Int2 b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is Int2 && this == (Int2)obj;
	}

	public override int GetHashCode()
	{
		return x * 73856093 ^ y * 19349663;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}

public static class Int2Extensions
{
	/// <summary>
	/// The cell under a world position: its x and z.
	/// </summary>
	public static Int2 ToInt2_XZ(this Vector3 position)
	{
		return Int2.CreateFromFloat(position.x, position.z);
	}
}
