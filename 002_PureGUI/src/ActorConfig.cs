/*
 * A MonoBehaviour that only carries four per-object boolean flags.
 */
using UnityEngine;

public class ActorConfig : MonoBehaviour
{
	public bool findOnScene;

	public bool notForBake;

	public bool serializeTransform;

	public bool restoreTransform;
}
