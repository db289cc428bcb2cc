/*
 * Turns this object toward a camera every frame through TransformHelper, either with or without
 * its current local rotation. Awake picks the camera once: the GameCamera's main camera, else the
 * first camera Unity lists, else none.
 */
using UnityEngine;

public class BillboardByAxisZTransform : MonoBehaviour
{
    private Transform m_cameraTransform;
    private Transform m_thisObjTransform;  
    public bool UnscaledDeltaTime = false;
    public bool UseLocalRotation = false;

    void Awake()
    {
        m_thisObjTransform = gameObject.transform;
        if(MonoSingleton<GameCamera>.isInstantinated)
            m_cameraTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
        else if(Camera.allCamerasCount > 0)
            m_cameraTransform = Camera.allCameras[0].transform;

        // Setting this flag replaces the camera picked above with the RenderCamera's camera.
        if(UnscaledDeltaTime == true)
        {
            m_cameraTransform = MonoSingleton<RenderCamera>.get.Camera.transform;
        }
    }

    void Update()
    {
        if (UseLocalRotation)
        {
            TransformHelper.RotateLaserGroupBillboardWithLocalRotation(m_thisObjTransform, m_cameraTransform, m_thisObjTransform.localRotation);
        }
        else
        {
            TransformHelper.RotateLaserGroupBillboard(m_thisObjTransform, m_cameraTransform);
        }
    }
}
