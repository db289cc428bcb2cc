/*
 * Lets a squad commander pick war members and start a squad war, then hands over to the opponent
 * search. Setup forces a squad info reload. When the reload completes, SquadInfoLoaded prunes the
 * static selection list, fills it if it is empty and pushes the data to the form. Manual changes
 * in the form mark the commander as having acted and recompute which selected members show the war
 * icon. Starting checks the selection size, sends a start action with the selected uids and, on
 * success, replaces the child tool with SquadWarSearchingTool.
 */
using System;
using System.Collections.Generic;
using static SyncData;

public class StartSquadWarTool : ToolBase
{
	public StartSquadWarTool (MapView view) : base(view)
	{
	}

	/// <summary>
	/// Static, so the selection outlives each tool instance. Destroy clears it only when
	/// CommanderMadeAction is false.
	/// </summary>
	public static List<string> SelectedForSquadWarUids = new List<string>();
    /// <summary>
    /// Set by any manual participation change. Because it is static, it keeps its value across tool
    /// instances.
    /// </summary>
    static bool CommanderMadeAction = false;

	public override void SetupTool()
	{
		base.SetupTool();
		// force: true requests fresh squad data. The completion event is handled by
		// SquadInfoLoaded, which Initialize subscribes.
		SquadDataLoaderHelper.Instance.GetSquadInfo(force: true);
	}

	public override void AddAllForms ()
	{
		AddForm ( typeof(UIFormSelectWarMembers).Name);
	}
	
	public override void AddForm (string type)
	{
		if(type == typeof(UIFormSelectWarMembers).Name)
		{
			UIFormProxy selectWarMembers = UIFormManager.Instance.GetFormProxy(typeof(UIFormSelectWarMembers));
			this.AddFormProxy(selectWarMembers);
			
			this.SetupUIFormAndSetModal<UIFormSelectWarMembers>(SetupFormSelectWarMembers, null, true);
			
			selectWarMembers.ShowOrHide(true);
		}
	}

	public override void RemoveAllForms ()
	{
		this.CloseFormProxy<UIFormSelectWarMembers>();
	}

	protected override void Initialize ()
	{
		SquadDataLoaderHelper.Instance.SquadDataLoadingComplete += SquadInfoLoaded;
	}
	
	protected override void UnsubscribeToEvents ()
	{
		SquadDataLoaderHelper.Instance.SquadDataLoadingComplete -= SquadInfoLoaded;
	}

	private void SetupFormSelectWarMembers(UIFormProxy proxy, UIEventArgs args)
	{
        UIFormSelectWarMembers selectWarMembersForm = proxy.GetFormInstance<UIFormSelectWarMembers>();
		if(selectWarMembersForm == null)
			return;

		Subscribe(selectWarMembersForm.OnStartWarEvent, StartWarEventHandler, true);
		Subscribe(selectWarMembersForm.OnChosenMemberAtOtherWarEvent, OnChosenMemberAtOtherWarEventHandler, true);
        Subscribe(selectWarMembersForm.OnMemberSquadWarParticipationManualChanged, OnMemberSquadWarParticipationManualChangedHandler, true);
		Subscribe(selectWarMembersForm.OnCloseEvent, CloseHandler, true);
	}

	private void OnChosenMemberAtOtherWarEventHandler(UIEventArgs args)
	{
		SquadMember data;
		if (!UIEventArgsWithObj.GetParamT<SquadMember>(args, out data))
			return;

		View.ShowMessage(string.Format(GlobalConstants.FormSelectWarMembersConstants.AtOtherWarFormat, data.name), MessageDetailsType.Normal);
	}

    private void OnMemberSquadWarParticipationManualChangedHandler(UIEventArgs args)
    {
        SquadMember data;
        if (!UIEventArgsWithObj.GetParamT<SquadMember>(args, out data))
            return;
        CommanderMadeAction = true;
        ControlShowSquadWarMemberIcon();
        RefreshScrollData();
    }

    /// <summary>
    /// Walks members in squad order and gives the icon to the first selected ones, up to the limit.
    /// With a limit of 3 and five selected uids, the first three selected members in the array get
    /// true. The other two, and all unselected members, get false.
    /// </summary>
    private static void ControlShowSquadWarMemberIcon()
    {
        int showIconCounter = 0;
        for (int i = 0; i < ClassSingleton<LibModel>.get.OurSquadInfo.members.Length; i++)
        {
            SquadMember item = ClassSingleton<LibModel>.get.OurSquadInfo.members[i];
            if (StartSquadWarTool.SelectedForSquadWarUids.Contains(item.uid))
            {
                item.ShowSquadWarMemberIcon = showIconCounter < ConfigConstants.squad_war_members_limit;
                showIconCounter++;
            }
            else
            {
                item.ShowSquadWarMemberIcon = false;
            }
        }
    }

	private void CloseHandler(UIEventArgs args)
	{
		Destroy();
	}

	private void StartWarEventHandler(UIEventArgs args)
	{
        // The limit check comes first, so a short selection gets a critical message naming the
        // required count and no action is sent.
        if(!CheckStartSquadWarByMembersLimit())
        {
            View.ShowMessage(string.Format(GlobalConstants.FormSelectWarMembersConstants.MembersLimitErrorFormat,
                ConfigConstants.squad_war_members_limit),
                MessageDetailsType.Critical);
            return;
        }

        if (StartSquadWar())
		{
			AddSquadOpponentSearchingTool();
		}
	}

	private void AddSquadOpponentSearchingTool()
	{
		// The current child is removed before the search tool is attached to the view's active
		// tool.
		RemoveChildTool(stopAllJobs: false);
		SquadWarSearchingTool tool = new SquadWarSearchingTool(View);
		tool.SetupTool();
		View.ActiveTool.AddChildTool(tool);
	}

    /// <summary>
    /// True only when squad info and its member array exist and at least squad_war_members_limit
    /// uids are selected. A null squad info also fails the check.
    /// </summary>
    protected bool CheckStartSquadWarByMembersLimit()
    {
        return ClassSingleton<LibModel>.get.OurSquadInfo != null
            && ClassSingleton<LibModel>.get.OurSquadInfo.members != null
            && SelectedForSquadWarUids.Count >= ConfigConstants.squad_war_members_limit;
    }

	protected bool StartSquadWar()
	{
		MapObject squad = View.FindSquad();
		
		// Needs squad membership, a squad map object and a squad builder of level one or more.
		// Otherwise the failure is only logged and false is returned.
		if(ClassSingleton<LibModel>.get.IsInSquad && squad != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
		{
			// A squad with fewer members in total than the limit can't start a war, whatever is
			// selected.
			if(ClassSingleton<LibModel>.get.OurSquadInfo != null && ClassSingleton<LibModel>.get.OurSquadInfo.members_count < ConfigConstants.squad_war_members_limit)
			{
				ShowMessage(GlobalConstants.SquadErrorCodes.SquadWarMembersLimit, MessageDetailsType.Critical);
				return false;
			}
			
			SquadStartWarAction squadStartWarAction = new SquadStartWarAction(squad.Code, squad.State, squad.ObjectId,ClassSingleton<LibModel>.get.squadId);
			if(ClassSingleton<LibModel>.get.OurSquadInfo != null && ClassSingleton<LibModel>.get.OurSquadInfo.members != null)
			{
				squadStartWarAction.AddParameter("selected_uids", SelectedForSquadWarUids);
			}

			string error = squadStartWarAction.Execute();
			
			// An empty error string means success. Actions are sent, detailed squad info is reset
			// and the basic info is set to searching locally.
			if(String.IsNullOrEmpty(error))
			{
				View.SendActions(true);
			    ClassSingleton<LibModel>.get.ResetOurSquadDetailedInfo();
				zalleZo.Info(this,"Done starting war");

				if(ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
				{
					ClassSingleton<LibModel>.get.OurSquadBasicInfo.squad_war_state = SquadWarState.searching;
				}
				return true;
			}
			else
			{
				zalleZo.Error(this, "Error starting squad war: " + error);
			}
		}
		else
		{
			zalleZo.Error(this, "No squad found");
		}
		return false;
	}

	private void SquadInfoLoaded()
	{
		SetupUIForm<UIFormSelectWarMembers>
		(
			(p, a) =>
			{
				var warMembersForm = p.GetFormInstance<UIFormSelectWarMembers>();
				// The form update is skipped when the form isn't open or squad info is still null.
				if (warMembersForm == null || ClassSingleton<LibModel>.get.OurSquadInfo == null)
                    return;
				ControlSelectedMembersProperty(ClassSingleton<LibModel>.get.OurSquadInfo);
				warMembersForm.UpdateSquadInfoData(ClassSingleton<LibModel>.get.OurSquadInfo);
			}
		);
	}

    /// <summary>
    /// Cached in a static field on first use. The lambda captures no instance state, so one
    /// delegate serves every call.
    /// </summary>
    static Action<UIFormProxy, UIEventArgs> refreshScrollDataAction;
    private void RefreshScrollData()
    {
        if (refreshScrollDataAction == null)
        {
            refreshScrollDataAction = (p, a) =>
            {
                var warMembersForm = p.GetFormInstance<UIFormSelectWarMembers>();
                if (warMembersForm == null || ClassSingleton<LibModel>.get.OurSquadInfo == null)
                    return;
                warMembersForm.RefreshScrollData();
            };
        }

        SetupUIForm<UIFormSelectWarMembers>(refreshScrollDataAction);
    }

    /// <summary>
    /// Drops the uids of members fighting in another war, then the uids no longer in the squad. The
    /// second pass runs backwards so RemoveAt only shifts items already checked: removing index 2
    /// of 4 moves the old index 3 down, and indices 1 and 0 are still ahead.
    /// </summary>
    private static void ValidateForSquadWarUids(SquadInfo data)
    {
        if(data == null || data.members == null)
            return;

        foreach (var member in data.members)
        {
            if(member.in_other_war)
                SelectedForSquadWarUids.Remove(member.uid);
        }

        for (int i = SelectedForSquadWarUids.Count - 1; i >= 0; i--)
        {
            if (Array.FindIndex(data.members, el => el.uid == SelectedForSquadWarUids[i]) == -1)
                SelectedForSquadWarUids.RemoveAt(i);
        }
    }

    private void ControlSelectedMembersProperty(SquadInfo data)
    {
        if (data == null || data.members == null)
            return;

        ValidateForSquadWarUids(data);

        // A selection that survives validation is kept as it is. Only an empty one is auto-filled.
        int counter = SelectedForSquadWarUids.Count;
		if(counter > 0)
		{
			ControlShowSquadWarMemberIcon();
			return;
		}

		// Auto-fill takes members who opted into wars, in squad order, until the limit is reached.
		// With a limit of 3 and opted-in members at positions 0, 2, 4 and 5, the members at 0, 2
		// and 4 are chosen.
		for (int i = 0; i < data.members.Length; i++)
		{
			SquadMember member = data.members[i];
			if (!SelectedForSquadWarUids.Contains(member.uid)
					&& counter < ConfigConstants.squad_war_members_limit
            && member.participate_in_wars)
			{
				SelectedForSquadWarUids.Add(member.uid);
				counter++;
			}
		}
		ControlShowSquadWarMemberIcon();
    }

	public static bool SelectedForWarWithLimitCheck(string uid, bool canBeInWar)
	{
		bool containsInUids = SelectedForSquadWarUids.Contains(uid);
		if(!containsInUids)
			return false;

		return canBeInWar;
	}

    public override void Destroy(bool stopAllJobs = false)
    {
        base.Destroy(stopAllJobs);

        //reset SelectedForSquadWarUids when the commander not made some actions in UIFormSelectWarMembers
        if(!CommanderMadeAction)
            SelectedForSquadWarUids.Clear();
    }
}
