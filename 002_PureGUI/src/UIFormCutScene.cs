/*
 * Slides letterbox borders in and out for cut scenes. Setting a positive CutScene slides the
 * borders in along BordersCurve, and 0 slides them out. A positive value other than 9999 also
 * starts a timer of that many seconds. When the timer ends, CutScene is set back to 0, which
 * starts the slide-out, and AnimationCompleted is raised. _time is kept between animations, so
 * reversing midway continues from the current border position.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIFormCutScene : UIForm
{
	public UIForm.UIAction AnimationCompleted = new UIForm.UIAction();

	public AnimationCurve BordersCurve;

	public Image borderBottom;
	public Image borderTop;

	private Job _borderAnimationJob;
	private Job _timerJob;

	private int _cutScene;
	public int CutScene
	{
		get
		{ return _cutScene; }
		set
		{
			_cutScene = value;
			Animate(_cutScene > 0);
		}
	}
	private bool _show;

	private float _animationTime;
	private float _time;
	private float _epsilon = 0.0001f;

	protected override void OnEnable()
	{
		base.OnEnable();
		// Enabling restores the border state that matches CutScene.
		Animate(_cutScene > 0);
	}

	private IEnumerator TimerRouting()
	{
		float targetTime = Time.time + CutScene;

		while (Time.time < targetTime)
		{
			yield return null;
		}

		CutScene = 0;
		OnAnimationCompleted();
	}

	private void OnAnimationCompleted()
	{
		InvokeUIAction(AnimationCompleted);
	}

	protected override void Awake()
	{
		// The curve must have at least one key; the time of its last key is the length of the
		// slide.
		_animationTime = BordersCurve[BordersCurve.length - 1].time;
	}

	private void Animate(bool show)
	{
		KillAnimation();
		KillTimer();

		_borderAnimationJob = new Job(BorderAnimationRouting(show));
		// 9999 keeps the borders in with no timer, until CutScene is set again.
		if (CutScene > 0 && CutScene != 9999)
			_timerJob = new Job(TimerRouting());
	}

	private void KillAnimation()
	{
		if (_borderAnimationJob != null && _borderAnimationJob.running) _borderAnimationJob.kill();
	}

	private void KillTimer()
	{
		if (_timerJob != null && _timerJob.running) _timerJob.kill();
	}

	private IEnumerator BorderAnimationRouting(bool show)
	{
		float targetTime = show ? _animationTime : 0f;

		borderBottom.gameObject.SetActive(true);
		borderTop.gameObject.SetActive(true);

		RectTransform uRect = borderTop.rectTransform;
		RectTransform dRect = borderBottom.rectTransform;

		Vector2 uPos = uRect.anchoredPosition;
		Vector2 dPos = dRect.anchoredPosition;

		// Clamping _time to the curve's range guarantees it reaches 0 or _animationTime, which
		// ends the loop. Hiding from 0.3 at a deltaTime of 0.02 takes 15 frames.
		while (Mathf.Abs(_time - targetTime) > _epsilon)
		{
			_time = show ? _time + Time.deltaTime : _time - Time.deltaTime;

			_time = Mathf.Clamp(_time, 0f, _animationTime);
			float val = BordersCurve.Evaluate(_time);

			// The top border rises by the curve value and the bottom one drops by the same amount.
			uPos.y = val;
			dPos.y = -val;

			uRect.anchoredPosition = uPos;
			dRect.anchoredPosition = dPos;

			yield return null;
		}

		// The borders stay active only when they have been shown.
		borderBottom.gameObject.SetActive(show);
		borderTop.gameObject.SetActive(show);

		yield break;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		KillAnimation();
		KillTimer();
	}
}
