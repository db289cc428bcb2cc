// Stands in for ex2D's exAtlas, a texture atlas (a renderer that can't be had here): only a name that sprites refer to.
using UnityEngine;

public class exAtlas : ScriptableObject
{
}
