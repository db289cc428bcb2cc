/*
 * Activates a GameObject and, depth-first, every descendant; a null object is ignored.
 */
using UnityEngine;

public class GameObjectUtils
{
	public static void SetActiveRecursively(GameObject go)
	{
		if (go == null) return;

		go.SetActive(true);

		foreach (Transform child in go.transform)
		{
			SetActiveRecursively(child.gameObject);
		}
	}
}
