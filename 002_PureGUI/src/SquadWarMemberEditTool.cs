/*
 * Shows one squad war member's info form for donating, requesting, viewing results or attacking,
 * and keeps it current as squad data, online state, chat requests and battles change. RefreshForm
 * passes the member, enemy flag, action type and latest reinforcement request to the form, then
 * RefreshUnits rebuilds _unitsData from the member's online state. Donate opens a child
 * DonateUnitsTool for the request message, Request opens a request input box when squad chat is
 * up, and Remove asks for confirmation before PerformRemoveUnits sends removal actions for the
 * counts marked in _unitsData. The tool closes itself when the member vanishes from the loaded
 * squad data.
 */
using System.Collections.Generic;

/// <summary>
/// Event handlers subscribed in Initialize must be matched in UnsubscribeToEvents; most of them
/// narrow to this member before refreshing.
/// </summary>
public class SquadWarMemberEditTool : ToolBase
{
    /// <summary>
    /// Selects form behaviour; request is the only value that puts unit items into remove mode.
    /// </summary>
    public enum ActionType
    {
        donate,
        request,
        results,
        attack
    }

    /// <summary>
    /// Replaced by the model's entry for the same uid whenever squad data reloads.
    /// </summary>
    private SyncData.SquadWarMember _memberData;
    /// <summary>
    /// Chooses whether the member is looked up in squad_war_enemy or squad_war.
    /// </summary>
    private bool _enemy;
    private ActionType _type;
    /// <summary>
    /// Rebuilt on each RefreshUnits; the same list is later read by PerformRemoveUnits, so removal
    /// uses whatever counts the form set on these items.
    /// </summary>
    private List<AvailableTechnologyItem> _unitsData = new List<AvailableTechnologyItem>();

    public SquadWarMemberEditTool(MapView view, SyncData.SquadWarMember memberData, bool enemy, ActionType type): base(view)
    {
        _memberData = memberData;
        _enemy = enemy;
        _type = type;
    }

    protected override void Initialize()
    {
        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete += SquadInfoChangedHandler;
        var builderView = View as BuilderMapView;
        if(builderView != null)
        {
            builderView.OnlineUpdatedForUid += OnlineUpdated;
            builderView.SquadChanged += SquadCHangedHandler;
            builderView.SquadWarBattleCallback += SquadWarBattle;
        }
        SmartFoxManager.onNewPublicMessage += NewMessageHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete -= SquadInfoChangedHandler;
        var builderView = View as BuilderMapView;
        if(builderView != null)
        {
            builderView.OnlineUpdatedForUid -= OnlineUpdated;
            builderView.SquadChanged -= SquadCHangedHandler;
            builderView.SquadWarBattleCallback -= SquadWarBattle;
        }
        if(SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.onNewPublicMessage -= NewMessageHandler;
        }
    }

    private void SquadCHangedHandler()
    {
        RefreshForm();
    }

    private void SquadWarBattle(SmartFoxManager.OnSquadSquadWarBattleData data)
    {
        // Only battles where this member was the defender affect the form.
        if (data.defender_uid == _memberData.uid)
        {
            RefreshForm();
        }
    }

    private void NewMessageHandler(SyncData.ChatMessage msg)
    {
        if (ClassSingleton<LibModel>.get.OurSquadInfo == null) return;
        int currentSquadWarId = ClassSingleton<LibModel>.get.OurSquadInfo.squad_war_id;
        // Refreshes only for a squad war reinforcement request from this member in the current war
        // id.
        if(msg.IsItSameRequest(_memberData.uid, true, currentSquadWarId)) RefreshForm();
    }

    private void SquadInfoChangedHandler()
    {
        // Both member arrays must exist even though only one is searched.
        if(_memberData != null && ClassSingleton<LibModel>.get.OurSquadInfo != null && ClassSingleton<LibModel>.get.OurSquadInfo.squad_war != null && ClassSingleton<LibModel>.get.OurSquadInfo.squad_war_enemy != null)
        {
            var members = _enemy ? ClassSingleton<LibModel>.get.OurSquadInfo.squad_war_enemy : ClassSingleton<LibModel>.get.OurSquadInfo.squad_war;
            var member = System.Array.Find(members, m => m.uid == _memberData.uid);
            // A member missing from the reloaded list closes the tool rather than showing stale
            // data.
            if(member == null)
            {
                Destroy();
            }
            else
            {
                _memberData = member;
                RefreshForm();
            }
        }
    }

    private void OnlineUpdated(string uid)
    {
        // Online state changes only affect the unit list, not the rest of the form.
        if(_memberData.uid != uid) return;
        RefreshUnits();
    }

    private void RefreshUnits()
    {
        this.SetupUIForm<UIFormSelectedMemberInfo>((p, a) =>
        {
            var formMemberInfo = p.GetFormInstance<UIFormSelectedMemberInfo>();
            if(formMemberInfo == null || ClassSingleton<LibModel>.get.OurSquadInfo == null) return;

            // CheckDonateButton receives true when donation is not possible.
            formMemberInfo.CheckDonateButton(!CanDonate());
            // Cleared before the early returns below, so without online state the list is empty
            // and the scroll is not updated.
            _unitsData = new List<AvailableTechnologyItem>();

            var onlineState = OnlineStateManager.Instance.GetOnline(_memberData.uid);
            if(onlineState == null) return;

            var militaryUnits = onlineState.GetUnits(true);
            if(militaryUnits == null) return;

            foreach(var item in militaryUnits)
            {
                int code;
                // Unit keys are numeric codes held as strings; non-numeric keys, zero counts and
                // codes missing from config are skipped. E.g. key "12" with count 3 becomes an
                // item with code 12 and text "3".
                if(!int.TryParse(item.Key, out code)) continue;

                var count = item.Value;
                if(count == 0) continue;

                var dicUnit = LibProcessor.GetConfigAllUnitsByCode(code);
                if(dicUnit == null) continue;

                var militaryUnit = new AvailableTechnologyItem();
                militaryUnit.isBuilding = false;
                // Missing config fields default to class_id 0 and level -1.
                militaryUnit.class_id = (int)DictionaryUtils.GetValueOrDefault(dicUnit, "class_id", 0);
                militaryUnit.level = (int)DictionaryUtils.GetValueOrDefault(dicUnit, "level", -1);
                militaryUnit.code = code;
                militaryUnit.Text = count.ToString();
                militaryUnit.RemoveMode = _type == ActionType.request;
                militaryUnit.HideInfo = true;
                _unitsData.Add(militaryUnit);
            }
            formMemberInfo.UpdateDonatedUnitsScroll(_unitsData);
        });
    }

    private bool CanDonate()
    {
        var onlineState = OnlineStateManager.Instance.GetOnline(_memberData.uid);
        // Donation needs a remaining limit above zero; no online state means no donation.
        return onlineState != null && onlineState.GetLimitLeft(true) > 0;
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormSelectedMemberInfo).Name)
        {
            var formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSelectedMemberInfo));
            AddFormProxy(formProxy);
            this.SetupUIFormAndSetModal<UIFormSelectedMemberInfo>(SetupForm);
            // Fills the form after its event setup and before it is shown.
            RefreshForm();
            formProxy.ShowOrHide();
        }
    }

    private void SetupForm(UIFormProxy proxy, UIEventArgs args)
    {
        var formMemberInfo = proxy.GetFormInstance<UIFormSelectedMemberInfo>();
        if (formMemberInfo != null)
        {
            Subscribe(formMemberInfo.CloseEvent, CloseHandler);
            Subscribe(formMemberInfo.RemoveEvent, RemoveHandler);
            Subscribe(formMemberInfo.RequestEvent, RequestHandler);
            Subscribe(formMemberInfo.DonateEvent, DonateHandler);
            Subscribe(formMemberInfo.ReplayEvent, ReplayHandler);
            Subscribe(formMemberInfo.AttackEvent, AttackHandler);
        }
    }

    private void RefreshForm()
    {
        this.SetupUIForm<UIFormSelectedMemberInfo>((p, a) =>
        {
            var formMemberInfo = p.GetFormInstance<UIFormSelectedMemberInfo>();
            if(formMemberInfo == null) return;

            formMemberInfo.Setup(_memberData, _enemy, _type, GetRequestMessage());
        });
        // Runs after Setup so the unit scroll reflects the member's current online state.
        RefreshUnits();
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormSelectedMemberInfo).Name);
    }

    public override void RemoveAllForms()
    {
        this.CloseFormProxy<UIFormSelectedMemberInfo>();
    }

    private SyncData.ChatMessage GetRequestMessage()
    {
        // Returns null without squad chat or squad info; DonateHandler treats null the same as a
        // request that cannot take donations.
        if(!SmartFoxManager.isInstantinated || !SmartFoxManager.get.isSquadChatAvailable() || !ClassSingleton<LibModel>.isInstantinated || ClassSingleton<LibModel>.get.OurSquadInfo == null) return null;

        var messages = SmartFoxManager.get.SquadMessages();
        int squadWarId = ClassSingleton<LibModel>.get.OurSquadInfo.squad_war_id;
        // The most recent matching request wins when the member asked more than once.
        var message = messages == null ? null : messages.FindLast(m => m.IsItSameRequest(_memberData.uid, true, squadWarId));

        if(message == null)
        {
            // No request in chat yet, so a default request in this member's name is built for the
            // current war.
            message = new SyncData.ChatMessage
            {
                sender_uid = _memberData.uid,
                sender_name = _memberData.name,
                is_squad_war = true,
                message = GlobalConstants.DialogStrings.NeedsReinforcementUnits,
                squad_war_id = squadWarId
            };
        }
        return message;
    }

    private void DonateHandler(UIEventArgs args)
    {
        var request = GetRequestMessage();
        // The request's own CanDonate decides here; the member's donate limit is not checked.
        if(request == null || !request.CanDonate())
        {
            ShowMessage(GlobalConstants.DialogStrings.SquadIsFull);
            return;
        }

        var tool = new DonateUnitsTool(View, request);
        tool.SetupTool();
        AddChildTool(tool);
    }

    private void RequestHandler(UIEventArgs args)
    {
        ReinforcementRequest();
    }

    private void AttackHandler(UIEventArgs args)
    {
        var attackData = (args as UIEventArgsWithObj).param as SyncData.SquadWarMember;
        if(attackData != null)
            SquadWarAttack(attackData);
    }

    public void ReplayHandler(UIEventArgs args)
    {
        var replayData = (args as UIEventArgsWithObj).param as SyncData.SquadWarAttack;
        if (replayData != null)
        {
            zalleZo.Warn("ReplayHandler",replayData.ident);
            PlayReplay(replayData.ident);
        }
    }

    private void RemoveHandler(UIEventArgs args)
    {
        ShowFormMessageBox(GlobalConstants.FormSelectedMemberInfoConstants.DeleteMilitaryUnits, GlobalConstants.FormSelectedMemberInfoConstants.DeleteMilitaryUnitsQuestion, GlobalConstants.DialogStrings.DeleteMilitaryUnits, GlobalConstants.DialogStrings.DeleteMilitaryUnits, UIFormMessageBox.ButtonsSetup.YesNo, GlobalConstants.DialogStrings.Yes);
    }

    protected void ReinforcementRequest()
    {
        bool isSquadChatAvailable = SmartFoxManager.isInstantinated && SmartFoxManager.get.isSquadChatAvailable();

        if (isSquadChatAvailable)
        {
            // Without squad chat the request box is never opened and a connection failure message
            // is shown.
            SendRequestDonate(null);
        }
        else if (!isSquadChatAvailable)
        {
            ShowMessage(GlobalConstants.DialogStrings.ConnectingFail, MessageDetailsType.Normal);
        }
    }

    protected override void SendRequestDonate(object obj)
    {
        // The argument is ignored; the input form is configured by
        // SetupFormInputForSendRequestDonate.
        AddSquadDonateRequestTool(true, SetupFormInputForSendRequestDonate);
    }

    private void SetupFormInputForSendRequestDonate(UIFormProxy proxy, UIEventArgs args)
    {
        var formInput = proxy.GetFormInstance<UIFormMessageInputYesNo>();
        if(formInput != null)
        {
            // Passes the default reinforcement text and the configured chat message length limit
            // to the input form.
            formInput.SetupForm(GlobalConstants.FormSelectedObjectConstants.RequestNowTitle, GlobalConstants.DialogStrings.Ok, GlobalConstants.DialogStrings.Cancel, GlobalConstants.DialogStrings.NeedsReinforcementUnits, null, true, true,
                ConfigConstants.chat_message_max_chars, false, "message_input_box_last_message_squad_war");
        }
    }

    private void YesButtonClickedHandler(UIEventArgs args)
    {
        ShowFormMessageBox(GlobalConstants.DialogStrings.DeleteMilitaryUnits, GlobalConstants.DialogStrings.DeleteMilitaryUnitsQuestion, GlobalConstants.DialogStrings.DeleteMilitaryUnits, GlobalConstants.DialogStrings.DeleteMilitaryUnits, UIFormMessageBox.ButtonsSetup.YesNo, GlobalConstants.DialogStrings.Yes);
    }

    private void ShowFormMessageBox(string title, string message, string yesCallbackParam, string noCallbackParam, UIFormMessageBox.ButtonsSetup buttonsMode, string yesButtonTex)
    {
        // The six values are packed in this order and unpacked in the same order by
        // SetupFormMessageBoxWithParams; YesFormMessageBox handles confirmation.
        AddMessageBoxTool(true, SetupFormMessageBoxWithParams, new UIEventArgsWithObjects(null, new object[] { title, message, yesCallbackParam, noCallbackParam, buttonsMode, yesButtonTex }), YesFormMessageBox);
    }

    private void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args)
    {
        string title, message, yesCallbackParam, noCallbackParam, yesButtonTex;
        UIFormMessageBox.ButtonsSetup buttonsMode;
        // Returns without configuring the form when the packed arguments cannot be read.
        if(!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out message, out yesCallbackParam, out noCallbackParam, out buttonsMode, out yesButtonTex)) return;

        var formMessageBox = proxy.GetFormInstance<UIFormMessageBox>();
        if(formMessageBox != null)
        {
            formMessageBox.SetMessage(buttonsMode, title, message, yesCallbackParam, noCallbackParam);
            formMessageBox.SetupYesButtonText(yesButtonTex);
        }
    }

    private void YesFormMessageBox(UIEventArgs args)
    {
        string selectedObj;
        if (UIEventArgsWithObj.GetParamString(args, out selectedObj))
        {
            string sObj = selectedObj.ToString();

            // The yes parameter identifies which question was confirmed; only the delete-units
            // question triggers removal.
            if (sObj == GlobalConstants.DialogStrings.DeleteMilitaryUnits)
            {
                PerformRemoveUnits(_unitsData);
            }
        }
    }

    private void PerformRemoveUnits(List<AvailableTechnologyItem> units)
    {
        var squad = View.FindSquad();
        // Nothing is sent for an empty list, no squad on the view, or no model instance.
        if(units == null || units.Count == 0 || squad == null || !ClassSingleton<LibModel>.isInstantinated) return;
        foreach (var iUnit in units)
        {
            // Items not marked for removal are skipped; one action is queued per marked unit code.
            if (iUnit.ItemsToRemoveCount == 0) continue;
            var removeAction = new RemoveUnitFromSquadSwAction(squad.Code, squad.ObjectId, iUnit.code, iUnit.ItemsToRemoveCount);
            ExecuteAction(removeAction);
        }
        // All queued removals go out in a single send, then the form and unit list are rebuilt.
        View.SendActions();
        RefreshForm();
    }

    private void CloseHandler(UIEventArgs args)
    {
        Destroy();
    }
}
