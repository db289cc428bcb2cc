/*
 * Moves a model in a straight line so that it reaches the destination exactly at time at, and
 * turns it to face the way it moves. Calculate measures the ms since its last call, using the
 * frame delta on the first call, and Reset restarts that measurement.
 */
using UnityEngine;

public class LinearMovementAlgorithm : ModelMovementAlgorithm
{
    private long _lastAt = 0;

    public LinearMovementAlgorithm()
    {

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
	
	/// <summary>
	/// timePassed is the remaining time plus this frame's delta, and rate is the share of the
	/// remaining path to cover now: with 300 ms left and a 100 ms delta, timePassed is 400 and the
	/// model moves a quarter of the way. Once at has passed, it snaps to the destination.
	/// </summary>
	protected virtual Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
	{
		float timePassed = at - GameObjectState.Now() + delta_time;
		
		if (timePassed <= delta_time)
		{
			return destination;
		}
		
		Vector3 vector = destination - position;
		float rate = delta_time / timePassed;
		
		if (rate >= 1)
		{
			return destination;
		}
		
		position += vector * rate;
		
		if (vector != Vector3.zero)
			rotation = Quaternion.LookRotation(vector);
		
		return position;
    }

    public override void Reset ()
    {
        _lastAt = 0;
    }
}
