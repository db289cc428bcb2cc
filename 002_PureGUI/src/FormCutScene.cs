using System.Collections;
using UnityEngine;

/// <summary>
/// Setting CutScene slides the top and bottom border widgets in (positive value) or out (zero or
/// less), following BordersCurve. A positive value other than 9999 also starts a timer. After that
/// many seconds, the timer resets CutScene to 0 and raises AnimationCompleted. _time persists
/// between animations, so reversing mid-way resumes from the current border position.
/// </summary>
public class FormCutScene : PureGUI.PureForm
{
	public AnimationCurve BordersCurve;
	public PureGUI.PureWidget borderBottom;
	public PureGUI.PureWidget borderTop;

	private Job _borderAnimationJob;
	private Job _timerJob;
	private int _cutScene;

	public Callback AnimationCompleted;

	private float _animationTime;
	private float _time;
	private float _epsilon = 0.0001f;
	public int CutScene
	{
		get { return _cutScene; }
		set
		{
			_cutScene = value;

			Animate(_cutScene > 0);
		}
	}

	private IEnumerator TimerRouting()
	{
		// Time.time is scaled, so the cut-scene duration follows Time.timeScale.
		float targetTime = Time.time + CutScene;

		while(Time.time < targetTime)
			yield return null;

		CutScene = 0;

		OnAnimationCompleted();
	}

	private void OnAnimationCompleted()
	{
		if (AnimationCompleted != null)
			AnimationCompleted();
	}

	private void Awake()
	{
		// The animation length is the time of the curve's last key, so BordersCurve needs at least
		// one key.
		_animationTime = BordersCurve[BordersCurve.length - 1].time;
	}

	private void Animate(bool show)
	{
		KillAnimation();
		KillTimer();

		_borderAnimationJob = new Job(BorderAnimationRouting(show));

		// A value of 9999 starts no timer, so the borders stay until CutScene is set again.
		if(CutScene > 0 && CutScene != 9999)
			_timerJob = new Job(TimerRouting());
	}

	private void KillAnimation()
	{
		if (_borderAnimationJob != null && _borderAnimationJob.running)
			_borderAnimationJob.kill();
	}

	private void KillTimer()
	{
		if (_timerJob != null && _timerJob.running)
			_timerJob.kill();
	}

	private IEnumerator BorderAnimationRouting(bool show)
	{
		float targetTime = show ? _animationTime : 0f;

		borderBottom.Active = true;
		borderTop.Active = true;

		// Clamping guarantees the loop ends. For example, with a length of 0.5, showing advances
		// _time by deltaTime until it clamps at 0.5.
		while (Mathf.Abs(_time - targetTime) > _epsilon)
		{
			_time = show ? _time + Time.deltaTime : _time - Time.deltaTime;
			_time = Mathf.Clamp(_time, 0,_animationTime);

			float val = BordersCurve.Evaluate(_time);

			borderTop.Transform.Y = val;
			borderBottom.Transform.Y = -val;

			borderTop.Transform.UpdateTransform();
			borderBottom.Transform.UpdateTransform();

			yield return null;
		}

		// Borders stay active after sliding in and are deactivated only after sliding out.
		borderBottom.Active = show;
		borderTop.Active = show;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Running jobs are stopped so they don't keep moving the borders while the form is
		// disabled.
		KillAnimation();
		KillTimer();
	}
}
