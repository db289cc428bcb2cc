/*
 * Keeps the map's cell grids in step with its objects and derives layout and lookups from them.
 * BuildFullMap and RebuildMapObjectAdded/Removed stamp each object's footprint into _map and
 * MapObjectsByPosition, which are indexed by map coordinate minus MapOffset. The wall helpers read
 * those grids to find rows of walls and suggest the next free wall cell. FillCellsInfo must run,
 * through BuildFullMeshForUnavailableCells, before the busy-cell updates, since
 * SetIsBusyForCellsInfo reads the index tables it fills. Other members look up linked buildings
 * through LibModel "map" records and run coroutines that fly a ship in and spawn units at a
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;


using Random = System.Random;

public partial class MapView : MonoBehaviour
{
	#region Walls
	
	/// <summary>
	/// Registers the segment with the wall renderer only while it is not destroyed and both its
	/// DestinationY.y and its transform's y are exactly zero; in every other case, such as a raised
	/// object, it is unregistered instead.
	/// </summary>
	public void UpdateWallRegistration(MapObject obj, bool in_wallPrefubIsChange) {
		if (!obj.IsDestroyed && obj.DestinationY.y == 0 && obj.ObjectTransform != null && obj.ObjectTransform.position.y == 0) {
			SubsystemMgrBase<WallRenderMgr>.instance.RegisterWallSegment(obj, in_wallPrefubIsChange);
		} else {
			SubsystemMgrBase<WallRenderMgr>.instance.UnregisterWallSegment(obj);
		}
	}

	/// <summary>
	/// Walks outward from the selected wall in all four directions, stopping each walk at the first
	/// cell that is empty or not a wall. X-direction hits go to cellForSide and y-direction hits to
	/// cellForLine. The longer list wins, with ties going to the x run, and the selected wall is
	/// appended last. Example: walls at x=5,6,7 and 7 selected gives [6,5,7]. A count of 1 means an
	/// isolated wall; null means the input was not a wall.
	/// </summary>
	public List<MapObject> GetRowOfWalls(MapObject selectedWall)
	{
		if (selectedWall == null || selectedWall.GetObjectType() != MapObjectType.Wall)
			return null;

		var cellForLine = new List<MapObject>();
		var cellForSide = new List<MapObject>();
		for (var i = selectedWall.Position.x + 1; i < MapSize + MapOffset - RightOuterBorder; i++)
		{
			if (MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset] != null &&
				MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset].GetObjectType() == MapObjectType.Wall)
				cellForSide.Add(MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset]);
			else
				break;
		}

		for (var i = selectedWall.Position.x - 1; i >= MapOffset + LeftOuterBorder; i--)
		{
			if (MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset] != null &&
				MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset].GetObjectType() == MapObjectType.Wall)
				cellForSide.Add(MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset]);
			else
				break;
		}

		for (var i = selectedWall.Position.y + 1; i < MapSize + MapOffset - RightOuterBorder; i++)
		{
			if (MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset] != null &&
				MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset].GetObjectType() == MapObjectType.Wall)
				cellForLine.Add(MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset]);
			else
				break;
		}

		for (var i = selectedWall.Position.y - 1; i >= MapOffset + LeftOuterBorder; i--)
		{
			if (MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset] != null &&
				MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset].GetObjectType() == MapObjectType.Wall)
				cellForLine.Add(MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset]);
			else
				break;
		}

		var result = cellForSide.Count < cellForLine.Count ? cellForLine : cellForSide;
		result.Add(selectedWall);
		return result;
	}

	/// <summary>
	/// With no row or a lone wall, it proposes the cell to the right, clamped and moved off any
	/// occupied cell. Otherwise it extends the row away from allWalls[0], the nearest neighbour
	/// found first. Example: row [6,5,7] at pos x=7 has pointFrom.x 6 &lt; 7, giving x=8. The
	/// extended position is not clamped or checked here; GetNextWallPosition does that afterwards.
	/// </summary>
	private Int2 SuggestNewWallPosition(Int2 pos2Int)
	{
		List<MapObject> allWalls = GetRowOfWalls (MapObjectsByPosition[pos2Int.x - MapOffset, pos2Int.y - MapOffset]);
		if (allWalls == null || allWalls.Count == 1)
		{
			var result = new Int2(pos2Int.x + 1, pos2Int.y);
			SetPositionWithinBuildableBorders(ref result);
			return CheckAndSetPositionAround(result);
		}

		var pointFrom = allWalls[0].Position;
		var pointTo = pos2Int;
		var posToPlace = new Int2(0, 0);
		if (pointFrom.x > pointTo.x)
			posToPlace = new Int2(pos2Int.x - 1, pos2Int.y);
		else if (pointFrom.x < pointTo.x)
			posToPlace = new Int2(pos2Int.x + 1, pos2Int.y);
		else if (pointFrom.y > pointTo.y)
			posToPlace = new Int2(pos2Int.x, pos2Int.y - 1);
		else if (pointFrom.y < pointTo.y)
			posToPlace = new Int2(pos2Int.x, pos2Int.y + 1);

		return posToPlace;
	}

	/// <summary>
	/// Checks the four neighbours in the order +y, +x, -x, -y and returns the first wall whose
	/// "level" property is lower than the selected wall's. A missing "level" counts as 0.
	/// </summary>
	internal MapObject GetWallAroundWithLowerLevel(MapObject selectedObject)
	{
		if (selectedObject.GetObjectType() != MapObjectType.Wall) {
			return null;
		}
		
		var coords = new sbyte[,] {{0, 1},{1, 0},{-1, 0},{0, -1}};

		int level = (int)DictionaryUtils.GetValueOrDefault(selectedObject.Properties, "level", 0);
		int x = selectedObject.Position.x - MapOffset;
		int y = selectedObject.Position.y - MapOffset;
		for (int i = 0; i < 4; i++) {
			int xx = x + coords[i, 0];
			int yy = y + coords[i, 1];
			// IsInBuildableArea takes map coordinates, so the offset removed above is added back
			// for this check only.
			if (!IsInBuildableArea(xx + MapOffset, yy + MapOffset)) continue;

			var wall = MapObjectsByPosition[xx, yy];
			if (wall == null) continue;
			if (wall.GetObjectType() == MapObjectType.Wall) {
				int wallLevel = (int)DictionaryUtils.GetValueOrDefault(wall.Properties, "level", 0);
				if (wallLevel < level) {
					return wall;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// If the cell is taken, tries the four _coords offsets in order, clamping each to the
	/// buildable borders, and returns the first empty one. When all four are occupied, the
	/// original, occupied position is returned unchanged.
	/// </summary>
	private Int2 CheckAndSetPositionAround(Int2 newPos)
	{
		if (MapObjectsByPosition[newPos.x - MapOffset, newPos.y - MapOffset] != null)
		{
			int xx, yy;
			var resPos = newPos;
			for (int i = 0; i < 4; i++)
			{
				xx = newPos.x + _coords[i, 0];
				yy = newPos.y + _coords[i, 1];
				resPos.x = xx;
				resPos.y = yy;
				
				SetPositionWithinBuildableBorders(ref resPos);

				if (MapObjectsByPosition[resPos.x - MapOffset, resPos.y - MapOffset] == null)
				{
					return resPos;
				}
			}
		}
		
		return newPos;
	}

	/// <summary>
	/// Continues a drag in its current direction when the last position is a neighbour, including a
	/// diagonal one. A diagonal step keeps only the x part, so current (10,4) after last (9,5)
	/// gives dx=1, dy=-1→0 and the result (11,4). An unset last position, a repeated position or a
	/// jump of more than one cell falls back to SuggestNewWallPosition.
	/// </summary>
	public Int2 GetNextWallPosition(Int2 currentPosition, Int2 lastPosition)
	{
		Int2 newPos= new Int2();
		int dx = 0, dy = 0;
		if (lastPosition.Inited)
		{
			dx = currentPosition.x - lastPosition.x;
			dy = currentPosition.y - lastPosition.y;
		}
		if (!lastPosition.Inited || currentPosition == lastPosition || Mathf.Abs(dx) > 1 || Mathf.Abs(dy) > 1)
		{
			newPos = SuggestNewWallPosition(currentPosition);
		}
		else
		{
			if (dx != 0)
				dy = 0;
			newPos = new Int2(currentPosition.x + dx, currentPosition.y + dy);
		}
		SetPositionWithinBuildableBorders(ref newPos);
		return CheckAndSetPositionAround(newPos);
	}
	
	#endregion

	/// <summary>
	/// Editor grid overlay on the y=0 plane: each index draws one line along x and one along z,
	/// blue inside the buildable band and white in the outer borders. The colour assigned first is
	/// overwritten inside the loop.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

		for (int i = 0; i < MapSize; i++)
		{
			if (i >= LeftOuterBorder && i < MapSize - RightOuterBorder)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawLine(new Vector3(0 + MapOffset, 0, i + MapOffset), new Vector3(MapSize + MapOffset, 0, i + MapOffset));

				Gizmos.color = Color.blue;
				Gizmos.DrawLine(new Vector3(i + MapOffset, 0, 0 + MapOffset), new Vector3(i + MapOffset, 0, MapSize + MapOffset));
			}
			else
			{
				Gizmos.color = Color.white;
				Gizmos.DrawLine(new Vector3(0 + MapOffset, 0, i + MapOffset), new Vector3(MapSize + MapOffset, 0, i + MapOffset));

				Gizmos.color = Color.white;
				Gizmos.DrawLine(new Vector3(i + MapOffset, 0, 0 + MapOffset), new Vector3(i + MapOffset, 0, MapSize + MapOffset));
			}
		}
	}

	/// <summary>
	/// Marks the given cells busy and then rebuilds the whole border mesh, not just the vertices of
	/// these cells.
	/// </summary>
	private void AddVerticesFromMeshForUnavailableCells(List<Int2> cells)
	{
		zalleZo.Warn(this, "AddVerticesFromMeshForUnavailableCells");
		SetIsBusyForCellsInfo(cells, true);
		UpdateBorderCells();
	}

	/// <summary>
	/// Clears the busy flag through the parameter's default of false, then rebuilds the border
	/// mesh.
	/// </summary>
	private void RemoveVerticesFromMeshForUnavailableCells(List<Int2> cells)
	{
		SetIsBusyForCellsInfo(cells);
		UpdateBorderCells();
	}

	private void UpdateBorderCells()
	{
		CellInfo.DetectBorderCells();
		BuildMeshForBorderCells();
	}

	/// <summary>
	/// The order matters: the cell tables must be filled before round cells and borders are
	/// detected, and border detection must precede mesh building.
	/// </summary>
	private void BuildFullMeshForUnavailableCells()
	{
		FillCellsInfo();

		CellInfo.InitRoundCells(MapSize, MapOffset);
		CellInfo.DetectBorderCells();

		BuildMeshForBorderCells();
	}

	/// <summary>
	/// Gives each of the MapSize² cells consecutive slots: 4 vertices and 6 triangle indices per
	/// quad. Example: the second cell (i=0, j=1) gets infoIndex 1, meshIndex 4 and TriangleIndex 6.
	/// A cell starts busy when _unavailableCells holds a non-empty list for its position. Keys of
	/// _meshCellIndices include MapOffset.
	/// </summary>
	private void FillCellsInfo()
	{
		CellInfo.Clear();
		_meshCellIndices = new Dictionary<Int2, int>();
		
		CellInfo info;
		int meshIndex = 0, triangleIndex = 0, infoIndex = 0;

		for (int i = 0; i < MapSize; i++)
		{
			for (int j = 0; j < MapSize; j++)
			{
				info = new CellInfo(i + MapOffset, j + MapOffset, infoIndex);
				CellInfo.CellsInfoDic.Add(infoIndex, info);
				CellInfo.CellsInfoDicByMeshIndexes.Add(meshIndex, info);

				var position2Int = new Int2(info.x, info.y);
				_meshCellIndices.Add(position2Int, meshIndex);

				info.MeshIndex = meshIndex;
				info.TriangleIndex = triangleIndex;

				triangleIndex += 6;
				meshIndex += 4;

				if( _unavailableCells.ContainsKey(position2Int) && _unavailableCells[position2Int].Count > 0)
				{
					info.IsBusy = true;
				}

				infoIndex++;
			}
		}
	}

	/// <summary>
	/// Builds one quad per border piece from scratch. Arrays are sized 4 vertices and 6 indices per
	/// piece, so an empty border list yields an empty mesh.
	/// </summary>
	private void BuildMeshForBorderCells()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		if( mesh == null )
			return;

		List<CellInfo> borderCells = CellInfo.GetBorderCells();
		List<MapBorder.BorderMesh> meshes = MapBorder.GetBordersMeshes(borderCells);

		Vector3[] vertices = new Vector3[meshes.Count*4];
		int[] triangles = new int[meshes.Count * 6];
		Vector2[] uvs = new Vector2[meshes.Count * 4];
		Vector3[] normals = new Vector3[meshes.Count * 4];
		Color32[] color32 = new Color32[meshes.Count * 4];

		int vertFirstIndex = 0;
		int triangleFirstIndex = 0;
		Color32 color = new Color32(255, 255, 255, 255);

		// Each quad uses triangles (0,1,2) and (1,3,2) relative to its first vertex, which is also
		// stored in m.MeshIndex. Every vertex is white with an upward normal.
		foreach (var m in meshes)
		{
			//set triangles
			triangles[triangleFirstIndex] = vertFirstIndex;
			triangles[triangleFirstIndex + 1] = vertFirstIndex + 1;
			triangles[triangleFirstIndex + 2] = vertFirstIndex + 2;
			triangles[triangleFirstIndex + 3] = vertFirstIndex + 1;
			triangles[triangleFirstIndex + 4] = vertFirstIndex + 3;
			triangles[triangleFirstIndex + 5] = vertFirstIndex + 2;
			triangleFirstIndex += 6;

			//set vertices
			vertices[vertFirstIndex] = m.vertices[0];
			vertices[vertFirstIndex+1] = m.vertices[1];
			vertices[vertFirstIndex+2] = m.vertices[2];
			vertices[vertFirstIndex+3] = m.vertices[3];

			//set vertices color
			color32[vertFirstIndex] = color;
			color32[vertFirstIndex+1] = color;
			color32[vertFirstIndex+2] = color;
			color32[vertFirstIndex+3] = color;

			m.MeshIndex = vertFirstIndex;

			//set normals
			normals[vertFirstIndex] = Vector3.up;
			normals[vertFirstIndex+1] = Vector3.up;
			normals[vertFirstIndex+2] = Vector3.up;
			normals[vertFirstIndex+3] = Vector3.up;

			//set uvs
			SetUV(vertFirstIndex, m, ref uvs);

			vertFirstIndex += 4;
		}

		// Clearing first keeps the old triangle array from referring to vertices beyond the new,
		// possibly shorter, vertex array while the arrays are reassigned.
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uvs;
		mesh.colors32 = color32;
		mesh.normals = normals;
		mesh.Optimize();
	}

	/// <summary>
	/// Stretches one texture axis to m.size*10 and leaves the other from 0 to 1. The three listed
	/// types stretch u and all other types stretch v. Example: size 3 gives u running from 0 to 30.
	/// </summary>
	private void SetUV(int vertFirstIndex, MapBorder.BorderMesh m, ref Vector2[] uvs)
	{
		int size = m.size*10;
		if (m.type == MapBorder.BorderType.VerticalLeft || m.type == MapBorder.BorderType.VerticalRight ||
			m.type == MapBorder.BorderType.HorizontalDown)
		{
			uvs[vertFirstIndex] = new Vector2(0, 0);
			uvs[vertFirstIndex + 1] = new Vector2(0, 1);
			uvs[vertFirstIndex + 2] = new Vector2(size, 0);
			uvs[vertFirstIndex + 3] = new Vector2(size, 1);
		}
		else
		{
			uvs[vertFirstIndex] = new Vector2(0, 0);
			uvs[vertFirstIndex + 1] = new Vector2(0, size);
			uvs[vertFirstIndex + 2] = new Vector2(1, 0);
			uvs[vertFirstIndex + 3] = new Vector2(1, size);
		}
	}

	/// <summary>
	/// Zeroes each element and then, through ref, sets the caller's variable to null. A null array
	/// is left untouched.
	/// </summary>
	private void ClearMeshes(ref Vector3[] vertices)
	{
		if (vertices == null)
			return;
		
		for (int i = 0; i < vertices.Length; i++)
			vertices[i] = Vector3.zero;

		vertices = null;
	}

	/// <summary>
	/// Positions are map coordinates including MapOffset. A position that FillCellsInfo did not
	/// register makes the dictionary indexer throw KeyNotFoundException.
	/// </summary>
	private void SetIsBusyForCellsInfo(List<Int2> cells, bool val = false)
	{
		CellInfo info;
		int index;

		foreach (var pos in cells)
		{
			index = _meshCellIndices[pos];
			info = CellInfo.CellsInfoDicByMeshIndexes[index];
			info.IsBusy = val;
		}
	}

	/// <summary>
	/// Returns the first entry in Squads whose ClassId equals the Squad config id, or null if there
	/// is none.
	/// </summary>
	public MapObject FindSquad()
	{
		for (var i = 0; i < Squads.Count; i++)
		{
			if (Squads[i].ClassId == (int) ConfigClassId.Squad)
				return Squads[i];
		}
		
		return null;
	}
	
	/// <summary>
	/// Only ground units on an initialised position inside the map notify a wall standing in that
	/// cell. Flying units and non-units are ignored.
	/// </summary>
	protected void UnitWentAway(MapObject obj, Int2 pos)
	{
		if (!pos.Inited) return;
		
		var unit = obj as Unit;
		if (unit == null || unit.IsFlying)
			return;
		
		if (!PositionIsInsideMap(pos)) return;
		
		var wallMapObj = MapObjectsByPosition[pos.x - MapOffset, pos.y - MapOffset] as WallMapObject;
		if (wallMapObj != null)
		{
			wallMapObj.UnitWentAway();
		}
	}

	/// <summary>
	/// Same filter as UnitWentAway, but it asks the wall in the cell being entered to clear the
	/// path.
	/// </summary>
	protected void UnitGoingIn(MapObject obj, Int2 pos)
	{
		if (!pos.Inited || !(obj is Unit) || ((Unit)obj).IsFlying || !PositionIsInsideMap(pos)) return;
		
		var wallMapObj = MapObjectsByPosition[pos.x - MapOffset, pos.y - MapOffset] as WallMapObject;
		if (wallMapObj != null)
		{
			wallMapObj.ClearPathForUnit();
		}
	}

	/// <summary>
	/// Picks the research center with the smallest x; the strict comparison keeps the earlier one
	/// on ties. With freeOnly, any center whose "map" record has a non-zero factory_id is skipped.
	/// Returns null if nothing qualifies.
	/// </summary>
	public MapObject FindResearchCenterWithMinX(bool freeOnly = true)
	{
		var minX = int.MaxValue;
		MapObject result = null;
		
		for (int i = 0; i < ResearchCenters.Count; i++)
		{
			if (freeOnly && ClassSingleton<LibModel>.get.Get("map", ResearchCenters[i].ObjectId.ToString(), "factory_id") != 0)
			{
				continue;
			}

			if (ResearchCenters[i].Position.x < minX)
			{
				minX = ResearchCenters[i].Position.x;
				result = ResearchCenters[i];
			}
		}
		
		return result;
	}

	public MapObject FindMilitaryBaseWithMinX()
	{
		var minX = int.MaxValue;
		MapObject result = null;

		for (int i = 0; i < _militaryBases.Count; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", _militaryBases[i].ObjectId.ToString(), "factory_id") == 0) // only bases that have a factory
			{
				continue;
			}

			if (_militaryBases[i].Position.x < minX)
			{
				minX = _militaryBases[i].Position.x;
				result = _militaryBases[i];
			}
		}

		return result;
	}
	
	/// <summary>
	/// Skips factories whose linked units lab id is positive with not_upgraded 0. It also skips
	/// factories that are not FactoryBuilderMapObject, have no UnitsLab, or whose lab is still in
	/// BuildingProcessState. Among the rest it returns the one with the smallest x.
	/// </summary>
	public MapObject FindFactoryWithMinXWithoutUnitsLab()
	{
		var minX = int.MaxValue;
		MapObject result = null;
		
		for (int i = 0; i < Factories.Count; i++)
		{
			var unitsLabId = ClassSingleton<LibModel>.get.Get("map", Factories[i].ObjectId.ToString(), "units_lab_id");
			if (unitsLabId > 0 && ClassSingleton<LibModel>.get.Get("map", unitsLabId.ToString(), "not_upgraded") == 0) continue;

			var factory = Factories[i] as FactoryBuilderMapObject;
			if (factory == null || factory.UnitsLab == null || factory.UnitsLab.ObjState is BuildingProcessState) {
				continue;
			}	

			if (Factories[i].Position.x < minX)
			{
				minX = Factories[i].Position.x;
				result = Factories[i];
			}
		}
		
		return result;
	}

	/// <summary>
	/// Resolves the research center's factory_id from its "map" record and returns the first
	/// factory with that ObjectId.
	/// </summary>
	public MapObject FindFactoryForResearchCenterId(int researchId)
	{
		var factoryId = ClassSingleton<LibModel>.get.Get("map", researchId.ToString(), "factory_id");
		
		for (int i = 0; i < Factories.Count; i++)
		{
			if (Factories[i].ObjectId == factoryId)
				return Factories[i];
		}

		return null;
	}

	/// <summary>
	/// Reverse lookup: scans each factory's "map" record for a spaceport_id equal to the argument.
	/// </summary>
	public MapObject FindFactoryForSpaceportId(int spaceportId)
	{
		for (int i = 0; i < Factories.Count; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", Factories[i].ObjectId.ToString(), "spaceport_id") == spaceportId)
				return Factories[i];
		}

		return null;
	}

	/// <summary>
	/// A factory's spaceport_id is matched against military base ObjectIds, so bases stand in for
	/// spaceports here.
	/// </summary>
	public MapObject FindMilitaryBaseForFactoryId(int factoryId)
	{
		var spaceportId = ClassSingleton<LibModel>.get.Get("map", factoryId.ToString(), "spaceport_id");

		for (int i = 0; i < _militaryBases.Count; i++)
		{
			if (_militaryBases[i].ObjectId == spaceportId)
				return _militaryBases[i];
		}

		return null;
	}
	
	public MapObject FindFactoryForUnitsLabId(int unitsLabId)
	{
		for (int i = 0; i < Factories.Count; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", Factories[i].ObjectId.ToString(), "units_lab_id") == unitsLabId)
				return Factories[i];
		}

		return null;
	}

	public MapObject FindUnitsLabForFactoryId(int factoryId)
	{
		var unitsLabId = ClassSingleton<LibModel>.get.Get("map", factoryId.ToString(), "units_lab_id");

		for (int i = 0; i < _unitsLabs.Count; i++)
		{
			if (_unitsLabs[i].ObjectId == unitsLabId)
				return _unitsLabs[i];
		}
		
		return null;
	}
	
	public MapObject FindResearchCenterForFactoryId(int factoryId)
	{
		var researchId = ClassSingleton<LibModel>.get.Get("map", factoryId.ToString(), "research_id");
		
		for (int i = 0; i < ResearchCenters.Count; i++)
		{
			if (ResearchCenters[i].ObjectId == researchId)
				return ResearchCenters[i];
		}
		
		return null;
	}

	/// <summary>
	/// The base versions of these ship hooks return zero vectors or do nothing; ShipMovingRoutine
	/// relies on overrides for real positions and rotations.
	/// </summary>
	protected virtual Vector3 GetShipDestinationEulerToRotation()
	{
		return Vector3.zero;
	}

	protected virtual void SetShipInitialRotation(MapObject ship)
	{
	}

	protected virtual Vector3 GetShipStartPosition()
	{
		return Vector3.zero;
	}

	protected virtual Vector3 GetShipDestinationPosition()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Coroutine that moves a ship from GetShipStartPosition to GetShipDestinationPosition, ending
	/// when the ship is exactly at the destination or the app quits. With instantiate, the ship is
	/// first placed on the grid cell under the start's x and z.
	/// </summary>
	protected IEnumerator ShipMovingRoutine(MapObject ship, bool instantiate = false, bool slowing = false)
	{
		if (ship == null)
			yield break;

		Vector3 start = GetShipStartPosition();
		
		if (instantiate)
		{
			ship.Position = Int2.CreateFromFloat(start.x, start.z);
			ship.InstantiateMapObject();
		}
		
		if (ship.GameObject == null)
			yield break;

		SetupHyperionController(ship);

		SetShipInitialRotation(ship);

		Vector3 destination = GetShipDestinationPosition();
		Quaternion destinationRot = Quaternion.Euler(GetShipDestinationEulerToRotation());

		// The start rotation is read after SetShipInitialRotation, so the non-slowing slerp starts
		// from the rotation set there.
		Quaternion startRot = ship.GameObject.transform.rotation;
		ship.GameObject.transform.position = start;

		float delta = 0.0f;
		float doubleDelta = 0.0f;

		while (!App.get.isQuit && ship.GameObject.transform.position != destination)
		{
			// Slowing mode closes a fraction smoothDeltaTime/3 of the remaining gap each frame, an
			// ease-out; at 60 fps that is about 0.56% per frame.
			if (slowing)
			{
				Vector3 current = ship.GameObject.transform.position;
				Vector3 next = Vector3.Lerp(current, destination, Time.smoothDeltaTime / 3f);
				// When rounding leaves the ship in place, it is snapped onto the destination.
				if (next.Equals(current) && Time.smoothDeltaTime > 0f)
					next = destination;
				ship.GameObject.transform.position = next;
				ship.GameObject.transform.rotation = Quaternion.Slerp(ship.GameObject.transform.rotation, destinationRot, Time.smoothDeltaTime / 3f);
			}
			else
			{
				// Ease-in: delta grows by smoothDeltaTime/3, reaching 1 after about 3 seconds, and
				// progress is delta². Example: at delta 0.5 the ship is 25% of the way. Lerp
				// clamps t at 1, so the position then equals the destination and the loop ends.
				doubleDelta = delta * delta;
				ship.GameObject.transform.position = Vector3.Lerp(start, destination, doubleDelta);
				ship.GameObject.transform.rotation = Quaternion.Slerp(startRot, destinationRot, doubleDelta);
				delta += Time.smoothDeltaTime / 3f;
			}
			yield return null;
		}
	}
	
	protected virtual void SetupHyperionController(MapObject ship)
	{
	}

	/// <summary>
	/// Returns the first factory object, not an id, only while LibModel exists and the tutorial is
	/// incomplete.
	/// </summary>
	internal MapObject GetTutorialFactoryId()
	{
		if (!ClassSingleton<LibModel>.isInstantinated || ClassSingleton<LibModel>.get.TutorialCompleted())
			return null;

		if (Factories.Count > 0)
		{
			return Factories[0];
		}

		return null;
	}

	/// <summary>
	/// Updates squad war members from the battle data and then calls SquadWarBattleCallback if one
	/// is set. Nothing happens when there is no own squad info.
	/// </summary>
	protected virtual void SquadWarBattle(SmartFoxManager.OnSquadSquadWarBattleData data)
	{
		if (ClassSingleton<LibModel>.get.OurSquadInfo == null)
			return;

		ClassSingleton<LibModel>.get.OurSquadInfo.UpdateSquadWarMembersOnBattle(data);

		if (SquadWarBattleCallback != null)
		{
			SquadWarBattleCallback(data);
		}
	}

	/// <summary>
	/// Lays down the base terrain before stamping objects, so object cells overwrite it. Cells
	/// inside either closed rectangle become Closed; the bounds are inclusive grid indices without
	/// MapOffset. In Builder state, cells strictly inside the outer borders are collected as
	/// obstacle candidates in map coordinates.
	/// </summary>
	protected void BuildFullMap()
	{
		SpecialHeightCoords.Clear();
		
		for (int x = 0; x < MapSize; x++)
		{
			for (int y = 0; y < MapSize; y++)
			{
				if ((x >= _leftTopCornerClosed1.x && x <= _rightBottomCornerClosed1.x && y >= _leftTopCornerClosed1.y && y <= _rightBottomCornerClosed1.y)
					|| (x >= _leftTopCornerClosed2.x && x <= _rightBottomCornerClosed2.x && y >= _leftTopCornerClosed2.y && y <= _rightBottomCornerClosed2.y))
					_map[x, y] = MapObjectType.Closed;
				else
					_map[x, y] = MapObjectType.Walkable;

				if (App.get.AppState == AppState.Builder && x > LeftOuterBorder && x < MapSize - RightOuterBorder && y > LeftOuterBorder && y < MapSize - RightOuterBorder)
				{
					_freeCellsForObstacles.Add(new Int2(x + MapOffset, y + MapOffset));
				}
			}
		}

		foreach (var mapObj in MapObjectsGeneral.Values)
		{
			RebuildMapObjectAdded(mapObj);
		}

		SortMapObjectsByType();

		FillSpecialHeightCoords();
	}

	/// <summary>
	/// Stamps an object's footprint into the grids. Research factories and gates are never stamped.
	/// Outside builder or visit mode, the listed types and untriggered sentry cannons in their
	/// normal state are also skipped.
	/// </summary>
	public void RebuildMapObjectAdded(MapObject newMapObj)
	{
		MapObjectType type = newMapObj.GetObjectType();
		if (type == MapObjectType.FactoryResearch || newMapObj.ClassId == (int) ConfigClassId.GateBackId || newMapObj.ClassId == (int) ConfigClassId.GateFrontId)
			return;

		bool isBuilder = App.get.BuilderOrVisit();
		if (!isBuilder)
		{
			if (type == MapObjectType.Bomb ||
				type == MapObjectType.MilitaryBase ||
				type == MapObjectType.Decor ||
				type == MapObjectType.Statue ||
				type == MapObjectType.Obstacle ||
				newMapObj.ClassId == (int) ConfigClassId.MilitaryAcademyId ||
				newMapObj.ClassId == (int) ConfigClassId.MilitaryAcademyBuilderId ||
				newMapObj.ClassId == (int) ConfigClassId.CaveEntranceId)
			{
				return;
			}
		}

		if (!isBuilder && newMapObj is SentryCannon)
		{
			if (!((SentryCannon) newMapObj).Triggered && newMapObj.RealStateIsNormal())
				return;
		}

		// Footprint offsets run from -w/2 to w/2 + w%2 - 1: width 3 gives -1..1, and width 4 gives
		// -2..1. Every footprint cell is removed from the obstacle candidates.
		int sx = newMapObj.Width % 2;
		int sy = newMapObj.Height % 2;
		int halfWidth = newMapObj.Width / 2;
		int halfHeight = newMapObj.Height / 2;

		for (int i = -halfWidth; i < halfWidth + sx; i++)
			for (int j = -halfHeight; j < halfHeight + sy; j++)
			{
				int x = newMapObj.Position.x - MapOffset + i;
				int y = newMapObj.Position.y - MapOffset + j;

				if (_freeCellsForObstacles.Count > 0)
				{
					_freeCellsForObstacles.Remove(new Int2(x + MapOffset, y + MapOffset));
				}

				if (x >= 0 && x < MapSize && y >= 0 && y < MapSize)
				{
					// Every cell records the object. For non-wall objects bigger than 1x1 the
					// outer ring keeps its _map type, so a 3x3 marks only its centre. In builder
					// mode walls and military bases never mark _map. Cells off the grid are stored
					// by map coordinate in MapObjectsByCoordsOutsideMap.
					MapObjectsByPosition[x, y] = newMapObj;
					if (type != MapObjectType.Wall && newMapObj.Width > 1 && newMapObj.Height > 1 &&
						(i == -halfWidth || j == -halfHeight || i == halfWidth + sx - 1 || j == halfHeight + sy - 1))
					{
						continue;
					}

					if (isBuilder && (type == MapObjectType.Wall || type == MapObjectType.MilitaryBase))
					{
						continue;
					}

					_map[x, y] = type;
				}
				else
				{
					MapObjectsByCoordsOutsideMap[new Int2(x + MapOffset, y + MapOffset)] = newMapObj;
				}
			}
	}

	/// <summary>
	/// Uses the same footprint as RebuildMapObjectAdded. A cell is reset to Walkable and emptied
	/// only if it still holds this object, unless destroyed forces the reset.
	/// </summary>
	public void RebuildMapObjectRemoved(MapObject removedObj, bool destroyed = false)
	{
		int sx = removedObj.Width % 2;
		int sy = removedObj.Height % 2;
		int halfWidth = removedObj.Width / 2;
		int halfHeight = removedObj.Height / 2;

		for (int i = -halfWidth; i < halfWidth + sx; i++)
			for (int j = -halfHeight; j < halfHeight + sy; j++)
			{
				int x = removedObj.Position.x - MapOffset + i;
				int y = removedObj.Position.y - MapOffset + j;

				if (x >= 0 && x < MapSize && y >= 0 && y < MapSize)
				{
					if (destroyed || MapObjectsByPosition[x, y] == removedObj)
					{
						_map[x, y] = MapObjectType.Walkable;
						MapObjectsByPosition[x, y] = null;
					}
				}
			}
	}

	/// <summary>
	/// Always returns defaultValue; the point is not read.
	/// </summary>
	internal static float GetPositionHeight(Int2 point, float defaultValue = 0f)
	{
		return defaultValue;
	}

	internal void AddAdditionalWalkableCoordsToSpecialMap()
	{
	}

	internal void GetPathOnSpecialMap(Int2 from, Int2 to, List<Int2> path)
	{
	}

	/// <summary>
	/// Coroutine that spawns one unit of the upgraded type for the config's class. It stops early
	/// if there is no upgrade or the army count is zero or already reached. It then opens the gate
	/// and waits delay before placing the unit.
	/// </summary>
	private IEnumerator AddUnitRoutine(float delay, float delay_end, int unitCode, int index, FactoryBuilderMapObject factory)
	{
		var config = LibProcessor.GetConfigUnitByCode(unitCode);
		int unitClass = (int) DictionaryUtils.GetValueOrDefault(config, "class_id", (object)0);

		int currentCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", unitClass.ToString());
		if (currentCode == 0)
			yield break;

		int currentCount = ClassSingleton<LibModel>.get.Get("army", currentCode.ToString(), "count");
		if (currentCount == 0 || UnitsGeneral.ContainsKey(currentCode) && UnitsGeneral[currentCode].Count >= currentCount)
			yield break;

		if (factory != null) 
			factory.OpenGate();

		// wait until gates opened
		yield return new WaitForSeconds(delay);

		// Units are spread across at most factory_min_width columns: width 3 and index 4 gives x
		// offset -1 + 1 = 0. Flying or teleported classes appear on the top footprint row (height
		// 3 gives +1) with an effect; others start at y-2.
		Int2 factoryPos = new Int2(0, 0);
		int width = Math.Min(ConfigConstants.factory_min_width, factory.Width);
		factoryPos.x = factory.Position.x + (-width / 2 + index % width);

		if ((bool) DictionaryUtils.GetValueOrDefault(config, "IsFlying", (object)false) || GlobalConstants.ClassesShouldBeTeleportedInFactory.Contains(unitClass))
		{
			factoryPos.y = factory.Position.y + factory.Height / 2 + factory.Height%2 - 1;
			PlaySound2D("units", "placed");
			ObjectsPool.instance.request_effect_instantiation("4000000", "1", factoryPos.ToVector3_XZ(), Quaternion.identity,
				_totalUnits + index);
		}
		else
		{
			factoryPos.y = factory.Position.y - 2;
		}

		yield return null;

		// The count is checked again after yielding one frame, since other spawn routines run in
		// between and may already have filled the army.
		currentCount = ClassSingleton<LibModel>.get.Get("army", currentCode.ToString(), "count");
		if (currentCount == 0 || UnitsGeneral.ContainsKey(currentCode) && UnitsGeneral[currentCode].Count >= currentCount)
			yield break;

		// The unit is linked to the military base found through the factory's spaceport_id.
		var bas = FindMilitaryBaseForFactoryId(factory.ObjectId);
		
		var unit = AddUnit(currentCode, false, false, factoryPos, false, false, false, bas, true);
		if (unit.GetObjectType() == MapObjectType.Unit)
		{
			var unitAsUnit = unit as Unit;
			unitAsUnit.UpdateMilitaryBaseWhenArrived = true;
			unitAsUnit.ReadyToRoam(GameObjectState.Now());

			if (unitAsUnit.NextPoint.Inited)
			{
				unitAsUnit.RotateModel(unitAsUnit.GetNextPositionWithOffset());
			}
		}

		// Waiting delay_end keeps the coroutine alive for that time after spawning.
		yield return new WaitForSeconds(delay_end);
	}

	/// <summary>
	/// Kills every non-null spawn job and then empties the table, so no stopped job stays
	/// registered.
	/// </summary>
	protected void KillAddUnitsJob()
	{
		foreach( var job in _addUnitsJobs.Values)
		{
			if( job != null )
				job.kill();
		}
		_addUnitsJobs.Clear();
	}
}
