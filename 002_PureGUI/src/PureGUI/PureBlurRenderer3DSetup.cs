/*
 * A renderer setup variant that places the pivot from its own inspector fields instead of a
 * PureRendererConfig. The pivot is offset from the Renderer3DLayer position, placed at the
 * absolute z distance and tilted by angle with a fixed 180 degree yaw.
 */
using UnityEngine;

namespace PureGUI
{	
[System.Serializable]
[AddComponentMenu("PureGUI/PureBlurRenderer3DSetup")]
public class PureBlurRenderer3DSetup : PureRenderer3DSetup
{

	public float angle;
	public float distance;
	public float speed;
	public float xOffset;
	public float yOffset;

	protected override void SetupNewObjectToRenderImpl()
	{
		// Only the pivot's descendants move to this component's layer, replacing the layer the
		// base setter assigned.
		ChangeLayersRecursively(pivot, this.gameObject.layer);
		pivot.transform.position = new Vector3(PureCamera.Renderer3DLayer.transform.position.x + xOffset, PureCamera.Renderer3DLayer.transform.position.y + yOffset, distance);
		objectToRender.transform.localPosition = Vector3.zero;
		m_rotationSpeed = speed;
		pivot.transform.localRotation = Quaternion.Euler(angle, 180f, 0);
	}

	/// <summary>
	/// The empty override skips the base per-frame rotation, so the pivot keeps the rotation set at
	/// setup.
	/// </summary>
	protected override void UpdateImpl()
	{

	}

}
}
