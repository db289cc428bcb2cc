/*
 * Shows or hides an optional rope object; does nothing when none is assigned.
 */
using UnityEngine;

public class SpaceportStorageRopesSetter : MonoBehaviour
{
    public GameObject RopeObject;
    public void SetAirShipRope(bool enable)
    {
        if(RopeObject != null)
            RopeObject.SetActive(enable);
    }
}
