/*
 * Holds a special destroy code string, empty by default, set per object.
 */
using UnityEngine;

public class SpecialDestroy : MonoBehaviour 
{
	public string SpecialDestroyCode = string.Empty;
}
