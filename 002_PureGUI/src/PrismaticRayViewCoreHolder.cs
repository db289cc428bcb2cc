/*
 * Holds inspector references to the transforms and objects that make up a prismatic ray's visual
 * parts, for other code to reach; it has no behaviour of its own.
 */
using UnityEngine;

public class PrismaticRayViewCoreHolder : MonoBehaviour {

	public Transform LaserGroupTransform;
	public Transform LaserRayGroupTransform;
	public Transform OreolGroupTransform;
	public Transform DamageEffectTransform;
	
	public GameObject OuterRayObj;
	public GameObject InearRayObj;
	public GameObject StartRayObj;
	public GameObject CoreGlowObj;
	public GameObject CoreObj;
	public GameObject OreolFronFaceRayObj;
	public GameObject OreolBackFaceRayObj;
	public GameObject OreolGlowObj;
	public GameObject CoreCenterObj;
	public GameObject MultiCoreObj;
	public GameObject MultiCoreCenterObj;

}
