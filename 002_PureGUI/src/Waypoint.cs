/*
 * Packs a position, a rotation quaternion, a percent and an angle into one nine-float array, which
 * is what gets serialized under the JSON name t; the properties unpack it by fixed index. IsValid
 * checks only an upper bound of 100 on x, y and z, so any negative coordinate passes.
 */
using UnityEngine;

/// <summary>
/// Содержит положения ракеты в указанном проценте полета
/// </summary>
[System.Serializable]
public class Waypoint : System.IEquatable<Waypoint>
{
    private const float MAX_COORD = 100f;

    [Pathfinding.Serialization.JsonFx.JsonName("t")]
    public float[] targets = new float[9];

    public Waypoint()
    {
    }

    public Waypoint(Vector3 position, float percent, Quaternion rotation, float angle)
    {
        targets[0] = position.x;
        targets[1] = position.y;
        targets[2] = position.z;
        targets[3] = rotation.x;
        targets[4] = rotation.y;
        targets[5] = rotation.z;
        targets[6] = rotation.w;
        targets[7] = percent;
        targets[8] = angle;
    }

    public bool IsValid()
    {
        if (targets[0] > MAX_COORD || targets[1] > MAX_COORD || targets[2] > MAX_COORD)
        {
            return false;
        }
        return true;
    }

    public Vector3 Position
    {
        get
        {
            return new Vector3(targets[0], targets[1], targets[2]);
        }
    }

    public Quaternion Rotation
    {
        get
        {
            return new Quaternion(targets[3], targets[4], targets[5], targets[6]);
        }
    }

    public float Percent
    {
        get { return targets[7]; }
    }

    public float Angle
    {
        get { return targets[8]; }
    }

    private const float Tolerance = 0.0001f;

    /// <summary>
    /// Position and rotation use Unity's Equals, which compares components exactly, while percent
    /// and angle may differ by less than 0.0001.
    /// </summary>
    public bool Equals(Waypoint obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        return Position.Equals(obj.Position) && Rotation.Equals(obj.Rotation) && Mathf.Abs(Percent - obj.Percent) < Tolerance && Mathf.Abs(Angle - obj.Angle) < Tolerance;
    }



    public override string ToString()
    {
        return string.Format("Position {0}, Rotation={1}, Percent=({2}), LookAngleTo=({3})", Position, Rotation, Percent, Angle);
    }
}
