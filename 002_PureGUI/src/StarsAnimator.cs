/*
 * Reveals rating stars one at a time, zooming and fading each along its curves, then waiting Delay
 * milliseconds. ReInit hides all stars and clears the completion callback. Its first call records
 * each star's color and size, and later calls restore them, so sizes do not compound across runs.
 * UpdateStars starts a job for the first new star and attaches the others as child jobs. When the
 * job completes, OnAnimationCompleted gets AnimationCompletedParam.
 */
using System;
using UnityEngine;
using PureGUI;
using System.Collections;
using System.Collections.Generic;

public class StarsAnimator : MonoBehaviour 
{
    public PureSprite[] Stars;
    public AnimationCurve ZoomCurve;
    public AnimationCurve AlphaCurve;
    public int Delay;
    private bool _inited;
    private Color[] _inititalColor;
    private float[] _inititalWidth;
    private float[] _inititalHeight;
    private int _lastStars;
    private Job _starsAnimateJob = null;
    public Action<int> OnAnimationCompleted = null;
    public int AnimationCompletedParam;

    public void ReInit()
    {
        // The callback is cleared here, so it must be assigned after ReInit.
        OnAnimationCompleted = null;
        _lastStars = 0;
        if (!_inited)
        {
            _inititalColor = new Color[Stars.Length];
            _inititalWidth = new float[Stars.Length];
            _inititalHeight = new float[Stars.Length];
        }
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].Active = false;
            if (_inited)
            {
                Stars[i].Color = _inititalColor[i];
                Stars[i].Transform.Width = _inititalWidth[i];
                Stars[i].Transform.Height = _inititalHeight[i];
                Stars[i].Transform.UpdateTransform();
            }
            else
            {
                _inititalColor[i] = Stars[i].Color;
                _inititalWidth[i] = Stars[i].Transform.Width;
                _inititalHeight[i] = Stars[i].Transform.Height;
            }
        }
        _inited = true;
    }

    void OnDisable()
    {
        if (_starsAnimateJob != null)
        {
            _starsAnimateJob.kill();
            // Unsubscribing after the kill means a disabled animator never reports completion.
            _starsAnimateJob.jobComplete -= AnimationCompleted;
        }
        _starsAnimateJob = null;
    }

    public void SetLastStars(int count)
    {
        _lastStars = count;
    }
    
    /// <summary>
    /// Detaches itself before invoking the callback, so the handler runs once per job.
    /// </summary>
    private void AnimationCompleted (bool obj)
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

    public void UpdateStars(int count)
    {
        // Only a higher count does anything. For example, _lastStars 1 and count 3 animate
        // Stars[1] and Stars[2]; a lower count is ignored.
        if (_lastStars < count)
        {
            for (int i = _lastStars; i < count; i++)
            {
                // A new job is needed when none exists or the last one has finished. Otherwise the
                // star joins the running job.
                if (_starsAnimateJob == null || !_starsAnimateJob.running)
                {
                    _starsAnimateJob = new Job(AnimateStar(Stars[i]));
                    _starsAnimateJob.jobComplete += AnimationCompleted;

                }
                else
                {
                    _starsAnimateJob.createAndAddChildJob(AnimateStar(Stars[i]));
                }
            }
            _lastStars = count;
        }
    }

    IEnumerator AnimateStar(PureSprite star) 
    {
        star.Active = true;
        MapView.PlaySound2D("gui.star");
        float time = 0;
        float length = ZoomCurve[ZoomCurve.length - 1].time;
        // Scales from the star's current size, which ReInit restores between runs.
        float sx = star.Transform.Width;
        float sy = star.Transform.Height;
        while (Mathf.Abs(time - length) > float.Epsilon) 
        {
            // Clamping to length makes time land exactly on the last key, so the loop always
            // exits.
            time = Mathf.Clamp(time + PureTimer.DeltaTime, 0, length);
            float zoom = ZoomCurve.Evaluate(time);
            star.Transform.Width = sx * zoom;
            star.Transform.Height = sy * zoom;
            star.Transform.UpdateTransform();
            
            float alpha = AlphaCurve.Evaluate(time);
            // Color is forced to white with the curve alpha; ReInit puts the recorded color back.
            star.Color = new Color(1, 1, 1, alpha);
           
            yield return null;
        }

        float startedAt = Time.realtimeSinceStartup;

        // Delay is in milliseconds, so 250 waits 0.25 real seconds after each star.
        float delaySeconds = Delay / 1000.0f;
        while (Time.realtimeSinceStartup - startedAt < delaySeconds)
        {
            yield return null;
        }

    }
}
