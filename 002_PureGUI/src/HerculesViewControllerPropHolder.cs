/*
 * Holds inspector-set prefab codes, object names, an offset, timings and curves for
 * shield-explosion and damage effects. It has no behavior of its own.
 */
using UnityEngine;

public class HerculesViewControllerPropHolder : MonoBehaviour
{
    public string ShieldExplosionEffectPrefabCode;
    public string ShieldBeforeExplosionEffectPrefabCode;
    public string DamageEffectPrefabCode;
    public string DamageFireName_part1;
    public string DamageFireName_part2;
    public string DamageParticleName;

    public Vector3 DamageEffectOffset;
    public float DamageEffectStartDelay;
    public float DamageEffectLenght;
    public AnimationCurve DamageFireTransparency;
    public AnimationCurve DamageFireScale_part1;
    public AnimationCurve DamageFireScale_part2;

    /// <summary>
    /// Uses 1.16 unless the inspector overrides it.
    /// </summary>
    public float ShieldDiactivatedTime = 1.16f;
}
