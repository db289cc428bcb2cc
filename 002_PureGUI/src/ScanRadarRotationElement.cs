/*
 * Spins one radar part about the up axis, taking the spin direction from the sign of RotationSpeed
 * and wrapping the angle once it passes 360 degrees.
 */
using UnityEngine;
using System;

[Serializable]
public class ScanRadarRotationElement
{
	public Transform ElementTransform;
	public float RotationSpeed;

	private float m_currentRotationValue;

	public void Init()
	{
	}

	public void Update(float in_dt)
	{
		m_currentRotationValue += in_dt * Mathf.Abs(RotationSpeed);
		if(m_currentRotationValue > 360f)
		{
			m_currentRotationValue %= 360f;
		}
		
		ElementTransform.localRotation = Quaternion.AngleAxis(m_currentRotationValue, RotationSpeed > 0f ? Vector3.up : Vector3.down);
	}
}
