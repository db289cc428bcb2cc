/*
 * Raises VisibleChanged whenever the object's collider bounds enter or leave the main camera
 * frustum, tested once per frame in LateUpdate. The bounds are read on enable, so later movement
 * isn't seen until it is enabled again.
 */
using UnityEngine;

public class RendererVisibilityObserver : MonoBehaviour
{
    private Bounds m_objectBounds;
    public CallbackB VisibleChanged;

    private bool _visible;

    void OnEnable()
    {
        Collider tBoxCollider = gameObject.GetComponent<Collider>();
        m_objectBounds = tBoxCollider.bounds;
    }

    private void SetVisible(bool in_visible)
    {
        // Fires only on a change; _visible starts false, so the first callback comes when the
        // object is first in view.
        if (_visible != in_visible)
        {
            _visible = in_visible;
            OnVisibleChanged();
        }
    }

    private void OnVisibleChanged()
    {
        if( VisibleChanged != null )
            VisibleChanged( _visible );
    }

    void LateUpdate()
    {
        SetVisible(GeometryUtility.TestPlanesAABB(GameCamera.instance.viewControl.СurrentMainCameraFrustumPlanes, m_objectBounds));
    }
}
