/*
 * Plots a rolling window of the latest maxPoints values through the required UILineRenderer,
 * scaled to fill this RectTransform's height, and updates the min, max and current labels plus
 * markers at the extreme points. AddPoint queues a value, UpdateLine hands the queue to Normalize,
 * and Normalize computes the positions and labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(UILineRenderer))]
public class Graph : MonoBehaviour
{
    public Text minPointText;
    public Text maxPointText;
    public Text currentPointText;

    public Image maxMarker;
    public Image minMarker;

    /// <summary>
    /// Window size; it also sets the horizontal spacing, so the line spans the full width only when
    /// the window is full.
    /// </summary>
    public int maxPoints = 50;

    private Queue<float> _queue = new Queue<float>();
    private UILineRenderer _lineRenderer;
    private RectTransform _rectTransform;

    private void Awake()
    {
        _lineRenderer = GetComponent<UILineRenderer>();
        _rectTransform = GetComponent<RectTransform>();
    }

    public void AddPoint(float point)
    {
        if (_lineRenderer == null)
        {
            return;
        }
        // The oldest point drops out once the window is full.
        if (_queue.Count == maxPoints)
        {
            _queue.Dequeue();
        }
        _queue.Enqueue(point);
        UpdateLine();
        currentPointText.text = string.Format("Current: {0:F1}", point);
    }

    private void UpdateLine()
    {
        if (_queue == null)
        {
            _queue = new Queue<float>();
        }
        _lineRenderer.UpdatePoints(Normalize(_queue.ToArray()));
    }

    private List<Vector2> Normalize(float[] points)
    {
        if (_rectTransform == null || points == null || points.Length == 0)
        {
            return new List<Vector2>();
        }
        List<float> _points = new List<float>(points);
        // Max starts at the lowest float, so it always ends at the largest value in the window.
        float max = float.MinValue;
        float min = float.MaxValue;
        float minNormalized = float.MaxValue;
        int maxIndex = 0;
        int minIndex = 0;
        for (int i = 0; i < _points.Count; i++)
        {
            if (_points[i] < min)
            {
                min = _points[i];
                minIndex = i;
            }
            if (_points[i] > max)
            {
                max = _points[i];
                maxIndex = i;
            }
        }
        for (int i = 0; i < _points.Count; i++)
        {
            // When max is positive, values become fractions of max, so the max maps to 1. For
            // example, 5 and 10 become 0.5 and 1. Otherwise values are left as they are.
            _points[i] = max > 0 ? _points[i] / max : _points[i];
            if (_points[i] < minNormalized)
            {
                minNormalized = _points[i];
            }
        }
        minPointText.text = string.Format("Min: {0:F1}", min);
        maxPointText.text = string.Format("Max: {0:F1}", max);
        // Example: a width of 500 and 50 points give 10 units per point.
        float xStep = _rectTransform.rect.width / maxPoints;
        // The normalized range maps onto the rect height; values 5 and 10 normalize to 0.5 and 1,
        // so with height 100 they plot at 0 and 100.
        float availableHeight = _points[maxIndex] - minNormalized;
        // When all values are equal the range is zero and every point sits at y 0.
        float yMultiplier = availableHeight != 0 ? _rectTransform.rect.height / availableHeight : _rectTransform.rect.height;
        List<Vector2> normalizedPoints = new List<Vector2>();
        for (int i = 0; i < _points.Count; i++)
        {
            normalizedPoints.Add(new Vector2(xStep * i, (_points[i] - minNormalized) * yMultiplier));
        }
        Vector2 maxPosition = normalizedPoints[maxIndex];
        Vector2 minPosition = normalizedPoints[minIndex];
        maxMarker.rectTransform.anchoredPosition = maxPosition;
        minMarker.rectTransform.anchoredPosition = minPosition;
        return normalizedPoints;
    }

    /// <summary>
    /// Does not redraw; the line changes on the next AddPoint.
    /// </summary>
    public void Clear()
    {
        _queue.Clear();
    }
}
