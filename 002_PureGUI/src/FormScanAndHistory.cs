/*
 * Shows a scan panel with cost and fame counters and a two-tab attack history list, one tab for
 * attacks on us and one for attacks by us. SetAttacks caches each tab's array, and RefreshScroll
 * feeds the current tab's array into the scroll list. Button messages on list rows are traced up
 * to their row widget, which yields the row's SyncData.Attack. That record goes to the outside
 * callbacks for replay, revenge, visit, share and view squad. LastSelectedItemAttackData is the
 * state shared between opening the row menu, handling its buttons and the replay-shared event.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FormScanAndHistory : PureGUI.PureForm {

	public Callback ScanCallback = null;
	public PureGUI.PureScrollList AttacksScrollList;
	public PureGUI.PureLORLEBEXLabelWidget BattleLogText;
	public float BattleLogTextOffset;

	public enum AttackHistoryMode{
		Defence,
		Attack
	}
	
	/// <summary>
	/// Cached per-tab data; null until SetAttacks supplies an array for that tab, and RefreshScroll
	/// skips the list while it is null.
	/// </summary>
	SyncData.Attack[] _defenceAttacks = null;
	SyncData.Attack[] _attacksByUs = null;

    public System.Action<int, int, bool> ReplayClickedCallback = null;
	public Callback CloseClickedCallback = null;
    public System.Action<int, int> RevengeClickedCallback = null;
    public CallbackSB VisitClickedCallback = null;
    public System.Action<SyncData.Attack> ShareClickedCallback = null;	
    public CallbackI ViewSquadCallback = null;

	public Callback DefenceAttacksLogButtonClickedCallback = null;
	public Callback AttacksByUsLogButtonClickedCallback = null;
	
	/// <summary>
	/// Read only by UpdateWidgets, so a new value shows after the next UpdateWidgets call.
	/// </summary>
	[HideInInspector]
	public int ScanCost = 0;
	[HideInInspector]
	public int Fame = 0;
	
	/// <summary>
	/// Passed as the third argument to FormUtility.ControlFormatedDigitsText for the matching
	/// counter.
	/// </summary>
	public bool CounterScanCostToDigitNumber = true;
	public bool CounterFameToDigitNumber = true;
	
	public PureGUI.PureLORLEBEXLabelWidget CounterScanCost;
	public PureGUI.PureLORLEBEXLabelWidget CounterFame;
	
	public PureGUI.PureLORLEBEXLabelWidget InfoText;
	public PureGUI.PureClippingSetup ClippingSetup;

	public PureGUI.PureWidget DefenceLogButtonWidget;
	public PureGUI.PureWidget AttackLogButtonWidget;
	
	public PureGUI.PureButton DefenceLogButton;
    public PureGUI.PureButton AttackLogButton;

    // titles
    public PureGUI.PureLORLEBEXLabelWidget DefenceLogButtonText;
    public PureGUI.PureLORLEBEXLabelWidget AttackLogButtonText;
    
	public PureGUI.PureLORLEBEXLabelWidget TitleFrameText;
	public PureGUI.PureLORLEBEXLabelWidget MatchCostText;
	public PureGUI.PureLORLEBEXLabelWidget YourTrophiesText;
	public PureGUI.PureLORLEBEXLabelWidget ScanButtonText;
	
	public exSpriteFontStyle WhiteFontStyle;
	public exSpriteFontStyle BlueFontStyle;

    public SquadItemWidgetMenu SelectedItemMenu;

	private AttackHistoryMode _historyMode;
	[HideInInspector]
	public AttackHistoryMode HistoryMode{
		get{
			return _historyMode;
		}
		set{
			if(_historyMode != value){
				SetupHistoryModeButtons(value);
				AttacksScrollList.ResetScrollPosAndBaseItem();
			}		
			SelectedItemMenu.Hide();
			_historyMode = value;
		}
	}

	/// <summary>
	/// Static labels are rewritten on each enable, but InfoText is set to the loading text only
	/// when empty, so a message from SetAttacks survives a disable/enable cycle.
	/// </summary>
	protected override void OnEnable(){
		base.OnEnable();
		if(string.IsNullOrEmpty(InfoText.Text))
			InfoText.Text = GlobalConstants.FormScanAndHistoryConstants.LoadingText;
			
		TitleFrameText.Text = GlobalConstants.FormScanAndHistoryConstants.TitleFrameText;
		YourTrophiesText.Text = GlobalConstants.FormScanAndHistoryConstants.YourTrophiesText;
		MatchCostText.Text = GlobalConstants.FormScanAndHistoryConstants.MatchCostText;
		DefenceLogButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.DefenceLogButtonText;
		AttackLogButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.AttackLogButtonText;
		ScanButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.ScanButtonText;
		

		
		// These subscriptions are paired with the removals in OnDisable, so handlers are attached
		// only while the form is enabled.
		AttacksScrollList.OnOffsetChanged += ScrollOffsetHandler;
		AttacksScrollList.ScrollInitializedCallback += ScrollListInitizalized;
		
		SetupHistoryModeButtons(HistoryMode);

		if(SocialAPI.isInstantinated)
			SocialAPI.Instance.ReplaySharedInFb += ReplaySharedInFbHandler;

		UpdateWidgets();
	}
	
	protected override void OnDisable(){
		base.OnDisable();
		AttacksScrollList.OnOffsetChanged -= ScrollOffsetHandler;		
		AttacksScrollList.ScrollInitializedCallback -= ScrollListInitizalized;
		
		if(SocialAPI.isInstantinated)
			SocialAPI.Instance.ReplaySharedInFb -= ReplaySharedInFbHandler;
	}
	
	/// <summary>
	/// The ident argument is not used; the handler acts only while the menu is open for the same
	/// attack it was built for. It then rebuilds the menu from its Target, so the button list
	/// reflects the attack record as it stands at that point.
	/// </summary>
	void ReplaySharedInFbHandler (string ident)
	{
		if(!SelectedItemMenu.Active)
			return;
		if(string.IsNullOrEmpty(SelectedItemMenu.ReplayIdend))
			return;
		if(LastSelectedItemAttackData==null)
			return;
		if(LastSelectedItemAttackData.ident!=SelectedItemMenu.ReplayIdend)
			return;
		
		if(SelectedItemMenu.Target != null)
			MenuButtonClicked_PureMessage(SelectedItemMenu.Target);
	}
	
	/// <summary>
	/// Swaps the info text for the list only if the current tab has at least one attack, so an
	/// empty tab keeps its "no attacks" message.
	/// </summary>
	void ScrollListInitizalized(object obj){
		if(HistoryMode == AttackHistoryMode.Defence){
			if(_defenceAttacks != null && _defenceAttacks.Length > 0){
				InfoText.Active = false;
				AttacksScrollList.Active = true;
			}
		}else if(HistoryMode == AttackHistoryMode.Attack){
			if(_attacksByUs != null && _attacksByUs.Length > 0){
				InfoText.Active = false;
				AttacksScrollList.Active = true;
			}
		}
	}

	/// <summary>
	/// A null array is ignored and keeps the previous cache. A non-empty array shows the list but
	/// leaves InfoText active with the loading text until ScrollListInitizalized hides it. For an
	/// empty array, the message is chosen by the current HistoryMode, not by attacksByUs.
	/// </summary>
	public void SetAttacks(SyncData.Attack[] attacks, bool attacksByUs = false){
		if(attacks == null)
			return;
		if(attacksByUs)
			_attacksByUs = attacks;
		else
			_defenceAttacks = attacks;

		if(attacks.Length > 0){
			AttacksScrollList.Active = true;
			InfoText.Text = GlobalConstants.FormScanAndHistoryConstants.LoadingText;
		}
		else{
			if(HistoryMode == AttackHistoryMode.Defence)
				InfoText.Text = GlobalConstants.FormScanAndHistoryConstants.NoAttackText;
			else
				InfoText.Text = GlobalConstants.FormScanAndHistoryConstants.NoAttackByUsText;
			InfoText.Active = true;
			AttacksScrollList.Active = false;
		}
	}
	
	/// <summary>
	/// OnDisable has usually removed this handler already; removing a delegate that is not
	/// subscribed is a no-op in C#.
	/// </summary>
	protected void OnDestroy(){
		AttacksScrollList.OnOffsetChanged -= ScrollOffsetHandler;
		base.OnDestroy();
	}
	
	/// <summary>
	/// Re-reads the counters when the application resumes (pause == false).
	/// </summary>
	void OnApplicationPause(bool pause){
		if(pause==false){
			UpdateWidgets();
		}
	}
	
	/// <summary>
	/// Any scroll movement closes the row menu, which would otherwise stay at its old screen
	/// position.
	/// </summary>
	void ScrollOffsetHandler(object obj){
        SelectedItemMenu.Hide();
	}
	
	public void RefreshScroll(){
		switch (HistoryMode) {
		case AttackHistoryMode.Defence:
			if(_defenceAttacks != null){
                // The array is copied into a new List of IScrollItemData, so the list holds its
                // own collection over the same Attack objects.
                AttacksScrollList.Refresh(new List<PureGUI.IScrollItemData>(_defenceAttacks));
			}
			break;
		case AttackHistoryMode.Attack:
			if(_attacksByUs != null){
                AttacksScrollList.Refresh(new List<PureGUI.IScrollItemData>(_attacksByUs));
			}
			break;
		default:
			break;
		}
	}

	void Scan_PureMessage(object sender){
		if(ScanCallback != null)
			ScanCallback();
	}

	/// <summary>
	/// The sender is a child inside a row; the row widget found above it supplies the attack id,
	/// replay day and attacks_by_us flag for the callback.
	/// </summary>
	void Replay_PureMessage(object sender){
        PureGUI.PureWidget spriteAsWidget = sender as PureGUI.PureWidget;
        if (spriteAsWidget != null)
        {
        	PureGUI.PureTransform parentAttackHistoryWidget = FindParentAttackHistoryItem(spriteAsWidget);
            
            AttackHistoryItemWidget item = parentAttackHistoryWidget.Widget as AttackHistoryItemWidget;
			if(item == null)
				return;
        	SyncData.Attack itemData = item.ScrollItemData as SyncData.Attack;
			if(itemData == null)
				return;
        	int idOfAttack = itemData.id;
			int day = itemData.replay_day;
    		
			if(ReplayClickedCallback != null)
				ReplayClickedCallback(idOfAttack, day, itemData.attacks_by_us);
    	}
    }
	
	/// <summary>
	/// Climbs Parent links until it reaches an AttackHistoryItemWidget or the root. If no row is
	/// found, it returns the root (or null when the sender has no transform), which is why callers
	/// check the widget type. Example: button → panel → row stops at row.
	/// </summary>
	PureGUI.PureTransform FindParentAttackHistoryItem(PureGUI.PureWidget senderAsWidget){
		PureGUI.PureTransform childTransform = senderAsWidget.Transform;
		if(childTransform != null){
			while(childTransform.Parent != null && !(childTransform.Widget is AttackHistoryItemWidget))
				childTransform = childTransform.Parent;
		}
		return childTransform;
	}
	
	void RightScrollButtonClicked_PureMessage(object sender){
		// Row unit scrolling is gated by Feature.LostUnitsScroll(); when it returns false, the
		// click does nothing.
		if(!Feature.LostUnitsScroll())
			return;
		PureGUI.PureWidget spriteAsWidget = sender as PureGUI.PureWidget;
        if (spriteAsWidget != null)
        {
        	PureGUI.PureTransform parentAttackHistoryWidget = FindParentAttackHistoryItem(spriteAsWidget);
			if(!(parentAttackHistoryWidget.Widget is AttackHistoryItemWidget))
				return;
			(parentAttackHistoryWidget.Widget as AttackHistoryItemWidget).ScrollRight();
        }      
	}
	
	void LeftScrollButtonClicked_PureMessage(object sender){
		if(!Feature.LostUnitsScroll())
			return;
        PureGUI.PureWidget spriteAsWidget = sender as PureGUI.PureWidget;
        if(spriteAsWidget != null)
        {
        	PureGUI.PureTransform parentAttackHistoryWidget = FindParentAttackHistoryItem(spriteAsWidget);
			if(!(parentAttackHistoryWidget.Widget is AttackHistoryItemWidget))
				return;
			(parentAttackHistoryWidget.Widget as AttackHistoryItemWidget).ScrollLeft();
        }      
	}
	
    void Close_PureMessage(object sender)
    {
    	SelectedItemMenu.Hide();
        if (CloseClickedCallback != null)
            CloseClickedCallback();
    }
    
    public SyncData.Attack LastSelectedItemAttackData;
    /// <summary>
    /// Records the clicked row's attack, places the shared menu over the row, and builds its button
    /// list. Clicking outside any row clears the selection and returns.
    /// </summary>
    void MenuButtonClicked_PureMessage(object sender){
		AttackHistoryItemWidget parentAttackHistoryWidget = FindParentAttackHistoryItem(sender as PureGUI.PureWidget).Widget as AttackHistoryItemWidget;
		if(parentAttackHistoryWidget!= null)
			LastSelectedItemAttackData = parentAttackHistoryWidget.ScrollItemData as SyncData.Attack;
		else{
			LastSelectedItemAttackData = null;
			return;
		}
		PureGUI.PureSprite menuSprite = parentAttackHistoryWidget.MenuSprite;
		Ray menuSpricteRay = PureGUI.PureCamera.Instance.camera.ScreenPointToRay(menuSprite.transform.position);
		Vector3 buttonPosition;  
		
		buttonPosition = new Vector3(menuSprite.transform.position.x, -menuSprite.transform.position.y, menuSprite.transform.position.z);

		if(SelectedItemMenu != null)
		{
			// Centers the menu on the menu sprite: with the sprite at x = 300 and a menu width of
			// 200, X becomes 200. Y takes the row's world y with its sign flipped.
			SelectedItemMenu.Transform.X = menuSprite.transform.position.x - SelectedItemMenu.Transform.Width/2;
			SelectedItemMenu.Transform.Y = -parentAttackHistoryWidget.transform.position.y;
			SelectedItemMenu.Transform.UpdateTransform();
			
			List<string> menuButtons = new List<string>();
			
			menuButtons.Add(GlobalConstants.SelectedItemMenuConstants.VisitUpCase);

            // View Squad appears only when the attack has a squad (squad_id > 0) that is not our
            // own squad; it also appears when our squad info is null.
            if (LastSelectedItemAttackData.squad_id > 0)
            {
                if (ClassSingleton<LibModel>.Instance.OurSquadBasicInfo == null ||
                    (ClassSingleton<LibModel>.Instance.OurSquadBasicInfo != null && 
                    ClassSingleton<LibModel>.Instance.OurSquadBasicInfo.id != LastSelectedItemAttackData.squad_id))
                {
                    menuButtons.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquadUpCase);
                }
            }

			if(LastSelectedItemAttackData.replay_available)
				menuButtons.Add(GlobalConstants.SelectedItemMenuConstants.ShareReplayUpCase);

            // Only the Share Replay button gets custom setup, which carries the attack ident;
            // ReplaySharedInFbHandler later compares that ident with ReplayIdend.
            var squadItemWidgetMenuButtonSetup = new SquadItemWidgetMenu.ButtonSetupInfo(false, LastSelectedItemAttackData.ident, true);

            SelectedItemMenu.SetupButtonsCustomButtonsSetup(SquadItemWidgetMenu.VerticalAlingmentMode.Top, parentAttackHistoryWidget, AttacksScrollList, new Dictionary<string, SquadItemWidgetMenu.ButtonSetupInfo>
                {{GlobalConstants.SelectedItemMenuConstants.ShareReplayUpCase,squadItemWidgetMenuButtonSetup}}, menuButtons.ToArray());
			SelectedItemMenu.Show();
		}
	}
	
	/// <summary>
	/// Buttons are told apart by their label text, so these labels must match the strings added in
	/// MenuButtonClicked_PureMessage. The menu stays open after Share Replay, so that
	/// ReplaySharedInFbHandler can still find it active.
	/// </summary>
	public void SquadItemMenuButtonClicked_PureMessage(object sender){
		if(LastSelectedItemAttackData == null)
			return;
		PureGUI.PureButton button = sender as PureGUI.PureButton;
		if(button==null)
			return;
		string btnClickedWithName = button.Content.ContentString;
		
		if(btnClickedWithName != GlobalConstants.SelectedItemMenuConstants.ShareReplayUpCase)
			SelectedItemMenu.Hide();
		
		// The visited uid is the other player: the defender for attacks by us, the attacker
		// otherwise.
		if(btnClickedWithName == GlobalConstants.SelectedItemMenuConstants.VisitUpCase){
			if(VisitClickedCallback!=null)
                VisitClickedCallback(LastSelectedItemAttackData.attacks_by_us ? LastSelectedItemAttackData.defender_uid : LastSelectedItemAttackData.attacker_uid, LastSelectedItemAttackData.is_bot);
		}
		else if(btnClickedWithName == GlobalConstants.SelectedItemMenuConstants.ShareReplayUpCase){
			// Share is skipped for an attack with id 0.
			if(LastSelectedItemAttackData.id == 0)
				return;
			if(ShareClickedCallback!=null)
				ShareClickedCallback(LastSelectedItemAttackData);			
		}
        else if (btnClickedWithName == GlobalConstants.SelectedItemMenuConstants.ViewSquadUpCase)
        {
            if (ViewSquadCallback != null)
                ViewSquadCallback(LastSelectedItemAttackData.squad_id);
        }
	}
	
	/// <summary>
	/// Like Replay_PureMessage, it finds the clicked row and passes that attack's id and replay day
	/// to RevengeClickedCallback.
	/// </summary>
	void Revenge_PureMessage(object sender)
    {
        PureGUI.PureWidget spriteAsWidget = sender as PureGUI.PureWidget;
        if (spriteAsWidget != null)
        {
        	PureGUI.PureTransform parentAttackHistoryWidget = FindParentAttackHistoryItem(spriteAsWidget);
        	AttackHistoryItemWidget item = parentAttackHistoryWidget.Widget as AttackHistoryItemWidget;
			if(item == null)
				return;
        	SyncData.Attack itemData = item.ScrollItemData as SyncData.Attack;
        	int idOfAttack = itemData.id;
			int day = itemData.replay_day;

			if(RevengeClickedCallback != null)
				RevengeClickedCallback(idOfAttack,day);
    	}
	}
	
	/// <summary>
	/// Formats both counters from ScanCost and Fame; it runs on enable and on resume.
	/// </summary>
	public override void UpdateWidgets (){
		FormUtility.ControlFormatedDigitsText(CounterScanCost, ScanCost.ToString(), CounterScanCostToDigitNumber);
		FormUtility.ControlFormatedDigitsText(CounterFame, Fame.ToString(), CounterFameToDigitNumber);
	}

	/// <summary>
	/// Hides the list and sets the loading text, but does not activate InfoText itself.
	/// </summary>
	public void SetLoadingMessage(){
		AttacksScrollList.Active = false;
		InfoText.Text = GlobalConstants.FormScanAndHistoryConstants.LoadingText;
	}
	
	public float HistoryModeActiveButtonsYOffset;
	public float HistoryModeInactiveButtonsYOffset;
	
	/// <summary>
	/// Drops both tabs to the inactive offset so that only the tab raised afterwards looks
	/// selected.
	/// </summary>
	void ResetSheetButtons(){
		AttackLogButtonWidget.Transform.Y = HistoryModeInactiveButtonsYOffset;
		DefenceLogButtonWidget.Transform.Y = HistoryModeInactiveButtonsYOffset;
	}
	
	/// <summary>
	/// The active tab is raised, disabled so it cannot be clicked again, and drawn in white; the
	/// other tab stays enabled and is drawn in blue.
	/// </summary>
	void SetupHistoryModeButtons(AttackHistoryMode value){
		ResetSheetButtons();
        SelectedItemMenu.Hide();
        switch (value) {
		case AttackHistoryMode.Defence:
			DefenceLogButtonWidget.Transform.Y = HistoryModeActiveButtonsYOffset;
			AttackLogButtonWidget.Transform.UpdateTransform();
			DefenceLogButtonWidget.Transform.UpdateTransform();

			AttackLogButton.Enabled = true;
			DefenceLogButton.Enabled = false;

            AttackLogButtonText.FontStyle = BlueFontStyle;
            DefenceLogButtonText.FontStyle = WhiteFontStyle;
		break;
		case AttackHistoryMode.Attack:
			AttackLogButtonWidget.Transform.Y = HistoryModeActiveButtonsYOffset;
			AttackLogButtonWidget.Transform.UpdateTransform();
			DefenceLogButtonWidget.Transform.UpdateTransform();

            AttackLogButton.Enabled = false;
			DefenceLogButton.Enabled = true;

            AttackLogButtonText.FontStyle = WhiteFontStyle;
            DefenceLogButtonText.FontStyle = BlueFontStyle;
			break;
		default:
			break;
		}
        AttackLogButton.Transform.UpdateTransform();
        DefenceLogButton.Transform.UpdateTransform();
	}
	
	/// <summary>
	/// The mode switches first, which restyles the tabs and resets the scroll. The outside callback
	/// runs only after that, when HistoryMode already reports Attack.
	/// </summary>
	void AttackLogButtonClicked_PureMessage(object sender){
		HistoryMode = AttackHistoryMode.Attack;
		if(AttacksByUsLogButtonClickedCallback != null)
			AttacksByUsLogButtonClickedCallback();
	}
	
	/// <summary>
	/// The same order applies for the defence tab: the mode is set before
	/// DefenceAttacksLogButtonClickedCallback runs.
	/// </summary>
	void DefenceLogButtonClicked_PureMessage(object sender){
		HistoryMode = AttackHistoryMode.Defence;
		if(DefenceAttacksLogButtonClickedCallback != null)
			DefenceAttacksLogButtonClickedCallback();
	}
	
}
