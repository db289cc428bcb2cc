/*
 * Drives the unit-ordering form for one factory. It opens the form, subscribes handlers to its
 * events, fills it with the units the current factory can build, and refreshes counts, costs and
 * queue icons. Refreshes come from the builder timer (at most once per half second), from factory
 * state changes, and after order, cancel and finish-now actions. Switching factories takes two
 * steps: next/previous only records a direction, and the swipe-end event then performs the switch.
 * The switch moves the StateChanged subscription to the new factory and refills the form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OrderUnitsTool : ToolBase
{

	/// <summary>
	/// Factories from the active tool's view, copied once in the constructor and sorted by x;
	/// positions in this list drive wrap-around selection and the form's FactoryIndex.
	/// </summary>
	private List<MapObject> _factories = new List<MapObject>();
	/// <summary>
	/// Factory currently shown; replaced by ResetFactory when the player swipes to another factory,
	/// so its StateChanged subscription must move with it.
	/// </summary>
	private FactoryBuilderMapObject _factoryObject;
	private bool _militaryBaseIsFull = false;
	/// <summary>
	/// Value of Time.realtimeSinceStartup at the last UpdateFormAndQueue; BuilderTimerHandler
	/// compares against it to throttle refreshes.
	/// </summary>
	private float _lastUpdateFormAndQueueTime;
	/// <summary>
	/// Set in UpdateForm from CanProduce; while true, OrderClickedHandler shows a message instead
	/// of sending an order.
	/// </summary>
	private bool _lineIsFull = false;
	/// <summary>
	/// Direction recorded by Select and added to the current factory's index when the swipe ends.
	/// </summary>
	private int selectDirection;
	private bool isSelecting;
	/// <summary>
	/// Static, so the sheet the player last opened is restored by SetupOrderUnitsForm in later
	/// instances of this tool.
	/// </summary>
	private static UIFormOrderUnits.SheetType _lastOpenedOrderUnitsSheet;

	public OrderUnitsTool (MapView view, MapObject factoryObject) : base(view)
	{
		CameraCallbacksHere = true;
		ResetFactory(factoryObject);

		// Reads the factory list from the tool that is active when this one is built, then sorts
		// it left to right; factories at x = 40, 10, 25 end up ordered 10, 25, 40.
		_factories.AddRange(View.ActiveTool.GetToolView().Factories);
		_factories.Sort((MapObject l, MapObject r) => l.Position.x.CompareTo(r.Position.x));
	}

	public void ResetFactory (MapObject factoryObject)
	{
		// Clears the tutorial arrow text left by the previous factory; UpdateTutorialHelpMessage
		// sets it again on the next form refresh.
		UIFormCursorMarker.ArrowText = string.Empty;
		_factoryObject = factoryObject as FactoryBuilderMapObject;
	}

	protected override void OnChildRemoved ()
	{
		// No refresh while the view itself is being torn down.
		if ((View as BuilderMapView).Destroying)
		{
			return;
		}
		// StateChanged and timer refreshes are skipped while a child tool is open, so a full
		// refresh runs once the child is gone.
		UpdateFormAndQueue(true);

		base.OnChildRemoved();
	}

	public override void AddForm (string type)
	{
		// Order units form
		if (type == typeof(UIFormOrderUnits).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormOrderUnits));
			AddFormProxy(formProxy);
			formProxy.SetupForm(true);

			// Handlers and saved settings are applied first, then ResetupForm fills the unit list
			// and runs the first refresh.
			SetupUIForm<UIFormOrderUnits>(SetupOrderUnitsForm);
			SetupUIForm<UIFormOrderUnits>(ResetupForm);

			formProxy.ShowOrHide();
		}
	}

	protected override bool CheckFormsInTool (Dictionary<string, object> allowedForms)
	{
		if (allowedForms != null)
		{
			foreach (string key in allowedForms.Keys)
			{
				// Only the order units form is handled here; when it is present both setups run
				// again and the base check is skipped.
				if (FormProxies.ContainsKey(key) && typeof(UIFormOrderUnits).Name == key)
				{
					SetupUIForm<UIFormOrderUnits>(SetupOrderUnitsForm);
					SetupUIForm<UIFormOrderUnits>(ResetupForm);
					return true;
				}
			}
		}

		return base.CheckFormsInTool(allowedForms);
	}

	private void SetupOrderUnitsForm (UIFormProxy proxy, UIEventArgs args)
	{
		UIFormOrderUnits orderUnitsForm = proxy.GetFormInstance<UIFormOrderUnits>();
		if (orderUnitsForm != null)
		{
			Subscribe(orderUnitsForm.CloseEvent, CloseHandler);
			Subscribe(orderUnitsForm.InfoClickEvent, InfoClickedHandler);
			Subscribe(orderUnitsForm.ItemClickEvent, OrderClickedHandler);
			Subscribe(orderUnitsForm.RemoveEvent, RemoveClickedHandler);
			Subscribe(orderUnitsForm.FinishNowEvent, FinishNowHandler);
			Subscribe(orderUnitsForm.ReinforceEvent, ReinforceHandler);
			Subscribe(orderUnitsForm.ShowSpaceportEvent, ShowSpaceportHandler);
			Subscribe(orderUnitsForm.NextFactoryEvent, SelectNext);
			Subscribe(orderUnitsForm.PreviousFactoryEvent, SelectPrevious);
			Subscribe(orderUnitsForm.SwipeInTheMiddleEvent, SwipeEndHandler);
			Subscribe(orderUnitsForm.CurrentSheetChangedEvent, CurrentSheetChangedHandler);
			// Tech module buttons are shown in grayscale until the tutorial is completed.
			orderUnitsForm.ControlTechModuleGrayScale(!ClassSingleton<LibModel>.get.TutorialCompleted());
			orderUnitsForm.CurrentSheet = _lastOpenedOrderUnitsSheet;
			orderUnitsForm.CheckFactoryButtonsActivity(_factories.Count);
		}
	}

	private void ResetupForm (UIFormProxy proxy, UIEventArgs args)
	{
		UIFormOrderUnits orderUnitsForm = proxy.GetFormInstance<UIFormOrderUnits>();

		if (orderUnitsForm == null)
		{
			return;
		}

		// Every unit returned by GetAllUnits is first marked unavailable and not new. Then only
		// the uids the factory can build are marked available again. The form gets every unit
		// whose Classes contain "units", whether available or not.
		orderUnitsForm.InitOrderQueue();

		var allUnits = AllUnits.GetAllUnits();
		List<UnitDetails> availableMilitaryUnits = new List<UnitDetails>();

		foreach (var unit in allUnits)
		{
			unit.Value.Available = false;
			unit.Value.IsNew = false;

			if (Array.IndexOf(unit.Value.Classes, "units") != -1)
			{
				availableMilitaryUnits.Add(unit.Value);
			}
		}

		List<string> availableUnitsUids = _factoryObject.GetCanBuildUnits();

		foreach (string availableUnitUid in availableUnitsUids)
		{
			UnitDetails unit = DictionaryUtils.GetValueOrDefault(allUnits, availableUnitUid, null);

			if (unit == null)
			{
				// Uids missing from the full unit list are skipped.
				continue;
			}

			unit.Available = true;
		}

		orderUnitsForm.AvailableUnits = availableMilitaryUnits;
		orderUnitsForm.maxUnits = _factoryObject.GetLimit();
		orderUnitsForm.CreateOrderItems();
		UpdateForm();
		orderUnitsForm.UpdateQueueIcons(false);
	}

	public override void AddAllForms ()
	{
		AddForm(typeof(UIFormOrderUnits).Name);
	}

	public override void RemoveAllForms ()
	{
		CloseFormProxy<UIFormOrderUnits>();
	}

	private void ShowSpaceportHandler (UIEventArgs args)
	{
		if (_factoryObject.MilitarBase == null)
		{
			return;
		}

		// The factory's military base is highlighted with the upgrade mode so the player can
		// enlarge it.
		HighlightObject(60100, "upgrade", _factoryObject.MilitarBase.GameObject, _factoryObject.MilitarBase);
	}

	private void ReinforceHandler (UIEventArgs args)
	{
		// Opens as a child tool; while it is open, timer and state-change refreshes pause until
		// OnChildRemoved.
		ReinforcementTool tool = new ReinforcementTool(View, _factoryObject.GetReinforceCostAndTime());
		tool.SetupTool();
		AddChildTool(tool);
	}

	protected override void Initialize ()
	{
		BuilderMapView mapView = View as BuilderMapView;
		// Paired with UnsubscribeToEvents; the factory subscription is on the current
		// _factoryObject, which SwipeByIndex moves by hand.
		mapView.BuilderTimer += BuilderTimerHandler;
		View.ResearchCompleted += ResearchCompletedHandler;
		_factoryObject.StateChanged += StateChangedHandler;
	}

	protected override void UnsubscribeToEvents ()
	{
		BuilderMapView mapView = View as BuilderMapView;
		mapView.BuilderTimer -= BuilderTimerHandler;
		View.ResearchCompleted -= ResearchCompletedHandler;
		_factoryObject.StateChanged -= StateChangedHandler;
	}

	private void ResearchCompletedHandler ()
	{
		Destroy();
	}

	private void FinishNowHandler (UIEventArgs args)
	{
		FinishProductionNow finishProductionNow = new FinishProductionNow(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId);

		// During the tutorial the generic checks-and-prompts path is used; afterwards the
		// finish-now prompt is used. Both call UpdateFormAndQueue when done.
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			ExecuteActionWithChecksAndPrompts(finishProductionNow, UpdateFormAndQueue);
		}
		else
		{
			ExecuteFinishProductionNowWithPrompt(finishProductionNow, UpdateFormAndQueue);
		}
	}

	public override void SetupTool ()
	{
		base.SetupTool();
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			CursorMarkerTool.Instance.Clear();
		}
	}

	public override void BuilderTimerHandler ()
	{
		// No refresh while a child tool covers this one.
		if (ChildTool != null)
		{
			return;
		}

		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			CursorMarkerTool.Instance.Check();
		}

		// Throttle: after an update at 10.2 s, a tick at 10.5 s (0.3 s later) is skipped and one
		// at 10.8 s refreshes.
		if (Time.realtimeSinceStartup - _lastUpdateFormAndQueueTime < 0.5f)
		{
			return;
		}

		// False means no rebuild of order items; queue icons are then updated with true.
		UpdateFormAndQueue(false);
	}

	private void UpdateForm (bool refreshOrderItems = true)
	{
		// The bool is boxed into the event args and read back by the overload below.
		SetupUIForm<UIFormOrderUnits>(UpdateForm, new UIEventArgsWithObj(null, refreshOrderItems));
	}

	private void UpdateForm (UIFormProxy proxy, UIEventArgs args)
	{
		bool res;

		if (!UIEventArgsWithObj.GetParamBool(args, out res))
		{
			// Missing or non-bool parameter means a full refresh.
			res = true;
		}

		UIFormOrderUnits orderUnitsForm = proxy.GetFormInstance<UIFormOrderUnits>();

		if (orderUnitsForm != null)
		{
            View.SendActions(true);

			// Counts as full only when the total exactly equals the limit.
			bool militaryBaseIsFull = _factoryObject.Total() == _factoryObject.GetLimit();
			// Upgradeable means a base exists, is not in BuildingProcessState, and lists
			// "upgradeable" among its classes. The spaceport group shows only after the tutorial
			// when the base is full and upgradeable.
			bool militaryBaseCanBeUpgraded = _factoryObject.MilitarBase != null && !((_factoryObject.MilitarBase.ObjState is BuildingProcessState) ||
				Array.IndexOf(_factoryObject.MilitarBase.Classes, "upgradeable") == -1);
			orderUnitsForm.SetSpaceportGroup(ClassSingleton<LibModel>.get.TutorialCompleted() && militaryBaseIsFull && militaryBaseCanBeUpgraded);

			orderUnitsForm.Reinforce = _factoryObject.GetReinforce();

			// Any pending reinforcement switches the panel to reinforce mode. Time and cost then
			// come from the reinforce data instead of the finish-now action.
			bool lineManaged = orderUnitsForm.Reinforce.Count > 0;

			orderUnitsForm.trainingGroupMode = lineManaged ? 
				UIFormOrderUnits.TrainingPanelMode.reinforce : UIFormOrderUnits.TrainingPanelMode.training;

			_lineIsFull = !_factoryObject.CanProduce();

			FinishProductionNow finishUnitProduction = new FinishProductionNow(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId);
			string res1 = finishUnitProduction.Execute(true, true, true, true);

			// A non-empty result counts as an error; only an error whose first entry contains
			// "military base is full" disables finish-now.
			_militaryBaseIsFull = !string.IsNullOrEmpty(res1) && finishUnitProduction.GetFirstError().ContainsValue("military base is full");

			orderUnitsForm.finishNowAvailable = !_militaryBaseIsFull;

			ReinforceData data = _factoryObject.GetReinforceCostAndTime();
			if (lineManaged)
			{
				orderUnitsForm.TotalTime = data.Time;
				orderUnitsForm.ArmyReinforcementCost = data.ReinforceCost;
			}
			else
			{
				// Negative totals are shown as 0.
				orderUnitsForm.TotalTime = (finishUnitProduction.TotalTime > 0) ? finishUnitProduction.TotalTime : 0;
				orderUnitsForm.spiceNeeded = finishUnitProduction.SpiceNeeded;
			}

			// IndexOf gives -1 if the current factory is not in the sorted list.
			orderUnitsForm.FactoryIndex =_factories.IndexOf(_factoryObject);
			orderUnitsForm.FactoryId = _factoryObject.ObjectId;
			orderUnitsForm.at = _factoryObject.At;

			orderUnitsForm.currentUnits = _factoryObject.GetCurrentUnits();
			orderUnitsForm.maxUnitsLimit = _factoryObject.GetLimit();

			orderUnitsForm.UnitsInQueue = OrderAction.UnitsInQueue(_factoryObject.ObjectId);

			orderUnitsForm.Line = _factoryObject.Line();
			orderUnitsForm.Boosted = _factoryObject.BoostTill > 0;
			orderUnitsForm.BoostAmp = _factoryObject.GetBuffedProperty("boost_amp", 1);

			orderUnitsForm.UpdateWidgets(res);
			UpdateTutorialHelpMessage();
		}
	}

	private void UpdateTutorialHelpMessage ()
	{
		UIFormCursorMarker.ArrowText = string.Empty;

		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}

		int currentUnits = _factoryObject.GetCurrentUnits();
		int totalUnits = _factoryObject.GetLimit();
		// Example: 3 of 5 units shows the tutorial message followed by "3/5"; at 5 of 5 or more
		// the arrow text stays empty.
		UIFormCursorMarker.ArrowText = currentUnits >= totalUnits ? string.Empty :
			string.Format("{0}\n{1}/{2}", GlobalConstants.FormOrderUnitsConstants.OrderUnitsTutorialMessage, currentUnits, totalUnits);
	}

	public override void Destroy (bool stopAllJobs = false)
	{
		// Clears the tutorial arrow text so it does not outlive the tool.
		UIFormCursorMarker.ArrowText = string.Empty;
		base.Destroy(stopAllJobs);
	}

	private void UpdateFormAndQueue (object param)
	{
		bool refreshOrderItems;

		_lastUpdateFormAndQueueTime = Time.realtimeSinceStartup;

		// Null becomes "False" and parses to false. A bool parses as itself. Any other text fails
		// to parse and means a full refresh.
		if (!bool.TryParse((param == null) ? false.ToString() : param.ToString(), out refreshOrderItems))
		{
			refreshOrderItems = true;
		}
		UpdateForm(refreshOrderItems);
		SetupUIForm<UIFormOrderUnits>((p, a) =>
		{
			UIFormOrderUnits orderUnitsForm = p.GetFormInstance<UIFormOrderUnits>();

			if (orderUnitsForm != null)
			{
				// Icons get the inverse flag: a full item refresh redraws them without the partial
				// update.
				orderUnitsForm.UpdateQueueIcons(!refreshOrderItems);
			}
		});
	}

	public void OrderClickedHandler (UIEventArgs args)
	{

		if (_lineIsFull)
		{
			ShowMessage(GlobalConstants.FactoryStrings.LineIsFull, MessageDetailsType.Normal);
			return;
		}

		// The item click carries the unit class id as a boxed int.
		int unitClassId = (int)(args as UIEventArgsWithObj).param;

		OrderAction action = new OrderAction(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId, unitClassId);
		ExecuteActionWithChecksAndPrompts(action, (object p) => 
		{
			// An empty Result means the order succeeded; only then is the new unit animated into
			// the queue.
			if (string.IsNullOrEmpty(action.Result))
			{
				AddClassIdToAnimate(unitClassId, true);
			}
		});
	}

	private void AddClassIdToAnimate (int classId, bool startNow)
	{
		SetupUIForm<UIFormOrderUnits>((p, a) =>
		{
			UIFormOrderUnits orderUnitsForm = p.GetFormInstance<UIFormOrderUnits>();

			if (orderUnitsForm != null)
			{
				orderUnitsForm.AddUnitClassToAnimate(classId, startNow);
			}
		});
	}
	
	private void CheckRemovingAnimationIfRunning (int classId)
	{
		SetupUIForm<UIFormOrderUnits>((p, a) =>
		{
			UIFormOrderUnits orderUnitsForm = p.GetFormInstance<UIFormOrderUnits>();

			if (orderUnitsForm != null)
			{
				orderUnitsForm.CheckRemovingAnimationIfRunning(classId);
			}
		});
	}


	public void InfoClickedHandler (UIEventArgs args)
	{
		int classId = (int)(args as UIEventArgsWithObj).param;
		int perkLevel = ClassSingleton<LibModel>.get.Get("user", "upgrades", classId.ToString());
		if (perkLevel == 0)
		{
			// With no upgrade recorded the perk level defaults to classId + 1; class id 1200 gives
			// 1201.
			perkLevel = int.Parse(classId.ToString()) + 1;
		}
		// Any open child tool is removed before the perk info tool takes its place.
		RemoveChildTool(false);
		UpgradeBuildingTool tool = new UpgradeBuildingTool(View, null, UpgradeBuildingTool.OpenMode.UnitPerkInfo, perkLevel);
		tool.SetupTool();
		AddChildTool(tool);
	}

	private void RemoveClickedHandler (UIEventArgs args)
	{
		OrderQueueItemDetail orderQueueItemDetail;

		if (!UIEventArgsWithObj.GetParamT(args, out orderQueueItemDetail))
		{
			return;
		}

		int index = orderQueueItemDetail.index;

		CancelUnitAction action = new CancelUnitAction(_factoryObject.Code, _factoryObject.State, _factoryObject.ObjectId, index);

		// Refresh and animation check run only if the cancel succeeds.
		if (ExecuteAction(action, true))
		{
			UpdateFormAndQueue(true);
			CheckRemovingAnimationIfRunning(orderQueueItemDetail.classId);
		}
	}

	public void CloseHandler (UIEventArgs args)
	{
		Destroy();
	}

	private void StateChangedHandler ()
	{
		if (ChildTool != null)
		{
			return;
		}

		UpdateFormAndQueue(true);
	}

	private void SelectNext (UIEventArgs args)
	{
		// Cycling needs more than one factory and a completed tutorial; without a direction
		// parameter next uses +1 and previous uses -1.
		if (View.Factories.Count > 1 && ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			int direction;

			if (!UIEventArgsWithObj.GetParamInt(args, out direction))
			{
				direction = 1;
			}

			Select(direction);
		}
	}

	private void SelectPrevious (UIEventArgs args)
	{
		if (View.Factories.Count > 1 && ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			int direction;

			if (!UIEventArgsWithObj.GetParamInt(args, out direction))
			{
				direction = -1;
			}
			Select(direction);
		}
	}

	private void Select (int direction)
	{
		// Only records the request; the switch happens when the swipe ends.
		isSelecting = true;
		selectDirection = direction;
	}

	private void SwipeEndHandler (UIEventArgs args)
	{
		if (!isSelecting)
		{
			return;
		}

		ToolBase activeTool = View.ActiveTool;
		// With 3 factories, current index 2 and direction +1 gives 3, which SwipeByIndex wraps to
		// 0.
		int index = _factories.IndexOf(_factoryObject);
		index += selectDirection;
		SwipeByIndex(activeTool, ref index);
	}

	private void SwipeByIndex (ToolBase activeTool, ref int index)
	{
		if (index < 0)
		{
			// Any negative index wraps to the last factory: index 0 with direction -1 becomes 2
			// when there are 3 factories.
			index = _factories.Count - 1;
		}
		else
		{
			index = index % _factories.Count;
		}

		MapObject mo = _factories[index];
		SelectObjectTool selectObjectTool = activeTool.FindToolInHierarchy<SelectObjectTool>();

		// Without a SelectObjectTool nothing switches and isSelecting stays set.
		if (selectObjectTool == null)
		{
			return;
		}

		selectObjectTool.ResetSelectedObject(mo);
		selectObjectTool.ClearTool(true);
		selectObjectTool.CreateInitJob(false, new Int2());
		// The handler is removed before ResetFactory replaces the field and re-added after;
		// otherwise it would stay on the old factory.
		_factoryObject.StateChanged -= StateChangedHandler;
		ResetFactory(mo);
		_factoryObject.StateChanged += StateChangedHandler;

		// Refills the form with the new factory's buildable units and limits.
		SetupUIForm<UIFormOrderUnits>(ResetupForm);
		isSelecting = false;
	}

	private void CurrentSheetChangedHandler (UIEventArgs args)
	{
		SetupUIForm<UIFormOrderUnits>((p, a) =>
		{
			UIFormOrderUnits orderUnitsForm = p.GetFormInstance<UIFormOrderUnits>();

			if (orderUnitsForm != null)
			{
				_lastOpenedOrderUnitsSheet = orderUnitsForm.CurrentSheet;
			}
		});
	}
}
