/*
 * Measures frame rate and memory while App.IsBlurScreenOrPreloaderNotActive is true, shows them in
 * a Statistics panel, feeds a rolling average to PerformanceMonitor and periodically reports
 * memory and FPS through StatUtils. Init must run first: it creates the panel, subscribes to the
 * debug checkbox, starts three coroutines and sets _initialized, which Update checks. Update
 * averages per-frame rates over half-second windows and publishes the result in _calcFps and the
 * static _fps. FpsRoutine samples _calcFps to build the averages and display strings that Update
 * formats. MemoryRoutine refreshes current_mem_stat, which Update and StatRoutine both read.
 */
using System;
using System.Collections;
using UnityEngine;

public class FpsCounter : MonoSingleton<FpsCounter>
{
    public const float UPDATE_INTERVAL = 0.5F;
    public const Int32 AVERAGE_FPS_INTERVAL = 2;

    private const float LOG_INTERVAL_SEC = 1.0f;

    /// <summary>
    /// Seconds StatRoutine waits between reports; DeviceFeatures decides which of the two applies.
    /// </summary>
    private const float sendTimeForUnknownDevice = 30.0f;
    private const float sendTimeForKnownDevice = 120.0f;

    public Statistics statistics;

    private float accum;
    private Int32 frames;
    private float timeleft;
    private Boolean _initialized;

    public static Boolean ENABLE_LOG = false;

    private String _stime_per_frame = String.Empty;
    private String _sfps = String.Empty;
    private String _scalcfps = String.Empty;

    private float accumCalcFPS;

    private float _calcFps;
    private float _averageFpsTimer;
    private float _fpsSum;
    private float _fpsShapshotCounter;
    /// <summary>
    /// Holds Time.smoothDeltaTime, so it is seconds per frame; the public fps property returns
    /// this, not _fps.
    /// </summary>
    private static float _time_per_frame;
    private static float _fps;
    private static MemoryManagmentUtils.Stat current_mem_stat = new MemoryManagmentUtils.Stat();

    /// <summary>
    /// Starting at Single.MinValue makes the first eligible Update log at once.
    /// </summary>
    private float _lastLogTime = Single.MinValue;

    public static Boolean FPSEnabled
    {
        get
        {
            // The choice is stored in PlayerPrefs; any nonzero value means the panel is shown.
            return PlayerPrefsManager.GetInt("GI_DebugInfo_FPSInfo", 0) != 0;
        }
    }

    public static Single FPS()
    {
        return _fps;
    }

    public static MemoryManagmentUtils.Stat MemoryStat
    {
        get
        {
            return current_mem_stat;
        }
    }

    public static Boolean CameraAutoMovementFlag = false;

    /// <summary>
    /// Returns seconds per frame (smoothed delta time), not frames per second; use FPS() for the
    /// rate.
    /// </summary>
    public static Single fps
    {
        get
        {
            return _time_per_frame;
        }
    }

    private static float tot_time = 0;
    private static Int32 tot = 0;
    private static Int32 wave_counter = 0;
    private static Int32 wave_tot = 0;

    public void Init()
    {
        // Replaces the serialized reference with a live instance, which DontDestroyOnLoad keeps
        // across scene loads.
        statistics = (Statistics)MonoBehaviour.Instantiate(statistics);
        statistics.gameObject.SetActive(FPSEnabled);
        DontDestroyOnLoad(statistics);

        DebugTool.OnFpsInfoClicked += FPSCheckBoxClicked;
        StartCoroutine(MemoryRoutine());
        StartCoroutine(FpsRoutine());
        StartCoroutine(StatRoutine());

        // The first window lasts UPDATE_INTERVAL before anything is published.
        timeleft = UPDATE_INTERVAL;
        _initialized = true;
    }

    private void FPSCheckBoxClicked(object obj)
    {
        // The event payload must be a boxed Boolean, or this cast throws.
        var isActive = (Boolean)obj;
        statistics.gameObject.SetActive(isActive);
        PlayerPrefsManager.SetInt("GI_DebugInfo_FPSInfo", isActive ? 1 : 0);
    }

    void Update()
    {
        if (!_initialized)
        {
            return;
        }

        //We won't measure fps during blurred state
        if (!App.IsBlurScreenOrPreloaderNotActive)
        {
            return;
        }

        _time_per_frame = Time.smoothDeltaTime;

        // The window counts down in unscaled time, so a changed Time.timeScale does not stretch
        // it.
        timeleft -= Time.unscaledDeltaTime;
        accum += (Time.timeScale / Time.smoothDeltaTime);
        // Sums instantaneous rates; dividing by frames gives their mean, e.g. 30 frames of 1/60 s
        // sum to 1800, and 1800 / 30 = 60.
        accumCalcFPS += (1.0f / Time.unscaledDeltaTime);
        frames++;

        if (timeleft <= 0.0)
        {
            _calcFps = (accumCalcFPS / frames);

            _fps = _calcFps;
            timeleft = UPDATE_INTERVAL;
            accum = accumCalcFPS = 0.0F;
            frames = 0;
        }
        else
        {
            // Everything below runs once per window, not every frame.
            return;
        }

        // _sfps and _stime_per_frame are set by FpsRoutine, so they can lag one window behind
        // _calcFps; memory figures are bytes divided down to megabytes.
        var consoleInfo =
            String.Format("FPS: {0} / {1} | MEM (Mb): {2} / {3} (f: {4}, t: {5}) | LRW: {6}sec RS: {7}kB | LR: {8} | B: {9} | ST: {10:F2} | C: T:{11},D:{12},J:{13},C:{14},Z:{15} | LOD: {16} | TexQlty: {17} | TCP: {18} | Day {19}",
            /*0:*/_sfps, _stime_per_frame,
            /*2:*/current_mem_stat.usedSysMemory / 1024 / 1024, current_mem_stat.peakSysMemory / 1024 / 1024,
            /*4:*/current_mem_stat.freeSysMemory / 1024 / 1024, current_mem_stat.totalSysMemory / 1024 / 1024,
            /*6:*/SyncQueue.get.LastResponseWaitingTime, SyncQueue.get.LastResponseSize / 1024,
            /*8:*/(Int32)SyncQueue.get.LastResponseTime,
            /*9:*/BuildSettings.VERSION,
            /*10:*/App.LOADING_COMPLETE_TIME,
            /*11:*/Config.get.ConfigTotalDeserializationTime, Config.get.ConfigDeserializationTime, Config.get.ConfigJsonTime, Config.get.ConfigDecryptingTime, Config.get.ConfigUnzippingTime,
            /*16:*/PerformanceMonitor.get.CurrentStatus,
            /*17:*/AssetDownloaderSettings.GetQuality(),
            /*18:*/TcpTransport.isInstantinated && TcpTransport.get.is_connected,
            /*19:*/(SyncQueue.get.serverTimeSec - LibModel.get.GetFromOurWorldNoDry("user", "stats", "first_run_at")) / 180 //days
            );

        statistics.SetInfo(consoleInfo);
        statistics.SetFps(_calcFps);
        statistics.SetMEM(current_mem_stat.usedSysMemory / 1024 / 1024);

        if (ENABLE_LOG)
        {
            // Limits logging to once per second on top of the half-second window.
            if (Time.realtimeSinceStartup - _lastLogTime > LOG_INTERVAL_SEC)
            {
                _lastLogTime = Time.realtimeSinceStartup;
                zalleZo.Debug(this, consoleInfo);
            }
        }
    }

    IEnumerator FpsRoutine()
    {
        // The average timer uses scaled Time.time, while the sampling wait below uses real time.
        _averageFpsTimer = Time.time;

        while (true)
        {
            //We will not count averageFps during blurred state
            if (!App.IsBlurScreenOrPreloaderNotActive)
            {
                // Clears the partial average so blurred periods add nothing to it.
                _averageFpsTimer = Time.time;
                _fpsSum = _fpsShapshotCounter = 0;

                yield return null;
                continue;
            }

            // Waits one UPDATE_INTERVAL of real time, so each pass takes one snapshot of the
            // latest window result.
            var targetTime = Time.realtimeSinceStartup + UPDATE_INTERVAL;
            while (Time.realtimeSinceStartup < targetTime)
            {
                yield return null;
            }

            _fpsSum += _calcFps;
            _fpsShapshotCounter++;

            // With no game camera, or with its main camera disabled, the timer keeps restarting,
            // so no average is reported; the sums are not cleared here, so those snapshots still
            // count toward the next average.
            if (!GameCamera.isInstantinated || !GameCamera.get.viewControl.mainCamera.enabled)
            {
                _averageFpsTimer = Time.time;
            }

            // After more than AVERAGE_FPS_INTERVAL seconds the mean of the snapshots is reported,
            // e.g. 60, 58, 62 and 60 give 60. The counter is at least 1, since it was just
            // incremented.
            if (Time.time - _averageFpsTimer > AVERAGE_FPS_INTERVAL)
            {
                _averageFpsTimer = Time.time;
                PerformanceMonitor.get.UpdateStatus(_fpsSum / _fpsShapshotCounter);
                _fpsSum = _fpsShapshotCounter = 0;
            }

            // Cached strings for Update's console line, formatted here so Update does not format
            // them every window.
            _sfps = String.Format("{0:F2}", _fps);
            _scalcfps = String.Format("{0:F2}", _calcFps);
            _stime_per_frame = String.Format("{0:F3}", _time_per_frame);
        }
    }

    IEnumerator MemoryRoutine()
    {
        // Seconds between memory samples.
        const float update_time = 3.0f;

        float targetTime = 0f;

        while (true)
        {
            if (!App.IsBlurScreenOrPreloaderNotActive)
            {
                yield return null;
                continue;
            }

            targetTime = Time.realtimeSinceStartup + update_time;
            while (targetTime > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            // Replaces the shared stat object as a whole; readers see the new sample on their next
            // access.
            current_mem_stat = MemoryManagmentUtils.get.MemInfo();
        }
    }

    IEnumerator StatRoutine()
    {
        // Ends when play stops, unlike the other two routines.
        while (Application.isPlaying)
        {
            if (!App.IsBlurScreenOrPreloaderNotActive)
            {
                yield return null;
                continue;
            }

            // Blur is checked only before the wait, so a report can still be sent while blurred.
            var sendTime = DeviceFeatures.type != DeviceFeatures.DeviceType.known ? sendTimeForUnknownDevice : sendTimeForKnownDevice;
            yield return new WaitForSeconds(sendTime);

            StatUtils.get.sendMEM((Int32)(current_mem_stat.usedSysMemory / 1024 / 1024));
            // Scales by 1000 and truncates to keep three decimals in an integer: 59.8765 becomes
            // 59876.
            StatUtils.get.sendFPS(PerformanceMonitor.get.CurrentStatus, (Int32)Math.Truncate((Double)(_fps * 1000f)));
        }
    }

    /// <summary>
    /// Counts calls in tot and adds p to tot_time.
    /// </summary>
    internal static void Add(float p)
    {
        tot++;
        tot_time += p;
    }

    internal static void AddCounter(int counter)
    {
        wave_tot++;
        wave_counter += counter;
    }
}
