/*
 * Exposes the game camera's position, rotation, height percent and view angle as four properties,
 * each forwarding to the matching GameCamera control. When GameCamera.isInstantinated is false,
 * getters return zero or identity and setters are ignored, so callers need no instance check of
 * their own.
 */
using UnityEngine;

public class CameraFlyByController : MonoBehaviour
{
	public Vector3 Position
	{
		get { return GameCamera.isInstantinated ? GameCamera.get.dragControl.Position : Vector3.zero; }
		set {if (GameCamera.isInstantinated) GameCamera.get.dragControl.Position = value;}
	}

	public Quaternion Rotation
	{
		get { return GameCamera.isInstantinated ? GameCamera.get.rotationControl.Rotation : Quaternion.identity; }
		set {if (GameCamera.isInstantinated) GameCamera.get.rotationControl.Rotation = value;}
	}

	public float Percent
	{
		get { return GameCamera.isInstantinated ? GameCamera.get.heightControl.Percent : 0; }
		set { if (GameCamera.isInstantinated) GameCamera.get.heightControl.Percent = value; }
	}

	public float Angle
	{
		get { return GameCamera.isInstantinated ? GameCamera.get.viewControl.Angle : 0; }
		set { if (GameCamera.isInstantinated) GameCamera.get.viewControl.Angle = value; }
	}
}
