/*
 * Shows the live values of the touch-control singleton as stacked labels: turn angle, pinch
 * distance, their per-frame deltas, and two-finger scroll.
 */
using UnityEngine;

public class TouchTest : MonoBehaviour {
	void OnGUI() {
		// GUILayout stacks each label under the one before, so no rects are needed.
		GUILayout.Label("turnAngle:" + MonoSingleton<TouchControl>.get.turnAngle);
		GUILayout.Label("turnAngleDelta:" + MonoSingleton<TouchControl>.get.turnAngleDelta);
		GUILayout.Label("pinchDistance:" + MonoSingleton<TouchControl>.get.pinchDistance);
		GUILayout.Label("pinchDistanceDelta:" + MonoSingleton<TouchControl>.get.pinchDistanceDelta);
		GUILayout.Label("twoFingerScroll:" + MonoSingleton<TouchControl>.get.twoFingerScroll);
    }
}
