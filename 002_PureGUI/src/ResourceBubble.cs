/*
 * Calls OnResourceTouchCallback when a ray reported by the game camera's raycast control hits this
 * object's collider within the given distance. It subscribes on enable and unsubscribes on
 * disable, each only if the camera exists.
 */
using UnityEngine;

public class ResourceBubble : MonoBehaviour
{
    public delegate void ResourceTouchDelegate();
	public ResourceTouchDelegate OnResourceTouchCallback;

	public AnimationCurve BubbleDisappearCurve;

	public string CollectFXName;
	public float CollectFXTimelenght;
	
	private void OnEnable( )
	{
		if( GameCamera.isInstantinated ) 
			GameCamera.get.raycastControl.OnRaycastHitWithRayParamCallback += Touched;

	}

	void OnDisable( )
	{
		if( GameCamera.isInstantinated ) 
			GameCamera.get.raycastControl.OnRaycastHitWithRayParamCallback -= Touched;
	}
	
	private void Touched(Ray ray, float dist)
	{
		RaycastHit hitInfo;
		if( GetComponent<Collider>().Raycast(ray, out hitInfo, dist) && OnResourceTouchCallback != null)
		{
			OnResourceTouchCallback();
		}
	}
}
