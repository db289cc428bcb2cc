using UnityEngine;

/// <summary>
/// Parenting, billboards that turn toward the camera, and visibility tests on transforms.
/// </summary>
public static class TransformHelper
{
	public static void ResetTransform(Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	/// <summary>
	/// Makes child a child of parent, lying at its origin with no rotation and unit scale.
	/// </summary>
	public static void LinkAndResetTransform(this Transform parent, Transform child)
	{
		child.SetParent(parent, false);
		ResetTransform(child);
	}

	/// <summary>
	/// Faces the camera, turned as the camera is.
	/// </summary>
	public static void RotateBillboard(Transform t, Transform cameraTransform)
	{
		t.rotation = cameraTransform.rotation;
	}

	/// <summary>
	/// Turns about the world up axis only, toward the camera.
	/// </summary>
	public static void RotateVerticalBillboard(Transform t, Transform cameraTransform)
	{
		Vector3 fromCamera = t.position - cameraTransform.position;
		fromCamera.y = 0f;
		if (fromCamera != Vector3.zero)
			t.rotation = Quaternion.LookRotation(fromCamera);
	}

	/// <summary>
	/// Keeps the laser's own forward axis and turns about it so that its face looks at the camera.
	/// </summary>
	public static void RotateLaserGroupBillboard(Transform t, Transform cameraTransform)
	{
		RotateAboutAxisToCamera(t, t.forward, cameraTransform);
	}

	/// <summary>
	/// As RotateLaserGroupBillboard, with the forward axis given by rotation.
	/// </summary>
	public static void RotateLaserGroupBillboardWithLocalRotation(Transform t, Transform cameraTransform, Quaternion rotation)
	{
		RotateAboutAxisToCamera(t, rotation * Vector3.forward, cameraTransform);
	}

	private static void RotateAboutAxisToCamera(Transform t, Vector3 axis, Transform cameraTransform)
	{
		if (axis == Vector3.zero)
			return;
		Vector3 toCamera = cameraTransform.position - t.position;
		t.rotation = Quaternion.LookRotation(axis, toCamera);
	}

	/// <summary>
	/// False once the sphere lies wholly behind one of the planes.
	/// </summary>
	public static bool IsIntersectFrustumPlanesAndSphere(ref Plane[] planes, ref Vector3 center, float radius)
	{
		for (int i = 0; i < planes.Length; i++)
		{
			if (planes[i].GetDistanceToPoint(center) < -radius)
				return false;
		}
		return true;
	}

	/// <summary>
	/// The radius of the sphere round root's position that holds the bounds of every renderer
	/// under it.
	/// </summary>
	public static float GetBoundingSphereWithCenterOnRootTransformRadiusFromSubObjectAABB(Transform root)
	{
		float radius = 0f;
		Vector3 center = root.position;
		foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>())
		{
			Bounds bounds = renderer.bounds;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(
					(i & 1) == 0 ? bounds.min.x : bounds.max.x,
					(i & 2) == 0 ? bounds.min.y : bounds.max.y,
					(i & 4) == 0 ? bounds.min.z : bounds.max.z);
				radius = Mathf.Max(radius, Vector3.Distance(center, corner));
			}
		}
		return radius;
	}
}
