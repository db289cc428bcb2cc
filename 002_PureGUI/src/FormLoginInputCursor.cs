/*
 * Drives a blinking text cursor for a label. StartCursor sizes the sprite, places it at the
 * label's caret and starts a Job that runs the CursorControl coroutine, which flips Active every
 * half second of real time. StopCursor and an application pause end the blinking and hide the
 * sprite. CursorControlJobComplete resets the shared state (job reference, _stopCursor and state)
 * when the job reports completion. ControlCursorPosition can also be called on its own while
 * typing, so the cursor follows the caret.
 */
using System;
using System.Collections;
using UnityEngine;
using PureGUI;

[Serializable]
public class FormLoginInputCursor : PureSprite
{
    /// <summary>
    /// Label whose caret the cursor follows; while it is null, starting, positioning and the blink
    /// loop all do nothing.
    /// </summary>
    public PureLORLEBEXLabelWidget SpriteToControl;
    public int OffsetFromRightSymbol = 2;
    public float CursorWidth = 3;
    /// <summary>
    /// When set, StopCursor ignores calls unless force is passed.
    /// </summary>
    public bool AlwaysWorking;

    [HideInInspector]
    public State state = State.dontwork; 

    private Job _cursorControlJob;
    private bool _stopCursor;
    /// <summary>
    /// Blink half-period, measured against realtimeSinceStartup, which Time.timeScale does not
    /// affect.
    /// </summary>
    private float _activeChangeIntervalInSeconds = 0.5f;
    private float _lastActiveChangeTime;


    public FormLoginInputCursor()
    {
        
    }

    /// <summary>
    /// Starts hidden and idle whatever the serialized values are.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.state = State.dontwork;
        this.Active = false;
    }

    private void OnApplicationPause(bool pause)
    {
        // On pause the job is killed and released right here rather than through its completion
        // handler, and the cursor is left hidden and idle.
        if(pause)
        {
            if(_cursorControlJob != null)
            {
                _cursorControlJob.kill();
                ReleaseCursorControlJob();
            }

            this.state = State.dontwork;
            this._stopCursor = false;
            this.Active = false;
        }   
    }
    
    private void CreateCursorControlJob()
    {
        // The old job is unhooked before it is killed, so CursorControlJobComplete does not run
        // for it and cannot clear the new job or hide the cursor.
        if(_cursorControlJob != null)
        {
            _cursorControlJob.jobComplete -= CursorControlJobComplete;

            _cursorControlJob.kill();
            _cursorControlJob = null;
        }

        _stopCursor = false;
        _cursorControlJob = new Job(CursorControl(), true);
        _cursorControlJob.jobComplete += CursorControlJobComplete;
    }

    private void ReleaseCursorControlJob()
    {
        _cursorControlJob.jobComplete -= CursorControlJobComplete;
        _cursorControlJob = null;
    }

    /// <summary>
    /// Runs when the job reports completion and returns everything to the hidden, idle state.
    /// </summary>
    private void CursorControlJobComplete(bool complete)
    {
        this.ReleaseCursorControlJob();
        this.Active = false;
        _stopCursor = false;
        this.state = State.dontwork;
    }

    private IEnumerator CursorControl()
    {
        // Leaves before marking the state as work if a stop was requested or there is no label.
        if (_stopCursor || SpriteToControl == null)
        {
            yield break;
        }

        _stopCursor = false;
        this.state = State.work;

        _lastActiveChangeTime = Time.realtimeSinceStartup;

        while (true)
        {
            if (_stopCursor || SpriteToControl == null)
            {
                yield break;
            }
            // Trace: with the last change at 10.0 s, frames at 10.2 s and 10.4 s change nothing;
            // the frame at 10.5 s toggles Active and restarts the interval from 10.5 s.
            if(Time.realtimeSinceStartup - _lastActiveChangeTime >= _activeChangeIntervalInSeconds)
            {
                this.Active = !this.Active;
                _lastActiveChangeTime = Time.realtimeSinceStartup;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Does nothing until the GUIBehaviour singleton exists and is initialized and a label is set.
    /// If a job is already running, it only repositions the cursor; with setCursorVisibleNow it
    /// also shows the cursor and restarts the interval, so the cursor stays visible for a full half
    /// period. Otherwise it shows the cursor and creates a fresh job.
    /// </summary>
    public void StartCursor(bool setCursorVisibleNow = false)
    {
        if (!MonoSingleton<GUIBehaviour>.isInstantinated)
            return;

        if (!MonoSingleton<GUIBehaviour>.get.Initialized)
            return;
        
        if (SpriteToControl == null)
            return;

        ControlCursorPosition();


        if (_cursorControlJob != null && _cursorControlJob.running)
        {
            if (setCursorVisibleNow)
            {
                this.Active = true;
                _lastActiveChangeTime = Time.realtimeSinceStartup;
            }
            return;
        }

        this.Active = true;
        _lastActiveChangeTime = Time.realtimeSinceStartup;

        this.CreateCursorControlJob();
    }

    public void StopCursor(bool force = false)
    {
        if ( AlwaysWorking && !force)
        {
            return;        
        }

        // _stopCursor makes the coroutine leave at its next check; the sprite itself is hidden at
        // once.
        _stopCursor = true;
        this.Active = false;
        if (_cursorControlJob != null)
        {
            _cursorControlJob.kill();
        }
    }

    /// <summary>
    /// Sizes the sprite to CursorWidth by the text's cursor height and places it at the caret,
    /// calling UpdateTransform only when size or position changed. With the flag set and the state
    /// at work, a change also shows the cursor and restarts the blink interval, so the cursor stays
    /// visible while the caret moves.
    /// </summary>
    public void ControlCursorPosition( bool setActiveTrueIfPositionChangedAndWorkingState = false)
    {
        if (SpriteToControl == null)
            return;

        bool positionChanged = false;

        float newHeight = this.SpriteToControl.GetLORLEBEXText().GetCursorDimension().y;

        positionChanged = this.Transform.Height != newHeight || this.Transform.Width != CursorWidth;

        this.Transform.Height = newHeight;
        this.Transform.Width = CursorWidth;

        Vector2 cursorPosition = this.SpriteToControl.GetLORLEBEXText().GetCursorPosition();
        // Y is negated, then the point is shifted by half the label's dimension. Example:
        // dimension (200, 40) and caret (50, 10) give (-50, -30); with OffsetFromRightSymbol 2 the
        // cursor lands at X -48, Y -30.
        cursorPosition.y *= -1f;
        Vector2 parentsLocalPos = -this.SpriteToControl.Transform.Dimension * 0.5f + cursorPosition;

        float positionX = parentsLocalPos.x + OffsetFromRightSymbol;
        float positionY = parentsLocalPos.y;

        // A size change has already decided the result; otherwise the position is compared.
        if (!positionChanged)
        {
            positionChanged = this.Transform.X != positionX || this.Transform.Y != positionY;
        }

        this.Transform.X = positionX;
        this.Transform.Y = positionY;

        if (positionChanged)
        {
            if(setActiveTrueIfPositionChangedAndWorkingState && state == State.work)
            {
                this.Active = true;
                _lastActiveChangeTime = Time.realtimeSinceStartup;
            }

            this.Transform.UpdateTransform();
        }
    }
}
