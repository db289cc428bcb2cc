/*
 * Raises OnTouchCallback or OnTouchDownCallback when a touch ray reported by the game camera's
 * raycast control hits this object's own collider. It subscribes to both events on enable and
 * unsubscribes on disable. Each reported ray is cast again against this object's layer only.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjColliderScript : MonoBehaviour
{

    public Callback OnTouchCallback;
    public Callback OnTouchDownCallback;
    int _hitLayerMask;

    Collider m_collider;
    bool _subscribeToOnRaycastHitWithRayParamCallback;

    void Awake()
    {
        // Bit mask of this object's layer alone, taken once in Awake, so a later change of layer
        // is not picked up.
        _hitLayerMask = 1 << gameObject.layer;
        m_collider = GetComponent<Collider>();
    }

    void OnEnable()
    {
        SubscribeToOnRaycastHitWithRayParamCallback();
    }

    void OnDisable()
    {
        UnsubscribeFromOnRaycastHitWithRayParamCallback();
    }

    /// <summary>
    /// Does nothing until the GameCamera singleton exists, so if it was missing at enable time this
    /// must be called again later. The flag prevents adding the handlers twice.
    /// </summary>
    public void SubscribeToOnRaycastHitWithRayParamCallback()
    {
        if (!MonoSingleton<GameCamera>.isInstantinated)
            return;

        if (_subscribeToOnRaycastHitWithRayParamCallback)
            return;

        MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitWithRayParamCallback += Touched;
        MonoSingleton<GameCamera>.get.raycastControl.OnTouchDownHitWithRayParamCallback += TouchDown;

        _subscribeToOnRaycastHitWithRayParamCallback = true;
    }

    void UnsubscribeFromOnRaycastHitWithRayParamCallback()
    {
        if (!MonoSingleton<GameCamera>.isInstantinated)
            return;

        MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitWithRayParamCallback -= Touched;
        MonoSingleton<GameCamera>.get.raycastControl.OnTouchDownHitWithRayParamCallback -= TouchDown;

        _subscribeToOnRaycastHitWithRayParamCallback = false;
    }


    void TouchDown(Ray ray, float dist)
    {
        RaiseEventIfHit(ray, dist, OnTouchDownCallback);
    }

    void Touched(Ray ray, float dist)
    {
        RaiseEventIfHit(ray, dist, OnTouchCallback);
    }

    void RaiseEventIfHit(Ray ray, float dist, Callback cb)
    {
        RaycastHit hit;

        // The nearest hit on this layer must be this collider, so another collider on the same
        // layer in front of it blocks the callback. A null callback is skipped.
        if (Physics.Raycast(ray, out hit, float.MaxValue, _hitLayerMask))
        {
            if (hit.collider == m_collider && cb != null)
            {
                cb();
            }
        }
    }
}
