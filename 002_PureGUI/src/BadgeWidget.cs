/*
 * Displays a squad badge built from a background layer and an image layer, each tinted with the
 * badge's stored colours. InitWithBadge stores Badge and creates the child sprites when they are
 * not assigned, so it has to run before the scale and grayscale methods use them. A layer is shown
 * only when the badge names it and a texture is found for that name. SetScale resizes both layers,
 * and SyncWithSprite places the badge in another sprite's parent, depth and layer.
 */
using System;

using UnityEngine;
using PureGUI;

[Serializable, AddComponentMenu("PureGUI/Widgets/BadgeWidget")] 
public class BadgeWidget : PureWidget 
{
	public PureSprite BackSprite;
	public PureSprite ImageSprite;
	public SyncData.Badge Badge;

	#region PureGUI
	
	/// <summary>
	/// Percent of normal size: 75 becomes 0.75 on both axes of both layers' normal-state sprites,
	/// which are then committed.
	/// </summary>
	public void SetScale(int percent)
	{
		float scale = percent / 100.0f;
		Vector2 v2scale = new Vector2(scale, scale);
		((exSpriteBase)BackSprite.Sprite.NormalState.Sprite).scale = v2scale;
		((exSpriteBase)ImageSprite.Sprite.NormalState.Sprite).scale = v2scale;
		BackSprite.Sprite.NormalState.Sprite.Commit();
		ImageSprite.Sprite.NormalState.Sprite.Commit();
	}

	/// <summary>
	/// Uses the first factor when the background layer is shown and the second for an image-only
	/// badge.
	/// </summary>
	public void SetScale(int in_scaleFactorForDblSpriteBage, int in_scaleFactorForSingleSpriteBage)
	{
		if (BackSprite.Active) 
		{
			SetScale(in_scaleFactorForDblSpriteBage);
		}
		else 
		{
			SetScale(in_scaleFactorForSingleSpriteBage);
		}
	}
	

	/// <summary>
	/// Colours are derived again from the stored Badge rather than the current sprite colours, so
	/// turning grayscale off restores the original tint.
	/// </summary>
	public override void SetGrayscalesValueForStates(bool in_grayscaleEnable)
	{
		if (ImageSprite != null)
		{
			Color	l_imageColorFromInt = BadgeGenerator.GetColorFromInt(Badge.image_color);
			if (in_grayscaleEnable == true) 
			{
				l_imageColorFromInt = BadgeWidgetHelper.GetGreyscaleColorFromAnother(l_imageColorFromInt);
			}
			ImageSprite.Color = l_imageColorFromInt;
		}

		if(BackSprite != null)
		{
			Color	l_backColorFromInt = BadgeGenerator.GetColorFromInt(Badge.back_color);
				   
			if (in_grayscaleEnable == true) 
			{
				l_backColorFromInt = BadgeWidgetHelper.GetGreyscaleColorFromAnother(l_backColorFromInt);
			}
			BackSprite.Color = l_backColorFromInt; 
		}
	}

	public void InitWithBadge(SyncData.Badge badge)
	{
		Badge = badge;
		if (BackSprite == null) {
			// Children created here sit at depth 0 for the background and 20 for the image.
			BackSprite = CreateChildSprite("BackSpritePlate", 0);
		}
		
		if (ImageSprite == null) {
			ImageSprite = CreateChildSprite("ImageSpritePlate", 20);
		}
		
		// A null badge hides both layers and stops here.
		BackSprite.Active = badge != null;
		ImageSprite.Active = badge != null;
		
		if (badge == null)
			return;
		
		BackSprite.Active = !string.IsNullOrEmpty(badge.back);
		ImageSprite.Active = !string.IsNullOrEmpty(badge.image);
		
		if (!string.IsNullOrEmpty(badge.back))
		{
			Color backColor = BadgeGenerator.GetColorFromInt(badge.back_color);
			BackSprite.Sprite.NormalState.Color = backColor;
			
			Texture2D backImageTexture = BadgeWidgetHelper.SafeGetTexture(badge.back, back: true)?.texture;
			// A name with no texture found leaves that layer hidden.
			BackSprite.Active =  (backImageTexture != null);
			BadgeWidgetHelper.SetCustomTextureToSpriteResize(BackSprite.Sprite.NormalState, backImageTexture, 1.0f);
			BadgeWidgetHelper.SetCustomOverlayMaterial(BackSprite.Sprite.NormalState);
		}
		
		if (!string.IsNullOrEmpty(badge.image))
		{
			ImageSprite.Sprite.NormalState.Color = BadgeGenerator.GetColorFromInt(badge.image_color);
		
			Texture2D imageTexture = BadgeWidgetHelper.SafeGetTexture(badge.image, back: false)?.texture;
			ImageSprite.Active = (imageTexture != null);
			BadgeWidgetHelper.SetCustomTextureToSpriteResize(ImageSprite.Sprite.NormalState, imageTexture, 1.0f);
		}
	}
	
	private PureSprite CreateChildSprite(string in_name, int in_depth) 
	{
		PureSprite l_pureSprite = null;
		GameObject	l_gameObject = new GameObject(in_name);
		l_pureSprite = l_gameObject.AddComponent<PureSprite>();
		l_pureSprite.transform.parent = this.transform;
		l_pureSprite.transform.localPosition = Vector3.zero;
		l_pureSprite.Transform.Depth = in_depth;
		
		return l_pureSprite;
	}
	

	/// <summary>
	/// Does nothing for a null sprite or one without a parent.
	/// </summary>
	public void SyncWithSprite(PureSprite in_sprite) 
	{
		if ((in_sprite != null) && in_sprite.Transform.Parent != null)
		{
			Transform.Parent = in_sprite.Transform.Parent;
			Transform.Depth = in_sprite.Transform.Depth;
			FormUtility.SetLayer(in_sprite.gameObject.layer, gameObject);
		}
	}
	
	/// <summary>
	/// Returns the scale that fits the badge inside the given size while keeping its aspect; the
	/// badge size is the larger of the two layers when the background is shown. Example: a 100x50
	/// badge in a 60x60 box has aspect 2 against 1, so width limits it and the factor is 60 / 100 =
	/// 0.6.
	/// </summary>
	private float GetScaleFactorForDimansion(Vector2 in_dimension) 
	{
		Vector2 l_bageDimensionInPixcels = new Vector2(ImageSprite.NormalState.Sprite.width, ImageSprite.NormalState.Sprite.height);
		if (BackSprite.Active) 
		{
			l_bageDimensionInPixcels.x = Mathf.Max(l_bageDimensionInPixcels.x, BackSprite.NormalState.Sprite.width);
			l_bageDimensionInPixcels.y = Mathf.Max(l_bageDimensionInPixcels.y, BackSprite.NormalState.Sprite.height);
		}
		
		float l_bageAspect = l_bageDimensionInPixcels.x / l_bageDimensionInPixcels.y;
		float l_dimensionAspect = in_dimension.x / in_dimension.y;
		float colonRet = 1.0f;
		
		if (l_bageAspect < l_dimensionAspect)
		{
			colonRet = in_dimension.y / l_bageDimensionInPixcels.y;
		}
		else 
		{
			colonRet = in_dimension.x / l_bageDimensionInPixcels.x;
		}
		
		return colonRet; 
	}
	#endregion
}
