/*
 * Reports its own enable and disable to a DefenceBuildingEffectControllerBase on a configured
 * object, through AttackTransformStrobe with the chosen strobe type; the flag is true only on
 * disable.
 */
using UnityEngine;

public class DefenceBuildingEffectAttackStrobe : MonoBehaviour
{
public GameObject m_DefenceBuildingEffectControllerBaseObj;
public DefenceBuildingEffectControllerBase.STROBE_TYPE_ENUM StrobeTypeAttack;
DefenceBuildingEffectControllerBase m_DefenceBuildingEffectControllerBase;
bool m_isInit;

void OnEnable()
{
TryInit();
m_DefenceBuildingEffectControllerBase.AttackTransformStrobe(StrobeTypeAttack, false);
}

void OnDisable()
{
TryInit();
m_DefenceBuildingEffectControllerBase.AttackTransformStrobe(StrobeTypeAttack, true);
}

void TryInit()
{
// The component lookup runs once, even if it found nothing.
if (m_isInit)
{
return;
}
m_isInit = true;
m_DefenceBuildingEffectControllerBase = m_DefenceBuildingEffectControllerBaseObj.GetComponent<DefenceBuildingEffectControllerBase>();
}
}
