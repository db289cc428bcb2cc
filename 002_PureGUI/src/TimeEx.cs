/*
 * Measures frame time from the real-time clock, so Time.timeScale does not affect it. Each Update
 * stores the seconds elapsed since the previous Update or since Start.
 */
using UnityEngine;

public class TimeEx : MonoSingleton<TimeEx>
{
    private static float _lastTime = 0;
    private static float _currentDelta;
    public float deltaTime
    {
        get { return _currentDelta; }
    }

    private void Start()
    {
        _lastTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        _currentDelta = Time.realtimeSinceStartup - _lastTime;
        _lastTime = Time.realtimeSinceStartup;
    }
}
