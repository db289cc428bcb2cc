/*
 * Configures a horizontal row holding an optional icon and a text counter, to show either a plain
 * string, a Cost, or a string paired with a resource or crystal icon. Every public Setup call
 * begins with ResetAll, which on first use captures the counter's font style and the group's
 * spacing, then restores them, clears the text and hides the icon. After that, the icon is looked
 * up through FormUtility with the two IconSetup mappings, a font style is applied, and
 * SetupPositions orders the counter group and picks the pivot from the alignment. The alignment
 * and side are remembered so that SetFontStyle can reapply the layout after a style change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UIIconValueCostCounter : HorizontalLayoutGroup
{
    [HideInInspector]
    public Image Icon;
    [HideInInspector]
    public FxText ValueCounter;
    
    [HideInInspector]
    public HorizontalLayoutGroup CounterGroup;
    [HideInInspector]
    public Image CounterBack;
    [HideInInspector]
    public int CounterBackOverSize = 16;
    [HideInInspector]
    public float IconsScale = 1.0f;

    /// <summary>
    /// Written by SetupPositions, reset by ResetAll, and read back by SetFontStyle so a style
    /// change keeps the last layout.
    /// </summary>
    private bool _lastSetIconFromRight = true;
    private TextAnchor _lastSetCounterAlignment = TextAnchor.MiddleCenter;
    /// <summary>
    /// Captured once by RememberInitialSettings; the spacing is nullable so that a captured spacing
    /// of 0 still counts as remembered.
    /// </summary>
    private FxFontStyle _defaultFontStyle;
    private float? _defaultSpacing;

    public FxFontStyle mineralFontStyle;
    public FxFontStyle uraniumFontStyle;
    public FxFontStyle goldOreFontStyle;
    public FxFontStyle spiceFontStyle;
    
    /// <summary>
    /// Keys missing from these mappings give an icon height of 0 in ControlIconSize.
    /// </summary>
    public Dictionary<ResourceType, IconSetup> ResourceIconsSetupMapping = GlobalConstants.UIResourcesIconsDefault;
    public Dictionary<CrystalType, IconSetup> CystalsIconsSetupMapping = GlobalConstants.UICrystallsIconsDefault;
    
    protected override void Awake()
    {
        base.Awake();
        FormUtility.SwitchOffRaycastTarget(gameObject);
    }
    
    public void SetupText(string value, FxFontStyle fontStyle = null)
    {
        // ResetAll runs before the empty check, so an empty value leaves a cleared counter with no
        // icon rather than the previous content.
        ResetAll();
        
        if(String.IsNullOrEmpty(value))
            return;

        SetCounterFontStyle(fontStyle);

        // No icon is shown in text-only mode, so the gap is dropped; the next ResetAll restores
        // the captured spacing.
        spacing = 0;
        ValueCounter.text = value;
    }

    public void SetupCost<T>(T value, 
        FxFontStyle fontStyle = null, 
        bool iconFromRight = true, 
        TextAnchor counterAlignment = TextAnchor.MiddleCenter) where T : Cost
    {
        ResetAll();
        
        // A null cost leaves the counter in the cleared state produced by ResetAll.
        if (value == null)
            return;
        
        SetupIconAndCounter(value, fontStyle);
        
        SetupPositions(counterAlignment, iconFromRight);
    }
    
    public void SetupTextAndIcon(string value, 
            ResourceType resourceTypeIcon,
            FxFontStyle fontStyle = null, 
            bool iconFromRight = true,
            TextAnchor counterAlignment = TextAnchor.MiddleCenter)
    {
        ResetAll();
        
        if(String.IsNullOrEmpty(value))
            return;

        SetupIconAndCounter(value, resourceTypeIcon, fontStyle);

        SetupPositions(counterAlignment, iconFromRight);
    }
    
    public void SetupTextAndIcon(string value, 
        CrystalType crystalTypeIcon,
        FxFontStyle fontStyle = null, 
        bool iconFromRight = true,
        TextAnchor counterAlignment = TextAnchor.MiddleCenter)
    {
        ResetAll();
        
        if(String.IsNullOrEmpty(value))
            return;

        SetupIconAndCounter(value, crystalTypeIcon, fontStyle);

        SetupPositions(counterAlignment, iconFromRight);
    }
    
    /// <summary>
    /// Applies the per-resource style only when one is assigned and differs from the current one;
    /// resource types not listed here keep whatever style the counter already has.
    /// </summary>
    void SetResourceTextStyle(ResourceType resource)
    {
        switch (resource)
        {
            case ResourceType.minerals:
                if(mineralFontStyle != null && ValueCounter.FxFontStyle != mineralFontStyle)
                    ValueCounter.FxFontStyle = mineralFontStyle;
                break;
            case ResourceType.uranium:
                if(uraniumFontStyle != null && ValueCounter.FxFontStyle != uraniumFontStyle)
                    ValueCounter.FxFontStyle = uraniumFontStyle;
                break;
            case ResourceType.gold_ore:
                if(goldOreFontStyle != null && ValueCounter.FxFontStyle != goldOreFontStyle)
                    ValueCounter.FxFontStyle = goldOreFontStyle;
                break;
            case ResourceType.spice:
                if(spiceFontStyle != null && ValueCounter.FxFontStyle != spiceFontStyle)
                    ValueCounter.FxFontStyle = spiceFontStyle;
                break;
        }
    }
    
    void SetupIconAndCounter<T>(T value, FxFontStyle fontStyle) where T : Cost
    {
        if (value == null)
            return;
        
        // CostType picks the icon overload; any other cost type leaves the icon hidden, as
        // ResetAll left it.
        if ((value.CostType == typeof(ResourceType)))
            SetIconFromAtlas((ResourceType)value.GetCostTypeValue());
        
        if ((value.CostType == typeof(CrystalType)))
            SetIconFromAtlas((CrystalType)value.GetCostTypeValue());
        
        SetCounterFontStyle(fontStyle);

        // An explicit style always wins; the per-resource style is used only when the caller
        // passes none, e.g. a minerals cost with a null style gets mineralFontStyle.
        if (fontStyle == null && (value.CostType == typeof(ResourceType)))
            SetResourceTextStyle((ResourceType)value.GetCostTypeValue());
        
        ValueCounter.text = TextHelper.ToDigitNumber(value.Value);
    }

    void SetupIconAndCounter(string value, ResourceType type, FxFontStyle fontStyle)
    {
        SetIconFromAtlas(type);
        
        SetCounterFontStyle(fontStyle);

        if (fontStyle == null)
            SetResourceTextStyle(type);
        
        ValueCounter.text = value;
    }
    
    void SetIconFromAtlas(ResourceType type)
    {
        // When the lookup fails, the icon stays hidden and its size is left as it was.
        if (FormUtility.SetupImageToResourceIcon(type, Icon, ResourceIconsSetupMapping))
        {
            Icon.gameObject.SetActive(true);
            ControlIconSize(type);
        }
        else
            Icon.gameObject.SetActive(false);
    }
    
    void SetIconFromAtlas(CrystalType type)
    {
        if (FormUtility.SetupImageToCrystalIcon(type, Icon, CystalsIconsSetupMapping, true))
        {
            Icon.gameObject.SetActive(true);
            ControlIconSize(type);
        }
        else
            Icon.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Unlike the resource overload, this applies no per-type style, so a null fontStyle keeps the
    /// default restored by ResetAll.
    /// </summary>
    void SetupIconAndCounter(string value, CrystalType type, FxFontStyle fontStyle)
    {
        if (String.IsNullOrEmpty(value))
            return;
        
        SetIconFromAtlas(type);
        
        SetCounterFontStyle(fontStyle);

        ValueCounter.text = value;
    }

    void ControlIconSize(ResourceType type)
    {
        float defaultIconHeight = 0;
        // The ContainsKey guard makes an unmapped type produce a height of 0 instead of a lookup
        // exception.
        if (ResourceIconsSetupMapping.ContainsKey(type))
            defaultIconHeight = ResourceIconsSetupMapping[type].IconHeight;
        SetMinPrefeffedHeight(defaultIconHeight);
    }
    
    void ControlIconSize(CrystalType type)
    {
        float defaultIconHeight = 0;
        if (CystalsIconsSetupMapping.ContainsKey(type))
            defaultIconHeight = CystalsIconsSetupMapping[type].IconHeight;
        SetMinPrefeffedHeight(defaultIconHeight);
    }

    void SetMinPrefeffedHeight(float iconSize)
    {
        // Without a LayoutElement on the icon, neither the height nor the aspect setting is
        // touched.
        var iconLayoutElement = Icon.GetComponent<LayoutElement>();
        if (iconLayoutElement == null)
            return;
        
        iconLayoutElement.minHeight = iconSize * IconsScale;
        iconLayoutElement.preferredHeight = iconLayoutElement.minHeight;
        
        ControlAspect(iconSize);
    }
    
    void SetupPositions(TextAnchor counterAlignment, bool iconFromRight = true)
    {
        _lastSetCounterAlignment = counterAlignment;
        _lastSetIconFromRight = iconFromRight;
        
        // Only the counter group is moved; as first sibling it is laid out before its siblings,
        // and as last sibling after them.
        if (iconFromRight)
            CounterGroup.GetComponent<RectTransform>().SetAsFirstSibling();
        else
            CounterGroup.GetComponent<RectTransform>().SetAsLastSibling();
        
        // Only the horizontal part of the anchor matters: the pivot x is 0.5, 0 or 1 for center,
        // left or right, and y always stays 0.5. Every one of the nine TextAnchor values falls
        // into exactly one branch.
        if (counterAlignment == TextAnchor.UpperCenter || counterAlignment == TextAnchor.MiddleCenter || counterAlignment == TextAnchor.LowerCenter)
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
        
        if (counterAlignment == TextAnchor.UpperLeft || counterAlignment == TextAnchor.MiddleLeft || counterAlignment == TextAnchor.LowerLeft)
            rectTransform.pivot = new Vector2(0.0f, 0.5f);
        
        if (counterAlignment == TextAnchor.UpperRight || counterAlignment == TextAnchor.MiddleRight || counterAlignment == TextAnchor.LowerRight)
            rectTransform.pivot = new Vector2(1f, 0.5f);
    }
    
    bool SetCounterFontStyle(FxFontStyle fStyle)
    {
        // Returns false for null or an unchanged style; SetFontStyle uses this to skip a needless
        // re-layout.
        if (fStyle == null || ValueCounter.FxFontStyle == fStyle)
            return false;
        
        ValueCounter.FxFontStyle = fStyle;
        return true;
    }

    public void SetFontStyle(FxFontStyle fStyle)
    {
        if (!SetCounterFontStyle(fStyle))
            return;
        
        // A new style can change the counter's size, so the stored alignment and side are applied
        // again.
        SetupPositions(_lastSetCounterAlignment, _lastSetIconFromRight);
    }
    
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void ResetAll()
    {
        // Must come first, so that the defaults are taken before this method alters them; because
        // capture happens only once, the values seen on the first reset are the ones restored from
        // then on.
        RememberInitialSettings();
        
        ValueCounter.text = String.Empty;
        ValueCounter.rectTransform.anchoredPosition = Vector2.zero;
        CounterGroup.GetComponent<RectTransform>().SetAsFirstSibling();
        Icon.gameObject.SetActive(false);

        SetupCounterBackOversize();

        // Safe to read .Value here, since RememberInitialSettings has just ensured it is set.
        spacing = _defaultSpacing.Value;
        SetCounterFontStyle(_defaultFontStyle);
        
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        _lastSetCounterAlignment = TextAnchor.MiddleCenter;
        _lastSetIconFromRight = true;
        ResetGrayScale();
    }
    
    public void SetupCounterBackOversize()
    {
        if (CounterGroup == null || CounterBack == null)
            return;

        // Integer division rounds down, e.g. an oversize of 15 gives padding of 7; a fully
        // transparent back gets no padding.
        var padding = CounterBack.color.a > 0 ? CounterBackOverSize / 2 : 0;

        CounterGroup.padding.left = padding;
        CounterGroup.padding.right = padding;
    }

    void RememberInitialSettings()
    {
        // If the counter starts with no style, this stays null and is tried again on every reset.
        if (_defaultFontStyle == null)
            _defaultFontStyle = ValueCounter.FxFontStyle;
        if (!_defaultSpacing.HasValue)
            _defaultSpacing = spacing;
    }
    
    public void ResetGrayScale()
    {
        SetGrayScale(false);
    }

    public void SetGrayScale(bool gray)
    {
        // The icon is null-checked, but the counter is always expected to be set.
        if (Icon != null)
            Icon.SetGrayScale(gray);
        ValueCounter.GrayScale = gray;
    }

    void ControlAspect(float IconSize)
    {
        // Keeps the icon's proportions when SetMinPrefeffedHeight changes only its height.
        Icon.preserveAspect = true;
    }

    /// <summary>
    /// Pairs an icon name with the base height that ControlIconSize scales by IconsScale.
    /// </summary>
    public class IconSetup
    {
        public string IconName;
        public float IconHeight;

        public IconSetup(string iconName, float iconHeight)
        {
            IconName = iconName;
            IconHeight = iconHeight;
        }
    }
}
