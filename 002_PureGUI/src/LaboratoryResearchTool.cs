/*
 * Shows one of two forms for a laboratory map object, depending on the object's state. While a
 * WorkingProcessState is active it shows the info-and-upgrade form; when the state is normal it
 * shows the research form; in any other state the tool destroys itself. Initialize hooks the
 * laboratory's AtChanged event, which rebuilds the forms, and the view's BuilderTimer, which
 * refreshes the finish-now cost and time label during an upgrade. Clicking a research item opens a
 * child UpgradeBuildingTool in perk-upgrade mode, and each close handler destroys the tool. The
 * last viewed research sheet lives in a static field, so later instances of this tool reopen on
 * it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Класс LaboratoryResearchTool.
/// </summary>
public class LaboratoryResearchTool : ToolBase
{
    #region Fields

    private MapObject _laboratory;

    #endregion

    #region C-tor

    public LaboratoryResearchTool(MapView view, MapObject laboratory)
        : base(view)
    {
        _laboratory = laboratory;
        // Set only here, so it reflects the state at construction; TimerHandler uses it to decide
        // whether to refresh.
        _isUpgrading = _laboratory.ObjState is WorkingProcessState ? true : false;
    }

    #endregion

    #region Methods

    public override void SetupTool()
    {
        base.SetupTool();

        // Runs after the base setup, so the form chosen for the current state is set up and shown
        // last.
        InitForms();
    }

    #region Event handlers

    /// <summary>
    /// Called on every BuilderTimer tick and does nothing unless the tool started in an upgrading
    /// state. It pushes a freshly computed cost and time label into the open info form without
    /// re-subscribing its events.
    /// </summary>
    private void TimerHandler()
    {
        if (!_isUpgrading)
            return;

        SetupUIForm<UIFormInfoAndUpgrade>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormInfoAndUpgrade>();
            if (form != null)
                form.UpdateUnitUpgradingInfo(GetUnitUpgradingInfo());
        }, null, false);
    }

    /// <summary>
    /// AtChanged means the state may have switched, so any child tool is dropped first, forms are
    /// allowed again, and InitForms re-chooses the form.
    /// </summary>
    private void AtChangedHandler()
    {
        RemoveChildTool(false);
        AllowForms();
        InitForms();
    }
    #endregion

    /// <summary>
    /// Инициализация всех элементов.
    /// </summary>
    public void InitForms()
    {
        // An upgrade in progress takes priority over the normal research view. If the proxy is
        // missing, nothing is shown, yet the method still returns without destroying the tool.
        if (_laboratory.ObjState is WorkingProcessState)
        {
            var proxy = GetFormProxy<UIFormInfoAndUpgrade>();
            if (proxy != null)
            {
                SetupUIFormAndSetModal<UIFormInfoAndUpgrade>(SetupFormInfoAndUpgrade, null, true, false);
                proxy.ShowOrHide(true);
            }

            return;
        }

        if (_laboratory.ObjStateIsNormal())
        {
            var proxy = GetFormProxy<UIFormLaboratoryResearch>();
            if (proxy != null)
            {
                SetupUIFormAndSetModal<UIFormLaboratoryResearch>(SetupFormLaboratoryResearch, null, true, false);
                proxy.ShowOrHide(true);
            }

            return;
        }
        // Reached only when the state is neither working nor normal.
        Destroy();
    }

    /// <summary>
    /// Only registers the proxy for a matching name; InitForms is what sets up and shows it. An
    /// unknown name adds nothing.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(UIFormLaboratoryResearch).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormLaboratoryResearch));
            AddFormProxy(proxy);
        }
        if (type == typeof(UIFormInfoAndUpgrade).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormInfoAndUpgrade));
            AddFormProxy(proxy);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormLaboratoryResearch).Name);
        AddForm(typeof(UIFormInfoAndUpgrade).Name);
    }

    public override void RemoveAllForms()
    {
        CloseInfoAndLaboratoryForms();
    }

    private void CloseInfoAndLaboratoryForms()
    {
        CloseFormProxy(GetFormProxy(typeof(UIFormLaboratoryResearch)));
        CloseFormProxy(GetFormProxy(typeof(UIFormInfoAndUpgrade)));
    }

    #region Form setups

    private void SetupFormLaboratoryResearch(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormLaboratoryResearch form = proxy.GetFormInstance<UIFormLaboratoryResearch>();
        if (form == null)
            return;

        // Handlers are subscribed before the form is filled, so events raised during setup are not
        // lost.
        Subscribe(form.OnCloseClickedEvent, CloseFormLaboratoryHandler);
        Subscribe(form.OnItemClickedEvent, ItemClickedHandler);
        Subscribe(form.CurrentSheetChangedEvent, CurrentSheetChangedHandler);

        // The config is assigned before ToggleOrders, and the sheet from the static field is
        // restored last.
        form.CurrentLaboratoryConfig = _laboratory.Properties;
        form.ToggleOrders();
        form.CurrentSheet = _lastOpenedLaboratorySheet;
    }

    private void SetupFormInfoAndUpgrade(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormInfoAndUpgrade form = proxy.GetFormInstance<UIFormInfoAndUpgrade>();
        if (form == null)
            return;

        Subscribe(form.OnCloseEvent, OnCloseFormInfoAndUpgradeHandler);
        Subscribe(form.OnUnitUpgradeFinishNowEvent, OnUnitUpgradeFinishNowHandler);
        Subscribe(form.CancelButtonEvent, CancelUpgradeHandler);

        // The upgrade class is read from the map data for this object, and the user's current
        // level code for that class is read next. If the user has no entry (0), the first level
        // after the class code is used: class 500 with no entry gives 501.
        int objPBA = ClassSingleton<LibModel>.Instance.Get("map",
                                                           _laboratory.ObjectId.ToString(),
                                                           "upgrade_class");

        int objPBALevel = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", objPBA.ToString());

        if (objPBALevel == 0)
        {
            objPBALevel = objPBA + 1;
        }

        var objData = LibProcessor.GetConfigAllUnitsByCode(objPBALevel);
        if (objData == null)
        {
            return;
        }

        // The next level comes from the UpgradeTo field; if that lookup fails, for example at the
        // top level, the current level is shown as the next one.
        var objNextLevelData = LibProcessor.GetConfigAllUnitsByCode((int)objData.GetValueOrDefault("UpgradeTo", 0));
        if (objNextLevelData == null)
        {
            objNextLevelData = objData;
        }

        form.CurrentObjectData = objData;
        form.MaxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", objData);
        form.NextLevelItemConfig = objNextLevelData;

        form.UnderDroneBayBuff = false;
        form.AuraDmgIncreaseBuff = 0;
        form.IsUnit = true;
        form.Init(true, 0, true, false, _laboratory, null, GetUnitUpgradingInfo());

        return;
    }

    public InfoUpgradeSetup.UnitUpgradingInfo GetUnitUpgradingInfo()
    {
        // For example, At 1000 and server time 940 give 60 seconds and the label "#@1000##". At
        // server time 1010 the result is -10, which is clamped to 0 and gives a null label.
        int timeLeft = _laboratory.At - SyncQueue.Instance.serverTimeSec;

        if (timeLeft < 0)
        {
            timeLeft = 0;
        }

        var productionNow = new FinishProductionNow(_laboratory.Code,
                                                    _laboratory.State,
                                                    _laboratory.ObjectId);
        // Only SpiceNeeded is read from this action afterwards, as the spice cost of finishing
        // now.
        productionNow.Execute(true, true, true, true);

        return new InfoUpgradeSetup.UnitUpgradingInfo(new CostValueType(productionNow.SpiceNeeded, ResourceType.spice),
                                                      timeLeft > 0 ? string.Format("#@{0}##", _laboratory.At) : null);
    }

    private void SetConfigDataForUnitsPerks(UIFormInfoAndUpgrade form)
    {
        if (form == null)
            return;

        int objPBA = ClassSingleton<LibModel>.Instance.Get("map",
                                                           _laboratory.ObjectId.ToString(),
                                                           "upgrade_class");

        int objPBALevel = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", objPBA.ToString());

        if (objPBALevel == 0)
        {
            objPBALevel = objPBA + 1;
        }

        var objData = LibProcessor.GetConfigAllUnitsByCode(objPBALevel);
        if (objData == null)
        {
            return;
        }

        var objNextLevelData = LibProcessor.GetConfigAllUnitsByCode((int)objData.GetValueOrDefault("UpgradeTo", 0));
        if (objNextLevelData == null)
        {
            objNextLevelData = objData;
        }

        form.CurrentObjectData = objData;
        form.MaxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", objData);
        form.NextLevelItemConfig = objNextLevelData;
    }

    #endregion
    /// <summary>
    /// UnsubscribeToEvents must remove these same two handlers.
    /// </summary>
    protected override void Initialize()
    {
        if (_laboratory != null)
            _laboratory.AtChanged += AtChangedHandler;

        (View as BuilderMapView).BuilderTimer += TimerHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        if (_laboratory != null)
            _laboratory.AtChanged -= AtChangedHandler;

        (View as BuilderMapView).BuilderTimer -= TimerHandler;
    }

    #region Events handlers

    private void ItemClickedHandler(UIEventArgs args)
    {
        int perkCode;
        // Clicks whose args carry no integer perk code are ignored.
        if (!UIEventArgsWithObj.GetParamInt(args, out perkCode))
        {
            return;
        }

        // The existing child is removed first, so at most one UpgradeBuildingTool is open, and the
        // new one is set up before it is attached.
        RemoveChildTool(false);
        var tool = new UpgradeBuildingTool(View,
                                           _laboratory,
                                           UpgradeBuildingTool.OpenMode.UnitPerkUpgrade,
                                           perkCode,
                                           false);

        tool.SetupTool();
        AddChildTool(tool);
    }

    private void CancelUpgradeHandler(UIEventArgs args)
    {
        var action = new CancelUpgradeUnitAction(_laboratory.Code,
                                                 _laboratory.State,
                                                 _laboratory.ObjectId);

        // Actions are sent to the view only when the cancel action executes successfully.
        if (ExecuteAction(action))
            View.SendActions();
    }

    #endregion

    private void CloseFormLaboratoryHandler(UIEventArgs args)
    {
        Destroy();
    }

    private void OnUnitUpgradeFinishNowHandler(UIEventArgs args)
    {
        ExecuteFinishProductionNowWithPrompt(new FinishProductionNow(_laboratory.Code,
                                                                     _laboratory.State,
                                                                     _laboratory.ObjectId));
    }

    private void OnCloseFormInfoAndUpgradeHandler(UIEventArgs args)
    {
        Destroy();
    }

    private void CurrentSheetChangedHandler(UIEventArgs args)
    {
        // Stores the sheet just chosen in the static field, so the next research form opens on it.
        SetupUIForm<UIFormLaboratoryResearch>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormLaboratoryResearch>();
            if (form != null)
                _lastOpenedLaboratorySheet = form.CurrentSheet;
        }, null, false);
    }

    #endregion

    #region Fields

    private bool _isUpgrading;
    private static UIFormLaboratoryResearch.SheetType _lastOpenedLaboratorySheet;

    #endregion
}
