/*
 * Passes a rectangular area and its transform to whatever handlers are attached to two static
 * delegates: one is called when the component is enabled, the other when it is disabled. Handlers
 * receive the component itself and read the area and transform through the interface methods.
 * ManualResetClippingSetup swaps the area by calling the disable handler, assigning the new rect,
 * and then calling the enable handler.
 */
using UnityEngine;

public delegate void CallbackDCS(DynamicClippingSetup dcs);


public class DynamicClippingSetup : MonoBehaviour, PureGUI.IClipingSetupInterface
{
    public static CallbackDCS OnEnableClippingSetup;
    public static CallbackDCS OnDisableClippingSetup;

    public int Layer = -1;

    public bool ManualSetEnableClippingSetup = false;
    bool _needToSetEnableClippingSetup;

    public Rect Area;

    public Rect GetAreaRect()
    {
        return Area;
    }

    bool m_transformInit;
    Transform m_transform;
    /// <summary>
    /// Caches the transform on the first call so later calls reuse the stored reference.
    /// </summary>
    public Transform GetTransform()
    {
        if (!m_transformInit)
        {
            m_transformInit = true;
            m_transform = transform;
        }
        return m_transform;
    }

    void OnEnable()
    {
        if (OnEnableClippingSetup != null)
        {
            OnEnableClippingSetup(this);

            if (ManualSetEnableClippingSetup)
                _needToSetEnableClippingSetup = false;
        }
    }

    void OnDisable()
    {
        if (OnDisableClippingSetup != null)
        {
            OnDisableClippingSetup(this);

            if (ManualSetEnableClippingSetup)
                _needToSetEnableClippingSetup = true;
        }
    }

    public void ManualResetClippingSetup(Rect area)
    {
        if (OnDisableClippingSetup != null)
        {
            OnDisableClippingSetup(this);
        }

        Area = area;

        if (OnEnableClippingSetup != null)
        {
            // Only an object that is active in the hierarchy is announced again here; otherwise
            // only the flag is set.
            if (gameObject.activeInHierarchy)
            {
                OnEnableClippingSetup(this);
            }
            else
            {
                _needToSetEnableClippingSetup = true;
            }
        }
    }

    void OnDrawGizmos()
    {
        PureGUI.PureCamera_Clipping.DrawScissorRect(this);
    }
}
