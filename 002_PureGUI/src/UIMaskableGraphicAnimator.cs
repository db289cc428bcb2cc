/*
 * Reveals a row of graphics one by one with a zoom and fade driven by two animation curves, then
 * reports completion through a callback. ReInit records each graphic's starting color and scale on
 * its first call, restores them on later calls, and hides every graphic. UpdateObjects animates
 * the graphics between the last shown count and the new count in one Job chain, whose completion
 * passes AnimationCompletedParam to OnAnimationCompleted. ShowObjects wraps ReInit and
 * UpdateObjects, while ShowObjectsWithoutAnimations sets the final state at once and can dim some
 * graphics. Enabling and disabling the component resumes and pauses the running job.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class UIMaskableGraphicAnimator : MonoBehaviour
{
	/// <summary>
	/// Alpha given to dimmed graphics by ShowObjectsWithoutAnimations.
	/// </summary>
	public const float UNACTIVE_STAR_ALPHA = 0.65f;

	public MaskableGraphic[] Objects;
	public AnimationCurve ZoomCurve;
	public AnimationCurve AlphaCurve;
	/// <summary>
	/// Milliseconds to wait after each graphic's curves finish, converted to seconds at the end of
	/// AnimateStar.
	/// </summary>
	public int Delay;
	public System.Action<int> OnAnimationCompleted;
	public int AnimationCompletedParam;

	private bool _inited = false;
	/// <summary>
	/// Filled on the first ReInit and indexed in step with Objects, so later ReInit calls can
	/// restore the original look.
	/// </summary>
	private Color[] _inititalColor;
	private Vector3[] _inititalScale;
	/// <summary>
	/// Count already shown; UpdateObjects animates only indices from this value up to the new
	/// count.
	/// </summary>
	private int _lastStars;

	private Job _starsAnimateJob;
	/// <summary>
	/// Fraction of the curve length after which the sound plays.
	/// </summary>
	private const float TimeToPlayAnimationSoundPercents = 0.8f;
	/// <summary>
	/// Shared by all graphics; each AnimateStar clears it, so the sound can play once per graphic.
	/// </summary>
	private bool _soundPlayed;

	/// <summary>
	/// Clears OnAnimationCompleted, so a callback assigned before this call, or before ShowObjects,
	/// is dropped.
	/// </summary>
	public void ReInit()
	{
		OnAnimationCompleted = null;
		_lastStars = 0;
		if (!_inited)
		{
			_inititalColor = new Color[Objects.Length];
			_inititalScale = new Vector3[Objects.Length];
		}


		for (int i = 0; i < Objects.Length; i++)
		{
			// Alpha is forced to 1 first; on later calls the restored color below replaces it with
			// the recorded alpha.
			SetAlpha(Objects[i], 1);
			Objects[i].gameObject.SetActive(false);
			if (_inited)
			{
				Objects[i].color = _inititalColor[i];
				Objects[i].rectTransform.localScale = _inititalScale[i];
			}
			else
			{
				_inititalColor[i] = Objects[i].color;
				_inititalScale[i] = Objects[i].rectTransform.localScale;
			}
		}
		_inited = true;
	}


	void OnEnable()
	{
		JobHelper.resume_job(_starsAnimateJob);
	}

	void OnDisable()
	{
		JobHelper.pause_job(_starsAnimateJob);
	}

	void OnDestroy()
	{
		ReleaseAnimationJob();
	}

	/// <summary>
	/// Kills the job and detaches the completion handler from it before dropping the reference.
	/// </summary>
	private void ReleaseAnimationJob()
	{
		if (_starsAnimateJob != null)
		{
			_starsAnimateJob.kill();
			_starsAnimateJob.jobComplete -= AnimationCompleted;
		}
		_starsAnimateJob = null;
	}

	public void SetLastObjectsCount(int count)
	{
		_lastStars = count;
	}

	/// <summary>
	/// Unsubscribes from the current job so the callback fires once per job; the killed flag is not
	/// checked.
	/// </summary>
	private void AnimationCompleted(bool killed)
	{
		if (_starsAnimateJob != null)
		{
			_starsAnimateJob.jobComplete -= AnimationCompleted;
		}
		if (OnAnimationCompleted != null)
		{
			OnAnimationCompleted(AnimationCompletedParam);
		}
	}

	/// <summary>
	/// Example: with _lastStars 1 and count 3, Objects[1] and Objects[2] animate with star indices
	/// 2 and 3. count must not exceed Objects.Length. If count is not above _lastStars, nothing
	/// animates and the callback fires at once.
	/// </summary>
	public void UpdateObjects(int count)
	{
		bool hasAnimation = false;
		if (_lastStars < count)
		{
			for (int i = _lastStars; i < count; i++)
			{
				hasAnimation = true;
				// A new job starts when there is none or the last one finished; otherwise each
				// graphic is added as a child of the running job.
				if (_starsAnimateJob == null || !_starsAnimateJob.running)
				{
					_starsAnimateJob = new Job(AnimateStar(Objects[i], i + 1));
					_starsAnimateJob.jobComplete += AnimationCompleted;
				}
				else
				{
					_starsAnimateJob.createAndAddChildJob(AnimateStar(Objects[i], i + 1));
				}
			}
			_lastStars = count;
		}

		if (!hasAnimation)
			AnimationCompleted(false);
	}

	public void ShowObjects(int startCount, int finalCount)
	{
		ReInit();
		SetLastObjectsCount(startCount);
		UpdateObjects(finalCount);
	}

	/// <summary>
	/// Example with count 3 and alpha1count 1: left-to-right leaves index 0 opaque and dims 1 and
	/// 2; right-to-left dims indices below 3 - 1 = 2, leaving only index 2 opaque. fillCount caps
	/// the loop at Objects.Length.
	/// </summary>
	public void ShowObjectsWithoutAnimations(int count, int? alpha1count = null, bool alpha1LeftToRight = true)
	{
		ReInit();
		SetLastObjectsCount(count);

		if (alpha1count == null)
			alpha1count = count;

		int fillCount = Mathf.Min(count, Objects.Length);
		for (int i = 0; i < fillCount; i++)
		{
			Objects[i].gameObject.SetActive(true);
			SetAlpha(Objects[i], alpha1LeftToRight
				? (i >= alpha1count.Value ? UNACTIVE_STAR_ALPHA : 1)
				: (i < fillCount - alpha1count.Value ? UNACTIVE_STAR_ALPHA : 1));
		}
	}

	private void SetAlpha(MaskableGraphic mg, float alpha)
	{
		Color color = mg.color;
		mg.color = new Color(color.r, color.g, color.b, alpha);
	}

	bool CheckStar(MaskableGraphic star)
	{
		return (star != null && star.gameObject != null);
	}


	/// <summary>
	/// Waits one frame and stops if the graphic is gone. It then scales the recorded scale by
	/// ZoomCurve and replaces the alpha with AlphaCurve on the same time axis, and afterwards waits
	/// Delay in real time plus one frame.
	/// </summary>
	IEnumerator AnimateStar(MaskableGraphic star, int starIndex)
	{
		yield return null;

		if (!CheckStar(star))
			yield break;

		star.gameObject.SetActive(true);

		float time = 0;

		// The last ZoomCurve key sets the duration; AlphaCurve is sampled over that same range.
		float length = ZoomCurve[ZoomCurve.length - 1].time;

		float cr = star.color.r;
		float cg = star.color.g;
		float cb = star.color.b;

		float sx = star.rectTransform.localScale.x;
		float sy = star.rectTransform.localScale.y;
		float sz = star.rectTransform.localScale.z;

		_soundPlayed = false;
		// Ends once clamping lands time exactly on length; with a length of 0 the loop does not
		// run.
		while (Mathf.Abs(time - length) > float.Epsilon)
		{
			// Unscaled time keeps the animation running while Time.timeScale is 0.
			time = Mathf.Clamp(time + Time.unscaledDeltaTime, 0, length);

			float zoom = ZoomCurve.Evaluate(time);
			star.rectTransform.localScale = new Vector3(sx * zoom, sy * zoom, sz * zoom);

			float alpha = AlphaCurve.Evaluate(time);
			star.color = new Color(cr, cg, cb, alpha);

			ControlAnimationSound(time, length, starIndex);

			yield return null;
			// Checked after every frame because the graphic can be destroyed while the coroutine
			// waits.
			if (!CheckStar(star))
				yield break;
		}

		float startedAt = Time.realtimeSinceStartup;
		float delaySeconds = (float)Delay / 1000f;

		while (Time.realtimeSinceStartup - startedAt < delaySeconds)
		{
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Example: for a curve length of 0.5 s the sound plays on the first frame with time at or
	/// above 0.4.
	/// </summary>
	private void ControlAnimationSound(float time, float length, int starIndex)
	{
		if (_soundPlayed == true)
			return;

		float passedTimePercents = time / length;
		if (passedTimePercents >= TimeToPlayAnimationSoundPercents)
		{
			MapView.PlaySound2D("gui", "star");
			_soundPlayed = true;
		}
	}
}
