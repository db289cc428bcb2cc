/*
 * Builds and refreshes the laboratory research screen, where each unit and perk appears as an
 * order item with its level stars, upgrade cost and a locked or unlocked status.
 * InstantiateOrderItems creates the items only while the list is empty. CreateOrderItems then
 * reads the user's building upgrade codes, gathers the classes those buildings can build, and
 * gives each item a parent container and a lock state. The CurrentSheet property controls which
 * container and tab button are active, and it raises CurrentSheetChangedEvent when the sheet
 * changes. CurrentLaboratoryConfig must be set before CreateOrderItems runs, because that method
 * reads the laboratory level from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFormLaboratoryResearch : UIForm
{
	public enum SheetType
	{
		Units,
		Perks,
		None
	}

	public UIAction OnCloseClickedEvent = new UIAction();

	public UIAction OnItemClickedEvent = new UIAction();

	public UIAction CurrentSheetChangedEvent = new UIAction();

    public FxFontStyle CostAvailableStyle;

    public FxFontStyle CostUnavailableStyle;

	/// <summary>
	/// Starts as None, so the first assignment of Units or Perks always counts as a change and lays
	/// out the tabs.
	/// </summary>
	private SheetType _currentSheet = SheetType.None;

    public FX_Btn UnitsButton;

    public FX_Btn PerksButton;

    public UILaboratoryOrderItem OrderItem;

    public GameObject UnitsItems;

    public GameObject PerksItems;

	private List<UILaboratoryOrderItem> _orderItems = new List<UILaboratoryOrderItem>();

	/// <summary>
	/// Sentinel meaning the tab buttons' resting Y has not been recorded yet;
	/// RememberSheetsButtonsInitialY replaces it on the first layout.
	/// </summary>
	private float _sheetsButtonsInitialY = -2147483648f;

    /// <summary>
    /// Added to the active tab button's current Y after both buttons are reset, so only the
    /// selected tab is shifted.
    /// </summary>
    public int SheetsActiveButtonsYOffset;

	/// <summary>
	/// CreateOrderItems reads this config's "level" entry and compares it with each upgrade's
	/// ResearchLevel.
	/// </summary>
	public Dictionary<string, object> CurrentLaboratoryConfig;

	public SheetType CurrentSheet
	{
		get
		{
			return _currentSheet;
		}
		// Assigning the current sheet again only stores it; only a real change lays out the tabs
		// again and fires the event.
		set
		{
			bool sheetChanged = _currentSheet != value;
			_currentSheet = value;
			if (sheetChanged)
			{
				SetupSheetsButtonsControlContent();
				InvokeUIAction(CurrentSheetChangedEvent, null, true);
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		UnitsButton.FxTextProp.text = GlobalConstants.FormLaboratoryResearchConstants.UnitsButtonText;
		PerksButton.FxTextProp.text = GlobalConstants.FormLaboratoryResearchConstants.PerksButtonText;
	}

	/// <summary>
	/// The refresh goes through CreateOrderItems, which creates items only when none exist and then
	/// recomputes every item's state.
	/// </summary>
	public void ToggleOrders()
	{
		CreateOrderItems();
	}

	/// <summary>
	/// Returns 0 when the unit list or the class entry is missing; the caller treats 0 as no
	/// factory level to report and shows a generic unlock message instead.
	/// </summary>
	private int GetUnitRequiredFactoryLevel(string classId)
	{
		Dictionary<string, UnitDetails> allUnits = AllUnits.GetAllUnits();
		if (allUnits == null)
		{
			return 0;
		}
		UnitDetails details = allUnits.GetValueOrDefault(classId);
		if (details == null)
		{
			return 0;
		}
		return details.RequiredFactoryLevel;
	}

	/// <summary>
	/// Appends the class ids stored under "CanBuildClasses". A null config, a null list or an entry
	/// that is not a string array adds nothing. The same helper fills both the unit list and the
	/// perk list.
	/// </summary>
	private void AddUnitsFromConfig(Dictionary<string, object> config, List<string> units)
	{
		if (config != null && units != null)
		{
			string[] classes = config.GetValueOrDefault("CanBuildClasses") as string[];
			if (classes != null)
			{
				units.AddRange(classes);
			}
		}
	}

	/// <summary>
	/// The order of checks decides the item's status: no upgrade target shows max level; no
	/// facility lists anything asks to build one; a class missing from the buildable list asks to
	/// unlock it; a laboratory level that is too low names the required level; otherwise the item
	/// is unlocked.
	/// </summary>
	public void CreateOrderItems()
	{
		InstantiateOrderItems();
        // Each lookup reads the stored upgrade code of one building; their configs supply the
        // buildable class lists below.
        int factoryCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", 50100.ToString());
        int secondFactoryCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", 50200.ToString());
        int scienceFacilityCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", 90100.ToString());
        int secondScienceFacilityCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", 90300.ToString());
		Dictionary<string, object> factoryConfig = LibProcessor.GetConfigItemByCode(factoryCode);
		Dictionary<string, object> secondFactoryConfig = LibProcessor.GetConfigItemByCode(secondFactoryCode);
		Dictionary<string, object> scienceFacilityConfig = LibProcessor.GetConfigItemByCode(scienceFacilityCode);
		Dictionary<string, object> secondScienceFacilityConfig = LibProcessor.GetConfigItemByCode(secondScienceFacilityCode);
		List<Dictionary<string, object>> auroraLabs = AllUnits.GetAuroraLabs();
		// Units come from both factory configs and perks from both science facility configs, so
		// either building of a pair can make an item available.
		List<string> availableUnits = new List<string>();
		AddUnitsFromConfig(factoryConfig, availableUnits);
		AddUnitsFromConfig(secondFactoryConfig, availableUnits);
		List<string> availablePerks = new List<string>();
		AddUnitsFromConfig(scienceFacilityConfig, availablePerks);
		AddUnitsFromConfig(secondScienceFacilityConfig, availablePerks);
		int requiredResearchLevel = 0;
		int upgradeCode = 0;
		Dictionary<string, object> upgradeConfig = null;
		foreach (UILaboratoryOrderItem orderItem in _orderItems)
		{
			orderItem.CurrentState = UILaboratoryOrderItem.State.Normal;
			// Reset for each item so the previous item's upgrade data never carries over.
			requiredResearchLevel = 0;
			upgradeCode = 0;
			upgradeConfig = null;
			int code = ClassSingleton<LibModel>.get.Get("user", "upgrades", orderItem.Class.ToString());
			// When the lookup yields 0, the code falls back to class + 1; for example, class 1000
			// with no stored entry gives code 1001.
			if (code == 0)
			{
				code = orderItem.Class + 1;
			}
			Dictionary<string, object> unitConfig = LibProcessor.GetConfigAllUnitsByCode(code);
			orderItem.SetStars((int)unitConfig.GetValueOrDefault("level", 0));
			int upgradeCost = (int)unitConfig.GetValueOrDefault("UpgradeCost", 0);
			ResourceType resource = ResourceType.uranium;
            EnumUtils.TryParse(unitConfig.GetValueOrDefault("UpgradeResource", ResourceType.uranium.ToString()), out resource);
			CostValueType cost = new CostValueType(upgradeCost, resource);
			orderItem.CostCounter.ResourceIconsSetupMapping = GlobalConstants.UIResourcesIconsSmall;
			// The cost uses the unavailable style when the current resources don't cover it.
			orderItem.CostCounter.SetupCost(cost, (!CostValueType.EnoughResources(cost)) ? CostUnavailableStyle : CostAvailableStyle, true, TextAnchor.MiddleCenter);
			orderItem.Code = code;
			upgradeCode = (int)unitConfig.GetValueOrDefault("UpgradeTo", 0);
            string[] classes = unitConfig.GetValueOrDefault("classes") as string[];
			// Items whose config has no classes array are skipped before being reparented, so they
			// keep their earlier parent and lock status.
			if (classes == null)
			{
				continue;
			}
            // Either "perks" or "special_perks" marks a perk. Perks move under PerksItems and
            // everything else under UnitsItems, with worldPositionStays false so the local layout
            // values are kept.
            bool isPerk = Array.IndexOf(classes, "perks") != -1 || Array.IndexOf(classes, "special_perks") != -1;
			orderItem.rectTransform.SetParent((!isPerk) ? UnitsItems.transform : PerksItems.transform, false);
			if (upgradeCode != 0)
			{
				upgradeConfig = LibProcessor.GetConfigAllUnitsByCode(upgradeCode);
				requiredResearchLevel = (int)upgradeConfig.GetValueOrDefault("ResearchLevel", 0);
			}
			int laboratoryLevel = (int)CurrentLaboratoryConfig.GetValueOrDefault("level", 0);
			// Without an UpgradeTo code there is nothing more to research, so the item shows max
			// level and no lock check runs.
			if (upgradeConfig == null)
			{
				orderItem.SetMaxLevelStatus();
				continue;
			}
			if (isPerk)
			{
				// An empty perk list means no science facility lists anything, so the item asks
				// the player to build one.
				if (availablePerks.Count == 0)
				{
					orderItem.SetLockedStatus(true);
					orderItem.LockedReasonText.text = GlobalConstants.FactoryStrings.BuildScienceFacility;
					continue;
				}
				bool perkAvailable = false;
				foreach (string classId in availablePerks)
				{
					if (classId == orderItem.Class.ToString())
					{
						perkAvailable = true;
						break;
					}
				}
				if (!perkAvailable)
				{
					orderItem.SetLockedStatus(true);
                    // Aurora perks report the lowest level among the aurora labs that unlocks this
                    // class. Other perks report the unit's required factory level, or a generic
                    // unlock message when that level is 0.
                    bool isAuroraPerk = Array.IndexOf(classes, "aurora_perk") != -1;
					if (isAuroraPerk)
					{
						int minRequiredLevel = AllUnits.GetMinRequiredLevel(auroraLabs, orderItem.Class.ToString());
						orderItem.LockedReasonText.text = string.Format(GlobalConstants.FactoryStrings.AuroraRequiredLevel, minRequiredLevel);
						continue;
					}
					int unitRequiredFactoryLevel = GetUnitRequiredFactoryLevel(orderItem.Class.ToString());
					orderItem.LockedReasonText.text = ((unitRequiredFactoryLevel != 0) ? L10N.Format(GlobalConstants.FactoryStrings.ShipLevelRequiredFormat, unitRequiredFactoryLevel) : GlobalConstants.FactoryStrings.UnlockPerkToUpgrade);
				}
				else if (laboratoryLevel < requiredResearchLevel)
				{
					orderItem.SetLockedStatus(true);
					orderItem.LockedReasonText.text = L10N.Format(GlobalConstants.FactoryStrings.LaboratoryRequired, requiredResearchLevel);
				}
				else
				{
					orderItem.SetLockedStatus(false);
				}
			}
			else
			{
                // Non-perk items without the "units" class are reparented but get no lock status
                // update here.
                if (Array.IndexOf(classes, "units") == -1)
				{
					continue;
				}
				if (availableUnits.Count == 0)
				{
					orderItem.SetLockedStatus(true);
					orderItem.LockedReasonText.text = GlobalConstants.FactoryStrings.BuildFactory;
					continue;
				}
				bool unitAvailable = false;
				foreach (string unitClassId in availableUnits)
				{
					if (unitClassId == orderItem.Class.ToString())
					{
						unitAvailable = true;
						break;
					}
				}
				if (!unitAvailable)
				{
					orderItem.SetLockedStatus(true);
					orderItem.LockedReasonText.text = GlobalConstants.FactoryStrings.UnlockUnitToUpgrade;
				}
				else if (laboratoryLevel < requiredResearchLevel)
				{
					orderItem.SetLockedStatus(true);
					orderItem.LockedReasonText.text = L10N.Format(GlobalConstants.FactoryStrings.LaboratoryRequired, requiredResearchLevel);
				}
				else
				{
					orderItem.SetLockedStatus(false);
				}
			}
		}
	}

	/// <summary>
	/// Runs only while the list is empty, so later refreshes reuse the same instances and units
	/// added to AllUnits afterwards get no item. The new items are not parented here;
	/// CreateOrderItems places them.
	/// </summary>
	public void InstantiateOrderItems()
	{
		if (_orderItems.Count != 0)
		{
			return;
		}
		Dictionary<string, UnitDetails> allUnits = AllUnits.GetAllUnits();
		foreach (KeyValuePair<string, UnitDetails> unit in allUnits)
		{
			UILaboratoryOrderItem orderItem = UnityEngine.Object.Instantiate(OrderItem);
            int code = ClassSingleton<LibModel>.get.Get("user", "upgrades", unit.Value.ClassId.ToString());
			if (code == 0)
			{
				code = unit.Value.ClassId + 1;
			}
			orderItem.Class = unit.Value.ClassId;
			orderItem.Code = code;
			orderItem.SetupIcon(unit.Value.ClassId);
			_orderItems.Add(orderItem);
		}
	}

	private void LaboratoryOrderItemClicked(object sender)
	{
		// The sender may be a child element, so FindParentObject locates the enclosing order item;
		// its Code is sent with the event.
		UILaboratoryOrderItem orderItem = FormUtility.FindParentObject<UILaboratoryOrderItem>(sender as UIBehaviour);
		if (!(orderItem == null))
		{
			InvokeUIAction(OnItemClickedEvent, new UIEventArgsWithObj(this, orderItem.Code));
		}
	}

	public void CloseDialog()
	{
		InvokeUIAction(OnCloseClickedEvent);
	}

	public void UnitsClickHandler()
	{
		if (CurrentSheet != SheetType.Units)
		{
			CurrentSheet = SheetType.Units;
		}
	}

	public void PerksClickHandler()
	{
		if (CurrentSheet != SheetType.Perks)
		{
			CurrentSheet = SheetType.Perks;
		}
	}

	/// <summary>
	/// The order of steps matters. The initial Y is captured before any offset, and both buttons
	/// are reset before the active one is moved, so offsets never build up across switches. For
	/// example, with initial Y 10 and offset 5, switching to Perks resets both buttons to 10 and
	/// then moves Perks to 15. With None, both buttons stay reset and both containers stay hidden.
	/// </summary>
	private void SetupSheetsButtonsControlContent()
	{
		RememberSheetsButtonsInitialY();
		ResetContentToInitial();
		switch (CurrentSheet)
		{
		case SheetType.Units:
			SetButtonY(UnitsButton, UnitsButton.rectTransform.anchoredPosition.y + (float)SheetsActiveButtonsYOffset);
			UnitsButton.interactable = false;
			UnitsItems.SetActive(true);
			break;
		case SheetType.Perks:
			SetButtonY(PerksButton, PerksButton.rectTransform.anchoredPosition.y + (float)SheetsActiveButtonsYOffset);
			PerksButton.interactable = false;
			PerksItems.SetActive(true);
			break;
		}
	}

	private void RememberSheetsButtonsInitialY()
	{
		// The Y is taken once, from UnitsButton only, and both buttons are reset to that single
		// value.
		if (_sheetsButtonsInitialY == -2147483648f)
		{
			_sheetsButtonsInitialY = UnitsButton.rectTransform.anchoredPosition.y;
		}
	}

	private void ResetSheetButtonsOffset()
	{
		SetButtonY(UnitsButton, _sheetsButtonsInitialY);
		SetButtonY(PerksButton, _sheetsButtonsInitialY);
		UnitsItems.SetActive(false);
		PerksItems.SetActive(false);
	}

	private void ResetContentToInitial()
	{
		UnitsButton.interactable = true;
		PerksButton.interactable = true;
		ResetSheetButtonsOffset();
	}

	private void SetButtonY(FX_Btn target, float y)
	{
        // Only Y changes; X is kept.
        target.rectTransform.anchoredPosition = new Vector2(target.rectTransform.anchoredPosition.x, y);
	}
}
