using UnityEngine;
using PureGUI;

/// <summary>
/// The helpers the PureGUI forms call.
/// </summary>
public partial class FormUtility
{
    public static T FindParentWidgetItem<T>(PureWidget widget) where T : PureWidget
    {
        return widget.FindParentWidgetItem<T>();
    }

    /// <summary>
    /// The camera of the scene object named formName, or null.
    /// </summary>
    public static Camera FindCameraMainForm(string formName)
    {
        GameObject form = GameObject.Find(formName);
        return form == null ? null : form.GetComponentInChildren<Camera>();
    }

    /// <summary>
    /// Centres the icon and the text as one row on xOffset, iconFromTextOffset apart, the icon
    /// before the text unless iconFromRight.
    /// </summary>
    public static void SetPositionForTextWithIcon(PureWidget icon, PureLORLEBEXLabelWidget text, float iconFromTextOffset, float xOffset, bool iconFromRight = false)
    {
        float textWidth = text.GetTextWidth();
        float iconWidth = icon.Transform.Width;
        float left = xOffset - (iconWidth + iconFromTextOffset + textWidth) * 0.5f;
        if (iconFromRight)
        {
            text.Transform.X = left + textWidth * 0.5f;
            icon.Transform.X = left + textWidth + iconFromTextOffset + iconWidth * 0.5f;
        }
        else
        {
            icon.Transform.X = left + iconWidth * 0.5f;
            text.Transform.X = left + iconWidth + iconFromTextOffset + textWidth * 0.5f;
        }
        icon.Transform.UpdateTransform();
        text.Transform.UpdateTransform();
    }

    public static void ControlFormatedDigitsText(PureLORLEBEXLabelWidget ps, string val, bool toDigitNumber)
    {
        if (ps == null || string.IsNullOrEmpty(val))
            return;

        ps.Text = !toDigitNumber ? val : val.ToDigitNumber();
    }

    public static void ControlButtonGrayscale(PureWidget target, PureLORLEBEXLabelWidget targetText, exSpriteFontStyle textStyle, bool gray)
    {
        if (target != null)
            target.SetGrayscalesValueForStates(gray);

        if (targetText != null)
            targetText.FontStyle = textStyle;
    }

    /// <summary>
    /// Puts a new instance of the named icon on layerName in place of icon: same parent, place,
    /// size, depth and anchor; the old icon is destroyed. With resizeContent the picture is fitted
    /// to that size. A name without an icon leaves icon as it was.
    /// </summary>
    public static void SetIcon(ref PureSprite icon, string name, string layerName, bool resizeContent = true)
    {
        GameObject newIcon = SetIcon(name, LayerMask.NameToLayer(layerName));
        PureSprite newSprite = newIcon == null ? null : newIcon.GetComponent<PureSprite>();
        if (newSprite == null)
        {
            if (newIcon != null)
                Destroy(newIcon);
            return;
        }

        if (icon != null)
        {
            newSprite.Transform.Parent = icon.Transform.Parent;
            newSprite.Transform.X = icon.Transform.X;
            newSprite.Transform.Y = icon.Transform.Y;
            newSprite.Transform.Width = icon.Transform.Width;
            newSprite.Transform.Height = icon.Transform.Height;
            newSprite.Transform.Depth = icon.Transform.Depth;
            newSprite.Transform.Align = icon.Transform.Align;
            Destroy(icon.gameObject);
        }
        newSprite.Transform.ResizeContent = resizeContent;
        newSprite.Transform.UpdateTransform();
        icon = newSprite;
    }

    public static void SetIcon(ref PureSprite icon, int classId, string layerName, bool resizeContent = true)
    {
        SetIcon(ref icon, classId.ToString(), layerName, resizeContent);
    }

    public static bool SetImageFromAtlas(exSprite target, string iconId)
    {
        exAtlas atlas;
        int index;
        if (!MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(iconId, out atlas, out index))
        {
            return false;
        }
        target.SetSprite(atlas, index);
        return true;
    }

    public static bool SetupImageToCrystalIcon(CrystalType type, PureSprite target)
    {
        return GlobalConstants.CrystallsIcons.ContainsKey(type) && SetImageFromAtlas(target.NormalState.Sprite, GlobalConstants.CrystallsIcons[type]);
    }

    /// <summary>
    /// A unit's model by its code or, with a builder suffix, an object's.
    /// </summary>
    public static void SetModelToRenderer(PureRenderer3DSetup renderer, int code, string asset_version, string builderSuffix = null)
    {
        bool isUnit = builderSuffix == null;
        GameObject prefab = isUnit ? ResourcesManager.FindPrefabForUnit(code.ToString(), asset_version) : ResourcesManager.FindPrefabForObject(code + builderSuffix, asset_version);
        if (prefab != null)
        {
            GameObject model = Instantiate(prefab) as GameObject;
            PrepareForGuiRenderer(model, null, isUnit);
            renderer.ObjectToRender = model;
        }
    }
}
