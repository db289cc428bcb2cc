/*
 * Holds an inspector-assignable array of any Unity objects, with no behaviour.
 */
using UnityEngine;

public class AnyTypeArray : MonoBehaviour
{
	public Object[] array;
}
