/*
 * Clamps a ground-plane position to a rectangle. The x range limits the x axis, and the range
 * named y limits the z axis. Height is left unchanged, and Awake only logs reversed ranges.
 */
using UnityEngine;

public class CameraLimitControl : MonoBehaviour
{
	public MinMax x = new MinMax(-16.0f, 16.0f);
	public MinMax y = new MinMax(-16.0f, 16.0f);
	
	public MinMax TutorModeXLimits = new MinMax(-100.0f, 100.0f);
	public MinMax TutorModeYLimits = new MinMax(-100.0f, 100.0f);

	public MinMax AsteroidsModeXLimits = new MinMax(-100.0f, 100.0f);
	public MinMax AsteroidsModeYLimits = new MinMax(-100.0f, 100.0f);

	public MinMax AsteroidsSquadWarModeXLimits = new MinMax(-100.0f, 100.0f);
	public MinMax AsteroidsSquadWarModeYLimits = new MinMax(-100.0f, 100.0f);
	
	private void Awake()
	{
		if(x.min > x.max)
		{
			zalleZo.Error(this, "Error, CameraLimitControl, (x.min > x.max)");
		}

		if(y.min > y.max)
		{
			zalleZo.Error(this, "Error, CameraLimitControl, (y.min > y.max)");
		}
	}
	
	/// <summary>
	/// With the default ranges, (20, 5, -30) becomes (16, 5, -16).
	/// </summary>
	public void UpdateLimits(ref Vector3 dragTarget)
	{
		if(dragTarget.x < x.min)
		{
			dragTarget.x = x.min;
		}
		else if(dragTarget.x > x.max)
		{
			dragTarget.x = x.max;
		}
		
		if(dragTarget.z < y.min)
		{
			dragTarget.z = y.min;
		}
		else if(dragTarget.z > y.max)
		{
			dragTarget.z = y.max;
		}
	}
}
