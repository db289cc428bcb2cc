/*
 * Drives a factory screen that lists the units that can be ordered, the production queue and the
 * reinforcement queue. Callers set AvailableUnits, the unit limits, UnitsInQueue, Reinforce and
 * the timing fields, then call CreateOrderItems to lay out the order widgets and UpdateWidgets to
 * refresh counters, the training panel and lock states. UpdateQueueIcons(false) rebuilds the queue
 * strip, and UpdateQueueIcons(true) only refreshes the front item's timer. Order and queue widgets
 * are cloned from prefabs once, kept in private pools and reused after that: later calls only
 * move, relabel, show or hide them. Button clicks arrive in the _PureMessage handlers, which parse
 * the content strings set during layout and pass them to the callback fields.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class FormOrderUnits : PureForm
{
	public enum TrainingPanelMode
	{
		Production,
		Reinforce
	}
	
	private const int OffsetBetweenTextAndIconAtTrainingPanelButton = 20;
	private const int MaxVisibleQueueItemsCount = 5;
	/// <summary>
	/// Picks the unit-limit test. When true, an order is blocked if currentUnits plus the unit's
	/// housing space exceeds maxUnits. When false, Line is used in place of currentUnits.
	/// </summary>
	public bool NewFactory = true;
	
	public PureGUI.PureWidget SpaceportGroup;
	public PureGUI.PureLORLEBEXLabelWidget SpaceportLimitText;
	public PureGUI.PureLORLEBEXLabelWidget ShowSpaceportButtonText;
	public Callback ShowSpaceportCallback;
	public UnitOrderItemWidget_Normal OrderItem_Normal;
	public OrderQueueItemWidget OrderQueueItem;
	/// <summary>
	/// Maps class id to quantity. If it has any entry, the training panel switches to Reinforce
	/// mode, and its pairs are shown after the production queue.
	/// </summary>
	public Dictionary<int, int> Reinforce;
	public Vector2 OrderItemStartPos;
	public Vector2 OrderItemsDistance;
	public Vector2 QueueItemStartPos;
	public float QueueItemsDistance;
	public int FactoryId;
	
	[HideInInspector] public int at;
	[HideInInspector] public int TotalTime;
	[HideInInspector] public int spiceNeeded;
	[HideInInspector] public bool finishNowAvailable = true;
	[HideInInspector] public int ArmyReinforcementCost;
	[HideInInspector] public bool stopped;
	[HideInInspector] public bool Boosted;
	/// <summary>
	/// Divides the configured build time when Boosted is set, so the default of 1 leaves the time
	/// unchanged.
	/// </summary>
	[HideInInspector] public int BoostAmp = 1;
	/// <summary>
	/// maxUnits decides whether order items are locked by the limit, while maxUnitsLimit only feeds
	/// the displayed counters and the tutorial hints.
	/// </summary>
	[HideInInspector] public int maxUnits;
	[HideInInspector] public int currentUnits;
	[HideInInspector] public int maxUnitsLimit;
	[HideInInspector] public int Line;
	[HideInInspector] public bool FactoryIsUpgrading;
	
	List<UnitDetails> _availableUnits;
	public List<UnitDetails> AvailableUnits
	{
		get
		{
			return _availableUnits;
		}
		set
		{
			_availableUnits = value;
		}
	}
	
	private List<UnitOrderItemWidget_Normal> _orderItems = new List<UnitOrderItemWidget_Normal>();
	/// <summary>
	/// Both queue pools are keyed by unit class id and hold one hidden widget per available unit;
	/// the reinforce pool is kept apart so that the same class can appear in both queues at once.
	/// </summary>
	private Dictionary<int, OrderQueueItemWidget> _queueItems = new Dictionary<int, OrderQueueItemWidget>();
	private Dictionary<int, OrderQueueItemWidget> _queueReinforceItems = new Dictionary<int, OrderQueueItemWidget>();
	/// <summary>
	/// Rebuilt on each full queue refresh; any pooled widget not in it is hidden.
	/// </summary>
	private List<OrderQueueItemWidget> _activeItems = new List<OrderQueueItemWidget>();
	
	public List<KeyValuePair<int, int>> UnitsInQueue; // classId and quantity of units in the queue
	
	public CallbackObject OnItemClickedCallback;
	public CallbackObject OnItemInfoClickedCallback;
	public CallbackObject OnItemRemoveCallback;
	public Callback OnCloseClickedCallback;
	public Callback OnFinishClickedCallback;
	public Callback OnReinforceClickedCallback;
	public Callback OnBackClickedCallback;
	public Callback OnSwitchNext;
	public Callback OnSwitchPrev;
	
	public PureGUI.PureWidget ArticlesItems;
	public PureGUI.PureWidget QueueItems;
	public PureGUI.PureWidget TrainingPanel;
	public PureGUI.PureWidget OrderPanel;
	public PureGUI.PureLORLEBEXLabelWidget TutorialHelpMessage;
	public PureGUI.PureLORLEBEXLabelWidget TutorialHelpLimit;
	public int FactoryLevel;
	public PureGUI.PureLORLEBEXLabelWidget FormTitle;
	public PureGUI.PureLORLEBEXLabelWidget CounterProductionLine;
	public PureGUI.PureLORLEBEXLabelWidget CounterUnitsLimit;
	public PureGUI.PureLORLEBEXLabelWidget CounterLevel;
	
	public PureGUI.PureLORLEBEXLabelWidget SpiceNeededSprite;
	public PureGUI.PureLORLEBEXLabelWidget TotalTimeSprite;
	public PureGUI.PureButton FinishNowButton;
	public PureGUI.PureLORLEBEXLabelWidget LimitUnitsSprite;
	public PureGUI.PureWidget ButtonTextGroup;
	public PureGUI.PureWidget TimerGroup;
	public PureGUI.PureWidget SwitchGroup;
	public PureGUI.PureSprite IconSpice;
	public PureGUI.PureSprite IconSpiceGray;
	public PureGUI.PureSprite IconUranium;
	public PureGUI.PureLORLEBEXLabelWidget TrainingPanelTitle;
	public exSpriteFontStyle CostUnitAvailableStyle;
	public exSpriteFontStyle CostUnitUnavailableStyle;
	public exSpriteFontStyle CostAvailableStyle;
	public exSpriteFontStyle CostUnavailableStyle;
	public exSpriteFontStyle SpeedUpTextStyle;
	public exSpriteFontStyle SpeedUpUnavailableTextStyle;
	
	private TrainingPanelMode _trainingGroupMode;
	public TrainingPanelMode TrainingGroupMode
	{
		get
		{
			return _trainingGroupMode;
		}
		set
		{
			_trainingGroupMode = value;
		}
	}
	
	protected override void OnEnable() {
		base.OnEnable();
		FormTitle.Text = GlobalConstants.FormOrderUnitsConstants.Title;
		ShowSpaceportButtonText.TextWithColor = GlobalConstants.FormOrderUnitsConstants.ShowSpaceportButtonText;
		SpaceportLimitText.TextWithColor = GlobalConstants.FormOrderUnitsConstants.ShowSpaceportText;
		UpdateTutorialHelpMessage();
		UpdateTutorialHelpLimit();
	}
	
	private void UpdateTutorialHelpMessage()  {
		// Both tutorial hints show only while the tutorial is incomplete and the unit count is
		// still below maxUnitsLimit.
		TutorialHelpMessage.Active = !ClassSingleton<LibModel>.get.TutorialCompleted()
										&& this.currentUnits < maxUnitsLimit;
		string msg = GlobalConstants.FormOrderUnitsConstants.OrderUnitsTutorialMessage;
 		// Falls back to a fixed prompt when the localized text is missing or empty.
 		if(string.IsNullOrEmpty(msg)) {
			msg = "Tap and hold";
		}
		
		TutorialHelpMessage.TextWithColor = msg;
	}
	
	private void UpdateTutorialHelpLimit() {
		TutorialHelpLimit.Active = !ClassSingleton<LibModel>.get.TutorialCompleted()
										&& this.currentUnits < maxUnitsLimit;
		TutorialHelpLimit.TextWithColor = string.Format("{0}/{1}", currentUnits, maxUnitsLimit);
	}
	
	
	/// <summary>
	/// Lays out one order widget per available unit, in AvailableUnits order, and sets its lock
	/// state. The widgets are created on the first call only, so if the number of available units
	/// changes later, the count check makes every later call return without doing anything.
	/// </summary>
	public void CreateOrderItems()
	{
		InstantiateOrderItems();
		
		if( this.AvailableUnits == null || this._orderItems == null || this._orderItems.Count != this.AvailableUnits.Count )
		{
			return;
		}
		
		float offsetX = OrderItemStartPos.x;
		float offsetY = OrderItemStartPos.y;
		int number = 0;
		UnitOrderItemWidget_Normal item = null;
		
		foreach(UnitDetails unit in this.AvailableUnits )
		{
			item = this._orderItems[number];

			item.Transform.X = offsetX;
			item.Transform.Y = offsetY;
			
			// Both buttons carry the class id as text; the click handlers parse it back.
			item.OrderButton.Content.ContentString = unit.ClassId.ToString();			
			item.InfoButton.Content.ContentString = unit.ClassId.ToString();			
			
			UpdateColor(item, unit);
			item.Cost.Setup(TextAnchor.MiddleRight, unit.UnitCost, null, 1, true);
		
			item.EnableStars(unit.Level);

			// These panel toggles do not depend on the unit, so each pass of the loop sets them to
			// the same value.
			TimerGroup.Active = !FactoryIsUpgrading;
			FinishNowButton.Active = !FactoryIsUpgrading;
			
			// While the factory is upgrading, every item is dimmed to half alpha and locked. The
			// text still tells apart units that need a higher factory level from units that are
			// waiting on the upgrade.
			if(FactoryIsUpgrading) {
				Color iconColor = item.Icon.Color;
				item.Icon.Color = new Color(iconColor.r, iconColor.g, iconColor.b, 0.5f);
				item.ActiveGroup.Active = false;
				item.LockedGroup.Active = true;
				item.LockedLimitGroup.Active = false;
				item.LockedText.Text = !unit.Available ?
							string.Format(GlobalConstants.FactoryStrings.FactoryRequired, unit.RequiredFactoryLevel) :
							GlobalConstants.FactoryStrings.BuildingIsUnderConstruction;
			} else {
				Color iconColor = item.Icon.Color;
				item.Icon.Color = new Color(iconColor.r, iconColor.g, iconColor.b, 1);
				if (!unit.Available)
				{
					item.ActiveGroup.Active = false;
					item.LockedGroup.Active = true;
					item.LockedLimitGroup.Active = false;
					// Locked items put the icon one step below the item and available ones one
					// step above it, so the depth order changes with the lock state.
					item.Icon.Transform.Depth = item.Transform.Depth -	 1;
					item.LockedText.Text = string.Format(GlobalConstants.FactoryStrings.FactoryRequired, unit.RequiredFactoryLevel);
				}
				else
				{
					item.LockedGroup.Active = false;
					Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(unit.Code);
					int HousingSpace = (int) unitConfig["HousingSpace"];
					
					bool Middle = false;
					if(NewFactory == true) {
						// Example: currentUnits 18, HousingSpace 3, maxUnits 20 gives 21 > 20, so
						// the item shows the limit lock instead of the order button.
						Middle = this.currentUnits + HousingSpace > this.maxUnits;	
					} else {
						Middle = HousingSpace + this.Line > this.maxUnits;
					}
					if (Middle == true)
					{
						item.ActiveGroup.Active = false;
						item.LockedLimitGroup.Active = true;
					}
					else
					{
						item.ActiveGroup.Active = true;
						item.LockedLimitGroup.Active = false;
					}
					item.Icon.Transform.Depth = item.Transform.Depth + 1;
				} 
			}
		
			number++;

			// Eight items fit in a row. Example: at number 9, x = start + 1 * distance.x. The Y
			// step is applied only when number is exactly 8, so every item after the eighth sits
			// in the second row.
			offsetX = OrderItemStartPos.x + number % 8 * OrderItemsDistance.x;
			if(number == 8)
				offsetY += OrderItemsDistance.y;
				
			item.Transform.UpdateTransform();
		}
	}
	
	void UpdateColor(UnitOrderItemWidget_Normal item, UnitDetails unit) {		
		// Picks the unavailable cost style when the player's uranium is less than the unit cost.
		if (MonoSingleton<UserInfo>.get.uranium < unit.UnitCost.Value) {
			item.Cost.ValueCounter.FontStyle = CostUnitUnavailableStyle;
		} else {
			item.Cost.ValueCounter.FontStyle = CostUnitAvailableStyle;
		}
	}
	
	public bool ShowSwitchGroup
	{
		set
		{
			SwitchGroup.Active = value;
		}
	}
	
	public void InstantiateOrderItems()
	{
		// Clones widgets only while the pool is empty, so repeated calls reuse the first set.
		if(_orderItems.Count == 0)
		{
			UnitOrderItemWidget_Normal new_item;
			foreach(UnitDetails unit in this.AvailableUnits )
			{
				new_item = GameObject.Instantiate(OrderItem_Normal) as UnitOrderItemWidget_Normal;
				_orderItems.Add(new_item);
				
				FormUtility.SetIcon(ref new_item.Icon, unit.ClassId, "PureGUI");
				
				new_item.Transform.Parent = ArticlesItems.Transform;
			}
		}
	}

	private void UpdateAlreadyBuiltUnitsCounters(UnitOrderItemWidget_Normal item, UnitDetails unit)
	{
		// Reads how many units of this class the factory already holds; the badge is hidden when
		// that number is zero.
		int existingNum = ClassSingleton<LibModel>.get.Get( "factory_units", FactoryId.ToString(), unit.ClassId.ToString() );
		item.UnitsCountGroup.Active = existingNum > 0;
		item.UnitsInQueue.Text = PureGUI.PureTextHelper.ToDigitNumber( existingNum );
	}
	
	/// <summary>
	/// Refreshes the per-item badges and limit locks without moving anything. It does nothing while
	/// the factory upgrades, or when the pool size does not match AvailableUnits.
	/// </summary>
	void UpdateOrderItemsCounters() {
		int number = 0;
		if(FactoryIsUpgrading) {
			return;
		}
		if( this.AvailableUnits == null || this._orderItems == null || this._orderItems.Count != this.AvailableUnits.Count )
		{
			return;
		}
		
		UnitOrderItemWidget_Normal item;	
		foreach(UnitDetails unit in this.AvailableUnits) {
			item = this._orderItems[number];
			UpdateAlreadyBuiltUnitsCounters(item, unit);
			Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(unit.Code);
			int HousingSpace = (int) unitConfig["HousingSpace"];
			bool Middle = false;
			if(NewFactory == true) {
				Middle = this.currentUnits + HousingSpace > this.maxUnits;	
			} else {
				Middle = HousingSpace + this.Line > this.maxUnits;
			}
			
				// Only available units can switch to the limit lock here. Unavailable units keep
				// the LockedGroup state that CreateOrderItems set, because ActiveGroup is turned
				// on only for available units.
				if (unit.Available && Middle == true) {
					item.ActiveGroup.Active = false;
					item.LockedLimitGroup.Active = true;
					item.LockedLimitGroupText.Text = GlobalConstants.ActionsErrorsCodes.LocalizationCodes["limit_has_been_reached_no_format"];
				} else {
					if(unit.Available) {
						item.ActiveGroup.Active = true;
					}
					item.LockedLimitGroup.Active = false;
					UpdateColor(item, unit);
				}
			number++;
		}
	}
	
	/// <summary>
	/// Requires Reinforce and UnitsInQueue to be set, because both are read without null checks.
	/// Its queue update only refreshes the timer, so the queue strip is rebuilt only when
	/// UpdateQueueIcons(false) is called.
	/// </summary>
	public override void UpdateWidgets ()
	{
		CounterLevel.Active = FactoryLevel > 0;
		CounterLevel.Text = string.Format( GlobalConstants.FormBuildingUpgradeConstants.CounterLevelText, FactoryLevel );
		OrderPanel.Active = true;
		TrainingGroupMode = Reinforce.Count == 0 ? TrainingPanelMode.Production : TrainingPanelMode.Reinforce;
		TrainingPanelTitle.Text = TrainingGroupMode == TrainingPanelMode.Production ? GlobalConstants.FormOrderUnitsConstants.TotalProducingTime : GlobalConstants.FormOrderUnitsConstants.ReinforceTitleText;
		CounterUnitsLimit.Text = string.Format (GlobalConstants.FormOrderUnitsConstants.UnitsLimit, currentUnits, maxUnitsLimit);
		UpdateTutorialHelpMessage();
		UpdateTutorialHelpLimit();
		
		ControlTrainingPanelButtonTextAndIconStylesAndPositions();
		// In Production mode the panel shows only while the factory is running and the queue has
		// entries. In Reinforce mode it always shows.
		TrainingPanel.Active = (TrainingGroupMode == TrainingPanelMode.Production && !stopped && UnitsInQueue.Count > 0) || TrainingGroupMode == TrainingPanelMode.Reinforce;
		LimitUnitsSprite.Active = stopped;
		
		if(TrainingPanel.Active) {
			TotalTimeSprite.Text = FormUtility.FormatSeconds(TotalTime);
		} else {
			// When the panel is hidden, the full-base message is shown in Production mode and the
			// label is cleared in Reinforce mode.
			LimitUnitsSprite.Text = TrainingGroupMode == TrainingPanelMode.Production ? GlobalConstants.FactoryStrings.MilitaryBaseIsFull : string.Empty;
		}
		
		UpdateQueueIcons(true);
		UpdateOrderItemsCounters();
	}
	
	private void ControlTrainingPanelButtonTextAndIconStylesAndPositions() {
		// Disabling the button also skips every text and icon update below, so the label keeps its
		// previous content.
		FinishNowButton.Enabled = finishNowAvailable;
		
		if(!finishNowAvailable) {
			return;
		}
		
		// Production mode shows the speed-up cost, and Reinforce mode shows the reinforcement
		// cost. The same label and format slot are used for both.
		int number = TrainingGroupMode == TrainingPanelMode.Production ? spiceNeeded : ArmyReinforcementCost;
		string counter = PureGUI.PureTextHelper.ToDigitNumber(number);
		SpiceNeededSprite.Text = string.Format(TrainingGroupMode == TrainingPanelMode.Production ? GlobalConstants.FormOrderUnitsConstants.SpeedUpButtonText : GlobalConstants.FormOrderUnitsConstants.ReinforceButtonText, counter);
				
		// All three icons are hidden first, so only the icon for the current mode ends up visible.
		IconSpiceGray.Active = false;
		IconSpice.Active = false;
		IconUranium.Active = false;
		
		if(TrainingGroupMode == TrainingPanelMode.Production) {
			IconSpiceGray.Active = !finishNowAvailable;
			IconSpice.Active = finishNowAvailable;
			ControlIconAndTextPositions(IconSpice, IconSpiceGray, SpiceNeededSprite, finishNowAvailable, SpeedUpTextStyle, SpeedUpUnavailableTextStyle);
		} else if(TrainingGroupMode == TrainingPanelMode.Reinforce) {
			IconUranium.Active = true;
			// Reinforce passes no grey icon, and the text style is chosen by whether the player's
			// uranium covers the reinforcement cost.
			ControlIconAndTextPositions(IconUranium, null, SpiceNeededSprite, ArmyReinforcementCost <= MonoSingleton<UserInfo>.get.uranium, CostAvailableStyle, CostUnavailableStyle);
		}
	}
	
	private void ControlIconAndTextPositions(PureSprite icon, PureSprite iconGray, PureLORLEBEXLabelWidget text, bool textAvailablility, exSpriteFontStyle availableFontStyle, exSpriteFontStyle unavailableFontStyle) {
		// Places the icon just to the right of the text, with a 20-unit gap.
		icon.Transform.X = PureTextHelper.GetTextWidth(SpiceNeededSprite) + OffsetBetweenTextAndIconAtTrainingPanelButton;		
		icon.Transform.UpdateTransform();
		
		float FinishNowButtonTextWidth = PureTextHelper.GetTextWidth(text);
		
		if(iconGray != null) {
			iconGray.Transform.X = FinishNowButtonTextWidth + OffsetBetweenTextAndIconAtTrainingPanelButton;		
			iconGray.Transform.UpdateTransform();
		}
		
		if(textAvailablility) {
			text.FontStyle = availableFontStyle;
		} else {
			text.FontStyle = unavailableFontStyle;
		}
		
		// Centres the text-and-icon pair on the button. Example: text width 80 and icon width 30
		// give X = -55.
		ButtonTextGroup.Transform.X = -( FinishNowButtonTextWidth + icon.Transform.Width ) / 2f;
	}
	
	/// <summary>
	/// Passing true only refreshes the front item's timer and progress. Passing false creates the
	/// pools if needed, then places one widget per queue entry from left to right, with production
	/// entries first.
	/// </summary>
	public void UpdateQueueIcons(bool updateTimeOnly)
	{
		if(updateTimeOnly) {
			UpdateTimeForQueue();
			return;
		}
		
		InstantiateQueueItems();
		InstantiateQueueReinforceItems();
		
		List<KeyValuePair<int, int>> units;
		int reinforceStartIndex;
		CollectUnitsInProductionQueueAndReinforceUnitsTogether(out units, out reinforceStartIndex);

		int number = 0;
		bool reinforce = false;
		OrderQueueItemWidget current = null;
		int offsetX = 0;
		_activeItems.Clear();
		
		for (int i = 0; i < units.Count; i++)
		{
			if(i > MaxVisibleQueueItemsCount) {
				break;
			}
			
			reinforce = i >= reinforceStartIndex;
			KeyValuePair<int, int> pair = units[i];
			// Looks up the widget by class id in the pool that matches the entry's queue. This
			// fails for a class id that was not in AvailableUnits when the pools were built.
			current = reinforce ? _queueReinforceItems[pair.Key] : _queueItems[pair.Key];
			
			if(current == null) {
				continue;
			}
			
			current.ProgressIsActive = false;
			current.Active = true;
			_activeItems.Add(current);
			current.Reinforce = reinforce;
			
			current.Transform.X = QueueItemStartPos.x + offsetX;
			current.Transform.Y = QueueItemStartPos.y;

			if(!reinforce) {
				if(i == 0) {
					// Stores an index that RemoveQueueItem_PureMessage parses. Example with queue
					// [(A,3),(B,2)]: A's button gets "2", number becomes 3, and B's button gets
					// "3".
					current.RemoveButton.Content.ContentString = (pair.Value-1).ToString();
				} else {
					current.RemoveButton.Content.ContentString = number.ToString();
				}
				number += pair.Value;
			}
			
			offsetX += (int)QueueItemsDistance;
			
			// Only the first production entry is in progress, so only it gets a timer and a
			// progress bar.
			if(!reinforce && i == 0) {
				ControlQueueItemProgressValue(current);
			}
			
			current.Counter.Text = pair.Value.ToString();
			
			current.Transform.UpdateTransform();
		}

		UnactiveAllWidgetsInQueueExcept(_activeItems);
	}

	private void ControlQueueItemProgressValue(OrderQueueItemWidget item) {
		// Remaining seconds are at minus server time, clamped to 0 when that is negative or while
		// the factory upgrades.
		int leftTime = at - MonoSingleton<SyncQueue>.get.serverTimeSec;
		if(leftTime < 0 || FactoryIsUpgrading) {
			leftTime = 0;
		}
		item.ProgressIsActive = !FactoryIsUpgrading;
		if(stopped) {
			item.TimeLeft.Text = GlobalConstants.FactoryStrings.FactoryStopped;
		} else {
			item.TimeLeft.Text = FormUtility.FormatSeconds(leftTime);
			// The build time comes from the upgrade target recorded for the front class, or from
			// class id + 1 when no target is recorded.
			int targetClassId = ClassSingleton<LibModel>.get.Get("user", "upgrades", UnitsInQueue[0].Key.ToString());
			if(targetClassId == 0) {
				targetClassId = UnitsInQueue[0].Key + 1;
			}
			Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(targetClassId);
	
			int totalTime = (int) unitConfig["BuildTime"];
			if(Boosted) {
				totalTime /= BoostAmp;
			}
			// The bar shows the remaining fraction. Example: 60 s left with BuildTime 120, boosted
			// with BoostAmp 2, gives 60/60 = 1.0.
			item.UpdateProgressBar((float)leftTime / totalTime);
		}
	}
	private void UnactiveAllWidgetsInQueueExcept(List<OrderQueueItemWidget> except) {
		foreach(var pair in _queueItems) {
			if(except.Contains(pair.Value)) {
				continue;
			}
			
			pair.Value.Active = false;
		}
		
		foreach(var pair in _queueReinforceItems) {
			if(except.Contains(pair.Value)) {
				continue;
			}
			
			pair.Value.Active = false;
		}
	}
	
	/// <summary>
	/// Joins both queues into one list, with production entries first. Example: two queue entries
	/// and one reinforce entry give reinforceStartIndex 2.
	/// </summary>
	private void CollectUnitsInProductionQueueAndReinforceUnitsTogether(out List<KeyValuePair<int, int>> units, out int reinforceStartIndex) {
		units = new List<KeyValuePair<int, int>>();
		
		foreach(var item in UnitsInQueue) {
			units.Add(item);
		}
		
		reinforceStartIndex = units.Count;
		
		foreach(var item in Reinforce) {
			units.Add(item);
		}
	}
	
	public void InstantiateQueueItems()
	{
		if(_queueItems.Count == 0)
		{
			foreach(UnitDetails unit in this.AvailableUnits )
			{
				InstantiateQueueItem(unit, _queueItems);
			}
		}
	}
	
	public void InstantiateQueueReinforceItems()
	{
		if(_queueReinforceItems.Count == 0)
		{
			foreach(UnitDetails unit in this.AvailableUnits )
			{
				InstantiateQueueItem(unit, _queueReinforceItems);
			}
		}
	}
	
	private void InstantiateQueueItem(UnitDetails unit, Dictionary<int, OrderQueueItemWidget> target) {
		OrderQueueItemWidget new_item = GameObject.Instantiate(OrderQueueItem) as OrderQueueItemWidget;
		new_item.Active = false;
		// Assigns by key, so if AvailableUnits has two entries with the same class id, the later
		// widget replaces the earlier one in the pool.
		target[unit.ClassId] = new_item;
		new_item.ClassId = unit.ClassId;
		new_item.Transform.Parent = QueueItems.Transform;
		
		FormUtility.SetIcon(ref new_item.Icon, unit.ClassId, "PureGUI");
	}
	
	/// <summary>
	/// Does nothing until UpdateQueueIcons(false) has filled the production pool and the queue has
	/// entries. It uses the same time and build-time calculation as ControlQueueItemProgressValue.
	/// </summary>
	void UpdateTimeForQueue()
	{
		if(_queueItems.Count > 0 && this.UnitsInQueue != null && this.UnitsInQueue.Count > 0)
		{
			int leftTime = at - MonoSingleton<SyncQueue>.get.serverTimeSec;
			if(leftTime < 0 || FactoryIsUpgrading) {
				leftTime = 0;
			}
			OrderQueueItemWidget item = _queueItems[UnitsInQueue[0].Key];
			
			if(item == null) {
				return;
			}
			
			int targetClassId = ClassSingleton<LibModel>.get.Get("user", "upgrades", UnitsInQueue[0].Key.ToString());
			if(targetClassId == 0) {
				targetClassId = UnitsInQueue[0].Key + 1;
			}
			Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(targetClassId);
	
			int totalTime = (int) unitConfig["BuildTime"];
			if(Boosted) {
				totalTime /= BoostAmp;
			}
			
			// At zero remaining time, the bar width is also set to 0 directly, in addition to the
			// ratio update.
			if(leftTime == 0)
				item.ProgressScale.Transform.Width = 0;
			
			item.UpdateProgressBar((float)leftTime / totalTime);
			
			if(item.ClassId == UnitsInQueue[0].Key) {
				item.ProgressWidget.Active = !FactoryIsUpgrading;
				if(stopped) {
					item.TimeLeft.Text = GlobalConstants.FactoryStrings.FactoryStopped;
				} else {
					item.TimeLeft.Text = FormUtility.FormatSeconds(leftTime);
				}
			}
		}
	}
	
	private void RemoveQueueItem_PureMessage(System.Object sender)
	{
		PureAutoButton button = sender as PureAutoButton;
		// Parses the index stored by UpdateQueueIcons and passes it on as an int.
		int unitIndex = int.Parse(button.Content.ContentString);
		if(OnItemRemoveCallback != null)
			OnItemRemoveCallback(unitIndex);
	}

	private void ItemInfoClicked_PureMessage(System.Object sender)
	{
		// Info clicks are ignored until the tutorial is completed.
		if(!ClassSingleton<LibModel>.get.TutorialCompleted()) {
			return;
		}
		PureButton button = sender as PureButton;
		if(OnItemInfoClickedCallback != null)
			OnItemInfoClickedCallback(int.Parse(button.Content.ContentString));
	}

	private void ItemClicked_PureMessage(System.Object sender)
	{
		PureAutoButton button = sender as PureAutoButton;
		// Passes the class id on as the raw string, unlike the info handler, which passes an int.
		if (OnItemClickedCallback != null)
			OnItemClickedCallback(button.Content.ContentString);
	}
	
	private void FinishNow_PureMessage(System.Object sender)
	{
		// The same button finishes production or buys reinforcements, depending on the mode chosen
		// in UpdateWidgets.
		if(TrainingGroupMode == TrainingPanelMode.Production)
		{
			if(OnFinishClickedCallback != null)
				OnFinishClickedCallback();
		}
		else if(TrainingGroupMode == TrainingPanelMode.Reinforce)
		{
			if(OnReinforceClickedCallback != null)
				OnReinforceClickedCallback();
		}
	}
	
	private void SwitchNext_PureMessage(System.Object sender)
	{
		if(OnSwitchNext != null)
			OnSwitchNext();
	}
	
	private void SwitchPrev_PureMessage(System.Object sender)
	{
		if(OnSwitchPrev != null)
			OnSwitchPrev();
	}
	
	private void Close_PureMessage(System.Object sender)
	{
		if(OnCloseClickedCallback != null)
			OnCloseClickedCallback();
	}

	private void ShowSpaceport_PureMessage(System.Object sender)
	{
		if (ShowSpaceportCallback != null)
			ShowSpaceportCallback();
	}
	
	internal void SetSpaceportGroup(bool groupEnable)
	{
		SpaceportGroup.Active = groupEnable;	
	}
}
