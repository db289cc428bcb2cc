using UnityEngine;

/// <summary>
/// Holds the root, horizontal and vertical rotation transforms for the ground object.
/// </summary>
[ExecuteInEditMode]//attention! crutch for serialization of monobehaviour in editor.
//monobehaviour properties of ground build objects
public class ObjectProperties : MonoBehaviour
{
    public Transform MainTransform;
    public Transform RotationTransform;
    public Transform VerticalRotationTransform;
}
