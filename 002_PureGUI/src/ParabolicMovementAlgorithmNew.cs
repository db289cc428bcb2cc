using UnityEngine;

/// <summary>
/// Position comes from elapsed time since Reset along the line from m_startPos, not from the
/// current position. m_startPos must be set before moving.
/// </summary>
public class ParabolicMovementAlgorithmNew : LinearMovementAlgorithm
{
    public float m_amplitude = 10.25f; //needed to calculate arc height

	long _lastAt;
	
    private long m_startTime;
    private long m_endTime;
    private long m_currentTime; //uses delta times only calculated from parent method

    public Vector3 m_startPos;  //start position

	public ParabolicMovementAlgorithmNew() : base()
    {
	}

    public override void Reset()
    {
        _lastAt = 0;
        // Reset starts the local clock. Without it, m_startTime stays 0 and the rate is wrong.
        m_startTime = Now();
        m_currentTime = m_startTime;
    }
	public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo = default(Vector3))
	{
		long curAt = Now();
        // The deadline is taken anew from each call's 'at'.
        m_endTime = at;
		float deltaTime = 0;
		
		if (_lastAt == 0)
            deltaTime = Time.deltaTime * 1000.0f;
		else
            deltaTime = curAt - _lastAt;

        _lastAt = curAt;
        // The local clock advances by measured deltas, truncated to whole ms.
        m_currentTime += (long)deltaTime;

		position = GetNewPosition(at, destination, position, deltaTime, ref rotation);
		CalculationResult.Vector = position;
		CalculationResult.Quaternion = rotation;
		
		return CalculationResult;
    }

	
	protected override Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
    {

        long totalTime = m_endTime - m_startTime;
        long currentLocalTime = m_currentTime - m_startTime;

        float clampedRate = 0;  //value from 0.0 to 1.0

        //for those horses, which comes while arc is in progress. Lerping position won't be correct, so we use plain times
        if (currentLocalTime <= totalTime)
            clampedRate = (float)currentLocalTime/(float)totalTime;
        else
            clampedRate = 1f;

        //based on currentLocalTime and totalLocalTime lerp current position
        Vector3 currentLocalPosition = Vector3.Lerp(m_startPos, destination, clampedRate);

        //y position based on sin function. Normilized to 180, so value will be from 0.0 to 1.0. Also multipled by amplitude.
        float addedHeight = Mathf.Sin(Mathf.PI * clampedRate);
        // Sin is 0 at both ends, so the arc starts and ends on the straight line. At rate 0.25 the
        // lift is about 0.71 * 10.25, or roughly 7.25.
        currentLocalPosition.y += addedHeight * m_amplitude;

        //we get movement direction
        Vector3 oldPosition = position;
        // The facing follows the step from the caller's current position to the new point.
        Vector3 toRotation = currentLocalPosition - oldPosition;
        if (toRotation != Vector3.zero)
        {
            toRotation.Normalize();
            rotation = Quaternion.LookRotation(toRotation);     //we just rotate gameObject
        }
        
        return currentLocalPosition;

    }

}
