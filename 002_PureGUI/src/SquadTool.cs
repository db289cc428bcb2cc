/*
 * Runs the squad screen shown from a squad map object. When LibModel has no basic info for our
 * squad, it shows the search, join and create form; otherwise it shows the control form, with
 * chat, members and a reinforcement-request button. SetupTool must run first, because
 * InitSquadData returns early until _initialized is set. Chat arrives from SmartFoxManager, is
 * filtered by our squad role and is kept newest-first in _messagesQueue, which feeds the form's
 * scroll list. Member actions first open a confirmation box, whose yes handler unpacks a string or
 * nested arguments and runs the matching server action. Coroutine jobs poll LibModel each frame
 * until a search, a listing or squad creation completes.
 */
using UnityEngine;
using static SyncData;
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities;

/// <summary>
/// Every server action this tool builds is addressed to the squad object with its Code, State and
/// ObjectId. Global subscriptions are made in Initialize and removed one for one in
/// UnsubscribeToEvents.
/// </summary>
public class SquadTool : ToolBase
{
    /// <summary>
    /// The squad building this tool works on. When it is null, InitSquadData does nothing. The
    /// request timer, the request button and the expiry callback only work when it is a
    /// SquadBuilderMapObject.
    /// </summary>
    private MapObject _squad;
    /// <summary>
    /// Chat messages currently displayed, newest at index 0. GetChatHistory fills it from the end
    /// of the history, and RefreshOneMessage inserts new entries at 0. Only a rebuild from history
    /// caps it at ConfigConstants.chat_max_messages.
    /// </summary>
    private List<SyncData.ChatMessage> _messagesQueue = new List<SyncData.ChatMessage>();
    private Dictionary<string, int> _fadeoutMessages = new Dictionary<string, int>();
    /// <summary>
    /// Raised by SetupTool. Until then InitSquadData returns at once, so a RefreshSquadData or a
    /// callback that arrives earlier cannot show any form.
    /// </summary>
    private bool _initialized = false;
    /// <summary>
    /// Target role kept between the promote click and the confirmed dialog, because the dialog
    /// carries only the Promote action name and the uid. ProcessPromote reads it to choose a
    /// commander or a sergeant action. Demote and kick leave it unchanged.
    /// </summary>
    private SquadMemberRole _changeRoleTo = SquadMemberRole.recruit;
    /// <summary>
    /// Once true, VisitHandler returns at its first test, so Visit is called at most once for this
    /// tool instance.
    /// </summary>
    private bool _visitClicked = false;

    /// <summary>
    /// Polling jobs. Each one is killed before it is replaced, and KillAllJobs stops all three
    /// together.
    /// </summary>
    private Job _squadFindToJoinJob;
    private Job _waitingForSquadCreationJob;
    private Job _squadSearchJob;
    
    /// <summary>
    /// Cached spice price of requesting reinforcements now. 0 means the price is not known yet, so
    /// UpdateRequestsButton asks RequestNowAction for it. ResetRequestCost sets it back to 0 to
    /// force that query again.
    /// </summary>
    private int _requestCost;
    /// <summary>
    /// The cached price as a spice CostValueType, passed to the form's request button.
    /// UpdateRequestReinforcementTime reuses whatever value UpdateRequestsButton built last.
    /// </summary>
    private CostValueType _requestCostValue;


    /// <summary>
    /// Only stores the squad object. Forms are shown later, when SetupTool calls InitSquadData.
    /// </summary>
    public SquadTool(MapView view, MapObject squad) : base(view)
    {
        _squad = squad;
    }
    
    public override void SetupTool ()
    {
        base.SetupTool();

        // The flag must be set before InitSquadData runs, because that method checks it and would
        // otherwise return without showing a form.
        _initialized = true;

        InitSquadData();
    }

    /// <summary>
    /// Public entry point that rebuilds the screen and forces a fresh squad-info request. It is
    /// skipped outside play mode, while this tool is being destroyed, when it has no parent, or
    /// while the BuilderMapView is being destroyed. View is cast straight to BuilderMapView, so the
    /// view must be of that type.
    /// </summary>
    public void RefreshSquadData()
    {
        if (Application.isPlaying && !_isDestroying && ParentTool != null &&
            !((BuilderMapView)View).Destroying)
        {
            InitSquadData(true);
        }
    }

    /// <summary>
    /// Matches the requested form by its type name. Each of the two known names gets its proxy from
    /// UIFormManager, registers it with this tool and sets it up; any other name adds nothing.
    /// </summary>
    public override void AddForm (string type)
    {
        if (type == typeof(UIFormSquadControl).Name)
        {
            UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadControl));
            AddFormProxy(proxy);
            proxy.SetupForm();
        }

        if (type == typeof(UIFormSearchJoinCreateSquad).Name)
        {
            UIFormProxy proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSearchJoinCreateSquad));
            AddFormProxy(proxy);
            proxy.SetupForm();
        }
    }

    /// <summary>
    /// Adds both forms. InitSquadData later shows the one that fits our squad state and destroys
    /// the tool if it cannot find it.
    /// </summary>
    public override void AddAllForms() 
    {
        AddForm( typeof(UIFormSquadControl).Name );
        AddForm( typeof(UIFormSearchJoinCreateSquad).Name );
    }

    public override void RemoveAllForms() 
    {
        CloseFormProxy<UIFormSquadControl>();
        CloseFormProxy<UIFormSearchJoinCreateSquad>();
    }

    /// <summary>
    /// When a full-screen chat child closes with unsent text, that draft is written back into the
    /// control form's input, so it is kept when the user returns. Other child tools, and an empty
    /// draft, leave the input as it was.
    /// </summary>
    protected override void OnBeforeChildRemoved (ToolBase childTool)
    {
        base.OnBeforeChildRemoved(childTool);

        FullScreenChatTool chatTool = childTool as FullScreenChatTool;
        if (chatTool == null)
        {
            return;
        }
        else
        {
            string message = chatTool.GetInputMessage();
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            else
            {
                SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
                {
                    UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
                    if (squadForm != null)
                    {
                        squadForm.MessageTextInput.Message = message;
                    }
                }, null, false);
            }
        }
    }

    /// <summary>
    /// Binds every control-form event to its handler. InitSquadData passes this to SetupUIForm each
    /// time it takes the in-squad branch.
    /// </summary>
    private void SetupFormSquadControl(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormSquadControl form = proxy.GetFormInstance<UIFormSquadControl>();
        if (form == null)
        {
            return;
        }

        Subscribe(form.OnCloseEvent, CloseSquadHandler);
        Subscribe(form.OnSendMessageEvent, SendMessageHanlder);
        Subscribe(form.OnLeaveSquadEvent, SquadLeaveHandler);
        Subscribe(form.OnSquadRequestEvent, SquadRequestHandler);
        Subscribe(form.OnSquadInfoEvent, OurSquadInfo);
        Subscribe(form.OnSquadLevelEvent, OnSquadLevelHandler);

        Subscribe(form.OnAcceptAllEvent, AcceptAllHandler);
        Subscribe(form.OnRejectAllEvent, RejectAllHandler);
        Subscribe(form.OnPromoteToSergeantEvent, PromoteToSergeantHandler);
        Subscribe(form.OnPromoteToCommanderEvent, PromoteToCommanderHandler);
        Subscribe(form.OnSquadWarSetup, SquadWarSetupHandler);

        Subscribe(form.OnAcceptMenuEvent, AcceptInviteHandler);
        Subscribe(form.OnRejectMenuEvent, RejectHandler);
        Subscribe(form.OnDemoteToRecruitEvent, DemoteToRecruitHandler);

        Subscribe(form.OnVisitEvent, VisitHandler);
        Subscribe(form.OnKickEvent, KickHandler);
        Subscribe(form.OnDonateChatMessageEvent, DonateHandler);
        Subscribe(form.ReplayClickedEvent, SharedReplayHandler);
        Subscribe(form.FadeoutCompletedEvent, RemoveMessageAfterFadeout);

        Subscribe(form.OnCommanderMessageEvent, CommanderMessageHandler);
        Subscribe(form.ChatFullScreenEvent, ChatFullScreenEventHandler);
        Subscribe(form.LoadNextMessagesEvent, LoadNextMessagesEventHandler);

        // Starts paging chat history as soon as the form is wired, so the chat can fill without a
        // scroll by the user.
        DownloadSquadMessagesIfNeeded();
    }

    /// <summary>
    /// Asks SmartFox for the next history page of the current squad room. The form's scroll event
    /// calls it, and so does DownloadSquadMessagesIfNeeded with null arguments, which the method
    /// never reads. It does nothing while the SmartFox manager does not exist.
    /// </summary>
    private void LoadNextMessagesEventHandler(UIEventArgs args)
    {
        if (!SmartFoxManager.isInstantinated)
        {
            return;
        }
        SmartFoxManager.get.LoadNextPos(SmartFoxManager.get.CurrentSquadRoomName);
    }

    /// <summary>
    /// Prepares the form shown to a player without a squad. It opens the JoinSquad sheet, resets
    /// the scrolls, checks whether squad creation is allowed and shows its cost, then starts the
    /// find-to-join listing.
    /// </summary>
    private void SetupFormSearchJoinCreateSquad(UIFormProxy proxy, UIEventArgs param)
    {
        UIFormSearchJoinCreateSquad form = proxy.GetFormInstance<UIFormSearchJoinCreateSquad>();
        if (form == null)
        {
            return;
        }

        Subscribe(form.OnCloseEvent, CloseSquadHandler);
        Subscribe(form.CreateSquadEvent, CreateSquadHandler);
        Subscribe(form.ViewSquadClickedEvent, SquadInfoHandler);
        Subscribe(form.SearchSheetSearchSquadButtonClickedEvent, SearchSquadsHandler);

        form.InitialSheetsSetup();
        form.CurrentSheet = UIFormSearchJoinCreateSquad.SheetType.JoinSquad;
        form.ResetScrollsPositions();

        // The hint is hidden first and is shown again below only for the two specific error codes.
        form.CreateSquadButtonHintText.gameObject.SetActive(false);

        // A create action with an empty name and description, a default badge and closed type. It
        // is executed here only so that its error and its CreateCost can drive the hint and the
        // button before the user types anything.
        SquadCreateAction action = new SquadCreateAction(_squad.Code, _squad.State, _squad.ObjectId, string.Empty, string.Empty, 
            0, new Badge(), SquadType.closed);
        string error = action.Execute(true, true, true, true);
        if (!string.IsNullOrEmpty(error))
        {
            string errorCode = action.ErrorCode(action.GetFirstError());
            // Only a wrong command-center upgrade level or a storage or collectors limit puts the
            // error text under the create button. Any other error leaves the hint hidden.
            if (errorCode == GlobalConstants.SquadErrorCodes.WrongCommandCenterUpgradeLevel)
            {
                form.CreateSquadButtonHintText.gameObject.SetActive(true);
                form.CreateSquadButtonHintText.text = error;
            }
            else if (errorCode == GlobalConstants.SquadErrorCodes.StorageOrCollectorsLimit)
            {
                form.CreateSquadButtonHintText.gameObject.SetActive(true);
                form.CreateSquadButtonHintText.text = error;
            }
        }

        // The cost is shown whether validation passed or not.
        form.UpdateCreateSquadButton(action.CreateCost);

        InitJoinSquadSearch(form);

        // The loading sprite stays on until the form replaces the join list.
        form.JoinSquadSheetLoadingSprite.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Opens a DonateUnitsTool for the chat message that holds the request. If the event carries no
    /// ChatMessage, nothing opens.
    /// </summary>
    private void DonateHandler(UIEventArgs args)
    {
        SyncData.ChatMessage msg;
        if (!UIEventArgsWithObj.GetParamT(args, out msg))
        {
            return;
        }
        DonateUnitsTool tool = new DonateUnitsTool(View, msg);
        tool.SetupTool();
        AddChildTool(tool);
    }

    /// <summary>
    /// Plays the replay linked from a chat message. A message whose ai_version is below 17 gets the
    /// critical ReplayIsNotAvailable message instead: ai_version 16 stops here, while 17 goes on to
    /// PlayReplay with replay_ident.
    /// </summary>
    private void SharedReplayHandler(UIEventArgs args)
    {
        SyncData.ChatMessage msg;
        if (!UIEventArgsWithObj.GetParamT(args, out msg))
        {
            return;
        }
        if (msg == null)
        {
            return;
        }
        if (msg.ai_version < 17)
        {
            ShowMessage(
                GlobalConstants.SquadErrorCodes.ReplayIsNotAvailable,
                MessageDetailsType.Critical);
            return;
        }
        string replayId = msg.replay_ident;
        PlayReplay(replayId);
    }

    /// <summary>
    /// Only asks for confirmation. The yes button sends the RejectAll string to
    /// MessageBoxYesNoHandlerYesStringYesParam, which calls ProcessRejectAll.
    /// </summary>
    private void RejectAllHandler(UIEventArgs args)
    {
        ShowFormMessageBoxStringYesParam(
            UIFormMessageBox.ButtonsSetup.YesNo,
            GlobalConstants.DialogStrings.AreYouSure,
            GlobalConstants.DialogStrings.RejectAllInvitees,
            GlobalConstants.DialogStrings.Yes,
            false,
            GlobalConstants.SquadUserActions.RejectAll);
    }

    /// <summary>
    /// Only asks for confirmation. The AcceptAll string comes back through the yes handler and runs
    /// ProcessAcceptAll for every invitee at once.
    /// </summary>
    private void AcceptAllHandler(UIEventArgs args)
    {
        ShowFormMessageBoxStringYesParam(
            UIFormMessageBox.ButtonsSetup.YesNo,
            GlobalConstants.DialogStrings.AreYouSure,
            GlobalConstants.DialogStrings.AcceptAllInvitees,
            GlobalConstants.DialogStrings.Yes,
            false,
            GlobalConstants.SquadUserActions.AcceptAll);
    }

    /// <summary>
    /// Expects two strings, the uid and then the display name. The name goes into the dialog text;
    /// the uid is packed with the AcceptInvite action into nested arguments, which
    /// MessageBoxYesNoHandlerYes unpacks in that order.
    /// </summary>
    private void AcceptInviteHandler(UIEventArgs args)
    {
        string uid, name;
        if (!UIEventArgsWithObjects.GetTwoStringArguments(args, out uid, out name)) {
            return;
        }
        ShowFormMessageBoxArgsYesParam(
            UIFormMessageBox.ButtonsSetup.YesNo,
            GlobalConstants.DialogStrings.AreYouSure,
            string.Format(GlobalConstants.DialogStrings.AcceptPlayerFormat, name),
            GlobalConstants.DialogStrings.Yes,
            false,
            new UIEventArgsWithObjects(null, GlobalConstants.SquadUserActions.AcceptInvite, uid));
    }

    /// <summary>
    /// Same shape as AcceptInviteHandler, but the RejectApplication action sends the uid to
    /// ProcessRejectApplication.
    /// </summary>
    private void RejectHandler(UIEventArgs args)
    {
        string uid, name;
        if (!UIEventArgsWithObjects.GetTwoStringArguments(args, out uid, out name))
        {
            return;
        }
        ShowFormMessageBoxArgsYesParam(
            UIFormMessageBox.ButtonsSetup.YesNo,
            GlobalConstants.DialogStrings.AreYouSure,
            string.Format(GlobalConstants.DialogStrings.RejectPlayerFormat, name),
            GlobalConstants.DialogStrings.Yes,
            false,
            new UIEventArgsWithObjects(null, GlobalConstants.SquadUserActions.RejectApplication, uid));
    }

    /// <summary>
    /// Guarded by _visitClicked, so a second click cannot start a second visit while the first is
    /// under way.
    /// </summary>
    private void VisitHandler(UIEventArgs args)
    {
        if (_visitClicked)
        {
            return;
        }
        _visitClicked = true;
        string uid;
        if (!UIEventArgsWithObj.GetParamString(args, out uid))
        {
            return;
        }
        Visit(uid);
    }

    /// <summary>
    /// Uses ProcessChangeRole only for its dialog. The Demote action leads to ProcessDemote, which
    /// always sends a recruit action, so _changeRoleTo is not touched here.
    /// </summary>
    private void DemoteToRecruitHandler(UIEventArgs args)
    {
        string uid, name;
        if (!UIEventArgsWithObjects.GetTwoStringArguments(args, out uid, out name))
        {
            return;
        }
        ProcessChangeRole(uid, 
            GlobalConstants.FormSquadControlConstants.DialogTitleDemote,
            string.Format(GlobalConstants.FormSquadControlConstants.DemoteToRecruitDialogText, name),
            GlobalConstants.SquadUserActions.Demote);
    }

    /// <summary>
    /// _changeRoleTo is set before the dialog opens, because ProcessPromote runs only after yes and
    /// reads it to choose the sergeant action.
    /// </summary>
    private void PromoteToSergeantHandler(UIEventArgs args)
    {
        string uid, name;
        if (!UIEventArgsWithObjects.GetTwoStringArguments(args, out uid, out name))
        {
            return;
        }
        _changeRoleTo = SquadMemberRole.sergeant;
        ProcessChangeRole(uid, 
            GlobalConstants.FormSquadControlConstants.DialogTitlePromote,
            string.Format(GlobalConstants.FormSquadControlConstants.PromoteToSergeantDialogText, name),
            GlobalConstants.SquadUserActions.Promote);
    }

    /// <summary>
    /// Same as the sergeant promotion, but it sets commander and uses the Attention title. Once
    /// confirmed, ProcessPromote also lowers our own stored role.
    /// </summary>
    private void PromoteToCommanderHandler(UIEventArgs args)
    {
        string uid, name;
        if (!UIEventArgsWithObjects.GetTwoStringArguments(args, out uid, out name))
        {
            return;
        }
        _changeRoleTo = SquadMemberRole.commander;
        ProcessChangeRole(uid,
            GlobalConstants.FormSquadControlConstants.DialogTitleAttention,
            string.Format(GlobalConstants.FormSquadControlConstants.PromoteToCommanderDialogText, name),
            GlobalConstants.SquadUserActions.Promote);
    }

    /// <summary>
    /// Shared confirmation for kick, promote and demote. The action name and the uid are packed in
    /// that order, and MessageBoxYesNoHandlerYes reads them back in the same order.
    /// </summary>
    private void ProcessChangeRole(string userUid, string title, string message, string action)
    {
        ShowFormMessageBoxArgsYesParam(
            UIFormMessageBox.ButtonsSetup.YesNo,
            title, 
            message,
            GlobalConstants.DialogStrings.Yes,
            false,
            new UIEventArgsWithObjects(null, action, userUid));
    }

    /// <summary>
    /// Only the local player may change their own war participation; events carrying any other uid
    /// are ignored. It also returns when we already have war member data and the war is active or
    /// preparing. Otherwise a yes/no box opens in which both buttons carry the SquadWarSetup
    /// string; MessageBoxYes and MessageBoxNo turn the chosen button into true or false.
    /// </summary>
    private void SquadWarSetupHandler(UIEventArgs args)
    {
        string uid;
        if (!UIEventArgsWithObj.GetParamString(args, out uid))
        {
            return;
        }
        if (uid != UserInfo.get.uniqueIdentifier)
        {
            return;
        }

        if (ClassSingleton<LibModel>.get.GetOurSquadWarMemberData() != null &&
            SyncData.WarStateIsActiveOrPreparing(LibModel.GetWarState())) 
        {
            return;
        }

        ShowFormMessageBoxArgsYesNoParam(
            UIFormMessageBox.ButtonsSetup.YesNo,
            GlobalConstants.FormSquadControlConstants.SquadWarParticipateTitle, 
            GlobalConstants.FormSquadControlConstants.SquadWarParticipateText,
            GlobalConstants.DialogStrings.Yes,
            GlobalConstants.DialogStrings.No,
            GlobalConstants.SquadUserActions.SquadWarSetup,
            true);
    }

    /// <summary>
    /// Asks to confirm removing the member; the Kick action then routes the uid to ProcessKick.
    /// </summary>
    private void KickHandler(UIEventArgs args)
    {
        string uid, name;
        if (!UIEventArgsWithObjects.GetTwoStringArguments(args, out uid, out name))
        {
            return;
        }
        ProcessChangeRole(uid, 
            GlobalConstants.FormSquadControlConstants.DialogTitleKickOut,
            string.Format(GlobalConstants.FormSquadControlConstants.KickOutDialogText, name),
            GlobalConstants.SquadUserActions.Kick);
    }

    /// <summary>
    /// Opens the info tool for our own squad. If LibModel is missing, has no basic info, or holds a
    /// different squad id than the event, the screen is rebuilt through InitSquadData instead,
    /// because the control form then shows a squad that is not ours.
    /// </summary>
    private void OurSquadInfo(UIEventArgs args)
    {
        SyncData.SquadInfo sqinfo;
        if (!UIEventArgsWithObj.GetParamT<SyncData.SquadInfo>(args, out sqinfo))
        {
            return;
        }
        
        if (!ClassSingleton<LibModel>.isInstantinated ||
            ClassSingleton<LibModel>.get.OurSquadBasicInfo == null ||
            ClassSingleton<LibModel>.get.OurSquadBasicInfo.id != sqinfo.id) 
        {
            InitSquadData();
            return;
        }

        // Any open child tool is closed first; OpenLoginCheck can still stop the info tool from
        // opening.
        RemoveChildTool(false);
        if (!OpenLoginCheck()) {
            return;
        }
        AddSquadInfoTool(sqinfo);
    }

    /// <summary>
    /// Opens a squad chosen on the search form. The SquadInfoTool is given only the squad id, in
    /// View mode on the Members content.
    /// </summary>
    private void SquadInfoHandler(UIEventArgs args)
    {
        SyncData.SquadInfo sqinfo;
        if (!UIEventArgsWithObj.GetParamT<SyncData.SquadInfo>(args, out sqinfo))
        {
            return;
        }
        RemoveChildTool(false);
        if (!OpenLoginCheck())
        {
            return;
        }
        var tool = new SquadInfoTool(View, null, sqinfo.id, UIFormSquadInfo.Mode.View, UIFormSquadInfo.ContentType.Members);
        tool.SetupTool();
        AddChildTool(tool);
    }

    /// <summary>
    /// Opens the levels tool for the squad passed by the form; a missing SquadInfo argument does
    /// nothing.
    /// </summary>
    private void OnSquadLevelHandler(UIEventArgs args)
    {
        SyncData.SquadInfo sqinfo;
        if (!UIEventArgsWithObj.GetParamT<SyncData.SquadInfo>(args, out sqinfo))
        {
            return;
        }
        AddSquadLevelsTool(sqinfo);
    }

    /// <summary>
    /// Subscribes to 11 event sources. Online updates and donations come from the BuilderMapView
    /// only when the view is of that type, and user enter and user leave both go to
    /// UpdateUserStatus. Each subscription has a matching removal in UnsubscribeToEvents, so any
    /// new one needs its counterpart there.
    /// </summary>
    protected override void Initialize ()
    {
        if (_squad is SquadBuilderMapObject)
        {
            ((_squad as SquadBuilderMapObject)).RequestExpiredCallback += RequestExpiredHandler;
        }
        BuilderMapView builderMapView = View as BuilderMapView;
        if (builderMapView != null)
        {
            builderMapView.OnlineUpdatedForUid += OnlineUpdatedHandler;
            builderMapView.InfoUnitDonated += InfoUnitDonatedHandler;
        }
        OnlineStateManager.Instance.NotifyOnlineChecked += NotifyOnlineCheckedHandler;
        SyncQueue.get.NotifyOnlyErrorsCallback += NotifyOnlyErrorsHandler;
        App.get.ScanOrSquadCreateFailureCallback += SquadCreateFailed;
        SmartFoxManager.onNewPublicMessage += NewMessageHandler;
        SmartFoxManager.onHistoryLoaded += HistoryloadedHandler;
        SmartFoxManager.onUserEnter += UpdateUserStatus;
        SmartFoxManager.onUserLeave += UpdateUserStatus;
        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete += SquadInfoLoaded;
    }

    /// <summary>
    /// SyncQueue, SmartFoxManager and App are checked with isInstantinated before handlers are
    /// removed; OnlineStateManager and SquadDataLoaderHelper are used directly.
    /// </summary>
    protected override void UnsubscribeToEvents ()
    {
        BuilderMapView builderMapView = View as BuilderMapView;
        if (builderMapView != null)
        {
            builderMapView.OnlineUpdatedForUid -= OnlineUpdatedHandler;
            builderMapView.InfoUnitDonated -= InfoUnitDonatedHandler;
        }
        OnlineStateManager.Instance.NotifyOnlineChecked -= NotifyOnlineCheckedHandler;
        if (SyncQueue.isInstantinated)
        {
            SyncQueue.get.NotifyOnlyErrorsCallback -= NotifyOnlyErrorsHandler;
        }

        if (SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.onNewPublicMessage -= NewMessageHandler;
            SmartFoxManager.onHistoryLoaded -= HistoryloadedHandler;
            SmartFoxManager.onUserEnter -= UpdateUserStatus;
            SmartFoxManager.onUserLeave -= UpdateUserStatus;
        }

        if (App.isInstantinated)
        {
            App.get.ScanOrSquadCreateFailureCallback -= SquadCreateFailed;
        }

        if (_squad is SquadBuilderMapObject)
        {
            ((_squad as SquadBuilderMapObject)).RequestExpiredCallback -= RequestExpiredHandler;
        }

        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete -= SquadInfoLoaded;
    }

    /// <summary>
    /// When the online check finishes, the control form's lost-request pointer is unlocked and
    /// restarted.
    /// </summary>
    private void NotifyOnlineCheckedHandler()
    {
        UnlockLostRequestPointerAndStart();
    }

    /// <summary>
    /// Switches the request area between a countdown and a button. The countdown shows only while
    /// there is an active request in normal state and the building is not full. Otherwise the label
    /// is Full when full, RequestNow when a previous request time exists (lastRequest &gt; 0), and
    /// Request otherwise. The second flag is true only with a previous request and free space: for
    /// example full=false and lastRequest=0 gives Request with that flag false.
    /// </summary>
    public void UpdateRequestReinforcementTime()
    {
        SquadBuilderMapObject squadMap = _squad as SquadBuilderMapObject;
        if (squadMap == null)
        {
            return;
        }

        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                bool full = squadMap.Full();
                int lastRequest = squadMap.GetLastRequestTime();
                bool hasLastRequestTime = lastRequest > 0;
                if (squadMap.HasActiveRequestAndNormalState() && !full)
                {    
                    squadForm.ShowRequestReinforcementTimer(lastRequest);
                }
                else
                {
                    string buttonText = full ? GlobalConstants.FormSelectedObjectConstants.ButtonFull : 
                        (hasLastRequestTime ? GlobalConstants.FormSelectedObjectConstants.ButtonRequestNow : 
                            GlobalConstants.FormSelectedObjectConstants.ButtonRequest);
                    squadForm.SetupRequestCostValue(_requestCostValue, hasLastRequestTime && !full, buttonText, !full);
                    squadForm.HideRequestReinforcementTimer();
                }
            }
        });
    }

    /// <summary>
    /// When a request expires, an open BuyForSpiceTool child is closed (other child tools stay
    /// open) and the request button is rebuilt.
    /// </summary>
    private void RequestExpiredHandler()
    {
        if (ChildTool is BuyForSpiceTool)
        {
            RemoveChildTool(false);
        }
        UpdateRequestsButton();
    }

    /// <summary>
    /// Asks the control form to animate this message away; RemoveMessageAfterFadeout handles the
    /// end of the animation.
    /// </summary>
    private void MessageFadeout(SyncData.ChatMessage msg)
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            var form = p.GetFormInstance<UIFormSquadControl>();
            if (form != null)
            {
                form.FadeoutChatMessage(msg);
            }
        });
    }

    /// <summary>
    /// Called when the form finishes a fadeout. It clears this tool's fadeout mark on the message
    /// (keyed by this tool's hash code), drops the message from the queue and redraws. Without a
    /// message argument it only redraws.
    /// </summary>
    private void RemoveMessageAfterFadeout(UIEventArgs args)
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            var form = p.GetFormInstance<UIFormSquadControl>();
            if (form != null)
            {
                SyncData.ChatMessage msg;
                if (!UIEventArgsWithObj.GetParamT(args, out msg))
                {
                    form.UpdateChatScrollList(_messagesQueue);
                    return;
                }
                msg.SetFadeout(this.GetHashCode(), false);
                _messagesQueue.Remove(msg);
                form.UpdateChatScrollList(_messagesQueue);
            }
        });
    }

    /// <summary>
    /// The history rebuild runs whether or not the control form instance exists; only the redraw
    /// depends on the form.
    /// </summary>
    private void RefreshChatMessages()
    {
        GetChatHistory();

        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            var form = p.GetFormInstance<UIFormSquadControl>();
            if (form != null)
            {
                form.UpdateChatScrollList(_messagesQueue);
            }
        });
    }

    /// <summary>
    /// The user argument is never read. Any enter, leave or null call recomputes every member's
    /// online flag from the squad room and refreshes the member scroll. Nothing happens while
    /// OurSquadInfo is null.
    /// </summary>
    private void UpdateUserStatus(Sfs2X.Entities.User user)
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a)  => {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null &&
                ClassSingleton<LibModel>.@get.OurSquadInfo != null)
            {
                UpdateSquadMembersStatus(ClassSingleton<LibModel>.get.OurSquadInfo.members);
                squadForm.UpdateScrollMembersData(ClassSingleton<LibModel>.get.OurSquadInfo.members);
                squadForm.UpdateScrollSquadMembers();
            }
        });
    }

    /// <summary>
    /// A member is online only when a user in the squad room has a Name equal to the member's uid;
    /// when the room list is null, every member is marked offline. With no members, or no squad
    /// chat, it returns before touching anything, so the existing flags stay as they are.
    /// </summary>
    private void UpdateSquadMembersStatus(SquadMember[] squadMembers)
    {
        if (squadMembers == null ||
            squadMembers.Length == 0 ||
            !SmartFoxManager.isInstantinated ||
            !SmartFoxManager.get.isSquadChatAvailable())
        {
            return;
        }        
        var squadRoom = SmartFoxManager.get.SquadRoomUsers();
        bool squadRoomIsNull = squadRoom == null;

        for (int i = 0; i < squadMembers.Length; i++)
        {
            var sm = squadMembers[i];
            if (sm == null)
            {
                continue;
            }
            var user = squadRoomIsNull ? null : squadRoom.Find(u => u != null && sm.uid == u.Name);
            sm.online_status = user != null;
        }
    }

    /// <summary>
    /// Each loaded page shows the chat scroll and rebuilds the list. DownloadSquadMessagesIfNeeded
    /// then decides whether to request another page, so paging continues while fewer than 10 pages
    /// are loaded and more remain.
    /// </summary>
    private void HistoryloadedHandler()
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) => {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                squadForm.ShowChatScroll();
                RefreshChatMessages();
            }
        });
        DownloadSquadMessagesIfNeeded();
    }

    /// <summary>
    /// With fewer than 10 downloaded pages and more available, it requests the next one; for
    /// example, 3 pages with more left asks for a fourth. Once paging stops, because 10 pages are
    /// loaded or nothing is left, the lost-request pointer is restarted, but only if
    /// OnlineStateManager is not dirty.
    /// </summary>
    private void DownloadSquadMessagesIfNeeded()
    {
        string messagesRoom = SmartFoxManager.get.CurrentSquadRoomName;
        if (SmartFoxManager.GetDownloadedHistoryPagesCount(messagesRoom) < 10 &&
            SmartFoxManager.AreThereMessagesToDownload(messagesRoom))
        {
            LoadNextMessagesEventHandler(null);
        }
        else if (!OnlineStateManager.Instance.Dirty)
        {
            UnlockLostRequestPointerAndStart();
        }
    }

    /// <summary>
    /// Messages of type YesNoMessage are shown only to commanders and sergeants; every other type
    /// passes for any role.
    /// </summary>
    private bool FilterAcceptToSquadChatMessageBySquadRole(SyncData.ChatMessage m, SquadMemberRole role)
    {
        if (m.type != ChatMessageMode.YesNoMessage)
        {
            return true;
        }
        return (role == SquadMemberRole.commander || role == SquadMemberRole.sergeant);
    }

    /// <summary>
    /// Casts the stored int role. Without basic info the role is unknown, which the chat filter
    /// treats as neither commander nor sergeant.
    /// </summary>
    private static SquadMemberRole GetOurSquadRole()
    {
        SquadMemberRole role = ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ?
            (SquadMemberRole)ClassSingleton<LibModel>.get.OurSquadBasicInfo.role : SquadMemberRole.unknown;
        return role;
    }

    /// <summary>
    /// Rebuilds _messagesQueue from SmartFox history, newest first. It drops ignored messages and
    /// ones filtered out by our role. For donation requests it keeps only the newest open request
    /// of each sender.
    /// </summary>
    private void GetChatHistory()
    {
        if (!SmartFoxManager.isInstantinated || !SmartFoxManager.get.isSquadChatAvailable())
        {
            return;
        }
        // Member online flags are refreshed on every rebuild, before the history is read.
        UpdateUserStatus(null);
        _messagesQueue.Clear();
        List<SyncData.ChatMessage> messages = SmartFoxManager.get.SquadMessages();
        SquadMemberRole role = GetOurSquadRole();

        var list = new List<SyncData.ChatMessage>();

        // Walks from the last index down. With history [a, b, c], where c is newest, it visits c,
        // b, a, so the queue ends up in the order c, b, a.
        for (int i = messages.Count - 1; i >= 0; i--)
        {
            // The newest entry counts as read even if the checks below skip it.
            if (i == messages.Count - 1)
            {
                SaveLastMessage(messages [i]);
            }
            if (messages [i].ignore)
            {
                continue;
            }
            if (!FilterAcceptToSquadChatMessageBySquadRole(messages [i], role))
            {
                continue;
            }
            // Donation requests from squad wars, or from senders no longer in the squad, are
            // skipped without being marked ignored.
            if (messages[i].type == ChatMessageMode.DonateMessage)
            {
                if (messages [i].is_squad_war || !messages [i].in_squad)
                {
                    continue;
                }
                // A request that is both fully donated and loaded online, or an older request from
                // a sender already kept, gets ignore=true. That makes the ignore check skip it on
                // later rebuilds.
                bool chekedOrReqDonated = messages[i].RequestFullyDonated() && messages[i].OnlineLoaded();
                if ((chekedOrReqDonated || list.Find(m => m.sender_uid == messages [i].sender_uid) != null)
                    )
                {
                    messages [i].ignore = true;
                    continue;
                }
                else
                {
                    messages [i].ignore = false;
                    list.Add(messages [i]);
                }
            }
            _messagesQueue.Add(messages [i]);

            // Only messages actually added count toward the limit, so skipped entries do not use
            // it up.
            if (_messagesQueue.Count >= ConfigConstants.chat_max_messages)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Finds the displayed open request of the given uid. When it is now fully donated: if this
    /// tool has already marked it for fadeout, nothing more happens. Otherwise SetFadeout stores
    /// whether at least one unit was donated, and a request with no donation is removed from the
    /// queue at once. The message is then redrawn, and the request button is recomputed when the
    /// request is ours.
    /// </summary>
    private void OnlineUpdatedHandler(string uid)
    {
        SyncData.ChatMessage msgToDelete = _messagesQueue.Find(m => !m.ignore && m.IsItSameRequest(uid, false));
        if (msgToDelete != null)
        {
            bool reqDonated = msgToDelete.RequestFullyDonated();
            bool atLeastOneDonated = msgToDelete.DonatedAtLeastOne();
            if (reqDonated)
            {
                int myHash = this.GetHashCode();
                if (msgToDelete.Fadeout(myHash))
                {
                    return;
                }
                msgToDelete.SetFadeout(myHash, atLeastOneDonated);
                if (!atLeastOneDonated)
                {
                    _messagesQueue.Remove(msgToDelete);
                }
            }
            RefreshOneMessage(msgToDelete, false);
            if (msgToDelete.IsItOurs())
            {
                UpdateRequestsButton();
            }
        }
    }

    /// <summary>
    /// Public pass-through that asks the control form to unlock and restart its lost-request
    /// pointer.
    /// </summary>
    public void UnlockLostRequestPointerAndStart()
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                squadForm.UnlockLostRequestPointerAndStart();
            }
        });
    }

    /// <summary>
    /// Handles new messages (insert=true) and updates to messages already listed (insert=false).
    /// War donation messages are marked read but return before any drawing.
    /// </summary>
    private void RefreshOneMessage(SyncData.ChatMessage msg, bool insert)
    {
        SaveLastMessage(msg);
        if (msg.type == ChatMessageMode.DonateMessage && msg.is_squad_war)
        {
            return;
        }

        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            var form = p.GetFormInstance<UIFormSquadControl>();
            if (form != null)
            {
                if (insert)
                {
                    // Remove request tag if donate message was recevied for it
                    if (msg.type == ChatMessageMode.DonateMessage)
                    {
                        var requestMsg = _messagesQueue.Find(
                            m => m.IsItSameRequest(msg.sender_uid, false));
                        if (requestMsg != null)
                        {
                            _messagesQueue.Remove(requestMsg);
                        }
                    }
                    // Index 0 is the top of the list, which keeps the queue newest-first.
                    _messagesQueue.Insert(0, msg);
                }

                // Starts the fade only when this tool has marked the message for fadeout, as
                // OnlineUpdatedHandler does.
                if (msg.Fadeout(this.GetHashCode()))
                {
                    MessageFadeout(msg);
                }
                form.UpdateChatScrollList(_messagesQueue);
                if (!insert)
                {
                    return;
                }
                // Inserted messages that are ours, room messages or donations jump the list to the
                // top; any other inserted message only steps the scroll up by one.
                if (msg.IsItOurs() || 
                    msg.type == ChatMessageMode.MessageToRoom || 
                    msg.type == ChatMessageMode.DonateMessage)
                {
                    form.ChatScrollList.JumpTo(1);
                    form.ChatScrollList.ScrollTo(0);
                }
                else
                {
                    form.ChatScrollList.StepUp();
                }
            }
        });
    }
    /// <summary>
    /// Drops new messages our role may not see, then inserts the rest at the top.
    /// </summary>
    private void NewMessageHandler(SyncData.ChatMessage msg)
    {
        if (!FilterAcceptToSquadChatMessageBySquadRole(msg, GetOurSquadRole()))
        {
            return;
        }

        RefreshOneMessage(msg, true);        
    }

    private bool AllreadySentToFadeout(SyncData.ChatMessage msg)
    {
        if (!_fadeoutMessages.ContainsKey(msg.sender_uid))
        {
            _fadeoutMessages.Add(msg.sender_uid, msg.timestamp);
            return false;
        }
        else
        {
            bool same = _fadeoutMessages[msg.sender_uid] == msg.timestamp;
            if (!same)
            {
                _fadeoutMessages[msg.sender_uid] = msg.timestamp;
                return false;
            }
            else
            {
                return same;
            }
        }
    }
    
    /// <summary>
    /// Marks the message as read. If the main builder tool is active, its new-message count is
    /// cleared, and the message's timestamp is stored as the last squad chat message.
    /// </summary>
    private void SaveLastMessage(SyncData.ChatMessage msg)
    {
        var builderTool = View.ActiveTool as MainBuilderTool;
        if (builderTool != null)
        {
            builderTool.ResetNewSquadMessages();
        }
        msg.SaveLastSquadChatMessageTimestamp();
    }

    /// <summary>
    /// Shows a critical error, then runs the same cleanup as a server error. That closes an open
    /// message box, such as the creating-squad box, and kills all jobs, including the wait for the
    /// new squad.
    /// </summary>
    private void SquadCreateFailed()
    {
        ShowMessage(GlobalConstants.DialogStrings.Error, MessageDetailsType.Critical);
        NotifyOnlyErrorsHandler();
    }

    /// <summary>
    /// Runs on server errors. It closes an open message-box child, such as a Connecting box, and
    /// stops every polling job so none waits for a result that will not arrive.
    /// </summary>
    private void NotifyOnlyErrorsHandler()
    {
        if (ChildTool != null && ChildTool is MessageBoxTool)
        {
            RemoveChildTool(false);
        }
        KillAllJobs();
    }

    /// <summary>
    /// Central rebuild of the screen. It closes any child tool, then picks a form by whether
    /// LibModel has our squad's basic info. If the needed form proxy does not exist, the tool
    /// destroys itself instead.
    /// </summary>
    private void InitSquadData(bool force = false)
    {
        if (_squad == null || !_initialized)
        {
            return;
        }
        RemoveChildTool(false);

        var ourSquad = ClassSingleton<LibModel>.get.OurSquadBasicInfo;
        if (ourSquad == null)
        {
            UIFormProxy proxyFind = GetFormProxy<UIFormSearchJoinCreateSquad>();
            if (proxyFind == null)
            {
                Destroy();
                return;
            }
            // Not in a squad: the search, join and create form is set up and shown.
            SetupUIForm<UIFormSearchJoinCreateSquad>(SetupFormSearchJoinCreateSquad);
            proxyFind.ShowOrHide(true);
        }
        else
        { 
            UIFormProxy proxyControl = GetFormProxy<UIFormSquadControl>();
            if (proxyControl == null)
            {
                Destroy();
                return;
            }
            // Both callbacks are queued for the same form: the event wiring first, then the
            // loading state.
            SetupUIForm<UIFormSquadControl>(SetupFormSquadControl);
            SetupUIForm<UIFormSquadControl>(SetupSquadControlFormWithLoadingMessage);
            if (SmartFoxManager.isInstantinated)
            {
                // Moves the chat connection to our squad's room before the chat is rebuilt below.
                SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(ClassSingleton<LibModel>.get.squadId);
            }

            RefreshChatMessages();
            proxyControl.ShowOrHide(true);
            // force is passed on to the loader. When loading completes, SquadInfoLoaded
            // (subscribed in Initialize) fills the form.
            SquadDataLoaderHelper.Instance.GetSquadInfo(force);
        }
    }

    /// <summary>
    /// Runs when the squad data loader completes. It is ignored when LibModel says we are not in a
    /// squad.
    /// </summary>
    private void SquadInfoLoaded()
    {
        if (!ClassSingleton<LibModel>.get.IsInSquad)
        {
            return;
        }
        InitSquadControlForm();
    }

    private void ShowFirstChatMessage()
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                squadForm.ChatScrollList.JumpTo(1);
                squadForm.ChatScrollList.ScrollTo(0);
            }
        });
    }

    /// <summary>
    /// Clears the chat and hides the content behind a loading message. The squad data shown at this
    /// point is whatever OurSquadInfo currently holds; InitialSetupSquadControlFormForm fills the
    /// form properly once loading completes.
    /// </summary>
    private void SetupSquadControlFormWithLoadingMessage(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormSquadControl squadForm = proxy.GetFormInstance<UIFormSquadControl>();
        if (squadForm != null)
        {
            squadForm.ClearChatScroll();
            squadForm.ShowLoadingMessageAndHideContent();
            squadForm.UpdateSquadInfoData(ClassSingleton<LibModel>.get.OurSquadInfo);
            squadForm.ShowLoadingMessage();
        }
    }

    /// <summary>
    /// Redraws the squad data from LibModel without reloading it; used after a local
    /// war-participation change.
    /// </summary>
    private void UpdateSquadInfoData()
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) => {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                squadForm.UpdateSquadInfoData(ClassSingleton<LibModel>.get.OurSquadInfo);
            }
        });
    }

    private void ClearChatMessage()
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                squadForm.ClearTextAndBreakInput();
            }
        });
    }

    /// <summary>
    /// Only asks for confirmation, with the trimmed name in the question. The Create string brings
    /// the yes answer to ProcessCreateSquad. Without the form nothing happens.
    /// </summary>
    private void CreateSquadHandler(UIEventArgs args)
    {
        UIFormSearchJoinCreateSquad form = GetForm<UIFormSearchJoinCreateSquad>();
        if (form != null)
        {
            ShowFormMessageBoxStringYesParam(
                UIFormMessageBox.ButtonsSetup.YesNo,
                GlobalConstants.DialogStrings.AreYouSure,
                string.Format(GlobalConstants.DialogStrings.CreateSquadQuestionFormat, form.NewSquadName.Trim()),
                GlobalConstants.DialogStrings.Yes,
                false,
                GlobalConstants.SquadUserActions.Create);
        }
    }

    /// <summary>
    /// Validates the name, then sends the real create action with the form's values. The name is
    /// trimmed and the description is not. ExecuteActionWithChecksAndPrompts receives
    /// AfterCreatedCallback as the callback to run after creation.
    /// </summary>
    private void ProcessCreateSquad()
    {
        UIFormSearchJoinCreateSquad form = GetForm<UIFormSearchJoinCreateSquad>();
        if (form != null)
        {
            string error = ValidateSquadParams(form.NewSquadName, form.NewSquadDescription);
            if (string.IsNullOrEmpty(error))
            {
                SquadCreateAction action = new SquadCreateAction(_squad.Code, _squad.State, _squad.ObjectId,
                    form.NewSquadName.Trim(), form.NewSquadDescription, form.NewSquadMinFame, form.Badge.Badge, form.NewSquadType);
                ExecuteActionWithChecksAndPrompts(action, AfterCreatedCallback);

                if (action != null)
                {
                    // The action's errors are highlighted only when no child tool is open, or only
                    // a BuyForSpiceTool is; otherwise the view's highlight is not touched.
                    if (ChildTool == null || ChildTool is BuyForSpiceTool)
                    {
                        if (action.errors != null && action.errors.Count > 0)
                        {
                            HighlightWithDialog(action, string.Empty, true, true);
                        }
                        else
                        {
                            View.ResetHighlightClassAndAction();
                        }
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Any previous listing job is killed first. The find-to-join request is sent only while the
    /// random listing is NOTLOADED, and the state is set to LOADING so later calls reuse it.
    /// </summary>
    private void InitJoinSquadSearch(UIFormSearchJoinCreateSquad form)
    {
        KillWaitingForSquadFindToJoinJob();
        if (ClassSingleton<LibModel>.get.SquadsSearchRandomLoadingState == LoadingStateEnum.NOTLOADED)
        {
            ClassSingleton<LibModel>.get.SquadsSearchRandomLoadingState = LoadingStateEnum.LOADING;
            SquadsFindToJoinAction action = new SquadsFindToJoinAction(_squad.Code, _squad.State, _squad.ObjectId);
            action.Execute(false, true, true, true);
        }

        if (form != null)
        {
            // If the search sheet is showing earlier results, they are redrawn with a loading
            // text; otherwise the join list is cleared.
            if (form.CurrentSheet == UIFormSearchJoinCreateSquad.SheetType.SearchSquad &&
                form.SearchSheetMode == UIFormSearchJoinCreateSquad.SearchSquadSheetMode.ContainsSearchResults)
            {
                form.UpdateSearchResults(ClassSingleton<LibModel>.get.SquadSearchResults, GlobalConstants.DialogStrings.Loading);
            }
            else
            {
                form.UpdateFindToJoinResults(null);
            }
        }

        // The new job fills the join list once the random listing reaches LOADED.
        _squadFindToJoinJob = new Job(FindToJoinRoutine());
    }

    /// <summary>
    /// Polls once per frame. If the listing never reaches LOADED, the job keeps waiting until a
    /// kill call stops it.
    /// </summary>
    private IEnumerator FindToJoinRoutine()
    {
        while (ClassSingleton<LibModel>.get.SquadsSearchRandomLoadingState != LoadingStateEnum.LOADED)
        {
            yield return null;
        }

        SetupUIForm<UIFormSearchJoinCreateSquad>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSearchJoinCreateSquad form = p.GetFormInstance<UIFormSearchJoinCreateSquad>();
            if (form != null)
            {
                form.UpdateFindToJoinResults(ClassSingleton<LibModel>.get.SquadSearchResultsRandom);
            }
        });
    }

    private void KillWaitingForSquadFindToJoinJob()
    {
        JobHelper.kill_job(_squadFindToJoinJob);
    }

    /// <summary>
    /// Shows a Connecting box without buttons, stops every running job and starts waiting for our
    /// squad info to appear.
    /// </summary>
    private void AfterCreatedCallback(object obj)
    {
        ShowFormMessageBoxStringYesParam(
            UIFormMessageBox.ButtonsSetup.NoButtons,
            GlobalConstants.DialogStrings.Connecting,
            GlobalConstants.DialogStrings.CreatingSquad,
            GlobalConstants.DialogStrings.Ok,
            false,
            null);

        KillAllJobs();
        _waitingForSquadCreationJob = new Job(WaitingForSquadCreationRoutine());
    }

    private void KillWaitingForSquadCreationJob()
    {
        JobHelper.kill_job(_waitingForSquadCreationJob);
    }

    private void KillAllJobs()
    {
        KillSquadSearchJob();
        KillWaitingForSquadCreationJob();
        KillWaitingForSquadFindToJoinJob();
    }

    /// <summary>
    /// Treats the appearance of OurSquadBasicInfo as proof of creation. It closes the search form
    /// and calls InitSquadData, which now takes the control-form branch. Until then it waits;
    /// SquadCreateFailed and server errors stop it through KillAllJobs.
    /// </summary>
    private IEnumerator WaitingForSquadCreationRoutine()
    {
        while (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null)
        {
            yield return null;
        }
        UIFormProxy proxy = GetFormProxy<UIFormSearchJoinCreateSquad>();
        if (proxy != null)
        {
            proxy.Close(false);
        }
        InitSquadData();
    }

    private void KillSquadSearchJob()
    {
        JobHelper.kill_job(_squadSearchJob);
    }

    /// <summary>
    /// Ignores blank queries, and clicks while a search is already LOADING. The query is trimmed,
    /// so "  abc " is sent as "abc". Previous results in LibModel are cleared before the request,
    /// and waitForSquadSearch then polls for the new ones.
    /// </summary>
    private void SearchSquadsHandler(UIEventArgs args)
    {
        string text;
        if (!UIEventArgsWithObj.GetParamString(args, out text))
        {
            return;
        }
        text = text.Trim();

        if (_squad == null || string.IsNullOrEmpty(text))
        {
            return;
        }

        if(ClassSingleton<LibModel>.get.SquadsSearchLoadingState == LoadingStateEnum.LOADING)
        {
            return;
        }

        UIFormSearchJoinCreateSquad form = GetForm<UIFormSearchJoinCreateSquad>();
        if (form == null)
        {
            return;
        }

        form.MessagePanelSearchSquadText.text =
            GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearching;

        if (form != null && form.SearchSheetMode == UIFormSearchJoinCreateSquad.SearchSquadSheetMode.ContainsSearchResults)
        {
            form.UpdateSearchResults(null, 
                GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearching);
        }

        KillSquadSearchJob();
        ClassSingleton<LibModel>.get.ResetSquadsSearchResults();

        SquadsSearchAction action = new SquadsSearchAction(_squad.Code, _squad.State, _squad.ObjectId, text);
        action.Execute(false, true, true, true);

        _squadSearchJob = new Job(waitForSquadSearch());
    }

    /// <summary>
    /// Once the search is LOADED, it passes the results to the form. Null or empty results show the
    /// not-found text; otherwise the message panel text is empty.
    /// </summary>
    private IEnumerator waitForSquadSearch()
    {
        while(ClassSingleton<LibModel>.get.SquadsSearchLoadingState != LoadingStateEnum.LOADED)
        {
            yield return null;
        }
        SetupUIForm<UIFormSearchJoinCreateSquad>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSearchJoinCreateSquad form = p.GetFormInstance<UIFormSearchJoinCreateSquad>();
            if (form != null)
            {
                string messagePanelText = string.Empty;
                if (ClassSingleton<LibModel>.get.SquadSearchResults == null ||
                    ClassSingleton<LibModel>.get.SquadSearchResults.Length == 0)
                {
                    messagePanelText = GlobalConstants.FormSearchJoinCreateSquadConstants
                        .SearchSquadSearchSheetMessagePanelSquadsNotFound;
                }
                form.UpdateSearchResults(ClassSingleton<LibModel>.get.SquadSearchResults, messagePanelText);
            }
        });
    }

    /// <summary>
    /// Asks to confirm with the squad's name in the question; the Leave string then runs
    /// SquadLeaveAction in the yes handler.
    /// </summary>
    private void SquadLeaveHandler(UIEventArgs args)
    {
        SyncData.SquadInfo sqinfo;
        if (!UIEventArgsWithObj.GetParamT<SyncData.SquadInfo>(args, out sqinfo))
        {
            return;
        }
        ShowFormMessageBoxStringYesParam(
            UIFormMessageBox.ButtonsSetup.YesNo,
            GlobalConstants.DialogStrings.AreYouSure,
            string.Format(GlobalConstants.DialogStrings.LeaveSquadQuestionFormat, sqinfo.name),
            GlobalConstants.DialogStrings.Yes,
            false,
            GlobalConstants.SquadUserActions.Leave);
    }

    /// <summary>
    /// Acts only while a MainBuilderTool is the view's active tool. Chat input is stopped first,
    /// then ReinforcementRequest is called for the squad object.
    /// </summary>
    private void SquadRequestHandler(UIEventArgs args)
    {
        SyncData.SquadInfo sqinfo;
        if (!UIEventArgsWithObj.GetParamT<SyncData.SquadInfo>(args, out sqinfo))
        {
            return;
        }
        if (View.ActiveTool is MainBuilderTool)
        {
            FormSquadControlChatKeyboardLeaveTarget();
            ReinforcementRequest(_squad);
        }
    }

    /// <summary>
    /// Opens the request input dialog. Both apply and cancel only rebuild the request button.
    /// </summary>
    protected override void SendRequestDonate(object obj)
    {
        AddSquadDonateRequestTool(false, SetupFormInputForSendRequestDonate, null, MessageInputApplyHandler, MessageInputCancelHandler);
    }

    /// <summary>
    /// Sets up the input dialog with Ok and Cancel, the NeedsReinforcementUnits text and a limit of
    /// chat_message_max_chars characters.
    /// </summary>
    private void SetupFormInputForSendRequestDonate(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageInputYesNo form = proxy.GetFormInstance<UIFormMessageInputYesNo>();
        if (form != null)
        {
            form.SetupForm(GlobalConstants.FormSelectedObjectConstants.RequestNowTitle, 
                GlobalConstants.DialogStrings.Ok,
                GlobalConstants.DialogStrings.Cancel,
                GlobalConstants.DialogStrings.NeedsReinforcementUnits,
                null,
                true,
                true,
                ConfigConstants.chat_message_max_chars);
        }
    }

    /// <summary>
    /// Stops text input in the control form's chat field.
    /// </summary>
    public void FormSquadControlChatKeyboardLeaveTarget()
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                squadForm.BreakInput();
            }
        });
    }

    /// <summary>
    /// Makes the next UpdateRequestsButton call ask RequestNowAction for the price again.
    /// </summary>
    public void ResetRequestCost()
    {
        _requestCost = 0;
    }

    /// <summary>
    /// Rebuilds the request button. The label rule is the same as in
    /// UpdateRequestReinforcementTime, but this method never shows or hides the timer.
    /// </summary>
    public void UpdateRequestsButton()
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                SquadBuilderMapObject squadMap = _squad as SquadBuilderMapObject;
                if (squadMap != null)
                {
                    // The price is queried only while the cache is 0. If RequestCost comes back
                    // null the price stays 0, so the query is repeated on the next call.
                    if (_requestCost == 0)
                    {
                        RequestNowAction reqNow = new RequestNowAction(squadMap.Code, squadMap.State, squadMap.ObjectId);
                        reqNow.Execute(true, true, true, true);
                        if (reqNow.RequestCost != null)
                        {
                            _requestCost = reqNow.RequestCost.Value;
                        }
                        _requestCostValue = new CostValueType(_requestCost, ResourceType.spice);
                    }
                    bool full = squadMap.Full();
                    int lastRequest = squadMap.GetLastRequestTime();
                    bool hasLastRequestTime = lastRequest > 0;
                    string buttonText = full ? GlobalConstants.FormSelectedObjectConstants.ButtonFull : 
                        (hasLastRequestTime ? GlobalConstants.FormSelectedObjectConstants.ButtonRequestNow : 
                            GlobalConstants.FormSelectedObjectConstants.ButtonRequest);
                    squadForm.SetupRequestCostValue(_requestCostValue, hasLastRequestTime && !full, buttonText, !full);
                }
            }    
        });
    }

    private void ProcessRejectAll()
    {
        ProcessAcceptRejectAll(false);
    }

    private void ProcessAcceptAll()
    {
        ProcessAcceptRejectAll(true);
    }

    /// <summary>
    /// Gathers the uid of every member whose type equals the invitee role and sends a single accept
    /// or reject action for all of them. On success a Connecting box is shown and all jobs are
    /// killed. With no members, no invitees or a failed action, InitSquadData rebuilds the screen
    /// instead.
    /// </summary>
    private void ProcessAcceptRejectAll(bool accept)
    {
        SquadMember[] members = ClassSingleton<LibModel>.get.OurSquadInfo == null ? null :
            ClassSingleton<LibModel>.get.OurSquadInfo.members;
        if (members != null)
        {
            var invitees = Array.FindAll(members, (i) => { return i.type == (int)SquadMemberRole.invitee; });
            
            if (invitees != null && invitees.Length > 0)
            {
                var uidsToApproveReject = new List<string>();
                foreach (var item in invitees)
                {
                    uidsToApproveReject.Add(item.uid);
                }
                
                ActionBase action;

                if (accept)
                {
                    action = new SquadAcceptInviteAction(_squad.Code, _squad.State, _squad.ObjectId, uidsToApproveReject);
                }
                else
                {
                    action = new SquadRejectInviteAction(_squad.Code, _squad.State, _squad.ObjectId, uidsToApproveReject);
                }
                if (ExecuteAction(action))
                {
                    ShowConnectingMsgBox();

                    KillAllJobs();
                    return;
                }
            }
        }
        InitSquadData();
    }

    /// <summary>
    /// Rejects one application. The pattern is shared with the other single-member actions: on
    /// success a Connecting box is shown and jobs are killed; an empty uid or a failed action
    /// rebuilds the screen through InitSquadData, whose RemoveChildTool closes any open box.
    /// </summary>
    private void ProcessRejectApplication(string uid)
    {
        if (!string.IsNullOrEmpty(uid))
        {
            ActionBase action = new SquadRejectInviteAction(
                _squad.Code, _squad.State, _squad.ObjectId, new List<string>() { uid});
            if (ExecuteAction(action))
            {
                ShowConnectingMsgBox();
                
                KillAllJobs();
                return;
            }
        }
        InitSquadData();
    }

    /// <summary>
    /// Accepts a single applicant by sending a one-element uid list; success and failure are
    /// handled as in ProcessRejectApplication.
    /// </summary>
    private void ProcessAcceptInvite(string uid)
    {
        if (!string.IsNullOrEmpty(uid))
        {
            ActionBase action = new SquadAcceptInviteAction(_squad.Code, _squad.State, _squad.ObjectId, 
                new List<string>() { uid });
            if (ExecuteAction(action))
            {
                ShowConnectingMsgBox();
                
                KillAllJobs();
                return;
            }
        }
        InitSquadData();
    }

    /// <summary>
    /// Chooses the action from _changeRoleTo. If it holds neither commander nor sergeant, no action
    /// is built and the screen rebuilds.
    /// </summary>
    private void ProcessPromote(string uid)
    {
        if (!string.IsNullOrEmpty(uid))
        {
            object action = null;
            if (_changeRoleTo == SquadMemberRole.commander)
            {
                // Handing command to someone else first lowers our stored role to sergeant, so
                // GetOurSquadRole returns sergeant straight away. This is done before
                // ExecuteAction runs.
                if (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null &&
                    ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == (int)SquadMemberRole.commander)
                {
                    ClassSingleton<LibModel>.get.OurSquadBasicInfo.role = (int)SquadMemberRole.sergeant;
                }
                action = new SquadMakeCommanderAction(_squad.Code, _squad.State, _squad.ObjectId, uid);
            }
            if (_changeRoleTo == SquadMemberRole.sergeant)
            {
                action = new SquadMakeSergeantAction(_squad.Code, _squad.State, _squad.ObjectId, uid);
            }
            if (action != null && ExecuteAction(action as ActionBase))
            {
                ShowConnectingMsgBox();
                
                KillAllJobs();
                return;
            }
        }
        InitSquadData();
    }

    /// <summary>
    /// Always demotes to recruit, whatever _changeRoleTo holds.
    /// </summary>
    private void ProcessDemote(string uid)
    {
        if (!string.IsNullOrEmpty(uid))
        {
            SquadMakeRecruitAction action = new SquadMakeRecruitAction(_squad.Code, _squad.State, _squad.ObjectId, uid);
            if (ExecuteAction(action))
            {
                ShowConnectingMsgBox();
                
                KillAllJobs();
                return;
            }
        }
        InitSquadData();
    }

    /// <summary>
    /// Removes the member with one kick action; success shows the Connecting box, and anything else
    /// rebuilds.
    /// </summary>
    private void ProcessKick(string uid)
    {
        if (!string.IsNullOrEmpty(uid))
        {
            SquadKickAction action = new SquadKickAction(_squad.Code, _squad.State, _squad.ObjectId, uid);
            if (ExecuteAction(action))
            {
                ShowConnectingMsgBox();
                
                KillAllJobs();
                return;
            }
        }
        InitSquadData();
    }

    /// <summary>
    /// Checks only the trimmed name against squad_name_min_chars and squad_name_max_chars; the
    /// description is not checked. On failure it shows an error box and returns its text, which the
    /// caller reads as invalid because it is not empty. A name of only spaces trims to empty and
    /// fails.
    /// </summary>
    private string ValidateSquadParams(string name, string description)
    {
        name = name.Trim();
        if (string.IsNullOrEmpty(name) || name.Length < ConfigConstants.squad_name_min_chars ||
            name.Length > ConfigConstants.squad_name_max_chars)
        {
            ShowFormMessageBoxStringYesParam(
                UIFormMessageBox.ButtonsSetup.YesClose,
                GlobalConstants.FormSquadControlConstants.SquadSavingError,
                GlobalConstants.FormSquadControlConstants.SquadNameValidationError,
                GlobalConstants.DialogStrings.Ok,
                true,
                null);
            return GlobalConstants.FormSquadControlConstants.SquadNameValidationError;
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Skipped while full-screen chat is the child tool, so finishing a load does not close it.
    /// Otherwise it closes any child, fills the form when OurSquadInfo exists, and rebuilds the
    /// chat either way.
    /// </summary>
    private void InitSquadControlForm()
    {
        if (ChildTool is FullScreenChatTool)
        {
            return;
        }
        RemoveChildTool(false);

        if (ClassSingleton<LibModel>.@get.OurSquadInfo != null)
        {
            SetupUIForm<UIFormSquadControl>(InitialSetupSquadControlFormForm);
        }
        RefreshChatMessages();
    }

    /// <summary>
    /// Order matters here: online flags are set and ranks assigned before the form reads the member
    /// array.
    /// </summary>
    private void InitialSetupSquadControlFormForm(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormSquadControl squadForm = proxy.GetFormInstance<UIFormSquadControl>();
        if (squadForm == null || ClassSingleton<LibModel>.@get.OurSquadInfo == null)
        {
            return;
        }
        UpdateSquadMembersStatus(ClassSingleton<LibModel>.get.OurSquadInfo.members);
        SortSquadMembers(ClassSingleton<LibModel>.get.OurSquadInfo.members);
        squadForm.UpdateSquadInfoData(ClassSingleton<LibModel>.get.OurSquadInfo);
        // Without squad chat, the chat scroll is hidden behind a history-loading message.
        if (!SmartFoxManager.isInstantinated || !SmartFoxManager.get.isSquadChatAvailable())
        {
            squadForm.ShowLoadingMessagesHistoryAndHideChatScroll();
        }
        UpdateRequestsButton();
    }

    /// <summary>
    /// Assigns 1-based ranks twice. old_rank comes from a descending sort on old_fame, then rank
    /// from a descending sort on fame, so the array ends up ordered by current fame. Ties are
    /// ordered by name ascending. For fames Bo=700, Ann=500, Cy=500, the ranks are Bo 1, Ann 2, Cy
    /// 3.
    /// </summary>
    public static void SortSquadMembers(SquadMember[] listForSort)
    {
        if (listForSort == null || listForSort.Length == 0)
        {
            return;
        }
        // A single member gets rank and old_rank 1 without refreshing fame from UserInfo.
        if (listForSort.Length == 1)
        {
            listForSort[0].rank = 1;
            listForSort[0].old_rank = 1;
            return;
        }

        // Our own entry takes its fame and level from UserInfo before ranking, so the local values
        // are used.
        SquadMember uiMember = Array.Find(listForSort, u => u.uid == UserInfo.get.uniqueIdentifier);
        if (uiMember != null)
        {
            uiMember.fame = UserInfo.get.fame;
            uiMember.level = UserInfo.get.level;
        }

        Array.Sort(listForSort, (p1, p2) =>
        {
            int p1fame = p1.old_fame;
            int p2fame = p2.old_fame;
            // Members of type 3 have 16769023 subtracted from their fame in both sorts, which
            // moves them below other members unless fames differ by more than that.
            if (p1.type == 3)
            {
                p1fame = p1.old_fame - 16769023;
            }
            if (p2.type == 3)
            {
                p2fame = p2.old_fame - 16769023;
            }
            // Null names are replaced with empty strings in the array itself, so that CompareTo
            // can handle ties.
            if (p1.name == null)
            {
                p1.name = string.Empty;
            }
            if (p2.name == null)
            {
                p2.name = string.Empty;
            }
            if (p1fame == p2fame)
            {
                return p1.name.CompareTo(p2.name);
            }
            if (p1fame < p2fame)
            {
                return 1;
            }
            return -1;
        });
        for (int i = 0; i < listForSort.Length; i++)
        {
            listForSort[i].old_rank = i + 1;
        }

        Array.Sort(listForSort, (p1, p2) =>
        {
            int p1fame = p1.fame;
            int p2fame = p2.fame;
            if (p1.type == 3)
            {
                p1fame = p1.fame - 16769023;
            }
            if (p2.type == 3)
            {
                p2fame = p2.fame - 16769023;
            }
            if (p1.name == null)
            {
                p1.name = string.Empty;
            }
            if (p2.name == null)
            {
                p2.name = string.Empty;
            }
            if (p1fame == p2fame)
            {
                return p1.name.CompareTo(p2.name);
            }
            if (p1fame < p2fame)
            {
                return 1;
            }
            return -1;
        });
        for (int i = 0; i < listForSort.Length; i++)
        {
            listForSort [i].rank = i + 1;
        }
    }

    /// <summary>
    /// _isDestroying makes a repeated call return at once. Jobs are killed before the base
    /// teardown, so no polling coroutine runs against a destroyed tool.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }
        KillAllJobs();

        base.Destroy(stopAllJobs);

        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        // Afterwards, if the main builder tool is active and the view is not being destroyed, it
        // updates its message counter and squad button.
        if (tool != null && !((BuilderMapView) View).Destroying)
        {
            tool.UpdateNewMessagesCounter();
            tool.UpdateSquadButton();
        }
    }

    /// <summary>
    /// Both forms' close buttons tear down the whole tool.
    /// </summary>
    private void CloseSquadHandler(UIEventArgs args)
    {
        Destroy();
    }
    
    /// <summary>
    /// Opens full-screen squad chat with the current draft; OnBeforeChildRemoved copies the draft
    /// back when it closes.
    /// </summary>
    private void ChatFullScreenEventHandler(UIEventArgs args)
    {
        SetupUIForm<UIFormSquadControl>((UIFormProxy p, UIEventArgs a) =>
        {
            UIFormSquadControl squadForm = p.GetFormInstance<UIFormSquadControl>();
            if (squadForm != null)
            {
                FullScreenChatTool tool = new FullScreenChatTool(View, "BlankCanvas",
                    UIFormChat.FormMode.FullScreen, UIFormChat.ChatScrollMode.SquadChat, true,
                    squadForm.MessageTextInput.Message);
                tool.SetupTool();
                AddChildTool(tool);
            }
        });
    }

    /// <summary>
    /// If squad chat is unavailable, the text is put back into the input and a reconnect box is
    /// shown; otherwise it is sent to the squad room. SmartFoxManager.get is used without an
    /// isInstantinated check.
    /// </summary>
    private void SendMessageHanlder(UIEventArgs args)
    {
        string text;
        if (!UIEventArgsWithObj.GetParamString(args, out text))
        {
            return;
        }
        if (!SmartFoxManager.get.isSquadChatAvailable())
        {
            UIFormSquadControl form = GetForm<UIFormSquadControl>();
            if (form != null)
            {
                form.RestoreMessage(text);
            }
            ReconnectMessage();
        }
        else
        {
            SmartFoxManager.get.SendChatMessageToSquad(text);
        }
    }
    
    /// <summary>
    /// Both uids are ignored; any donation recomputes every member's online flag.
    /// </summary>
    public void InfoUnitDonatedHandler(string recipientUid, string donorUid)
    {
        UpdateUserStatus(null);
    }

    /// <summary>
    /// The Reconnect value is the box's callback parameter. SetupFormMessageBoxWithParamsReconnect
    /// puts it on the close side, so MessageBoxNoHandler receives it and reconnects.
    /// </summary>
    private void ReconnectMessage()
    {
        AddMessageBoxTool(true,
            SetupFormMessageBoxWithParamsReconnect,
            new UIEventArgsWithObjects(
                null, 
                GlobalConstants.DialogStrings.Error,
                GlobalConstants.FormSquadControlConstants.ChatConnectionError,
                GlobalConstants.DialogStrings.Reconnect,
                false,
                YesParam.Reconnect),
            null, 
            MessageBoxNoHandler,
            null,
            true);
    }

    /// <summary>
    /// Packs 8 parameters in the order GetMessageBoxYesNpArguments reads them. callbackParam is
    /// passed twice, so both buttons return the same string, and MessageBoxYes or MessageBoxNo
    /// supplies the boolean.
    /// </summary>
    private void ShowFormMessageBoxArgsYesNoParam(
        UIFormMessageBox.ButtonsSetup buttons,
        string title,
        string message,
        string yesButtonText,
        string noButtonText,
        string callbackParam,
        bool redNoButtonStyle = false)
    {
        AddMessageBoxTool(true,
            SetupFormMessageBoxWithYesNoParams,
            new UIEventArgsWithObjects(null, buttons, title, message, yesButtonText, noButtonText, callbackParam, callbackParam, redNoButtonStyle),
            MessageBoxYes,
            MessageBoxNo,
            null,
            true);        
    }

    /// <summary>
    /// The No button means "do not take part" and passes false on.
    /// </summary>
    private void MessageBoxNo(UIEventArgs args)
    {        
        ProcessSquadWarSetupWithArgs(args, false);
    }

    private void MessageBoxYes(UIEventArgs args)
    {
        ProcessSquadWarSetupWithArgs(args, true);
    }

    /// <summary>
    /// Acts only when the box's callback string is SquadWarSetup, so other boxes that share these
    /// handlers do nothing here.
    /// </summary>
    private void ProcessSquadWarSetupWithArgs(UIEventArgs args, bool preferToParticipateInWar)
    {
        string param;
        if (!UIEventArgsWithObj.GetParamString(args, out param))
        {
            return;
        }
        if (param == GlobalConstants.SquadUserActions.SquadWarSetup)
        {
            ProcessSquadWarSetup(preferToParticipateInWar);
        }
    }

    /// <summary>
    /// On success, our member record is updated locally and the form redrawn, without waiting for
    /// fresh squad info.
    /// </summary>
    private void ProcessSquadWarSetup(bool preferToParticipateInWar)
    {
        SquadWarParticipateAction action = new SquadWarParticipateAction(preferToParticipateInWar);
        if (ExecuteAction(action))
        {
            SetImmediatelyParticipateInWarValue(preferToParticipateInWar);
            UpdateSquadInfoData();
        }
    }

    /// <summary>
    /// Finds our own entry by uid; when OurSquadInfo or its members are missing, nothing changes.
    /// </summary>
    private void SetImmediatelyParticipateInWarValue(bool preferToParticipateInWar)
    {
        if (ClassSingleton<LibModel>.get.OurSquadInfo == null ||
            ClassSingleton<LibModel>.get.OurSquadInfo.members == null)
        {
            return;
        }
        var ourInfo = Array.Find(ClassSingleton<LibModel>.get.OurSquadInfo.members,
            (el) => el.uid == UserInfo.get.uniqueIdentifier);
        if (ourInfo != null)
        {
            ourInfo.participate_in_wars = preferToParticipateInWar;
        }
    }

    /// <summary>
    /// Unpacks the 8 packed values and configures the box with separate yes and no callbacks and
    /// the red No style. With malformed arguments the form stays unconfigured.
    /// </summary>
    private void SetupFormMessageBoxWithYesNoParams(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageBox.ButtonsSetup buttons;
        string title;
        string message;
        string yesButtonText;
        string noButtonText;
        string yesCallback;
        string noCallback;
        bool redNoButtonStyle;
        if (!GetMessageBoxYesNpArguments(
            args,
            out buttons, 
            out title,
            out message,
            out yesButtonText, 
            out noButtonText, 
            out yesCallback, 
            out noCallback,
            out redNoButtonStyle))
        {
            return;
        }

        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            form.SetMessage(buttons, title, message, yesCallback, noCallback, UIFormMessageBox.WindowMode.Normal, ResourceType.none, null, redNoButtonStyle);
            form.SetupButtonsTexts(yesButtonText, noButtonText);
        }        
    }

    /// <summary>
    /// Expects exactly 8 parameters: buttons, title, message, yes text, no text, yes callback, no
    /// callback and the red-No flag. Every output is set to a default first, so all are assigned on
    /// every return path.
    /// </summary>
    private bool GetMessageBoxYesNpArguments(UIEventArgs args, 
        out UIFormMessageBox.ButtonsSetup p0, 
        out string p1, 
        out string p2, 
        out string p3, 
        out string p4, 
        out string p5, 
        out string p6, 
        out bool p7)
    {
        p0 = UIFormMessageBox.ButtonsSetup.YesNo;
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = string.Empty;
        p4 = string.Empty;
        p5 = string.Empty;
        p6 = string.Empty;
        p7 = false;

        UIEventArgsWithObjects multiArgs = args as UIEventArgsWithObjects;
        if (multiArgs == null || multiArgs.parameters == null || multiArgs.parameters.Length != 8)
        {
            return false;
        }
        p1 = multiArgs.parameters[1].ToString();
        p2 = multiArgs.parameters[2].ToString();
        p3 = multiArgs.parameters[3].ToString();
        p4 = multiArgs.parameters[4].ToString();
        p5 = multiArgs.parameters[5].ToString();
        p6 = multiArgs.parameters[6].ToString();
        // An unparsable flag leaves the red style false without failing the call.
        bool.TryParse(multiArgs.parameters[7].ToString(), out p7);

        // Title, message and both button texts must be non-empty; the two callbacks may be empty.
        if (!EnumUtils.TryParse(multiArgs.parameters[0].ToString(), out p0) ||
            string.IsNullOrEmpty(p1) ||
            string.IsNullOrEmpty(p2) ||
            string.IsNullOrEmpty(p3) ||
            string.IsNullOrEmpty(p4))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds the reconnect box: YesClose buttons, no yes callback, the callback parameter on the
    /// close side, and error styling when the flag is set.
    /// </summary>
    private void SetupFormMessageBoxWithParamsReconnect(UIFormProxy proxy, UIEventArgs args)
    {
        string title;
        string message;
        string yesButtonText;
        bool error;
        string callbackParam;

        if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out message, out yesButtonText, out error, out callbackParam))
        {
            return;
        }
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose, title, message, null, callbackParam, error ? UIFormMessageBox.WindowMode.Error : UIFormMessageBox.WindowMode.Normal);
            form.SetupYesButtonText(yesButtonText);
        }
    }

    /// <summary>
    /// Packs 6 parameters for the string variant of GetMessageBoxArguments, which passes the string
    /// to MessageBoxYesNoHandlerYesStringYesParam. A null callback, as in the Connecting boxes, is
    /// read back as an empty string.
    /// </summary>
    private void ShowFormMessageBoxStringYesParam(UIFormMessageBox.ButtonsSetup buttons,
        string title, 
        string message, 
        string yesButtonTex, 
        bool error, 
        string yesCallbackParam)
    {
        AddMessageBoxTool(true,
            SetupFormMessageBoxWithParamsStringYesParam,
            new UIEventArgsWithObjects(null, buttons, title, message, yesButtonTex, error, yesCallbackParam),
            MessageBoxYesNoHandlerYesStringYesParam,
            MessageBoxNoHandler, 
            null,
            true);
    }

    /// <summary>
    /// The string callback goes into the yes slot of SetMessage; the no slot is null.
    /// </summary>
    private void SetupFormMessageBoxWithParamsStringYesParam(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageBox.ButtonsSetup titleStyle;
        string title;
        string message;
        string yesButtonText;
        bool error;
        string callbackParam;
        if (!GetMessageBoxArguments(args, out titleStyle, out title, out message, out yesButtonText, out error, out callbackParam))
        {
            return;
        }
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            form.SetMessage(titleStyle, title, message, callbackParam, null, error ? UIFormMessageBox.WindowMode.Error : UIFormMessageBox.WindowMode.Normal);
            form.SetupYesButtonText(yesButtonText);
        }
    }

    /// <summary>
    /// Same 6-slot layout, but the sixth slot holds nested arguments (action, uid), which
    /// MessageBoxYesNoHandlerYes unpacks. The matching GetMessageBoxArguments overload is picked by
    /// the type of the last out argument.
    /// </summary>
    private void ShowFormMessageBoxArgsYesParam(UIFormMessageBox.ButtonsSetup buttons,
        string title, 
        string message, 
        string yesButtonText,
        bool error,
        UIEventArgsWithObjects yesCallbackParam)
    {
        AddMessageBoxTool(true,
            SetupFormMessageBoxWithParams,
            new UIEventArgsWithObjects(null, buttons, title, message, yesButtonText, error, yesCallbackParam),
            MessageBoxYesNoHandlerYes,
            MessageBoxNoHandler, 
            null,
            true);
    }

    private void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageBox.ButtonsSetup titleStyle;
        string title;
        string message;
        string yesButtonText;
        bool error;
        UIEventArgsWithObjects callbackParam;
        if (!GetMessageBoxArguments(args, out titleStyle, out title, out message, out yesButtonText, out error, out callbackParam))
        {
            return;
        }
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            form.SetMessage(titleStyle, title, message, callbackParam, null, error ? UIFormMessageBox.WindowMode.Error : UIFormMessageBox.WindowMode.Normal);
            form.SetupYesButtonText(yesButtonText);
        }
    }

    /// <summary>
    /// Expects exactly 6 parameters. The error flag must parse as a bool or the call fails. A sixth
    /// slot that is not UIEventArgsWithObjects gives null without failing.
    /// </summary>
    private bool GetMessageBoxArguments(UIEventArgs args, 
        out UIFormMessageBox.ButtonsSetup p0, 
        out string p1, 
        out string p2, 
        out string p3, 
        out bool p4, 
        out UIEventArgsWithObjects p5)
    {
        p0 = UIFormMessageBox.ButtonsSetup.YesNo;
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = string.Empty;
        p4 = false;
        p5 = null;

        UIEventArgsWithObjects multiArgs = args as UIEventArgsWithObjects;
        if (multiArgs == null || multiArgs.parameters == null || multiArgs.parameters.Length != 6)
        {
            return false;
        }
        p1 = multiArgs.parameters[1].ToString();
        p2 = multiArgs.parameters[2].ToString();
        p3 = multiArgs.parameters[3].ToString();
        p5 = multiArgs.parameters[5] as UIEventArgsWithObjects;

        if (!EnumUtils.TryParse(multiArgs.parameters[0].ToString(), out p0) ||
            string.IsNullOrEmpty(p1) ||
            string.IsNullOrEmpty(p2) ||
            string.IsNullOrEmpty(p3) ||
            !bool.TryParse(multiArgs.parameters[4].ToString(), out p4))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same checks as the other overload, but a null sixth slot becomes an empty string.
    /// </summary>
    private bool GetMessageBoxArguments(UIEventArgs args, 
        out UIFormMessageBox.ButtonsSetup p0, 
        out string p1, 
        out string p2, 
        out string p3, 
        out bool p4, 
        out string p5)
    {
        p0 = UIFormMessageBox.ButtonsSetup.YesNo;
        p1 = string.Empty;
        p2 = string.Empty;
        p3 = string.Empty;
        p4 = false;
        p5 = string.Empty;

        UIEventArgsWithObjects multiArgs = args as UIEventArgsWithObjects;
        if (multiArgs == null || multiArgs.parameters == null || multiArgs.parameters.Length != 6)
        {
            return false;
        }
        p1 = multiArgs.parameters[1].ToString();
        p2 = multiArgs.parameters[2].ToString();
        p3 = multiArgs.parameters[3].ToString();
        p5 = multiArgs.parameters[5] == null ? string.Empty : multiArgs.parameters[5].ToString();

        if (!EnumUtils.TryParse(multiArgs.parameters[0].ToString(), out p0) ||
            string.IsNullOrEmpty(p1) ||
            string.IsNullOrEmpty(p2) ||
            string.IsNullOrEmpty(p3) ||
            !bool.TryParse(multiArgs.parameters[4].ToString(), out p4))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Dispatches on the callback string. Create, AcceptAll and RejectAll go to their process
    /// methods. Unknown or empty strings do nothing; the Connecting boxes pass null, which is read
    /// back as empty.
    /// </summary>
    private void MessageBoxYesNoHandlerYesStringYesParam(UIEventArgs args)
    {
        string param;
        if (!UIEventArgsWithObj.GetParamString(args, out param))
        {
            return;
        }
        if (param == GlobalConstants.SquadUserActions.Leave)
        {
            SquadLeaveAction action = new SquadLeaveAction(_squad.Code, _squad.State, _squad.ObjectId);
            // After a successful leave, the stored replay_shared_time is reset, our squad info and
            // squadId are cleared, the parent's request button is disabled when the parent is a
            // SelectObjectTool, and this tool is destroyed.
            if (ExecuteAction(action))
            {
                PlayerPrefsManager.SetInt("replay_shared_time", 0);
                ClassSingleton<LibModel>.get.ResetOurSquadInfo();
                ClassSingleton<LibModel>.get.squadId = 0;
                if (ParentTool is SelectObjectTool)
                {
                    (ParentTool as SelectObjectTool).DisableRequestButton();
                }
                Destroy();
            }
        }
        if (param == GlobalConstants.SquadUserActions.Create)
        {
            ProcessCreateSquad();
        }
        if (param == GlobalConstants.SquadUserActions.AcceptAll)
        {
            ProcessAcceptAll();
        }
        if (param == GlobalConstants.SquadUserActions.RejectAll)
        {
            ProcessRejectAll();
        }
    }

    /// <summary>
    /// Box without buttons, shown while an action's result is pending. InitSquadData's
    /// RemoveChildTool or a server error notification removes it.
    /// </summary>
    private void ShowConnectingMsgBox()
    {
        ShowFormMessageBoxStringYesParam(
            UIFormMessageBox.ButtonsSetup.NoButtons,
            GlobalConstants.DialogStrings.Connecting,
            GlobalConstants.FormSquadControlConstants.LoadingSquadInfo,
            GlobalConstants.DialogStrings.Ok,
            false,
            null);
    }

    /// <summary>
    /// Unwraps the nested arguments, which hold the action name and then the uid, and dispatches on
    /// the name. Each of the five names maps to exactly one process method.
    /// </summary>
    private void MessageBoxYesNoHandlerYes(UIEventArgs args)
    {
        UIEventArgsWithObjects uiArgs;
        if (!UIEventArgsWithObj.GetParamT(args, out uiArgs))
        {
            return;
        }

        string action, uid;
        if (!UIEventArgsWithObjects.GetTwoStringArguments(uiArgs, out action, out uid))
        {
            return;
        }
        if (action == GlobalConstants.SquadUserActions.Kick)
        {
            ProcessKick(uid);
        }
        if (action == GlobalConstants.SquadUserActions.Promote)
        {
            ProcessPromote(uid);
        }
        if (action == GlobalConstants.SquadUserActions.AcceptInvite)
        {
            ProcessAcceptInvite(uid);
        }
        if (action == GlobalConstants.SquadUserActions.RejectApplication)
        {
            ProcessRejectApplication(uid);
        }
        if (action == GlobalConstants.SquadUserActions.Demote)
        {
            ProcessDemote(uid);
        }
    }

    /// <summary>
    /// Only the reconnect box carries the Reconnect value; for every other box this handler finds
    /// nothing to do. It reconnects only if squad chat is still down and we are still in a squad.
    /// </summary>
    private void MessageBoxNoHandler(UIEventArgs args)
    {
        string reconnectVariant;
        if (!UIEventArgsWithObj.GetParamString(args, out reconnectVariant))
        {
            return;
        }
        if (reconnectVariant == YesParam.Reconnect.ToString())
        {
            SmartFoxManager sfm = SmartFoxManager.get;
            if (!sfm.isSquadChatAvailable() && 
                ClassSingleton<LibModel>.get.IsInSquad)
            {
                SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(ClassSingleton<LibModel>.get.squadId);
            }
        }
    }

    /// <summary>
    /// Both outcomes of the request input dialog only rebuild the request button.
    /// </summary>
    public void MessageInputCancelHandler(UIEventArgs args)
    {
        UpdateRequestsButton();
    }

    private void MessageInputApplyHandler(UIEventArgs args)
    {
        UpdateRequestsButton();
    }

}
