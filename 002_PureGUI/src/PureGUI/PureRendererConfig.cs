/*
 * Per-model settings read by PureRenderer3DSetup when a model is assigned: pivot distance,
 * vertical offset and a flag that picks the starting yaw.
 */
using UnityEngine;

namespace PureGUI
{
[System.Serializable]
[AddComponentMenu("PureGUI/PureRendererConfig")]
public class PureRendererConfig : PureComponent
	{
	public	float		OffsetY;
	public	bool		NeedRotate180;
	public	float		Distance = 6;
	public float		IconSize = 10f;
	}
}
