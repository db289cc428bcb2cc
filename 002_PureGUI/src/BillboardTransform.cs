using UnityEngine;

// Rotate object in game with y axis applyed up and zero on x axis. To face ship camera.
public class BillboardTransform : MonoBehaviour
{
    private Transform m_cameraTransform;
    private Transform m_thisObjTransform;  
    public bool UnscaledDeltaTime = false;
    
    void Awake()
    {
        m_thisObjTransform = gameObject.transform;
        if(MonoSingleton<GameCamera>.isInstantinated)
            m_cameraTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
        else m_cameraTransform = Camera.allCameras[0].transform;
        
        // The render camera overrides the game camera when UnscaledDeltaTime is set.
        if(UnscaledDeltaTime == true)
        {
            m_cameraTransform = MonoSingleton<RenderCamera>.get.Camera.transform;
        }
    }

    void Update()
    {
        TransformHelper.RotateVerticalBillboard(m_thisObjTransform, m_cameraTransform);
    }
}
