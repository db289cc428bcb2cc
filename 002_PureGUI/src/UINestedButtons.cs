/*
 * Slides a content panel horizontally along positionCurveX when the pointer enters and back when
 * it leaves. Each nested button's child Image is filled by how far the button has moved past this
 * element's left edge. _currentTime is shared by both directions, so a reversed slide starts from
 * where an interrupted one stopped.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class UINestedButtons : UIBase
{
	public List<RectTransform> nestedButtons;
	public RectTransform content;
	public AnimationCurve positionCurveX;
	private Job _slideJob;
	private float _currentTime = 0;
	private Vector3[] corners = new Vector3[4];

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	public void OnEnter (BaseEventData data)
	{
		Slide();
	}

	public void OnExit (BaseEventData data)
	{
		Slide(true);
	}

	private void ControlButtonsFilledArea()
	{
		// corners[0] is the bottom-left world corner, so its x is the left border.
		rectTransform.GetWorldCorners(corners);
		float localLeftBorderX = corners[0].x;

		foreach (var button in nestedButtons)
		{
			button.GetWorldCorners(corners);
			// Example: a button 100 wide whose left edge is 30 units beyond the border gets
			// Clamp(30, 0, 100) / 100 = 0.3.
			float filledAmount = Mathf.Clamp(localLeftBorderX - corners[0].x, 0, button.rect.width) / button.rect.width;
			button.GetComponentInChildren<Image>().fillAmount = filledAmount;
		}
	}

	/// <summary>
	/// A running slide is killed first so only one coroutine moves _currentTime.
	/// </summary>
	private void Slide(bool fadeOut = false)
	{
		if (_slideJob != null && _slideJob.running)
		{
			JobHelper.kill_job(_slideJob);
		}

		_slideJob = new Job(SlideRouting(fadeOut));
	}

	private IEnumerator SlideRouting(bool fadeOut)
	{
		float beginTime = positionCurveX[0].time;
		float endTime = positionCurveX[positionCurveX.length - 1].time;
		float targetTime = fadeOut ? beginTime : endTime;
		int sign = fadeOut ? -1 : 1;

		// Stops when clamping lands exactly on the target; scaled deltaTime means it stalls while
		// timeScale is 0.
		while (_currentTime != targetTime)
		{
			_currentTime += Time.deltaTime * sign;
			_currentTime = Mathf.Clamp(_currentTime, beginTime, endTime);

			content.anchoredPosition = new Vector2(positionCurveX.Evaluate(_currentTime), content.anchoredPosition.y);
			ControlButtonsFilledArea();
			yield return null;
		}
	}

	public void ResetButtons()
	{
		JobHelper.kill_job(_slideJob);
		// Resets to time 0 and position zero, not to the curve's first key.
		_currentTime = 0;
		content.anchoredPosition = Vector2.zero;
	}
}
