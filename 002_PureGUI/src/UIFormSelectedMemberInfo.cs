/*
 * Shows one squad-war member's details in a dialog whose layout depends on an action type. It
 * covers attack results, the best enemy attack with stars and replay, available loot, a loot
 * bonus, and donated units that can be marked for removal. Setup must run first: it stores the
 * member and type, enables only the logical group named after the type, and sets the buttons and
 * results. UpdateDonatedUnitsScroll then fills the units list. When RemoveAvailableTechnologyItem
 * runs, Request gives way to Cancel and Remove, and Cancel clears the marks. Every button raises a
 * UIAction, some carrying the member, the best attack or the unit list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class UIFormSelectedMemberInfo : UIForm
{
	public FxText title;
	public FxFontStyle normalTitleStyle;
	public FxFontStyle enemyTitleStyle;
	public FX_Btn donateButton;
	public FX_Btn requestButton;
	public FX_Btn cancelButton;
	public FX_Btn removeButton;
	public FX_Btn attackButton;
	public UIScrollList unitsScroll;
	public FxText unitsInsideText;
	public FxText messageText;
	public FxText unitsAbsentText;
	public GameObject UnitsAbsentTextGroup;

	/// <summary>
	/// Both are set by Setup and read by CheckButtons, OnAttack and UpdateDonatedUnitsScroll.
	/// </summary>
	private SquadWarMemberEditTool.ActionType _type;
	private SyncData.SquadWarMember _data;

	public UISquadWarAttackInfo attackInfo1;
	public UISquadWarAttackInfo attackInfo2;

	public FxText bestAttackText;
	public FxText bestAttackerNameText;
	public FxText bestAttackDamageText;
	public GameObject bestAttackSecondLine;
	public GameObject WarWinLootGroup;
	public GameObject LootBuffGroup;
	public FxText LootBuffText;

	public List<GameObject> bestAttackStars;

	public FX_Btn replayButton;

	public UISmoothTextCounter mineralsCounter;
	public UISmoothTextCounter uraniumCounter;
	public UISmoothTextCounter goldOreCounter;

	public FxFontStyle bestAttackDefaultStyle;
	public FxFontStyle bestAttackEnemyStyle;
	public FxText warWinBonus;

	private SyncData.SquadWarAttack _bestAttack;

	public UIForm.UIAction CloseEvent
		= new UIForm.UIAction();

	public UIForm.UIAction RequestEvent
		= new UIForm.UIAction();

	public UIForm.UIAction DonateEvent
		= new UIForm.UIAction();

	public UIForm.UIAction RemoveEvent
		= new UIForm.UIAction();

	public UIForm.UIAction ReplayEvent
		= new UIForm.UIAction();

	public UIForm.UIAction AttackEvent
		= new UIForm.UIAction();

	private List<AvailableTechnologyItem> _unitsData;

	protected override void Awake()
	{
		base.Awake();
		cancelButton.SetGrayScale(true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		cancelButton.FxTextProp.text = GlobalConstants.DialogStrings.Cancel;
		removeButton.FxTextProp.text = GlobalConstants.DialogStrings.Remove;
		donateButton.FxTextProp.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.DonateText;
		attackButton.FxTextProp.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.AttackText;
		replayButton.FxTextProp.text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;
		requestButton.FxTextProp.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.RequestText;
	}

    public void Setup(SyncData.SquadWarMember data, bool enemy, SquadWarMemberEditTool.ActionType type, SyncData.ChatMessage msg)
	{
		_type = type;
		_data = data;
		title.text = data.name;
		title.FxFontStyle = enemy ? enemyTitleStyle : normalTitleStyle;

		DisableAllLogicalGroups();
		// Each ActionType value names a logical group; all others are disabled, so only that
		// layout shows.
		EnableLogicalGroup(type.ToString());

		// Without a chat message the default text is shown.
		messageText.text = msg != null ? msg.message : GlobalConstants.DialogStrings.NeedsReinforcementUnits;

		CheckButtons();
		RefreshResults(data,enemy, type);
    }

    private void RefreshResults(SyncData.SquadWarMember data, bool enemy, SquadWarMemberEditTool.ActionType type)
    {
	    attackInfo1.Refresh (data.GetFirstAtack(enemy),1);
		attackInfo2.Refresh (data.GetSecondAtack(enemy),2);

	    // The name is wrapped in one of two markup strings by side before going into the
	    // best-attack format.
	    var name = string.Format(enemy ? "#R{0}##" : "#B{0}##", data.name);
	    bestAttackText.text = string.Format(GlobalConstants.FormSelectedMemberInfoConstants.BestAttackVsPlayer,name);
	    bestAttackText.FxFontStyle = enemy ? bestAttackEnemyStyle : bestAttackDefaultStyle;

	    // The best attack decides whether the replay button and second line show; without one,
	    // only the not-attacked text is set.
	    _bestAttack = data.GetEnemyBestAttack();
	    replayButton.gameObject.SetActive(_bestAttack!=null);
		bestAttackSecondLine.SetActive(_bestAttack != null);
	    if (_bestAttack == null)
	    {
			bestAttackerNameText.text = GlobalConstants.FormSelectedMemberInfoConstants.NotAttacked;
	    }
	    else
	    {
		    bestAttackDamageText.text =_bestAttack.damage_percent+"%";
		    bestAttackerNameText.text = _bestAttack.attacker_name;
		    // Stars are all turned off, then the first stars count are turned on; with 2 stars,
		    // entries 0 and 1 show. The list must hold at least as many objects as the largest
		    // star count.
		    foreach (var star in bestAttackStars)
		    {
			    star.SetActive(false);
		    }
		    for (int i=0;i<_bestAttack.stars;i++)
		    {
			    bestAttackStars[i].SetActive(true);
		    }
		}

	    warWinBonus.text = GlobalConstants.FormSelectedMemberInfoConstants.WarWinBonus;

		var warState = ClassSingleton<LibModel>.get.OurSquadInfo == null ? SyncData.SquadWarState.none : ClassSingleton<LibModel>.get.OurSquadInfo.squad_war_state;
	    // Hidden for allies or outside an active or preparing war; this method never shows the
	    // group.
	    if (!SyncData.WarStateIsActiveOrPreparing(warState) || !enemy)
	    {
		    WarWinLootGroup.SetActive(false);
	    }

		mineralsCounter.CounterValue = _data.minerals_available;
		uraniumCounter.CounterValue = _data.uranium_available;
		goldOreCounter.CounterValue = _data.gold_ore_available;

	    SetupLootBuffText(warState, type);
    }

    private void SetupLootBuffText(SyncData.SquadWarState warState, SquadWarMemberEditTool.ActionType type)
	{
	    // Hidden first, so every early return leaves the bonus invisible.
	    LootBuffGroup.SetActive(false);

		if (SyncData.WarStateIsActiveOrPreparing(warState) == false)
		{
			return;
		}

		if (type != SquadWarMemberEditTool.ActionType.attack && type != SquadWarMemberEditTool.ActionType.results)
	    {
		    return;
	    }

	    var squadLvlCode = ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "squad", "lvl_code");
	    var squadLevelData = LibProcessor.GetConfigSquadLevelByCode(squadLvlCode);
	    if (squadLevelData == null)
	    {
		    return;
	    }

	    // A missing key gives 0, and the stored value is unboxed straight to int. Example: a bonus
	    // of 20 shows the group with 20 in the text, while 0 keeps it hidden.
	    int warLootBonus = (int)squadLevelData.GetValueOrDefault("war_loot_bonus", (object)0);
	    LootBuffGroup.SetActive(warLootBonus > 0);
	    LootBuffText.text = string.Format(GlobalConstants.FormSelectedMemberInfoConstants.LootBuffText, warLootBonus);
    }

    public void CheckButtons()
    {
	    // The request type starts with the Request button visible and Cancel and Remove hidden.
	    if (_type == SquadWarMemberEditTool.ActionType.request)
	    {
			SwitchOnOffCancelYesButtonsGroup(false);
	    }

	    donateButton.gameObject.SetActive(_type == SquadWarMemberEditTool.ActionType.donate);

		//attack
	    var ourMemberData = ClassSingleton<LibModel>.@get.GetOurSquadWarMemberData();
		attackButton.gameObject.SetActive(false);

	    // All must hold: our member data exists, attacks used are below the maximum, CanAttack
	    // allows this uid, the target is not under attack, and our squad's war is active. The null
	    // check comes first, so ourMemberData is never read when null.
	    var canAttack = ourMemberData != null
	           && ourMemberData.attacks_count < ConfigConstants.squad_war_max_attacks_count
	           && ourMemberData.CanAttack(_data.uid)
	           && !_data.UnderAttack()
	           && ClassSingleton<LibModel>.@get.OurSquadInfo != null
	           && ClassSingleton<LibModel>.@get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.active;

		attackButton.SetGrayScale(!canAttack);
    }

    public void UpdateDonatedUnitsScroll(List<AvailableTechnologyItem> data)
    {
		_unitsData = data;

		// Setup must have run, since the limits come from the stored member; data must be non-null
		// for the counts below.
		unitsInsideText.text = string.Format(GlobalConstants.AsteroidBubbleSqaudWarConstants.UnitsInsideText, _data.GetDonatedCurrentLimit(), _data.GetDonateMaxLimit());
		unitsAbsentText.text = GlobalConstants.AsteroidBubbleSqaudWarConstants.UnitsAbsentText;

		// deactivate before refresh, cause in this moment it's wrong information 
		// and it's no interest give info about data absents during this update
		unitsScroll.gameObject.SetActive(false);
		unitsScroll.Refresh(_unitsData.Cast<IScrollItemData>().ToList());

	    // Empty data shows the absent text instead of the list; the optional group follows the
	    // same rule.
	    unitsAbsentText.gameObject.SetActive(data.Count == 0);
	    unitsScroll.gameObject.SetActive(data.Count > 0);

	    if (UnitsAbsentTextGroup != null)
	    {
			UnitsAbsentTextGroup.SetActive(data.Count == 0);
		}
    }

    public void OnDonate()
    {
	    InvokeUIAction(DonateEvent);
    }

    public void OnRequest()
    {
	    InvokeUIAction(RequestEvent);
    }

    public void OnClose()
    {
	    InvokeUIAction(CloseEvent);
    }

    public void OnReplay()
    {
	    InvokeUIAction(ReplayEvent, new UIEventArgsWithObj(this, _bestAttack));
    }

    public void OnCancel()
    {
	    // Clears every removal mark and redraws the list; a prior UpdateDonatedUnitsScroll must
	    // have stored the units.
	    foreach (var data in _unitsData)
	    {
		    data.ItemsToRemoveCount = 0;
	    }
		unitsScroll.Refresh(_unitsData.Cast<IScrollItemData>().ToList());
	    SwitchOnOffCancelYesButtonsGroup(false);
    }

    public void OnRemove()
    {
	    // Sends the whole stored unit list, including their ItemsToRemoveCount values.
	    InvokeUIAction(RemoveEvent, new UIEventArgsWithObj(this, _unitsData));
    }

    public void OnAttack()
    {
	    InvokeUIAction(AttackEvent, new UIEventArgsWithObj(this, _data));
    }

	private void RemoveAvailableTechnologyItem(object sender)
	{
		SwitchOnOffCancelYesButtonsGroup(true);
	}

	/// <summary>
	/// Request is visible exactly when Cancel and Remove are hidden.
	/// </summary>
	private void SwitchOnOffCancelYesButtonsGroup(bool active)
	{
		requestButton.gameObject.SetActive(!active);
		cancelButton.gameObject.SetActive(active);
		removeButton.gameObject.SetActive(active);
	}

	/// <summary>
	/// Gray only changes how the donate button looks; its visibility comes from CheckButtons.
	/// </summary>
	internal void CheckDonateButton(bool gray)
	{
		donateButton.SetGrayScale(gray);
	}
}
