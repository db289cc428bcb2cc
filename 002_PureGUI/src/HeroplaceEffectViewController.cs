/*
 * Shows a heal, upgrade or sleep effect at a hero place. The first SetupEffectType call
 * instantiates EffectGroup under EffectParentTransform, and later calls reuse that instance. Each
 * call toggles the instance, enables only the particle object that matches the state, and tints
 * both circle particles with that state's color from the holder.
 */
using UnityEngine;

public class HeroplaceEffectViewController : MonoBehaviour 
{
    public enum HeroplaceEffectStateEnum
    {
        DISABLE, HEAL, UPGRADE, SLEEP
    }

    public GameObject EffectGroup;
    public Transform EffectParentTransform;

    GameObject m_effectObject;
    HeroplaceEffectTransformHolder m_effectTransformHolder;
    bool m_isInit;
    HeroplaceEffectStateEnum m_currentEffectState = HeroplaceEffectStateEnum.DISABLE;
    Color m_mainColor;

    public void SetupEffectType(HeroplaceEffectStateEnum in_effectState) {
        TryInit();
        // Returns without changing anything while no effect instance exists.
        if (m_effectObject == null) {
            return;
        }

        m_currentEffectState = in_effectState;
        bool isEffectActive = m_currentEffectState != HeroplaceEffectStateEnum.DISABLE;
        // DISABLE hides the whole instance and leaves the per-state objects and colors as they
        // were.
        m_effectObject.SetActive(isEffectActive);
        if (isEffectActive) {
            switch (m_currentEffectState) {
                case HeroplaceEffectStateEnum.HEAL:
                    m_mainColor = m_effectTransformHolder.HealColor;
                    break;
                case HeroplaceEffectStateEnum.UPGRADE:
                    m_mainColor = m_effectTransformHolder.UpgradeColor;
                    break;
                case HeroplaceEffectStateEnum.SLEEP:
                    m_mainColor = m_effectTransformHolder.SleepColor;
                    break;
            }

            m_effectTransformHolder.HealParticleObj.SetActive(HeroplaceEffectStateEnum.HEAL == m_currentEffectState);
            m_effectTransformHolder.UpgradeParticleObj.SetActive(HeroplaceEffectStateEnum.UPGRADE == m_currentEffectState);
            m_effectTransformHolder.SleepParticleObj.SetActive(HeroplaceEffectStateEnum.SLEEP == m_currentEffectState);

            // Both circles share the state color; for example, SLEEP tints both with SleepColor.
            m_effectTransformHolder.PlateCircleParticle.startColor = m_mainColor;
            m_effectTransformHolder.UpCircleParticle.startColor = m_mainColor;
        }
    }

    void TryInit() {
        if(m_isInit) {
            return;
        }
        // The flag is set before instantiating, so instantiation is attempted at most once per
        // controller.
        m_isInit = true;

        GameObject effectObj = (GameObject)GameObject.Instantiate(EffectGroup);
        effectObj.transform.parent = EffectParentTransform;
        // Resetting the local transform makes the effect sit exactly on the parent.
        effectObj.transform.localRotation = Quaternion.identity;
        effectObj.transform.localScale = Vector3.one;
        effectObj.transform.localPosition = Vector3.zero;

        m_effectObject = effectObj;
        // The prefab root must carry HeroplaceEffectTransformHolder, because SetupEffectType uses
        // it without a check.
        m_effectTransformHolder = effectObj.GetComponent<HeroplaceEffectTransformHolder>();
    }
}
