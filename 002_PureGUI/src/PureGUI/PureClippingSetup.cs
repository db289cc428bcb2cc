/*
 * Registers a rectangular clipping area with the camera's clipping layer while enabled and removes
 * it when disabled. It exposes the area and a cached transform through IClipingSetupInterface.
 */
using UnityEngine;
namespace PureGUI 
{
public class PureClippingSetup : MonoBehaviour, IClipingSetupInterface {

	public Rect Area;

	public Rect GetAreaRect()
		{
		return this.Area;
		}

	private bool m_transformInit = false;
	private Transform m_transform;
	/// <summary>
	/// The transform is fetched once, on the first call, and then reused.
	/// </summary>
	public Transform GetTransform()
		{
		if (!m_transformInit)
			{
			m_transformInit = true;
			m_transform = transform;
			}
		return m_transform;
		}

	void OnEnable()
		{
		PureCamera.ClippingLayer.EnableClipping(this);
		}

	void OnDisable()
		{
		// Unregistering checks first that the clipping layer exists, whereas OnEnable accesses it
		// unconditionally.
		if (PureCamera.IsClippingLayerInstantiated)
			{
			PureCamera.ClippingLayer.DisableClipping(this);
			}
		}

	void OnDrawGizmos()
		{
		PureCamera_Clipping.DrawScissorRect<PureClippingSetup>(this);
		}



	}
}
