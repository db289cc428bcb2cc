/*
 * Holds inspector-assigned material, texture and shader lists and offers two operations: switching
 * every non-null fixMaterials entry to FixUvShader, and giving each renderer under a root object
 * its own random FillLevel.
 */
using UnityEngine;

public class MaterialsHolder : MonoBehaviour {

	public Material[] materials;
	public Material[] fixMaterials;
	public Texture2D[] atlas_textures;
	public Shader[] ShaderThatWillNeedToFix;
	public Shader FixUvShader;

	public void ChangeMaterialShaderToFixUvDamage () {
		for(int i=0;i<fixMaterials.Length;i++){
			Material mat = fixMaterials[i];
			if (mat!=null) 
				mat.shader = FixUvShader;
		}
	}

	public void SetUniqueMaterial (GameObject in_rootObject) {
		if (in_rootObject == null)
		return;

		Renderer[] renderers = in_rootObject.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in renderers) {
			if (r == null)
				continue;

			// A new block for each renderer gives each one a separate random value between 0.5 and
			// 1 without touching the shared material.
			MaterialPropertyBlock materialProperty = new MaterialPropertyBlock();
			float randomShaderParameter = Random.Range(0.5f, 1f);
			materialProperty.SetFloat(ShaderPropertyIDHolder.FillLevel, randomShaderParameter);
			r.SetPropertyBlock(materialProperty);
		}
	}
    
}
