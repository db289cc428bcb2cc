/*
 * Shows a full-screen overlay that survives scene loads, with a fixed 3D unit model behind a text
 * hint and a return-home button. On enable it sizes the collider, vignette and 3D renderer to the
 * scaled screen and switches the skybox into blur mode. When the snapshot layer exists, it also
 * pauses that layer's animation, reorders and filters the 3D camera, and spawns the model unless a
 * warning popup is active. OnDisable restores the saved camera settings and initial depths,
 * destroys spawned objects and turns blur mode off. SetText sizes the hint background to the text,
 * and LateUpdate measures it once more.
 */
using PureGUI;
using UnityEngine;

public class FormBlurScreen : PureForm
{
    public PureWidget Collider;
    public PureWidget VignettingWidget;
    public PureLORLEBEXLabelWidget TextSprite;
    public PureSprite TextSpriteBackground;
    public int TextSpriteBackgroundOffset = 10;
    public PureButton ReturnHomeButton;
    public PureLORLEBEXLabelWidget ReturnHomeButtonText;

    public PureRenderer3DSetup PureRenderer3DSetupWidget;

    [HideInInspector]
    public bool IsScan;

    private GameObject m_blurScreenHyperionEnvObj = null;

    /// <summary>
    /// Saved by SetCameraRender3D and written back by ResetCameraRender3D, so they only hold real
    /// values after a setup has run.
    /// </summary>
    private int _savedCullingMask;
    private float _savedAngle;
    private float _savedRotationSpeed;
    /// <summary>
    /// Set by SetText so that LateUpdate measures the text again.
    /// </summary>
    private bool _refreshHintBackground = false;
    /// <summary>
    /// Keeps the return-home request from being sent more than once per enable.
    /// </summary>
    private bool _returnHomeClicked;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    protected override void OnEnable()
    {
        ReturnHomeButtonText.Text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;
        _returnHomeClicked = false;
        SetupBlurScreen();
    }

    protected override void OnDisable()
    {
        App.EnableCamera();
        if (PureCamera.IsInstantiated)
        {
            if (PureCamera.IsSnapshotLayerInstantiated)
            {
                PureCamera.SnapshotLayer.EnableAnimationAllowance();
                ResetCameraRender3D();
            }     
        }

        // Destroys the model and the environment spawned by SetupUnits, so a later enable spawns
        // fresh ones.
        if (PureRenderer3DSetupWidget.ObjectToRender != null)
        {
            Destroy(PureRenderer3DSetupWidget.ObjectToRender);
        }

        if (m_blurScreenHyperionEnvObj != null)
        {
            Destroy(m_blurScreenHyperionEnvObj);
        }

        PureTransformHelper.UpdateAll();

        if (PureCamera.IsInstantiated)
        {
            // Puts back the initial depths that SetCameraRender3D swapped.
            if(PureCamera.IsRenderer3DLayerInstantiated)
            {
                PureCamera.Renderer3DLayer.GetComponent<Camera>().depth = PureCamera.Renderer3DLayer.InitialCameraDepth;
            }

            if(PureCamera.IsOverClipLayerInstantiated)
            {
                PureCamera.OverClipLayer.GetComponent<Camera>().depth = PureCamera.OverClipLayer.InitialCameraDepth;
            }
        }

        if (SubsystemMgrBase<SceneRenderMgr>.Initialized)
        {
            SubsystemMgrBase<SceneRenderMgr>.instance.SetupSkyboxBlurScreenMode(false, true, 0);
        }
    }

    private void LateUpdate()
    {
        if (_refreshHintBackground)
        {
            RefreshHintBackground();
            _refreshHintBackground = false;
        }
    }
    
    public void SetupBlurScreen()
    {
        if (PureCamera.IsInstantiated)
        {
            PureCamera camera = PureCamera.Instance;
            // Screen size scaled by AspectDPI, shared by all three full-screen widgets.
            Vector2 cameraScreenDimension = new Vector2(camera.ScreenWidth, camera.ScreenHeight) * camera.AspectDPI;

            Collider.Transform.Dimension = cameraScreenDimension;
            Collider.Transform.UpdateTransform();

            VignettingWidget.Transform.Dimension = cameraScreenDimension;
            VignettingWidget.Transform.UpdateTransform();

            PureRenderer3DSetupWidget.Transform.Dimension = cameraScreenDimension;
            PureRenderer3DSetupWidget.Transform.UpdateTransform();

            // Rectangle centred on the origin; for example, 1920 by 1080 starts at x -960 and y
            // -540 with that width and height.
            Rect area = new Rect(-cameraScreenDimension.x * 0.5f, -cameraScreenDimension.y * 0.5f, cameraScreenDimension.x, cameraScreenDimension.y);
            PureRenderer3DSetupWidget.Area = area;

            if (SubsystemMgrBase<SceneRenderMgr>.Initialized)
            {
                SubsystemMgrBase<SceneRenderMgr>.instance.SetupSkyboxBlurScreenMode(true, true, LayerMask.NameToLayer("PureGUI_BlurRenderer3D"));
            }

            // True when no warning popup is active; the model is spawned only then.
            bool isWarningPopupActive = !PopupManager.IsWarningPopupActive();

            if (PureCamera.IsSnapshotLayerInstantiated)
            {
                PureCamera.SnapshotLayer.DisableAnimationAllowance();
                SetCameraRender3D();
                if (isWarningPopupActive)
                {
                    SetupUnits();
                }
            }
        }
    }

    private void SetupUnits()
    {
        // The model lookup needs the config to be loaded.
        if(!Config.isInstantinated || !Config.get.ConfigLoaded)
            return;
        
        if (PureRenderer3DSetupWidget != null)
        {
            SwitchOn3DModel();
            // The model and its pose are fixed; the environment prefab is parented to the pivot at
            // zero offset, so it moves and turns with the model.
            FormUtility.SetModelToRenderer(PureRenderer3DSetupWidget, (int)UnitId.STEALTHFIGHTER, "1");
            Transform customRendererPivot = PureRenderer3DSetupWidget.GetPivotTransform();
            customRendererPivot.localPosition = new Vector3(-0.5f, 3f, 16f);
            customRendererPivot.localRotation = Quaternion.Euler(24f, 140f, 340f);

            GameObject hyperionEnvPrefab = ResourcesManager.FindPrefabForOtherObj("BlurScreenHyperionEnv", "1");

            if (hyperionEnvPrefab != null)
            {
                m_blurScreenHyperionEnvObj = (GameObject)Instantiate(hyperionEnvPrefab);

                Transform hyperionEnvTransform = m_blurScreenHyperionEnvObj.transform;
                hyperionEnvTransform.parent = customRendererPivot;
                hyperionEnvTransform.localPosition = Vector3.zero;
                hyperionEnvTransform.localRotation = Quaternion.identity;
            }
        }
    }

    public void SwitchOn3DModel()
    {
        Swith3DModel(true);
    }

    public void SwitchOff3DModel()
    {
        Swith3DModel(false);
    }

    private void Swith3DModel(bool on)
    {
        if (PureRenderer3DSetupWidget != null)
        {
            Transform pivot = PureRenderer3DSetupWidget.GetPivotTransform();

            if (pivot != null)
            {
                pivot.gameObject.SetActive(on);
            }
        }
    }

    public void HideText()
    {
        TextSpriteBackground.Active = false;
    }
    public void HideButton()
    {
        ReturnHomeButton.Active = false;
    }

    /// <summary>
    /// Enables the 3D layer camera and saves its mask, view angle and rotation speed. It then swaps
    /// the initial depths of the 3D and over-clip cameras, so each draws at the other's usual
    /// depth, and limits the culling mask to the widget's layer; layer 8, for example, gives mask
    /// 256.
    /// </summary>
    private void SetCameraRender3D()
    {
        Camera render3DCamera = PureCamera.Renderer3DLayer.GetComponent<Camera>();
        Camera overClip = PureCamera.OverClipLayer.GetComponent<Camera>();

        render3DCamera.enabled = true;

        _savedCullingMask = render3DCamera.cullingMask;
        _savedAngle = PureCamera.Renderer3DLayer.ObjectViewAngle;
        _savedRotationSpeed = PureCamera.Renderer3DLayer.ObjectRotationSpeed;

        //pushing down render3d camera
        overClip.depth = PureCamera.Renderer3DLayer.InitialCameraDepth;
        render3DCamera.depth = PureCamera.OverClipLayer.InitialCameraDepth;
        if (PureRenderer3DSetupWidget != null)
            render3DCamera.cullingMask = 1 << PureRenderer3DSetupWidget.gameObject.layer;
    }

    /// <summary>
    /// Restores the saved mask, angle and speed and the initial depth, and leaves the camera
    /// enabled.
    /// </summary>
    private void ResetCameraRender3D()
    {
        Camera render3DCamera = PureCamera.Renderer3DLayer.GetComponent<Camera>();

        render3DCamera.enabled = true;

        render3DCamera.cullingMask = _savedCullingMask;
        render3DCamera.depth = PureCamera.Renderer3DLayer.InitialCameraDepth;

        PureCamera.Renderer3DLayer.ObjectViewAngle = _savedAngle;
        PureCamera.Renderer3DLayer.ObjectRotationSpeed = _savedRotationSpeed;
    }

    public void SetText(string text)
    {
        if (TextSprite != null)
        {
            // The background is hidden when the text is null or empty.
            TextSpriteBackground.Active = !string.IsNullOrEmpty(text);
            TextSprite.Text = text;
            RefreshHintBackground();
            // The width is measured now and again in LateUpdate, after the frame's other updates
            // have run.
            _refreshHintBackground = true;
        }
    }

    private void RefreshHintBackground()
    {
        TextSpriteBackground.Transform.Width = TextSprite.GetTextWidth() + TextSpriteBackgroundOffset;
        TextSpriteBackground.Transform.UpdateTransform();
    }

    /// <summary>
    /// Ignores repeated clicks. The first click shows the returning-home text, stops the sync queue
    /// and clears its pending entries, asks App for the world, and hides the button.
    /// </summary>
    private void ReturnHomeClicked_PureMessage(object sender)
    {
        if(_returnHomeClicked)
        {
            return;
        }

        SetText(GlobalConstants.LoadingTextStrings.ReturningHome);

        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.StopAll(clearQueue: true);
        }

        if (App.isInstantinated)
        {
            App.get.SendNeedWorldRequest(true, true);
        }

        ReturnHomeButton.Active = false;
        _returnHomeClicked = true;
    }

    /// <summary>
    /// Turns off the 3D layer camera; ResetCameraRender3D, run from OnDisable when the snapshot
    /// layer exists, turns it back on.
    /// </summary>
    public void Disable3DRenderer()
    {
        if (PureCamera.IsInstantiated)
        {
            var render3DCamera = PureCamera.Renderer3DLayer.GetComponent<Camera>();
            render3DCamera.enabled = false;
        }    
    }
}
