using UnityEngine;

/// <summary>
/// Standalone class for monitoring current performance in relation to FPS.
/// </summary>
public class PerformanceMonitor : MonoSingleton<PerformanceMonitor>
{
    // The CurrentStatus levels; GOOD is the highest.
    public static class Status
    {
        public const int HIGH = 0;
        public const int MEDIUM = 1;
        public const int LOW = 2;
        public const int GOOD = HIGH;
    }

    // it's quite unreal than any device can operate such heavy load with only 60 fps,
    // so this will mark high performance
    private const int HIGH_PERFORMANCE_ANIMATIONS = 0x7FFFFFFF;

    // Based on real data from devices with medium performance: Samsung S, Sony X
    // 5 animations copes with these devices
    private const int MEDIUM_PERFORMANCE_ANIMATIONS = 5;

    // this value is based on typical data from devices with low performance: P, Y
    // twice of minumum animations, which copes with these devices
    private const int LOW_PERFORMANCE_ANIMATIONS = 2;

    /// <summary>
    /// Indexed by PerformanceStatus value, so the array order must stay High, Medium, Low; a status
    /// outside 0..2 would throw here.
    /// </summary>
    private readonly int[] BOTS_LIMIT = {
                                  10, // high performance
                                  2, // medium
                                  1 // low
                              };

    // number of animations that can be played simultaneously with three performance levels
    private readonly int[] ANIMATIONS_ALLOWED = {
                                         HIGH_PERFORMANCE_ANIMATIONS, // high performance, see comment for constant definition
                                         MEDIUM_PERFORMANCE_ANIMATIONS, // medium
                                         LOW_PERFORMANCE_ANIMATIONS // low
                                     };

    // Below this amount of FPS the status level goes up (towards low performance).
    private const int FPS_TO_INCREASE_STATUS_LEVEL = 18;

    // Above this amount of FPS the status level goes down (towards high performance).
    private const int FPS_TO_DECREASE_STATUS_LEVEL = 29;

    // Below this amount of FPS render to texture should be disabled
    private const float FPS_TO_STOP_RTT_IN_SHOP = 19f;

    private const bool SHOW_MESSAGE = true;

    // how many times we should detect low fps until actually decrease status
    private const int PERF_DECREASE_COUNTER = 10;

    // time in ms since ActiveScene of mapview loads to start tracking build performnce for animations
    private const int MIN_TIME_SCENE_ACTIVE_TO_START_UPDATING_PERFORMANCE = 10000;

    private const string LOAD_LAST_PERFORMANCE_KEY = "last_performance_status";

    /// <summary>
    /// Starts at 0, which is PerformanceStatus.High, until LoadLastPerformanceStatus restores a
    /// saved value.
    /// </summary>
    private int _currentStatus;

    /// <summary>
    /// Whether <see cref="UpdateStatus"/> may change the status automatically.
    /// </summary>
    public bool ChangeStatusInUpdateStatus;

    public PerformanceMonitor()
    {
        ChangeStatusInUpdateStatus = true;
    }

    /// <summary>
    /// Gets max quantity of bots in session for current performance.
    /// </summary>
    /// <value>The max bots.</value>
    public int MaxBots
    {
        get { return BOTS_LIMIT[CurrentStatus]; }
    }

    /// <summary>
    /// Gets the animations allowed for current performance status.
    /// </summary>
    /// <value>The animations allowed for current performance.</value>
    public int AnimationsAllowedForCurrentPerformance
    {
        get { return ANIMATIONS_ALLOWED[CurrentStatus]; }
    }

    /// <summary>
    /// Gets or sets the current status.
    /// </summary>
    /// <value>The current status.</value>
    public int CurrentStatus
    {
        get { return _currentStatus; }
        set
        {
            // StatusChanged fires only on a real change, so assigning the same level twice
            // notifies nobody.
            if (_currentStatus != value)
            {
                _currentStatus = value;
                OnStatusChanged();
            }
        }
    }

    public Callback StatusChanged;

    private int _highPerfCounter;

    /// <summary>
    /// Calls when <see cref="CurrentStatus"/> changed. CurrentStatus is final the moment this method is called.
    /// You may used it's value as an up-to-date value.
    /// </summary>
    private void OnStatusChanged()
    {
        if (StatusChanged != null)
        {
            StatusChanged();
        }
    }

    /// <summary>
    /// Updates the status of the performance.
    /// </summary>
    /// <param name="averageFps">Average FPS.</param>
    public void UpdateStatus(float averageFps)
    {
        if (!ChangeStatusInUpdateStatus)
        {
            return;
        }

        // do nothing while not all is loaded
        if (!App.isInstantinated || App.get.IsSyncInProgress)
        {
            return;
        }

        // City view wins when both exist; the battle view is used only when there is no city view.
        MapView activeScene = (MapView)App.get.CityMapView ?? App.get.BattleMapView;

        // Waits 10000 ms of server time after the scene loads, so load hitches do not push the
        // level towards Low.
        if (activeScene == null || !activeScene.Initialized || !SyncQueue.isInstantinated || SyncQueue.get.serverTime - activeScene.SceneLoadedTime < MIN_TIME_SCENE_ACTIVE_TO_START_UPDATING_PERFORMANCE)
        {
            return;
        }

        // Low-memory devices are pinned to Low and never climb back, whatever the FPS.
        if (DeviceFeatures.IsLowMemoryDevice)
        {
            if (CurrentStatus < PerformanceStatus.Low)
            {
                CurrentStatus = PerformanceStatus.Low;
                _highPerfCounter = 0;
            }
            return;
        }

        // check need to decrease performance status
        if (averageFps > FPS_TO_DECREASE_STATUS_LEVEL && CurrentStatus > PerformanceStatus.High)
        {
            _highPerfCounter++;

            if (_highPerfCounter > PERF_DECREASE_COUNTER)
            {
                --CurrentStatus;
                zalleZo.Debug(this, string.Format("Performance status decreased to {0}", CurrentStatus));
                _highPerfCounter = 0;
            }
        }

        // check need to increase performance status
        else if (averageFps < FPS_TO_INCREASE_STATUS_LEVEL && CurrentStatus < PerformanceStatus.Low)
        {
            CurrentStatus++;
            zalleZo.Debug(this, string.Format("Performance status increased to {0}", CurrentStatus));
            _highPerfCounter = 0;
        }
        else
        {
            // Any reading between 18 and 29 FPS, or one already at a limit, restarts the run of
            // good readings.
            _highPerfCounter = 0;
        }
    }

    /// <summary>
    /// Inits performance status
    /// </summary>
    public void LoadLastPerformanceStatus()
    {
        if (PlayerPrefsManager.HasKey(LOAD_LAST_PERFORMANCE_KEY))
        {
            // Writes the field directly, so StatusChanged is not raised for a restored value and
            // no range check is made.
            _currentStatus = PlayerPrefsManager.GetInt(LOAD_LAST_PERFORMANCE_KEY);
        }
    }

    /// <summary>
    /// Save performance status for next game uses
    /// </summary>
    public void SaveLastPerformanceStatus()
    {
        PlayerPrefsManager.SetInt(LOAD_LAST_PERFORMANCE_KEY, CurrentStatus);
    }

    /// <summary>
    /// Check when application closed saving last performance status 
    /// </summary>
    private void OnApplicationQuit()
    {
        SaveLastPerformanceStatus();
    }

    private void OnApplicationPause(bool pause)
    {
        zalleZo.Debug(this, string.Format("OnApplicationPause: {0}", pause));
        // Saves on pause as well as on quit, since a mobile app may be killed while paused without
        // OnApplicationQuit.
        if (pause)
        {
            SaveLastPerformanceStatus();
        }
    }

    public static bool DisableRTT()
    {
        // A reading of 0 is taken as no measurement yet, so render to texture stays on until the
        // counter reports.
        return FpsCounter.FPS() < FPS_TO_STOP_RTT_IN_SHOP && FpsCounter.FPS() > 0f;
    }
}
