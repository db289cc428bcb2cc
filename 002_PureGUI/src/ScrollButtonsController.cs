/*
 * Keeps these scroll buttons hidden on every platform except the editor, canvas, steam and
 * non-mobile win8. SetActive shows or hides them only on those platforms and always hides them
 * elsewhere.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ScrollButtonsController : MonoBehaviour
{
	public bool ControlActivityOnEnable = true;

	// Methods
	private void OnEnable()
	{
		if (this.ControlActivityOnEnable || base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(isAvailablePlatform);
		}
	}

	public void SetActive(bool active)
	{
		if (isAvailablePlatform)
		{
			base.gameObject.SetActive(active);
        }
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public static bool isAvailablePlatform 
	{
		get 
		{
			Platforms currentPlatform = PlatformHelper.currentPlatform();
			return ((currentPlatform == Platforms.editor) || ((currentPlatform == Platforms.canvas) || ((currentPlatform == Platforms.steam) || ((currentPlatform == Platforms.win8) && !PlatformHelper.IsWsaMobilePlatform))));
		} 
	}
}
