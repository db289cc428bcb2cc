/*
 * Inspector data for repair plate visuals: reference material, meshes, wave pulse and fade speeds.
 */
using UnityEngine;

public class SelectRepairPlatePropHolder : MonoBehaviour {
    public Material RepairPlateReferenceMaterial;
    public Mesh[] MeshHolder;

    public float WavePulseSpeed = 1f;
    public float WaveMaxScale = 10f;
    public float WaveWide = 0.05f;

    public float FadeInSpeed = 2.5f;
    public float FadeOutSpeed = 0.5f;

}
