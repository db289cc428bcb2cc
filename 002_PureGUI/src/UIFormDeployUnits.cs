/*
 * Runs the deploy bar, which has two parts: a scroll list of units and heroes built from Units,
 * and perk widgets built from Perks. Perk widgets are split into two layout groups by whether
 * their class id is in the Aurora id list. UpdateWidgets refreshes the counters and perk widgets,
 * sorts _units with heroes first, and hands the scroll a copy of the list. When the scroll reports
 * it is populated, the form locks or unlocks scrolling, and a job waits one frame, freezes the
 * perk layouts, waits DEPLOY_SHOW_DELAY seconds and sets Root.alpha to 1. Selection comes from
 * UIDeployUnitWidget.OnSelected, and game events (deploy, hero death or damage, cooldown) rewrite
 * the matching DeployUnitsInfo and redraw its widget if one exists. Only RefreshUnitsDataList
 * fills _units, so it must run after Units changes and before UpdateWidgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFormDeployUnits : UIForm
{
    /// <summary>
    /// Measured in real seconds, counted after the extra frame that ShowScrollWithDelay waits
    /// first.
    /// </summary>
    private const float DEPLOY_SHOW_DELAY = 0.1f;
    /// <summary>
    /// Class id that skips the upgrade lookup in GetRefreshedDeployUnitsInfoData, so it keeps level
    /// 0 and code 0 and may get the campaign deploy icon.
    /// </summary>
    private const int PLANET_DEFAULT_SQUAD_ID = 45200;
    public CanvasGroup Root;
    public UIScrollList Scroll;
    /// <summary>
    /// Maps class id to count. DeployUnit indexes it with SelectedUnitClass and LockHeroPerkIfDied
    /// with its argument, so those keys must be present or the indexer throws.
    /// </summary>
    public SortedDictionary<int, int> Units;
    /// <summary>
    /// Maps perk class id to count. Because it is a SortedDictionary, InitializePerksItems walks it
    /// in ascending key order.
    /// </summary>
    public SortedDictionary<int, int> Perks;
    public HorizontalLayoutGroup UnitsAndPerksGroup;
    public HorizontalLayoutGroup PerksGroup;
    public LayoutElement PerksGroupLayoutElement;
    public HorizontalLayoutGroup AuroraPerksGroup;
    public LayoutElement AuroraPerksLayoutElement;
    public GameObject PerkWidgetPrefab;
    public GameObject EnergyCounterGroup;
    public UISmoothTextCounter OnlineUnitsCounter;
    public UISmoothTextCounter EnergyCounter;
    public FxText TutorialHelpText;
    public GameObject Frames;
    public RectOffset WithFramesUnitsGroupLayoutPadding;
    public RectOffset NoFramesUnitsGroupLayoutPadding;
    public Image ScrollMaskImage;
    public Mask ScrollMask;
    private readonly string[] _keys = new[]
     {
      "1", "2", "3", "4", "5", "6", "7", "8", "9", "0"
     };
    /// <summary>
    /// Pool of perk widgets reused by position on each InitializePerksItems call. It only grows,
    /// and widgets beyond the current perk count stay hidden.
    /// </summary>
    private readonly List<UIDeployUnitWidget> PerksList = new List<UIDeployUnitWidget>();
    /// <summary>
    /// Debug switch that is ANDed into every SwitchScrollMask call. When it is false the mask stays
    /// off whatever the layout asks for.
    /// </summary>
    private bool _scrollMaskSwitchedFormDebugTool = true;

    public UIAction SelectedItemChangedEvent = new UIAction();
    public UIAction DeployUnitWidgetClickedEvent = new UIAction();

    /// <summary>
    /// Widgets reached by Alt plus a number key: the Aurora group's widgets come first, then the
    /// other group's.
    /// </summary>
    private readonly List<UIDeployUnitWidget> _perks = new List<UIDeployUnitWidget>();
    private Vector3 _perksScale = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Last Scroll.scrollSize seen by LateUpdate; a different value triggers a scroll reset.
    /// </summary>
    private float _lastScrollSize;
    /// <summary>
    /// Data handed to the scroll. After SortUnitsHeroesFirst, this order is also what the plain
    /// number keys index into.
    /// </summary>
    private readonly List<DeployUnitsInfo> _units = new List<DeployUnitsInfo>();
    private DeployUnitsInfo _selectedDeployUnitsInfo;
    /// <summary>
    /// Both OnEnable and UpdateWidgets subscribe, so this flag keeps ScrollPopulated from being
    /// added twice.
    /// </summary>
    private bool _subscribedToScrollPopulated;
    private Job _showDeployScroll;
    /// <summary>
    /// Set by UpdatePerksCooldown and cleared on enable, on disable and in ResetForm.
    /// </summary>
    private bool _cooldownIsActive = false;

    [HideInInspector]
    public int SelectedUnitClass = -1;

    protected override void Awake()
    {
        base.Awake();

        // The form starts hidden. Only the delayed show job sets alpha back to 1, and
        // FormIsVisible tests for exactly 1.
        Root.alpha = 0;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ResetCooldownFlag();
        SubscribeToScrollPopulated();

        UIDeployUnitWidget.OnSelected += OnDeployUnitWidgetSelected;
        Hero.OnHeroReceiveDamage += HeroReceiveDamageHandler;

        ShowTutorialHelpText();

        // Widgets are rebuilt only while the form is hidden and no show job is running, so a show
        // that is in progress is not restarted.
        if (FormIsNotVisibleAndNotInShowProcess)
        {
            UpdateWidgets();
        }
        DebugTool.SCROLL_MASK_SWITCHED += DebugToolScrollMaskSwitched;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        ResetCooldownFlag();
        UnsubscribeFromScrollPopulated();

        UIDeployUnitWidget.OnSelected -= OnDeployUnitWidgetSelected;
        Hero.OnHeroReceiveDamage -= HeroReceiveDamageHandler;

        // Stops a pending show so it cannot set Root.alpha after the form is disabled.
        JobHelper.kill_job(_showDeployScroll);
        DebugTool.SCROLL_MASK_SWITCHED -= DebugToolScrollMaskSwitched;
    }

    private void LateUpdate()
    {
        ControlScrollResetIfScrollSizeChanged();
    }
    
    private void Update()
    {
    }

    /// <summary>
    /// Maps key "1".."9" to index 0..8 and "0" to 9; for example "0" parses to 0, minus 1 gives -1,
    /// which becomes 9. With Alt it picks from _perks. Otherwise it picks from _units, but only
    /// when the scroll currently has a widget for that data, and then scrolls to it. A key that is
    /// not a number, or an index past the list, does nothing.
    /// </summary>
    private void ProcessKey(string key, bool altPressed)
    {
        var widget = (UIDeployUnitWidget)null;
        int index;
        if (!int.TryParse(key, out index)) return;
        if ((index -= 1) == -1) index = 9;

        if (altPressed)
        {
            if (index >= _perks.Count) return;
            widget = _perks[index];
        }
        else
        {
            if (index >= _units.Count) return;
            var info = _units[index];
            widget = Scroll.GetWidgetAccordingData(info) as UIDeployUnitWidget;
            if (widget == null) return;
            Scroll.ScrollTo(index, true);
        }

        TrySelectWidget(widget);
    }

    private void DebugToolScrollMaskSwitched(bool obj)
    {
        _scrollMaskSwitchedFormDebugTool = obj;
        this.SwitchScrollMask(obj);
    }

    public void SwitchScrollMask(bool active)
    {
        // The mask turns on only when both the debug switch and the caller ask for it.
        active = _scrollMaskSwitchedFormDebugTool && active;
        ScrollMaskImage.enabled = active;
        ScrollMask.enabled = active;
    }

    private void ControlScrollResetIfScrollSizeChanged()
    {
        // Skipped until the scroll is initialized. A resize rebuilds the units but keeps the perk
        // widgets.
        if (!Scroll.Initialized || _lastScrollSize == Scroll.scrollSize) return;
        _lastScrollSize = Scroll.scrollSize;
        ResetScroll(false);
    }

    /// <summary>
    /// Clears the scroll, optionally rebuilds the perks, and then calls UpdateWidgets, whose
    /// refresh later raises ScrollPopulated.
    /// </summary>
    public void ResetScroll(bool resetPerks = true)
    {
        Scroll.Clear();

        if (resetPerks)
            InitializePerksItems();

        UpdateWidgets();
    }

    private void ControlScrollLock()
    {
        // When the content fits, scrolling is locked and the frames and mask are hidden with the
        // no-frames padding. Otherwise scrolling is unlocked and the framed padding, frames and
        // mask are shown.
        if (Scroll.ContentSizeLessThenScrollSize)
        {
            SetTargetLayoutPaddings(UnitsAndPerksGroup.padding, NoFramesUnitsGroupLayoutPadding);

            Scroll.Lock();
            Frames.SetActive(false);
            SwitchScrollMask(false);
        }
        else
        {
            Scroll.Unlock();

            SetTargetLayoutPaddings(UnitsAndPerksGroup.padding, WithFramesUnitsGroupLayoutPadding);

            Frames.SetActive(true);
            SwitchScrollMask(true);
        }
    }

    /// <summary>
    /// Copies the four values into target instead of replacing the reference, so target and ro
    /// remain separate objects.
    /// </summary>
    private void SetTargetLayoutPaddings(RectOffset target, RectOffset ro)
    {
        target.top = ro.top;
        target.right = ro.right;
        target.bottom = ro.bottom;
        target.left = ro.left;
    }

    public void ShowTutorialHelpText()
    {
        TutorialHelpText.text = GlobalConstants.DialogStrings.TapToDeployOnFreeArea;
        // The hint stays visible only until the tutorial is completed.
        TutorialHelpText.gameObject.SetActive(!ClassSingleton<LibModel>.@get.TutorialCompleted());
    }

    public void HideTutorialHelpText()
    {
        TutorialHelpText.gameObject.SetActive(false);
    }

    public void InitializePerksItems()
    {
        // Re-enables layouts that SwitchOffPerksLayouts may have frozen, so new widgets can be
        // placed.
        SwitchOnPerksLayouts();

        SwitchOffPerksWidgets();

        UIDeployUnitWidget auroraItem;
        var isAuroraPerk = false;
        var j = 0;
        foreach (var el in Perks)
        {
            isAuroraPerk = GlobalConstants.AuroraPerksClassIds.IdsList.Contains(el.Key);

            // The j-th perk reuses PerksList[j] if it exists. Otherwise a new widget is created
            // under the group chosen by Aurora membership.
            auroraItem = j >= PerksList.Count ? CreateNewPerkWidget(isAuroraPerk) : PerksList[j];

            auroraItem.gameObject.SetActive(true);
            if (j >= PerksList.Count)
                PerksList.Add(auroraItem);

            auroraItem.index = j;
            auroraItem.first = false;
            auroraItem.last = false;

            RefreshPerkItemDeployInfoData(auroraItem, el.Key, Perks[el.Key]);

            j++;
        }

        // Runs after the loop, so every active widget already holds its new data.
        SetupFirstLastFlags();

        // GetComponentsInChildren skips inactive objects by default, so the pooled widgets hidden
        // above are not collected.
        var aurora = AuroraPerksGroup.GetComponentsInChildren<UIDeployUnitWidget>();
        var other = PerksGroup.GetComponentsInChildren<UIDeployUnitWidget>();

        _perks.AddRange(aurora);
        _perks.AddRange(other);
    }

    private void SetupFirstLastFlags()
    {
        // Within each group (non-Aurora, then Aurora), marks the first and last widget in
        // PerksList order. A group with a single widget gets both flags.
        var first = PerksList.Find(el => !GlobalConstants.AuroraPerksClassIds.IdsList.Contains(el.UnitClass));
        if (first != null)
        {
            first.first = true;

            var last = PerksList.FindLast(el => !GlobalConstants.AuroraPerksClassIds.IdsList.Contains(el.UnitClass));
            if (last != null) last.last = true;
        }

        var firstAurora = PerksList.Find(el => GlobalConstants.AuroraPerksClassIds.IdsList.Contains(el.UnitClass));
        if (firstAurora != null)
        {
            firstAurora.first = true;

            var lastAurora = PerksList.FindLast(el => GlobalConstants.AuroraPerksClassIds.IdsList.Contains(el.UnitClass));
            if (lastAurora != null) lastAurora.last = true;
        }
    }

    private UIDeployUnitWidget CreateNewPerkWidget(bool auroraPerk)
    {
        var widget = Instantiate(PerkWidgetPrefab).GetComponent<UIDeployUnitWidget>();
        
        // Passing false to SetParent keeps local values, which are then set to a zero position and
        // _perksScale.
        widget.rectTransform.SetParent(!auroraPerk ? PerksGroup.transform : AuroraPerksGroup.transform, false);
        widget.rectTransform.anchoredPosition3D = Vector3.zero;
        widget.rectTransform.localScale = _perksScale;

        return widget;
    }

    private void SwitchOffPerksWidgets()
    {
        for (var i = 0; i < PerksList.Count; i++)
        {
            var widget = PerksList[i];

            widget.first = false;
            widget.last = false;

            widget.gameObject.SetActive(false);
            widget.Clear();
        }
    }

    private void RefreshPerkItemDeployInfoData(UIDeployUnitWidget item, int perkId, int count)
    {
        // A new info object is built on each refresh. The old cooldown values carry over only when
        // the widget already showed the same perk id.
        var deployInfo = item.ScrollItemData as DeployUnitsInfo;
        var perkDeployInfo = GetRefreshedDeployUnitsInfoData(perkId, count);

        if (deployInfo != null && deployInfo.ClassId == perkId)
        {
            perkDeployInfo.perkCooldownAt = deployInfo.perkCooldownAt;
            perkDeployInfo.perkCooldownPeriod = deployInfo.perkCooldownPeriod;
        }

        ControlPerkCooldownValues(perkDeployInfo);

        item.RefreshBase(perkDeployInfo);
    }

    /// <summary>
    /// If the stored perkCooldownAt equals Perk.PerkAvailableAt, the period is kept. Otherwise both
    /// values are set again, with the period computed against the current server time.
    /// </summary>
    private void ControlPerkCooldownValues(DeployUnitsInfo deployInfo)
    {
        var perkAvailableAt = Perk.PerkAvailableAt(deployInfo.Code);

        if (deployInfo.perkCooldownAt == perkAvailableAt) return;

        deployInfo.perkCooldownAt = perkAvailableAt;
        deployInfo.perkCooldownPeriod = Perk.PerkIsAvailableAtTime(deployInfo.Code, SyncQueue.@get.serverTime);
    }

    public void UpdateOnlineUnitsLimit(int deployedUnits, int maxUnits)
    {
        // For example, 3 deployed out of 10 shows "3/10".
        OnlineUnitsCounter.Counter.text = $"{deployedUnits}/{maxUnits}";
    }

    public void DisableOnlineUnitsCounter()
    {
        OnlineUnitsCounter.gameObject.SetActive(false);
    }

    private void ItemClicked(object sender)
    {
        // The sender may be a child of the widget, so the lookup walks up to the owning
        // UIDeployUnitWidget.
        var widget = FormUtility.FindParentObject<UIDeployUnitWidget>(sender as UIBehaviour);
        if (widget == null) return;

        TrySelectWidget(widget);
    }

    private void TrySelectWidget(UIDeployUnitWidget widget)
    {
        // Only a Normal widget becomes Selected. The event is always raised with both states, so
        // listeners can tell Normal→Selected from a click on a widget in any other state.
        var oldState = widget.State;
        if (widget.State == DeployWidgetState.Normal)
        {
            widget.State = DeployWidgetState.Selected;
        }

        InvokeUIAction(DeployUnitWidgetClickedEvent, new UIEventArgsWithObjects(this, widget, oldState, widget.State), false);
    }

    /// <summary>
    /// Copies each group's current size into its LayoutElement before disabling the group, so the
    /// parent keeps the space while the children stop being laid out.
    /// </summary>
    private void SwitchOffPerksLayouts()
    {
        if (PerksGroup.enabled)
        {
            SetMinSizeToLayout(PerksGroupLayoutElement);
            PerksGroup.enabled = false;
        }

        if (AuroraPerksGroup.enabled)
        {
            SetMinSizeToLayout(AuroraPerksLayoutElement);
            AuroraPerksGroup.enabled = false;
        }
    }

    private void SwitchOnPerksLayouts()
    {
        ResetLayoutMinSize(PerksGroupLayoutElement);
        ResetLayoutMinSize(AuroraPerksLayoutElement);

        PerksGroup.enabled = true;
        AuroraPerksGroup.enabled = true;
    }

    private static void SetMinSizeToLayout(LayoutElement lEl)
    {
        if (lEl == null) return;
        var rectTransform = lEl.gameObject.GetComponent<RectTransform>();

        lEl.minWidth = rectTransform.rect.width;
        lEl.minHeight = rectTransform.rect.height;

        lEl.preferredWidth = rectTransform.rect.width;
        lEl.preferredHeight = rectTransform.rect.height;
    }

    private static void ResetLayoutMinSize(LayoutElement lEl)
    {
        if (lEl == null) return;

        // -1 leaves these LayoutElement sizes unset, so the group goes back to sizing from its
        // children.
        lEl.minWidth = -1;
        lEl.minHeight = -1;

        lEl.preferredWidth = -1;
        lEl.preferredHeight = -1;
    }

    private void OnDeployUnitWidgetSelected(UIDeployUnitWidget item)
    {
        // The previous selection is reset to Normal and cleared first. Because of that, the
        // comparison below is true whenever the widget carries DeployUnitsInfo data, including a
        // repeat selection of the same item.
        if (_selectedDeployUnitsInfo != null)
        {
            _selectedDeployUnitsInfo.State = DeployWidgetState.Normal;
            _selectedDeployUnitsInfo = null;
        }

        SelectedUnitClass = item.UnitClass;
        var info = item.ScrollItemData as DeployUnitsInfo;

        if (_selectedDeployUnitsInfo != info)
            InvokeUIAction(SelectedItemChangedEvent, new UIEventArgsWithObj(this, item), false);

        _selectedDeployUnitsInfo = info;

        if (_selectedDeployUnitsInfo != null)
            _selectedDeployUnitsInfo.State = DeployWidgetState.Selected;
    }

    /// <summary>
    /// Runs after a deploy. For a unit, it rebuilds the info from Units and copies the count, state
    /// and hero fields into the object the scroll already holds, so the widget lookup still finds
    /// it. For a perk, it refreshes every perk widget.
    /// </summary>
    public void DeployUnit(bool perkToDeploy = false)
    {
        RefreshEnergyAndOnlineUnitsCounters();

        if (!perkToDeploy)
        {
            if (_selectedDeployUnitsInfo == null) return;
            var info = GetRefreshedDeployUnitsInfoData(SelectedUnitClass, Units[SelectedUnitClass]);
            UpdateSelectedItemHeroInfo(_selectedDeployUnitsInfo, info);

            _selectedDeployUnitsInfo.Count = info.Count;
            _selectedDeployUnitsInfo.State = info.State;

            RefreshDeployUnitWidgeIfVisible(_selectedDeployUnitsInfo);
        }
        else
        {
            RefreshPerksItemWidgets();
        }
    }

    private void UpdateSelectedItemHeroInfo(DeployUnitsInfo dataToUpdate, DeployUnitsInfo newInfo)
    {
        if (!newInfo.Hero) return;
        if (!dataToUpdate.Hero) return;

        dataToUpdate.UseControlCount = newInfo.UseControlCount;
        dataToUpdate.UseLeftCount = newInfo.UseLeftCount;
        dataToUpdate.HeroPerkClassId = newInfo.HeroPerkClassId;
        dataToUpdate.HeroPerkUsed = newInfo.HeroPerkUsed;

        // After this update the hero is never None: it becomes PerkDeployed when IsDeployed is
        // true and HeroDeployed otherwise.
        dataToUpdate.HeroCurrentState = newInfo.IsDeployed ? DeployUnitsInfo.HeroState.PerkDeployed : DeployUnitsInfo.HeroState.HeroDeployed;
    }

    public void LockHeroPerkIfDied(int unitClass)
    {
        // Matches by ClassId, and every item in ItemsData is cast to DeployUnitsInfo.
        var dataToUpdate = Scroll.ItemsData.Find(el => (el as DeployUnitsInfo).ClassId == unitClass) as DeployUnitsInfo;
        if (dataToUpdate == null) return;

        dataToUpdate.Count = Units[unitClass];

        dataToUpdate.HeroCurrentState = DeployUnitsInfo.HeroState.Died;

        RefreshDeployUnitWidgeIfVisible(dataToUpdate);
    }

    public void RefreshItemByClassId(int unitClass)
    {
        var info = Scroll.ItemsData.Find(el => (el as DeployUnitsInfo).ClassId == unitClass) as DeployUnitsInfo;
        if (info == null) return;

        info = RefreshHeroByActualData(info);

        RefreshDeployUnitWidgeIfVisible(info);
    }

    private void RefreshDeployUnitWidgeIfVisible(DeployUnitsInfo info)
    {
        // When no widget currently shows this data, only the data object changes.
        var widget = Scroll.GetWidgetAccordingData(info);

        if (widget != null)
            widget.RefreshBase(info);
    }

    private void RefreshEnergyAndOnlineUnitsCounters()
    {
        // Does nothing until UserInfo exists. The energy counter is shown only in battle and only
        // when at least one perk is present.
        if (!UserInfo.isInstantinated) return;
        if (App.@get.AppState == AppState.Battle)
        {
            var showEnergy = Perks != null && Perks.Count > 0;
            EnergyCounterGroup.SetActive(showEnergy);

            if (showEnergy)
                EnergyCounter.Counter.text = string.Format(GlobalConstants.DialogStrings.EnergyCounter, UserInfo.@get.energy);
        }
    }

    public void RefreshUnitsDataList()
    {
        _units.Clear();

        foreach (var unit in Units)
        {
            _units.Add(GetRefreshedDeployUnitsInfoData(unit.Key, unit.Value));
        }
    }

    /// <summary>
    /// Builds fresh info for one class. For example, class 100 with no stored upgrade uses code
    /// 101, and its level and factory_pos are read from that config entry. If the code is listed
    /// under "perks", the count and energy cost come from PerksDeployHelper instead. The default
    /// squad id keeps code 0, so its perk check tests "0".
    /// </summary>
    private DeployUnitsInfo GetRefreshedDeployUnitsInfoData(int classId, int unitsCount)
    {
        int? energyForDeploy = null;

        var level = 0;
        var upgradeCode = 0;
        var deployCount = unitsCount;
        int? factoryPos = null;

        var isHero = GlobalConstants.HeroesClassIds.IdsList.Contains(classId);
        if (classId != PLANET_DEFAULT_SQUAD_ID)
        {
            upgradeCode = (ClassSingleton<LibModel>.@get.Get("user", "upgrades", classId.ToString()));

            if (upgradeCode == 0)
                upgradeCode = classId + 1;

            var obj = LibProcessor.GetConfigAllUnitsByCode(upgradeCode);
            level = (int)DictionaryUtils.GetValueOrDefault<string, object>(obj, "level", 0);
            factoryPos = (int?)DictionaryUtils.GetValueOrDefault<string, object>(obj, "factory_pos", null);
        }

        if (Config.@get.classToCode["perks"].Contains(upgradeCode.ToString()))
        {
            deployCount = PerksDeployHelper.get_available_for_deploy(classId);
            energyForDeploy = PerksDeployHelper.get_energy_for_deploy_perk(classId);
        }

        var state = SelectedUnitClass != classId ? DeployWidgetState.Normal : DeployWidgetState.Selected;
        var deployInfo = new DeployUnitsInfo(classId, deployCount, level, state, energyForDeploy, _cooldownIsActive,
            isHero, DeployUnitsInfo.HeroState.None, factoryPos, upgradeCode);

        if (classId == PLANET_DEFAULT_SQUAD_ID && !string.IsNullOrEmpty(LibModel.CAMPAIGN_SQUAD_DEPLOY_ICON))
            deployInfo.DeployIcon = LibModel.CAMPAIGN_SQUAD_DEPLOY_ICON;

        // Heroes also get their live counters before the info is returned.
        return RefreshHeroByActualData(deployInfo);
    }

    public DeployUnitsInfo RefreshHeroByActualData(DeployUnitsInfo item)
    {
        // Null and non-hero items are returned unchanged.
        if (item == null || !item.Hero) return item;

        var data = DeployTool.RequestHeroActualData(item.ClassId);

        item.UseControlCount = data.UseControlCount;
        item.UseLeftCount = data.UseLeftCount;
        item.HeroPerkClassId = data.HeroPerkClassId;
        item.HeroPerkUsed = data.HeroPerkUsed;
        item.IsDeployed = data.IsDeployed;

        return item;
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();

        Scroll.gameObject.SetActive(true);
    }

    public void UpdateWidgets()
    {
        RefreshEnergyAndOnlineUnitsCounters();
        RefreshPerksItemWidgets();
        SortUnitsHeroesFirst();
        // Subscribes before calling Refresh so the populated event from this refresh is caught.
        // The pending show job is killed so the next ScrollPopulated starts it afresh.
        SubscribeToScrollPopulated();
        JobHelper.kill_job(_showDeployScroll);
        Scroll.Refresh(new List<IScrollItemData>(_units.ToArray()));
    }

    #region Scroll Show Control
    private bool FormIsVisible
    {
        get { return Root.alpha == 1; }
    }

    private bool FormIsNotVisibleAndNotInShowProcess
    {
        get { return !FormIsVisible && !JobHelper.is_running(_showDeployScroll); }
    }

    private void SubscribeToScrollPopulated()
    {
        if (_subscribedToScrollPopulated) return;
        Scroll.ScrollPopulated += ScrollPopulated;
        _subscribedToScrollPopulated = true;
    }

    private void UnsubscribeFromScrollPopulated()
    {
        Scroll.ScrollPopulated -= ScrollPopulated;
        _subscribedToScrollPopulated = false;
    }

    private void ScrollPopulated(UIScrollList scroll)
    {
        // Content size is known at this point, so the scroll lock decision and the delayed show
        // are made here.
        PerksGroup.gameObject.SetActive(true);

        ControlScrollLock();
        ShowDeployUnitsWithDelay();
    }

    private void ShowDeployUnitsWithDelay()
    {
        JobHelper.kill_job(_showDeployScroll);

        // When the form is already visible, the call only kills the running job.
        if (!FormIsVisible)
            _showDeployScroll = new Job(ShowScrollWithDelay(DEPLOY_SHOW_DELAY), true);
    }

    private IEnumerator ShowScrollWithDelay(float delay)
    {
        yield return null;// just wait for one frame, scroll may be populated at current frame @see ScrollPopulated event recieved
        SwitchOffPerksLayouts();

        var time = Time.realtimeSinceStartup;
        // Real time is used, so the delay does not depend on Time.timeScale.
        while (Time.realtimeSinceStartup - time < delay)
        {
            yield return null;
        }
        Root.alpha = 1;
    }
    #endregion

    private void SortUnitsHeroesFirst()
    {
        _units.Sort(delegate(DeployUnitsInfo l, DeployUnitsInfo r)
        {
            // Heroes sort first: comparing r to l puts true before false. Non-heroes that both
            // have a factory position sort by that position, so position 1 comes before position
            // 2. If either one lacks a position, the class id decides.
            if (r.Hero != l.Hero) return r.Hero.CompareTo(l.Hero);
       
            if (l.FactoryPos != null && r.FactoryPos != null) return l.FactoryPos.Value.CompareTo(r.FactoryPos.Value);

            return l.ClassId.CompareTo(r.ClassId);
        });
    }

    private void RefreshPerksItemWidgets()
    {
        // Only widgets whose UnitClass is still in Perks are refreshed; nothing happens when Perks
        // is null or empty.
        if (Perks == null || Perks.Count == 0) return;

        for (var i = 0; i < PerksList.Count; i++)
        {
            var widget = PerksList[i];
            if (!Perks.ContainsKey(widget.UnitClass)) continue;

            RefreshPerkItemDeployInfoData(widget, widget.UnitClass, Perks[widget.UnitClass]);
        }
    }

    public void UpdatePerksCooldown(bool cooldownIsActive)
    {
        RefreshEnergyAndOnlineUnitsCounters();

        _cooldownIsActive = cooldownIsActive;

        RefreshPerksItemWidgets();
    }

    public void ResetCooldownFlag()
    {
        _cooldownIsActive = false;
    }

    /// <summary>
    /// Clears the selection, the data and the widgets, and sets Units and Perks to null. Units must
    /// be assigned again before RefreshUnitsDataList or DeployUnit run.
    /// </summary>
    public void ResetForm()
    {
        _selectedDeployUnitsInfo = null;
        SelectedUnitClass = -1;
        _units.Clear();

        ResetWidgets(Scroll.GetAllScrollWidgets());
        ResetWidgets(PerksList.Cast<UIScrollItem>().ToList());

        Units = null;
        Perks = null;

        ResetCooldownFlag();
        ResetAllHeroWidgetsProgresses();
    }

    private void ResetWidgets(List<UIScrollItem> items)
    {
        if (items == null || items.Count == 0) return;

        // The foreach casts every item to UIDeployUnitWidget.
        foreach (UIDeployUnitWidget item in items)
        {
            if (item == null)
                continue;

            item.Clear();
        }
    }

    private void ResetHeroWidgetProgress(DeployUnitsInfo info)
    {
        // Uses the scroll's widget for this data, if one exists, and clears its progress.
        var widget = Scroll.GetWidgetAccordingData(info);

        if (widget != null)
        {
            var uiDeployUnitWidget = widget.gameObject.GetComponent<UIDeployUnitWidget>();
            if (uiDeployUnitWidget != null)
                uiDeployUnitWidget.ClearProgress();
        }
    }

    public void ResetAllHeroWidgetsProgresses()
    {
        var widgets = Scroll.GetAllScrollWidgets();

        if (widgets == null || widgets.Count == 0) return;
        UIDeployUnitWidget widget;

        foreach (var item in widgets)
        {
            if (item == null)
                continue;

            widget = item.gameObject.GetComponent<UIDeployUnitWidget>();
            if (widget == null) return;

            widget.ClearProgress();
        }
    }

    private void HeroReceiveDamageHandler(Hero obj)
    {
        // Stores the hero's remaining HP fraction and redraws the widget if one shows it.
        var dataToUpdate = Scroll.ItemsData.Find(el => (el as DeployUnitsInfo).ClassId == obj.ClassId) as DeployUnitsInfo;
        if (dataToUpdate == null) return;

        dataToUpdate.HeroLeftHpPart = obj.GetLeftHpPart();

        RefreshDeployUnitWidgeIfVisible(dataToUpdate);
    }
}
