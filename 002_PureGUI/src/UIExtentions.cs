/*
 * Grays out UI elements, or restores them, by swapping their material for a grayscale copy.
 * SetGrayScale dispatches on the exact runtime type; buttons also gray their images and FxText
 * children. SetRawImageGrayScale loads a source material holder from Resources once, then copies
 * the element's material with the source shader and gradient texture. The original material is
 * kept in a UIMaterialHolder component so that turning gray off can restore it. If the resource is
 * missing, image calls do nothing.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class UIExtentions
{
	// Fields
	private static bool s_grayscaleSourceMaterialHolderIsExist;
	private static bool s_grayscaleSourceMaterialHolderIsInit;
	private static UIGrayscaleSourceMaterialHolder s_grayscaleMatHolder;
	/// <summary>
	/// Stays -1 until the source holder loads, and is used only after that.
	/// </summary>
	private static int s_gradientTexturePropID = -1;
	private const string GRAYSCALE_MATERIAL_POSTFIX = "_(Grayscale)";
	private const string GRAYSCALE_SOURCE_MATERIAL_ASSET_NAME = "Other/UIGrayscaleSourceMaterialHolder";

	// Methods
	private static void SetFxButtonGrayScale(UIBehaviour obj, bool in_isGray)
	{
		FX_Btn fxButton = obj as FX_Btn;
        if (fxButton != null)
		{
			Image[] componentsInChildren = fxButton.GetComponentsInChildren<Image>(true);

			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				Image img = componentsInChildren[i];
				SetRawImageGrayScale(img, in_isGray);
			}

			FxText[] componentsInChildren1 = fxButton.GetComponentsInChildren<FxText>(true);

			for (int i = 0; i < componentsInChildren1.Length; i++)
			{
				componentsInChildren1[i].GrayScale = in_isGray;
			}
		}
	}

	private static void SetButtonGrayScale(UIBehaviour obj, bool in_isGray)
	{
		Button btn = obj as Button;
		if (btn != null)
		{
			SetRawImageGrayScale(btn.image, in_isGray);
			FxText[] componentsInChildren = btn.GetComponentsInChildren<FxText>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].GrayScale = in_isGray;
			}
		}
	}

	private static void SetImageGrayScale(UIBehaviour obj, bool in_isGray)
	{
		Image img = obj as Image;
		if (img != null)
		{
			SetRawImageGrayScale(img, in_isGray);
		}
	}

	public static void SetGrayScale(this UIBehaviour obj, bool in_isGray)
	{
		if (obj == null)
		{
			return;
		}

		Type t = obj.GetType();
		
		// An exact type comparison, not an is check, so a class derived from one of these types
		// matches no branch and is left unchanged.
		if (t == typeof(FxText))
		{
			FxText fxText = obj as FxText;
			if (fxText != null)
			{
				fxText.GrayScale = in_isGray;
			}
        }
		else if (t == typeof(FX_Btn))
		{
			SetFxButtonGrayScale(obj, in_isGray);
        }
		else if (t == typeof(Button))
		{
			SetButtonGrayScale(obj, in_isGray);
        }
		else if (t == typeof(Image))
		{
			Image img = obj as Image;
			if (img != null)
			{
				SetRawImageGrayScale(img, in_isGray);
			}
        }
		else if (t == typeof(RawImage))
		{
			RawImage rawImg = obj as RawImage;
			if (rawImg != null)
			{
				SetRawImageGrayScale(rawImg, in_isGray);
			}
		}
	}

	private static void SetRawImageGrayScale(MaskableGraphic in_image, bool in_isGray)
	{
		if (in_image == null)
		{
			return;
		}

		TryInitGrayscaleMatHolder();

		if (!s_grayscaleSourceMaterialHolderIsExist)
		{
			return;
		}
        
		UIMaterialHolder matHolder = in_image.gameObject.GetComponent<UIMaterialHolder>();

		if (in_isGray)
		{
			// A holder flagged IsDestroyed is still returned until Destroy takes effect at frame
			// end, so a new holder is added in that case.
			if (matHolder == null || matHolder.IsDestroyed)
			{
				matHolder = in_image.gameObject.AddComponent<UIMaterialHolder>();
				// The original is saved only when a holder is created, so graying an already gray
				// image keeps the first original rather than the gray copy.
				matHolder.HolderMaterial = in_image.material;
			}

			// Each call copies the current material, which is already the gray one on a second
			// call.
			Material mat = new Material(in_image.material);
			mat.name += GRAYSCALE_MATERIAL_POSTFIX;
			mat.shader = s_grayscaleMatHolder.SourceMaterial.shader;
			Texture gradTex = s_grayscaleMatHolder.SourceMaterial.GetTexture(s_gradientTexturePropID);
			mat.SetTexture(s_gradientTexturePropID, gradTex);
			in_image.material = mat;
		}
		else if (matHolder != null)
		{
			// Restores the saved original and removes the holder. Without a holder the image was
			// never grayed here and is left as it is.
			in_image.material = matHolder.HolderMaterial;
			matHolder.IsDestroyed = true;
			UnityEngine.Object.Destroy(matHolder);
		}
	}

	private static void TryInitGrayscaleMatHolder()
	{
		if (s_grayscaleSourceMaterialHolderIsInit)
		{
			return;
		}

		// The flag is set before loading, so a missing asset is not looked up again on later
		// calls.
		s_grayscaleSourceMaterialHolderIsInit = true;
		s_grayscaleMatHolder = Resources.Load<UIGrayscaleSourceMaterialHolder>(GRAYSCALE_SOURCE_MATERIAL_ASSET_NAME);

		if (s_grayscaleMatHolder != null)
		{
			s_grayscaleSourceMaterialHolderIsExist = true;
			s_gradientTexturePropID = Shader.PropertyToID("_GradientTex");
		}
	}
}
