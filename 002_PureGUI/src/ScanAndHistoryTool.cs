/*
 * Shows a history of attacks against the player or attacks made by the player, and starts scans,
 * revenge scans, replays, shares, visits and squad views from the form's events. The chosen list
 * is held in a static mode field, so it carries over between tool instances, and changing it
 * through the property reloads the list. Each list is requested only when its loading state is
 * NOT_LOADED, and a polling job waits for LOADED before filling the form. Both polling jobs are
 * killed before a new one starts, so only one list fills the form at a time. Scans are first run
 * with Execute(true), which returns an error string, and are sent with Execute(false) only when
 * that string is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ScanAndHistoryTool : ToolBase
{
    /// <summary>
    /// Selects which list is shown; Defence is 0, so it is also the value the static field holds
    /// before anything sets it.
    /// </summary>
    public enum AttackHistoryMode
    {
        Defence = 0,
        Attack = 1
    }

    /// <summary>
    /// Polling job for the defence list; it is killed and replaced on every defence load.
    /// </summary>
    private Job _checkAttacksLoadedJob;
    /// <summary>
    /// Polling job for the attacks-by-us list, handled the same way as the defence job.
    /// </summary>
    private Job _checkAttacksByUsLoadedJob;

    [HideInInspector]
    public AttackHistoryMode HistoryMode
    {
        get
        {
            return _historyMode;
        }
        set
        {
            if(_historyMode == value)
                return;

            _historyMode = value;
            InitAttacks();
        }
    }

    /// <summary>
    /// Read by SetupTool to decide whether the tool opens on the attacks-by-us list.
    /// </summary>
    private bool _openAtackSheet = false;
    public ScanAndHistoryTool(MapView view, bool openAttackSheet = false) : base(view)
    {
        _openAtackSheet = openAttackSheet;
    }

    public override void SetupTool()
    {
        base.SetupTool();
        if(_openAtackSheet)
        {
            // The mode is stored directly and the list reloaded, so it loads even when the static
            // mode is already Attack.
            _historyMode = AttackHistoryMode.Attack;
            InitAttacks();
        }
        else
        {
            InitAttacks();
        }
    }

    private void SetupHistoryModeButtons()
    {
        // The callback gets the form instance from the proxy and does nothing if the instance is
        // null.
        this.SetupUIForm<UIFormScanAndHistory>((proxy, args) =>
        {
            UIFormScanAndHistory form = proxy.GetFormInstance<UIFormScanAndHistory>();
            if(form != null)
            {
                form.SetupHistoryModeButtons(HistoryMode);
            }
        }, null, false);
    }

    /// <summary>
    /// Syncs the mode buttons first, then loads the list that matches the current mode.
    /// </summary>
    private void InitAttacks()
    {
        SetupHistoryModeButtons();

        if (HistoryMode == AttackHistoryMode.Defence)
        {
            InitDefenceAttacksWithLoading();
        }
        else
        {
            InitAttacksByUsWithLoading();
        }
    }

    private void InitDefenceAttacks()
    {
        this.SetupUIForm<UIFormScanAndHistory>((proxy, args) =>
        {
            UIFormScanAndHistory form = proxy.GetFormInstance<UIFormScanAndHistory>();
            if (form != null)
            {
                // Checking the mode here drops a result that arrives after the user has switched
                // to the other list; an empty array clears the list and shows the no-attack text
                // instead.
                if (ClassSingleton<LibModel>.get.Attacks != null && HistoryMode == AttackHistoryMode.Defence)
                {
                    if (ClassSingleton<LibModel>.get.Attacks.Length > 0)
                        form.RefreshAttacks(ClassSingleton<LibModel>.get.Attacks);
                    else
                    {
                        form.ClearHistory();
                        form.SetInfo(GlobalConstants.FormScanAndHistoryConstants.NoAttackText);
                    }
                    form.CheckScrollButtons();
                }
            }
        }, null, false);
    }

    private void InitAttacksByUs()
    {
        this.SetupUIForm<UIFormScanAndHistory>((proxy, args) =>
        {
            UIFormScanAndHistory form = proxy.GetFormInstance<UIFormScanAndHistory>();
            if (form != null)
            {
                // Same guard as the defence list: a null array or a mode other than Attack leaves
                // the form unchanged.
                if (ClassSingleton<LibModel>.get.AttacksByUs != null && HistoryMode == AttackHistoryMode.Attack)
                {
                    if (ClassSingleton<LibModel>.get.AttacksByUs.Length > 0)
                        form.RefreshAttacks(ClassSingleton<LibModel>.get.AttacksByUs);
                    else
                    {
                        form.ClearHistory();
                        form.SetInfo(GlobalConstants.FormScanAndHistoryConstants.NoAttackByUsText);
                    }
                }
            }
        }, null, false);
    }

    private void InitDefenceAttacksWithLoading()
    {
        KillDefenceAttacksLoadingJob();
        KillAttacksByUsLoadingJob();

        // The state is set to LOADING before the request, so a later call sees LOADING and only
        // starts a new poll instead of sending a second request.
        if (ClassSingleton<LibModel>.get.AttacksLoadingState == LoadingStateEnum.NOT_LOADED)
        {
            zalleZo.Debug(this, "Last attacks was not loaded. Loading");

            ClassSingleton<LibModel>.get.AttacksLoadingState = LoadingStateEnum.LOADING;
            // The constructor argument is false here for the defence list and true for the
            // attacks-by-us list.
            LoadReplaysAction action = new LoadReplaysAction(false);
            action.Execute(false);
            
            this.SetupUIForm<UIFormScanAndHistory>((proxy, args) =>
            {
                UIFormScanAndHistory form = proxy.GetFormInstance<UIFormScanAndHistory>();

                if(form != null)
                {
                    form.ClearHistory();
                    form.SetLoadingMessage();
                }
            }, null, false);
        }
        
        // A poll is started in every state; if the list is already LOADED, the coroutine's loop
        // exits without yielding and fills the form straight away.
        _checkAttacksLoadedJob = new Job(waitForDefenceAttacksReplays());
    }

    private void InitAttacksByUsWithLoading()
    {
        KillDefenceAttacksLoadingJob();
        KillAttacksByUsLoadingJob();

        if (ClassSingleton<LibModel>.get.AttacksByUsLoadingState == LoadingStateEnum.NOT_LOADED)
        {
            zalleZo.Debug(this, "Last attacks by us were not loaded. Loading");
            
            ClassSingleton<LibModel>.get.AttacksByUsLoadingState = LoadingStateEnum.LOADING;
            LoadReplaysAction action = new LoadReplaysAction(true);
            action.Execute(false);
            
            this.SetupUIForm<UIFormScanAndHistory>((proxy, args) =>
            {
                UIFormScanAndHistory form = proxy.GetFormInstance<UIFormScanAndHistory>();
                
                if(form != null)
                {
                    form.ClearHistory();
                    form.SetLoadingMessage();
                }
            }, null, false);
        }
        
        _checkAttacksByUsLoadedJob = new Job(waitForAttacksByUsReplays());
    }

    private IEnumerator waitForDefenceAttacksReplays()
    {
        // Yields once per step and has no timeout, so it waits until the state becomes LOADED or
        // the job is killed.
        while(ClassSingleton<LibModel>.get.AttacksLoadingState != LoadingStateEnum.LOADED)
        {
            yield return null;
        }

        InitDefenceAttacks();
    }

    private IEnumerator waitForAttacksByUsReplays()
    {
        while(ClassSingleton<LibModel>.get.AttacksByUsLoadingState != LoadingStateEnum.LOADED)
        {
            yield return null;
        }

        InitAttacksByUs();
    }

    public override void AddForm(string type)
    {
        // Only this tool's own form type name is handled; any other name is ignored.
        if(type == typeof(UIFormScanAndHistory).Name)
        {
            UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormScanAndHistory));
            if(formProxy != null)
            {
                AddFormProxy(formProxy);
                // SetupFormScanAndHistory runs as the setup callback before the proxy is shown.
                this.SetupUIFormAndSetModal<UIFormScanAndHistory>(SetupFormScanAndHistory, null, true, false);
                formProxy.ShowOrHide(true);
            }
        }
    }

    private void SetupFormScanAndHistory(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormScanAndHistory form = proxy.GetFormInstance<UIFormScanAndHistory>();
        if (form != null)
        {
            // Each form event is routed to its handler here; these subscriptions are the only link
            // between the form's buttons and this tool.
            Subscribe(form.CloseEvent, OnCloseLastAttacks);
            Subscribe(form.AttackLogButtonClickEvent, AttackLogButtonClickHandler);
            Subscribe(form.DefenceLogButtonClickEvent, DefenceLogButtonClickHandler);
            Subscribe(form.ReplayEvent, ReplayButtonClickHandler);
            Subscribe(form.RevengeEvent, RevengeButtonClickHandler);
            Subscribe(form.ScanEvent, ScanHandler);
            Subscribe(form.ShareReplayEvent, ShareHandler);
            Subscribe(form.VisitEvent, VisitHandler);
            Subscribe(form.ViewSquadEvent, ViewSquadHandler);

            ScanAction action = new ScanAction();
            action.Execute(true); // запрашиваем новый скан только для того чтобы получить стоимость сканирования

            form.UpdateFame(ClassSingleton<LibModel>.get.Get("user", "stats", "fame"));
            // ScanCost is read as a value after the check run, so it must be set by the
            // Execute(true) call above.
            form.UpdateScanCost(action.ScanCost.Value);
        }
    }

    private void DefenceLogButtonClickHandler(UIEventArgs args)
    {
        HistoryMode = AttackHistoryMode.Defence;

        // The property setter has already reloaded the list if the mode changed; this step covers
        // a click on the already active mode.
        if (ClassSingleton<LibModel>.get.AttacksLoadingState != LoadingStateEnum.LOADED)
        {
            InitDefenceAttacksWithLoading();
        }
        else
        {
            InitDefenceAttacks();
        }
    }

    private void AttackLogButtonClickHandler(UIEventArgs args)
    {
        HistoryMode = AttackHistoryMode.Attack;

        if (ClassSingleton<LibModel>.get.AttacksByUsLoadingState != LoadingStateEnum.LOADED)
        {
            InitAttacksByUsWithLoading();
        }
        else
        {
            InitAttacksByUs();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(UIFormScanAndHistory).Name);
    }

    public override void RemoveAllForms()
    {
        this.CloseFormProxy<UIFormScanAndHistory>();
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    private void ViewSquadHandler(UIEventArgs args)
    {
        // The event argument must be a UIEventArgsWithObj carrying a SyncData.Attack; the squad id
        // is taken from that attack.
        SyncData.Attack attack = (args as UIEventArgsWithObj).param as SyncData.Attack;
        if(View.ActiveTool != null)
        {
            // Any existing child tool is removed first, and the squad view opens only if the
            // active tool's login check passes.
            RemoveChildTool(false);
            if(View.ActiveTool.OpenLoginCheck())
            {
                SquadInfoTool form = new SquadInfoTool(View, null, attack.squad_id, UIFormSquadInfo.Mode.View, UIFormSquadInfo.ContentType.Members);
                form.SetupTool();
                AddChildTool(form);
            }
        }
    }

    private void VisitHandler(UIEventArgs args)
    {
        SyncData.Attack attack = (args as UIEventArgsWithObj).param as SyncData.Attack;
        // For an attack made by us the defender is visited; otherwise the attacker is visited.
        Visit( attack.attacks_by_us ? attack.defender_uid : attack.attacker_uid, null, attack.is_bot);
    }

    private void ShareHandler(UIEventArgs args)
    {
        SyncData.Attack attack = (args as UIEventArgsWithObj).param as SyncData.Attack;

        if(attack == null)
            return;

        SocialAPI.ShareReplayParams param = new SocialAPI.ShareReplayParams();

        param.attacker_name = attack.attacker_name;
        param.defender_name = attack.defender_name;
        param.replay_ident = attack.ident;
        param.opponent_squad = attack.squad_name;
        param.opponent_squad_badge = attack.squad_badge;
        param.stars = attack.stars;
        // Fame uses fame_for_attacker for attacks made by us and fame for attacks against us.
        param.fame_count = attack.attacks_by_us ? attack.fame_for_attacker : attack.fame;
        param.is_attack = attack.attacks_by_us;
        param.damage_percent = attack.damage_percent;

        ShareReplayTool shareTool = new ShareReplayTool(View, param);
        shareTool.SetupTool();
        AddChildTool(shareTool);
    }

    private void ScanHandler(UIEventArgs args)
    {
        // A plain scan replaces any earlier action, so a later shield approval reruns this scan.
        _action = new ScanAction();
        ExecuteScanAction();
    }


    private void RevengeButtonClickHandler(UIEventArgs args)
    {
        UIEventArgsWithTwoObj param = args as UIEventArgsWithTwoObj;
        // param1 and param2 are cast directly to int as the replay id and replay day; other types
        // throw here.
        int replay_id = (int)param.param1;
        int replay_day = (int)param.param2;
        _action = new ScanAction(1, new RevengeT { replay_id = replay_id, replay_day = replay_day});
        ExecuteScanAction();
    }

    /// <summary>
    /// Shared by the scan, revenge and shield-approval paths; OnApproveScan reruns whichever action
    /// was stored last.
    /// </summary>
    ScanAction _action = null;

    /// <summary>
    /// With no stored action the tool destroys itself; otherwise the shield check is set to 0 and
    /// the same action runs again.
    /// </summary>
    private void OnApproveScan()
    {
        if(_action == null)
        {
            Destroy();
            return;
        }

        _action.SetCheckShield(0);
        ExecuteScanAction();
    }

    private void YesHandler(UIEventArgs args)
    {
        OnApproveScan();
    }

    /// <summary>
    /// Flow: the check run's error decides the path, which is to send the scan, ask about the
    /// shield, go through the resource prompts, or highlight the failing item.
    /// </summary>
    private void ExecuteScanAction()
    {
        string error = string.Empty;
        if (_action == null)
            return;

        error = _action.Execute(true);

        if(string.IsNullOrEmpty(error))
        {
            _action.Execute(false);

            ScanStarted(null);
        }
        else if(_action.ErrorCode( _action.GetFirstError()) == "you have active shield")
        {
            AddMessageBoxTool(true, SetupMessageBox, null, YesHandler, null, null, true);
        }
        else if(_action.ErrorCode( _action.GetFirstError()) == "insufficient_resource")
        {
            // ScanStarted is passed as the callback, to run once the prompts have been handled.
            ExecuteActionWithChecksAndPrompts(_action, new CallbackObject(ScanStarted));
        }
        else
        {
            HighlightWithDialog(_action);

			// The text message appears only when the highlight left no target, meaning the class
			// id is negative or the action is empty.
			if (View.HighlightClassId < 0 || string.IsNullOrEmpty(View.HighlightAction))
				ShowMessage(error, MessageDetailsType.Normal);
		}
    }

    private void SetupMessageBox(UIFormProxy proxy, UIEventArgs args)
    {
        UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
        if (form != null)
        {
            // Builds a Yes/No/Close box; Yes is wired to YesHandler, which reruns the scan with
            // the shield check set to 0.
            form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNoClose, GlobalConstants.DialogStrings.AreYouSure, GlobalConstants.DialogStrings.LoseActiveShield, null, null, UIFormMessageBox.WindowMode.Normal, ResourceType.none, null, false);
        }
    }

    private void ScanStarted(System.Object param)
    {
        // Runs only after a scan has been sent: it records stats, switches to scan music and blurs
        // the screen with the scanning text.
        MonoSingleton<StatUtils>.get.scanStarted();
        MonoSingleton<MusicManager>.get.StartScanMusic();
        MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Scanning, false, true, true);
    }

    private void ReplayButtonClickHandler(UIEventArgs args)
    {
        // param1 is the replay id, param2 the replay day and param3 the attack flag; each is cast
        // directly.
        UIEventArgsWithThreeObj param = args as UIEventArgsWithThreeObj;
        int replay_id = (int)param.param1;
        int replay_day = (int)param.param2;
        bool is_attack = (bool)param.param3;
        ReplayAction action = new ReplayAction(replay_id, replay_day, is_attack);
        action.Execute(false);
        MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, false, true, false);
        // The tool is destroyed right after the replay request, with the loading blur left on
        // screen.
        Destroy();
    }

    private void KillDefenceAttacksLoadingJob()
    {
        // kill is called only when a job was ever created; the field keeps pointing to the killed
        // job afterwards.
        if(_checkAttacksLoadedJob != null)
            _checkAttacksLoadedJob.kill();
    }

    private void KillAttacksByUsLoadingJob()
    {
        if(_checkAttacksByUsLoadedJob != null)
            _checkAttacksByUsLoadedJob.kill();
    }

    private void OnCloseLastAttacks(UIEventArgs args)
    {
        // Both polls are stopped before Destroy so neither one fills the list after the tool is
        // gone.
        KillDefenceAttacksLoadingJob();
        KillAttacksByUsLoadingJob();

        Destroy();
    }

    /// <summary>
    /// Static, so reopening the tool starts in the last chosen mode.
    /// </summary>
    static AttackHistoryMode _historyMode;
}
