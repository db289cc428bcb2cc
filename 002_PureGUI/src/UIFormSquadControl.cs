/*
 * Drives a squad screen made of a member scroll list, a squad chat scroll list, an info plate, one
 * shared pop-up buttons menu and a chat text input. Outside code pushes data in through
 * UpdateSquadInfoData, UpdateChatScrollList and the loading show/hide methods. User clicks become
 * UIAction events raised with InvokeUIAction, whose payload is a member uid and name, the squad
 * info or a chat message. The selected member stored by TypedItemClicked is read later by
 * MenuItemClicked, which picks the event by matching the clicked button's label against the same
 * localized strings used to build the menu. Chat message fadeouts are queued and released one at a
 * time after each chat repopulation, from LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFormSquadControl : UIForm 
{
	/// <summary>
	/// Events raised through InvokeUIAction. Member actions from the menu and the chat Yes/No
	/// buttons carry an object array of {uid, name}. Visit and war setup carry only the uid, and
	/// the squad-level actions carry the current SquadInfo.
	/// </summary>
	public UIForm.UIAction OnAcceptMenuEvent = new UIForm.UIAction();
	public UIForm.UIAction OnRejectMenuEvent = new UIForm.UIAction();
	public UIForm.UIAction OnCloseEvent = new UIForm.UIAction();
	public UIForm.UIAction OnVisitEvent = new UIForm.UIAction();
	public UIForm.UIAction OnPromoteToCommanderEvent = new UIForm.UIAction();
	public UIForm.UIAction OnPromoteToSergeantEvent = new UIForm.UIAction();
	public UIForm.UIAction OnDemoteToRecruitEvent = new UIForm.UIAction();
	public UIForm.UIAction OnKickEvent = new UIForm.UIAction();
	public UIForm.UIAction OnSendMessageEvent = new UIForm.UIAction(); 
	public UIForm.UIAction OnSquadWarSetup = new UIForm.UIAction();
    public UIForm.UIAction ChatFullScreenEvent = new UIForm.UIAction();
    public UIForm.UIAction OnAcceptAllEvent = new UIForm.UIAction();
    public UIForm.UIAction OnRejectAllEvent = new UIForm.UIAction();
    public UIForm.UIAction OnDonateChatMessageEvent = new UIForm.UIAction();

    public UIForm.UIAction OnSquadInfoEvent = new UIForm.UIAction();
    public UIForm.UIAction OnLeaveSquadEvent = new UIForm.UIAction();
    public UIForm.UIAction OnSquadRequestEvent = new UIForm.UIAction();
    public UIForm.UIAction OnSquadLevelEvent = new UIForm.UIAction();

    public UIForm.UIAction ReplayClickedEvent = new UIForm.UIAction();

    public UIForm.UIAction FadeoutCompletedEvent = new UIForm.UIAction();
    public UIForm.UIAction OnCommanderMessageEvent = new UIForm.UIAction();
    public UIForm.UIAction LoadNextMessagesEvent = new UIForm.UIAction();

    public UnityEngine.GameObject SquadInfoPlate;
    public FxText FormTitleSprite;
    public FxText SquadLevelSpriteLabel;
    public FxText SquadInfoTitlesMembersSprite;
    public FxText SquadInfoTitlesRequiredFameSprite;
    public FxText SquadInfoTitlesTypeSprite;

    public FxText SquadLevelCircleCounter;
    public FxText SquadLevelSpriteCounter;
    public FxText SquadInfoCountersMembersSprite;
    public FxText SquadInfoCountersRequiredFameSprite;
    public FxText SquadInfoCountersFameSprite;
    public FxText SquadInfoCountersTypeSprite;
    public UnityEngine.UI.FX_Btn SquadInfoRequestButton;
    public FxText SquadInfoReinforcementLabelSprite;
    public string ChatGroupId;
    public FxText LoadingSprite;
    public FxText LoadingMessagesHistorySprite;

    public UIButtonsMenu ButtonsMenu;
    /// <summary>
    /// Padding applied to the shared ButtonsMenu for the info-plate menu.
    /// SquadMemberButtonsMenuPaddingRight below is the value applied for the member menu. Each menu
    /// sets its own value before setup, because both menus reuse the same ButtonsMenu.
    /// </summary>
    public int MenuButtonButtonsMenuPaddingRight;
    public int SquadMemberButtonsMenuPaddingRight;
    public UIIconValueCostCounter ButtonIconValueCostCounter;
    public FxText ReinforcementTimeCounterText;

    public ScrollButtonsController ScrollButtonsSquadMembersScroll;
    public ScrollButtonsController ScrollButtonsChatScroll;
    public UITypedItemWidget.WidgetUsingType SquadInfoScrollWidgetUsingType;
    public UITypedItemWidget.WidgetVisualType SquadInfoScrollWidgetVisualType;

    [InputFieldFilter("filter_chat_message")] public FxTextInput MessageTextInput;
    private List<IScrollItemData> _squadMembersScrollItemData;
    /// <summary>
    /// Returns the same list instance the form refreshes the member scroll with, including the
    /// inserted header entry, not a copy.
    /// </summary>
    public List<IScrollItemData> SquadMembersScrollItemData 
    { 
		get 
		{
			return _squadMembersScrollItemData;
		} 
	}

	public UIScrollList SquadMembersScrollList;

	public FxFontStyle GreenButtonFontStyle;
	public FxFontStyle LightGrayButtonFontStyle;
	public FxFontStyle NotEnoughResourcesFontStyle;

    //squad chat part
    public UIBadgeWidget ChatPanelBadge;
    public FxText ChatPanelSquaNameText;

    /// <summary>
    /// Uid and name of the member whose menu is open. An empty string means no selection.
    /// MenuItemClicked sends these values with the event, so they must stay set until a menu item
    /// is clicked.
    /// </summary>
    private string _selectedSquadMemberUid = string.Empty;
	private string _selectedSquadMemberName = string.Empty;
	private SyncData.SquadInfo _squadInfoData;
	/// <summary>
	/// These flags stop a handler from being attached twice when UpdateChatScrollList or
	/// UpdateScrollSquadMembers resubscribe while the form is already enabled.
	/// </summary>
	private bool _subscribedToSquadMembersScroll;
	private bool _subscribedToChatScroll;
	private bool _subscribedToInputEvents;

    public string SquadLevelGroupId;

	public UIScrollList ChatScrollList;
	/// <summary>
	/// Messages waiting to play their fadeout. FadeoutChatMessage adds to the queue without
	/// duplicates, CheckMessagesToFadeout removes one at a time, and ClearChatScroll empties it.
	/// </summary>
	private Queue<SyncData.ChatMessage> _fadeoutMessages = new Queue<SyncData.ChatMessage>();

    public UILostRequestsPointer LostRequestPointer;

	/// <summary>
	/// Holds the CommanderSquadMessageAvailable result captured when the plate menu was opened.
	/// MenuItemClicked passes it on with OnCommanderMessageEvent.
	/// </summary>
	private bool _commander_message_cooldown;

	public UIBadgeWidget Badge;

	protected override void OnEnable()
	{
		// The form is prepared in order: texts are localized, scroll and input handlers are
		// attached, the menu is hidden, the level group visibility is set, and the filter
		// attribute on MessageTextInput is initialized.
		base.OnEnable();
		LocalizeLocalizableSpritesTexts();
		SubscribeToSquadMembersScroll();
		SubscribeToChatScroll();
		SubscribeToInputEvents();
		HideButtonsMenu(true);
        ControlSquadLevelGroupVisibility();

        InputFieldFilter.InitializeFilter(typeof(UIFormSquadControl), this);
	}

	protected override void OnDisable()
	{
		// Handlers are detached so that the next OnEnable attaches them again exactly once.
		base.OnDisable();
		UnsubscribeFromSquadMembersScroll();
		UnsubscribeFromChatScroll();
		UnsubscribeFormInputEvents();
	}

    bool _checkMessagesToFadeout;
    /// <summary>
    /// _checkMessagesToFadeout is set only by ChatScrollPopulated and is cleared before use. Each
    /// chat repopulation therefore releases at most one queued fadeout, and the other queued
    /// messages wait for later repopulations.
    /// </summary>
    void LateUpdate()
    {
        if(_checkMessagesToFadeout)
        {
            _checkMessagesToFadeout = false;
            CheckMessagesToFadeout();
        }
    }

	private void SubscribeToSquadMembersScroll()
	{
		if (_subscribedToSquadMembersScroll)
		{
			return;
		}

		SquadMembersScrollList.ScrollPopulated += MembersScrollPopulated;
		// The same ScrollMovedHandler and MouseWheelHappendHandler serve both the member list and
		// the chat list.
		SquadMembersScrollList.ScrollMoved += ScrollMovedHandler;
		SquadMembersScrollList.MouseWheelHappend += MouseWheelHappendHandler;

		_subscribedToSquadMembersScroll = true;
	}

	private void UnsubscribeFromSquadMembersScroll()
	{
		SquadMembersScrollList.ScrollPopulated -= MembersScrollPopulated;
		SquadMembersScrollList.ScrollMoved -= ScrollMovedHandler;
		SquadMembersScrollList.MouseWheelHappend -= MouseWheelHappendHandler;

		_subscribedToSquadMembersScroll = false;
	}

	private void SubscribeToChatScroll()
	{
		if (_subscribedToChatScroll)
		{
			return;
		}

		ChatScrollList.ScrollPopulated += ChatScrollPopulated;
		ChatScrollList.ScrollMoved += ScrollMovedHandler;
		ChatScrollList.MouseWheelHappend += MouseWheelHappendHandler;

		_subscribedToChatScroll = true;
	}

	private void UnsubscribeFromChatScroll()
	{
		ChatScrollList.ScrollPopulated -= ChatScrollPopulated;
		ChatScrollList.ScrollMoved -= ScrollMovedHandler;
		ChatScrollList.MouseWheelHappend -= MouseWheelHappendHandler;

		_subscribedToChatScroll = false;
	}

    private void ControlSquadLevelGroupVisibility()
    {
        // The level group is shown only when the config value is exactly 1. Any other value hides
        // it. SquadInfoPlateMenuButtonClicked applies the same check to the level menu entry.
        if(ConfigConstants.show_squads_level == 1)
        {
            EnableLogicalGroup(SquadLevelGroupId);
        }
        else
        {
            DisableLogicalGroup(SquadLevelGroupId);
        }
    }

    /// <summary>
    /// Toggles typing. A click while typing ends input, otherwise input starts. The member menu is
    /// always closed first.
    /// </summary>
    private void OnIputFieldClicked(object sender)
	{
        HideButtonsMenu(true);
		if(MessageTextInput.GetInputState() == InputState.None)
		{
			MessageTextInput.BreakInput(true);
		}
		else
		{
			MessageTextInput.BeginInput();
		}
        // The sound plays on every click, whichever input branch ran.
        MapView.PlaySound2D("gui", "text_output");
	}
	public void SetupRequestCostValue(CostValueType value, bool showIcon , string buttonText = "", bool buttonEnable = true)
	{
        // A null cost returns before the button is touched, so its interactable and grayscale
        // state stay as they were.
        if (value == null)
			return;
        SquadInfoRequestButton.interactable = buttonEnable;
        SquadInfoRequestButton.SetGrayScale(!buttonEnable);

		// Without an icon, the button shows the given text, or the default request label when the
		// text is null or empty. The text is gray when the button is disabled and green otherwise.
		if (showIcon == false)
		{		
            ButtonIconValueCostCounter.SetupText(!String.IsNullOrEmpty(buttonText) ? buttonText : GlobalConstants.FormSquadControlConstants.SquadRequestButton,
                       !buttonEnable ?LightGrayButtonFontStyle : GreenButtonFontStyle );
        }
		else
        {
            // With an icon, the cost is shown in the not-enough style when value.Enough() is
            // false. The font choice here ignores buttonEnable.
            ButtonIconValueCostCounter.SetupCost(value, !value.Enough() ? NotEnoughResourcesFontStyle : GreenButtonFontStyle , true , TextAnchor.MiddleCenter);
        }
	}
	private void SubscribeToInputEvents()
	{
		if (_subscribedToInputEvents)
		{
			return;
		}

		MessageTextInput.InputCompletedByEnterKeyEvent += OnMessageCompleteByEnter;
		// The text-control callback rewrites the text while the user types; see
		// ControlChatMessageMaxSymbolsCount.
		MessageTextInput.InputOwnerTextControlEvent += ControlChatMessageMaxSymbolsCount;	

		_subscribedToInputEvents = true;
	}
	private void UnsubscribeFormInputEvents()
	{
		MessageTextInput.InputCompletedByEnterKeyEvent -= OnMessageCompleteByEnter;
		MessageTextInput.InputOwnerTextControlEvent -= ControlChatMessageMaxSymbolsCount;

		_subscribedToInputEvents = false;
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		SquadLevelSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadLevelLable;
		SquadInfoTitlesMembersSprite.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers;
		SquadInfoTitlesRequiredFameSprite.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesRequiredFame;
		SquadInfoTitlesTypeSprite.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
		SquadInfoReinforcementLabelSprite.text = GlobalConstants.FormSquadControlConstants.Reinforcement;
		// Some inputs have no prompt text, so the prompt is localized only when it exists.
		if(MessageTextInput.PromptText != null)
		{
			MessageTextInput.PromptText.text = GlobalConstants.FormSquadControlConstants.ClickToTypeMessage;
		}
		LoadingSprite.text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
	}

	private void MembersScrollPopulated(UIScrollList obj)
	{
		HideSquadMembersLoadingMessageAndShowContent();
	}

	private void ChatScrollPopulated(UIScrollList obj)
	{
		ShowChatScroll();
		HideLoadingMessage();
        // The actual fadeout runs in LateUpdate, after the repopulated widgets exist, and not
        // inside this callback.
        _checkMessagesToFadeout = true;
	}

	private string ControlChatMessageMaxSymbolsCount(FxTextInput sender, string val)
	{
        // Any run of two or more whitespace characters becomes one space. For example, "hi
        // there\n\nyou" becomes "hi there you". This happens before truncation, so the length
        // limit counts the collapsed text.
        val = Regex.Replace(val, "\\s{2,}", " ");

		if(val.Length > ConfigConstants.chat_message_max_chars)
		{
			// The text is cut to the configured maximum. With a limit of 5, "hello world" would
			// become "hello".
			val = val.Substring(0, ConfigConstants.chat_message_max_chars);
		}

		return val;
	}

	public void UpdateChatScrollList(List<SyncData.ChatMessage> messages)
	{
		// Scroll buttons are hidden first and shown again only when there are messages to display.
		ScrollButtonsChatScroll.gameObject.SetActive(false);
		if(messages != null && messages.Count > 0)
		{
            // Runs before Refresh so that the list passed to the scroll already reflects the
            // spinner handling.
            ControlSpinner(messages);

			SubscribeToChatScroll();
			ScrollButtonsChatScroll.gameObject.SetActive(true);
			ChatScrollList.StopScroll();
			ChatScrollList.Refresh(messages.Cast<IScrollItemData>().ToList());
		}
		else
		{
			// An empty or null list clears the chat and the pending fadeouts and hides the history
			// loading text. The chat group itself is not re-enabled here.
			ClearChatScroll();
			HideChatLoadingMessage();
		}
	}

    private void ControlSpinner(List<SyncData.ChatMessage> messages)
    {
        // ControlSpinnerMessage is called only when the SmartFox manager exists and reports more
        // messages to download for the current squad room.
        if(!MonoSingleton<SmartFoxManager>.isInstantinated || 
            !SmartFoxManager.AreThereMessagesToDownload(MonoSingleton<SmartFoxManager>.get.CurrentSquadRoomName))
        {
            return;
        }

        SyncData.ChatMessage.ControlSpinnerMessage(messages);
    }

	public void ClearChatScroll()
	{
		ChatScrollList.Clear();
        // Pending fadeouts are dropped together with the messages they refer to.
        _fadeoutMessages.Clear();
	}

	public void UpdateScrollSquadMembers()
	{
		ScrollButtonsSquadMembersScroll.gameObject.SetActive(false);
		if(SquadMembersScrollItemData != null && SquadMembersScrollItemData.Count > 0)
		{
			// Widget types and the squad back-reference are stamped onto the SquadMember objects.
			// The list holds those same objects, so this must happen before Refresh. The inserted
			// header is not in data.members and keeps the values it was created with.
			SetTypesForSquadInfoScrollWidget(_squadInfoData);
			SubscribeToSquadMembersScroll();
			ScrollButtonsSquadMembersScroll.gameObject.SetActive(true);
			SquadMembersScrollList.Refresh(SquadMembersScrollItemData);
		}
		else
		{
			// Null or empty item data, for example after ShowLoadingMessageAndHideContent, empties
			// the scroll.
			SquadMembersScrollList.Clear();
		}
	}
	private void ScrollMovedHandler(UIScrollList sender)
	{
		// Only user drags close the menu and drop the selection. A move that happens while neither
		// list is being dragged leaves both alone.
		if(ChatScrollList.Dragging || SquadMembersScrollList.Dragging)
		{
			HideButtonsMenuBreakInput();
			ClearSelectedInfo();
		}
	}

	private void HideButtonsMenuBreakInput()
	{
		HideButtonsMenu(true);
		BreakInput();
	}

	private void MouseWheelHappendHandler(UIScrollList sender)
	{	
		HideButtonsMenuBreakInput();
		ClearSelectedInfo();
	}

	private void ClearSelectedInfo()
	{
		_selectedSquadMemberUid = string.Empty;
		_selectedSquadMemberName = string.Empty;
	}

	private void HideButtonsMenu(bool animation = true)
	{
		ButtonsMenu.Hide(animation);
	}

	public void UpdateSquadInfoData(SyncData.SquadInfo data)
	{
		// The data is stored before anything else, because menu actions and
		// SetTypesForSquadInfoScrollWidget read _squadInfoData later.
		_squadInfoData = data;

		SetupSquadInfoPlateDataAndFormTitle(data);

		// When data is null, the member item data built earlier is kept as it is, and only the
		// plate is reset.
		if(data != null)
		{
			UpdateScrollMembersData(data.members);
		}

		// Input is ended before the member scroll is rebuilt.
		BreakInput();
		UpdateScrollSquadMembers();
	}

	public void UpdateScrollMembersData(SyncData.SquadMember[] members)
	{
		if(members != null)
		{
			// The cast list holds the member objects themselves, so later changes to them show up
			// in the list.
			_squadMembersScrollItemData = members.Cast<IScrollItemData>().ToList();
			ControlApplicantsMembers(members);
		}
		else
		{
			// A null members array leaves null item data, which UpdateScrollSquadMembers treats as
			// empty.
			_squadMembersScrollItemData = null;
		}
	}

	private void SetupSquadInfoPlateDataAndFormTitle(SyncData.SquadInfo data)
	{
		bool isDataNull = data == null;
		// Without data, the title falls back to the generic squad information text and every
		// counter below becomes empty.
		string titleStr = !isDataNull ? data.name : GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation;
		FormTitleSprite.text = titleStr;
        if(ChatPanelSquaNameText != null)
        {
            ChatPanelSquaNameText.text = titleStr;
        }

		string levelStr = !isDataNull ? data.lvl.ToString() : string.Empty;		
		SquadLevelCircleCounter.text = levelStr;
		SquadLevelSpriteCounter.text =	levelStr;

		// The members counter is shown as current/maximum, for example 12 members of 30 gives
		// "12/30", with each number passed through TextHelper.ToDigitNumber.
		SquadInfoCountersMembersSprite.text =  !isDataNull ? string.Format("{0}/{1}", TextHelper.ToDigitNumber(data.members_count) , TextHelper.ToDigitNumber(ConfigConstants.squad_max_members)) : string.Empty;
		SquadInfoCountersFameSprite.text =  !isDataNull ? TextHelper.ToDigitNumber(data.total_fame) : string.Empty;
		SquadInfoCountersRequiredFameSprite.text =  !isDataNull ? TextHelper.ToDigitNumber(data.min_fame) : string.Empty;
		SquadInfoCountersTypeSprite.text =  !isDataNull ? L10N.GetLocalizedEnumTypeValueSquadType((SquadType)data.type) : string.Empty;
		// The badge is only refreshed when there is data. With null data the previous badge stays,
		// while the chat panel badge is hidden below.
		if(!isDataNull)
		{
			UpdateBadge(data.badge);
		}

        if(ChatPanelBadge != null)
        {
            ChatPanelBadge.gameObject.SetActive(!isDataNull);
        }
	}

	private void ControlApplicantsMembers(SyncData.SquadMember[] members)
	{
		// The header is placed at the index of the first entry whose type is 3, which pushes that
		// entry and everything after it down by one. For example, types [0, 2, 3, 3] become [0, 2,
		// header, 3, 3]. If no entry has type 3, nothing is inserted.
		if (members.Length > 0)
		{
			//applicants header
			int applicantsIndex = _squadMembersScrollItemData.FindIndex(m => 
			{
				SyncData.SquadMember sm = m as SyncData.SquadMember;
				return sm.type == 3;	
			});

			//applications header must be first
			if (applicantsIndex != -1)
			{
				_squadMembersScrollItemData.Insert(applicantsIndex, 
                                                new SyncData.SquadMember{ widget_using_type = 4,
                                                                          widget_visual_type = 
                                                                            (int)SquadInfoScrollWidgetVisualType,
																		 separator_text = 
																			 GlobalConstants.FormSquadControlConstants.ApplicationsHeader});
			}
		}
	}

	public void BreakInput()
	{
		MessageTextInput.BreakInput(true);
	}

	private void SetTypesForSquadInfoScrollWidget(SyncData.SquadInfo data)
	{
		if(data == null || data.members == null)
		{
			return;
		}

		foreach(SyncData.SquadMember member in data.members)
		{
			// Each member gets a reference to its squad and the widget types configured on this
			// form. selected is true only for the local user's own entry.
			member.squad = data;
			member.widget_using_type = (int)SquadInfoScrollWidgetUsingType;
			member.widget_visual_type = (int)SquadInfoScrollWidgetVisualType;
			member.selected = (member.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier);
		}
	}
	private void InfoPlateClicked(object sender)
	{
		HideButtonsMenu(true);
	}

	private void ApplicantsButtonClicked(object sender)
	{
		HideButtonsMenu(true);
		// Nothing scrolls unless the local user belongs to a squad.
		if(ClassSingleton<LibModel>.get.OurSquadBasicInfo == null)
		{
			return;
		}
		// The search looks for type 3, so the scroll targets the first such entry itself; the
		// inserted header sits just before it.
		int applicantsIndex = _squadMembersScrollItemData.FindIndex(m => 
		{
			SyncData.SquadMember sm = m as SyncData.SquadMember;
			return sm.type == 3;										
		});
		
		SquadMembersScrollList.ScrollTo(applicantsIndex, false);
	}

	private void TypedItemClicked(object sender)
	{
		UITypedItemWidget itemWidget = FormUtility.FindParentObject<UITypedItemWidget>(sender as UIBehaviour);
		if(itemWidget != null)
		{
			// Clicking the already-selected member toggles the menu closed and clears the
			// selection.
			if(_selectedSquadMemberUid == itemWidget.SquadMemberInfo.uid)
			{
				HideButtonsMenu(true);
				_selectedSquadMemberUid = string.Empty;
				_selectedSquadMemberName = string.Empty;
				return;
			}

			_selectedSquadMemberUid = itemWidget.SquadMemberInfo.uid;
			_selectedSquadMemberName = itemWidget.SquadMemberInfo.name;
		}

		// The menu is hidden without animation before it is rebuilt, so the old and new menus
		// never show together. A click outside any item widget only hides the menu.
		HideButtonsMenu(false);

		if(itemWidget != null && ButtonsMenu != null)
		{
			List<string> buttons = new List<string>();
			// Another member's entry gets role-based actions plus Visit. The local user's own
			// entry can only get war setup. For example, a role-0 user clicking a type-1 member
			// gets PromoteToCommander, DemoteToRecruit, KickFromSquad and Visit.
			if(_selectedSquadMemberUid != MonoSingleton<UserInfo>.get.uniqueIdentifier)
			{
				if(ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
				{							
					// With role 0, a type-3 entry gets accept and reject. Any other type gets
					// promote to commander and kick, plus demote for type 1 or promote to sergeant
					// for type 2.
					if(ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == 0) //Commander
					{
						if(itemWidget.SquadMemberInfo.type == 3)
						{
							buttons.Add(GlobalConstants.FormSquadControlConstants.AcceptMenu);
							buttons.Add(GlobalConstants.FormSquadControlConstants.RejectMenu);
						}
						else
						{
							buttons.Add(GlobalConstants.FormSquadControlConstants.PromoteToCommander);

							if(itemWidget.SquadMemberInfo.type == 1)
							{
								buttons.Add(GlobalConstants.FormSquadControlConstants.DemoteToRecruit);
							}
							else if(itemWidget.SquadMemberInfo.type == 2)
							{
								buttons.Add(GlobalConstants.FormSquadControlConstants.PromoteToSergeant);
							}		

							buttons.Add(GlobalConstants.FormSquadControlConstants.KickFromSquad);
						}					
					}
					else if(ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == 1)//Sergeant
					{
						// With role 1, only type-2 and type-3 entries get actions. Other types get
						// only Visit.
						if(itemWidget.SquadMemberInfo.type == 2)
						{
							buttons.Add(GlobalConstants.FormSquadControlConstants.PromoteToSergeant);
							buttons.Add(GlobalConstants.FormSquadControlConstants.KickFromSquad);
						}
						else if(itemWidget.SquadMemberInfo.type == 3)
						{
							buttons.Add(GlobalConstants.FormSquadControlConstants.AcceptMenu);
							buttons.Add(GlobalConstants.FormSquadControlConstants.RejectMenu);
						}
					}
				}
				buttons.Add(GlobalConstants.FormSquadControlConstants.Visit);
			}
			else if(ConfigConstants.squad_war_setup == 1)
			{
				// War setup is offered when the config flag is 1 and either the user has no war
				// member data or the war state is neither active nor preparing.
				if(ClassSingleton<LibModel>.get.GetOurSquadWarMemberData() == null ||
					!SyncData.WarStateIsActiveOrPreparing(LibModel.GetWarState()))
				{
					buttons.Add(GlobalConstants.FormSquadControlConstants.SquadWarSetup);
				}
			}

			// With no buttons, as on the user's own entry without war setup, no menu is shown.
			if(buttons.Count > 0)
			{
				// The member menu's padding must be set here because the plate menu uses a
				// different value on the same ButtonsMenu.
				ButtonsMenu.padding.right = SquadMemberButtonsMenuPaddingRight;
				ButtonsMenu.SetupButtonsWithAutoAlignment(itemWidget.rectTransform, SquadMembersScrollList, true, buttons.ToArray());
				ButtonsMenu.Show();
			}
		}
	}
	private void ChatMessageWidgetClicked(object sender)
	{
		HideButtonsMenu(true);
	}

	private void MenuItemClicked(object sender)
	{
		HideButtonsMenu(false);
		FX_Btn buttonClicked = sender as FX_Btn;
		if(buttonClicked == null)
		{
			return;
		}

		// The action is chosen by the button's displayed text. Each label must be unique and equal
		// to the constant used when the menu was built, or the click does nothing.
		string textOnSendedButton = buttonClicked.ContentString;
		if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.Visit)
		{			
			// Visit sends only the uid. The member actions below send {uid, name} taken from the
			// stored selection.
			InvokeUIAction(OnVisitEvent, new UIEventArgsWithObj(this, _selectedSquadMemberUid), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.AcceptMenu)
		{
			InvokeUIAction(OnAcceptMenuEvent, new UIEventArgsWithObjects(this, new object[]{ _selectedSquadMemberUid, _selectedSquadMemberName }), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.RejectMenu)
		{			
			InvokeUIAction(OnRejectMenuEvent, new UIEventArgsWithObjects(this, new object[]{ _selectedSquadMemberUid, _selectedSquadMemberName }), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.PromoteToCommander)
		{			
			InvokeUIAction(OnPromoteToCommanderEvent, new UIEventArgsWithObjects(this,  new object[]{ _selectedSquadMemberUid, _selectedSquadMemberName }), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.PromoteToSergeant)
		{			
			InvokeUIAction(OnPromoteToSergeantEvent, new UIEventArgsWithObjects(this,  new object[]{ _selectedSquadMemberUid, _selectedSquadMemberName }), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.DemoteToRecruit)
		{			
			InvokeUIAction(OnDemoteToRecruitEvent, new UIEventArgsWithObjects(this,  new object[]{ _selectedSquadMemberUid, _selectedSquadMemberName }), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.KickFromSquad)
		{			
			InvokeUIAction(OnKickEvent, new UIEventArgsWithObjects(this,  new object[]{ _selectedSquadMemberUid, _selectedSquadMemberName }), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.SquadInfoViewInfo)
		{
			InvokeUIAction(OnSquadInfoEvent, new UIEventArgsWithObj(this, _squadInfoData), false);
		}
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.SquadInfoLeaveButton)
		{
            // Input is ended before the leave event is raised.
            BreakInput();
            InvokeUIAction(OnLeaveSquadEvent, new UIEventArgsWithObj(this, _squadInfoData), false);
		}
        else if (textOnSendedButton == GlobalConstants.FormSquadControlConstants.CommanderMessage)
        {
            InvokeUIAction(OnCommanderMessageEvent, new UIEventArgsWithObj(this, 
                                                    _commander_message_cooldown), false);
        }
        else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.SquadLevelButton)
        {
            InvokeUIAction(OnSquadLevelEvent, new UIEventArgsWithObj(this, _squadInfoData), false);
        }
		else if(textOnSendedButton == GlobalConstants.FormSquadControlConstants.SquadWarSetup)
		{
			// The selection is cleared after war setup, so a later menu starts from a clean state.
			InvokeUIAction(OnSquadWarSetup, new UIEventArgsWithObj(this, _selectedSquadMemberUid), false);
			ClearSelectedInfo();
		}
	}

	public void CloseButtonClicked()
	{
		HideButtonsMenu(true);
		InvokeUIAction(OnCloseEvent, null, false);
	}

	public void SquadInfoPlateMenuButtonClicked(object sender)
	{
		HideButtonsMenu(true);
		FX_Btn buttonClicked = sender as FX_Btn;
		if(buttonClicked == null)
		{
			return;
		}

		List<string> buttons = new List<string>();
		// The plate menu is built only when the local user belongs to a squad. Otherwise nothing
		// opens, because the menu was already hidden above.
		if(ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
		{
			buttons.Add(GlobalConstants.FormSquadControlConstants.SquadInfoViewInfo);
            if(ConfigConstants.show_squads_level == 1)
            {
                buttons.Add(GlobalConstants.FormSquadControlConstants.SquadLevelButton);
            }

            bool isCommander = ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == 0;
            if(isCommander)
            {
                buttons.Add(GlobalConstants.FormSquadControlConstants.CommanderMessage); 
            }
            // The availability flag is captured when the menu opens. The same value drives the
            // commander button's setup and is sent later with OnCommanderMessageEvent.
            _commander_message_cooldown = ClassSingleton<LibModel>.get.CommanderSquadMessageAvailable();

			Dictionary<string, UIButtonsMenu.ButtonSetupInfo> specificButtonBackgroundSelectActivationForClicking =
																	  new Dictionary<string, UIButtonsMenu.ButtonSetupInfo>();
			if(isCommander)
			{
				UIButtonsMenu.ButtonSetupInfo comanderInfo = new UIButtonsMenu.ButtonSetupInfo(_commander_message_cooldown, string.Empty , true);
				specificButtonBackgroundSelectActivationForClicking.Add(GlobalConstants.FormSquadControlConstants.CommanderMessage, comanderInfo);
			}
				
			// Leave is always the last entry. View info is always first, followed by the optional
			// level and commander-message entries.
			buttons.Add(GlobalConstants.FormSquadControlConstants.SquadInfoLeaveButton);
			ButtonsMenu.padding.right = MenuButtonButtonsMenuPaddingRight;
			// The menu is reparented to this form's rect transform after setup and before Show.
			ButtonsMenu.SetupButtonsWithoutAutoAlignment(buttonClicked.rectTransform,specificButtonBackgroundSelectActivationForClicking, buttons.ToArray());		
            (ButtonsMenu.GetComponent<RectTransform>() as Transform).SetParent(this.rectTransform);
			ButtonsMenu.Show();	
		}
	}

	public void RequestButtonClicked()
	{
		HideButtonsMenu(true);
		InvokeUIAction(OnSquadRequestEvent, new UIEventArgsWithObj(this, _squadInfoData), false);
	}

	public void ClearTextAndBreakInput()
	{
		MessageTextInput.Message = string.Empty;
		BreakInput();
	}

	/// <summary>
	/// When typing, this simulates Enter so the input handles it as a keypress. When not typing,
	/// the text is read before ClearTextAndBreakInput empties it, then it is sent.
	/// </summary>
	public void SendButtonClicked()
	{
		HideButtonsMenu(true);
		if(MessageTextInput.GetInputState() == InputState.None)
		{
			MessageTextInput.SimulateEnterKeyPressed();
		}
		else if(!string.IsNullOrEmpty(MessageTextInput.Message))
		{
            string message = MessageTextInput.Message;
            // The message is copied to a local before ClearTextAndBreakInput empties the input,
            // then passed on as if Enter had been pressed.
            ClearTextAndBreakInput();
            OnMessageCompleteByEnter(MessageTextInput, message, true);		
		}
	}

    private void OnMessageCompleteByEnter(FxTextInput sender, string message, bool enterKeyPressedEmulation)
	{
        // Whitespace-only text is not sent, for example "   " or "\n\t". Only text with at least
        // one non-space character raises OnSendMessageEvent.
        if(!string.IsNullOrEmpty(message) && !Regex.IsMatch(message, "^\\s*$"))
		{
			InvokeUIAction(OnSendMessageEvent, new UIEventArgsWithObj(this, message), false);
		}
	}

	public void ShowLoadingMessageAndHideContent()
	{
		FormTitleSprite.text = string.Empty;
		LoadingSprite.text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
		LoadingSprite.gameObject.SetActive(true);
		SquadInfoPlate.SetActive(false);
		ScrollButtonsSquadMembersScroll.gameObject.SetActive(false);
		// The member item data is dropped, so a member refresh before new data arrives clears the
		// list. The plate returns through MembersScrollPopulated.
		_squadMembersScrollItemData = null;
	}

	public void HideSquadMembersLoadingMessageAndShowContent()
	{
		LoadingSprite.gameObject.SetActive(false);
		SquadInfoPlate.gameObject.SetActive(true);
	}

	private void HideChatLoadingMessage()
	{
		LoadingMessagesHistorySprite.gameObject.SetActive(false);
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		// Both scroll lists are activated only once the form has finished opening.
		SquadMembersScrollList.gameObject.SetActive(true);
		ChatScrollList.gameObject.SetActive(true);
	}

	public void ShowLoadingMessagesHistoryAndHideChatScroll()
	{
		LoadingMessagesHistorySprite.text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;
		LoadingMessagesHistorySprite.gameObject.SetActive(true);
		// Besides showing the loading text, this hides the chat group. ChatScrollPopulated later
		// enables it again, and ShowChatScroll can do so as well.
		DisableLogicalGroup(ChatGroupId);
	}

    public void ShowLoadingMessage()
    {
        // Unlike ShowLoadingMessagesHistoryAndHideChatScroll, this leaves the chat group visible.
        LoadingMessagesHistorySprite.text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;
        LoadingMessagesHistorySprite.gameObject.SetActive(true);
    }

    public void HideLoadingMessage()
    {
        LoadingMessagesHistorySprite.gameObject.SetActive(false);
    }

	public void ShowChatScroll()
	{
		EnableLogicalGroup(ChatGroupId);
	}

	public InputType GetInputType()
	{
		return MessageTextInput.GetInputType();
	}
    
    public void AcceptAllClicked(object sender)
    {
        HideButtonsMenu(true);
        InvokeUIAction(OnAcceptAllEvent, null, false);
    }

    public void RejectAllClicked(object sender)
    {
        HideButtonsMenu(true);
        InvokeUIAction(OnRejectAllEvent, null, false);
    }

    private void YesButtonClicked(object sender)
    {
        HideButtonsMenu(true);
        UIBehaviour uiSender = sender as UIBehaviour;
        if(uiSender == null)
        {
            return;
        }

        UIChatMessageWidget messQuestWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uiSender);
        if(messQuestWidget == null)
        {
            return;
        }

        SyncData.ChatMessage message = messQuestWidget.ScrollItemData as SyncData.ChatMessage;
        if(message == null)
        {
            return;
        }

        // Uses the same accept event and {uid, name} payload as the member menu, taken here from
        // the chat message's sender, so handlers see the same shape from either source.
        InvokeUIAction(OnAcceptMenuEvent, new UIEventArgsWithObjects(this, new object[]{ message.sender_uid, message.sender_name }), false);
    }

    private void NoButtonClicked(object sender)
    {
        HideButtonsMenu(true);
        UIBehaviour uiSender = sender as UIBehaviour;
        if(uiSender == null)
        {
            return;
        }

        UIChatMessageWidget messQuestWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uiSender);
        if(messQuestWidget == null)
        {
            return;
        }

        SyncData.ChatMessage message = messQuestWidget.ScrollItemData as SyncData.ChatMessage;
        if(message == null)
        {
            return;
        }

        // This mirrors YesButtonClicked, using the reject event.
        InvokeUIAction(OnRejectMenuEvent, new UIEventArgsWithObjects(this, new object[]{ message.sender_uid, message.sender_name }), false);
    }

    private void ChatMessageWidgetDonateClicked(object sender)
    {
        HideButtonsMenu(true);
        UIBehaviour uiSender = sender as UIBehaviour;
        if(uiSender == null)
        {
            return;
        }

        UIChatMessageWidget messQuestWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uiSender);
        if(messQuestWidget == null)
        {
            return;
        }

        // The payload is the widget's item data cast to ChatMessage, which is null when the item
        // is of another type.
        InvokeUIAction(OnDonateChatMessageEvent, new UIEventArgsWithObj(this, (messQuestWidget.ScrollItemData as SyncData.ChatMessage)), false);
    }

    public void UpdateBadge(SyncData.Badge badge)
    {
        // The main badge is always set. The chat panel badge is optional and also takes the
        // configured scroll scale.
        Badge.InitWithBadge(badge);
        if(ChatPanelBadge != null)
        {
            ChatPanelBadge.InitWithBadge(badge);
            ChatPanelBadge.SetScale(ConfigConstants.badge_scroll_scale);
        }
    }

    public void RestoreMessage(string message)
    {
        // The text is put back into the input without starting typing.
        MessageTextInput.Message = message;
        BreakInput();
    }

    public void DisableRequestsButton()
    {
        // Only interactability and the counter's font style change. Unlike SetupRequestCostValue,
        // grayscale is not touched.
        SquadInfoRequestButton.interactable = false;
        ButtonIconValueCostCounter.ValueCounter.FxFontStyle = LightGrayButtonFontStyle;
    }

    private void ChatMessageWidgetReplayClicked(object sender)
    {
        UIBehaviour uiSender = sender as UIBehaviour;
        if(uiSender == null)
        {
            return;
        }
        
        UIChatMessageWidget messQuestWidget = FormUtility.FindParentObject<UIChatMessageWidget>(uiSender);
        if(messQuestWidget != null)
        {
            InvokeUIAction(ReplayClickedEvent, new UIEventArgsWithObj(this, messQuestWidget.ChatMessage), false);
        }
    }

    public void ShowRequestReinforcementTimer(int value = Int32.MinValue)
    {
        ReinforcementTimeCounterText.gameObject.SetActive(true);
        // Int32.MinValue is the default and means no value: the timer object is shown with empty
        // text. Any other value is formatted as seconds.
        ReinforcementTimeCounterText.text = value != Int32.MinValue ? FormUtility.FormatSecondsTwoMaxNoZeros(value, false, true) : string.Empty;
    }

    public void HideRequestReinforcementTimer()
    {
        ReinforcementTimeCounterText.gameObject.SetActive(false);
        ReinforcementTimeCounterText.text = string.Empty;
    }

    public void ResetScrollsPositions()
    {
        // Both lists are emptied but not refilled. Later Update calls repopulate them.
        SquadMembersScrollList.Clear();
        ChatScrollList.Clear();
    }

    public void ChatFullScreenClicked()
    {
        InvokeUIAction(ChatFullScreenEvent, null, false);
    }

    public void UnlockLostRequestPointerAndStart()
    {
        // An already unlocked pointer returns early, so repeated calls do not restart the
        // invisible-request check.
        if(!LostRequestPointer.Locked)
        {
            return;
        }

        LostRequestPointer.gameObject.SetActive(true);
        LostRequestPointer.Locked = false;
        LostRequestPointer.CheckInvisibleRequests();
    }

    public void LockLostRequestPointerAndHide()
    {
        // Buttons are hidden before locking and deactivating, so none stay visible while the
        // pointer is inactive.
        LostRequestPointer.HideButtons();
        LostRequestPointer.Locked = true;
        LostRequestPointer.gameObject.SetActive(false);
    }

    void OnSpinnerEnabled(UIChatMessageWidget sender)
    {
        // A spinner widget becoming enabled asks listeners to load the next batch of messages. No
        // payload is sent.
        InvokeUIAction(LoadNextMessagesEvent, null, false);
    }

	public void FadeoutChatMessage(SyncData.ChatMessage msg)
	{
		// The duplicate check uses the queue's Contains, which compares with the message's Equals.
		if(_fadeoutMessages.Contains(msg))
		{
			return;
		}
		_fadeoutMessages.Enqueue(msg);
	}

    void CheckMessagesToFadeout()
    {
        if(_fadeoutMessages.Count == 0)
    	{
			return;
    	}
		// Only one message is dequeued per call. The others wait for the next chat repopulation.
		MessageFadeout(_fadeoutMessages.Dequeue());	        
    }


    private void MessageFadeout(SyncData.ChatMessage msg)
	{
		if(msg == null)
		{
			return;
		}

        // When there is no chat data, no matching item, or no widget for the item, completion is
        // reported at once, so listeners still receive FadeoutCompletedEvent for every dequeued
        // message.
        if(ChatScrollList.ItemsData == null)
        {
            OnFadeoutCompleted(msg);
            return;
        }

		// The first chat item for which IsItSameRequest, called with the sender uid, false and 0,
		// returns true is the one that fades.
		IScrollItemData itemData  = ChatScrollList.ItemsData.Find(el => 
		{
			SyncData.ChatMessage chatData = el as SyncData.ChatMessage;
			return chatData.IsItSameRequest(msg.sender_uid, false, 0);								
		});

		if(itemData == null)
		{
			OnFadeoutCompleted(msg);
			return;
		}

		UIChatMessageWidget chatWidget = ChatScrollList.GetWidgetAccordingData(itemData) as UIChatMessageWidget;
		if(chatWidget == null)
		{
			OnFadeoutCompleted(msg);
			return;
		}

		// On this path the completion event fires from the animation callback once the widget's
		// fadeout has played.
		chatWidget.PlayFadeoutAnimation(msg, m => OnFadeoutCompleted(m));
	}

	private void OnFadeoutCompleted(SyncData.ChatMessage msg)
	{
        // Each message dequeued by CheckMessagesToFadeout reaches this event from exactly one
        // path, immediate or animated. A null message is the only case that does not.
        InvokeUIAction(FadeoutCompletedEvent, new UIEventArgsWithObj(this, msg), false);
	}
}
