/*
 * An invisible Graphic, whose mesh is always cleared, that receives pointer events. A click sends
 * the named message up the hierarchy and raises the static OnClick. With AllowAutoClick, pressing
 * starts a Job that repeats the click, first after AutoClickDelay and then every
 * AutoClickInterval, plus an extra delay from the force-touch singleton when it exists. Release,
 * pointer exit, disable or destroy kills that job.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

[ExecuteInEditMode]
public class UITrigger : Graphic, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public string OnPointerClickHandlerName = string.Empty;
    /// <summary>
    /// Static, so every subscriber hears clicks from all triggers and receives the one that fired.
    /// </summary>
    public static Action<UITrigger> OnClick;
    public SoundTags SoundTag;
    private Job autoClickJob;
    public bool AllowAutoClick = false;
    public float AutoClickDelay = 0.5f;
    public float AutoClickInterval = 0.2f;

    public void OnPointerClick(PointerEventData eventData)
    {
        // With DontRequireReceiver, a missing receiver raises no error.
        if (!string.IsNullOrEmpty(OnPointerClickHandlerName))
            gameObject.SendMessageUpwards(OnPointerClickHandlerName, this, SendMessageOptions.DontRequireReceiver);

        if (OnClick != null)
            OnClick(this);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if(AllowAutoClick)
        {
            // Any earlier repeater is killed first, so a second press never runs two jobs at once.
            JobHelper.kill_job(autoClickJob);
            autoClickJob = new Job(AutoClickRouting(eventData));
        }
    }
    
    private System.Collections.IEnumerator AutoClickRouting(PointerEventData eventData)
    {
        // After a destroy, Unity's overloaded equality makes go compare as null, which ends the
        // loop.
        GameObject go = gameObject;
        float delay = AutoClickDelay;
        
        while (true)
        {
            // Uses real time; with a delay of 0.5 and an interval of 0.2, clicks fire at about
            // 0.5, 0.7 and 0.9 s after the press, rounded up to frame boundaries.
            var targetTime = Time.realtimeSinceStartup + delay;
            while (Time.realtimeSinceStartup < targetTime)
                yield return null;

            if (go != null)
                OnPointerClick(eventData);
            else
                yield break;

            delay = AutoClickInterval;

            if (iOSForceTouchSingleton.isInstantinated)
                delay += iOSForceTouchSingleton.get.GetUITouchSpeedUpDelay();
        }
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        JobHelper.kill_job(autoClickJob);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        JobHelper.kill_job(autoClickJob);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        JobHelper.kill_job(autoClickJob);
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();
        JobHelper.kill_job(autoClickJob);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Nothing is drawn, but the component still acts as a Graphic that can receive raycasts.
        vh.Clear();
    }
}
