/*
 * Holds a plate map text asset with plate materials for intact and destroyed states.
 */
using UnityEngine;

public class BackLayerCustomPlateProp : MonoBehaviour
{
    public TextAsset CustomPlateMap;
    public Material PlateMaterial;
    public Material DestroyedPlateMaterial;
}
