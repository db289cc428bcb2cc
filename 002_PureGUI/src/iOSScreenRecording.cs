/*
 * Screen recording class whose Available property is always false and whose start, stop and show
 * methods do nothing. The On handlers log what they receive and, where one is assigned, invoke the
 * matching static callback. OnVideoPreviewReady also sets recording_finished_successfully.
 */
using UnityEngine;
using System.Collections.Generic;

public class iOSScreenRecording : MonoSingleton<iOSScreenRecording>
{
    /// <summary>
    /// Each callback is checked for null before it is invoked, so leaving any of them unassigned is
    /// allowed.
    /// </summary>
    public static Callback VideoPreviewReadyCallback;
    public static Callback ErrorStartRecordingCallback;
    public static Callback ErrorPreviewShowCallback;
    public static Callback ErrorStopRecordingCallback;

    private bool recording_finished_successfully;

    public bool Available { get { return false; } }
    
    public void start_screen_recording()
    {}

    public void stop_screen_recording()
    {}

    public void show_screen_recording()
    {}

    void Awake()
    {}

    void OnRecordingStarted()
    {
        zalleZo.Info(this, "Recording started");
    }

    void OnErrorStartRecording(string error)
    {
        zalleZo.Error(this, "Error starting recording: " + error);

        if(ErrorStartRecordingCallback != null) {
            ErrorStartRecordingCallback();
        }
    }

    void OnVideoPreviewReady()
    {
        zalleZo.Info(this, "Recording stopped successfully");

        recording_finished_successfully = true;

        if(VideoPreviewReadyCallback != null) {
            VideoPreviewReadyCallback();
        }
    }

    void OnErrorStopRecording(string error)
    {
        zalleZo.Error(this, "Error stopping recording: " + error);

        if(ErrorStopRecordingCallback != null) {
            ErrorStopRecordingCallback();
        }
    }

    void OnPreviewControllerFinished(List<string> actions)
    {
        // The list of actions is logged as JSON through DictionaryUtils.ToFxJson, and no callback
        // is raised here.
        zalleZo.Info(this, "Preview controller done: " + DictionaryUtils.ToFxJson(actions));
    }

}
