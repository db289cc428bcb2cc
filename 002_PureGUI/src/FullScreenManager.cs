/*
 * Switches the game between fullscreen at the desktop resolution and a window no smaller than
 * 960×640. After each toggle, pending sync requests are sent at once.
 */
using UnityEngine;


public class FullScreenManager : MonoSingleton<FullScreenManager> {
    /// <summary>
    /// Smallest window size allowed in windowed mode.
    /// </summary>
    private const int MIN_WIDTH = 960;
    private const int MIN_HEIGHT = 640;

    private void Start() {
    }

    private void FullscreenChanged(bool fullscreen) {
        if (fullscreen) {
            Resolution resolution = Screen.currentResolution;
            // Entering fullscreen uses the monitor's current resolution instead of the window
            // size.
            Screen.SetResolution(resolution.width, Screen.currentResolution.height, true);
        }
    }

    /// <summary>
    /// In windowed mode, grows any dimension below the minimum and leaves larger ones unchanged;
    /// for example, 800×700 becomes 960×700.
    /// </summary>
    private void DimensionChanged() {
        if (Screen.fullScreen) {
            return;
        }
        int width = Screen.width >= MIN_WIDTH ? Screen.width : MIN_WIDTH;
        int height = Screen.height >= MIN_HEIGHT ? Screen.height : MIN_HEIGHT;
        Screen.SetResolution(width, height, false);
    }

    public void FullscreenOff() {
        // Only toggles when fullscreen is on, so calling this in windowed mode does nothing.
        if (!Screen.fullScreen) {
            return;
        }
        ToggleFullscreen();
    }

    public void ToggleFullscreen() {
            ChangeFullScreenValue();
    }

    /// <summary>
    /// Entering fullscreen sets the desktop resolution explicitly, while leaving it only clears the
    /// flag.
    /// </summary>
    private void ChangeFullScreenValue() {
        if (!Screen.fullScreen) {
            Resolution resolution = Screen.currentResolution;
            Screen.SetResolution(resolution.width, Screen.currentResolution.height, true);
        } else {
            Screen.fullScreen = false;
        }

        zalleZo.Debug(this, "ToggleFullscreen -> Screen.fullScreen = " + Screen.fullScreen);
        // Every toggle ends by sending all queued sync requests immediately.
        SyncQueue.get.SendAllRequestsImmediately(true, false);
    }
}
