/*
 * Per-model settings that UIRenderer3D reads for rotation, shadow, position offset, camera
 * placement and default animation.
 */
using UnityEngine;

public class UIRenderer3DConfig : MonoBehaviour
{
	public bool rotate = true;
	public bool disableRotationByDrag = false;

	public bool hasUnitShadow = false;

	public Vector3 positionOffset = Vector3.zero;

	public Vector3 cameraPosition = Vector3.zero;
	public Vector3 cameraRotation = Vector3.zero;

	public float shadowScale = 1.5f;

	public bool OverrideSetupDefaultAnimation = false;
	public bool NeedPlayDefaultAnimation = false;

	/// <summary>
	/// Sets only the camera, to (0, 5, -10) tilted 20 degrees about x; other fields keep their
	/// initial values.
	/// </summary>
	public void SetDefault()
	{
		cameraPosition = new Vector3(0, 5, -10);
		cameraRotation = new Vector3(20, 0, 0);
	}

}
