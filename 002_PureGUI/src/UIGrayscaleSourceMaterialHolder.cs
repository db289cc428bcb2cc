/*
 * A ScriptableObject asset whose only data is one source Material reference.
 */
using UnityEngine;

public class UIGrayscaleSourceMaterialHolder : ScriptableObject
{
	public Material SourceMaterial;
}
