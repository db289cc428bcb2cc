/*
 * Inspector data: integer width, height and offsets, excluded points and a position offset.
 */
using UnityEngine;

public class SpaceportHeight : MonoBehaviour
{
    public int Width;
    public int OffsetX;
    public int Height;
    public int OffsetY;
    public Vector2[] Excluded;
    public Vector3 PositionOffset;
}
