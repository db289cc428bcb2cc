/*
 * Holds four inspector-set fields; this component has no behaviour.
 */
using UnityEngine;

public class Placeholder : MonoBehaviour {

	public string link;
	public bool findOnScene;
	public bool serializedTransform;
	public bool restoreTransform;
}
