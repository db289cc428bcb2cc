/*
 * Drives the orthographic GUI camera singleton: each frame Update watches the screen size and
 * full-screen flag, recomputes screen DPI and the orthographic size, and copies that size to the
 * companion layer cameras (clipping, snapshot, 3D renderer, over-clip, topmost). LateUpdate then
 * turns mouse or single-touch input into a raycast against the click-layer mask and sends
 * SendMessage events for hover, out, active, clicked, deactive and mouse wheel to the PureWidget
 * that was hit. Screen size and AspectDPI are shared state read by the bubble rotator and the
 * clipping camera. IsOverGUI answers "is the pointer over GUI" from a cached raycast result, which
 * a mobile-only coroutine expires. Start must run before input works, because it builds the
 * raycast layer mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
    [ExecuteInEditMode, RequireComponent(typeof(Camera)), AddComponentMenu("")]
    [Serializable]
    public class PureCamera : MonoSingleton<PureCamera>
    {
        /// <summary>
        /// These method names are sent with SendMessage and DontRequireReceiver, so a widget that
        /// defines none of them is skipped without error.
        /// </summary>
        public const string OnClickedMethod = "OnClickedGUI_Reciever";
        public const string OnActiveMethod = "OnActiveGUI_Reciever";
        public const string OnDeactiveMethod = "OnDeactiveGUI_Reciever";
        public const string OnHoverMethod = "OnHoverGUI_Reciever";
        public const string OnOutMethod = "OnOutGUI_Reciever";
        public const string OnMouseWheel = "OnMouseWheel_Reciever";
        /// <summary>
        /// Aspect threshold (3:2) used by UpdateDPI; screens narrower than this get a
        /// proportionally lower screen DPI.
        /// </summary>
        private const float TARGET_ASPECT_RATIO = 1.5f;

        /// <summary>
        /// Seconds of real time after the last GUI hit before OverGUIRoutine clears the cached
        /// IsOverGUI flag (mobile only).
        /// </summary>
        public float MinTimeBetweenClicks = 0.2f;
        
        public PureSprite DebugInfoTrigger;
        /// <summary>
        /// Invoked with the new size, only when UpdateOrthographic actually changes the
        /// orthographic size.
        /// </summary>
        public OrthoSizeChangeCallback OnOrthoSizeChangeCallback;
        /// <summary>
        /// Invoked after a resolution change, before PureTransformHelper.UpdateAll and the font
        /// pixel-size recalculation.
        /// </summary>
        public PureCallback OnScreenDimensionChangeCallback;

        /// <summary>
        /// Таргет-высота экрана относительно которой идет расчет DPI.
        /// </summary>
        public int TargetScreenHeight = 640;

        /// <summary>
        /// Multiplier on the orthographic size; the property setter reruns UpdateOrthographic when
        /// the value changes.
        /// </summary>
        private float ortographicCoefficient = 1;
        private PureHighlightMgr m_highlightMgr = null;
        // Текущий виджет на который находится курсор.
        // Необходимы несколько переменных-текущих виджетов для:
        // ActiveWidget - выделение игроком виджета (клик \ тап).
        // currentWidget - определение OnOutGUI_Reciever/OnHoverGUI_Reciever.
        // currentWidgetForHover - определение OnHoverGUI_Reciever.
        int guiLayerMask;
        private PureWidget currentWidget = null;
        /// <summary>
        /// Tracks hover separately from currentWidget so that hover/out pairs are sent exactly once
        /// per change of the widget under the cursor.
        /// </summary>
        private PureWidget currentWidgetForHover = null;
        /// <summary>
        /// Widget that got OnActive on a press and waits for the release, which sends it either
        /// Clicked or Deactive.
        /// </summary>
        private PureWidget activedWidget = null;

        /// <summary>
        /// True only on the frame a press starts; guiOneClickLock stays set until the press ends,
        /// which gives edge detection.
        /// </summary>
        private bool guiOneClick = false;
        private bool guiOneClickLock = false;
        /// <summary>
        /// Set when more than one finger touches; all touch input is ignored until every finger
        /// lifts.
        /// </summary>
        private bool skipClick = false;
        /// <summary>
        /// Last touch or mouse position, kept so the release frame on mobile can still raycast
        /// where the finger was.
        /// </summary>
        private Vector3 guiLastPosition = Vector3.zero;
        /// <summary>
        /// guiHaveRay says whether the raycast result may be used this frame; guiHaveRayLock keeps
        /// it alive for one extra frame after a touch ends.
        /// </summary>
        private bool guiHaveRay = false;
        private bool guiHaveRayLock = false;

        // Cписок слоев луча, которые будут проверяться для детекта нажатия на GUI.
        public List<LayerMask> ClickLayers = null;

        /// <summary>
        /// When true, UpdateGUI returns at once, freezing hover and active state.
        /// </summary>
        private bool m_GuiIsLock = false;

        // Restore render texture after disabling it development functionality.
        public bool m_neenRestoreScreenshot = false;
        /// <summary>
        /// True while a snapshot texture restore is pending; cleared once the render texture
        /// reports IsCreated.
        /// </summary>
        public bool m_isRestoreScreenshotNow = false;

        #region Cached IsOverGUI
        /// <summary>
        /// Refreshed by UpdateGUI and IsOverGUI whenever a GUI hit is found.
        /// </summary>
        private bool cachedIsOverGUI = false; // Opimization variable use to decrease count of maches for raycast.
        /// <summary>
        /// Mouse position of the last desktop IsOverGUI raycast; null until the first query.
        /// </summary>
        private Vector3? _cachedMousePosition;
        /// <summary>
        /// Real time of the last GUI hit, or -1 when none is cached.
        /// </summary>
        private float cachedOverGUITime = -1f;
        #endregion
        
        [SerializeField]
        private int interfaceDPI = 300;
        [SerializeField]
        private int screenDPI = 300;
        /// <summary>
        /// Init sets this and screenHeight to -1, so the next Update always sees a size change and
        /// calls UpdateDPI.
        /// </summary>
        [SerializeField]
        private float screenWidth = -1;
        [SerializeField]
        private float screenHeight = -1;
        [SerializeField]
        private float aspectDPI;
        /// <summary>
        /// Last seen Screen.fullScreen; a difference triggers the lost-device marking in Update.
        /// </summary>
        private bool m_fullScreen;

        /// <summary>
        /// These flags read MonoSingleton.isInstantinated directly, so callers can test for a layer
        /// camera without going through its get accessor.
        /// </summary>
        public static bool IsInstantiated { get { return isInstantinated; } }
        public static bool IsClippingLayerInstantiated { get { return MonoSingleton<PureCamera_Clipping>.isInstantinated; } }
        public static bool IsSnapshotLayerInstantiated { get { return MonoSingleton<PureCamera_Snapshot>.isInstantinated; } }
        public static bool IsRenderer3DLayerInstantiated { get { return MonoSingleton<PureCamera_Renderer3D>.isInstantinated; } }
        public static bool IsOverClipLayerInstantiated { get { return MonoSingleton<PureCamera_OverClip>.isInstantinated; } }
        public static bool IsTopmostLayerInstantiated { get { return MonoSingleton<PureCamera_Topmost>.isInstantinated; } }

        public static PureCamera Instance { get { return get; } }
        public static PureCamera_Clipping ClippingLayer { get { return PureCamera_Clipping.get; } }
        public static PureCamera_Snapshot SnapshotLayer { get { return PureCamera_Snapshot.get; } }
        public static PureCamera_Renderer3D Renderer3DLayer { get { return PureCamera_Renderer3D.get; } }
        public static PureCamera_OverClip OverClipLayer { get { return PureCamera_OverClip.get; } }
        public static PureCamera_Topmost TopmostLayer { get { return PureCamera_Topmost.get; } }

        /// <summary>
        /// Created only in play mode in Start, and released and cleared in OnDestroy.
        /// </summary>
        public PureGesture Gesture { get; private set; }

        /// <summary>
        /// Created lazily on first use, so callers never see null.
        /// </summary>
        public PureHighlightMgr GetHighlightMgr()
        {
            if(m_highlightMgr == null)
            {
                m_highlightMgr = new PureHighlightMgr();
            }

            return m_highlightMgr;
        }

        public void SetHighlightFeature(bool in_highlightEnable)
        {
            GetHighlightMgr().HighlightEnable = in_highlightEnable;
        }

		/// <summary>
		/// Setting the same value does nothing; a different value immediately resizes every layer
		/// camera.
		/// </summary>
		public float OrtographicCoefficient
        {
            get { return ortographicCoefficient; }
            set
            {
                if (ortographicCoefficient != value)
                {
                    ortographicCoefficient = value;
                    UpdateOrthographic();
                }
            }
        }
        /// <summary>
        /// Update calls LockAllUpdate on this every frame; the game camera code unlocks it later in
        /// the frame.
        /// </summary>
        PureCamera_BubbleRotator m_PureCamera_BubbleRotator = new PureCamera_BubbleRotator();
        public PureCamera_BubbleRotator GetRotator()
        {
            return m_PureCamera_BubbleRotator;
        }

        PureTimer m_PureCamera_PureTimer = new PureTimer();
        public PureTimer GetPureTimer()
        {
            return m_PureCamera_PureTimer;
        }

        public PureWidget ActivedWidget { get { return activedWidget; } }
        
        protected void OnEnable()
        {
            // Starts the timer that Update advances with TickUpdate each frame.
            m_PureCamera_PureTimer.TickStart();
        }
        
        protected void Start()
        {
            #region Initialize
            // The gesture coroutine and the cache-expiry coroutine run only in play mode, not in
            // the editor.
            if (Application.isPlaying)
            {
                Gesture = new PureGesture();
                StartCoroutine(Gesture.UpdateGestures());

                if(IsMobileCamera)
                {
                    StartCoroutine(OverGUIRoutine());
                }
            }

            // Calculate gui layer mask
            if (ClickLayers != null)
            { 
                foreach (LayerMask mask in ClickLayers)
                { 
                    // Each LayerMask's int value is reduced to its low five bits (0–31), and that
                    // bit position is set in the mask.
                    guiLayerMask |= 1 << (mask & 0x1F);
                }
            }
            // This only triggers UpdateOrthographic if the coefficient was not already 1; Init
            // calls it anyway.
            OrtographicCoefficient = 1;

            // Init also runs from Reset when the component is added in the editor.
            Init();
            #endregion
        }

        protected void OnDestroy()
        {
            if (Gesture != null)
            {
                Gesture.Release();
                Gesture = null;
            }
        }

        // We reset camera when it was attached to game object.
        protected void Reset()
        {
            // Reset is called when the component is attached, so a newly added camera is
            // configured at once.
            Init();
        }

        private void Init()
        {
            // Keeps the GUI camera alive across scene loads, so its hover and active widget
            // references can outlive a scene.
            DontDestroyOnLoad(gameObject);

            // Reset position
            ResetPosition();

            // Forces the next Update to treat the screen size as changed and recompute DPI.
            screenWidth = -1;
            screenHeight = -1;

            m_fullScreen = Screen.fullScreen;

            // Force layer to GUI.
            if (gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                // Only an object on the Default layer is moved; any other custom layer is left as
                // it is.
                gameObject.layer = LayerMask.NameToLayer("PureGUI");
            }

            // Set camera properties to orthographics.
            camera.orthographic = true;
            // The camera then renders only the PureGUI layer, whatever its previous culling mask
            // was.
            camera.cullingMask = 1 << LayerMask.NameToLayer("PureGUI");

            UpdateOrthographic();
        }

        /// <summary>
        /// Cache for IsDXRender; the platform check runs once, on first access.
        /// </summary>
        private static bool m_isDXRenderInit = false;
        private static bool m_isDXRender = false;

        public void ResetPosition()
        {
            transform.position = IsWindowsCamera ? new Vector3(0.5f, -0.5f, 0) : Vector3.zero;
        }

        #region Layers

        public bool GuiIsLock
        {
            get { return m_GuiIsLock; }
            set { m_GuiIsLock = value; }
        }

        #endregion

        #region Update
        /// <summary>
        /// Update runs the snapshot restore, screen-change detection and projection update before
        /// LateUpdate processes input.
        /// </summary>
        private void Update()
        {
            m_PureCamera_PureTimer.TickUpdate();

            // If the snapshot render texture was lost (not created), restore is retried every
            // frame until the texture reports IsCreated.
            if(IsSnapshotLayerInstantiated && PureCamera.SnapshotLayer.ScreenshotIsActive() && PureCamera.SnapshotLayer.GetRenderTexture() != null)
            {
                if (!PureCamera.SnapshotLayer.GetRenderTexture().IsCreated())
                {
                    m_neenRestoreScreenshot = true;
                }
                
                if(m_neenRestoreScreenshot)
                {
                    m_isRestoreScreenshotNow = true;
                    PureCamera.SnapshotLayer.TryRestoreSnapshotTextureAfterLostDevice();
                    
                    if(PureCamera.SnapshotLayer.GetRenderTexture().IsCreated())
                    {
                        m_neenRestoreScreenshot = false;
                        m_isRestoreScreenshotNow = false;
                    }
                }
            }

            // Size change hook.
            bool cameraSizeChanged = false;
            // A resolution change recomputes DPI, marks a possible lost device, and schedules a
            // snapshot restore.
            if (screenWidth != Screen.width || screenHeight != Screen.height)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;
                UpdateDPI();

                cameraSizeChanged = true;

                // Resizing may invalidate GPU resources, so the lost-device checker is warned and
                // the snapshot is marked for restore.
                SubsystemMgrBase<LostDeviceCheckerMgr>.instance.MarkWhatCouldBeLostDevice();
                m_neenRestoreScreenshot = true;
            }

            // fullScreen чейнж ибо иногда (почти всегда)
            // экран обновляется на его смене.
            if (m_fullScreen != Screen.fullScreen)
            {
                m_fullScreen = Screen.fullScreen;
                SubsystemMgrBase<LostDeviceCheckerMgr>.instance.MarkWhatCouldBeLostDevice();
                m_neenRestoreScreenshot = true;
            }

            // Runs every frame, but UpdateOrthographic assigns camera sizes only when the computed
            // size differs.
            UpdateOrthographic();

            // These steps run after the projection update, so the callback and transform refresh
            // already see the new orthographic size.
            if (cameraSizeChanged)
            {
                if (OnScreenDimensionChangeCallback != null)
                {
                    OnScreenDimensionChangeCallback(this);
                }
                PureTransformHelper.UpdateAll();

                LORLEBEX_FontMgr.instance.CalculatePixelSizeForThisProjection(camera);
            }
            LORLEBEX_FontMgr.instance.LockRequestGlyphInTextureOnPause = false;

            // Blocks bubble repositioning until the game camera code calls the rotator's unlock
            // methods later in the frame.
            GetRotator().LockAllUpdate();
        }

        /// <summary>
        /// Input runs in LateUpdate, so widgets see positions and state already updated by every
        /// Update this frame.
        /// </summary>
        private void LateUpdate()
        {
            UpdateGUI();
        }
        #endregion

        #region Projection

        /// <summary>
        /// Example: with interfaceDPI 300 and screenDPI 320, aspectDPI is 0.9375; a 768-pixel-high
        /// screen gives (768 / 2) × 0.9375 = 360, then times the coefficient. Screen.height / 2
        /// uses integer division, so an odd height loses half a pixel.
        /// </summary>
        public void UpdateOrthographic()
        {
            aspectDPI = (float)interfaceDPI / (float)screenDPI;
            float ortho = (Screen.height / 2) * aspectDPI;
            float size = (ortho * OrtographicCoefficient);
            if (camera.orthographicSize != size)
            {
                camera.orthographicSize = size;
                // Clipping, 3D renderer, over-clip and topmost cameras are accessed through get
                // without checks; only the snapshot camera is optional.
                PureCamera_Clipping.get.camera.orthographicSize = size;

                if(IsSnapshotLayerInstantiated)
                {
                    PureCamera_Snapshot.get.camera.orthographicSize = size;
                }

                PureCamera_Renderer3D.get.camera.orthographicSize = size;
                PureCamera_OverClip.get.camera.orthographicSize = size;
                PureCamera_Topmost.get.camera.orthographicSize = size;

                if (OnOrthoSizeChangeCallback != null)
                {
                    OnOrthoSizeChangeCallback(size);
                }
            }
        }

        /// <summary>
        /// Example with interfaceDPI 300 and target 640: a 1280×720 screen gives 300 × 720 / 640 =
        /// 337 (truncated), and aspect 1.78 ≥ 1.5 leaves it as it is. A 1024×768 screen gives 360,
        /// and aspect 1.33 &lt; 1.5 scales it to 360 × 1.33 / 1.5 = 320. A TargetScreenHeight of 0
        /// leaves screenDPI unchanged.
        /// </summary>
        public void UpdateDPI()
        {
            if(TargetScreenHeight != 0)
            {
                screenDPI = (int)(interfaceDPI * (screenHeight / TargetScreenHeight));

                // Для более разумного масштабирования по экранам с сильным соотношением сторон.
                // (Например для 16:10)
                float aspect = screenWidth/screenHeight;
                if(aspect < TARGET_ASPECT_RATIO)
                {
                    screenDPI = (int)(screenDPI * aspect/TARGET_ASPECT_RATIO);
                }
            }
        }
        #endregion

        #region GUI

        public static bool IsWindowsCamera
        {
            get { return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer; }
        }

        public static bool IsMobileCamera
        {
            get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WP8Player; }
        }

        public static bool IsDXRender
        {
            get
            {
                if(!m_isDXRenderInit)
                {
                    m_isDXRenderInit = true;
                    // The value is computed on first access and cached in static fields for the
                    // rest of the session.
                    m_isDXRender = (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.XBOX360 || Application.platform == RuntimePlatform.WP8Player);
                }
                return m_isDXRender;
            }
        }

        /// <summary>
        /// Turns this frame's pointer input into a ray, finds the PureWidget under it, and sends
        /// hover/out, active, wheel and click/deactive messages in that order.
        /// </summary>
        private void UpdateGUI()
        {
            if(!Application.isPlaying)
            {
                return;
            }

            if(GuiIsLock)
            {
                return;
            }
            
            bool actionPressed = false;
            float mouseWheelValue = 0.0f;
            Ray touchRay = new Ray();

            TouchControl touchControl = TouchControl.get;

            // Mobile: multi-touch sets skipClick and ignores input; one finger gives a ray and a
            // press; the frame after release reuses the last position once; after that there is no
            // ray.
            if (IsMobileCamera)
            {
                // Skip Click Check
                if (skipClick && touchControl.touchCount == 0)
                {
                    skipClick = false;
                    return;
                }

                if (!skipClick && touchControl.touchCount > 1) 
                {
                    skipClick = true;

                    // References to widgets that became inactive are dropped, so they cannot later
                    // receive Out, Clicked or Deactive.
                    if (currentWidget != null && !currentWidget.gameObject.activeSelf)
                        currentWidget = null;

                    if (activedWidget != null && !activedWidget.gameObject.activeSelf)
                        activedWidget = null;

                    return;
                }

                // Touch Check
                if (touchControl.touchCount == 1)
                {   
                    // Continue up
                    if (skipClick) return;

                    // A single touch both gives a ray and sets the lock, so the frame after the
                    // finger lifts can still raycast at this position.
                    guiHaveRay = true;
                    guiHaveRayLock = true;

                    guiLastPosition = touchControl.firstTouch.Value.position;
                    touchRay = camera.ScreenPointToRay(guiLastPosition);

                    actionPressed = true;
                }
                else if (guiHaveRayLock)
                {
                    // Release frame: the ray is cast at the last touch position with actionPressed
                    // false, so the click/deactive check sees the widget under the lifted finger.
                    guiHaveRayLock = false;
                    touchRay = camera.ScreenPointToRay(guiLastPosition);
                }
                else if (!guiHaveRayLock)
                {
                    // With no touch and no lock, the raycast result is ignored and the else branch
                    // sends Out and clears both hover widgets.
                    guiHaveRay = false;
                }
            }
            else
            {
                // Desktop always has a ray from the current mouse position; only the left button
                // counts as a press.
                guiHaveRay = true;
                guiHaveRayLock = true;

                guiLastPosition = Input.mousePosition;
                touchRay = camera.ScreenPointToRay(guiLastPosition);
                actionPressed = Input.GetMouseButton(0);
                // The scroll axis is negated before it is passed to widgets.
                mouseWheelValue = Input.GetAxis("Mouse ScrollWheel") * -1;
            }

            // Press
            guiOneClick = false;
            // Edge detection: guiOneClick is true on the first pressed frame only; the lock is
            // cleared once the press ends.
            if (!actionPressed) guiOneClickLock = false;
            if (actionPressed && !guiOneClickLock)
            {
                guiOneClick = true;
                guiOneClickLock = true;
            }
            
            // Check touched
            RaycastHit touchHit;
            // The ray length is the far clip plane + 1 and only guiLayerMask layers are tested; a
            // collider without PureWidget is treated as a miss below.
            bool objectTouched = Physics.Raycast(touchRay, out touchHit, camera.farClipPlane + 1, guiLayerMask);
            
			if (guiHaveRay && objectTouched)
            {
                PureWidget newWidget = touchHit.collider.GetComponent<PureWidget>();

                // Process new widget on cursor.
                if (newWidget != null)
                {
                    // Send Out event for old widget on cursor.
                    if (currentWidget != null && currentWidget != newWidget 
                        && currentWidget.gameObject.activeSelf) // We must not send Out event on disabled widgets.
					{
                        currentWidget.SendMessage(OnOutMethod, SendMessageOptions.DontRequireReceiver);
                        currentWidget = null;
                    }
                    currentWidget = newWidget;


                    // Send Hover event for new widget on hover according to new logic.
                    // Will send Hover/Out events even on not clickable widgets (PureClippingMask and similar).
                    if (currentWidget != currentWidgetForHover)
                    {
                        if (currentWidgetForHover != null)
                        {
                            currentWidgetForHover.SendMessage(OnOutMethod, SendMessageOptions.DontRequireReceiver);
                        }
                        currentWidgetForHover = currentWidget;
                        currentWidgetForHover.SendMessage(OnHoverMethod, SendMessageOptions.DontRequireReceiver);
                    }
                }
                else
                {
                    // A collider without PureWidget behaves like empty space: both hover
                    // references get Out and are cleared.
                    if (currentWidget != null && currentWidget.gameObject.activeSelf)
                    {
                        currentWidget.SendMessage(OnOutMethod, SendMessageOptions.DontRequireReceiver);
                    }
                    currentWidget = null;

                    if (currentWidgetForHover != null)
					{
						currentWidgetForHover.SendMessage(OnOutMethod, SendMessageOptions.DontRequireReceiver);
                    }
                    currentWidgetForHover = null;
                }
            }
            else
            {
                // No ray or no hit: Out goes to an active currentWidget, but currentWidgetForHover
                // is cleared without its own Out.
                if (currentWidget != null && currentWidget.gameObject.activeSelf)
                {
                    currentWidget.SendMessage(OnOutMethod, SendMessageOptions.DontRequireReceiver);
                }

                currentWidget = null;
                currentWidgetForHover = null;
            }

            // Process active
            if (guiOneClick && currentWidget != null && activedWidget != currentWidget && activedWidget == null)
            {
                currentWidget.SendMessage(OnActiveMethod, SendMessageOptions.DontRequireReceiver);
                activedWidget = currentWidget;
            }

            // MouseWheel
            if ( mouseWheelValue != 0.0f && currentWidget != null)
            {
                currentWidget.SendMessage(OnMouseWheel, mouseWheelValue, SendMessageOptions.DontRequireReceiver);
            }

            // Re-Check deactive
            if (!actionPressed && activedWidget != null)
            {
                if ((currentWidget == activedWidget || activedWidget.GenerateClickedMessageEvenIfOutOfWidgetReleased) && Input.touchCount == 0)
                {
                    activedWidget.SendMessage(OnClickedMethod, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    activedWidget.SendMessage(OnDeactiveMethod, SendMessageOptions.DontRequireReceiver);
                }
                activedWidget = null;
            }

            // Check current disabled
            if (currentWidget != null && !currentWidget.gameObject.activeSelf)
                currentWidget = null;

            // Check active disabled
            if (activedWidget != null && !activedWidget.gameObject.activeSelf)
                activedWidget = null;

			// Set optimization variable.
			if ( currentWidget != null )
			{
				cachedOverGUITime = Time.realtimeSinceStartup;
				cachedIsOverGUI = true;
			}

            if(currentWidgetForHover != null)
            {
                // Runs the per-frame hover logic for the hovered widget, then hands it to the
                // highlight manager.
                PureWidget.UpdateHoverLogicForCamera(currentWidgetForHover);
            }

            GetHighlightMgr().SetCurrentHoverWidget(currentWidgetForHover);
            if(GetHighlightMgr().HighlightEnable)
            {
                GetHighlightMgr().UpdateVisual();
            }
        }

        /// <summary>
        /// Optimization wrapper on raycast requests. Do not take in account yet for layers.
        /// </summary>
        public bool IsOverGUI
        {
            // Desktop raycasts only when the mouse moved since the last query and otherwise
            // returns the cached answer. Mobile raycasts each current touch only while the cache
            // is false; a hit stays true until OverGUIRoutine expires it after
            // MinTimeBetweenClicks.
            get
            {
                if (IsMobileCamera)
                {
                    if (!cachedIsOverGUI)
                    {
                        TouchControl touchControl = TouchControl.get;
                        // With no touches and no cached hit, the answer is false without a
                        // raycast.
                        if (touchControl.touchCount == 0) return false;

                        foreach (KeyValuePair<int, TouchControl.Info> touch in touchControl.touches)
                        {
                            RaycastHit hit;
                            Ray ray = camera.ScreenPointToRay(touch.Value.position);
							if ( Physics.Raycast( ray, out hit, camera.farClipPlane + 1, guiLayerMask ) )
							{
								cachedOverGUITime = Time.realtimeSinceStartup;
								cachedIsOverGUI = true;
								break;
							}
                        }
                    }
                }
                else
                {
                    // A new mouse position first resets the cache, so a miss at the new position
                    // returns false.
                    if(_cachedMousePosition == null || _cachedMousePosition.Value != Input.mousePosition)
                    {
                        _cachedMousePosition = Input.mousePosition;
                        cachedIsOverGUI = false;
						cachedOverGUITime = -1f;

                        RaycastHit hit;
                        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
						if ( Physics.Raycast( ray, out hit, camera.farClipPlane + 1, guiLayerMask ) )
						{
							cachedOverGUITime = Time.realtimeSinceStartup;
							cachedIsOverGUI = true;
						}
                    }
                }

                return cachedIsOverGUI;
            }
        }

        /// <summary>
        /// Mobile only: clears the cached over-GUI flag once MinTimeBetweenClicks seconds of real
        /// time pass with no new hit. Runs for the camera's lifetime and checks once per frame.
        /// </summary>
        private IEnumerator OverGUIRoutine()
        {
            while (true)
            {
                if (cachedIsOverGUI && Time.realtimeSinceStartup > cachedOverGUITime + MinTimeBetweenClicks)
                {
                    cachedIsOverGUI = false;
                    cachedOverGUITime = -1f;
                }

                yield return null;
            }
        }
        #endregion

        public int InterfaceDPI
        {
            get { return interfaceDPI; }
            // Values below 1 are raised to 1. The setter does not resize the camera itself;
            // Update's per-frame UpdateOrthographic applies the change.
            set
            {
                if (interfaceDPI != value)
                {
                    interfaceDPI = value;
                    if (interfaceDPI < 1)
                    {
                        interfaceDPI = 1;
                    }
                }
            }
        }

        public int ScreenDPI
        {
            get { return screenDPI; }
            // Clamped to at least 1; UpdateDPI overwrites it on the next resolution change.
            set
            {
                if (screenDPI != value)
                {
                    screenDPI = value;
                    if (screenDPI < 1)
                    {
                        screenDPI = 1;
                    }
                }
            }
        }

        public float ScreenWidth
        {
            // This is -1 after Init until the first Update reads Screen.width; screenHeight
            // behaves the same way.
            get { return screenWidth; }
        }

        public float ScreenHeight
        {
            get { return screenHeight; }
        }

        public float AspectDPI
        {
            // interfaceDPI / screenDPI, refreshed on each UpdateOrthographic; it converts screen
            // pixels to GUI units.
            get { return aspectDPI; }
        }
    }
}
