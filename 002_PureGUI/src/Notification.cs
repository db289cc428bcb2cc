/*
 * Waits three seconds of unscaled real time in a coroutine handed to Job.make, then marks itself
 * ready to hide and invokes the callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class Notification : MonoBehaviour
{
    public bool readyToBeHidden;

    private IEnumerator ShowRouting(Action cb)
    {
        float targetTime = Time.realtimeSinceStartup + 3f;
        while (Time.realtimeSinceStartup < targetTime)
            yield return null;
        readyToBeHidden = true;
        cb();
    }

    public void Notify(Action cb)
    {
        Job.make(ShowRouting(cb));
    }
}
