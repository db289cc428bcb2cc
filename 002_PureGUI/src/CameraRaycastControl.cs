/*
 * Relays pointer events from the sibling CameraDragControl to this component's own public delegate
 * fields, so other objects can react to ground hits without subscribing to the drag control
 * directly. Awake subscribes one private handler per drag-control event. Each handler checks that
 * its matching field is set, then invokes it with the same hit point, ray and distance, or with no
 * arguments. Some events are renamed on the way through: the drag control's touch event becomes
 * OnRaycastHitCallback, and its pre-stationary event becomes OnPreIdleCallback.
 */
using UnityEngine;

/// <summary>
/// Guarantees that the CameraDragControl fetched by GetComponent in Awake is present on the same
/// object.
/// </summary>
[RequireComponent(typeof(CameraDragControl))]
public class CameraRaycastControl : MonoBehaviour {
    public LayerMask layerMask;
    // ссылки
    private CameraDragControl _dragControl;
    private GameObject _cursor;

    /// <summary>
    /// Поссылать попадания рейкаста, после leftmouseup
    /// </summary>
    /// <param name="hit"></param>
    public delegate void RaycastHitDelegate(Vector3 hit);
    /// <summary>
    /// Variant for listeners that want the ray and the hit distance themselves, rather than a
    /// resolved world point.
    /// </summary>
    public delegate void RaycastHitWithRayParamDelegate(Ray ray, float dist);
   
    /// <summary>
    /// Поссылать попадания рейкаста во время зажатия мыши (leftmouse) или во время движения мышкой.
    /// </summary>
    public RaycastHitDelegate OnRaycastHitCallback = null;
    public RaycastHitDelegate OnDragCallback = null;
    public RaycastHitDelegate OnStationaryCallback = null;
    public RaycastHitDelegate OnTouchDownCallback = null;
    public RaycastHitDelegate OnAutoTouchCallback = null;
    public RaycastHitDelegate OnPreIdleCallback = null;

    public RaycastHitWithRayParamDelegate OnRaycastHitWithRayParamCallback = null;
    public RaycastHitWithRayParamDelegate OnTouchDownHitWithRayParamCallback = null;


    public Callback OnTouchEndedCallback = null;
    public Callback OnAnyTouchEndedCallback = null;

    public float raySize = 100f; 
     

    /// <summary>
    /// Casts a ray through the screen centre against the game camera's ground plane and returns the
    /// point at the distance Raycast writes out. The centre uses integer halves, so a 1920x1080
    /// screen gives pixel 960,540 and a width of 1081 gives 540.
    /// </summary>
    public Vector3 GetRaycastFromCenter()
    {
        Ray ray = _dragControl.GetRayFromScreenPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        float distance;
        MonoSingleton<GameCamera>.Instance.GroundPlane.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }

    // Use this for initialization
    void Awake () {
        // Subscribing in Awake attaches every handler before any Update of the drag control can
        // raise an event.
        _dragControl = GetComponent<CameraDragControl>();
        _dragControl.OnTouchCallback += OnTouch;
        _dragControl.OnDragCallback += OnDrag;
        _dragControl.OnStationaryCallback += OnStationary;
        _dragControl.OnTouchDownCallback += OnTouchDown;
        _dragControl.OnAutoTouchCallback += OnAutoTouch;
        _dragControl.OnTouchEndedCallback += OnTouchEnded;
        _dragControl.OnAnyTouchEndedCallback += OnAnyTouchEnded;
        _dragControl.OnPreStationaryCallback += OnPreIdle;

        _dragControl.OnTouchWithRayParamCallback += OnRaycastHitWithRayParam;
        _dragControl.OnTouchDownWithRayParamCallback += OnTouchDownHitWithRayParam;
    }

    private void CreateCursor(Vector3 hit)
    {
    }

    private void DestroyCursor()
    {
    }

    private void MoveCursor(Vector3 hit)
    {
        
    }
    private void OnAutoTouch(Vector3 hit)
    {
        if (OnAutoTouchCallback != null)
        {
            MoveCursor(hit);
            OnAutoTouchCallback(hit);
        }
    }

    private void OnRaycastHitWithRayParam(Ray ray, float dist)
    {
        if (OnRaycastHitWithRayParamCallback != null)
        {
            OnRaycastHitWithRayParamCallback(ray, dist);
        }
    }
    
    private void OnTouchDownHitWithRayParam(Ray ray, float dist) 
    {
        if (OnTouchDownHitWithRayParamCallback != null)
        {
            OnTouchDownHitWithRayParamCallback(ray, dist);
        }
    }

    private void OnTouchDown(Vector3 hit)
    {
        MoveCursor(hit);
        if (OnTouchDownCallback != null)
        {
            OnTouchDownCallback(hit);
        }
    }

    /// <summary>
    /// Public, so besides receiving the drag control's touch event it can be called directly to
    /// push a hit point to OnRaycastHitCallback listeners.
    /// </summary>
    public void OnTouch(Vector3 hit)
    {
        if (OnRaycastHitCallback != null)
        {
            MoveCursor(hit);
            OnRaycastHitCallback(hit);
        }   
    }

    private void OnDrag(Vector3 hit)
    {
        MoveCursor(hit);
        if (OnDragCallback != null)
        {
            OnDragCallback(hit);
        }
    }

    private void OnStationary(Vector3 hit)
    {
        if (OnStationaryCallback != null)
        {
            MoveCursor(hit);
            OnStationaryCallback(hit);
        }
    }
    
    private void OnTouchEnded()
    {
        if (this.OnTouchEndedCallback != null)
        {
            this.OnTouchEndedCallback();
        }
    }

    private void OnAnyTouchEnded()
    {
        if (this.OnAnyTouchEndedCallback != null)
        {
            this.OnAnyTouchEndedCallback();
        }
    }

    /// <summary>
    /// Bound in Awake to the drag control's OnPreStationaryCallback and republished under the idle
    /// name.
    /// </summary>
    private void OnPreIdle(Vector3 hit)
    {
        if (this.OnPreIdleCallback != null)
        {
            this.OnPreIdleCallback(hit);
        }
    }

}
