/*
 * Singleton that exposes the Camera component on its own GameObject, cached in Awake.
 */
using UnityEngine;

public class RenderCamera : MonoSingleton<RenderCamera> {
    void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    private Camera _camera;
    public Camera Camera
    {
        get
        {
            return _camera;
        }
    }
}
