/*
 * Adds a vertical sine arc to the linear movement. Horizontal progress follows the linear rule,
 * while the height rises from the starting height to Height at mid-flight and falls back. If the
 * destination lies above Height, the straight-line movement is used instead. The starting height
 * and total time are captured on the first moving call and kept until Reset.
 */
using UnityEngine;

public class ParabolicMovementAlgorithm : LinearMovementAlgorithm
{
	public float Height = 3;

	long _lastAt;

	private float _totalTime;

	private float _initialHeight = float.NaN;


	public ParabolicMovementAlgorithm() : base()
	{
	
	}

	public override void Reset ()
	{
		_totalTime = 0;
		_initialHeight = float.NaN;
		_lastAt = 0;
	}

	public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo)
	{
		long curAt = Now();
		
		float deltaTime = 0;
		
		if (_lastAt == 0)
		{
			deltaTime = Time.deltaTime * 1000.0f;
		}
		else
		{
			deltaTime = curAt - _lastAt;
		}
		
		position = GetNewPosition(at, destination, position, deltaTime, ref rotation);
		
		_lastAt = curAt;
		
		CalculationResult.Vector = position;
		CalculationResult.Quaternion = rotation;
		
		return CalculationResult;
	}
	
	protected override Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
	{
		if (destination.y > Height)
			return base.GetNewPosition(at, destination, position, delta_time, ref rotation);

		float timePassed = at - GameObjectState.Now() + delta_time;
		
		if (timePassed <= delta_time)
		{
			return destination;
		}

        Vector3 oldPosition = position;
		
		if (float.IsNaN(_initialHeight))
			_initialHeight = position.y;
		
		// Flattening y makes the step vector horizontal; the arc then sets the height on its own.
		position.y = destination.y;
		
		Vector3 vector = destination - position;
		
		float rate = delta_time / timePassed;
		
		// The total flight time is taken from the first moving call; the second check guards the
		// division below against zero.
		if (_totalTime == 0)
			_totalTime = timePassed;
		
		if (_totalTime == 0)
			_totalTime = 1.0f;
		
		float Y = Height - _initialHeight;

		// With a total of 1000 ms and 500 ms left, rangeNorm is 0.5 and sin(π/2) = 1, so the model
		// sits at Height. The arc returns to the starting height, and the final frame snaps to the
		// destination.
		float rangeNorm = Mathf.Clamp01((_totalTime - timePassed) / _totalTime);

		float newY =  Y * Mathf.Sin(rangeNorm * Mathf.PI);

		if (rate >= 1)
		{
			return destination;
		}
		
		position += vector * rate;
		position.y = newY + _initialHeight;
		
		Vector3 toRotation = position - oldPosition;

		if (toRotation != Vector3.zero)
			rotation = Quaternion.LookRotation(toRotation);
		
		return position;
	}
}
