/*
 * Asset data listing, for each material effect type, pairs of a source shader and the variant
 * shader it maps to.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialEffectsShaderMapHolder : ScriptableObject {

    [System.Serializable]
    public class ShaderPair {
        public Shader SourceShader;
        public Shader VariantShader;
    };

    [System.Serializable]
    public class ShaderPairMapForEffectType {
        public GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM EffectType;
        public ShaderPair[] ShaderPairsArray;
    };

    public List<ShaderPairMapForEffectType> ElementsList;

}
