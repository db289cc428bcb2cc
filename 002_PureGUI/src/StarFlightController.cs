/*
 * Flies a star UI element from its current anchored position to the canvas-local position of a
 * target rect along a parabola, driving alpha and scale from animation curves as it goes.
 * StartFlightAnimation replaces any running flight with a new Job over the enumerator. When the
 * job completes, or the object is destroyed while a job exists, the job is released and
 * AnimationCompleted is raised with this controller. The horizontal speed is scaled by the ratio
 * of a reference differential to the curve's own differential, so that different parabolas are
 * covered at a comparable pace.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;

public class StarFlightController : MonoBehaviour
{
    public float StarMoveSpeed = 1f;
    private float _maxXpercent = 0.5f;
    private float _maxYpercent = 0.3f;
    private float _zero = 0.0001f;
    /// <summary>
    /// Reference values for speed normalization: EtalonDX is the x step passed when the curve
    /// differential is measured, and EtalonDifferential is the differential that moves at exactly
    /// StarMoveSpeed.
    /// </summary>
    private const float EtalonDifferential = 1.5f;
    private const float EtalonDX = 0.001f;
    private float _maxYAddition = 100f;
    public Action<StarFlightController> AnimationCompleted;

    public AnimationCurve ScaleCurve;
    public AnimationCurve AlphaCurve;
    public CanvasGroup CanvasGroup;
    public Image StarGlow;
    public RectTransform StarScaleGroup;

    private Job _starsFlightAnimationJob;

    private void OnDestroy()
    {
        if (_starsFlightAnimationJob != null)
        {
            // Destroying the object mid-flight still goes through the completion path, which
            // unsubscribes the job and raises AnimationCompleted.
            StarsFlightAnimationJobCompleted(true);
        }
    }

    public void StartFlightAnimation(RectTransform star, RectTransform targetRect)
    {
        // The previous flight is killed and unsubscribed first, so only one job drives this
        // controller and a stale job cannot raise completion.
        ReleaseStarsFlightAnimationJob();
        _starsFlightAnimationJob = Job.make(StarsFlightAnimationEnumerator(star, targetRect), true);
        _starsFlightAnimationJob.jobComplete += StarsFlightAnimationJobCompleted;
    }

    private IEnumerator StarsFlightAnimationEnumerator(RectTransform star, RectTransform targetRect)
    {
        if (star == null || targetRect == null)
        {
            yield break;
        }

        var canv = GetComponentInParent<Canvas>();
        var canvRect = canv.GetComponent<RectTransform>();
        if (canv == null || canvRect == null)
        {
            yield break;
        }

        var cam = MonoSingleton<GameCamera>.get.viewControl.mainCamera;
        Vector2 tragetAnchoredPosition;
        // The target's world position is projected to the screen with the game camera and then
        // into the canvas rect's local space. If that projection fails, the star object is
        // destroyed and the flight ends.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(canvRect, cam.WorldToScreenPoint(targetRect.position), cam, out tragetAnchoredPosition))
        {
            Destroy(star.gameObject);
            yield break;
        }

        var p1 = star.anchoredPosition;
        var p3 = tragetAnchoredPosition;
        Vector2 p2;
        float a, b, c;
        AnimationCurvePathHelper.CulcParabolaCoefs(p1, p3, out p2, out a, out b, out c, _maxXpercent, _maxYpercent, _maxYAddition);
        // Direction of travel along x: +1 when the target is to the right or at the same x,
        // otherwise -1.
        var step = p1.x <= p3.x ? 1f : -1f;

        var startX = p1.x;
        var temp = p1;
        var delta = 0f;
        var curveDifferential = AnimationCurvePathHelper.GetCurveDifferential(p1, p2, p3, EtalonDX, StarMoveSpeed, a, b, c);
        // A longer curve has a larger differential and therefore a slower x speed. For example, a
        // differential of 3 with StarMoveSpeed 1 gives 1.5 / 3 = 0.5.
        var speed = EtalonDifferential / curveDifferential * StarMoveSpeed;
        var xPath = Mathf.Abs(p1.x - p3.x);
        float time = 0;
        CanvasGroup.alpha = AlphaCurve.Evaluate(time);
        var rt = GetComponent<RectTransform>();
        if(rt==null)
        {
            yield break;
        }
        StarScaleGroup.localScale = Vector3.one * ScaleCurve.Evaluate(time);
        StarGlow.gameObject.SetActive(true);
        // Runs until x passes the target in the direction of travel. When start and target share
        // the same x, the loop is skipped and the star snaps straight to the target.
        while (step > 0f ? temp.x < tragetAnchoredPosition.x : temp.x > tragetAnchoredPosition.x)
        {
            CanvasGroup.alpha = AlphaCurve.Evaluate(time);
            StarScaleGroup.localScale = Vector3.one * ScaleCurve.Evaluate(time);

            star.anchoredPosition = temp;
            yield return null;
            // delta is the signed x offset from the start, so time becomes the 0..1 progress used
            // by the curves. For example, with xPath 200, step -1 and delta -50, time is 0.25.
            delta += step * Time.smoothDeltaTime * speed;
            time = step * delta / xPath;
            temp.x = startX + delta;
            temp.y = AnimationCurvePathHelper.Evaluate(temp.x, a, b, c);
        }
        // The star snaps to the exact target and the curves are evaluated at 1, because the loop
        // exits after overshooting rather than landing on the target.
        star.anchoredPosition = tragetAnchoredPosition;
        CanvasGroup.alpha = AlphaCurve.Evaluate(1);
        StarScaleGroup.localScale = Vector3.one * ScaleCurve.Evaluate(1);
        StarGlow.gameObject.SetActive(false);
        yield return null;
    }

    private void StarsFlightAnimationJobCompleted(bool obj)
    {
        ReleaseStarsFlightAnimationJob();
        if (AnimationCompleted != null)
        {
            AnimationCompleted(this);
        }
    }

    private void ReleaseStarsFlightAnimationJob()
    {
        JobHelper.kill_job(_starsFlightAnimationJob);
        if (_starsFlightAnimationJob != null)
        {
            // The handler is detached before the reference is dropped, so a killed job cannot call
            // back into this controller.
            _starsFlightAnimationJob.jobComplete -= StarsFlightAnimationJobCompleted;
            _starsFlightAnimationJob = null;
        }
    }

    public void StopAnimations()
    {
        ReleaseStarsFlightAnimationJob();
    }
}
