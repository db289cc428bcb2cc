/*
 * Coordinates the sibling camera control components, switching height positions, pan and scroll
 * limits, far clip distance and culling masks when the game mode or tutorial flag changes. Awake
 * caches the components, the initial limits and the default height positions, so
 * RestoreCamerasDefaultLimits can put them back later. A mode change goes through GameCameraMode:
 * it fires BeforeCameraModeChanged, then SetupVisualCameraMode picks a Switch method and fires
 * CameraModeChanged. Culling masks are captured once, lazily, by RememberCullingMask, and the
 * asteroid modes hide those captured layers before showing their own. LateUpdate sends a throttled
 * zoom statistic and, with UnlockCameraViewControlLateUpdate, drives a two-flag handshake that
 * refreshes bubbles and parallax once both sides have reported.
 */
using UnityEngine;


[RequireComponent(typeof(CameraLimitControl))]
[RequireComponent(typeof(CameraRotationControl))]
[RequireComponent(typeof(CameraDragControl))]
[RequireComponent(typeof(CameraViewControl))]
[RequireComponent(typeof(CameraRaycastControl))]
[RequireComponent(typeof(CameraHeightControl))]

public class GameCamera : MonoSingleton<GameCamera> {

	/// <summary>
	/// PVE, Idle and Battle2d25 share Normal's value, so they compare equal to Normal and take the
	/// Normal case in SetupVisualCameraMode.
	/// </summary>
	public enum CameraMode
	{
		Normal,
		Asteroids,
		SquadWar,
        Hijack,
        HijackBuilder,
		PVE = Normal,
		Idle = Normal,
		Battle2d25 = Normal,
	}
	
	CameraDragControl    _dragControl;
	CameraRotationControl _rotationControl;
	CameraViewControl     _viewControl;
	CameraLimitControl    _limitControl;
	CameraRaycastControl  _raycastControl;
	CameraHeightControl   _heightControl;
	LookCamera			  _lookCamera; 
	
	public CameraDragControl dragControl { get { return _dragControl; } }
	public CameraRotationControl rotationControl { get { return _rotationControl; } }
	public CameraViewControl viewControl { get { return _viewControl; } }
	public CameraLimitControl limitControl { get { return _limitControl; } }
	public CameraRaycastControl raycastControl { get { return _raycastControl; } }
	public CameraHeightControl heightControl { get { return _heightControl; } }
	public LookCamera lookCamera {get{return _lookCamera;}}
	public Plane GroundPlane { get { return _groundPlane; } }
	
	public Camera SecondCamera;
	public Camera FlyingObjectsLayerCamera;
	public Camera EnvironmentBackgroundLayerCamera;
	public Camera BubblesCamera;                     

	
	/// <summary>
	/// Horizontal plane through the origin with an upward normal, exposed through GroundPlane.
	/// </summary>
	Plane          _groundPlane = new Plane(Vector3.up, Vector3.zero);
	float		   _previousTime;
	float		   _deltaTime;
	
	public bool    LockOnStart = true;
	
	/// <summary>
	/// Both flags start true, so the first OnPositionUpdated call can proceed; LockAllUpdate sets
	/// them back to false after each pass.
	/// </summary>
	private bool   m_GameCameraLateUpdateComplete = true;
	private bool   m_CameraViewControlLateUpdateComplete = true;
    private bool m_needCheckCameraViewControl = true;
	
	public float ScalseFactorInFlyBy = 4f;
	public float ScalseFactorInAsteroidsMode = 0.5f;

	public float TutorModeFarClipDistance = 200f;
	public float AsteroidModeFarClipDistance = 100f;
	public float SquadWarModeFarClipDistance = 200f;
	public float DefaultFarClipDistance = 200f;
	
	/// <summary>
	/// Default height positions taken from the height control in Awake; RestoreCamerasDefaultLimits
	/// assigns this array back.
	/// </summary>
	public  Vector3[]          heightInitialPositions;
	private bool   _isTutorMode;
	
	private float  _lastZoomStatSend;


    MinMax initialXLimits;
	MinMax initialYLimits;
	MinMax initialViewLimits;
	
	/// <summary>
	/// l1 is the distance between the first two default height positions and l2 the distance
	/// between the current pair; RestoreCamerasDefaultLimits rescales the height percent by l2 /
	/// l1.
	/// </summary>
	public float   l1;
	public float   l2;
	
	public float   angle;
	
	/// <summary>
	/// Stores a reference to the height control's array, not a copy, and needs at least two
	/// positions or the indexing throws.
	/// </summary>
	public void SetHieghtInitialPositions()
	{
		heightInitialPositions = _heightControl.positions;
		l1 = (heightInitialPositions[0] - heightInitialPositions[1]).magnitude;
	}

	void Awake()
	{
		_dragControl     = GetComponent<CameraDragControl>();
		_rotationControl = GetComponent<CameraRotationControl>();
		_viewControl     = GetComponent<CameraViewControl>();
		_limitControl    = GetComponent<CameraLimitControl>();
		_raycastControl	 = GetComponent<CameraRaycastControl>();
		_heightControl	 = GetComponent<CameraHeightControl>();
		_lookCamera		= GetComponent<LookCamera>();

		// Captured before any mode switch can overwrite them, so the default limits can be
		// restored later.
		initialXLimits = limitControl.x;
		initialYLimits = limitControl.y;
		initialViewLimits = viewControl.CameraScrollLimits;

		SetHieghtInitialPositions();
		// LockCamera uses TouchControl.get directly, so TouchControl has to exist by this point
		// whenever LockOnStart is set.
		if(LockOnStart) LockCamera();
		_previousTime = Time.realtimeSinceStartup;
		
	}
	
	/// <summary>
	/// Example: a 150 dpi screen gives 2.0 and a 600 dpi screen gives 0.5.
	/// </summary>
	public static float GetDPIRatio() {
		return 300.0f / Screen.dpi;
	}
	
	void LateUpdate()
	{
		// Lock and UnlockCamera reset _lastZoomStatSend to 0, so the next LateUpdate sends at
		// once. The level is a whole percentage: a Percent of 0.374 is sent as 37.
		if (_lastZoomStatSend + ConfigConstants.zoom_send_interval < Time.realtimeSinceStartup)
		{
			_lastZoomStatSend = Time.realtimeSinceStartup;
			if (_heightControl != null && StatUtils.isInstantinated)
			{
				StatUtils.get.sendZoomLevel(Mathf.FloorToInt(_heightControl.Percent * 100));
			}
		}

		// Reports this component's half of the handshake every frame.
		UnlockGameCameraLateUpdate();
	}

	public void UnlockGameCameraLateUpdate()
	{
		m_GameCameraLateUpdateComplete = true;
		OnPositionUpdated();
	}

	public void UnlockCameraViewControlLateUpdate()
	{
		m_CameraViewControlLateUpdateComplete = true;
		OnPositionUpdated();
	}

    public bool NeedCheckCameraViewControl
    {
        set
        {
            m_needCheckCameraViewControl = value;
        }
    }
	
	private void LockAllUpdate()
	{
		m_GameCameraLateUpdateComplete = false;
		m_CameraViewControlLateUpdateComplete = false;
	}
	
	/// <summary>
	/// Does nothing until LateUpdate has reported. While the view-control check is on, it also
	/// waits for the view control's report. It then clears both flags, so the next pass again needs
	/// both reports.
	/// </summary>
	private void OnPositionUpdated()
	{
		if (m_GameCameraLateUpdateComplete)
		{
            if (m_needCheckCameraViewControl && !m_CameraViewControlLateUpdateComplete) return;			
			LockAllUpdate();
			if (UICamera.isInstantinated)
			{
				UICamera.get.GetRotator().UpdateBubbleTransform();
			}

			if (SubsystemMgrBase<SceneRenderMgr>.Initialized)
			{
				GlobalMapEnvViewController envController = SubsystemMgrBase<SceneRenderMgr>.instance.GetGlobalMapEnvViewController();
				if(envController != null)
				{
					envController.UpdateParallaxPos(viewControl.mainCamera.transform.position);
				}
				
			}

		}
	}
	
	void Update()
	{
		// Uses unscaled real time, so the delta ignores Time.timeScale.
		_deltaTime = Time.realtimeSinceStartup - _previousTime;
		_previousTime = Time.realtimeSinceStartup;
	}
	
	public float realDeltaTime 			// not smoothed deltaTime
	{
		get 
		{
			return _deltaTime;
		}
	}
		
	/// <summary>
	/// Counts as locked only when TouchControl exists and its object is inactive in the hierarchy;
	/// without a TouchControl this returns false.
	/// </summary>
	public bool IsCameraLocked()
    {
		return TouchControl.isInstantinated &&
		       !TouchControl.get.gameObject.activeInHierarchy;
    }
		
	public void LockCamera() 
	{
		zalleZo.Debug(this, "Deactivating camera. Counter");
		
		// Buffered touches are cleared as the input object is deactivated.
		TouchControl.get.touches.Clear();
		TouchControl.get.gameObject.SetActive(false);
		_lastZoomStatSend = 0f;
	}
	
	public void UnlockCamera() 
	{
		zalleZo.Debug(this, "Activating camera. Counter");


		if (TouchControl.isInstantinated)
		{
			TouchControl.get.gameObject.SetActive(true);
		}
		_lastZoomStatSend = 0f;
	}
	
	
	public void EnableTutorMode()
	{
		IsTutorMode = true;
		_heightControl.Outback = false;
	}
	
	public void DisableTutorMode()
	{
		IsTutorMode = false;
		_heightControl.CheckOutback(true);
	}
	
	public bool IsTutorMode
	{
		get { return _isTutorMode; }
		set 
		{ 
			// Setting the current value does nothing, so the fly-by positions are never stretched
			// twice.
			if (_isTutorMode == value) return;
			
			if (value) 
			{
				// Keeps the first position and pushes the second along the same line by
				// ScalseFactorInFlyBy. Example: (0,10,0) and (0,30,0) with factor 4 give p =
				// (0,20,0) and p1 = (0,90,0).
				Vector3 p = _heightControl.positions[1] - _heightControl.positions[0];
				Vector3 p1 = _heightControl.positions[0] + p * ScalseFactorInFlyBy;
				
				Vector3[] positions = new Vector3[]{ _heightControl.positions[0], p1 };
				SetCamerasCustomLimits(positions, 
				                       limitControl.TutorModeXLimits, 
				                       limitControl.TutorModeYLimits, 
				                       viewControl.TutorModeViewLimits,
				                       TutorModeFarClipDistance);
			} 
			else
			{
				RestoreCamerasDefaultLimits();
			}
			
			// Stored only after the limits have changed.
			_isTutorMode = value;
		}
	}


	
	/// <summary>
	/// Replaces the height positions array, records its span in l2, applies the far clip to the
	/// front scene cameras and overwrites the x, y and scroll limits.
	/// </summary>
	private void SetCamerasCustomLimits (Vector3[] newPositions ,
	                                     MinMax xLimitControl,
	                                     MinMax yLimitControl,
	                                     MinMax cameraScrollLimits,
	                                     float farClipDistance)
	{
		_heightControl.positions    = newPositions;

		l2 = (_heightControl.positions[0] - _heightControl.positions[1]).magnitude;
		
 		viewControl.SetFarClipForFrontSceneCameras(farClipDistance);
		
		limitControl.x              = xLimitControl;
		limitControl.y              = yLimitControl;
		viewControl.CameraScrollLimits  = cameraScrollLimits;
	}



	private void RestoreCamerasDefaultLimits ()
	{
		// While App is missing or quitting, nothing is restored and the custom limits stay in
		// place.
		if (!App.isInstantinated || App.get.isQuit)
		{
			return;
		}
		
		// l2 is measured from the custom positions before they are swapped back. Example: a custom
		// span of 80, a default span l1 of 20 and a HeightPercent of 0.1 give a Percent of 0.1 *
		// 80 / 20 = 0.4.
		l2 = (_heightControl.positions[0] - _heightControl.positions[1]).magnitude;
		_heightControl.positions    = heightInitialPositions;

		float percent = _heightControl.HeightPercent * l2 / l1;	
		_heightControl.Percent = percent;

		viewControl.SetFarClipForFrontSceneCameras(DefaultFarClipDistance);
		
		limitControl.x              = initialXLimits;
		limitControl.y              = initialYLimits;
		viewControl.CameraScrollLimits  = initialViewLimits;
	}

	/// <summary>
	/// Setting the current mode does nothing. BeforeCameraModeChanged sees the old and new modes
	/// before the field changes. While the splash lock is on, the mode is only stored;
	/// OverrideVisualCameraModeBySplashScreenMode(false) applies it later.
	/// </summary>
	public GameCamera.CameraMode GameCameraMode 
	{
		get {
			return _gameCameraMode;
		}
		set 
		{ 
			if(_gameCameraMode == value)
			{
				return;
			}
			
			if(BeforeCameraModeChanged != null)
			{
				BeforeCameraModeChanged(_gameCameraMode, value);
			}
			
			_gameCameraMode = value;
			
			if (!m_lockVisualChangeOfCameraMode)
			{
				SetupVisualCameraMode(_gameCameraMode);
			}
		}
	}

	/// <summary>
	/// CameraModeChanged fires after the switch, including for values that hit the default case.
	/// </summary>
	private void SetupVisualCameraMode(GameCamera.CameraMode in_cameraMode)
	{
		CameraMode cameraMode = in_cameraMode;
		
		switch (cameraMode) {
		case CameraMode.Normal:				{ SwitchCamerasToBuilderMode();		break;}
		case CameraMode.Asteroids:			{ SwitchCamerasToCampaignMode();	break;}
		case CameraMode.SquadWar:			{ SwitchCamerasToSquadWarMode();	break;}
        case CameraMode.Hijack:				{ SwitchCamerasToHijackMode();		break;}
        case CameraMode.HijackBuilder:		{ SwitchCamerasToHijackBuilderMode();	break;}
		default:break;
		}
		
		
		if(CameraModeChanged != null)
		{
			CameraModeChanged(_gameCameraMode);
		}
	}

	/*
	 *  Вызывать этот метод, только, когда нужно отключить обновление камер квересов из менеджера в зависимости от gameCameraMode. 
	 *  Т.е. "заморозить" камеры сквериских миров.
	 *  Пример: splashScreenMode для флоу "Возврат в начало игры при миссии провала или после возобновления приложения."
	 *  SetupVisualCameraMode просто так вызывать не рекомендуется.
	 */
	public void OverrideVisualCameraModeBySplashScreenMode(bool in_isEnable)
	{
		// Enabling records the masks first, if no mode switch has yet, so that they can be
		// restored. Disabling reapplies whatever mode was set in the meantime.
		if(in_isEnable)
		{
			RememberCullingMask();
			m_lockVisualChangeOfCameraMode = true;
			viewControl.LockSetTransformOnLateUpdate = true;
			//скрываем всё для гарантии :)
			//стираем всё, что было дорисовано для квересов из асространства
			FlyingObjectsLayerCamera.LayerCullingHide(_initialFlyingObjectsLayerCameraCullingMaskValue.Value);
			//убираем все слои квересов ИЗ симуляции
			viewControl.mainCamera.LayerCullingHide(_initialMainCameraCullingMaskValue.Value);
		}
		else
		{
			m_lockVisualChangeOfCameraMode = false;
			viewControl.LockSetTransformOnLateUpdate = false;
			//возобновляем визуал в соответствии с состоянием GameCameraMode
			SetupVisualCameraMode(_gameCameraMode);
		}
	}
	
	/// <summary>
	/// Restores the default limits and the remembered full masks, and activates the MainBubbles
	/// canvas; the Hijack and HijackBuilder modes reuse this method.
	/// </summary>
	private void SwitchCamerasToBuilderMode()
	{
		zalleZo.Debug (this, "SwitchCamerasToBuilderMode");
		
		RememberCullingMask();
		RestoreCamerasDefaultLimits();
		
		FlyingObjectsLayerCamera.cullingMask 	= _initialFlyingObjectsLayerCameraCullingMaskValue.Value;
		viewControl.mainCamera.cullingMask 		= _initialMainCameraCullingMaskValue.Value;
		if (BubblesCamera != null)
		{
			// RememberCullingMask, called just above, sets this value whenever BubblesCamera is
			// assigned, so Value is present here.
			BubblesCamera.cullingMask 				= _initialBubblesCameraCullingMaskValue.Value;
		}
		UIFormManager.Instance.SetActiveBubbleCanvas("MainBubbles");
	}
	
	private void SwitchCamerasToCampaignMode()
	{
		zalleZo.Debug(this, "SwitchCamerasToCampaignMode");
		
		SwitchCamerasToAsteroids("AsteroidsMap", "AsteroidBubbles", CameraMode.Asteroids);
	}
	
	private void SwitchCamerasToSquadWarMode()
	{
		zalleZo.Debug(this, "SwitchCamerasToSquadWarMode");
		
		SwitchCamerasToAsteroids("AsteroidsMapSquadWar", "AsteroidBubblesSquadWar", CameraMode.SquadWar);
	}
	
	private void SwitchCamerasToHijackMode()
	{
		zalleZo.Debug(this, "SwitchCamerasToHijackMode");
		SwitchCamerasToBuilderMode();
	}

	private void SwitchCamerasToHijackBuilderMode()
	{
		zalleZo.Debug(this, "SwitchCamerasToHijackBUILDERMode");
		SwitchCamerasToBuilderMode();
	}
	
	/// <summary>
	/// Hides every layer in the remembered masks, then shows only the mode's asteroids layer on the
	/// main camera and swaps MainBubbles for the mode's bubbles layer on the bubbles camera. The
	/// bubbles layer name also selects the bubble canvas.
	/// </summary>
	private void SwitchCamerasToAsteroids (string asteroidsLayer, 
	                                       string bubblesLayer, 
	                                       CameraMode cameraMode)
	{
		RememberCullingMask();
		
		Vector3[] 	positions;
		MinMax 		xLimitControl;
		MinMax 		yLimitControl;
		float 		farClipDistance;

		switch (cameraMode) 
		{
		case CameraMode.SquadWar: 
		{
			positions		= _heightControl.SquadWarModePositions;
			xLimitControl   = limitControl.AsteroidsSquadWarModeXLimits;
			yLimitControl   = limitControl.AsteroidsSquadWarModeYLimits;
			farClipDistance	= SquadWarModeFarClipDistance;
			break;
		}
		// Of the modes routed here by SetupVisualCameraMode, only Asteroids falls into this
		// branch, through default.
		case CameraMode.Normal:
		case CameraMode.HijackBuilder:
			default:
		{
			positions		= _heightControl.AsteroidsModePositions;
			xLimitControl   = limitControl.AsteroidsModeXLimits;
			yLimitControl   = limitControl.AsteroidsModeYLimits;
			farClipDistance	= AsteroidModeFarClipDistance;
			break;
		}
		}
		SetCamerasCustomLimits(positions, 
	                         	xLimitControl, 
		                        yLimitControl, 
		                        viewControl.AsteroidsModeViewLimits,
		                        farClipDistance );
		 

		
		
		FlyingObjectsLayerCamera.LayerCullingHide(_initialFlyingObjectsLayerCameraCullingMaskValue.Value);
		viewControl.mainCamera.LayerCullingHide(_initialMainCameraCullingMaskValue.Value);
		
		viewControl.mainCamera.LayerCullingShow(asteroidsLayer);
		if (BubblesCamera != null)
		{
			BubblesCamera.LayerCullingHide("MainBubbles");
			BubblesCamera.LayerCullingShow(bubblesLayer);
		}
		
		UIFormManager.Instance.SetActiveBubbleCanvas(bubblesLayer);
	}
	
	/// <summary>
	/// Each mask is captured only while its field is null, so later calls never overwrite the
	/// originals with masks already changed by a mode. The bubbles value stays null while
	/// BubblesCamera is unassigned.
	/// </summary>
	private void RememberCullingMask()
	{
		if(_initialMainCameraCullingMaskValue == null)
		{
			_initialMainCameraCullingMaskValue = viewControl.mainCamera.cullingMask;
		}

		if(_initialFlyingObjectsLayerCameraCullingMaskValue == null)
		{
			_initialFlyingObjectsLayerCameraCullingMaskValue = FlyingObjectsLayerCamera.cullingMask;
		}
		
		if(_initialBubblesCameraCullingMaskValue == null && BubblesCamera != null)
		{
			_initialBubblesCameraCullingMaskValue = BubblesCamera.cullingMask;
		}
	}
	
	private CameraMode	_gameCameraMode;
	public	delegate 		void CallbackCameraModeChanged(CameraMode cameraMode);
	public 	delegate 		void CallbackBeforeCameraModeChanged(CameraMode oldCameraMode, CameraMode newCameraMode);
	/// <summary>
	/// Public delegate fields, invoked directly; null means no listener.
	/// </summary>
	public 	CallbackCameraModeChanged CameraModeChanged;
	public 	CallbackBeforeCameraModeChanged BeforeCameraModeChanged;
	
	private bool						m_lockVisualChangeOfCameraMode;
	/// <summary>
	/// Null means the mask has not been captured yet.
	/// </summary>
	private int?						_initialMainCameraCullingMaskValue;
	private int?						_initialFlyingObjectsLayerCameraCullingMaskValue;
	private int?						_initialBubblesCameraCullingMaskValue;
}
