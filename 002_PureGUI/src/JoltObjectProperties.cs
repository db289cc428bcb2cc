/*
 * Sends one camera jolt, using this object's position, effect time and amplitude, on the first
 * Update after each enable.
 */
using UnityEngine;

public class JoltObjectProperties : MonoBehaviour {

	public float effectTime = 1f;
	public float amplitude = 1f;

	private bool m_needSendJolt;

	private void OnEnable() {
		m_needSendJolt = true;
	}

	private void Update () {
		if (m_needSendJolt) {
			MonoSingleton<GameCamera>.@get.viewControl.AddNewJolt(effectTime, amplitude, transform.position);
			m_needSendJolt = false;
		}
	}
}
