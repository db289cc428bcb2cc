/*
 * Drives the unit-ordering form: it holds data that a controller assigns (available units, the
 * production queue, pending reinforcements, timers and limits) and renders it into pooled item and
 * queue widgets. Button clicks become UIAction events such as ItemClickEvent, FinishNowEvent or
 * NextFactoryEvent; the form does not act on them itself. CreateOrderItems starts a job that waits
 * for AfterFormOpened, then takes one widget per available unit from a shared pool. InitOrderQueue
 * takes MaxVisibleQueueItemsCount queue widgets, and both sets go back to their pools on destroy.
 * UpdateWidgets and UpdateQueueIcons re-read the public fields, so callers set those fields first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(CanvasGroup))]
public class UIFormOrderUnits: UIForm
{
    [SerializeField]
    public GameObject SwitchFactoriesButtonsLayout;
    [SerializeField]
    public FxText timerTitle;
    [SerializeField]
    public FxText timer;
    [SerializeField]
    public FxText unitsLimitCounter;
    [SerializeField]
    public FxText spaceportText;
    [SerializeField]
    public FxText spaceportButtonText;
    [SerializeField]
    public UIIconValueCostCounter finishNowCostCounter;
    [SerializeField]
    public UIResourcesInfoPanel resourcesPanel;
    [SerializeField]
    public GameObject timerGroup;
    [SerializeField]
    public GameObject trainingPanel;
    [SerializeField]
    public GameObject spaceportGroup;
    [SerializeField]
    public Button finishNowButton; 
    [SerializeField]
    public FX_Btn FactoryButton;
    [SerializeField]
    public FX_Btn TechModuleButton;
    [SerializeField]
    public GridLayoutGroup FactoryArticlesItems;
    [SerializeField]
    public GridLayoutGroup TechModuleArticlesItems;
    [SerializeField]
    public RectTransform unitsQueue;
    [SerializeField]
    public List<FX_Btn> SwitchFactoriesButtons;
    [SerializeField] public FXBtnStyle GreenSwitchFactoriesButtonStyle;
    [SerializeField] public FXBtnStyle BlueSwitchFactoriesButtonStyle;
    [SerializeField]
    public FxFontStyle availableStyle;
    [SerializeField]
    public FxFontStyle unavailableStyle;
    [SerializeField]
    public FxFontStyle bigGreenStyle;

    [SerializeField] public OrderUnitsAnimationsController UnitsAnimationController;
    [SerializeField] public GameObject ScrollButtons;
	[SerializeField] public Animator swipeAnimator;
    [SerializeField] public CanvasGroup root;

    public UIForm.UIAction CloseEvent = new UIForm.UIAction();
	public UIForm.UIAction InfoClickEvent = new UIForm.UIAction();
    public UIForm.UIAction ItemClickEvent = new UIForm.UIAction();
    public UIForm.UIAction RemoveEvent = new UIForm.UIAction();
    public UIForm.UIAction FinishNowEvent = new UIForm.UIAction();
    public UIForm.UIAction ReinforceEvent = new UIForm.UIAction();
    public UIForm.UIAction ShowSpaceportEvent = new UIForm.UIAction();
    public UIForm.UIAction NextFactoryEvent = new UIForm.UIAction();
    public UIForm.UIAction PreviousFactoryEvent = new UIForm.UIAction();
    public UIForm.UIAction SwipeInTheMiddleEvent = new UIForm.UIAction();
    public UIForm.UIAction CurrentSheetChangedEvent = new UIForm.UIAction();

    // training and reinforce are the order units tool's names for the same modes.
    public enum TrainingPanelMode : int { Production, Reinforce, training = Production, reinforce = Reinforce }
    /// <summary>
    /// Recomputed by UpdateWidgets from Reinforce: any pending reinforcement switches the panel to
    /// Reinforce. The mode also decides which event TrainingButtonClick raises.
    /// </summary>
    [HideInInspector] public TrainingPanelMode trainingGroupMode = TrainingPanelMode.Production;
	
	[HideInInspector]
	public int TotalTime;
    public enum SheetType { Factory, TechModule, None }

    /// <summary>
    /// Starts as None so that the first assignment of Factory or TechModule counts as a change and
    /// lays out the sheet buttons.
    /// </summary>
    private SheetType _currentSheet = SheetType.None;
    [HideInInspector] public bool finishNowAvailable = true;
    [HideInInspector] public int spiceNeeded;
    [HideInInspector] public Dictionary<ResourceType, CostValueType> ArmyReinforcementCost;

    [HideInInspector] public int FactoryId = 0;
    /// <summary>
    /// Copied into every queue entry's detail by UpdateQueueIcons.
    /// </summary>
    [HideInInspector] public int at = 0;
    /// <summary>
    /// RefreshOrderItems writes maxUnits and currentUnits into each UnitDetails, and the limit
    /// counter shows currentUnits against maxUnitsLimit.
    /// </summary>
    [HideInInspector] public int maxUnits;
    [HideInInspector] public int currentUnits;
    [HideInInspector] public int maxUnitsLimit;

    [HideInInspector] public int Line;

    [HideInInspector] public bool Boosted = false;
    [HideInInspector] public int BoostAmp = 1;
    /// <summary>
    /// Maps class id to unit count awaiting reinforcement. It must be non-null before UpdateWidgets
    /// or UpdateQueueIcons run, because both read it without a check.
    /// </summary>
    public Dictionary<int, int> Reinforce;
    /// <summary>
    /// Ordered (class id, count) pairs; only the first pair is drawn with progress and a special
    /// index.
    /// </summary>
    public List<KeyValuePair<int, int>> UnitsInQueue;
    public List<UnitDetails> AvailableUnits;

    /// <summary>
    /// The int.MinValue start makes the first UpdateWidgets write the timer text; later calls skip
    /// formatting while TotalTime is unchanged.
    /// </summary>
    private int _previousTotalTime = int.MinValue;
    private List<UIOrderUnitsItemWidget> _orderItems = new List<UIOrderUnitsItemWidget>();
    private List<UIOrderUnitsQueueItemWidget> _queueItems = new List<UIOrderUnitsQueueItemWidget>();
    /// <summary>
    /// Starting at -1 makes an assignment of 0 count as a change, so the switch buttons get styled.
    /// </summary>
    private int _factoryIndex = -1;

    /// <summary>
    /// Last text and affordability written to the finish-now counter; null means nothing has been
    /// written yet, so the first call always writes.
    /// </summary>
    private string _lastCounterTextValue;
    private bool? _lastAvailableValue;

    bool _loaded = false;
    bool _swipe;

    /// <summary>
    /// Kept so that PutWidgetsToPool returns each widget to the pool it came from.
    /// </summary>
    SharedScrollItemsPool.ScrollItemsPool _orderUnitsPool;
    SharedScrollItemsPool.ScrollItemsPool _orderUnitsQueuePool;

    /// <summary>
    /// Number of queue widgets InitOrderQueue creates; queue and reinforcement entries beyond this
    /// count get no widget.
    /// </summary>
    public int MaxVisibleQueueItemsCount = 8;
    Job _createOrderItemsJob;
    /// <summary>
    /// Class ids whose next queue refresh should start an animation; each id is removed once its
    /// animation starts.
    /// </summary>
    private List<int> _classesToAnimateUnits = new List<int>();
    /// <summary>
    /// Per class id, the queued count recorded when auto-clicking on its item began; cleared by the
    /// next animation start that follows an auto-click.
    /// </summary>
    private Dictionary<int, int> _itemsCountOnAutoClickingStart = new Dictionary<int, int>();

    public SheetType CurrentSheet
	{
		get
		{
            return _currentSheet;
		}
		// Before the tutorial is completed, TechModule is coerced to Factory. The change flag is
		// then dropped, so no layout or CurrentSheetChangedEvent follows that assignment.
		set
		{
            var isChanged = _currentSheet != value;
            _currentSheet = value;

            if (!ClassSingleton<LibModel>.get.TutorialCompleted() && _currentSheet == SheetType.TechModule)
            {
                _currentSheet = SheetType.Factory;
                if (isChanged)
                    isChanged = false;
            }

            if (isChanged)
            {
                SetupSheetsButtonsControlContent();
                InvokeUIAction(CurrentSheetChangedEvent, null, true);
            }
		}
	}
    
    public int FactoryIndex
    {
        get { return _factoryIndex; }
        // Restyles the switch buttons only when the index actually changes.
        set {
            var changed = (value != _factoryIndex);
            _factoryIndex = value;
            if (changed)
            {
                SetupSwitchFactoriesButtonsStyles(_factoryIndex);
            }
        }
    }

    /// <summary>
    /// Child groups whose ignoreParentGroups was turned off for a swipe, so that
    /// RestoreCanvasGroups can turn it back on.
    /// </summary>
    List<CanvasGroup> _canvasGroups = new List<CanvasGroup>();
    /// <summary>
    /// int.MinValue means the resting Y of the sheet buttons has not been captured yet.
    /// </summary>
    float _sheetsButtonsInitialY = int.MinValue;
    /// <summary>
    /// Added to the active sheet button's current Y to lift it.
    /// </summary>
    public int SheetsActiveButtonsYOffset;

    /// <summary>
    /// The scroll buttons and the factory switcher appear only once the tutorial is completed;
    /// labels are reset from constants on every enable.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        ScrollButtons.SetActive(ClassSingleton<LibModel>.get.TutorialCompleted());
        spaceportText.text = GlobalConstants.FormOrderUnitsConstants.ShowSpaceportText;
        spaceportButtonText.text = GlobalConstants.FormOrderUnitsConstants.ShowSpaceportButtonText;
        FactoryButton.FxTextProp.text = GlobalConstants.FormOrderUnitsConstants.FactoryButtonText;
        TechModuleButton.FxTextProp.text = GlobalConstants.FormOrderUnitsConstants.TechModuleButtonText;
        SwitchFactoriesButtonsLayout.gameObject.SetActive(ClassSingleton<LibModel>.get.TutorialCompleted());
    }

    /// <summary>
    /// Re-derives the panel mode, title, limit counter and finish-now button from the public
    /// fields. Pass false to update only these, leaving the per-unit items and the resources panel
    /// untouched.
    /// </summary>
    public void UpdateWidgets(bool refreshOrderItems = true)
    {
		trainingGroupMode = (Reinforce.Count == 0) ? TrainingPanelMode.Production : TrainingPanelMode.Reinforce;
		timerTitle.text = (trainingGroupMode == TrainingPanelMode.Production) ? GlobalConstants.FormOrderUnitsConstants.TotalProducingTime : GlobalConstants.FormOrderUnitsConstants.ReinforceTitleText;
        unitsLimitCounter.text = string.Format(GlobalConstants.FormOrderUnitsConstants.UnitsLimit, currentUnits, maxUnitsLimit);

        ControlTrainingPanelButtonTextAndIconStylesAndPositions();

        // In Production mode the panel shows only while something is queued; in Reinforce mode it
        // always shows. For example, empty Reinforce and empty UnitsInQueue hide it.
        bool trainingPanelGroupNewActive = (((trainingGroupMode == TrainingPanelMode.Production) && (UnitsInQueue.Count > 0)) || (trainingGroupMode == TrainingPanelMode.Reinforce));
        // SetActive is called only when the state actually differs.
        if (trainingPanel.activeSelf != trainingPanelGroupNewActive)
            trainingPanel.SetActive(trainingPanelGroupNewActive);

        if (_previousTotalTime != TotalTime)
        {
            timer.text = FormUtility.FormatSeconds(TotalTime, true, true);
            _previousTotalTime = TotalTime;
        }

        if (refreshOrderItems)
        {
            RefreshOrderItems();
            resourcesPanel.Refresh();
        }
    }

    /// <summary>
    /// The button's interactable state mirrors finishNowAvailable, and when unavailable the counter
    /// text is left as it was. Production shows the spice cost, styled by whether the player has
    /// enough spice; Reinforce shows a fixed label in the big green style.
    /// </summary>
    private void ControlTrainingPanelButtonTextAndIconStylesAndPositions()
    {
        finishNowButton.interactable = finishNowAvailable;

        if (!finishNowAvailable)
            return;

        string counterTextValue = (trainingGroupMode == TrainingPanelMode.Production) ? string.Format(GlobalConstants.FormOrderUnitsConstants.SpeedUpButtonText, TextHelper.ToDigitNumber(spiceNeeded)) : GlobalConstants.FormReinforceConfirmationConstants.ReinforceButtonText;

        if (trainingGroupMode == TrainingPanelMode.Production)
        {
            bool available = CostValueType.EnoughResources(ResourceType.spice, spiceNeeded);
            // The rewrite is skipped when both text and affordability match the last write. For
            // example, with an unchanged spiceNeeded, the player's spice dropping below it flips
            // available and restyles the counter.
            if ((counterTextValue == _lastCounterTextValue) && _lastAvailableValue.HasValue && (_lastAvailableValue.Value == available) && _lastAvailableValue.HasValue)
                return;

            finishNowCostCounter.SetupTextAndIcon(counterTextValue, ResourceType.spice, available ? availableStyle : unavailableStyle, true, TextAnchor.MiddleCenter);
            _lastAvailableValue = available;
        }
        else
        {
            // In Reinforce mode only the text is compared, since no icon style depends on
            // resources.
            if (counterTextValue == _lastCounterTextValue)
                return;

            finishNowCostCounter.SetupText(counterTextValue, bigGreenStyle);
        }
        // Cached after every write so that the next call can compare against it.
        _lastCounterTextValue = counterTextValue;
    }

    public void SetSpaceportGroup(bool groupEnable)
    {
        spaceportGroup.SetActive(groupEnable);
    }

    /// <summary>
    /// Setting _loaded releases CreateOrderRoutine from its wait.
    /// </summary>
    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        _loaded = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The job is killed before the widgets are returned, so it cannot add widgets after that.
        JobHelper.kill_job(_createOrderItemsJob);
        PutWidgetsToPool();
    }

    /// <summary>
    /// Exits at once if items already exist, so the widgets are created only once per form, and it
    /// waits until the form has opened. Each widget goes under the TechModule grid or the Factory
    /// grid according to LabUnit. _orderItems stays in AvailableUnits order, which
    /// RefreshOrderItems relies on when it pairs them by index.
    /// </summary>
    IEnumerator CreateOrderRoutine()
    {
        if (_orderItems.Count > 0)
            yield break;

        while (!_loaded)
            yield return null;

        // enable them for widgets appear in good way
        FactoryArticlesItems.enabled = true;

        // Gives the enabled layout a frame before the widgets are added.
        yield return null;
        _orderUnitsPool = SharedScrollItemsPool.GetPool<UIOrderUnitsItemWidget>(AvailableUnits.Count);
        // With no pool, _orderItems stays empty and the count mismatch makes RefreshOrderItems do
        // nothing.
        if (_orderUnitsPool != null)
            foreach (var unit in AvailableUnits)
            {
                var item = _orderUnitsPool.DequeueItem() as UIOrderUnitsItemWidget;
                if (unit.LabUnit)
                    item.rectTransform.SetParent(TechModuleArticlesItems.GetComponent<RectTransform>(), false);
                else
                    item.rectTransform.SetParent(FactoryArticlesItems.GetComponent<RectTransform>(), false);
                _orderItems.Add(item);
            }
        RefreshOrderItems();

        yield return null;
        // A frame later the Factory grid is switched off again; the positions it computed stay on
        // the children.
        FactoryArticlesItems.enabled = false;
    }

    /// <summary>
    /// Runs once per form: later calls return while widgets exist. UpdateQueueIcons reuses this
    /// fixed set of widgets under unitsQueue.
    /// </summary>
    public void InitOrderQueue()
    {
        if (_queueItems.Count > 0)
            return;

        _orderUnitsQueuePool = SharedScrollItemsPool.GetPool<UIOrderUnitsQueueItemWidget>(MaxVisibleQueueItemsCount);
        for (int i = 0; i < MaxVisibleQueueItemsCount; i++)
        {
            var item = _orderUnitsQueuePool.DequeueItem() as UIOrderUnitsQueueItemWidget;
            item.rectTransform.SetParent(unitsQueue, false);
            _queueItems.Add(item);
        }
    }

    private void PutWidgetsToPool()
    {
        if (_orderUnitsPool != null)
            foreach (var item in _orderItems)
                _orderUnitsPool.EnqueueItem(item);

        if (_orderUnitsQueuePool != null)
            foreach (var item in _queueItems)
                _orderUnitsQueuePool.EnqueueItem(item);
    }

    /// <summary>
    /// Any earlier creation job is killed first, so only one routine runs.
    /// </summary>
    public void CreateOrderItems()
    {
        JobHelper.kill_job(_createOrderItemsJob);
        _createOrderItemsJob = new Job(CreateOrderRoutine());
    }

    /// <summary>
    /// Pairs items with units by index and does nothing while the counts differ, for example before
    /// the creation job has finished. It writes the form's limits and FactoryId into the caller's
    /// UnitDetails objects before each refresh.
    /// </summary>
    private void RefreshOrderItems()
    {
        if (AvailableUnits == null || _orderItems == null)
            return;

        if (_orderItems.Count != AvailableUnits.Count)
            return;

        for (int i = 0; i < AvailableUnits.Count; i++)
        {
            var unitDetails = AvailableUnits[i];
            var item = _orderItems[i];
            unitDetails.maxUnits = maxUnits;
            unitDetails.currentUnits = currentUnits;
            unitDetails.factoryId = FactoryId;
            item.RefreshBase(unitDetails);
        }
    }

    /// <summary>
    /// Fills the widgets in order, production entries first, then reinforcements, and hides the
    /// rest. With 8 widgets, 3 queue pairs and 2 reinforcements, widgets 0-2 show the queue, 3-4
    /// show reinforcements and 5-7 are hidden.
    /// </summary>
    public void UpdateQueueIcons(bool updateTimeOnly, bool afterAutoClickingFinished = false)
    {
        if (UnitsInQueue == null)
            return;

        var queueItemsEnumerator = _queueItems.GetEnumerator();
        // Lets only the first widget filled get showProgress.
        bool timerSent = true;
        int counter = 0;

        for (var i = 0; i < UnitsInQueue.Count; i++)
        {
            KeyValuePair<int, int> pair = UnitsInQueue[i];
            if (queueItemsEnumerator.MoveNext())
            {
                // The widget's existing detail object is reused and reset when it is an
                // OrderQueueItemDetail.
                var detail = queueItemsEnumerator.Current.ScrollItemData as OrderQueueItemDetail;
                if (detail == null)
                    detail = new OrderQueueItemDetail();
                detail.Reset();
                detail.classId = pair.Key;  // Kind of unit
                detail.at = at;
                detail.count = pair.Value;  // Amount of units to build
                // For queue [(A,3),(B,2),(C,4)], A gets index 2 (count-1), B gets 3 and C gets 5.
                // Each later entry's index is the total of the counts before it, and
                // reinforcements continue from 9.
                if (i == 0)
                    //Some different logic for first units since it might be built partially
                    detail.index = detail.count - 1;
                else
                    detail.index = counter;

                if (timerSent)
                {
                    detail.showProgress = true;
                    timerSent = false;
                }
                counter += pair.Value;
                RefreshWidget(queueItemsEnumerator.Current, detail, afterAutoClickingFinished);
            }
            else
                break;
        }

        // Reinforcements follow the queue in the dictionary's enumeration order.
        foreach (var pair in Reinforce)
        {
            if (queueItemsEnumerator.MoveNext())
            {
                var detail = queueItemsEnumerator.Current.ScrollItemData as OrderQueueItemDetail;
                if (detail == null)
                    detail = new OrderQueueItemDetail();
                detail.Reset();
                detail.classId = pair.Key;  // Kind of unit
                detail.at = at;
                detail.count = pair.Value;  // Amount of units to build
                detail.index = counter;
                detail.reinforce = true;
                counter += pair.Value;
                RefreshWidget(queueItemsEnumerator.Current, detail, afterAutoClickingFinished);
            }
            else
                break;
        }

        // Any widgets left over after both passes are hidden.
        while (queueItemsEnumerator.MoveNext())
            queueItemsEnumerator.Current.gameObject.SetActive(false);
    }

    /// <summary>
    /// Activates the widget after refreshing it, then may start its unit animation.
    /// </summary>
    void RefreshWidget(UIOrderUnitsQueueItemWidget widget, OrderQueueItemDetail data, bool afterAutoClickingFinished = false)
    {
        widget.RefreshBase(data);
        widget.gameObject.SetActive(true);
        StartAnimationOnOrderUnitEvent(widget, data, afterAutoClickingFinished);
    }

    /// <summary>
    /// Acts only for flagged classes. While the matching order item is auto-clicking it returns and
    /// keeps the flag, so a later refresh can retry. The animation runs from the order item's icon
    /// to the queue widget's icon.
    /// </summary>
    public void StartAnimationOnOrderUnitEvent(UIOrderUnitsQueueItemWidget widget, OrderQueueItemDetail data, bool afterAutoClickingFinished)
    {
        if (!_classesToAnimateUnits.Contains(data.classId))
            return;

        // With no order item for the class, the flag stays set and nothing animates.
        var itemWidget = _orderItems.Find(el => el.ClassId == data.classId);
        if (itemWidget == null || itemWidget.itemButton.IsAutoClicking)
            return;

        _classesToAnimateUnits.Remove(data.classId);
        int onStartAutoClickingItemsCount;
        GetOnAutoClickingStartItemsCount(data, afterAutoClickingFinished, out onStartAutoClickingItemsCount);
        UnitsAnimationController.StartAnimation(itemWidget.Icon, widget.icon, data, afterAutoClickingFinished, onStartAutoClickingItemsCount);
    }

    /// <summary>
    /// Yields the count recorded at auto-click start only when called after auto-clicking finished,
    /// and 0 otherwise. That call clears the whole dictionary, including counts recorded for other
    /// classes.
    /// </summary>
    private void GetOnAutoClickingStartItemsCount(OrderQueueItemDetail data, bool afterAutoClickingFinished, out int onStartAutoClickingItemsCount)
    {
        onStartAutoClickingItemsCount = 0;
        if (afterAutoClickingFinished)
        {
            if (_itemsCountOnAutoClickingStart.ContainsKey(data.classId))
                onStartAutoClickingItemsCount = _itemsCountOnAutoClickingStart[data.classId];
        }

        if (afterAutoClickingFinished)
            _itemsCountOnAutoClickingStart.Clear();
    }

    /// <summary>
    /// Re-runs the queue refresh in after-auto-click mode only while some class still waits for its
    /// animation.
    /// </summary>
    void OrderItemAutoCkickingFinished(object sender)
    {
        if (_classesToAnimateUnits.Count > 0)
            UpdateQueueIcons(false, true);
    }

    /// <summary>
    /// Duplicate class ids are ignored. With startNow, the first queue widget already showing the
    /// class starts its animation immediately; otherwise it waits for the next UpdateQueueIcons.
    /// </summary>
    public void AddUnitClassToAnimate(int classId, bool startNow)
    {
        if (_classesToAnimateUnits.Contains(classId))
            return;

        _classesToAnimateUnits.Add(classId);
        if (startNow)
        {
            var windget = _queueItems.Find(w =>
            {
                var detail = w.ScrollItemData as OrderQueueItemDetail;
                if (detail == null || detail.classId != classId)
                    return false;
                return true;
            });

            if (windget != null)
                StartAnimationOnOrderUnitEvent(windget, windget.ScrollItemData as OrderQueueItemDetail, false);
        }
    }

    /// <summary>
    /// When the class is no longer queued, or its count is zero, its animation is killed; otherwise
    /// the controller gets the remaining count.
    /// </summary>
    public void CheckRemovingAnimationIfRunning(int classId)
    {
        var index = UnitsInQueue.FindIndex(el => el.Key == classId);
        if (index == -1 || UnitsInQueue[index].Value == 0)
        {
            UnitsAnimationController.KillAnimatingObject(classId);
            return;
        }
        UnitsAnimationController.CheckAnimatingObjects(classId, UnitsInQueue[index].Value);
    }

    /// <summary>
    /// Records a count only for the first click of an auto-click run (key absent), and only if the
    /// class is already queued with a positive count.
    /// </summary>
    private void RememberItemsCountOnAutoClickingStart(UIOrderUnitsItemWidget sender)
    {
        if (sender.itemButton.IsAutoClicking && !_itemsCountOnAutoClickingStart.ContainsKey(sender.ClassId))
        {
            var index = UnitsInQueue.FindIndex(el => el.Key == sender.ClassId);
            if (index != -1 && UnitsInQueue[index].Value > 0)
                _itemsCountOnAutoClickingStart[sender.ClassId] = UnitsInQueue[index].Value;
        }
    }

    public void OnClose()
    {
        InvokeUIAction(CloseEvent);
    }

    void InfoClickHandler(int classId)
    {
        InvokeUIAction(InfoClickEvent, new UIEventArgsWithObj(this, classId));
    }

    void ItemClickHandler(UIOrderUnitsItemWidget sender)
    {
        // Called before ItemClickEvent is raised, so the count is read before listeners handle the
        // click.
        RememberItemsCountOnAutoClickingStart(sender);
        InvokeUIAction(ItemClickEvent, new UIEventArgsWithObj(this, sender.ClassId));
    }

    void RemoveClickHandler(OrderQueueItemDetail data)
	{
        if (data == null)
            return;

        InvokeUIAction(RemoveEvent, new UIEventArgsWithObj(this, data));
	}

    /// <summary>
    /// One button serves both modes: finish-now in Production, reinforce otherwise.
    /// </summary>
    public void TrainingButtonClick()
	{
        if (trainingGroupMode == TrainingPanelMode.Production)
            InvokeUIAction(FinishNowEvent);
        else
            InvokeUIAction(ReinforceEvent);
	}

    public void SpaceportButtonClick()
    {

        InvokeUIAction(ShowSpaceportEvent);
    }

	private void SwipeHandler(int sign)
	{
		// Ignored while a swipe is running or before the tutorial is completed. A positive sign
		// goes to the next factory; zero or a negative sign goes to the previous one.
		if (_swipe || !ClassSingleton<LibModel>.get.TutorialCompleted()) return;
		
		if(sign > 0)
		{
			NextFactoryClick();
		}else{
			PreviousFactoryClick();
		}
	}
    public void NextFactoryClick()
	{
        GoNextFactory();
	}

    /// <summary>
    /// Without a direction the event carries null args; switch buttons pass the signed offset
    /// instead.
    /// </summary>
    void GoNextFactory(int? direction = null)
	{
        InvokeUIAction(NextFactoryEvent, direction.HasValue ? new UIEventArgsWithObj(this, direction.Value) : null);
		Swipe(false);
	}

	public void PreviousFactoryClick()
	{
        GoPreviousFactory();
	}

    void GoPreviousFactory(int? direction = null)
	{
        InvokeUIAction(PreviousFactoryEvent, direction.HasValue ? new UIEventArgsWithObj(this, direction.Value) : null);
		Swipe(true);
	}

	/// <summary>
	/// right=true sets swipe_direction 0 and false sets 1. _swipe is set even without an animator
	/// and is cleared only by SwipeEndHandler.
	/// </summary>
	public void Swipe(bool right = true)
	{	
        var swipeIndex = (right) ? 0 : 1;
		DisableChildCanvasGroups();

        if (swipeAnimator!=null)
		{
			swipeAnimator.SetInteger("swipe_direction", swipeIndex);
			swipeAnimator.SetTrigger("swipe");
		}

		_swipe = true;
	}

    /// <summary>
    /// Every child group except root that had ignoreParentGroups on has it turned off, so root's
    /// canvas group governs them during the swipe. Each one is recorded for restoring.
    /// </summary>
    void DisableChildCanvasGroups()
    {
        var groups = GetCanvasGroups();
        foreach (var group in groups)
        {
            if(group == root || !group.ignoreParentGroups)
                continue;

            group.ignoreParentGroups = false;
            _canvasGroups.Add(group);
        }
    }

    CanvasGroup[] GetCanvasGroups()
    {
        // Includes inactive children.
        return root.GetComponentsInChildren<CanvasGroup>(true);
    }

	private void SwipeInTheMiddleHandler()
	{
        InvokeUIAction(SwipeInTheMiddleEvent);
	}

	private void SwipeEndHandler()
    {
        RestoreCanvasGroups();
        _swipe = false;
	}
	
	void RestoreCanvasGroups()
	{
		if(IsFormDestroyed) return;
		
        foreach(var group in _canvasGroups)
        {
            //may be group go destroyed while going next/privous
            if (group == null)
                continue;

            group.ignoreParentGroups = true;
        }
	}
	

    /// <summary>
    /// Groups changed by a swipe regain ignoreParentGroups even if the form is disabled before the
    /// swipe end handler runs.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        RestoreCanvasGroups();
    }
    /// <summary>
    /// Does nothing when the sheet is already active.
    /// </summary>
    public void FactoryClickHandler()
	{
        if (CurrentSheet == SheetType.Factory)
            return;

        CurrentSheet = SheetType.Factory;
    }

   public void TechModuleClickHandler()
    {
        if (CurrentSheet == SheetType.TechModule)
            return;

        CurrentSheet = SheetType.TechModule;
    }

    public void ControlTechModuleGrayScale(bool gray)
    {
        TechModuleButton.SetGrayScale(gray);
    }

    /// <summary>
    /// With FactoryIndex 1, clicking button 3 calls GoNextFactory(2) and clicking button 0 calls
    /// GoPreviousFactory(-1).
    /// </summary>
    public void SwitchFactoryButtonClicked(object sender)
    {
        FX_Btn btn = sender as FX_Btn;
        if (btn == null)
            return;

        var buttonIndex = SwitchFactoriesButtons.IndexOf(btn);
        if (FactoryIndex == buttonIndex)
            return;

        if (FactoryIndex > buttonIndex)
            GoPreviousFactory(buttonIndex - FactoryIndex);
        else
            GoNextFactory(buttonIndex - FactoryIndex);
    }

    /// <summary>
    /// The matching button turns green and the others blue, and labels are 1-based. A null button
    /// leaves the styles unchanged.
    /// </summary>
    private void SetupSwitchFactoriesButtonsStyles(FX_Btn btn)
    {
        if (btn == null)
            return;

        for (int i = 0; i < SwitchFactoriesButtons.Count; i++)
        {
            FX_Btn button = SwitchFactoriesButtons[i];
            button.Style = (btn == button) ? GreenSwitchFactoriesButtonStyle : BlueSwitchFactoriesButtonStyle;
            button.FxTextProp.text = (i + 1).ToString();
        }
    }

    /// <summary>
    /// An out-of-range index gives null, so the styles are left as they are.
    /// </summary>
    public void SetupSwitchFactoriesButtonsStyles(int factoryIndex)
    {
        var btn = (factoryIndex >= 0) && (factoryIndex < SwitchFactoriesButtons.Count) ? SwitchFactoriesButtons[factoryIndex] : null;
        SetupSwitchFactoriesButtonsStyles(btn);
    }

    /// <summary>
    /// Only the first count buttons stay interactable; for example, with 4 buttons and count 2,
    /// buttons 2 and 3 are grayed out.
    /// </summary>
    public void CheckFactoryButtonsActivity(int count)
    {
        for (int i = 0; i < SwitchFactoriesButtons.Count; i++)
        {
            FX_Btn button = SwitchFactoriesButtons[i];
            bool interactable = i < count;
            button.interactable = interactable;
            button.SetGrayScale(!interactable);
        }
    }

    /// <summary>
    /// Both buttons are reset to their resting Y, made interactable, and both grids hidden. Then
    /// the active sheet's button is raised by the offset, disabled, and its grid shown. For None,
    /// both stay at rest and both grids stay hidden.
    /// </summary>
    private void SetupSheetsButtonsControlContent()
    {
        RememberSheetsButtonsInitialY();
        ResetContentToInitial();

        switch (CurrentSheet)
        {
            case SheetType.Factory:
                SetButtonY(FactoryButton, FactoryButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                FactoryButton.interactable = false;
                FactoryArticlesItems.gameObject.SetActive(true);
                break;
            case SheetType.TechModule:
                SetButtonY(TechModuleButton, TechModuleButton.rectTransform.anchoredPosition.y + SheetsActiveButtonsYOffset);
                TechModuleButton.interactable = false;
                TechModuleArticlesItems.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Captured from FactoryButton on the first call, so both buttons are assumed to share this
    /// resting Y.
    /// </summary>
    private void RememberSheetsButtonsInitialY()
    {
        if (_sheetsButtonsInitialY == int.MinValue)
            _sheetsButtonsInitialY = FactoryButton.rectTransform.anchoredPosition.y;
    }

    private void ResetSheetButtonsOffset()
    {
        SetButtonY(FactoryButton, _sheetsButtonsInitialY);
        SetButtonY(TechModuleButton, _sheetsButtonsInitialY);

        FactoryArticlesItems.gameObject.SetActive(false);
        TechModuleArticlesItems.gameObject.SetActive(false);
    }

    private void ResetContentToInitial()
    {
        FactoryButton.interactable = true;
        TechModuleButton.interactable = true;
        ResetSheetButtonsOffset();
    }

    /// <summary>
    /// Changes only Y and keeps the current X.
    /// </summary>
    private void SetButtonY(FX_Btn target, float y)
    {
        target.rectTransform.anchoredPosition = new Vector2(target.rectTransform.anchoredPosition.x, y);
    }
}
