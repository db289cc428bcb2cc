/*
 * Sizes an Image's width as a bar for a value within a range, optionally easing changes over 1.1
 * seconds of real time through a Job running UpdateValue. While the component is inactive,
 * SetValue only stores the target, which OnEnable reapplies.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISmoothScale : UIBehaviour
{
	private const float SmoothTime = 1.1f;

	public bool EnableSmooth = true;
	public bool SmoothOnEnable;
	public Image Sprite;
	public float MaxWidth;

	private float value = Single.MaxValue;

	private float oldValue;
	private float newValue;
	private float minValue;
	private float maxValue;

	private Job _updateValueJob;
	
	private float _time;

	private bool first_init = true;

	protected override void OnEnable()
	{
		base.OnEnable();
		SetValue(newValue, minValue, maxValue);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		JobHelper.kill_job(_updateValueJob);
	}

	public void SetValue(float value, float minValue, float maxValue)
	{
		JobHelper.kill_job(_updateValueJob);

		value = Mathf.Clamp(value, minValue, maxValue);
		this.minValue = minValue;
		this.maxValue = maxValue;

		if (!IsActive() && !first_init)
		{
			newValue = value;
			return;
		}

		// The first call animates only when SmoothOnEnable is set; later calls animate whenever
		// EnableSmooth is on.
		if (EnableSmooth && (!first_init || SmoothOnEnable))
		{
			oldValue = this.value;
			newValue = value;
			_updateValueJob = new Job(UpdateValue(), true);
		}
		else
		{
			this.value = value;
			oldValue = value;
			newValue = value;
			SetWidth(value);
		}

		first_init = false;
	}

	private IEnumerator UpdateValue()
	{
		value = oldValue;

		// delta is units per second, so the whole distance takes SmoothTime; from 10 to 4 it is
		// about 5.45.
		var delta = (oldValue - newValue)/SmoothTime;

		_time = Time.realtimeSinceStartup;
		var _lastUpdateTime = _time;

		if (value != newValue)
		{
			while (Time.realtimeSinceStartup - _time < SmoothTime)
			{
				yield return null;

				value -= delta*(Time.realtimeSinceStartup - _lastUpdateTime);
				_lastUpdateTime = Time.realtimeSinceStartup;
				value = oldValue < newValue ? Mathf.Clamp(value, oldValue, newValue) : Mathf.Clamp(value, newValue, oldValue);

				SetWidth(value);
			}
		}

		value = newValue;
		SetWidth(newValue);
	}

	private void SetWidth(float val)
	{
		if (Sprite != null)
		{
			// An empty range divides by 1 instead of 0; for example, range 0..200, value 50 and
			// MaxWidth 300 give width 75.
			Sprite.rectTransform.sizeDelta =
				new Vector2(MaxWidth*Mathf.Clamp01((val - minValue)/((maxValue - minValue != 0)?maxValue-minValue:1)), Sprite.rectTransform.sizeDelta.y);
		}
	}
}
