/*
 * Shows a stack of temporary notification texts and a blinking connection-lost indicator.
 * AddMessage creates a text from the normal or critical prefab, places it below the last queued
 * message, and registers a Notification callback that starts HideMessageRouting unless it is
 * already running. That routine takes messages off the front of the queue while the front one is
 * readyToBeHidden. It fades each one out while PopupMessageRouting moves it and shifts the rest
 * along their curves. ClearAllMessages, which also runs on disable, stops these routines and
 * destroys every message. All timing uses real time, so it ignores Time.timeScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIFormMessages : UIForm
{
    public AnimationCurve TextPositionCurve;
    public AnimationCurve TextAlphaCurve;
    public AnimationCurve MessagePositionCurve;
    public FxText normalMessagePrefab;
    public FxText criticalMessagePrefab;
    public GameObject ConnectionLostGrop;
    public Image ConnectionLostIconRed;
    public Image ConnectionLostIconBlue;

    /// <summary>
    /// Vertical gap, in anchored units, left between one message's bottom and the next.
    /// </summary>
    public float distanceBetweenMessages = 10f;

    /// <summary>
    /// Oldest message first. _popupSprite holds the message currently being removed, which is no
    /// longer in the queue.
    /// </summary>
    Queue<FxText> _notifications = new Queue<FxText>();
    Job _showNotificationJob;
    FxText _popupSprite;
    Job _showConnectionLostIconJob;
    public float ConnectionLostIconUpdateInterval = 1.0f;

    public void AddMessage(string text, MessageDetailsType type = MessageDetailsType.Normal)
    {
        // Coroutines cannot start on an inactive object, so the message is dropped with a warning.
        if (gameObject == null || gameObject.activeInHierarchy == false)
        {
            zalleZo.Warn(this,
                string.Format("Trying to AddMessage {0} while form is inactive!", text));
            return;
        }
        // A text equal to any queued message is ignored. The message currently being removed is
        // not checked.
        if (NotificationExists(text))
        {
            return;
        }
        var previous = _notifications.ToArray();
        var prefab = type == MessageDetailsType.Normal ? normalMessagePrefab : criticalMessagePrefab;
        var instance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as FxText;
        instance.transform.SetParent(transform, false);
        var notify = instance.gameObject.AddComponent<Notification>();
        instance.text = text;
        instance.gameObject.SetActive(true);

        if (_notifications.Count > 0)
        {
            // Example: if the last message sits at y = -40 with preferred height 30 and distance
            // 10, the new one goes to y = -80. The first message keeps the position it was created
            // with.
            instance.rectTransform.anchoredPosition = previous[previous.Length - 1].rectTransform.anchoredPosition - new Vector2(0, previous[previous.Length - 1].preferredHeight + distanceBetweenMessages);
        }

		// Without fadeOut, this just holds alpha at 1 for the length of the curve.
		StartCoroutine(AlphaRouting(instance));

        _notifications.Enqueue(instance);
        notify.Notify(
	        () =>
	        {
		        // A running job picks up newly ready messages in its own loop, so it is started
		        // only when none is running.
		        if (_showNotificationJob == null || _showNotificationJob.running == false)
		        {
			        _showNotificationJob = new Job(HideMessageRouting());
		        }
		        return;
	        });
    }

    bool NotificationExists(string text)
    {
        var notifyArray = _notifications.ToArray();
        foreach (var notifyText in notifyArray)
        {
            if (notifyText.text == text)
            {
                return true;
            }
        }
        return false;
    }

    private IEnumerator AlphaRouting(FxText sprite, bool fadeOut = false)
    {
        float time = 0;
        // The duration is the time of the curve's last key. The fade-out reads the curve
        // backwards: for a 0.5 s curve at elapsed 0.2, it evaluates 0.3.
        float curveTime = TextAlphaCurve[TextAlphaCurve.length - 1].time;
        float targetTime = Time.realtimeSinceStartup + curveTime;
        while (Time.realtimeSinceStartup < targetTime)
        {
            // Stops if the text was destroyed meanwhile, for example by ClearAllMessages.
            if (sprite == null)
            {
                yield break;
            }
            sprite.GetComponent<CanvasGroup>().alpha = fadeOut == false ? 1 : TextAlphaCurve.Evaluate(curveTime - time);
            time += Time.unscaledDeltaTime;
            yield return null;
        }
    }

    IEnumerator PopupMessageRouting()
    {
        float time = 0;
        float curveTime = TextPositionCurve[TextPositionCurve.length - 1].time;
        float targetTime = Time.realtimeSinceStartup + curveTime;
        float previousSpriteY = 0;
        float previousY = 0;
        while (Time.realtimeSinceStartup < targetTime)
        {
            if (_popupSprite == null)
            {
                yield break;
            }
            // Positions are moved by per-frame deltas rather than set, so each message keeps its
            // own stacking offset.
            var currentSpriteY = TextPositionCurve.Evaluate(time);
            float deltaSpriteY = currentSpriteY - previousSpriteY;
            previousSpriteY = currentSpriteY;
            _popupSprite.rectTransform.anchoredPosition += new Vector2(0, deltaSpriteY);

            FxText[] sprites = _notifications.ToArray();
            var currentY = MessagePositionCurve.Evaluate(time);
            float delta = currentY - previousY;
            previousY = currentY;
            for (int i = 0; i < sprites.Length; i++)
                sprites[i].rectTransform.anchoredPosition += new Vector2(0, delta);

            time += Time.unscaledDeltaTime;
            yield return null;
        }
    }
    private IEnumerator HideMessageRouting()
    {
        // Stops at the first message that is not ready, so messages always leave in arrival order.
        while (_notifications.Count > 0 && _notifications.Peek().GetComponent<Notification>().readyToBeHidden == true)
        {
            _popupSprite = _notifications.Dequeue();
            StartCoroutine(PopupMessageRouting());
            // Destroys the message only after its fade-out finishes.
            yield return StartCoroutine(AlphaRouting(_popupSprite, true));
            Destroy(_popupSprite.gameObject);
        }
    }

    public void ClearAllMessages()
    {
        // Jobs and coroutines are stopped before destroying, so no routine touches a destroyed
        // text.
        KillNotificationJob();
        StopAllCoroutines();
        if (_popupSprite != null)
        {
            Destroy(_popupSprite.gameObject);
        }

        while (_notifications.Count > 0)
        {
            var text = _notifications.Dequeue();
            if (text != null && text.gameObject != null)
            {
                Destroy(text.gameObject);
            }
        }
    }

    void KillNotificationJob()
    {
        if (_showNotificationJob != null && _showNotificationJob.running)
        {
            _showNotificationJob.kill();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        ClearAllMessages();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        JobHelper.kill_job(_showConnectionLostIconJob);
    }

    /// <summary>
    /// Any earlier blink job is killed first, so at most one blink routine runs.
    /// </summary>
    public void SetActiveConnectionLostIcon(bool active)
    {
        JobHelper.kill_job(_showConnectionLostIconJob);
        if (active)
        {
            _showConnectionLostIconJob = Job.make(ShowConnectionLostIcon(), true);
        }
        else
        {
            ConnectionLostGrop.SetActive(false);
        }
    }

    /// <summary>
    /// Starts on red and toggles red/blue every ConnectionLostIconUpdateInterval seconds until the
    /// job is killed.
    /// </summary>
    IEnumerator ShowConnectionLostIcon()
    {
        ConnectionLostGrop.SetActive(true);
        var blue = false;
        ConnectionLostIconBlue.gameObject.SetActive(blue);
        ConnectionLostIconRed.gameObject.SetActive(!blue);
        var targetChangeTime = Time.realtimeSinceStartup + ConnectionLostIconUpdateInterval;
        while (true)
        {
            while (Time.realtimeSinceStartup < targetChangeTime)
            {
                yield return null;
            }
            blue = !blue;
            ConnectionLostIconBlue.gameObject.SetActive(blue);
            ConnectionLostIconRed.gameObject.SetActive(!blue);
            targetChangeTime = Time.realtimeSinceStartup + ConnectionLostIconUpdateInterval;
        }
    }
}
