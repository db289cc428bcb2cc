/*
 * Shows a graded damage look by turning on a leading run of the DamageEffects transforms in
 * proportion to a damage value, and remembers the current level so a repeated call with the same
 * level does no work.
 */
using UnityEngine;

public class DamageProperties : MonoBehaviour {
    public Transform[] DamageEffects;

    private int m_currentDamageLevel;

    public void TurnOffAllEffectTransforms() {
        // Resetting the level to 0 makes the next call with any nonzero level apply its effects
        // again.
        m_currentDamageLevel = 0;
        if (DamageEffects != null) {
            foreach (Transform t in DamageEffects) {
                t.gameObject.SetActive(false);
            }
        }
    }

    public void TurnOnEffectsByValue(float in_value) {
        if (DamageEffects != null) {
            if (in_value < 0) {
                in_value = 0;
            }

            // The value range is split into Length + 1 bands so that level 0 shows nothing; e.g.
            // with 3 effects and value 0.5, floor(0.5 * 4) = 2 turns on the first two, and a value
            // of 1 or more is clamped to all 3.
            int intervals = DamageEffects.Length + 1;
            int effectIndex = Mathf.Min(Mathf.FloorToInt(in_value * intervals), DamageEffects.Length);

            if (effectIndex != m_currentDamageLevel) {
                m_currentDamageLevel = effectIndex;
                for (int i = 0; i < effectIndex; i++) {
                    DamageEffects[i].gameObject.SetActive(true);
                }

                for (int i = effectIndex; i < DamageEffects.Length; i++) {
                    DamageEffects[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
