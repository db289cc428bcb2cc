/*
 * Holds one inspector-assigned Transform for other code to read.
 */
using UnityEngine;

public class BubbleOffsetTransform : MonoBehaviour
{
    public Transform    BubbleTransform;
}
