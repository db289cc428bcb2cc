/*
 * Places an arrow marker next to a GUI widget, a scene object, a world position or a fixed form
 * point, and rotates it toward the chosen direction. Each Direct overload sets which target is
 * followed, and Update calls the matching overload every frame so the marker tracks moving
 * targets; the fixed-point overload sets no follow flag. On each enable the arrow fades in along
 * AlphaCurve, and a child Animation loops with its normalized time saved so that it resumes where
 * it stopped. Snapshot-layer events pause the fade and reset the alpha during a screenshot clear,
 * then resume it when the closing animation ends.
 */
using UnityEngine;
using PureGUI;

/**
 * Маркер указывает стрелочкой на виджет, объект на сцене или точку
 */
public class FormCursorMarker : PureForm
{

	public PureWidget RootWidget;
	public PureWidget Arrow;

	public AnimationCurve AlphaCurve;

	/// <summary>
	/// Each Direct call sets at most one of useWidget, useGameObject and directToPos; Update checks
	/// them in that order.
	/// </summary>
	private bool useGameObject;
	private bool useWidget;

	//цель для нажатия
	private PureWidget targetWidget;
	//цель для нажатия
	private GameObject targetGameObject;

	private CursorMarkerDirection direction;


	#region alpha-animation (Only for arrow sprite)

	private exSprite m_arrowSprite;
	private Color m_spriteStartColor;
	private float m_alphaAnimationLength;
	private float m_currentAlphaAnimationTime;
	/// <summary>
	/// Stays true until OnEnable starts the fade; Update advances the fade only while it is false.
	/// </summary>
	private bool m_alphaAnimationIsEnd = true;
	/// <summary>
	/// Set from a snapshot clear until its closing animation ends; it pauses the fade.
	/// </summary>
	private bool m_hideArrowWhileSnapshotAnimation;

	#endregion

	/// <summary>
	/// Normalized time of the arrow clip, saved every frame so that PlayAnimation resumes from it.
	/// </summary>
	private float _animationTime;
	private Animation _arrowAnimation;

	// initialized
	private bool m_isInit = false;

	//цель к которой нужно стремится
	private Vector3 _targetPos;

	private bool directToPos;


	/// <summary>
	/// World-space lift added to scene targets before projecting them, 2 units up by default;
	/// SetHeight changes it.
	/// </summary>
	private Vector3 _height = new Vector3(0.0f, 2.0f, 0f);

	/// <summary>
	/// Initialize once.
	/// </summary>
	private void TryInit()
	{
		if (m_isInit)
			return;

		m_isInit = true;

		if (_arrowAnimation == null)
			_arrowAnimation = GetComponentInChildren<Animation>();

		// These cached values must exist before OnEnable resets the fade. The fade length is the
		// time of the curve's last key, and the start alpha is the curve's value at time 0.
		m_arrowSprite = Arrow.NormalState.Sprite;
		m_alphaAnimationLength = AlphaCurve[AlphaCurve.length - 1].time;
		m_spriteStartColor = m_arrowSprite.color;
		m_spriteStartColor.a = AlphaCurve.Evaluate(0);
	}

	private void Awake()
	{
		// Subscribing happens only here, so a marker created before the snapshot layer exists
		// never gets snapshot events.
		SubscribeToScreenshotCapture();
	}

	private void OnDestroy()
	{
		UnsubscribeFromScreenshotCapture();
		base.OnDestroy();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		RootWidget.Transform.UpdateTransform();

		// TryInit must run before the fade reset, because it caches the sprite and start color
		// used there.
		TryInit();
		PlayAnimation();

		//Alpha-animation:
		m_currentAlphaAnimationTime = 0.0f;
		m_alphaAnimationIsEnd = false;
		m_arrowSprite.color = m_spriteStartColor;
	}

	private void PlayAnimation()
	{
		if (_arrowAnimation != null)
		{
			// Starts from the saved normalized time instead of the clip's beginning.
			_arrowAnimation[_arrowAnimation.clip.name].normalizedTime = _animationTime;
			_arrowAnimation.Play(_arrowAnimation.clip.name);
		}
	}

	public void Direct(PureWidget widget, CursorMarkerDirection direction)
	{
		// An inactive widget is ignored and the previous target, flags and position are kept.
		// While following a widget that becomes inactive, the marker stays where it was until the
		// widget is active again.
		if (widget != null && !widget.Active)
			return;

		// Null clears every target, so Update stops moving the marker.
		if (widget == null)
		{
			targetGameObject = null;
			targetWidget = null;
			useGameObject = false;
			useWidget = false;
			return;
		}

		this.direction = direction;
		targetGameObject = null;
		targetWidget = widget;
		useGameObject = false;
		useWidget = true;
		directToPos = false;

		// Reset transform
		RootWidget.Transform.X = RootWidget.Transform.Y = 0;

		// Set direction

		SwitchDirection(direction);

		// Apply relative transform
		OffsetByWidget(widget, direction);

		// Apply absolute transform
		RootWidget.Transform.X += widget.transform.position.x;
		// The edge offset from OffsetByWidget is added to the widget's world position; world Y is
		// subtracted because the form's Y axis runs opposite to it.
		RootWidget.Transform.Y -= widget.transform.position.y;
		RootWidget.Transform.UpdateTransform();

		// Puts the marker's z 0.1 below the widget's z.
		SetZDepth(widget.transform.position.z);

	}

	public void Direct(float x, float y, float zDepth, CursorMarkerDirection direction)
	{
		this.direction = direction;
		targetGameObject = null;
		targetWidget = null;
		useGameObject = false;
		useWidget = false;
		directToPos = false;

		// Reset transform
		RootWidget.Transform.X = RootWidget.Transform.Y = 0;

		// Set direction
		SwitchDirection(direction);

		// Apply absolute transform
		RootWidget.Transform.X += x;
		// Form-space coordinates are added without negation; no follow flag is set, so the marker
		// stays at this point.
		RootWidget.Transform.Y +=  y;
		RootWidget.Transform.UpdateTransform();

		SetZDepth(zDepth);
	}

    public void SetHeight(Vector3 height)
    {
        _height = height;
    }

	public void Direct(GameObject target, CursorMarkerDirection direction)
	{
		if (target == null)
		{
			targetGameObject = null;
			targetWidget = null;
			useGameObject = false;
			useWidget = false;
			return;
		}

		this.direction = direction;
		targetGameObject = target;
		targetWidget = null;
		useGameObject = true;
		useWidget = false;
		directToPos = false;

		// Screen pixels are centered on the screen and scaled by AspectDPI: on a 1920x1080 screen
		// with AspectDPI 1, a target at pixel (1200, 300) gives X = 240, Y = 240. No z depth is
		// set on this path.
		Vector3 targetPos = MonoSingleton<GameCamera>.instance.viewControl.mainCamera.WorldToScreenPoint(target.transform.position + _height);

		// Set direction
		SwitchDirection(direction);

		// Apply absolute transform
		RootWidget.Transform.X = (targetPos.x - PureCamera.Instance.ScreenWidth / 2) * PureCamera.Instance.AspectDPI;
		RootWidget.Transform.Y = (PureCamera.Instance.ScreenHeight / 2 - targetPos.y) * PureCamera.Instance.AspectDPI;

		RootWidget.Transform.UpdateTransform();
	}

	public void Direct(Vector3 targetPos, CursorMarkerDirection direction)
	{
		// The position is stored so that Update projects it again each frame as the camera moves.
		_targetPos = targetPos;
		targetGameObject = null;
		targetWidget = null;
		useGameObject = false;
		useWidget = false;
		directToPos = true;

		this.direction = direction;
		Vector3 screenPos = MonoSingleton<GameCamera>.instance.viewControl.mainCamera.WorldToScreenPoint(_targetPos + _height);

		// Set direction
		SwitchDirection(direction);

		// Apply absolute transform
		RootWidget.Transform.X = (screenPos.x - PureCamera.Instance.ScreenWidth / 2) * PureCamera.Instance.AspectDPI;
		RootWidget.Transform.Y = (PureCamera.Instance.ScreenHeight / 2 - screenPos.y) * PureCamera.Instance.AspectDPI;
		RootWidget.Transform.UpdateTransform();
	}

	private void OffsetByWidget(PureWidget widget, CursorMarkerDirection direction)
	{
		switch (direction)
		{
			case CursorMarkerDirection.North:
				// Moves the marker to the widget's edge on the chosen side, half the widget's size
				// from its center; any other direction value leaves the offset at zero.
				RootWidget.Transform.Y = widget.Transform.Height / 2;
				break;
			case CursorMarkerDirection.East:
				RootWidget.Transform.X = -widget.Transform.Width / 2;
				break;
			case CursorMarkerDirection.South:
				RootWidget.Transform.Y = -widget.Transform.Height / 2;
				break;
			case CursorMarkerDirection.West:
				RootWidget.Transform.X = widget.Transform.Width / 2;
				break;
		}
	}

	private void SetZDepth(float z)
	{
		Vector3 pos = RootWidget.transform.position;
		pos.z = z - 0.1f;
		RootWidget.transform.position = pos;
	}

	private void SwitchDirection(CursorMarkerDirection direction)
	{
		// Only the z rotation changes; a direction outside the four cases keeps the current angle.
		Vector3 angles = Arrow.transform.eulerAngles;
		switch (direction)
		{
			case CursorMarkerDirection.North:
				angles.z = 180.0f;
				break;
			case CursorMarkerDirection.East:
				angles.z = 90.0f;
				break;
			case CursorMarkerDirection.South:
				angles.z = 0f;
				break;
			case CursorMarkerDirection.West:
				angles.z = 270.0f;
				break;
		}
		Arrow.transform.eulerAngles = angles;
	}

	private void Update()
	{

		if (!m_alphaAnimationIsEnd && !m_hideArrowWhileSnapshotAnimation)
		{
			// The fade time stops at the curve's last key, so the final alpha holds.
			m_currentAlphaAnimationTime += PureTimer.DeltaTime;

			//Check ending of alpha-animation:
			if (m_currentAlphaAnimationTime >= m_alphaAnimationLength)
			{
				m_alphaAnimationIsEnd = true;
				m_currentAlphaAnimationTime = m_alphaAnimationLength;
			}

			SetColorByTime(m_currentAlphaAnimationTime);
		}
		
		//Restart arrow animation:
		if (_arrowAnimation != null)
		{
			// The clip is played again whenever it stops, which makes it loop.
			if (!_arrowAnimation.isPlaying){
				PlayAnimation();
			}
			_animationTime = _arrowAnimation[_arrowAnimation.clip.name].normalizedTime;
		}

		// Running Direct again each frame keeps the marker on a moving target.
		if (useWidget)
		{
			Direct(targetWidget, direction);
		}
		else if (useGameObject)
		{
			Direct(targetGameObject, direction);
		}
		else if (directToPos)
		{
			Direct(_targetPos, direction);

		}

	}
	/// <summary>
	/// Prevents subscribing twice.
	/// </summary>
	bool _subscribedToScreenshotCapture = false;

    private void SubscribeToScreenshotCapture()
    {
        if (!_subscribedToScreenshotCapture &&  PureCamera.IsSnapshotLayerInstantiated)
        {
            _subscribedToScreenshotCapture = true;
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotStartAnimationHandler;
            PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback += OnSnapShotEndAnimationHandler;
        }
    }
    private void UnsubscribeFromScreenshotCapture()
    {
        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback -= OnSnapShotStartAnimationHandler;
            PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback -= OnSnapShotEndAnimationHandler;
            _subscribedToScreenshotCapture = false;
        }
    }

    #region alpha-animation (Only for arrow sprite)
    private void OnSnapShotEndAnimationHandler(bool m_isCapture)
    {
        // When the closing animation after a clear ends, the alpha for the current fade time
        // returns and the fade resumes.
        if (!m_isCapture)
        {
            SetColorByTime(m_currentAlphaAnimationTime);
            m_hideArrowWhileSnapshotAnimation = false;
        }
    }
    private void OnSnapShotStartAnimationHandler(bool m_isCapture)
    {
        // On a clear, the fade pauses and the alpha goes back to the curve's value at time 0.
        if (!m_isCapture)
        {
            m_hideArrowWhileSnapshotAnimation = true;
            SetColorByTime(0);
        }
    }
    private void SetColorByTime(float in_time)
    {
        // RGB comes from the start color; only the alpha follows the curve.
        Color colorWitoutAlpha = m_spriteStartColor;
        colorWitoutAlpha.a = AlphaCurve.Evaluate(in_time);
        m_arrowSprite.color = colorWitoutAlpha;
    }
    #endregion
}
