/*
 * Looks up sprites by name in two sets of atlases: Unity UI atlases in UIAtlases and PureGUI
 * atlases in PureAtlases. It can also put a found UI sprite on an Image. SetupImage uses the
 * SpAtlas overload of the lookup, then can resize the image and set its pivot from the sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class AtlasManager : MonoBehaviour {
	public const string	ATLAS_PATH 					= "Atlas/";
	public const string ATLAS_TRUCOLOR				= "_Truecolor";
	
	public SpAtlas[] UIAtlases;
	public exAtlas[] PureAtlases;

	/// <summary>
	/// Scans the atlases in array order and returns the first name match. Null or destroyed sprite
	/// entries fail the Unity bool conversion and are skipped. If nothing matches, spriteIndex is
	/// -1 and atlas holds the last atlas scanned, or null when UIAtlases is empty.
	/// </summary>
	public bool FindSpriteAtlasAndSpriteIndexInAtlas(string spriteName, out SpAtlas atlas, out int spriteIndex)
	{
		atlas = null;
		spriteIndex = -1;

		foreach(SpAtlas a in UIAtlases)
		{
			atlas = a;
			
			List<Sprite> sprites = atlas.Sprites;
			int count = sprites.Count;
			for (int i = 0; i < count; ++i)
			{
				if((bool)sprites[i] == false) continue;

				if(sprites[i].name == spriteName)
				{
					spriteIndex = i;
					break;
				}
			}
			
			if(spriteIndex != -1) return true;
		}

		return false;
	}
	
	/// <summary>
	/// The same lookup in the PureGUI atlases, by element name.
	/// </summary>
	public bool FindSpriteAtlasAndSpriteIndexInAtlas(string spriteName, out exAtlas atlas, out int spriteIndex)
	{
		atlas = null;
		spriteIndex = -1;

		foreach(exAtlas a in PureAtlases)
		{
			atlas = a;
			spriteIndex = Array.FindIndex(a.elements, e => e.name == spriteName);
			if(spriteIndex != -1) return true;
		}

		return false;
	}

	/// <summary>
	/// Compares object references, so a different sprite with the same name counts as not belonging
	/// to an atlas.
	/// </summary>
	public bool IsItAtlasSprite(Sprite sprite)
	{
		SpAtlas atlas = null;

		foreach(SpAtlas a in UIAtlases)
		{
			atlas = a;

			List<Sprite> sprites = atlas.Sprites;
			int count = sprites.Count;
			for (int i = 0; i < count; ++i)
			{
				if((bool)sprites[i] == false) continue;

				if(sprites[i] == sprite)
				{
					return true;
				}
			}
		}

		return false;
	}
	
	public bool SetupImage(string image_id, Image target, bool resizeTargetByNativeSize = false, bool applyCustomPivot = false)
	{
		if(string.IsNullOrEmpty(image_id) || target == null) return false;

		SpAtlas atlas;
		int spriteIndex;
		if( FindSpriteAtlasAndSpriteIndexInAtlas(image_id, out atlas, out spriteIndex) )
		{
			target.sprite = atlas.Sprites[spriteIndex];
			
			if(resizeTargetByNativeSize)
			{
				target.SetNativeSize();
			}
			
			if(applyCustomPivot)
			{
				// sprite.pivot is in pixels, while the RectTransform pivot is normalized to the
				// rect size. For example, a pivot of (50, 25) on a 100 by 50 rect gives (0.5,
				// 0.5).
				Vector2 pivot = Vector2.zero;
				pivot.x = target.sprite.pivot.x / target.rectTransform.sizeDelta.x;
				pivot.y = target.sprite.pivot.y / target.rectTransform.sizeDelta.y;
				target.rectTransform.pivot = pivot;
			}
			
			return true;
		}
		
		return false;
	}

	public void ChangeTexture(bool in_compress)
	{
		Debug.LogWarning("ChangeTexture " + in_compress);

		// Passing true only logs; false also asks Unity to unload assets nothing references.
		if(in_compress) return;

		Resources.UnloadUnusedAssets();
	}
}
