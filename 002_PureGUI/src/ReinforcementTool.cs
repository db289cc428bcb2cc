/*
 * Confirms and runs a reinforcement: reordering units in factories, or recharging ship energy.
 * When the builder view reports a donated unit, DonateUnitHandler recomputes _reinforceData and
 * redraws the confirmation form. The Reinforce button routes to one factory or to all. Both paths
 * check each cost against the user's resources first; a shortfall opens a buy prompt with a
 * callback that re-runs the whole check. Once the check passes, a coroutine Job issues order or
 * recharge actions, sends them and destroys the tool. _reinforceStarted blocks further clicks and
 * closing after a job starts, and Destroy kills both jobs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReinforcementTool : ToolBase
{
	private ReinforceData _reinforceData;
	
	private bool _ship;

	private bool _reinforceStarted = false;
	
	/// <summary>
	/// The progress message box appears only after the counter passes 5, i.e. on the seventh
	/// over-budget slice of ReinforceAllRoutine.
	/// </summary>
	private int FRAMES_BEFORE_SHOWING_MSGBOX  = 5;
	
	/// <summary>
	/// Time budget per frame for the all-factories loop, half the target frame time; e.g. a 0.0333
	/// s target gives about 0.0167 s.
	/// </summary>
	private float _reinforceTimePerFrame  = GlobalConstants.TargetFrameTime() / 2f;
	
	private Job _reinforceAllJob;
	
	private Job _reinforceJob;
	
	public ReinforcementTool(MapView view, ReinforceData reinforceData, bool ship = false) : base(view)
	{
		this._reinforceData = reinforceData;
		this._ship = ship;
	}

	protected override void Initialize()
	{
		BuilderMapView builderMapView = this.View as BuilderMapView;
		if (builderMapView != null)
		{
			builderMapView.UnitDonateCallback += this.DonateUnitHandler;
		}
	}

	protected override void UnsubscribeToEvents()
	{
		BuilderMapView builderMapView = this.View as BuilderMapView;
		if (builderMapView != null)
		{
			builderMapView.UnitDonateCallback -= this.DonateUnitHandler;
		}
	}

	private void DonateUnitHandler()
	{
		// Donations are ignored while a reinforce job runs, and energy data is kept as it is.
		// Otherwise the data is refreshed from the single factory or from all units, and the form
		// is redrawn.
		if (JobHelper.is_running(this._reinforceAllJob) || JobHelper.is_running(this._reinforceJob)) {
			return;
		}
		RemoveChildTool(false);
		if (_reinforceData.Energy) {
			return;
		}
		if (_reinforceData.Factory != null) {
			_reinforceData = _reinforceData.Factory.GetReinforceCostAndTime();
		} else {
			_reinforceData = GetAllReinforceUnits();
		}
		SetupUIForm<UIFormReinforceConfirmation>((p,a) => {
			UIFormReinforceConfirmation form =  p.GetFormInstance<UIFormReinforceConfirmation>();
			if (form == null) return;
			RefreshForm(form);
		}, null, false);
	}

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormReinforceConfirmation).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormReinforceConfirmation));
			AddFormProxy(formProxy);
			SetupUIFormAndSetModal<UIFormReinforceConfirmation>(SetupFormReinforceConfirmation, null, true, false);
			formProxy.ShowOrHide(true);
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormReinforceConfirmation).Name);
	}

	public override void RemoveAllForms()
	{
		this.CloseFormProxy(GetFormProxy(typeof(UIFormReinforceConfirmation)));
	}

	private void SetupFormReinforceConfirmation(UIFormProxy proxy, UIEventArgs param)
	{
		// The tool closes itself when there is no data, no unit map, an empty unit map for a
		// non-energy reinforce, or no cost.
		if (this._reinforceData == null || this._reinforceData.ReinforceUnits == null || (this._reinforceData.ReinforceUnits.Count == 0 && !this._reinforceData.Energy) || this._reinforceData.ReinforceCost == null)
		{
			Destroy(false);
			return;
		}
		UIFormReinforceConfirmation formInstance = proxy.GetFormInstance<UIFormReinforceConfirmation>();
		if (formInstance == null) {
			return;
		}
		Subscribe(formInstance.OnCloseClickedEvent, new System.Action<UIEventArgs>(this.CloseHandler), true);
		Subscribe(formInstance.OnReinforceClickedEvent, new System.Action<UIEventArgs>(this.ReinforceHandler), true);
		Subscribe(formInstance.OnChangeClickedEvent, new System.Action<UIEventArgs>(this.ChangeUnitsHandler), true);
		this.RefreshForm(formInstance);
	}

	private void RefreshForm(UIFormReinforceConfirmation form)
	{
		// One row per unit class, sorted by class. The energy row uses class -1 and is appended
		// after the sort, so it stays last.
		List<DeployedUnits> list = new List<DeployedUnits>();
		foreach (KeyValuePair<int, int> current in _reinforceData.ReinforceUnits)
		{
			list.Add(new DeployedUnits(current.Key, current.Value, 0, LibProcessor.GetUnitLevelByClass(current.Key), false, false, false));
		}
		list.Sort((DeployedUnits l, DeployedUnits r) => l.UnitClass.CompareTo(r.UnitClass));
		int energy = 0;
		if (_reinforceData.Energy && View.Ship != null)
		{
			energy = View.Ship.EnergyToLimit();
			list.Add(new DeployedUnits(-1, energy, 0, 0, false, true, false));
		}
		// SINGLE_COST mode is used only when the cost has exactly one resource. The ship flag
		// switches the title and the button text.
		form.SetupForm(this._reinforceData.ReinforceCost.Count != 1 ? UIFormReinforceConfirmation.Mode.FULL_COST : UIFormReinforceConfirmation.Mode.SINGLE_COST, !this._ship ? GlobalConstants.FormReinforceConfirmationConstants.TitleText : GlobalConstants.FormReinforceConfirmationConstants.ShipTitleText, !this._ship ? GlobalConstants.FormReinforceConfirmationConstants.ReinforceButtonText : GlobalConstants.DialogStrings.Recharge, this._reinforceData.ReinforceCost, list, true);
	}

	private void ChangeUnitsHandler(UIEventArgs args)
	{
		// Works only under a SelectObjectTool. It resets the selected factory's reinforce order,
		// sends the action if it was accepted, and reopens the order UI.
		SelectObjectTool selectObjectTool = this.ParentTool as SelectObjectTool;
		if (selectObjectTool != null)
		{
			MapObject selectedObject = selectObjectTool.SelectedObject;
			ResetFactoryReinforceAction resetFactoryReinforceAction = new ResetFactoryReinforceAction(selectedObject.Code, selectedObject.State, selectedObject.ObjectId);
			if (ExecuteAction(resetFactoryReinforceAction, true))
			{
				this.View.SendActions(true);
			}
			selectObjectTool.OpenOrder();
		}
	}

	private void CloseHandler(UIEventArgs args)
	{
		// After the reinforce has started, closing is ignored so the running job can finish and
		// destroy the tool itself.
		if (!this._reinforceStarted)
		{
			Destroy(false);
		}
	}

	public void ExecuteReinforceAll()
	{
		this.RemoveChildTool(false);
		// Does nothing when there is no cost. Otherwise ReinforceCallbackAll runs once every
		// resource is covered.
		if (this._reinforceData.ReinforceCost != null)
		{
			this.ExecuteReinforceWithAllCostsCheck(this._reinforceData.ReinforceCost, new CallbackObject(this.ReinforceCallbackAll), 0);
		}
	}

	public void ExecuteReinforceForOneFactory(FactoryBuilderMapObject factory)
	{
		this.RemoveChildTool(false);
		if (this._reinforceData.ReinforceCost != null)
		{
			this.ExecuteReinforceWithAllCostsCheck(this._reinforceData.ReinforceCost, new CallbackObject(this.ReinforceCallbackOneFactory), factory);
		}
	}

	private IEnumerator ReinforceAllRoutine()
	{
		// Yields once before starting. In the unit path it orders for each new unit-producing
		// factory and yields whenever the elapsed time exceeds the per-frame budget. The energy
		// path recharges unless the ship is in BuildingProcessState.
		int framesCounter = 0;
		yield return null;
		float lastTimestamp = Time.realtimeSinceStartup;
		if (!this._reinforceData.Energy)
		{
			for (int i = 0; i < View.Factories.Count; i++)
			{
				FactoryBuilderMapObject factory = View.Factories[i] as FactoryBuilderMapObject;
				if (factory != null && factory.ProductionType == "units" && factory.NewFactory) {
					ExecuteReinforceForFactory(factory);
					if(Time.realtimeSinceStartup - lastTimestamp > _reinforceTimePerFrame) {
						if(framesCounter > FRAMES_BEFORE_SHOWING_MSGBOX) {
							ShowProcessReinforce();
						}
						framesCounter++;
						yield return null;
						lastTimestamp = Time.realtimeSinceStartup;
					}
				}
			}
		}
		if (this._reinforceData.Energy && this.View.Ship != null) {
			GameObjectState objStateBasedOnState = this.View.Ship.GetObjStateBasedOnState(true);
			if (!(objStateBasedOnState is BuildingProcessState)) {
				RechargeAllAction action = new RechargeAllAction(this.View.Ship.Code, this.View.Ship.State, this.View.Ship.ObjectId);
				this.ExecuteAction(action, true);
			}
		}
		yield return null;
		this.View.SendActions(true);
		yield return null;
		this.Destroy(false);
		yield break;
	}

	private void ShowProcessReinforce()
	{
		this.AddMessageBoxTool(true, new System.Action<UIFormProxy, UIEventArgs>(this.SetupProcessReinforceMessage), null, null, null, null, true);
	}

	private void SetupProcessReinforceMessage(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormMessageBox formInstance = proxy.GetFormInstance<UIFormMessageBox>();
		if (formInstance != null)
		{
			formInstance.SetMessage(UIFormMessageBox.ButtonsSetup.NoButtons, GlobalConstants.DialogStrings.ReinforceTitle, GlobalConstants.DialogStrings.ProcessReinforce, null, null, UIFormMessageBox.WindowMode.Normal, ResourceType.none, null, false);
		}
	}

	private void KillAllJobs()
	{
		if (_reinforceAllJob != null) {
			_reinforceAllJob.kill();
		}
		if (_reinforceJob != null) {
			_reinforceJob.kill();
		}
	}

	private void ReinforceCallbackOneFactory(object obj)
	{
		_reinforceStarted = true;
		this.KillAllJobs();
		// Killing both jobs first keeps at most one reinforce job alive.
		_reinforceJob = new Job(ReinforceOneRoutine(obj));
	}
	
	/// <summary>
	/// Sends any pending actions before ordering, then gives the same factory checks as the
	/// all-factories path.
	/// </summary>
	private IEnumerator ReinforceOneRoutine(object obj) {
		yield return null;
		View.SendActions(true);
		yield return null;
		FactoryBuilderMapObject factory = obj as FactoryBuilderMapObject;
		if (factory != null && factory.ProductionType == "units" && factory.NewFactory) {
			ExecuteReinforceForFactory(factory);
		}
		yield return null;
		Destroy(false);
	}

	private void ReinforceCallbackAll(object obj)
	{
		this._reinforceStarted = true;
		this.KillAllJobs();
		this._reinforceAllJob = new Job(this.ReinforceAllRoutine());
	}

	private void ExecuteReinforceWithAllCostsCheck(Dictionary<ResourceType, CostValueType> costs, CallbackObject cb, object cbParam)
	{
		// Walks the costs in order. The first shortfall stops the walk, so cb runs only when every
		// resource suffices. E.g. costs of minerals 500 and uranium 100 with 600 minerals and 40
		// uranium owned: minerals pass, uranium is short 60, a buy of 60 is prompted, and the
		// method returns without calling cb.
		bool flag = false;
		foreach (KeyValuePair<ResourceType, CostValueType> current in costs)
		{
			flag = this.ExecuteReinforceWithCostCheck(current.Value, cbParam, new CallbackObject(delegate(object obj)
			{
				this.ExecuteReinforceWithAllCostsCheck(costs, cb, cbParam);
			}));
			if (!flag)
			{
				return;
			}
		}
		if (cb != null)
		{
			cb(cbParam);
		}
	}

	private bool ExecuteReinforceWithCostCheck(CostValueType cost, object cbParam, CallbackObject cb)
	{
		// num is the shortfall. Only minerals, uranium and gold_ore are compared; any other
		// resource type passes.
		int num = 0;
		if (cost.Type == ResourceType.minerals && cost.Value > MonoSingleton<UserInfo>.get.minerals)
		{
			num = cost.Value - MonoSingleton<UserInfo>.get.minerals;
		}
		else if (cost.Type == ResourceType.uranium && cost.Value > MonoSingleton<UserInfo>.get.uranium)
		{
			num = cost.Value - MonoSingleton<UserInfo>.get.uranium;
		}
		else if (cost.Type == ResourceType.gold_ore && cost.Value > MonoSingleton<UserInfo>.get.gold_ore)
		{
			num = cost.Value - MonoSingleton<UserInfo>.get.gold_ore;
		}
		if (num > 0)
		{
			BuyResourceForSpiceAction buyAction = new BuyResourceForSpiceAction(cost.Type, num);
			this.ExecuteBuyResourceAmountWithPrompt(buyAction, cb, cbParam);
			return false;
		}
		return true;
	}

	private void ExecuteReinforceForFactory(FactoryBuilderMapObject factory)
	{
		// Issues one OrderAction per unit and sends each at once; e.g. {3: 2} gives two orders for
		// unit class 3.
		Dictionary<int, int> reinforce = factory.GetReinforce();
		if (reinforce.Count == 0)
		{
			return;
		}
		foreach (KeyValuePair<int, int> current in reinforce)
		{
			for (int i = 0; i < current.Value; i++)
			{
				OrderAction action = new OrderAction(factory.Code, factory.State, factory.ObjectId, current.Key);
				this.ExecuteAction(action, true);
				this.View.SendActions(true);
			}
		}
	}

	private void ReinforceHandler(UIEventArgs args)
	{
		if (this._reinforceStarted)
		{
			return;
		}
		// Data carrying a factory limits the reinforce to that factory; otherwise every eligible
		// factory is processed.
		if (this._reinforceData.Factory != null)
		{
			this.ExecuteReinforceForOneFactory(this._reinforceData.Factory);
		}
		else
		{
			this.ExecuteReinforceAll();
		}
	}

	public override void Destroy(bool stopAllJobs = false)
	{
		// Destroy can be reached from both routines and the handlers, so repeat calls return
		// early.
		if (this._isDestroying)
		{
			return;
		}
		// Before the jobs stop, the active tool's unit and ship reinforce indicators are refreshed
		// unless the builder view is itself being destroyed.
		if (View.ActiveTool != null && !(View as BuilderMapView).Destroying)
		{
			View.ActiveTool.UpdateUnitsReinforceIndicatorAndButton();
			View.ActiveTool.UpdateShipReinforceIndicatorAndButton();
		}
		KillAllJobs();
		base.Destroy(stopAllJobs);
	}
}
