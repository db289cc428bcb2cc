/*
 * Shows stacked on-screen notification labels and removes them in arrival order. AddMessage
 * ignores a text already in the queue. Otherwise it clones the normal or critical prefab, places
 * it above the newest queued label, and queues it. Each label carries a Notification component
 * whose callback starts HideMessageRouting if that job is not already running. The hide routine
 * dequeues labels from the front while each one is readyToBeHidden, moves it and the remaining
 * labels along the curves, waits, then destroys it. Disabling the form stops all routines and
 * destroys every label.
 */
using System.Collections;
using System.Collections.Generic;

using PureGUI;

using UnityEngine;

using Object = UnityEngine.Object;

public class FormMessages : PureForm
{
    public PureLORLEBEXLabelWidget NormalMessagePrefab;
    public PureLORLEBEXLabelWidget CriticalMessagePrefab;

    public float distanceBetweenMessages = 10f;

    public AnimationCurve TextPositionCurve;
    public AnimationCurve TextAlphaCurve;
    public AnimationCurve MessagePositionCurve;

    private Job _showNotificationJob;
    private Queue<PureLORLEBEXLabelWidget> _notifications = new Queue<PureLORLEBEXLabelWidget>();
    private PureLORLEBEXLabelWidget _popupSprite;


    public void AddMessage(string text, MessageDetailsType type = MessageDetailsType.Normal)
    {
        // An inactive form cannot run coroutines, so the message is dropped with a warning.
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            zalleZo.Warn(this, $"Trying to AddMessage {text} while form is inactive!");
            return;
        }
        if (NotificationExists(text))
            return;
        
        PureLORLEBEXLabelWidget[] notifications = _notifications.ToArray();

        PureLORLEBEXLabelWidget prefab = type == MessageDetailsType.Normal ? NormalMessagePrefab : CriticalMessagePrefab;
        PureLORLEBEXLabelWidget sprite = Instantiate(prefab, prefab.transform.position, Quaternion.identity) as PureLORLEBEXLabelWidget;
        
        // New labels stack upward from 0: for example, a newest label at Y 40 with height 30 and
        // spacing 10 puts the new one at 80.
        sprite.Transform.Y = _notifications.Count > 0 ? 
            notifications[notifications.Length - 1].Transform.Y + sprite.Transform.Height + distanceBetweenMessages : 0;
        
        sprite.Transform.UpdateTransform();

        Notification notification = sprite.gameObject.AddComponent<Notification>();

        sprite.TextWithColor = text;
        
        sprite.Active = true;
        StartCoroutine(AlphaRouting(sprite));
        _notifications.Enqueue(sprite);
        
        // The callback reuses a running hide job, so only one hide loop drains the queue at a
        // time.
        notification.Notify(() =>
        {
            if (_showNotificationJob == null || !_showNotificationJob.running)
                _showNotificationJob = new Job(HideMessageRouting());
        });
    }

    /// <summary>
    /// Only queued labels are compared; the label currently being hidden has already left the
    /// queue.
    /// </summary>
    private bool NotificationExists(string text)
    {
        foreach (PureLORLEBEXLabelWidget notification in _notifications.ToArray())
        {
            if (notification.Text == text)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Waits, in unscaled real time, for as long as the alpha curve's last key, and ends early if
    /// the label is destroyed.
    /// </summary>
    private IEnumerator AlphaRouting(PureLORLEBEXLabelWidget sprite, bool fadeOut = false)
    {
        float time = 0;
        float curveTime = TextAlphaCurve[TextAlphaCurve.length - 1].time;

        float targetTime = Time.realtimeSinceStartup + curveTime;
        while (Time.realtimeSinceStartup < targetTime)
        {
            if (sprite == null)
                yield break;

            time += PureTimer.DeltaTime;
            
            yield return null;
        }
    }

    /// <summary>
    /// Applies per-frame differences of the curves, not absolute values, so any offset a label
    /// already had is kept while it moves.
    /// </summary>
    private IEnumerator PopupMessageRouting()
    {
        float time = 0;
        float curveTime = TextPositionCurve[TextPositionCurve.length - 1].time;

        float targetTime = Time.realtimeSinceStartup + curveTime;

        float previousSpriteY = 0;
        float previousY = 0;
        while (Time.realtimeSinceStartup < targetTime)
        {
            if (_popupSprite == null)
                yield break;

            float currentSpriteY = TextPositionCurve.Evaluate(time);
            float deltaSpriteY = currentSpriteY - previousSpriteY;
            previousSpriteY = currentSpriteY;

            _popupSprite.Transform.Y -= deltaSpriteY;
            _popupSprite.Transform.UpdateTransform();

            PureLORLEBEXLabelWidget[] sprites = _notifications.ToArray();

            float currentY = MessagePositionCurve.Evaluate(time);
            float delta = currentY - previousY;
            previousY = currentY;
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].Transform.Y -= delta;
                sprites[i].Transform.UpdateTransform();
            }

            time += PureTimer.DeltaTime;
            yield return null;
        }
    }

    private IEnumerator HideMessageRouting()
    {
        // Stops at the first label that is not ready, so later labels wait even if they are ready.
        while (_notifications.Count > 0 && _notifications.Peek().GetComponent<Notification>().readyToBeHidden)
        {
            _popupSprite = _notifications.Dequeue();
            
            StartCoroutine(PopupMessageRouting());
            // The position routine runs alongside, while the loop waits only for the alpha routine
            // before destroying the label.
            yield return StartCoroutine(AlphaRouting(_popupSprite, true));

            Destroy(_popupSprite.gameObject);
        }
    }

    /// <summary>
    /// The job is killed before StopAllCoroutines, and the label being hidden is destroyed
    /// separately because it is no longer in the queue.
    /// </summary>
    public void ClearAllMessages()
    {
        KillNotificationJob();
        
        StopAllCoroutines();

        if (_popupSprite != null)
            Destroy(_popupSprite.gameObject);

        while (_notifications.Count > 0)
        {
            PureLORLEBEXLabelWidget sprite = _notifications.Dequeue();
            
            if (sprite != null && sprite.gameObject != null)
                Destroy(sprite.gameObject);
        }
    }
    
    private void KillNotificationJob()
    {
        if (_showNotificationJob != null && _showNotificationJob.running)
            _showNotificationJob.kill();
    }


    protected override void OnDisable()
    {
        base.OnDisable();

        ClearAllMessages();
    }
}
