/*
 * Runs a delayed fade-out on the exSprite under a PureSprite's normal state. After DelaySeconds it
 * scales the sprite's width and height by ZoomCurve and sets the material's _Alpha from
 * AlphaCurve. The animation runs as a Job. StartAnimation starts a new job, or hands the animation
 * to a job that is already running as a child, and the completion callback fires when that job
 * completes. KillAnimation stops the job without calling the callback.
 */
using System.Collections;
using UnityEngine;

public class ChatMessageFadeout : MonoBehaviour
{
public AnimationCurve ZoomCurve;
public AnimationCurve AlphaCurve;
public int DelaySeconds;
private Job _fadeoutJob;
private System.Action _onFadeoutCompleted;
private PureGUI.PureSprite _target;

private void AnimationCompleted(bool obj)
{
if (_fadeoutJob != null) _fadeoutJob.jobComplete -= AnimationCompleted;
if (_onFadeoutCompleted != null) _onFadeoutCompleted();
}

public void StartAnimation(System.Action animationFrameCallback, System.Action completedCallback)
{
// Each call replaces the callback, so only the last one given is called.
_onFadeoutCompleted = completedCallback;
if (_fadeoutJob == null || !_fadeoutJob.running)
{
_fadeoutJob = new Job(Fadeout(animationFrameCallback));
_fadeoutJob.jobComplete += AnimationCompleted;
}
else
{
_fadeoutJob.createAndAddChildJob(Fadeout(animationFrameCallback));
}
}

public void KillAnimation()
{
if (_fadeoutJob == null) return;
_fadeoutJob.jobComplete -= AnimationCompleted;
_fadeoutJob.kill();
_fadeoutJob = null;
}

IEnumerator Fadeout(System.Action animationFrameCallback)
{
if (_target == null) _target = gameObject.GetComponent<PureGUI.PureSprite>();
// Without a sprite target, a normal state or an exSprite, the coroutine ends at once.
if (_target == null || _target.NormalState == null) yield break;
exSprite ss = _target.NormalState.GetComponent<exSprite>();
if (ss == null) yield break;
float startedAt = Time.realtimeSinceStartup;
// The delay is measured in real time, so time scale does not affect it.
while (Time.realtimeSinceStartup - startedAt < DelaySeconds)
{
yield return null;
}
float time = 0;
// The duration is the time of ZoomCurve's last key; AlphaCurve is sampled over the same span.
float length = ZoomCurve[ZoomCurve.length - 1].time;
float sx = ss.width;
float sy = ss.height;
while (Mathf.Abs(time - length) > float.Epsilon)
{
// The clamp makes time reach length exactly, which ends the loop. Width and height are scaled from
// the size captured before the loop, so zoom values do not compound.
time = Mathf.Clamp(time + PureGUI.PureTimer.DeltaTime, 0, length);
float zoom = ZoomCurve.Evaluate(time);
ss.width = sx * zoom;
ss.height = sy * zoom;
float alpha = AlphaCurve.Evaluate(time);
if (_target.NormalState.renderer != null && _target.NormalState.renderer.material != null)
{
Material mt = _target.NormalState.renderer.material;
mt.SetFloat("_Alpha", alpha);
}
yield return null;
// The frame callback runs after the yield, so it fires once per frame following each size and
// alpha update.
if (animationFrameCallback != null) animationFrameCallback();
}
}
}
