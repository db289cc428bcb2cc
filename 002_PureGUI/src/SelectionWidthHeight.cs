/*
 * Plain data holder for a width, a height and an offset vector set in the inspector.
 */
using UnityEngine;

public class SelectionWidthHeight : MonoBehaviour
{
    public float Width;
    public float Height;
    public Vector3 Offset;
}
