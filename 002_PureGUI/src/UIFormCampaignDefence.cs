/*
 * Shows a campaign defence battle: a scrollable list of deployable defence items, attacker and
 * defender names and squads from LibModel replay data, damage percent and stars. Setup stores the
 * code-to-count map and the selected code, builds DeployUnitsInfo entries from unit config sorted
 * by factory position, and hands them to the scroll. Selection arrives through the static
 * UICampaignDefenceWidget.OnSelected event, which keeps one selected info object and its code.
 * Deploy and RefreshAllDefenceItems write counts, states and cooldown flags into the scroll's item
 * data and redraw only visible widgets. ResetForm nulls DefenceItems, so Setup must run again
 * before any refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class UIFormCampaignDefence : UIForm
{
    public UIForm.UIAction OnExitEvent = new UIForm.UIAction();

    private const int badgeScale = 40;

    public FxText LoadingMessage;

    public UISmoothTextCounter DamageText;

    public FxText DefenderLabelText;

    public FxText AttackerLabelText;

    public FxText AttackerNameText;

    public FxText DefenderNameText;

    public GameObject AttackerSquad;

    public FxText AttackerSquadName;

    public UIBadgeWidget AttackerBadge;

    public GameObject DefenderSquad;

    public FxText DefenderSquadName;

    public UIBadgeWidget DefenderBadge;

    public UIMaskableGraphicAnimator starsAnimator;

    public FX_Btn ReturnHomeButton;

    public GameObject Frames;

    public UIScrollList Scroll;

    public GameObject DefenderSquadLevelCounterGroup;

    public FxText DefenderSquadLevelCounter;

    /// <summary>
    /// -1 means nothing is selected; OnDisable and ResetForm restore it.
    /// </summary>
    [HideInInspector]
    public int SelectedDefenceItemCode = -1;

    /// <summary>
    /// Maps unit code to item count in code order. Deploy indexes it and both refresh methods
    /// iterate it, so it must be set through Setup first.
    /// </summary>
    public SortedDictionary<int, int> DefenceItems;

    [HideInInspector]
    public int DamageDone;

    [HideInInspector]
    public int Stars;

    /// <summary>
    /// Rebuilt from DefenceItems on every scroll refresh, and the selected info is looked up in it
    /// afterwards.
    /// </summary>
    private List<DeployUnitsInfo> _defenceItemsData = new List<DeployUnitsInfo>();

    private bool _widgetSelectedChangedSubscribed;

    public RectOffset NoFramesScrollLayoutPadding;

    public RectOffset WithFramesUnitsGroupLayoutPadding;

    private bool _subscribedToScrollPopulated;

    [HideInInspector]
    public int MySquadLevel;

    /// <summary>
    /// Copied into each item's Disabled flag, both for newly built items and when refreshCooldown
    /// is passed.
    /// </summary>
    private bool _cooldownIsActive;

    private DeployUnitsInfo _selectedDefenceItemInfo;

    protected override void OnEnable()
    {
        base.OnEnable();
        this.ResetCooldownFlag();
        this.SubscribeToWidgetSelectedChanged();
        this.SubscribeToScrollPopulated();
        this.ReturnHomeButton.gameObject.SetActive(true);
        this.ReturnHomeButton.FxTextProp.text = GlobalConstants.FormBattleButtonsConstants.EndBattleText;
        this.Stars = 0;
        this.DamageDone = 0;
        this.DamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
        this.DefenderLabelText.text = GlobalConstants.FormPlayingReplayConstants.DefenderLabelText;
        this.AttackerLabelText.text = GlobalConstants.FormPlayingReplayConstants.AttackerLabelText;
        this.LoadingMessage.text = GlobalConstants.DialogStrings.Synchronizing;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.SelectedDefenceItemCode = -1;
        this._selectedDefenceItemInfo = null;
        this.ResetCooldownFlag();
        this.UnsubscribeToWidgetSelectedChanged();
        this.UnsubscribeFromScrollPopulated();
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();
        this.Scroll.gameObject.SetActive(true);
    }

    public void HideReturnHomeButton()
    {
        this.ReturnHomeButton.gameObject.SetActive(false);
    }

    private void SubscribeToWidgetSelectedChanged()
    {
        // Setup and OnEnable both subscribe, and the flag keeps the handler from being added twice
        // to the static event.
        if (this._widgetSelectedChangedSubscribed)
        {
            return;
        }
        UICampaignDefenceWidget.OnSelected += new Action<UICampaignDefenceWidget>(this.OnCampaignDefenceWidgetSelected);
        this._widgetSelectedChangedSubscribed = true;
    }

    private void UnsubscribeToWidgetSelectedChanged()
    {
        // The event is static, so the handler stays attached until removed here. Removing a
        // handler that was never added does nothing in C#.
        UICampaignDefenceWidget.OnSelected -= new Action<UICampaignDefenceWidget>(this.OnCampaignDefenceWidgetSelected);
        this._widgetSelectedChangedSubscribed = false;
    }

    private void SubscribeToScrollPopulated()
    {
        if (this._subscribedToScrollPopulated)
        {
            return;
        }
        this.Scroll.ScrollPopulated += new Action<UIScrollList>(this.ScrollPopulated);
        this._subscribedToScrollPopulated = true;
    }

    private void UnsubscribeFromScrollPopulated()
    {
        this.Scroll.ScrollPopulated -= new Action<UIScrollList>(this.ScrollPopulated);
        this._subscribedToScrollPopulated = false;
    }

    private void ScrollPopulated(UIScrollList scroll)
    {
        this.ControlScrollLock();
    }

    private void ControlScrollLock()
    {
        // Content that fits is locked in place with the no-frames padding and the frames hidden.
        // Otherwise scrolling is re-enabled with the framed padding.
        if (this.Scroll.ContentSizeLessThenScrollSize)
        {
            this.Scroll.LayoutPadding = this.NoFramesScrollLayoutPadding;
            this.Scroll.Lock();
            this.Frames.SetActive(false);
        }
        else
        {
            this.Scroll.Unlock();
            this.Scroll.LayoutPadding = this.WithFramesUnitsGroupLayoutPadding;
            this.Frames.SetActive(true);
        }
    }

    public void Deploy()
    {
        // With no selection this does nothing. Otherwise the selected code must be a key of
        // DefenceItems, or the indexer throws.
        if (this._selectedDefenceItemInfo == null)
        {
            return;
        }
        DeployUnitsInfo refreshedDefenceItemsInfoData = this.GetRefreshedDefenceItemsInfoData(this.SelectedDefenceItemCode, this.DefenceItems[this.SelectedDefenceItemCode]);
        // Only Count and State are copied into the existing object, so the scroll keeps the same
        // item and GetWidgetAccordingData can still find its widget.
        this._selectedDefenceItemInfo.Count = refreshedDefenceItemsInfoData.Count;
        this._selectedDefenceItemInfo.State = refreshedDefenceItemsInfoData.State;
        this.RefreshDeployUnitWidgeIfVisible(this._selectedDefenceItemInfo);
    }

    public void ResetCooldownFlag()
    {
        this._cooldownIsActive = false;
    }

    public void UpdatePerksCooldown(bool cooldownIsActive)
    {
        this._cooldownIsActive = cooldownIsActive;
        this.RefreshAllDefenceItems(true, false, null);
    }

    public void RefreshAllDefenceItems(bool refreshCooldown, bool refreshCount, DeployWidgetState? state)
    {
        // Each option is applied independently and a null state leaves states untouched. For
        // example, UpdatePerksCooldown(true) only sets Disabled to true on every item. Codes with
        // no scroll item are skipped.
        foreach (KeyValuePair<int, int> current in this.DefenceItems)
        {
            DeployUnitsInfo itemDataByCode = this.GetItemDataByCode(current.Key);
            if (!(itemDataByCode == null))
            {
                if (refreshCooldown)
                {
                    itemDataByCode.Disabled = this._cooldownIsActive;
                }
                if (refreshCount)
                {
                    itemDataByCode.Count = current.Value;
                }
                if (state.HasValue)
                {
                    itemDataByCode.State = state.Value;
                }
                this.RefreshDeployUnitWidgeIfVisible(itemDataByCode);
            }
        }
    }

    public DeployUnitsInfo GetItemDataByCode(int unitCode)
    {
        // Returns null when no scroll item has this code.
        return this.Scroll.ItemsData.Find((IScrollItemData el) => (el as DeployUnitsInfo).Code == unitCode) as DeployUnitsInfo;
    }

    private void RefreshDeployUnitWidgeIfVisible(DeployUnitsInfo info)
    {
        // A null widget means the item currently has no widget, so only its data changes.
        UIScrollItem widgetAccordingData = this.Scroll.GetWidgetAccordingData(info);
        if (widgetAccordingData != null)
        {
            widgetAccordingData.RefreshBase(info);
        }
    }

    private void ItemClicked(object sender)
    {
        // The click is traced up to its widget. Only a widget in the Normal state becomes
        // Selected; any other state is left alone.
        UICampaignDefenceWidget uICampaignDefenceWidget = FormUtility.FindParentObject<UICampaignDefenceWidget>(sender as Behaviour);
        if (uICampaignDefenceWidget == null)
        {
            return;
        }
        if (uICampaignDefenceWidget.State == DeployWidgetState.Normal)
        {
            uICampaignDefenceWidget.State = DeployWidgetState.Selected;
        }
    }

    private void OnCampaignDefenceWidgetSelected(UICampaignDefenceWidget item)
    {
        // The previous item reverts to Normal first, so at most one info object is marked Selected
        // at a time.
        if (this._selectedDefenceItemInfo != null)
        {
            this._selectedDefenceItemInfo.State = DeployWidgetState.Normal;
            this._selectedDefenceItemInfo = null;
        }
        this.SelectedDefenceItemCode = item.UnitCode;
        // If the widget's data is not a DeployUnitsInfo, the code is still stored but the info is
        // null, so Deploy does nothing.
        this._selectedDefenceItemInfo = (item.ScrollItemData as DeployUnitsInfo);
        if (this._selectedDefenceItemInfo != null)
        {
            this._selectedDefenceItemInfo.State = DeployWidgetState.Selected;
        }
    }

    public void RefreshUnitsDataList()
    {
        this._defenceItemsData.Clear();
        foreach (KeyValuePair<int, int> current in this.DefenceItems)
        {
            // Entries are built in DefenceItems' ascending code order, which the sort below then
            // replaces.
            this._defenceItemsData.Add(this.GetRefreshedDefenceItemsInfoData(current.Key, current.Value));
        }
        this.SortDefenceItemsByFactoryPos();
    }

    private void SortDefenceItemsByFactoryPos()
    {
        this._defenceItemsData.Sort(delegate (DeployUnitsInfo l, DeployUnitsInfo r)
        {
            // Factory position decides only when both items have one; otherwise class_id decides.
            // For example, positions 2 and 1 put the second item first, while a missing position
            // on either item compares class_id.
            if (l.FactoryPos != null && r.FactoryPos != null)
            {
                return l.FactoryPos.Value.CompareTo(r.FactoryPos.Value);
            }
            return l.ClassId.CompareTo(r.ClassId);
        });
    }

    private DeployUnitsInfo GetRefreshedDefenceItemsInfoData(int code, int itemsCount)
    {
        int level = 0;
        int itemsCount2 = itemsCount;
        int? factoryPos = null;
        // Missing keys give level 0, class_id 0 and a null factory_pos. The casts unbox, so config
        // values present must be stored as int.
        Dictionary<string, object> configAllUnitsByCode = LibProcessor.GetConfigAllUnitsByCode(code);
        level = (int)DictionaryUtils.GetValueOrDefault(configAllUnitsByCode, "level", 0);
        factoryPos = (int?)DictionaryUtils.GetValueOrDefault(configAllUnitsByCode, "factory_pos", null);
        // Matching the stored selection keeps the highlight when the list is rebuilt.
        DeployWidgetState state = (this.SelectedDefenceItemCode == code) ? DeployWidgetState.Selected : DeployWidgetState.Normal;
        return new DeployUnitsInfo((int)DictionaryUtils.GetValueOrDefault(configAllUnitsByCode, "class_id", 0), itemsCount2, level, state, null, this._cooldownIsActive, false, DeployUnitsInfo.HeroState.None, factoryPos, code);
    }

    public void RefreshDefenceItemsScroll()
    {
        this.RefreshUnitsDataList();
        this.Scroll.Refresh(new List<IScrollItemData>(this._defenceItemsData.ToArray()));
        // The rebuild creates new info objects, so the selection is looked up again. It becomes
        // null if the selected code is no longer in the list.
        this._selectedDefenceItemInfo = this._defenceItemsData.Find((DeployUnitsInfo el) => el.Code == this.SelectedDefenceItemCode);
    }

    public void SetPlayerNames()
    {
        this.DefenderNameText.text = ClassSingleton<LibModel>.get.ReplayDefenderName;
        this.AttackerNameText.text = ClassSingleton<LibModel>.get.ReplayAttackerName;
        // A squad row is shown only when that side has a badge; otherwise it is hidden and its
        // name and badge keep old values.
        if (ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge != null)
        {
            this.AttackerSquad.gameObject.SetActive(true);
            this.AttackerSquadName.text = ClassSingleton<LibModel>.get.ReplayAttackerSquadName;
            this.AttackerBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge);
            this.AttackerBadge.SetScale(40);
        }
        else
        {
            this.AttackerSquad.gameObject.SetActive(false);
        }
        if (ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge != null)
        {
            this.DefenderSquad.gameObject.SetActive(true);
            this.DefenderSquadName.text = ClassSingleton<LibModel>.get.ReplayDefenderSquadName;
            this.DefenderBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge);
            this.DefenderBadge.SetScale(40);
            // The defender squad level is refreshed only when the defender has a badge.
            this.UpdateDefenderSquadLevel();
        }
        else
        {
            this.DefenderSquad.gameObject.SetActive(false);
        }
    }

    public void Setup(SortedDictionary<int, int> defenceItems, int selectectedDefenceItemCode)
    {
        // Setup may run before OnEnable, and the guard flag makes the repeated subscribe harmless.
        this.SubscribeToWidgetSelectedChanged();
        this.DefenceItems = defenceItems;
        this.SelectedDefenceItemCode = selectectedDefenceItemCode;
        this.RefreshDefenceItemsScroll();
        this.SetPlayerNames();
    }

    public void ReturnHomeButtonClicked()
    {
        this.InvokeUIAction(this.OnExitEvent, null, false);
    }

    public void UpdateWidgets()
    {
        this.UpdateStars();
        // The value fills the mask set in OnEnable, so 75 is shown as "75% " followed by the
        // damage caption.
        this.DamageText.CounterValue = this.DamageDone;
    }

    private void UpdateStars()
    {
        this.starsAnimator.UpdateObjects(this.Stars);
    }

    public void ResetForm()
    {
        this._selectedDefenceItemInfo = null;
        this.SelectedDefenceItemCode = -1;
        this._defenceItemsData.Clear();
        this.starsAnimator.ReInit();
        this.Frames.SetActive(false);
        this.ResetWidgets(this.Scroll.GetAllScrollWidgets());
        // Refresh methods iterate this map, so they must not run again until Setup supplies a new
        // one.
        this.DefenceItems = null;
        this.ResetCooldownFlag();
    }

    private void ResetWidgets(List<UIScrollItem> items)
    {
        if (items == null || items.Count == 0)
        {
            return;
        }
        foreach (UIScrollItem current in items)
        {
            // The direct cast throws for any other widget type. Unity's == also reports destroyed
            // widgets as null, so they are skipped.
            UICampaignDefenceWidget uICampaignDefenceWidget = (UICampaignDefenceWidget)current;
            if (!(uICampaignDefenceWidget == null))
            {
                uICampaignDefenceWidget.Clear();
            }
        }
    }

    public void UpdateDefenderSquadLevel()
    {
        // The level group is visible only when the config flag equals 1, but the text is set
        // either way.
        this.DefenderSquadLevelCounterGroup.SetActive(ConfigConstants.show_squads_level == 1);
        this.DefenderSquadLevelCounter.text = ClassSingleton<LibModel>.get.ReplayDefenderSquadLevel.ToString();
    }
}
