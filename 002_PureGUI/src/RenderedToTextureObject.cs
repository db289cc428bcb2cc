/*
 * Renders a GameObject hierarchy into a pooled RenderTexture through a temporary orthographic
 * camera that sees only the "RTT" layer. RenderGameObjectToTexture moves each active renderer in
 * the tree onto that layer, may swap shaders through the static replacement map and sizes the
 * texture from the combined bounds. Unless the type is POT_NONE, the size is rounded up to powers
 * of two. It then renders and restores layers and materials. GameObjectToTexturePotNone renders
 * with caller-given bounds and scale, with optional per-renderer shader and _Alpha swaps. The
 * texture stays in m_renderTexture between calls until ReleaseRTT returns it to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snapshot of one object's state before RTT changes it; m_sourceMaterial stays null unless its
/// shader was swapped.
/// </summary>
public class ObjectMaterialAndLayerHolder
{
	public GameObject m_gameObject;
	public Material m_sourceMaterial;
	public int 		m_sourceLayer;
}

public class RenderedToTextureObject
{
	private const float CAMERA_CLIP_OFFSETS = 1.0f;

	private const string RTT_LAYER_NAME = "RTT";

	private RTT_POT_RENDER_TYPE m_POT_RenderType = RTT_POT_RENDER_TYPE.POT_TEXTURE_OBJECT_SCALE;
	private RestoreGameObjectCallback m_restoreGameObjectCallback;

	private RenderTexture m_renderTexture;

	public static RenderTextureFormat ScreenshotTextureFormat = RenderTextureFormat.ARGB32;
	public static int DepthBuffer = 0;

	/// <summary>
	/// Maps a renderer's current shader to the shader used while rendering to texture.
	/// </summary>
	private static Dictionary<Shader, Shader> m_replacementShaderDictionary;

	static RenderedToTextureObject() { }

	public static void TryPrepareShaderReplacementDictionaryIfNotInited()
	{
		if (m_replacementShaderDictionary != null)
		{
			return;
		}

		// Created lazily so the recursive walk can query it without a null check.
		m_replacementShaderDictionary = new Dictionary<Shader, Shader>();
	}

	public RenderedToTextureObject()
	{ }

	public void RestoreRTTAndDestroyRenderedObject()
	{
		TryPrepareShaderReplacementDictionaryIfNotInited();

		// SetRestoreCallback must be called first, or invoking the null delegate throws; the
		// object it returns is destroyed after rendering.
		GameObject objectForRTT = m_restoreGameObjectCallback();
		RenderGameObjectToTexture(objectForRTT);
		GameObject.DestroyObject(objectForRTT);
	}

	public void SetRestoreCallback(RestoreGameObjectCallback in_restoreCallback)
	{
		m_restoreGameObjectCallback = in_restoreCallback;
	}

	public void SetRTT_POT_Type(RTT_POT_RENDER_TYPE in_POT_RenderType)
	{
		m_POT_RenderType = in_POT_RenderType;
	}

	public RenderTexture GetRTT()
	{
		return m_renderTexture;
	}

	/// <summary>
	/// Returns the texture to Unity's temporary pool; the field is cleared, so GetRTT returns
	/// null afterwards.
	/// </summary>
	public void ReleaseRTT()
	{
		if (m_renderTexture != null)
		{
			RenderTexture.ReleaseTemporary(m_renderTexture);
			m_renderTexture = null;
		}
	}
	
	public void RenderGameObjectToTexture(GameObject in_GameObjectToRender)
	{
		TryPrepareShaderReplacementDictionaryIfNotInited();

		HashSet<ObjectMaterialAndLayerHolder> inout_objectMatarialAndLayerHolderList = new HashSet<ObjectMaterialAndLayerHolder>();
		// шейдер и слои
		Bounds totallBounds = GetTotallBoundsAndSetMaterialWithLayers(inout_objectMatarialAndLayerHolderList, in_GameObjectToRender);

		Vector3 textureBounds = totallBounds.size;

		// A texture kept from an earlier call is reused at its old size even if the bounds
		// changed. Sizes are world units cast to int: bounds 3.4 x 1.2 give 3 x 1 pixels with
		// POT_NONE, or 4 x 2 otherwise.
		if (m_renderTexture == null)
		{
			if (m_POT_RenderType == RTT_POT_RENDER_TYPE.POT_NONE)
			{
				m_renderTexture = RenderTexture.GetTemporary((int)(textureBounds.x), (int)(textureBounds.y),
															 DepthBuffer, ScreenshotTextureFormat);
			}
			else
			{
				m_renderTexture = RenderTexture.GetTemporary((int)(GetMaxPOT_fromValue(textureBounds.x)), (int)(GetMaxPOT_fromValue(textureBounds.y)),
															 DepthBuffer, ScreenshotTextureFormat);
			}
		}
		
		totallBounds = Render(totallBounds); // остается неиспользуемой

		RestoreAllObjectsAfterRendering(inout_objectMatarialAndLayerHolderList);
	}

	private Bounds Render(Bounds totallBounds)
	{
		// Bilinear filtering with clamped edges, so sampling at the border does not wrap to the
		// opposite side.
		m_renderTexture.filterMode = FilterMode.Bilinear;
		m_renderTexture.wrapMode = TextureWrapMode.Clamp;

		GameObject cameraForRTTGO = new GameObject("RTT_CameraGameObject(generated)");

		Camera rttCameraComponent = cameraForRTTGO.AddComponent<Camera>();

		// The generated camera targets the texture only for this one Render call and is then
		// destroyed; DestroyObject removes it at the end of the frame, not immediately.
		PrepareCameraForRenderObjWithBounds(ref rttCameraComponent, ref totallBounds);

		rttCameraComponent.targetTexture = m_renderTexture;
		rttCameraComponent.Render();
		rttCameraComponent.targetTexture = null;

		GameObject.DestroyObject(rttCameraComponent.gameObject);
		return totallBounds;
	}

	public RenderTexture GameObjectToTexturePotNone(GameObject in_GameObjectToRender, Bounds bounds, float scaleTextureCoef, Dictionary<Renderer, KeyValuePair<Shader, float>> shadersReplacements = null)
	{
		SetRTT_POT_Type(RTT_POT_RENDER_TYPE.POT_NONE);

		Dictionary<Renderer, KeyValuePair<Shader, float>> origins = null;
		ReplaceShaders(shadersReplacements, out origins);

		// Adding 0.5 before truncating rounds to the nearest pixel: scale 100 and width 2.345 give
		// 235.
		int textureBoundsX = (int)(scaleTextureCoef * bounds.size.x + 0.5f);
		int textureBoundsY = (int)(scaleTextureCoef * bounds.size.y + 0.5f);

		if (m_renderTexture == null)
		{
			m_renderTexture = RenderTexture.GetTemporary(textureBoundsX, textureBoundsY,
															DepthBuffer, ScreenshotTextureFormat);
		}
		else if (m_renderTexture.width != textureBoundsX || m_renderTexture.height != textureBoundsY)
		{
			// A texture that already exists cannot change size, so it goes back to the pool and
			// one of the new size is taken.
			RenderTexture.ReleaseTemporary(m_renderTexture);
			m_renderTexture = RenderTexture.GetTemporary(textureBoundsX, textureBoundsY,
															DepthBuffer, ScreenshotTextureFormat);
		}

		// Only the root's layer is saved, and it is put back after rendering.
		int sourecLayer = in_GameObjectToRender.gameObject.layer;

		// The camera culls everything except the RTT layer, so the object must be on it while
		// rendering.
		FormUtility.SetLayer(LayerMask.NameToLayer(RTT_LAYER_NAME), in_GameObjectToRender);

		Render(bounds);

		FormUtility.SetLayer(sourecLayer, in_GameObjectToRender);

		RestoreShaders(origins);

		return m_renderTexture;
	}

	/// <summary>
	/// For each renderer with a material, records the current shader and _Alpha, then applies the
	/// replacement pair. Renderer.material works on the renderer's own material instance. The out
	/// dictionary stays null when there is nothing to replace, which RestoreShaders accepts.
	/// </summary>
	static void ReplaceShaders(Dictionary<Renderer, KeyValuePair<Shader, float>> shadersReplacements, out Dictionary<Renderer, KeyValuePair<Shader, float>> shadersOrigins)
	{
		shadersOrigins = null;
		if (shadersReplacements == null || shadersReplacements.Count == 0)
		{
			return;
		}

		shadersOrigins = new Dictionary<Renderer, KeyValuePair<Shader, float>>();
		foreach (KeyValuePair<Renderer, KeyValuePair<Shader, float>> entry in shadersReplacements)
		{
			if (entry.Key.material != null)
			{
				// Keys come from a dictionary, so Add cannot meet a duplicate renderer here.
				shadersOrigins.Add(entry.Key, new KeyValuePair<Shader, float>(entry.Key.material.shader, entry.Key.material.GetFloat("_Alpha")));
				entry.Key.material.shader = entry.Value.Key;
				entry.Key.material.SetFloat("_Alpha", entry.Value.Value);
			}
		}
	}

	static void RestoreShaders(Dictionary<Renderer, KeyValuePair<Shader, float>> shadersOrigins)
	{
		if (shadersOrigins == null || shadersOrigins.Count == 0)
		{
			return;
		}

		foreach (KeyValuePair<Renderer, KeyValuePair<Shader, float>> entry in shadersOrigins)
		{
			entry.Key.material.shader = entry.Value.Key;
			// _Alpha is written back only when the saved shader is not null.
			if (entry.Value.Key != null)
				entry.Key.material.SetFloat("_Alpha", entry.Value.Value);
		}
	}

	/// <summary>
	/// Merges the world bounds of every active renderer under the root; with none, the result is a
	/// zero-size box at the origin.
	/// </summary>
	private Bounds GetTotallBoundsAndSetMaterialWithLayers(HashSet<ObjectMaterialAndLayerHolder> inout_objectMaterialAndLayerHolderSet,
															GameObject in_RootGameObjectToCalculateBounds)
	{
		List<Bounds> boundsList = new List<Bounds>(8);

		AddChildrenBoundsToListAndSetMaterialWithLayersRecursively(
			inout_objectMaterialAndLayerHolderSet,
			boundsList,
			in_RootGameObjectToCalculateBounds.transform);

		Bounds totallBounds;

		if (boundsList.Count > 0)
			totallBounds = boundsList[0];
		else
			totallBounds = new Bounds();

		for (int i = 1; i < boundsList.Count; i++)
		{
			Bounds tmp = boundsList[i];
			// Encapsulating both corners grows the box to cover the other box.
			totallBounds.Encapsulate(tmp.min);
			totallBounds.Encapsulate(tmp.max);
		}
		return totallBounds;
	}

	private void AddChildrenBoundsToListAndSetMaterialWithLayersRecursively(HashSet<ObjectMaterialAndLayerHolder> inout_objectMaterialAndLayerHolderSet,
																			List<Bounds> inout_boundsList,
																			Transform in_parentTransform)
	{
		Renderer rendererComponent = in_parentTransform.gameObject.GetComponent<Renderer>();

		// Objects that are inactive or have no Renderer are neither moved to RTT nor measured, but
		// their children are still visited below.
		if (rendererComponent != null && in_parentTransform.gameObject.activeInHierarchy)
		{
			ObjectMaterialAndLayerHolder objectMaterialAndLayerHolder = new ObjectMaterialAndLayerHolder();

			objectMaterialAndLayerHolder.m_gameObject = in_parentTransform.gameObject;
			objectMaterialAndLayerHolder.m_sourceLayer = objectMaterialAndLayerHolder.m_gameObject.layer;
			objectMaterialAndLayerHolder.m_gameObject.layer = LayerMask.NameToLayer(RTT_LAYER_NAME);

			var sourceSharedMaterial = rendererComponent.sharedMaterial;

			//backuping and patching Render texture shader
			if (m_replacementShaderDictionary.ContainsKey(sourceSharedMaterial.shader))
			{
				// The shared material is saved only when its shader is swapped, so the restore
				// step resets only those objects.
				objectMaterialAndLayerHolder.m_sourceMaterial = sourceSharedMaterial;
				Shader newShader = m_replacementShaderDictionary[sourceSharedMaterial.shader];

				// Reading .material gives the renderer its own material instance, so the shared
				// asset is untouched; the restore step puts the saved shared material back.
				in_parentTransform.GetComponent<Renderer>().material.shader = newShader;
			}


			inout_objectMaterialAndLayerHolderSet.Add(objectMaterialAndLayerHolder);
			inout_boundsList.Add(in_parentTransform.gameObject.GetComponent<Renderer>().bounds);
		}

		for (int childI = 0; childI < in_parentTransform.childCount; childI++)
		{
			AddChildrenBoundsToListAndSetMaterialWithLayersRecursively(
				inout_objectMaterialAndLayerHolderSet,
				inout_boundsList,
				in_parentTransform.GetChild(childI));
		}
	}
	
	/// <summary>
	/// Puts every recorded object back on its layer and reassigns saved shared materials.
	/// </summary>
	private void RestoreAllObjectsAfterRendering(HashSet<ObjectMaterialAndLayerHolder> inout_objectMaterialAndLayerHolderSet)
	{
		foreach (ObjectMaterialAndLayerHolder objectMaterialAndLayerHolder in inout_objectMaterialAndLayerHolderSet)
		{
			objectMaterialAndLayerHolder.m_gameObject.layer = objectMaterialAndLayerHolder.m_sourceLayer;

			//restore objects material if current modificated
			if (objectMaterialAndLayerHolder.m_sourceMaterial != null)
			{
				objectMaterialAndLayerHolder.m_gameObject.GetComponent<Renderer>().sharedMaterial = objectMaterialAndLayerHolder.m_sourceMaterial;
			}
		}
	}

	private void PrepareCameraForRenderObjWithBounds(ref Camera inout_camera, ref Bounds in_bounds)
	{
		inout_camera.orthographic = true;

		// In perfect-pixel mode the view height is the next power of two above the bounds height
		// (3 gives 4, so orthographicSize is 2); otherwise the bounds exactly fill the view
		// vertically.
		if (m_POT_RenderType == RTT_POT_RENDER_TYPE.POT_TEXTURE_OBJECT_PERFECT_PIXEL)
		{
			inout_camera.orthographicSize = GetMaxPOT_fromValue(in_bounds.size.y) * 0.5f;
		}
		else
		{
			inout_camera.orthographicSize = in_bounds.size.y * 0.5f;
		}


		// The camera sits half the depth plus 2 in front of the center along -z. For center z = 0
		// and depth 4 it is at z = -4, so near (1) and far (6) cover z -3 to 2 and contain the
		// object's -2 to 2.
		inout_camera.farClipPlane = in_bounds.size.z + 2f;
		inout_camera.nearClipPlane = CAMERA_CLIP_OFFSETS;

		inout_camera.rect = new Rect(0f, 0f, 1f, 1f);

		Vector3 cameraPosition = in_bounds.center;
		cameraPosition.z -= (in_bounds.size.z * 0.5f + 2f);

		inout_camera.gameObject.transform.position = cameraPosition;

		// Only the RTT layer is drawn, over a fully transparent background.
		inout_camera.cullingMask = 1 << LayerMask.NameToLayer(RTT_LAYER_NAME);
		inout_camera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);

		//Best until this moment, but pin border dont rendering
		inout_camera.clearFlags = CameraClearFlags.SolidColor;
	}

	/// <summary>
	/// The same setup as PrepareCameraForRenderObjWithBounds, except the view height is always the
	/// bounds height, whatever the POT type.
	/// </summary>
	private void PrepareCameraForRenderObjWithBoundsShurp(ref Camera inout_camera, ref Bounds in_bounds)
	{
		inout_camera.orthographic = true;

		inout_camera.orthographicSize = in_bounds.size.y * 0.5f;

		inout_camera.farClipPlane = in_bounds.size.z + 2f;
		inout_camera.nearClipPlane = CAMERA_CLIP_OFFSETS;

		inout_camera.rect = new Rect(0f, 0f, 1f, 1f);
		inout_camera.cullingMask = 1 << LayerMask.NameToLayer(RTT_LAYER_NAME);

		Vector3 cameraPosition = in_bounds.center;
		cameraPosition.z -= (in_bounds.size.z * 0.5f + 2f);

		inout_camera.gameObject.transform.position = cameraPosition;
		inout_camera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);

		//Best until this moment, but pin border dont rendering
		inout_camera.clearFlags = CameraClearFlags.SolidColor;
	}

	/// <summary>
	/// Smallest power of two not below the value, with 2 as the minimum: 0.5 gives 2, 5 gives 8 and
	/// 8 gives 8.
	/// </summary>
	private float GetMaxPOT_fromValue(float in_value)
	{
		float powTwo = 2;

		while (powTwo < in_value)
		{
			powTwo *= 2;
		}

		return powTwo;
	}
}
