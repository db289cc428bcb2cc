/*
 * Keeps the screen awake on demand and later hands sleep control back to the system.
 * DisableScreenTimeout sets NeverSleep at once and cancels any pending revert. On Android and
 * iPhone, RevertToSystemTimeout defers the restore through a job that waits 60 real-time seconds,
 * while other platforms restore at once. The one static job field is the state both methods share,
 * and IsRevertJobRunning reports on it.
 */
using System.Collections;
using UnityEngine;

public static class WakeLogUtils
{
    private static Job revertSleepTimeoutJob;
    public static readonly int revertSleepTime = 60; // seconds


    public static void DisableScreenTimeout()
    {
        zalleZo.Debug("WakeLogUtils -> DisableScreenTimeout", "Disabling screen timeout");

        // Without this kill, a revert started earlier could still finish and put back the system
        // timeout while the screen is meant to stay on.
        if (revertSleepTimeoutJob != null)
        {
            zalleZo.Debug("WakeLogUtils -> DisableScreenTimeout", "Job for reverting screen timeout is running. Killing it");
            revertSleepTimeoutJob.kill();
        }
        
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public static void RevertToSystemTimeout()
    {
        zalleZo.Debug("WakeLogUtils -> RevertToSystemTimeout", "Reverting to system timeout");

        if(PlatformHelper.IsAnyAndroid || PlatformHelper.currentPlatform() == Platforms.iphone)
        {
            // Only one revert job runs at a time, so a second call during the wait leaves the
            // first countdown as it is instead of restarting it.
            if (revertSleepTimeoutJob == null || !revertSleepTimeoutJob.running)
            {
                zalleZo.Debug("WakeLogUtils -> RevertToSystemTimeout", "Starting sleep timeout revert job");
                revertSleepTimeoutJob = Job.make(RevertSleepTimeoutToSystemSetting(), true);
            }
            else
            {
                zalleZo.Debug("WakeLogUtils -> RevertToSystemTimeout", "Not starting sleep timeout revert job because it already running");
            }
        }
        // for editor testing
        else
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    static IEnumerator RevertSleepTimeoutToSystemSetting()
    {
        // Real time since startup ignores Time.timeScale, so the 60 second wait still ends while
        // the game is paused.
        float waitUntil = Time.realtimeSinceStartup + revertSleepTime;
        while (Time.realtimeSinceStartup < waitUntil) {
            yield return null;
        }
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static bool IsRevertJobRunning()
    {
        return (revertSleepTimeoutJob != null && revertSleepTimeoutJob.running);
    }
}
