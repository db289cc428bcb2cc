using UnityEngine;

/// <summary>
/// Helpers for the parabola y = a*x^2 + b*x + c that passes through three path points.
/// </summary>
public static class AnimationCurvePathHelper
{
    static private float _zero = 0.0001f;
    /// <summary>
    /// Slope estimate |dy|/dx over a forward step of etalonDX*movementSpeed from p1. The step is
    /// halved to half of the p1-p2 gap when etalonDX is not smaller than that gap. For example,
    /// with a gap of 4, etalonDX 5 and speed 2, the step is 2*2 = 4. If p1 and p3 share an x value,
    /// the function returns float.MaxValue.
    /// </summary>
    static public float GetCurveDifferential(Vector2 p1, Vector2 p2, Vector2 p3, float etalonDX, float movementSpeed, float a, float b, float c)
    {
        if(p1.x == p3.x)
        {
            return float.MaxValue;
        }

        float newPointDX = etalonDX;
        float intervalDX = Mathf.Abs(p1.x - p2.x);
        if (etalonDX >= intervalDX)
        {
            newPointDX = intervalDX / 2;
        }

        float f = Evaluate(p1.x, a, b, c);

        Vector2 newPoint;
        newPoint = new Vector2();

        float newPointLength = newPointDX * movementSpeed;
        newPoint.x = p1.x + newPointLength;
        newPoint.y = Evaluate(newPoint.x, a, b, c);

        float differenceY = Mathf.Abs(p1.y - newPoint.y);
        float resultDifferential = differenceY / newPointLength;

        return resultDifferential;
    }

    /// <summary>
    /// Picks the top point p2 at maxXpercent of the way from p1 to p3, above the higher end by
    /// maxYpercent of the x distance plus maxYAddition, and solves the parabola through p1, p2 and
    /// p3. Ends that share an x value give the flat line y = p1.y.
    /// </summary>
    static public void CulcParabolaCoefs(Vector2 p1, Vector2 p3, out Vector2 p2, out float a, out float b, out float c, float maxXpercent, float maxYpercent, float maxYAddition)
    {
        float dx = p3.x - p1.x;
        p2 = new Vector2(p1.x + dx * maxXpercent, Mathf.Max(p1.y, p3.y) + Mathf.Abs(dx) * maxYpercent + maxYAddition);
        float d12 = p1.x - p2.x;
        float d13 = p1.x - p3.x;
        float d23 = p2.x - p3.x;
        if (Mathf.Abs(d12) < _zero || Mathf.Abs(d13) < _zero || Mathf.Abs(d23) < _zero)
        {
            a = 0f;
            b = 0f;
            c = p1.y;
            return;
        }
        // Lagrange form of the parabola through the three points.
        float k1 = p1.y / (d12 * d13);
        float k2 = p2.y / (-d12 * d23);
        float k3 = p3.y / (d13 * d23);
        a = k1 + k2 + k3;
        b = -k1 * (p2.x + p3.x) - k2 * (p1.x + p3.x) - k3 * (p1.x + p2.x);
        c = k1 * p2.x * p3.x + k2 * p1.x * p3.x + k3 * p1.x * p2.x;
    }

    static public float Evaluate(float x, float a, float b, float c)
    {
        return a * x * x + b * x + c;
    }

    /// <summary>
    /// Approximates the arc length from p1 to p3 by summing intervalsCount straight chords. If p1
    /// and p3 share an x value, the two straight segments through p2 are used instead.
    /// intervalsCount must be positive: zero gives an infinite or NaN step.
    /// </summary>
    static public float GetCurveLength(Vector2 p1, Vector2 p2, Vector2 p3, int intervalsCount, float a, float b, float c)
    {
        // Steps toward p3 whether it lies to the right or the left of p1.
        float direction = p1.x <= p3.x ? 1 : -1;
        float d = Mathf.Abs(p1.x - p3.x) / intervalsCount;

        if(d == 0)
        {
            return Vector2.Distance(p1, p2) + Vector2.Distance(p2, p3);
        }

        float length = 0.0f;
        Vector2 prevSplinePoint = p1;
        Vector2 splinePoint = p1;

        for (int i = 0; i < intervalsCount; i++)
        {
            splinePoint.x += direction * d;
            splinePoint.y = Evaluate(splinePoint.x, a, b, c);
            length += Vector2.Distance(splinePoint, prevSplinePoint);
            prevSplinePoint.x = splinePoint.x;
            prevSplinePoint.y = splinePoint.y;
        }

        return length;
    }
}
