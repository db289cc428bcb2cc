/*
 * Places an arrow marker at a target point and turns it toward one of four directions, keeping its
 * label upright. SetTargetWorldPosition stores the target, the mode and the direction, then calls
 * UpdatePositionAndDirection. The first call, and any call that switches mode, first runs
 * ResetTarget and snaps in one step; later calls ease toward the target. In direct mode the
 * transform's position moves toward the target. Otherwise the target is projected through the main
 * game camera and the marker's anchors are pinned to that viewport point.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFormCursorMarker : UIForm 
{
	#region Inner properties

	public GameObject Root;

	public CanvasGroup RootCanvasGroup;

	public Image Arrow;

	public FxText Text;
	
	public float TargetOffset;

	/// <summary>
	/// Null means there is no target, and UpdatePositionAndDirection then leaves the transform as
	/// it is.
	/// </summary>
	private Vector3? _targetPosition;

	/// <summary>
	/// Null until the first SetTargetWorldPosition call. True moves rectTransform.position itself;
	/// false anchors the marker to the camera viewport point instead.
	/// </summary>
	private bool? _directUI;

	public UIForm.UIAction ArrowClickedEvent = new UIForm.UIAction();

	/// <summary>
	/// Per-second blend rates, scaled by Time.unscaledDeltaTime so they ignore Time.timeScale. At
	/// 60 fps, 1/60 × 10 ≈ 0.17 of the remaining gap is covered each frame.
	/// </summary>
	public float _rotationSpeed = 10f;
	public float _positionSpeed = 10f;
	#endregion //Inner properties
	private CursorMarkerDirection _direction = CursorMarkerDirection.South;
	
	/// <summary>
	/// Static, so every marker shares it; it is copied into Text on each SetTargetWorldPosition
	/// call.
	/// </summary>
	public static string ArrowText = string.Empty;

	#region Public events

	/// <summary>
	/// Stretches the marker over its whole parent with zero offset, which gives the anchor-based
	/// mode a clean starting layout.
	/// </summary>
	public void ResetTarget()
	{
		_targetPosition = null;
		rectTransform.anchoredPosition3D = Vector3.zero;
		rectTransform.anchorMin = Vector2.zero;
		rectTransform.anchorMax = Vector2.one;
	}

	#endregion

	#region Inner events
	private void ArrowClicked(object sender)
	{
		this.InvokeUIAction(ArrowClickedEvent, null, false);
	}

	#endregion

	public void Direct(GameObject widget, CursorMarkerDirection direction)
    {
    }

	private void UpdatePositionAndDirection(bool immediate)
	{
		if (!_targetPosition.HasValue)
			return;

		if (_directUI.HasValue && _directUI.Value)
		{
			// A blend factor of 1 snaps straight to the target when immediate is set.
			rectTransform.position = Vector3.Lerp(rectTransform.position, _targetPosition.Value, immediate ? 1f : Time.unscaledDeltaTime * _positionSpeed);
			
			Quaternion rot;
			rectTransform.rotation = Quaternion.Slerp(rectTransform.rotation, GetRotation(out rot), immediate ? 1f : Time.unscaledDeltaTime * _rotationSpeed);
			// Text gets the inverse Z angle, so its net rotation is zero and the label stays
			// upright while the arrow turns.
			Text.rectTransform.localRotation = Quaternion.Slerp(Text.rectTransform.localRotation, rot, immediate ? 1f : Time.unscaledDeltaTime * _rotationSpeed);
		}
		else
		{
			// нет смысла анимировать этот случай. а пересчитывать еще одну локальную переменную - тем более не стоит
			if (!MonoSingleton<GameCamera>.isInstantinated)
				return;
			var gameCamera = MonoSingleton<GameCamera>.@get;
			var _camera = gameCamera.viewControl.mainCamera;
			if (_camera == null)
				return;
			// Viewport coordinates run from 0 to 1 across the screen and are used directly as
			// anchors; converting to Vector2 drops the depth.
			Vector2 position = _camera.WorldToViewportPoint(_targetPosition.Value);

			rectTransform.anchorMin = position;
			rectTransform.anchorMax = position;

			Quaternion rot;
			rectTransform.rotation = Quaternion.Slerp(rectTransform.rotation, GetRotation(out rot), immediate ? 1f : Time.unscaledDeltaTime * _rotationSpeed);
			Text.rectTransform.localRotation = Quaternion.Slerp(Text.rectTransform.localRotation, rot, immediate ? 1f : Time.unscaledDeltaTime * _rotationSpeed);
		}
	}

	private Quaternion GetRotation()
	{
		if (_direction == CursorMarkerDirection.East)
			return Quaternion.Euler(0, 0, 90);
		else if (_direction == CursorMarkerDirection.West)
			return Quaternion.Euler(0, 0, 270);
		else if (_direction == CursorMarkerDirection.South)
			return Quaternion.Euler(0, 0, 0);
		else if (_direction == CursorMarkerDirection.North)
			return Quaternion.Euler(0, 0, 180);

		return Quaternion.identity;
	}

	/// <summary>
	/// East gives 90° and an opposite of −90°; North gives 180° and −180°. Any other value leaves
	/// both angles at 0.
	/// </summary>
	private Quaternion GetRotation(out Quaternion opositeRotation)
	{
		opositeRotation = Quaternion.identity;

		float rotation = 0;
		if (_direction == CursorMarkerDirection.East)
			rotation = 90;
		if (_direction == CursorMarkerDirection.West)
			rotation = 270;
		if (_direction == CursorMarkerDirection.South)
			rotation = 0;
		if (_direction == CursorMarkerDirection.North)
			rotation = 180;

		opositeRotation = Quaternion.Euler(0, 0, -rotation);

		return Quaternion.Euler(0, 0, rotation);
	}

    internal void SetTargetWorldPosition(Vector3 position, CursorMarkerDirection direction, bool directUI)
	{
		// Snap when no mode is stored yet or the requested mode differs from the stored one, so
		// the marker never eases across two coordinate systems.
		bool immediate = (_directUI == null || _directUI.Value != directUI);
		if (immediate)
			ResetTarget();
		_targetPosition = position;
		_directUI = directUI;
		_direction = direction;

		UpdatePositionAndDirection(immediate);

		Text.text = ArrowText;
	}
}
