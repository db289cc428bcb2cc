/*
 * Supplies a frame delta measured in real time, which keeps running when Time.timeScale is 0, plus
 * a Wait coroutine on the same clock. Update fills the static properties each frame in play mode
 * and sets them to zero in edit mode.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class fxTimer : MonoSingleton<fxTimer> {
	private fxTimer() { }   // make the constructor private so this singleton cannot be constructed from the outside

	// default unity Time.deltaTime does not work when timescale = 0
	
	private const float MaxDelta = 1f / 3f;
	
	public static float DeltaTime { get { return instance.deltaTime; } } 	
	public static float SmoothDeltaTime { get { return instance.smoothDeltaTime; } }

	
	float deltaTime;
	float lastTime;
	float smoothDeltaTime;
	
	protected override void OnEnable() {
		// Hides the singleton's object from the hierarchy and keeps it out of saved scenes, which
		// matters because the class also runs in edit mode.
		gameObject.hideFlags = HideFlags.HideAndDontSave;
	}
	
	void Start() {
		lastTime = Time.realtimeSinceStartup;
		deltaTime = smoothDeltaTime = 0f;
	}
	
	public static IEnumerator Wait(float seconds) {
		float t = Time.realtimeSinceStartup;
		while(Time.realtimeSinceStartup - t < seconds) {
			yield return null;
		}
	}
	
	void Update() {
		if(Application.isPlaying) {
			// Clamping to MaxDelta caps a 2 second hitch at about 0.333 seconds. With a lerp
			// factor of 1, the smoothed value equals deltaTime.
			deltaTime = Mathf.Clamp(Time.realtimeSinceStartup - lastTime, 0f, MaxDelta);
			lastTime = Time.realtimeSinceStartup;
			smoothDeltaTime = Mathf.Lerp(smoothDeltaTime, deltaTime, 1f);
		} else {
			deltaTime = smoothDeltaTime = 0f;
		}
	}
}
