/*
 * Lets the player pick which squad members join a squad war. Chosen uids live in
 * StartSquadWarTool.SelectedForSquadWarUids, which this form never clears. Each click toggles a
 * uid, then the counter text, its style and the Start button's grayscale are recomputed against
 * ConfigConstants.squad_war_members_limit. UpdateSquadInfoData fills the squad header and member
 * scroll; the squad plate and scroll buttons hide behind a loading label until the scroll reports
 * it has populated. Close, start, selection changes and picks of members already in another war go
 * to listeners as UIActions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFormSelectWarMembers : UIForm
{
	public GameObject SquadInfoPlate;

	public FxText FormTitleSprite;
	public FX_Btn StartWarButton;
	public FxText LoadingSprite;

	public FxText NeedSelectCounterText;
	public FxText WarMembersCounterText;
	public FxText CurrentSelectedCounterText;

	public UIBadgeWidget SquadBadge;
	public FxText SquadName;
	public FxText SquadLevel;
	public GameObject SquadLevelGroup;

	public GameObject ScrollShadow;

	public UIScrollList SquadMembersScrollList;
	public ScrollButtonsController ScrollButtons;

	private SyncData.SquadInfo _squadInfoData;

	public FxFontStyle InLimitMembersCountCounterStyle;
	public FxFontStyle OutOffLimitMembersCountCounterStyle;

	public UIForm.UIAction OnCloseEvent
		= new UIForm.UIAction();

	public UIForm.UIAction OnStartWarEvent
		= new UIForm.UIAction();

	public UIForm.UIAction OnChosenMemberAtOtherWarEvent
		= new UIForm.UIAction();

	public UIForm.UIAction OnMemberSquadWarParticipationManualChanged
		= new UIForm.UIAction();

	/// <summary>
	/// Prevents double attachment, since both OnEnable and RefreshScrollSquadMembers subscribe.
	/// </summary>
	private bool _subscribedToSquadMembersScrollList;


	protected override void OnEnable()
	{
		base.OnEnable();

		LocalizeLocalizableSpritesTexts();
		SubscribeToSquadMembersScrollList();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		UnsubscribeFromSquadMembersScrollList();
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();

		SquadMembersScrollList.gameObject.SetActive(true);
	}

	private void SubscribeToSquadMembersScrollList()
	{
		if (_subscribedToSquadMembersScrollList)
		{
			return;
		}

		SquadMembersScrollList.ScrollPopulated += SquadMembersPopulated;
		_subscribedToSquadMembersScrollList = true;
	}

	private void UnsubscribeFromSquadMembersScrollList()
	{
		SquadMembersScrollList.ScrollPopulated -= SquadMembersPopulated;
		_subscribedToSquadMembersScrollList = false;
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		FormTitleSprite.text = GlobalConstants.FormSelectWarMembersConstants.SelectWarParticipantsTitle;

		StartWarButton.FxTextProp.text = GlobalConstants.FormSquadWarResultConstants.StartWarButtonText;

		LoadingSprite.text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;

		// The limit appears in two labels; the selected count shows the shared set as it stands on
		// enable.
		NeedSelectCounterText.text = string.Format(GlobalConstants.FormSelectWarMembersConstants.NeedSelectMinMembersFormat, ConfigConstants.squad_war_members_limit);
		WarMembersCounterText.text = string.Format(GlobalConstants.FormSelectWarMembersConstants.MembersCountInWarFormat, ConfigConstants.squad_war_members_limit);
		CurrentSelectedCounterText.text = string.Format(GlobalConstants.FormSelectWarMembersConstants.SelectedMembersFormat, GetSelectedForWarMembersCount());
	}

	private int GetSelectedForWarMembersCount()
	{
		return StartSquadWarTool.SelectedForSquadWarUids.Count;
	}

	/// <summary>
	/// The handler stays attached, so RefreshScrollData also triggers it and re-shows the plate and
	/// buttons.
	/// </summary>
	private void SquadMembersPopulated(object obj)
	{
		LoadingSprite.gameObject.SetActive(false);
		SquadInfoPlate.SetActive(true);

		ScrollShadow.gameObject.SetActive(false);

		ScrollButtons.SetActive(true);
	}

	public void UpdateSquadInfoData(SyncData.SquadInfo data)
	{
		_squadInfoData = data;

		// Null is stored but leaves the header, counters and list as they were.
		if (data == null)
		{
			return;
		}

		UpdateSquadTitle(data);
		ControlStartSquadWarButtonAvailabilityAndSelectedCountCounter();
		RefreshScrollSquadMembers();
	}

	private void UpdateSquadTitle(SyncData.SquadInfo data)
	{
		SquadBadge.InitWithBadge(data.badge);

		// The level group shows only when the config flag equals 1.
		SquadLevelGroup.SetActive (ConfigConstants.show_squads_level == 1);

		SquadLevel.text = data.lvl.ToString();
		SquadName.text = data.name;
	}

	private void SwitchSquadWarMemberItemClicked(object sender)
	{
		// Clicks resolve to the enclosing member widget; anything else is ignored.
		var squadWarMemberWidget = (sender as Behaviour).FindParentObject<UISelectWarMembersWidget>();
		if (squadWarMemberWidget == null)
		{
			return;
		}

		// If selected squad member is now in another war, just invoke the action and return
		if (squadWarMemberWidget.SquadMemberData.in_other_war)
		{
			InvokeUIAction(OnChosenMemberAtOtherWarEvent, new UIEventArgsWithObj(this, squadWarMemberWidget.SquadMemberData));
			return;
		}

		// Toggles the member's uid in the shared set: present is removed, absent is added.
		if (StartSquadWarTool.SelectedForSquadWarUids.Contains(squadWarMemberWidget.SquadMemberData.uid))
		{
			StartSquadWarTool.SelectedForSquadWarUids.Remove(squadWarMemberWidget.SquadMemberData.uid);
		}
		else
		{
			StartSquadWarTool.SelectedForSquadWarUids.Add(squadWarMemberWidget.SquadMemberData.uid);
		}
		ControlStartSquadWarButtonAvailabilityAndSelectedCountCounter();

		// Listeners get the member whose selection changed, after the counter is already updated.
		InvokeUIAction(OnMemberSquadWarParticipationManualChanged, new UIEventArgsWithObj(this, squadWarMemberWidget.SquadMemberData));
	}

	private void ControlStartSquadWarButtonAvailabilityAndSelectedCountCounter()
	{
		var selectedForWarMembersCount = GetSelectedForWarMembersCount();

		CurrentSelectedCounterText.text = string.Format(GlobalConstants.FormSelectWarMembersConstants.SelectedMembersFormat, selectedForWarMembersCount);

		// Example with a limit of 10: 9 selected gives the out-of-limit style and a gray Start
		// button; 10 or more give the in-limit style and a normal button.
		CurrentSelectedCounterText.FxFontStyle = selectedForWarMembersCount >= ConfigConstants.squad_war_members_limit ? InLimitMembersCountCounterStyle : OutOffLimitMembersCountCounterStyle;

		SetStartSquadWarButtonAvailability(selectedForWarMembersCount >= ConfigConstants.squad_war_members_limit);
	}

	/// <summary>
	/// Updates only the button, leaving the counter text and style unchanged.
	/// </summary>
	public void ControlStartSquadWarButtonAvailabilityByMembersLimit()
	{
		SetStartSquadWarButtonAvailability(GetSelectedForWarMembersCount() >= ConfigConstants.squad_war_members_limit);
	}

	public void SetStartSquadWarButtonAvailability(bool available)
	{
		StartWarButton.SetGrayScale(!available);
	}

	private void RefreshScrollSquadMembers()
	{
		if (_squadInfoData == null)
		{
			SquadMembersScrollList.Clear();
			ScrollButtons.SetActive(false);
			return;
		}

		SubscribeToSquadMembersScrollList();

		// Plate and buttons hide behind the loading label until SquadMembersPopulated shows them
		// again.
		SquadInfoPlate.SetActive(false);
		ScrollButtons.SetActive(false);
		LoadingSprite.gameObject.SetActive(true);

		SquadMembersScrollList.Refresh(_squadInfoData.members.Cast<IScrollItemData>().ToList());
	}

	/// <summary>
	/// Re-feeds the current members without hiding the plate or showing the loading label.
	/// </summary>
	public void RefreshScrollData()
	{
		if (_squadInfoData == null)
		{
			return;
		}

		SquadMembersScrollList.Refresh(_squadInfoData.members.Cast<IScrollItemData>().ToList());
	}

	public void CloseButtonClicked()
	{
		InvokeUIAction(OnCloseEvent);
	}

	public void StartWarButtonClicked()
	{
		InvokeUIAction(OnStartWarEvent);
	}
}
