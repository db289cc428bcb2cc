/*
 * Base for the movement algorithms: Calculate gives the next position and rotation toward a
 * destination reached at time at, written into the shared CalculationResult. Now reads server time
 * when UseServerTime is set and game time otherwise.
 */
using UnityEngine;

public abstract class ModelMovementAlgorithm
{
    public Vector3 StartPoint { get; set; }
	public bool UseServerTime = false;
	
	protected VectorQuaternionPair CalculationResult;
	
    public abstract VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo = default(Vector3));
    
	public virtual void Reset ()
	{

	}
	
	protected long Now()
	{
		return UseServerTime ? MonoSingleton<SyncQueue>.get.serverTime : GameObjectState.Now();
	}
}
