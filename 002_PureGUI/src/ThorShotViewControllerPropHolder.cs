/*
 * Inspector settings for the Thor shot: phase timings, the target sweep's size and depth curve,
 * ray width and texture scroll, and prefab sets chosen by EffectPartsIndex.
 */
using System;
using UnityEngine;

public class ThorShotViewControllerPropHolder : MonoBehaviour
{
    public Vector2 TargetPatternDimension;
    public AnimationCurve TargetMoveCurveY;
    public float StartFireDelay;
    public float FireTimeLenght;
    public AnimationCurve RayScaleWhileFireCurve;
    public float InlineShapeScale = 1f;
    public float OutlineShapeScale = 1f;
    public float InlineShapeMoveSpeed = 1f;
    public float OutlineShapeMoveSpeed = 1f;

    public ThorShotEffectParts[] ThorShotEffectPartsArray = null;
    
}


[Serializable]
public class ThorShotEffectParts
{
    public GameObject Ray;
    public Vector3 RayOffset;
    public GameObject TargetFire;
    public GameObject TargetBlink;
}
