/*
 * Turns single-finger touches into ground-plane events and camera panning. Each Update reads the
 * first touch from the TouchControl singleton and raycasts it onto GameCamera's GroundPlane.
 * Depending on the touch phase, it fires touch-down, drag, pre-stationary, stationary, auto-touch
 * or tap callbacks. It then eases the object toward _dragTarget, clamped by CameraLimitControl.
 * Active rotation, zoom or scroll gestures from the sibling controls suppress most of these
 * callbacks. SetDragTarget, Position and SetPositionWithinLimit write the same _dragTarget that
 * touch handling moves.
 */
using UnityEngine;

[RequireComponent(typeof(CameraLimitControl))]
[RequireComponent(typeof(CameraViewControl))]
public class CameraDragControl : MonoBehaviour
{
	/// <summary>
	/// Divisor for the DPI-based default threshold. At 326 dpi, SetDefaultMinDragPoint gives 326 /
	/// 6 ≈ 54.3 screen pixels.
	/// </summary>
	private const int MIN_DRAG_POINT_DEFAULT_COEFF = 6;
	
	/// <summary>
	/// Distance in screen pixels, on either axis, that a touch must move from its start before it
	/// counts as a drag. Awake overwrites the inspector value with the DPI-based default.
	/// </summary>
	public float minDragPoint = 0;
	public bool AutoTouchEnabled = false;
	
	private CameraViewControl _viewControl;
	private CameraLimitControl _limitControl;
	private CameraHeightControl _heightControl;
	private CameraRotationControl _rotationControl;

	/// <summary>
	/// Key of the tracked touch; -1 means no single touch was being tracked.
	/// </summary>
	private int _lastTouchId = -1;
	private bool _idleEventHappened  = false;
	private bool _preIdleDelayHappened = false;
	private bool _touchHappened = false;
	private bool _autoTouch = false;

	private float _idleTimer = 0.0f;
	private float _idleDelay = 0.5f;
	private float _preIdleDelay = 0.15f;

	private float _autoTouchTimer = 0.0f;
	private float _autoTouchDelay = 0.2f;
	
	private Transform _cachedTransform;
	private Vector3 _cachedTouchHit = Vector3.zero;
	private Ray _cachedRay = new Ray();
	/// <summary>
	/// Ground point under the finger. Dragging shifts _dragTarget by how far this point moves, and
	/// the easing step keeps it in step with camera motion.
	/// </summary>
	private Vector3 _cachedRaycastPoint = Vector3.zero;
	
	private Vector3 _dragTarget;
	private Vector3 _inertion = Vector3.zero;
	private Vector3 _defaultPosition = Vector3.zero;

	private bool drag_happened = false;

	public bool CameraDragEnabled = true;
	private bool _dragEnabled = false;
	private bool _cameraDrag = true;
	
	public float inertionSensitivity = 1f;
	public float inertionDamping = 1f;
	public bool DoubleClickEnabled = true;
	public float doubleTouchMaxTime = 0.3f;
	public float DragLerpSpeed = 10.0f;

	public TouchDelegate 				OnTouchCallback;
	public Callback						OnAnyTouchCallback;
	public TouchDelegate 				OnDragCallback;
	public TouchDelegate 				OnStationaryCallback;
	public TouchDelegate				OnTouchDownCallback;
	public TouchDelegate				OnAutoTouchCallback;
	public TouchDelegate				OnPreStationaryCallback;
	public TouchWithRayParamDelegate	OnTouchWithRayParamCallback;
	public TouchWithRayParamDelegate	OnTouchDownWithRayParamCallback;
	public Callback						OnTouchEndedCallback;
	public Callback						OnAnyTouchEndedCallback;
	
	private bool _anyTouchHappened = false;
	
	public TouchDelegate				OnMouseMoveCallback;
	public TouchDelegateWithRay			OnMouseMoveRayCallback;
	private Vector3?					_lastMousePosition = null;

	public delegate void	TouchDelegate	(Vector3 hit);
	public delegate void	TouchDelegateWithRay	(Ray ray);
	public delegate void	TouchWithRayParamDelegate	(Ray ray, float dist);
	
	//pubilic communication API
	public void SetDragTarget(Vector3 newTarget)
	{
		_dragTarget = newTarget;
		_inertion = Vector3.zero;
	}
	
	public Vector3 DefaultPosition
	{
		get
		{
			return this._defaultPosition;
		}
	}
	
	public Ray 							GetRayFromScreenPoint(Vector3 pos)
	{
		return _viewControl.mainCamera.ScreenPointToRay(pos);
	}

	/// <summary>
	/// Simulates a tap at a world position. It projects the point to the screen, casts a ray from
	/// there and passes the ray and its ground-plane distance to OnTouchWithRayParamCallback.
	/// </summary>
	public void TouchWithRay(Vector3 touchPosition)
	{
		var screenPosition = _viewControl.mainCamera.WorldToScreenPoint(touchPosition);
		var ray = _viewControl.mainCamera.ScreenPointToRay(screenPosition);
		float dist = 0;
		MonoSingleton<GameCamera>.get.GroundPlane.Raycast(ray, out dist);
		OnTouchWithRayParamCallback(ray, dist);
	}

	public bool CameraDrag
	{
		get
		{
			return _cameraDrag;
		}
		set
		{
			_cameraDrag = value;
			_inertion = Vector3.zero;
		}
	}

	public void UpdateMinDragPoint(int minDrag)
	{
		minDragPoint = minDrag;
		zalleZo.Debug(this, "minDragPoint updated. new value is " + minDragPoint);
	}

	public void SetDefaultMinDragPoint()
	{
		minDragPoint = Screen.dpi/MIN_DRAG_POINT_DEFAULT_COEFF;
		zalleZo.Debug(this, "DPI = " + Screen.dpi + " minDragPoint = " + minDragPoint);
	}

	/// <summary>
	/// Records the starting position both as DefaultPosition and as the drag target. The easing
	/// step therefore starts from rest until input arrives.
	/// </summary>
	private void Awake()
	{
		_cachedTransform = gameObject.transform;
		_viewControl = GetComponent<CameraViewControl>();
		_limitControl = GetComponent<CameraLimitControl>();
		_heightControl = GetComponent<CameraHeightControl>();
		_rotationControl = GetComponent<CameraRotationControl>();
		_defaultPosition = _cachedTransform.position;
		ResetDragTarget();

		SetDefaultMinDragPoint ();
	}

	public void ResetDragTarget()
	{
		_dragTarget = _cachedTransform.position;
	}

	/// <summary>
	/// Fires the mouse-move callbacks only when mouse_move_control is non-zero and the cursor has
	/// moved since the previous call; the first call only records the position.
	/// </summary>
	private void ControlMouseMove()
	{
		if(ConfigConstants.mouse_move_control == 0) return;

		if(_lastMousePosition != null && _lastMousePosition != Input.mousePosition)
		{
			var ray = _viewControl.mainCamera.ScreenPointToRay(Input.mousePosition);

			float dist = 0;
			MonoSingleton<GameCamera>.get.GroundPlane.Raycast(ray, out dist);

			if(OnMouseMoveRayCallback != null)
			{
				OnMouseMoveRayCallback(ray);
			}
			
			if(OnMouseMoveCallback != null)
			{
				OnMouseMoveCallback(ray.GetPoint(dist));
			}
		}
		_lastMousePosition = Input.mousePosition;
	}

	private void Update()
	{
		if(MonoSingleton<TouchControl>.get.Locked)
			return;

		TouchControl.Phase phase = TouchControl.Phase.Null;
		if(MonoSingleton<TouchControl>.get.touchCount >= 1)
		{
			phase = MonoSingleton<TouchControl>.get.firstTouch.Value.phase;
			
			if(phase == TouchControl.Phase.Began)
			{
				if(OnAnyTouchCallback != null)
				{
					OnAnyTouchCallback();
				}
			}
			
			if(!_anyTouchHappened)
			{
				_anyTouchHappened = true;
			}
		}
			
		// Read once per frame. A gesture owned by the rotation, height or view control blocks
		// touch-down, drag, idle and tap handling for that frame.
		bool rotationZoomingOrScrollingHappened = RotationZoomingOrScrollingHappened();
		float countdown = 0.0f, timer = 0.0f;
		Ray ray;
		float distance;
		Vector3 touchPosition;
		if(MonoSingleton<TouchControl>.get.touchCount == 1)
		{
			countdown = Time.fixedTime;
			timer = Time.fixedTime;
			
			if(_lastTouchId == -1)
			{
				_inertion = Vector3.zero; 
			}
			
			// A new touch key resets every per-touch flag and timer and caches the start position
			// and ground point. It fires touch-down unless another gesture is active.
			if(_lastTouchId != MonoSingleton<TouchControl>.get.firstTouch.Key)
			{
				_idleEventHappened = false;
				_touchHappened = false;
				_idleTimer = 0.0f;
				_autoTouchTimer = 0.0f;
				_lastTouchId = MonoSingleton<TouchControl>.get.firstTouch.Key;
				_cachedTouchHit = MonoSingleton<TouchControl>.get.touches[_lastTouchId].position;
				_autoTouch = false;
				_dragEnabled = false;
				ray = _viewControl.mainCamera.ScreenPointToRay(_cachedTouchHit);
				Plane flatDistance = MonoSingleton<GameCamera>.get.GroundPlane;
				flatDistance.Raycast(ray, out distance);
				
				_cachedRay = ray;
				_cachedRaycastPoint = _cachedRay.GetPoint(distance);
			
				if (!rotationZoomingOrScrollingHappened && OnTouchDownCallback != null)
				{
					if(OnTouchDownWithRayParamCallback != null)
					{
						OnTouchDownWithRayParamCallback(ray, distance);
					}
					OnTouchDownCallback(ray.GetPoint(distance));
				}
			}
			
			if(_lastTouchId != -1)
			{
				touchPosition = MonoSingleton<TouchControl>.get.touches[_lastTouchId].position;
				ray = _viewControl.mainCamera.ScreenPointToRay(touchPosition);
				MonoSingleton<GameCamera>.get.GroundPlane.Raycast(ray, out distance);
				
				if(phase == TouchControl.Phase.Moved)
				{
					_idleTimer = 0.0f;
					
					if(!_dragEnabled)
					{
						// Once the finger passes the threshold on either axis, _dragEnabled stays
						// true until the next touch starts.
						if(Mathf.Abs(touchPosition.x - _cachedTouchHit.x) > minDragPoint ||
						   Mathf.Abs(touchPosition.y - _cachedTouchHit.y) > minDragPoint)
						{
							_dragEnabled = true;
						}
					}
					
					if(_dragEnabled)
					{
						if(!rotationZoomingOrScrollingHappened && OnDragCallback != null)
						{
							OnDragCallback(ray.GetPoint(distance));
						}

						// In auto-touch mode, or with CameraDrag off, a moving finger repeats
						// OnAutoTouchCallback at most once per _autoTouchDelay seconds instead of
						// panning. A touch over the GUI takes the panning branch instead.
						if((_autoTouch || !CameraDrag) && !rotationZoomingOrScrollingHappened && !MonoSingleton<TouchControl>.get.FirstTouchOnGUI)
						{
							if(timer - _autoTouchTimer >=  _autoTouchDelay)
							{
								if(OnAutoTouchCallback != null)
								{
									OnAutoTouchCallback(ray.GetPoint(distance));
								}
								_autoTouchTimer = timer;
							}
						}
						else
						{
							if(CameraDrag)
							{
								drag_happened = true;

								// Moves the target opposite to the finger so the same ground stays
								// under it. If the cached point is (2, 0, 3) and the finger now
								// hits (1, 0, 3), the target shifts by (1, 0, 0).
								_dragTarget += _cachedRaycastPoint - ray.GetPoint(distance);
								_cachedRaycastPoint = ray.GetPoint(distance);
							}
						}
					}
				}
				else if(phase == TouchControl.Phase.Idle && !rotationZoomingOrScrollingHappened && !drag_happened)
				{
					// The force-touch singleton lengthens the auto-touch repeat delay and supplies
					// the pre-idle and idle delays on every idle frame.
					float dyna = _autoTouchDelay;
					dyna += MonoSingleton<iOSForceTouchSingleton>.get.GetTouchSpeedUpDelay();
					_preIdleDelay = MonoSingleton<iOSForceTouchSingleton>.get.GetTouchPreIdleDelay();
					_idleDelay = MonoSingleton<iOSForceTouchSingleton>.get.GetTouchIdleDelay();
					
					// Zero marks the timer as unset; the first idle frame stamps it with the
					// current fixed time.
					if(_autoTouchTimer == 0.0f)
					{
						_autoTouchTimer = timer;
					}
					
					if(_idleEventHappened == false)
					{
						if(_idleTimer == 0.0f)
						{
							_idleTimer = countdown;
						}
						// Held time is counted from _idleTimer. The pre-stationary callback and
						// force-touch broadcast come first. The stationary event fires once per
						// touch when the held time reaches _idleDelay.
						if(_preIdleDelayHappened == false && countdown - _idleTimer >= _preIdleDelay)
						{
							if(OnPreStationaryCallback != null)
							{
								OnPreStationaryCallback(ray.GetPoint(distance));
							}
							_preIdleDelayHappened = true;
							MonoSingleton<iOSForceTouchSingleton>.get.BroadcastForceTouchIfNeeded(ray.GetPoint(distance));
						}
						else if(countdown - _idleTimer >= _idleDelay)
						{
							_idleEventHappened = true;
							if(OnStationaryCallback != null)
							{
								OnStationaryCallback(ray.GetPoint(distance));
							}
							
							_idleTimer = 0.0f;
						}
					}
					else if(AutoTouchEnabled && !drag_happened && timer - _autoTouchTimer >= dyna)
					{
						_autoTouch = true;
						if(OnAutoTouchCallback != null)
						{
							OnAutoTouchCallback(ray.GetPoint(distance));
						}
						_autoTouchTimer = 0.0f;
					}
				}
				else if(phase == TouchControl.Phase.Ended && !drag_happened && !rotationZoomingOrScrollingHappened)
				{
					_touchHappened = true;
					if(OnTouchWithRayParamCallback != null)
					{
						OnTouchWithRayParamCallback(ray, distance);
					}
					
					if(OnTouchCallback != null &&
					   Mathf.Abs(touchPosition.x - _cachedTouchHit.x) < minDragPoint &&
					   Mathf.Abs(touchPosition.y - _cachedTouchHit.y) < minDragPoint &&
					   !MonoSingleton<TouchControl>.get.FirstTouchOnGUI)
					{
						OnTouchCallback(ray.GetPoint(distance));
					}
					else
					{
						if(OnDragCallback != null)
						{
							OnDragCallback(ray.GetPoint(distance));
						}
					}
				}					
			}
		}
		else
		{
			// Zero or several touches end tracking, so the next single touch is handled as a new
			// one.
			drag_happened = false;
			_lastTouchId = -1;
		}
			
		if(MonoSingleton<TouchControl>.get.touchCount == 1)
		{
			if(phase == TouchControl.Phase.Ended)
			{
				if(OnAnyTouchEndedCallback != null)
				{
					OnAnyTouchEndedCallback();
				}
			}
		}
		
		if(_anyTouchHappened)
		{
			// The touch episode closes when the fingers lift, or when a gesture, drag, auto-touch,
			// stationary event or tap resolves it. OnTouchEndedCallback fires only if the
			// pre-stationary stage was reached.
			if(MonoSingleton<TouchControl>.get.touchCount == 0 || rotationZoomingOrScrollingHappened || drag_happened || _autoTouch || _idleEventHappened || _touchHappened)
			{
				_anyTouchHappened = false;
				if(_preIdleDelayHappened)
				{
					MonoSingleton<iOSForceTouchSingleton>.get.ResetLastForceTouch();
					if(OnTouchEndedCallback != null)
					{
						OnTouchEndedCallback();
					}
				}
				_preIdleDelayHappened = false;
			}
		}
		
	    if(CameraDrag && CameraDragEnabled)
	    {
			_limitControl.UpdateLimits(ref _dragTarget);
			
			// Panning pauses during two-finger input so it does not fight the pinch.
			if(MonoSingleton<TouchControl>.get.touchCount != 2)
			{
				Vector3 _oldPosition = _cachedTransform.position;

				// The factor is frame time × 7. At 60 frames per second the camera covers about
				// 12% of the remaining distance each frame; y is then forced to 0.
				Vector3 newPosition = Vector3.Lerp(_cachedTransform.position, _dragTarget, MonoSingleton<GameCamera>.get.realDeltaTime * 7.0f);

				newPosition.y = 0;
				
				_limitControl.UpdateLimits(ref newPosition);
				_cachedTransform.position = newPosition;

				// The ground point under a held finger shifts with the camera. Moving the cached
				// point with it means the next drag delta measures finger motion only.
				_cachedRaycastPoint += _cachedTransform.position - _oldPosition;
			}
	    }
	}
	
	public Vector3 Position
	{
		get
		{
			return _cachedTransform.position;
		}
		
		// Snaps with no easing and no limits; SetPositionWithinLimit does the same after clamping.
		set
		{
			_dragTarget = value;
			_cachedTransform.position = _dragTarget;
		}
	}

	public void SetPositionWithinLimit(Vector3 target)
	{
		_dragTarget = target;
		_limitControl.UpdateLimits(ref _dragTarget);
		_cachedTransform.position = _dragTarget;
	}
	
	private bool RotationZoomingOrScrollingHappened()
	{
		return _rotationControl.rotating_happened || _heightControl.zooming_happened || _viewControl.scrolling_happened;
	}
	
	/// <summary>
	/// Resets height, look angle, position and rotation; the position snaps straight to the start
	/// point.
	/// </summary>
	public void CameraToDefaultPosition()
	{
		_heightControl.CameraToDefaultHeight();
		_viewControl.CameraToDefaultAngle();
		Position = _defaultPosition;
		_inertion = Vector3.zero;
		_rotationControl.CameraToDefaultRotation();
	}
}
