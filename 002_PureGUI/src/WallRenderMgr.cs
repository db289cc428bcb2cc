/*
 * Draws all registered wall segments as a single combined mesh instead of their own objects.
 * Registering a segment hides its object and caches its five part meshes under the wall's code.
 * Register, unregister and change calls only set a rebuild flag. A coroutine started in
 * OnMgrCreated calls RebuildMesh every frame, and it combines the visible parts only when that
 * flag is set and the merged object is active. Camera mode changes show the merged object in PVE,
 * with an immediate rebuild, and hide it otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Merge walls
/// </summary>
public class WallRenderMgr : SubsystemMgrBase<WallRenderMgr>
{
	/// <summary>
	/// The tower, short and long wall meshes shared by every segment of one wall code.
	/// </summary>
	private struct WallDescStruct
	{
		public Mesh towerMesh;
		public Mesh wallXMesh;
		public Mesh wallZMesh;
		public Mesh longWallXMesh;
		public Mesh longWallZMesh;
	}

	/// <summary>
	/// Segments drawn into the merged mesh; their own objects are kept hidden.
	/// </summary>
	private HashSet<MapObject>			m_registeredWallSet;
	/// <summary>
	/// Set by any change to the registered segments and cleared only when a rebuild actually runs.
	/// </summary>
	private bool						m_needRebuild;
	private GameObject					m_MergedWallsObject;
	private MeshRenderer				m_meshRender;
	private Mesh						m_mergetWallMesh;
	/// <summary>
	/// One entry per wall code, filled from the first registered segment with that code.
	/// </summary>
	private Dictionary<int, WallDescStruct>	m_wallDescCache;

	public override void OnMgrCreated()
	{
		m_registeredWallSet = new HashSet<MapObject>();
		m_wallDescCache = new Dictionary<int, WallDescStruct>();

		m_needRebuild = false;
		
		// load shared material from any different wall
		GameObject tmp_edge = ResourcesManager.FindPrefabForOtherObj("WallMaterialHolder", "1");
		var edge_go = (GameObject.Instantiate(tmp_edge) as GameObject);
		Material mainMat = edge_go.GetComponent<MeshRenderer>().sharedMaterial;
		
		// game object
		m_MergedWallsObject = new GameObject();
		m_MergedWallsObject.transform.localPosition = Vector3.zero;
		
		m_MergedWallsObject.name = "MergedWalls(generated)";
		m_meshRender = m_MergedWallsObject.AddComponent<MeshRenderer>();
		m_meshRender.receiveShadows = false;
		// Shadows start off; SetupShadows can turn them on later.
		m_meshRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		
		m_meshRender.sharedMaterial = mainMat;
		m_mergetWallMesh = new Mesh();
		m_mergetWallMesh.name = "GeneratedWallMesh";
		MeshFilter filter = m_MergedWallsObject.AddComponent<MeshFilter>();
		filter.mesh = m_mergetWallMesh;

		Job.make(WallsUpdate());

		SubscribeToGameCameraModeChanged();
		// The current camera mode is applied at once, so the merged object starts in the right
		// state.
		OnGameCameraModeChangedHandler(MonoSingleton<GameCamera>.instance.GameCameraMode);
	}

	private bool _subscribedToGameCameraModeChanged = false;

	public void SubscribeToGameCameraModeChanged()
	{
		// This guard stops a second subscription, which would run the handler twice per change.
		if(_subscribedToGameCameraModeChanged)
			return;
		
		MonoSingleton<GameCamera>.instance.CameraModeChanged += OnGameCameraModeChangedHandler;
		_subscribedToGameCameraModeChanged = true;
	}

	public void UnsubscribeToGameCameraModeChanged()
	{
		// If the camera no longer exists there is nothing to detach, and the flag stays set.
		if(!MonoSingleton<GameCamera>.isInstantinated)
			return;
		MonoSingleton<GameCamera>.instance.CameraModeChanged -= OnGameCameraModeChangedHandler;
		_subscribedToGameCameraModeChanged = false;
	}

	void OnDestroy()
	{
		UnsubscribeToGameCameraModeChanged();
	}

	private bool m_isActive = true;

	public void OnGameCameraModeChangedHandler(GameCamera.CameraMode in_mode)
	{
		// Before OnMgrCreated there is no merged object to toggle.
		if(m_MergedWallsObject == null)
	    {
	        return;
	    }

		if(in_mode == GameCamera.CameraMode.PVE)
		{
			m_MergedWallsObject.SetActive(true);
			m_isActive = true;
			// A change made while inactive left m_needRebuild set, so it is applied here.
			RebuildMesh();
		}
		else
		{
			m_MergedWallsObject.SetActive(false);
			m_isActive = false;
		}
	}

	IEnumerator WallsUpdate()
	{
		// Runs for the manager's lifetime; a frame with no pending change costs only the flag
		// check.
		while (true)
	    {
	        RebuildMesh();
	        yield return null;
	    }
	}

	public void ClearAll()
	{
		if(m_mergetWallMesh != null)
		{
			m_mergetWallMesh.Clear();
		}
		
		if(m_registeredWallSet != null)
		{
			m_registeredWallSet.Clear();
		}
		
		if(m_wallDescCache != null)
		{
			m_wallDescCache.Clear();
		}
	}

	public void DoOnWallSegmentChanged(MapObject in_wall)
	{
		if(m_registeredWallSet.Contains(in_wall))
		{
			m_needRebuild = true;
		}
	}

	public void RegisterWallSegment(MapObject in_wall, bool in_forceCheck)
	{
		// A forced check re-hides the object and requests a rebuild even for a segment already
		// registered.
		if(in_forceCheck || !m_registeredWallSet.Contains(in_wall))
		{
			// A segment without a transform is not registered at all.
			if (in_wall.ObjectTransform != null)
			{
			    GameObject go = in_wall.ObjectTransform.gameObject;

			    m_registeredWallSet.Add(in_wall);
			    m_needRebuild = true;

			    // Only the segment's root is hidden; its part children keep their own activeSelf,
			    // which RebuildMesh reads.
			    go.SetActive(false);
			    AddCodeToCache(in_wall, go);
			}
		}
	}

	void AddCodeToCache(MapObject in_wall, GameObject gameObject)
	{
		if(!m_wallDescCache.ContainsKey(in_wall.Code))
		{
			WallDescStruct wallDesc = new WallDescStruct();
			
			// Each part is looked up by child name, so the prefab needs tower, wall_x, wall_z,
			// long_wall_x and long_wall_z children.
			var towerFilter = gameObject.transform.FindChild("tower").GetComponent<MeshFilter>();
			wallDesc.towerMesh = towerFilter.sharedMesh;
			
			var wallXFilter = gameObject.transform.FindChild("wall_x").GetComponent<MeshFilter>();
			wallDesc.wallXMesh = wallXFilter.sharedMesh;

			var wallZFilter = gameObject.transform.FindChild("wall_z").GetComponent<MeshFilter>();
			wallDesc.wallZMesh = wallZFilter.sharedMesh; 
			
			var longWallXFilter = gameObject.transform.FindChild("long_wall_x").GetComponent<MeshFilter>();
			wallDesc.longWallXMesh = longWallXFilter.sharedMesh;

			var longWallZFilter = gameObject.transform.FindChild("long_wall_z").GetComponent<MeshFilter>();
			wallDesc.longWallZMesh = longWallZFilter.sharedMesh;
			
			m_wallDescCache[in_wall.Code] = wallDesc;
		}
	}

	public void UnregisterWallSegment(MapObject in_wall)
	{
		if(m_registeredWallSet.Contains(in_wall))
		{
			m_registeredWallSet.Remove(in_wall);
			
			m_needRebuild = true;
			
			if(in_wall.ObjectTransform != null)

			{
				// The segment's own object is shown again once it leaves the merged mesh.
				in_wall.ObjectTransform.gameObject.SetActive(true);
			}
		}
	}

	public void RebuildMesh()
	{
		// While inactive the flag stays set, so the pending rebuild waits for PVE mode.
		if(m_needRebuild && m_isActive)
		{
			m_needRebuild = false;
			
			// Capacity is three per segment, the most a tower segment adds.
			List<CombineInstance> combineList = new List<CombineInstance>(m_registeredWallSet.Count * 3);
			// CombineInstance is a struct, so each Add stores a copy and reusing one variable is
			// harmless.
			CombineInstance combineInstance = new CombineInstance();
			
			foreach(var wall in m_registeredWallSet)
			{
				// A segment missing any part transform is left out entirely.
				if(wall.TowerTransform == null || wall.WallXTransform == null || wall.WallZTransform == null || wall.LongWallXTransform == null || wall.LongWallZTransform == null)
				{
					continue;
				}
				
				bool towerActive = wall.TowerTransform.gameObject.activeSelf;
				// An active tower adds the tower and whichever short walls are active; otherwise
				// only the active long walls are added. For example, a tower with only wall_x
				// active adds two instances.
				if(towerActive)
				{
					WallDescStruct desc = m_wallDescCache[wall.Code];
					combineInstance.mesh = desc.towerMesh;
					
					// World matrices are used, and the merged object sits at the origin with no
					// parent, so the combined vertices land where the parts stand.
					combineInstance.transform = wall.TowerTransform.localToWorldMatrix;
					
					combineList.Add(combineInstance);	
					
					bool xActive = wall.WallXTransform.gameObject.activeSelf;
					if(xActive)
					{
						WallDescStruct desc2 = m_wallDescCache[wall.Code];
						combineInstance.mesh = desc2.wallXMesh;
						
						combineInstance.transform = wall.WallXTransform.localToWorldMatrix;
						
						combineList.Add(combineInstance);	
					}
					
					var zActive = wall.WallZTransform.gameObject.activeSelf;
					if(zActive)
					{
						WallDescStruct desc3 = m_wallDescCache[wall.Code];
						combineInstance.mesh = desc3.wallZMesh;
						
						combineInstance.transform = wall.WallZTransform.localToWorldMatrix;
						
						combineList.Add(combineInstance);
					}
				}
				else
				{
					var longWallXActive = wall.LongWallXTransform.gameObject.activeSelf;
					if(longWallXActive)
					{
						WallDescStruct desc4 = m_wallDescCache[wall.Code];
						combineInstance.mesh = desc4.longWallXMesh;
						
						combineInstance.transform = wall.LongWallXTransform.localToWorldMatrix;
						
						combineList.Add(combineInstance);
					}
					
					var longWallZActive = wall.LongWallZTransform.gameObject.activeSelf;
					if(longWallZActive)
					{
						WallDescStruct desc5 = m_wallDescCache[wall.Code];
						combineInstance.mesh = desc5.longWallZMesh;
						
						combineInstance.transform = wall.LongWallZTransform.localToWorldMatrix;
						
						combineList.Add(combineInstance);
					}
				}
			}
				
			// This merges everything into one submesh with the matrices applied, replacing the
			// mesh's previous contents.
			m_mergetWallMesh.CombineMeshes(combineList.ToArray(), true, true);			
		}
	}
	
	/// <summary>
	/// The settings apply to the single merged renderer, so they affect all walls at once.
	/// </summary>
	public void SetupShadows(bool in_isCastShadow, bool in_receiveShadow)
	{
		m_meshRender.shadowCastingMode = in_isCastShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
		m_meshRender.receiveShadows = in_receiveShadow;
	}
}
