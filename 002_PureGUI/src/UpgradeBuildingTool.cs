/*
 * Runs the info and upgrade panel for a selected map object, or for a unit or perk code, in one of
 * four modes. The constructor only records the object, mode and code. When the form is added,
 * InitBuildingUpgradeForm registers SetupFormInfoAndUpgrade, which subscribes the form's events
 * and then fills the form: current, next and max-level configs, cost, experience, reason text and
 * technology lists, as the mode requires. Clicks either run an upgrade through the base tool, with
 * a callback that destroys this tool, or open another UpgradeBuildingTool as a child tool; several
 * handlers do nothing while a child exists. The technology list is also kept in a field, so a
 * confirmed remove-units dialog can issue removal actions and rebuild the form.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// One instance serves one open panel. Nested panels are further instances of this class, attached
/// with AddChildTool.
/// </summary>
public class UpgradeBuildingTool : ToolBase
{
    /// <summary>
    /// Info modes only display data. Upgrade modes also compute cost, experience and an error flag,
    /// and are the only modes OnUpgrade acts on. None makes InitInfoAndUpgradeForm fill nothing.
    /// </summary>
    public enum OpenMode
    {
        None = 0,
        BuildingInfo = 1,
        BuildingUpgrade = 2,
        UnitPerkInfo = 3,
        UnitPerkUpgrade = 4
    }

    private MapObject _selectedObject;
    /// <summary>
    /// Unit or perk code used by the two perk modes. Zero means no code, and those modes then
    /// return before touching the form.
    /// </summary>
    private int _unitOrPerkCode;
    private OpenMode _mode;
    /// <summary>
    /// Chooses Upgrade2Action over UpgradeAction when checking a building upgrade, and is passed on
    /// to UpgradeObject when the upgrade runs.
    /// </summary>
    private bool _upgrade2;

    /// <summary>
    /// Set only by SetAvailableTechnologyData in the two building modes. The same list object is
    /// handed to the form, and PerformRemoveUnits later reads ItemsToRemoveCount from these items.
    /// </summary>
    private List<AvailableTechnologyItem> _availableTechnologyData;

    /// <summary>
    /// selectedObject may be null. ScrollItemClickedHandler builds a UnitPerkInfo tool this way,
    /// and that mode's path copes with a null object.
    /// </summary>
    public UpgradeBuildingTool(MapView view, MapObject selectedObject, OpenMode mode, int unitOrPerkCode = 0, bool upgrade2 = false) : base(view)
    {
        _selectedObject = selectedObject;
        _unitOrPerkCode = unitOrPerkCode;
        _mode = mode;
        _upgrade2 = upgrade2;
    }

#region Info and Upgrade

    /// <summary>
    /// Mode is Info or Perk Info
    /// </summary>
    private bool IsInfoMode()
    {
        return _mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo;
    }

    /// <summary>
    /// Return true if icon into the under fields button will be shown grey, false if without grey
    /// </summary>
    private bool GetGrayScaleUnderFieldsInfoButton()
    {
		// Non-heroplace objects are never grayed. A heroplace that is not a
		// HeroplaceBuilderMapObject, or has no linked Hero, is grayed. Otherwise the icon is gray
		// when the perk code is 0 or perk_info_available is false (missing counts as true). This
		// is the same test ControlMinAllowedHeroLevel uses, so a gray icon matches a click that
		// shows the level message box instead of a perk panel.
		if (!_selectedObject.IsHeroplace())
			return false;

		var hero_place = _selectedObject as HeroplaceBuilderMapObject;
		if (hero_place == null)
			return true;

		var hero = hero_place.LinkedHero as Hero;
		if (hero == null)
			return true;

		var perkCode = hero.GetHeroPerkCode();

		return (
			perkCode == 0
			|| !(bool)hero.Properties.GetValueOrDefault("perk_info_available", true)
			);
    }

    private void InitBuildingUpgradeForm()
    {
        // Without a registered proxy there is no form to fill, so the tool destroys itself rather
        // than stay open with no UI.
        UIFormProxy form = GetFormProxy(typeof(UIFormInfoAndUpgrade));

        if (form == null)
        {
            Destroy();
            return;
        }

        // SetupUIForm runs SetupFormInfoAndUpgrade, which subscribes the handlers and fills the
        // form. The form is shown only after that.
        SetupUIForm<UIFormInfoAndUpgrade>(SetupFormInfoAndUpgrade);
        form.ShowOrHide(true);
    }

    private void InitInfoAndUpgradeForm(UIFormInfoAndUpgrade form)
    {
        if (_mode == OpenMode.None)
            return;

        if (form != null)
        {
            if (_mode == OpenMode.BuildingUpgrade)
            {
                if (_selectedObject == null)
                    return;

                // Configs must be set first, because FillUpgradeCostAndExperienceForBuilding falls
                // back to form.NextLevelItemConfig for the cost.
                SetConfigDataWithHeroplaceCheck(form);

                bool error = FillUpgradeCostAndExperienceForBuilding(form);

                // Upgrade mode zeroes both buffs; only BuildingInfo shows the drone bay and aura
                // values.
                form.UnderDroneBayBuff = false;
                form.AuraDmgIncreaseBuff = 0;
                form.IsUnit = _selectedObject.IsHeroplace();
                form.GrayScaleUnderFieldsInfoButton = GetGrayScaleUnderFieldsInfoButton();
                // The first argument is false in upgrade modes and true in info modes. The third
                // is false whenever the app is in Visit state.
                form.Init(false, 0, MonoSingleton<App>.Instance.AppState != AppState.Visit, false, _selectedObject);
                // A true result from CheckAndSetError, or a missing form or object, grays the
                // upgrade button.
                form.SetUpgradeButtonGray(error);
            }
            else if (_mode == OpenMode.BuildingInfo)
            {
                if (_selectedObject == null)
                    return;

                // Statue data is set only in BuildingInfo mode.
                SetStatue(form);

                SetConfigDataWithHeroplaceCheck(form);

                form.UnderDroneBayBuff = _selectedObject.UnderDroneBayBuff;
                form.AuraDmgIncreaseBuff = _selectedObject.GetAuraDmgIncreaseVal();
                form.IsUnit = _selectedObject.IsHeroplace();
                form.GrayScaleUnderFieldsInfoButton = GetGrayScaleUnderFieldsInfoButton();
                // Heroplaces pass 0 as the HP buff; other objects pass their HPBuffValue.
                form.Init(true, _selectedObject.IsHeroplace() ? 0 : _selectedObject.HPBuffValue, MonoSingleton<App>.Instance.AppState != AppState.Visit, false, _selectedObject);
            }
            else if (_mode == OpenMode.UnitPerkUpgrade)
            {
                // Unlike perk info, perk upgrade needs the object, since cost and the hero lookups
                // read _selectedObject.
                if (_unitOrPerkCode == 0 || _selectedObject == null)
                    return;

                var IsHeroPerk = this.IsHeroPerk();

                // This must run first. SetHeroPerkNextLevelConfig copies form.CurrentObjectData,
                // and SetCostUnitPerk reads CurrentObjectData and NextLevelItemConfig.
                SetConfigDataForUnitsPerks(form);

                object upgradeTooltipText = null;

                if (IsHeroPerk)
                {
                    SetHeroPerkNextLevelConfig(form);
                    upgradeTooltipText = GetNextHeroLevelWhenPerkUpgraded();
                }

                // Hero perks skip cost and experience entirely, and pass false so the upgrade
                // button is never grayed for them.
                var perkUpgradeAndButtonActivity = IsHeroPerk ? false :  SetCostUnitPerk(form);

                form.UnderDroneBayBuff = false;
                form.AuraDmgIncreaseBuff = 0;
                form.IsUnit = true;

                form.Init(
                    false,
                    0,
                    MonoSingleton<App>.Instance.AppState != AppState.Visit,
                    true,
                    (IsHeroPerk ? _selectedObject : null),
                    upgradeTooltipText

                    );

                form.SetUpgradeButtonGray(perkUpgradeAndButtonActivity);
            }
            else if (_mode == OpenMode.UnitPerkInfo)
            {
                // Here _selectedObject may be null (the scroll-item path).
                // GetNextHeroLevelWhenPerkUpgraded then returns null because the cast yields null.
                if (_unitOrPerkCode == 0)
                    return;

                SetConfigDataForUnitsPerks(form);

                object upgradeTooltipText = null;


                if (IsHeroPerk())
                    upgradeTooltipText = GetNextHeroLevelWhenPerkUpgraded();


                form.UnderDroneBayBuff = false;
                form.AuraDmgIncreaseBuff = 0;
                form.IsUnit = true;

                form.Init(
                    true,
                    0,
                    MonoSingleton<App>.Instance.AppState != AppState.Visit,
                    true,
                    IsHeroPerk() ? _selectedObject : null,
                    upgradeTooltipText
                 );
            }
        }
    }

    public string nextHeroLevelWhenPerkUpgraded { get; set; }

    /// <summary>
    /// Walks the hero's UpgradeTo chain to find the first level whose perk_code differs from the
    /// current one. Example: a level 3 hero with perk 10, where level 4 keeps perk 10 and level 5
    /// has perk 11, yields NextLevelPerkFormat with 5. It returns null when there is no linked
    /// hero, when the hero has no further level, or when no perk change is found before the chain
    /// stops.
    /// </summary>
    private object GetNextHeroLevelWhenPerkUpgraded()
    {
        var hero_place = _selectedObject as HeroplaceBuilderMapObject;
        if (hero_place == null)
            return null;

        var hero = hero_place.LinkedHero as Hero;
        if (hero == null)
            return null;

        int current_perk_code = hero.GetHeroPerkCode();

        int level = (int)hero.Properties.GetValueOrDefault("level", 0);

        var max_level_heroconfigitem = ConfigSearchHelper.GetUnitConfigChain(
            "UpgradeTo", hero.Properties);

        // The chain result equal to the hero's own properties dictionary is treated as having no
        // higher level.
        if (max_level_heroconfigitem == null || max_level_heroconfigitem == hero.Properties)
        {
            return null;
        }

        int max_level = (int)max_level_heroconfigitem.GetValueOrDefault("level", 0);
        int nextLevel = level;

        int code = (int)hero.Properties.GetValueOrDefault("UpgradeTo", 0);

        // The loop runs at most max_level − level steps. It stops early if a code has no hero
        // config.
        for (int i = level; i < max_level; i++)
        {
            var config = LibProcessor.GetConfigHeroByCode(code);
            if (config == null)
                break;

            int item_perk_code = (int)config.GetValueOrDefault("perk_code", 0);

            if (item_perk_code != current_perk_code)
            {
                nextLevel = (int)config.GetValueOrDefault("level", 0);
                break;
            }

            code = (int)config.GetValueOrDefault("UpgradeTo", 0);
        }

        // An unchanged level means every remaining level keeps the current perk.
        if (nextLevel == level)
            return null;

        return string.Format(GlobalConstants.FormBuildingUpgradeConstants.NextLevelPerkFormat, nextLevel);
    }

    /// <summary>
    /// If the hero's next level (UpgradeTo, falling back to the hero's own code) keeps the same
    /// perk_code, the next-level config is set to the current data, so the form shows no change for
    /// the perk.
    /// </summary>
    private void SetHeroPerkNextLevelConfig(UIFormInfoAndUpgrade form)
    {
        HeroplaceBuilderMapObject hero_place = _selectedObject as HeroplaceBuilderMapObject;
        if (hero_place == null)
            return;

        Hero hero = hero_place.LinkedHero as Hero;
        if (hero == null)
            return;

        var heroi = hero.Properties;

        var hero1 = LibProcessor.GetConfigHeroByCode((int)heroi.GetValueOrDefault("UpgradeTo", hero.Code));
        var perkCode = (int)heroi.GetValueOrDefault("perk_code", 0);
        var uPerkCode = (int)hero1.GetValueOrDefault("perk_code", 0);

        if (perkCode == uPerkCode)
        {
            form.NextLevelItemConfig = form.CurrentObjectData;
        }
    }

    /// <summary>
    /// True only when Config.classToCode has a "hero_perks" entry and that entry contains the
    /// decimal text of _unitOrPerkCode.
    /// </summary>
    private bool IsHeroPerk()
    {
        return MonoSingleton<Config>.Instance.classToCode.ContainsKey("hero_perks") &&
               MonoSingleton<Config>.Instance.classToCode["hero_perks"].Contains(_unitOrPerkCode.ToString());
    }

    /// <summary>
    /// Heroplaces take configs from the hero library through the linked hero code. Every other
    /// object takes them from its own properties.
    /// </summary>
    private void SetConfigDataWithHeroplaceCheck(UIFormInfoAndUpgrade form)
    {
        if (_selectedObject.IsHeroplace())
        {
            SetConfigDataAndListsForHeroplace(form);
        }
        else
        {
            SetConfigDataAndListsDataForObj(form);
        }
    }
    /// <summary>
    /// Returns true (treated as an error) when there is no current data or object. Otherwise it
    /// dry-checks an UpgradeUnitAction for the perk's class_id through CheckAndSetError, sets the
    /// cost, and runs a finish-info action to fill the experience.
    /// </summary>
    private bool SetCostUnitPerk(UIFormInfoAndUpgrade form)
    {
        if (form.CurrentObjectData == null || _selectedObject == null)
            return true;

        int cid = (int)form.CurrentObjectData.GetValueOrDefault("class_id", 0);

        UpgradeUnitAction upgAction = new UpgradeUnitAction(_selectedObject.Code, _selectedObject.State, _selectedObject.ObjectId, cid);
        bool error = CheckAndSetError(form, upgAction);

        // Cost
        var defcost = GetUpgradeCost(form.NextLevelItemConfig);
        // The cost reported by the action wins. GetUpgradeCost on the next-level config is used
        // only when that cost is null.
        form.Cost = upgAction.UpgradeCost ?? defcost;

        // For laboratories, upgrade_class is set to the next level's class_id, with DryMode on,
        // before the experience action runs. DryMode is switched off again right after the Set.
        if(_selectedObject is LaboratoryBuilderMapObject)
        {
            ClassSingleton<LibModel>.Instance.DryMode = true;

            ClassSingleton<LibModel>.Instance.Set("map",
                    _selectedObject.ObjectId.ToString(),
                    "upgrade_class",
                  (int)form.NextLevelItemConfig.GetValueOrDefault("class_id", 0));

            ClassSingleton<LibModel>.Instance.DryMode = false;
        }

        // Passing isUnit true makes GetStateForFinishUpgrade return 3 for laboratories, instead of
        // the 1 used for building upgrades.
        ImmediateOnFinishToGetInfoAction gainf =
            new ImmediateOnFinishToGetInfoAction(_selectedObject.Code, false, GetStateForFinishUpgrade(true), _selectedObject.ObjectId);

        gainf.Execute(true, true, true, true);
        form.Experience = gainf.Exp;

        return error;
    }

    /// <summary>
    /// Reads the unit or perk config from the all-units library. At the end of the chain,
    /// next-level falls back to the current item, so next equal to current marks the top level. It
    /// leaves the form untouched when the code is 0 or unknown.
    /// </summary>
    private void SetConfigDataForUnitsPerks(UIFormInfoAndUpgrade form)
    {
        if (form == null || _unitOrPerkCode == 0)
            return;

        Dictionary<string, object> item = LibProcessor.GetConfigAllUnitsByCode(_unitOrPerkCode);
        if (item == null)
            return;

        Dictionary<string, object> nextItemConfig = LibProcessor.GetConfigAllUnitsByCode((int)item.GetValueOrDefault("UpgradeTo", 0));
        if (nextItemConfig == null)
            nextItemConfig = item;

        form.CurrentObjectData = item;
        form.MaxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", item);
        form.NextLevelItemConfig = nextItemConfig;
    }

    /// <summary>
    /// Called only after IsHeroplace() is true, which is why the object is cast to
    /// HeroplaceBuilderMapObject without a check. Same-as-current fallback for the next level as
    /// for units.
    /// </summary>
    private void SetConfigDataAndListsForHeroplace(UIFormInfoAndUpgrade form) 
    {
        if (form == null || _selectedObject == null)
            return;

        int CodeItem = (_selectedObject as HeroplaceBuilderMapObject).GetHeroCode();

        Dictionary<string, object> item = LibProcessor.GetConfigHeroByCode(CodeItem);
        Dictionary<string, object> nextItemConfig = LibProcessor.GetConfigHeroByCode((int)item.GetValueOrDefault("UpgradeTo", 0));
        if (nextItemConfig == null)
            nextItemConfig = item;

        form.CurrentObjectData = item;
        form.MaxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", item);
        form.NextLevelItemConfig = nextItemConfig;
    }

    /// <summary>
    /// Fills configs for ordinary buildings and then adds type-specific lists: perks or lab units,
    /// or spaceport unit counts.
    /// </summary>
    private void SetConfigDataAndListsDataForObj(UIFormInfoAndUpgrade form)
    {
        if (form == null || _selectedObject == null)
            return;

        Dictionary<string, object> item = _selectedObject.Properties;
        // While the object is in a BuildingProcessState and UpgradeOrUpgShipClass() is true, the
        // current data is the UpgradeFrom config instead of the object's properties.
        if (_selectedObject.ObjState is BuildingProcessState && _selectedObject.UpgradeOrUpgShipClass())
        {
            item = LibProcessor.GetConfigItemByCode((int)_selectedObject.Properties.GetValueOrDefault("UpgradeFrom", 0));
        }

        // The next level and the max-level chain always come from the object's own properties,
        // even when the current data was swapped above.
        Dictionary<string, object> nextItemConfig = LibProcessor.GetConfigItemByCode((int)_selectedObject.Properties.GetValueOrDefault("UpgradeTo", 0));

        if (nextItemConfig == null)
            nextItemConfig = _selectedObject.Properties;

        form.CurrentObjectData = item;
        form.MaxLevelItemConfig = ConfigSearchHelper.GetBuildingConfigChain("UpgradeTo", _selectedObject.Properties);
        form.NextLevelItemConfig = nextItemConfig;

        // The technology list is built against the next-level config. Which list is built depends
        // on the mode.
        SetAvailableTechnologyData(form, nextItemConfig);

        // For ships, the form gets the ship's perks followed by the Aurora's available units. The
        // Aurora part is skipped when the view has no Aurora or it returns null.
        if (_selectedObject is ShipBuilderMapObject)
        {
            List<string> list = new List<string>();

            list.AddRange((_selectedObject as ShipBuilderMapObject).GetAvailablePerks());

            if (View.Aurora != null)
            {
                string[] units = View.Aurora.GetAvailableUnits();

                if (units != null)
                {
                    list.AddRange(units);
                }
            }

            form.AvailablePerksOrLabUnits = list.ToArray();
        }
        else if (_selectedObject is AuroraBuilderMapObject)
        {
            form.AvailablePerksOrLabUnits = (_selectedObject as AuroraBuilderMapObject).GetAvailableUnits();
        }
        else if (_selectedObject is UnitsLabBuilderMapObject)
        {
            form.AvailablePerksOrLabUnits = (_selectedObject as UnitsLabBuilderMapObject).GetAvailableUnits();
        }
        else if (_selectedObject is MilitaryBaseBuilderMapObject)
        {
            // A military base shows its factory's total and limit. Nothing is set when no
            // FactoryBuilderMapObject is found.
            MapObject factory = View.FindFactoryForSpaceportId(_selectedObject.ObjectId);

            if (factory is FactoryBuilderMapObject)
            {
                int total = (factory as FactoryBuilderMapObject).Total();
                int limit = (factory as FactoryBuilderMapObject).GetLimit();

                form.SpaceportCurrentUnits = total;
                form.SpaceportUnitsLimit = limit;
            }
        }
    }

    /// <summary>
    /// BuildingInfo lists what the current level provides; BuildingUpgrade lists what the next
    /// level adds. Other modes leave both the field and the form unchanged.
    /// RefreshScrollFieldsAndScaleInfoWidgetsForOpenedForm calls this again with the form's stored
    /// next-level config.
    /// </summary>
    private void SetAvailableTechnologyData(UIFormInfoAndUpgrade form, Dictionary<string, object> nextConfigItem)
    {
        if (_mode == OpenMode.BuildingInfo)
        {
            _availableTechnologyData = GetCurrentTechnologyItems(_selectedObject.Properties, nextConfigItem);
            form.AvailableTechnologyData = _availableTechnologyData;
        }
        else if (_mode == OpenMode.BuildingUpgrade)
        {
            _availableTechnologyData = GetNewTechnologyItems(_selectedObject.Properties, nextConfigItem);
            form.AvailableTechnologyData = _availableTechnologyData;
        }
    }

    /// <summary>
    /// Only Statue objects get statue data; anything else leaves form.Statue untouched.
    /// </summary>
    private void SetStatue(UIFormInfoAndUpgrade form)
    {
        if (form == null || _selectedObject == null)
            return;

        if(_selectedObject is Statue)
        {
            form.Statue = (_selectedObject as Statue).GetCurrentStatue();
        }
    }

    /// <summary>
    /// Fills experience and cost for a building upgrade and returns whether it is blocked. Returns
    /// true when the form or object is missing. A factory is checked and previewed through its
    /// ResearchCenter's code, state and id rather than its own. A heroplace with a linked hero adds
    /// hero_code to the experience action.
    /// </summary>
    private bool FillUpgradeCostAndExperienceForBuilding(UIFormInfoAndUpgrade form)
    {
        if (form == null || _selectedObject == null)
            return true;

        int code = _selectedObject.Code;
        int state = _selectedObject.State;
        int id = _selectedObject.ObjectId;

        ImmediateOnFinishToGetInfoAction gainfAction;

        if (_selectedObject is FactoryBuilderMapObject)
        {
            FactoryBuilderMapObject factory = _selectedObject as FactoryBuilderMapObject;
            code = factory.ResearchCenter.Code;
            state = factory.ResearchCenter.State;
            id = factory.ResearchCenter.ObjectId;
            gainfAction = new ImmediateOnFinishToGetInfoAction(factory.ResearchCenter.Code, false, GetStateForFinishUpgrade(), factory.ResearchCenter.ObjectId);
        }
        else
        {
            gainfAction = new ImmediateOnFinishToGetInfoAction(_selectedObject.Code, false, GetStateForFinishUpgrade(), _selectedObject.ObjectId);
            if (_selectedObject is HeroplaceBuilderMapObject && (_selectedObject as HeroplaceBuilderMapObject).LinkedHero != null)
            {
                gainfAction.AddParameter("hero_code", (_selectedObject as HeroplaceBuilderMapObject).LinkedHero.Code);
            }
        }

        UpgradeAction upgAction;
        if (_upgrade2)
        {
            upgAction = new Upgrade2Action(code, state, id);
        }
        else
        {
            upgAction = new UpgradeAction(code, state, id);
        }

        // The experience action runs before the upgrade check, so the experience is set even when
        // the upgrade turns out blocked.
        gainfAction.Execute(true, true, true, true);
        form.Experience = gainfAction.Exp;

        bool error = CheckAndSetError(form, upgAction);

        // The action's own cost is preferred. The config fallback reads NextLevelItemConfig, which
        // the caller set earlier.
        form.Cost = upgAction.UpgradeCost ?? GetUpgradeCost(form.NextLevelItemConfig);

        return error;
    }

    /// <summary>
    /// Heroplaces always get 3, laboratories get 3 only when isUnit is true, and everything else
    /// gets 1. So a lab gets 3 from SetCostUnitPerk but 1 from
    /// FillUpgradeCostAndExperienceForBuilding.
    /// </summary>
    private int GetStateForFinishUpgrade(bool isUnit = false)
    {
        return (_selectedObject is HeroplaceBuilderMapObject || (_selectedObject is LaboratoryBuilderMapObject && isUnit)) ? 3 : 1;
    }

    /// <summary>
    /// Executes the action with all four flags true and clears ReasonText. It reports failure only
    /// for three error codes, taken from the first error that is not an insufficient-resource one,
    /// or else the first error. Those cases also put the message into ReasonText. Any other error,
    /// including insufficient resources alone, returns false with empty reason text.
    /// </summary>
    private bool CheckAndSetError(UIFormInfoAndUpgrade form, ActionBase action)
    {
        string error = action.Execute(true, true, true, true);
        bool failed = false;

        form.ReasonText = string.Empty;

        if (!string.IsNullOrEmpty(error))
        {
            if (action.ErrorCode(action.GetFirstNonInsufficientResourceErrorOrFirst()) == "command center upgrade level mismatch")
            {
                form.ReasonText = error;
                failed = true;
            }
            else if (action.ErrorCode(action.GetFirstNonInsufficientResourceErrorOrFirst()) == "storage or collector limit reached")
            {
                form.ReasonText = error;
                failed = true;
            }
            else if (action.ErrorCode(action.GetFirstNonInsufficientResourceErrorOrFirst()) == "building is not available on this level")
            {
                form.ReasonText = error;
                failed = true;
            }
        }
        return failed;
    }

#endregion

#region Instruments methods

    /// <summary>
    /// Heroplaces read UpgradeCost and UpgradeResource from the linked hero, giving (0, none) when
    /// there is no hero. Other objects read BuildCost and BuildResource from the given config.
    /// Missing keys default to 0 and ResourceType.none. Enum.Parse throws on a resource name that
    /// is not a ResourceType member.
    /// </summary>
    private CostValueType GetUpgradeCost(Dictionary<string, object> upgradedItemConfig)
    {
        int cost = 0;
        ResourceType resource = ResourceType.none;

        if (_selectedObject is HeroplaceBuilderMapObject)
        {
            HeroplaceBuilderMapObject heroMapObj = _selectedObject as HeroplaceBuilderMapObject;

            if (heroMapObj != null && heroMapObj.LinkedHero != null)
            {
                cost = (int)heroMapObj.LinkedHero.Properties.GetValueOrDefault("UpgradeCost", 0);
                resource = (ResourceType)Enum.Parse(typeof(ResourceType), heroMapObj.LinkedHero.Properties.GetValueOrDefault("UpgradeResource", ResourceType.none.ToString()).ToString());
            }
        }
        else
        {
            cost = (int)upgradedItemConfig.GetValueOrDefault("BuildCost", 0);
            resource = (ResourceType)Enum.Parse(typeof(ResourceType), upgradedItemConfig.GetValueOrDefault("BuildResource", ResourceType.none.ToString()).ToString());
        }

        CostValueType cv = new CostValueType(cost, resource);

        return cv;
    }


#endregion

#region ToolBase methods

    /// <summary>
    /// Only the info/upgrade form type is handled; any other name is ignored. The proxy is added
    /// and set up before InitBuildingUpgradeForm looks it up through GetFormProxy.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(UIFormInfoAndUpgrade).Name)
        {
            UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormInfoAndUpgrade));
            AddFormProxy(proxy);
            proxy.SetupForm(true);
            InitBuildingUpgradeForm();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormInfoAndUpgrade).Name);
    }

    /// <summary>
    /// Closes the single form this tool owns.
    /// </summary>
    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy(typeof(UIFormInfoAndUpgrade)));
    }

    /// <summary>
    /// Close and back both route to OnCloseHandler. Tapping the reason text retries the upgrade.
    /// The form is filled only after every subscription is in place.
    /// </summary>
    private void SetupFormInfoAndUpgrade(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormInfoAndUpgrade form = proxy.GetFormInstance<UIFormInfoAndUpgrade>();
        if (form == null)
            return;

        Subscribe(form.OnCloseEvent, OnCloseHandler);
        Subscribe(form.OnUpgradeEvent, OnUpgrade);
        Subscribe(form.BackButtonEvent, OnCloseHandler);
        Subscribe(form.OnScrollItemEvent, ScrollItemClickedHandler);
        Subscribe(form.UnderFieldsInfoButtonEvent, UnderFieldsInfoButtonHandler);
        Subscribe(form.OnReasonTextEvent, ReasonTextClickedHandler);
        Subscribe(form.CancelButtonEvent, CancelButtonClickedHandler);
        Subscribe(form.YesButtonEvent, YesButtonClickedHandler);
        InitInfoAndUpgradeForm(form);
    }

    /// <summary>
    /// Online updates are subscribed only on a BuilderMapView while in Builder state.
    /// UnsubscribeToEvents removes the handler on any BuilderMapView; removing a handler that was
    /// never added has no effect on a C# event.
    /// </summary>
    protected override void Initialize()
    {
        View.ResearchCompleted += ResearchCompletedHandler;
        BuilderMapView builderView = View as BuilderMapView;
        if (builderView != null && MonoSingleton<App>.Instance.AppState == AppState.Builder)
        {
            builderView.OnlineUpdatedForUid += OnlineUpdatedHandler;
        }
    }


    protected override void UnsubscribeToEvents()
    {
        View.ResearchCompleted -= ResearchCompletedHandler;
        BuilderMapView builderView = View as BuilderMapView;
        if (builderView != null)
        {
            builderView.OnlineUpdatedForUid -= OnlineUpdatedHandler;
        }
    }

    /// <summary>
    /// Updates for other users' ids are ignored.
    /// </summary>
    void OnlineUpdatedHandler(string uid)
    {
        if (MonoSingleton<UserInfo>.Instance.uniqueIdentifier != uid)
            return;

        UnitReceivedHandler();
    }

    /// <summary>
    /// Any completed research closes this panel.
    /// </summary>
    private void ResearchCompletedHandler()
    {
        Destroy();
    }

    /// <summary>
    /// Refreshes only when no child tool is open and an info mode is showing a
    /// SquadBuilderMapObject.
    /// </summary>
    private void UnitReceivedHandler()
    {
        if (ChildTool != null)
            return;

        if (IsInfoMode() && _selectedObject is SquadBuilderMapObject)
        {
            RefreshScrollFieldsAndScaleInfoWidgetsForOpenedForm();
        }
    }

    /// <summary>
    /// Rebuilds the technology list from the form's stored next-level config and then lets the form
    /// redraw its scroll fields and widgets.
    /// </summary>
    private void RefreshScrollFieldsAndScaleInfoWidgetsForOpenedForm()
    {
        this.SetupUIForm<UIFormInfoAndUpgrade>((p, a) =>
             {
                 UIFormInfoAndUpgrade form = p.GetFormInstance<UIFormInfoAndUpgrade>();
                 if (form == null)
                     return;

                 SetAvailableTechnologyData(form, form.NextLevelItemConfig);

                 form.RefreshScrollFieldsAndScaleInfoWidgetsForOpenedForm();
             });
    }
#endregion

    private void BackButtonClickedHandler(UIEventArgs args)
    {
        if (ChildTool != null)
            return;

        Destroy();
    }

    /// <summary>
    /// Opens a nested UnitPerkInfo panel for the clicked unit code with no selected object. It
    /// returns when the argument is not an int, when the code is not positive, or when a child tool
    /// is already open.
    /// </summary>
    private void ScrollItemClickedHandler(UIEventArgs args)
    {
        int unitCode;
        if (!UIEventArgsWithObj.GetParamInt(args, out unitCode))
            return;

        if (ChildTool != null)
            return;

        if (unitCode <= 0)
            return;

        RemoveChildTool();
        UpgradeBuildingTool newTool = new UpgradeBuildingTool(View, null, OpenMode.UnitPerkInfo, unitCode);
        newTool.SetupTool();
        AddChildTool(newTool);
    }

    /// <summary>
    /// Opens a nested perk panel whose mode follows this one: info modes open UnitPerkInfo,
    /// anything else opens UnitPerkUpgrade. The code comes from the hero's perk, a trap's units, or
    /// the SpecialsCode of certain unit classes.
    /// </summary>
    private void UnderFieldsInfoButtonHandler(UIEventArgs args)
    {
        if (ChildTool != null)
            return;

        if (_selectedObject != null && _selectedObject.IsHeroplace())
        {
            HeroplaceBuilderMapObject hero_place = _selectedObject as HeroplaceBuilderMapObject;
            if (hero_place == null)
                return;

            Hero hero = hero_place.LinkedHero as Hero;
            if (hero == null)
                return;
            // When the hero has no perk or perk info is disabled, this shows the level message box
            // and stops here.
            if (!ControlMinAllowedHeroLevel(hero))
                return;
            int perkCode = hero.GetHeroPerkCode();

            if (perkCode == 0 || !(bool)hero.Properties.GetValueOrDefault("perk_info_available", true))
                return;

            RemoveChildTool();
            OpenMode mode = (_mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo) ? OpenMode.UnitPerkInfo : OpenMode.UnitPerkUpgrade;
            UpgradeBuildingTool newTool = new UpgradeBuildingTool(View, _selectedObject, mode, perkCode);
            newTool.SetupTool();
            AddChildTool(newTool);
        }
        else if (_selectedObject != null && _selectedObject is TrapWithUnitsBattleMapObject)
        {
            TrapWithUnitsBattleMapObject mapObj = _selectedObject as TrapWithUnitsBattleMapObject;
            if (mapObj == null)
                return;

            // A trap with units code 0 opens nothing.
            int code = mapObj.GetUnitsCode();
            if (code == 0)
                return;

            RemoveChildTool();
            OpenMode mode = (_mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo) ? OpenMode.UnitPerkInfo : OpenMode.UnitPerkUpgrade;
            UpgradeBuildingTool newTool = new UpgradeBuildingTool(View, _selectedObject, mode, code);
            newTool.SetupTool();
            AddChildTool(newTool);
        }
        else 
        {
            // This branch serves nested unit/perk panels, which have a code but no heroplace or
            // trap. Only class_id 1300, 1400 or 1500 with a non-zero SpecialsCode opens a further
            // panel.
            if (_unitOrPerkCode == 0)
                return;

            Dictionary<string, object> item = LibProcessor.GetConfigAllUnitsByCode(_unitOrPerkCode);
            if (item == null)
                return;

            int classId = (int)item.GetValueOrDefault("class_id", 0);

            switch (classId)
            {
                case 1300:
                case 1400:
                case 1500:

                    int specialIdCode = (int)item.GetValueOrDefault("SpecialsCode", 0);
                    if (specialIdCode == 0)
                        return;

                    RemoveChildTool();
                    OpenMode mode = (_mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo) ? OpenMode.UnitPerkInfo : OpenMode.UnitPerkUpgrade;
                    UpgradeBuildingTool newTool = new UpgradeBuildingTool(View, _selectedObject, mode, specialIdCode);
                    newTool.SetupTool();
                    AddChildTool(newTool);

                    break;
            }
        }
       
    }


    /// <summary>
    /// The null argument goes to OnUpgrade, which ignores it.
    /// </summary>
    private void ReasonTextClickedHandler(UIEventArgs args)
    {
        OnUpgrade(null);
    }

    /// <summary>
    /// Returns true when the hero has a perk and perk_info_available is not false. Otherwise it
    /// shows a message box with min_hero_level_to_get_ability and returns false.
    /// </summary>
    private bool ControlMinAllowedHeroLevel(Hero hero)
    {
        if (hero.GetHeroPerkCode() != 0 && (bool)hero.Properties.GetValueOrDefault("perk_info_available", true))
            return true;

        ShowFormMessageBox(GlobalConstants.DialogStrings.UpgradeHeroTitle,
            L10N.Format(GlobalConstants.DialogStrings.IncreaseHeroLevelUpToFormat, ConfigConstants.min_hero_level_to_get_ability), string.Empty, string.Empty, UIFormMessageBox.ButtonsSetup.YesClose, GlobalConstants.DialogStrings.Ok);

        return false;
    }

    /// <summary>
    /// Builds the list of what the current level provides, reading user upgrade codes from
    /// visit_world in Visit state and from world otherwise. currentItem must contain class_id,
    /// since it is read with the indexer. Unlisted class ids return an empty list.
    /// </summary>
    private List<AvailableTechnologyItem> GetCurrentTechnologyItems(Dictionary<string, object> currentItem, Dictionary<string, object> nextItem)
    {
        List<AvailableTechnologyItem> listNew = new List<AvailableTechnologyItem>();
        int class_id = (int) currentItem["class_id"];
        var world = ClassSingleton<LibModel>.Instance.world;

		if (MonoSingleton<App>.Instance.AppState == AppState.Visit)
			world = ClassSingleton<LibModel>.Instance.visit_world;

		switch (class_id)
        {
            // Each listed class present in the config with a non-zero count becomes a building
            // item, labelled with that count. Classes whose user upgrade code has no item config
            // are skipped.
            case 40100: // scan possible building and research centers' upgrades
                for (int a = 0; a < GlobalConstants.ObjectsClassIds.IdsList.Count; a++)
                {
                    int class_ = GlobalConstants.ObjectsClassIds.IdsList[a];
                    if (!currentItem.ContainsKey(class_.ToString())) continue;
                    int count = (int) currentItem[class_.ToString()];

                    AvailableTechnologyItem listItem = new AvailableTechnologyItem();

                    listItem.isBuilding = true;
                    listItem.class_id = class_;
                    ClassSingleton<LibModel>.Instance.ExecuteOnWorld(world, () => {
                        listItem.code = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", 
                            listItem.class_id.ToString());
                    });
                    if (LibProcessor.GetConfigItemByCode(listItem.code) == null)
                        continue;

                    if (count != 0)
                    {
                        listItem.Text = count.ToString();
                        listNew.Add(listItem);
                    }
                }
                break;
            // CanBuildClasses holds class ids as strings; each is parsed with Int32.Parse and
            // shown without text. Unknown unit codes are skipped.
            case 50100: // hero place can only hire some type of heroes
            case 50200: // Mobile Space Academy can also only hire some type of heroes
                var canbuild = currentItem.GetValueOrDefault("CanBuildClasses") as string[];
				if (canbuild != null) {
					for (int a = 0; a < canbuild.Length; a++) {
						var cbclass = canbuild [a];

						AvailableTechnologyItem listItem = new AvailableTechnologyItem();

						listItem.isBuilding = false;
						listItem.class_id = Int32.Parse(cbclass);
						ClassSingleton<LibModel>.Instance.ExecuteOnWorld(world, () => {
							listItem.code = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", 
								listItem.class_id.ToString());
						});

						if (LibProcessor.GetConfigAllUnitsByCode(listItem.code) == null)
							continue;

						listItem.Text = string.Empty;
						listNew.Add(listItem);
					}
				}
                
                break;
            // Sums factory units of each class over every military base in the view. Example:
            // class X with 3 units in one base and 2 in another gives one item with Text "5". Zero
            // counts and codes without a unit config are skipped.
            case 60100: // military base
                ClassSingleton<LibModel>.Instance.ExecuteOnWorld(world, () => {
                    for (int mbNumber = 0; mbNumber < View.MilitaryBases.Count; mbNumber++)
                    {
                        FactoryBuilderMapObject factory = (View.MilitaryBases[mbNumber] as MilitaryBaseBuilderMapObject).Factory;
                        if (factory == null)
                            continue;

                        foreach (KeyValuePair<int, int> unit in factory.GetFactoryUnits())
                        {
                            if (unit.Value == 0)
                                continue;

                            AvailableTechnologyItem listItem = listNew.Find(el => el.class_id == unit.Key);

                            if (listItem == null)
                            {
                                listItem = new AvailableTechnologyItem();

                                int code = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", unit.Key.ToString());
                                Dictionary<string, object> itemConfig = LibProcessor.GetConfigUnitByCode(code);
                                if(itemConfig == null)
                                {
                                    continue;
                                }

                                listItem.isBuilding = false;
                                listItem.class_id = unit.Key;
                                listItem.level = (int)itemConfig.GetValueOrDefault("level", -1);
                                listItem.code = code;
                                listItem.Text = unit.Value.ToString();
                                listNew.Add(listItem);
                            }
                            else
                            {
                                listItem.Text = (Int32.Parse(listItem.Text) + unit.Value).ToString();
                            }
                        }
                    }

                    // Сортировка юнитов
                    listNew.Sort((it1, it2) => Mathf.Clamp(it1.class_id - it2.class_id, -1, 1));
                });
                break;
            // Lists the online unit counts of the player, or of the visit uid placeholder when
            // visiting. Keys that don't parse as ints, zero counts and unknown unit configs are
            // skipped. Nothing is listed when no online state exists.
            case 45200:
                bool visiting = false;
                var w = ClassSingleton<LibModel>.Instance.world;
                if (MonoSingleton<App>.Instance.AppState == AppState.Visit)
                {
                    visiting = true;
                    w = ClassSingleton<LibModel>.Instance.visit_world;
                }
                
                ClassSingleton<LibModel>.Instance.ExecuteOnWorld(w, () => {
                    OnlineStateManager.OnlineAndVersion online = OnlineStateManager.Instance.GetOnline(visiting ? "__VISIT_UID__" : MonoSingleton<UserInfo>.Instance.uniqueIdentifier);
                    if (online == null)
                        return;

                    Dictionary<string, int> units = online.GetUnits(ClassSingleton<LibModel>.Instance.IsSquadWarVisit);
                    if(units != null)
                    {
                        foreach(KeyValuePair<string, int> pair in units)
                        {
                            int unitCode;
                            if (!int.TryParse(pair.Key, out unitCode) || pair.Value == 0)
                                continue;

                            Dictionary<string, object> itemConfig = LibProcessor.GetConfigUnitByCode(unitCode);
                            if (itemConfig == null)
                                continue;

                            AvailableTechnologyItem listItem = new AvailableTechnologyItem();

                            listItem.isBuilding = false;
                            listItem.class_id = (int)itemConfig.GetValueOrDefault("class_id", 0);
                            listItem.level = (int)itemConfig.GetValueOrDefault("level", -1);
                            listItem.code = unitCode;
                            listItem.Text = pair.Value.ToString();
                            listNew.Add(listItem);
                        }
                    }

                });
                break;
        }

        return listNew;
    }

    /// <summary>
    /// Builds the list of what the next level adds over the current one. Unlisted class ids return
    /// an empty list.
    /// </summary>
    private List<AvailableTechnologyItem> GetNewTechnologyItems(Dictionary<string, object> currentItem, Dictionary<string, object> nextItem)
    {
        List<AvailableTechnologyItem> listNew = new List<AvailableTechnologyItem>();

        var world = ClassSingleton<LibModel>.Instance.world;

		if (MonoSingleton<App>.Instance.AppState == AppState.Visit)
			world = ClassSingleton<LibModel>.Instance.visit_world;

		int class_id = (int)currentItem["class_id"];
        switch (class_id)
        {
            case 40100: // scan possible building and research centers' upgrades
                for (int a = 0; a < GlobalConstants.ObjectsClassIds.IdsList.Count; a++)
                {
                    int class_ = GlobalConstants.ObjectsClassIds.IdsList[a];
                    // Only classes present in the next config count; a class missing there is
                    // skipped even if the current config has it.
                    if (!nextItem.ContainsKey(class_.ToString()))
                        continue;

                    int countCurrent = (int)currentItem.GetValueOrDefault(class_.ToString(), 0);
                    int countNext = (int)nextItem.GetValueOrDefault(class_.ToString(), 0);
                    if (countNext == 0)
                        continue;

                    AvailableTechnologyItem listItem = new AvailableTechnologyItem();

                    listItem.class_id = class_;

                    ClassSingleton<LibModel>.Instance.ExecuteOnWorld(world, () => {
                        listItem.code = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", listItem.class_id.ToString());
                        // A user upgrade code of 0 falls back to class_ + 1.
                        if (listItem.code == 0) listItem.code = class_ + 1;
                    });

                    if (LibProcessor.GetConfigItemByCode(listItem.code) == null)
                        continue;

                    listItem.isBuilding = true;
                    // A class absent at the current level is marked new. Otherwise only a positive
                    // increase is listed. Example: current 2 and next 3 gives Text "1"; equal
                    // counts add nothing.
                    if (countCurrent == 0)
                    {
                        listItem.isNew = true;
                        listItem.Text = GlobalConstants.ShopStrings.NewText;
                        listNew.Add(listItem);
                    }
                    else if (countNext - countCurrent > 0)
                    {
                        listItem.Text = string.Format("{0}", countNext - countCurrent);
                        listNew.Add(listItem);
                    }
                }
                break;
            case 50100: // hero place can only hire some type of heroes
            case 50200: // Mobile Space Academy can also only hire some type of heroes
                var canbuild = nextItem.GetValueOrDefault("CanBuildClasses") as string[];
                if (canbuild != null)
                {
                    for (int a = 0; a < canbuild.Length; a++)
                    {
                        var cbclass = canbuild[a];

						// Hero classes already hireable at the current level are left out, so only
						// newly unlocked ones appear, each marked new.
						var cb_cur = currentItem.GetValueOrDefault("CanBuildClasses") as string[];
						if (cb_cur != null && Array.IndexOf<string>(cb_cur, cbclass) != -1)
							continue;

                        AvailableTechnologyItem listItem = new AvailableTechnologyItem();

                        listItem.class_id = Int32.Parse(cbclass);

                        ClassSingleton<LibModel>.Instance.ExecuteOnWorld(world, () => {
                            listItem.code = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", 
                                listItem.class_id.ToString());
                        });

                        if (LibProcessor.GetConfigAllUnitsByCode(listItem.code) == null)
                            continue;

                        listItem.isBuilding = false;
                        listItem.isNew = true;
                        listItem.Text = GlobalConstants.ShopStrings.NewText;
                        listNew.Add(listItem);
                    }
                }

                break;
        }

        return listNew;
    }

    /// <summary>
    /// Only the two upgrade modes do anything. Unit or perk upgrades take class_id from the unit
    /// library and give up when the code has no unit config.
    /// </summary>
    private void OnUpgrade(UIEventArgs args)
    {
        if (ChildTool != null)
            return;

        if (_mode == OpenMode.BuildingUpgrade)
        {
            UpgradeObject(_selectedObject, _upgrade2, new CallbackObject(AfterUpgradeCallback), null);
        }
        else if (_mode == OpenMode.UnitPerkUpgrade)
        {
            Dictionary<string, object> item = LibProcessor.GetConfigUnitByCode(_unitOrPerkCode);

            if (item == null)
                return;

            int cid = (int)item.GetValueOrDefault("class_id", 0);

            UpgradeUnitOrPerk(_selectedObject, cid, new CallbackObject(AfterUpgradeCallback), null);
        }
    }

    /// <summary>
    /// Destroys this tool first, then sends the queued actions. For walls, the object's state is
    /// refreshed, and if View finds a surrounding wall of lower level, a SelectObjectTool for it is
    /// attached under the view's active tool.
    /// </summary>
    private void AfterUpgradeCallback(object obj)
    {
        Destroy();
        View.SendActions();

        if (_selectedObject.GetObjectType() == MapObjectType.Wall)
        {
            _selectedObject.OnStateChanged();
            MapObject wallAround = View.GetWallAroundWithLowerLevel(_selectedObject);

            if (wallAround != null)
            {
                SelectObjectTool tool = new SelectObjectTool(View, wallAround);
                tool.SetupTool();
                View.ActiveTool.AddChildTool(tool);
            }
        }
    }

    private void OnCloseHandler(UIEventArgs args)
    {
        if (ChildTool != null)
            return;

        Destroy();
    }

	/// <summary>
	/// Runs after the delete dialog is confirmed. Objects with ClassId 45200 issue one squad
	/// removal per item, and ClassId 60100 removes units from factories across military bases.
	/// Items with ItemsToRemoveCount 0 are skipped, and other classes do nothing. Queued actions
	/// are sent and the form is rebuilt afterwards.
	/// </summary>
	private void PerformRemoveUnits() {
		if (_availableTechnologyData == null || _availableTechnologyData.Count == 0 ||
            _selectedObject == null)
			return;

        var isunit = _selectedObject.ClassId == 45200;
        var ismb = _selectedObject.ClassId == 60100;

        if (!isunit && !ismb)
            return;

		foreach (AvailableTechnologyItem item in _availableTechnologyData) {
			if (item.ItemsToRemoveCount == 0) {
				continue;
			}
			if (isunit) {
				RemoveUnitFromSquadAction action = new RemoveUnitFromSquadAction(_selectedObject.Code, _selectedObject.ObjectId, item.code, item.ItemsToRemoveCount);
				ExecuteAction(action);
			} else if (ismb) {
                // The selected base is tried first, then the others in view order until the item's
                // remaining count reaches zero.
                TryToRemoveUnitsFromMilitaryBase(_selectedObject, item.class_id, item.code, item);
				for (var i = 0; i < View.MilitaryBases.Count; i++) {
					if (item.ItemsToRemoveCount <= 0)
						break;
					if (View.MilitaryBases[i] == _selectedObject)
						continue;
					TryToRemoveUnitsFromMilitaryBase(View.MilitaryBases[i], item.class_id, item.code, item);
				}
			}
		}

		View.SendActions();
		InitBuildingUpgradeForm();
	}

	/// <summary>
	/// Removes min(requested, available) units of the class from the base's factory and lowers the
	/// item's remaining count. Example: request 5 with 3 available removes 3 and leaves 2; request
	/// 2 with 4 available removes 2 and leaves 0. Bases without a factory are skipped.
	/// </summary>
	private void TryToRemoveUnitsFromMilitaryBase(MapObject obj, int unitClass, int unitCode, AvailableTechnologyItem item) {
		MilitaryBaseBuilderMapObject mbo = obj as MilitaryBaseBuilderMapObject;
		if (mbo == null || mbo.Factory == null)
			return;
		FactoryBuilderMapObject fac = mbo.Factory;
		int unitsCount = ClassSingleton<LibModel>.Instance.Get("factory_units", fac.ObjectId.ToString(), unitClass.ToString());
		int unitsToRemove = Math.Min(item.ItemsToRemoveCount, unitsCount);
		if (unitsCount > item.ItemsToRemoveCount)
			item.ItemsToRemoveCount = 0;
		else
			item.ItemsToRemoveCount -= unitsCount;
		RemoveUnitFromFactoryAction action = new RemoveUnitFromFactoryAction(fac.Code, fac.ObjectId, unitCode, unitsToRemove);
		ExecuteAction(action);
	}

	/// <summary>
	/// Both the yes and no callback parameters are DeleteMilitaryUnits, which is how
	/// YesFormMessageBox and NoFormMessageBox recognise this dialog.
	/// </summary>
	private void YesButtonClickedHandler(UIEventArgs args) {
		ShowFormMessageBox(GlobalConstants.DialogStrings.DeleteMilitaryUnits,
			GlobalConstants.DialogStrings.DeleteMilitaryUnitsQuestion,
			GlobalConstants.DialogStrings.DeleteMilitaryUnits,
			GlobalConstants.DialogStrings.DeleteMilitaryUnits,
			UIFormMessageBox.ButtonsSetup.YesNo,
			GlobalConstants.DialogStrings.Yes);
	}

	/// <summary>
	/// Clears the per-item removal choices on the form and turns off its cancel/yes button group.
	/// </summary>
	private void CancelButtonClickedHandler(UIEventArgs args) {
		UIFormInfoAndUpgrade form = GetForm<UIFormInfoAndUpgrade>();
		if (form != null) {
			form.ResetItemsToRemoveAndOffCancelYesButtonsGroup();
		}
	}

	/// <summary>
	/// Removal runs only for the DeleteMilitaryUnits parameter. The hero-level box passes an empty
	/// string, so its button does nothing here.
	/// </summary>
	private void YesFormMessageBox(UIEventArgs args) {
		string res;
		if (UIEventArgsWithObj.GetParamString(args, out res)) {
			string sres = res.ToString();
			if (sres == GlobalConstants.DialogStrings.DeleteMilitaryUnits) {
				PerformRemoveUnits();
			}
		}
	}

	/// <summary>
	/// Declining the delete dialog clears the removal choices the same way Cancel does.
	/// </summary>
	private void NoFormMessageBox(UIEventArgs args) {
		string res;
		if (args != null && UIEventArgsWithObj.GetParamString(args, out res)) {
			string sres = res.ToString();
			if (sres == GlobalConstants.DialogStrings.DeleteMilitaryUnits) {
				CancelButtonClickedHandler(null);
			}
		}
	}

	/// <summary>
	/// The six values are packed in a fixed order that
	/// UIEventArgsWithObjects.GetMessageBoxArguments unpacks in SetupFormMessageBoxWithParams.
	/// </summary>
	private void ShowFormMessageBox(string title, string message, string yesCallbackParam, string noCallbackParam, UIFormMessageBox.ButtonsSetup buttonsMode, string yesButtonTex) {
		AddMessageBoxTool(true,
			SetupFormMessageBoxWithParams,
			new UIEventArgsWithObjects(null, new object[] { title, message, yesCallbackParam, noCallbackParam, buttonsMode, yesButtonTex }),
			YesFormMessageBox,
			NoFormMessageBox,
			null);
	}

	/// <summary>
	/// If the arguments can't be unpacked, or the proxy has no UIFormMessageBox instance, the box
	/// is left unset.
	/// </summary>
	private void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args) {
		string title, message, yesCallbackParam, noCallbackParam;
		UIFormMessageBox.ButtonsSetup buttonsMode;
		string yesButtonTex;
		if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out message, out yesCallbackParam, out noCallbackParam, out buttonsMode, out yesButtonTex))
			return;
		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if (form != null) {
			form.SetMessage(buttonsMode, title, message, yesCallbackParam, noCallbackParam);
            form.SetupYesButtonText(yesButtonTex);
		}
	}
}
