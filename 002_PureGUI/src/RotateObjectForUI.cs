/*
 * Turns a transform about its local up axis at speed degrees per second of unscaled time, so
 * Time.timeScale does not slow it. RotateY adds a one-off turn.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class RotateObjectForUI : MonoBehaviour
{
	public float speed = 20f;
	public Transform m_transform;
	private bool m_needInit = true;

	// Methods
	private void Update()
	{
		if (this.m_needInit)
		{
			this.m_needInit = false;
			// The transform is taken from this object on the first Update, replacing any value
			// assigned beforehand.
			this.m_transform = base.GetComponent<Transform>();
		}
		this.m_transform.Rotate(Vector3.up, Time.unscaledDeltaTime * this.speed);
	}

	public void RotateY(float in_angle)
	{
		this.m_transform.Rotate(Vector3.up, in_angle);
	}
}
