/*
 * Grows or shrinks a pair of arm shields depending on a wrath flag, and switches the hero's color
 * mode with that flag. Each Update moves m_currentShieldValue toward 1 or 0 at
 * ShildScaleSpeedInSecond per second. SetEffectValue shows the shield objects while the value is
 * above 0 and scales them from two curves. SetWrathStateForGuiRender jumps straight to the end
 * value and mutes sounds until the next disable. TryInit caches the shield transforms and hides
 * them before first use.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class KratosHeroViewController : EffectsControllerBase {
    private const string KRATOS_SPEC_SOUND_01 = "2000.activation";
    private const string KRATOS_SPEC_SOUND_02 = "2200.activation";

    public HeroColorController HeroColor;
    public GameObject ArmShieldObjLeft;
    public GameObject ArmShieldObjRight;
    public GameObject ArmEnergyShieldObjLeft;
    public GameObject ArmEnergyShieldObjRight;

    public AnimationCurve LocalShieldScaleCurveX;
    public AnimationCurve LocalShieldScaleCurveZ;
    
    public float ShildScaleSpeedInSecond = 0.5f;

	private Transform m_armShieldTransformLeft;
	private Transform m_armShieldTransformRight;
	private bool m_isInit = false;
	
	
	private void OnEnable() {
		// Flipping the flag and then passing its negation restores the original value through
		// SetWrathState. This defeats its early-out so the color mode is reapplied. For example,
		// false becomes true, then SetWrathState(false) sets it back and reapplies color.
		m_wrathStateEnable = !m_wrathStateEnable;
		SetWrathState(!m_wrathStateEnable);
	}

    private void OnDisable() {
        SetWrathState(false);
        m_setupForGuiRender = false;
	}

	/// <summary>
	/// This field is static, so the alternation between the two sounds is shared by every instance.
	/// </summary>
	private static bool ActiveFirstSound = true;
	private void Play3DSound() {
		if(m_setupForGuiRender) return;
		ActiveFirstSound = !ActiveFirstSound;
		string soundName = (ActiveFirstSound == false) ? KRATOS_SPEC_SOUND_02 : KRATOS_SPEC_SOUND_01;
		DarkTonic.MasterAudio.MasterAudioHelper.Play3DSound(soundName, this.transform);
	}

    private bool m_wrathStateEnable;
    private bool m_setupForGuiRender;
	private void Update() {
		TryInit();
		float deltaTime = Time.deltaTime;
		float newValue = m_currentShieldValue;
        if(m_wrathStateEnable) {
            // For example, at 0.5 per second, 0.1 s adds 0.05, so a full ramp from 0 to 1 takes 2
            // s.
            newValue += deltaTime * ShildScaleSpeedInSecond;
            if (newValue > 1f) { newValue = 1f; }
        } else {
            newValue -= deltaTime * ShildScaleSpeedInSecond;
            if(newValue < 0f) { newValue = 0f; }
        }
        SetEffectValue(newValue);
        return;
	}

	private float m_currentShieldValue;
    private void SetEffectValue(float in_value) {
        // Once resting at 0 or 1, Update passes the same value and nothing is reapplied.
        if (m_currentShieldValue == in_value) { return; }
        m_currentShieldValue = in_value;

        // Objects are shown when the value rises above 0 and hidden when it reaches 0, so scaling
        // only runs while they are visible.
        if (m_effectObjectEnable == false && in_value > 0f) { SetActiveForEffectObjects(true); }
        if (m_effectObjectEnable == true && in_value <= 0f) { SetActiveForEffectObjects(false); }

        if (m_effectObjectEnable == true) {
            float scaleX = LocalShieldScaleCurveX.Evaluate(in_value);
            // Only X and Z follow the curves; Y stays at 1.
            Vector3 currentEffectGroupScale = new Vector3(scaleX, 1f, LocalShieldScaleCurveZ.Evaluate(in_value));
            m_armShieldTransformLeft.localScale = currentEffectGroupScale;
            m_armShieldTransformRight.localScale = currentEffectGroupScale;
        }
    }

    private bool m_effectObjectEnable = false;

    private void SetActiveForEffectObjects(bool in_isActive) {
        m_effectObjectEnable = in_isActive;
		ArmShieldObjLeft.SetActive(in_isActive);
		ArmShieldObjRight.SetActive(in_isActive);
    }

    public void SetWrathState(bool in_wrathStateEnable) {
        if(m_wrathStateEnable == in_wrathStateEnable) {
            return;
        }
        m_wrathStateEnable = in_wrathStateEnable;
        
        TryInit();

        HeroColor.SetColorMode(m_wrathStateEnable);
    }

    public void SetWrathStateForGuiRender(bool in_wrathStateEnable) {
        ArmEnergyShieldObjLeft.GetComponent<LendBridgePlainRender>().SetUpdateTimerUsageSource(true);
        ArmEnergyShieldObjRight.GetComponent<LendBridgePlainRender>().SetUpdateTimerUsageSource(true);
        // This flag makes Play3DSound skip playback until OnDisable clears it.
        m_setupForGuiRender = true;
        SetWrathState(in_wrathStateEnable);
        // The value is set directly to the end state, bypassing Update's gradual ramp.
        if(in_wrathStateEnable) {
            SetEffectValue(1f);
        } else {
            SetEffectValue(0f);
        }
    }
	
	private void TryInit() {
		if(m_isInit) { return; }
		m_isInit = true;

		m_armShieldTransformLeft = ArmShieldObjLeft.transform;
		m_armShieldTransformRight = ArmShieldObjRight.transform;

		// Hiding the shields here also sets m_effectObjectEnable false, so the first positive
		// value makes them visible.
		SetActiveForEffectObjects(false);
	}
}
