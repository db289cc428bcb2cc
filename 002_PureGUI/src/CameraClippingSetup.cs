using UnityEngine;

/// <summary>
/// Clips one camera to Area, a rect in GUI units measured from the screen center with y pointing
/// down, reapplied on the first LateUpdate after each enable.
/// </summary>
public class CameraClippingSetup : MonoBehaviour
{
    public Rect Area = new Rect(0, 0, 0, 0);

    private Camera _camera;
    private bool _needToSetClippingMask;

    void Awake()
    {
      _camera = gameObject.GetComponent<Camera>();
    }

    void Start()
    {
    }

    void OnEnable()
    {
      _needToSetClippingMask = true;
    }

    void LateUpdate()
    {
      if (_needToSetClippingMask)
      {
        _needToSetClippingMask = false;
        SetScissorRect(ConvertRect(Vector3.zero, Area));
      }
    }
    
    /// <summary>
    /// Divides by AspectDPI when PureCamera exists, then maps to viewport fractions; e.g. on
    /// 800x600 a rect (0,0,100,50) with AspectDPI 1 becomes x=0.5, y=(300-50)/600.
    /// </summary>
    private Rect ConvertRect(Vector3 position, Rect rect)
    {
      if (PureGUI.PureCamera.IsInstantiated)
      {
          position.x /= PureGUI.PureCamera.Instance.AspectDPI;
          position.y /= PureGUI.PureCamera.Instance.AspectDPI;
          rect.x /= PureGUI.PureCamera.Instance.AspectDPI;
          rect.y /= PureGUI.PureCamera.Instance.AspectDPI;
          rect.width /= PureGUI.PureCamera.Instance.AspectDPI;
          rect.height /= PureGUI.PureCamera.Instance.AspectDPI;

          zalleZo.Warn(this, "PureCamera.Instance.AspectDPI = " + PureGUI.PureCamera.Instance.AspectDPI);
      }

      rect.x = (position.x + Screen.width / 2) + rect.x;
      rect.y = (Screen.height / 2) - rect.height - rect.y + position.y;

      return new Rect
             {
               x = rect.x / Screen.width,
               width = rect.width / Screen.width,

               y = rect.y / Screen.height,
               height = rect.height / Screen.height,
             };
    }

    public void SetScissorRect(Rect rect)
    {
      if (_camera != null)
      {
        // Set full screen and reset projection matrix to calculte entire transormation matrix.
        _camera.rect = new Rect(0, 0, 1, 1);
        _camera.ResetProjectionMatrix();
        var masterMatrix = _camera.projectionMatrix;
              
        // Now set camera area, which we need to clip and calculate clipping transformation.
        _camera.rect = rect;
              
        // We get basic camera transformation matrix.
        var basicProjection = Matrix4x4.TRS(new Vector3(rect.x, rect.y, 0),
          Quaternion.identity, new Vector3(rect.width, rect.height, 1));
        
        // If we want the full transformation for this camera, we can calculate it as - "A * basicProjection",
        // but we need clipping part, so we devide by it's transformation matrix - "basicProjection".
        var clippingTransformation = Matrix4x4.TRS(new Vector3(1.0f / rect.width - 1.0f, 1.0f / rect.height - 1.0f, 0),
          Quaternion.identity, new Vector3(1.0f / rect.width, 1.0f / rect.height, 1));
        
        // We need to calculate coordinates shift, that returns camera in central position.
        var positionShift = Matrix4x4.TRS(new Vector3(-rect.x * 2 / rect.width, -rect.y * 2 / rect.height, 0), 
          Quaternion.identity, Vector3.one);

        // The left-to-right order matters: matrix products do not commute.
        _camera.projectionMatrix = positionShift * clippingTransformation * masterMatrix;
      }
    }

    void OnDrawGizmos()
    {
      Gizmos.color = Color.red;
      Gizmos.DrawWireCube(new Vector3(Area.width / 2 + Area.xMin, -(Area.height / 2 + Area.yMin), transform.position.z),
                          new Vector3(Area.width, Area.height, 0));
    }
}
