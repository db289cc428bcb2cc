/*
 * Shows an integer in a label and counts smoothly from the last shown number to a new one over
 * SmoothTime seconds, formatting through Mask and the digit helper. While counting it keeps the
 * optional icon animation playing. After each text change it widens the optional back widget to
 * the text width plus BackOverSize. The first value after enabling, or any value while smoothing
 * is off, is shown at once.
 */
using System;
using UnityEngine;
using PureGUI;
using System.Collections;

public class SmoothTextCounter : MonoBehaviour 
{
    int _newValue;
    int _oldValue;
	float _timer;
    bool _initialized;
    Job _iconPulseJob;
	private const float SmoothTime = 1.1f;

    public PureGUI.PureLORLEBEXLabelWidget LorlebexSprite { get; private set; }
	
	public bool ToDigitNumber = true;
	public bool EnableSmooth = true;
	public string Mask = string.Empty;
    public PureWidget Icon;
    public PureWidget Back;
    public float BackOverSize;

    void Awake()
    {
        InitLorlebexSprite();
    }

    void OnDisable()
    {
        ResetInited();
    }

    public void ResetInited()
    {
        _initialized = false;
    }

    public void SetInited()
    {
        _initialized = true;
    }

    /// <summary>
    /// Caches the label and returns false when there is none; callers bail out on false. Clipping
    /// and size are set only on the first successful lookup.
    /// </summary>
    public bool InitLorlebexSprite()
    {
        if (LorlebexSprite != null)
        {
            return true;
        }
        
        LorlebexSprite = GetComponent<PureLORLEBEXLabelWidget>();
       
        if (LorlebexSprite == null)
        {
            return false;
        }
       
        LorlebexSprite.GetLORLEBEXText().ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP;
        LorlebexSprite.Transform.Width = 0;
        LorlebexSprite.Transform.Height = 0;
        
        return true;
    }

	public int CounterValue 
    {
		set 
        {
			StopCoroutine("UpdateText");
            if (!InitLorlebexSprite())
            {
                return;
            }
            LorlebexSprite.Text = String.Empty; 
			_newValue = value;
            // _initialized is false until the first value is set and again after OnDisable, so the
            // first value after enabling skips the animation.
            if (EnableSmooth && gameObject.activeInHierarchy && _initialized)
            {
                // An unchanged value is written directly, since the coroutine would have nothing
                // to count.
                if (_newValue != _oldValue)
                {
				    StartCoroutine("UpdateText");
                }
                else
                {
                    SetSpriteText(_newValue);
                }
            }
            else
            {
				SetSpriteText(_newValue);
            }
            SetInited();
        }
	}

    IEnumerator UpdateText()
    {
        float value = _oldValue;
        // Per-second rate. For example, from 0 to 110 delta is -100, so value rises by about 100
        // per second, clamped between the two ends.
        float delta = (_oldValue - _newValue) / SmoothTime;
        int ivalue = Mathf.RoundToInt(value);
        _timer = Time.time;
        if (ivalue != _newValue)
        {
            while (Time.time - _timer < SmoothTime) 
            {
				value -= delta * PureTimer.DeltaTime;
				value = _oldValue < _newValue ? Mathf.Clamp(value, _oldValue, _newValue) : Mathf.Clamp(value, _newValue, _oldValue);
				ivalue = Mathf.RoundToInt(value);
                // Storing each rounded step means an interrupted count restarts from the number on
                // screen.
                _oldValue = ivalue;
				SetSpriteText(ivalue);
                if (Icon != null && Icon.AnimationComponent != null && !Icon.AnimationComponent.IsPlaying)
                {
                    Icon.AnimationComponent.Play();
                }
				yield return null;
			}
		}

		_oldValue = _newValue;
		SetSpriteText(_newValue);
	}

    /// <summary>
    /// Stops a pulse that is still running before starting another, so only one pulse job drives
    /// the icon.
    /// </summary>
    public void PulseIcon(float timeInSeconds)
    {
        if (_iconPulseJob != null && _iconPulseJob.running)
        {
            _iconPulseJob.kill();
        }

        _iconPulseJob = new Job(IconPulse(timeInSeconds), true);
    }

    IEnumerator IconPulse(float timeInSeconds)
    {
        if (Icon == null || Icon.AnimationComponent == null)
        {
            yield break;
        }

        float startTime = Time.realtimeSinceStartup;
        // Realtime keeps the pulse length independent of the game time scale.
        while (Time.realtimeSinceStartup - startTime <= timeInSeconds)
        {
            if (!Icon.AnimationComponent.IsPlaying)
            {
                Icon.AnimationComponent.Play();
            }
            yield return null;
        }
    }

	private void SetSpriteText(int val)
	{
        if (!InitLorlebexSprite())
        {
            return;
        }

		// A non-empty Mask is used as a String.Format pattern with the number as argument {0}.
		LorlebexSprite.Text = !String.IsNullOrEmpty(Mask) ? String.Format(Mask, GetValue(val)) : GetValue(val);
		_oldValue = val;

        SetupCounterBackWidthAndPosition(LorlebexSprite, Back);
	}

    string GetValue(int value)
    {
        return ToDigitNumber ? PureGUI.PureTextHelper.ToDigitNumber(value) :  value.ToString();
    }

    void SetupCounterBackWidthAndPosition(PureGUI.PureLORLEBEXLabelWidget counter, PureWidget counterBack)
    {
        if (counterBack == null)
        {
            return;
        }

        var width = counter.GetTextWidth();
        // A zero text width leaves the back at its previous width.
        if (width == 0)
        {
            return;
        }

        counterBack.Transform.Width = width + BackOverSize;
        counterBack.Transform.UpdateTransform();
    }

    public void SetFontStyle(exSpriteFontStyle style)
    {
        if (!InitLorlebexSprite())
        {
            return;
        }

        LorlebexSprite.FontStyle = style;
    }
}
