/*
 * Runs a layout editor for a normal base or a squad war base. On setup it counts the editable map
 * objects and takes a top-canvas screenshot; then a job waits a frame (for a squad layout, also
 * until the map view is initialized) before it shows the editor form and sets _initialized.
 * Removed objects are grouped by edit tag into _objects, which feeds the scroll. Picking a scroll
 * entry or tapping the map opens a SelectObjectTool child, while erase mode marks tapped objects
 * deleted. On save, an inactive layout stores a full per-object state; an active layout sends only
 * changed positions and allowed properties as an action; both paths then store a screenshot and
 * return home.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base tool for edit squad bases or bases in normal world
/// It's main responsibility is support prepare environment for editing and save layout state into db at the end
/// If SquadMap equals true edit will running for squad layout
/// If SquadMap equals false edit will running for layout
/// </summary>
public partial class BaseEditorTool : ToolBase
{
	private const float MAX_FRAME_LOADING_STATE_TIME = 0.15f;

	/// <summary>
	/// Set only by ShowEditor; every user handler returns early while it is false, so input before
	/// loading finishes is ignored.
	/// </summary>
	private bool _initialized;
	/// <summary>
	/// Decided once in the constructor. It selects "map_sw" or "map" for change checks, picks the
	/// edit action type, and enables saving of allowed properties.
	/// </summary>
	private bool _squadMap;
	/// <summary>
	/// True for an Active layout. SaveAndReturn then refuses to save while removed objects remain,
	/// and saving sends only differences.
	/// </summary>
	private bool _layoutStateIsActive;
	private SaveData _layoutState;
	private bool _eraseModeSwitchOn;
	/// <summary>
	/// Set by any move, delete or allowed property change. It drives the save button and whether
	/// exit or remove-all ask for confirmation.
	/// </summary>
	private bool _atLeastOneActionWasMade;
	/// <summary>
	/// Number of editable objects not held in _objects. It starts at the PositionCanBeEdited total
	/// and moves by one as objects enter or leave the list. For example, 10 editable objects with 3
	/// deleted gives 7. Zero disables the remove-all and erase buttons and makes saving reset the
	/// stored state.
	/// </summary>
	private int _currentMapObjectsCounter;
	/// <summary>
	/// Removed objects grouped by edit tag, one entry per scroll button.
	/// </summary>
	private List<EditObjectData> _objects = new List<EditObjectData>();
	/// <summary>
	/// Position of the previously placed wall; together with _currentPos it lets the next wall be
	/// chained next to the last one. Inited false breaks the chain.
	/// </summary>
	private Int2 _lastPosition = new Int2();
	private Int2 _currentPos = new Int2();
	/// <summary>
	/// Per-object save dictionaries keyed by object id string. They are overwritten by id on each
	/// SaveCurrentState call.
	/// </summary>
	private Dictionary<string, object> _state = new Dictionary<string, object>();
	private Job _squadMapProcessJob;
	/// <summary>
	/// Set when the squad processing job ends, killed or not; this releases the wait in
	/// LoadingStateRoutine.
	/// </summary>
	private bool _squadMapChecked;
	private Job _loadingStateJob;
	/// <summary>
	/// Cached split of the property white list. It stays null while the config value is empty.
	/// </summary>
	private string[] _allowedPropsForEdit;
	public BaseEditorTool(MapView view, bool squadMap, SaveData layoutData) : base(view)
	{
		// Squad mode needs the flag plus a war that is active or preparing, an existing LibModel
		// instance and permission to edit the war base. Otherwise normal layout editing runs.
		_squadMap = squadMap && SyncData.WarStateIsActiveOrPreparing(LibModel.GetWarState()) && ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.get.CanEditWarBase();
		_supportOwnBackHandler = true;
		_layoutState = layoutData;
		_layoutStateIsActive = layoutData.State == LayoutState.Active;
	}
	public bool SquadMap
	{
		get { return _squadMap; }
	}
	/// <summary>
	/// The base setup runs first, then InitializeValues resets the edit state and starts the
	/// loading sequence.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();

		InitializeValues();
	}
	/// <summary>
	/// Only the two listed form types get a proxy; any other name is ignored.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof(UIFormBaseEditor).Name)
		{
			UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormBaseEditor));
			AddFormProxy(proxy);
		}
		else if (type == typeof(UIFormWebSettingsButtons).Name)
		{
			UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormWebSettingsButtons));
			AddFormProxy(proxy);
		}
	}
	public override void AddAllForms()
	{
		AddForm(typeof(UIFormBaseEditor).Name);
	}
	public override void RemoveAllForms()
	{
		CloseFormProxy<UIFormBaseEditor>();
		CloseFormProxy<UIFormWebSettingsButtons>();
	}
	/// <summary>
	/// Runs when the editor form is set up as modal. It wires the form's buttons to handlers, then
	/// syncs every button, the hint and the scroll with the current state, so a reopened form
	/// matches the edits made so far.
	/// </summary>
	void SetupFormBaseEditor(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormBaseEditor form = proxy.GetFormInstance<UIFormBaseEditor>();

		if (form == null)
		{
			return;
		}

		Subscribe(form.SaveAndReturnEvent, SaveAndReturn);
		Subscribe(form.ReturnWithoutSavingEvent, ShowDialogExitWithoutSaving);
		Subscribe(form.RemoveAllObjectsEvent, ShowDialogRemoveAll);
		Subscribe(form.EnterEraseModeEvent, EnterEraseMode);
		Subscribe(form.ItemClickedEvent, ItemClickedHandler);

		// disable up/down scroll buttons
		form.SetScrollButtonsActive(false);

		// change caption
		form.SquadMap = _squadMap;
		form.SetupEditorModeLabel();

		// update sell/remove button state
		UpdateEraseButtonSwitchState();

		// update select object text
		RefreshSelectObjectHint(false);

		// update remove all button state
		ControlRemoveAllButtonAvailability(_currentMapObjectsCounter > 0);

		// update erase mode button state
		ControlEraseModeButtonAvailability(_currentMapObjectsCounter > 0);

		// update save button state
		ControlSaveButtonAvailability(_atLeastOneActionWasMade);

		// pickup all map buildings and decors and put it into scroll
		RefreshObjectsScroll();
	}
	/// <summary>
	/// Toggles erase mode, where map taps delete objects instead of selecting them.
	/// </summary>
	void EnterEraseMode(UIEventArgs args)
	{
		if (!_initialized)
		{
			return;
		}

		HideMarkerAndHint();

		// remove opened SelectObjectTool
		RemoveChildTool();

		// With nothing left on the map to erase, the switch keeps its state and a warning is
		// shown.
		if (_currentMapObjectsCounter == 0)
		{
			ShowMessage(GlobalConstants.DialogStrings.NothingToRemove, MessageDetailsType.Critical);
			return;
		}

		// inverse sell/remove button state
		_eraseModeSwitchOn = !_eraseModeSwitchOn;
		UpdateEraseButtonSwitchState();
	}
	void ResetEraseMode()
	{
		_eraseModeSwitchOn = false;
		UpdateEraseButtonSwitchState();
	}
	/// <summary>
	/// The null check covers a proxy without a live form instance; the same pattern is used by
	/// every form updater below.
	/// </summary>
	void UpdateEraseButtonSwitchState()
	{
		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form != null)
			{
				form.EraseModeButtonSwitchedOn = _eraseModeSwitchOn;
			}
		});
	}

	/// <summary>
	/// Acts only when the open child is a SelectObjectTool. It is called after deletes and when a
	/// select tool opens while the scroll has entries.
	/// </summary>
	void SetYUpForFormSelectedObject()
	{
		if (ChildTool is SelectObjectTool)
		{
			SelectObjectTool selectTool = ChildTool as SelectObjectTool;
			selectTool.SetupFormYPosition(99f);
		}
	}

	/// <summary>
	/// There are three outcomes. With no changes it goes home without saving. On an active layout
	/// with removed objects still in the scroll it shows a warning and stays. Otherwise it saves
	/// and goes home.
	/// </summary>
	void SaveAndReturn(UIEventArgs args)
	{
		if (!_initialized)
		{
			return;
		}

		HideMarkerAndHint();

		// remove opened SelectObjectTool
		RemoveChildTool();

		if (_atLeastOneActionWasMade)
		{
			if (_objects.Count > 0 && _layoutStateIsActive)
			{
				ShowMessage(GlobalConstants.DialogStrings.FinishEditBaseToSaveText, MessageDetailsType.Critical);
			}
			else
			{
				SaveAndReturnHandler();
			}
		}
		else
		{
			ReturnHome();
		}
	}
	/// <summary>
	/// A confirmation box appears only when there are unsaved changes; its Yes reaches YesHandler
	/// with the ExitWithoutSaving parameter.
	/// </summary>
	void ShowDialogExitWithoutSaving(UIEventArgs args)
	{
		if (!_initialized)
		{
			return;
		}

		HideMarkerAndHint();

		// remove opened SelectObjectTool
		RemoveChildTool();

		if (_atLeastOneActionWasMade)
		{
			ShowFormMessageBox(GlobalConstants.DialogStrings.ExitWithouSavingTitle, GlobalConstants.DialogStrings.ExitWithouSavingMessage,
				GlobalConstants.DialogStrings.Yes, FormMessageBoxParams.ExitWithoutSaving.ToString());
		}
		else
		{
			ReturnHome();
		}
	}
	/// <summary>
	/// Without earlier edits nothing can be lost, so everything is removed at once without asking.
	/// </summary>
	void ShowDialogRemoveAll(UIEventArgs args)
	{
		if (!_initialized)
		{
			return;
		}

		HideMarkerAndHint();

		// remove opened SelectObjectTool
		RemoveChildTool();

		if (_currentMapObjectsCounter == 0)
		{
			ShowMessage(GlobalConstants.DialogStrings.NothingToRemove, MessageDetailsType.Critical);
			return;
		}

		if (_atLeastOneActionWasMade)
		{
			ShowFormMessageBox(GlobalConstants.DialogStrings.RemoveAllObjectsTitle, GlobalConstants.DialogStrings.RemoveAllObjectsMessage,
				GlobalConstants.DialogStrings.Yes, FormMessageBoxParams.RemoveAllObjects.ToString());
		}
		else
		{
			RemoveAllObjects();
		}
	}

	/// <summary>
	/// Yes callback of the message box. The parameter is the enum name passed to
	/// ShowFormMessageBox; a missing or unmatched parameter does nothing.
	/// </summary>
	void YesHandler(UIEventArgs args)
	{
		if (!_initialized)
		{
			return;
		}

		string yesCallbackParam;

		if (!UIEventArgsWithObj.GetParamString(args, out yesCallbackParam))
		{
			return;
		}

		if (yesCallbackParam == FormMessageBoxParams.ExitWithoutSaving.ToString())
		{
			ReturnHome();
		}
		else if (yesCallbackParam == FormMessageBoxParams.SaveAndExit.ToString())
		{
			SaveAndReturnHandler();
		}
		else if (yesCallbackParam == FormMessageBoxParams.RemoveAllObjects.ToString())
		{
			RemoveAllObjects();
		}
	}

	/// <summary>
	/// Places the first object of the clicked group. A wall chains next to the last wall when
	/// possible; any other object goes near the camera centre within the buildable borders. Then
	/// the camera focuses on it, a select tool opens and the entry is marked selected. PickNextObj
	/// also calls this with built event args.
	/// </summary>
	void ItemClickedHandler(UIEventArgs args)
	{
		EditObjectData obj;

		if (!UIEventArgsWithObj.GetParamT(args, out obj))
		{
			return;
		}

		if (!_initialized)
		{
			return;
		}

		ResetEraseMode();

		// RemoveObjectFromList drops entries once they are empty, so a listed entry holds at least
		// one object.
		MapObject model = obj.Objects[0];

		// remove opened SelectObjectTool
		RemoveChildTool();

		Int2 pos = new Int2();

		if (model.GetObjectType() == MapObjectType.Wall && _currentPos.Inited)
		{
			// Uses the current and previous wall positions; when this yields no position, the
			// nearest free spot around the current wall is used instead.
			pos = View.GetNextWallPosition(_currentPos, _lastPosition);

			if (!pos.Inited)
			{
				pos = View.GetBuildingPosition(_currentPos, model.Width, model.Height, false);
			}
		}
		else
		{
			// get center of cameras point
			pos = GetCenterPosition();

			// Clamps the camera centre into the buildable area before searching for a free spot of
			// the model's size.
			MapView.SetPositionWithinBuildableBorders(ref pos);

			pos = View.GetBuildingPosition(pos, model.Width, model.Height, false);

			// Placing a non-wall breaks the wall chain, so the next wall starts from the camera
			// centre.
			_currentPos.Inited = false;
			_lastPosition.Inited = false;
		}

		// calculate new position
		if (pos.Inited)
		{
			// set new position and model xz position
			model.Position = pos;
		}

		// just in case
		model.MoveGameObjectToXZImmediate();

		// set camera to object
		View.MoveCameraToObj(model);

		// add new tool for select current object
		AddSelectedTool(model);

		// remove object from scroll
		RefreshScrollEditObjectDataStates(obj);
	}

	/// <summary>
	/// Clears every entry to Normal, then marks the selected one; null only clears.
	/// </summary>
	void RefreshScrollEditObjectDataStates(EditObjectData selected)
	{
		ResetObjectsStates();

		if (selected != null)
		{
			selected.State = EditWidgetState.Selected;
		}

		// refresh scroll for show blue marker and move to selected object (obj)
		RefreshObjectsScroll();
	}

	public void ResetObjectsStates()
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			_objects[i].State = EditWidgetState.Normal;
		}
	}

	/// <summary>
	/// Marks each editable object deleted without per-object cell, drone-bay or sound updates;
	/// those run once afterwards in RefreshAfterWorkingWithGroupOfObjects.
	/// </summary>
	void RemoveAllObjects()
	{
		foreach (MapObject item in View.MapObjectsGeneral.Values)
		{
			if (!item.PositionCanBeEdited())
			{
				continue;
			}

			MarkDeleted(item, false, false, false);
		}

		RefreshAfterWorkingWithGroupOfObjects();
	}

	void RefreshAfterWorkingWithGroupOfObjects()
	{
		PlayRemoveSound();

		// simplify sort attributes on unavailability check
		_objects.Sort((l, r) => l.SortAttribute.CompareTo(r.SortAttribute));

		// update unavailable cells
		View.FillUnavailableMesh();

		// reset all object states and unders marker
		ResetObjectsStates();
		RefreshObjectsScroll();
		RefreshSelectObjectHint(true);
		View.RefreshDroneBaysBuffs();
	}

	public void PlayRemoveSound()
	{
		MapView.PlaySound2D("buildings", "placed");
	}

	/// <summary>
	/// Called from InitializeValues right after _objects is cleared, so the counter starts at the
	/// full editable count.
	/// </summary>
	void CalculateTotalMapObjectsCount()
	{
		_currentMapObjectsCounter = 0;

		foreach (MapObject item in View.MapObjectsGeneral.Values)
		{
			if (!item.PositionCanBeEdited())
			{
				continue;
			}

			++_currentMapObjectsCounter;
		}
	}
	// _objects combine basic buildings with same code to one scroll button
	// example, we have two Hardcells + one Protal we must show one button for Hardells and one for Portal
	void RefreshObjectsScroll(bool ignoreScrollMoveToSelected = false)
	{
		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form != null)
			{
				form.RefreshScroll(_objects, ignoreScrollMoveToSelected);
			}
		});
	}

	/// <summary>
	/// The flags let batch callers such as RemoveAllObjects skip the costly cell, drone-bay and
	/// sound updates and run them once at the end. AddObjectToList lowers the counter before the
	/// button states are derived from it.
	/// </summary>
	public void MarkDeleted(MapObject item, bool updateUnavailableCells, bool refreshDronBay, bool playSound = true)
	{
		_atLeastOneActionWasMade = true;

		// mark as deleted
		item.Deleted = true;
		item.UnderDroneBayBuff = false;
		AddObjectToList(item);

		// No editable objects are left on the map, so erase mode is switched off.
		if (_currentMapObjectsCounter == 0)
		{
			ResetEraseMode();
		}

		// set y front position for opened SelectObjectTool
		SetYUpForFormSelectedObject();

		// update remove all button state
		ControlRemoveAllButtonAvailability(_currentMapObjectsCounter > 0);

		// update erase mode button state
		ControlEraseModeButtonAvailability(_currentMapObjectsCounter > 0);

		// update save button state
		ControlSaveButtonAvailability(_atLeastOneActionWasMade);

		// remove object from world
		View.RebuildMapObjectRemoved(item);

		// recalculate unavailable cells
		if (updateUnavailableCells)
		{
			// update unavailable cells
			View.UpdateUnavalableCells(item, item.ObjectId, item.Width, item.Height, item.Position, new Int2(), true, true, item.GetObjectType());
		}

		// refresh buildings results from residence
		if (refreshDronBay)
		{
			View.RefreshDroneBaysBuffs();
		}

		if (playSound)
		{
			PlayRemoveSound();
		}
	}

	/// <summary>
	/// Groups by edit tag. Decor and statues use the tag as both name and icon key; other objects
	/// use their "Name" property. The counter drops only when the object is new to the list, so
	/// marking it again does not count twice. For example, two deleted Hardcells give one entry
	/// with two objects and lower the counter by 2.
	/// </summary>
	void AddObjectToList(MapObject item)
	{
		bool isDecorOrStatue = item.IsDecor() || item.IsStatue();
		string tag = item.GetEditTag();
		string name = !isDecorOrStatue ? item.Properties.GetValueOrDefault<string, object>("Name", string.Empty).ToString() : tag;
		EditObjectData find = _objects.Find(o => o.Tag == tag);

		if (find != null)
		{
			if (!find.Objects.Contains(item))
			{
				--_currentMapObjectsCounter;
				find.Objects.Add(item);
			}
		}
		else
		{
			--_currentMapObjectsCounter;
			_objects.Add(new EditObjectData(item, item.Code, item.ClassId, !isDecorOrStatue ? string.Empty : tag,
				(int)item.Properties.GetValueOrDefault<string, object>("level", 0), name, 
				tag, EditWidgetState.Normal, item.GetSortAttribute()));
		}
	}

	/// <summary>
	/// Puts the item at newPos, undeletes it and takes it out of the list. It then re-adds it to
	/// the world and updates cells, drone bays and wall joins. With pickNext it opens the next
	/// object of the same group, or of the same scroll index.
	/// </summary>
	public void PositionObject(MapObject item, Int2 newPos, bool pickNext, bool moveModelXZImmediate = false)
	{
		ResetEraseMode();

		_atLeastOneActionWasMade = true;
		
		// we need remove from map here, because if we decide to move building into previous position we can't remove building it from map because marker cannot add into old pos
		if (!item.Deleted)
		{
			View.RebuildMapObjectRemoved(item);
		}
		
		// Kept so UpdateUnavalableCells can free the cells at the previous position.
		Int2 oldPosition = item.Position;
		
		// assign new position
		item.Position = newPos;

		if (moveModelXZImmediate)
		{
			item.MoveGameObjectToXZImmediate();
		}

		MapObjectType modelType = item.GetObjectType();

		if (modelType == MapObjectType.Wall)
		{
			_currentPos = newPos;
		}
		else
		{
			_currentPos.Inited = false;
		}

		item.Deleted = false;

		int objIndex;
		// objIndex and oldData tell PickNextObj where to continue. oldData still holds the
		// remaining objects even when it was just dropped from _objects.
		EditObjectData oldData = RemoveObjectFromList(item, true, out objIndex);

		// update remove all button state
		ControlRemoveAllButtonAvailability(_currentMapObjectsCounter > 0);

		// update erase mode button state
		ControlEraseModeButtonAvailability(_currentMapObjectsCounter > 0);

		// update save button state
		ControlSaveButtonAvailability(_atLeastOneActionWasMade);

		// reins building
		View.RebuildMapObjectAdded(item);

		// recalculate unavailable cells
		View.UpdateUnavalableCells(item, item.ObjectId, item.Width, item.Height, item.Position, oldPosition, false, true, item.GetObjectType());

		// reset all object states and unders marker
		ResetObjectsStates();
		RefreshObjectsScroll();

		// refresh buildings results from residence
		View.RefreshDroneBaysBuffs();

		// Adjusts the wall's joins with its neighbours at the new place.
		if (item.GetObjectType() == MapObjectType.Wall)
		{
			View.AdjustWall(item, false);
		}

		// pickup next building in the scroll
		if (pickNext)
		{
			PickNextObj(objIndex, oldData);
		}

		// Assigned after PickNextObj, so a next wall placed by it is positioned from this wall and
		// the one before it.
		if (modelType == MapObjectType.Wall)
		{
			_lastPosition = newPos;
		}
		else
		{
			_lastPosition.Inited = false;
		}
	}

	/// <summary>
	/// The entry is dropped once its last object is taken out, so the scroll never shows an empty
	/// button; the counter rises only when the object was in the list.
	/// </summary>
	EditObjectData RemoveObjectFromList(MapObject item, bool changeObjectsCounter, out int objIndex)
	{
		string tag = item.GetEditTag();
		// Stays -1 when the tag has no entry; then nothing changes and null is returned.
		objIndex = _objects.FindIndex(o => o.Tag == tag);

		EditObjectData find = null;

		if (objIndex != -1)
		{
			find = _objects[objIndex];

			bool removed = find.Objects.Remove(item);

			if (find.Objects.Count == 0)
			{
				_objects.Remove(find);
			}

			if (changeObjectsCounter && removed)
			{
				++_currentMapObjectsCounter;
			}
		}

		return find;
	}

	void ControlRemoveAllButtonAvailability(bool enable)
	{
		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form != null)
			{
				form.RemoveAllButtonEnableState = enable;
			}
		});
	}
	/// <summary>
	/// The save button state is derived from whether the layout is active and whether removed
	/// objects remain.
	/// </summary>
	void ControlSaveButtonAvailability(bool enable)
	{
		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form != null)
			{
				form.SetupSaveButton(_layoutStateIsActive, _objects.Count == 0);
			}
		});
	}
	void ControlEraseModeButtonAvailability(bool enable)
	{
		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form != null)
			{
				form.EraseModeButtonEnableState = enable;
			}
		});
	}
	/// <summary>
	/// The group just placed is reused while it still has objects. Otherwise the entry now at the
	/// same index is used (the next group has shifted into the slot), or the first entry when the
	/// index is past the end. For example, after the last of 2 groups empties at index 1, only one
	/// entry remains, so index 0 is used.
	/// </summary>
	public void PickNextObj(int startIndex = -1, EditObjectData currentObj = null)
	{
		if (_objects.Count > 0)
		{
			EditObjectData obj = null;

			// 1. check current obj
			if (currentObj != null && currentObj.Objects.Count > 0)
			{
				// 2. use current obj
				obj = currentObj;
			}
			else
			{
				// 3. use first in the list
				if (startIndex == -1 || _objects.Count <= startIndex)
				{
					startIndex = 0;
				}

				if (_objects.Count > startIndex && _objects[startIndex].Objects.Count > 0)
				{
					obj = _objects[startIndex];
				}
			}

			if (obj != null)
			{
				ItemClickedHandler(new UIEventArgsWithObj(null, obj));
			}
		}
	}

	/// <summary>
	/// Flags whether squad info should be requested, asks the app to reload the world behind a blur
	/// screen, and destroys this tool.
	/// </summary>
	void ReturnHome()
	{
		ClassSingleton<LibModel>.get.RequestSquadInfo = _squadMap;
		MonoSingleton<App>.get.SendNeedWorldRequest(false);
		MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome, true);
		Destroy();
	}
	/// <summary>
	/// Read before the base removal so the selected object is still known once the child is gone.
	/// </summary>
	public override void RemoveChildTool(bool stopAllJobs = false)
	{
		// get currently opened object if any
		MapObject currentObj = null;

		if (ChildTool is SelectObjectTool)
		{
			currentObj = (ChildTool as SelectObjectTool).SelectedObject;
		}

		base.RemoveChildTool(stopAllJobs);

		// refresh when user don't click to scroll button, because after select scroll button scroll already refreshing
		if (currentObj != null)
		{
			RefreshDeletedAndScroll(currentObj);
		}
	}

	public override void AddChildTool(ToolBase nextTool)
	{
		base.AddChildTool(nextTool);
		RefreshSelectObjectHint(false);
	}

	/// <summary>
	/// Clears the scroll selection markers and shows the placement hint again once the select tool
	/// closes.
	/// </summary>
	protected override void OnChildRemoved()
	{
		base.OnChildRemoved();

		RefreshScrollEditObjectDataStates(null);
		RefreshSelectObjectHint(true);
	}
	#region save state
	/// <summary>
	/// An inactive layout is saved as a full snapshot. An active layout builds per-object
	/// differences, executes them locally as an edit action, queues it for the server, and stores a
	/// screenshot. lastId is the highest ObjectId over all objects, including non-editable ones.
	/// </summary>
	void SaveAndReturnHandler()
	{
		RemoveChildTool();

		if (!_layoutStateIsActive)
		{
			SaveCurrentState();
		}
		else
		{
			string[] allowedProps = GetAllowedProps();

			int lastId = 0;
			Dictionary<int, Dictionary<string, int>> props = new Dictionary<int, Dictionary<string, int>>();

			foreach (MapObject item in View.MapObjectsGeneral.Values)
			{
				if (lastId < item.ObjectId)
				{
					lastId = item.ObjectId;
				}

				if (!item.PositionCanBeEdited())
				{
					continue;
				}

				Dictionary<string, int> attrs = null;

				// Coordinates are sent only when the position differs from the stored squad or
				// normal map data.
				if (item.PositionHasChanged(_squadMap ? "map_sw" : "map"))
				{
					attrs = new Dictionary<string, int>
					{
						{ "x", item.Position.x },
						{ "y", item.Position.y },
					};
				}

				// Properties are compared only for objects whose earlier values were recorded by
				// ApplyAllowedAction, and only differing ones are sent. For example, a property
				// recorded as 3 and now 4 adds that property with value 4.
				if (ConfigConstants.edit_mode_props_builder == 1 || _squadMap)
				{
					if (allowedProps != null)
					{
						if (_allowedPropertiesPreviousValues.ContainsKey(item.ObjectId.ToString()))
						{
							for (int i = 0; i < allowedProps.Length; i++)
							{
								int value = ClassSingleton<LibModel>.get.Get(
									"map",
									item.ObjectId.ToString(),
									allowedProps[i]);

								if (value == _allowedPropertiesPreviousValues[item.ObjectId.ToString()].GetValueOrDefault<string, int>(allowedProps[i], 0))
								{
									continue;
								}

								if (attrs == null)
								{
									attrs = new Dictionary<string, int>();
								}

								attrs[allowedProps[i]] = value;
							}
						}
					}
				}
				if (attrs != null)
				{
					props[item.ObjectId] = attrs;
				}
			}

			if (props.Count > 0)
			{
				ActionBase action;

				if (_squadMap)
				{
					action = new ApplySquadWarBaseEditAction(props, MonoSingleton<SyncQueue>.get.serverTimeSec);
				}
				else
				{
					action = new ApplyBaseEditAction(props, MonoSingleton<SyncQueue>.get.serverTimeSec);
				}

				// client execute
				action.Execute(false, true, true, true);

				// send to server for validation and executing
				View.SendActions(true);
			}

			// save screenshot into savedata
			MakeScreenshotAndSaveState(lastId, _layoutState, null, true, false);
		}

		ReturnHome();
	}
	
	/// <summary>
	/// Returns without saving when nothing changed. Each editable object stores x, y, code and its
	/// deleted flag, plus the current values of allowed properties when the config flag is 1 or in
	/// squad mode.
	/// </summary>
	void SaveCurrentState()
	{
		if (!_atLeastOneActionWasMade)
		{
			return;
		}

		Dictionary<string, object> wall;

		if (_state == null)
		{
			_state = new Dictionary<string, object>();
		}

		string[] allowedProps = GetAllowedProps();

		int lastId = 0;

		foreach (MapObject item in View.MapObjectsGeneral.Values)
		{
			string id = item.ObjectId.ToString();

			if (lastId < item.ObjectId)
			{
				lastId = item.ObjectId;
			}

			if (!item.PositionCanBeEdited())
			{
				continue;
			}

			wall = new Dictionary<string, object>
			{
				{ "x",       item.Position.x },
				{ "y",       item.Position.y },
				{ "code",    item.Code       },
				{ "deleted", item.Deleted    },
			};

			if (ConfigConstants.edit_mode_props_builder == 1 || _squadMap)
			{
				if (allowedProps != null)
				{
					for (int i = 0; i < allowedProps.Length; i++)
					{
						wall[allowedProps[i]] = ClassSingleton<LibModel>.get.Get(
							"map",
							id,
							allowedProps[i]);
					}
				}
			}

			// save state
			_state[id] = wall;
		}

		MakeScreenshotAndSaveState(lastId, _layoutState, _state, _layoutStateIsActive, _objects.Count > 0);
	}
	
	/// <summary>
	/// With no editable objects left on the map, the stored state for the layout key is reset
	/// instead of saved.
	/// </summary>
	void MakeScreenshotAndSaveState(int lastId, SaveData layoutState, Dictionary<string, object> state, bool isActive, bool hasRemovedItems)
	{
		if (_currentMapObjectsCounter > 0)
		{
			MakeScreenshotAndSaveStateInternal(lastId, layoutState, state, isActive, hasRemovedItems);
		}
		else
		{
			BaseEditorHelper.ResetSavedState(layoutState.Key);
		}
	}
	
	void MakeScreenshotAndSaveStateInternal(int lastId, SaveData layoutState, Dictionary<string, object> state, bool isActive, bool hasRemovedItems)
	{
		// make screenshot
		BaseEditorHelper.MakeBaseScreenshot(layoutState, View);

		// save data
		BaseEditorHelper.SaveState(layoutState.Key, state, lastId, isActive, hasRemovedItems, layoutState.Screenshot);
	}
	#endregion

	public override void BackHandler()
	{
		if (ChildTool == null)
		{
			SaveAndReturn(null);
		}
	}

	void ShowFormMessageBox(string title, string message, string yesButtonTex, string yesCallbackParam)
	{
		AddMessageBoxTool(true,
			SetupFormMessageBoxWithParams,
			new UIEventArgsWithObjects(null, title, message, yesButtonTex, yesCallbackParam),
			YesHandler);
	}

	void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args)
	{
		string title;
		string message;
		string yesButtonText;
		string yesCallbackParam;

		if (!GetMessageBoxArguments(args, out title, out message, out yesButtonText, out yesCallbackParam))
		{
			return;
		}

		UIFormMessageBox formMessageBox = proxy.GetFormInstance<UIFormMessageBox>();

		if (formMessageBox != null)
		{
			// set window params
			formMessageBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, title, message, yesCallbackParam);
			// set buttons text
			formMessageBox.SetupYesButtonText(yesButtonText);
		}
	}

	bool GetMessageBoxArguments(UIEventArgs args, out string title, out string message, out string yesButtonText, out string yesCallbackParam)
	{
		title = string.Empty;
		message = string.Empty;
		yesButtonText = string.Empty;
		yesCallbackParam = string.Empty;

		UIEventArgsWithObjects eventArgs = args as UIEventArgsWithObjects;

		if (eventArgs == null || eventArgs.parameters == null || eventArgs.parameters.Length != 4)
		{
			return false;
		}

		title = eventArgs.parameters[0].ToString();
		message = eventArgs.parameters[1].ToString();
		yesButtonText = eventArgs.parameters[2].ToString();
		yesCallbackParam = eventArgs.parameters[3].ToString();

		if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(message) || string.IsNullOrEmpty(yesButtonText))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The white list is a '/'-separated property list. The split is cached only when the config is
	/// non-empty.
	/// </summary>
	string[] GetAllowedProps()
	{
		if (_allowedPropsForEdit != null)
		{
			return _allowedPropsForEdit;
		}

		if (string.IsNullOrEmpty(ConfigConstants.edit_mode_prop_wl))
		{
			return null;
		}

		_allowedPropsForEdit = ConfigConstants.edit_mode_prop_wl.Split(new char[] { '/' });

		return _allowedPropsForEdit;
	}

	/// <summary>
	/// Executes the action with its first flag set. On no error code, it writes into the model
	/// those of its DryChanges that target the given object's allowed "map" properties, and counts
	/// that as an edit.
	/// </summary>
	public void ApplyAllowedAction(ActionBase action, string objId)
	{
		string errorCode = action.Execute(true, true, true, true);

		if (!string.IsNullOrEmpty(errorCode))
		{
			return;
		}

		string[] allowedProps = GetAllowedProps();

		if (allowedProps == null || allowedProps.Length == 0)
		{
			return;
		}

		foreach (var change in action.DryChanges)
		{
			if (change.Class != "map")
				continue;
			if (change.Object != objId)
				continue;
			if (Array.IndexOf(allowedProps, change.Name) == -1)
				continue;
			if (!_allowedPropertiesPreviousValues.ContainsKey(objId))
				_allowedPropertiesPreviousValues[objId] = new Dictionary<string, int>();
			// Only the first value seen is kept, so saving compares against the value before any
			// edit in this session. For example, changing 2 to 3 to 4 keeps 2.
			if (!_allowedPropertiesPreviousValues[objId].ContainsKey(change.Name))
				_allowedPropertiesPreviousValues[objId][change.Name] = ClassSingleton<LibModel>.get.Get(change.Class, change.Object, change.Name);
			SetPropValueInModel(change.Class, change.Object, change.Name, change.Value);
			_atLeastOneActionWasMade = true;
		}
	}
	
	/// <summary>
	/// Per object id, the value each allowed property had before its first edit.
	/// </summary>
	private Dictionary<string, Dictionary<string, int>> _allowedPropertiesPreviousValues = new Dictionary<string, Dictionary<string, int>>();
	
	/// <summary>
	/// Each change is committed at once.
	/// </summary>
	void SetPropValueInModel(string p1, string p2, string p3, int val)
	{
		ClassSingleton<LibModel>.get.Set(p1, p2, p3, val);
		ClassSingleton<LibModel>.get.Commit();
	}

	#region coroutines

	/// <summary>
	/// Runs at most once; it is skipped when already checked or still running.
	/// </summary>
	void BeginSquadMapProcessJob()
	{
		if (_squadMapChecked || JobHelper.is_running(_squadMapProcessJob))
		{
			return;
		}

		_squadMapProcessJob = new Job(SquadMapProcessRoutine(), false);
		_squadMapProcessJob.jobComplete += SquadMapProcessComplete;
		_squadMapProcessJob.start();
	}
	
	void SquadMapProcessComplete(bool killed)
	{
		if (_squadMapProcessJob != null)
			_squadMapProcessJob.jobComplete -= SquadMapProcessComplete;
		
		_squadMapChecked = true;
	}
	
	/// <summary>
	/// The squad layout is processed once the map view has finished building.
	/// </summary>
	System.Collections.IEnumerator SquadMapProcessRoutine()
	{
		while (!View.Initialized)
			yield return null;
	}

	/// <summary>
	/// Waits a frame, and for a squad layout its processing, then opens the editor.
	/// </summary>
	System.Collections.IEnumerator LoadingStateRoutine()
	{
		yield return null;
		if (_squadMap)
		{
			BeginSquadMapProcessJob();
			while (!_squadMapChecked)
				yield return null;
		}
		ShowEditor();
	}

	/// <summary>
	/// Any earlier loading job is killed before it is replaced, so two loading runs do not overlap.
	/// </summary>
	void BeginLoadingState()
	{
		JobHelper.kill_job(_loadingStateJob);

		_loadingStateJob = new Job(LoadingStateRoutine());
	}

	/// <summary>
	/// The attack type is refreshed on every call; the rotation is updated only when the object's
	/// "map" state value is 2.
	/// </summary>
	void UpdateObjectAttackTypeAndRotation(string id, MapObject obj)
	{
		obj.OnSwitchAttackType();

		if (ClassSingleton<LibModel>.get.Get("map", id, "state") == 2)
		{
			obj.UpdateRotation();
		}
	}

	/// <summary>
	/// The hint shows only when requested, with no child tool open and with removed objects left to
	/// place.
	/// </summary>
	public void RefreshSelectObjectHint(bool enable = true)
	{
		SetSelectObjectHint(enable && ChildTool == null && _objects.Count > 0);
	}

	void SetSelectObjectHint(bool enable)
	{
		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form == null)
			{
				return;
			}

			form.SetSelectObjectHint(enable);
		});
	}

	/// <summary>
	/// Points the user to the erase button with a tap-here hint and a highlight; ShowEditor calls
	/// it once the form opens.
	/// </summary>
	void ShowMarkerAndHint()
	{
		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form == null)
			{
				return;
			}

			// open trash button hint
			form.SetTapHereActive(true);

			// add marker to trash button
			View.HighlightWidget(form.EraseModeButton.rectTransform);


			CursorMarkerTool.Instance.Check();
		});
	}
	/// <summary>
	/// Called at the start of each user action so the first-run pointer disappears.
	/// </summary>
	void HideMarkerAndHint()
	{
		View.ClearArrowData();

		SetupUIForm<UIFormBaseEditor>((p, a) =>
		{
			UIFormBaseEditor form = p.GetFormInstance<UIFormBaseEditor>();

			if (form == null)
			{
				return;
			}

			// close trash button hint
			form.SetTapHereActive(false);
		});
	}

	#endregion

	/// <summary>
	/// Guarded against re-entry. The loading jobs stop, the list is emptied, and the scroll is
	/// refreshed unless the builder view itself is being destroyed; then the base teardown runs and
	/// the shared icon pool is cleared.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (_isDestroying)
		{
			return;
		}

		JobHelper.kill_job(_loadingStateJob);
		JobHelper.kill_job(_squadMapProcessJob);

		_objects.Clear();

		BuilderMapView builderView = View as BuilderMapView;

		if (builderView != null && !builderView.Destroying)
		{
			RefreshObjectsScroll();
		}

		base.Destroy(stopAllJobs);
		EditObjectData.ClearIconsPool();
	}

	/// <summary>
	/// Map taps arrive through the raycast callback; hover highlighting is added only when that
	/// feature is on.
	/// </summary>
	protected override void Initialize()
	{
		MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback += OnRaycastHit;

		// add hit down/up/move handler for tracking objects under mouse hover
		if (Feature.MapObjectHighlightUnderMouse())
		{
			MonoSingleton<GameCamera>.get.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
		}

		// add hit down/up/move handler for tracking objects under mouse hover
		if (Feature.MapObjectHighlightUnderMouse())
		{
			MonoSingleton<GameCamera>.get.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
		}
	}

	/// <summary>
	/// Detaching is skipped when the camera singleton no longer exists.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;

			// remove hit down/up/move handler for tracking objects under mouse hover
			MonoSingleton<GameCamera>.get.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
		}

		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;

			// remove hit down/up/move handler for tracking objects under mouse hover
			MonoSingleton<GameCamera>.get.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
		}
	}


	/// <summary>
	/// The hit's x and z are turned into a grid cell, and the object there is looked up. In erase
	/// mode the object is deleted with full updates; otherwise its selection is toggled.
	/// </summary>
	void OnRaycastHit(Vector3 hit)
	{
		if (!_initialized)
		{
			return;
		}

		if (!CameraCallbacksCheck())
		{
			return;
		}

		Int2 pos = Int2.CreateFromFloat(hit.x, hit.z);
		MapObject item = FindObjectForPosition(pos);

		if (item == null || !item.PositionCanBeEdited())
		{
			return;
		}

		HideMarkerAndHint();

		if (_eraseModeSwitchOn)
		{
			MarkDeleted(item, true, true, true);

			// sync scroll minus one button (for help user)
			RefreshObjectsScroll(true);

			// refresh hint if need
			RefreshSelectObjectHint(true);
		}
		else
		{
			// create object SelectTool if not null otherwise show form again
			AddSelectedTool(item);
		}
	}

	/// <summary>
	/// Tapping the object already selected, or passing null while a select tool is open, closes the
	/// tool. Any other object replaces the open tool with a new one.
	/// </summary>
	void AddSelectedTool(MapObject selectedObject)
	{
		if (selectedObject == null && ChildTool != null && ChildTool is SelectObjectTool ||
			CheckSelectedObjectChildTool(selectedObject))
		{
			// remove select object controller
			RemoveChildTool(false);

			// refresh data states of scroll buttons
			RefreshDeletedAndScroll(selectedObject);
		}
		else if (selectedObject != null)
		{
			// remove old select object controller if exist
			RemoveChildTool(false);

			// create select object controller
			SelectObjectTool selectTool = new SelectObjectTool(View, selectedObject, true, new Int2(), SelectMode.EditBase);
			selectTool.SetupTool();

			// add new select object controller
			AddChildTool(selectTool);

			if (_objects.Count > 0)
			{
				// set y front position for opened SelectObjectTool
				SetYUpForFormSelectedObject();
			}
		}
	}

	bool CheckSelectedObjectChildTool(MapObject selectedObject)
	{
		return ChildTool != null && ChildTool is SelectObjectTool && (ChildTool as SelectObjectTool).SelectedObject == selectedObject;
	}

	/// <summary>
	/// Re-assigns Position (only for objects on the map) and Deleted to their current values so
	/// that their setters run again, then refreshes the scroll without moving it.
	/// </summary>
	public void RefreshDeletedAndScroll(MapObject obj = null)
	{
		if (obj != null)
		{
			if (!obj.Deleted)
			{
				obj.Position = obj.Position;
			}

			obj.Deleted = obj.Deleted;
		}

		RefreshObjectsScroll(true);
	}

	/// <summary>
	/// The loading job starts as a callback once the top canvas screenshot is taken.
	/// </summary>
	void InitializeValues()
	{
		_objects.Clear();

		_atLeastOneActionWasMade = false;
		_eraseModeSwitchOn = false;

		CalculateTotalMapObjectsCount();

		List<Action> calls = new List<Action>();
		calls.Add(BeginLoadingState);

		UIFormManager.Instance.MakeTopCanvasScreenshot(calls);
	}

	/// <summary>
	/// _initialized is set last, so handlers accept input only after the form and hint are shown.
	/// </summary>
	void ShowEditor()
	{
		UIFormManager.Instance.ReleaseTopCanvasScreenshoter();

		ShowFormBaseEditor();
		ShowMarkerAndHint();

		_initialized = true;
	}

	void ShowFormBaseEditor()
	{
		UIFormProxy formProxy = GetFormProxy<UIFormBaseEditor>();

		if (formProxy == null)
		{
			return;
		}

		SetupUIFormAndSetModal<UIFormBaseEditor>(SetupFormBaseEditor);

		formProxy.ShowOrHide();
	}
}
