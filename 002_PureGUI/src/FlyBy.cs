/*
 * Drives the camera in three ways. First, nine animation curves, loaded from the "Waypoints" JSON
 * resource and keyed in milliseconds, are sampled into `Waypoint`s and applied through `Track`.
 * Second, CinemaDirector cutscene prefabs are loaded from "Cutscenes/<name>" and then played or
 * skipped. Third, a height zoom-in animation runs as a `Job`: it locks the camera during battle
 * and unlocks it and raises `ZoomInCompleted` when finished. The curves can be edited key by key
 * and serialized back to the same JSON shape with `SnapAnimationCurves`.
 */
using UnityEngine;
using System;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Pathfinding.Serialization.JsonFx;

using CinemaDirector;

public class FlyBy : MonoSingleton<FlyBy> {
    const int NUMBER_OF_CURVES = 9;
    const float HEIGHT = 2.5f;

    /// <summary>
    /// Channel layout by index: 0–2 are position x/y/z, 3–6 are rotation quaternion x/y/z/w, 7 is
    /// the height percent, and 8 is the angle. Each of the nine must exist before any waypoint is
    /// read or written.
    /// </summary>
    public List<AnimationCurve> Curves;

    Job _flyBy;
    /// <summary>
    /// Time of the last key on curve 0, in milliseconds; it is refreshed while the curves are
    /// loaded.
    /// </summary>
    long time;
    /// <summary>
    /// Time, in milliseconds, at which the next snapped waypoint is keyed. It advances 2000 per
    /// snap, so snaps land at 0, 2000, 4000, and so on.
    /// </summary>
    float step; 

    Cutscene _flyByScene;
    CutsceneController _controller;
    bool _skipScene = false;
    GameObject _scene;

    /// <summary>
    /// Largest elapsed time reached during `Fly`, so the sampled time never moves backwards.
    /// </summary>
    float _validTime;
    Job _moveJob;
    public Callback ZoomInCompleted;
    /// <summary>
    /// Timestamp of the previous `DeltaTime` call.
    /// </summary>
    float _time;

    void Awake() {
        CreateCameraAnimationCurves();
    }

    /// <summary>
    /// Writes one waypoint as a key at the same time on all nine channels, replacing any key that
    /// already sits at exactly that time.
    /// </summary>
    public void InsertWaypoint(float time, Waypoint w) {
        this.InsertOrMoveKey(Curves[0], time, w.Position.x);
        this.InsertOrMoveKey(Curves[1], time, w.Position.y);
        this.InsertOrMoveKey(Curves[2], time, w.Position.z);

        this.InsertOrMoveKey(Curves[3], time, w.Rotation.x);
        this.InsertOrMoveKey(Curves[4], time, w.Rotation.y);
        this.InsertOrMoveKey(Curves[5], time, w.Rotation.z);
        this.InsertOrMoveKey(Curves[6], time, w.Rotation.w);

        this.InsertOrMoveKey(Curves[7], time, w.Percent);
        this.InsertOrMoveKey(Curves[8], time, w.Angle);
    }

    /// <summary>
    /// Reuses a key at this exact time if one exists, or adds a new one. `MoveKey` then rewrites
    /// its value, so either way the key ends up holding `value`.
    /// </summary>
    void InsertOrMoveKey(AnimationCurve curve, float time, float value) {
        int indexOf = this.getIndex(curve, time);
        if (indexOf == -1) {
            indexOf = curve.AddKey(time, value);
        }

        Keyframe keyframe = curve[indexOf];
        keyframe.value = value;
        curve.MoveKey(indexOf, keyframe);
    }

    /// <summary>
    /// Compares key times with exact float equality, so a time that differs only slightly is
    /// treated as a new key.
    /// </summary>
    int getIndex(AnimationCurve curve, float time) {
        Keyframe keyframe;
        for (int i = 0; i < curve.length; ++i) {
            keyframe = curve[i];
            if (keyframe.time == time) {
                return i;
            }
        }
        return -1;
    }

    public void DeleteKey(float time) {
        Keyframe keyframe;
        foreach (AnimationCurve curve in Curves) {
            for (int i = 0; i < curve.length; ++i) {
                keyframe = curve[i];
                if (keyframe.time == time) {
                    // Only the first key at this time is removed per curve; the break is needed
                    // because removal shifts the later indices.
                    curve.RemoveKey(i);
                    break;
                }
            }
        }
    }

    public void SnapWaypoint(Waypoint w) {
        this.InsertWaypoint(step, w);
        step += 2000f;
    }

    /// <summary>
    /// The running minimum is seeded with 0, so the result never exceeds 0; for example, curves
    /// starting at 500 and 800 give 0.
    /// </summary>
    public float StartTime {
        get {
            if (Curves == null) {
                return 0f;
            }

            float startTime = 0f;
            foreach (AnimationCurve curve in Curves) {
                if (curve.length > 0) {
                    float curveStartTime = curve[0].time;
                    startTime = Mathf.Min(curveStartTime, startTime);
                }
            }
            return startTime;
        }
    }

    /// <summary>
    /// Latest last-key time across all curves, or 0 when there are no curves or no keys.
    /// </summary>
    public float EndTime {
        get {
            if (Curves == null) {
                return 0f;
            }

            float endTime = 0f;
            foreach (AnimationCurve curve in Curves) {
                if (curve.length > 0) {
                    float curveEndTime = curve[curve.length - 1].time;
                    endTime = Mathf.Max(curveEndTime, endTime);
                }
            }
            return endTime;
        }
    }

    /// <summary>
    /// Reads only curve 0 and truncates its last key time to whole milliseconds; an empty curve 0
    /// throws.
    /// </summary>
    long GetTime() {
        return (long) Curves[0][Curves[0].length - 1].time;
    }

    /// <summary>
    /// If the resource is missing, `as` yields null and reading `text` throws. Each inner list
    /// becomes one curve, in list order, so the JSON must list the channels in the index layout
    /// used by `Curves`.
    /// </summary>
    void CreateCameraAnimationCurves() {

        
        TextAsset cutscene = Resources.Load("Waypoints") as TextAsset;
        Curves curves;
        curves = JsonReader.Deserialize<Curves>(cutscene.text);
		
        Curves = new List<AnimationCurve>();
        AnimationCurve curve;
        
        foreach(List<CKeyFrame> list in curves.list) {
            curve = new AnimationCurve();
            // ClampForever holds the first and last key values when sampling outside the keyed
            // range.
            curve.preWrapMode		= WrapMode.ClampForever;
            curve.postWrapMode		= WrapMode.ClampForever;
            Curves.Add(curve);
            
            foreach(CKeyFrame key in list) {
                curve.AddKey(
                    new Keyframe(key.time, key.val, key.inTangent, key.outTangent) { tangentMode 	= key.tangentMode }
                );
                time = this.GetTime();
            }
        }
        
        // Places the camera at the curves' value for 1 ms right after loading.
        Waypoint w = this.GetWaypoint(1L);
        Track.SetCameraToTheTargetPosition(w);
    }

    /// <summary>
    /// Flattens every channel to the camera's current waypoint, held constant from 0 to `time`. For
    /// example, `Reinit(3000)` keeps the camera still over 3000 ms of curve time.
    /// </summary>
    public void Reinit(float time) {
        Waypoint w = CameraPlayer.GetCurrentWaypoint();
        this.InitCurve(Curves[0], time, w.Position.x);
        this.InitCurve(Curves[1], time, w.Position.y);
        this.InitCurve(Curves[2], time, w.Position.z);

        this.InitCurve(Curves[3], time, w.Rotation.x);
        this.InitCurve(Curves[4], time, w.Rotation.y);
        this.InitCurve(Curves[5], time, w.Rotation.z);
        this.InitCurve(Curves[6], time, w.Rotation.w);

        this.InitCurve(Curves[7], time, w.Percent);
        this.InitCurve(Curves[8], time, w.Angle);
    }

    void InitCurve(AnimationCurve curve, float time, float value) {
        // Removes keys from the end so the indices of the remaining keys stay valid during
        // deletion.
        for (int i = curve.length - 1; i >= 0; --i) {
            curve.RemoveKey(i);
        }
        curve.AddKey(0f, value);
        curve.AddKey(time, value);
    }

    public bool Initialized() {
        // Reports ready when cutscenes are disabled, when the loaded controller has initialized,
        // or when loading was skipped because the prefab was missing.
        return !Feature.EnableCinemaDirector() || (_controller != null && _controller.initialized) || _skipScene;
    }

    public void Init(string scene) {
        if (!Feature.EnableCinemaDirector()) return;

        // Once a scene is loaded, later calls do nothing until `Clear` drops it.
        if (_flyByScene != null) {
            return;
        }

        string sceneName = GetSceneName(scene);
        UnityEngine.Object o = Resources.Load(sceneName);
        if (o != null) {
            this.Clear();

            _scene = Instantiate(o) as GameObject;
            _controller = _scene.GetComponent<CutsceneController>();
            _flyByScene = _scene.GetComponent<Cutscene>();
            if (_flyByScene == null) {
                // The Cutscene component may sit on the prefab root or on any child.
                _flyByScene = _scene.GetComponentInChildren<Cutscene>();
            }
            zalleZo.Warn(this, "Scene Inited");
        } else {
            zalleZo.Warn(this, string.Format("Scene {0} is null", scene));
            // A missing prefab marks the scene as skipped. For "Intro", completion is reported at
            // once so the startup flow can continue without it.
            _skipScene = true;
            if (scene == "Intro") {
                App.get.IntroCompleted();
            }
        }
    }

    string GetSceneName(string scene) {
        return string.Format("Cutscenes/{0}", scene);
    }

    public void Clear() {
        if (_scene != null) {
            Destroy(_scene);
            _scene = null;
            _flyByScene = null;
            _controller = null;
        }
    }

    public void Play() {
        // When cutscenes are off or skipped, both the cutscene and the intro are reported as
        // finished immediately instead of playing anything.
        if (!Feature.EnableCinemaDirector() || _skipScene) {
            App.get.EndCutscene();
            App.get.IntroCompleted();
            return;
        }

        zalleZo.Warn(this, @"Scene play");

        if (_flyByScene != null) {
            _flyByScene.Play();
        }
    }

    public void Stop() {
        if (_flyByScene != null) {
            // Stopping skips the cutscene rather than pausing it.
            _flyByScene.Skip();
        }
    }

    public bool Playing {
        get {
            return _flyByScene != null && _flyByScene.State == Cutscene.CutsceneState.Playing;
        }
    }

    /// <summary>
    /// Plays the curves in real time, sampling the elapsed seconds through `ToTime` each frame
    /// until the duration taken from `time` has passed. It stops immediately when no camera exists.
    /// </summary>
    IEnumerator Fly() {
        _validTime = 0;
        
        if (!GameCamera.isInstantinated) {
            yield break;
        }

        float startTime = Time.time;
        float targetTime = startTime + time / 1000L;
        
        while (Time.time < targetTime) {
            float t = Time.time - startTime;
            if (t >= _validTime) {
                _validTime = t;
            }
            
            this.ToTime(_validTime);
            
            yield return null;
        }
    }

    public void ToTime(float time, bool isMilliseconds = false) {
        // Curves are keyed in milliseconds, so seconds are scaled by 1000 unless the flag says the
        // caller already passed milliseconds; for example, 1.5 becomes 1500.
        float t = isMilliseconds ? time : 1000 * time;

        Waypoint w = this.GetWaypoint((long) t);
        
        Track.SetCameraToTheTargetPosition(w);
    }

    Waypoint GetWaypoint(long t) {
        Vector3 position = new Vector3(Curves[0].Evaluate(t), Curves[1].Evaluate(t), Curves[2].Evaluate(t));
        // The four rotation channels are read directly as quaternion components.
        Quaternion rotation = new Quaternion(Curves[3].Evaluate(t), Curves[4].Evaluate(t), Curves[5].Evaluate(t), Curves[6].Evaluate(t));
        float percent = Curves[7].Evaluate(t);
        float angle = Curves[8].Evaluate(t);
        return new Waypoint(position, percent, rotation, angle);
    }
        
    /// <summary>
    /// Converts each curve back into a list of `CKeyFrame`s in channel order and serializes the
    /// result. This mirrors the format read in `CreateCameraAnimationCurves`.
    /// </summary>
    public string SnapAnimationCurves() {
        Curves curves = new Curves();
        curves.list = new List<List<CKeyFrame>>();
        
        foreach (AnimationCurve curve in this.Curves) {
            List<CKeyFrame> list = new List<CKeyFrame>();
            curves.list.Add(list);
            
            int length = curve.length;
            for (int i = 0; i < length; ++i) {
                Keyframe keyframe = curve[i];
                CKeyFrame key = new CKeyFrame();
                key.time = keyframe.time;
                key.val = keyframe.value;
                key.inTangent = keyframe.inTangent;
                key.outTangent = keyframe.outTangent;
                key.tangentMode = keyframe.tangentMode;
                list.Add(key);
            }
        }
        
        string result = JsonWriter.Serialize(curves);
        return result;
    }

    /// <summary>
    /// Resets camera rotation, height and view angle, moves the camera to `from`, and then animates
    /// the height percent over `flyby_time`. An `endPercent` of 0 means the configured default, and
    /// `startPoint` is used only when `useStartPoint` is set.
    /// </summary>
    public void CameraZoomIn(Vector3 from, int endPercent = 0, bool useStartPoint = false, 
        int startPoint = 0) {
        
        GameCamera.get.rotationControl.CameraToDefaultRotation();
        GameCamera.get.heightControl.CameraToDefaultHeight();
        GameCamera.get.viewControl.CameraToDefaultAngle();
        GameCamera.get.dragControl.Position = from;

        if (endPercent == 0) {
            endPercent = ConfigConstants.height_end_percent;
        }

        this.Move(endPercent, ConfigConstants.flyby_time, 
            (useStartPoint)? startPoint: ConfigConstants.height_start_percent);
    }

    void Move(int endPercent, float time, int startPoint) {
        if (App.isInstantinated && App.get.AppState == global::AppState.Battle) {
            GameCamera.get.LockCamera();
        }

        // Kills any running zoom first, so only one height animation runs at a time.
        if (_moveJob != null && _moveJob.running) {
            _moveJob.kill();
        }

        _moveJob = new Job(MoveRoutine(endPercent, time, startPoint), false);
        // `Complete` is attached before the job starts, so unlocking and `ZoomInCompleted` follow
        // the end of this job.
        _moveJob.jobComplete += this.Complete;
        _moveJob.start();
    }

    void Complete(bool killed) {
        // Unlocks the camera whether or not `Move` locked it.
        GameCamera.get.UnlockCamera();

        if (ZoomInCompleted != null) {
            ZoomInCompleted();
        }
    }

    IEnumerator MoveRoutine(int endPercent, float interval, int startPointParam) {
        if(!GameCamera.isInstantinated ||
           !PerformanceMonitor.isInstantinated ||
           !ClassSingleton<LibModel>.isInstantinated)
        {
            yield break;
        }

        // Waits frame by frame for config loading. It gives up if the Config singleton is missing
        // or has gone away during the wait.
        while(Config.isInstantinated && !Config.get.ConfigLoaded)
        {
           yield return null;
        }

        if(!Config.isInstantinated || !Config.get.ConfigLoaded)
        {
            yield break;
        }

        float progressTime = 0.0f;
        float startAt = Time.time;
        _time = Time.time;

        // Percent values are divided by the camera's scale factor and by 100. For example, 50 with
        // a scale factor of 2 gives 0.25.
        float startPoint = startPointParam / GameCamera.get.heightControl.scaleFactor / 100f;
        float endPoint = endPercent / GameCamera.get.heightControl.scaleFactor / 100f;
        // The animation runs only when performance is rated GOOD and the tutorial is completed.
        // Otherwise the height jumps straight to the end point.
        if (PerformanceMonitor.get.CurrentStatus == PerformanceMonitor.Status.GOOD && ClassSingleton<LibModel>.get.TutorialCompleted()) {
            while (Time.time - startAt < interval) {
                // While a screenshot is pending, the start time is reset and the frame's delta is
                // discarded, so paused frames do not count toward progress.
                if (UIScreenshoter.ScreenshotCounter > 0) {
                    yield return null;
                    startAt = Time.time;
                    DeltaTime();
                } else {
                    var frac = Mathf.Clamp01(time == 0 ? 1.0f : progressTime / interval);
                    progressTime += DeltaTime();
                    // Quadratic ease-in-out slows the start and the end of the height change.
                    frac = Easing.EaseInOut(frac, EasingType.Quadratic);

                    GameCamera.get.heightControl.Percent = Mathf.Lerp(startPoint, endPoint, frac);
                    yield return null;
                }
            }
        } else {
            GameCamera.get.heightControl.Percent = endPoint;
        }
    }

    public void KillMove() {
        JobHelper.kill_job(_moveJob);
    }

    /// <summary>
    /// Returns the seconds since the previous call and restarts the measurement from now.
    /// </summary>
    float DeltaTime() {
        float delta = Time.time - _time;
        _time = Time.time;
        return delta;
    }
}

/// <summary>
/// JSON shape of the saved curves: one key list per channel, in channel order.
/// </summary>
public class Curves
{
    public List<List<CKeyFrame>> list;
};

/// <summary>
/// Serializable copy of Unity's `Keyframe`, where `val` holds the key value.
/// </summary>
public class CKeyFrame
{
    public float time;
    public float val;
    public float inTangent;
    public float outTangent;
    public int tangentMode;
};
