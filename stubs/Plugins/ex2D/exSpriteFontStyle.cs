// Stands in for ex2D's exSpriteFontStyle, a font style: gradient colors, outline, shadow and size.
using UnityEngine;

public class exSpriteFontStyle : ScriptableObject
{
    public Color TopColor = Color.white;
    public Color BotColor = Color.white;
    public bool OutlineEnable;
    public float OutlineWidth;
    public Color OutlineColor = Color.black;
    public bool ShadowEnable;
    public Vector3 ShadowOffset;
    public Color ShadowColor = Color.black;
    public float ExtraSize = 1f;

    public static exSpriteFontStyle CreateClone(exSpriteFontStyle style)
    {
        exSpriteFontStyle clone = CreateInstance<exSpriteFontStyle>();
        clone.TopColor = style.TopColor;
        clone.BotColor = style.BotColor;
        clone.OutlineEnable = style.OutlineEnable;
        clone.OutlineWidth = style.OutlineWidth;
        clone.OutlineColor = style.OutlineColor;
        clone.ShadowEnable = style.ShadowEnable;
        clone.ShadowOffset = style.ShadowOffset;
        clone.ShadowColor = style.ShadowColor;
        clone.ExtraSize = style.ExtraSize;
        return clone;
    }
}
