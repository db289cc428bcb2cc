/*
 * Holds a reusable text look as a ScriptableObject asset. It covers material, colour, font, size,
 * style, rich text and line spacing, plus optional shadow and outline settings, each with a
 * colour, a distance and a graphic-alpha flag.
 */
using UnityEngine;
 
[System.Serializable]
public class FxFontStyle : ScriptableObject
{
    public Material Material;
	public Color Color;
    public Font Font;
	public int FontSize;
	public FontStyle FontStyle;
	public bool RichText;
	public float LineSpacing;

	public bool EnableShadow;
	public Color ShadowEffectColor;
	public Vector2 ShadowEffectDistance;
	public bool ShadowUseGraphicAlpha;

	public bool EnableOutline;
	public Color OutlineEffectColor;
	public Vector2 OutlineEffectDistance;
	public bool OutlineUseGraphicAlpha;

	/// <summary>
	/// Creates a separate new instance and copies every field into it; the font and material
	/// references are shared with the source, not duplicated. A null source throws at the first
	/// field read.
	/// </summary>
	public static FxFontStyle CreateClone(FxFontStyle source)
	{
		FxFontStyle ret = ScriptableObject.CreateInstance<FxFontStyle>();
		ret.Material = source.Material;
		ret.Color = source.Color;
        ret.Font = source.Font;
		ret.FontSize = source.FontSize;
		ret.FontStyle = source.FontStyle;
		ret.RichText = source.RichText;
		ret.LineSpacing = source.LineSpacing;

		ret.EnableShadow = source.EnableShadow;
		ret.ShadowEffectColor = source.ShadowEffectColor;
		ret.ShadowEffectDistance = source.ShadowEffectDistance;
		ret.ShadowUseGraphicAlpha = source.ShadowUseGraphicAlpha;

		ret.EnableOutline = source.EnableOutline;
		ret.OutlineEffectColor = source.OutlineEffectColor;
		ret.OutlineEffectDistance = source.OutlineEffectDistance;
		ret.OutlineUseGraphicAlpha = source.OutlineUseGraphicAlpha;

		return ret;
	}
}
