/*
 * Unity component holding an inspector-editable array of min/max integer pairs.
 */
using UnityEngine;

public class BulletHolder : MonoBehaviour
{
	[System.Serializable]
	public struct RangeLevelsStruct
	{
		public int min;
		public int max;
	}
	public RangeLevelsStruct[] RangeLevels;
}
