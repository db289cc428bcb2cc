/*
 * On Start, sets the required Canvas's world camera to the camera held by RenderCamera.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasConfig : MonoBehaviour
{
	public string cameraName = "Main Camera";
	
	public void Start() {
		Canvas canvas = GetComponent<Canvas>();
		canvas.worldCamera = RenderCamera.get.Camera;
    }
}
