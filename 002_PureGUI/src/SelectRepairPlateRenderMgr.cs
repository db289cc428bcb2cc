/*
 * Builds one merged mesh of repair plates under the registered map objects, fades it in and out,
 * and animates a circular wave on its material. OnMgrCreated, run once through the base class's
 * instance getter, loads the prop holder, clones its material, indexes the plate meshes by
 * footprint width and creates a hidden renderer object. Register and unregister calls only change
 * the dictionary and set a dirty flag. The endless Update coroutine rebuilds the mesh when that
 * flag is set, steps the opacity toward the target chosen by Show or Hide, and uploads the
 * advancing wave vector to the material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelectRepairPlateRenderMgr : SubsystemMgrBase<SelectRepairPlateRenderMgr>
{
	/// <summary>
	/// Applied to the cloned material in OnMgrCreated, so changing it afterwards does not affect
	/// the existing material.
	/// </summary>
	public int REPAIR_PLATE_RENDER_QUEUE = 2003;

	private SelectRepairPlatePropHolder	m_propHolder;
	/// <summary>
	/// Keyed by map object, so an object can be registered once; its entry keeps the plate mesh and
	/// placement matrix used by RebuildMesh.
	/// </summary>
	private Dictionary<MapObject, RegisteredObjDescStruct>	m_registeredForBacklayerObjectDict;
	/// <summary>
	/// Set by register and unregister and consumed by RebuildMesh, so several changes in one frame
	/// cost a single rebuild.
	/// </summary>
	private bool	m_needRebuildMesh;

	private Material m_repairpPateMaterial;
	private GameObject	 m_mergedBacklayerObject;
	private MeshRenderer m_meshRender;
	private Mesh		 m_mergedMesh;

	/// <summary>
	/// Keyed by footprint width starting at 1, so width N maps to MeshHolder[N-1].
	/// </summary>
	private Dictionary<int, Mesh>	m_backlayerMeshCache;

	private int				m_InearColorShaderPropID;
	private int				m_CircleTransformShaderPropID;
	private Color			m_startFrameColor;
	private Color			m_startInearColor;
	/// <summary>
	/// x and y hold the negated world x and z of the wave center, z is the wave phase, and w is
	/// WaveWide.
	/// </summary>
	private Vector4			m_sysCircleTransform;

	private	bool			m_circleTransformIsDirty = true;
	/// <summary>
	/// Multiplier from 0 to 1 on the starting alpha of both material colors.
	/// </summary>
	private	float			m_currentOpasity = 1f;
	private bool			m_targetStateIsShow;
	private bool			m_targetStateReached = true;

	/// <summary>
	/// Clears each object's under-drone-bay flag and empties the merged mesh at once, so no rebuild
	/// is left pending.
	/// </summary>
	public void	ClearAll()
	{
		foreach(var pair in m_registeredForBacklayerObjectDict)
		{
			pair.Key.ResetUnderDroneBayBuffFlag();
		}

		m_registeredForBacklayerObjectDict.Clear();
		m_needRebuildMesh = false;

		if (m_mergedMesh != null)
			m_mergedMesh.Clear();
	}

	public override void	OnMgrCreated()
	{
		m_registeredForBacklayerObjectDict = new Dictionary<MapObject, RegisteredObjDescStruct>();
		m_needRebuildMesh = false;

		GameObject goTemplate = ResourcesManager.FindPrefabForOtherObj("SelectRepairPlatePropHolder", "1");
		GameObject go = GameObject.Instantiate(goTemplate) as GameObject;
		m_propHolder = go.GetComponent<SelectRepairPlatePropHolder>();

		// Works on a copy, so render queue and color changes do not touch the reference material.
		m_repairpPateMaterial = new Material(m_propHolder.RepairPlateReferenceMaterial);
		m_repairpPateMaterial.renderQueue = REPAIR_PLATE_RENDER_QUEUE;

		m_backlayerMeshCache = new  Dictionary<int, Mesh>();
		// Example: with three meshes in MeshHolder the keys are 1, 2 and 3.
		int meshNumber = 1;
		for (int i = 0; i < m_propHolder.MeshHolder.Length; ++i, ++meshNumber)
		{
			m_backlayerMeshCache.Add(meshNumber, m_propHolder.MeshHolder[i]);
		}

		//create merged repair plates gameObject
		m_mergedBacklayerObject = new GameObject();
		// Stays hidden until Show activates it.
		m_mergedBacklayerObject.SetActive(false);
		m_mergedBacklayerObject.transform.localPosition = Vector3.zero;
		m_mergedBacklayerObject.name = "MergedRepairPlates(generated)";
		m_meshRender = m_mergedBacklayerObject.AddComponent<MeshRenderer>();
		m_meshRender.receiveShadows = false;
		m_meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		m_meshRender.sharedMaterial = m_repairpPateMaterial;

		m_mergedMesh = new Mesh();
		m_mergedMesh.name = "RepairPlatesMesh(generated)";
		MeshFilter filter = m_mergedBacklayerObject.AddComponent<MeshFilter>();
		// CombineMeshes later rewrites this same mesh instance, so the filter does not need
		// reassigning.
		filter.mesh = m_mergedMesh;

		//gather shader Prop Ids
		m_InearColorShaderPropID = Shader.PropertyToID("_InearColor");
		m_CircleTransformShaderPropID = Shader.PropertyToID("_CircleTransform");

		//store start material properties
		m_startFrameColor	= m_repairpPateMaterial.color;
		m_startInearColor	= m_repairpPateMaterial.GetColor(m_InearColorShaderPropID);

		Job.make(Update());

		m_sysCircleTransform.w = m_propHolder.WaveWide;
	}

	/// <summary>
	/// Each frame runs the same steps in order: pending mesh rebuild, opacity fade, wave phase
	/// advance, then material upload.
	/// </summary>
	IEnumerator Update()
	{
		while (true)
		{
			RebuildMesh();

			//tick opasity
			if (!m_targetStateReached)
			{
				float dt = Time.deltaTime;

				if (m_targetStateIsShow)
				{
					// Example: with FadeInSpeed 2 a fade from 0 reaches 1 in 0.5 seconds.
					m_currentOpasity += dt*m_propHolder.FadeInSpeed;
					if (m_currentOpasity >= 1f)
					{
						m_currentOpasity  = 1f;
						m_targetStateReached = true;
					}
				}
				else
				{
					m_currentOpasity -= dt * m_propHolder.FadeOutSpeed;
					if (m_currentOpasity <= 0f)
					{
						m_currentOpasity = 0f;
						m_targetStateReached = true;
						// The object is deactivated only when the fade-out ends, so the fade stays
						// visible.
						m_mergedBacklayerObject.SetActive(false);
					}
				}

				SetOpasity(m_currentOpasity);
			}

			//tick wave
			{
				float dt = Time.deltaTime;
				m_sysCircleTransform.z += dt * m_propHolder.WavePulseSpeed;
			}
			// Subtracting rather than resetting keeps the overshoot: with WaveMaxScale 4, a phase
			// of 4.1 becomes 0.1.
			if (m_sysCircleTransform.z > m_propHolder.WaveMaxScale)
				m_sysCircleTransform.z -= m_propHolder.WaveMaxScale;
			// The phase moves every frame, so the vector is marked for upload on each tick.
			m_circleTransformIsDirty = true;

			if (m_circleTransformIsDirty)
			{
				m_circleTransformIsDirty = false;
				m_repairpPateMaterial.SetVector(m_CircleTransformShaderPropID, m_sysCircleTransform);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Entries with no plate mesh are skipped; with no drawable entries the combine leaves the
	/// merged mesh empty. Submeshes are merged and each entry's matrix is applied.
	/// </summary>
	private void	RebuildMesh()
	{
		if (m_needRebuildMesh)
		{
			m_needRebuildMesh = false;

			List<CombineInstance> combinesInstanceList = new List<CombineInstance>(m_registeredForBacklayerObjectDict.Count);
			// CombineInstance is a struct, so each Add stores a copy and the one variable can be
			// reused.
			CombineInstance combineInstance = new CombineInstance();
			foreach( var pair in m_registeredForBacklayerObjectDict )
			{
				var objDesc = pair.Value;
				if (objDesc.targetMesh)
				{
					combineInstance.mesh = objDesc.targetMesh;
					combineInstance.transform = pair.Value.objMatrix;
					combinesInstanceList.Add(combineInstance);
				}
			}

			m_mergedMesh.CombineMeshes(combinesInstanceList.ToArray(), true, true);
		}
	}

	public void	RegisterMapObject(MapObject in_mapObject)
	{
		RegisterMapObjectWithPos(in_mapObject, in_mapObject.Position);
	}

	/// <summary>
	/// A later call for an object that is already registered is ignored, so moving its plate needs
	/// an unregister first.
	/// </summary>
	public void	RegisterMapObjectWithPos(MapObject in_mapObject, Int2 in_targetPos)
	{
		if (!m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject))
		{
			RegisteredObjDescStruct	desc = new RegisteredObjDescStruct();
			// The position is adjusted by the object's width and height before becoming the
			// plate's translation.
			Vector3 fixedPos = MapObject.GetFixedPosition(in_targetPos, in_mapObject.Width, in_mapObject.Height);
			desc.objMatrix = Matrix4x4.TRS(fixedPos, Quaternion.identity, Vector3.one);
			// Objects with width 0 or with no cached mesh are still registered, but they have no
			// mesh and RebuildMesh skips them.
			if (in_mapObject.Width > 0 && m_backlayerMeshCache.ContainsKey(in_mapObject.Width))
				desc.targetMesh = m_backlayerMeshCache[in_mapObject.Width];
			else
				desc.canUse = false;

			m_registeredForBacklayerObjectDict.Add(in_mapObject, desc);
			m_needRebuildMesh = true;
		}
	}

	/// <summary>
	/// Does nothing for an object that was never registered.
	/// </summary>
	public void	UnegisterMapObject(MapObject in_mapObject)
	{
		if (m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject))
		{
			m_registeredForBacklayerObjectDict.Remove(in_mapObject);
			m_needRebuildMesh = true;
		}
	}

	public void	Show(bool in_smooth = true)
	{
		// Show has no effect until the tutorial is completed.
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
			return;

		// Activated at once so the fade-in can be seen; the fade starts from the current opacity,
		// so it can reverse a partial fade-out.
		m_mergedBacklayerObject.SetActive(true);
		m_targetStateReached = false;
		m_targetStateIsShow = true;
	}

	public void	Hide(bool in_smooth = true)
	{
		// The object stays active here; Update deactivates it when the opacity reaches 0.
		m_targetStateReached = false;
		m_targetStateIsShow = false;
	}

	public void	UpdateWaveCenterPos(MapObject in_object, bool in_resetPhase = false)
	{
		Vector3 pos = in_object.GetFixedPosition();
		UpdateWaveCenterPos(pos, in_resetPhase);
	}
	public void	UpdateWaveCenterPos(Vector3 in_newPosition, bool in_resetPhase = false)
	{
		m_sysCircleTransform.x = -in_newPosition.x;
		m_sysCircleTransform.y = -in_newPosition.z;
		// Resetting the phase restarts the wave from z = 0 at the new center.
		if (in_resetPhase)
			m_sysCircleTransform.z = 0f;
		m_circleTransformIsDirty = true;
	}

	/// <summary>
	/// Builds the same translation-only matrix that RegisterMapObjectWithPos computes.
	/// </summary>
	private Matrix4x4	GetMatrixByPos(MapObject in_object, Int2 in_targetPos)
	{
		Vector3 fixedPos = MapObject.GetFixedPosition(in_targetPos, in_object.Width, in_object.Height);
		return Matrix4x4.TRS(fixedPos, Quaternion.identity, Vector3.one);
	}

	/// <summary>
	/// Example: a starting alpha of 0.8 at opacity 0.5 gives 0.4; the RGB channels are unchanged.
	/// </summary>
	private void	SetOpasity(float in_opasity)
	{
		Color color = m_startFrameColor;
		color.a *= in_opasity;
		m_repairpPateMaterial.color = color;

		color = m_startInearColor;
		color.a *= in_opasity;
		m_repairpPateMaterial.SetColor(m_InearColorShaderPropID, color);
	}

	/// <summary>
	/// Applies any pending registration changes before the snapshot; with nothing pending this does
	/// nothing.
	/// </summary>
	private void	OnSnapshotRTTStart(object obj)
	{
		RebuildMesh();
	}

	/// <summary>
	/// A value type, so it is stored in the dictionary by copy.
	/// </summary>
	private struct	RegisteredObjDescStruct
	{
		public Mesh targetMesh;
		public Matrix4x4 objMatrix;
		public bool canUse;
	}
}
