/*
 * References to a tower and short and long wall pieces along X and Z.
 */
using UnityEngine;

public class WallProperties : MonoBehaviour
{
    public Transform Tower;
    public Transform WallX;
    public Transform WallZ;
    public Transform LongWallX;
    public Transform LongWallZ;
}
