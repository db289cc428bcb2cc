/*
 * Inspector settings for damage reactions: tilt and jolt parameters for buildings, damage
 * amplification entries, and shader pairs plus a color for the unit flash highlight. The building
 * controller reads JoltingTimeSec and both noise curves, and the unit controller reads FlashColor.
 */
using UnityEngine;
using System;

public class UniversalDamageHolder : MonoBehaviour
{
    [Serializable]
    public class UniversalDamageBuildingSetup
    {
        public int Code;
        public string DamageEffectName;
        /// <summary>
        /// The building controller uses this as the length of its decaying amplitude animation.
        /// </summary>
        public float RecoveryTimeSec = 1.0f;
        public float MaxPower = 0.1f;
        public float MinPower = 0.01f;
        public float JoltingPowerFactor = 1.0f;
        /// <summary>
        /// The building controller splits normalized health from 0 to 1 into HealthPointStepCount +
        /// 1 equal bands.
        /// </summary>
        public int HealthPointStepCount = 2;
    }

    [Serializable]
    public class UniversalDamageAmpSetup
    {
        public int Code;
        public float DamageAmp;
    }

    [Serializable]
    public class FlashShaderPair
    {
        public Shader SourceShader;
        public Shader FlashVariantShader;
    }

    public AnimationCurve JoltingCurveNoiseX;
    public AnimationCurve JoltingCurveNoiseY;
    public float JoltingTimeSec = 0.5f;

    public UniversalDamageBuildingSetup StandartBuildingSetup;
    public UniversalDamageBuildingSetup[] SpecialBuildingSetupByCodeArray;
    public UniversalDamageBuildingSetup[] SpecialBuildingSetupByClassIDArray;
    public UniversalDamageAmpSetup[] SpecialDamageAmpSetupByClassIDArray;

    public float StandartDamageAmp = 0.5f;
    public bool IsPositionOffsetAnimation;
    
    //  FLASH HIGHLIGHT
    public FlashShaderPair[] FlashShaderPairArray;
    public Color FlashColor;
}
