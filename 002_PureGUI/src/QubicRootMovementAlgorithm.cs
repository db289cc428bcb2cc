/*
 * Flies a model first toward a raised waypoint and then down to its destination. During the first
 * 60% of the flight time, the target is a point at the start's x and z with height destination.y
 * times 5, and after that the destination itself. An expected point moves toward the current
 * target, the model eases toward that point and faces the target. Reset clears the waypoint and
 * timing so the next flight captures them again.
 */
using UnityEngine;

public class QubicRootMovementAlgorithm : ModelMovementAlgorithm
{
	private long _lastAt;
	
	private float _totalTime;
	
	private bool _inited = false;
	
	private Vector3 _heightVector = Vector3.zero;
	private Vector3 _expectedPosition = Vector3.zero;

	private const float HALF_WAY = .6f;
	private const float HEIGHT_MULTIPLIER = 5;

    public QubicRootMovementAlgorithm()
    {

	}

    public override void Reset ()
    {
		_totalTime = 0;
		_inited = false;
        _lastAt = 0;
		_heightVector = Vector3.zero;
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
	
	private Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
	{
		float timePassed = at - Now() + delta_time;
		
		if (timePassed <= delta_time)
		{
			return destination;
		}

		if(!_inited)
		{
			_inited = true;
			// The waypoint and the expected point are fixed from the position on the first moving
			// call.
			_heightVector = position;
			_heightVector.y = destination.y * HEIGHT_MULTIPLIER;
			_expectedPosition = position;
		}

		if (_totalTime == 0)
			_totalTime = timePassed;
		
		if (_totalTime == 0)
			_totalTime = 1.0f;
		
		// With a total of 1000 ms and 700 ms left, rangeNorm is 0.3, below HALF_WAY, so the model
		// still heads for the raised waypoint.
		float rangeNorm = Mathf.Clamp01((_totalTime - timePassed) / _totalTime);

		if(rangeNorm < HALF_WAY)
		{
			destination = _heightVector;
		}

		float rate = delta_time / timePassed;
		
		if (rate >= 1)
		{
			return destination;
		}

		// The expected point advances by rate toward the target, and the position then moves by
		// the same rate toward it, so the model trails slightly behind the expected path.
		Vector3 toDest = destination - _expectedPosition;
		_expectedPosition += toDest*rate;
		rotation = Quaternion.LookRotation(destination-position);
		position = Vector3.Lerp(position, _expectedPosition, rate);
		return position;
    }
}
