/*
 * Holds inspector-set tuning for the air disruptor effect: each Vector2 is an x-to-y range lerped
 * by charge value, and the two floats are charge thresholds.
 */
using UnityEngine;



public class AirDisruptorViewControllerPropHolder : MonoBehaviour
{
    public Vector2 GlassWaveSpeed;
    public Vector2 GlassWaveIntervalSpeed;

    public Vector2 LightParticlesSpeed;
    public float LightParticlesFadeValue;

    public Vector2 BlueOrbSize;

    public Vector2 RedRingSize;
    public float RedRingTurnOnValue;
}
