/*
 * Moves a model toward a destination so that it arrives by a server timestamp, returning the new
 * position and the unchanged rotation. The time left is the target time minus the server time,
 * converted from milliseconds to seconds. Both x and z advance by the same per-frame step, sized
 * from the larger axis distance, and y is never stepped.
 */
using UnityEngine;

public class LinearCellMovementAlgorithm : ModelMovementAlgorithm
{
    public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo)
    {
        float t = (at - SyncQueue.get.serverTime) / 1000.0f;
        Vector3 pos = new Vector3(destination.x, destination.y, destination.z);
        // If the arrival time is now or past, the model snaps to the destination.
        if (t <= 0f)
        {
            return new VectorQuaternionPair(pos, rotation);
        }

        Vector3 diff = destination - position;
        float maxDistanceOnAxis = Mathf.Max(Mathf.Abs(diff.x),Mathf.Abs(diff.z));
        // Example: diff x=4, z=2, t=2 s, deltaTime 0.5 gives speed 2 and a step of 1; since 1 < 4,
        // the result is x+1 and z+1.
        float speedNeeded = maxDistanceOnAxis / t;
        float speedAmount = speedNeeded * Time.deltaTime;

        // A step that would reach or pass the larger axis distance snaps to the destination,
        // including its y.
        if (speedAmount >= maxDistanceOnAxis)
        {
            return new VectorQuaternionPair(pos, rotation);
        }

        Vector3 result =  position;
        float xDir = 0f;
        float zDir = 0f;
        if (Mathf.Abs(diff.x)> float.Epsilon)
        {
            xDir = Mathf.Sign(diff.x) * speedAmount;
        }
        if (Mathf.Abs(diff.z) > float.Epsilon)
        {
            zDir =  Mathf.Sign(diff.z) * speedAmount;
        }

        result.x += xDir;
        result.z += zDir;
        return new VectorQuaternionPair(result, rotation);
    }
}
