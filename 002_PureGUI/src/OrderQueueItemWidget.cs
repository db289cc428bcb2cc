/*
 * Entry in an order queue with an icon, a counter, a remove button and a progress bar that empties
 * as the order completes. Setting Reinforce switches the entry to its locked look and keeps the
 * progress bar off.
 */
using System;
using PureGUI;
using UnityEngine;

[Serializable]
[AddComponentMenu("PureGUI/Widgets/OrderQueueItem")]
public class OrderQueueItemWidget : PureWidget
{
    public int ClassId;

    public PureSprite Icon;

    public PureLORLEBEXLabelWidget Counter;

    public PureWidget ProgressWidget;
    public PureLORLEBEXLabelWidget TimeLeft;
    public PureAutoButton RemoveButton;
    public PureSprite ProgressScale;
    public PureSprite ProgressBorder;
    public PureSprite Background;
    public PureSprite LockedLayer;

    private bool _reinforce;
    private bool _progressIsActive;

    /// <summary>
    /// Full bar width, read in Awake from the authored sprite.
    /// </summary>
    private float _progressBarMaxWidth;

    public bool Reinforce {
        get {
            return _reinforce;
        }

        set {
            _reinforce = value;
            Background.Active = !_reinforce;
            LockedLayer.Active = _reinforce;
            RemoveButton.Active = !_reinforce;
            if (_reinforce)
                ProgressWidget.Active = false;
        }
    }

    public bool ProgressIsActive {
        get {
            return _progressIsActive;
        }

        set {
            // Reinforce takes priority: progress stays off while it is set, even when true is
            // assigned.
            _progressIsActive = !Reinforce && value;
            ProgressWidget.Active = _progressIsActive;
        }
    }

    public static string WidgetName = string.Empty;

    #region MonoBehaviour

    protected override void Awake ()
    {
        _progressBarMaxWidth = ProgressScale.Transform.Width;
    }

    #endregion

    #region Public logic

    public void UpdateProgressBar (float percent)
    {
        // The bar shrinks as progress grows: 0.25 leaves 75% of the full width; values outside 0–1
        // are clamped to an empty or full bar.
        float val = 1 - percent;
        val = Mathf.Clamp01(val);
        ProgressScale.Transform.Width = val * _progressBarMaxWidth;
        ProgressScale.Transform.UpdateTransform();
    }

    #endregion
}
