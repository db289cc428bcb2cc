/*
 * Captures the current screen into a render texture once and shows it in two RawImages, fading the
 * front image's alpha and, for the first live capture, the back image's grey level. The first
 * LateUpdate after creation runs MakeScreenshot. It renders the chosen cameras in depth order into
 * a render texture, draws an alpha-fill quad over it and, when blur is on, runs two separable blur
 * passes at reduced resolution through a temporary camera. The next Update rotates the main game
 * camera for the first capture and runs the queued after-screenshot callbacks. The static
 * ScreenshotCounter is shared by all instances and counts live captures. On app pause the render
 * texture is copied into a Texture2D, and Clear (also run from OnDestroy) undoes the counter, the
 * camera rotation and the textures.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIScreenshoter : MonoBehaviour
{
    /// <summary>
    /// Both images get the same captured texture; AlphaRoutine drives FrontImage's alpha,
    /// ColorRoutine drives BackImage's RGB.
    /// </summary>
    public RawImage BackImage;
    public RawImage FrontImage;
    /// <summary>
    /// The time of the last key sets the fade's duration; a null or keyless curve skips the fade.
    /// </summary>
    public AnimationCurve AlphaCurve;
    public AnimationCurve ColorCurve;
    public Shader AlphaFillShader;
	public Shader BlurShader;
    public FxText LoadingMessage;

	/// <summary>
	/// Converted to property IDs in CreateBlurMaterial and used for every blur draw.
	/// </summary>
	const string BASE_TEXTURE_BLURSHADER_PARAM_NAME = "_MainTex";
	const string RADIUS_BLURSHADER_PARAM_NAME = "_Radius";

	Job _alphaJob;
    Job _colorJob;
	/// <summary>
	/// Set once SaveScreenshotData has turned the render texture into a Texture2D, so later pauses
	/// do not copy again.
	/// </summary>
	private bool _screenshotSaved;
	
    /// <summary>
    /// Set only when a capture really happened; ClearScreenshot decrements ScreenshotCounter only
    /// in that case.
    /// </summary>
    private bool _screenshotCreated;
    /// <summary>
    /// Set before MakeScreenshot runs, so a capture that returns early is not retried on later
    /// frames.
    /// </summary>
    private bool _makeScreenshotCalled;
    private RenderTexture _screenshotRenderTexture;
    private RenderTexture _helpTexture;
    private Mesh _fullScreenQuadMesh;
    private int _baseTextureBlurShaderParamID;
	private int _radiusBlurShaderParamID;
	private Material _blurMaterial;
    private Material m_alphaFillMaterial;

	/// <summary>
	/// Set by Clear; makes Clear run once and stops LateUpdate from capturing afterwards.
	/// </summary>
	bool _cleared;

    public static CallbackB OnSceneCameraRotated;
    /// <summary>
    /// Static: each successful capture adds one and each ClearScreenshot of a created capture
    /// subtracts one, so it counts captures alive across all instances.
    /// </summary>
    public static int ScreenshotCounter;
    public bool ScreenshotReady { get; set; }

    private static bool _allowBlur = true;
    public static bool AllowBlur
    {
        get { return _allowBlur; }
        set { _allowBlur = value; }
    }

    private bool _rotateCamera;
    /// <summary>
    /// Static so the rotation saved when the first capture turns the camera can be restored by
    /// whichever instance brings the counter back to zero.
    /// </summary>
    private static Quaternion _localRotation;
    private static bool _cameraRotated;
    private Canvas _parentCanvas;
    /// <summary>
    /// Callbacks queued through AddAfterScreenshotCallback; run once from Update after a capture.
    /// </summary>
    private Action _afterScreenshotCallback;
    private bool _invokeAfterScreenshot;
    private bool _blur;

    private void Awake()
    {
        // Unsubscribed in Clear, which checks that App still exists.
        MonoSingleton<App>.get.Paused += OnPauseHandler;
        LoadingMessage.text = GlobalConstants.DialogStrings.Loading;
    }

    /// <summary>
    /// Starts only the alpha fade and hides the loading text.
    /// </summary>
    public void StartAlphaAndColorJobs(bool opening)
    {
        StartAlphaJob(opening);
        LoadingMessage.gameObject.SetActive(false);
    }

    void StartAlphaJob(bool opening)
    {
        // The previous job goes to JobHelper.kill_job before the field is replaced, so only one
        // alpha routine is tracked.
        JobHelper.kill_job(_alphaJob);
        _alphaJob = new Job(AlphaRoutine(opening));
    }

    void StartColorJob(bool opening)
    {
        JobHelper.kill_job(_colorJob);
        _colorJob = new Job(ColorRoutine(opening));
    }

    /// <summary>
    /// Runs only while this is the only live capture. Opening plays the curve forward, closing
    /// plays it backward: with a last key at 0.5 s, closing at 0.1 s evaluates the curve at 0.4.
    /// </summary>
    IEnumerator ColorRoutine(bool opening)
    {
        if (ScreenshotCounter == 1 && ColorCurve != null && ColorCurve.length > 0)
        {
            float length = ColorCurve[ColorCurve.length - 1].time;
            float time = 0f;
            float timeAt = Time.realtimeSinceStartup + length;
            while (Time.realtimeSinceStartup < timeAt)
            {
                // Unscaled time keeps the fade running while timeScale is 0, and the clamp keeps
                // one long frame from adding more than the whole duration.
                time += Mathf.Clamp(Time.unscaledDeltaTime, 0f, length);
                float c = ColorCurve.Evaluate(!opening ? length - time : time);
                // Stops quietly if the image is destroyed mid-fade.
                if (BackImage == null) yield break;

                var newColor = BackImage.color;
                newColor.r = c;
                newColor.g = c;
                newColor.b = c;
                BackImage.color = newColor;
                yield return null;
            }
        }
    }

    void OnPauseHandler(bool pause)
    {
        // Only the pause transition copies; resuming does nothing.
        if (!pause) return;
        if (!_screenshotSaved)
        {
            SaveScreenshotData();
        }
    }

    /// <summary>
    /// Copies the current render texture into an RGB24 Texture2D, so alpha is dropped, and swaps it
    /// into both images. ReadPixels reads from RenderTexture.active, hence the active texture is
    /// set first and reset afterwards. If the back texture is already a Texture2D, nothing is
    /// copied and _screenshotSaved stays false.
    /// </summary>
    private void SaveScreenshotData()
    {
        if (BackImage.texture is RenderTexture)
        {
            var renderTex = BackImage.texture as RenderTexture;
            RenderTexture.active = renderTex;
            var width = BackImage.texture.width;
            var height = BackImage.texture.height;
            Texture2D scrTex = new Texture2D(width, height, TextureFormat.RGB24, false);
            scrTex.ReadPixels(new Rect(0, 0, BackImage.texture.width, BackImage.texture.height), 0, 0);
            scrTex.Apply();
            BackImage.texture = scrTex;
            FrontImage.texture = scrTex;
            RenderTexture.active = null;
            Destroy(renderTex);
            _screenshotSaved = true;
        }

        DestroyScreenshotRenderTexture();
    }

    private void DestroyScreenshotRenderTexture()
    {
        if (_screenshotRenderTexture != null)
        {
            Destroy(_screenshotRenderTexture);
        }
        _screenshotRenderTexture = null;
    }

    /// <summary>
    /// The colour is taken from BackImage with only alpha replaced, so the front image follows the
    /// grey level ColorRoutine sets on the back. FrontImage is turned off at the end of both
    /// opening and closing fades.
    /// </summary>
    IEnumerator AlphaRoutine(bool opening)
    {
        if (FrontImage == null) yield break;

        if (AlphaCurve != null && AlphaCurve.length > 0)
        {
            FrontImage.gameObject.SetActive(true);
            float length = AlphaCurve[AlphaCurve.length - 1].time;
            float time = 0f;
            float timeAt = Time.realtimeSinceStartup + length;
            while (Time.realtimeSinceStartup < timeAt)
            {
                time += Mathf.Clamp(Time.unscaledDeltaTime, 0f, length);
                float a = AlphaCurve.Evaluate(!opening ? length - time : time);
                var newColor = BackImage.color;
                newColor.a = a;

                if (FrontImage == null) yield break;
                FrontImage.color = newColor;
                yield return null;
            }
        }

        if (FrontImage == null) yield break; 
        FrontImage.gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        // Without a parent canvas the object destroys itself, so SaveParentCanvas must be called
        // before its first LateUpdate.
        if (_parentCanvas == null)
        {
            Destroy(gameObject);
            return;
        }

		if (_makeScreenshotCalled || _screenshotCreated || _cleared)
			return;

		_makeScreenshotCalled = true;
        MakeScreenshot();
    }

    private void Update()
    {
        // The camera is rotated one Update after the capture, so the captured frame still shows
        // the unrotated view.
        if (_rotateCamera)
        {
            SetActiveForSceneCameras(false);
            _rotateCamera = false;
        }
        if (!_invokeAfterScreenshot) return;
        OnAfterScreenshot();
    }

    /// <summary>
    /// Picks the cameras, renders them into a texture sized from the screen and the blur scale,
    /// post-processes it with a temporary camera, then hands the texture to both images and places
    /// this object first under the parent canvas.
    /// </summary>
    private void MakeScreenshot()
    {
        List<Camera> cameras = new List<Camera>(FindObjectsOfType<Camera>());
        var splashScreenLayer = LayerMask.NameToLayer("SplashScreenLayer");
        // Excludes cameras tagged TopCamera and those on the splash-screen layer.
        var sceneCameras = cameras
            .FindAll(c => c.tag != "TopCamera" && c.gameObject.layer != splashScreenLayer)
            .ToArray();

        // When another capture is already live, only the UI camera is rendered.
        if (ScreenshotCounter > 0)
        {
            sceneCameras = new[] { MonoSingleton<UICamera>.get.GetComponent<Camera>() };
        }

        if (sceneCameras != null && sceneCameras.Length > 0)
        {
            // Returning here leaves _screenshotCreated false, so the counter is not changed and
            // ClearScreenshot will not decrement it.
            if (!MonoSingleton<UICamera>.isInstantinated || MonoSingleton<UICamera>.get.ScreenshotHolder == null) return;
            
            _screenshotCreated = true;
            ScreenshotCounter++;
            RenderTexture saveRenderTexture = RenderTexture.active;
            Camera[] sortedCameras = sceneCameras;
            // sortedCameras is the same array, sorted in place, so cameras render lowest depth
            // first and later ones draw over earlier ones.
            Array.Sort(sortedCameras, (l, r) => l.depth.CompareTo(r.depth));

            bool makeBlur = _blur && AllowBlur;
            float scaleFillQuad = 1.0f;

            // Blur renders at half size, capped so the height is about 320 pixels. For 1920x1080
            // the scale is 0.5 * 640 / 1080 ≈ 0.296, giving about 568x320. For a 600-pixel-high
            // screen the scale stays 0.5, giving a height of 300.
            if (makeBlur)
            {
                scaleFillQuad = 0.5f;

                if (Screen.height > 640.0f)
                {
                    scaleFillQuad *= 640.0f / Screen.height;
                }
            }

            int renderTextureWidth = (int)(Screen.width * scaleFillQuad);
            int renderTextureHeight = (int)(Screen.height * scaleFillQuad);

            _screenshotRenderTexture = CreateRenderTexture(renderTextureWidth, renderTextureHeight);
            RenderToTargetTexture(_screenshotRenderTexture, sceneCameras);

            // The temporary camera copies the UI camera's settings but culls everything except the
            // RTT layer, so it sees only the quads drawn on that layer.
            int rttMask = LayerMask.NameToLayer("RTT");

            GameObject renderAlphaFillGO = new GameObject("IsolateRenderCameraObj_(generated)");
            Camera renderAlphaFillCamera = renderAlphaFillGO.AddComponent<Camera>();
            renderAlphaFillCamera.CopyFrom(MonoSingleton<UICamera>.get.GetComponent<Camera>());
            renderAlphaFillCamera.cullingMask = 1 << rttMask;

            RenderAlphaFillQuad(_screenshotRenderTexture, renderAlphaFillCamera, rttMask);

            // Two identical passes, each blurring horizontally into _helpTexture and vertically
            // back, so the result ends in _screenshotRenderTexture.
            if (makeBlur)
            {
                _helpTexture = CreateRenderTexture(renderTextureWidth, renderTextureHeight);

                RenderBlurQuad(
                    _screenshotRenderTexture,
                    _helpTexture,
                    renderTextureWidth,
                    renderTextureHeight,
                    renderAlphaFillCamera,
                    rttMask);

                RenderBlurQuad(
                    _screenshotRenderTexture,
                    _helpTexture,
                    renderTextureWidth,
                    renderTextureHeight,
                    renderAlphaFillCamera,
                    rttMask);

                if (_helpTexture != null)
                {
                    Destroy(_helpTexture);
                    _helpTexture = null;
                }
            }

            Object.DestroyObject(renderAlphaFillGO);

            // Restores whatever render target was active before the capture.
            RenderTexture.active = saveRenderTexture;

            RectTransform screenShotRectTransform = GetComponent<RectTransform>();
            BackImage.texture = _screenshotRenderTexture;
            FrontImage.texture = _screenshotRenderTexture;
            if (_parentCanvas != null)
            {
                // SetParent with false keeps the local layout values; first sibling draws the
                // screenshot behind the canvas's other children.
                screenShotRectTransform.SetParent(_parentCanvas.transform, false);
                screenShotRectTransform.SetAsFirstSibling();
            }
            _invokeAfterScreenshot = true;
            _rotateCamera = true;
            ScreenshotReady = true;
        }
    }

    /// <summary>
    /// Depth buffer and format come from the UICamera singleton, with separate settings for WSA
    /// mobile, and no mipmaps.
    /// </summary>
    public static RenderTexture CreateRenderTexture(int width, int height)
    {
        bool isWsaMobilePlatform = PlatformHelper.IsWsaMobilePlatform;
        int depthBuffer = isWsaMobilePlatform ? MonoSingleton<UICamera>.get.WsaDepthBuffer : MonoSingleton<UICamera>.get.DepthBuffer;
        RenderTextureFormat screenshotTextureFormat = isWsaMobilePlatform ? MonoSingleton<UICamera>.get.WsaScreenshotTextureFormat : MonoSingleton<UICamera>.get.ScreenshotTextureFormat;
        RenderTexture r = new RenderTexture(width, height, depthBuffer, screenshotTextureFormat);
        r.useMipMap = false;

        return r;
    }

    /// <summary>
    /// Builds a quad with corners at -1 and 1 on X and Y. The V coordinate runs opposite to Y (the
    /// top vertices have v = 0), and triangles 0-1-2 and 2-3-0 cover it.
    /// </summary>
    private void CreateFullScreenQuadMesh()
    {
        Mesh mesh = new Mesh();

        Vector3[] vertices = new Vector3[] { new Vector3(-1f, -1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, -1f, 0f) };
        Vector2[] uv = new Vector2[] { new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f) };
        int[] indices = new int[] { 0, 1, 2, 2, 3, 0 };

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = indices;

        mesh.RecalculateBounds();

        _fullScreenQuadMesh = mesh;
    }

	void CreateBlurMaterial()
	{
		if (BlurShader != null)
		{
			_baseTextureBlurShaderParamID = Shader.PropertyToID(BASE_TEXTURE_BLURSHADER_PARAM_NAME);
			_radiusBlurShaderParamID = Shader.PropertyToID(RADIUS_BLURSHADER_PARAM_NAME);
			_blurMaterial = new Material(BlurShader);
		}
	}

    void CreateAlphaFillMaterial()
    {
        if (AlphaFillShader != null)
        {
            m_alphaFillMaterial = new Material(AlphaFillShader);
        }
    }

    /// <summary>
    /// Ping-pongs between the two textures: A is drawn into B with a horizontal-only radius, then B
    /// into A with a vertical-only radius. The radius is half a texel: for width 568, x = 0.5 / 568
    /// ≈ 0.00088.
    /// </summary>
    private void RenderBlurQuad(RenderTexture inout_A, RenderTexture inout_B, int width, int height, Camera in_isolateRenderCamera, int in_layerIndex)
    {
        if (_fullScreenQuadMesh == null)
        {
            CreateFullScreenQuadMesh();
        }

		if (_blurMaterial == null)
		{
			CreateBlurMaterial();
		}

        float pixelSizeInTextureSpaceX = 1.0f / width;
        float pixelSizeInTextureSpaceY = 1.0f / height;

		Vector4 scale = new Vector4(pixelSizeInTextureSpaceX * 0.5f, pixelSizeInTextureSpaceY * 0.5f, 0, 0);
		MaterialPropertyBlock props = new MaterialPropertyBlock();

		Matrix4x4 trs = Matrix4x4.TRS(new Vector3(0, 0, 1.1f), Quaternion.identity, Vector3.one);

		Vector4 hs = scale;
		hs.y = 0.0f;

		props.Clear();
		props.SetTexture(_baseTextureBlurShaderParamID, inout_A);
		props.SetVector(_radiusBlurShaderParamID, hs);
		// DrawMesh only queues the quad for this camera; the Render call below draws it into the
		// target, so the queueing must come first.
		Graphics.DrawMesh(_fullScreenQuadMesh, trs, _blurMaterial, in_layerIndex, in_isolateRenderCamera, 0, props);

		in_isolateRenderCamera.targetTexture = inout_B;
		RenderTexture.active = inout_B;
		in_isolateRenderCamera.Render();

		Vector4 vs = scale;
		vs.x = 0.0f;

		props.Clear();
		props.SetTexture(_baseTextureBlurShaderParamID, inout_B);
		props.SetVector(_radiusBlurShaderParamID, vs);
		Graphics.DrawMesh(_fullScreenQuadMesh, trs, _blurMaterial, in_layerIndex, in_isolateRenderCamera, 0, props);

		in_isolateRenderCamera.targetTexture = inout_A;
		RenderTexture.active = inout_A;
		in_isolateRenderCamera.Render();

		// Releases the texture so the reused camera does not keep rendering into it.
		in_isolateRenderCamera.targetTexture = null;
	}

    /// <summary>
    /// Draws the alpha-fill material over the whole texture through the isolated camera in one
    /// queued-draw-then-Render step.
    /// </summary>
    private void RenderAlphaFillQuad(RenderTexture inout_RT, Camera in_isolateRenderCamera, int in_layerIndex)
    {
        if (_fullScreenQuadMesh == null)
        {
            CreateFullScreenQuadMesh();
        }

		if (m_alphaFillMaterial == null)
		{
            CreateAlphaFillMaterial();
		}

		Matrix4x4 trs = Matrix4x4.TRS(new Vector3(0, 0, 1.1f), Quaternion.identity, Vector3.one);
        MaterialPropertyBlock props = new MaterialPropertyBlock();

		props.Clear();
        Graphics.DrawMesh(_fullScreenQuadMesh, trs, m_alphaFillMaterial, in_layerIndex, in_isolateRenderCamera, 0, props);

        in_isolateRenderCamera.targetTexture = inout_RT;
		RenderTexture.active = inout_RT;
		in_isolateRenderCamera.Render();

		in_isolateRenderCamera.targetTexture = null;
	}

    /// <summary>
    /// Renders each non-null camera into the same texture in array order and resets each camera's
    /// target afterwards; a null array does nothing.
    /// </summary>
    public static void RenderToTargetTexture(RenderTexture renderTexture, Camera[] cameras)
    {
        if (cameras == null)
        {
            return;
        }
        for (int i = 0; i < cameras.Length; i++)
        {
            var cam = cameras[i];
            if (cam != null)
            {
                cam.targetTexture = renderTexture;
                RenderTexture.active = cam.targetTexture;
                cam.Render();
                cam.targetTexture = null;
            }
        }
    }

    private void OnDestroy()
    {
        Clear();
    }

    /// <summary>
    /// Runs once: unsubscribes from pause, passes both fade jobs to JobHelper.kill_job and clears
    /// the screenshot.
    /// </summary>
    public void Clear()
    {
        if (_cleared) return;
        _cleared = true;
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.get.Paused -= OnPauseHandler;
        }
        JobHelper.kill_job(_alphaJob);
        JobHelper.kill_job(_colorJob);
        ClearScreenshot();
    }

    /// <summary>
    /// The decrement comes before the camera restore, because SetActiveForSceneCameras(true)
    /// restores the rotation only when the counter reaches zero.
    /// </summary>
    public void ClearScreenshot()
    {
        if (_screenshotCreated)
        {
            ScreenshotCounter--;
        }
        SetActiveForSceneCameras(true);
        zalleZo.Internal(this, string.Format("ClearScreenshot. Counter = {0}", ScreenshotCounter));
        DestroyScreenshotRenderTexture();
        ClearTexture2D();
    }

    /// <summary>
    /// Destroys only a Texture2D made by SaveScreenshotData; the render texture is released by
    /// DestroyScreenshotRenderTexture.
    /// </summary>
    void ClearTexture2D()
    {
        if (BackImage != null && BackImage.texture != null)
        {
            var tex2D = BackImage.texture as Texture2D;
            if (tex2D != null) Destroy(tex2D);
            BackImage.texture = null;
        }
        if (FrontImage != null)
        {
            FrontImage.texture = null;
        }
    }

    private void SceneCameraRotated(bool onLand)
    {
        if (OnSceneCameraRotated != null)
        {
            OnSceneCameraRotated(onLand);
        }
    }

    /// <summary>
    /// Deactivating rotates the main camera only for the first live capture. It saves the local
    /// rotation, sets LockSetTransformOnLateUpdate and sets a fixed world rotation of 90° about
    /// Vector3.left. Activating undoes this once the counter is zero. Listeners get false on rotate
    /// and true on restore.
    /// </summary>
    private void SetActiveForSceneCameras(bool active)
    {
        if (!MonoSingleton<global::GameCamera>.isInstantinated) return;
        var mainCamera = MonoSingleton<global::GameCamera>.instance.viewControl.mainCamera;
        if (mainCamera == null) return;

        if (active)
        {
            if (ScreenshotCounter == 0 && _cameraRotated)
            {
                _cameraRotated = false;
                MonoSingleton<global::GameCamera>.instance.viewControl.LockSetTransformOnLateUpdate = false;
                mainCamera.transform.localRotation = _localRotation;
                SceneCameraRotated(true);
            }
        }
        else
        {
            if (ScreenshotCounter == 1)
            {
                MonoSingleton<global::GameCamera>.instance.viewControl.LockSetTransformOnLateUpdate = true;
                _localRotation = mainCamera.transform.localRotation;
                _cameraRotated = true;
                mainCamera.transform.rotation = Quaternion.AngleAxis(90f, Vector3.left);
                SceneCameraRotated(false);
            }
        }
    }

    internal void SaveParentCanvas(Canvas parentCanvas)
    {
        _parentCanvas = parentCanvas;
    }

    void OnAfterScreenshot()
    {
        // The flag is cleared first, so the callbacks run once per capture. Callbacks added after
        // this point are not run for this capture.
        _invokeAfterScreenshot = false;
        if (_afterScreenshotCallback != null)
        {
            _afterScreenshotCallback();
        }
        _afterScreenshotCallback = null;
    }

    internal void AddAfterScreenshotCallback(Action cb)
    {
        if (cb == null) return;
        // Multiple callbacks combine into one delegate; null is ignored.
        _afterScreenshotCallback += cb;
    }

    /// <summary>
    /// Must be set before the capture; it only blurs if the static AllowBlur is also true.
    /// </summary>
    internal void SetBlur(bool blur)
    {
        _blur = blur;
    }
}
