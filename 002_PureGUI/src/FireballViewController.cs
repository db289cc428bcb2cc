/*
 * Holds one public flag, isRenderer3D, with no behavior of its own.
 */
using UnityEngine;

public class FireballViewController : MonoBehaviour
{
    public bool isRenderer3D;
}
