/*
 * Wraps one instantiated multi-target ray. InitRay builds it as an inactive child of the core at a
 * given local position, and SetTarget binds a damage point and shows it. UpdateTransform stretches
 * and turns the ray toward that point, and Clear hides it and drops the target.
 */
using UnityEngine;

public class PrismaticSimpleRay
{
	public const string LASER_GROUP_NAME = "laser_ray_group";
	public const float LASER_WIDE = 1.3f;

	GameObject m_rayObj;
	Transform m_selfTransform;
	Transform m_rayTransform;
	Transform m_targetDamagePointTransform;

	public void InitRay(GameObject in_simpleRayPrefab, Transform in_parentCoreTransform, Vector3 in_localPosition, Material in_material)
	{
		GameObject newSimpleRayObj = UnityEngine.Object.Instantiate(in_simpleRayPrefab) as GameObject;

		m_selfTransform = newSimpleRayObj.transform;

		m_selfTransform.parent = in_parentCoreTransform;
		m_selfTransform.localRotation = Quaternion.identity;
		m_selfTransform.localScale = Vector3.one;
		m_selfTransform.localPosition = in_localPosition;

		newSimpleRayObj.SetActive( false );

		m_rayObj = newSimpleRayObj;

		// This is the same child name the controller reads the template material from; here it
		// receives the shared material.
		m_rayTransform = m_selfTransform.FindChild(LASER_GROUP_NAME);

		m_rayTransform.gameObject.GetComponent<Renderer>().material = in_material;

	}

	public void SetTarget(Transform in_transform)
	{
		m_targetDamagePointTransform = in_transform;

		// A null target is stored, but the ray stays inactive.
		if (in_transform == null) return;

		m_rayObj.SetActive(true);
	}

	public void Clear()
	{
		m_rayObj.SetActive(false);
		m_targetDamagePointTransform = null;
	}

	public void UpdateTransform(float in_coreScale, Transform in_cameraTransform)
	{
		Vector3 targetPositipn = m_targetDamagePointTransform.position;
		Vector3 ownPosition = m_selfTransform.position;
		//scale

		Vector3 vect = Vector3.one;
		vect.z = Vector3.Distance(targetPositipn, m_selfTransform.position);
		vect.y = LASER_WIDE;

		// Z is the target distance and Y is LASER_WIDE, both divided by the core scale. E.g.
		// distance 6 with scale 2 gives (0.5, 0.65, 3).
		m_rayTransform.localScale = vect / in_coreScale;

		//rotate to laser camera to chdrgt core
		Vector3 correntOnCamera = ownPosition - targetPositipn;
		Quaternion vectRot = Quaternion.LookRotation(-correntOnCamera);

		TransformHelper.RotateLaserGroupBillboardWithLocalRotation(m_selfTransform, in_cameraTransform, vectRot);
	}

}
