/*
 * Shows or hides the GameObject of every assigned transform; a null array does nothing and null
 * entries are skipped.
 */
using UnityEngine;


public class BuildsiteHideTransform : MonoBehaviour
{
	public Transform[] HideUnhideTransformsArray; 

	public void Hide()
	{
		HideUnhideAll(false);
	}

	public void UnHide()
	{
		HideUnhideAll(true);
	}

	private void HideUnhideAll(bool in_unhide)
	{
		if (HideUnhideTransformsArray == null)
			return;

		for (int i = 0; i < HideUnhideTransformsArray.Length; i++) 
		{
			Transform tr = HideUnhideTransformsArray[i];

			if (tr == null)
				continue;

			tr.gameObject.SetActive(in_unhide);
		}
	}
}
