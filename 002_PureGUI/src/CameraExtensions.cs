using UnityEngine;

/// <summary>
/// Turns layers of a camera's culling mask off and on, by mask or by layer name.
/// </summary>
public static class CameraExtensions
{
	public static void LayerCullingHide(this Camera camera, int mask)
	{
		camera.cullingMask &= ~mask;
	}

	public static void LayerCullingHide(this Camera camera, string layer)
	{
		camera.LayerCullingHide(1 << LayerMask.NameToLayer(layer));
	}

	public static void LayerCullingShow(this Camera camera, string layer)
	{
		camera.cullingMask |= 1 << LayerMask.NameToLayer(layer);
	}
}
