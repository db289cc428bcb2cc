/*
 * Applies textures from a downloaded bundle to the land scenery. For each entry in a fixed table,
 * it loads the named texture through the base class's GetTexture coroutine and waits for it. It
 * then puts the texture on a scene object's material, on the back-plate manager, or on matching
 * materials in the materials holder. Entries run one at a time and share a single job field, which
 * is released before and after each load and by KillJobs. The callback reports true if any texture
 * was applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetDownloaderLandMaterialManager : AssetDownloaderMaterialManagerBase, IAssetDownloadProcessor
{
	/// <summary>
	/// Chooses where a loaded texture goes: LAND, the default, uses the prefab's MeshRenderer
	/// material; BACK_PLATE_MGR uses the back-plate render manager; MATERIAL_HOLDER uses materials
	/// in LEVEL/materials_holder.
	/// </summary>
	private enum LandPartType
	{
		LAND,
		BACK_PLATE_MGR,
		MATERIAL_HOLDER
	}

	private class LandPart
	{
		public string path_to_prefab;

		public string material_name;

		public string texture_name;

		public LandPartType land_type;

		/// <summary>
		/// Shader property that LAND entries write to. MATERIAL_HOLDER entries set mainTexture
		/// instead, and BACK_PLATE_MGR entries ignore this field.
		/// </summary>
		public string texture_slot_name = "_MainTex";
	}

	protected Job _getTextureJob;

	/// <summary>
	/// Processed in order. One prefab can appear twice to fill two slots of one material:
	/// Land_BridgePlane gets _GlowMaskTexture and then _NoiseTexture.
	/// </summary>
	private List<LandPart> LandStructure = new List<LandPart>
	{
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_BridgePillar",
			material_name = "Land_BridgePillarMat",
			texture_name = "Land_BridgeAlbedoNew"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_Crystals",
			material_name = "Land_TitaniumMat",
			texture_name = "Land_TitaniumAlbedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_GeyserVar1",
			material_name = "Land_GeyserVar1Mat",
			texture_name = "Land_Geyser1Albedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_GeyserVar2",
			material_name = "Land_GeyserVar2Mat",
			texture_name = "Land_Geyser2Albedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_LittleAsteroids",
			material_name = "Land_CrystalsMat",
			texture_name = "Land_CrystalsAlbedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_RockUp",
			material_name = "Land_RockUpMat",
			texture_name = "Land_RockUpAlbedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_SideRock",
			material_name = "Land_SideRockMat",
			texture_name = "Land_RockSideAlbedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_BridgePlane",
			material_name = "Land_BridgePlaneMat",
			texture_name = "Land_BridgeGlowMask",
			texture_slot_name = "_GlowMaskTexture"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_BridgePlane",
			material_name = "Land_BridgePlaneMat",
			texture_name = "Land_BridgeNoiseMask",
			texture_slot_name = "_NoiseTexture"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_GridInear",
			material_name = "Land_GridInearMat",
			texture_name = "Land_GridSandAlbedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_GridInear",
			material_name = "Land_GridInearMat",
			texture_name = "Land_GridRockAlbedo",
			texture_slot_name = "_SecondTex"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_GridOuter",
			material_name = "Land_GridOuterMat",
			texture_name = "Land_GridSandAlbedo"
		},
		new LandPart
		{
			path_to_prefab = "LEVEL/LandBase/LandDark/Land_GridOuter",
			material_name = "Land_GridOuterMat",
			texture_name = "Land_GridRockAlbedo",
			texture_slot_name = "_SecondTex"
		},
		new LandPart
		{
			texture_name = "Land_Platform",
			material_name = "platform",
			land_type = LandPartType.BACK_PLATE_MGR
		},
		new LandPart
		{
			texture_name = "Land_PlatformDestroyed",
			material_name = "platform_destroyed",
			land_type = LandPartType.MATERIAL_HOLDER
		}
	};

	public IEnumerator process_asset(AssetDownloadMetadata metadata, AssetBundle bundle, System.Action<bool> cb)
	{
		// A null bundle reports false at once and leaves the scene untouched.
		if (bundle == null)
		{
			cb(obj: false);
			yield break;
		}
		bool at_least_one_applied = false;
		foreach (LandPart land_struct in LandStructure)
		{
			Texture2D texture = null;
			bool got_texture_result = false;
			// Kills any job left over from the previous entry or an earlier call before the field
			// is replaced.
			ReleaseGetTextureJob();
			// should_contain_asset is false, so an entry whose texture is absent from the bundle
			// is skipped without an error log.
			_getTextureJob = Job.make(GetTexture(metadata, bundle, land_struct.texture_name, should_contain_asset: false, delegate(Texture2D tex, bool result)
			{
				got_texture_result = true;
				if (result)
				{
					texture = tex;
				}
			}), isNetwork: true);
			// Waits frame by frame until the callback fires or the job stops. If the job is killed
			// first, texture stays null and the entry is skipped.
			while (!got_texture_result && JobHelper.is_running(_getTextureJob))
			{
				yield return null;
			}
			ReleaseGetTextureJob();
			if (texture == null)
			{
				continue;
			}
			if (land_struct.land_type == LandPartType.BACK_PLATE_MGR)
			{
				BackPlateRenderMgr.instance.SetPlateMaterialTexture(texture);
				at_least_one_applied = true;
				continue;
			}
			if (land_struct.land_type == LandPartType.MATERIAL_HOLDER)
			{
				GameObject gameObject = GameObject.Find("LEVEL/materials_holder");
				if (gameObject != null)
				{
					MaterialsHolder component = gameObject.GetComponent<MaterialsHolder>();
					// Every holder material whose name starts with material_name gets the texture,
					// so one entry can update several materials.
					foreach (Material material in component.materials)
					{
						if (material.name.StartsWith(land_struct.material_name))
						{
							material.mainTexture = texture;
							at_least_one_applied = true;
						}
					}
				}
				else
				{
					zalleZo.Error(this, "Holder not found");
				}
				continue;
			}
			GameObject gameObject2 = GameObject.Find(land_struct.path_to_prefab);
			if (gameObject2 != null)
			{
				Material sharedMaterial = gameObject2.GetComponent<MeshRenderer>().sharedMaterial;
				// The prefix check keeps the texture off an unexpected material; a mismatch is
				// logged and the entry is skipped.
				if (sharedMaterial.name.StartsWith(land_struct.material_name))
				{
					sharedMaterial.SetTexture(land_struct.texture_slot_name, texture);
					at_least_one_applied = true;
				}
				else
				{
					zalleZo.Error(this, "Wrong material: " + land_struct);
				}
			}
			else
			{
				zalleZo.Error(this, "Holder not found - " + land_struct.path_to_prefab);
			}
		}
		// True when at least one entry was applied, even if others failed; false only if none was.
		cb(at_least_one_applied);
	}

	/// <summary>
	/// Kills only the current texture load. A running process_asset then treats that entry as
	/// missing and moves on to the next one.
	/// </summary>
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
