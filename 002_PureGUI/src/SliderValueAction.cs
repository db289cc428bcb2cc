/*
 * Animates the actor's UI Slider from startValue to endValue over the action's duration. Trigger
 * finds the Slider and caches it. Each later UpdateTime call then sets the value from how far into
 * the action the time is. CacheState records the current value of every actor's Slider, so the
 * cutscene can restore it according to the editor or runtime revert mode.
 */
using CinemaDirector;
using CinemaDirector.Helpers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[CutsceneItem("Slider", "Value Action", CutsceneItemGenre.ActorItem)]
public class SliderValueAction : CinemaActorAction, IRevertable
{
    public float startValue;
    public float endValue;
    /// <summary>
    /// Cached by Trigger and used by all later UpdateTime calls. Updates do nothing while it is
    /// null.
    /// </summary>
    private Slider slider;
    [SerializeField]
    private RevertMode editorRevertMode;
    [SerializeField]
    private RevertMode runtimeRevertMode;


    public override void Trigger(GameObject Actor)
    {
        if (Actor != null)
        {
            slider = Actor.GetComponent<Slider>();
        }
    }


    public override void End(GameObject Actor)
    {
    }

    public override void UpdateTime(GameObject Actor, float time, float deltaTime)
    {
        // Fraction of the action elapsed, clamped to 0..1. With duration 2 and time 0.5, lerp is
        // 0.25, so startValue 0 and endValue 100 give 25.
        float lerp = Mathf.Clamp01(time / duration);
        if (slider != null)
        {
            slider.value = Mathf.Lerp(startValue, endValue, lerp);
        }
    }


    /// <summary>
    /// Snapshots the Slider value of each actor that has one. Actors without a Slider add no entry.
    /// </summary>
    public RevertInfo[] CacheState()
    {
        List<Transform> actors = new List<Transform>(GetActors());
        List<RevertInfo> infos = new List<RevertInfo>();
        foreach (Transform actor in actors)
        {
            if (actor != null)
            {

                var ac = actor.GetComponent<Slider>();
                if (ac != null)
                {
                    infos.Add(new RevertInfo(this, ac, "value", ac.value));
                }

            }
        }
        return infos.ToArray();
    }

    public RevertMode EditorRevertMode
    {
        get { return this.editorRevertMode; }
        set { this.editorRevertMode = value; }
    }

    public RevertMode RuntimeRevertMode
    {
        get { return this.runtimeRevertMode; }
        set { this.runtimeRevertMode = value; }
    }
}
