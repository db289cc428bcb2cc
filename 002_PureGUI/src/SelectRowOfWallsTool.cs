/*
 * Lets the player pick up a whole row of walls, drag it across the map as one block, turn it
 * between the two axes, and then place it, cancel, or delete it. SetupTool lifts the walls and
 * draws a selection plane around their shared bounding box. The camera's touch-down, drag and
 * raycast-hit callbacks then move one anchor wall, and the other walls follow by the same offset.
 * The accept, refuse, delete and rotate buttons run through ActionClickedHandler. Outside base
 * editing, accept sends move actions itself; in base editing the walls go to BaseEditorTool
 * instead. Destroy puts back any row still held.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SelectRowOfWallsTool : ToolBase 
{
	/// <summary>
	/// The row's cell size comes from its first wall, so an empty list throws here. IsOrientationSN
	/// later reads index 1, so the row needs at least two walls.
	/// </summary>
	public SelectRowOfWallsTool(MapView view, List<MapObject> rowOfWalls, SelectMode mode) : base(view)
	{		
		_mode = mode;
		CameraCallbacksHere = true;
		_selectedRow = rowOfWalls;
		width = _selectedRow[0].Width;
		height = _selectedRow[0].Height;
	}
	
	/// <summary>
	/// The selection plane is sized from the row's orientation. For example, with 1x1 walls, four
	/// walls lying along x give a 4x1 plane and four walls along z give a 1x4 plane. The plane sits
	/// 0.01 above the row's centre.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();
		SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().ShowChess();
		
		foreach (MapObject wall in _selectedRow)
		{
			wall.ShowBubbleSelected = false;
			wall.Selected = true;
			wall.SetLayer("NoZOrder");
		}
		LiftRow();

		bool isSN = IsOrientationSN();
		_objectSelectionPlane = MapObjectSelectionHelper.Instance.CreateSelection(GetCenterPositionOfRow() + new Vector3(0, 0.01f), null, (int)(width * (!isSN ? _selectedRow.Count : 1f)), (int)(height * (!isSN ? 1f : _selectedRow.Count)));
		MapObjectSelectionHelper.Instance.SetupColorForSelectionGridPrefab(_objectSelectionPlane, false);
	}

	/// <summary>
	/// Compares the z of the first two destinations: if they are equal the row runs along x and
	/// this returns false, otherwise it returns true.
	/// </summary>
	bool IsOrientationSN()
	{
		Vector3 wallPos1 = _selectedRow[0].DestinationXZ;
		if (wallPos1.z == _selectedRow[1].DestinationXZ.z)
			return false;

		return true;
	}

	void UpdateAcceptButton(bool enable)
	{		
		SelectedObjectData acceptButtonData = GetSelectedObjectButtonData("accept");
		if (acceptButtonData != null)
		{
			acceptButtonData.disabled = !enable;
			RefreshSelectObjectButton("accept", acceptButtonData);
		}
	}

	/// <summary>
	/// Returns the midpoint of the bounding box of all wall destinations on x and z, and leaves y
	/// at 0. For example, walls at x 10 to 13 and z 5 give (11.5, 0, 5).
	/// </summary>
	Vector3 GetCenterPositionOfRow()
	{
		Vector3 res = new Vector3();
		float top = System.Single.MaxValue;
		float left = System.Single.MaxValue;
		float right = System.Single.MinValue;
		float bot = System.Single.MinValue;

		foreach (MapObject wall in _selectedRow)
		{
			left = Mathf.Min(left, wall.DestinationXZ.x);
			top = Mathf.Min(top, wall.DestinationXZ.z);
			right = Mathf.Max(right, wall.DestinationXZ.x);
			bot = Mathf.Max(bot, wall.DestinationXZ.z);
		}
		res.x = (right + left) / 2;
		res.z = (bot + top) / 2;
		return res;
	}

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormSelectedObject).Name)
		{
			UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSelectedObject));
			AddFormProxy(proxy);
			SetupUIFormAndSetModal<UIFormSelectedObject>(SetupFormSelectedObject, null, false);
			proxy.ShowOrHide(true, "MainCanvas");
		}
	}
    private void SetupFormSelectedObject(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormSelectedObject form = proxy.GetFormInstance<UIFormSelectedObject>();
        if (form != null)
        {
            Subscribe(form.ButtonClickEvent, this.ActionClickedHandler);
            var actions = new List<string>();
            actions.Add("accept");
            actions.Add("refuse");
            actions.Add("rotate_row");
            // The delete button is only offered in base-edit mode, and the delete branch below
            // acts only in that mode.
            if (_mode == SelectMode.EditBase)
            {
				actions.Add("delete");
            }
            selectedObjectButtonsData = SelectObjectTool.PrepareButtonsData("walls", actions);
            form.Refresh(selectedObjectButtonsData);
            form.SetSelectedObjectInfo(GlobalConstants.FormSelectedObjectConstants.WallsText);
        }
    }

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormSelectedObject).Name);    
	}

	public override void RemoveAllForms()
	{		
		UIFormProxy formToRemove = GetFormProxy(typeof(UIFormSelectedObject));
		CloseFormProxy(formToRemove);	
	}

	protected override void Initialize()
	{
		MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback += OnRaycastHit;	
		MonoSingleton<GameCamera>.get.raycastControl.OnDragCallback += OnDragHandler;
		MonoSingleton<GameCamera>.get.raycastControl.OnTouchDownCallback += OnTouchDownHandler;
	}

	/// <summary>
	/// The camera may already be gone during teardown, so unsubscribing only happens while it
	/// exists.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		if (GameCamera.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
			MonoSingleton<GameCamera>.get.raycastControl.OnDragCallback -= OnDragHandler;
			MonoSingleton<GameCamera>.get.raycastControl.OnTouchDownCallback -= OnTouchDownHandler;
		}
	}

	void LiftRow()
	{
		foreach (MapObject obj in _selectedRow)
		{
			obj.LiftUp();
		}
		MapView.PlaySound2D("buildings", "take");
	}

	void ActionClickedHandler(UIEventArgs args)
	{
		UIEventArgsWithObj obj = args as UIEventArgsWithObj;
		string action = obj.param.ToString();
		if (action == "accept")
		{
			Vector3 pos = GetCenterPositionOfRow();
			// The rounded centre is used to pick the wall sitting there as the anchor; if no wall
			// matches, _selectedObj keeps its earlier value, or is the row's first wall if it had none.
			Int2 pos2 = Int2.CreateFromFloat(pos.x,pos.z);
			SelectWallForPosition(pos2);
			Int2 cornerPos, cornerPos2;
			// Passing the same position as both new and previous gives a zero shift, so
			// CheckBoundsForRow checks each other wall where it stands now.
			if (!CheckBounds(pos2, _selectedObj, out cornerPos, out cornerPos2) || !CheckBoundsForRow(pos2,pos2))
			{
				View.ActiveTool.ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds);
				return;
			}
			
			if (!CheckMovePositionForRow())
			{
				View.ActiveTool.ShowMessage(GlobalConstants.ObjectsManipulationStrings.CanNotMoveHere);
				return;
			}

			if (_mode == SelectMode.EditBase)
			{
				BaseEditorTool baseTool = View.ActiveTool as BaseEditorTool;
				if (baseTool != null)
				{
					// The reference is kept because Destroy runs RollbackRowPosition, which sets
					// _selectedRow to null. The flag stops that rollback from snapping the walls
					// back to their model positions before BaseEditorTool places them.
					var rowOfWalls = _selectedRow;
					_doNotResyncPositionOnToolDestroy = true;
					Destroy(false);
					foreach (MapObject wall in rowOfWalls)
					{
                        Vector3 destWall = wall.DestinationXZ;
                        Int2 destPos = Int2.CreateFromFloat(destWall.x, wall.DestinationXZ.z);
						baseTool.PositionObject(wall, destPos, false, false);
					}
					baseTool.PickNextObj();
					baseTool.RefreshSelectObjectHint(true);
                }
			}
            else
            {
				// Dictionary.Add throws if two walls share an ObjectId. countNew counts the walls
				// whose rounded destination differs from their current Position.
				var newPositions = new Dictionary<int, Int2>();
				int countNew = 0;
				foreach (MapObject wall in _selectedRow)
				{
                    Vector3 destWall = wall.DestinationXZ;
                    Int2 destPos = Int2.CreateFromFloat(destWall.x, wall.DestinationXZ.z);
					if (destPos != wall.Position)
					{
						countNew++;
					}
					newPositions.Add(wall.ObjectId, destPos);
				}

				if (countNew == 0)
				{
					RollbackRowPosition(true);
				}
				else
				{
					// RegroupRow reorders the walls so that each MoveAction below targets a cell
					// that is free or is being left by a wall already moved.
					RegroupRow(newPositions);
					foreach (var wall in _selectedRow)
					{
						Int2 newPosition = newPositions[wall.ObjectId];
						if (newPosition != wall.Position)
						{
							var moveAction = new MoveAction(wall.Code, wall.ObjectId, newPosition.x, newPosition.y);
							moveAction.Execute(false, true, true, true);
						}
						else
						{
							wall.SyncModelPositionWithPosition();
						}

						// Clearing _selectedRow after the walls are committed keeps the later
						// Destroy from rolling them back.
						SubsystemMgrBase<BackPlateRenderMgr>.instance.RegisterBacklayerSegmentWithPos(wall, newPosition);

						wall.ShowBubbleSelected = true;
						wall.Selected = false;
						wall.SetDefaultLayer();
						wall.ResetUnderDroneBayBuffFlag();
					}

					DestroySelection();
					View.SendActions(true);
					MapView.PlaySound2D("buildings", "placed");

					_selectedRow = null;
				}
				Destroy (false);
            }
		}
		else if (action == "refuse")
		{
			if (_mode == SelectMode.EditBase)
			{
				BaseEditorTool baseTool = View.ActiveTool as BaseEditorTool;
				if (baseTool != null)
				{
					// Destroy runs RollbackRowPosition, and since the flag is still false, each
					// wall is resynced to its model position.
					var rowOfWalls = _selectedRow;
					Destroy(false);
					baseTool.ResetObjectsStates();
					foreach (MapObject wall in rowOfWalls)
					{
						// Assigning the property to itself runs the Deleted setter again with the
						// wall's current value.
						wall.Deleted = wall.Deleted;
					}
					baseTool.RefreshDeletedAndScroll();					
					baseTool.RefreshSelectObjectHint(true);
                }
			}
            else
            {
				RollbackRowPosition(true);
				Destroy (false);
            }
			
		}
		else if (action == "delete")
		{
			if (_mode == SelectMode.EditBase)
			{
				BaseEditorTool baseTool = View.ActiveTool as BaseEditorTool;
				if (baseTool != null)
				{
					var rowOfWalls = _selectedRow;
					Destroy(false);
					baseTool.ResetObjectsStates();
					foreach (MapObject wall in rowOfWalls)
					{
						baseTool.MarkDeleted(wall, false, false, false);
					}
					baseTool.PlayRemoveSound();
					baseTool.RefreshDeletedAndScroll();
					baseTool.RefreshSelectObjectHint(true);
					View.FillUnavailableMesh();
					View.RefreshDroneBaysBuffs();
				}
                else
                {
					Destroy(false);
                }
			}
		}
		else if (action == "rotate_row")
		{
			// The row turns a quarter turn about the anchor wall at its centre. In a z-row with
			// the anchor at (5,5), a wall at z 6 has offset -1 and moves to (6,5). In an x-row, a
			// wall at x 6 has offset -1 and moves to z 6.
			Vector3 pos = GetCenterPositionOfRow();
			Int2 pos2 = Int2.CreateFromFloat(pos.x,pos.z);
			SelectWallForPosition(pos2);
			bool isSN = IsOrientationSN();
			float offset;
			foreach (MapObject wall in _selectedRow)
			{
				offset = 0;
				if (wall != _selectedObj)
				{
					Vector3 newPosition;
					if (isSN)
					{
						offset = _selectedObj.DestinationXZ.z - wall.DestinationXZ.z;
						newPosition = new Vector3(_selectedObj.DestinationXZ.x - offset, wall.DestinationY.y, _selectedObj.DestinationXZ.z);
					}
					else
					{
						offset = _selectedObj.DestinationXZ.x - wall.DestinationXZ.x;
						newPosition = new Vector3(_selectedObj.DestinationXZ.x, wall.DestinationY.y, _selectedObj.DestinationXZ.z - offset);
					}
					wall.SetDestinationXZ(newPosition);
				}
				// Every wall, including the anchor, swaps its X and Z models so its look matches
				// the new axis.
				ChangeTransformActivity(wall);			
			}
			// The orientation is read again because the walls' destinations have just changed. The
			// plane's scale is reset before UpdateSelection resizes it to the swapped width and
			// height.
			isSN = IsOrientationSN();
			if (_objectSelectionPlane != null && _objectSelectionPlane.Selection != null)
			{
				_objectSelectionPlane.Selection.transform.localScale = new Vector3(1,0.01f,1);
			}
			if (_objectSelectionPlane != null)
			{
				_objectSelectionPlane.UpdateSelection((int)(width * (!isSN ? _selectedRow.Count : 1f)), (int)(height * (!isSN ? 1f : _selectedRow.Count)), -1, -1, false);
			}
			UpdateObjectPlaneSelection();
        }
	}

	/// <summary>
	/// Swaps the short-wall X/Z pair and the long-wall X/Z pair independently. A pair with neither
	/// model active is left unchanged.
	/// </summary>
	void ChangeTransformActivity(MapObject wall)
	{
		if( wall.WallXTransform.gameObject.activeSelf )
		{
			wall.DisableTransform( wall.WallXTransform ); 
			wall.EnableTransform( wall.WallZTransform );
		}
		else if( wall.WallZTransform.gameObject.activeSelf )
		{
			wall.DisableTransform( wall.WallZTransform );
			wall.EnableTransform( wall.WallXTransform );
		}
		if ( wall.LongWallXTransform.gameObject.activeSelf )
		{
			wall.DisableTransform( wall.LongWallXTransform );
			wall.EnableTransform( wall.LongWallZTransform );
		}
		else if ( wall.LongWallZTransform.gameObject.activeSelf )
		{
			wall.DisableTransform( wall.LongWallZTransform );
			wall.EnableTransform( wall.LongWallXTransform );
		}
	}

    /// <summary>
    /// Regroup objects after drag and drop of row.
    /// </summary>
    /// <param name="newPositions"> Key is id of objects, value is their new position.</param>
	void RegroupRow(Dictionary<int, Int2> newPositions)
	{
        // The walls are taken in repeated passes from the end of the list. A wall is taken when
        // its target is a Position already freed by a taken wall, or when its target rectangle
        // holds nothing or only itself; otherwise it waits for a later pass. For example, shifting
        // walls at x 10, 11, 12 to 11, 12, 13 (with 13 empty) takes them in the order 12, 11, 10.
        List<MapObject> newRow = new List<MapObject>();
        List<Int2> newRowPositions = new List<Int2>();

        Int2 corner1, corner2;
        while (_selectedRow.Count > 0)
        {
            for (int i = _selectedRow.Count - 1; i > -1; i--)
            {
                Int2 newPosition = newPositions[_selectedRow[i].ObjectId];
                if (!newRowPositions.Contains(newPosition))
                {
                    _selectedRow[i].GetRect(newPosition, out corner1, out corner2);
                    List<MapObject> objsInArea = View.FindObjectsForRect(corner1, corner2);
                    if (objsInArea.Count > 0 && (objsInArea.Count != 1 || objsInArea[0] != _selectedRow[i]))
                        continue;
                }
                newRow.Add(_selectedRow[i]);
                newRowPositions.Add(_selectedRow[i].Position);
                _selectedRow.RemoveAt(i);
            }
        }
        _selectedRow = newRow;
	}
	/// <summary>
	/// Frees the plane, snaps walls back to their model positions unless base editing asked
	/// otherwise, and clears _selectedRow. Callers must not read _selectedRow afterwards.
	/// </summary>
	void RollbackRowPosition(bool in_withSound)
	{
		DestroySelection();
		if (!_doNotResyncPositionOnToolDestroy)
		{
			foreach (var wall in _selectedRow)
			{
				wall.SyncModelPositionWithPosition();
			}
		}
		
		// The walls' visual state is only restored while the singletons CheckSingletons tests are
		// still present.
		if (CheckSingletons())
		{
			foreach (var obj in _selectedRow)
			{
				obj.ShowBubbleSelected = true;
				obj.Selected = false;
				obj.SetDefaultLayer();
			}
			if (in_withSound)
				MapView.PlaySound2D("buildings", "placed");
		}
        _selectedRow = null;
	}

	void DestroySelection()
	{
		MapObjectSelectionHelper.Instance.FreeSelection(_objectSelectionPlane);
		_objectSelectionPlane = null;
	}

	void OnRaycastHit(Vector3 hit)
	{
		if (!CameraCallbacksCheck()) return;

		Int2 oldPos;
		// After a drag the anchor is already set. Otherwise the wall at the row's centre is picked
		// as the anchor.
		if (_dragHappened)
		{
			Vector3 oldPos1 = _selectedObj.DestinationXZ;
			oldPos = Int2.CreateFromFloat(oldPos1.x, _selectedObj.DestinationXZ.z);
		}
		else
		{
			Vector3 centerPos = GetCenterPositionOfRow();
			oldPos = Int2.CreateFromFloat(centerPos.x,centerPos.z);
			SelectWallForPosition(oldPos);
		}

		Int2 newPos = Int2.CreateFromFloat(hit.x, hit.z);
		Vector3 newVal = newPos.ToVector3_XZ();
		// After a drag, the touch-down offset is added back so the anchor keeps its grip point
		// relative to the finger.
		if (_dragHappened)
			newVal = newPos.ToVector3_XZ() + _distanceToCenterOfObject;

		Int2 newPos2 = Int2.CreateFromFloat(newVal.x, newVal.z);
		Int2 cornerPos, cornerPos2;
		if (!CheckBounds(newPos, _selectedObj, out cornerPos, out cornerPos2) || !CheckBoundsForRow(newPos2,oldPos))
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds);
			return;
		}
		DragRowOfWalls(newPos2,oldPos);
		var finalPos = MapObject.GetFixedPosition(newPos2, width, height);
		_selectedObj.SetDestinationXZ(finalPos);
		UpdateObjectPlaneSelection();
		// The anchor is cleared so the next SelectWallForPosition picks it again from the current
		// centre.
		_selectedObj = null;
	}
	/// <summary>
	/// _selectedObj is not cleared first. If no wall sits at pos, an anchor that is already set
	/// stays; only a null anchor falls back to the first wall.
	/// </summary>
	void SelectWallForPosition(Int2 pos)
	{
		foreach (MapObject wall in _selectedRow)
		{
			Int2 wallPos;
			Vector3 wallDest = wall.DestinationXZ;
			wallPos = Int2.CreateFromFloat(wallDest.x, wall.DestinationXZ.z);
			if (wallPos == pos)
			{
				_selectedObj = wall;
				break;
			}
		}
		if (_selectedObj == null)
			_selectedObj = _selectedRow[0];
	}

    void OnDragHandler(Vector3 hit)
    {
		if (!CameraCallbacksCheck()) return;

		// The row is dragged only when the touch began on one of its walls; otherwise the camera
		// pans instead.
		if (_firstHitInsideObject && _selectedObj != null)
		{
			_dragHappened = true;
			bool isSN = IsOrientationSN();
			int sizeX = width * (!isSN ? _selectedRow.Count : 1);
			int sizeZ = height * (!isSN ? 1 : _selectedRow.Count); 
			
			// The anchor position (hit plus offset) is clamped so the whole row stays inside the
			// map borders. For example, a row 5 cells wide gives half 2 and remainder 1, so the
			// allowed range is from the left border +2 to the right border -3.
			int halfSizeX = sizeX / 2;
			int remainderX = sizeX % 2;
			int halfSizeZ = sizeZ / 2;
			int remainderZ = sizeZ % 2;
			hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x, MapView.LeftOuterBorder + MapView.MapOffset + halfSizeX, 
								MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfSizeX - remainderX) - _distanceToCenterOfObject.x;
			hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z, MapView.LeftOuterBorder + MapView.MapOffset + halfSizeZ, 
								MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfSizeZ - remainderZ) - _distanceToCenterOfObject.z;
			Int2 posBase = Int2.CreateFromFloat(hit.x, hit.z);
			
			Vector3 wallPos = _selectedObj.DestinationXZ;
			Int2 posWall = Int2.CreateFromFloat(wallPos.x, _selectedObj.DestinationXZ.z);		
			
			Vector3 newPosObj = posBase.ToVector3_XZ() + _distanceToCenterOfObject;
			Int2 newPosObj2 = Int2.CreateFromFloat(newPosObj.x, newPosObj.z);
			Int2 cornerPos, cornerPos2;
			if (CheckBounds(newPosObj2, _selectedObj, out cornerPos, out cornerPos2) && DragRowOfWalls(newPosObj2, posWall))
			{
				var finalPos = MapObject.GetFixedPosition(newPosObj2, width, height);
				_selectedObj.SetDestinationXZ(finalPos);
				UpdateObjectPlaneSelection();
			}
		}

		if (GameCamera.isInstantinated)
			MonoSingleton<GameCamera>.get.dragControl.CameraDrag = !(_firstHitInsideObject && _selectedObj != null);
	}

	/// <summary>
	/// dragValue is previous minus new, so subtracting it shifts each wall by new minus previous.
	/// For example, moving from (5,5) to (7,5) moves a wall at x 6 to x 8. The anchor is skipped
	/// because its caller places it separately.
	/// </summary>
	bool CheckBoundsForRow(Int2 newPosition, Int2 previousPosition)
	{
		Vector3 dragValue = previousPosition.ToVector3_XZ() - newPosition.ToVector3_XZ();
		foreach (MapObject wall in _selectedRow)
		{
			if (wall == _selectedObj)
				continue;
			Vector3 wallDest = wall.DestinationXZ - dragValue;
			Int2 wallPos = Int2.CreateFromFloat(wallDest.x, wallDest.z);
			Int2 cornerPos, cornerPos2;
			if (!CheckBounds(wallPos, wall, out cornerPos, out cornerPos2))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Moves the non-anchor walls only if every one of them stays inside the map. The returned
	/// value tells the caller whether to place the anchor too.
	/// </summary>
	bool DragRowOfWalls(Int2 newPosition, Int2 previousPosition)
	{
		Vector3 dragValue = previousPosition.ToVector3_XZ() - newPosition.ToVector3_XZ();
		if (CheckBoundsForRow(newPosition, previousPosition))
		{
			foreach (MapObject wall in _selectedRow)
			{
				if (wall == _selectedObj)
					continue;
				wall.SetDestinationXZ(wall.DestinationXZ - dragValue);
			}
			return true;
		}
		return false;
	}

    void OnTouchDownHandler(Vector3 hit)
    {
		if (!CameraCallbacksCheck()) return;
		
		var pos = Int2.CreateFromFloat(hit.x, hit.z);
		// If the touch lands on any wall, the anchor is chosen and its offset from the touch point
		// is stored. Otherwise both the grip flag and the offset are reset.
		_dragHappened = false;
		foreach (MapObject wall in _selectedRow)
		{
			Int2 wallPos;
			Vector3 wallDest = wall.DestinationXZ;
			wallPos = Int2.CreateFromFloat(wallDest.x, wall.DestinationXZ.z);
			if (MapObject.CoordIsInsideObject(wallPos, pos, wall.Width, wall.Height, false))
			{
				_firstHitInsideObject = true;
				var centerPos = GetCenterPositionOfRow();
				var centerPos2 = Int2.CreateFromFloat(centerPos.x,centerPos.z);
				SelectWallForPosition(centerPos2);
				_distanceToCenterOfObject = _selectedObj.DestinationXZ - pos.ToVector3_XZ();
				return;
			}
		}
		_firstHitInsideObject = false;
		_distanceToCenterOfObject = Vector3.zero;
	}

	/// <summary>
	/// The rectangle that obj would cover at pos must have both corners inside the map.
	/// </summary>
	bool CheckBounds(Int2 pos, MapObject obj, out Int2 topLeftCorner, out Int2 bottomRightCorner)
	{
		obj.GetRect(pos, out topLeftCorner, out bottomRightCorner);
		return View.PositionIsInsideMap(topLeftCorner) && View.PositionIsInsideMap(bottomRightCorner);
	}

    void UpdateObjectPlaneSelection()
    {
        // A blocked placement recolours the plane and disables the accept button.
        var isIntersect = !CheckMovePositionForRow();

		MapObjectSelectionHelper.Instance.SetupColorForSelectionGridPrefab(_objectSelectionPlane, isIntersect);

		if (_objectSelectionPlane != null)
		{
			_objectSelectionPlane.MoveImmediate(GetCenterPositionOfRow() + new Vector3(0, 0.01f));
		}

		UpdateAcceptButton(!isIntersect);
    }

	/// <summary>
	/// The placement is valid only when every wall is inside the map and its rectangle holds only
	/// walls from this row.
	/// </summary>
	bool CheckMovePositionForRow()
	{
		Int2 cornerPos, cornerPos2;
		foreach (MapObject wall in _selectedRow)
		{
			Int2 wallPos;
			Vector3 wallDest2 = wall.DestinationXZ;
			wallPos = Int2.CreateFromFloat(wallDest2.x, wall.DestinationXZ.z);
			if (!CheckBounds(wallPos, wall, out cornerPos, out cornerPos2))
			{
				return false;
			}
            wall.GetRect(wallPos, out cornerPos, out cornerPos2);
            List<MapObject> objsInArea = View.FindObjectsForRect(cornerPos, cornerPos2);
            foreach (var obj in objsInArea)
            {
                if (!_selectedRow.Contains(obj))
                    return false;
            }
		}
		return true;
	}

    /// <summary>
    /// _isDestroying makes repeated calls do nothing. A row still held here has not been committed,
    /// so its walls are put back without a sound.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
		if (_isDestroying) return;

		if (_mode != SelectMode.EditBase)
		{
			SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().HideChess();
		}

        if (_selectedRow != null)
        {
			RollbackRowPosition(false);
        }

        if (GameCamera.isInstantinated)
        {
            MonoSingleton<GameCamera>.get.dragControl.CameraDrag = true;
        }
        base.Destroy(false);
    }

	List<MapObject> _selectedRow;
	/// <summary>
	/// The anchor wall: drag and raycast targets apply to it, and the rest of the row follows by
	/// the same offset.
	/// </summary>
	MapObject _selectedObj;
	SelectionData _objectSelectionPlane;
	bool _dragHappened;
	bool _firstHitInsideObject;
	int width;
	int height;
	SelectMode _mode;
	bool _doNotResyncPositionOnToolDestroy;

	/// <summary>
	/// The anchor's destination minus the touch-down point, so a drag keeps the same grip on the
	/// row.
	/// </summary>
	Vector3 _distanceToCenterOfObject = Vector3.zero;
}
