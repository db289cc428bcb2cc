/*
 * Refreshes registered FxText sprites and PureGUI label widgets about once per second. A lazily
 * created shared instance holds two lists. Registering an item adds it once and starts a Job
 * running TimerRoutine, unless one is already running. The routine polls every frame and refreshes
 * all items once more than REFRESH_TIME seconds of real time have passed. It ends by itself when
 * both lists are empty, and the next registration then starts a new job.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SpriteTimerManager
{
    public const  float REFRESH_TIME = 1.0f;

    private static SpriteTimerManager _instance;
    private Job _timerJob;
    private List<FxText> _fxTextsToRefresh = new List<FxText>();
    private List<PureGUI.PureLORLEBEXLabelWidget> _labelsToRefresh = new List<PureGUI.PureLORLEBEXLabelWidget>();

    public SpriteTimerManager() {}

    public static SpriteTimerManager get
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SpriteTimerManager();
            }
            return _instance;
        }
    }

    public void RegisterSprite(FxText sprite)
    {
        // Duplicate registrations are ignored, so each item is refreshed once per tick.
        if (_fxTextsToRefresh.Contains(sprite))
        {
            return;
        }

        _fxTextsToRefresh.Add(sprite);

        BeginTimer();
    }

    public void UnregisterSprite(FxText sprite)
    {
        // Unregistering does not stop the timer; the routine ends on its own once both lists are
        // empty.
        _fxTextsToRefresh.Remove(sprite);
    }

    public void RegisterSprite(PureGUI.PureLORLEBEXLabelWidget label)
    {
        if (_labelsToRefresh.Contains(label))
        {
            return;
        }

        _labelsToRefresh.Add(label);

        BeginTimer();
    }

    public void UnregisterSprite(PureGUI.PureLORLEBEXLabelWidget label)
    {
        _labelsToRefresh.Remove(label);
    }

    public void BeginTimer()
    {
        // Only a job that reports running blocks a new one; otherwise a fresh job replaces the old
        // reference.
        if (_timerJob != null && _timerJob.running)
        {
            return;
        }
        _timerJob = new Job(TimerRoutine());
    }

    private IEnumerator TimerRoutine()
    {
        // With startedAt at 0, the first check measures the whole time since startup. Items
        // therefore refresh on the first frame unless the app has run for under a second.
        var startedAt = 0f;
        while (_fxTextsToRefresh.Count > 0 || _labelsToRefresh.Count > 0)
        {
            // Uses real time, which ignores the game time scale, so refreshes continue when time
            // is slowed or paused.
            if (Time.realtimeSinceStartup - startedAt > REFRESH_TIME)
            {
                RefreshFxTexts();
                startedAt = Time.realtimeSinceStartup;
            }
            yield return null;
        }
    }

    private void RefreshFxTexts()
    {
        for (var i = 0; i < _fxTextsToRefresh.Count; i++)
        {
            _fxTextsToRefresh[i].UpdateText();
        }
        // A PureGUI label formats its time tags again from its original text.
        for (var i = 0; i < _labelsToRefresh.Count; i++)
        {
            _labelsToRefresh[i].RefreshTextWithColor();
        }
    }

    public void StopTimer()
    {
        if (_timerJob == null)
        {
            return;
        }
        // Kills the job but keeps both lists, so a later registration restarts refreshing for all
        // items still listed.
        _timerJob.kill();
    }
}
