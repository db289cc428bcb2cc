using UnityEngine;

/// <summary>
/// Marks a root object of the scene that cutscenes may bind actors to by name, also while it is
/// inactive.
/// </summary>
public class Root : MonoBehaviour
{
}
