/*
 * Holds references to a prop holder prefab and a glow object for other code to use.
 */
using UnityEngine;

public class StatueViewEffectHolder : MonoBehaviour
{
public GameObject TechLabViewPropHolderPref;
public GameObject Glow;
}
