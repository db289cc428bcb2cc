/*
 * Shows campaign star progress as a "current/max" counter and a bar, and plays a star-flight
 * effect. A copy of the StarGroup object is spawned on the canvas at the screen position of the
 * current map's OurAsteroid and handed to its StarFlightController. When that flight completes,
 * the copy is destroyed and TargetInAnimation plays on the slider. Flying stars are kept in a list
 * so StopAnimations, also reached from OnDisable, can release every one still in flight. Optional
 * message names are sent up the hierarchy when a flight finishes and when the target animation
 * finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CampaignStarsProgressSlider : MonoBehaviour
{
	public FxText ProgressCounter;
	public Image ProgressScale;
	public Image StarIcon;
	public StarFlightController StarGroup;
	public CounterSpriteAnimation TargetInAnimation;
	
	public string CompleteAnimationMessageName;
	
	/// <summary>
	/// Null until first needed, then holds the bar's width as first read. Later widths are scaled
	/// from this value, not from a width that has already been shrunk.
	/// </summary>
	float? _initialProgressScaleWidth;
	/// <summary>
	/// Flight controllers created by StartFlightAnimation and not yet released; each has
	/// StarAnimationCompletedHandler subscribed.
	/// </summary>
	List<StarFlightController> _starsList = new List<StarFlightController>();

	public string BonusStarFlightAnimationCompletedMessageName;
	public string BonusStarTargetInAnimationCompletedMessageName;

	/// <summary>
	/// Cached in Awake. Because a destroyed Unity object compares equal to null, the
	/// target-animation callback can test this before touching the object.
	/// </summary>
	GameObject _go;
	
#region MonoBehaviour

	void Awake()
	{
		SaveGoLink();
	}

	void OnDisable()
	{
		StopAnimations();
		StopTargetInAnimation();
	}

#endregion

	void SaveGoLink()
	{
		_go = gameObject;
	}

	public void StopAnimations()
	{
		ReleaseAllStarsrFlightControllers();
		StopTargetInAnimation();
	}

	void StopTargetInAnimation()
	{
		TargetInAnimation.StopAnimation();
		TargetInAnimation.Restore();
		TargetInAnimation.gameObject.SetActive(false);
	}

	/// <summary>
	/// Example: 3 of 12 stars gives the text "3/12" and a ratio of 0.25. That ratio becomes the
	/// fill amount for a Filled image, or a quarter of the remembered width otherwise.
	/// </summary>
	public void SetProgressCounterValue(int currentStarsCount, int maxStarsCount)
	{
		ProgressCounter.text = string.Format("{0}/{1}", currentStarsCount, maxStarsCount);
		var newWidth = (float) currentStarsCount/(float) maxStarsCount;
		
		if (ProgressScale.type == Image.Type.Filled)
		{
			ProgressScale.fillAmount = newWidth;
		}
		else
		{
			// Only the first call records the width, so the bar is always sized relative to its
			// original width.
			RememberInitialProgressScaleWidth();
		
			ProgressScale.rectTransform.sizeDelta = new Vector2(_initialProgressScaleWidth.Value*newWidth,
			                                                    ProgressScale.rectTransform.sizeDelta.y);
		}
	}

	void RememberInitialProgressScaleWidth()
	{
		if (_initialProgressScaleWidth == null)
		{
			_initialProgressScaleWidth = ProgressScale.rectTransform.sizeDelta.x;
		}
	}

	public void StartFlightAnimation()
	{
		// The StarGroup object itself is the template. Spawning yields null when there is no
		// parent Canvas, no App instance, or no current map asteroid.
		var newStar = InstantiateStar(StarGroup.gameObject, GetComponentInParent<Canvas>());

		if (newStar == null)
		{
			return;
		}

		var fc = newStar.gameObject.GetComponent<StarFlightController>();

		// A copy without a StarFlightController is destroyed at once, so no untracked object stays
		// on the canvas.
		if (fc == null)
		{
			Destroy(newStar.gameObject);
			return;
		}

		// Subscribing and listing the controller before the flight starts means a completion
		// raised during StartFlightAnimation still reaches the handler and finds the star in the
		// list.
		fc.AnimationCompleted += StarAnimationCompletedHandler;
		_starsList.Add(fc);

		fc.StartFlightAnimation(newStar, StarGroup.GetComponent<RectTransform>());
	}

	RectTransform InstantiateStar(GameObject starPrefab, Canvas canv)
	{
		if (starPrefab == null || canv == null)
		{
			return null;
		}

		if (!App.isInstantinated)
		{
			return null;
		}

		var map = App.get.GetCurrentMapView();

		if (map == null || map.OurAsteroid == null || map.OurAsteroid.GameObject == null)
		{
			return null;
		}

		// Instantiated at the origin and then reparented to the canvas root, so the star lives in
		// canvas space rather than under StarGroup's parent.
		var go = Instantiate(starPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		var childRT = go.GetComponent<RectTransform>();

		if (childRT == null)
		{
			Destroy(go);
			return null;
		}

		var parentRT = canv.GetComponent<RectTransform>();
		childRT.SetParent(parentRT);
		// Centre anchors and pivot make the anchored position set below count from the canvas
		// centre.
		ControlDefaultRectTransformParameters(childRT);
		var pos2d = CanvasExtensions.WorldToCanvas(canv, map.OurAsteroid.GameObject.transform.position,
		                                           GameCamera.get.viewControl.mainCamera);
		childRT.anchoredPosition3D = new Vector3(pos2d.x, pos2d.y, 0f);
		// SetParent keeps world scale by default, which can leave a non-unit local scale, so scale
		// is reset here.
		childRT.localScale = Vector3.one;
		return childRT;
	}
	
	static void ControlDefaultRectTransformParameters(RectTransform rt)
	{
		rt.anchorMin = new Vector2(0.5f, 0.5f);
		rt.anchorMax = new Vector2(0.5f, 0.5f);
		rt.pivot = new Vector2(0.5f, 0.5f);
		rt.anchoredPosition3D = Vector3.zero;
	}

	/// <summary>
	/// Runs once per finished star. The star is released and destroyed first, then
	/// TargetInAnimation is stopped, shown and restarted. The flight message goes out immediately,
	/// while the target-in message waits for the animation callback.
	/// </summary>
	void StarAnimationCompletedHandler(StarFlightController sender)
	{
		ReleaseStarFlightController(sender);

		TargetInAnimation.StopAnimation();
		TargetInAnimation.gameObject.SetActive(true);

		TargetInAnimation.StartAnimation((animation, res) =>
		                                 {
												 // The callback can arrive after this object is
												 // destroyed; these checks skip the cleanup and
												 // message in that case.
												 if (_go != null && TargetInAnimation != null)
												 {
													 StopTargetInAnimation();
													 
													 if (!string.IsNullOrEmpty(BonusStarTargetInAnimationCompletedMessageName))
													 {
														 // Sent to this object and its ancestors; no error is
														 // raised if none of them handles it.
														 gameObject.SendMessageUpwards(BonusStarTargetInAnimationCompletedMessageName, this, SendMessageOptions.DontRequireReceiver);
													 }
												 }
											 });
											 
		if (!string.IsNullOrEmpty(BonusStarFlightAnimationCompletedMessageName))
		{
			gameObject.SendMessageUpwards(BonusStarFlightAnimationCompletedMessageName, this, SendMessageOptions.DontRequireReceiver);
		}
	}

	void ReleaseStarFlightController(StarFlightController sender)
	{
		if (sender == null)
		{
			return;
		}

		// Removing the star from the list and unsubscribing before destroying it keeps a later
		// completion or StopAnimations from reaching the destroyed star.
		_starsList.Remove(sender);
		sender.AnimationCompleted -= StarAnimationCompletedHandler;
		sender.StopAnimations();
		Destroy(sender.gameObject);
	}

	void ReleaseAllStarsrFlightControllers()
	{
		// Walks backwards because each release removes the current element from _starsList.
		for (int i = _starsList.Count - 1; i >= 0; i--)
		{
			ReleaseStarFlightController(_starsList[i]);
		}
	}
}
