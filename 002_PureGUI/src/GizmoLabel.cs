using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class GizmoLabel : MonoBehaviour {

	
}
