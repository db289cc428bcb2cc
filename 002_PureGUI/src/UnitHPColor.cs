/*
 * Holds one Inspector-set HP color on a unit's GameObject.
 */
using UnityEngine;

public class UnitHPColor : MonoBehaviour
{
    public Color HPColor;
}
