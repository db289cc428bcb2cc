/// <summary>
/// Shows the squad war info form with its sheets and keeps the selected sheet, war events
/// visibility and squad members' online flags in step with loaded squad data and chat room
/// presence. The constructor picks the starting sheet into a static field, AddForm subscribes to
/// the form's events and fills it via RefreshForm, and sheet, replay, visit, view-on-map and squad
/// info clicks are routed to base tool actions. Squad data load completions and user enter and
/// leave events, subscribed in Initialize, refresh the form or the online flags until
/// UnsubscribeToEvents removes them.
/// </summary>
public class SquadWarInfoTool : ToolBase
{
    /// <summary>
    /// Static, so the last sheet chosen is reused when the form is opened again.
    /// </summary>
    static private UIFormSquadsWarInfo.SheetType _currentSheet;

    public SquadWarInfoTool(MapView view) : base(view)
    {
        UIFormSquadsWarInfo.SheetType sheet;
        // The war events sheet is preferred only when our squad basic info exists and its war
        // state counts as active or results; otherwise the squad info sheet is chosen.
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null || !SyncData.WarStateIsActiveOrResults(ClassSingleton<LibModel>.get.OurSquadBasicInfo.squad_war_state))
            sheet = UIFormSquadsWarInfo.SheetType.MySquadInfo;
        else
            sheet = UIFormSquadsWarInfo.SheetType.WarEvents;
        // A stored sheet is replaced only when unset or when it is war events and the computed
        // sheet differs; e.g. stored WarEvents with no squad basic info gives MySquadInfo, so the
        // stored value is reset, while a stored MySquadInfo is kept.
        if (_currentSheet == default(UIFormSquadsWarInfo.SheetType) || (_currentSheet == UIFormSquadsWarInfo.SheetType.WarEvents && _currentSheet != sheet))
        {
            _currentSheet = sheet;
        }
    }

    protected override void Initialize()
    {
        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete += SquadInfoLoaded;
        SmartFoxManager.onUserEnter += UpdateUserStatus;
        SmartFoxManager.onUserLeave += UpdateUserStatus;
    }

    protected override void UnsubscribeToEvents()
    {
        SquadDataLoaderHelper.Instance.SquadDataLoadingComplete -= SquadInfoLoaded;
        if(SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.onUserEnter -= UpdateUserStatus;
            SmartFoxManager.onUserLeave -= UpdateUserStatus;
        }
    }

    private void SquadInfoLoaded()
    {
        RefreshForm();
    }

    private void RefreshForm()
    {
        this.SetupUIForm<UIFormSquadsWarInfo>((p, a) =>
        {
            var formSquadsInfo = p.GetFormInstance<UIFormSquadsWarInfo>();
            // Nothing is updated until our squad basic info has loaded; SquadInfoLoaded calls this
            // again when a load completes.
            if (formSquadsInfo == null || ClassSingleton<LibModel>.get.OurSquadBasicInfo == null) return;

            formSquadsInfo.WarEventsIsVisible = SyncData.WarStateIsActiveOrResults(ClassSingleton<LibModel>.get.OurSquadBasicInfo.squad_war_state);
            formSquadsInfo.CurrentSheet = _currentSheet;
        });
    }

    public override void AddForm(string type)
    {
        if (type == typeof(UIFormSquadsWarInfo).Name)
        {
            var formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadsWarInfo));
            AddFormProxy(formProxy);
            this.SetupUIFormAndSetModal<UIFormSquadsWarInfo>(SetupSquadsInfo);
            RefreshForm();
            formProxy.ShowOrHide();
        }
    }

    private void SetupSquadsInfo(UIFormProxy proxy, UIEventArgs args)
    {
        var formSquadsInfo = proxy.GetFormInstance<UIFormSquadsWarInfo>();
        if(formSquadsInfo == null) return;

        Subscribe(formSquadsInfo.OnCloseEvent, CloseCLickedHandler);
        Subscribe(formSquadsInfo.CurrentSheetChangedEvent, SheetChangedHandler);
        Subscribe(formSquadsInfo.OnSquadInfoEvent, InfoClickedHandler);
        Subscribe(formSquadsInfo.OnCommanderMessageEvent, CommanderMessageHandler);
        Subscribe(formSquadsInfo.ReplayEvent, ReplayHandler);
        Subscribe(formSquadsInfo.ViewOnMapEvent, ViewOnMapHandler);
        Subscribe(formSquadsInfo.VisitEvent, VisitHandler);
    }

    private void VisitHandler(UIEventArgs args)
    {
        UIFormSquadsWarInfo.UIVisitData uiVisitData;
        if(!UIEventArgsWithObj.GetParamT(args, out uiVisitData)) return;

        Visit(uiVisitData.uid, null, false, true, uiVisitData.squad_id);
    }

    private void ViewOnMapHandler(UIEventArgs args)
    {
        SyncData.SquadWarMember squadMemberData;
        if(!UIEventArgsWithObj.GetParamT(args, out squadMemberData)) return;

        var tool = View.ActiveTool as SquadWarTool;
        if(tool == null) return;

        Destroy();
        tool.FindAsteroidAndShowOnMap(squadMemberData);
    }

    private void ReplayHandler(UIEventArgs args)
    {
        string replayPath;
        if(!UIEventArgsWithObj.GetParamString(args, out replayPath)) return;

        PlayReplay(replayPath);
    }

    private void InfoClickedHandler(UIEventArgs args)
    {
        SyncData.SquadInfo squadInfo;
        if(!UIEventArgsWithObj.GetParamT(args, out squadInfo)) return;

        AddSquadInfoTool(squadInfo);
    }

    private void SheetChangedHandler(UIEventArgs args)
    {
        var formSquadsInfo = this.GetForm<UIFormSquadsWarInfo>();
        if(formSquadsInfo == null) return;

        // Saved statically so the next opening of the form starts on this sheet; losing our squad
        // info closes the tool instead.
        _currentSheet = formSquadsInfo.CurrentSheet;
        if (ClassSingleton<LibModel>.get.OurSquadInfo != null)
        {
            // Online flags are written into the model's squad_war array first, without a scroll
            // refresh, so UpdateSquadInfoData then shows them.
            UpdateAllOurSquadPlayersOnlineStatuses(false);
            formSquadsInfo.UpdateSquadInfoData(ClassSingleton<LibModel>.get.OurSquadInfo);
        }
        else
        {
            Destroy();
        }
    }

    private void CloseCLickedHandler(UIEventArgs args)
    {
        Destroy();
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormSquadsWarInfo).Name);
    }

    public override void RemoveAllForms()
    {
        this.CloseFormProxy<UIFormSquadsWarInfo>();
    }

    private void UpdateUserStatus(Sfs2X.Entities.User user)
    {
        UpdateAllOurSquadPlayersOnlineStatuses();
    }

    private void UpdateAllOurSquadPlayersOnlineStatuses(bool refreshScroll = true)
    {
        this.SetupUIForm<UIFormSquadsWarInfo>((p, a) =>
        {
            var formSquadsInfo = p.GetFormInstance<UIFormSquadsWarInfo>();
            // Runs only on the squad info sheet and only when our squad's war member list exists.
            if(formSquadsInfo != null && formSquadsInfo.CurrentSheet == UIFormSquadsWarInfo.SheetType.MySquadInfo && ClassSingleton<LibModel>.get.OurSquadInfo != null && ClassSingleton<LibModel>.get.OurSquadInfo.squad_war != null)
            {
                UpdateSquadWarMembersStatus(ClassSingleton<LibModel>.get.OurSquadInfo.squad_war);
                if(refreshScroll) formSquadsInfo.RefreshScrollSquadInfo(true);
            }
        });
    }

    private void UpdateSquadWarMembersStatus(SyncData.SquadWarMember[] squadMembers)
    {
        // Without squad chat the existing online flags are left as they are.
        if(squadMembers == null || !SmartFoxManager.isInstantinated || !SmartFoxManager.get.isSquadChatAvailable()) return;
        var roomUsers = SmartFoxManager.get.SquadRoomUsers();
        bool isRoomUsersNull = roomUsers == null;

        for(int i = 0; i < squadMembers.Length; ++i)
        {
            // A member is online when a squad room user's Name equals its uid; a null room user
            // list marks every member offline.
            var user =isRoomUsersNull ? null : roomUsers.Find((Sfs2X.Entities.User u) => squadMembers[i].uid == u.Name);
            squadMembers[i].online_status = user != null;
        }
    }
}
