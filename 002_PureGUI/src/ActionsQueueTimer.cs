/*
 * Runs a single countdown measured in real time and, when it expires, invokes TimerCallback with
 * true. ResetTimer starts or replaces the countdown, KillTimer stops it, and TimerRoutine polls
 * the clock each step until the deadline passes.
 */
using System.Collections;

public class ActionsQueueTimer : MonoSingleton<ActionsQueueTimer>
{
    public CallbackB TimerCallback;

    private Job _timeJob;
    private int _waitTime;
    private float _lastTimer;

    private void OnTimer()
    {
        if (TimerCallback != null)
        {
            TimerCallback(true);
        }
    }

    public void KillTimer()
    {
        if (_timeJob != null)
        {
            _timeJob.kill();
        }
    }

    public bool TimerIsActive()
    {
        return _timeJob != null && _timeJob.running;
    }

    /// <summary>
    /// Only ever pulls a running deadline earlier. With 3 seconds left, ResetTimer(5) returns and
    /// the timer still fires in 3 seconds, while ResetTimer(2) restarts it to fire in 2 seconds.
    /// </summary>
    public void ResetTimer(int seconds)
    {
        if (_timeJob != null && _timeJob.running)
        {
            float remaining = _waitTime + _lastTimer - UnityEngine.Time.realtimeSinceStartup;

            if (remaining < seconds)
            {
                return;
            }
        }

        KillTimer();
        _waitTime = seconds;
        Job.debugCheckRunning(_timeJob, "timer");
        _lastTimer = UnityEngine.Time.realtimeSinceStartup;
        _timeJob = new Job(TimerRoutine());
    }

    private IEnumerator TimerRoutine()
    {
        while (UnityEngine.Time.realtimeSinceStartup < _waitTime + _lastTimer)
        {
            yield return null;
        }

        OnTimer();
    }
}
