/*
 * Shows a 3D model in a RawImage by rendering it through the shared RenderCamera singleton. Awake
 * creates a render texture sized from the image's GUI size converted to real resolution.
 * SetObjectToRender removes the previous model, moves the new one to the camera's layer, links it
 * to a new rotator root, applies its UIRenderer3DConfig (adding a default one when none exists),
 * and turns off its renderers. Each LateUpdate turns the renderers on, places the camera from the
 * config, renders once into the texture, and turns them off again. After a first render, rendering
 * stops while PerformanceMonitor.DisableRTT() or onlyOneRTT holds.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
[RequireComponent(typeof(RawImage))]
public class UIRenderer3D : MonoBehaviour
{
	/// <summary>
	/// When true, each instance renders once per assigned model and then freezes with its rotator
	/// disabled.
	/// </summary>
	public static bool onlyOneRTT = false;

	private RawImage _image;
	public GameObject _objectToRender = null;
	/// <summary>
	/// When true, the model is destroyed when it is replaced or when this component is destroyed.
	/// </summary>
	public bool AutoDestroyObject = true;
	public GameObject ObjectToRender
	{
		get
		{
			return _objectToRender;
		}
	}

	// The object holding the rendered model, as the tech lab form names it.
	public GameObject ModelContainer
	{
		get { return ObjectToRender; }
	}

	private RenderTexture _renderTexture = null;
	protected UIRenderer3DConfig config = null;

	private Renderer[] _renderElementsArray = null;

	private GameObject m_rotatorObj;
	protected RotateObjectForUI rotator = null;
	/// <summary>
	/// Cleared for each new model, so that model gets at least one render even while further
	/// renders are turned off.
	/// </summary>
	private bool _rttCompleted = false;
	/// <summary>
	/// When true, LateUpdate does not re-enable the rotator.
	/// </summary>
	protected bool rotatorDisabled = false;
	/// <summary>
	/// The first render sets the image color to white once.
	/// </summary>
	protected bool _hasRTT = false;


	void Awake()
	{
		_image = GetComponent<RawImage>();
		int w;
		int h;
		w = (int)_image.rectTransform.sizeDelta.x;
		h = (int)_image.rectTransform.sizeDelta.y;
		// The texture size comes from the GUI size converted to real pixels.
		Vector2 res = FormUtility.ConvertGuiResolutionToRealResolution(_image.rectTransform.sizeDelta);
		w = (int)res.x;
		h = (int)res.y;
		CreateRenderTexture(w, h);
		this._renderTexture.generateMips = false;
		this._renderTexture.filterMode = FilterMode.Point;
		this._renderTexture.anisoLevel = 1;
		this._renderTexture.antiAliasing = 4;
		this._image.texture = this._renderTexture;
	}

	public void SetObjectToRender(GameObject obj)
	{
		// The old model is hidden and, if AutoDestroyObject is set, destroyed; the rotator root is
		// removed after detaching its children.
		if(_objectToRender!=null)
		{
			_renderElementsArray = null;
			_objectToRender.SetActive(false);
			if(AutoDestroyObject)
			{
				_renderElementsArray = null;
				GameObject.Destroy(_objectToRender);
			}

			SafeDestroyRotatorObjWithChildDetach();
		}
		
		_objectToRender = obj;

		if (obj == null)
			return;


		// Inactive children are included so the whole hierarchy is on the render camera's layer.
		Transform[] trs = _objectToRender.GetComponentsInChildren<Transform>(true);
		int layer = MonoSingleton<RenderCamera>.get.gameObject.layer;
		for (int i = 0; i < trs.Length; i++)
		{
			trs[i].gameObject.layer = layer;
		}


		// Check rendered  object's config
		CheckRendererConfig();

		m_rotatorObj = new GameObject("GUI_3DRenderRootObj for: " + _objectToRender.name);
		Transform modelRoot = _objectToRender.transform;
		m_rotatorObj.transform.LinkAndResetTransform(modelRoot);
		// After linking, the model's local position is set from config.positionOffset.
		modelRoot.localPosition = config.positionOffset;

		// Search child model place
		if (modelRoot.Find ("_ObjectPrefab/basic") != null)
		{
			// A nested "_ObjectPrefab/basic" child, if present, is recentered.
			modelRoot.Find("_ObjectPrefab/basic").localPosition = Vector3.zero;
		}

		rotator = null;
		if (config.rotate)
		{
			rotator = m_rotatorObj.AddComponent<RotateObjectForUI>();
		}
		if(config.OverrideSetupDefaultAnimation && config.NeedPlayDefaultAnimation)
		{
			FormUtility.PlayDefaultAnimation(_objectToRender, true);
		}
		if (config.hasUnitShadow)
		{
			// The shadow is loaded from Resources and scaled uniformly by shadowScale; it is
			// skipped if the prefab does not load.
			GameObject poolPrefab = Resources.Load<GameObject>("Other/UnitsShadow");
			if (poolPrefab != null)
			{
				GameObject poolObject = GameObject.Instantiate<GameObject>(poolPrefab);
				poolObject.transform.localScale = new Vector3(config.shadowScale, config.shadowScale, config.shadowScale);
				poolObject.transform.SetParent(_objectToRender.transform);
			}
		}

		if(_objectToRender.GetComponent<UnscaledTimeParticleController>() == null)
		{
			_objectToRender.AddComponent<UnscaledTimeParticleController>();
		}

		// Collected after the shadow is added, so the shadow's renderers are switched on and off
		// with the model.
		_renderElementsArray = _objectToRender.GetComponentsInChildren<Renderer>(true);
		SetActiveToRenderList(_renderElementsArray, false);
		_rttCompleted = false;
	}

	private void CheckRendererConfig()
	{
		config = _objectToRender.GetComponent<UIRenderer3DConfig>();
		if (config == null)
		{
			config = _objectToRender.AddComponent<UIRenderer3DConfig>();
			config.SetDefault();
		}
	}

	private void SetupRenderCamera()
	{
		Transform t = MonoSingleton<RenderCamera>.get.transform;
		t.localPosition = config.cameraPosition;
		t.localRotation = Quaternion.Euler(config.cameraRotation);
	}

	void LateUpdate()
	{
		// Skips when there is no model, or when a render exists and further renders are turned
		// off; the rotator is disabled so the model stops turning while the image is frozen.
		if (_objectToRender == null || (_rttCompleted && (PerformanceMonitor.DisableRTT() || onlyOneRTT)))
		{
			if (rotator != null)
			{
				rotator.enabled = false;
			}
			return;
		}

		if (!rotatorDisabled && rotator != null && !rotator.enabled)
		{
			rotator.enabled = true;
		}

		_objectToRender.SetActive(true);
		SetupRenderCamera();
		SetActiveToRenderList(_renderElementsArray, true );

		Camera cam = MonoSingleton<RenderCamera>.get.Camera;
		SetCameraSolidColor(cam);

		// The camera is enabled only around this manual Render, and its target is cleared
		// afterwards.
		cam.enabled = true;
		cam.targetTexture = _renderTexture;
		cam.Render();
		cam.targetTexture = null;
		cam.enabled = false;
		SetActiveToRenderList(_renderElementsArray, false);
		_rttCompleted = true;
		if (!_hasRTT)
		{
			_image.color = Color.white;
			_hasRTT = true;
		}
	}

	private void SetActiveToRenderList(Renderer[] in_render, bool in_isActive)
	{
		if(in_render != null)
		{
			for(int i = 0, count = in_render.Length; i < count; ++i)
			{
				in_render[i].enabled = in_isActive;
			}
		}
	}

	void OnDestroy()
	{
		Object.Destroy(_renderTexture);
		if (_objectToRender != null && AutoDestroyObject)
		{
			_renderElementsArray = null;
			GameObject.Destroy(_objectToRender);
		}
		SafeDestroyRotatorObjWithChildDetach();
	}

	void OnEnable()
	{
		if (_objectToRender != null)
		{
			_objectToRender.SetActive(true);
		}
	}

	void OnDisable()
	{
		if (_objectToRender != null)
		{
			_objectToRender.SetActive(false);
		}
	}

	public void SetAlpha(float alpha)
	{
		if (_image == null)
			return;

		_image.canvasRenderer.SetAlpha(alpha);
	}

	private void SafeDestroyRotatorObjWithChildDetach()
	{
		// Children are detached first so a kept model survives the destruction of the root.
		if (m_rotatorObj != null && m_rotatorObj!=null)
		{
			m_rotatorObj.transform.DetachChildren();
			GameObject.Destroy(m_rotatorObj);
		}
		m_rotatorObj = null;
		rotator = null;
	}

	private void SetCameraSolidColor(Camera cam)
	{
	}

	private void CreateRenderTexture(int width, int height)
	{
		// A 24-bit depth buffer in the default color format.
		this._renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.Default);
	}
}
