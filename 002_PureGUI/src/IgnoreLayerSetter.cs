/*
 * Empty component; having it on a GameObject is the only information it carries.
 */
using UnityEngine;

public class IgnoreLayerSetter : MonoBehaviour
{
}
