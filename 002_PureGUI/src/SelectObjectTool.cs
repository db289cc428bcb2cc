/*
 * Manages the selection of one map object. It shows a grid selection plane and optional radius
 * rings under the object, fills the selected-object form with that object's action buttons, and
 * lets the player drag the object to a new grid position. SetupTool starts an init coroutine that
 * marks the object selected, creates the visuals, subscribes to camera input and object events,
 * builds the action list and then sets the moving state. The IsMoving setter switches the form
 * between placement buttons (accept/refuse) and the object's normal buttons, and lifts or lowers
 * the object. Clicks arrive in ActionClickedHandler, which opens dialogs or runs actions. Cost
 * texts are refreshed through a map from action name to an update method, driven by timer,
 * resource, online and state events; Destroy runs ClearTool to undo the visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectObjectTool : ToolBase
{
	/// <summary>
	/// Pooled grid selection drawn under the object. It is null when the object cannot have a
	/// selection, and after DestroySelection has freed it.
	/// </summary>
	private SelectionData _objectSelectionPlane;
	/// <summary>
	/// Pooled radius ring instance requested by RunRadiusSelect. RunRadiusDeselect hands it to the
	/// reverse animation, which returns it to the pool, and then clears this field together with
	/// its code.
	/// </summary>
	private GameObject _radiusPrefab;
	private string _radiusPrefabCode;
	/// <summary>
	/// Set when the last touch-down landed inside the object's footprint. Only then does a drag
	/// move the object instead of the camera.
	/// </summary>
	private bool _firstHitInsideObject;
	/// <summary>
	/// Cleared on every touch-down and set by OnDragHandler. OnRaycastHit reads it to choose
	/// between snapping a plain tap and applying the grab offset from a drag.
	/// </summary>
	private bool _dragHappened;
	/// <summary>
	/// Offset from the touched grid cell to the object's destination. Keeping it stops the object
	/// from jumping so its centre sits under the finger when a drag starts.
	/// </summary>
	private Vector3 _distanceToCenterOfObject = Vector3.zero;
	/// <summary>
	/// Object state seen at the previous StateChangedHandler call, used to detect entering or
	/// leaving BuildingProcessState.
	/// </summary>
	private GameObjectState _previousState;
	private bool _isMoving = false;
	private bool _initialized = false;
	/// <summary>
	/// Full list of actions for the current mode; UpdateButtons filters it into
	/// _availableToUserActions, and only that subset becomes buttons and gets cost updates.
	/// </summary>
	private List<string> _availableActions = new List<string>();
    private List<string> _availableToUserActions = new List<string>();
	private SelectMode _mode;
	/// <summary>
	/// When true, the next raycast hit while moving is ignored, so the tap that started placement
	/// does not also move the object. EditBase starts with it false.
	/// </summary>
	private bool _firstRaycastInMovingState = true;
	/// <summary>
	/// Constructor arguments kept until SetupTool passes them to the init coroutine.
	/// </summary>
	private bool _isMovingParam;
	/// <summary>
	/// Maps an action name to the method that refreshes that button's texts and costs; filled by
	/// InitUpdateButtonsMap in the constructor.
	/// </summary>
	private Dictionary<string, Action<string,bool>> _updateButtonActionsMap = null;
	private Int2 _hitPosParam = new Int2();
	
	/// <summary>
	/// Running InitRoutine job; it is killed before a restart and again in ClearTool, so at most
	/// one init runs per tool.
	/// </summary>
	private Job _initJob = null;
	private Job _animateRadiusJob = null;
	
	/// <summary>
	/// Static count of active forward ring animations shared by every instance. A new forward
	/// animation waits while another one is counted. The count drops when a reverse animation
	/// finishes or an immediate deselect runs.
	/// </summary>
	private static int _radiusJobsCounter = 0;
	/// <summary>
	/// Static flag that any running ring animation checks every frame and stops on; a starting
	/// forward animation raises it for one frame, and KillLastDeselectJob raises it too.
	/// </summary>
	public static bool StopOtherJobs = false;
	public static Job LastDeselectJob = null;
	
	/// <summary>
	/// Static, so once the player confirms the upgrade-now dialog, later upgrade-now clicks in any
	/// instance skip the dialog for as long as the process runs.
	/// </summary>
	private static bool _upgradeNowAndDoNotAsk = false;
	
	/// <summary>
	/// Costs and resources below are cached by the button update methods and read later by the
	/// matching confirmation dialogs, so a dialog shows the figures from the most recent button
	/// refresh.
	/// </summary>
	private int _reloadCost = 0;
	private int _rechargeAllCost = 0;
	
	private int _rechargeCost = 0;
	private int _energyRecharge = 0;
	private int _requestCost = 0;
	private int _boostTime = 0;
	private int _boostSpeed = 0;
	
	private int _statueBoostTime = 0;
	private CrystalCost _statueBoostResource = null;
	
	private int _rearmCost = 0;
	private int _rearmAllCost = 0;
	
	private ResourceType _reloadRes = ResourceType.uranium;
	private ResourceType _rechargeRes = ResourceType.minerals;
	private ResourceType _boostResource = ResourceType.minerals;
	private ResourceType _rearmRes = ResourceType.minerals;
	private ResourceType _rearmAllResource = ResourceType.minerals;
	
	/// <summary>
	/// Upgrade costs for the two upgrade paths, written through ref parameters of
	/// UpgradeGeneralButtonUpdate; the first pair also feeds the upgrade-now dialog.
	/// </summary>
	private ResourceType _upgradeRes = ResourceType.none;
	private int _upgradeCost = 0;
	private ResourceType _upgrade2Res = ResourceType.none;
	private int _upgrade2Cost = 0;
	
	/// <summary>
	/// Form button found for the highlighted action; it is looked up once and reused on later
	/// highlight checks.
	/// </summary>
	private UISelectedObjectWidget _buttonToHighlight = null;
	/// <summary>
	/// Name plus level string shown in the form header, built by UpdateButtons and pushed in
	/// SetupFormSelectedObject.
	/// </summary>
	private string _selectedObjectInfo = string.Empty;

	public SelectObjectTool(MapView view, MapObject selectedObject, bool isMoving = false, Int2 hitPos = new Int2(), SelectMode mode = SelectMode.Normal) : base(view) 
	{
		_isMovingParam = isMoving;
		_hitPosParam = hitPos;
		_mode = mode;
		// In EditBase the object is moving from the start, so the first tap must already move it
		// and is not ignored.
		if(_mode == SelectMode.EditBase)
		{
			_firstRaycastInMovingState = false;
		}

		// Records the object's starting state as well, which StateChangedHandler needs to detect
		// build-state transitions.
		ResetSelectedObject(selectedObject);
		// The action map must exist before any UpdateAction call, and those start as soon as
		// InitRoutine runs.
		InitUpdateButtonsMap();
	}
	
	public SelectionData ObjectSelectionPlane
	{
		get
		{
			return _objectSelectionPlane;
		}
	}
	
	public MapObject SelectedObject
	{
		get;
		private set;
	}

	private bool IsMoving
	{
		get
		{
			return _isMoving;
		}
		set 
		{
			// The early return keeps repeated assignments from replaying lift sounds, layer
			// switches and form rebuilds.
			if(_isMoving == value)
			{
				return;
			}

			_isMoving = value;
			SelectedObject.SetIsMoving(_isMoving);
			// Camera callbacks follow the moving state; OnChildRemoved restores the same value
			// when a child tool closes.
			CameraCallbacksHere = _isMoving;

            // Both checks are made once, up front, because the moving and the resting branches
            // both need them.
            bool isPartOfDroneBaysBuffSeries = SelectedObject.IsDroneBay();
            bool isWorkingCrius = SelectedObject.IsCrius();
			
			if(_isMoving)
			{
				if(_mode != SelectMode.EditBase) 
				{
					// Edit mode does not toggle the chess view; outside it, the chess view is
					// shown only while the object is being placed.
					SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().ShowChess(true);
				}
				
				UIFormProxy formProxy = GetFormProxy<UIFormSelectedObject>();
				if(formProxy != null)
				{
					var formInstance = formProxy.GetFormInstance<UIFormSelectedObject>();
					if(formInstance != null) 
					{
						// _isMoving is already true at this point, so CheckHighlight only hides
						// the cursor marker and does not highlight a button during placement.
						CheckHighlight(formInstance, true);
					}
				}
				
				if(_mode != SelectMode.EditBase) 
				{
					// During placement the form shows only accept and refuse, plus rotate when the
					// object's own action list offers it; the regular buttons come back in the
					// other branch.
					SetupUIForm<UIFormSelectedObject>(delegate(UIFormProxy p, UIEventArgs a) 
					{
						var form = p.GetFormInstance<UIFormSelectedObject>();
						if(form != null) 
						{
							var actions = SelectedObject.GetAvailableActions();
							if(actions.Contains("rotate")) {
								selectedObjectButtonsData = PrepareButtonsData(SelectedObject.ClassId.ToString(), GlobalConstants.AcceptRefuseRotateActions);
							} else {
								selectedObjectButtonsData = PrepareButtonsData(SelectedObject.ClassId.ToString(), GlobalConstants.AcceptRefuseActions);
							}
							form.Refresh(selectedObjectButtonsData);
						}
					});
				}
				
				// The current destination is snapped to a grid cell and turned back into a centred
				// position for the object's size, so the plane and rings start exactly where the
				// object will be placed.
				Int2 intPos = this.SelectedObject.DestinationXZ.ToInt2_XZ();
				Vector3 destination = MapObject.GetFixedPosition(intPos, this.SelectedObject.Width, this.SelectedObject.Height);
				UpdateObjectSelectionPlane(destination, intPos);
				UpdateRadiusSelection(destination);
				
				SelectedObject.LiftUpWithSound();
				SelectedObject.SetLayer("NoZOrder");

                if (isPartOfDroneBaysBuffSeries)
                {
                    View.RefreshDroneBaysBuffs(true, SelectedObject);
                }

                if (isWorkingCrius)
                {
                    SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Hide(false);
                }

                // While lifted, the object is taken out of both plate renderers; the resting
                // branch registers it again only if it is still under a drone bay buff or an aura.
                SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UnegisterMapObject(SelectedObject);
                SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.UnegisterMapObject(SelectedObject);
			}
			else
			{
				if(_mode != SelectMode.EditBase) 
				{
					SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().HideChess(true);
				}

                if (isPartOfDroneBaysBuffSeries)
                {
                    // A drone bay puts its wave centre at its new position and reapplies buffs to
                    // objects near it, using the map borders and offset.
                    SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UpdateWaveCenterPos(SelectedObject);
                    SelectedObject.RefreshBuff(View.MapObjectsByPosition, MapView.GetLowBorder(), 
                                               MapView.GetHighBorder(), MapView.MapOffset);
                }
                else
                {
                    // Any object that is not a drone bay hides the repair plate once it is
                    // lowered.
                    SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Hide();
                }

                if (isWorkingCrius)
                {
                    // The Crius aura is recomputed from the new position before its plate is shown
                    // and recentred.
                    View.RefreshCriusAura(SelectedObject);
                    SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Show(true);
                    SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.UpdateWaveCenterPos(SelectedObject);
                }
                else
                {
                    SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Hide();
                }

                if (SelectedObject.UnderDroneBayBuff)
                {
                    SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.RegisterMapObject(SelectedObject);
                }

                if (SelectedObject.IsAuraDmgApplied)
                {
                    SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.RegisterMapObject(SelectedObject);
                }

				if(_mode != SelectMode.EditBase) 
				{
					// The normal buttons are rebuilt from the filtered user actions, and all costs
					// are recomputed, since resources or position may have changed.
					SetupUIForm<UIFormSelectedObject>(delegate(UIFormProxy p, UIEventArgs a) 
					{
						var form = p.GetFormInstance<UIFormSelectedObject>();
						if(form != null) 
						{
							selectedObjectButtonsData = PrepareButtonsData(SelectedObject.ClassId.ToString(), _availableToUserActions);
							form.Refresh(selectedObjectButtonsData);
							UpdateButtonsInfos(true);
						}
					});
				}
				
				SelectedObject.LiftDownWithSound();
				SelectedObject.SetDefaultLayer();
			}
			// Runs in both branches, with the new moving flag.
			SelectedObject.UpdateBackLayer(_isMoving);
			
			if(_mode != SelectMode.EditBase) 
			{
				// Moving a wall can join it to a row or split it from one, so "select_row" is
				// checked again and the buttons are rebuilt if it changed.
				CheckWallActionsAvailability(true);
				UpdateHeroState();
			}
			
			CheckBoost();
		}
	}
	
	/// <summary>
	/// Keeps "select_row" in _availableActions in step with the wall's row; this only applies to
	/// walls after the tutorial. For example, a row of one wall (or none) removes the action, and a
	/// row of three adds it once.
	/// </summary>
	private void CheckWallActionsAvailability(bool updateButtons)
	{
		if (SelectedObject.GetObjectType() == MapObjectType.Wall && ClassSingleton<LibModel>.instance.TutorialCompleted())
        {
			List<MapObject> row = View.GetRowOfWalls(SelectedObject);
			bool containRow = _availableActions.Contains("select_row");
			if (row == null || row.Count == 1) {
				if (containRow) {
					_availableActions.Remove("select_row");
					// Callers that rebuild the buttons themselves, such as UpdateAvailableActions,
					// pass false to skip a second rebuild.
					if(updateButtons) 
					{
						UpdateButtons();
					}
				}
			}
			else if (row != null && row.Count > 1 && containRow == false) {
				_availableActions.Add("select_row");
				if(updateButtons) 
				{
					UpdateButtons();
				}
			}
		}
	}
	
	private void CheckUpgradeNowAvailability() 
	{
	}

	/// <summary>
	/// Does nothing when there is no accept button, which is the case outside placement; otherwise
	/// it sets the button to disabled or enabled and pushes the change to the form.
	/// </summary>
	private void UpdateAcceptButton(bool enable)
	{
		SelectedObjectData acceptButtonData = GetSelectedObjectButtonData("accept");
		if(acceptButtonData != null) {
			acceptButtonData.disabled = !enable;
			RefreshSelectObjectButton("accept", acceptButtonData);
		}
	}

	/// <summary>
	/// Only a fixed small lift is added here. Terrain height is not included, unlike in
	/// UpdateObjectSelectionPlane.
	/// </summary>
	private void UpdateRadiusSelection( Vector3 position ) 
	{
		if(_radiusPrefab) 
		{
			const float additionalYUp = .012f;
			_radiusPrefab.transform.position = position + new Vector3(0, additionalYUp, 0);
		}
	}
	
	/// <summary>
	/// Moves the selection plane to the candidate position at terrain height plus 0.01. It then
	/// colours the plane by whether the object may be placed there and enables or disables accept
	/// to match. Nothing happens without a plane.
	/// </summary>
	private void UpdateObjectSelectionPlane(Vector3 position, Int2 pos) 
	{
		if(_objectSelectionPlane != null) 
		{
			const float additionalYUp = .01f;
			var height = MapView.GetPositionHeight(pos) + additionalYUp;
			_objectSelectionPlane.MoveImmediate(position + new Vector3(0, height, 0));
			// True means the object cannot be placed at this cell; the colour helper and the
			// accept button both use the same value.
			var notEnough = ObjectCanNotBePlacedOnPosition(this.SelectedObject, pos);
			MapObjectSelectionHelper.Instance.SetupColorForSelectionGridPrefab(_objectSelectionPlane, notEnough);
			UpdateAcceptButton(!notEnough);

        }
	}
	
	/// <summary>
	/// Clears Selected on the previous object, if any, before the switch. Selected is set to true
	/// on the new object by InitRoutine, not here.
	/// </summary>
	public void ResetSelectedObject(MapObject selectedObject) 
	{
		if(SelectedObject != null) 
		{
			SelectedObject.Selected = false;
		}
		SelectedObject = selectedObject;
		_previousState = SelectedObject.ObjState;
	}

	/// <summary>
	/// Actions with no entry here, such as move, info or accept, have no cost display; UpdateAction
	/// skips them.
	/// </summary>
	private void InitUpdateButtonsMap()
	{
		_updateButtonActionsMap = new Dictionary<string, System.Action<string, bool>>
		{
			{ "upgrade", UpgradeButtonUpdate }, 
			{ "upgrade2", Upgrade2ButtonUpdate }, 
			{ "gather", GatherButtonUpdate }, 
			{ "repair", RepairButtonUpdate }, 
			{ "rearm", RearmButtonUpdate }, 
			{ "rearm_all", RearmAllButtonUpdate }, 
			{ "sell", SellButtonUpdate},
			{ "boost", BoostButtonUpdate},
			{ "statue_boost", StatueBoostButtonUpdate},
			{ "request", RequestNowButtonUpdate},
			{ "reload", ReloadButtonUpdate},
			{ "switch", SwitchButtonUpdate},
			{ "collect", CollectButtonUpdate},
			{ "create", CreateButtonUpdate},
			{ "finish_now", FinishNowButtonUpdate},
			{ "recharge_all", RechargeAllButtonUpdate},
			{ "recharge", RechargeButtonUpdate},			
		};
	}
	
	public override void SetupTool() 
	{
		base.SetupTool();
		// Starts the init coroutine with the arguments kept by the constructor; most setup is
		// deferred to it.
		CreateInitJob(_isMovingParam, _hitPosParam);
	}

	public void CreateInitJob(bool isMoving = false, Int2 hitPos = new Int2()) 
	{
		// Any earlier init job is killed first, so calling this again restarts initialisation
		// instead of running two at once.
		JobHelper.kill_job(_initJob);
		_initJob = new Job(InitRoutine(isMoving, hitPos));
	}

	private IEnumerator InitRoutine(bool isMoving, Int2 hitPos) 
	{
		// A highlight meant for another class is cleared; a highlight for this object's class is
		// kept so CheckHighlight can show it.
		if(SelectedObject.ClassId != View.HighlightClassId)
		{
			View.ResetHighlightClassAndAction();
		}
		
		// The first yield moves the selection visuals one frame after construction; the second one
		// moves the subscriptions and form setup one more frame later.
		yield return null;
		
		// Ensure object is selected
		SelectedObject.Selected = true;
		
		// CreateSelection frees any old plane first. The plane then starts in its normal colour,
		// because the object stands on its own valid cell.
		CreateSelection();
		
		MapObjectSelectionHelper.Instance.SetupColorForSelectionGridPrefab(this._objectSelectionPlane, false);
		
		if(this.SelectedObject.ShowRadius()) 
		{
			RunRadiusSelect();
		}

        if (SelectedObject.IsDroneBay())
        {
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Show();
            SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UpdateWaveCenterPos(SelectedObject);
        }

        this.ShowCriusAuraEffect();
		
		yield return null;
		
		// Subscribe to events
		if(_mode != SelectMode.InfoOnly) {
			var raycastControl = MonoSingleton<GameCamera>.instance.raycastControl;
			raycastControl.OnRaycastHitCallback += OnRaycastHit;
			raycastControl.OnDragCallback += OnDragHandler;
			raycastControl.OnStationaryCallback += OnStationaryHandler;
			raycastControl.OnTouchDownCallback += OnTouchDownHandler;
		}
		
		// Object events are wired only in Normal mode. UnsubscribeToEvents removes them in every
		// mode, which is harmless because removing a handler that was never added does nothing in
		// C#.
		if(this._mode == SelectMode.Normal) 
		{
			this.SelectedObject.BuildsiteStateChanged += this.UpdateAvailableActions;
			if(this.SelectedObject is SquadBuilderMapObject) {
				(this.SelectedObject as SquadBuilderMapObject).RequestExpiredCallback += RequestExpiredHandler;
			}
			this.SelectedObject.StateChanged += StateChangedHandler;
			// Add ObjectChanged Updates
			if(this.SelectedObject is MilitaryBaseBuilderMapObject || this.SelectedObject is FactoryBuilderMapObject) 
			{
				this.SelectedObject.GOChanged += this.UpdateSelectionForFactoryOrSpaceport;
			}
			this.SelectedObject.AtChanged += AtChangedHandler;
		}
		
		// Set before the form exists. From here on the timer, resource and online handlers stop
		// returning early.
		_initialized = true;
		UIFormProxy formProxy = GetFormProxy<UIFormSelectedObject>();
		// If the selected-object form cannot be found, the tool destroys itself and initialisation
		// ends.
		if(formProxy == null) 
		{
			Destroy();
			yield break;
		}
		
		formProxy.SetupForm();
		
		// The action list must be built before the moving state is chosen, because whether the
		// object may move depends on "move" being in it.
		UpdateAvailableActions();
		formProxy.ShowOrHide(true);
		
		// EditBase always opens in placement; other modes honour the requested moving flag only if
		// the object allows "move".
		if(this._mode == SelectMode.EditBase) 
		{
			IsMoving = true;
		} 
		else if(this._availableActions.Contains("move"))
		{
			IsMoving = isMoving;
		} 
		else 
		{
			IsMoving = false;
		}
		
		// When the tool was opened by grabbing the object, the offset from the grab point to the
		// object's fixed position is stored, so later drags keep the same grip. For example, a
		// position of (10,0,12) and a hit at (9,0,11) store (1,0,1).
		if(IsMoving && hitPos.Inited) 
		{
			_distanceToCenterOfObject = this.SelectedObject.GetFixedPosition() - hitPos.ToVector3_XZ();
			_firstHitInsideObject = true;
		}
		
		// Fills the time-based buttons (collect, finish now, boost) right away instead of waiting
		// for the first timer tick.
		BuilderTimerHandler();
	}
	
	private void ShowCriusAuraEffect()
	{
		// The damage plate is hidden and shown again, then recentred on this object; other objects
		// are left alone.
		if (SelectedObject.IsCrius())
        {
            SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Hide(false);
            SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Show(true);
            SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.UpdateWaveCenterPos(SelectedObject);
        }
	}

	/// <summary>
	/// Form setup callback: it subscribes the click handler, then pushes the current button list
	/// and the header text built by UpdateButtons.
	/// </summary>
	private void SetupFormSelectedObject(UIFormProxy proxy, UIEventArgs args) 
	{
		var form = proxy.GetFormInstance<UIFormSelectedObject>();
		if(form != null) 
		{
			Subscribe(form.ButtonClickEvent, ActionClickedHandler);
			form.Refresh(selectedObjectButtonsData);
			form.SetSelectedObjectInfo(_selectedObjectInfo);
		}
	}

	/// <summary>
	/// Replaces the selection plane: the old one is always freed first, and a new one is created
	/// only if the object supports a selection. The plane is placed at the object's fixed position,
	/// raised by the terrain height plus 0.01.
	/// </summary>
	private void CreateSelection() 
	{
		DestroySelection();
		if(SelectedObject.CanHaveSelection() == false)
			return;
		
		const float additionalYUp = .01f;
		var destination = SelectedObject.GetFixedPosition() + new Vector3(0, MapView.GetPositionHeight(SelectedObject.Position) + additionalYUp, 0);
		_objectSelectionPlane = MapObjectSelectionHelper.Instance.CreateSelection(
			destination, 
			SelectedObject.SelectionWidthHeight, 
			SelectedObject.Width, 
			SelectedObject.Height, 
			SelectedObject.Code, 
			SelectedObject.ClassId
		);
	}

	/// <summary>
	/// Only the selected-object form is recognised, matched by type name; any other name is
	/// ignored.
	/// </summary>
	public override void AddForm(string type) 
	{
		var type1 = typeof(UIFormSelectedObject);
		if(type == type1.Name) 
		{
			var formProxy = UIFormManager.Instance.GetFormProxy(type1);
			AddFormProxy(formProxy); 
		}
	}

	public override void AddAllForms() 
	{
		AddForm(typeof(UIFormSelectedObject).Name);
	}

	public override void RemoveAllForms() 
	{
		CloseFormProxy<UIFormSelectedObject>();
	}
	
	public void SetupFormYPosition(float y)
	{
		SetupUIForm<UIFormSelectedObject>(delegate(UIFormProxy p, UIEventArgs a) 
		{
			UIFormSelectedObject form = p.GetFormInstance<UIFormSelectedObject>();
			if(form != null) 
			{
				form.SetupFormYPosition(y);
			}
		});
	}

	/// <summary>
	/// The disabled flag lasts only until the next RequestNowButtonUpdate, which recomputes it.
	/// </summary>
	public void DisableRequestButton() 
	{
		SelectedObjectData requestButton = GetSelectedObjectButtonData("request");
		if(requestButton != null) {
			requestButton.disabled = true;
			RefreshSelectObjectButton("request", requestButton);
		}
	}
	
	/// <summary>
	/// Both recharge buttons are disabled independently; each one missing from the form is skipped.
	/// </summary>
	public void DisableRechargeButtons()
	{
		SelectedObjectData requestButton = GetSelectedObjectButtonData("recharge");
		if(requestButton != null) {
			requestButton.disabled = true;
			RefreshSelectObjectButton("recharge", requestButton);
		}
		
		requestButton = GetSelectedObjectButtonData("recharge_all");
		if (requestButton != null) 
		{
			requestButton.disabled = true;
			RefreshSelectObjectButton("recharge_all", requestButton);
		}
	}

	protected override void Initialize() 
	{
		// View events are subscribed only in the Builder app state, and only when the view really
		// is a BuilderMapView.
		if(MonoSingleton<App>.instance.AppState == AppState.Builder) 
		{
			BuilderMapView view = this.View as BuilderMapView;
			if(view != null) 
			{
				view.BuilderTimer += BuilderTimerHandler;
				view.ResourcesChanged += ResourcesChangedHandlerInternal;
				view.OnlineUpdatedForUid += OnlineUpdatedHandler;
			}
		}
	}
	
	protected override void UnsubscribeToEvents() 
	{
		// The camera singleton may already be gone during teardown, so input callbacks are removed
		// only if it still exists.
		if(MonoSingleton<GameCamera>.isInstantinated) 
		{
			var raycastControl = MonoSingleton<GameCamera>.instance.raycastControl;
			raycastControl.OnRaycastHitCallback -= OnRaycastHit;
			
			var raycastControl1 = MonoSingleton<GameCamera>.instance.raycastControl;
			raycastControl1.OnDragCallback -= OnDragHandler;
			
			var raycastControl2 = MonoSingleton<GameCamera>.instance.raycastControl;
			raycastControl2.OnStationaryCallback -= OnStationaryHandler;
			
			var raycastControl3 = MonoSingleton<GameCamera>.instance.raycastControl;
			raycastControl3.OnTouchDownCallback -= OnTouchDownHandler;
		}

		// Removed without checking the mode; removing a handler that was never added has no
		// effect.
		SelectedObject.StateChanged -= StateChangedHandler;
		SelectedObject.GOChanged -= UpdateSelectionForFactoryOrSpaceport;
		SelectedObject.AtChanged -= AtChangedHandler;
		SelectedObject.BuildsiteStateChanged -= UpdateAvailableActions;
		if(SelectedObject is SquadBuilderMapObject) 
		{
			(SelectedObject as SquadBuilderMapObject).RequestExpiredCallback -= RequestExpiredHandler;
		}

		BuilderMapView view = this.View as BuilderMapView;
		if(view != null) 
		{
			view.BuilderTimer -= BuilderTimerHandler;
			view.ResourcesChanged -= ResourcesChangedHandlerInternal;
			view.OnlineUpdatedForUid -= OnlineUpdatedHandler;
		}
	}

	private void ResourcesChangedHandlerInternal() 
	{
		// Ignores changes before InitRoutine has finished, because the button list and its data do
		// not exist yet.
		if(!_initialized) return;
		UpdateButtonsInfos(true);
	}

	private void RequestExpiredHandler() 
	{
		// An open buy-for-spice prompt is closed before the request button is refreshed, so it
		// cannot act on a request that has expired.
		RemoveBuyForSpiceTool();
		UpdateRequestReinforcementTimeCounter();
	}

	private void RemoveBuyForSpiceTool() 
	{
		if(ChildTool is BuyForSpiceTool) {
			RemoveChildTool();
		}
	}

	private void OnlineUpdatedHandler(string uid) 
	{
		if(!_initialized) return;
		// Reacts only to online updates for the local user.
		if(MonoSingleton<UserInfo>.instance.uniqueIdentifier != uid) return;
		UpdateRequestReinforcementTimeCounter();
	}
	
	/// <summary>
	/// Animates the radius rings from their curves. Forward grows each enabled ring from curve time
	/// 0 to the curve's end. Reverse plays the same curves backwards, then deactivates the rings
	/// and returns the prefab to the pool. A ring whose diameter is zero is skipped. Every running
	/// animation stops as soon as StopOtherJobs is set.
	/// </summary>
	public static IEnumerator AnimateRadiusSelect(ObjectSelectionViewController properties, 
		string radiusPrefabCode, GameObject radiusPrefab, float minDiameter, float maxDiameter, bool in_forward)
	{
		if(!in_forward)
		{
			// Reverse callers pass zero diameters, so the real values are read back from the
			// controller, where SetupRadiusSelect stored them.
			minDiameter = properties.MinDiameter;
			maxDiameter = properties.MaxDiameter;
		}
		
		bool minRadiusEnable = minDiameter > float.Epsilon;
		bool maxRadiusEnable = maxDiameter > float.Epsilon;
		
		// A curve's length is the time of its last key; a disabled ring gets length 0.
		var minCurveLength = minRadiusEnable ? properties.MinRadiusCurve[properties.MinRadiusCurve.length - 1].time : 0.0f;
		var maxCurveLength = maxRadiusEnable ? properties.MaxRadiusCurve[properties.MaxRadiusCurve.length - 1].time : 0.0f;
		// The outer ring uses the repair colour set when the controller is marked as repair, for
		// example for drone bays.
		var maxRadiusType = properties.IsRepair ? ObjectSelectionViewController.RING_TYPE_ENUM.REPAIR : ObjectSelectionViewController.RING_TYPE_ENUM.OUTER;
		
		if(in_forward)
		{
			// If another forward animation is already counted, this one first waits, in real time,
			// for the longer of the two curve lengths. For example, curves of 0.3 s and 0.5 s give
			// a 0.5 s wait.
			_radiusJobsCounter++;
			if(_radiusJobsCounter > 1)
			{
				float interval = Mathf.Max(minCurveLength, maxCurveLength);
				float startedAt = Time.realtimeSinceStartup;
				while(Time.realtimeSinceStartup < interval + startedAt)
				{
					yield return null;
				}
			}
			
			// The flag is raised for exactly one frame so every other running ring loop breaks
			// out. This job's own loop has not started yet, so it is not affected when the flag is
			// cleared.
			StopOtherJobs = true;
			yield return null;
			StopOtherJobs = false;
			
			properties.SetActive(minRadiusEnable, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
			properties.SetActive(maxRadiusEnable, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
		}

		bool maxRadiusScalingCompleted = false;
		bool minRadiusScalingCompleted = false;
		
		var minRadiusScalingTime = 0.0f;
		var maxRadiusScalingTime = 0.0f;
		
		// Runs until each enabled ring has reached the end of its curve; a disabled ring never
		// holds the loop open.
		while((minRadiusScalingCompleted == false && minRadiusEnable) || (maxRadiusScalingCompleted == false && maxRadiusEnable))
		{
			if(StopOtherJobs)
			{
				break;
			}
			
			if(minRadiusEnable != false)
			{
				// The clamp below sets the time exactly to the curve length, so the epsilon
				// comparison becomes true on the frame after the last step.
				minRadiusScalingCompleted = Mathf.Abs(minRadiusScalingTime - minCurveLength) <= float.Epsilon;

				if(minRadiusScalingCompleted == false)
				{
					minRadiusScalingTime = Mathf.Clamp(minRadiusScalingTime + Time.smoothDeltaTime, 0.0f, minCurveLength);

					// Reverse evaluates the curve from its end. For example, with a length of 0.5
					// and 0.2 elapsed, the curve is read at 0.3.
					var currentRadiusAnimationTime = !in_forward ? minCurveLength - minRadiusScalingTime : minRadiusScalingTime;
					float scale = minDiameter * properties.MinRadiusCurve.Evaluate(currentRadiusAnimationTime);
					properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
					// The colour blend factor is time divided by length, so it runs from 0 to 1
					// forward and from 1 to 0 in reverse.
					properties.SetLerpColor(currentRadiusAnimationTime / minCurveLength, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
				}
			}

			if(maxRadiusEnable != false)
			{
				maxRadiusScalingCompleted = Mathf.Abs(maxRadiusScalingTime - maxCurveLength) <= float.Epsilon;
				
				if(maxRadiusScalingCompleted == false)
				{
					maxRadiusScalingTime = Mathf.Clamp(maxRadiusScalingTime + Time.smoothDeltaTime, 0.0f, maxCurveLength);
					var currentRadiusAnimationTime = !in_forward ? maxCurveLength - maxRadiusScalingTime : maxRadiusScalingTime;

					float scale = maxDiameter * properties.MaxRadiusCurve.Evaluate(currentRadiusAnimationTime);
					properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
					properties.SetLerpColor(currentRadiusAnimationTime / maxCurveLength, maxRadiusType);
				}
			}

			yield return null;
		}

		// Cleanup happens only for reverse animations. It still runs when the loop was broken by
		// StopOtherJobs, so the prefab goes back to the pool either way.
		if(!in_forward)
		{
			properties.SetActiveForAllElements(false);
			if(radiusPrefab != null)
			{
				ObjectsPool.instance.disable_obj(radiusPrefab, radiusPrefabCode, "1", ObjectPrefabType.Bubble);
			}
			_radiusJobsCounter--;
		}
	}
	
	public static void KillLastDeselectJob()
	{
		// Stops whatever ring animation is running on its next frame. The flag stays raised until
		// the next forward animation lowers it.
		StopOtherJobs = true;
		LastDeselectJob = null;
	}

	/// <summary>
	/// Returns the job that will shrink and release the rings, or null when the release happened at
	/// once. A missing prefab only stops the running job. A prefab without a controller, or
	/// doNotAnimate, is returned to the pool immediately. While the forward job is still running,
	/// the reverse animation is queued on it as a child job instead of starting a second job.
	/// </summary>
	public static Job SetupRadiusScaleDeselect(Job radiusScaleJob, string raduisPrefabCode, GameObject radiusPrefab, bool doNotAnimate, bool in_isRepair = false)
	{
		if(radiusPrefab == null) 
		{
			if(radiusScaleJob != null && radiusScaleJob.running) 
			{
				radiusScaleJob.kill();
			}
			return null;
		}
		ObjectSelectionViewController properties = radiusPrefab.GetComponent<ObjectSelectionViewController>();
		if(properties == null) 
		{
			ObjectsPool.instance.disable_obj(radiusPrefab, raduisPrefabCode, "1", ObjectPrefabType.Bubble);
			if(radiusScaleJob != null && radiusScaleJob.running) 
			{
				radiusScaleJob.kill();
			}
			return null;
		}
		if(doNotAnimate) 
		{
			if(radiusScaleJob != null) 
			{
				radiusScaleJob.kill();
			}
			ObjectsPool.instance.disable_obj(radiusPrefab, raduisPrefabCode, "1", ObjectPrefabType.Bubble);
            
            // The immediate release also lowers the shared counter of forward animations.
            _radiusJobsCounter--;
			return null;
		}
		if(radiusScaleJob != null && radiusScaleJob.running) 
		{
			radiusScaleJob.createAndAddChildJob(AnimateRadiusSelect(properties, raduisPrefabCode, radiusPrefab, 0, 0, false));
			// The job is remembered as the most recent deselect, whether it was reused or newly
			// created.
			LastDeselectJob = radiusScaleJob;
			return radiusScaleJob;
		} 
		var job = new Job(AnimateRadiusSelect(properties, raduisPrefabCode, radiusPrefab, 0, 0, false));
		LastDeselectJob = job;
		return job;
	}

	/// <summary>
	/// Stores the diameters and repair flag on the ring controller, turns the prefab by the given
	/// angle around the up axis, and returns a forward animation job. Returns null when there is no
	/// prefab or no controller. Note that the maximum diameter comes before the minimum in the
	/// parameter order.
	/// </summary>
	public static Job SetupRadiusSelect(string raduisPrefabCode, GameObject radiusPrefab, float maxDiameter, float minDiameter, bool in_isRepair, int angle)
	{
		if(radiusPrefab == null) 
		{
			return null;
		}
		
		ObjectSelectionViewController properties = radiusPrefab.GetComponent<ObjectSelectionViewController>();
		if(properties == null) 
		{
			return null;
		}

		properties.IsRepair = in_isRepair;
		properties.MinDiameter = minDiameter;
		properties.MaxDiameter = maxDiameter;
		
		radiusPrefab.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);

		return new Job(AnimateRadiusSelect(properties, raduisPrefabCode, radiusPrefab, minDiameter, maxDiameter, true));
	}
	
	private void AtChangedHandler() 
	{
		BuilderTimerHandler();
	}

	/// <summary>
	/// Rebuilds the action list for the current mode. InfoOnly only ever adds "info". EditBase
	/// rebuilds from accept, refuse, delete and whitelisted actions. Normal takes the object's own
	/// list and runs filters over it. Every mode then rebuilds the buttons, recomputes their costs
	/// and pushes them to the form.
	/// </summary>
	public void UpdateAvailableActions() 
	{
		if(_mode == SelectMode.InfoOnly) 
		{
			if(this.SelectedObject.InfoActionAvailable() && !_availableActions.Contains("info")) 
			{
				_availableActions.Add("info");
			}
		} 
		else if(_mode == SelectMode.EditBase) 
		{
			_availableActions.Clear();
			AddAction("accept");
			// A deleted object cannot be refused back to its old place, and it gets no wall row
			// action either.
			if(!SelectedObject.Deleted)
			{
				AddAction("refuse");
			}
			AddAction("delete");
			if(SelectedObject.GetObjectType() == MapObjectType.Wall && !SelectedObject.Deleted)
			{
				AddAction("select_row");
				CheckWallActionsAvailability(false);
			}
			AddWhiteListActionsForEdit();
		} 
		else 
		{
			// The list object is replaced by the one the object returns, and the filters below
			// then change that returned list.
			_availableActions = this.SelectedObject.GetAvailableActions();
			if(_availableActions.Contains("move")) 
			{
				// Moving is not offered while the object has no game object and is not being
				// created, or while its build site is deploying.
				if((this.SelectedObject.GameObject == null && SelectedObject.Instantiating == false)
					|| SelectedObject.BuildsiteIsDeployngNow) {
					_availableActions.Remove("move");
				}
			}
			// The filters only remove or add single entries, so their order does not matter,
			// except that the rotate check must come last.
			CheckAndRemoveRepairAction();
			CheckAndRemoveRechargeAction();
			CheckAndRemoveReinforceAction();
			CheckWallActionsAvailability(false);
			CheckStatueBoostAvailability();
			CheckUpgradeNowAvailability();
			CheckUpgradeAvailability();
			if (SelectedObject is LaboratoryBuilderMapObject && SelectedObject.ObjState is WorkingProcessState)
			{
				// Laboratories offer unit research only while working; tech labs offer create
				// while working or when full, and CreateButtonUpdate shows that button as deploy
				// when full.
				_availableActions.Add("upgrade_unit");
			}
			if(this.SelectedObject is TechLabBuilderMapObject)
			{
				if(this.SelectedObject.ObjState is WorkingProcessState || this.SelectedObject.ObjState is FullState)
				{
					_availableActions.Add("create");
				}
			}
			// This check must run last, because it counts the user-visible actions after every
			// other addition.
			CheckAndRemoveRotateAction();
		}

		UpdateButtons();
		UpdateButtonsInfos(true);
		SetupUIForm<UIFormSelectedObject>(SetupFormSelectedObject);
	}
	
	private bool AllowedActionInEditBase(string action)
	{
		return false;
	}
	
	/// <summary>
	/// In base edit mode, adds configured extra actions for whitelisted classes. It needs an active
	/// BaseEditorTool, and either edit_mode_props_builder set to a non-zero value or a squad map.
	/// Both config strings are lists separated by '/'. For example, if the actions list holds
	/// "rotate/switch" and the object's class id is in the classes list, each of the two that the
	/// object itself offers is added.
	/// </summary>
	private void AddWhiteListActionsForEdit()
	{
		BaseEditorTool toolSelectBase = View.ActiveTool as BaseEditorTool;
		if(toolSelectBase == null || (ConfigConstants.edit_mode_props_builder == 0 && !toolSelectBase.SquadMap)) return; 
		
		if(String.IsNullOrEmpty(ConfigConstants.edit_mode_actions_wl)) return;
		var actionsWhileList =  ConfigConstants.edit_mode_actions_wl.Split(new [] { '/' }, StringSplitOptions.None);
		if(actionsWhileList == null || actionsWhileList.Length == 0)
			return;
		if(String.IsNullOrEmpty(ConfigConstants.edit_mode_classes_wl)) return;
		var classesWhiteList = ConfigConstants.edit_mode_classes_wl.Split(new [] { '/' }, StringSplitOptions.None);
		if(classesWhiteList == null || classesWhiteList.Length == 0)
			return;
		
		var objClass = SelectedObject.ClassId.ToString();
		int ind = Array.IndexOf(classesWhiteList, objClass);
		if(ind == -1) return;
		var actions = SelectedObject.GetAvailableActions();
		for(int i = 0; i < actionsWhileList.Length; i++)
		{
			if(actions.Contains(actionsWhileList[i])){ AddAction(actionsWhileList[i]); }
		}
	}

	/// <summary>
	/// Rotate is dropped when the user-visible list, counted with rotate still in it, has more than
	/// five entries. For example, six visible actions remove rotate, while five keep it.
	/// </summary>
	private void CheckAndRemoveRotateAction()
	{		
		if(_availableActions.Contains("rotate") == false)
			return;
		
		List<string> availableToUser = GlobalConstants.ActionNames.AvailableToUserActions(_availableActions);
		if(availableToUser.Count <= 5)
			return;
		
		_availableActions.Remove("rotate");
	}

	private void AddAction(string action) 
	{
		if(!_availableActions.Contains(action)) 
		{
			_availableActions.Add(action);
		}
	}
	
	/// <summary>
	/// A heroplace keeps upgrade only when it has a linked hero whose UpgradeTo property is present
	/// and non-zero.
	/// </summary>
	private void CheckUpgradeAvailability() 
	{
		var heroplaceObject = SelectedObject as HeroplaceBuilderMapObject;
		if(heroplaceObject != null && _availableActions.Contains("upgrade"))
        {
			if(heroplaceObject.LinkedHero == null || (int)DictionaryUtils.GetValueOrDefault(heroplaceObject.LinkedHero.Properties, "UpgradeTo", 0) == 0) {
				_availableActions.Remove("upgrade");
			}		
		}
	}
	
	private void CheckStatueBoostAvailability() 
	{
		// A working statue always gets statue_boost, added once.
		Statue statue = SelectedObject as Statue;
		if(statue != null && 
		   statue.ObjState is WorkingProcessState && 
		   !_availableActions.Contains("statue_boost")) {
			_availableActions.Add("statue_boost");
		}
	}

	private void CheckAndRemoveReinforceAction() 
	{
		// Preview mode leaves reinforce as the object listed it.
		if(LibModel.PreviewMode)
		{
			return;
		}
		
		// A military base uses its factory for the reinforce data; any object that is neither kind
		// loses reinforce. A factory with no reinforce cost loses it as well.
		FactoryBuilderMapObject factory = SelectedObject as FactoryBuilderMapObject;
		if(factory == null)
        {
			MilitaryBaseBuilderMapObject military = SelectedObject as MilitaryBaseBuilderMapObject;
			if(military != null) 
			{
				factory = military.Factory;
			} 
			else 
			{
				_availableActions.Remove("reinforce");
				return;
			}
		}
		ReinforceData reinforceCostAndTime = factory.GetReinforceCostAndTime();
		if(reinforceCostAndTime.ReinforceCost == null) {
			_availableActions.Remove("reinforce");
		}
	}

	/// <summary>
	/// For ships, at most one of recharge and recharge_all is kept when energy can be added. A full
	/// ship, a ship already recharging fully, or a ship gaining no energy loses recharge. Otherwise
	/// recharge is dropped when recharge_all evaluates without error, and recharge_all is dropped
	/// when it does not.
	/// </summary>
	private void CheckAndRemoveRechargeAction() {
		ShipBuilderMapObject ship = SelectedObject as ShipBuilderMapObject;
		if(ship != null) {
			if(ship.FullOrFullRechargeInProgress()) {
				_availableActions.Remove("recharge");
				return;
			}
			RechargeAction rechargeAction = new RechargeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
			// Execute is called with all flags true throughout this class to evaluate an action
			// and read its cost fields; an empty error string is treated as success.
			string error = rechargeAction.Execute(true, true, true, true);
			if(rechargeAction.Energy == 0) {
				_availableActions.Remove("recharge");
			} else {
				RechargeAllAction rechargeAllAction = new RechargeAllAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
				error = rechargeAllAction.Execute(true, true, true, true);
				if(String.IsNullOrEmpty(error)) {
					_availableActions.Remove("recharge");
				} else {
					_availableActions.Remove("recharge_all");
				}
			}
		}
		
	}

	private void CheckAndRemoveRepairAction() 
	{
		if(_availableActions.Contains("repair")) 
		{
			// Objects of class id 90200 never offer repair.
			if(SelectedObject.ClassId == 90200) {
				_availableActions.Remove("repair");
				return;
			}
			
			RepairAction repairAction = new RepairAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId,
				(int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "UpgradeTo", 0));
			string error = repairAction.Execute(true, true, true, true);
			// Repair stays visible when it fails only for lack of resources, so the player can
			// still pick it and be prompted; any other error removes it.
			if(!String.IsNullOrEmpty(error) && repairAction.ErrorCode(repairAction.GetFirstError()) != "insufficient_resource") 
			{
				_availableActions.Remove("repair");
			}
		}
	}

    /// <summary>
    /// Builds one button entry per action, in the given order, filling in only the action name and
    /// class id. Costs and texts are added later by the update methods.
    /// </summary>
    public static List<SelectedObjectData> PrepareButtonsData(string classId, List<String> actions) {
		List<SelectedObjectData> res = new List<SelectedObjectData>();
		foreach(string action in actions) 
		{
			SelectedObjectData actionData = new SelectedObjectData();
			actionData.actionName = action;
			actionData.ClassId = classId;
			res.Add(actionData);
		}
		return res;
	}

	private void UpdateButtons() 
	{
		// The filtered list also decides which buttons UpdateButtonsInfos refreshes.
		this._availableToUserActions = GlobalConstants.ActionNames.AvailableToUserActions(_availableActions);
		this.selectedObjectButtonsData = PrepareButtonsData(this.SelectedObject.ClassId.ToString(), this._availableToUserActions);
		if(this._availableToUserActions.Count > 0) 
		{
			var say = this.SelectedObject.Properties;
			// While an upgrade is being built, the header name comes from the config item the
			// object is upgrading from, not from the object's own properties.
			if(this.SelectedObject.ObjState is BuildingProcessState && this.SelectedObject.UpgradeOrUpgShipClass()) 
			{
				say = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(this.SelectedObject.Properties, "UpgradeFrom", 0));
			}
			var level = this.SelectedObject.GetStringLevel();
			var l10nInfoText = L10N.GetLocalizedL10NInfoClassIdOrCode(SelectedObject.ClassId.ToString(), SelectedObject.Code.ToString(), "shop_item_");
			// The header is the localised name, or the config "Name" when no localisation exists,
			// followed directly by the level string.
			this._selectedObjectInfo = string.Format("{0}{1}", 
				string.IsNullOrEmpty(l10nInfoText) ? DictionaryUtils.GetValueOrDefault(say, "Name", string.Empty).ToString() : l10nInfoText, level);
		}
	}

	public void UpdateAction(string action, bool immediatly = true) 
	{
		// Actions with no update method are ignored, so calling this for any action name is
		// allowed.
		if(_updateButtonActionsMap.ContainsKey(action)) 
		{
			_updateButtonActionsMap[action](action, immediatly);
		}
	}

	private void UpdateButtonsInfos(bool immediatly = true) 
	{
		// Only user-visible actions are refreshed; hidden ones keep whatever data they had.
		foreach(string action in _availableToUserActions) 
		{
			UpdateAction(action, immediatly);
		}
	}

	private void SwitchButtonUpdate(string action, bool immediately = true) 
	{
		SelectedObjectData switchData = GetSelectedObjectButtonData(action);
		if(switchData == null) 
		{
			return;
		}
		// Text and icon follow the object's current switch state, checked per object type; objects
		// of any other type keep their existing data.
		if(SelectedObject is HeroplaceBuilderMapObject) {
			var modelSwitch = SelectedObject as HeroplaceBuilderMapObject;
			switchData.mainText = modelSwitch.IsDefendState() ? GlobalConstants.FormSelectedObjectConstants.SwitchOff : GlobalConstants.FormSelectedObjectConstants.SwitchOn;
			switchData.iconId = modelSwitch.IsDefendState() ? GlobalConstants.SelectedObjectIcons.Get("switch_on") : 
																GlobalConstants.SelectedObjectIcons.Get("switch_off");
		} else if (SelectedObject is IonCannon) {
			var modelSwitch = SelectedObject as IonCannon;
			switchData.mainText = modelSwitch.CanAttackAll() ? GlobalConstants.FormSelectedObjectConstants.CanAttackAll : GlobalConstants.FormSelectedObjectConstants.CanAttackGround;
			switchData.iconId = modelSwitch.CanAttackAll() ? GlobalConstants.SelectedObjectIcons.Get("ion_cannon_switch_on") : 
				GlobalConstants.SelectedObjectIcons.Get("ion_cannon_switch_on");
		} else if (SelectedObject is TrapWithUnitsBattleMapObject) {
			var modelSwitch = SelectedObject as TrapWithUnitsBattleMapObject;
			switchData.mainText = modelSwitch.CanAttackAir() ? GlobalConstants.FormSelectedObjectConstants.CanAttackAir : GlobalConstants.FormSelectedObjectConstants.CanAttackGround;
			switchData.iconId = modelSwitch.CanAttackAir() ? GlobalConstants.SelectedObjectIcons.Get("ion_cannon_switch_on") : 
				GlobalConstants.SelectedObjectIcons.Get("ion_cannon_switch_on");
		} else if (SelectedObject is PrismaticRay) {
			var modelSwitch = SelectedObject as PrismaticRay;
			switchData.mainText = modelSwitch.IsMultitargetingEnabled() ? GlobalConstants.FormSelectedObjectConstants.Multitarget : GlobalConstants.FormSelectedObjectConstants.SingleTarget;
			switchData.iconId = modelSwitch.IsMultitargetingEnabled() ? GlobalConstants.SelectedObjectIcons.Get("prismatic_multy_target") : 
				GlobalConstants.SelectedObjectIcons.Get("prismatic_single");
		}
		// Passing false only changes the data object and does not send it to the form.
		if(immediately) 
		RefreshSelectObjectButton(action, switchData);
	}

	private void CreateButtonUpdate(string action, bool immediately = true) 
	{
		SelectedObjectData createData = GetSelectedObjectButtonData(action);
		if(createData == null) 
		{
			return;
		}
		var techlab = SelectedObject as TechLabBuilderMapObject;
		// A full tech lab shows deploy on its create button; in any other state it shows create.
		createData.mainText = techlab != null && techlab.ObjState is FullState ? GlobalConstants.FormSelectedObjectConstants.ButtonTextDeploy : GlobalConstants.FormSelectedObjectConstants.ButtonTextCreate;
		
		if(immediately) RefreshSelectObjectButton(action, createData);
	}
	
	private void ReloadButtonUpdate(string action, bool immediately = true) 
	{
		TowerWithLimitedShots limitedTowerObj = SelectedObject as TowerWithLimitedShots;
		// Only towers with limited shots have reload data; for any other object the button is left
		// unchanged.
		if(limitedTowerObj == null)
		{
			return;			
		}
		ReloadAction reloadAction = new ReloadAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		var error = reloadAction.Execute(true, true, true, true);
		// Cached for the reload dialog, which shows this amount.
		_reloadCost = reloadAction.ResourceNeeded;
		
		SelectedObjectData reloadData = GetSelectedObjectButtonData(action);
		if(reloadData != null) 
		{
			// The reload resource is read from the "reload_res" property and falls back to uranium
			// when it is missing or cannot be parsed.
			if (!EnumUtils.TryParse( 
				DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "reload_res", ResourceType.uranium), out _reloadRes))
			{
				_reloadRes = ResourceType.uranium;
			}
			
			var toFull = limitedTowerObj.GetFillLevel();
			var full = limitedTowerObj.Full();
			// Reload is enabled when the tower is not full and reload either evaluates cleanly or
			// fails only for lack of resources.
			var enable = !full && 
				(String.IsNullOrEmpty(error) || reloadAction.ErrorCode(reloadAction.GetFirstError()) == "insufficient_resource");
			reloadData.disabled = !enable;
			reloadData.mainText = full ? GlobalConstants.FormSelectedObjectConstants.ButtonTextFullyLoaded : GlobalConstants.FormSelectedObjectConstants.ButtonTextReload;
			reloadData.progressColor = SelectedObjectData.ProgressColor.Green;
			SetReloadIconId(reloadData);
			SetCustomAdditionalText(reloadData, full);
			// Progress shows the tower's fill level; SetReloadIconId may switch the green progress
			// colour to yellow for gold ore.
			reloadData.progress = toFull;
			
			if(immediately) {
				RefreshSelectObjectButton(action, reloadData);
			}
		}
	}
	
	private void RechargeAllButtonUpdate(string action, bool immediately = true) 
	{
		ShipBuilderMapObject ship = SelectedObject as ShipBuilderMapObject;
		if(ship != null) 
		{
			RechargeAllAction rechargeAllAction = new RechargeAllAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
			rechargeAllAction.Execute(true, true, true, true);
			_rechargeAllCost = rechargeAllAction.Cost;
			// Requires "recharge_res" in the object's properties; the dictionary indexer throws
			// when the key is missing.
			_rechargeRes = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["recharge_res"].ToString());
			SelectedObjectData rechargeAllData = GetSelectedObjectButtonData(action);
			if(rechargeAllData != null) 
			{
				// When the ship is full or already recharging fully, the button is disabled and
				// the cost and energy texts from the last refresh are left as they were.
				rechargeAllData.disabled = ship.FullOrFullRechargeInProgress();
				if(!ship.FullOrFullRechargeInProgress())
				{
					rechargeAllData.additionalText2 = TextHelper.ToDigitNumber(_rechargeAllCost);
					rechargeAllData.resource1 = ResourceType.uranium;
					rechargeAllData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(_rechargeRes, _rechargeAllCost);
					RechargeAllButtonSetupOverride(rechargeAllData, ship);
				}
				if(immediately) 
				{
					RefreshSelectObjectButton(action, rechargeAllData);
				}
			}
		}
	}
	
	private void RechargeButtonUpdate(string action, bool immediately = true) 
	{
		ShipBuilderMapObject ship = SelectedObject as ShipBuilderMapObject;
		if(ship != null) {
			//update recharge action
			RechargeAction rechargeAction = new RechargeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
			rechargeAction.Execute(true, true, true, true);
			// Without a cost from the action, the cost and resource come from the object's
			// properties and the energy gained is shown as +0.
			if(rechargeAction.RechargeCost != null) {
				_rechargeCost = rechargeAction.RechargeCost.Value;
				_rechargeRes = rechargeAction.RechargeCost.Type;
				_energyRecharge = rechargeAction.Energy;
			} else {
				_rechargeCost = (int)SelectedObject.Properties["recharge_cost"];
				_rechargeRes = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["recharge_res"].ToString());
				_energyRecharge = 0;
			}
			
			SelectedObjectData rechargeData = GetSelectedObjectButtonData(action);
			if(rechargeData != null) {
				rechargeData.additionalText2 = TextHelper.ToDigitNumber(_rechargeCost);
				rechargeData.resource1 = _rechargeRes;
				rechargeData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(_rechargeRes, _rechargeCost);
				rechargeData.disabled = ship.FullOrFullRechargeInProgress();
				RechargeButtonSetupOverride(rechargeData, _energyRecharge);
				
				if(immediately) 
				{
					RefreshSelectObjectButton(action, rechargeData);
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the cached request cost; RequestNowButtonUpdate keeps the old value whenever the
	/// action gives no cost.
	/// </summary>
	public void ResetRequestCost()
	{
		_requestCost = 0;
	}

	public void RequestNowButtonUpdate(string action, bool immediately = true) 
	{
		SquadBuilderMapObject squad = SelectedObject as SquadBuilderMapObject;
		if(squad != null) 
		{
			bool full =  squad.Full();
			int lastRequest = squad.GetLastRequestTime();
			
			RequestNowAction requestAction = new RequestNowAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
			requestAction.Execute(true, true, true, true);
			if(requestAction.RequestCost != null) 
			{
				_requestCost = requestAction.RequestCost.Value;
			}
			
			SelectedObjectData requestData = GetSelectedObjectButtonData(action);
			if(requestData != null) {
				// A positive last request time means a request is already pending. For example, a
				// value of 120 on a squad that is not full shows "request now" with its spice
				// cost; 0 shows a plain request with no cost.
				bool reqeustPending = lastRequest > 0;
				var textStatus = !full ? (reqeustPending ? GlobalConstants.FormSelectedObjectConstants.ButtonRequestNow :
					GlobalConstants.FormSelectedObjectConstants.ButtonRequest) : GlobalConstants.FormSelectedObjectConstants.ButtonFull;
				
				requestData.mainText = textStatus;
				
				bool showResource = reqeustPending && !full;
				requestData.resource1 = showResource ? ResourceType.spice : ResourceType.none;
				requestData.additionalText2 = showResource ? TextHelper.ToDigitNumber(_requestCost) : string.Empty;
				requestData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(ResourceType.spice, _requestCost);
				// Disabled when the squad is full or when the player's squad id is 0.
				requestData.disabled = full || ClassSingleton<LibModel>.instance.squadId == 0;
				RequestNowButtonSetupOverride(requestData, squad);
				
				if(immediately) {
					RefreshSelectObjectButton(action, requestData);
				}
			}
		}
	}
	
	public void UpdateRequestReinforcementTimeCounter()
	{
		UpdateAction("request");
	}

	private void BoostButtonUpdate(string action, bool immediately = true) 
	{
		BoostAction boostAction = new BoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		boostAction.Execute(true, true, true, true);
		_boostTime = boostAction.BoostPeriod;
		// The boost speed shown in the boost dialog is the buffed "boost_amp" property, 0 when it
		// is absent.
		_boostSpeed = SelectedObject.GetBuffedProperty("boost_amp", 0);
		// For collectors, the boosted resource follows the "Resource" property. Values other than
		// minerals, uranium and gold ore leave the previous resource in place.
		if(System.Array.IndexOf(SelectedObject.Classes, "collector") != -1)
        {
			string res = DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "Resource", ResourceType.none).ToString();
			if(res == ResourceType.minerals.ToString())
			{
				_boostResource = ResourceType.minerals;
			}
			else if(res == ResourceType.uranium.ToString())
			{
				_boostResource = ResourceType.uranium;
			}
			else if(res == ResourceType.gold_ore.ToString())
			{
				_boostResource = ResourceType.gold_ore;
			}
		}
		SelectedObjectData boostData = GetSelectedObjectButtonData(action);
		if(boostData != null) 
		{
			var boostTill = SelectedObject.BoostTill;
			// While a boost is running (BoostTill above 0), the button shows the time left and is
			// disabled; otherwise it shows the length a new boost would last.
			boostData.mainText = boostTill <= 0 ? GlobalConstants.FormSelectedObjectConstants.ButtonTextBurst : GlobalConstants.FormSelectedObjectConstants.ButtonTextBoostLeft;
			boostData.additionalText1 = FormUtility.FormatSecondsTwoMaxNoZeros(boostTill <= 0 ? _boostTime : boostTill, false, true);
			boostData.disabled = boostTill > 0;
			
			if(immediately) 
			{
				RefreshSelectObjectButton(action, boostData);
			}
		}
	}
	
	private void StatueBoostButtonUpdate(string action, bool immediately = true) 
	{
		StatueBoostAction statueBoostAction = new StatueBoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		var error = statueBoostAction.Execute(true, true, true, true);
		_statueBoostTime = statueBoostAction.BoostPeriod;
		_statueBoostResource = statueBoostAction.BoostCost;
		// A missing cost becomes a zero cost, so the statue boost dialog always has a value to
		// show.
		if(_statueBoostResource == null) {
			_statueBoostResource = new CrystalCost(0, CrystalType.none);
		}
		
		SelectedObjectData boostData = GetSelectedObjectButtonData(action);
		if(boostData != null) 
		{
			var boostTill = (int)SelectedObject.BoostTill;
			boostData.additionalText1 = FormUtility.FormatSecondsTwoMaxNoZeros(boostTill <= 0 ? _statueBoostTime : boostTill, false, true);
			boostData.mainText = boostTill <= 0 ? GlobalConstants.FormSelectedObjectConstants.ButtonTextStatueBoost : GlobalConstants.FormSelectedObjectConstants.ButtonTextBoostLeft;
			// The button is disabled whenever evaluating the boost returns an error.
			boostData.disabled = !String.IsNullOrEmpty(error);
		
			if(immediately) 
			{
				RefreshSelectObjectButton(action, boostData);
			}
		}
	}
	
	private void RearmButtonUpdate(string action, bool immediately = true) 
	{
		RearmAction rearmAction = new RearmAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		rearmAction.Execute(true, true, true, true);
		if(rearmAction.RearmCost != null) {
			_rearmCost = rearmAction.RearmCost.Value;
			_rearmRes = rearmAction.RearmCost.Type;
		} else {
			// Without a cost from the action, the rearm cost and resource come from the
			// "RearmCost" and "BuildResource" properties.
			_rearmCost = (int)SelectedObject.Properties["RearmCost"];
			_rearmRes = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["BuildResource"].ToString());
		}
		
		SelectedObjectData rearmData = GetSelectedObjectButtonData(action);
		if(rearmData != null) {
			rearmData.additionalText2 = TextHelper.ToDigitNumber(_rearmCost);
			rearmData.resource1 = _rearmRes;
			rearmData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(_rearmRes, _rearmCost);
			
			if(immediately) 
			{
				RefreshSelectObjectButton(action, rearmData);
			}
		}
	}
	
	/// <summary>
	/// Adds up the rearm cost of every bomb in the view that has the "bomb_new" class and would
	/// rearm cleanly or fails only for lack of resources. The resource of the last counted bomb is
	/// used. For example, two such bombs costing 100 and 150 give a total of 250.
	/// </summary>
	private void RearmAllButtonUpdate(string action, bool immediately = true) 
	{
		_rearmAllCost = 0;
		_rearmAllResource = ResourceType.none;
		for(int i = 0; i < View.Bombs.Count; i++) {
			MapObject obj = View.Bombs[i];
			if(System.Array.IndexOf(obj.Classes, "bomb_new") == -1)
				continue;
			RearmAction rearmAction = new RearmAction(obj.Code, obj.State, obj.ObjectId);
			var error = rearmAction.Execute(true, true, true, true);
			if(String.IsNullOrEmpty(error) || rearmAction.ErrorCode(rearmAction.GetFirstError()) == "insufficient_resource") {
				if(rearmAction.RearmCost != null) {
					_rearmAllCost += rearmAction.RearmCost.Value;
					_rearmAllResource = rearmAction.RearmCost.Type;
				} else {
					_rearmAllCost += (int)obj.Properties["RearmCost"];
					_rearmAllResource = (ResourceType)System.Enum.Parse(typeof(ResourceType), obj.Properties["BuildResource"].ToString());
				}
			}
		}
		
		SelectedObjectData rearmData = GetSelectedObjectButtonData(action);
		if(rearmData != null) {
			rearmData.additionalText2 = TextHelper.ToDigitNumber(_rearmAllCost);
			rearmData.resource1 = _rearmAllResource;
			rearmData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(_rearmAllResource, _rearmAllCost);
			
			if(immediately) {
				RefreshSelectObjectButton(action, rearmData);
			}
		}
	}
	
	private void UpgradeButtonUpdate(string action, bool immediately = true) 
	{
		UpgradeAction upgradeAction = new UpgradeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		// Both upgrade paths share one routine and differ only in the action type, the cache
		// fields written through ref, and the property names used as fallback.
		UpgradeGeneralButtonUpdate(upgradeAction, ref _upgradeRes, ref _upgradeCost, action, immediately, "BuildCost", "BuildResource");
	}
	private void Upgrade2ButtonUpdate(string action, bool immediately = true) 
	{
		Upgrade2Action upgradeAction = new Upgrade2Action(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		UpgradeGeneralButtonUpdate(upgradeAction, ref _upgrade2Res, ref _upgrade2Cost, action, immediately, "BuildCost2", "BuildResource2");
	}
	
	/// <summary>
	/// Writes the upgrade cost and resource into the caller's fields through ref, so the
	/// upgrade-now dialog can read them later. When the action gives no cost, it reads them from
	/// the config of the UpgradeTo item, or from the object's own properties when that config is
	/// missing.
	/// </summary>
	private void UpgradeGeneralButtonUpdate(UpgradeAction upgradeAction, ref ResourceType resourceType, ref int upgradeCost, string action, bool immediately, string costPropertyName, string resourcePropertyName)
	{
		upgradeAction.Execute(true, true, true, true);
		CostValueType upgradeCostValueType = upgradeAction.UpgradeCost;
		if(upgradeCostValueType != null) 
		{
			upgradeCost = upgradeCostValueType.Value;
			resourceType = upgradeCostValueType.Type;
		} 
		else 
		{
			Dictionary<string, object> upgradedItemConfig = LibProcessor.GetConfigItemByCode((int)SelectedObject.Properties["UpgradeTo"]);
			if(upgradedItemConfig == null) 
			{
				upgradedItemConfig = SelectedObject.Properties;
			}
			upgradeCost = (int)DictionaryUtils.GetValueOrDefault(upgradedItemConfig, costPropertyName, 0);
			resourceType = (ResourceType)System.Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(upgradedItemConfig, resourcePropertyName, ResourceType.none).ToString());
		}
		SelectedObjectData upgradeData = GetSelectedObjectButtonData(action);
		if(upgradeData != null) 
		{
			UnitsLabBuilderMapObject unitsLabBuilderMapObject = SelectedObject as UnitsLabBuilderMapObject;
            // A units lab or aurora that has not been upgraded yet shows build on its upgrade
            // button.
            if (unitsLabBuilderMapObject != null && !unitsLabBuilderMapObject.IsUpgraded())
            {
				upgradeData.mainText = GlobalConstants.FormSelectedObjectConstants.ButtonTextBuild;
			}
			AuroraBuilderMapObject auroraBuilderMapObject = SelectedObject as AuroraBuilderMapObject;
            if (auroraBuilderMapObject != null && !auroraBuilderMapObject.IsUpgraded())
            {
				upgradeData.mainText = GlobalConstants.FormSelectedObjectConstants.ButtonTextBuild;
			}
			
			upgradeData.additionalText2 = TextHelper.ToDigitNumber(upgradeCost);
			upgradeData.resource1 = resourceType;
			upgradeData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(resourceType, upgradeCost);
			
			if(immediately) {
				RefreshSelectObjectButton(action, upgradeData);
			}
		}
	}
	
	private void SellButtonUpdate(string action, bool immediately = true) 
	{
		SellAction sellAction = new SellAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		sellAction.Execute(true, true, true, true);
		int sellCost = 0;
		ResourceType sellResource = ResourceType.none;
		if(sellAction.SellCost != null) 
		{
			sellCost = sellAction.SellCost.Value;
			sellResource = sellAction.SellCost.Type;
		} 
		else 
		{
			sellCost = 0;
			// A missing "sell_res" defaults to 0, which Enum.Parse turns into the enum member with
			// value zero; the cost shown is 0.
			sellResource = (ResourceType)System.Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "sell_res", 0).ToString());
		}
		
		SelectedObjectData sellData = GetSelectedObjectButtonData(action);
		if(sellData != null) {
			sellData.additionalText2 = TextHelper.ToDigitNumber(sellCost);
			sellData.resource1 = sellResource;
			
			if(immediately) {
				RefreshSelectObjectButton(action, sellData);
			}
		}
	}

	private void RepairButtonUpdate(string action, bool immediately = true) 
	{
		RepairAction repairAction = new RepairAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId, 
			(int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "UpgradeTo", 0));
		repairAction.Execute(true, true, true, true);
		int repairCost = 0;
		ResourceType repairResource = ResourceType.none;
		if(repairAction.RepairCost != null) 
		{
			repairCost = repairAction.RepairCost.Value;
			repairResource = repairAction.RepairCost.Type;
		} else {
			// Without a cost from the action, the full build cost and build resource from the
			// properties are shown.
			repairCost = (int)SelectedObject.Properties["BuildCost"];
			repairResource = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["BuildResource"].ToString());
		}
		SelectedObjectData repairData = GetSelectedObjectButtonData(action);
		if(repairData != null) 
		{
			repairData.additionalText2 = TextHelper.ToDigitNumber(repairCost);
			repairData.resource1 = repairResource;
			repairData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(repairResource, repairCost);
			
			if(immediately) 
			{
				RefreshSelectObjectButton(action, repairData);
			}
		}
	}
	
	private void GatherButtonUpdate(string action, bool immediately = true) 
	{
		GatherAction gatherAction = new GatherAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		gatherAction.Execute(true, true, true, true);
		int gatherCost = 0;
		ResourceType gatherRes = ResourceType.none;
		if(gatherAction.GatherCost != null) {
			gatherCost = gatherAction.GatherCost.Value;
			gatherRes = gatherAction.GatherCost.Type;
		} else {
			gatherCost = (int)SelectedObject.Properties["gather_cost"];
			gatherRes = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["gather_res"].ToString());
		}
		
		SelectedObjectData gatherData = GetSelectedObjectButtonData(action);
		if(gatherData != null) 
		{
			// Gather puts its cost in the first text line and shows the resource as the icon,
			// unlike the other cost buttons, which use the second line and a resource field.
			gatherData.additionalText1 = TextHelper.ToDigitNumber(gatherCost);
			gatherData.iconId = GlobalConstants.SelectedObjectIcons.Get(gatherRes.ToString());
			gatherData.additionalTextStyle1 = SelectedObjectData.GetTextStyleForUserResources(gatherRes, gatherCost);
			
			if(immediately) 
			{
				RefreshSelectObjectButton(action, gatherData);
			}
		}
	}

	private void ProcessCancel()
	{
		CancelAction cancelAction;
		// A factory's cancel is aimed at its research center instead of the factory itself; on
		// success the tool destroys itself.
		if(SelectedObject is FactoryBuilderMapObject) 
		{
			var factory = SelectedObject as FactoryBuilderMapObject;
			cancelAction = new CancelAction(factory.ResearchCenter.Code, factory.ResearchCenter.State, factory.ResearchCenter.ObjectId);
		} 
		else
		{
			cancelAction = new CancelAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		}
		if(ExecuteAction(cancelAction)) 
		{
			Destroy();
		}
	}

	private void ProcessSell() 
	{
		var action = new SellAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		if(ExecuteAction(action)) 
		{
			Destroy();
		}
	}
	
	private void ProcessReclaim() 
	{
		var action = new StatueReclaimAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		if(ExecuteAction(action)) 
		{
			Destroy();
		}
	}

	/// <summary>
	/// Confirm handler shared by the cancel, sell, reclaim and switch message boxes; the box's
	/// parameter string picks the action.
	/// </summary>
	private void YesHandler(UIEventArgs args) 
	{
		string param;
		if(!UIEventArgsWithObj.GetParamString(args, out param)) {
			return;
		}
		
		if(param == "cancel") 
		{
			ProcessCancel();
		} 
		else if(param == "sell") 
		{
			ProcessSell();
		} 
		else if(param == "statue_reclaim") 
		{
			ProcessReclaim();
		}
		else if(param == "switch") 
		{
			ProcessSwitch();
		}
	}
	
	private void ProcessSwitch() 
	{
		var switchAction = new SwitchAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		
		// In base edit mode the switch is applied through the editor tool rather than executed;
		// outside it, the action is sent and the button refreshed only when it succeeds.
		if(this._mode == SelectMode.EditBase) 
		{
			ApplyAllowedActionInBaseEditMode(switchAction);
			UpdateSelectedObjectAfterSwitchAction();
		}
		else if(this.ExecuteAction(switchAction)) 
		{
			View.SendActions();
			UpdateAction("switch");
			UpdateSelectedObjectAfterSwitchAction();
		}
	}
	
	private void UpdateSelectedObjectAfterSwitchAction() 
	{
		// For ion cannons and heroplaces the rings are torn down and rebuilt, appearing only if
		// the object still shows a radius after switching.
		if(SelectedObject is IonCannon || SelectedObject is HeroplaceBuilderMapObject) 
		{
			RunRadiusDeselect();
			if(SelectedObject.ShowRadius()) 
			{
				RunRadiusSelect();
			}
		}
		SelectedObject.OnSwitchAttackType();

        if(SelectedObject.IsCrius()) 
        {
            // The aura is refreshed for the view's current Crius heroplace, and the damage plate
            // is then recentred on the selected object.
            View.RefreshCriusAura(View.CriusHeroplace);
			this.ShowCriusAuraEffect();
        }
		
		UpdateAction("switch");
	}
	
	/// <summary>
	/// The prefab is handed to the reverse animation, which returns it to the pool; the fields are
	/// cleared at once so a new RunRadiusSelect can request a fresh instance.
	/// </summary>
	private void RunRadiusDeselect() 
	{
		if(_radiusPrefab != null) 
		{
			SetupRadiusScaleDeselect(this._animateRadiusJob, _radiusPrefabCode, _radiusPrefab, false);
			_radiusPrefab = null;
			_radiusPrefabCode = null;
		}
	}
	
	private void RunRadiusSelect() 
	{
		const float additionalYUp = .01f;
		const float additionalYUpForDecal = .012f;
		// The rings are placed at the object's destination, raised by 0.01 plus 0.012.
		var destination = SelectedObject.DestinationXZ + new Vector3(0, additionalYUp, 0) + new Vector3(0, additionalYUpForDecal, 0);

		var radiusPrefabCode = SelectedObject.GetRadiusPrefabCode();
		_radiusPrefabCode = radiusPrefabCode;
		_radiusPrefab = ObjectsPool.instance.request_obj_instance(radiusPrefabCode, "1", destination, Quaternion.identity, ObjectPrefabType.Bubble);
		
		var maxDiameter = SelectedObject.GetMaxDiameter();
		var minDiameter = SelectedObject.GetMinDiameter();

		// Drone bays get the repair ring style, and the rings are turned to match the object's
		// forward angle.
		_animateRadiusJob = SetupRadiusSelect(_radiusPrefabCode, this._radiusPrefab, maxDiameter, minDiameter, SelectedObject.IsDroneBay(), SelectedObject.GetForwardAngle());
	}

	private void RechargedCallback(object obj) 
	{
		View.SendActions();
		UpdateButtonsInfos(true);
	}
	
	private void CollectButtonUpdate(string action, bool immediately = true) 
	{
		SelectedObjectData collectData = GetSelectedObjectButtonData(action);
		if(collectData == null) 
		{
			return;
		}
		CollectAction collectAction = new CollectAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		collectAction.Execute(true, true, true, true);
		// A missing collect value counts as zero, which disables the button. Only minerals,
		// uranium and gold ore change the icon.
		var collectValue = collectAction.CollectValue ?? new CostValueType(0, ResourceType.none);
		
		collectData.disabled = collectValue.Value == 0;
		
		switch (collectValue.Type)
		{
			case ResourceType.minerals:
				collectData.iconId = GlobalConstants.SelectedObjectIcons.Get("minerals");
				break;
			case ResourceType.uranium:
				collectData.iconId = GlobalConstants.SelectedObjectIcons.Get("uranium");
				break;
			case ResourceType.gold_ore:
				collectData.iconId = GlobalConstants.SelectedObjectIcons.Get("gold_ore");
				break;
		}
		
		if(immediately) 
		{
			RefreshSelectObjectButton(action, collectData);
		}
	}
	
	private void FinishNowButtonUpdate(string action, bool immediately = true) 
	{
		// Preview mode leaves the finish-now button untouched.
		if(LibModel.PreviewMode)
		{
			return;
		}
		
		FinishNowAction finishNowAction;
		// As with cancel, a factory's finish-now is priced on its research center.
		if(SelectedObject is FactoryBuilderMapObject) 
		{
			var factory = SelectedObject as FactoryBuilderMapObject;
			finishNowAction = new FinishNowAction(factory.ResearchCenter.Code, factory.ResearchCenter.State, factory.ResearchCenter.ObjectId);
		} 
		else 
		{
			finishNowAction = new FinishNowAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		}
		finishNowAction.Execute(true, true, true, true);
				
		SelectedObjectData finishNowData = GetSelectedObjectButtonData(action);
		if(finishNowData != null) 
		{
			// A broken heroplace shows a heal button with the spice price on the second line;
			// every other object shows finish now with the price on the first line.
			if(SelectedObject.IsHeroplace() && SelectedObject.GetObjStateBasedOnState(true) is BrokenState)
			{
				finishNowData.iconId = GlobalConstants.SelectedObjectIcons.Get("heroes_heal");
				finishNowData.mainText = GlobalConstants.FormSelectedObjectConstants.ButtonTextHeal;
				finishNowData.additionalText2 = TextHelper.ToDigitNumber(finishNowAction.SpiceNeeded);
				finishNowData.additionalTextStyle2 = SelectedObjectData.GetTextStyleForUserResources(ResourceType.spice, finishNowAction.SpiceNeeded);
				finishNowData.resource1 = ResourceType.spice;	
			}
			else
			{
				finishNowData.iconId = GlobalConstants.SelectedObjectIcons.Get(ResourceType.spice.ToString());
				finishNowData.mainText = GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow;
				finishNowData.additionalText1 = TextHelper.ToDigitNumber(finishNowAction.SpiceNeeded);
				finishNowData.additionalTextStyle1 = SelectedObjectData.GetTextStyleForUserResources(ResourceType.spice, finishNowAction.SpiceNeeded);
			}

			if(immediately) 
			{
				RefreshSelectObjectButton(action, finishNowData);
			}
		}
		
		// An open buy-for-spice prompt for this object's unexecuted finish-now is given the new
		// spice price, since the price is recomputed on every timer tick.
		if(ChildTool is BuyForSpiceTool) 
		{
			BuyForSpiceTool buyForSpiceTool = ChildTool as BuyForSpiceTool;
			if(buyForSpiceTool.BuyForSpiceAction is FinishNowAction 
				&& !buyForSpiceTool.BuyForSpiceAction.Executed 
				&& buyForSpiceTool.BuyForSpiceAction.ObjectId == SelectedObject.ObjectId)
			{
				buyForSpiceTool.ButtonBuyForSpice = finishNowAction.SpiceNeeded.ToString();
				buyForSpiceTool.UpdateFormBuyForSpice();
			}
		}
	}

	public override void BuilderTimerHandler() 
	{
		// Timer ticks before InitRoutine finishes are ignored.
		if(!_initialized) 
		{
			return;
		}

		// Only the time-dependent buttons are refreshed on each tick; the highlight check runs
		// after the form is set up.
		UpdateAction("collect");
		UpdateAction("finish_now");
		UpdateAction("boost");
		UpdateAction("statue_boost");
		
		SetupUIForm<UIFormSelectedObject>(delegate(UIFormProxy p, UIEventArgs a) 
		{
			UIFormSelectedObject form = p.GetFormInstance<UIFormSelectedObject>();
			if(form != null) 
			{
				CheckHighlight(form, true);
			}
		}, null, true);
	}

	private void UpdateBoostButton(object action)
	{
		// Callback after a boost prompt; anything other than a BoostAction is ignored.
		BoostAction boostAction = action as BoostAction;
		if(boostAction == null)
		{
			return;
		}
		
		SelectedObjectData boostData = GetSelectedObjectButtonData("boost");
		if(boostData != null) {
			View.SendActions();
			_boostTime = boostAction.BoostPeriod;
			var boostTill = SelectedObject.BoostTill;
			boostData.mainText = boostTill <= 0 ? GlobalConstants.FormSelectedObjectConstants.ButtonTextBurst : GlobalConstants.FormSelectedObjectConstants.ButtonTextBoostLeft;
			boostData.additionalText1 = FormUtility.FormatSecondsTwoMaxNoZeros(boostTill <= 0 ? _boostTime : boostTill, false, true);
			boostData.disabled = boostTill > 0;
			RefreshSelectObjectButton("boost", boostData);
		}
	}
	
	/// <summary>
	/// Points the tutorial highlight at the button for the view's highlight action. It applies only
	/// when no child tool is open, the tutorial is done, the user level is at most MAX_ITEMS, no
	/// recommended arrows are shown, and this object's class is the highlighted class. With
	/// checkActions false, the action list is not consulted and the button is forced active.
	/// </summary>
	private void CheckHighlight(UIFormSelectedObject form, bool checkActions = true) 
	{
		if(IsMoving) 
		{
			CursorMarkerTool.Instance.Hide();
			return;
		}
		
		if(ChildTool == null && 
			ClassSingleton<LibModel>.instance.TutorialCompleted() &&
			MonoSingleton<UserInfo>.instance.level <= MAX_ITEMS &&
			View.RecommendedArrowData.Count == 0 &&
			this.SelectedObject.ClassId == View.HighlightClassId &&
		   !String.IsNullOrEmpty(View.HighlightAction))
		{
			if(!checkActions || _availableActions.Contains(View.HighlightAction)) 
			{
				// The button is looked up once and cached; if the form has no such button, nothing
				// is highlighted.
				if(_buttonToHighlight == null) 
				{
					_buttonToHighlight = form.GetButton(View.HighlightAction);
				}
				
				if(!checkActions && _buttonToHighlight != null)
				{
					_buttonToHighlight.gameObject.SetActive(true);
				}
				
				if(_buttonToHighlight == null) 
				{
					return;
				}
				View.Highlight(_buttonToHighlight.rectTransform, false);
                CursorMarkerTool.Instance.Check();
			} 
		}
	}

	private void UpdateSelectionForFactoryOrSpaceport() 
	{
		// Factories and military bases recreate their selection plane when their game object
		// changes; other objects are ignored.
		if(this.SelectedObject is MilitaryBaseBuilderMapObject || this.SelectedObject is FactoryBuilderMapObject) 
		{
			CreateSelection();
		}
	}
	
	public void StateChangedHandler() 
	{
		// Events that arrive while the view is being destroyed are ignored.
		if(((BuilderMapView)View).Destroying)
		{
			return;
		}

		if(this.ChildTool is MessageBoxTool) 
		{
			RemoveChildTool();
		}
		
		if(this.SelectedObject.ObjState is BuildingCancelState) 
		{
			// This action will destroy this object anyway
			return;
		}

		// Entering or leaving the building process closes any child tool. A movable object is put
		// back in place; otherwise the selection plane is rebuilt for the new game object.
		if(this.SelectedObject.ObjState is BuildingProcessState || this._previousState is BuildingProcessState) 
		{
			RemoveChildTool();
			if(this.SelectedObject.GetAvailableActions().Contains("move")) 
			{
				RefuseMoving();
			}
			else 
			{
				UpdateSelectionForFactoryOrSpaceport();
			}
		}
		// Recorded before the moving check, so the next call compares against this state.
		_previousState = this.SelectedObject.ObjState;
		
		if(IsMoving) 
		{
			RefuseMoving();
		}
		
		// The action list and the time-based buttons are rebuilt after any state change, because
		// most actions depend on the state.
		UpdateAvailableActions();
		BuilderTimerHandler();
	}
	
	private void ProcessCollect() 
	{
		if(IsMoving) 
		{
			return;
		}

		// Collecting is refused while the object is being placed.
		MapView.PlaySound2D(SelectedObject.ClassId.ToString(), "collect");
		
		// Mark object as collected
		CollectAction collectAction = new CollectAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		// The first evaluation reads the collected value for the bubble display; the second call,
		// with its first flag false, is made before the actions are sent to the view.
		collectAction.Execute(true, true, true, true);
		SelectedObject.SetCollected(collectAction.CollectValue);
		SelectedObject.StartBubbleCount();
		collectAction.Execute(false, true, true, true);
		View.SendActions();
		SelectedObject.ResetCollectChecked();
		BuilderTimerHandler();
	}

	private void OpenSquad() 
	{
		if(IsMoving) 
		{
			return;
		}

		var mainBuilderTool = View.ActiveTool as MainBuilderTool;
		// Opening the squad needs the main builder tool to be active and its login check to pass.
		if(mainBuilderTool == null || !mainBuilderTool.OpenLoginCheck()) 
		{
			return;
		}
		
		RemoveChildTool();
		var tool = new SquadTool(View, SelectedObject);
		tool.SetupTool();
		AddChildTool(tool);
	}
	
	/// <summary>
	/// Info opens even while the object is being placed, unlike most other child tools.
	/// </summary>
	private void OpenInfo() 
	{
		RemoveChildTool();
		var tool = new UpgradeBuildingTool(View, this.SelectedObject, UpgradeBuildingTool.OpenMode.BuildingInfo);
		tool.SetupTool();
		AddChildTool(tool);
	}

	private void OpenReinforce() 
	{
		if(IsMoving) 
		{
			return;
		}

		// A military base uses its factory; any other object leaves factory null, and nothing
		// opens.
		FactoryBuilderMapObject factory = SelectedObject as FactoryBuilderMapObject;
		if(factory == null) 
		{
			MilitaryBaseBuilderMapObject military = SelectedObject as MilitaryBaseBuilderMapObject;
			if(military != null) 
			{
				factory = military.Factory;
			}
		}
		if(factory != null) 
		{
			RemoveChildTool();
			var tool = new ReinforcementTool(View, factory.GetReinforceCostAndTime());
			tool.SetupTool();
			AddChildTool(tool);
		}
	}
	
	public void OpenOrder() 
	{
		if(IsMoving) 
		{
			return;
		}

		FactoryBuilderMapObject factory = SelectedObject as FactoryBuilderMapObject;
		if(factory == null) 
		{
			MilitaryBaseBuilderMapObject military = SelectedObject as MilitaryBaseBuilderMapObject;
			if(military != null) 
			{
				factory = military.Factory;
			}
		}
		if(factory != null) 
		{
			RemoveChildTool();
			var tool = new OrderUnitsTool(View, factory);
			tool.SetupTool();
			AddChildTool(tool);
		}
	}
	
	private void ProcessUpgradeNow()
	{
		if(IsMoving) 
		{
			return;
		}
		
		// Once the player has confirmed upgrade-now, later clicks upgrade without a dialog; see
		// the static flag.
		if(_upgradeNowAndDoNotAsk) 
		{
			ProcessUpgrade();
		} 
		else 
		{
			AddMessageBoxTool(true, SetupMsgBoxForProcessUpgradeNow, null, OnOkMessageBoxHandler);
		}
	}
	
	private void SetupMsgBoxForProcessUpgradeNow(UIFormProxy proxy, UIEventArgs args)
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null)
			return;
		
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesClose, 
			GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgradeNow,
			GlobalConstants.DialogStrings.UpgradeNowAndDontAsk,
			"upgrade_now"
		);
		// The price shown on the yes button is the cost cached by the last UpgradeButtonUpdate.
		form.SetupYesButtonCost<CostValueType>(new CostValueType(_upgradeCost, _upgradeRes));
	}
	
	private void OpenUpgrade(bool upgrade2 = false) 
	{
		if(IsMoving) 
		{
			return;
		}

		RemoveChildTool();
		UpgradeBuildingTool tool;
		bool isYellowArrow = upgrade2;
		tool = new UpgradeBuildingTool(View, SelectedObject, UpgradeBuildingTool.OpenMode.BuildingUpgrade, upgrade2: isYellowArrow);
		tool.SetupTool();
		AddChildTool(tool);
	}
	
	private void OpenTechLab() 
	{
		if(IsMoving) 
		{
			return;
		}

		// The tech lab tool keeps camera callbacks on this tool, while OpenResearch turns them
		// off.
		CameraCallbacksHere = true;
		RemoveChildTool();
		var tool = new TechLabTool(View, SelectedObject);
		tool.SetupTool();
		AddChildTool(tool);
	}
	
	private void SelectRowOfWalls() 
	{
		// Selecting a wall row is allowed during placement only in base edit mode.
		if(IsMoving && this._mode != SelectMode.EditBase) 
		{
			return;
		}
		var walls = View.GetRowOfWalls(SelectedObject);
		if(walls == null || walls.Count < 2)
		{
			return;
		}

		// The row tool becomes a child of the view's active tool, not of this tool, and it
		// inherits this tool's mode.
		var currentTool = View.ActiveTool;
		currentTool.RemoveChildTool();
		var tool = new SelectRowOfWallsTool(currentTool.GetToolView(), walls, _mode);
		tool.SetupTool();
		currentTool.AddChildTool(tool);
	}
	
	private void ProcessFinishNow() 
	{
		if(IsMoving) 
		{
			return;
		}

		FinishNowAction finishAction;
		if(SelectedObject is FactoryBuilderMapObject) 
		{
			var factory = SelectedObject as FactoryBuilderMapObject;
			finishAction = new FinishNowAction(factory.ResearchCenter.Code, 
				factory.ResearchCenter.State, factory.ResearchCenter.ObjectId);
		} 
		else 
		{
			finishAction = new FinishNowAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		}
		
		// Before the tutorial is completed, finish-now runs without a prompt or callback.
		if(ClassSingleton<LibModel>.instance.TutorialCompleted()) 
		{
			var param = FinishNowParam.None;
			// A broken heroplace passes the healing parameter, so OnFinishNowCallback plays the
			// hero's healing sound.
			if(SelectedObject.IsHeroplace() && SelectedObject.ObjState is BrokenState)
			{
				param = FinishNowParam.HeroplaceHealingFinish;
			}
			ExecuteFinishNowWithPrompt(finishAction, OnFinishNowCallback, param);
		}
		else
		{
			ExecuteAction(finishAction);
		}		
	}
	
	private void OnFinishNowCallback(object param)
	{
		if(param == null)
			return;
		// The parameter is compared by its string form with HeroplaceHealingFinish.
		if(param.ToString() == FinishNowParam.HeroplaceHealingFinish.ToString())
		{
			var heroplaceObj = SelectedObject as HeroplaceBuilderMapObject;
			if(heroplaceObj != null && heroplaceObj.LinkedHero != null)
			{
				MapView.PlaySound2D(heroplaceObj.LinkedHero.ClassId.ToString(), "healing");
			}
		}
	}

	private void ProcessGather() 
	{
		GatherAction gatherAction = new GatherAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		ExecuteActionWithChecksAndPrompts(gatherAction);
	}

	private void ProcessRepair() 
	{
		RepairAction repairAction = new RepairAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId, 
			(int)DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "UpgradeTo", 0));
		ExecuteActionWithChecksAndPrompts(repairAction);
	}
	
	private void OpenRechargeDialog() 
	{
		AddMessageBoxTool(true, SetupMsgBoxForRecharge, null, OnOkMessageBoxHandler);
	}
	
	private void SetupMsgBoxForRecharge(UIFormProxy proxy, UIEventArgs args) 
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;

		// The message shows the cost and the energy gained from the values cached by
		// RechargeButtonUpdate, each with the plural form for its amount.
		string messageBody = string.Format(GlobalConstants.DialogStrings.RechargeFormat, 
			TextHelper.ToDigitNumber(_rechargeCost), L10N.GetPluralOfResorceTypeEnum(_rechargeCost, _rechargeRes), 
			TextHelper.ToDigitNumber(_energyRecharge), L10N.GetPluralOfResorceTypeEnum(_energyRecharge, ResourceType.energy, true, true));
		
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesClose, 
			GlobalConstants.DialogStrings.Recharge,
			messageBody, 
			"recharge"
		);
		form.SetupYesButtonCost<CostValueType>(new CostValueType(_rechargeCost, _rechargeRes));
	}
	
	private void OpenRechargeAllDialog()
	{
		AddMessageBoxTool(true, SetupMsgBoxForRechargeAll, null, OnOkMessageBoxHandler);
	}
	
	private void SetupMsgBoxForRechargeAll(UIFormProxy proxy, UIEventArgs args) 
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;
		
		var messageBody = string.Format(GlobalConstants.DialogStrings.RechargeAllFormat, 
			TextHelper.ToDigitNumber(_rechargeAllCost), L10N.GetPluralOfResorceTypeEnum(_rechargeAllCost, _rechargeRes));

		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesClose, 
			GlobalConstants.DialogStrings.Recharge,
			messageBody, 
			"recharge_all");
		form.SetupYesButtonCost<CostValueType>(new CostValueType(_rechargeAllCost, _rechargeRes));
	}
	
	private void OpenRearm()
	{
		AddMessageBoxTool(true, SetupMsgBoxForRearm, null, OnOkMessageBoxHandler);
	}
	
	private void SetupMsgBoxForRearm(UIFormProxy proxy, UIEventArgs args) 
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;
		// The object name is the localised shop item for its "class_id" property, or the raw
		// "Name" when no localisation exists.
		var id = "shop_item_" + SelectedObject.Properties["class_id"].ToString();
		
		string objectName = L10N.GetLocalizedL10NInfo(id);
		objectName = string.IsNullOrEmpty(objectName) ? SelectedObject.Properties["Name"].ToString() : objectName;
		
		var messageBody = string.Format(GlobalConstants.DialogStrings.RearmFormat, TextHelper.ToDigitNumber(_rearmCost), 
			L10N.GetPluralOfResorceTypeEnum(_rearmCost, _rearmRes), objectName);
		
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesClose, 
			GlobalConstants.DialogStrings.Rearm,
			messageBody, 
			"rearm"
		);
		form.SetupYesButtonCost<CostValueType>(new CostValueType(_rearmCost, _rearmRes));
	}
	
	private void OpenRearmAll()
	{
		AddMessageBoxTool(true, SetupMsgBoxForRearmAll, null, OnOkMessageBoxHandler);
	}
	
	private void SetupMsgBoxForRearmAll(UIFormProxy proxy, UIEventArgs args) 
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;
		
		// The total and resource come from the last RearmAllButtonUpdate pass over the view's
		// bombs.
		var messageBody = string.Format(GlobalConstants.DialogStrings.RearmAllormat, 
			TextHelper.ToDigitNumber(_rearmAllCost), L10N.GetPluralOfResorceTypeEnum(_rearmAllCost, _rearmAllResource));
		
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesClose, 
			GlobalConstants.DialogStrings.Rearm,
			messageBody, 
			"rearm_all"
		);
		form.SetupYesButtonCost<CostValueType>(new CostValueType(_rearmAllCost, _rearmAllResource));
	}
	
	private void OpenReclaim() 
	{
		// Reclaim is confirmed through YesHandler, not through the OK handler used by the cost
		// dialogs.
		AddMessageBoxTool(true, SetupMsgBoxForReclaim, null, YesHandler);
	}
	
	private void SetupMsgBoxForReclaim(UIFormProxy proxy, UIEventArgs args) 
	{
		// The dialog is left empty when the object is not a statue or has no current statue.
		var statue = SelectedObject as Statue;
		if(statue == null) 
		{
			return;
		}
		var currentStatue = statue.GetCurrentStatue();
		if(currentStatue == null) 
		{
			return;
		}
		
		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;

		string messageBody = string.Format(GlobalConstants.DialogStrings.ReclaimMessageFormat, 
			L10N.GetPluralOfCrystalTypeEnum(currentStatue.ReclaimCrystal.Value, currentStatue.ReclaimCrystal.Type, false, false));
		
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesNoClose, 
			GlobalConstants.DialogStrings.ReclaimTitle,
			messageBody, 
			"statue_reclaim"
		);
		// The yes button shows the crystals that reclaiming returns.
		form.SetupYesButtonCost<CrystalCost>(currentStatue.ReclaimCrystal, true, TextAnchor.MiddleCenter, false);
	}
	
	private void OpenReload() 
	{
		AddMessageBoxTool(true, SetupMsgBoxForReload, null, OnOkMessageBoxHandler);
	}
	
	private void SetupMsgBoxForReload(UIFormProxy proxy, UIEventArgs args) 
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;
		var modelName = L10N.GetLocalizedL10NInfo("shop_item_" + SelectedObject.ClassId);
		var unitNameSource = string.IsNullOrEmpty(modelName) ? SelectedObject.Properties["Name"].ToString() : modelName;
		string text = string.Format(GlobalConstants.DialogStrings.ReloadFormat, TextHelper.ToDigitNumber(_reloadCost), 
			L10N.GetPluralOfResorceTypeEnum(_reloadCost, _reloadRes), unitNameSource);
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesClose, 
			GlobalConstants.DialogStrings.Reload,
			text, 
			"reload"
		);
		form.SetupYesButtonCost<CostValueType>(new CostValueType(_reloadCost, _reloadRes));
	}

	private void ProcessRotate() {
		RotateObjAction rotateAction = new RotateObjAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		// In base edit mode the rotation goes through the editor tool and the visuals update at
		// once; otherwise it is executed with checks, and the visuals update in AfterRotateCb.
		if(this._mode == SelectMode.EditBase) 
		{
			ApplyAllowedActionInBaseEditMode(rotateAction);
			UpdateRotationAfterRotateAction();
		}
		else
		{
			ExecuteActionWithChecksAndPrompts(rotateAction, AfterRotateCb);
		}
	}
	
	private void ApplyAllowedActionInBaseEditMode(ActionBase action)
	{
		var baseEditorTool = View.ActiveTool as BaseEditorTool;
		
		// Without an active editor tool, this tool closes itself instead of applying the action.
		if(baseEditorTool == null)
		{
			Destroy();
			return;
		}
		
		baseEditorTool.ApplyAllowedAction(action, SelectedObject.ObjectId.ToString());		
	}
	
	private void AfterRotateCb(object param)
	{
		View.SendActions();
		UpdateRotationAfterRotateAction();
	}

	private void UpdateRotationAfterRotateAction()
	{
		// The rings are rebuilt so their angle follows the object's new forward angle.
		RunRadiusDeselect();
		RunRadiusSelect();
		SelectedObject.CheckSpecialSelectedEffect();
		// The model's rotation is updated only when the object's real state is normal, or for
		// statues and heroplaces.
		if(SelectedObject.RealStateIsNormal() ||
			SelectedObject as Statue != null ||
			SelectedObject as HeroplaceBuilderMapObject != null) 
		{
            SelectedObject.UpdateRotation();
		}
	}

	private void ProcessBoost() 
	{
		string caption = string.Empty;
		string text = string.Empty;
		// The question text depends on the object's classes: collectors name the boosted resource,
		// while factories, ships and heroplaces show the boost speed. Other objects get an empty
		// text and caption.
		if(System.Array.IndexOf(SelectedObject.Classes, "collector") != -1)
		{
			text = string.Format(GlobalConstants.DialogStrings.ExtractorBoostQuestionFormat, L10N.GetPluralOfResorceTypeEnum(int.MaxValue, _boostResource, true, true), FormUtility.FormatSecondsTwoMaxNoZeros(_boostTime, true, true));
		}
		else if(System.Array.IndexOf(SelectedObject.Classes, "factory") != -1 || 
			    System.Array.IndexOf(SelectedObject.Classes, "new_factory") != -1 || 
			    System.Array.IndexOf(SelectedObject.Classes, "ship") != -1) 
		{
			text = L10N.GetPluralized(GlobalConstants.DialogStrings.FactoryBoostQuestionFormat, new string[]{_boostSpeed.ToString(), FormUtility.FormatSecondsTwoMaxNoZeros(_boostTime, true, true)});
		}
		else if(SelectedObject.IsHeroplace()) {
			caption = GlobalConstants.DialogStrings.BoostHealingRateTitle;
			text = L10N.GetPluralized(GlobalConstants.DialogStrings.HeroplaceBoostQuestionFormat, new string[]{_boostSpeed.ToString(), FormUtility.FormatSecondsTwoMaxNoZeros(_boostTime, true, true)});
		}
		
		BoostAction boostAction = new BoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		ExecuteBoostActionWithPrompt(boostAction, text, UpdateBoostButton, null, caption);
	}
	
	private void OpenStatueBoost()
	{
		AddMessageBoxTool(true, SetupMsgBoxForStatueBoost, null, OnOkMessageBoxHandler);
	}
	
	private void SetupMsgBoxForStatueBoost(UIFormProxy proxy, UIEventArgs args) 
	{
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;

		string messageBody = string.Format(GlobalConstants.DialogStrings.StatueBoostFormat, FormUtility.FormatSecondsTwoMaxNoZeros(_statueBoostTime, true, true));
		
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesClose, 
			GlobalConstants.DialogStrings.StatueBoostTitle,
			messageBody,
			"statue_boost"
		);
		form.SetupYesButtonCost<CrystalCost>(_statueBoostResource);
	}
	
	private void ProcessFinishProductionNow() 
	{
		if(IsMoving) 
		{
			return;
		}

		FinishProductionNow finishNowAction = new FinishProductionNow(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		ExecuteFinishProductionNowWithPrompt(finishNowAction);
	}
	
	private void OpenCancelDialog() 
	{
		if(IsMoving) 
		{
			return;
		}

		string text = string.Empty;
		if(System.Array.IndexOf(SelectedObject.Classes, "obstacle") != -1) 
		{
			// The caption, message and parameter are packed into the event args in that order and
			// unpacked again by SetupMsgBoxForCancelDialog.
			AddMessageBoxTool(true, SetupMsgBoxForCancelDialog, new UIEventArgsWithObjects(null, 
			          new object[]{GlobalConstants.DialogStrings.CancelGatheringQuestion, 
			                       GlobalConstants.DialogStrings.CancelGatheringingWarning, 
			                       "cancel"}), YesHandler);
		} 
		else if(SelectedObject.GetObjectType() == MapObjectType.Heroplace) 
		{
			var name = GetLocalizedName();
			text = string.Format(GlobalConstants.DialogStrings.CancelHeroUpgradeMessageFormat, name);
			AddMessageBoxTool(true, SetupMsgBoxForCancelDialog, new UIEventArgsWithObjects(null, 
			          new object[]{GlobalConstants.DialogStrings.CancelHeroUpgradeTitle, 
			                       text, 
			                       "cancel"}), YesHandler);	
		}
		else if(System.Array.IndexOf(SelectedObject.Classes, "upgrade") != -1)
		{
			var name = GetLocalizedName();
			text = string.Format(GlobalConstants.DialogStrings.CancelUpgradeWarningFormat, name);
			AddMessageBoxTool(true, SetupMsgBoxForCancelDialog, new UIEventArgsWithObjects(null, 
			          new object[]{GlobalConstants.DialogStrings.CancelUpgradeQuestion, 
			                       text, 
			                       "cancel"}), YesHandler);
		}
		else 
		{
			var name = GetLocalizedName();
			text = string.Format(GlobalConstants.DialogStrings.CancelBuildingWarningFormat, name);
			AddMessageBoxTool(true, SetupMsgBoxForCancelDialog, new UIEventArgsWithObjects(null, 
			          new object[]{GlobalConstants.DialogStrings.CancelBuildingQuestion, 
			                       text, 
			                       "cancel"}), YesHandler);
		}
	}
	
	private void SetupMsgBoxForCancelDialog(UIFormProxy proxy, UIEventArgs args) 
	{
		string caption, text, param;
		if(!UIEventArgsWithObjects.GetMessageBoxArguments(args, out caption, out text, out param)) {
			return;
		}
		
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) {
			return;
		}

		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesNoClose, caption, text, param);
	}

	private string GetLocalizedName() 
	{
		// The name is looked up from the config item for the object's code, using the localised
		// shop item first and the config "Name" as fallback.
		var say = LibProcessor.GetConfigItemByCode(SelectedObject.Code);
		string objectName = L10N.GetLocalizedL10NInfo("shop_item_" + DictionaryUtils.GetValueOrDefault(say, "class_id", string.Empty).ToString());
		objectName = string.IsNullOrEmpty(objectName) ? DictionaryUtils.GetValueOrDefault(say, "Name", string.Empty).ToString() : objectName;
		return objectName;
	}
	
	private void OpenSellDialog() 
	{
		AddMessageBoxTool(true, SetupMsgBoxForSell, null, YesHandler);
	}
	
	private void SetupMsgBoxForSell(UIFormProxy proxy, UIEventArgs args) 
	{
		// During placement the sell dialog is left without a message.
		if(IsMoving) 
			return;
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) 
			return;
		string messageBody = string.Empty;
		SellAction sellAction = new SellAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		var error = sellAction.Execute(true, true, true, true);
		// The message is filled only when selling evaluates without error. Without a sell cost
		// from the action, it shows 0 of the build resource.
		if(string.IsNullOrEmpty(error)) 
		{
			var sellCost = 0;
			var sellResource = ResourceType.none;
			if(sellAction.SellCost != null) {
				sellCost = sellAction.SellCost.Value;
				sellResource = sellAction.SellCost.Type;
			} 
			else {
				sellCost = 0;
				sellResource = (ResourceType)System.Enum.Parse(typeof(ResourceType), SelectedObject.Properties["BuildResource"].ToString());
			}
			
			var objectName = L10N.GetLocalizedL10NInfo("shop_item_" + SelectedObject.Properties["class_id"].ToString());
			objectName = string.IsNullOrEmpty(objectName) ? DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "Name", string.Empty).ToString() : objectName;
			messageBody = string.Format(GlobalConstants.DialogStrings.SellFormat, objectName, TextHelper.ToDigitNumber(sellCost), L10N.GetPluralOfResorceTypeEnum(sellCost, sellResource));
			form.SetMessage(
				UIFormMessageBox.ButtonsSetup.YesNoClose, 
				GlobalConstants.DialogStrings.SellQuestion,
				messageBody, 
				"sell"
			);
		}
	}

	private void OpenResearch() {
		if(IsMoving) {
			return;
		}
		CameraCallbacksHere = false;
		RemoveChildTool();
		var tool = new LaboratoryResearchTool(View, SelectedObject);
		tool.SetupTool();
		AddChildTool(tool);
	}
	
	private void OpenEditMode() {
		// Edit mode opens as a child tool only after the login check passes.
		if(!OpenLoginCheck()) {
			return;	
		}
		var selectTool = new SelectBaseTool(View, false, true);
		selectTool.SetupTool();
		AddChildTool(selectTool);
	}
	
	private void OpenSwitchDialog() 
	{
		if(IsMoving && this._mode != SelectMode.EditBase) 
		{
			return;
		}
		string objectName = L10N.GetLocalizedL10NInfo(string.Format("shop_item_{0}", SelectedObject.ClassId.ToString()));
		objectName = string.IsNullOrEmpty(objectName) ? DictionaryUtils.GetValueOrDefault(SelectedObject.Properties, "Name", string.Empty).ToString() : objectName;
		
		// The question offers the opposite of the current state. For example, a heroplace that is
		// not defending is asked whether to switch on, and a prismatic ray with multitargeting off
		// is asked about multitargeting.
		if(SelectedObject is HeroplaceBuilderMapObject) {
			var heroplace = SelectedObject as HeroplaceBuilderMapObject;
			var isDefense = heroplace.IsDefendState();
			AddMessageBoxTool(true, SetupMsgBoxForSwitchDialog, new UIEventArgsWithObjects(null, 
					new object[]{!isDefense ? GlobalConstants.DialogStrings.SwitchOnQuestion : GlobalConstants.DialogStrings.SwitchOffQuestion, 
			                     !isDefense ? GlobalConstants.DialogStrings.SwitchOnMessage : GlobalConstants.DialogStrings.SwitchOffMessage,
								 "switch"}), YesHandler);
		} else if (SelectedObject is IonCannon) {
			var cannon = SelectedObject as IonCannon;
			var canAll = cannon.CanAttackAll();
			AddMessageBoxTool(true, SetupMsgBoxForSwitchDialog, new UIEventArgsWithObjects(null, 
					new object[]{!canAll ? GlobalConstants.DialogStrings.SwitchAllTargetsQuestion : GlobalConstants.DialogStrings.SwitchGroundTargetsQuestion, 
			                     !canAll ? GlobalConstants.DialogStrings.SwitchAllTargetsMessage : GlobalConstants.DialogStrings.SwitchGroundTargetsMessage,
								 "switch"}), YesHandler);
		} else if (SelectedObject is TrapWithUnitsBattleMapObject) {
			var cannon = SelectedObject as TrapWithUnitsBattleMapObject;
			var canAir = cannon.CanAttackAir();
			AddMessageBoxTool(true, SetupMsgBoxForSwitchDialog, new UIEventArgsWithObjects(null, 
					new object[]{!canAir ? GlobalConstants.DialogStrings.SwitchTrapAirTargetsQuestion : GlobalConstants.DialogStrings.SwitchTrapGroundTargetsQuestion, 
			                     !canAir ? GlobalConstants.DialogStrings.SwitchTrapAirTargetsMessage : GlobalConstants.DialogStrings.SwitchTrapGroundTargetsMessage,
								 "switch"}), YesHandler);
		} else if (SelectedObject is PrismaticRay) {
			var cannon = SelectedObject as PrismaticRay;
			var singleTarget = cannon.IsMultitargetingEnabled();
			AddMessageBoxTool(true, SetupMsgBoxForSwitchDialog, new UIEventArgsWithObjects(null, 
					new object[]{!singleTarget ? GlobalConstants.DialogStrings.SwitchMultitargetQuestion : GlobalConstants.DialogStrings.SwitchSingletargetQuestion, 
			                     !singleTarget ? GlobalConstants.DialogStrings.SwitchMultitargetMessage : GlobalConstants.DialogStrings.SwitchSingletargetMessage,
								 "switch"}), YesHandler);

		}
	}
	
	private void SetupMsgBoxForSwitchDialog(UIFormProxy proxy, UIEventArgs args) {
		string caption, text, param;
		if(!UIEventArgsWithObjects.GetMessageBoxArguments(args, out caption, out text, out param)) {
			return;
		}
		
		var form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form == null) {
			return;
		}
		
		form.SetMessage(
			UIFormMessageBox.ButtonsSetup.YesNoClose, caption, text, param);
	}
	
	protected override void SendRequestDonate(object obj) 
	{
		// Opens the donation request input; both apply and cancel then refresh the request button.
		AddSquadDonateRequestTool(false, SetupFormInputForSendRequestDonate, null, MessageInputApplyHandler, MessageInputCancelHandler);
	}
	
	private void SetupFormInputForSendRequestDonate(UIFormProxy proxy, UIEventArgs args) 
	{
		var inputForm = proxy.GetFormInstance<UIFormMessageInputYesNo>();
		if(inputForm != null) 
		{
			inputForm.SetupForm(GlobalConstants.FormSelectedObjectConstants.RequestNowTitle, GlobalConstants.DialogStrings.Ok, GlobalConstants.DialogStrings.Cancel, GlobalConstants.DialogStrings.NeedsReinforcementUnits,
				null, true, true, ConfigConstants.chat_message_max_chars, false, null, false, 0, false);
		}
	}
	
	public void ActionClickedHandler(UIEventArgs args) 
	{
		// Clicks are ignored while any child tool is open, so only one dialog or sub-tool is
		// active at a time.
		if(ChildTool != null) 
		{
			return;
		}
		
		var actionArgs = ((UIEventArgsWithObj)args);
		var param = actionArgs.param.ToString();
		if(param == "collect") 
		{
			ProcessCollect();
		} 
		else if(param == "squad")  
		{
			OpenSquad();
		}
		else if(param == "move") 
		{
			// Entering placement from the button resets the grab offset and does not ignore the
			// first raycast, so the next tap places the object.
			if(!IsMoving) 
			{
				RemoveChildTool();
				IsMoving = true;
				_distanceToCenterOfObject = Vector3.zero;
				_firstHitInsideObject = false;
				_firstRaycastInMovingState = false;
			}
		} 
		else if(param == "info") 
		{
			OpenInfo();
		} 
		else if(param == "request") 
		{
			// A reinforcement request is refused while the object is being placed.
			if(IsMoving) 
			{
				return;
			}
			ReinforcementRequest(this.SelectedObject);
		} 
		else if(param == "reinforce") 
		{
			OpenReinforce();
		} 
		else if(param == "order") 
		{
			OpenOrder();
		} 
		else if(param == "upgrade_now") 
		{
			ProcessUpgradeNow();
		}
		else if(param == "upgrade") 
		{
			OpenUpgrade();
		}
		else if(param == "upgrade2") 
		{
			OpenUpgrade(true);
		}
		else if(param == "create") 
		{
			OpenTechLab();
		}
		else if(param == "refuse") 
		{
			RefuseMoving();
		} 
		else if(param == "delete") 
		{
			DeleteObject();
		} 
		else if(param == "accept") 
		{
			MoveObject();
		} 
		else if(param == "select_row") 
		{
			SelectRowOfWalls();
		} 
		else if(param == "finish_now") 
		{
			ProcessFinishNow();
		} 
		else if(param == "gather") 
		{
			ProcessGather();
		} 
		else if(param == "repair") 
		{
			ProcessRepair();
		} 
		else if(param == "recharge") 
		{
			OpenRechargeDialog();
		} 
		else if(param == "recharge_all") 
		{
			OpenRechargeAllDialog();
		} 
		else if(param == "rearm") 
		{
			OpenRearm();
		} 
		else if(param == "rearm_all") 
		{
			OpenRearmAll();
		}
		else if(param == "statue_reclaim") 
		{
			OpenReclaim();
		}
		else if(param == "reload") {
			OpenReload();
		}
		else if(param == "boost") 
		{
			ProcessBoost();
		}
		else if(param == "rotate") 
		{
			ProcessRotate();
		}
		else if(param == "statue_boost") 
		{
			OpenStatueBoost();
		}
		else if(param == "finish_production_now") 
		{
			ProcessFinishProductionNow();
		}
		else if(param == "cancel") 
		{
			OpenCancelDialog();
		} 
		else if(param == "sell") 
		{
			OpenSellDialog();
		}
		else if(param == "upgrade_unit")
		{
			OpenResearch();
		}
		else if(param == "switch") 
		{
			OpenSwitchDialog();
		} 
		else if(param == "edit_base") {
			OpenEditMode();
		}
	}
	
	private void RearmAllCallback(object nextIndex) 
	{
		BuilderMapView view = View as BuilderMapView;
		if(view == null) 
		{
			return;
		}
		// The argument is not used; the view runs the rearm for all bombs.
		view.RunRearmAll();
	}

	private void RefuseMoving() 
	{
		// The model returns to the stored position before placement ends, so the setter lowers the
		// object where it stood.
		SelectedObject.SyncModelPositionWithPosition();
		IsMoving = false;
		
		UpdateSelections();
		// In base edit mode, refusing also closes the tool. The object is captured first, so the
		// editor can refresh it after Destroy.
		if(this._mode == SelectMode.EditBase) {
			var baseTool = View.ActiveTool as BaseEditorTool;
			var obj = SelectedObject;
			Destroy();
			if(baseTool != null) 
			{
				baseTool.ResetObjectsStates();
				baseTool.RefreshDeletedAndScroll(obj);
				baseTool.RefreshSelectObjectHint();
			}
		}
	}
	
	/// <summary>
	/// Puts the plane and rings back on the object's stored position; the plane check also
	/// re-enables accept there.
	/// </summary>
	private void UpdateSelections() 
	{
		Vector3 destination = SelectedObject.GetFixedPosition();
		UpdateRadiusSelection(destination);
		UpdateObjectSelectionPlane(destination, SelectedObject.Position);
	}

	private void DeleteObject() 
	{
		// Deleting is handled only in base edit mode; the object is marked deleted in the editor
		// after this tool is destroyed.
		if(this._mode == SelectMode.EditBase) {
			var baseTool = View.ActiveTool as BaseEditorTool;
			if(baseTool != null) 
			{
				var deletedObject = SelectedObject;
				Destroy();
				baseTool.ResetObjectsStates();
				baseTool.MarkDeleted(deletedObject, true, true);
				baseTool.RefreshDeletedAndScroll();
				baseTool.RefreshSelectObjectHint();
			} 
			else 
			{
				Destroy();
			}
		}
	}

	private void OnTouchDownHandler(Vector3 hit) 
	{
		if(CameraCallbacksCheck() == false) {
			return;
		}
		
		// A touch inside the object's footprint stores the offset from that cell to the
		// destination, so a following drag moves the object; a touch outside clears it. For
		// example, a destination of (10,0,12) touched at cell (9,11) stores (1,0,1).
		Int2 intPos = Int2.CreateFromFloat(hit.x, hit.z);
		Int2 objectPos = this.SelectedObject.DestinationXZ.ToInt2_XZ();
		
		_dragHappened = false;
		
		if(MapObject.CoordIsInsideObject(objectPos, intPos, SelectedObject.Width, SelectedObject.Height, false)) 
		{
			_firstHitInsideObject = true;
			_distanceToCenterOfObject = SelectedObject.DestinationXZ - intPos.ToVector3_XZ();
		} 
		else 
		{
			_firstHitInsideObject = false;
			_distanceToCenterOfObject = Vector3.zero;
		}
	}
	
	private void OnRaycastHit(Vector3 hit) 
	{	
		// Only raycasts during placement move the object.
		if(CameraCallbacksCheck() == false || IsMoving == false) 
			return;
		
		Int2 intPos = Int2.CreateFromFloat(hit.x, hit.z);
		Int2 objectPos = this.SelectedObject.DestinationXZ.ToInt2_XZ();
		
		// The first raycast after placement starts is ignored.
		if(this._firstRaycastInMovingState)
		{
			this._firstRaycastInMovingState = false;
			return;
		}
		
		// After a plain tap, the tapped cell is checked against nearby positions and the object
		// moves there at once. The object cell is then set to the tap cell, so the drag step below
		// is skipped.
		if(!this._dragHappened) 
		{
			if(CheckBounds(intPos, SelectedObject))
			{
				intPos = CheckAroundPositions(intPos, SelectedObject);
				Vector3 destination = MapObject.GetFixedPosition(intPos, SelectedObject.Width, SelectedObject.Height);
				SelectedObject.SetDestinationXZ(destination);
				UpdateObjectSelectionPlane(destination, intPos);
				UpdateRadiusSelection(destination);
			}
			objectPos = intPos;
		}
	
		// A cell outside the map shows a message and plays the denied sound instead of moving.
		if(!CheckBounds(intPos, SelectedObject)) 
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
			MapView.PlaySound2D("buildings", "placed_denied");
			return;
		}
		
		if(!objectPos.Equals(intPos)) 
		{
			var hitPos = intPos.ToVector3_XZ();
			// After a drag, the stored grab offset is added, so the object keeps its position
			// relative to the finger.
			if(this._dragHappened) 
			{
				hitPos = intPos.ToVector3_XZ() + _distanceToCenterOfObject;
			}
			Int2 pos2 = Int2.CreateFromFloat(hitPos.x, hitPos.z);
			
			if(!CheckBounds(pos2, SelectedObject)) 
			{
				ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
				MapView.PlaySound2D("buildings", "placed_denied");
				return;
			}
			Vector3 destination = MapObject.GetFixedPosition(pos2, SelectedObject.Width, SelectedObject.Height);
			SelectedObject.SetDestinationXZ(destination);
			UpdateObjectSelectionPlane(destination, pos2);
			UpdateRadiusSelection(destination);
		}
	}
	
	/// <summary>
	/// Confirms the placement. The object must be inside the bounds, and its new rectangle may
	/// contain no object other than itself. In base edit mode the editor positions it; otherwise an
	/// unchanged cell just ends placement, and a new cell sends a move action.
	/// </summary>
	private void MoveObject() 
	{
		Int2 newPos = this.SelectedObject.DestinationXZ.ToInt2_XZ();
		if(!CheckBounds(newPos, this.SelectedObject)) 
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.OutOfBounds, MessageDetailsType.Normal);
			MapView.PlaySound2D("buildings", "placed_denied");
			return;
		}
		
		Int2 rectStart, rectEnd;
		SelectedObject.GetRect(newPos, out rectStart, out rectEnd);
		List<MapObject> found = View.FindObjectsForRect(rectStart, rectEnd);
		// Overlap check: finding nothing, or finding only the selected object itself, allows the
		// move.
		if(found.Count != 0 && (found.Count != 1 || found[0] != this.SelectedObject)) 
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.CanNotMoveHere, MessageDetailsType.Normal);
			MapView.PlaySound2D("buildings", "placed_denied");
		}
		else 
		{
			if(this._mode == SelectMode.EditBase) {
				var baseTool = View.ActiveTool as BaseEditorTool;
				if(baseTool == null) 
				{
					Destroy();
					return;
				}
				var obj = this.SelectedObject;
				this.Destroy();
				// This tool is destroyed before the editor places the object, so the editor's
				// refresh starts from a closed selection.
				baseTool.PositionObject(obj, newPos, true);
				baseTool.RefreshSelectObjectHint();
				IsMoving = false;
			}
			else 
			{
				if(newPos == this.SelectedObject.Position) 
				{
					ResetMoving();
				} 
				else 
				{
					MoveAction moveAction = new MoveAction(
						SelectedObject.Code, 
						SelectedObject.ObjectId,
						newPos.x,
						newPos.y
					);
					if(this.ExecuteAction(moveAction)) 
					{
						View.SendActions();
						IsMoving = false;
						// After a successful move, the next placement ignores its first raycast
						// again.
						_firstRaycastInMovingState = true;
					}
				}
			}
		}
	}
	
	private void ResetMoving() 
	{
		SelectedObject.SyncModelPositionWithPosition();
		IsMoving = false;
		_firstRaycastInMovingState = true;
	}

	private void OnDragHandler(Vector3 hit) 
	{
		if(CameraCallbacksCheck() == false) {
			return;
		}
		
		// Only a drag that started inside the object moves it; other drags leave the camera free
		// to pan.
		if(IsMoving && _firstHitInsideObject) 
		{
			_dragHappened = true;
			
			// The object's centre (touch plus offset) is clamped between the map borders, less
			// half the size; an odd size takes one extra cell off the high side. For width 3, the
			// half is 1 and the remainder 1, so x ranges from left border plus offset plus 1 up to
			// size minus right border plus offset minus 2.
			int halfWidth = SelectedObject.Width / 2;
			int ost = SelectedObject.Width % 2;
			int halfHeight = SelectedObject.Height / 2;
			int ost2 = SelectedObject.Height % 2;

			hit.x = Mathf.Clamp(hit.x + _distanceToCenterOfObject.x,
							MapView.LeftOuterBorder + MapView.MapOffset + halfWidth, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfWidth - ost) 
							- _distanceToCenterOfObject.x;
			hit.z = Mathf.Clamp(hit.z + _distanceToCenterOfObject.z,
							MapView.LeftOuterBorder + MapView.MapOffset + halfHeight, MapView.MapSize - MapView.RightOuterBorder + MapView.MapOffset - halfHeight - ost2) 
							- _distanceToCenterOfObject.z;
			
			// The clamped touch is snapped to a cell, the grab offset is added back, and the
			// result is snapped again to get the target cell.
			Int2 tempIntPos = Int2.CreateFromFloat(hit.x, hit.z);
			Vector3 tempHitPos = tempIntPos.ToVector3_XZ() + _distanceToCenterOfObject;
			Int2 intPos = Int2.CreateFromFloat(tempHitPos.x, tempHitPos.z);
			
			if(CheckBounds(intPos, SelectedObject))
			{
				Vector3 destination = MapObject.GetFixedPosition(intPos, SelectedObject.Width, SelectedObject.Height);
				SelectedObject.SetDestinationXZ(destination);
				UpdateObjectSelectionPlane(destination, intPos);
				UpdateRadiusSelection(destination);
			}
		}

		if(MonoSingleton<GameCamera>.isInstantinated) 
		{
			// Camera dragging is turned off while the object itself is being dragged, and back on
			// for every other drag.
			MonoSingleton<GameCamera>.instance.dragControl.CameraDrag = !(IsMoving && _firstHitInsideObject);
		}
	}
	
	private void OnStationaryHandler(Vector3 hit) 
	{
		// A long press on the object starts placement, but only when the object allows "move" and
		// placement is not already active.
		if(CameraCallbacksCheck() == false || IsMoving) 
		{
			return;
		}

		if(!_availableActions.Contains("move")) 
		{
			return;
		}
		
		Int2 intPos = Int2.CreateFromFloat(hit.x, hit.z);
		if(this.SelectedObject == FindObjectForPosition(intPos)) 
		{
			IsMoving = true;
		}
	}

	/// <summary>
	/// Undoes what selection set up: the init job, the chess view, both plates, a highlight for
	/// this class and the camera drag lock. It clears Selected unless all jobs are being stopped,
	/// closes a buy-for-spice prompt, and returns the plane and rings.
	/// </summary>
	public void ClearTool(bool stopAllJobs) 
	{
		JobHelper.kill_job(_initJob);
		
		if(_mode != SelectMode.EditBase)
		{
			var chessViewController = SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController();
			if(chessViewController != null) 
			{
				chessViewController.HideChess(true);
			}
		}
		
		
		if(SubsystemMgrBase<SelectRepairPlateRenderMgr>.Initialized)
		{
			SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.Hide(true);
		}

		if(SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.Initialized)
		{
			SubsystemMgrBase<IncreaseDamagePlateRenderMgr>.instance.Hide(true);
		}
		
		if(SelectedObject.ClassId == View.HighlightClassId)
		{
			View.ResetHighlightClassAndAction();
		}
		
		if(MonoSingleton<GameCamera>.isInstantinated) 
		{
			MonoSingleton<GameCamera>.instance.dragControl.CameraDrag = true;
		}

		if(CheckSingletons() && stopAllJobs == false)
		{
            SelectedObject.Selected = false;
		}
		RemoveBuyForSpiceTool();
		SelectedObject.SetDefaultLayer();
		// An object still lifted outside edit mode is returned to its stored position and lowered.
		if(IsMoving && this._mode != SelectMode.EditBase) 
		{
			SelectedObject.SyncModelPositionWithPosition();
			SelectedObject.LiftDownWithSound();
		}
		DestroySelections(stopAllJobs);
	}

	public override void Destroy(bool stopAllJobs = false) 
	{
		// The guard makes repeated Destroy calls do nothing after the first.
		if(_isDestroying)
		{
			return;
		}
		
		ClearTool(stopAllJobs);
		base.Destroy();
	}
	
	protected override void OnChildRemoved() 
	{
		// Once a child tool closes, camera callbacks come back only if the object is still being
		// placed.
		CameraCallbacksHere = IsMoving;
		if(this.SelectedObject is SquadBuilderMapObject 
			&& !((BuilderMapView)View).Destroying) {
			UpdateRequestReinforcementTimeCounter();
		}
		
		base.OnChildRemoved();
	}

	private void DestroySelections(bool stopAllJobs = false) 
	{
		DestroySelection();
		RunRadiusDeselect();
	}

	private void OnOkMessageBoxHandler(UIEventArgs args) 
	{
		string param;
		// OK handler for the cost dialogs; the box's parameter string picks the action to run.
		if(!UIEventArgsWithObj.GetParamString(args, out param)) {
			return;
		}
		
		if(param == "recharge") 
		{
			ProcessRecharge();
		} 
		else if(param == "recharge_all") 
		{
			ProcessRechargeAll();
		} 
		else if(param == "rearm") 
		{
			ProcessRearm();
		} 
		else if(param == "rearm_all") 
		{
			ProcessRearmAll();
		}
		else if(param == "reload") {
			ProcessReload();
		}
		else if(param == "statue_boost") 
		{
			ProcessStatueBoost();
		}
		else if(param == "upgrade_now") 
		{
			// Confirming upgrade-now sets the static flag, so later upgrade-now clicks skip this
			// dialog.
			_upgradeNowAndDoNotAsk = true;
			ProcessUpgrade();
		}
	}
	
	private void ProcessRecharge() 
	{
		RechargeAction rechargeAction = new RechargeAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		ExecuteActionWithChecksAndPrompts(rechargeAction, RechargedCallback);
	}
	
	private void ProcessRechargeAll() 
	{
		RechargeAllAction rechargeAllAction = new RechargeAllAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		ExecuteActionWithChecksAndPrompts(rechargeAllAction, RechargedCallback);
		// The state handler runs straight after the request is issued, without waiting for the
		// recharge callback.
		StateChangedHandler();
	}
	
	private void ProcessRearm() 
	{
		RearmAction rearmAction = new RearmAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		ExecuteActionWithChecksAndPrompts(rearmAction);
	}
	
	private void ProcessRearmAll() 
	{
		// Any shortfall in minerals or uranium is bought with spice before rearming all. For
		// example, a total of 500 minerals with 320 in stock buys 180. Without a shortfall, the
		// rearm runs at once.
		int buyRes = 0;
		if(_rearmAllResource == ResourceType.minerals && _rearmAllCost > MonoSingleton<UserInfo>.instance.minerals) 
		{
			buyRes = _rearmAllCost - MonoSingleton<UserInfo>.instance.minerals;
		} 
		else if(_rearmAllResource == ResourceType.uranium && _rearmAllCost > MonoSingleton<UserInfo>.instance.uranium) 
		{
			buyRes = _rearmAllCost - MonoSingleton<UserInfo>.instance.uranium;
		}
		if(buyRes > 0) 
		{
			BuyResourceForSpiceAction buyAction = new BuyResourceForSpiceAction(_rearmAllResource, buyRes);
			ExecuteBuyResourceAmountWithPrompt(buyAction, RearmAllCallback, 0);
		} 
		else 
		{
			RearmAllCallback(0);
		}
	}
	
	private void ProcessReload() 
	{
		ReloadAction reloadAction = new ReloadAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		ExecuteActionWithChecksAndPrompts(reloadAction, ReloadCallback);
	}
	
	private void ProcessStatueBoost()
	{
		StatueBoostAction statueBoostAction = new StatueBoostAction(SelectedObject.Code, SelectedObject.State, SelectedObject.ObjectId);
		if(ExecuteAction(statueBoostAction)) 
		{
			View.SendActions();
			// A successful statue boost rebuilds the actions, because the statue's boost state has
			// changed.
			UpdateAvailableActions();
		}
	}

	private void ProcessUpgrade() 
	{
		// The tutorial highlight is cleared before upgrading.
		View.ResetHighlightClassAndAction();
		UpgradeObject(SelectedObject, false, AfterUpgradeCallback);
	}
	
	private void AfterUpgradeCallback(object obj)
	{
		View.SendActions();
		if(SelectedObject.GetObjectType() == MapObjectType.Wall)
		{
			// Walls get an explicit state-changed call after an upgrade.
			SelectedObject.OnStateChanged();
		}
	}

	private void ReloadCallback(object obj) 
	{
		View.SendActions();
		UpdateAvailableActions();
		TowerWithLimitedShots limitedTowerObj = SelectedObject as TowerWithLimitedShots;
		if(limitedTowerObj != null) {
			// The tower's fill display is updated after a reload.
			limitedTowerObj.UpdateFillLevelBySelectTool();
		}
	}
	
	private void DestroySelection() 
	{
		// The plane is freed and the field cleared, so CreateSelection and ClearTool can call this
		// repeatedly.
		MapObjectSelectionHelper.Instance.FreeSelection(_objectSelectionPlane);
		_objectSelectionPlane = null;
	}

	public void HighlightAction(string action) 
	{
		// Only actions the object itself lists can be highlighted. The view's highlight is set to
		// this object, the camera is moved to it, and the button is forced active.
		if(SelectedObject == null || !SelectedObject.GetAvailableActions().Contains(action))
		{
			return;
		}
		
		SetupUIForm<UIFormSelectedObject>(delegate(UIFormProxy p, UIEventArgs a) 
		{
			UIFormSelectedObject form = p.GetFormInstance<UIFormSelectedObject>();
			if(form != null) 
			{
				View.ResetHighlightClassAndAction();
				View.SetHighlightClassAndAction(SelectedObject.ClassId, action);
				View.MoveCameraToObj(SelectedObject, false);
				CheckHighlight(form, false);
			}
		}, null, true);
	}
	
	private void MessageInputApplyHandler(UIEventArgs args) 
	{
		UpdateRequestReinforcementTimeCounter();
	}
	
	public void MessageInputCancelHandler(UIEventArgs args) 
	{
		UpdateRequestReinforcementTimeCounter();
	}

	#region Boost
	
	private void CheckBoost() 
	{
	}

	#endregion
	
	#region ButtonUpdateActions
	
	private void SetReloadIconId(SelectedObjectData data) 
	{
		// The reload icon follows the reload resource, with uranium for any other value; gold ore
		// also turns the progress bar yellow.
		switch(_reloadRes) {
			case ResourceType.minerals:
				data.iconId = GlobalConstants.SelectedObjectIcons.Get("minerals");
				break;
			case ResourceType.gold_ore:
				data.iconId = GlobalConstants.SelectedObjectIcons.Get("gold_ore");
				data.progressColor = SelectedObjectData.ProgressColor.Yellow;
				break;
			case ResourceType.spice:
				data.iconId = GlobalConstants.SelectedObjectIcons.Get("spice");
				break;
			default:
				data.iconId = GlobalConstants.SelectedObjectIcons.Get("uranium");
				break;
		}
	}

	private void SetCustomAdditionalText(SelectedObjectData data, bool full) 
	{
		// A full tower with no reload cost shows no cost text.
		data.additionalText1 = _reloadCost <= 0 && (full == true) ? string.Empty : TextHelper.ToDigitNumber(_reloadCost);
		data.additionalTextStyle1 = SelectedObjectData.GetTextStyleForUserResources(_reloadRes, _reloadCost);
	}
	
	#endregion

	#region HeroplaceObject
	
	private void UpdateHeroState() 
	{ 
		if(((BuilderMapView)View).Destroying) 
		{
			return;
		}

		var heroPlaceObj = SelectedObject as HeroplaceBuilderMapObject;
		if(heroPlaceObj == null)
		{
			return;
		}

		// While a heroplace is being placed, a hero standing on the heroplace's position is sent
		// roaming to a cell shifted down along y. The shift is height/2 + height%2 - 1: height 4
		// gives 1, height 3 gives 1, and height 2 gives 0. Once the heroplace is set down, the
		// hero's state is restored.
		if(IsMoving) 
		{
			var hero = heroPlaceObj.LinkedHero as Hero;
			if(hero == null)
			{
				return;
			}

			if(this.SelectedObject.Position != hero.Position)
			{
				return;
			}
			Int2 newPos = SelectedObject.Position;
			newPos.y -= SelectedObject.Height / 2 + SelectedObject.Height % 2 - 1;
			
			hero.SetRoamingToPosition(newPos);
		} 
		else
		{
			heroPlaceObj.SetHeroState();
		}
	}

	#endregion HeroplaceObject
	
	private void RechargeAllButtonSetupOverride(SelectedObjectData data, ShipBuilderMapObject ship)
	{
		// Shows the energy the ship still needs to reach its limit, for example "+40".
		data.additionalText4 = string.Format("+{0}", TextHelper.ToDigitNumber(ship.EnergyToLimit()));
	}

	private void RechargeButtonSetupOverride(SelectedObjectData data, int charge)
	{
		data.additionalText4 = string.Format("+{0}", charge);
	}

	private void RequestNowButtonSetupOverride(SelectedObjectData data, SquadBuilderMapObject squad)
	{
		int lastRequest = squad.GetLastRequestTime();
		// int.MinValue means there is no request time, which gives an empty text; the time is
		// shown only for an active request in a normal state on a squad that is not full.
		string lastRequestTimeText = lastRequest != int.MinValue ? FormUtility.FormatSecondsTwoMaxNoZeros(lastRequest, false, true) : string.Empty;
		data.additionalText4 = !squad.HasActiveRequestAndNormalState() || squad.Full() ? string.Empty : lastRequestTimeText;
	}
}
