/*
 * Switches groups of shared materials between their own shader and a snow shader. Turning snow on
 * for a pair stores the base material's current shader and swaps in the snow variant's shader. It
 * also copies the variant's gradient texture, overlay texture and overlay tiling/offset vector
 * onto the base. Turning it off restores only the stored shader. Because BaseSharedMaterial is a
 * shared asset, every renderer using it changes at once. A per-pair flag makes repeated calls in
 * either direction do nothing, and the two arrays are switched independently.
 */
using UnityEngine;

public class SnowShaderSetter : MonoBehaviour
{
    [System.Serializable]
    public class SnowMaterialPair
    {
        public Material BaseSharedMaterial;
        public Material SnowVariantMaterial;

        /// <summary>
        /// Runtime-only state, not saved with the component, so every pair starts in the non-snow
        /// state after loading.
        /// </summary>
        [System.NonSerialized]
        public bool isSnowShaderNow = false;
        /// <summary>
        /// Holds the base material's shader from before the swap; it is needed to switch back.
        /// </summary>
        [System.NonSerialized]
        public Shader baseSharedMaterialStartShader = null;
    }

    private const string SNOW_GRADIENT_TEXTURE_NAME = "_GradientTex";
    private const string SNOW_OVERLAY_TEXTURE_NAME = "_OverlaySnowTex";
    /// <summary>
    /// The _ST suffix is Unity's naming for a texture's tiling (xy) and offset (zw) vector.
    /// </summary>
    private const string SNOW_OVERLAY_TEXTRANSFORM_NAME = "_OverlaySnowTex_ST";
    

    public SnowMaterialPair[] HyperionAsteroidSnowMaterialPairArray;
    public SnowMaterialPair[] LocalMapSnowMaterialPairArray;

    private bool m_isInit = false;

    private int m_snowGradientTexPropID = -1;
    private int m_snowOverlayTexPropID = -1;
    private int m_snowOverlayTexTransformPropID = -1;

    /// <summary>
    /// When false, both public setters return without touching any material.
    /// </summary>
    private bool m_availableByDefine = true;

    #region API
    public void SetHyperionAsteroidSnowMat(bool in_enable)
    {
        if(!m_availableByDefine)
            return;

        if(in_enable)
        {
            ChangeShadersToSnow(HyperionAsteroidSnowMaterialPairArray);
        }else
        {
            ChangeBackShaders(HyperionAsteroidSnowMaterialPairArray);
        }
    }

    public void SetLocalMapSnowMat(bool in_enable)
    {
        if(!m_availableByDefine)
            return;

        if(in_enable)
        {
            ChangeShadersToSnow(LocalMapSnowMaterialPairArray);
        }else
        {
            ChangeBackShaders(LocalMapSnowMaterialPairArray);
        }
    }
    #endregion

    #region INTERNAL LOGIC
    /// <summary>
    /// Property IDs are looked up once and cached for the texture and vector copies.
    /// </summary>
    private void TryInit()
    {
        if(m_isInit)
            return;
        
        m_isInit = true;
        
        m_snowGradientTexPropID = Shader.PropertyToID(SNOW_GRADIENT_TEXTURE_NAME);
        m_snowOverlayTexPropID = Shader.PropertyToID(SNOW_OVERLAY_TEXTURE_NAME);
        m_snowOverlayTexTransformPropID = Shader.PropertyToID(SNOW_OVERLAY_TEXTRANSFORM_NAME);
    }

    private void ChangeShadersToSnow(SnowMaterialPair[] in_snowMaterialPairArray)
    {
        TryInit();
        for(int i = 0; i < in_snowMaterialPairArray.Length; i++)
        {
            SnowMaterialPair snowMaterialUnit = in_snowMaterialPairArray[i];
            if(snowMaterialUnit == null)
                continue;

            if(snowMaterialUnit.BaseSharedMaterial == null
               || snowMaterialUnit.SnowVariantMaterial == null)
            {
                continue;
            }

            // Skipping pairs already in snow keeps the stored start shader from being overwritten
            // with the snow shader.
            if(snowMaterialUnit.isSnowShaderNow)
                continue;

            snowMaterialUnit.isSnowShaderNow = true;
            // Stored before the shader assignment below; in the other order the snow shader would
            // be saved as the original.
            snowMaterialUnit.baseSharedMaterialStartShader = snowMaterialUnit.BaseSharedMaterial.shader;

            Material baseSharedMaterial = snowMaterialUnit.BaseSharedMaterial;
            Material snowVariantMaterial = snowMaterialUnit.SnowVariantMaterial;

            baseSharedMaterial.shader = snowVariantMaterial.shader;
            // These textures and the vector stay on the base material after switching back,
            // because ChangeBackShaders restores only the shader.
            baseSharedMaterial.SetTexture(m_snowGradientTexPropID, snowVariantMaterial.GetTexture(m_snowGradientTexPropID));
            baseSharedMaterial.SetTexture(m_snowOverlayTexPropID, snowVariantMaterial.GetTexture(m_snowOverlayTexPropID));
            baseSharedMaterial.SetVector(m_snowOverlayTexTransformPropID, snowVariantMaterial.GetVector(m_snowOverlayTexTransformPropID));
        }
    }

    private void ChangeBackShaders(SnowMaterialPair[] in_snowMaterialPairArray)
    {
        // No TryInit here, because restoring uses no property IDs.
        for(int i = 0; i < in_snowMaterialPairArray.Length; i++)
        {
            SnowMaterialPair snowMaterialUnit = in_snowMaterialPairArray[i];
            if(snowMaterialUnit == null)
                continue;
            
            if(snowMaterialUnit.BaseSharedMaterial == null
               || snowMaterialUnit.SnowVariantMaterial == null)
            {
                continue;
            }
            
            // Only pairs switched by ChangeShadersToSnow are restored, so a base material is never
            // given the null stored shader.
            if(!snowMaterialUnit.isSnowShaderNow)
                continue;

            snowMaterialUnit.isSnowShaderNow = false;

            snowMaterialUnit.BaseSharedMaterial.shader = snowMaterialUnit.baseSharedMaterialStartShader;

            snowMaterialUnit.baseSharedMaterialStartShader = null;
        }
    }
    #endregion
}
