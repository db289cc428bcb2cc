/*
 * Flashes a unit's renderers when it is hit. TryInitImpl asks GameObjectMaterialSwitchMgr for
 * highlight clones of the unit's materials, swaps each clone's shader for its flash variant, and
 * builds a 0.5-second amplitude animation. Each frame the highlight color follows that animation's
 * value, and completion sets it to 0. OnDisableImpl removes the highlight materials.
 */
using System.Collections.Generic;
using UnityEngine;

public class UniversalDamageViewControllerForUnit : UniversalDamageViewControllerBase
{
    //  FLASH HIGHLIGHT
    private MaterialPropertyBlock m_matPropBlock;
    private HashSet<GameObjectMaterialSwitchMgr.EffectChangeHolder> m_holderSet;
    private Color m_flashColor;
    /// <summary>
    /// When true, SetHiglightForRenderers ignores the animation and applies a fixed
    /// half-transparent red.
    /// </summary>
    public static bool TEST = false;

    protected override void OnDisableImpl()
    {
        SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.RemoveEffectMaterialFromGameObject(gameObject, GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.HIGHLIGHT);
    }

    protected override void UpdateImpl()
    {
        
        SetHiglightForRenderers(m_damageAmplitudeAnimation.CurrentValue);
    }

    protected override void SetDamageImpl(Vector3 in_damageDirection, float in_damagePower, float in_normalizedHpLeft)
    {
        SetHiglightForRenderers(1f);
    }

    protected override void TryInitImpl()
    {
        m_holderSet = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.SetupMaterialEffectToGameObject(gameObject, GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.HIGHLIGHT);

        Dictionary<Shader, Shader> shaderReplaceDictionary = SubsystemMgrBase<UniversalDamageMgr>.instance.GetFlashShaderPairDictionary();

        if (m_holderSet != null && m_holderSet.Count>0)
        {
            foreach(var holder in m_holderSet)
            {
                Shader holderMaterialShader = holder.currentCloneEffectMaterial.shader;
                // Each highlight shader must have an entry in the flash shader dictionary, since
                // the indexer throws otherwise.
                holder.currentCloneEffectMaterial.shader = shaderReplaceDictionary[holderMaterialShader];
            }
        }

        m_flashColor = SubsystemMgrBase<UniversalDamageMgr>.instance.GetHolder().FlashColor;

        m_damageAmplitudeAnimation = new AnimationControllerEasingIn(0.5f, AnimationControllerValueBase.LOOP_MODE.ONCE, EasingType.Cubic);
        m_damageAmplitudeAnimation.IsReverseAnimation = true;
    }

    protected override void OnDamageAnimationCompliteImpl()
    {
        SetHiglightForRenderers(0f);
    }

    private void SetHiglightForRenderers(float in_value)
    {
        InitPropBlock();

        if (TEST)
        {
            SetHiglightForRenderersTEST(0.5f,new Color(1f,0f,0f,0.5f));
            return;
        }

        // A value of 1 gives white at alpha 1, 0 gives FlashColor at alpha 0, and 0.5 gives the
        // midpoint of the two at alpha 0.5.
        Color col = Color.LerpUnclamped(m_flashColor, Color.white, in_value);
        col.a = in_value;
        // One shared block goes to every highlight renderer, so all parts of the unit flash
        // together.
        m_matPropBlock.SetColor(ShaderPropertyIDHolder.Color, col);

        if (m_holderSet!=null && m_holderSet.Count > 0)
        {
            foreach (var holder in m_holderSet)
            {
                holder.renderer.SetPropertyBlock(m_matPropBlock);
            }
        }
    }

    private void InitPropBlock()
    {
        if (m_matPropBlock == null)
        {
            m_matPropBlock = new MaterialPropertyBlock();
        }
    }

    public void SetHiglightForRenderersTEST(float in_value,Color color)
    {
        // Runs initialization directly, so it works on a unit that has not been hit yet.
        // LerpUnclamped between a color and itself returns that color, so only the alpha follows
        // in_value.
        TryInitImpl();
        InitPropBlock();

        Color col = Color.LerpUnclamped(color, color, in_value);
        col.a = in_value;
        m_matPropBlock.SetColor(ShaderPropertyIDHolder.Color, col);

        if (m_holderSet!=null && m_holderSet.Count > 0)
        {
            foreach (var holder in m_holderSet)
            {
                holder.renderer.SetPropertyBlock(m_matPropBlock);
            }
        }
    }
}
