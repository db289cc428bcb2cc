/*
 * Static helpers that put textures on UI images and sprites, set an overlay shader on materials,
 * and render badges into cached textures. GetRTTUIBageWidgetWithPlate builds a camera prefab
 * holding a badge widget and renders it once into a RenderTexture. It stores that texture per
 * badge and wraps it in a new RawImage, which CreateBadgeIconSprite turns into an exSprite. The
 * texture holder and the shader are loaded lazily, once, through TryFirstSetupForAllBadges, and
 * rendered textures stay cached until ClearRTTTextures destroys them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;



public class BadgeWidgetHelper 
{
    private const string BADGE_TEXTURE_HOLDER_PREFAB_NAME = "GUI_BadgeTextureHolder";

    private static Dictionary<SyncData.Badge, RenderedToTextureObject> BadgeRTTDictionary= new Dictionary<SyncData.Badge, RenderedToTextureObject>();
    private static BadgeTextureHolder m_textureHolder;
    private static bool m_firstSetupDone = false;

    /// <summary>
    /// Rendered badge textures keyed by badge, reused by every later request for that key until
    /// ClearRTTTextures destroys them.
    /// </summary>
    private static Dictionary<SyncData.Badge, Texture> BadgesTexturesDictionary = new Dictionary<SyncData.Badge, Texture>();

    private static Shader OverlayShader;

    //Despite its name this is for setting any texture to any sprite image
    //If you already know the texture width and height then please not be lazy and use this!
    public static void SetCustomTextureToSpriteResize(RawImage target, Texture texture, float in_scale = 1.0f)
    {
        if (texture != null && target != null)
        {
            target.texture = texture;
            // SetNativeSize makes the rect match the texture's pixel size, and scaling then goes
            // through localScale. A 128x64 texture at 0.5 keeps a 128x64 rect but is drawn at
            // 64x32.
            target.SetNativeSize();
            target.rectTransform.localScale = new Vector3(in_scale, in_scale, in_scale);
        }
    }

    public static void SetCustomTextureToSpriteResize(PureGUI.PureState target, Texture texture, float in_scale = 1.0f)
    {
        if (texture != null && target != null)
        {
            target.Sprite.SetTexture(texture);
            // Unlike the RawImage overload, this scales the sprite's own size. A texture 128 wide
            // at scale 0.5 gives width 64.
            target.Sprite.width = texture.width * in_scale;
            target.Sprite.height = texture.height * in_scale;
        }
    }

    public static void ScaleMaskableGraphics(MaskableGraphic target, float in_scale)
    {
        if (target != null)
        {
            target.rectTransform.localScale = new Vector3(in_scale, in_scale, in_scale);
        }
    }

    private static void TryFirstSetupForAllBadges()
    {
        if (m_firstSetupDone == false)
        {
            // The flag is set before loading, so a missing prefab or shader is never retried and
            // the getters keep returning null.
            m_firstSetupDone = true;
            {
                GameObject badgeTextureTemplateInstance = ResourcesManager.FindPrefabForOtherObj(BADGE_TEXTURE_HOLDER_PREFAB_NAME, "1");
                if(badgeTextureTemplateInstance)
                {
                    // The found template is instantiated, so m_textureHolder points at a live
                    // instance rather than the template itself.
                    GameObject instance = (GameObject)GameObject.Instantiate(badgeTextureTemplateInstance);
                    m_textureHolder = instance.GetComponent<BadgeTextureHolder>();
                }
            }
            OverlayShader= Shader.Find("ex2D/Alpha_Blended_Overlay_VallaTo______");
        }
    }
    public static BadgeTextureHolder GetBadgeTextureHolder()
    {
        TryFirstSetupForAllBadges();
        return m_textureHolder;
    }

    public static Shader GetOverlayShader()
    {
        TryFirstSetupForAllBadges();
        return OverlayShader;
    }

    public static void SetCustomOverlayMaterial(MaskableGraphic target)
    {
        if (target == null ||
            target.material == null)
        {
            return;
        }
        if (target.material == target.defaultMaterial)
        {
            // Copying the default material before changing its shader leaves the shared default
            // untouched for other graphics.
            target.material = new Material(target.defaultMaterial);
        }
        target.material.shader = GetOverlayShader();
    }

    public static void SetCustomOverlayMaterial(PureGUI.PureState target)
    {
        if (target == null || target.renderer == null || target.renderer.material == null)
        {
            return;
        }
        target.renderer.material.shader = GetOverlayShader();
    }

    public static Sprite SafeGetTexture(string imageName, bool back)
    {
        BadgeTextureHolder tx = GetBadgeTextureHolder();
        if (tx == null)
        {
            return null;
        }
        // The lookup takes the first sprite whose name matches exactly, or null when none does or
        // the array is empty.
        Sprite[] sprites = back ? tx.BackSpriteArray : tx.FrontSpriteArray;
        Sprite outImage = null;
        if (sprites != null && sprites.Length > 0)
        {
            outImage = Array.Find(sprites, t => t.name == imageName);
        }
        return outImage;
    }

    public static void ClearRTTTextures()
    {
        foreach (KeyValuePair<SyncData.Badge, Texture> kvp in BadgesTexturesDictionary)
        {
            // Destroying these textures blanks any image or sprite still showing them. Clearing
            // the map makes the next request render again.
            GameObject.Destroy(kvp.Value);
        }
        BadgesTexturesDictionary.Clear();
    }

    public static RawImage GetRTTUIBageWidgetWithPlate(SyncData.Badge in_badge)
    {
        if (in_badge == null)
        {
            return null;
        }
        Texture renderTexture = null;
        //If we generated a texture for this widget before then use it
        if (BadgesTexturesDictionary.ContainsKey(in_badge))
        {
            // A cached texture is shared by every image returned for this badge, not copied per
            // call.
            renderTexture = (Texture)BadgesTexturesDictionary[in_badge];
        }
        else
        {
            UnityEngine.Object rttCameraPrefab = Resources.Load("UIPrefabs/BadgeRTTCamera");
            if (rttCameraPrefab == null)
            {
                return null;
            }
            GameObject instanceOfPrefab = GameObject.Instantiate(rttCameraPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (instanceOfPrefab == null)
            {
                return null;
            }
            Camera cameraComponent = instanceOfPrefab.GetComponent<Camera>();
            UIBadgeWidget uiBadgeWidget = instanceOfPrefab.GetComponentInChildren<UIBadgeWidget>();
            if (cameraComponent == null || uiBadgeWidget == null)
            {
                // The instance is destroyed when either component is missing, so no stray camera
                // remains.
                UnityEngine.GameObject.DestroyObject(instanceOfPrefab);
                return null;
            }
            uiBadgeWidget.InitWithBadge(in_badge);
            // The target takes the back sprite's pixel rect when the back is active, otherwise the
            // front's. For example, a 256x256 back sprite gives a 256x256 texture with a 16-bit
            // depth buffer.
            Rect rttRect = uiBadgeWidget.BackSprite.gameObject.activeSelf ? uiBadgeWidget.BackSprite.sprite.rect : uiBadgeWidget.FrontSprite.sprite.rect;
            RenderTexture rt = new RenderTexture((int)rttRect.width, (int)rttRect.height, 16, RenderTextureFormat.Default);
            rt.generateMips = true;
            rt.antiAliasing = 2; 
            // Badges with an empty back use the icon-only scale.
            uiBadgeWidget.SetScale(string.IsNullOrEmpty(in_badge.back) ? ConfigConstants.badge_progress_icon_only_scale : ConfigConstants.badge_progress_scale);
            renderTexture = rt;
            cameraComponent.targetTexture = rt;
            // One explicit render, then the target is detached so the camera no longer draws into
            // the cached texture before its instance is destroyed.
            cameraComponent.Render();
            cameraComponent.targetTexture = null;
            BadgesTexturesDictionary.Add(in_badge, renderTexture);//Save the rendered to texture for futur use
            GameObject.DestroyObject(instanceOfPrefab);
        }
        // The new object has no parent, so the caller must place it and destroy it. The texture
        // itself still belongs to the cache.
        RawImage outImage = new GameObject("_RTTSpriteBageWidgetWithPlate(generated)").AddComponent<RawImage>();
        outImage.rectTransform.anchoredPosition3D = Vector3.zero;
        outImage.rectTransform.sizeDelta = new Vector2(renderTexture.width, renderTexture.height);
        SetCustomTextureToSpriteResize(outImage, renderTexture, 1.0f);
        return outImage;
    }

    /// <summary>
    /// A sprite object, named in_name, showing the badge with its plate as GetRTTUIBageWidgetWithPlate
    /// renders it, sized by in_scale; without that texture the sprite stays empty.
    /// </summary>
    public static GameObject CreateBadgeIconSprite(SyncData.Badge in_badge, string in_name, float in_scale)
    {
        exSprite sprite = new GameObject(in_name).AddComponent<exSprite>();
        RawImage image = GetRTTUIBageWidgetWithPlate(in_badge);
        if (image != null)
        {
            sprite.SetTexture(image.texture);
            sprite.width = image.texture.width * in_scale;
            sprite.height = image.texture.height * in_scale;
            // Only the temporary wrapper is destroyed. The texture stays cached and is still used
            // by the sprite.
            GameObject.Destroy(image.gameObject);
        }
        return sprite.gameObject;
    }

    public static Color GetGreyscaleColorFromAnother(Color in_referenceColor)
    {
        Vector3 rgb = new Vector3(in_referenceColor.r, in_referenceColor.g, in_referenceColor.b);
        // This is a weighted sum of the channels. Pure red (1,0,0) gives grey 0.3, white gives
        // 1.0, and alpha is kept.
        float greyscaleValue = Vector3.Dot(rgb, new Vector3(.3f, .59f, .11f));
        Color outColor = new Color(greyscaleValue, greyscaleValue, greyscaleValue, in_referenceColor.a);
        return outColor;
    }
}
