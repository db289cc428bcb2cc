/*
 * Gathers touch input each LateUpdate into a dictionary of Info records and derives two-finger
 * gestures from it: pinch distance change, turn angle change and a vertical two-finger scroll.
 * MobileUpdate rebuilds the dictionary from Input.touches, and CalculateMobileMotion runs only
 * when that dictionary holds exactly two entries. LateUpdate then empties the dictionary while a
 * screenshot is pending or a touch is over GUI, and FirstTouchOnGUI stays true until every finger
 * lifts. Static helpers lock and unlock this controller together with the UI camera's GUI, and
 * CheckLock picks between them from tutorial state.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchControl : MonoSingleton<TouchControl>
{
	/// <summary>
	/// MobileUpdate builds a new Info every frame, so beganPosition is set only on the Began frame;
	/// EditorUpdate keeps one Info per button, so there it persists.
	/// </summary>
	public class Info
	{
		public TouchControl.Phase phase;
		public Vector3 position = Vector3.zero;
		public Vector3 beganPosition = Vector3.zero;
		
		public override string ToString()
		{
			return string.Format("[Info position={0},beganPosition={1},phase={2}]", position.ToString(), beganPosition.ToString(), phase.ToString());
		}
	}
	
	public enum FirstTouchState: int
	{
		overScene = 0,
		overGUI = 1,
	}
	
	public enum Phase: int
	{
		Null = 0,
		Began = 1,
		Moved = 2,
		Idle = 3,
		Ended = 4,
	}
	
	const int MIN_DRAG_POINT_DEFAULT_COEFF = 6;
	
	private int _minGuiDragPixels;
	
	Vector2 _prevTouch1 = Vector2.zero;
	Vector2 _prevTouch2 = Vector2.zero;
	
	bool _firstTouchOnGUI = false;
	
	float _turnAngleDelta = 0.0f;
	float _turnAngle = 0.0f;
	float _prevAngle = 0.0f;
	/// <summary>
	/// Multiplies the wrapped turn delta, so a 10 degree twist is reported as about 15.7.
	/// </summary>
	const float _pinchTurnRatio = Mathf.PI / 2.0f;
	const float _minTurnAngle = 0.0f;
	
	float _pinchDistanceDelta = 0.0f;
	float _pinchDistance = 0.0f;
	float _prevDistance = 0.0f;
	const float _pinchRatio = 1.0f;
	const float _minPinchDistance = 0.0f;
	
	float _twoFingerScroll = 0.0f;
	const float _panRatio = 1.0f;
	const float _minPanDistance = 0.0f;
	
	/// <summary>
	/// _twoTouches marks that the previous frame had two touches, so leaving that state resets the
	/// scroll latch exactly once.
	/// </summary>
	bool _twoTouches = false, _twoFingersScrollEnabled = false;

	/// <summary>
	/// Keyed by fingerId in MobileUpdate and by mouse-button index in EditorUpdate.
	/// </summary>
	Dictionary<int,Info> _touches = new Dictionary<int, Info>();
	

	public void SetGuiMinDragPixels(int in_minDragPixels)
	{
		_minGuiDragPixels = in_minDragPixels;
		if(UnityEngine.EventSystems.EventSystem.current != null)
		{
			UnityEngine.EventSystems.EventSystem current = UnityEngine.EventSystems.EventSystem.current;
			current.pixelDragThreshold = _minGuiDragPixels;
		}

	}

	public void SetGuiDefaultMinDragPixels()
	{
		// Integer truncation applies: at 326 dpi the threshold is 326 / 6 = 54 pixels; a dpi of 0
		// yields 0.
		int minDragPixels = (int)((float)Screen.dpi / (float)MIN_DRAG_POINT_DEFAULT_COEFF);
		SetGuiMinDragPixels(minDragPixels);
		zalleZo.Debug(this, "DPI = " + Screen.dpi + " default minDragPixels = " + minDragPixels);
	}
						
	/// <summary>
	/// Checks the flag set by fxMobileInputModule's raycast first, then falls back to asking the
	/// EventSystem about each finger.
	/// </summary>
	bool IsPointerOverGUI()
	{
		if (UnityEngine.EventSystems.fxMobileInputModule.GuiEventHappened)
			return true;
		if (UnityEngine.EventSystems.EventSystem.current == null)
			return false;
		if (Input.touches == null)
			return false;
		foreach (Touch touch in Input.touches)
		{
			if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId))
				return true;
		}
		return false;
	}
	
	public bool FirstTouchOnGUI
	{
		get {return _firstTouchOnGUI;}
	}
	
	void LateUpdate()
	{
		// Touches are rebuilt and gestures computed before the GUI check, so gesture fields keep
		// this frame's values even when the dictionary is cleared below.
		UpdateTouches();
		if (touchCount == 0)
			_firstTouchOnGUI = false;
		if (UIScreenshoter.ScreenshotCounter > 0 || (touchCount > 0 && IsPointerOverGUI()))
		{
			_firstTouchOnGUI = true;
			touches.Clear();
		}
	}
	
	public float turnAngleDelta {get {return _turnAngleDelta;}}
	public float turnAngle {get {return _turnAngle;}}
	public float pinchDistanceDelta {get {return _pinchDistanceDelta;}}
	public float pinchDistance {get {return _pinchDistance;}}
	public float twoFingerScroll {get {return _twoFingerScroll;}}

	public Vector3 mousePosition { get { return Input.mousePosition; } }

	public void SetTouch(Vector2 pos)
	{
		
	}
	
	private void CalculateMobileMotion()
	{
		// Every output is zeroed each frame, so a frame without two touches or without movement
		// reports no gesture.
		_pinchDistance = 0; _pinchDistanceDelta = 0;
		_turnAngle = 0; _turnAngleDelta = 0;
		_twoFingerScroll = 0;
		if (touches.Count == 2)
		{
			_twoTouches = true;
			// Positions come from Input.touches, not the dictionary, which only gates this branch
			// by its count.
			Touch touch1 = Input.touches[0];
			Touch touch2 = Input.touches[1];
			Vector2 p1 = touch1.position;
			Vector2 p2 = touch2.position;
			// A new finger resets the baselines, so the first delta is measured from this frame
			// rather than jumping from an old gesture.
			if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
			{
				_prevDistance = Vector2.Distance(p1, p2);
				_prevAngle = GetAngle(p1,p2);
				_prevTouch1 = p1;
				_prevTouch2 = p2;
			}
			Vector2 diff1 = p1 - _prevTouch1;
			Vector2 diff2 = p2 - _prevTouch2;
			// If either finger moves, the deltas are taken from the last such frame: a gap growing
			// from 200 to 210 pixels gives a pinch delta of 10.
			if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
			{
				_pinchDistance = Vector2.Distance(p1, p2);
				_pinchDistanceDelta = _pinchDistance - _prevDistance;
				_pinchDistanceDelta *= _pinchRatio;
				_prevDistance = _pinchDistance;
				_turnAngle = GetAngle(p1,p2);
				// DeltaAngle wraps, so going from 355 to 5 degrees gives 10, not -350.
				_turnAngleDelta = Mathf.DeltaAngle(_prevAngle, _turnAngle);
				_turnAngleDelta *= _pinchTurnRatio;
				_prevAngle = _turnAngle;
			}
			float tolerance = !GameCamera.isInstantinated ? 20 : GameCamera.get.viewControl.verticalDeviation;
			// Scroll engages when both fingers move and either it is already latched, or the
			// fingers lie within tolerance of horizontal (angle near 0, 180 or 360) and both move
			// more vertically than horizontally in the same direction. With tolerance 20, an angle
			// of 170 qualifies. Once latched, it overrides pinch and turn until the finger count
			// changes.
			if (touch1.phase == TouchPhase.Moved && touch2.phase == TouchPhase.Moved)
			{
				if (_twoFingersScrollEnabled ||
				    (_turnAngle > 360f - tolerance || _turnAngle < tolerance || (_turnAngle > 180f - tolerance && _turnAngle < 180f + tolerance)) &&
				    (Mathf.Abs(diff1.x) < Mathf.Abs(diff1.y) && Mathf.Abs(diff2.x) < Mathf.Abs(diff2.y) && 
				     Mathf.Sign(diff1.y) == Mathf.Sign(diff2.y)))
				{
					_twoFingersScrollEnabled = true;
					_pinchDistanceDelta = _turnAngleDelta = 0;
					// Uses the y change of whichever finger moved further vertically.
					float scroll = (Mathf.Abs(diff1.y) < Mathf.Abs(diff2.y)) ? diff2.y : diff1.y;
					_twoFingerScroll = scroll;
				}
			}
			_prevTouch1 = p1;
			_prevTouch2 = p2;
		}
		else if (_twoTouches)
		{
			_twoTouches = false;
			_twoFingersScrollEnabled = false;
		}
	}
	
	/// <summary>
	/// Reuses _pinchDistance and _turnAngle as the last mouse y and x, so with two pseudo-touches
	/// scroll is the mouse y change, turn is half the x change and pinch is the wheel scaled by
	/// 500.
	/// </summary>
	private void CalculateEditorMotion()
	{
		_pinchDistanceDelta = 0;
		_turnAngleDelta = 0;
		
		if (touches.Count == 2)
		{
			_twoFingerScroll = Input.mousePosition.y - _pinchDistance;
			_pinchDistance = Input.mousePosition.y;
			_turnAngleDelta = (Input.mousePosition.x - _turnAngle) * 0.5f;
			_turnAngle = Input.mousePosition.x;
			_pinchDistanceDelta = Input.GetAxis("Mouse ScrollWheel")*500;
		}
		else
		{
			_pinchDistance = Input.mousePosition.y;
			_turnAngle = Input.mousePosition.x;
			_twoFingerScroll = 0;
		}
	}
	
	public int touchCount
	{
		get {return _touches.Count;}
	}
	
	public Dictionary<int, Info> touches
	{
		get {return _touches;}
	}
	
	/// <summary>
	/// Returns the first entry in enumeration order, or a default pair with key 0 and null Info
	/// when empty.
	/// </summary>
	public KeyValuePair<int, Info> firstTouch
	{
		get
		{
			foreach (var kvp in _touches) return kvp;
			return default(KeyValuePair<int, Info>);
		}
	}
	
	public KeyValuePair<int, Info> secondTouch
	{
		get
		{
			if (_touches.Count > 1) 
			{
				int i = 0;
				foreach (var kvp in _touches) 
				{
					if (i == 1) return kvp;
					++i;
				}
			}
			return default(KeyValuePair<int, Info>);
		}
	}
	
	bool _locked = false;
	public bool Locked { get { return _locked; } }

	public bool rightMouseButton = true;

	public void UpdateTouches()
	{
		MobileUpdate();
		CalculateMobileMotion();
	}
	
	public void Lock() { _locked = true; }
	public void Unlock() { _locked = false; }
	
	public static void UnlockTouchControlAndGUI()
	{
		zalleZo.Debug("TouchControl", "Unlocking camera");
		if (isInstantinated && get.Locked)
		{
			get.Unlock();
		}
		if (UICamera.isInstantinated)
		{
			UICamera.get.GuiLocked = false;
		}
	}
	
	/// <summary>
	/// The GUI lock is applied only when lockGui is true, while UnlockTouchControlAndGUI always
	/// clears it.
	/// </summary>
	public static void LockTouchControlAndGUI(bool lockGui = true)
	{
		zalleZo.Debug("TouchControl", string.Format("Locking camera. Gui is locking = {0}", lockGui));
		if (isInstantinated && !get.Locked)
		{
			get.Lock();
		}
		if (UICamera.isInstantinated && !UICamera.get.GuiLocked)
		{
			if (lockGui)
			{
				UICamera.get.GuiLocked = true;
			}
		}
	}
	
	public static void CheckLock()
	{
		if (LibModel.isInstantinated && !LibModel.get.TutorialCompleted() && LibModel.get.CameraLock())
		{
			// Locks while the tutorial is unfinished and a camera lock is requested; the GUI is
			// locked too unless DoNotLockGUI is set or tutor_version is 1.
			bool lockUI = !LibModel.get.DoNotLockGUI() && !(ConfigConstants.tutor_version == 1);
			LockTouchControlAndGUI(lockUI);
		}
		else
		{
			UnlockTouchControlAndGUI();
		}
	}

	void EditorUpdate()
	{
		rightMouseButton = Input.GetMouseButton(1);

		// Right button or wheel gives 1, which keeps pseudo-touches 0 and 1; left gives 0, only
		// touch 0; nothing gives -1, so both end.
		int button = 	Input.GetMouseButton(1) ? 1 : 
						Input.GetAxis("Mouse ScrollWheel") != 0 ? 1 : 
						Input.GetMouseButton(0) ? 0 : -1;
		if ((button != -1) || (_lastTouchTime == 0))
		{
			_lastTouchTime = Time.realtimeSinceStartup;
		}
		for (int i = 0; i < 2; ++i)
		{
			Vector3 mousePos = Input.mousePosition;
			if (button >= i)
			{
				if (!_touches.ContainsKey(i))
				{
					_touches.Add(i, new Info());
					_touches[i].phase = Phase.Began;
					_touches[i].beganPosition = _touches[i].position = mousePos;
				}
				else
				{
					if (_touches[i].position != mousePos)
					{
						_touches[i].phase = Phase.Moved;
						_touches[i].position = mousePos;
					}
					else
					{
						_touches[i].phase = Phase.Idle;
						_touches[i].position = mousePos;
					}
				}
			}
			else
			{
				// A released pseudo-touch spends one frame as Ended and is removed on the next.
				if (_touches.ContainsKey(i))
				{
					if (_touches[i].phase != Phase.Ended)
					{
						_touches[i].phase = Phase.Ended;
						_touches[i].position = mousePos;
					}
					else
					{
						_touches.Remove(i);
					}
				}
			}
		}
	}

	float _lastTouchTime = 0.0f;
	public float LastTouchTime 
	{ 
		get
		{
			return _lastTouchTime;
		}
		set
		{
			_lastTouchTime = value;
		}
	}

	void MobileUpdate()
	{
		_touches.Clear();
		// Stamped on any touch, or on the first call while still 0.
		if ((Input.touches.Length > 0) || (_lastTouchTime == 0))
		{
			_lastTouchTime = Time.realtimeSinceStartup;
		}
		foreach (Touch touch in Input.touches)
		{
			var info = new Info();
			if (touch.phase == TouchPhase.Began)
			{
				info.phase = Phase.Began;
			}
			else
			if (touch.phase == TouchPhase.Moved)
			{
				info.phase = Phase.Moved;
			}
			else
			if ((touch.phase == TouchPhase.Ended) ||
				(touch.phase == TouchPhase.Canceled))
			{
				// Canceled is folded into Ended; any other phase leaves the Info at Null.
				info.phase = Phase.Ended;
			}
			else
			if (touch.phase == TouchPhase.Stationary)
			{
				info.phase = Phase.Idle;
			}
			info.position = touch.position;
			if (info.phase == Phase.Began)
			{
				info.beganPosition = info.position;
			}
			_touches.Add(touch.fingerId, info);
		}
	}
	
	/// <summary>
	/// Returns the direction from pos1 to pos2 as 0 to 360 degrees counterclockwise from +x: (0,1)
	/// gives 90, while (0,-1) has a positive cross z and becomes 270.
	/// </summary>
	float GetAngle(Vector2 pos1, Vector2 pos2)
	{
		Vector2 dir = pos2 - pos1;
		Vector2 horizon = new Vector2(1,0);
		float angle = Vector2.Angle(dir,horizon);
		float dot = Vector3.Cross(dir,horizon).z;
		if (dot > 0) angle = 360 - angle;
		return angle;
	}
}
