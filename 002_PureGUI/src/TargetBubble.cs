/*
 * Holds per-size scales for a bubble, set in the constructor for sizes 1 to 5, plus a default
 * scale, an offset and a curve.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetBubble : MonoBehaviour
{
    public AnimationCurve Curve;
    public Vector3 Offset;
    public Vector3 DefaultScale;

    public Dictionary<int, Vector3> TargetsScales;
    
    public TargetBubble()
    {
        this.Offset = new Vector3(0, 1, 0);
        this.DefaultScale = new Vector3(0.010f, 0.010f, 0.010f);
        this.TargetsScales = new Dictionary<int, Vector3>
        {
            {1, new Vector3(0.010f, 0.010f, 0.010f)},
            {2, new Vector3(0.010f, 0.010f, 0.010f)},
            {3, new Vector3(0.009f, 0.009f, 0.009f)},
            {4, new Vector3(0.008f, 0.008f, 0.008f)},
            {5, new Vector3(0.008f, 0.008f, 0.008f)}
        };
    }

    public Vector3 GetScaleBySize(int size)
    {
        // Looks up size in TargetsScales and passes DefaultScale as the fallback value.
        return DictionaryUtils.GetValueOrDefault(this.TargetsScales, size, DefaultScale);
    }
}
