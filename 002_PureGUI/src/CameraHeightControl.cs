/*
 * Maps a zoom level from 0 to 1 onto the camera's local position along the segment from
 * positions[0] to positions[1], driven by two-finger pinches. Update eases the current level
 * toward a target set by pinches, SetTargetPercent or the outback floor; Percent sets both at
 * once. While zooming, the drag control's CameraDrag is off until the pinch ends. High-performance
 * mode shortens the segment and changes scaleFactor, which scales both the easing speed and the
 * default height.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(CameraViewControl))]
public class CameraHeightControl : MonoBehaviour
{
	private const float MIN_LERP_SPEED = 3.0f;
	private const float MAX_LERP_SPEED = 6.0f;
	
	private CameraViewControl _viewControl;

	public bool HeightControlEnabled = true;
	public float min2FingerDistance = 30.0f;
	public float heightMinForce = 1.0f;
	public float heightLerpSpeed = 1.0f;
	public float heightPinchSpeed = 0.01f;
	public float heightLerpOrthoSpeed = 1.0f;
	public float comebackLerpSpeed = 1.0f;
	public MinMax ortho = new MinMax(10.0f, 20.0f);
	
	
	public Vector3[] positions;
	public Vector3[] AsteroidsModePositions;
	public Vector3[] SquadWarModePositions;
	[HideInInspector]
	public Vector3[] lowPerfomancePositions;
	[HideInInspector]
	public Vector3[] highPerfomancePositions;

	public float defaultHeight = 0.5f;
	private float _percent;
	private float _percentTo;
	
	public float HeightPercent
	{
		get
		{
			return _percent;		
		}
	}
	
	[HideInInspector]
	public float scaleFactor = 1.0f;
	[HideInInspector]
	public bool zooming = false;
	[HideInInspector]
	public bool zooming_happened = false;

	private bool highPerfomanceMode = false;
	
	private float _outbackPercent = 0.0f;
	private bool _outback = false;

	private void Awake()
	{
		_viewControl = GetComponent<CameraViewControl>();
		// The inspector positions are kept as the low-performance pair so that mode can be
		// restored.
		lowPerfomancePositions = positions;

		_percent = _percentTo = defaultHeight;
	}

	public void SwitchPerfomanceMode()
	{
		if(highPerfomanceMode)
		{
			SetCameraToLowPerfomanceMode();
		}
		else
		{
			SetCameraToHighPerfomanceMode();
		}
	}
	
	public void SetCameraToHighPerfomanceMode()
	{
		if(highPerfomanceMode) return;
		
		highPerfomanceMode = true;
		
		// Both position arrays need at least two points. With high_perfomance_scale_factor 80, the
		// far end moves to 80% of the way from positions[0] to positions[1].
		Vector3 direction = lowPerfomancePositions[1] - lowPerfomancePositions[0];
					
		Vector3 resized = lowPerfomancePositions[0] + direction * ConfigConstants.high_perfomance_scale_factor / 100.0f;
		
		highPerfomancePositions[0] = lowPerfomancePositions[0];
		highPerfomancePositions[1] = resized;
		
		positions = highPerfomancePositions;
		
		MonoSingleton<GameCamera>.get.SetHieghtInitialPositions();

		RestoreScaleFactor();
	}

	public void RestoreScaleFactor()
	{
		// A factor of 80 gives 0.8. Update then eases 1.25 times faster, and CameraToDefaultHeight
		// requests 0.5 / 0.8 = 0.625.
		scaleFactor = highPerfomanceMode ? ConfigConstants.high_perfomance_scale_factor / 100.0f : 1.0f;
	}
	
	public void SetCameraToLowPerfomanceMode()
	{
		if(!highPerfomanceMode) return;
		
		highPerfomanceMode = false;
		
		positions = lowPerfomancePositions;
		
		MonoSingleton<GameCamera>.get.SetHieghtInitialPositions();

		RestoreScaleFactor();
	}


	public void CheckOutback(bool enable)
	{
		if(Feature.OutbackHeight())
		{
			if(enable)
			{
				// The config value is a percent, so 30 becomes a floor of 0.3.
				_outbackPercent = ConfigConstants.outback_height_percent * 0.01f;
				Outback = true;
			}
			else
			{
				_outbackPercent = 0.0f;
				Outback = false;
			}
		}
	}

	public bool Outback
	{
		get
		{
			return _outback;
		}
		set
		{
			if(value != _outback)
			{
				_outback = value;
				_outbackPercent = _outback ? ConfigConstants.outback_height_percent * 0.01f : 0.0f;
			}
		}
	}


	private void Update()
	{
		if(MonoSingleton<TouchControl>.get.Locked || !HeightControlEnabled)
			return;
		
		bool scrolling = MonoSingleton<GameCamera>.get.viewControl.scrolling;
		if(MonoSingleton<TouchControl>.get.touchCount == 2 && !scrolling)
		{
			bool scale_controlled = true;
			{
				KeyValuePair<int, TouchControl.Info> first_touch;
				first_touch = MonoSingleton<TouchControl>.get.firstTouch;
				// Pinches are ignored while the fingers are closer than min2FingerDistance scaled
				// by the screen DPI ratio.
				scale_controlled = Vector3.Distance(first_touch.Value.position, MonoSingleton<TouchControl>.get.secondTouch.Value.position) >= min2FingerDistance * GameCamera.GetDPIRatio();
			}
			
			if(!zooming)
			{
				if(scale_controlled && Mathf.Abs(MonoSingleton<TouchControl>.get.pinchDistanceDelta) >= heightMinForce)
				{
					zooming = true;
					zooming_happened = true;
					MonoSingleton<GameCamera>.get.dragControl.CameraDrag = false;
				}
			}

			if(zooming)
			{
				// Spreading the fingers lowers the level. A pinch delta of +20 with
				// heightPinchSpeed 0.01 subtracts 0.2, and the result is clamped to 0..1.
				_percentTo = Mathf.Clamp01(_percentTo + MonoSingleton<TouchControl>.get.pinchDistanceDelta * -heightPinchSpeed);
			}
		}
		else if(zooming && MonoSingleton<TouchControl>.get.touchCount != 2)
		{
			zooming = false;
			MonoSingleton<GameCamera>.get.dragControl.CameraDrag = true;
		}

		// Outside a pinch, a target below the outback floor is eased toward the floor every frame.
		if (!zooming && _percentTo < _outbackPercent)
		{
			_percentTo = Mathf.Lerp(_percentTo, _outbackPercent, Easing.EaseOut(MonoSingleton<GameCamera>.get.realDeltaTime * comebackLerpSpeed, EasingType.Sine));
		}
		
		if(MonoSingleton<TouchControl>.get.touchCount == 0)
		{
			// zooming_happened stays set until every finger lifts, so CameraDragControl does not
			// treat the rest of the gesture as a tap or drag.
			zooming_happened = false;
		}

		_percent = Mathf.Lerp(_percent, _percentTo, heightLerpSpeed * MonoSingleton<GameCamera>.get.realDeltaTime / scaleFactor);

		_viewControl.mainCamera.transform.localPosition = Vector3.Lerp(positions[0], positions[1], _percent);
	}

	public float Percent
	{
		get
		{
			return _percent;
		}
		set
		{
			// Clamps to 0..1 and moves the camera immediately, with no easing.
			float curValue = value;
			curValue = Mathf.Clamp01(curValue);
			_percent = curValue;
			_percentTo = curValue;
			_viewControl.mainCamera.transform.localPosition = Vector3.Lerp(positions[0], positions[1], _percent);

		}
	}

	public void SetTargetPercent(float target)
	{
		_percentTo = Mathf.Clamp01(target);
	}

	public void CameraToDefaultHeight()
	{
		zalleZo.Debug (this, "CameraToDefaultHeight. defaultHeight: " + defaultHeight);
		Percent = defaultHeight / scaleFactor;
	}
	
	internal void SetMaxPercent ()
	{
		Percent = 1f;
	}
}
