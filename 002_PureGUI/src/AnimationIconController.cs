/*
 * Flies this icon from one UI Image to another along a parabola, fading and scaling it through
 * AlphaCurve and ScaleCurve, and keeps a counter badge of how many items it stands for.
 * StartAnimation runs the Animation coroutine in a Job; on completion the handler releases the job
 * and invokes the one-shot callback with this controller. Release stops the job, hides the object
 * and resets its counters so it can be reused. Liveness is checked through cached GameObject and
 * Image references, which Unity's null comparison reports as null after destruction.
 */
using System;
using System.Collections;
using UnityEngine;
using UI = UnityEngine.UI;

public class AnimationIconController : MonoBehaviour
{
    private const float _maxXpercent = 0.5f;
    private const float _maxYpercent = 0.01f;
    private const float _maxYAddition = 10;
    private const float EtalonDifferential = 1.0f;
    private const float EtalonDX = 0.001f;
	/// <summary>
	/// The horizontal distance is split into this many steps; together with AmiationSpeed it sets
	/// the flight speed.
	/// </summary>
	private const int _pathIntervalsCount = 200;

	public int CurrentCount
	{
		get
		{
			return _currentCount;
		}
	}

	/// <summary>
	/// The icon covers AmiationSpeed / 200 of the horizontal path per second. At 300 that is 1.5
	/// paths per second, so a flight lasts about 0.67 s whatever the distance.
	/// </summary>
	public float AmiationSpeed = 300f;

	public AnimationCurve ScaleCurve;
	public AnimationCurve AlphaCurve;
	public CanvasGroup AlphaGroup;
	public RectTransform ScaleGroup;
	public FxText Counter;

	[HideInInspector]
	public int ClassId;

	private int _currentCount;
	/// <summary>
	/// Null until the first SetTotalCount call sets a baseline.
	/// </summary>
	private int? _totalCount;

	private Job _animationJob;
	private Action<AnimationIconController> _completedCallback;

	private GameObject _go;
	private UI.Image _image;

	private void Awake()
	{
		InitControllableDestroyedObjects();
	}

	private void OnDestroy()
	{
		ReleaseAnimationJob();
	}

	public void StartAnimation(UI.Image from, UI.Image to, bool firstAnimation, Action<AnimationIconController> completedCallback = null)
	{
		_completedCallback = completedCallback;

		if (_image == null)
		{
			CallCompletedCallback();
		}

		StartAnimationJob(from, to, firstAnimation);
	}

	private void StartAnimationJob(UI.Image from, UI.Image to, bool firstAnimation)
	{
		// Stops any earlier flight so only one job moves the icon.
		ReleaseAnimationJob();

		_animationJob = Job.make(Animation(from, to, firstAnimation), true);
		_animationJob.jobComplete += AnimationJobCompletedHandler;
	}

	private IEnumerator Animation(UI.Image from, UI.Image to, bool firstAnimation)
	{
		InitControllableDestroyedObjects();

		// Waits, possibly forever, until both endpoint images are active and enabled.
		while (!from.isActiveAndEnabled || !to.isActiveAndEnabled)
		{
			yield return null;
		}

		// Forces a canvas layout pass so the endpoint positions read below are current.
		Canvas.ForceUpdateCanvases();

		yield return null; //for runtime, sometime GetComponent<RectTransform>() return null....

		if (!CheckObjectAlive())
			yield break;

		var time = 0f;
		var cachedFrom = from.rectTransform;
		var cachedTo = to.rectTransform;

		AlphaGroup.alpha = AlphaCurve.Evaluate(time);
		ScaleGroup.localScale = Vector3.one * ScaleCurve.Evaluate(time);
		transform.position = cachedFrom.position;
		gameObject.SetActive(true);

		// Converts both endpoints into this icon's anchoredPosition space by placing the icon at
		// each world position and reading it back, because the parabola is computed in anchored
		// coordinates.
		var tempRectTransform = gameObject.GetComponent<RectTransform>();
		tempRectTransform.position = cachedTo.position;
		var toPosition = tempRectTransform.anchoredPosition;
		tempRectTransform.position = cachedFrom.position;
		var fromPosition = tempRectTransform.anchoredPosition;

		Vector2 p2;
		float a, b, c;

		AnimationCurvePathHelper.CulcParabolaCoefs(fromPosition, toPosition, out p2, out a, out b, out c, _maxXpercent, _maxYpercent, _maxYAddition);

		var xPath = Mathf.Abs(fromPosition.x - toPosition.x);
		var deltaX = xPath/_pathIntervalsCount;
		var temp = fromPosition;
		var startX = fromPosition.x;
		var delta = 0.0f;
		// Direction of travel; if both x values are equal the loop never runs, so xPath is never
		// used as a divisor.
		var step = fromPosition.x <= toPosition.x ? 1f : -1f;

		var prevTime = Time.realtimeSinceStartup;

		while (step > 0 ? temp.x < toPosition.x : temp.x > toPosition.x)
		{
			yield return null;

			if (!CheckObjectAlive())
				yield break;

			AlphaGroup.alpha = AlphaCurve.Evaluate(time);
			ScaleGroup.localScale = Vector3.one * ScaleCurve.Evaluate(time);
			// Applies the position computed on the previous pass, so the first visible frame sits
			// at fromPosition.
			tempRectTransform.anchoredPosition = temp;

			// Progress grows with real elapsed time. With xPath 400, deltaX 2, dt 0.1 and speed
			// 300, delta grows by 60 and time becomes 0.15 on the 0..1 scale the curves use.
			delta += step * deltaX * (Time.realtimeSinceStartup - prevTime) * AmiationSpeed;
			time = step * delta / xPath;
			prevTime = Time.realtimeSinceStartup;

			temp.x = startX + delta;
			temp.y = AnimationCurvePathHelper.Evaluate(temp.x, a, b, c);
		}

		// Snaps to the exact target position and the curves' end values at time 1.
		_image.rectTransform.position = cachedTo.position;
		AlphaGroup.alpha = AlphaCurve.Evaluate(1);
		ScaleGroup.localScale = Vector3.one * ScaleCurve.Evaluate(1);
	}

	private void ReleaseAnimationJob()
	{
		if (_animationJob != null)
		{
			_animationJob.jobComplete -= AnimationJobCompletedHandler;
		}

		JobHelper.kill_job(_animationJob);
	}

	/// <summary>
	/// Resets the icon for reuse without invoking the pending callback.
	/// </summary>
	public void Release()
	{
		ReleaseAnimationJob();

		if (!CheckObjectAlive())
			return;

		gameObject.SetActive(false);
		ClassId = -1;
		_currentCount = 0;
		_totalCount = null;
		_completedCallback = null;
	}

	private void AnimationJobCompletedHandler(bool obj)
	{
		ReleaseAnimationJob();
		CallCompletedCallback();
	}

	private void CallCompletedCallback()
	{
		// A destroyed icon, or one without an Image, never invokes its callback.
		if (!CheckObjectAlive())
			return;

		if(_completedCallback != null)
		{
			_completedCallback(this);
		}

		_completedCallback = null;
	}

	private void InitControllableDestroyedObjects()
	{
		InitGoObject();
		GetImageComponent();
	}

	private void InitGoObject()
	{
		_go = gameObject;
	}

	public UI.Image Image
	{
		get
		{
			GetImageComponent();

			return _image;
		}
	}

	private void GetImageComponent()
	{
		if (_image == null)
		{
			_image = GetComponent<UI.Image>();
		}
	}

	private bool CheckObjectAlive()
	{
		return _go != null && _image != null;
	}

	/// <summary>
	/// The first call sets a baseline: newValue - 1, so the first delta is 1, or
	/// onStartAutoClickingItemsCount after auto clicking. For example, 5 then 8 move a zero count
	/// to 1 and then 4. The count is clamped at 0, and the badge shows only above 1.
	/// </summary>
	public void SetTotalCount(int newValue, bool afterAutoClickingFinished, int onStartAutoClickingItemsCount)
	{
		if(_totalCount == null)
		{
			_totalCount = !afterAutoClickingFinished ? newValue - 1 : onStartAutoClickingItemsCount; //fixed value for first call // reset for after auto clicking items count
		}

		var countDelta = newValue - _totalCount.Value;
		_totalCount = newValue;

		_currentCount += countDelta;

		if(_currentCount < 0)
		{
			_currentCount = 0;
		}

		Counter.gameObject.SetActive(CurrentCount > 1);
		Counter.text = CurrentCount.ToString();
	}
}
