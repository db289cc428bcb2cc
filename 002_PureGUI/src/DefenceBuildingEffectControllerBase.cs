/*
 * Strobe modes, and an AttackTransformStrobe hook that does nothing unless a subclass overrides
 * it.
 */
using UnityEngine;

public class DefenceBuildingEffectControllerBase : MonoBehaviour
{
public enum STROBE_TYPE_ENUM
{
Continuous,
EveryAttack,
Targeting
}

public virtual void AttackTransformStrobe(STROBE_TYPE_ENUM in_strobeType, bool in_isOnDisable)
{
}
}
