using System;

/// <summary>
/// A range from min to max, set in the inspector.
/// </summary>
[Serializable]
public class MinMax
{
	public float min;
	public float max;

	public MinMax(float min, float max)
	{
		this.min = min;
		this.max = max;
	}
}
