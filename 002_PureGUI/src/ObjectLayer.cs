/*
 * Assigns a layer to a GameObject and, when includeChilds is true, to its descendants. An object
 * carrying IgnoreLayerSetter ends the walk, so it and its whole subtree keep their layers. One
 * overload also leaves alone any child already on a skip layer, together with that child's
 * subtree.
 */
using UnityEngine;

public class ObjectLayer
{
	// Changes recursively the layer for specified GameObject
	public static void SetLayerForObject(GameObject go, int in_layer, int in_skipLayer, bool includeChilds = false)
	{
		if (go.GetComponent<IgnoreLayerSetter>() != null)
		{
			return;
		}

		go.layer = in_layer;
		if (includeChilds == true)
			foreach (Transform child in go.transform)
			{
				// The skip test is applied to children only; the root always changes unless it
				// carries IgnoreLayerSetter.
				if (child.gameObject.layer == in_skipLayer) continue;
				SetLayerForObject(child.gameObject, in_layer, in_skipLayer, includeChilds);
			}
	}

	public static void SetLayerForObject(GameObject in_parentObject, int in_layerIndex, bool includeChilds = false)
	{
		if (in_parentObject.GetComponent<IgnoreLayerSetter>() != null)
		{
			return;
		}

		in_parentObject.layer = in_layerIndex;

		if (includeChilds == true)
		{
			foreach (Transform child in in_parentObject.transform)
				ObjectLayer.SetLayerForObject(child.gameObject, in_layerIndex, includeChilds);
		}
	}

	// The PureGUI widgets' name for SetLayerForObject.
	public static void SetLayerMask(GameObject in_parentObject, int in_layerIndex, bool includeChilds = false)
	{
		// Forwards to the overload without a skip layer.
		SetLayerForObject(in_parentObject, in_layerIndex, includeChilds);
	}
}
