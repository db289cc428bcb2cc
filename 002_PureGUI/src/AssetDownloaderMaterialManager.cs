/*
 * Applies one texture from a downloaded bundle: the asset with the same name as the bundle. It
 * loads the texture through the base class's GetTexture in a job and waits for the result. In
 * normal mode it sets the texture as mainTexture on every matching material in
 * LEVEL/materials_holder. In atlas mode it points the matching atlas texture at the new texture's
 * native data. The callback reports whether a texture was loaded, not whether it was applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetDownloaderMaterialManager : AssetDownloaderMaterialManagerBase, IAssetDownloadProcessor
{
	/// <summary>
	/// Invoked with the new texture just before non-atlas materials change, if anything is
	/// subscribed.
	/// </summary>
	public static Action<Texture2D> BeforeMaterialTextureChanged;

	private string _material_name;

	private bool _checkPlate;

	private bool _checkWall;

	private bool _checkBoost;

	private bool _is_atlas;

	protected Job _getTextureJob;

	private List<Texture2D> test = new List<Texture2D>();

	/// <summary>
	/// materials_name is matched as a name prefix in normal mode but must equal the atlas texture's
	/// name exactly in atlas mode.
	/// </summary>
	public AssetDownloaderMaterialManager(string materials_name, bool in_checkPlate = false, bool in_checkWall = false, bool in_checkBoost = false, bool is_atlas = false)
	{
		_material_name = materials_name;
		_checkPlate = in_checkPlate;
		_checkWall = in_checkWall;
		_checkBoost = in_checkBoost;
		_is_atlas = is_atlas;
	}

	public IEnumerator process_asset(AssetDownloadMetadata metadata, AssetBundle bundle, System.Action<bool> cb)
	{
		if (bundle == null)
		{
			cb(obj: false);
			yield break;
		}
		Texture2D texture = null;
		bool got_texture_result = false;
		ReleaseGetTextureJob();
		// should_contain_asset is true, so a bundle lacking its own-named asset is logged as an
		// error.
		_getTextureJob = Job.make(GetTexture(metadata, bundle, metadata.bundle_name, true, delegate(Texture2D tex, bool result)
		{
			got_texture_result = true;
			if (result)
			{
				texture = tex;
			}
		}), isNetwork: true);
		// Leaves the loop when the callback fires or the job ends; the job is released right
		// after.
		while (!got_texture_result && JobHelper.is_running(_getTextureJob))
		{
			yield return null;
		}
		ReleaseGetTextureJob();
		if (texture != null)
		{
			if (!string.IsNullOrEmpty(_material_name))
			{
				GameObject gameObject = GameObject.Find("LEVEL/materials_holder");
				if (gameObject != null)
				{
					MaterialsHolder component = gameObject.GetComponent<MaterialsHolder>();
					if (!_is_atlas)
					{
						if (BeforeMaterialTextureChanged != null)
						{
							BeforeMaterialTextureChanged(texture);
						}
						foreach (Material material in component.materials)
						{
							if (material.name.StartsWith(_material_name))
							{
								material.mainTexture = texture;
							}
						}
						// When _checkBoost is set, the boost render manager also receives the
						// texture.
						if (_checkBoost)
						{
							BoostGameObjectRenderMgr.instance.SetMaterialTexture(texture);
						}
					}
					else
					{
						bool done = false;
						foreach (Texture2D atlas_texture in component.atlas_textures)
						{
							if (atlas_texture.name == _material_name)
							{
								try
								{
									zalleZo.Info(this, "Applying atlas material " + atlas_texture.name);
									// Keeps the source texture referenced in this manager's list
									// after the method ends, while the atlas uses its native data.
									test.Add(texture);
									// Rebinds the existing atlas texture to the new texture's
									// native resource rather than copying pixels. An exception is
									// logged and rethrown, which ends the coroutine before cb
									// runs.
									atlas_texture.UpdateExternalTexture(texture.GetNativeTexturePtr());
									done = true;
								}
								catch (Exception ex)
								{
									zalleZo.Error(ex);
									throw ex;
								}
								// Only the first atlas texture with a matching name is updated.
								break;
							}
						}
						if (!done)
						{
							zalleZo.Error(this, "Error applying atlas texture " + _material_name + " - atlas not found");
						}
					}
				}
			}
			else
			{
				zalleZo.Error(this, "Holder not found");
			}
		}
		else
		{
			zalleZo.Error(this, "Material is not defined for " + metadata.bundle_name + " doing nothing");
		}
		cb(texture != null);
	}

	public void KillJobs()
	{
		ReleaseGetTextureJob();
	}

	private void ReleaseGetTextureJob()
	{
		JobHelper.kill_job(_getTextureJob);
		_getTextureJob = null;
	}
}
