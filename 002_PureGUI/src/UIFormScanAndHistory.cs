/*
 * Runs the attack history and scan screen: fame and scan cost texts, a scroll list of attack
 * records, and a pop-up buttons menu for each record. RefreshAttacks shows a loading message,
 * refills the list and scrolls to the top, and the scroll's populated event then hides the info
 * text and sets the scroll buttons. _currentItem tracks the row whose menu is open; dragging, the
 * mouse wheel, widget clicks, tab switches and menu picks close the menu and clear it. User
 * actions raise UIAction events that carry the chosen record or its id, replay day and attack
 * direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFormScanAndHistory : UIForm
{
	public FxText fameText;
	public FxText scanCostCounterText;
	public FxText titleText;
	public FxText yourFameText;
	public FxText scanCostText;
	public FxText scanButtonText;
	public FxText defenceLogButtonText;
	public FxText attackLogButtonText;
	public FxText infoText;
	public FxFontStyle unavailableStyle;
	public FxFontStyle availableStyle;
	public RectTransform defenceLogButton;
	public RectTransform attackLogButton;
	public UIScrollList scroll;
	public GameObject scrollButtons;
	public UIButtonsMenu ButtonsMenu;
	public Vector2 menuOffset;
	/// <summary>
	/// Offset that SetupHistoryModeButtons adds to the active history tab button's position.
	/// </summary>
	public Vector2 activeModeButtonOffset = new Vector2(0f, -10f);
	/// <summary>
	/// Row whose buttons menu is open, or null when it is closed; MenuItemClicked ignores clicks
	/// while it is null.
	/// </summary>
	private UIAttackHistoryItemWidget _currentItem;
	public UIForm.UIAction DefenceLogButtonClickEvent = new UIForm.UIAction();
	public UIForm.UIAction AttackLogButtonClickEvent = new UIForm.UIAction();
	public UIForm.UIAction CloseEvent = new UIForm.UIAction();
	public UIForm.UIAction ReplayEvent = new UIForm.UIAction();
	public UIForm.UIAction RevengeEvent = new UIForm.UIAction();
	public UIForm.UIAction ScanEvent = new UIForm.UIAction();
	public UIForm.UIAction VisitEvent = new UIForm.UIAction();
	public UIForm.UIAction ViewSquadEvent = new UIForm.UIAction();
	public UIForm.UIAction ShareReplayEvent = new UIForm.UIAction();

	protected override void OnEnable()
	{
		base.OnEnable();
		this.titleText.text = GlobalConstants.FormScanAndHistoryConstants.TitleFrameText;
		this.yourFameText.text = GlobalConstants.FormScanAndHistoryConstants.YourTrophiesText;
		this.scanCostText.text = GlobalConstants.FormScanAndHistoryConstants.MatchCostText;
		this.scanButtonText.text = GlobalConstants.FormScanAndHistoryConstants.ScanButtonText;
		this.defenceLogButtonText.text = GlobalConstants.FormScanAndHistoryConstants.DefenceLogButtonText;
		this.attackLogButtonText.text = GlobalConstants.FormScanAndHistoryConstants.AttackLogButtonText;
	}

	protected override void Start()
	{
		// The scroll events are subscribed here; they hide the info text once the list fills and
		// close the menu on scrolling.
		this.scroll.ScrollPopulated += new Action<UIScrollList>(this.OnScrollPopulated);
		this.scroll.ScrollMoved += new Action<UIScrollList>(this.OnScrollMoved);
		this.scroll.MouseWheelHappend += new Action<UIScrollList>(this.MouseWheelHappendHandler);
	}

	public void UpdateScanCost(int cost)
	{
		FormUtility.ControlFormatedDigitsText(this.scanCostCounterText, cost.ToString(), true);
		// Uses the available style when current minerals cover the cost: a cost of 500 with 500
		// minerals is available, with 499 it is unavailable.
		this.scanCostCounterText.FxFontStyle = ((cost <= MonoSingleton<UserInfo>.get.minerals) ? this.availableStyle : this.unavailableStyle);
	}

	public void UpdateFame(int fame)
	{
		FormUtility.ControlFormatedDigitsText(this.fameText, fame.ToString(), true);
	}

	public void ClearHistory()
	{
		this.scroll.Clear();
	}

	private void OnScrollPopulated(UIScrollList scrollList)
	{
		this.infoText.gameObject.SetActive(false);
		this.CheckScrollButtons();
	}

	public void CheckScrollButtons()
	{
		// Scroll buttons are shown only when the content is larger than the visible scroll area.
		this.scrollButtons.SetActive(!this.scroll.ContentSizeLessThenScrollSize);
	}

	private void OnScrollMoved(UIScrollList scrollList)
	{
		// Only a move made while dragging closes the menu; other moves leave it open.
		if (scrollList.Dragging)
		{
			this.CloseMenu(true);
		}
	}

	private void OnWidgetClick()
	{
		this.CloseMenu(true);
	}

	private void MouseWheelHappendHandler(UIScrollList scrollList)
	{
		this.CloseMenu(true);
	}

	public void CloseMenu(bool animation = true)
	{
		this.ButtonsMenu.Hide(animation);
		this._currentItem = null;
	}

	public void SetLoadingMessage()
	{
		this.SetInfo(GlobalConstants.FormScanAndHistoryConstants.LoadingText);
	}

	public void SetInfo(string text)
	{
		this.infoText.gameObject.SetActive(true);
		this.infoText.text = text;
	}

	public void RefreshAttacks(SyncData.Attack[] attacks)
	{
		// The loading text stays visible until ScrollPopulated fires and hides it.
		this.SetLoadingMessage();
		this.scroll.Refresh(new List<IScrollItemData>(attacks));
		this.scroll.ScrollTo(0, false);
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		this.scroll.gameObject.SetActive(true);
	}

	public void OnClose()
	{
		base.InvokeUIAction(this.CloseEvent, null, false);
	}

	public void OnDefenceLogButtonClick()
	{
		base.InvokeUIAction(this.DefenceLogButtonClickEvent, null, false);
		this.CloseMenu(true);
	}

	public void OnAttackLogButtonClick()
	{
		base.InvokeUIAction(this.AttackLogButtonClickEvent, null, false);
		this.CloseMenu(true);
	}

	public void OnScanButtonClick()
	{
		base.InvokeUIAction(this.ScanEvent, null, false);
	}

	private void OnReplayHandler(UIAttackHistoryItemWidget item)
	{
		SyncData.Attack attack = item.ScrollItemData as SyncData.Attack;
		if (attack == null)
		{
			return;
		}
		base.InvokeUIAction(this.ReplayEvent, new UIEventArgsWithThreeObj(this, attack.id, attack.replay_day, attack.attacks_by_us), false);
	}

	private void OnRevengeHandler(UIAttackHistoryItemWidget item)
	{
		SyncData.Attack attack = item.ScrollItemData as SyncData.Attack;
		base.InvokeUIAction(this.RevengeEvent, new UIEventArgsWithTwoObj(this, attack.id, attack.replay_day), false);
	}

	private void OnMenuHandler(UIAttackHistoryItemWidget item)
	{
		// Opening the menu on the row that already has it toggles the menu closed.
		if (item == this._currentItem)
		{
			this.CloseMenu(true);
			return;
		}
		this._currentItem = item;
		SyncData.Attack attack = this._currentItem.ScrollItemData as SyncData.Attack;
		// The menu is built from this attack's allowed actions and placed at the bottom of the
		// row, relative to the scroll.
		this.ButtonsMenu.SetupButtonsWidgetCustomCenter(this._currentItem.rectTransform, this.scroll, this.menuOffset, true, UIButtonsMenu.VerticalAlingmentMode.Bottom, UIFormScanAndHistory.GetButtonsMenuActions(attack));
		this.ButtonsMenu.Show();
	}

	private void MenuItemClicked(object sender)
	{
		FX_Btn button = sender as FX_Btn;
		if (button == null || this._currentItem == null)
		{
			return;
		}
		string contentString = button.ContentString;
		// Buttons are told apart by their content string, compared with the same constants
		// GetButtonsMenuActions adds. An unmatched string raises no event but still closes the
		// menu, and that close has no animation.
		if (contentString == GlobalConstants.SelectedItemMenuConstants.VisitUpCase)
		{
			base.InvokeUIAction(this.VisitEvent, new UIEventArgsWithObj(this, this._currentItem.ScrollItemData), false);
		}
		else if (contentString == GlobalConstants.SelectedItemMenuConstants.ViewSquadUpCase)
		{
			base.InvokeUIAction(this.ViewSquadEvent, new UIEventArgsWithObj(this, this._currentItem.ScrollItemData), false);
		}
		else if (contentString == GlobalConstants.SelectedItemMenuConstants.ShareReplayUpCase)
		{
			base.InvokeUIAction(this.ShareReplayEvent, new UIEventArgsWithObj(this, this._currentItem.ScrollItemData), false);
		}
		this.CloseMenu(false);
	}

	private static string[] GetButtonsMenuActions(SyncData.Attack attack)
	{
		List<string> list = new List<string>();
		list.Add(GlobalConstants.SelectedItemMenuConstants.VisitUpCase);
		// Visit is always listed first. View squad is added only for an attack with a squad id
		// when we have no squad or a different one, and share replay only when a replay is
		// available.
		if (attack.squad_id > 0 && (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null || (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null && ClassSingleton<LibModel>.get.OurSquadBasicInfo.id != attack.squad_id)))
		{
			list.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquadUpCase);
		}
		if (attack.replay_available)
		{
			list.Add(GlobalConstants.SelectedItemMenuConstants.ShareReplayUpCase);
		}
		return list.ToArray();
	}

	public void SetupHistoryModeButtons(ScanAndHistoryTool.AttackHistoryMode mode)
	{
		// Moves the active tab button by the offset from its current position and sets the other
		// button to zero; any other mode leaves both buttons unchanged.
		switch (mode)
		{
		case ScanAndHistoryTool.AttackHistoryMode.Attack:
			this.attackLogButton.anchoredPosition += this.activeModeButtonOffset;
			this.defenceLogButton.anchoredPosition = Vector2.zero;
			return;
		case ScanAndHistoryTool.AttackHistoryMode.Defence:
			this.defenceLogButton.anchoredPosition += this.activeModeButtonOffset;
			this.attackLogButton.anchoredPosition = Vector2.zero;
			return;
		default:
			return;
		}
	}
}
