using UnityEngine;

/// <summary>
/// Position and rotation computed by a movement algorithm.
/// </summary>
public struct VectorQuaternionPair
{
	public Vector3 Vector;
	public Quaternion Quaternion;

	public VectorQuaternionPair(Vector3 vector, Quaternion quaternion)
	{
		Vector = vector;
		Quaternion = quaternion;
	}
}
