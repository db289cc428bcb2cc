/*
 * Fades a camera-facing lens flare in and out depending on whether its root can be seen from a
 * camera. Each LateUpdate, LensFlareController tests visibility and moves a fade timer toward
 * FadeInFadeOutTime or toward zero. It switches the root object on or off at the ends and pushes
 * the resulting intensity to every LensFlarePart, which scales its own material colour. Both
 * classes initialise lazily in TryInit, and OverrideCameraTransform also calls it before replacing
 * the camera.
 */
using System;
using UnityEngine;


[Serializable]
public class LensFlarePart
{
    public string           LensColorShaderPropName;
    public bool             AlphaChangeOnly;
    public Renderer         RenderPtr;

    private Material        m_material;
    private Color           m_startColor;

    private int             m_colorShaderPropID = -1;
    private bool            m_isInit;

    /// <summary>
    /// Caches the material and its starting colour once; SetValue reads both, so this must run
    /// first.
    /// </summary>
    public void TryInit()
    {
        if (m_isInit)
        {
            return;
        }

        m_isInit = true;
        m_colorShaderPropID = Shader.PropertyToID(LensColorShaderPropName);
        // Renderer.material returns this renderer's own material instance, so colour changes leave
        // other renderers using the same asset untouched.
        m_material = RenderPtr.material;
        m_startColor = m_material.GetColor(m_colorShaderPropID);
    }

    /// <summary>
    /// Always scales the start colour, never the current one, so values do not compound. Example: a
    /// start of (1, 0.5, 0, 1) and a value of 0.5 give (0.5, 0.25, 0, 0.5), or (1, 0.5, 0, 0.5)
    /// with AlphaChangeOnly.
    /// </summary>
    public void SetValue(float in_value)
    {
        Color newColor = m_startColor;
        if (AlphaChangeOnly)
        {
            newColor.a *= in_value;
        }
        else
        {
            newColor *= in_value;
        }

        m_material.SetColor(m_colorShaderPropID, newColor);
    }
}

public class LensFlareController : MonoBehaviour
{
    public GameObject                 LensFlareRootObj;
    public LensFlarePart[]            LensFlareParts;

    public float                      FadeInFadeOutTime     = 0.1f;
    public float                      Intensity;

    private bool                      m_isInit              = false;
    private Transform                 m_lensRootTransform;
    private Transform                 m_cameraTransform;
    private Camera                    m_camera;
    private float                     m_currentLensTime     = 0.0f;
    private bool                      m_lensFlareIsOn       = false;
    private float                     m_boundingSphereRadius = 1.0f;

    private int                       m_collisionLayer      = -1;

    /// <summary>
    /// Because the timer is reset to zero, switching on here starts at zero intensity and fades in
    /// over FadeInFadeOutTime.
    /// </summary>
    public void SetActiveRootInstantly(bool in_active)
    {
        m_lensFlareIsOn = in_active;
        LensFlareRootObj.SetActive(in_active);
        m_currentLensTime = 0.0f;
    }

    public void OverrideCameraTransform(Transform in_cameraTransform)
    {
        TryInit();
        m_cameraTransform = in_cameraTransform;
        m_camera = m_cameraTransform.GetComponent<Camera>();
    }

    /// <summary>
    /// TryInit sets m_collisionLayer to the root's layer bit, so a mask set here before
    /// initialisation is replaced.
    /// </summary>
    public void OverrideCollisionLayerMask(int in_layerMask)
    {
        m_collisionLayer = in_layerMask;
    }

    private void Start()
    {
        TryInit();
    }

    private void LateUpdate()
    {
        TryInit();

        Vector3 lensWorldPosition = m_lensRootTransform.position;
        Vector3 fromLensToCameraRay =  m_cameraTransform.position  - lensWorldPosition;
        Vector3 fromLensToCameraNormal = fromLensToCameraRay.normalized;

        Ray fromLensToCameraRaycast = new Ray(lensWorldPosition, fromLensToCameraNormal);
        float deltaTime = Time.deltaTime;
        bool isVisible = false;

        //check first object direction
        bool isDirectionAcceptable = (Vector3.Dot(fromLensToCameraNormal, m_cameraTransform.rotation * Vector3.forward) < 0.0f);
        // A negative dot product means the camera's forward points back along the lens-to-camera
        // vector, so the lens is in front of the camera. Only then are the frustum and raycast
        // checks run.
        if (isDirectionAcceptable)
        {
            Plane[] cameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(m_camera);
            if (TransformHelper.IsIntersectFrustumPlanesAndSphere(ref cameraFrustumPlanes, ref lensWorldPosition, m_boundingSphereRadius))
            {
                // Any collider on the mask lying between the lens and the camera, within their
                // distance, hides the flare.
                if (!Physics.Raycast(fromLensToCameraRaycast, fromLensToCameraRay.magnitude, m_collisionLayer))
                {
                    isVisible = true;
                }
            }
        }

        if (isVisible)
        {
            m_currentLensTime += deltaTime;

            if (!m_lensFlareIsOn)
            {
                m_lensFlareIsOn = true;
                LensFlareRootObj.SetActive(true);
            }

            // Clamping keeps the intensity ratio below at 1 or less.
            if (m_currentLensTime > FadeInFadeOutTime)
            {
                m_currentLensTime = FadeInFadeOutTime;
            }
        }
        else
        {
            m_currentLensTime -= deltaTime;

            // The root is switched off only after the timer passes zero, so the flare fades out
            // fully before it disappears.
            if (m_currentLensTime < 0.0f)
            {
                m_lensFlareIsOn = false;
                LensFlareRootObj.SetActive(false);
                m_currentLensTime = 0.0f;
            }
        }

        if (m_lensFlareIsOn)
        {
            // Copying the camera rotation keeps the flare facing the camera plane.
            m_lensRootTransform.rotation = m_cameraTransform.rotation;

            // Example: with FadeInFadeOutTime 0.1, three visible frames of 0.02 s give a timer of
            // 0.06, so each part gets 0.6 × Intensity.
            float resultIntensity = Intensity * (m_currentLensTime / FadeInFadeOutTime);
            for (int i = 0; i < LensFlareParts.Length; ++i)
            {
                LensFlareParts[i].SetValue(resultIntensity);
            }
        }
    }

    private void TryInit()
    {
        if (m_isInit)
        {
            return;
        }

        m_isInit = true;
        m_lensRootTransform = LensFlareRootObj.transform;

        for (int i = 0; i < LensFlareParts.Length; ++i)
        {
            LensFlareParts[i].TryInit();
        }

        // Raycasts hit only colliders on the flare root's own layer unless
        // OverrideCollisionLayerMask is called afterwards.
        m_collisionLayer = 1 << LensFlareRootObj.layer;
        m_boundingSphereRadius = TransformHelper.GetBoundingSphereWithCenterOnRootTransformRadiusFromSubObjectAABB(m_lensRootTransform);

        // Defaults to the first entry of Camera.allCameras; OverrideCameraTransform replaces it.
        m_cameraTransform = Camera.allCameras[0].transform;
        m_camera = m_cameraTransform.GetComponent<Camera>();
    }
}
