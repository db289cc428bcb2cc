/*
 * Adds only a body transform field to the effects controller base.
 */
using UnityEngine;


public class SeeresOrbViewController : EffectsControllerBase
{
    public Transform BodyTransform;
}
