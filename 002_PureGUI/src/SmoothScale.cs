/*
 * Drives a sprite's width like a fill bar, mapping a clamped value onto the width the sprite had
 * when first read. The first SetValue, or any call while smoothing is off or the object is
 * inactive, sets the width at once. Other calls start a coroutine that moves the shown value to
 * the target over SmoothTime seconds. Disabling resets the first-call flag.
 */
using UnityEngine;
using System.Collections;

public class SmoothScale : MonoBehaviour
{
	private const float SmoothTime = 1.1f;
	private float value = float.MaxValue;
    private PureGUI.PureSprite _sprite;
    private float oldValue;
    private float newValue;
    float? maxWidth = null;
    float minValue;
    float maxValue;
    float _time;
    bool first_init = true;
    public bool EnableSmooth = true;

    PureGUI.PureSprite Sprite
    {
        get
        {
            if (_sprite == null)
            {
                _sprite = gameObject.GetComponent<PureGUI.PureSprite>();
            }

            if (_sprite == null)
            {
                Debug.LogError("Sprite font component not found");
            }

            if (_sprite != null && maxWidth == null)
            {
                maxWidth = _sprite.Transform.Width;
            }

            return _sprite;
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        first_init = true;
    }

    public void SetValue(float value, float minValue, float maxValue)
    {
        // Stopping by name works only because UpdateValue is also started by name; it stops any
        // animation still running before the new target is set.
        this.StopCoroutine("UpdateValue");
        value = Mathf.Clamp(value, minValue, maxValue);
        this.minValue = minValue;
        this.maxValue = maxValue;
        if (EnableSmooth && gameObject.activeInHierarchy && !first_init)
        {
            // value holds what is shown right now, even mid-animation, so a new target starts from
            // the current width.
            this.oldValue = this.value;
            this.newValue = value;
            StartCoroutine("UpdateValue");
        }
        else
        {
            this.value = value;
            SetWidth(value);
            first_init = false;
        }
    }

    IEnumerator UpdateValue()
    {
        value = oldValue;
        // Per-second rate. For example, old 0 and new 11 give delta -10, so value climbs; the
        // clamp below stops it overshooting.
        float delta = (oldValue - newValue) / SmoothTime;
        _time = Time.time;
        if (value != newValue)
        {
            while (Time.time - _time < SmoothTime) 
            {
				value -= delta * PureGUI.PureTimer.DeltaTime;
				value = oldValue < newValue ? Mathf.Clamp(value, oldValue, newValue) : Mathf.Clamp(value, newValue, oldValue);
                SetWidth(value);
                yield return null;
            }
		}

		value = newValue;
        SetWidth(newValue);
    }

    void SetWidth(float val)
    {
        if (Sprite != null)
        {
		    // Example: min 0, max 100, val 25 and a captured width of 200 give 50. A zero range
		    // divides by 1 instead.
		    Sprite.Transform.Width = maxWidth.Value * Mathf.Clamp01((val - minValue) / (maxValue - minValue == 0f ? 1f : maxValue - minValue));
            Sprite.Transform.UpdateTransform();
        }
    }
}
