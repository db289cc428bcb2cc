/*
 * Moves the GameCamera toward a Transform or a fixed point. A Watch coroutine run as a Job eases
 * the camera's ground position toward the target each frame and applies it through the drag
 * control's limit-clamped setter. SetTarget first stops any previous watch, then stores speed,
 * persistence and target, and StartWatch starts one job. A non-persistent watch subscribes to the
 * any-touch callback, so a touch stops it; a persistent one just pauses while touches are held.
 */
using UnityEngine;
using System.Collections;

public class TargetWatcher : MonoSingleton<TargetWatcher> {
    private Transform _cameraTransform;

    Job _watchJob;

    public bool _persistent = false;
    bool _targetIsTransform = false;
    Vector3 _targetPosition = Vector3.zero;

    public const float DEFAULT_SPEED = 0.75f;
    private float _speed = DEFAULT_SPEED;
	
	void Awake () 
    {
        if(GameCamera.isInstantinated)
        {
            _cameraTransform = GameCamera.get.transform;
        }
	}
	
    void AnyTouchHandler()
    {
        Stop();
    }


    public void ResetTarget()
    {
        SetTarget(null);
    }

    /// <summary>
    /// A null target is stored but never starts a watch; ResetTarget relies on this to stop
    /// watching.
    /// </summary>
    public void SetTarget(Transform target, bool shouldStart = true, bool persistent = false, float speed = DEFAULT_SPEED)
    {
        Stop();

        _persistent = persistent;
        _speed = speed;
        Target = target;
        _targetIsTransform = true;

        if(null == Target)
        {
            return;
        }

        if(shouldStart)
        {
            StartWatch();

        }
    }

    /// <summary>
    /// The position is read once, when Watch starts, so changing it requires calling SetTarget
    /// again.
    /// </summary>
    public void SetTarget(Vector3 position, bool shouldStart = true, bool persistent = false, float speed  = DEFAULT_SPEED)
    {
        Stop();

        _persistent = persistent;
        _speed = speed;

        _targetPosition = position;
        _targetIsTransform = false;

        if(shouldStart)
        {
            StartWatch();
        }
    }

    private void StartWatch()
    {
        // The null check keeps to one job and one touch subscription at a time.
        if(null == _watchJob)
        {
            if(!_persistent)
            {
                GameCamera.get.dragControl.OnAnyTouchCallback += AnyTouchHandler;
            }
            _cameraTransform = GameCamera.get.transform;
            _watchJob = new Job(Watch());
        }
    }

    public void Stop()
    {
        // Unsubscribes, kills the job and clears persistence only while the job is running.
        if(JobHelper.is_running(_watchJob))
        {
            if(GameCamera.isInstantinated)
            {
                GameCamera.get.dragControl.OnAnyTouchCallback -= AnyTouchHandler;
            }
            _watchJob.kill();
            _watchJob = null;
            _persistent = false;
        }
    }

    private Transform _target;
    public Transform Target
    {
        get 
        {
            return _target;
        }

        private set
        {
            _target = value;
        }
    }

    IEnumerator Watch()
    {
        Vector3 target = _targetPosition;
        while(Application.isPlaying)
        {
            if(_targetIsTransform && Target != null)
            {
                target = Target.position;
            }

            if( _persistent && TouchControl.get.touchCount > 0)
            {
                yield return null;
                continue;
            }

            // Eases by speed * deltaTime. At 0.75 and 60 fps, t is 0.0125, so each frame closes
            // 1.25% of the remaining gap and the target is approached but never exactly reached.
            Vector3 pos = Vector3.Lerp(_cameraTransform.position,
                                       target,
                                       _speed * Time.deltaTime);

            // Height is flattened to 0, so the drag control always receives a point on the ground
            // plane.
            pos.y = 0;
            GameCamera.get.dragControl.SetPositionWithinLimit(pos);


            yield return null;
        }

        // Reached only when the application stops playing.
        Stop();
    }
}
