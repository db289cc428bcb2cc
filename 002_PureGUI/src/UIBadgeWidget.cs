/*
 * Shows a two-layer badge described by a SyncData.Badge: a back image and a front image, each
 * tinted from an integer color, sized to its sprite and optionally scaled. InitWithBadge loads the
 * images and stores the badge, and SetGrayscalesValueForStates recolors from that stored badge, so
 * it has no effect until InitWithBadge has received a non-null badge. SetScale resizes both
 * layers, picking the factor by whether the back layer is shown. SyncWithSprite moves the widget
 * into a RawImage's parent at that image's position and layer.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBadgeWidget : UIBase
{
    private const string OVERLAY_MATERIAL_POSTFIX = "_(Overlay)";
    private const string OVERLAY_SHADER_NAME = "UI/Overlay";

    public Image BackSprite;
    public Image FrontSprite;
    public SyncData.Badge Badge = null;
    /// <summary>
    /// Percent applied at the end of InitWithBadge; 0 leaves the layers' scale as it is.
    /// </summary>
    public int scale = 0;

    protected override void Awake()
    {
        base.Awake();
        FormUtility.SwitchOffRaycastTarget(gameObject);
    }

    public void SetScale(int percent)
    {
        // Percent to a uniform factor on both layers only, not the widget root: 150 gives 1.5. The
        // local variable hides the scale field.
        float scale = ((float)percent / 100);
        Vector3 targetScale = new Vector3(scale, scale, scale);
        BackSprite.rectTransform.localScale = targetScale;
        FrontSprite.rectTransform.localScale = targetScale;
    }

    public void SetScale(int in_scaleFactorForDblSpriteBage, int in_scaleFactorForSingleSpriteBage)
    {
        // A visible back layer means a two-layer badge; otherwise the single-layer factor is used.
        if (BackSprite.IsActive())
            SetScale(in_scaleFactorForDblSpriteBage);
        else
            SetScale(in_scaleFactorForSingleSpriteBage);
    }

    public void SetGrayscalesValueForStates(bool in_grayscaleEnable)
    {
        if (Badge == null)
            return;

        if (BackSprite != null)
            BackSprite.color = GetGrayedColor(in_grayscaleEnable, Badge.back_color);

        if (FrontSprite != null)
            FrontSprite.color = GetGrayedColor(in_grayscaleEnable, Badge.image_color);
    }

    Color GetGrayedColor(bool in_grayscaleEnable, int color)
    {
        Color tmpColor = BadgeGenerator.GetColorFromInt(color);
        // When enabled, the badge's own color is passed through
        // BadgeWidgetHelper.GetGreyscaleColorFromAnother instead of being used directly.
        if (in_grayscaleEnable)
            tmpColor = BadgeWidgetHelper.GetGreyscaleColorFromAnother(tmpColor);

        return tmpColor;
    }

    public void InitWithBadge(SyncData.Badge badge)
    {
        Badge = badge;

        // A null badge hides both layers and clears the stored Badge.
        BackSprite.gameObject.SetActive(!(badge == null));
        FrontSprite.gameObject.SetActive(!(badge == null));

        if (badge == null)
            return;

        // Each layer is shown only if its image name is set; the back layer is also hidden when
        // its texture lookup returns null.
        BackSprite.gameObject.SetActive(!string.IsNullOrEmpty(badge.back));
        FrontSprite.gameObject.SetActive(!string.IsNullOrEmpty(badge.image));

        if (!string.IsNullOrEmpty(badge.back))
        {
            var tempTexture = BadgeWidgetHelper.SafeGetTexture(badge.back, true);

            BackSprite.gameObject.SetActive(tempTexture != null);

            if (tempTexture != null)
            {
                // Sizing the rect to the sprite's own rect keeps the art at its native pixel size
                // before any scale is applied.
                BackSprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, tempTexture.rect.width);
                BackSprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, tempTexture.rect.height);
            }

            BackSprite.sprite = tempTexture;

            Color tmpColor = BadgeGenerator.GetColorFromInt(badge.back_color);

            BackSprite.color = tmpColor;
        }

        if (!string.IsNullOrEmpty(badge.image))
        {
            var tempTexture = BadgeWidgetHelper.SafeGetTexture(badge.image, false);
            FrontSprite.sprite = tempTexture;

            if (tempTexture != null)
            {
                FrontSprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, tempTexture.rect.width);
                FrontSprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, tempTexture.rect.height);
            }


            Color tmpColor = BadgeGenerator.GetColorFromInt(badge.image_color);

            FrontSprite.color = tmpColor;
        }

        // Runs last so the configured scale is applied to the sizes just set.
        if (scale != 0)
            SetScale(scale);
    }

    public void SyncWithSprite(RawImage in_sprite)
    {
        if ((in_sprite != null) && (in_sprite.transform.parent != null))
        {
            // After SetParent the widget is the last child; moving it to the sprite's index pushes
            // the sprite one slot later, so the badge is drawn beneath it.
            rectTransform.SetParent(in_sprite.rectTransform.parent);
            rectTransform.SetSiblingIndex(in_sprite.rectTransform.GetSiblingIndex());
            // Copies the sprite's layer so the same cameras render both.
            FormUtility.SetLayer(in_sprite.gameObject.layer, gameObject);
        }
    }
}
