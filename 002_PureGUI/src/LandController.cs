/*
 * Opens a minerals or uranium info popup when land is tapped in builder mode. Update retries
 * subscribing Touched to the camera's raycast callback until it succeeds, and Touched then checks
 * the app state and active tool, casts the ray again and picks the popup by the hit object's tag.
 */
using UnityEngine;

public class LandController : MonoBehaviour
{		
	private bool _subscribedToRaycastHit;
	public float DistanceHitIncreaseCoef;

	private void SubscribeToRaycastHit ()
	{
		if (_subscribedToRaycastHit) {
			return;
		}

		if (GameCamera.isInstantinated && GameCamera.get.raycastControl != null) {
			GameCamera.get.raycastControl.OnRaycastHitWithRayParamCallback += Touched;
			_subscribedToRaycastHit = true;
		}			
	}
	
	void Update ()
	{
		SubscribeToRaycastHit ();
	}

	/// <summary>
	/// Handles the touch event
	/// </summary>
	/// <param name="ray">The ray</param>
	private void Touched (Ray ray, float dist)
	{
		if (App.get.AppState != AppState.Builder) {
			return;
		}

		MainBuilderTool mainBuilderTool = (App.get.CityMapView != null) ? App.get.CityMapView.ActiveTool as MainBuilderTool : null;

		if (mainBuilderTool == null || mainBuilderTool.ChildTool != null) {
			return;
		}

		Ray rayInfo = ray;
		RaycastHit hitInfo;
		// The range is the coefficient times the incoming distance, floored at 1: a coefficient of
		// 1.5 and dist 10 give 15, and a coefficient of 0 gives 1.
		if (Physics.Raycast (rayInfo, out hitInfo, Mathf.Clamp (DistanceHitIncreaseCoef * dist, 1f, int.MaxValue)) && hitInfo.collider != null) {
			if (hitInfo.collider.gameObject.tag == "LandMineral" || hitInfo.collider.gameObject.tag == "LandUranium") {
				mainBuilderTool.OnClickedForPopupHandler (hitInfo.collider.gameObject.tag == "LandMineral" ? UIFormResources.GetMineralsInfoPopupParams () : UIFormResources.GetUraniumInfoPopupParams ());
			}
		}
	}
}
