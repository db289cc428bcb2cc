/*
 * Asks the player to confirm paying spice to finish queued units instantly, and then finishes
 * either every factory's production or the ship's current work. Confirming checks spice and, when
 * there is enough, starts a coroutine Job; _finishProductionStarted then blocks further confirms
 * and closing. The coroutine spreads factory actions over frames by a time budget, shows a
 * progress box after several over-budget frames, and ends by destroying the tool. Destroy then
 * sends actions and refreshes the reinforcement indicators.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using static SyncData;

public class InstantFinishUnitsTool : ToolBase
{
    private List<DeployedUnits> _unitsInQueues;
    private CostValueType _spiceNeeded;
    private bool _ship;
    /// <summary>
    /// Set once the finish coroutine starts; it blocks repeat confirms and makes Close ignored.
    /// </summary>
    private bool _finishProductionStarted;
    private Job _finishProductionAllJob;
    /// <summary>
    /// Number of over-budget yields allowed before the progress box is shown.
    /// </summary>
    private int FRAMES_BEFORE_SHOWING_MSGBOX = 5;
    /// <summary>
    /// Per-frame work budget of half the target frame time; if TargetFrameTime() were 0.02, the
    /// budget would be 0.01 s.
    /// </summary>
    private float _timePerFrame = GlobalConstants.TargetFrameTime() / 2f;
    
    public InstantFinishUnitsTool(MapView view, List<DeployedUnits> unitsInQueues, int spiceNeeded, bool ship) : base(view)
    {
        _unitsInQueues = unitsInQueues;
        // The cost is always spice, so the confirmation form always receives one entry.
        _spiceNeeded = new CostValueType(spiceNeeded, ResourceType.spice);
        _ship = ship;
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormReinforceConfirmation).Name) {
            var formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormReinforceConfirmation));
            AddFormProxy(formProxy);
            SetupUIFormAndSetModal<UIFormReinforceConfirmation>(SetupFormReinforceConfirmation, null, true);
            formProxy.ShowOrHide(true);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormReinforceConfirmation).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy(typeof(UIFormReinforceConfirmation)));
    }

    private void SetupFormReinforceConfirmation(UIFormProxy proxy, UIEventArgs param)
    {
        var form = proxy.GetFormInstance<UIFormReinforceConfirmation>();
        if (form == null) {
            return;
        }

        Subscribe(form.OnCloseClickedEvent, CloseHandler);
        Subscribe(form.OnReinforceClickedEvent, FinishNowHandlerHandler);

        // Handlers are subscribed before this check. A null or empty unit list closes the tool at
        // once.
        if (_unitsInQueues == null || _unitsInQueues.Count == 0) {
            Destroy();
            return;
        }

        var costs = new Dictionary<ResourceType, CostValueType> {
            { _spiceNeeded.Type, _spiceNeeded }
        };

        // With one cost entry Mode.Single is always chosen. Title and button text switch on _ship.
        form.SetupForm(costs.Count == 1 ? UIFormReinforceConfirmation.Mode.Single : UIFormReinforceConfirmation.Mode.Group, 
            !_ship ? GlobalConstants.FormReinforceConfirmationConstants.FinishTitle : GlobalConstants.FormReinforceConfirmationConstants.ShipFinishTitle, 
            !_ship ? GlobalConstants.FormReinforceConfirmationConstants.ReinforceButtonText : GlobalConstants.DialogStrings.Recharge, costs, _unitsInQueues);
    }

    private void CloseHandler(UIEventArgs args)
    {
        // Once finishing has started, Close is ignored, so the coroutine runs to its own Destroy.
        if (!_finishProductionStarted) {
            Destroy();
        }
    }

    private IEnumerator FinishProductionNowAllRoutine()
    {
        int framesCounter = 0;
        // Defers the work by one frame after the job starts.
        yield return null;
        float at = Time.realtimeSinceStartup;
        if (!_ship) {
            for (int i = 0; i < View.Factories.Count; i++) {
                var factory = View.Factories[i];
                FinishProductionNow finishNowAction = new FinishProductionNow(factory.Code, factory.State, factory.ObjectId);
                // A dry run comes first; a non-empty error skips that factory, and the real
                // Execute runs only after it passes.
                string err = finishNowAction.Execute(true);
                if (!string.IsNullOrEmpty(err)) {
                    continue;
                }

                finishNowAction.Execute();

                
                // Yields only when time since the last yield exceeds the budget, so cheap
                // factories share a frame.
                if (Time.realtimeSinceStartup - at > _timePerFrame) {
                    // The counter is checked before the increment, so the box first appears on the
                    // seventh over-budget yield and is requested again on each later one.
                    if (framesCounter > FRAMES_BEFORE_SHOWING_MSGBOX) {
                        ShowProcessFinishProduction();
                    }
                    framesCounter++;
                    yield return null;
                    at = Time.realtimeSinceStartup;
                }
            }
        }

        // The ship is finished only when it exists and its state is a WorkingProcessState, with no
        // dry run.
        if (_ship && View.Ship != null && View.Ship.GetObjStateBasedOnState() is WorkingProcessState) {
            var action = new FinishNowAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId);
            action.Execute();
        }
        
        yield return null;
        Destroy();
    }
    
    private void ShowProcessFinishProduction()
    {
        AddMessageBoxTool(true, SetupProcessFinishProductionMessage);
    }
    
    private void SetupProcessFinishProductionMessage(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null) {
            form.SetMessage(UIFormMessageBox.ButtonsSetup.NoButtons,
                GlobalConstants.DialogStrings.FinishProductionTitle, 
                GlobalConstants.DialogStrings.ProcessFinishProduction);
        }
    }

    private void ExecuteFinishProductionWithCostCheck()
    {
        if (_finishProductionStarted) {
            return;
        }

        // With too little spice the buy dialog opens and the tool stays open, so the player can
        // confirm again afterwards.
        if (_spiceNeeded.Value > MonoSingleton<UserInfo>.get.spice) {
            ShowBuySpiceDialog(_spiceNeeded);
        } else {
            // Any previous job is killed before the flag is set and a new routine starts.
            KillAllJobs();
            _finishProductionStarted = true;
            _finishProductionAllJob = new Job(FinishProductionNowAllRoutine());
        }
    }

    private void KillAllJobs()
    {
        if (_finishProductionAllJob != null) {
            _finishProductionAllJob.kill();
        }
    }

    private void FinishNowHandlerHandler(UIEventArgs args)
    {
        if (_finishProductionStarted) {
            return;
        }

        ExecuteFinishProductionWithCostCheck();
    }
    
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying) {
            return;
        }

        // Queued actions are sent and the indicators refreshed only while the map view is not
        // being destroyed.
        if (!(View as BuilderMapView).Destroying) {
            View.SendActions();
        }

        if (View.ActiveTool != null && !(View as BuilderMapView).Destroying) {
            View.ActiveTool.UpdateUnitsReinforceIndicatorAndButton();
			View.ActiveTool.UpdateShipReinforceIndicatorAndButton();
        }

        // Kills the finish coroutine so it stops running once the tool is torn down.
        KillAllJobs();
        base.Destroy(stopAllJobs);
    }
}
