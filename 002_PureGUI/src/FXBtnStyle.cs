/*
 * Defines a ScriptableObject asset that stores a button's look and behaviour: its type, one sprite
 * and colour set for each selection state, font styles, a click-sound preset, tile and mask
 * sprites, and the drawing order of its parts. The sound preset is turned into a sound name
 * through a static dictionary. Reading LayerOrder fills in a default order first if the stored one
 * is missing or empty.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


[Serializable]
public class FXBtnStyle : ScriptableObject
{
    public enum BtnTypeENUM
    {
        SpriteSwap,
        ColorTint,
        MultiLayer
    }

    public enum BtnLayerPartENUM
    {
        Tile,
        Border,
        Text,
        Content
    }

    public enum BtnSoundPresetENUM
    {
        None,
        Default
    }

    public enum SelectionStateENUM
    {
        Normal,
        Highlighted,
        Pressed,
        Disabled
    }

    public struct BtnSubElementTransformDesc
    { 
        public bool forceUpdateTransform;
        public Vector4 offcet;
        /// <summary>
        /// Never assigned, so it holds the struct default: forceUpdateTransform is false and offcet
        /// is all zeros.
        /// </summary>
        public static BtnSubElementTransformDesc Empty;

        public BtnSubElementTransformDesc(bool in_forceUpdateTransform, Vector4 in_offcet)
        {
            forceUpdateTransform = in_forceUpdateTransform;
            offcet = in_offcet;
        }

        /// <summary>
        /// Same as the two-argument form with offcet set to Vector4.zero.
        /// </summary>
        public BtnSubElementTransformDesc(bool in_forceUpdateTransform)
        {
            forceUpdateTransform = in_forceUpdateTransform;
            offcet = Vector4.zero;
        }
    };


    public const string PART_BORDER_NAME = "border";
    public const string PART_BACKGROUND_MASK_NAME = "bkg_mask";
    public const string PART_BACKGROUND_TILE_NAME = "bkg_tile";
    public const string PART_TEXT_NAME = "Text";
    public const string PART_OFFSET_COLLIDER_NAME = "offset_collider";

    /// <summary>
    /// The None preset maps to an empty string rather than being left out, so every enum value has
    /// an entry.
    /// </summary>
    public static readonly Dictionary<BtnSoundPresetENUM, string> BtnSoundNameByPreset = new Dictionary<BtnSoundPresetENUM,string>
    {
        { BtnSoundPresetENUM.None, string.Empty },
        { BtnSoundPresetENUM.Default, "button_click" },
    };

    
    public BtnTypeENUM BtnType;

    public bool UseTextField;

    public bool UseSpesialContainer;

    public FXBtnStateDescBase NormalState;

    public FXBtnStateDescBase HiglightedState;

    public FXBtnStateDescBase PressedState;

    public FXBtnStateDescBase DisabledState;

    public FxFontStyle FxFontStyleCommonState;

    public FxFontStyle FxFontStyleDisableState;

    /// <summary>
    /// Defaults to the Default preset, whose entry in BtnSoundNameByPreset is "button_click".
    /// </summary>
    public BtnSoundPresetENUM BtnSoundPreset = BtnSoundPresetENUM.Default;
    public string BtnSoundNameOverride;

    public bool UseTileBack = true;
    public bool StretchedBtn = true;

    public float PressedStateOffset;

    public Vector4 TileTransformRectOffset = new Vector4(0,0,0,0);

    public UnityEngine.AnimatorOverrideController OverrideController
    {
        get
        { 
            return m_overrideController;
        }
        set
        {
            m_overrideController = value;
        }
    }

    /// <summary>
    /// The serialized backing field is what the asset stores; OverrideController only reads and
    /// writes it.
    /// </summary>
    [SerializeField] private UnityEngine.AnimatorOverrideController m_overrideController;

    
    public Sprite TileSprite;
    public Sprite MaskSprite;

    [SerializeField] private BtnLayerPartENUM[] m_layerOrder;

    /// <summary>
    /// The setter stores any array as given, even null or empty. The next read through the getter
    /// then replaces it with the default order.
    /// </summary>
    public BtnLayerPartENUM[] LayerOrder { get { TryValidateLayers(); return m_layerOrder;  } set { m_layerOrder = value; } }

    private void TryValidateLayers()
    {
        if (m_layerOrder == null || m_layerOrder.Length == 0)
        {
            // Enum.GetValues lists the values in order of their underlying numbers, giving Tile,
            // Border, Text, Content. The array is kept in the field, so later reads return that
            // same instance.
            m_layerOrder = System.Enum.GetValues(typeof(BtnLayerPartENUM)) as BtnLayerPartENUM[];
        }
    }
}

[Serializable]
public class FXBtnStateDescBase
{
    public Sprite MainSprite;
    /// <summary>
    /// Both colours start as white unless a state sets them.
    /// </summary>
    public Color  MainColor  = Color.white;

    public Color BorderColor = Color.white;
}
