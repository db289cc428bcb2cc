/*
 * Holds a material set at runtime and a destroyed flag; Unity serializes neither.
 */
using UnityEngine;

public class UIMaterialHolder : MonoBehaviour
{
	[System.NonSerialized]
	public Material HolderMaterial = null;
	[System.NonSerialized]
	public bool IsDestroyed;
}
