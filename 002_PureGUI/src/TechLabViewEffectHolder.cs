/*
 * Gathers scene references for a projector effect (work group, glow, rings, lens, particles and
 * crystal root) in one place; it has no logic.
 */
using UnityEngine;

public class TechLabViewEffectHolder : MonoBehaviour
{
    public GameObject ProjectorWorkGroup;
    public Renderer ProjectorGlowRenderer;
    public UVAnimationMover ProjectorGlowUVMover;
    public Renderer ProjectorRingARenderer;
    public Renderer ProjectorRingBRenderer;
    public Renderer ProjectorRingCRenderer;
    public Renderer LensRenderer;
    public Renderer LensGlowRenderer;
    public Renderer ProjectorParticleRenderer;
    public Transform CrystalRootTransform;
}
