/*
 * Animates a UI GameObject through a set of AnimationCurves: uniform or per-axis scale, opacity,
 * anchored-position offsets and Euler rotations. StartAnimation records the target's starting
 * anchored position and caches a reference magnitude for each offset curve. It then runs the
 * Animate coroutine inside a Job, whose completion handler releases the job and fires the one-shot
 * callback. Animate waits StartDelayInSeconds of real time, then samples every curve each frame,
 * starting at CurveTimeOffsetInSeconds and advancing by unscaled delta time, until no curve yields
 * a value. Offsets are scaled so that a curve value equal to the reference magnitude moves the
 * target by XOffset or YOffset. Separate public helpers read and write opacity and scale outside
 * the animation.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using UI = UnityEngine.UI;

public class AnimationCurves : MonoBehaviour
{
	/// <summary>
	/// True while the job started by StartAnimation is still alive, as reported by JobHelper.
	/// </summary>
	public bool Running { get { return JobHelper.is_running(_animationJob); } }

	/// <summary>
	/// When this curve yields a value it overrides both per-axis scale curves, because Animate
	/// passes scale ?? scaleX and scale ?? scaleY.
	/// </summary>
	public AnimationCurve AnimationScaleCurve;
	public AnimationCurve AnimationScaleXCurve;
	public AnimationCurve AnimationScaleYCurve;
	public AnimationCurve AnimationOpacityCurve;
	public AnimationCurve AnimationXOffsetCurve;
	public AnimationCurve AnimationYOffsetCurve;
	public AnimationCurve AnimationRotationEulerAngleXCurve;
	public AnimationCurve AnimationRotationEulerAngleYCurve;
	public AnimationCurve AnimationRotationEulerAngleZCurve;

	/// <summary>
	/// Chooses the reference magnitude that offsets divide by. Interpolated uses the largest
	/// absolute key value, AtFirstPoint uses the first key's absolute value, and any other value
	/// uses the last key's.
	/// </summary>
	public OffsetType XOffsetType;
	public OffsetType YOffsetType;

	/// <summary>
	/// Displacement in anchored-position units reached when the curve value equals its reference
	/// magnitude. Zero disables that axis, both when sampling and when computing the reference
	/// magnitude.
	/// </summary>
	public float XOffset;
	public float YOffset;

	/// <summary>
	/// Measured with realtimeSinceStartup, so Time.timeScale does not stretch it.
	/// </summary>
	public float StartDelayInSeconds;

	private Job _animationJob;
	private Action _completedCallback;

	/// <summary>
	/// Invoked once per animated frame with the sampled opacity, only while the opacity curve still
	/// yields values.
	/// </summary>
	public Action<float> GotCurveValueOpacity;
	public Action<float> GotCurveValueScale;

	/// <summary>
	/// Reference magnitudes are computed only while null, so once set they ignore later changes to
	/// the curves, offsets or OffsetType.
	/// </summary>
	private float? _maxOffsetXAbsValue;
	private float? _maxOffsetYAbsValue;

	/// <summary>
	/// Curve time at which sampling begins, letting an animation start partway through its curves.
	/// </summary>
	public float CurveTimeOffsetInSeconds;

	/// <summary>
	/// The start position is re-recorded only when the target changes. Restarting on the same
	/// target therefore offsets from the first recorded position, not from where the previous run
	/// left it.
	/// </summary>
	private GameObject _lastTarget;
	private float? _targetInitialTransformX;
	private float? _targetInitialTransformY;

	public void StartAnimation(GameObject target, Action cb = null)
	{
		// A null or inactive target gets its callback at once and nothing is animated; any job
		// already running is left alone.
		if (target == null || !target.activeSelf)
		{
			if (cb != null)
			{
				cb();
			}
			return;
		}

		// The new callback overwrites any pending one, and the release below unhooks the old job's
		// handler, so a replaced callback is never called.
		_completedCallback = cb;
		ReleaseAnimationJob();

		// Must run before the job starts, because SetOffsetXValue and SetOffsetYValue add offsets
		// to the recorded position.
		RememberTargetInitialTransformXY(target);

		CheckOffsetsCurvesMaxAbsValues();

		_animationJob = new Job(Animate(target), true);
		_animationJob.jobComplete += AnimationJobCompleted;
	}

	private void RememberTargetInitialTransformXY(GameObject target)
	{
		var init = _lastTarget != target;
		_lastTarget = target;
		float x, y;
		x = target.transform.position.x;
		y = target.transform.position.y;

		// Offsets are written to anchoredPosition, so for UI targets the anchored position
		// replaces the world position read above.
		var rt = target.GetComponent<RectTransform>();
		if (rt != null)
		{
			x = rt.anchoredPosition.x;
			y = rt.anchoredPosition.y;
		}

		if (_targetInitialTransformX == null || init)
		{
			_targetInitialTransformX = x;
		}
		if (_targetInitialTransformY == null || init)
		{
			_targetInitialTransformY = y;
		}
	}

	/// <summary>
	/// The field is cleared before invoking, so a StartAnimation called from inside the callback
	/// keeps its new callback.
	/// </summary>
	private void AnimationJobCompleted(bool obj)
	{
		ReleaseAnimationJob();

		if (_completedCallback != null)
		{
			var cb = _completedCallback;
			_completedCallback = null;
			cb();
		}
	}

	/// <summary>
	/// Stops without invoking the pending completion callback.
	/// </summary>
	public void StopAnimation()
	{
		ReleaseAnimationJob();
	}

	/// <summary>
	/// Unhooking first means no completion the kill may report reaches AnimationJobCompleted.
	/// </summary>
	private void ReleaseAnimationJob()
	{
		if (_animationJob != null)
		{
			_animationJob.jobComplete -= AnimationJobCompleted;
		}

		JobHelper.kill_job(_animationJob);
		_animationJob = null;
	}

	private IEnumerator Animate(GameObject target)
	{
		if (target == null)
			yield break;

		var time = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - time < StartDelayInSeconds)
			yield return null;

		// The target can be destroyed during the delay; Unity's == reports destroyed objects as
		// null.
		if (target == null)
			yield break;

		// From here on, time holds curve time rather than clock time.
		time = CurveTimeOffsetInSeconds;

		RectTransform uiTransform = null;
		CanvasGroup uiCanvasGroup = null;
		UI.MaskableGraphic uiMaskableGraphic = null;
		// Each component is fetched once and may be null; the setters skip null components.
		FindUIElements(target, out uiTransform, out uiMaskableGraphic, out uiCanvasGroup);

		float? scale;
		float? scaleX;
		float? scaleY;
		float? opacity;
		float? x;
		float? y;
		float? xEulerAngle;
		float? yEulerAngle;
		float? zEulerAngle;
		// Ends on the first frame when every active curve is past its last key. For example, with
		// a scale curve ending at 0.5 s and an opacity curve at 1 s, frames run until time exceeds
		// 1 s.
		while (GetAnimationValues(time, XOffset, YOffset, out scale, out scaleX, out scaleY, out opacity, out x, out y, out xEulerAngle, out yEulerAngle, out zEulerAngle))
		{
			if (target == null)
				yield break;

			SetScaleAndOpacity(uiTransform, uiMaskableGraphic, uiCanvasGroup, scale ?? scaleX, scale ?? scaleY, opacity);
			SetOffsets(uiTransform, x, y);
			SetRotationEulerAnglesValues(uiTransform, xEulerAngle, yEulerAngle, zEulerAngle);

			if (opacity != null && GotCurveValueOpacity != null)
			{
				GotCurveValueOpacity(opacity.Value);
			}

			yield return null;

			// Uses unscaled delta, so pausing through Time.timeScale does not stop the animation.
			time += Time.unscaledDeltaTime;
		}
	}

	private static void FindUIElements(GameObject target, out RectTransform uiTransform, out UI.MaskableGraphic uiMaskableGraphic, out CanvasGroup uiCanvasGroup)
	{
		uiTransform = target.GetComponent<RectTransform>();
		uiCanvasGroup = target.GetComponent<CanvasGroup>();
		uiMaskableGraphic = target.GetComponent<UI.MaskableGraphic>();
	}

	/// <summary>
	/// Yields null for a missing or keyless curve. Key values 0.2, -0.8 and 0.5 give 0.8.
	/// </summary>
	private static void GetMaxAbsCurveKeyValue(AnimationCurve curve, out float? maxAbsValue)
	{
		float value;
		maxAbsValue = null;

		if (curve == null || curve.length == 0)
			return;

		for (int i = 0; i < curve.length; i++)
		{
			value = Mathf.Abs(curve[i].value);

			if (maxAbsValue == null || value > maxAbsValue.Value)
			{
				maxAbsValue = new float?(value);
			}
		}
	}

	/// <summary>
	/// Opacity goes to the CanvasGroup when one exists and otherwise to the graphic's colour alpha,
	/// never to both.
	/// </summary>
	private void SetScaleAndOpacity(RectTransform uiTransform, UI.MaskableGraphic uiMaskableGraphic, CanvasGroup uiCanvasGroup,
								    float? scaleX, float? scaleY, float? opacity)
	{
		SetScaleValue(uiTransform, scaleX, scaleY);

		if (uiCanvasGroup != null)
		{
			SetOpacityValue(uiCanvasGroup, opacity);
		}
		else if (uiMaskableGraphic != null)
		{
			SetOpacityValue(uiMaskableGraphic, opacity);
		}
	}

	private void SetOffsets(RectTransform uiTransform, float? x, float? y)
	{
		SetOffsetXValue(uiTransform, x, XOffset);
		SetOffsetYValue(uiTransform, y, YOffset);
	}

	/// <summary>
	/// All outputs start as null, so a curve that has ended leaves its property as last set. Offset
	/// curves are sampled only for axes whose offset is non-zero. Returns true if any curve
	/// produced a value.
	/// </summary>
	private bool GetAnimationValues(float time, float xOffset, float yOffset,
									out float? scale, out float? scaleX, out float? scaleY,
									out float? opacity, out float? x, out float? y,
									out float? xEulerAngle, out float? yEulerAngle, out float? zEulerAngle)
	{
		scale = null; scaleX = null; scaleY = null; opacity = null;
		x = null; y = null;
		xEulerAngle = null; yEulerAngle = null; zEulerAngle = null;

		var result = false;

		if (GetAnimationValue(time, out scale, AnimationScaleCurve))
		{
			result = true;
		}
		if (GetAnimationValue(time, out scaleX, AnimationScaleXCurve))
		{
			result = true;
		}
		if (GetAnimationValue(time, out scaleY, AnimationScaleYCurve))
		{
			result = true;
		}
		if (GetAnimationValue(time, out opacity, AnimationOpacityCurve))
		{
			result = true;
		}

		if (GetAnimationValue(time, out xEulerAngle, AnimationRotationEulerAngleXCurve))
		{
			result = true;
		}

		if (GetAnimationValue(time, out yEulerAngle, AnimationRotationEulerAngleYCurve))
		{
			result = true;
		}

		if (GetAnimationValue(time, out zEulerAngle, AnimationRotationEulerAngleZCurve))
		{
			result = true;
		}

		if (xOffset != 0 && GetAnimationValue(time, out x, AnimationXOffsetCurve))
		{
			result = true;
		}

		if (yOffset != 0 && GetAnimationValue(time, out y, AnimationYOffsetCurve))
		{
			result = true;
		}

		return result;
	}

	private bool GetAnimationValue(float time, out float? value, AnimationCurve curve)
	{
		value = null;

		// Only times after the last key end a curve; earlier times, including those before the
		// first key, are still evaluated.
		if (curve == null || curve.length == 0 || time > curve[curve.length - 1].time)
			return false;

		value = curve.Evaluate(time);

		return true;
	}

	private void SetScaleValue(RectTransform target, float? valueX, float? valueY)
	{
		if (target == null)
			return;

		var s = target.localScale;
		// A null axis keeps its current scale, and z is always preserved.
		target.localScale = new Vector3(valueX ?? s.x, valueY ?? s.y, s.z);
	}

	public void SetScaleValue(RectTransform target, Vector3 value)
	{
		if (target == null)
			return;

		target.localScale = value;
	}

	private void SetOpacityValue(UI.MaskableGraphic target, float? value)
	{
		if (target != null && value != null)
		{
			target.color = SetAlphaToColor(target.color, value.Value);
		}
	}

	private void SetOpacityValue(CanvasGroup target, float? value)
	{
		if (target == null || value == null)
			return;

		target.alpha = value.Value;
	}

	private Color SetAlphaToColor(Color source, float alpha)
	{
		var result = source;
		result.a = alpha;
		return result;
	}

	/// <summary>
	/// Returns false without moving the target when any input is missing. Example: initial x 100,
	/// XOffset 50, reference magnitude 2 and curve value 1 give 100 + 50 * 1 / 2 = 125. A zero
	/// reference magnitude is replaced by 1.
	/// </summary>
	private bool SetOffsetXValue(RectTransform target, float? value, float maxOffsetXValue)
	{
		if (target == null || AnimationXOffsetCurve == null || !value.HasValue || maxOffsetXValue == 0 || _maxOffsetXAbsValue == null)
			return false;

		var x = (_targetInitialTransformX != null ? _targetInitialTransformX.Value : 0) + (maxOffsetXValue * value.Value / (_maxOffsetXAbsValue.Value != 0 ? _maxOffsetXAbsValue.Value : 1));
		target.anchoredPosition = new Vector2(x, target.anchoredPosition.y);
		return true;
	}

	private bool SetOffsetYValue(RectTransform target, float? value, float maxOffsetYValue)
	{
		if (target == null || AnimationYOffsetCurve == null || !value.HasValue || maxOffsetYValue == 0 || _maxOffsetYAbsValue == null)
			return false;

		var y = (_targetInitialTransformY != null ? _targetInitialTransformY.Value : 0) + (maxOffsetYValue * value.Value / (_maxOffsetYAbsValue.Value != 0 ? _maxOffsetYAbsValue.Value : 1));
		target.anchoredPosition = new Vector2(target.anchoredPosition.x, y);
		return true;
	}

	private void CheckOffsetsCurvesMaxAbsValues()
	{
		CheckXOffsetsCurveMaxAbsValues();
		CheckYOffsetsCurveMaxAbsValues();
	}

	/// <summary>
	/// Skipped once a value is cached, so the reference is computed at most once per component.
	/// </summary>
	private void CheckXOffsetsCurveMaxAbsValues()
	{
		float? temp;

		if (_maxOffsetXAbsValue != null || XOffset == 0 || AnimationXOffsetCurve == null || AnimationXOffsetCurve.length == 0)
			return;

		GetMaxAbsCurveKeyValue(AnimationXOffsetCurve, out temp);

		if (temp != null)
		{
			_maxOffsetXAbsValue = GetMaxOffsetValueByOffsetType(AnimationXOffsetCurve, temp, XOffsetType);
		}
	}

	/// <summary>
	/// For keys 1, 3 and 0.5: Interpolated gives 3, AtFirstPoint gives 1, and any other type gives
	/// 0.5. A zero first or last key falls back to the largest absolute value.
	/// </summary>
	private float? GetMaxOffsetValueByOffsetType(AnimationCurve curve, float? maxAbsValue, OffsetType offsetType)
	{
		if (offsetType == OffsetType.Interpolated)
			return maxAbsValue;

		if (curve == null || curve.length == 0)
			return maxAbsValue;

		float value;
		value = offsetType == OffsetType.AtFirstPoint ? Mathf.Abs(curve[0].value) : Mathf.Abs(curve[curve.length - 1].value);
		if (value == 0)
			return maxAbsValue;

		return new float?(value);
	}

	private void CheckYOffsetsCurveMaxAbsValues()
	{
		float? temp;

		if (_maxOffsetYAbsValue != null || YOffset == 0 || AnimationYOffsetCurve == null || AnimationYOffsetCurve.length == 0)
			return;

		GetMaxAbsCurveKeyValue(AnimationYOffsetCurve, out temp);

		if (temp != null)
		{
			_maxOffsetYAbsValue = GetMaxOffsetValueByOffsetType(AnimationYOffsetCurve, temp, YOffsetType);
		}
	}

	private void SetRotationEulerAnglesValues(RectTransform uiTransform, float? xEulerAngle, float? yEulerAngle, float? zEulerAngle)
	{
		if (xEulerAngle == null && yEulerAngle == null && zEulerAngle == null)
			return;

		if (uiTransform != null)
		{
			var anglesSource = uiTransform.localRotation.eulerAngles;
			// Curve values are multiplied by 90, so 1 means 90 degrees and 2 means 180. Axes
			// without a value keep their current Euler angle.
			var quaternionTarget = Quaternion.Euler(new Vector3 (xEulerAngle != null ? xEulerAngle.Value*90f : anglesSource.x,
			                                                     yEulerAngle != null ? yEulerAngle.Value*90f : anglesSource.y, 
			                                                     zEulerAngle != null ? zEulerAngle.Value*90f : anglesSource.z));
			uiTransform.localRotation = quaternionTarget;
		}
	}

	/// <summary>
	/// Returns the alpha copied into all four components, preferring the CanvasGroup over the
	/// graphic. Returns 1s when the target is null or has neither component.
	/// </summary>
	public Vector4 GetOpacity(GameObject target)
	{
		var result = new Vector4(1f, 1f, 1f, 1f);

		if (target == null)
			return result;

		var uiMaskableGraphic = target.GetComponent<UI.MaskableGraphic>();
		var uiCanvasGroup = target.GetComponent<CanvasGroup>();

		if (uiCanvasGroup != null)
		{
			var opacity = uiCanvasGroup.alpha;
			result = new Vector4(opacity, opacity, opacity, opacity);
		}
		else if (uiMaskableGraphic != null)
		{
			var opacity = uiMaskableGraphic.color.a;
			result = new Vector4(opacity, opacity, opacity, opacity);
		}

		return result;
	}

	/// <summary>
	/// Falls back to (1, 1, 1) when the target is null or has no RectTransform.
	/// </summary>
	public Vector3 GetScale(GameObject target)
	{
		var result = new Vector3(1f, 1f, 1f);

		if (target == null)
			return result;

		var uiTransform = target.GetComponent<RectTransform>();
		if (uiTransform != null)
		{
			var scale = uiTransform.localScale;
			result = new Vector3(scale.x, scale.y, scale.z);
		}

		return result;
	}

	/// <summary>
	/// Expects a non-null target and uses only opacityData.x. Unlike SetScaleAndOpacity, it writes
	/// both the CanvasGroup and the graphic when both exist.
	/// </summary>
	public void SetOpacity(GameObject target, Vector4 opacityData)
	{
		var uiMaskableGraphic = target.GetComponent<UI.MaskableGraphic>();
		var uiCanvasGroup = target.GetComponent<CanvasGroup>();

		if (uiCanvasGroup != null)
		{
			SetOpacityValue(uiCanvasGroup, opacityData.x);
		}

		if (uiMaskableGraphic != null)
		{
			SetOpacityValue(uiMaskableGraphic, opacityData.x);
		}
	}
}
