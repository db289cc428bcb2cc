/*
 * Keeps an object's rotation equal to a chosen camera's rotation every frame. In GUI mode the
 * camera is the UI render camera; otherwise it is the game camera when one exists, and failing
 * that the first camera in Camera.allCameras.
 */
using UnityEngine;

// rotate gameobject for camera tranform

public class LookAtTransform : MonoBehaviour
{
    public bool UnscaledDeltaTime;

    private Transform cameraTransform;
    private Transform thisObjTransform;

	void Awake () 
    {
        thisObjTransform = this.gameObject.transform;

        SetCameraTransform(UnscaledDeltaTime);
	}

	void Update () 
    {
        thisObjTransform.rotation = cameraTransform.rotation;
	}

    /// <summary>
    /// The flag stored in UnscaledDeltaTime picks the camera, and switching modes re-picks it at
    /// once.
    /// </summary>
    public void SetGuiMode(bool in_enable)
    {
        UnscaledDeltaTime = in_enable;
        SetCameraTransform(in_enable);
    }

    private void SetCameraTransform(bool is_UI)
    {
        if (is_UI)
        {
            cameraTransform = MonoSingleton<RenderCamera>.get.Camera.transform;
        }
        else if (MonoSingleton<GameCamera>.isInstantinated)
        {
            cameraTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
        }
        else // for fx debug
        {
            cameraTransform = Camera.allCameras[0].transform;
        }
    }
}
