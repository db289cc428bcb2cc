/*
 * ReferenceHolder stores one GameObject reference; PureRendererModelHideTransforms turns a list of
 * transforms' objects on or off together, skipping empty slots, also in edit mode.
 */
using UnityEngine;

public class ReferenceHolder : MonoBehaviour
{
	public GameObject Reference;
}

[ExecuteInEditMode]
public class PureRendererModelHideTransforms : MonoBehaviour
{
	public Transform[] HideTransforms;

	public void SetVisibility(bool in_isVisible)
	{
		for(int i = 0; i < HideTransforms.Length; ++i)
		{
			if(HideTransforms[i] == null)
				continue;

			HideTransforms[i].gameObject.SetActive(in_isVisible);
		}
	}
}
