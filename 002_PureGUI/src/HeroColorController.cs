/*
 * Switches a hero between normal and wrath looks by writing colors into MaterialPropertyBlocks on
 * a skin renderer and an optional highlight renderer, so the materials themselves are not edited.
 * Both blocks are created lazily on the first call and reused afterwards.
 */
using System;
using UnityEngine;
[System.Serializable]
public class HeroColorController
{
    public bool         UseSkinWrathRimColor;
    public Color        HeroSkinWrathRimColor;
    public Renderer     HeroSkinRenderer;

    public Color        HiglightWrathColor;
    public Color        HiglightNormalColor;
    public Renderer     HiglightRenderer;

    bool m_isInit;
    MaterialPropertyBlock m_skinPropBlock;
    MaterialPropertyBlock m_higlightPropBlock;

    public void SetColorMode(bool in_isWrath)
    {
        SetSkinRimColorMode(in_isWrath);
        SetHiglightColorMode(in_isWrath);
    }

    void SetSkinRimColorMode(bool in_isWrath)
    {
        TryInit();
        if (UseSkinWrathRimColor)
        {
            // Outside wrath, the rim color is set to white with zero alpha. With
            // UseSkinWrathRimColor on, HeroSkinRenderer must be assigned, because it is used
            // without a check.
            m_skinPropBlock.SetColor(ShaderPropertyIDHolder.Color, in_isWrath ? HeroSkinWrathRimColor : new Color(1, 1, 1, 0));
            HeroSkinRenderer.SetPropertyBlock(m_skinPropBlock);
        }
    }
    void SetHiglightColorMode(bool in_isWrath)
    {
        TryInit();
        // If no highlight renderer is assigned, only the highlight color is skipped; the skin rim
        // is already applied.
        if(HiglightRenderer == null)
        {
            return;
        }
        m_higlightPropBlock.SetColor(ShaderPropertyIDHolder.TintColor, in_isWrath ? HiglightWrathColor : HiglightNormalColor);
        HiglightRenderer.SetPropertyBlock(m_higlightPropBlock);
    }

    void TryInit()
    {
        if (m_isInit)
        {
            return;
        }
        m_isInit = true;
        m_skinPropBlock = new MaterialPropertyBlock();
        m_higlightPropBlock = new MaterialPropertyBlock();
    }
}
