/*
 * Moves a model in a straight line to its destination while turning it over a set time toward the
 * destination or an explicit rotateTo point, and can bank it into the turn. The first Calculate
 * after construction or Reset plans one turn with FindNewRotation. Later calls play that turn out
 * with a cubic ease-out. While it banks through a wide turn, the model moves forward more slowly.
 */
using UnityEngine;
public class LinearRotationMovementAlgorithm : ModelMovementAlgorithm
{
    private long _lastAt = 0;
    private bool _useRollRotation = false;
    private float _rollAmplitudeCoeff = 0.0f;

	bool _isRotatingNow = false;
	float _currentRotationTime = 0;
	float _currentRotationTimeEnd = 0;

	float _rotationAmplitude = 0;
	float _currentRollAmplitude = 0;

	static float MAX_ROLL_ROTATION_DEGREES = 90;
	/// <summary>
	/// A turn this small (about 16 degrees, since amplitude is sin² of half the angle) is applied
	/// at once instead of being animated.
	/// </summary>
	static float ROTATION_EPSILON = 0.02f;

	Quaternion _startRotation;
    Quaternion _endRotation;

	/// <summary>
	/// Used as the duration of every animated turn, whatever its angle.
	/// </summary>
	private float _rotation180Time = 1000;
	public float Rotation180Time
	{
		get { return _rotation180Time; }
		set { _rotation180Time = value; } 
	}
    public bool UseRollRotation
    {
        get { return _useRollRotation; }
        set { _useRollRotation = value; }
    }
    public float RollAmplitudeCoeff
    {
        get { return _rollAmplitudeCoeff; }
        set { _rollAmplitudeCoeff = value; }
    }

	/// <summary>
	/// Stays false after the first Calculate, so the turn is planned only once until Reset.
	/// </summary>
	private bool _needFindRotation = true;

	public LinearRotationMovementAlgorithm()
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

        Vector3 finalRotationTarget = useRotateTo ? rotateTo : destination;

		if(_needFindRotation)
		{
			FindNewRotation(finalRotationTarget, position, rotation);
			_needFindRotation = false;
		}
		Quaternion finalRotation = rotation;
		float finalPositionMul = 1.0f;

		if(_isRotatingNow)
		{
			_currentRotationTime += deltaTime;
			if(_currentRotationTime < _currentRotationTimeEnd)
			{
				float normalizedTime = _currentRotationTime/_currentRotationTimeEnd;
				// Eases out: halfway through the time, the turn is already 0.875 done.
				float slerpTime = QubicInverse(normalizedTime);
                finalRotation = Quaternion.Slerp(_startRotation, _endRotation, slerpTime);

                if (_useRollRotation)
                {
                    // Rises and falls back to zero: at half time it is 0.875 × 0.5 = 0.4375, so
                    // the model ends the turn level.
                    float rollTime = slerpTime * InverseLinear(normalizedTime);
                    // roll direction from current aimed direction
                    finalRotation *= Quaternion.AngleAxis(_currentRollAmplitude * rollTime, Vector3.forward);
                    // if we need to rotate more
                    if (_rotationAmplitude > 0.5f)
                    {
                        // Slows forward movement on wide turns: with amplitude 0.75 the step
                        // starts at 0.75/1.75 ≈ 0.43 of normal and reaches full speed as the turn
                        // ends.
                        finalPositionMul = (_rotationAmplitude + slerpTime) / (_rotationAmplitude + 1.0f);
                    }
                }
			}
			else
			{
				finalRotation = _endRotation;
				_isRotatingNow = false;
            }
		}else
		{
			// Holds the planned end rotation; for a skipped small turn, this is the look rotation
			// toward the target.
			finalRotation = _endRotation;
		}

        if (position != destination)
        {
            position = GetNewPosition(at, destination, position, deltaTime, finalPositionMul);
        }

		_lastAt = curAt;
		
		CalculationResult.Vector = position;
		CalculationResult.Quaternion = finalRotation;

        return CalculationResult;
    }
	
	/// <summary>
	/// Same remaining-time rule as the linear movement, but each step is scaled by in_position_mul
	/// and the rotation is not changed.
	/// </summary>
	protected virtual Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, float in_position_mul)
	{
		float timePassed = at - Now() + delta_time;
		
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

        position += vector * (rate * in_position_mul);
		return position;
    }

    public override void Reset ()
    {
        _lastAt = 0;
		_needFindRotation = true;
    }

	private void FindNewRotation(Vector3 in_destination, Vector3 in_position, Quaternion in_rotation)
	{
		Vector3 vectorToNewRotation = in_destination - in_position;
		vectorToNewRotation.Normalize();

		Vector3 currentAimedDirection = in_rotation * Vector3.forward;
		currentAimedDirection.Normalize();

		if (vectorToNewRotation != Vector3.zero)
			_endRotation = Quaternion.LookRotation(vectorToNewRotation);
		else
			_endRotation = in_rotation;

		// Gives 0 for the same direction, 0.5 for a right angle and 1 for the opposite direction.
		_rotationAmplitude = (1.0f - Vector3.Dot(vectorToNewRotation, currentAimedDirection)) * 0.5f;

        if (_rotationAmplitude < ROTATION_EPSILON)
        {
            _currentRotationTimeEnd = 0;
            _isRotatingNow = false;
            return;
        }


		// here we want find the roll rotation towards needed rotation side 
		_isRotatingNow = true;
		_startRotation = in_rotation;
		_currentRotationTime = 0;
		_currentRotationTimeEnd = _rotation180Time;
		
		if(_useRollRotation)
		{
			// The sign of the cross product's vertical part decides whether the model rolls to one
			// side or the other; only the sign is kept.
			Vector3 sideDir = Vector3.Cross(vectorToNewRotation, currentAimedDirection);
			float coeff = Vector3.Dot(sideDir, Vector3.up);
			if(coeff > 0)
			{
				coeff = 1.0f;
			}else
			{
				coeff = -1.0f;
			}
			// with amplitude (e.g. if vectorToNewRotation is equal currentAimedDirection, roll amplitude will have 0 value)
			_currentRollAmplitude = _rotationAmplitude * MAX_ROLL_ROTATION_DEGREES * coeff * _rollAmplitudeCoeff;
		}		
	}

	/// <summary>
	/// Cubic ease-out from 0 to 1 that starts fast and slows down at the end.
	/// </summary>
	protected float QubicInverse(float in_value)
	{
		float inv = 1.0f - in_value;
		
		return 1 - (inv*inv*inv);
	}

	protected float InverseLinear(float in_value)
	{
		return 1 - in_value;
	}
}
