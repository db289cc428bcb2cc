using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The uGUI counterpart of SmoothTextCounter: shows an integer on an FxText, counting from the
/// number shown to a new one over SmoothTime seconds.
/// </summary>
public class UISmoothTextCounter : MonoBehaviour
{
    int _newValue;
    int _oldValue;
    bool _initialized;
    Coroutine _countRoutine;
    private const float SmoothTime = 1.1f;

    public FxText Counter;
    // Shows the loot part of a CostValue (its owner sets it).
    public UISmoothTextCounter PlusCounter;

    public bool ToDigitNumber = true;
    public bool EnableSmooth = true;
    public string Mask = string.Empty;

    void OnDisable()
    {
        ResetInited();
    }

    public void ResetInited()
    {
        _initialized = false;
    }

    /// <summary>
    /// A new value counts from the number shown; it is set at once when smoothing is off, the
    /// counter is hidden or it has shown nothing since it was last reset.
    /// </summary>
    public int CounterValue
    {
        set
        {
            StopCount();
            _newValue = value;
            if (EnableSmooth && gameObject.activeInHierarchy && _initialized && _newValue != _oldValue)
            {
                _countRoutine = StartCoroutine(UpdateText());
            }
            else
            {
                SetText(_newValue);
            }
            _initialized = true;
        }
    }

    public Cost CostValue
    {
        set { CounterValue = value.Value; }
    }

    IEnumerator UpdateText()
    {
        int from = _oldValue;
        float time = 0f;
        while (time < SmoothTime)
        {
            time += Time.deltaTime;
            SetText(Mathf.RoundToInt(Mathf.Lerp(from, _newValue, time / SmoothTime)));
            yield return null;
        }
        _countRoutine = null;
        SetText(_newValue);
    }

    void StopCount()
    {
        if (_countRoutine != null)
        {
            StopCoroutine(_countRoutine);
            _countRoutine = null;
        }
    }

    /// <summary>
    /// Shows 0 at once, so the next value counts up from zero.
    /// </summary>
    public void ResetCounterValue()
    {
        StopCount();
        _newValue = 0;
        SetText(0);
    }

    /// <summary>
    /// Clears the text; the next value is shown at once.
    /// </summary>
    public void ResetCounter()
    {
        StopCount();
        _newValue = 0;
        _oldValue = 0;
        ResetInited();
        if (Counter != null)
        {
            Counter.text = string.Empty;
        }
    }

    public void SetFontStyle(FxFontStyle style)
    {
        if (Counter != null)
        {
            Counter.FxFontStyle = style;
        }
    }

    public void SetGrayScale(bool gray)
    {
        if (Counter != null)
        {
            Counter.GrayScale = gray;
        }
    }

    void SetText(int val)
    {
        _oldValue = val;
        if (Counter == null)
        {
            return;
        }
        // Mask is a format string whose {0} receives the formatted number.
        string value = ToDigitNumber ? TextHelper.ToDigitNumber(val) : val.ToString();
        Counter.text = !String.IsNullOrEmpty(Mask) ? String.Format(Mask, value) : value;
    }
}
