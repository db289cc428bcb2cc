/*
 * Attaches a plain radius value to a scene object, with no behavior.
 */
using UnityEngine;

public class GlobalMapFlyPathObstacle : MonoBehaviour
{
    public float Radius;
}
