/*
 * Serialized tuning values for PrismaticRayViewController: the prefabs it instantiates, end points
 * for power-driven scaling, color curves, scroll and rotation speeds, and the multi-target ray
 * layout.
 */
using UnityEngine;

using System;

[Serializable]
public class PrismaticRayViewControllerPropHolder:MonoBehaviour
{
	public GameObject PrismaticRayViewCoreHolderObj;
	public GameObject PrismaticRayViewMultitargetRayHolderObj;

	public float LaserStartRayMaxScale = 2f;
	public float LaserRayGroupWideScale = 2f;
	public float LaserRayOreolWideScale = 2f;

	public AnimationCurve RedPowerCurve;
	public AnimationCurve GreenPowerCurve;
	public AnimationCurve BluePowerCurve;
	public AnimationCurve OreolTranspPowerCurve;

	public Color MainColor;

	public float CoreOffsetSpeed = 0.2f;
	public float RayOffsetSpeed = 0.2f;

	public float RotatorMaxSpeed = 0.2f;
	public float PetalMaxOffset = 0.2f;

	public float OreolMinRotationSpeed = 0.5f;
	public float OreolMaxRotationSpeed = 0.5f;

	/// <summary>
	/// Sets how many multi-target rays are built, spaced evenly on a circle of MultiCoreRadius.
	/// </summary>
	public int MultiCoreCount;
	public float MultiCoreRadius;
}
