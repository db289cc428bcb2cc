/*
 * Runs the chat window for both squad chat and global chat. It opens a UIFormChat through a form
 * proxy. Initialize subscribes to SmartFox, online-state, squad-loader and camera events, and
 * UnsubscribeToEvents drops them again. Server history is copied newest-first into
 * _squadMessagesQueue and _globalChatMessagesQueue, filtered by role, mute and duplicate donate
 * requests, then handed to the form's active scroll. _formMode and _chatMode mirror the form and
 * decide in most handlers whether the visible scroll is redrawn now or only marked for a later
 * refresh. Mute, report and reconnect go through message boxes whose handlers act on the returned
 * detail string.
 */
using System.Collections;
using System.Collections.Generic;

public class FullScreenChatTool : ToolBase
{
	/// <summary>
	/// Text put into the input box when the form is set up; it is used only when _modal is true.
	/// </summary>
	string _modalInitMessage;
	/// <summary>
	/// In modal mode the form is anchored to the full screen and keeps its animator, is never moved
	/// to last sibling, and InitSquadData stops before joining the squad room.
	/// </summary>
	bool _modal;
	/// <summary>
	/// Set in SetupTool; until then InitSquadData returns at once.
	/// </summary>
	bool _initialized = false;
	/// <summary>
	/// Cached copy of the form's mode, refreshed in FormModeChangedEventHandler; None and Hidden
	/// both count as hidden in ChatFormIsHidden.
	/// </summary>
	UIFormChat.FormMode _formMode;
	/// <summary>
	/// Cached copy of the form's scroll mode; most handlers use it to choose between the squad and
	/// global paths.
	/// </summary>
	UIFormChat.ChatScrollMode _chatMode;
	/// <summary>
	/// Coroutine that redraws the global scroll; kept so a newer update or Destroy can kill a
	/// running one.
	/// </summary>
	Job _updateScrollJob;
	/// <summary>
	/// Mode given to the constructor; Destroy leaves global chat unless this is GlobalChat.
	/// </summary>
	UIFormChat.ChatScrollMode _startChatMode = UIFormChat.ChatScrollMode.None;
	string _canvasName = "MainCanvas";
	
	/// <summary>
	/// Index 0 is the newest message. A rebuild from history caps the list at chat_max_messages,
	/// but live messages are inserted at 0 with no cap.
	/// </summary>
	List<SyncData.ChatMessage> _squadMessagesQueue = new List<SyncData.ChatMessage>();
	/// <summary>
	/// Same newest-first order, rebuilt with a cap of global_chat_max_messages and skipping muted
	/// senders.
	/// </summary>
	List<SyncData.ChatMessage> _globalChatMessagesQueue = new List<SyncData.ChatMessage>();
	/// <summary>
	/// Set when the mute or report box is built, and read later by MessageBoxYesNoHandlerYes, which
	/// has no other way to know the target.
	/// </summary>
	string _uidToMuteOrReport = string.Empty;
	string _muteOrReportMessage = string.Empty;

	#region Unity lifecycle
	/// <summary>
	/// Only stores settings; the form is created later through AddAllForms/AddForm.
	/// </summary>
	public FullScreenChatTool(MapView view, 
	                          string canvasName = "MainCanvas",
	                          UIFormChat.FormMode formMode = UIFormChat.FormMode.Hidden, 
	                          UIFormChat.ChatScrollMode chatMode = UIFormChat.ChatScrollMode.SquadChat,
	                          bool modal = false,
	                          string modalInitMessage = null) : base(view)
	{
		_formMode = formMode;
		_chatMode = chatMode;
		_startChatMode = chatMode;
		_modal = modal;
		_modalInitMessage = modalInitMessage;
	}

	public override void AddAllForms ()
	{
		AddForm(typeof(UIFormChat).Name);
	}

	/// <summary>
	/// Ignores any type name other than UIFormChat. It registers the proxy, sets it up through
	/// SetupFormChat with the stored modal flag, then shows it on _canvasName with
	/// RemoveChatFormAnimator as the callback.
	/// </summary>
	public override void AddForm (string type)
	{
		if (type == typeof(UIFormChat).Name) {
			UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormChat));
			AddFormProxy(proxy);
			SetupUIFormAndSetModal<UIFormChat>(SetupFormChat, null, _modal, false);	
			proxy.ShowOrHide(true, _canvasName, null, RemoveChatFormAnimator);
		}
	}

	/// <summary>
	/// A null form is ignored. A modal form converts the screen's pixel size to GUI resolution and
	/// anchors itself to that size without stretching. A non-modal form instead drops its animator.
	/// </summary>
	public void RemoveChatFormAnimator(UIForm f)
	{
		if (f == null) {
			return;
		}
		
		if (_modal) {
			var realRes = new UnityEngine.Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
			var gui = FormUtility.ConvertRealResolutionToGuiResolution(realRes);
			(f as UIFormChat).SetAnchorsNoStretch(gui.x, gui.y);
			
			return;
		}
		
		f.RemoveAnimator();
	}

	public override void RemoveAllForms ()
	{
		CloseFormProxy<UIFormChat>();
	}

	/// <summary>
	/// The BuilderMapView events are subscribed only when View is a BuilderMapView. Every
	/// subscription here has a matching removal in UnsubscribeToEvents.
	/// </summary>
	protected override void Initialize()
	{
		BuilderMapView buildView = View as BuilderMapView;
		if(buildView != null) {
			buildView.OnlineUpdatedForUid += OnlineUpdatedHandler;
			buildView.InfoUnitDonated += InfoUnitDonatedHandler;
		}
		
		SmartFoxManager.onNewPublicMessage		+= NewSquadChatMessageHandler;
		SmartFoxManager.onHistoryLoaded			+= HistoryLoadedHandler;
		SmartFoxManager.onNewGlobalChatPublicMessage	+= NewGlobalChatMessageHandler;
		SmartFoxManager.onLoggedIn			+= OnSFLoginHandler;
		OnlineStateManager.Instance.NotifyOnlineChecked += NotifyOnlineCheckedHandler;
		SquadDataLoaderHelper.Instance.SquadDataLoadingComplete += SquadInfoLoaded;
		GameCamera gameCam = GameCamera.get;
		gameCam.CameraModeChanged += CameraModeChangedHandler;
	}

	/// <summary>
	/// SmartFox and camera removals are skipped when those singletons are not instantiated;
	/// OnlineStateManager and SquadDataLoaderHelper are accessed unconditionally.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		BuilderMapView buildView = (View as BuilderMapView);
		if(buildView != null) {
			buildView.OnlineUpdatedForUid -= OnlineUpdatedHandler;
			buildView.InfoUnitDonated -= InfoUnitDonatedHandler;
		}
		OnlineStateManager.Instance.NotifyOnlineChecked -= NotifyOnlineCheckedHandler;
		if(SmartFoxManager.isInstantinated) {			
			SmartFoxManager.onNewPublicMessage		-= NewSquadChatMessageHandler;
			SmartFoxManager.onHistoryLoaded			-= HistoryLoadedHandler;
			SmartFoxManager.onNewGlobalChatPublicMessage	-= NewGlobalChatMessageHandler;
			SmartFoxManager.onLoggedIn			-= OnSFLoginHandler;
		}
		SquadDataLoaderHelper.Instance.SquadDataLoadingComplete -= SquadInfoLoaded;
		if(GameCamera.isInstantinated) {
			GameCamera gameCam = GameCamera.get;
			gameCam.CameraModeChanged -= CameraModeChangedHandler;
		}
	}

	void NotifyOnlineCheckedHandler()
	{
		UnlockUnlockLostRequestPointerAndStart();
	}

	/// <summary>
	/// Forwards to the form's UnlockLostRequestPointerAndStart; called after the online check and
	/// after squad history paging finishes.
	/// </summary>
	public void UnlockUnlockLostRequestPointerAndStart()
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.UnlockLostRequestPointerAndStart();
			}
		}, null, false);
	}

	public void CheckInvisibleDonateRequests()
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.CheckInvisibleDonateRequests();
			}
		}, null, false);
	}

	#endregion

	#region override
	/// <summary>
	/// base.SetupTool must run first, and _initialized must be set before InitSquadData, which
	/// returns early otherwise.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();
		_initialized = true;
		InitSquadData();
	}
	#endregion

	#region form

	/// <summary>
	/// Wires every form event to this tool, then pushes the cached modal flag, form mode and chat
	/// mode into the form. HistoryLoadedHandler fills the scroll if the form is visible, and all
	/// scrolls are then marked for refresh.
	/// </summary>
	void SetupFormChat(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormChat form = proxy.GetFormInstance<UIFormChat>();
		if(form == null) {
			return;
		}
		
		Subscribe(form.CloseEvent, CloseEventHandler, true);
		Subscribe(form.ChatModeChangedEvent, ChatModeChangedEventHandler, true);
		Subscribe(form.FormModeChangedEvent, FormModeChangedEventHandler, true);
		Subscribe(form.FullScreenButtonClickedEvent, FullScreenButtonClickedEventHandler, true);
		Subscribe(form.OnSendMessageEvent, SendMessageHanlder, true);
		Subscribe(form.OnDonateChatMessageEvent, DonateHandler, true);
		Subscribe(form.ReplayClickedEvent, SharedReplayHandler, true);
		Subscribe(form.FadeoutCompletedEvent, RemoveSquadChatMessageAfterFadeout, true);
		Subscribe(form.JoinSquadEvent, JoinSquadButtonHandler, true);
		Subscribe(form.JumpToChatStartEvent, JumpToChatStartEventHandler, true);
		Subscribe(form.ShowHideFormButtonClickedEvent, ShowHideFormButtonClickedEventHandler, true);
		Subscribe(form.LoadNextMessagesEvent, LoadNextMessagesEventHandler, true);
		Subscribe(form.OnVisitEvent, VisitHandler, true);
		Subscribe(form.OnViewSquadEvent, ViewSquadHandler, true);
		Subscribe(form.OnMuteEvent, MuteHandler, true);
		Subscribe(form.OnReportEvent, ReportHandler, true);

		form.IsModal = _modal;
		form.Mode = _formMode;
		form.ChatMode = _chatMode;
		// The initial message is only used for a modal form.
		if(_modal && !string.IsNullOrEmpty(_modalInitMessage)) {
			form.MessageTextInput.Message = _modalInitMessage;
		}
		UpdateJoinSquadButton();
		HistoryLoadedHandler();
		form.MarkAllScrollsNeedToRefresh();
	}

	/// <summary>
	/// While fewer than 10 history pages of the squad room are downloaded and the server reports
	/// more, it requests the next page and stops. HistoryLoadedHandler, subscribed to
	/// onHistoryLoaded, leads back here, so paging can repeat. Once paging stops, the lost-request
	/// unlock runs, but only when the online state is not dirty.
	/// </summary>
	void DownloadSquadMessagesIfNeeded()
	{
		string room = SmartFoxManager.get.CurrentSquadRoomName;
		if(SmartFoxManager.GetDownloadedHistoryPagesCount(room) < 10) {
			if(SmartFoxManager.AreThereMessagesToDownload(room)) {
				LoadNextMessagesEventHandler(null);
				return;
			}
		}
		if(!OnlineStateManager.Instance.Dirty) {
			UnlockUnlockLostRequestPointerAndStart();
		}
	}

	/// <summary>
	/// Only GlobalChat mode pages the global room; every other mode, None included, pages the squad
	/// room. Nothing happens without a SmartFox instance.
	/// </summary>
	void LoadNextMessagesEventHandler(UIEventArgs args)
	{
		if(!SmartFoxManager.isInstantinated) {
			return;
		}
		SmartFoxManager.get.LoadNextPos(_chatMode != UIFormChat.ChatScrollMode.GlobalChat ? SmartFoxManager.get.CurrentSquadRoomName : SmartFoxManager.get.CurrentGlobalChatRoomName);
	}

	/// <summary>
	/// Does nothing unless OpenLoginCheck passes. Only Hidden and Normal swap with each other; any
	/// other mode is left unchanged.
	/// </summary>
	void ShowHideFormButtonClickedEventHandler(UIEventArgs args)
	{
		if(!OpenLoginCheck()) {
			return;
		}
		
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				switch(form.Mode) {				
				case UIFormChat.FormMode.Hidden:	
					form.Mode = UIFormChat.FormMode.Normal;
					break;
				case UIFormChat.FormMode.Normal:	
					form.Mode = UIFormChat.FormMode.Hidden;
					break;
				}
			}
		}, null, false);
	}

	/// <summary>
	/// Index 0 holds the newest message because both queues are kept newest-first.
	/// </summary>
	void JumpToChatStartEventHandler(UIEventArgs args)
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.ActiveChatScroll.JumpTo(0);
			}
		}, null, false);
	}

	/// <summary>
	/// Works only while the active tool is a MainBuilderTool; the squad action is delegated to it.
	/// </summary>
	void JoinSquadButtonHandler(UIEventArgs args)
	{
		MainBuilderTool mbt = View.ActiveTool as MainBuilderTool;
		if(mbt == null) {
			return;
		}
		mbt.OnSquadHandler(null);
	}

	void CloseEventHandler(UIEventArgs args)
	{
		Destroy();
	}

	/// <summary>
	/// Skipped while hidden; hidden scrolls are marked stale elsewhere and reloaded when the form
	/// is shown again. Global mode redraws through a coroutine, and any other mode takes the squad
	/// path.
	/// </summary>
	void HistoryLoadedHandler()
	{
		if(ChatFormIsHidden()) {
			return;
		}
		
		UpdateChatFormElementsActivity();
		if(_chatMode == UIFormChat.ChatScrollMode.GlobalChat) {
			UpdateGlobalChatScroll();
		} else {
			SquadChatHistoryLoadedHandler();
		}
	}
	
	void UpdateChatFormElementsActivity()
	{
		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.UpdateFormElementsActivity();
			}
		}, null, false);
	}
	
	bool ChatFormIsHidden()
	{
		return _formMode == UIFormChat.FormMode.None || 
			_formMode == UIFormChat.FormMode.Hidden;
	}
	
	public UIFormChat.FormMode FormMode { get { return _formMode; }}
	
	/// <summary>
	/// Brings the form to the front first, then copies its new mode. Hiding only marks the scrolls
	/// stale; showing reloads history.
	/// </summary>
	void FormModeChangedEventHandler(UIEventArgs args)
	{
		SetFormChatAsLastSibling();
		
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				_formMode = form.Mode;
				if(ChatFormIsHidden()) {
					form.MarkAllScrollsNeedToRefresh();
				} else {
					HistoryLoadedHandler();
				}
			}
		}, null, false);
	}

	void MarkAllScrollsNeedToRefresh()
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.MarkAllScrollsNeedToRefresh();
			}
		}, null, false);
	}

	void SetFormChatAsLastSibling()
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null && !_modal) {
				form.rectTransform.SetAsLastSibling();
			}
		}, null, false);
	}

	/// <summary>
	/// Copies the form's new mode. Switching to a visible global chat makes sure the global chat is
	/// connected. A visible scroll is reloaded behind a loading view only when it is marked stale;
	/// otherwise it is left as is.
	/// </summary>
	void ChatModeChangedEventHandler(UIEventArgs args)
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				_chatMode = form.ChatMode;
				if(_chatMode == UIFormChat.ChatScrollMode.GlobalChat && !ChatFormIsHidden()) {
					 CheckGlobalChatConnection();
				}
				if(ChatFormIsHidden()) {
					form.MarkAllScrollsNeedToRefresh();
				} else if(form.NeedToRefreshScroll(form.ActiveChatScroll)) {
					ShowLoadingChatMessagesAndHideContent();
					HistoryLoadedHandler();
				}
			}
		}, null, false);
	}
	
	/// <summary>
	/// Every mode other than SquadChat goes to the global sender, which itself returns unless the
	/// mode is GlobalChat.
	/// </summary>
	void SendMessageHanlder(UIEventArgs args)
	{
		if(_chatMode == UIFormChat.ChatScrollMode.SquadChat) {
			SendSquadChatMessageHanlder(args);
		} else {
			SendGlobalChatMessageHanlder(args);
		}
	}

	#endregion

	#region squad chat

	/// <summary>
	/// The steps run in a fixed order. Before setup it does nothing. After setup it removes any
	/// child tool, stops for a modal form or when there is no squad info, then joins the squad
	/// room, requests squad info (forwarding force) and rebuilds the squad list.
	/// </summary>
	void InitSquadData(bool force = false)
	{
		if(!_initialized) {
			return;
		}
		RemoveChildTool();
		if(_modal) {
			return;
		}
		if(LibModel.get.OurSquadBasicInfo == null) {
			return;
		}
		
		if(SmartFoxManager.isInstantinated) {
			SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(LibModel.get.squadId);
		}
		SquadDataLoaderHelper.Instance.GetSquadInfo(force);
		RefreshSquadChatMessages();
	}

	/// <summary>
	/// When history is unavailable it marks every scroll stale, shows the loading view and runs the
	/// post-populate animation check. Otherwise the list is drawn only while squad chat is visible,
	/// and squad scrolls are marked stale in every other case.
	/// </summary>
	void RefreshSquadChatMessages()
	{
		if(!GetSquadChatHistory()) {
			MarkAllScrollsNeedToRefresh();
			ShowLoadingChatMessagesAndHideContent();
			CheckAfterScrollPopulatedAnimationAction();
			return;
		}
		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				if(ChatFormIsHidden() || _chatMode != UIFormChat.ChatScrollMode.SquadChat) {
					form.MarkSquadChatScrollsNeedToRefresh();
				} else {
					form.UpdateActiveChatScrollList(_squadMessagesQueue);
				}
			}
		}, null, false);
	}

	void CheckAfterScrollPopulatedAnimationAction()
	{
		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.CheckAfterScrollPopulatedAnimationAction();
			}
		}, null, false);
	}
	
	/// <summary>
	/// With no squad info the role defaults to joiner, which hides YesNo messages.
	/// </summary>
	static SquadMemberRole GetOurSquadRole()
	{
		return LibModel.get.OurSquadBasicInfo != null ? (SquadMemberRole)LibModel.get.OurSquadBasicInfo.role : SquadMemberRole.joiner;
	}

	/// <summary>
	/// Records the message as seen only while the user is actually viewing squad chat. It then
	/// resets the MainBuilderTool new-message counter and stores the timestamp.
	/// </summary>
	void SaveLastSquadChatMessage(SyncData.ChatMessage msg)
	{
		if(ChatFormIsHidden() || _chatMode != UIFormChat.ChatScrollMode.SquadChat) {
			return;
		}
		var mbt = View.ActiveTool as MainBuilderTool;
		if(mbt != null) {
			mbt.ResetNewSquadMessages();
		}
		msg.SaveLastSquadChatMessageTimestamp();
	}
	
	/// <summary>
	/// Walks the server list from its last element, so the newest comes first. Messages flagged
	/// ignore, YesNo messages the role may not see, and war or non-squad donate requests are
	/// skipped. Returns false without touching the queue when SmartFox or squad chat is
	/// unavailable.
	/// </summary>
	bool GetSquadChatHistory()
	{
		if(!SmartFoxManager.isInstantinated || !SmartFoxManager.get.isSquadChatAvailable()) {
			return false;
		}
		_squadMessagesQueue.Clear();
		var messages = SmartFoxManager.get.SquadMessages();
		SquadMemberRole role = GetOurSquadRole();
		List<SyncData.ChatMessage> processedRequests = new List<SyncData.ChatMessage>();
		for(int i = messages.Count -1; i >= 0; i--) {
			if(i == messages.Count -1) {
				SaveLastSquadChatMessage(messages[i]);
			}
			if(messages[i].ignore) {
				// skipping our self removed messages;
				continue;
			}
			if(!FilterAcceptToSquadChatMessageBySquadRole(messages[i], role)) {
				continue;
			}
			if(messages[i].type == ChatMessageMode.DonateMessage) { 
				// looking for donate requests only
				if(messages[i].is_squad_war || !messages[i].in_squad) {
					continue;
				}
				
				// Keeps only the newest request per sender. Example: [req X (old), text, req X
				// (new)] — the new one is kept and recorded, and the old one is flagged ignore
				// because sender X was already processed. Fully donated requests with loaded
				// online data are flagged too. The flag stays on the message, so later rebuilds
				// drop it at the ignore check.
				if((messages[i].RequestFullyDonated() && messages[i].OnlineLoaded()) || 
					processedRequests.Find(m=>m.sender_uid == messages[i].sender_uid) != null) {
					messages[i].ignore = true;
					continue;
				} else {
					messages[i].ignore = false;
					processedRequests.Add(messages[i]);
				}
			}
			_squadMessagesQueue.Add(messages[i]);
			if(_squadMessagesQueue.Count >= ConfigConstants.chat_max_messages) {
				break;
			}
		}
		return true;
	}

	void SquadInfoLoaded()
	{
	}
	
	/// <summary>
	/// The refresh runs only if a form instance exists, but the paging check always runs.
	/// </summary>
	void SquadChatHistoryLoadedHandler()
	{
		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				RefreshSquadChatMessages();
			}
		}, null, false);
		DownloadSquadMessagesIfNeeded();
	}

	void NewSquadChatMessageHandler(SyncData.ChatMessage msg)
	{
		// setting yourself as Recruit or Veteran sending event and removing message from list
		// hence need to be updated
		var role = GetOurSquadRole();
		if(!FilterAcceptToSquadChatMessageBySquadRole(msg, role)) {
			return;
		}
		// insert is true because this is a new message rather than an update to a queued one.
		RefreshOneSquadChatMessage(msg, true);
	}

	/// <summary>
	/// Takes a message either to insert (new) or to redraw in place (insert false, already queued).
	/// The last-seen timestamp is saved before the war-request check, so even skipped war requests
	/// count as seen.
	/// </summary>
	void RefreshOneSquadChatMessage(SyncData.ChatMessage msg, bool insert)
	{
		SaveLastSquadChatMessage(msg);
		
		if(msg.type == ChatMessageMode.DonateMessage && msg.is_squad_war) {
			// skip - is war chat message
			return;
		}

		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				if(insert) {
					// A newer request from the same sender replaces the older one, so each sender
					// has at most one request in the queue.
					if(msg.type == ChatMessageMode.DonateMessage) {
						// gonna update request need to remove it first
						SyncData.ChatMessage oldMessage = _squadMessagesQueue.Find(m=>m.IsItSameRequest(msg.sender_uid, false));
						if(oldMessage != null) {
							_squadMessagesQueue.Remove(oldMessage);
						}
					}
					_squadMessagesQueue.Insert(0, msg);
				}
				// The fade flag is keyed by this tool's hash code; when set, the form animates the
				// message out and FadeoutCompletedEvent later removes it.
				if(msg.Fadeout(GetHashCode())) {
					SquadChatMessageFadeout(msg);
				}
				if(ChatFormIsHidden() || _chatMode != UIFormChat.ChatScrollMode.SquadChat) {
					form.MarkSquadChatScrollsNeedToRefresh();
				} else {
					form.UpdateActiveChatScrollList(_squadMessagesQueue);
					if(insert) {
						// Own messages, room messages and donate requests jump to 1 and then
						// scroll to 0, which animates to the newest entry; other messages only
						// step up.
						if(msg.IsItOurs() || msg.type == ChatMessageMode.MessageToRoom || 
						   msg.type == ChatMessageMode.DonateMessage) {
							form.ActiveChatScroll.JumpTo(1);
							form.ActiveChatScroll.ScrollTo(0);
						} else {
							form.ActiveChatScroll.StepUp(); // just to show message is coming				
						}
					}
				}
			}
		}, null, false);
	}

	/// <summary>
	/// Returns only when the form is hidden and squad chat is not the active mode; otherwise the
	/// form fades the message.
	/// </summary>
	void SquadChatMessageFadeout(SyncData.ChatMessage msg)
	{
		if(ChatFormIsHidden() && _chatMode != UIFormChat.ChatScrollMode.SquadChat) {
			return;
		}
		
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.FadeoutChatMessage(msg);
			}
		}, null, false);
	}

	/// <summary>
	/// Runs when the form finishes a fade. It clears the message's fade flag for this tool, drops
	/// it from the queue, and redraws if squad chat is visible, otherwise marking squad scrolls
	/// stale.
	/// </summary>
	void RemoveSquadChatMessageAfterFadeout(UIEventArgs args)
	{
		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				SyncData.ChatMessage msg;
				// No message in the args means the form asked for a plain redraw. The redraw is
				// done only while in squad chat; in any other mode nothing else happens.
				if(!args.GetParamT(out msg)) {
					if(_chatMode == UIFormChat.ChatScrollMode.SquadChat) {
						// call from UpdateActiveChatScrollList, 
						// it's forcing to update list with existing messages
						form.UpdateActiveChatScrollList(_squadMessagesQueue);
					}
					return;
				}
		
				msg.SetFadeout(GetHashCode(), false);
				_squadMessagesQueue.Remove(msg);
				if(!ChatFormIsHidden() && _chatMode == UIFormChat.ChatScrollMode.SquadChat) {
					form.UpdateActiveChatScrollList(_squadMessagesQueue);
				} else {
					form.MarkSquadChatScrollsNeedToRefresh();
				}
			}
		}, null, false);
	}

	/// <summary>
	/// Only YesNo messages are filtered, and only leaders and sergeants see them.
	/// </summary>
	bool FilterAcceptToSquadChatMessageBySquadRole(SyncData.ChatMessage m, SquadMemberRole role)
	{
		if(m.type != ChatMessageMode.YesNoMessage) {
			return true;
		} 
		return role == SquadMemberRole.leader || role == SquadMemberRole.sergeant;
	}

	void InfoUnitDonatedHandler(string recipientUid, string donorUid)
	{
	}

	/// <summary>
	/// Looks for the first queued, non-ignored request from uid. A fully donated request that is
	/// already fading is left alone. Otherwise its fade flag is set to whether anyone donated: with
	/// at least one donation it fades out, with none it is removed at once. Either way the request
	/// is redrawn in place.
	/// </summary>
	void OnlineUpdatedHandler(string uid)
	{
		if(ChatFormIsHidden() && _chatMode != UIFormChat.ChatScrollMode.SquadChat) {
			return;
		}
		SyncData.ChatMessage found = _squadMessagesQueue.Find(m=>!m.ignore && m.IsItSameRequest(uid, false));
		if(found != null) {
			bool fullyDonated = found.RequestFullyDonated();
			bool donatedAtLeastOne = found.DonatedAtLeastOne();
			if(fullyDonated) {
				int hash = GetHashCode();
				if(found.Fadeout(hash)) {
					return;
				}
				found.SetFadeout(hash, donatedAtLeastOne);
				if(!donatedAtLeastOne) {
					_squadMessagesQueue.Remove(found);
				}
			}
			RefreshOneSquadChatMessage(found, false);
		}
	}
	#endregion

	void SendSquadChatMessageHanlder(UIEventArgs args)
	{
		if(_chatMode != UIFormChat.ChatScrollMode.SquadChat) {
			return;
		}
		string msg;
		
		// The message text comes from the event arguments; without it nothing is sent.
		if(!args.GetParamString(out msg)) {
			return;
		}

		// When squad chat is down, the typed text is put back into the input so it is not lost,
		// and a reconnect box is shown.
		if(!SmartFoxManager.get.isSquadChatAvailable()) {
			UIFormChat form = GetForm<UIFormChat>();
			if(form != null) {
				form.RestoreMessage(msg);
			}
			ReconnectSquadChatMessage();
		} else {
			SmartFoxManager.get.SendChatMessageToSquad(msg);
		}
	}

	/// <summary>
	/// The reload happens only when the form has a mode other than None and its active scroll is
	/// marked stale.
	/// </summary>
	void FullScreenButtonClickedEventHandler(UIEventArgs obj)
	{
		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null && form.Mode != UIFormChat.FormMode.None && form.NeedToRefreshScroll(form.ActiveChatScroll)) {
				ShowLoadingChatMessagesAndHideContent();
				HistoryLoadedHandler();
			}
		}, null, false);
	}

	void ShowLoadingChatMessagesAndHideContent()
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.ShowRefreshMessagesChatScroll();
			}
		}, null, false);
	}

	void ReconnectSquadChatMessage()
	{
		// Arguments in order: title, text, yes-button text, whole-screen flag and yes detail;
		// MessageBoxNoHandler receives the Reconnect detail.
		AddMessageBoxTool(true, SetupFormMessageBoxWithParamsReconnect, new UIEventArgsWithObjects(null, new object[]{
			GlobalConstants.DialogStrings.Error,
			GlobalConstants.FormSquadControlConstants.ChatConnectionError,
			GlobalConstants.DialogStrings.Reconnect,
			false,
			YesParam.Reconnect}), null, MessageBoxNoHandler);
	}

	/// <summary>
	/// Unpacks the five box arguments; when the whole flag is true the window is shown without
	/// blur.
	/// </summary>
	void SetupFormMessageBoxWithParamsReconnect(UIFormProxy proxy, UIEventArgs args)
	{
		string title, text, yesText, yesDetails;
		bool whole;
		if(!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out text, out yesText, out whole, out yesDetails)) {
			return;
		}					
		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form != null) {
			form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose, title, text, null, yesDetails, whole ? UIFormMessageBox.WindowMode.NormalWithoutBlur : UIFormMessageBox.WindowMode.Normal);
			form.SetupYesButtonText(yesText);
		}
	}
	
	void MessageBoxNoHandler(UIEventArgs args)
	{
		string detail;
		if(!args.GetParamString(out detail)) {
			return;
		}
		// Reconnects only if squad chat is still down and the player is in a squad when the box
		// returns.
		if(detail == YesParam.Reconnect.ToString()) {
			if(!SmartFoxManager.get.isSquadChatAvailable() && LibModel.get.IsInSquad) {
				SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(LibModel.get.squadId);
			}
		}
	}
	
	void DonateHandler(UIEventArgs args)
	{
		SyncData.ChatMessage msg;
		if(!args.GetParamT(out msg)) {
			return;
		}

		// Opens a DonateUnitsTool for the request message as a child of this tool.
		DonateUnitsTool tool = new DonateUnitsTool(View, msg);
		tool.SetupTool();
		AddChildTool(tool);
	}

	void SharedReplayHandler(UIEventArgs args)
	{
		SyncData.ChatMessage param;
		if(!args.GetParamT(out param)) {
			return;
		}
		if(param == null) {
			return;
		}
		
		// Replays whose ai_version is below 17 show ReplayIsNotAvailable instead of playing.
		if(param.ai_version < 17) {
			ShowMessage(GlobalConstants.SquadErrorCodes.ReplayIsNotAvailable, MessageDetailsType.Critical);
		} else {
			string replayKey = param.replay_ident;
			PlayReplay(replayKey);
		}
	}

	#region global chat

	void UpdateGlobalChatScroll()
	{
		// The previous job is killed first so that only one redraw coroutine runs.
		KillUpdateScrollJobJob();
		_updateScrollJob = new Job(UpdateChatScrollRoutine());
	}
	
	/// <summary>
	/// The form is captured before the first wait. After one frame, missing global history triggers
	/// a connect or join and the routine ends. Otherwise it waits one more frame and then draws the
	/// queue.
	/// </summary>
	IEnumerator UpdateChatScrollRoutine()
	{
		UIFormChat form = GetForm<UIFormChat>();
		if(form != null) {
			yield return null;
			if(!GetGlobalChatHistory()) {
				SmartFoxManager.get.ConnectToSFOrJoinGlobalChat();
				CheckAfterScrollPopulatedAnimationAction();
				yield break;
			}
			yield return null;
			form.UpdateActiveChatScrollList(_globalChatMessagesQueue);
		}
	}
	
	void KillUpdateScrollJobJob()
	{
		if(_updateScrollJob != null) {
			_updateScrollJob.kill();
		}
	}
	
	/// <summary>
	/// Builds the global queue newest-first from the end of the server list, skipping muted senders
	/// and stopping at the cap. Returns false when global chat is unavailable.
	/// </summary>
	bool GetGlobalChatHistory()
	{
		if(!SmartFoxManager.isInstantinated || !SmartFoxManager.get.isGlobalChatAvailable()) {
			return false;
		}
		_globalChatMessagesQueue.Clear();
		var messages = SmartFoxManager.get.GlobalChatMessages();
		for(int i = messages.Count -1; i >= 0 ; i--) {
			if(ChatMuteHelper.IsMuted(messages[i].sender_uid)) {
				continue;
			}
			_globalChatMessagesQueue.Add(messages[i]);
			if(_globalChatMessagesQueue.Count >= ConfigConstants.global_chat_max_messages) {
				break;
			}
		}
		return true;
	}

	void NewGlobalChatMessageHandler(SyncData.ChatMessage msg)
	{
		if(ChatMuteHelper.IsMuted(msg.sender_uid)) {
			return;
		}
		// The message is queued only inside the form callback, so with no form instance it is not
		// added to the queue.
		SetupUIForm<UIFormChat>(delegate(UIFormProxy p, UIEventArgs a) {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				_globalChatMessagesQueue.Insert(0, msg);
				if(ChatFormIsHidden() || _chatMode != UIFormChat.ChatScrollMode.GlobalChat) {
					form.MarkGlobalChatScrollsNeedToRefresh();
				} else {
					form.UpdateActiveChatScrollList(_globalChatMessagesQueue);
					// The user's own messages scroll to the top; messages from others only step
					// the scroll up.
					if(msg.sender_uid == UserInfo.get.uniqueIdentifier) {
						form.ActiveChatScroll.JumpTo(1);
						form.ActiveChatScroll.ScrollTo(0);
					} else {
						form.ActiveChatScroll.StepUp(); // just to show message is coming				
					}
				}
			}
		}, null, false);
	}

	void OnSFLoginHandler()
	{
		// Joins global chat after a SmartFox login only when the form is visible in global mode.
		if(ChatFormIsHidden() || _chatMode != UIFormChat.ChatScrollMode.GlobalChat) {
			return;
		}
		SmartFoxManager.get.ConnectToGlobalChat();
	}

	void CheckGlobalChatConnection()
	{
		if(!SmartFoxManager.get.isGlobalChatAvailable()) {
			SmartFoxManager.get.ConnectToSFOrJoinGlobalChat();
		}
	}

	void SendGlobalChatMessageHanlder(UIEventArgs args)
	{
		if(_chatMode != UIFormChat.ChatScrollMode.GlobalChat) {
			return;
		}
		string msg;
		
		if(!args.GetParamString(out msg)) {
			return;
		}

		if(!SmartFoxManager.get.isGlobalChatAvailable()) {
			UIFormChat form = GetForm<UIFormChat>();
			if(form != null) {
				form.RestoreMessage(msg);
			}
			AddMessageBoxTool(true, SetupReconnectMessage, null, MessageBoxYesNoHandlerYes, MessageBoxYesNoHandlerNo);
		} else {
			SmartFoxManager.get.SendChatMessageToGlobalChat(msg);
		}
	}

	/// <summary>
	/// Set when the reconnect box is built; RecconnectToGlobalChat acts only while it is set and
	/// always clears it, so each box triggers at most one reconnect.
	/// </summary>
	bool _reconnect;
	void SetupReconnectMessage(UIFormProxy proxy, UIEventArgs args)
	{
		_reconnect = true;
		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form != null) {
			form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose, GlobalConstants.DialogStrings.Error, GlobalConstants.FormSquadControlConstants.ChatConnectionError, GlobalConstants.FormInboxConstants.RecconnectAction, GlobalConstants.FormInboxConstants.RecconnectAction);
			form.SetupYesButtonText(GlobalConstants.DialogStrings.Reconnect);
		}
	}

	/// <summary>
	/// Shared by the mute, report and reconnect boxes, which are told apart by the detail string.
	/// Muting rebuilds the global scroll, whose history filter then drops the muted sender.
	/// </summary>
	void MessageBoxYesNoHandlerYes(UIEventArgs args)
	{
		string detail;
		if(!args.GetParamString(out detail)) {
			return;
		}
		
		if(detail == GlobalConstants.FormInboxConstants.MuteAction) {
			ChatMuteHelper.Mute(_uidToMuteOrReport);
			ShowLoadingChatMessagesAndHideContent();
			UpdateGlobalChatScroll();
		} else if(detail == GlobalConstants.FormInboxConstants.ReportAction) {
			ChatMuteHelper.Report(_uidToMuteOrReport, _muteOrReportMessage);
		} else if(detail == GlobalConstants.FormInboxConstants.RecconnectAction) {
			RecconnectToGlobalChat();
		}
	}
	
	/// <summary>
	/// The reconnect box reconnects on this path as well as on the yes path.
	/// </summary>
	void MessageBoxYesNoHandlerNo(UIEventArgs args)
	{
		string detail;
		if(!args.GetParamString(out detail)) {
			return;
		}
		if(detail == GlobalConstants.FormInboxConstants.RecconnectAction) {
			RecconnectToGlobalChat();
		}
	}

	void RecconnectToGlobalChat()
	{
		if(_reconnect && !SmartFoxManager.get.isGlobalChatAvailable()) {
			ShowLoadingChatMessagesAndHideContent();
			SmartFoxManager.get.ConnectToSFOrJoinGlobalChat();
		}
		_reconnect = false;
	}
	#endregion
	
	void VisitHandler(UIEventArgs args)
	{
		string uid;
		if(!args.GetParamString(out uid)) {
			return;
		}
		Visit(uid);
	}
	
	void MuteHandler(UIEventArgs args)
	{
		// The form's event args, carrying uid, name and text, are forwarded to the setup callback.
		AddMessageBoxTool(true, SetupMuteMessage, args, MessageBoxYesNoHandlerYes, MessageBoxYesNoHandlerNo);
	}
	
	/// <summary>
	/// Stores the target and message for the yes handler. The dialog wording depends on
	/// Feature.SaveToPrefMutedPlayersInChat, which selects the persistent or this-session text,
	/// formatted with the player's name.
	/// </summary>
	void SetupMuteMessage(UIFormProxy proxy, UIEventArgs args)
	{
		string uid, name, text;
		if(!GetStringArguments(args, out uid, out name, out text)) {
			return;
		}
		
		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form != null) {
			_uidToMuteOrReport = uid;
			_muteOrReportMessage = text;
			form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, GlobalConstants.DialogStrings.MutePlayerDialogTitle, string.Format(Feature.SaveToPrefMutedPlayersInChat() ? GlobalConstants.DialogStrings.MutePlayerDialogMessage : GlobalConstants.DialogStrings.MutePlayerThisSessionDialogMessage, name), GlobalConstants.FormInboxConstants.MuteAction);
		}
	}
	
	/// <summary>
	/// Requires exactly three parameters, each non-null because ToString is called on it. Any other
	/// shape returns false and leaves all three outputs empty.
	/// </summary>
	bool GetStringArguments(UIEventArgs args, out string p1, out string p2, out string p3)
	{
		p1 = string.Empty;
		p2 = string.Empty;
		p3 = string.Empty;
		UIEventArgsWithObjects argsWithObjs = args as UIEventArgsWithObjects;
		if(argsWithObjs == null || argsWithObjs.parameters == null || argsWithObjs.parameters.Length != 3) {
			return false;
		}
		p1 = argsWithObjs.parameters[0].ToString();
		p2 = argsWithObjs.parameters[1].ToString();
		p3 = argsWithObjs.parameters[2].ToString();
		return true;
	}
	
	void ReportHandler(UIEventArgs args)
	{
		AddMessageBoxTool(true, SetupReportMessage, args, MessageBoxYesNoHandlerYes, MessageBoxYesNoHandlerNo);
	}

	void SetupReportMessage(UIFormProxy proxy, UIEventArgs args)
	{
		string uid, name, text;
		if(!GetStringArguments(args, out uid, out name, out text)) {
			return;
		}
		
		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if(form != null) {
			_uidToMuteOrReport = uid;
			_muteOrReportMessage = text;
			form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, GlobalConstants.DialogStrings.ReportPlayerDialogTitle, string.Format(GlobalConstants.DialogStrings.ReportPlayerDialogMessage, name), GlobalConstants.FormInboxConstants.ReportAction);
		}
	}
	
	/// <summary>
	/// A squad id of 0 is ignored. Otherwise, after the login check, it opens the squad's member
	/// list in view mode as a child tool.
	/// </summary>
	void ViewSquadHandler(UIEventArgs args)
	{
		int squadId;
		if(!args.GetParamInt(out squadId)) {
			return;
		}
		if(squadId == 0) {
			return;
		}
		if(OpenLoginCheck()) {
			SquadInfoTool tool = new SquadInfoTool(View, null, squadId, UIFormSquadInfo.Mode.View, UIFormSquadInfo.ContentType.Members);
			tool.SetupTool();
			AddChildTool(tool);
		}
	}
	
	/// <summary>
	/// The chat is shown only in the Builder app state with the Normal camera, and nothing happens
	/// when App is not instantiated.
	/// </summary>
	void CameraModeChangedHandler(GameCamera.CameraMode mode)
	{
		if(!App.isInstantinated) {
			return;
		}
		bool isBuilder = App.get.AppState == AppState.Builder;
		bool show = isBuilder && mode == GameCamera.CameraMode.Normal;
		SetChatFormActivity(show);
	}

	/// <summary>
	/// Scrolls are marked stale before the object is toggled, so a form that is shown again reloads
	/// its content.
	/// </summary>
	public void SetChatFormActivity(bool active)
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				form.MarkAllScrollsNeedToRefresh();
				form.gameObject.SetActive(active);
			}
		}, null, false);
	}

	public void UpdateJoinSquadButton()
	{
		SetupUIForm<UIFormChat>((p, a) => {
			UIFormChat form = p.GetFormInstance<UIFormChat>();
			if(form != null) {
				MainBuilderTool mbt = View.ActiveTool as MainBuilderTool;
				if(mbt != null) {
					// The join-squad button is greyed out whenever the MainBuilderTool reports the
					// squad is not available.
					form.SetJoinSquadButtonGrayscale(!mbt.SquadIsAvailable);
				}
			}
		}, null, false);
	}

	/// <summary>
	/// Re-entry is blocked by _isDestroying. The redraw job is killed, and global chat is left
	/// unless this tool was opened in GlobalChat mode.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if(_isDestroying) {
			return;
		}
		KillUpdateScrollJobJob();
		if(_startChatMode != UIFormChat.ChatScrollMode.GlobalChat) {
			LeaveGlobalChat();
		}
		base.Destroy(stopAllJobs);
	}

	static void LeaveGlobalChat()
	{
		if(SmartFoxManager.isInstantinated) {
			SmartFoxManager.get.LeaveGlobalChat();
		}
	}

	/// <summary>
	/// Returns null when no chat form exists; otherwise the current text of the input box.
	/// </summary>
	public string GetInputMessage ()
	{
		UIFormChat form = GetForm<UIFormChat>();
		if(form == null) {
			return null;
		}
		return form.MessageTextInput.Message;
	}
}
