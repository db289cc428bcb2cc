/*
 * Attaches a preset camera to a look pivot inside a unit's hierarchy and shows it, or hides it
 * again.
 */
using UnityEngine;

public class LookCamera : MonoBehaviour
{
    public UnityEngine.Camera _lookCamera;

    public void Enable(GameObject unit)

    {
        Transform pivot = unit.transform.FindChild("_ObjectPrefab/hero_Rhino_new/Bip001/LookPivot");
        if (pivot != null)
        {
            // Passing false for worldPositionStays makes the camera take the pivot's pose. If the
            // pivot path is missing, nothing changes.
            _lookCamera.transform.SetParent(pivot, false);
            _lookCamera.gameObject.SetActive(true);
        }
    }

    public void Disable()
    {
        _lookCamera.gameObject.SetActive(false);
    }
}
