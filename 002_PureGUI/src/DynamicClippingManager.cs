/*
 * Gives each enabled DynamicClippingSetup its own orthographic camera, taken from a pool or
 * created as a child of this object, and returns that camera to the pool when the setup is
 * disabled. Add and Remove run from the setup's static enable and disable events, subscribed in
 * Awake and dropped in OnDestroy. Every LateUpdate, each assigned camera gets its scissor
 * rectangle recomputed from its setup through PureCamera_Clipping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DynamicClippingManager : MonoSingleton<DynamicClippingManager>
{
    public Vector3 CameraPosition = new Vector3(0.5f, -0.5f, 0);
    public int CamerasDepth = 11;

    private float _size;

    private Queue<Camera> _camerasPool = new Queue<Camera>();
    private Dictionary<DynamicClippingSetup, Camera> _clippingSetups = new Dictionary<DynamicClippingSetup, Camera>();

    private void Add(DynamicClippingSetup setup)
    {
        // Re-adding a setup first pools its old camera, so one setup never holds two cameras.
        if (_clippingSetups.ContainsKey(setup))
        {
            Remove(setup);
        }

        Camera currentCamera;
        if (_camerasPool.Count == 0)
        {
          currentCamera = CreateClippingCamera();
        }
        else
        {
          currentCamera = _camerasPool.Dequeue();
        }

        // Mask and layer both use the setup's layer, e.g. layer 9 gives mask 512, so the camera
        // renders only that layer.
        currentCamera.cullingMask = (1 << setup.Layer);
        currentCamera.gameObject.layer = setup.Layer;
        currentCamera.depth = CamerasDepth;
        
        currentCamera.enabled = true;

        _clippingSetups.Add(setup, currentCamera);
    }

    private void Remove(DynamicClippingSetup setup)
    {
        if (!_clippingSetups.ContainsKey(setup))
        {
            return;
        }

        Camera currentCamera = _clippingSetups[setup];
        _clippingSetups.Remove(setup);

        // A destroyed Unity camera compares equal to null; such an entry is dropped without being
        // pooled.
        if (currentCamera == null)
        {
            return;
        }

        currentCamera.enabled = false;

        // Keeps the same camera from being queued twice, so two setups cannot later be handed one
        // camera.
        if (!_camerasPool.Contains(currentCamera))
        {
            _camerasPool.Enqueue(currentCamera);
      }

        _clippingSetups.Remove(setup);
    }

    void Awake()
    {
        DynamicClippingSetup.OnEnableClippingSetup += Add;
        DynamicClippingSetup.OnDisableClippingSetup += Remove;
    }

    private void LateUpdate()
    {
        foreach (var pair in _clippingSetups)
        {
            var cam = pair.Value;
            PureGUI.PureCamera_Clipping.SetScissorRect(cam, pair.Key);
        }
    }

    public List<Camera> GetActiveCameras()
    {
        List<Camera> cameras = new List<Camera>();
        foreach (var pair in _clippingSetups)
        {
            if (!pair.Value.enabled)
            {
                continue;
            }

            cameras.Add(pair.Value);
        }

        return cameras;
    }

    private int m_dynamicCameraID = 0;
    private Camera CreateClippingCamera()
    {
        Camera camera = new GameObject("DynamicClippingCamera_" + m_dynamicCameraID++, typeof(Camera)).GetComponent<Camera>();
      // Clearing only depth lets this camera draw over lower-depth cameras without erasing their
      // image.
      camera.clearFlags = CameraClearFlags.Depth;
      camera.gameObject.transform.parent = gameObject.transform;

        camera.orthographic = true;

        camera.gameObject.transform.localPosition = Vector3.zero;
        return camera;
    }

    void OnDestroy()
    {
        DynamicClippingSetup.OnEnableClippingSetup -= Add;
        DynamicClippingSetup.OnDisableClippingSetup -= Remove;

        foreach (var pair in _clippingSetups)
        {
            Destroy(pair.Value);
        }
    }
}
