/*
 * Drives the city screen: it registers and fills the HUD button forms, turns taps on map objects,
 * resource bubbles and buttons into resource collection or child tools, and keeps the quest and
 * achievement lists in step with the LibModel data. Initialize subscribes the handlers to view,
 * camera, quest, inbox, chat and app events, and UnsubscribeToEvents and Destroy remove them and
 * kill the running jobs. InitTasks builds _allQuests, _quests, _campaignQuests and
 * _socialAchievementQuests once. OnQuestStarted, OnQuestFinished and UpdateAchievementAfterReward
 * then patch and re-sort those same lists. Periodic work such as collector bubbles, squad request
 * timers and beginner highlights runs from BuilderTimerHandler on tick counters, and the
 * recommended-achievement button appears through a delayed coroutine job. After ObjTouchedHandler
 * or BubbleHitHandler handles a tap, they set doNotProcessNext, and the next OnRaycastHit call is
 * then dropped once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hijack;
using static SyncData;
using UnityEngine;

/// <summary>
/// Логика обработки действий по нажатию на кнопки в городе. То есть это специфичная логика когда игрок в городе.
/// Не базовая логика, которая будет использоваться везде.
/// </summary>
public class MainBuilderTool : ToolBase
{
    public enum BTN_VISUAL_GREY_STATE_ENUM
    {
        DEFAULT_STATE,
        GREY_STATE
    }

    /// <summary>
    /// Counts BuilderTimerHandler ticks: once _kickedFromSquadProcessed is set, it is cleared on
    /// the 11th tick (the counter must exceed 10), and only then can the kicked-out message show
    /// again. ObjTouchedHandler also uses this value as the number of quick ship taps that leads to
    /// ShowDeckControl.
    /// </summary>
    private const int RESET_KICKED_FLAG_FREQUENCY = 10;
    /// <summary>
    /// Collector bubbles are rechecked when the tick counter exceeds this value, which is every 6th
    /// BuilderTimerHandler tick, because the counter returns to 0 after each check.
    /// </summary>
    private const int UPDATE_COLLECT_BUBBLE_FREQUENCY = 5;
    /// <summary>
    /// While the player is in a squad, UpdateRequestNow resets request costs on every 6th tick. The
    /// reinforcement countdown labels still update on every tick.
    /// </summary>
    private const int REQUEST_CHECK_FREQ = 5;

    /// <summary>
    /// Key in ExecuteData.Params for a delay in seconds. CheckAndExecuteData casts it to float, and
    /// any value above zero defers the call to a coroutine.
    /// </summary>
    public const string DELAY_PARAM_NAME = "delay";
    public const float DEFAULT_DELAY = 0.5f;

    /// <summary>
    /// Equal to the name of the private BuildHarvesterJimCall method below. CheckAndExecuteData
    /// hands ExecuteData.MethodName to InvokeMethod, so this string and the method name must change
    /// together.
    /// </summary>
    public const string OPEN_HARVESTER_JIM_CALL = "BuildHarvesterJimCall";

    /// <summary>
    /// Params key that BuildHarvesterJimCall reads. It holds the recommended achievement id as a
    /// string, and an empty or missing value makes that call do nothing.
    /// </summary>
    public const string ASTEROID_RECOMMENDED_ACH_PARAM_NAME = "asteroid_ach";

    /// <summary>
    /// Equal to the name of OpenArmyShopCategory, which takes the params dictionary that
    /// InvokeMethod passes and ignores it.
    /// </summary>
    public const string OPEN_ARMY_SHOP_METHOD = "OpenArmyShopCategory";

    /// <summary>
    /// Equal to the name of BuySpiceHandlerWithParams, which opens the Supply shop category
    /// whatever params arrive.
    /// </summary>
    public const string OPEN_BUY_SPICE_SHOP_METHOD = "BuySpiceHandlerWithParams";

    /// <summary>
    /// Set by ShowGPConnectionForm and cleared by CloseGPConnectionForm. AddChildTool always clears
    /// it, so OnChildRemoved reopens the dialog only when ShowGPConnectionForm ran after the most
    /// recent child was added.
    /// </summary>
    private bool _shouldRestoreGPConnectionForm;

    /// <summary>
    /// Id of the recommended achievement whose dialog the player last opened, or -1 before any.
    /// CheckJimCall and JimCallingRoutine compare against it, so the button does not come back for
    /// that same quest.
    /// </summary>
    private int _lastRecommendedIdClicked = -1;
    /// <summary>
    /// Coroutine job running JimCallingRoutine. JimCall will not start a second one while it runs,
    /// and both KillJimCall and Destroy kill it.
    /// </summary>
    private Job _jimCallingJob;

    /// <summary>
    /// Keeps the kicked-out message to one per kick. KickedFromSquadHandler sets it, and the
    /// BuilderTimerHandler tick counter clears it later.
    /// </summary>
    private bool _kickedFromSquadProcessed;

    /// <summary>
    /// Unread squad chat messages shown on the squad button. NewChatMessageHandler and
    /// GetNewMessages add to it, and ResetNewSquadMessages returns it to zero.
    /// </summary>
    private int _newMessages;
    /// <summary>
    /// Badge count on the tasks button. CheckUnrewardedAchievements recomputes it from _allQuests,
    /// and IncrementUnrewardedAchievements raises it by one when an achievement finishes.
    /// </summary>
    private int _achievementsWaitingForReward;
    /// <summary>
    /// Badge count on the earn-redmins button. CheckUnrewardedSocialAchievements recomputes it, and
    /// IncrementUnrewardedSocialAchievements raises it by one when an earn_redmin quest finishes
    /// unrewarded.
    /// </summary>
    private int _socialAchievementsWaitingForReward;

    private int _resetKickedFlagCounter;
    private int _updateCollectBubbleCounter;
    private int _requestLastCheckCounter;

    /// <summary>
    /// Job for CheckCollectorsRoutine. CheckCollectBubbles starts a new one only when none is
    /// running, so ticks that overlap a pass do not stack up.
    /// </summary>
    private Job _checkCollectBubbles;

    /// <summary>
    /// realtimeSinceStartup of the last object touch. Any gap longer than one second resets
    /// _shipClickedCounter, so only rapid consecutive ship taps add up.
    /// </summary>
    private float _lastObjTouch;
    private int _shipClickedCounter;

    /// <summary>
    /// Every quest from the config that has details, is not tutorial or star_bonus, and passes
    /// FilterQuest. Quest callbacks search this list by id to update status and progress.
    /// </summary>
    private List<QuestDetails> _allQuests = new List<QuestDetails>();
    /// <summary>
    /// The list TaskManagerTool receives. It holds started regular quests that exist in the model,
    /// plus one active tier per achievement name. After AddAchievementsCompleteInfo it also has the
    /// synthetic star-summary entry at index 0.
    /// </summary>
    private List<QuestDetails> _quests = new List<QuestDetails>();
    /// <summary>
    /// Every campaign quest in config enumeration order, including ones not yet started.
    /// _campaignQuestIndex points into this list.
    /// </summary>
    private List<QuestDetails> _campaignQuests = new List<QuestDetails>();
    /// <summary>
    /// Earn_redmin quests that EarnRedminsTool shows. New ones are inserted at the front and then
    /// re-sorted by SortSocialAchievements. Rewarded non-repeatable entries are removed.
    /// </summary>
    private List<QuestDetails> _socialAchievementQuests = new List<QuestDetails>();
    /// <summary>
    /// Achievement and earn_redmin quests grouped by their localized Name. Each list holds the
    /// tiers of one achievement, and GetActiveAchievement picks the tier to display.
    /// </summary>
    private Dictionary<string, List<QuestDetails>> _achievementsByName = new Dictionary<string, List<QuestDetails>>();
    /// <summary>
    /// Index in _campaignQuests of the started campaign quest with the highest Mission, or -1 when
    /// none has been seen.
    /// </summary>
    private int _campaignQuestIndex = -1;
    /// <summary>
    /// Set after a touch or bubble hit has been handled. The next OnRaycastHit clears it and
    /// returns without acting. ObjTouchedHandler also ignores touches while it is set.
    /// </summary>
    private bool doNotProcessNext;
    /// <summary>
    /// Sum of earned stars across achievement groups, for the progress bar. InitTasks counts Stars
    /// for finished active tiers and PreviousStars for others, and OnQuestFinished adds the Stars
    /// of each newly finished tier.
    /// </summary>
    private int _currentTotalAchievementsStars;
    /// <summary>
    /// Sum of MaxStars over all non-social achievement groups, computed once in InitTasks.
    /// </summary>
    private int _totalAchievementsStars;
    private bool _tasksInited;
    /// <summary>
    /// Pooled highlight plane under the object the pointer rests on. It must go back through
    /// ReturnObjectSelectionPlaneToPool before another one is created.
    /// </summary>
    private SelectionData _objectSelectionPlane;

    /// <summary>
    /// Pending by-name call, set from outside this class. It is static, so it does not depend on
    /// which tool instance runs it. CheckAndExecuteData consumes it and sets it back to null.
    /// </summary>
    public static ExecuteData Data;

    /// <summary>
    /// Job for ExecuteDataWithDelay. Destroy kills it, so a delayed call does not run after the
    /// tool is gone.
    /// </summary>
    private Job _executeDataWithDelayJob;

    public MainBuilderTool(MapView view)
        : base(view)
    {
    }

    /// <summary>
    /// Joins the chat server room for the player's squad, or switches to it. It does nothing when
    /// SmartFoxManager has no instance or the player has no squad.
    /// </summary>
    private void ConnectToSquad()
    {
        if (!MonoSingleton<SmartFoxManager>.isInstantinated || !ClassSingleton<LibModel>.@get.IsInSquad)
            return;
        zalleZo.Debug(this, "Connecting to squad");
        MonoSingleton<SmartFoxManager>.@get.ConnectToSFOrChangeSquadRoom(ClassSingleton<LibModel>.@get.squadId);
    }

    private void InitLastAttacksForm()
    {
        // The attacks form only opens over a bare city: it returns when another child tool is
        // already open or when there are no attacks.
        if (ChildTool != null || ClassSingleton<LibModel>.@get.Attacks == null) return;

        var showAttacksForm = false;
        // One attack that is both unseen and not first_shown is enough, so the loop stops at the
        // first match.
        for (var i = 0; i < ClassSingleton<LibModel>.@get.Attacks.Length; i++)
            if (!ClassSingleton<LibModel>.@get.Attacks[i].seen && !ClassSingleton<LibModel>.@get.Attacks[i].first_shown)
            {
                showAttacksForm = true;
                break;
            }

        if (!showAttacksForm) return;
        var lastAttacksTool = new LastAttacksTool(View);
        lastAttacksTool.SetupTool();
        AddChildTool(lastAttacksTool);
    }
    /// <summary>
    /// Each new child tool first resets the zoom buttons and, after it is added, closes the GP
    /// connection dialog and clears its restore flag.
    /// </summary>
    public override void AddChildTool(ToolBase nextTool)
    {
        ResetWebSettingsButtons();
        base.AddChildTool(nextTool);
        CloseGPConnectionForm();
    }

    private void ResetWebSettingsButtons()
    {
        // SetupUIForm runs the delegate with the form proxy. The null check covers the case where
        // the form instance does not exist.
        SetupUIForm<UIFormWebSettingsButtons>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormWebSettingsButtons form = p.GetFormInstance<UIFormWebSettingsButtons>();
            if (form != null)
            {
                form.ResetZoomButtons();
            }
        });
    }

    protected override void OnChildRemoved()
    {
        // The restore check runs before base.OnChildRemoved, so the dialog is requested before the
        // base class finishes removing the child.
        if (_shouldRestoreGPConnectionForm)
        {
            ShowGPConnectionForm();
        }
        base.OnChildRemoved();
    }

    public void ShowGPConnectionForm()
    {
        // Once the "GPShowed" preference key exists, the connection dialog is never requested
        // again, and the restore flag stays as it was.
        if (PlayerPrefsManager.HasKey("GPShowed"))
        {
            return;
        }
        // Setting the flag first lets OnChildRemoved request the dialog again if a child tool
        // hides it now and later closes.
        _shouldRestoreGPConnectionForm = true;
        MonoSingleton<SocialConnectionHelper>.@get.CheckConnection(SocialType.gc_invite);
        MonoSingleton<SocialConnectionHelper>.@get.ShowConnectionDialogIfNeeded();
    }

    private void CloseGPConnectionForm()
    {
        // Clears the flag before resetting the helper, so closing the dialog here also stops
        // OnChildRemoved from reopening it.
        _shouldRestoreGPConnectionForm = false;
        MonoSingleton<SocialConnectionHelper>.@get.Reset();
    }
    /// <summary>
    /// Уничтожить инструмент.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        // Returns when destruction is already under way or the App singleton is gone or quitting,
        // because every step below goes through View and App-owned singletons.
        if (_isDestroying || !MonoSingleton<App>.isInstantinated || MonoSingleton<App>.@get.isQuit)
            return;
        View.ResetHighlightClassAndAction();

        // The three jobs are killed before base.Destroy, so their coroutines stop before the tool
        // is torn down.
        JobHelper.kill_job(_jimCallingJob);
        JobHelper.kill_job(_checkCollectBubbles);
        JobHelper.kill_job(_executeDataWithDelayJob);
        if (MonoSingleton<SocialConnectionHelper>.isInstantinated)
        {
            MonoSingleton<SocialConnectionHelper>.@get.Reset();
        }
        // Per-object touch and bubble handlers are removed here and not in UnsubscribeToEvents.
        // The pooled selection plane is returned before the base teardown.
        ClearAllMessages();
        UnsubscribeToHitsEvents();
        ReturnObjectSelectionPlaneToPool();
        base.Destroy(stopAllJobs);
    }

    public void UpdateFormPlayer()
    {
        SetupUIForm<UIFormPlayer>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormPlayer form = p.GetFormInstance<UIFormPlayer>();
            if (form != null)
            {
                // Reads the level table for the current level and for the level below it. The exp
                // values become the two bounds of the experience bar.
                var prevComonly = LibProcessor.GetConfigLevelsByCode(MonoSingleton<UserInfo>.@get.level);
                var prevThenNext = LibProcessor.GetConfigLevelsByCode(MonoSingleton<UserInfo>.@get.level - 1);

                var prevLevel = 0;
                var prevThenNextLevel = 0;
                // A missing config entry leaves its bound at 0. For example, at level 1 no entry
                // may exist for level 0, so prevThenNextLevel stays 0.
                if (prevThenNext != null) prevThenNextLevel = (int)prevThenNext["exp"];
                if (prevComonly != null) prevLevel = (int)prevComonly["exp"];

                form.SetupFormValues(UIFormPlayer.Mode.Normal, prevLevel, prevThenNextLevel, MonoSingleton<UserInfo>.@get.experience, MonoSingleton<UserInfo>.@get.level, MonoSingleton<UserInfo>.@get.fame, MonoSingleton<UserInfo>.@get.userName);
                form.UpdateWidgets();
            }
        });
    }

    public void UpdateFormPlayerPlayerName()
    {
        SetupUIForm<UIFormPlayer>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormPlayer form = p.GetFormInstance<UIFormPlayer>();
            if (form != null)
            {
                form.UpdatePlayerName();
            }
        });
    }

    public void DecrementShopCounter()
    {
        // _totalNumberOfAvailableShopBuildings is inherited state. Each change refreshes the shop
        // badge at once through UpdateShopCounter.
        _totalNumberOfAvailableShopBuildings--;
        UpdateShopCounter();
    }

    public void IncrementShopCounter()
    {
        _totalNumberOfAvailableShopBuildings++;
        UpdateShopCounter();
    }

    public override void SetupTool()
    {
        // base.SetupTool runs first, then the collectors get staggered counters before the first
        // bubble pass, so InitCollectors must stay ahead of CheckCollectBubbles.
        base.SetupTool();
        InitCollectors();
        CheckCollectBubbles();
        //выставляем надписи в магазине
        View.UpdateShopCounters();
        //начинаем работать с квестом на старте.
        ExecuteQuestOnStart();

        ConnectToSquad();
        
        // Called directly to count unread squad chat from any history already loaded before this
        // tool subscribed to onHistoryLoaded.
        HistoryLoadedHandler();
        
        UpdateUnitsReinforceIndicatorAndButton();

        UpdateShipReinforceIndicatorAndButton();

        JimCall();

        // HasNewSquadwarEvents decides whether the squad war button starts with an exclamation
        // mark. ShowExclamationOnSquadWarButton then saves the latest squad war event mark.
        ShowExclamationOnSquadWarButton(HasNewSquadwarEvents());

        // Replays are fetched only when the TV feature flag equals 1, for the player's command
        // center level. The result arrives in ReplaysFetchedHandler.
        if (ConfigConstants.gc_tv == 1)
            MonoSingleton<TVHelper>.@get.FetchReplays(ClassSingleton<LibProcessor>.@get.cc_level());
    }

    public void JimCall()
    {
        // Only one delayed routine runs at a time. Calls made while it waits are ignored, and that
        // routine re-reads the recommendation when its wait ends.
        if (JobHelper.is_running(_jimCallingJob)) return;
        // A jim_call_delay of 0 in the config turns the recommended button feature off, and before
        // the tutorial is done it never starts.
        if (!ClassSingleton<LibModel>.@get.TutorialCompleted() || ConfigConstants.jim_call_delay == 0) return;

        // With nothing to recommend, the button is closed at once and no job starts.
        if (GetRecommendedAchievement() == null)
        {
            CloseUIForm<UIFormRecommendAchButton>();
            return;
        }
        _jimCallingJob = new Job(JimCallingRoutine());
    }

    internal void CheckJimCall()
    {
        // Only players at level 4 or below who finished the tutorial get this recheck. For higher
        // levels a visible button stays until KillJimCall or the next JimCallingRoutine decides.
        if (!MonoSingleton<UserInfo>.isInstantinated || MonoSingleton<UserInfo>.@get.level > 4 ||
            !ClassSingleton<LibModel>.isInstantinated || !ClassSingleton<LibModel>.@get.TutorialCompleted())
            return;

        var recommendedButton = GetForm<UIFormRecommendAchButton>();
        if (recommendedButton == null || !recommendedButton.gameObject.activeSelf) return;

        var quest = GetRecommendedAchievement();
        // Same four tests as at the end of JimCallingRoutine: no recommendation, no dialog config,
        // the quest the player already opened, or an action that cannot be done now each hide the
        // button.
        if (quest == null || LibProcessor.GetConfigRecAchDialogByCode(quest.Id) == null || _lastRecommendedIdClicked == quest.Id || !RecommendedActionCanBeDone(quest.Id))
            CloseUIForm<UIFormRecommendAchButton>();
    }

    public void KillJimCall()
    {
        CloseUIForm<UIFormRecommendAchButton>();
        JobHelper.kill_job(_jimCallingJob);
    }

    private QuestDetails GetRecommendedAchievement()
    {
        // Ids under recommended_ach_dialogs/force_recommended_ids are tried in config order, and
        // the first that resolves to a usable quest wins.
        var recommendedIds = MonoSingleton<Config>.@get.Value<string[]>(new[] { "recommended_ach_dialogs", "force_recommended_ids" });
        if (recommendedIds != null)
        {
            for (int i = 0; i < recommendedIds.Length; i++)
            {
                var id = recommendedIds[i];
                var q = FindRecommendedAchievementById(id);
                if (q != null)
                {
                    return q;
                }
            }
        }
        // Fallback: the first started quest in _quests that SortAchievements flagged
        // IsRecommended.
        return _quests.Find(q => q.IsRecommended && q.Status == QuestStatus.Started);
    }

    private QuestDetails FindRecommendedAchievementById(string id, bool dontCheckQuestStatus = false)
    {
        // A dialog config with check_if_not_rewarded lets a quest that is finished but unrewarded
        // still count, besides started ones.
        var checkIfNotRewarded = false;
        var configRecDialog = LibProcessor.GetConfigRecAchDialogByCode(id);
        if (configRecDialog != null)
        {
            checkIfNotRewarded = (bool)configRecDialog.GetValueOrDefault("check_if_not_rewarded", false);
        }
        // The match compares the quest's Id as a string with the config id. With
        // dontCheckQuestStatus true, any status matches.
        var quest = _allQuests.Find(q => q.Id.ToString() == id &&
                                         (q.Status == QuestStatus.Started || (checkIfNotRewarded && q.Status == QuestStatus.Finished && !q.Rewarded) || dontCheckQuestStatus == true));
        // show_once quests qualify only while the preference key rec_<id> is absent, for example
        // rec_1203 for id "1203". This test also applies when dontCheckQuestStatus is true, while
        // the doability test below is then skipped.
        if (quest != null && (!quest.show_once || !PlayerPrefsManager.HasKey(string.Format("rec_{0}", id))) &&
            (RecommendedActionCanBeDone(quest.Id) || dontCheckQuestStatus))
        {
            return quest;
        }
        return null;
    }

    private IEnumerator JimCallingRoutine()
    {
        // While benchmark results are waiting to be shown the routine ends at once, because
        // AddForm shows the benchmark form in that case.
        if (HasBenchmarkResults()) yield break;

        var startedAt = Time.realtimeSinceStartup;
        // Waits at least jim_call_delay seconds of real time, and keeps waiting while a tutorial
        // dialog tool is the child or the chat form is not hidden, checking once per frame.
        while (Time.realtimeSinceStartup - startedAt < ConfigConstants.jim_call_delay || ChildTool is TutorialDialogsTool || View != null && View.ChatTool != null && View.ChatTool.FormMode != UIFormChat.FormMode.Hidden)
        {
            yield return null;
        }

        // The recommendation is read again after the wait, because quests may have started,
        // finished or been clicked in the meantime.
        var quest = GetRecommendedAchievement();
        if (quest == null || LibProcessor.GetConfigRecAchDialogByCode(quest.Id) == null || _lastRecommendedIdClicked == quest.Id || !RecommendedActionCanBeDone(quest.Id))
        {
            CloseUIForm<UIFormRecommendAchButton>();
            yield break;
        }

        // Only this routine shows the recommended button. AddForm registers it but never shows it.
        var proxy = GetFormProxy<UIFormRecommendAchButton>();
        proxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
        MapView.PlaySound2D("gui", "new_mission");
    }

    private bool RecommendedActionCanBeDone(int recommendedId)
    {
        // Without a dialog config for the id, the recommendation counts as not doable.
        var configRecDialog = LibProcessor.GetConfigRecAchDialogByCode(recommendedId);
        if (configRecDialog == null) return false;
        var arrowClassId = (int)configRecDialog.GetValueOrDefault("arrow_class_id", -1);
        var arrowAction = configRecDialog.GetValueOrDefault("arrow_action", string.Empty).ToString();
        var moveToObj = (bool)configRecDialog.GetValueOrDefault("move_to_obj", true);

        // Build advice applies to every arrow class except 51100. The first shop item of that
        // class found in any category is used.
        if (arrowClassId != 51100 && arrowAction == "build")
        {
            InitShopForm();
            ShopItemDetails item = null;
            // shopItems is filled by InitShopForm, so the call above must come before this lookup.
            // Categories with null lists are skipped.
            foreach (var sItem in shopItems)
            {
                if (sItem.Value == null) continue;
                item = sItem.Value.Find(i => i.ItemClass == arrowClassId);
                if (item != null)
                {
                    break;
                }
            }
            if (item != null)
            {
                // The BuildAction gets the next free object id and a 0,0 offset. An empty or null
                // error string means the building can be placed.
                const int offset = 0;
                var action = new BuildAction(item.ItemCode, View.LastObjectId + 1, offset, offset, View.LastObjectId + 1);
                var error = action.Execute();
                return string.IsNullOrEmpty(error);
            }
        }
        else if (moveToObj && arrowAction == "upgrade")
        {
            // SearchObjectToHighlight changes the view's highlight target as a side effect, so the
            // current targets are kept and put back afterwards.
            var prevTargetObj = View.TargetMapObj;
            var prevObj = View.TargetObj;
            View.SearchObjectToHighlight(arrowClassId, arrowAction, true, (bool)configRecDialog.GetValueOrDefault("max_level", false));
            if (View.TargetMapObj != null)
            {
                var fo = View.TargetMapObj as FactoryBuilderMapObject;
                UpgradeAction action;
                // Factories that have a research center attached are judged by upgrading the
                // research center, not the factory itself.
                if (fo != null && fo.ResearchCenter != null)
                {
                    action = new UpgradeAction(fo.ResearchCenter.Code, fo.ResearchCenter.State, fo.ResearchCenter.ObjectId);
                }
                else
                {
                    action = new UpgradeAction(View.TargetMapObj.Code, View.TargetMapObj.State, View.TargetMapObj.ObjectId);
                }
                // The previous highlight is restored before the action runs, so the check leaves
                // no visible highlight behind.
                View.SetHighlightObj(prevObj, prevTargetObj);
                var error = action.Execute();
                return string.IsNullOrEmpty(error);
            }
            View.SetHighlightObj(prevObj, prevTargetObj);
        }

        // Every other combination, including build advice for class 51100, upgrade advice with
        // move_to_obj false, and a build item that is not found, counts as doable.
        return true;
    }

    public override void AddForm(string type)
    {
        // During a tutorial that starts with a flight, the HUD forms are registered and set up but
        // stay hidden, and IntroCompletedHandler shows them later.
        var disable = !ClassSingleton<LibModel>.@get.TutorialCompleted() && ClassSingleton<LibModel>.@get.FlyOnStart();

        // Each branch fetches the shared proxy, registers it with this tool, runs its Setup
        // callback with no args (not modal), and shows it on the main canvas unless disabled.
        if (type == typeof (UIFormResources).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormResources));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormResources>(SetupFormResources, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormShield).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormShield));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormShield>(SetupFormShield, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormUnitsLimit).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormUnitsLimit));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormUnitsLimit>(SetupFormUnitsLimit, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormShopButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormShopButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormShopButton>(SetupFormShopButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormBattleButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormBattleButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormBattleButton>(SetupFormBattleButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormPlayer).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormPlayer));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormPlayer>(SetupFormPlayer, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormTVButton).Name)
        {
            // With the TV feature flag at 0 the TV button is not even registered.
            if (ConfigConstants.gc_tv == 0) return;
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormTVButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormTVButton>(SetupFormTVButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormTasksButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormTasksButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormTasksButton>(SetupFormTaskButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormRanksButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormRanksButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormRanksButton>(SetupFormRanksButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof (UIFormEarnRedminsButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormEarnRedminsButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormEarnRedminsButton>(SetupFormEarnRedminsButton, null, false, false);
            if (!disable)
            {
                // The earn-redmins button's visibility depends on command center level, so
                // CheckEarnRedminGUIButton decides it and no plain show is made.
                CheckEarnRedminGUIButton();
            }
        }
        else if (type == typeof (UIFormSettingsButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSettingsButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormSettingsButton>(SetupFormSettingsButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof(UIFormRecommendAchButton).Name)
        {
            // Registered and set up but not shown; JimCallingRoutine shows it once a
            // recommendation qualifies.
            var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormRecommendAchButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormRecommendAchButton>(SetupFormRecommendAchButton, null, false, false);
        }
        else if (type == typeof(UIFormSquadButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormSquadButton>(SetupFormSquadButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof(UIFormWebSettingsButtons).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormWebSettingsButtons));
            AddFormProxy(prxy);
            // This form has no custom setup callback and gets the proxy's own SetupForm.
            prxy.SetupForm();
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof(UIFormInboxButton).Name)
        {
            var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormInboxButton));
            AddFormProxy(prxy);
            SetupUIFormAndSetModal<UIFormInboxButton>(SetupFormInboxButton, null, false, false);
            if (!disable)
            {
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
            }
        }
        else if (type == typeof(UIFormSkipTutorial).Name)
        {
            // The skip button exists only when tutor_version is not 1 and the tutorial is not
            // complete. It is registered here, and SetupAndShowFormSkipTutorial shows it.
            if (ConfigConstants.tutor_version == 1 || ClassSingleton<LibModel>.@get.TutorialCompleted()) return;
            var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSkipTutorial));
            AddFormProxy(prxy);
            prxy.SetupForm();
        }
        else if (type == typeof(UIFormTStoreButton).Name)
        {
            // The TStore button appears only after the tutorial and is shown regardless of the
            // disable flag.
            if (ClassSingleton<LibModel>.@get.TutorialCompleted())
            {
                var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormTStoreButton));
                AddFormProxy(prxy);
                SetupUIFormAndSetModal<UIFormTStoreButton>(SetupFormTStoreButton, null, false, false);
                prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);    
            }
        }
        else if (type == typeof(UIFormBenchmarkResults).Name && HasBenchmarkResults())
        {
			// In benchmark URL mode the app quits as soon as results exist, instead of showing
			// them.
			if(MonoSingleton<URLSchemeManager>.@get.BENCHMARK)
			{
				Application.Quit();
				return;
			}
            var prxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormBenchmarkResults));
            AddFormProxy(prxy);
            // The results list travels as the event param, and SetupFormBenchmarkResults reads it
            // back with GetParamT.
            SetupUIFormAndSetModal<UIFormBenchmarkResults>(SetupFormBenchmarkResults, new UIEventArgsWithObj(null, MonoSingleton<App>.@get.BenchmarkResults), false, false);
            prxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
        }
    }

    private bool HasBenchmarkResults()
    {
        // True only after the tutorial, with the App present and a non-empty results list. Both
        // AddForm and JimCallingRoutine depend on it.
        return ClassSingleton<LibModel>.@get.TutorialCompleted() && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.@get.BenchmarkResults != null 
            && MonoSingleton<App>.@get.BenchmarkResults.Count > 0;
    }

    public override void AddAllForms()
    {
        // Adds fifteen forms. UIFormWebSettingsButtons, UIFormSkipTutorial and UIFormTStoreButton
        // need their own AddForm calls, although RemoveAllForms closes all eighteen.
        AddForm(typeof(UIFormResources).Name);
        AddForm(typeof(UIFormShopButton).Name);
        AddForm(typeof(UIFormBattleButton).Name);
        AddForm(typeof(UIFormPlayer).Name);
        AddForm(typeof(UIFormTVButton).Name);
        AddForm(typeof(UIFormTasksButton).Name);
        AddForm(typeof(UIFormShield).Name);
        AddForm(typeof(UIFormRanksButton).Name);
        AddForm(typeof(UIFormRecommendAchButton).Name);
        AddForm(typeof(UIFormSettingsButton).Name);
        AddForm(typeof(UIFormUnitsLimit).Name);
        AddForm(typeof(UIFormEarnRedminsButton).Name);
        AddForm(typeof(UIFormSquadButton).Name);
        AddForm(typeof(UIFormInboxButton).Name);
        AddForm(typeof(UIFormBenchmarkResults).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy<UIFormBattleButton>();
        CloseFormProxy<UIFormShopButton>();
        CloseFormProxy<UIFormResources>();
        CloseFormProxy<UIFormShield>();
        CloseFormProxy<UIFormUnitsLimit>();
        CloseFormProxy<UIFormTVButton>();
        CloseFormProxy<UIFormPlayer>();
        CloseFormProxy<UIFormTasksButton>();
        CloseFormProxy<UIFormRanksButton>();
        CloseFormProxy<UIFormSquadButton>();
        CloseFormProxy<UIFormEarnRedminsButton>();
        CloseFormProxy<UIFormWebSettingsButtons>();
        CloseFormProxy<UIFormSettingsButton>();
        CloseFormProxy<UIFormInboxButton>();
        CloseFormProxy<UIFormRecommendAchButton>();
        CloseFormProxy<UIFormSkipTutorial>();
        CloseFormProxy<UIFormBenchmarkResults>();
        CloseFormProxy<UIFormTStoreButton>();
    }

    private void SetupFormPlayer(UIFormProxy proxy, UIEventArgs param)
    {
        // Setup callbacks like this one get the form instance, return quietly if it is missing,
        // wire its events to handlers of this tool, and then refresh its contents.
        var fPL = proxy.GetFormInstance<UIFormPlayer>();
        if (fPL == null) return;
        // Both icons open the shared info popup handler. The event that fired decides which popup
        // appears.
        Subscribe(fPL.OnIconLvlClicked, ClickedForInfoPopupHandler);
        Subscribe(fPL.OnIconFameClicked, ClickedForInfoPopupHandler);
        fPL.ResetForm();
        // ResetForm clears the widgets, and UpdateFormPlayer refills them from the current
        // UserInfo values.
        UpdateFormPlayer();
    }

    private void SetupFormResources(UIFormProxy proxy, UIEventArgs param)
    {
        var fRS = proxy.GetFormInstance<UIFormResources>();
        if (fRS == null) return;
        Subscribe(fRS.OnBuySpiceEvent, BuySpiceHandlerInternal);
        Subscribe(fRS.OnMoreDronesEvent, OpenDronesCategoryHandler);
        Subscribe(fRS.OnMineralsInfoEvent, ClickedForInfoPopupHandler);
        Subscribe(fRS.OnUraniumInfoEvent, ClickedForInfoPopupHandler);
        Subscribe(fRS.OnGoldOreInfoEvent, ClickedForInfoPopupHandler);
        Subscribe(fRS.OnGemsInfoEvent, ClickedForInfoPopupHandler);
        Subscribe(fRS.OnDronesInfoEvent, ClickedForInfoPopupHandler);
        fRS.UpdateWidgets();
    }

    private void SetupFormTStoreButton(UIFormProxy proxy, UIEventArgs args)
    {
        var fTSTip = proxy.GetFormInstance<UIFormTStoreButton>();
        if (fTSTip == null) return;
        Subscribe(fTSTip.TStoreButtonClickEvent, OnTStoreButtonHandler);
    }

    private void SetupFormShield(UIFormProxy proxy, UIEventArgs param)
    {
        var fRS = proxy.GetFormInstance<UIFormShield>();
        if (fRS == null) return;
        Subscribe(fRS.OpenShieldEvent, OpenShieldHandler);
        Subscribe(fRS.OnShieldInfoEvent, ClickedForInfoPopupHandler);
        // CheckShieldTime fills the shield timer at once, without waiting for the first
        // BuilderTimerHandler tick, which calls it again each tick.
        CheckShieldTime();
    }

    private void SetupFormUnitsLimit(UIFormProxy proxy, UIEventArgs param)
    {
        var fUL = proxy.GetFormInstance<UIFormUnitsLimit>();
        if (fUL == null) return;
        Subscribe(fUL.ReinforceAllEvent, ReinforceAllClickHandler);
        Subscribe(fUL.EnergyReinforceAllEvent, EnergyReinforceAllClickHandler);
        Subscribe(fUL.ShipInfoEvent, ClickedForInfoPopupHandler);
        Subscribe(fUL.ArmyInfoEvent, ClickedForInfoPopupHandler);
        UpdateFormUnitsLimit();
    }

    private void SetupFormTaskButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormTasksButton>();
        if (button == null) return;
        Subscribe(button.TasksCallback, OnTasksHandler);
        // The counter starts at -1 until InitTasks and CheckUnrewardedAchievements compute the
        // real value.
        button.SetAchievementsCounter(-1);
        // The tasks and earn-redmins buttons both call InitTasks, and the _tasksInited guard makes
        // whichever runs second a no-op.
        InitTasks();
        CheckUnrewardedAchievements();
    }

    private void SetupFormRanksButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormRanksButton>();
        if (button == null) return;
        Subscribe(button.RanksCallback, OnRanks);
    }

    public void CheckEarnRedminGUIButton()
    {
        var showEarnRedmin = true;
        // Without a command center the button is shown. With one, it is hidden while the command
        // center level is below min_cc_level_to_view_earn_redmin_button, for example level 2
        // against a minimum of 3.
        if (View.CommandCenter != null)
        {
            var ccLvl = (int)View.CommandCenter.Properties.GetValueOrDefault("level", 0);
            if (ccLvl < ConfigConstants.min_cc_level_to_view_earn_redmin_button)
            {
                showEarnRedmin = false;
            }
        }
        var proxy = GetFormProxy<UIFormEarnRedminsButton>();
        // Returns when the proxy is not registered, for example before AddForm has added this
        // form.
        if (proxy == null) return;
        if (showEarnRedmin)
        {
            proxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
        }
        else
        {
            proxy.ShowOrHide(false, string.Empty);
        }
    }

    private void SetupFormEarnRedminsButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormEarnRedminsButton>();
        if (button == null) return;
        Subscribe(button.EarnRedminsCallback, OnEarnRedminsHandler);
        button.SetAchievementsCounter(-1);
        InitTasks();
        CheckUnrewardedSocialAchievements();
    }

    private void SetupFormBattleButton(UIFormProxy proxy, UIEventArgs param)
    {
        var fBMC = proxy.GetFormInstance<UIFormBattleButton>();
        if (fBMC == null) return;
        Subscribe(fBMC.BattleCallback, OnBattle);
        UpdateNewEventsOnGlobalMapCounter();
        UpdateBattleButton();
    }

    private void SetupFormSquadButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormSquadButton>();
        if (button == null) return;
        Subscribe(button.SquadCallback, OnSquadHandler);
        Subscribe(button.SquadWarCallback, SquadWarHandler);
        // The unread counter starts at 0 and then UpdateSquadButton sets the button colour and
        // squad war button from the squad state.
        button.UpdateSquadMessagesCounter(0);
        UpdateSquadButton();
    }

    private void SetupFormShopButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormShopButton>();
        if (button == null) return;
        Subscribe(button.ShopHandler, OnShop);
    }

    private void SetupFormTVButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormTVButton>();
        if (button == null) return;
        Subscribe(button.ButtonClickedEvent, OnTVButtonHandler);
    }

    private void SetupFormSettingsButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormSettingsButton>();
        if (button == null) return;
        Subscribe(button.OnSettings, OnSettings);
    }

    private void SetupFormInboxButton(UIFormProxy proxy, UIEventArgs param)
    {
        var button = proxy.GetFormInstance<UIFormInboxButton>();
        if (button == null) return;
        Subscribe(button.InboxCallback, OnInboxHandler);
        UpdateInboxCounter();
    }

    private void SetupFormRecommendAchButton(UIFormProxy proxy, UIEventArgs param)
    {
        var recommendedButton = proxy.GetFormInstance<UIFormRecommendAchButton>();
        if (recommendedButton == null) return;
        Subscribe(recommendedButton.Clicked, OnRecommendAchButtonClickedHandler);
    }

    private void SetupAndShowFormSkipTutorial()
    {
        var skipTutorialFormProxy = GetFormProxy<UIFormSkipTutorial>();
        if (skipTutorialFormProxy == null) return;
        SetupUIForm<UIFormSkipTutorial>(SetupFormFormSkipTutorial);
        skipTutorialFormProxy.ShowOrHide(true, GlobalConstants.UIFormsHoldersNames.MainCanvas);
    }

    private void SetupFormFormSkipTutorial(UIFormProxy proxy, UIEventArgs param)
    {
        var skipTutorialForm = proxy.GetFormInstance<UIFormSkipTutorial>();
        if (skipTutorialForm == null) return;
        Subscribe(skipTutorialForm.SkipTutorialEvent, SkipTutorialClickedHandler);
    }

    private void SquadWarHandler(UIEventArgs args)
    {
        // Nothing happens unless the player is in a squad and the squad's basic info is loaded.
        if (ClassSingleton<LibModel>.@get.IsInSquad && ClassSingleton<LibModel>.@get.OurSquadBasicInfo != null) {
            var isCommander = ClassSingleton<LibModel>.@get.OurSquadBasicInfo.role == SquadRoles.SquadCommander;
            var state = ClassSingleton<LibModel>.@get.OurSquadBasicInfo.squad_war_state;
            // In the idle state the exclamation is cleared. Only a commander gets a Yes button
            // carrying start_squad_war, and other members get an informational box whose param is
            // none.
            if (state == SyncData.SquadWarState.idle) {
                ShowExclamationOnSquadWarButton(false);
                if (isCommander)
                {
                    ShowMsgBoxForSquadWar(GlobalConstants.DialogStrings.AreYouReady, GlobalConstants.DialogStrings.SquadwarStartDescrCommander, GlobalConstants.DialogStrings.SquadwarStartBtn, SquadWarParam.start_squad_war);
                }
                else
                {
                    ShowMsgBoxForSquadWar(GlobalConstants.DialogStrings.AreYouReady, GlobalConstants.DialogStrings.SquadwarStartDescr, GlobalConstants.DialogStrings.Ok, SquadWarParam.none);
                }
            }
            else if (state == SyncData.SquadWarState.results)
            {
                var squadResultTool = new SquadWarResultsTool(View);
                squadResultTool.SetupTool();
                AddChildTool(squadResultTool);
            }
            else if (state == SyncData.SquadWarState.searching)
            {
                // Searching, results and active or preparing states each open their own screen.
                // Any other state does nothing.
                AddSquadOpponentSearchingTool();
            }
            else if (state == SyncData.SquadWarState.preparing || state == SyncData.SquadWarState.active)
            {
                SwitchToSquadWar();
            }
        }
    }

    private void AddSquadOpponentSearchingTool()
    {
        // RemoveChildTool(false) closes whatever child is open before the searching tool takes its
        // place.
        RemoveChildTool(false);
        var squadSearchTool = new SquadWarSearchingTool(View);
        squadSearchTool.SetupTool();
        AddChildTool(squadSearchTool);
    }

    private void SetupComingSoonMessageBox(UIFormProxy proxy, UIEventArgs args)
    {
        var messageBox = proxy.GetFormInstance<UIFormMessageBox>();
        if (messageBox == null) return;
        messageBox.SetMessage(UIFormMessageBox.ButtonsSetup.Yes, GlobalConstants.DialogStrings.Later, GlobalConstants.DialogStrings.ComingSoon);
        messageBox.SetupYesButtonText(GlobalConstants.DialogStrings.Ok);
    }

    private void ShowMsgBoxForSquadWar(string title, string msg, string button, SquadWarParam yesParam)
    {
        // The four values are packed in the order title, message, button text, Yes param.
        // SetupMessageBoxForSquadWar unpacks them in the same order, so both sides must agree.
        AddMessageBoxTool(true,
                setupCallback: SetupMessageBoxForSquadWar,
                setupCallbackArgs:
                    new UIEventArgsWithObjects(null, new object[]
                    {
                        title,
                        msg,
                        button,
                        yesParam
                    }),
                yesCallback: OnOkMessageBoxHandler,
                noCallback: CloseMessageBoxHandler,
                closeCallback: CloseMessageBoxHandler);
    }

    private void SetupMessageBoxForSquadWar(UIFormProxy proxy, UIEventArgs args)
    {
        string title, msg, button;
        SquadWarParam param;
        // Returns without configuring the box if the args do not unpack into the expected types.
        if (UIEventArgsWithObjects.GetMessageBoxArguments<SquadWarParam>(args, out title, out msg, out button, out param) == false) return;
        var messageBox = proxy.GetFormInstance<UIFormMessageBox>();
        if (messageBox == null) return;
        // The SquadWarParam goes into the box as its param, and OnOkMessageBoxHandler compares it
        // by string when Yes is pressed.
        messageBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose, title, msg, param);
        messageBox.SetupYesButtonText(button);
    }

    private void OnRecommendAchButtonClickedHandler(UIEventArgs args)
    {
        // Clears any highlight and stops the button and its job before opening the dialog, so the
        // button cannot reappear for the same tap.
        View.ResetHighlightClassAndAction();
        KillJimCall();
        var achievement = GetRecommendedAchievement();
        if (achievement == null)
        {
            return;            
        }
        // Remembering the id keeps this quest from bringing the button back through CheckJimCall
        // or JimCallingRoutine.
        _lastRecommendedIdClicked = achievement.Id;
        var tool = new RecommendedAchDialogsTool(View, achievement);
        tool.SetupTool();
        AddChildTool(tool);         
    }

    private IEnumerator ShowSkipTutorialForm()
    {
        // Waits 13 seconds of scaled game time, checking each frame, so a paused or slowed
        // timescale stretches the wait, then sets up and shows the skip-tutorial form.
        var startTime = Time.time;
        var targetTime = startTime + 13f;
        while (Time.time < targetTime)
        {
            yield return null;
        }
        SetupAndShowFormSkipTutorial();
    }

    private void OnTStoreButtonHandler(UIEventArgs args) {
        // The TStore box is a modal Yes/No. Only Yes has a handler, which opens the web view.
        AddMessageBoxTool(true, SetupTStoreButtonMessage, yesCallback: TStoreOkHandler);
    }

    private void SetupTStoreButtonMessage(UIFormProxy proxy, UIEventArgs args) {
        UIFormMessageBox mbox = proxy.GetFormInstance<UIFormMessageBox>();
        if (mbox == null) {
            zalleZo.Warn(this, "Proxy form is null");
            return;
        }

        mbox.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, GlobalConstants.FormTaskManagerConstants.OptionalButtonText, GlobalConstants.FormSettingsConstants.TStoreMesssageText);
    }

    private void TStoreOkHandler(UIEventArgs args) {
        var configurl = LibProcessor.GetConfigUrlsByName("settings");
        // The address comes from the "tstore" entry of the "settings" URL config and is formatted
        // with the current locale as {0}.
        var tstoreUrl = string.Format((string)configurl.GetValueOrDefault("tstore", "https://community.example/tstore"), MonoSingleton<App>.@get.GetCurrentLocaleNotSafe());
        if (!string.IsNullOrEmpty(tstoreUrl)) {
            Etcetera.showWebView(tstoreUrl);
        } else {
            zalleZo.Warn(this, "TStore url is empty");
        }
    }

    private void SkipTutorialClickedHandler(UIEventArgs args) {
        // Modal Yes/No confirmation. The box carries YesParam.SkipTutorial, and YesHandler checks
        // it before skipping.
        AddMessageBoxTool(true, SkipTutorialMsgBoxSetup, yesCallback: YesHandler);
    }

    private void SkipTutorialMsgBoxSetup(UIFormProxy proxy, UIEventArgs args)
    {
        var mbox = proxy.GetFormInstance<UIFormMessageBox>();
        if (mbox != null)
        {
            mbox.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo,
                GlobalConstants.DialogStrings.SkipTutorialTitle,
                GlobalConstants.DialogStrings.SkipTutorialQuestion,
                YesParam.SkipTutorial);
        }
    }

    private void YesHandler(UIEventArgs args)
    {
        
        var argsWihObj = args as UIEventArgsWithObj;
        var param = argsWihObj != null ? argsWihObj.param : null;
        // The param is compared by its string form, so any object whose ToString equals
        // "SkipTutorial" triggers the skip.
        if (param != null && param.ToString() == YesParam.SkipTutorial.ToString())
        {
            OnSkipTutorial();
        }
    }

    private void OnSkipTutorial()
    {
        SkipTutorial();
    }

    public void UpdateBattleButton()
    {
        SetupUIForm<UIFormBattleButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormBattleButton form = p.GetFormInstance<UIFormBattleButton>();
            if (form != null)
            {
                // ControlGrayState(false) always asks for the normal, non-grey look of the battle
                // button.
                form.ControlGrayState(false);
            }
        });
    }

    /// <summary>
    /// Set by UpdateSquadButton. It is false only when the squad build check fails with the command
    /// center level mismatch error.
    /// </summary>
    public bool SquadIsAvailable { get; private set; }

    public void UpdateSquadButton()
    {
        SetupUIForm<UIFormSquadButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            var tmpForm = p.GetFormInstance<UIFormSquadButton>();
            if (tmpForm != null)
            {

                // Once a squad building exists the squad is available, and the war button shows
                // only for members whose squad info is loaded.
                if (View.FindSquad() != null)
                {
                    if (ClassSingleton<LibModel>.@get.IsInSquad && 
                        ClassSingleton<LibModel>.@get.OurSquadBasicInfo != null) {
                        tmpForm.ShowSquadWarButton();
                     } else {
                        tmpForm.HideSquadWarButton();
                    }
                    SquadIsAvailable = true;
                    tmpForm.SetSquadButtonColor(false);
                    UpdateChatToolJoinSquadButton();
                }
                else
                {
                    tmpForm.HideSquadWarButton();
                    // Without a squad building, a build check at the next object id decides. Only
                    // the command center level mismatch greys the button, and other errors such as
                    // missing resources leave it available.
                    var error = CheckSquadAvailability();
                    if (string.IsNullOrEmpty(error.Result) || error.ErrorCode(error.GetFirstError()) != "command center upgrade level mismatch")
                    {
                        SquadIsAvailable = true;
                        tmpForm.SetSquadButtonColor(false);
                        UpdateChatToolJoinSquadButton();
                    }
                    else
                    {
                        SquadIsAvailable = false;
                        tmpForm.SetSquadButtonColor(true);
                        UpdateChatToolJoinSquadButton();
                    }
                }
            }
        });
    }

    private void UpdateChatToolJoinSquadButton()
    {
        // The chat tool's join-squad button follows SquadIsAvailable, so it is updated after that
        // property changes.
        if (View.ChatTool == null) return;
        View.ChatTool.UpdateJoinSquadButton();
    }

    public void RefreshSoundButton()
    {
    }

    private SquadTool GetSquadTool()
    {
        return FindToolInHierarchy<SquadTool>();
    }

    public void UpdateInboxCounter()
    {
        SetupUIForm<UIFormInboxButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormInboxButton form = p.GetFormInstance<UIFormInboxButton>();
            if (form != null)
            {
                // Counts inbox entries whose applied_at is later than the saved last-seen
                // timestamp. For example, a saved mark of 500 with entries at 400, 600 and 700
                // gives 2.
                var messages = 0;
                if (ClassSingleton<LibModel>.@get.InboxActions.Count > 0)
                {
                    var timestamp = LibModel.GetLastInboxTimeStamp();
                    List<InboxMessage> result = ClassSingleton<LibModel>.@get.InboxActions.FindAll(m => m.applied_at > timestamp);
                    if (result != null)
                    {
                        messages = result.Count;
                    }
                }
                form.UpdateMessagesCounter(messages);
            }
        });
    }

    public void ResetInboxCounterAndSave()
    {
        if (ClassSingleton<LibModel>.@get.InboxActions.Count > 0)
        {
            // After SortInboxActions, the applied_at of entry 0 is saved as the new mark under
            // "inbox_last_msg", and UpdateInboxCounter later compares against it.
            ClassSingleton<LibModel>.@get.SortInboxActions();
            var timestamp = ClassSingleton<LibModel>.@get.InboxActions[0].applied_at;
            PlayerPrefsManager.SetString("inbox_last_msg", timestamp.ToString());
        }

        SetupUIForm<UIFormInboxButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormInboxButton form = p.GetFormInstance<UIFormInboxButton>();
            if (form != null)
            {
                form.UpdateMessagesCounter(0);
            }
        });
    }
    public void MoveCameraToShip()
    {
        if (View.Ship != null)
        {
            // Centers the camera on the ship's map position, using 1.5 as the last argument of
            // SetTarget.
            MonoSingleton<TargetWatcher>.@get.SetTarget(View.Ship.Position.ToVector3_XZ(), true, false, 1.5f);   
        }
    }

    public void MoveCameraToMilitaryBase()
    {
        View.MoveCameraToMilitaryBase();
    }

    private void EnergyReinforceAllClickHandler(UIEventArgs args)
    {
        // When the ship's class id is 90200 and it can be activated, the button acts like a ship
        // tap, which runs the repair action. Otherwise the energy reinforcement screen opens with
        // the queued energy and the spice cost to finish.
        if (View.Ship != null && View.Ship.ClassId == 90200 && View.Ship.CanBeActivated())
        {
            MoveCameraToShip();
            ObjTouchedHandler(View.Ship);
        }
        else
        {
            var reinforceData = GetEnergyData();
            ShowReinforcementTool(reinforceData, GetEnergyInQueue(), GetSpiceForFinishEnergyRecharging(), true);    
        }
    }

    private void ReinforceAllClickHandler(UIEventArgs args)
    {
        // Collects all units that can be reinforced plus the queued units and the spice cost, and
        // opens one reinforcement screen for them.
        var data = GetAllReinforceUnits();
        ShowReinforcementTool(data, GetAllUnitsInQueues(), GetSpiceForFinishUnitsProduction());
    }

    private void ViewInitializedHandler()
    {
        // The attacks form is checked only after the view reports that it is initialized, so the
        // attack list is read once the view is ready.
        InitLastAttacksForm();
    }

    private void ReplaysFetchedHandler(int ccLevel, List<TVAttack> attacks)
    {
        // While the TV tool is open, the button's counter is not updated.
        if (FindToolInHierarchy<TVTool>() == null)
        {
            SetupUIForm<UIFormTVButton>((p, a) =>
            {
                var form = p.GetFormInstance<UIFormTVButton>();
                if (form == null) return;
                form.UpdateReplaysCounter();
            });
        }
    }


    protected override void Initialize()
    {
        // Every subscription here has a matching removal in UnsubscribeToEvents, and a handler
        // added here and left in place would keep this tool referenced by the event source.
        View.ResourcesChanged += ResourcesChangedHandler;
        View.StatsChanged += StatsChangedHandler;
        MonoSingleton<TVHelper>.@get.ReplaysFetchedCallback += ReplaysFetchedHandler;
        // Builder timer, squad and view-initialized events exist only on BuilderMapView, so other
        // view types skip them.
        var builderMapView = View as BuilderMapView;
        if (builderMapView != null)
        {
            builderMapView.BuilderTimer += BuilderTimerHandler;
            builderMapView.KickedFromSquad += KickedFromSquadHandler;
            builderMapView.ViewInitialized += ViewInitializedHandler;
            builderMapView.SquadWarStateChangedCallback += SquadWarStateChangedHandler;
            builderMapView.SquadWarBattleCallback += SquadWarBattle;
        }
        View.ResearchCompleted += ResearchCompletedHandler;
        MonoSingleton<GameCamera>.@get.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        MonoSingleton<GameCamera>.@get.raycastControl.OnStationaryCallback += OnStationaryHandler;
        MonoSingleton<GameCamera>.@get.raycastControl.OnTouchEndedCallback += OnTouchEndedHandler;
        MonoSingleton<GameCamera>.@get.raycastControl.OnPreIdleCallback += OnPreIdleHandler;
        MonoSingleton<iOSForceTouchSingleton>.@get.ForceTouch += ForceTouchHandler;
        // Mouse-move highlighting is wired only when the feature is enabled. The removal is
        // unconditional, which is harmless because removing a delegate that was never added
        // changes nothing.
        if(Feature.MapObjectHighlightUnderMouse())
        {
            MonoSingleton<GameCamera>.@get.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
        }
        ClassSingleton<LibProcessor>.@get.QuestStartedCallback += OnQuestStarted;
        ClassSingleton<LibProcessor>.@get.QuestFinishedCallback += OnQuestFinished;
        ClassSingleton<LibProcessor>.@get.QuestCheckedCallback += OnQuestChecked;
        ClassSingleton<LibProcessor>.@get.ShowGUI += ShowGUIHandlerTutorialDialogsTool;
        ClassSingleton<LibModel>.@get.InboxMessageAdded += InboxMessageAddedHandler;
        MonoSingleton<App>.@get.ServerResponseErrorCallback += ServerResponseErrorHandler;
        MonoSingleton<App>.@get.IntroCompletedCallback += IntroCompletedHandler;
        SmartFoxManager.onNewPublicMessage += NewChatMessageHandler;
        SmartFoxManager.onHistoryLoaded += HistoryLoadedHandler;
        // SocialAPI's event is static, but it is only subscribed when the SocialAPI singleton
        // exists.
        if (MonoSingleton<SocialAPI>.isInstantinated)
        {
            SocialAPI.accountListReceivedEvent += SocialAPIOnAccountSelect;
        }
        // Per-object touch and bubble handlers go on every object present now. Objects added later
        // need SubscribeToHitEvent or SubscribeToBubbleHitRaycast.
        SubscribeToHitsEvents();
    }

    protected override void UnsubscribeToEvents()
    {
        // Each singleton is checked before use, so teardown during shutdown does not reach a
        // singleton that is no longer instantiated.
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.@get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            MonoSingleton<GameCamera>.@get.raycastControl.OnStationaryCallback -= OnStationaryHandler;
            MonoSingleton<GameCamera>.@get.raycastControl.OnTouchEndedCallback -= OnTouchEndedHandler;
            MonoSingleton<GameCamera>.@get.raycastControl.OnPreIdleCallback -= OnPreIdleHandler;
            MonoSingleton<GameCamera>.@get.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
        }
        if (MonoSingleton<TVHelper>.isInstantinated)
        {
            MonoSingleton<TVHelper>.@get.ReplaysFetchedCallback -= ReplaysFetchedHandler;
        }
        if (MonoSingleton<iOSForceTouchSingleton>.isInstantinated)
        {
            MonoSingleton<iOSForceTouchSingleton>.@get.ForceTouch -= ForceTouchHandler;
        }
        // View events are removed without a check, because the tool keeps its View reference for
        // its whole life.
        View.ResourcesChanged -= ResourcesChangedHandler;
        View.StatsChanged -= StatsChangedHandler;
        View.ResearchCompleted -= ResearchCompletedHandler;
        var builderMapView = View as BuilderMapView;
        if (builderMapView != null)
        {
            builderMapView.BuilderTimer -= BuilderTimerHandler;
            builderMapView.KickedFromSquad -= KickedFromSquadHandler;
            builderMapView.ViewInitialized -= ViewInitializedHandler;
            builderMapView.SquadWarStateChangedCallback -= SquadWarStateChangedHandler;
            builderMapView.SquadWarBattleCallback -= SquadWarBattle;
        }

        if (ClassSingleton<LibProcessor>.isInstantinated)
        {
            ClassSingleton<LibProcessor>.@get.QuestStartedCallback -= OnQuestStarted;
            ClassSingleton<LibProcessor>.@get.QuestFinishedCallback -= OnQuestFinished;
            ClassSingleton<LibProcessor>.@get.QuestCheckedCallback -= OnQuestChecked;
            ClassSingleton<LibProcessor>.@get.ShowGUI -= ShowGUIHandlerTutorialDialogsTool;
        }
        if (ClassSingleton<LibModel>.isInstantinated)
        {
            ClassSingleton<LibModel>.@get.InboxMessageAdded -= InboxMessageAddedHandler;
        }
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.@get.ServerResponseErrorCallback -= ServerResponseErrorHandler;
            MonoSingleton<App>.@get.IntroCompletedCallback -= IntroCompletedHandler;
        }
        if (MonoSingleton<SmartFoxManager>.isInstantinated)
        {
            SmartFoxManager.onNewPublicMessage -= NewChatMessageHandler;
            SmartFoxManager.onHistoryLoaded -= HistoryLoadedHandler;
        }
        if (MonoSingleton<SocialAPI>.isInstantinated)
        {
            SocialAPI.accountListReceivedEvent -= SocialAPIOnAccountSelect;
        }
    }

    protected override void SquadWarStateChangedHandler()
    {
        // Any squad war state change from the view marks the war button with an exclamation, after
        // the base class has handled the change.
        base.SquadWarStateChangedHandler();
        ShowExclamationOnSquadWarButton(true);
    }

    private void SquadWarBattle(SmartFoxManager.OnSquadSquadWarBattleData battleData)
    {
        // The chat notice text fills four slots: attacker name, attacker squad, defender name,
        // defender squad.
        ShowMessage(string.Format(GlobalConstants.DialogStrings.SquadwarBattle, battleData.attacker_name,
            battleData.attacker_squad_name, battleData.defender_name, battleData.defender_squad_name),
                MessageDetailsType.Normal);
        ShowExclamationOnSquadWarButton(true);
    }

    public void ShowExclamationOnSquadWarButton(bool exclamation)
    {
        SetupUIForm<UIFormSquadButton>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormSquadButton>();
            if (form == null) return;
            // Sets the count to 0 and passes only the exclamation flag, then saves the last squad
            // war event mark whether the mark was added or removed.
            form.UpdateSquadWarMessagesCounter(0, exclamation);
        });
        SaveLastSquadwarEvent();
    }

    private void IntroCompletedHandler()
    {
        //skip tutorial
        if (ConfigConstants.skip_tutor_on_start == 1)
        {
            SkipTutorial();
        }
        else
        {
            SetupAndShowFormSkipTutorial();
            // Touch and GUI are unlocked here when the model reports camera cut-scene control.
            if (ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.@get.CameraCutSceneControl())
            {
                TouchControl.UnlockTouchControlAndGUI();
            }
            ShowUIForm<UIFormResources>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormShopButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormBattleButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormPlayer>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormTasksButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormShield>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormRanksButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormSettingsButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormUnitsLimit>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormEarnRedminsButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormSquadButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
            ShowUIForm<UIFormInboxButton>(GlobalConstants.UIFormsHoldersNames.MainCanvas);
        }
    }

    private void InboxMessageAddedHandler()
    {
        UpdateInboxCounter();
    }

    private void KickedFromSquadHandler()
    {
        // Closes any open child first, since it may be a squad screen the player no longer has
        // access to.
        RemoveChildTool(false);
        // The message shows only if no kick was handled in the last ten timer ticks. The chat
        // connection is dropped and the unread count cleared either way.
        if (!_kickedFromSquadProcessed)
        {
            ShowMessage(GlobalConstants.FormSearchJoinCreateSquadConstants.KickedOut, MessageDetailsType.Normal);
        }
        _kickedFromSquadProcessed = true;
        SFDisconnect();
        ResetNewSquadMessages();
        UpdateSquadButton();
    }

    public void SFDisconnect()
    {
        if (MonoSingleton<SmartFoxManager>.isInstantinated) MonoSingleton<SmartFoxManager>.@get.Disconnect();
    }

    private void HistoryLoadedHandler()
    {
        UpdateAllMessages();
    }

    private void UpdateAllMessages()
    {
        // Nothing is counted until the squad chat is available. After a player leaves a squad, the
        // counter is reset instead.
        if (!MonoSingleton<SmartFoxManager>.isInstantinated || !MonoSingleton<SmartFoxManager>.@get.isSquadChatAvailable()) return;
        if (!ClassSingleton<LibModel>.@get.IsInSquad)
        {
            ResetNewSquadMessages();
        }
        else
        {
            var messages = MonoSingleton<SmartFoxManager>.@get.SquadMessages();
            if (messages == null || messages.Count == 0)
            {
                return;
            }
            GetNewMessages(messages);
        }
    }

    private void GetNewMessages(List<ChatMessage> history)
    {
        ResetNewSquadMessages();
        // Without a saved "chat_last_msg" mark the threshold is int.MaxValue, so no history
        // message counts as new.
        var timestamp = PlayerPrefsManager.HasKey("chat_last_msg") ? PlayerPrefsManager.GetInt("chat_last_msg") : int.MaxValue;
        if (history == null || history.Count == 0)
        {
            return;
        }
        // Walks from the newest end backwards and stops at the first message not newer than the
        // mark. For example, timestamps 100, 200 and 300 with a mark of 150 count 300 and 200,
        // then stop at 100, giving 2.
        for (var i = history.Count - 1; i >= 0; i--)
        {
            if (history[i].timestamp > timestamp)
            {
                // Donation entries are skipped when they are either squad war notices or donation
                // reports with no limit left that were loaded online, so only requests add to the
                // count.
                if (history[i].type == ChatMessageMode.DonateMessage && ((history[i].limit_left == 0 && history[i].OnlineLoaded()) || history[i].is_squad_war)) continue; //skip if report resource donation (not request) and it was te last on screen-chat and loaded or it is squad war notification
                ++_newMessages;
            }
            else break;
        }
        UpdateNewMessagesCounter();
    }

    public void UpdateNewMessagesCounter()
    {
        if (!ClassSingleton<LibModel>.@get.IsInSquad)
        {
            ResetNewSquadMessages();
            return;
        }
        // While the squad screen is open the button counter is left unchanged, since the messages
        // are being read there.
        if (HasSquadTool())
        {
            return;
        }
        UpdateSquadMessagesCounter();
    }

    private void UpdateSquadMessagesCounter()
    {
        SetupUIForm<UIFormSquadButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormSquadButton form = p.GetFormInstance<UIFormSquadButton>();
            if (form != null)
            {
                form.UpdateSquadMessagesCounter(_newMessages);
            }
        });
    }

    private void NewChatMessageHandler(ChatMessage message)
    {
        // Someone else's message counts as unread only when no squad tool is open. Otherwise its
        // timestamp is saved as the last seen, so the next history load does not count it.
        if (!HasSquadTool() && !message.IsItOurs())
        {
            ++_newMessages;
            UpdateNewMessagesCounter();
        }
        else
        {
            message.SaveLastSquadChatMessageTimestamp();
        }
    }

    public bool HasSquadTool()
    {
        if (ChildTool == null)
        {
            return false;
        }
        // Looks only two levels deep: the direct child or that child's own child.
        return ChildTool is SquadTool || ChildTool.ChildTool is SquadTool;
    }

    public void ResetNewSquadMessages()
    {
        _newMessages = 0;
        UpdateSquadMessagesCounter();
    }

    private void SocialAPIOnAccountSelect(SocialAPI.SendSocialStatusResponse.UserData[] user_data)
    {
        if (user_data == null || user_data.Length == 0)
        {
            zalleZo.Warn(this, "No user data for account select");
            return;
        }

        //Sometimes callback accountListReceivedEvent is called more than once. We should ignore extra calls.
        if (MonoSingleton<SocialAPI>.@get.IsAccountChosen())
        {
            zalleZo.Debug(this, "Account already chosen");
            return;
        }
        
        RemoveChildTool(false);
        var accountSelectTool = new AccountSelectTool(View, user_data);
        accountSelectTool.SetupTool();
        AddChildTool(accountSelectTool);
    }

    public void UpdateNewEventsOnGlobalMapCounter()
    {
        // The badge is the asteroid event count plus one for each attack not yet seen. For
        // example, 2 events and 3 unseen attacks show 5.
        var newCount = View.GetAsteroidNewEventsCount();
        SetupUIForm<UIFormBattleButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormBattleButton form = p.GetFormInstance<UIFormBattleButton>();
            if (form != null)
            {
                if (ClassSingleton<LibModel>.@get.Attacks != null)
                {
                    for (var i = 0; i < ClassSingleton<LibModel>.@get.Attacks.Length; i++)
                    {
                        if (!ClassSingleton<LibModel>.@get.Attacks[i].seen)
                        {
                            ++newCount;
                        }
                    }
                }

                form.EnableCounterAttacks(newCount);
            }
        });
    }

    public void CheckUnrewardedAchievements()
    {
        SetupUIForm<UIFormTasksButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormTasksButton button = p.GetFormInstance<UIFormTasksButton>();
            if (button != null)
            {
                if (_allQuests == null)
                {
                    return;
                }
                // Recounted from scratch: achievements that are finished and not rewarded. The
                // result enables or hides the badge.
                _achievementsWaitingForReward = 0;
                foreach (var qD in _allQuests)
                {
                    if (qD.Type == QuestType.achievement && qD.Status == QuestStatus.Finished &&
                        !qD.Rewarded)
                    {
                        _achievementsWaitingForReward++;
                    }
                }
                if (_achievementsWaitingForReward > 0)
                {
                    button.EnableAchievementsCounter(_achievementsWaitingForReward);
                }
                else
                {
                    button.DisableAchievementsCounter();
                }
            }
        });
        // Quest state changed, so the recommended button is rechecked and the delayed routine
        // restarted if it is not running.
        CheckJimCall();
        JimCall();
    }

    private void IncrementUnrewardedAchievements()
    {
        // Adds one without recounting. CheckUnrewardedAchievements later replaces the value with a
        // full count.
        _achievementsWaitingForReward++;
        UpdateUnrewardedAchievements();
    }

    private void UpdateUnrewardedAchievements()
    {
        SetupUIForm<UIFormTasksButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormTasksButton button = p.GetFormInstance<UIFormTasksButton>();
            if (button != null)
            {
                if (_achievementsWaitingForReward > 0)
                {
                    button.EnableAchievementsCounter(_achievementsWaitingForReward);
                }
                else
                {
                    button.DisableAchievementsCounter();
                }
            }
        });
    }

    public void RefreshSocialAchievements()
    {
        if (_socialAchievementQuests == null)
        {
            return;
        }
        // Refreshes progress and reward preview of every listed social quest, then redraws an open
        // earn-redmins tool.
        for (var i = 0; i < _socialAchievementQuests.Count; i++)
        {
            SetProgress(_socialAchievementQuests[i]);
        }
        UpdateEarnRedminsTool();
    }

    public void CheckUnrewardedSocialAchievements()
    {
        SetupUIForm<UIFormEarnRedminsButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormEarnRedminsButton button = p.GetFormInstance<UIFormEarnRedminsButton>();
            if (button != null)
            {
                if (_socialAchievementQuests == null)
                {
                    return;
                }
                _socialAchievementsWaitingForReward = 0;
                // When the video quest is started and an ad is ready, the badge shows exactly 1
                // and the finished quests are not counted.
                if (LibModel.VideoQuestIsStarted() && fxUnityAds.IsReady())
                {
                    ++_socialAchievementsWaitingForReward;
                }
                else
                {
                    foreach (var qD in _socialAchievementQuests)
                    {
                        // Quest 3101 never adds to the badge. Every other finished and unrewarded
                        // social quest adds one.
                        if (qD.Id != 3101 && qD.Status == QuestStatus.Finished && 
                            !qD.Rewarded)
                        {
                            _socialAchievementsWaitingForReward++;
                        }
                    }
                }

                if (_socialAchievementsWaitingForReward > 0)
                {
                    button.EnableAchievementsCounter(_socialAchievementsWaitingForReward);
                }
                else
                {
                    button.DisableAchievementsCounter();
                }
            }
        });
    }

    private void IncrementUnrewardedSocialAchievements()
    {
        _socialAchievementsWaitingForReward++;
        UpdateUnrewardedSocialAchievements();
    }

    private void UpdateUnrewardedSocialAchievements()
    {
        SetupUIForm<UIFormEarnRedminsButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormEarnRedminsButton button = p.GetFormInstance<UIFormEarnRedminsButton>();
            if (button != null)
            {
                if (_socialAchievementsWaitingForReward > 0)
                {
                    button.EnableAchievementsCounter(_socialAchievementsWaitingForReward);
                }
                else
                {
                    button.DisableAchievementsCounter();
                }
            }
        });
    }

    private void ResearchCompletedHandler()
    {
        // An open unit-order screen is destroyed when research completes, so it does not go on
        // showing the state from before the research.
        if (ChildTool is OrderUnitsTool)
        {
            ChildTool.Destroy();
        }
    }


    public void OpenTopPlayers()
    {
        OpenTop(UIFormTop.SheetType.TopPlayers);
    }

    private void OnRanks(UIEventArgs args)
    {
        OpenTop(UIFormTop.SheetType.TopSquads);
    }

    private void OpenTop(UIFormTop.SheetType sheet = UIFormTop.SheetType.TopSquads)
    {
        // The top lists open only after OpenLoginCheck passes. Any open child tool is closed
        // first.
        if (OpenLoginCheck())
        {
            RemoveChildTool(false);
            var topTool = new TopTool(View, sheet);
            topTool.SetupTool();
            AddChildTool(topTool);
        }
    }

    private void OnTasksHandler(UIEventArgs args)
    {
        RemoveChildTool(false);
        // The task manager gets the _quests list, the same list that quest callbacks here update
        // before they call RefreshTaskManagerTool.
        var taskManagerTool = new TaskManagerTool(View, _quests);
        taskManagerTool.SetupTool();
        AddChildTool(taskManagerTool);
    }

    public void OpenEarnRedmin()
    {
        OnEarnRedminsHandler(null);
    }

    public void OnEarnRedminsHandler(UIEventArgs args)
    {
        RemoveChildTool(false);
        var earnRedminsTool = new EarnRedminsTool(View, _socialAchievementQuests);
        earnRedminsTool.SetupTool();
        AddChildTool(earnRedminsTool);
    }
    
    private ActionBase CheckSquadAvailability()
    {
        // Runs a squad BuildAction at the next free object id with Execute(true), and returns it
        // so callers can read Result and the first error code.
        var action = new BuildAction(ConfigConstants.squad_build_code,
                View.LastObjectId + 1, 0, 0, View.LastObjectId + 1, 1);
        action.Execute(true);
        return action;
    }

    public void OpenSquad()
    {
        OnSquadHandler(null);
    }

    public void OnSquadHandler(UIEventArgs args)
    {
        RemoveChildTool(false);

        // The squad screen needs both a squad building on the map and at least one squad at level
        // one.
        var lvl1Squad = SquadBuilderMapObject.AtLeastSquadLevelOneBuilt();

        var squad = View.FindSquad();
        if (squad == null || !lvl1Squad)
        {
            View.ResetHighlightClassAndAction();
            // A squad building that has not reached level one only gets the no-squad-yet message,
            // with no build offer.
            if (squad != null) //change title to "Squad Information
            {
                WaitForSquadMessage();
                return;
            }
            var error = CheckSquadAvailability();
            // With no error, or only missing resources or full storage, the player is offered to
            // build the squad. Any other error highlights what is blocking it.
            if (String.IsNullOrEmpty(error.Result) || error.ErrorCode(error.GetFirstError()) == "insufficient_resource" || error.ErrorCode(error.GetFirstError()) == "storage or collector limit reached")
            {
                BuildSquadMessage(OnOkMessageBoxHandler);
            }
            else
            {
                HighlightWithDialog(error, GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation, false, true);
            }

            // One BuilderTimerHandler pass runs at once so that the beginner highlight reflects
            // this attempt without waiting for the next tick.
            BuilderTimerHandler();
            return;
        }
        if (!OpenLoginCheck())
        {
            return;
        }
        if (squad == null)
        {
            return;
        }
        // Opening the squad screen clears the unread counter before the tool is created.
        ResetNewSquadMessages();
        var squadTool = new SquadTool(View, squad);
        squadTool.SetupTool();
        AddChildTool(squadTool);
    }

    private void WaitForSquadMessage()
    {
        AddMessageBoxTool(modal: true,
            setupCallback: SetupMessageBoxForWaitForSquad);
    }

    private void SetupMessageBoxForWaitForSquad(UIFormProxy proxy, UIEventArgs args)
    {
        var messageBox = proxy.GetFormInstance<UIFormMessageBox>();
        if (messageBox == null) return;
        messageBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose,
            GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation,
            GlobalConstants.FormSquadControlConstants.NoSquad);
        // Only the Ok text is set; the second button label is left empty.
        messageBox.SetupButtonsTexts(GlobalConstants.DialogStrings.Ok, string.Empty);
    }

    private void OnInboxHandler(UIEventArgs args)
    {
        if (OpenLoginCheck())
        {
            var inboxTool = new InboxTool(View);
            inboxTool.SetupTool();
            AddChildTool(inboxTool);
        }
    }

    public void ShowExperienceHelpMessage(string customTitle=null)
    {
        UpdateFormPlayer();
        SetupUIForm<UIFormPlayer>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormPlayer tmpForm = p.GetFormInstance<UIFormPlayer>();
            if (tmpForm != null)
            {
                tmpForm.IconLevelClicked(customTitle);                
            }
        });
    }
    public void CloseMessageBoxHandler(UIEventArgs args)
    {
        var a = args as UIEventArgsWithObj;
        if (a != null)
        {
            // A Callback passed as the box param runs when the box is closed or declined. Any
            // other param is ignored.
            var callback = a.param as Callback;
            if (callback != null) callback();
        }
    }

    private SquadInfoTool GetSquadInfoTool()
    {
        return FindToolInHierarchy<SquadInfoTool>();
    }

    public void OnOkMessageBoxHandler(UIEventArgs args)
    {
        var argsWihObj = args as UIEventArgsWithObj;
        var param = argsWihObj != null ? argsWihObj.param : null;
        if (param != null)
        {
            // The Yes param is compared by its string form against the squad war and shop values,
            // and each match opens its own screen or action.
            if (param.ToString() == SquadWarParam.start_squad_war.ToString())
            {
                RemoveChildTool(false);
                var startSquadWarTool = new StartSquadWarTool(View);
                startSquadWarTool.SetupTool();
                AddChildTool(startSquadWarTool);
            }
            else if (param.ToString() == SquadWarParam.stop_squad_war.ToString())
            {
                StopSquadWar();
            }
            else if (param.ToString() == YesParam.OpenShopArmy.ToString())
            {
                OpenArmyShopCategory(null);
            }
        }
    }

    private void OpenArmyShopCategory(Dictionary<string, object> params_)
    {
        OpenShopCategory(ShopCategory.Army);
    }

    private void OnTVButtonHandler(UIEventArgs args)
    {
        // Hides the replay counter and saves the TV timestamp before the TV tool opens, so replays
        // already present do not count as new later.
        SetupUIForm<UIFormTVButton>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormTVButton>();
            if (form == null) return;
            form.HideCounter();
        });
        MonoSingleton<TVHelper>.@get.SaveTimestamp();
        RemoveChildTool(false);
        var TVTool = new TVTool(View);
        TVTool.SetupTool();
        AddChildTool(TVTool);
    }

    /// <summary>
    /// Public shortcuts that open one shop category each through OpenShopCategoryInternal. The
    /// UIEventArgs and params variants ignore their argument.
    /// </summary>
    public void OpenArmyHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Army);
    }

    public void OpenDecorationsHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Decorations);
    }

    public void OpenDefencesHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Defences);
    }

    public void OpenResourcesHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Resources);
    }

    public void OpenSpecialsHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Specials);
    }

    public void OpenShieldHandler(UIEventArgs args)
    {
        OpenShopCategoryInternal(ShopCategory.Shield);
    }

    public void BuySpiceHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Supply);
    }

    public void BuySpiceHandlerInternal(UIEventArgs args)
    {
        OpenShopCategoryInternal(ShopCategory.Supply);
    }

    public void AskForReviewForce()
    {
        zalleZo.Debug(this, "AskForReviewForce called");
        // Passes true to ShowRateMeDialogIfNeed to force the review prompt.
        AskForReviewSupport.ShowRateMeDialogIfNeed(true);
    }

    public void OpenDronesCategoryHandler(UIEventArgs args)
    {
        OpenShopCategoryInternal(ShopCategory.Drones);
    }

    public void OpenFriendsForm()
    {
        RemoveChildTool(false);
        var tool = new FriendsTool(View, FriendsTool.TabMode.friends);
        tool.SetupTool();
        AddChildTool(tool);
    }

    public override void BuilderTimerHandler()
    {
        // Per tick: squad request timers, the kicked-flag counter, collector bubbles every sixth
        // tick, the shield timer, and then beginner highlights.
        UpdateRequestNow();

        if (_kickedFromSquadProcessed)
        {
            _resetKickedFlagCounter++;
            if (_resetKickedFlagCounter > RESET_KICKED_FLAG_FREQUENCY)
            {
                _kickedFromSquadProcessed = false;
                _resetKickedFlagCounter = 0;
            }
        }
        _updateCollectBubbleCounter++;
        if (_updateCollectBubbleCounter > UPDATE_COLLECT_BUBBLE_FREQUENCY)
        {
            CheckCollectBubbles();
            _updateCollectBubbleCounter = 0;
        }
        CheckShieldTime();

        // Highlights are checked only with no child tool, or with a single SelectObjectTool whose
        // selected object's class is not the highlighted class.
        var shouldPass = (ChildTool == null || (ChildTool.ChildTool == null && (ChildTool is SelectObjectTool && !((ChildTool as SelectObjectTool).SelectedObject.ClassId == View.HighlightClassId))));
        var tutorialCompleted = ClassSingleton<LibModel>.@get.TutorialCompleted();

        if (shouldPass)
        {
            // Beginner highlights apply only after the tutorial and while the player level is at
            // most MAX_ITEMS.
            if (tutorialCompleted && MonoSingleton<UserInfo>.@get.level <= MAX_ITEMS)
            {
                CheckBeginnersHelpHighlight();
            }
        }
    }

    private void UpdateRequestNow()
    {
        // Works only for squad members. Each tick refreshes the reinforcement time shown by the
        // squad tool or the selected object's tool.
        if (!ClassSingleton<LibModel>.@get.IsInSquad) return;
        _requestLastCheckCounter++;
        var squadTool = GetSquadTool();
        if (squadTool != null)
        {
            squadTool.UpdateRequestReinforcementTime();
        }
        if (ChildTool is SelectObjectTool)
        {
            (ChildTool as SelectObjectTool).UpdateRequestReinforcementTimeCounter();
        }
        // Counter above 5: costs are reset and the request buttons updated on every sixth tick,
        // after which the counter restarts at 0.
        if (_requestLastCheckCounter > REQUEST_CHECK_FREQ)
        {
            _requestLastCheckCounter = 0;
            if (squadTool != null)
            {
                squadTool.ResetRequestCost();
                squadTool.UpdateRequestsButton();
            }
            if (ChildTool is SelectObjectTool)
            {
                (ChildTool as SelectObjectTool).ResetRequestCost();
                (ChildTool as SelectObjectTool).UpdateRequestReinforcementTimeCounter();
            }
        }
    }

    private void InitCollectors()
    {
        for (var i = 0; i < View.Collectors.Count; i++)
        {
            // Each collector starts with its own list index in RefreshCollectCounter, so the
            // counters begin staggered rather than equal.
            View.Collectors[i].RefreshCollectCounter = i;
        }
    }

    private void CheckCollectBubbles()
    {
        // Starts a pass only when none is running. Calls during a pass are dropped.
        if (_checkCollectBubbles != null && _checkCollectBubbles.running) return;
        _checkCollectBubbles = new Job(CheckCollectorsRoutine());
    }

    private IEnumerator CheckCollectorsRoutine()
    {
        // Checks one collector per frame. The list is read by index each step, so a change in its
        // size during the pass moves the bound.
        for (var i = 0; i < View.Collectors.Count; i++)
        {
            CheckCollectorBubble(View.Collectors[i], false);
            yield return null;
        } 
    }

    private void CheckCollectorBubble(MapObject mapObj, bool reset)
    {
        if (mapObj == null) return;
        // The counter rises on each check, even when CollectChecked ends the check early.
        mapObj.RefreshCollectCounter++;
        if (mapObj.CollectChecked())
        {
            return;
        }
        // Bubbles are hidden on the object currently selected, and reset forces them off. An
        // object otherwise shows its bubble when IsReadyToCollect is true.
        var showBubbles = (ChildTool == null || !(ChildTool is SelectObjectTool) || ((ChildTool as SelectObjectTool).SelectedObject) != mapObj) && !reset;
        mapObj.ReadyToCollect = showBubbles && mapObj.IsReadyToCollect();
    }

    public void SubscribeToBubbleHitRaycast(MapObject mapObj)
    {
        // Only objects that implement IResourceBubble get the bubble handler. Removal below is
        // unconditional, which does nothing for objects that never had it.
        if(mapObj is IResourceBubble)
            mapObj.OnBubbleHitCallback += BubbleHitHandler;
    }

    public void UnsubscribeToBubbleHitRaycast(MapObject mapObj)
    {
        mapObj.OnBubbleHitCallback -= BubbleHitHandler;
    }

    private void SubscribeToHitsEvents()
    {
        // Walks every general map object present now. The touch handler goes on all of them, the
        // bubble handler only on IResourceBubble ones.
        foreach (var o in View.MapObjectsGeneral.Values)
        {
            if (o is IResourceBubble)
                o.OnBubbleHitCallback += BubbleHitHandler;
            o.ObjTouched += ObjTouchedHandler;
        }
    }

    private void UnsubscribeToHitsEvents()
    {
        foreach (var o in View.MapObjectsGeneral.Values)
        {
            o.OnBubbleHitCallback -= BubbleHitHandler;
            o.ObjTouched -= ObjTouchedHandler;
        }
    }

    public void SubscribeToHitEvent(MapObject in_obj)
    {
        in_obj.ObjTouched += ObjTouchedHandler;
    }

    public void UnsubscribeToHitEvent(MapObject in_obj)
    {
        in_obj.ObjTouched -= ObjTouchedHandler;
    }

    private void ObjTouchedHandler(MapObject obj)
    {
        // Ship taps more than one second apart start the count again from 0, so only rapid
        // consecutive taps add up.
        if (Time.realtimeSinceStartup - _lastObjTouch > 1f)
        {
            _shipClickedCounter = 0;   
        }
        _lastObjTouch = Time.realtimeSinceStartup;

        if (obj is ShipBuilderMapObject)
        {
            _shipClickedCounter++;
        }

        // At ten quick ship taps with HIJACK_ENABLED, and with the city map view present,
        // ShowDeckControl runs instead of the normal handling.
        if (_shipClickedCounter >= RESET_KICKED_FLAG_FREQUENCY && App.HIJACK_ENABLED)
        {
            if (MonoSingleton<App>.@get.CityMapView == null)
            {
                return;
            }
            ShowDeckControl();
        }
        else
        {

            // Normal touches pass CameraCallbacksCheck first and are ignored while
            // doNotProcessNext is still set from the previous one.
            if (!CameraCallbacksCheck()) return;

            if (doNotProcessNext || obj == null)
            {
                return;
            }

            if (View.Ship != null && View.Ship == obj)
            {
                // For a ship of class 90200: when it can be activated, the repair action with its
                // UpgradeTo value runs and the actions are sent. Otherwise a dialog highlights
                // what blocks it, and doNotProcessNext stays unset.
                if (View.Ship.ClassId == 90200)
                {
                    var action = new RepairAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId, (int)View.Ship.Properties.GetValueOrDefault("UpgradeTo", 0));
                    if (View.Ship.CanBeActivated())
                    {
                        if (ExecuteAction(action, true))
                        {
                            ClearAllMessages();
                        }
                        View.SendActions(true);
                    }
                    else
                    {
                        HighlighWithDialogForAction(action, GlobalConstants.DialogStrings.CommandShip, true,
                            "{0}\n{1}", GlobalConstants.DialogStrings.ShipNotAvailableYet);
                        return;
                    }
                }
                else
                {
                    AddSelectedTool(obj);
                }
            }
            else if (obj.ClassId == 50200)
            {
                // Class 50200 objects that are neither upgraded nor upgradable show the tech lab
                // dialog with the blocking requirement instead of being selected.
                var unitLab = obj as UnitsLabBuilderMapObject;
                if (unitLab != null && !unitLab.IsUpgraded() && !unitLab.CanBeUpgraded())
                {
                    View.ResetHighlightClassAndAction();

                    var action = new UpgradeAction(unitLab.Code, unitLab.State, unitLab.ObjectId);
                    HighlighWithDialogForAction(action, GlobalConstants.DialogStrings.TechLabHeader, true,
                        "{0}\n{1}", GlobalConstants.DialogStrings.TechLabNotAvailableYet);
                }
                else
                {
                    AddSelectedTool(obj);
                }
            }
            else if (View.Aurora != null && View.Aurora == obj)
            {
                // The Aurora follows the same rule: if it is neither upgraded nor upgradable, a
                // dialog explains why, and otherwise it is selected normally.
                if (!View.Aurora.IsUpgraded() && !View.Aurora.CanBeUpgraded())
                {
                    View.ResetHighlightClassAndAction();

                    var action = new UpgradeAction(View.Aurora.Code, View.Aurora.State, View.Aurora.ObjectId);
                    HighlighWithDialogForAction(action, GlobalConstants.DialogStrings.AuroraHeader, true,
                        "{0}\n{1}", GlobalConstants.DialogStrings.AuroraNotAvailableYet);
                }
                else
                {
                    AddSelectedTool(obj);
                }
            }
            else
            {
                AddSelectedTool(obj);
            }
            // Marks the touch as handled so the next OnRaycastHit is dropped instead of acting on
            // the same position.
            doNotProcessNext = true;
        }
    }

    bool AuroraCanBeUpgraded()
    {
        // Executes the Aurora upgrade action. Only the command center level mismatch error counts
        // as blocking, and it shows the Aurora dialog and returns false.
        var action = new UpgradeAction(View.Aurora.Code, View.Aurora.State, View.Aurora.ObjectId);
        action.Execute();
        if (action.ErrorCode(action.GetFirstError()) == "command center upgrade level mismatch")
        {
            View.ResetHighlightClassAndAction();
            HighlighWithDialogForAction(action, GlobalConstants.DialogStrings.AuroraHeader, true, "{0}\n{1}",
                GlobalConstants.DialogStrings.AuroraNotAvailableYet);
            return false;
        }
        return true;
    }

    private void OnOkShipActivatedHandler(UIEventArgs args)
    {
        var wArgs = args as UIEventArgsWithObj;
        if (wArgs == null) return;
        // The activated ship arrives as the box param and is selected when Ok is pressed. A
        // missing or non-MapObject param does nothing.
        var mObj = wArgs.param as MapObject;
        if (mObj == null) return;
        AddSelectedTool(mObj);
    }

    private void SetupActivateShipMsgBox(UIFormProxy proxy, UIEventArgs args)
    {
        var wArgs = args as UIEventArgsWithObj;
        if (wArgs == null) return; 
        var messageBox = proxy.GetFormInstance<UIFormMessageBox>();
        if (messageBox != null)
        {
            messageBox.SetMessage(UIFormMessageBox.ButtonsSetup.YesClose,
                GlobalConstants.DialogStrings.Activation,
                GlobalConstants.DialogStrings.CommandShipActivated, new UIEventArgsWithObj(null, wArgs.param));
            messageBox.SetupButtonsTexts(GlobalConstants.DialogStrings.Ok, string.Empty);
        }
    }

    private void HighlighWithDialogForAction(ActionBase action, string title = "", bool prefix = false,
        string formatHighlightMessage = "", string addionalHighlightText = "")
    {
        // The action is executed to obtain its errors, which HighlightWithDialog turns into the
        // highlight target and message.
        View.ResetHighlightClassAndAction();
        RemoveChildTool(false);
        action.Execute();
        HighlightWithDialog(action, title, false, false);

        // With a format string, the extra text and the view's message fill {0} and {1}. With
        // prefix true and "{0}\n{1}", the result is the extra text, a newline, then the original
        // message.
        if (!string.IsNullOrEmpty(formatHighlightMessage))
        {
            var arg1 = !prefix ? View.HighlightMessage : addionalHighlightText;
            var arg2 = !prefix ? addionalHighlightText : View.HighlightMessage;
            View.HighlightMessage = string.Format(formatHighlightMessage, arg1, arg2);
        }
        // Closes any child tool again after the highlight is set up, then shows the help box and
        // refreshes the beginner highlight.
        RemoveChildTool(false);
        SetupHelpMessageBox();
        CheckBeginnersHelpHighlight();
    }

    private void BubbleHitHandler(MapObject mapObject)
    {
        if (!CameraCallbacksCheck()) return;

        // Only bubbles flagged ReadyToCollect are collected. The hit then sets doNotProcessNext,
        // so the next OnRaycastHit is skipped.
        if (mapObject != null && mapObject.ReadyToCollect)
        {
            RemoveChildTool(false);
            CollectResource(mapObject);
            doNotProcessNext = true;
        }
    }

    private void CollectResource(MapObject mapObj)
    {
        var action = new CollectAction(mapObj.Code, mapObj.State, mapObj.ObjectId);
        ExecuteAction(action);
        // A null CollectValue means nothing was collected, so no sound, message or state change
        // follows.
        if (action.CollectValue == null)
        {
            return;
        }
        MapView.PlaySound3D(mapObj.ClassId.ToString(), "collect", mapObj.ObjectTransform);
        // When storage cannot take the full amount, a message names the resource type and asks for
        // more storage, and the partial amount is still applied.
        if (action.CantCollectAll)
        {
            var vDict = new Dictionary<string, object>();
            vDict.Add("res", action.CollectValue.Type.ToString());
            ShowMessage(L10N.FormatBuildMoreStoragesMessage(vDict), MessageDetailsType.Normal);
        }
        mapObj.SetCollected(action.CollectValue);
        // If the view is gone after collecting, the app is restarted instead of sending actions.
        if (View == null)
        {
            MonoSingleton<App>.@get.RestartApp();
            return;
        }
        View.SendActions(true);
        // After sending, the checked flag is reset and the bubble is forced off with reset true
        // before the prefab is updated.
        mapObj.ResetCollectChecked();
        CheckCollectorBubble(mapObj, true);
        mapObj.UpdateCollectorPrefab();
    }

    private void ServerResponseErrorHandler(string msg)
    {
        // Errors are shown only while the view has an active tool. Each error code of the last
        // response is then added as its own critical message.
        if (View.ActiveTool == null)
        {
            return;
        }
        ShowMessage(msg, MessageDetailsType.Critical);
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.@get.LastResponse != null)
        {
            foreach (var error in MonoSingleton<App>.@get.LastResponse.system.errors)
            {
                ShowMessage(error.code, MessageDetailsType.Critical);
            }
        }
    }

    private void OnQuestChecked(int questId)
    {
        // Searches from the end and refreshes progress only for the first match.
        for (var i = _allQuests.Count - 1; i > -1; i--)
        {
            if (_allQuests[i].Id == questId)
            {
                SetProgress(_allQuests[i]);
                break;
            }
        }
    }

    private void OnQuestFinished(int questCode)
    {
        var vv = false;
        // Runs TouchControl.CheckLock before any quest state changes.
        TouchControl.CheckLock();

        QuestDetails finishedQuest = null;
        for (var i = _allQuests.Count-1; i > -1; i--)
        {
            if (_allQuests[i].Id == questCode)
            {
                finishedQuest = _allQuests[i];
                finishedQuest.Status = QuestStatus.Finished;
                // Rewarded is read from the model's quests/<id>/reward value, and any value above
                // 0 counts as rewarded.
                finishedQuest.Rewarded = ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("quests", finishedQuest.Id.ToString(), "reward") > 0;
                SetProgress(finishedQuest);
                if (!finishedQuest.Rewarded)
                {
                    // An unrewarded earn_redmin quest is added to the social list if missing,
                    // raises that badge, and is re-sorted. vv then makes an open earn-redmins tool
                    // scroll to the top.
                    if (finishedQuest.Type == QuestType.earn_redmin)
                    {
                        if (!_socialAchievementQuests.Contains(finishedQuest))
                        {
                            _socialAchievementQuests.Add(finishedQuest);
                        }
                        IncrementUnrewardedSocialAchievements();
                        SortSocialAchievements();
                        vv = true;
                    }
                    else if (finishedQuest.Type == QuestType.achievement)
                    {
                        IncrementUnrewardedAchievements();
                        SortAchievements();
                        // For achievements the badge rises, the list is re-sorted, and the tier's
                        // Stars go into the running total, which the summary entry in _quests is
                        // also updated with.
                        if (_achievementsByName.ContainsKey(finishedQuest.Name))
                        {
                            _currentTotalAchievementsStars += finishedQuest.Stars;
                            var newTask = _quests.Find(e => e.isAchievementsCompleteInfo);
                            if (newTask != null) newTask.CurrentTotalAchievementsStars = CurrentTotalAchievementsStars;
                        }
                    }
                }
                else if (finishedQuest.Type == QuestType.earn_redmin)
                {
                    RemoveAchievementAfterRewardRepeatableNotAlwaysVisible(finishedQuest);
                }
                break;
            }
        }

        // The achievement sound plays only after the tutorial, and only for achievement and
        // earn_redmin quests.
        if (ClassSingleton<LibModel>.@get.TutorialCompleted() && finishedQuest != null)
        {
            if (finishedQuest.Type == QuestType.achievement || finishedQuest.Type == QuestType.earn_redmin)
            {
                MapView.PlaySound2D("gui", "achieved_mission");
            }
        }
        UpdateTaskManagerTool();
        UpdateEarnRedminsTool();
        if (vv)
        {
            ScrollToTopEarnRedminsTool();
        }
        CheckJimCall();
        JimCall();

    }

    private void OnQuestStarted(int questCode)
    {
        // If the model wants this quest run on start, ExecuteQuestOnStart runs before any list is
        // updated.
        var qToExecute = ClassSingleton<LibModel>.@get.ShouldExecuteQuest();
        if (qToExecute == questCode && ClassSingleton<LibModel>.@get.ShouldExecuteQuestOnStart())
        {
            ExecuteQuestOnStart();
        }

        QuestDetails newQuest = null;
        for (var i = _allQuests.Count-1; i > -1; i--)
        {
            if (_allQuests[i].Id == questCode)
            {
                newQuest = _allQuests[i];
                // A restarted quest is marked Started and unrewarded again, and its progress is
                // refreshed.
                newQuest.Status = QuestStatus.Started;
                newQuest.Rewarded = false;
                SetProgress(newQuest);
                break;
            }
        }
        if (newQuest == null)
        {
            return;
        }
        if (newQuest.Type == QuestType.tutorial)
        {
            return;
        }
        if (newQuest.Type == QuestType.quest)
        {
            _quests.Add(newQuest);
        }
        else if (newQuest.Type == QuestType.campaign)
        {
            // The campaign index moves to this quest when none is set or when its Mission is
            // higher than the current one.
            if (_campaignQuestIndex < 0)
            {
                _campaignQuestIndex = _campaignQuests.FindIndex(q => q == newQuest);
            }
            else if (_campaignQuests[_campaignQuestIndex].Mission < newQuest.Mission)
            {
                _campaignQuestIndex = _campaignQuests.FindIndex(q => q == newQuest);
            }
        }
        else if (newQuest.Type == QuestType.achievement || newQuest.Type == QuestType.earn_redmin)
        {
            var added = false;
            // A started tier replaces the entry with the same Name in its list. Otherwise it is
            // appended to _quests or put at the front of the social list, and the matching sort
            // then runs.
            var myQuests = (newQuest.Type == QuestType.achievement) ? _quests : _socialAchievementQuests;
            for (var i = myQuests.Count-1; i > -1; i--)
            {
                if (myQuests[i].Name == newQuest.Name)
                {
                    myQuests[i] = newQuest;
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                if (newQuest.Type == QuestType.earn_redmin)
                {
                    _socialAchievementQuests.Insert(0, newQuest);
                }
                else
                {
                    _quests.Add(newQuest);
                }
            }
            if (newQuest.Type == QuestType.achievement)
            {
                SortAchievements();
            }
            else if (newQuest.Type == QuestType.earn_redmin)
            {
                SortSocialAchievements();
            }
        }
        
        CheckUnrewardedSocialAchievements();
        RefreshTaskManagerTool();
        UpdateEarnRedminsTool();
        // Starting quest 3101 also scrolls an open earn-redmins tool to the top.
        if (questCode == 3101)
        {
            ScrollToTopEarnRedminsTool();
        }
        JimCall();
    }

    private void RefreshTaskManagerTool()
    {
        // These helpers act only when the direct child tool has the matching type. Deeper tools
        // are not reached.
        var taskManagerTool = ChildTool as TaskManagerTool;
        if (taskManagerTool != null)
        {
            taskManagerTool.RefreshForm();
        }
    }

    private void UpdateTaskManagerTool()
    {
        var taskManagerTool = ChildTool as TaskManagerTool;
        if (taskManagerTool != null)
        {
            taskManagerTool.UpdateFormTaskmanager();
        }
    }

    private void UpdateEarnRedminsTool()
    {
        var earnRedminsTool = ChildTool as EarnRedminsTool;
        if (earnRedminsTool != null)
        {
            earnRedminsTool.RefreshForm();
        }
    }

    private void ScrollToTopEarnRedminsTool()
    {
        var earnRedminsTool = ChildTool as EarnRedminsTool;
        if (earnRedminsTool != null)
        {
            earnRedminsTool.ScrollToTop();
        }
    }

    private void QuestInfo(string questName, string msgPrefix)
    {
        ShowMessage(msgPrefix + questName, MessageDetailsType.Normal);
    }

    public int TotalAchievementsStars
    {
        get { return _totalAchievementsStars; }
    }

    public int CurrentTotalAchievementsStars
    {
        get { return _currentTotalAchievementsStars; }
    }

    private void InitTasks()
    {
        // Runs once per tool instance. Later calls return at once, whatever the model holds by
        // then.
        if (_tasksInited)
        {
            return;
        }
        _tasksInited = true;
        if (ClassSingleton<LibModel>.@get.world.ContainsKey(GlobalConstants.PVEModelKeys.Quests))
        {
            // The model gives the player's own quest states, while the config lists every quest.
            // Iterating the config keeps quests with no model entry in the lists as NotAvailable.
            var questsInModel = ClassSingleton<LibModel>.@get.world[GlobalConstants.PVEModelKeys.Quests] as Dictionary<string, object>; // original quests
            var config = MonoSingleton<Config>.@get.Value<Dictionary<string, object>>(BasicConstants.ConfigConsts.models_part, BasicConstants.ConfigConsts.QuestsKey); // added quests and updated quests

            var lastMissionIndex = int.MinValue;
            
            // from config and from model As we want all possible quests to be in lists. even with empty data - for quests already finished
            _allQuests.Clear();
            _campaignQuests.Clear();

            _quests.Clear();
            _achievementsByName.Clear();

            foreach (var qPair in config)
            {
                // Config keys are parsed as int, so each key must be a numeric quest code.
                var code = int.Parse(qPair.Key);
                Dictionary<string, object> questInModel = null;
                var seen = false;
                var status = QuestStatus.NotAvailable;

                if (questsInModel != null)
                {
                    questInModel = (Dictionary<string, object>) questsInModel.GetValueOrDefault(qPair.Key, null);
                }
                var rewarded = false;
                if (questInModel != null)
                {
                    rewarded = IsQuestRewarded(questInModel);
                    status = GetQuestStatus(questInModel);
                    seen = IsQuestSeen(questInModel);
                }
                // Quests whose config is missing or whose type cannot be parsed come back null and
                // are skipped entirely.
                var questDetails = CreateQuestDetails(code, rewarded, status, seen);
                
                if (questDetails == null)
                {
                    continue;
                }

                //set timers for quests 
                if (questDetails.add_to_finish_manager && questDetails.Status == QuestStatus.Started
                    && questDetails.path_at_finish_mgr != null && questDetails.path_at_finish_mgr.Length >= 3)
                {
                    var waitingTime = ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry(questDetails.path_at_finish_mgr[0],
                        questDetails.path_at_finish_mgr[1], questDetails.path_at_finish_mgr[2]);
                    if (waitingTime > 0)
                    {
                        TimerManager.Instance.Register(questDetails.Id, waitingTime, () =>
                        {
                            FinishQuestAction result = new FinishQuestAction(questDetails.Id, waitingTime);
                            result.Execute(false);
                            ClassSingleton<LibProcessor>.@get.ProcessRequests(true);
                        }, TimerManager.TimerDataType.quest);
                    }
                }

                // Tutorial and star_bonus quests still get their timers above but never enter any
                // list.
                if (questDetails.Type == QuestType.tutorial
                    || questDetails.Type == QuestType.star_bonus) continue;// tutorial or star_bonus so skip!

                if(!ClassSingleton<LibProcessor>.@get.FilterQuest(code)) continue;

                _allQuests.Add(questDetails);
                
                switch (questDetails.Type)
                {
                    case QuestType.quest:
                        questDetails.Title = GlobalConstants.QuestsTitles.Quest;
                        if (questInModel != null)
                        {
                            // Regular quests are listed only when the model has an entry for them.
                            _quests.Add(questDetails);
                        }
                        break;
                    case QuestType.campaign:
                        _campaignQuests.Add(questDetails); //собираем ВСЮ кампанию 
                        questDetails.Title = GlobalConstants.QuestsTitles.Campaign;
                        var nameLocale = L10N.GetLocalizedL10NInfo(string.Concat("name_mission_", code), false);
                        if (!string.IsNullOrEmpty(nameLocale))
                        {
                            questDetails.Name = nameLocale;
                        }
                        var descriptionLocale = L10N.GetLocalizedL10NInfo(string.Concat("descr_mission_", code), false);
                        if (!string.IsNullOrEmpty(descriptionLocale))
                        {
                            questDetails.Description = descriptionLocale;
                        }

                        //ищем индекс последней завершенной. если квеста в списке нет - значит он не начат
                        if (questInModel != null && questDetails.Mission > lastMissionIndex)
                        {
                            _campaignQuestIndex = _campaignQuests.Count - 1;
                            lastMissionIndex = questDetails.Mission;
                        }
                        break;
                    case QuestType.earn_redmin:
                    case QuestType.achievement:
                        questDetails.Title = GlobalConstants.QuestsTitles.Achievement;
                        if (!_achievementsByName.ContainsKey(questDetails.Name))
                        {
                            _achievementsByName.Add(questDetails.Name, new List<QuestDetails>());
                        }
                        _achievementsByName[questDetails.Name].Add(questDetails);
                        break;
                    case QuestType.bonus_redmin:
                        break;
                }
            }
            // Per name group, the active tier is chosen. Social tiers are listed when repeatable,
            // unrewarded or always visible. Regular tiers are listed and counted toward the star
            // totals.
            foreach (var achievement in _achievementsByName)
            {
                var active = GetActiveAchievement(achievement.Value);
                if (active != null)
                {
                    if (active.Type == QuestType.earn_redmin)
                    {
                        if (active.Repeatable || !active.Rewarded || active.always_visible)
                        {
                            _socialAchievementQuests.Add(active);    
                        }
                        RemoveAchievementAfterRewardRepeatableNotAlwaysVisible(active);
                    }
                    else
                    {
                        _quests.Add(active);
                        // Earned stars count the tier's full Stars once it is finished, else the
                        // previous tier's Stars. For example, tiers of 1, 3 and 5 stars with tier
                        // 3 started add 1.
                        _currentTotalAchievementsStars += active.Status == QuestStatus.Finished ? active.Stars : active.PreviousStars;
                        _totalAchievementsStars += active.MaxStars;
                    }
                }
            }
            SortAchievements();
            SortSocialAchievements();
        }
        // The summary entry is added even when the model has no quests section.
        AddAchievementsCompleteInfo();
    }

    private void AddAchievementsCompleteInfo()
    {
        // A summary entry already at index 0 is not added twice.
        if (_quests.Count > 0 && _quests[0].isAchievementsCompleteInfo)
        {
            return;
        }
        //it will be used for progress bar, it will be synced with real achievements
        var completeInfo = new QuestDetails();
        completeInfo.Type = QuestType.special;
        completeInfo.isAchievementsCompleteInfo = true;
        completeInfo.TotalAchievementsStars = TotalAchievementsStars;
        completeInfo.CurrentTotalAchievementsStars = CurrentTotalAchievementsStars;
        _quests.Insert(0, completeInfo);
    }

    public void SortAchievements()
    {
        if (_quests.Count > 0)
        {
            // The summary entry at index 0 is left out of recommendation picking. With only that
            // entry present, nothing is sorted.
            var idx = _quests[0].isAchievementsCompleteInfo ? 1 : 0;
            if (_quests.Count <= idx)
            {
                return;
            }
            _quests.Sort((l, r) =>
            {
                // First sort: unrewarded quests by RecommendedId, rewarded ones after them by
                // 16769023 plus Id. For example, an unrewarded RecommendedId 7 sorts before a
                // rewarded Id 2, whose key is 16769025.
                var lCode = l.Rewarded ? (16769023 + l.Id) : l.RecommendedId;
                var rCode = r.Rewarded ? (16769023 + r.Id) : r.RecommendedId;
                return lCode.CompareTo(rCode);
            });
            var recommended = default(QuestDetails);
            // The first entry after the summary becomes the recommended one if it is an unrewarded
            // achievement. It is taken out for the second sort.
            if (_quests[idx].Type == QuestType.achievement && !_quests[idx].Rewarded)
            {
                recommended = _quests[idx];
                recommended.IsRecommended = true;
                _quests.RemoveAt(idx);
            }
            // Second sort by Id, then the recommended quest goes back in at the fixed position
            // just after the summary. The summary itself is sorted by Id in this pass, so it keeps
            // index 0 only while its Id is the lowest.
            _quests.Sort((l, r) => // back sort, because recommended is moved
            {
                var lCode = l.Id;
                var rCode = r.Id;
                return lCode.CompareTo(rCode);
            });
            if (recommended != null) _quests.Insert(idx, recommended);
        }
    }

    public void SortSocialAchievements()
    {
        if (_socialAchievementQuests.Count > 0)
        {
            _socialAchievementQuests.Sort((l, r) =>
            {
                // A non-zero SortId is used, else the Id. Finished unrewarded quests keep that
                // key, others get 16769023 added, so claimable ones come first, and video-ad
                // quests get key 0 so they come before all of them.
                var lCode = l.SortId != 0 ? l.SortId : l.Id;
                var rCode = r.SortId != 0 ? r.SortId : r.Id;
                var lVal = l.Status == QuestStatus.Finished && !l.Rewarded ? lCode : (16769023 + lCode);
                var rVal = r.Status == QuestStatus.Finished && !r.Rewarded ? rCode : (16769023 + rCode);
                if (l.IsVideoAds)
                {
                    lVal = 0;
                }
                if (r.IsVideoAds)
                {
                    rVal = 0;
                }
                return lVal.CompareTo(rVal);
            });
        }
    }

    /// <summary>
    /// Remove task item that is visible because some groups count redmins as one and after first reward it is navigate to second tasks in group
    /// </summary>
    internal void RemoveAchievementAfterRewardRepeatableNotAlwaysVisible(QuestDetails quest)
    {
        // The quest's waiting value comes from the model. Only a repeatable, not-always-visible
        // earn_redmin quest with waiting 0 can be removed.
        var waiting = ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry(GlobalConstants.PVEModelKeys.Quests, quest.Id.ToString(), GlobalConstants.PVEModelKeys.Waiting);
        if (quest.Type == QuestType.earn_redmin && quest.Repeatable && !quest.always_visible && waiting == 0)
        {
            // Removal needs the quest to be finished and rewarded, or not available with
            // hide_if_not_available set.
            if ((quest.Status == QuestStatus.Finished && quest.Rewarded) || (quest.Status == QuestStatus.NotAvailable && quest.hide_if_not_available))
            {
                _socialAchievementQuests.Remove(quest);
            }
        }
    }

    public bool UpdateAchievementAfterReward(QuestDetails rewarded)
    {
        var result = false;
        SetupUIForm<UIFormTasksButton>(delegate(UIFormProxy p, UIEventArgs a)
        {
            UIFormTasksButton button = p.GetFormInstance<UIFormTasksButton>();
            if (button != null)
            {
                // The tasks badge shows one less than the stored count. The stored field itself
                // does not change here.
                button.SetAchievementsCounter(_achievementsWaitingForReward - 1);
            }
        });

        var achievementGroup = GetAchievementGroup(rewarded);
        if (achievementGroup != null)
        {
            // If another tier of the group is now active, it takes the rewarded quest's slot in
            // its list and true is returned. A non-repeatable, not-always-visible social quest
            // that stays active is removed.
            var active = GetActiveAchievement(achievementGroup);
            if (active != rewarded)
            {
                var myQuests = (rewarded.Type != QuestType.earn_redmin) ? _quests : _socialAchievementQuests;
                var idx = myQuests.FindIndex(a => a == rewarded);
                if (idx >= 0 && myQuests.Count > idx)
                {
                    myQuests[idx] = active;
                    result = true;
                }
            }
            else if (rewarded.Type == QuestType.earn_redmin && !rewarded.Repeatable && !rewarded.always_visible)
            {
                _socialAchievementQuests.Remove(rewarded);
            }
        }

        if (rewarded.Type == QuestType.achievement)
        {
            SortAchievements();
        }
        else if (rewarded.Type == QuestType.earn_redmin)
        {
            SortSocialAchievements();
        }
        return result;
    }

    public List<QuestDetails> GetAchievementGroup(QuestDetails achievement)
    {
        // Returns null for a name that has no group, for example a quest that InitTasks never
        // grouped.
        List<QuestDetails> group = _achievementsByName.GetValueOrDefault(achievement.Name, null);
        return group;
    }

    private bool IsQuestSeen(Dictionary<string, object> questInModel)
    {
        // The model's seen value counts as seen only when above 0, and a missing key reads as 0.
        return (int)questInModel.GetValueOrDefault(GlobalConstants.PVEModelKeys.Seen, 0) > 0;
    }

    private QuestStatus GetQuestStatus(Dictionary<string, object> questInModel)
    {
        if (!questInModel.ContainsKey(GlobalConstants.PVEModelKeys.Status))
        {
            return QuestStatus.NotAvailable;
        }
        QuestStatus result;
        // A status value that does not parse counts as NotAvailable, the same as a missing one.
        if (EnumUtils.TryParse(questInModel[GlobalConstants.PVEModelKeys.Status], out result))
        {
            return result;
        }
        return QuestStatus.NotAvailable;       
    }

    private bool IsQuestRewarded(Dictionary<string, object> questInModel)
    {
        return (int) questInModel.GetValueOrDefault(GlobalConstants.PVEModelKeys.Reward, 0) > 0;
    }

    public QuestDetails GetActiveAchievement(List<QuestDetails> achievements)
    {
        QuestDetails result = null;
        var stopSearching = false;
        // Sorting by stars happens inside FillPreviousStarsValues, so the loop below walks tiers
        // from fewest to most stars.
        var maxStars = GetAchievementMaxStars(achievements);
        FillPreviousStarsValues(achievements);
        for (var i = 0; i < achievements.Count; i++)
        {
            var ach = achievements[i];
            ach.MaxStars = maxStars;
            ach.AchievementsCount = achievements.Count;
            // Unavailable tiers are skipped unless the quest is repeatable.
            if (ach.Status == QuestStatus.NotAvailable && !ach.Repeatable)
            {
                continue;
            }
            if (result == null)
            {
                result = ach;
                // The first eligible tier is the start value. If it is finished but unrewarded, it
                // already stops the search.
                stopSearching = ach.Status == QuestStatus.Finished && !ach.Rewarded;
            }
            else if ((ach.Status == QuestStatus.Finished && !ach.Rewarded) || (!stopSearching && ach.Status == QuestStatus.Started))
            {
                stopSearching = true;
                result = ach;
            }
            else if (!stopSearching && ach.Status == QuestStatus.Finished && result.Stars < ach.Stars)
            {
                result = ach;
            }
        }
        return result;
    }

    private void FillPreviousStarsValues(List<QuestDetails> achievements)
    {
        if (achievements.Count == 0)
        {
            return;
        }
        // The list is sorted in place, so the group's order changes for all callers. Example:
        // stars 5, 1, 3 become 1, 3, 5 with PreviousStars 0, 1, 3.
        achievements.Sort((left, right) => left.Stars.CompareTo(right.Stars));
        achievements[0].PreviousStars = 0;
        for (var i = achievements.Count - 1; i >= 1; i--)
        {
            achievements[i].PreviousStars = achievements[i-1].Stars;
        }
    }

    private int GetAchievementMaxStars(List<QuestDetails> achievements)
    {
        var result = 0;
        for (var k = 0; k < achievements.Count; k++)
        {
            var quest = achievements[k];
            result = Mathf.Max(result, quest.Stars);
        }
        return result;
    }

    public QuestDetails CreateQuestDetails(int questCode, bool rewarded, QuestStatus questStatus, bool seen)
    {
        var configValueOrDefaults = LibProcessor.GetConfigQuestByCode(questCode);
        if (configValueOrDefaults == null)
        {
            zalleZo.Error(this, "Quest doesn't have config " + questCode);
            return null;
        }
        QuestType type;
        // The type comes from the config's type string, and a value that does not parse returns
        // null after a warning.
        if (!EnumUtils.TryParse(configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Type, string.Empty), out type))
        {
            zalleZo.Warn(this, string.Format("Can not recognize quest type. Quest Id is {0}. type value is {1}", questCode, configValueOrDefaults[BasicConstants.ConfigConsts.Type]));
            return null;
        }
        var mission = (int) configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Mission, 0);
        var missionIdx = (int) configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.MissionIdx, 0);
        var quest = new QuestDetails(questCode);
        quest.Name = L10N.GetLocalizedOrInputValue(configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Name, string.Empty).ToString());
        quest.Status = questStatus;
        quest.Seen = seen;
        quest.Type = type;
        quest.Rewarded = rewarded;
        quest.Mission = mission;
        quest.MissionIdx = missionIdx;
        quest.RecommendedId = (int) configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.SortId, 0);
        quest.SortId = quest.RecommendedId;
        quest.button_name = L10N.GetLocalizedOrInputValue((string)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.button_name,GlobalConstants.DialogStrings.GO));
        quest.optional_step = (bool)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Optional_step, false);
        quest.offer_challenge = (bool)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.OfferChallenge, true);
        quest.always_visible = (bool)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.AlwaysVisible, false);
        quest.has_progress = (bool)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.HasProgress, false);
        quest.Repeatable = (int)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Repeatable, 0) > 0;
        quest.countdown = (int)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Countdown, 0) > 0;
        quest.StartAfter = (int)configValueOrDefaults.GetValueOrDefault("_start_after", 0);
        quest.optional_btn_check_method = (string) configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Optional_btn_check_method, string.Empty);
        quest.add_to_finish_manager = (bool) configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Add_to_finish_manager, false);

        var pathAtFinishMgr = configValueOrDefaults.GetValueOrDefault("path_at_finish_mgr", null) as string[];
        quest.path_at_finish_mgr = pathAtFinishMgr;
        quest.show_once = (bool) configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.ShowOnce, false);
        quest.DontShowFinished = (bool) configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.DontShowFinished, false);
        quest.hide_if_not_available = (bool)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.HideIfNotAvailable, false);
        quest.keep_progress = (bool)configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.KeepProgress, false);

        if ((bool)configValueOrDefaults.GetValueOrDefault(GlobalConstants.PVEModelKeys.Has_crystal, false))
        {
            EnumUtils.TryParse(
                configValueOrDefaults.GetValueOrDefault(GlobalConstants.PVEModelKeys.Crystal,
                    CrystalType.none.ToString()),
                out quest.available_loot_crystal);
        }
        quest.Title = L10N.GetLocalizedOrInputValue(configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Title, string.Empty).ToString());
        quest.Description = L10N.GetLocalizedOrInputValue(configValueOrDefaults.GetValueOrDefault(BasicConstants.ConfigConsts.Description, string.Empty).ToString());
        // Loot left is the config amount minus what the model records for this mission in PVE,
        // clamped to 0 below. For example, config 500 minus 650 taken gives 0, not -150.
        quest.available_loot_minerals = (int)configValueOrDefaults.GetValueOrDefault(GlobalConstants.PVEModelKeys.Minerals, 0) - ClassSingleton<LibModel>.@get.Get(GlobalConstants.PVEModelKeys.PVE, mission.ToString(), GlobalConstants.PVEModelKeys.Minerals); //они высчитываются только в кампании, остальным они всегда 0
        quest.available_loot_uranium = (int)configValueOrDefaults.GetValueOrDefault(GlobalConstants.PVEModelKeys.Uranium, 0) - ClassSingleton<LibModel>.@get.Get(GlobalConstants.PVEModelKeys.PVE, mission.ToString(), GlobalConstants.PVEModelKeys.Uranium); //они высчитываются только в кампании, остальным они всегда 0
        quest.reward_res_if_no_changes = configValueOrDefaults.GetValueOrDefault(GlobalConstants.QuestDetailsConsts.RewardResIfNoChanges, (object)ResourceType.spice).ToString();
        if (quest.available_loot_minerals < 0) quest.available_loot_minerals = 0; //не даем падать в минус
        if (quest.available_loot_uranium < 0) quest.available_loot_uranium = 0; //не даем падать в минус
        // Campaign stars come from the model for the mission, and other quests use the config's
        // stars value.
        if (type == QuestType.campaign)
        {
            quest.Stars = ClassSingleton<LibModel>.@get.Get(GlobalConstants.PVEModelKeys.PVE, mission.ToString(), GlobalConstants.PVEModelKeys.Stars);    
        }
        else
        {
            quest.Stars = (int)configValueOrDefaults.GetValueOrDefault(GlobalConstants.PVEModelKeys.Stars, 0);
        }
        // Executes the reward action with Execute(true) and reads its DryChanges. For each
        // resource name and for exp, the first matching user change gives the reward as Value
        // minus OldValue, for example 1200 minus 1000 gives 200.
        var action = new GetQuestRewardAction(quest.Id);
        action.Execute(true);
        if (action.DryChanges != null)
        {
            var exists = Enum.GetNames(typeof (ResourceType));
            foreach (var reward_type in exists)
            {
                bool CheckChange(ChangeValue c)
                {
                    return c.Class == GlobalConstants.QuestDetailsConsts.User
                           && c.Object == GlobalConstants.QuestDetailsConsts.Resources
                           && c.Name == reward_type;
                }

                var found1 = action.DryChanges.Where(CheckChange).ToArray();
                if (found1.Length > 0)
                {
                    var change = found1.First();
                    quest.reward.Add(reward_type, change.Value - change.OldValue);
                }
            }

            bool CheckExp(ChangeValue c)
            {
                return c.Class == GlobalConstants.QuestDetailsConsts.User
                       && c.Object == GlobalConstants.QuestDetailsConsts.Stats
                       && c.Name == GlobalConstants.QuestDetailsConsts.Exp;
            }

            var found = action.DryChanges.Where(CheckExp).ToArray();
            if (found.Length > 0)
            {
                var change = found.First();
                quest.reward.Add(GlobalConstants.QuestDetailsConsts.Exp, change.Value - change.OldValue);
            }
        }
        // SetProgress also calls ResetRewardAction, which clears quest.reward and rebuilds it, so
        // the final reward map comes from that method.
        SetProgress(quest);
        // Quests without a sort id get 16769023 plus their code, so they sort after every quest
        // with a configured sort id.
        if (quest.RecommendedId == 0)
        {
            quest.RecommendedId = 16769023 + questCode;
        }
        return quest;
    }

    public void SetProgress(QuestDetails quest)
    {
        var action = new QuestProgress(quest.Id);
        action.Execute(false);
        var targetProgress = action.target;
        // Progress is clamped to between 0 and the target. For example, target 10 with progress 12
        // gives 10, and progress -3 gives 0.
        var currentProgress = Math.Min(action.progress, targetProgress);
        currentProgress = Math.Max(currentProgress, 0);
        // A finished, unrewarded quest without keep_progress shows full progress whatever the
        // counter says.
        if (quest.Status == QuestStatus.Finished && !quest.Rewarded && !quest.keep_progress)
        {
            quest.value_progress = targetProgress;
        }
        else
        {
            quest.value_progress = currentProgress;
        }
        quest.value_target = targetProgress;
        ResetRewardAction(quest);
    }

    public void ResetQuestRewards(List<QuestDetails> items)
    {
        for (var k = 0; k < items.Count; k++)
        {
            ResetRewardAction(items[k]);
        }
    }

    private void ResetRewardAction(QuestDetails item)
    {
        var action = new GetQuestRewardAction(item.Id);
        action.Execute(true);
        // The reward map is cleared each time, so the values always come from the latest dry run.
        item.reward.Clear();
        item.no_changes_reward = false;
        if (action.DryChanges != null)
        {
            var exists = Enum.GetNames(typeof (ResourceType));
            var reward_found = false;
            for (var i = 0; i < exists.Length; i++)
            {
                var reward_type = exists[i];
                // The || keeps earlier finds: each lookup runs and its result is OR-ed into
                // reward_found.
                reward_found = SearchForReward(item, action, reward_type, GlobalConstants.QuestDetailsConsts.Resources) || reward_found;
            }
            reward_found = SearchForReward(item, action, GlobalConstants.QuestDetailsConsts.Exp, GlobalConstants.QuestDetailsConsts.Stats) || reward_found;
            // With no reward found, or no dry changes, the quest gets one placeholder entry of 0
            // under reward_res_if_no_changes and is flagged no_changes_reward.
            if (!reward_found)
            {
                item.no_changes_reward = true;
                item.reward[item.reward_res_if_no_changes] = 0;
            }
        }
        else
        {
            item.no_changes_reward = true;
            item.reward[item.reward_res_if_no_changes] = 0;
        }
    }

    private bool SearchForReward(QuestDetails item, GetQuestRewardAction reward_action, string reward_type, string reward_object)
    {
        // Only the first change matching class User, the given object and the given name counts.
        // The amount stored is its Value minus OldValue.
        var found = reward_action.DryChanges.Where(c => c.Class == GlobalConstants.QuestDetailsConsts.User && c.Object == reward_object
                                                 && c.Name == reward_type).ToArray();
        if (found.Length > 0)
        {
            var change = found.First();
            item.reward[reward_type] = change.Value - change.OldValue;
            return true;
        }
        return false;
    }

    public void AddSelectedTool(MapObject selectedObject, bool isMoving = false, Int2 hitPos = default(Int2))
    {
        // During the tutorial only object ids that LibProcessor allows can be selected, and other
        // taps do nothing.
        if (!ClassSingleton<LibModel>.@get.TutorialCompleted() && selectedObject != null && !ClassSingleton<LibProcessor>.@get.CheckAllowedId(selectedObject.ObjectId, false))
        {
            return;
        }
        // Tapping the already selected object, or tapping empty ground while something is
        // selected, clears the selection. Any other object replaces the current child with a new
        // SelectObjectTool.
        if ((selectedObject == null && ChildTool != null && ChildTool is SelectObjectTool) || CheckSelectedObjectChildTool(selectedObject))
        {
            RemoveChildTool(false);
        }
        else if (selectedObject != null)
        {
            RemoveChildTool(false);
            var SelectObjectTool = new SelectObjectTool(View, selectedObject, isMoving, hitPos);
            SelectObjectTool.SetupTool();
            AddChildTool(SelectObjectTool);
        }
    }

    private bool CheckSelectedObjectChildTool(MapObject selectedObject)
    {
        return ChildTool != null && ChildTool is SelectObjectTool && ((ChildTool as SelectObjectTool).SelectedObject) == selectedObject;
    }

    private void OnTouchEndedHandler()
    {
        if (!CameraCallbacksCheck()) return;
        // Lifting the finger always returns the pooled selection plane.
        ReturnObjectSelectionPlaneToPool();
    }

    private void OnPreIdleHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck()) return;

        ReturnObjectSelectionPlaneToPool();

        // The hit point's x and z give the map cell. Objects that cannot show a selection, or that
        // are already selected, get no plane.
        var hitPos = Int2.CreateFromFloat(hit.x, hit.z);
        var obj = FindObjectForPosition(hitPos);

        if (obj == null || !obj.CanHaveSelection())
            return;

        if (ChildTool != null && ChildTool is SelectObjectTool && ((ChildTool as SelectObjectTool).SelectedObject) == obj)
            return;

        // The plane sits 0.01 above the object's fixed position and uses the object's selection
        // size, footprint, code and class.
        Vector3 selectionPosition = obj.GetFixedPosition() + new Vector3(0, 0.01f, 0);
        _objectSelectionPlane = MapObjectSelectionHelper.Instance.CreateSelection(selectionPosition, obj.SelectionWidthHeight,
            obj.Width, obj.Height, obj.Code, obj.ClassId);
    }

    private void ReturnObjectSelectionPlaneToPool()
    {
        // Nothing to return when no plane is held or its Selection is already null. After
        // returning, the field is cleared so the plane is not freed twice.
        if (_objectSelectionPlane == null || _objectSelectionPlane.Selection == null)
            return;

        MapObjectSelectionHelper.Instance.FreeSelection(_objectSelectionPlane);
        _objectSelectionPlane = null;
    }

    private void ForceTouchHandler(Vector3 hit, float force)
    {
        // A force touch is handled like a long press at the same point, and the force value is not
        // used.
        OnStationaryHandler(hit);
    }

    private void OnStationaryHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck()) return;

        var hitPos = Int2.CreateFromFloat(hit.x, hit.z);
        var obj = FindObjectForPosition(hitPos);

        // A long press on the object already selected leaves everything as it is.
        if(CheckSelectedObjectChildTool(obj))
            return;

        // Objects with colliders are skipped here; ObjTouchedHandler handles them through their
        // touch event.
        if (obj != null && obj.HasCollider()) return;

        ReturnObjectSelectionPlaneToPool();
        
        // A long press collects a ready resource, otherwise it selects the object in moving mode
        // at the pressed cell.
        if (obj != null && obj.ReadyToCollect)
        {
            RemoveChildTool(false);
            CollectResource(obj);
        }
        else
        {
            AddSelectedTool(obj, true, hitPos);
        }
    }

    /// <summary>
    /// Запрос на выделение и работу с объектом.
    /// </summary>
    /// <param name="hit"></param>
    public void OnRaycastHit(Vector3 hit)
    {
        // The flag drops exactly one raycast after a handled touch or bubble hit, then clears
        // itself.
        if (doNotProcessNext)
        {
            doNotProcessNext = false;
            return;
        }
        
        if (!CameraCallbacksCheck()) return;
        
        ReturnObjectSelectionPlaneToPool();
        
        var hitPos = Int2.CreateFromFloat(hit.x, hit.z);
        var obj = FindObjectForPosition(hitPos);

        // A plain tap collects when the object under it is ready, otherwise it goes to
        // AddSelectedTool, which may toggle the selection off.
        if (obj != null && obj.ReadyToCollect)
        {
            RemoveChildTool(false);
            CollectResource(obj);
        }
        else
        {
            AddSelectedTool(obj);
        }
    }

    private void OnShop(UIEventArgs args)
    {
        // During the tutorial the shop opens the first category, in enum order, that
        // CategoryEnabled allows. With none allowed, the full shop opens.
        if (!ClassSingleton<LibModel>.@get.TutorialCompleted())
        {
            var shopCategories = Enum.GetValues(typeof (ShopCategory));
            foreach (var cat in shopCategories)
            {
                var category = (ShopCategory)(int)cat;
                if (CategoryEnabled(category, false))
                {
                    OpenShopCategoryInternal(category);
                    return;
                }
            }
            
        }
        RemoveChildTool(false);
        var shopTool = new ShopTool(View, true);
        shopTool.SetupTool();
        AddChildTool(shopTool);
    }

    private void OnSettings(UIEventArgs args)
    {
        RemoveChildTool(false);
        // The settings button opens FriendsTool with its default tab.
        var tool = new FriendsTool(View);
        tool.SetupTool();
        AddChildTool(tool);
    }

    public void OpenSettings()
    {
        if (!ClassSingleton<LibModel>.@get.TutorialCompleted())
        {
            ShowMessage(GlobalConstants.DialogStrings.CompleteTutorial, MessageDetailsType.Normal);
        }
        else
        {
            OnSettings(null);
        }
    }

    public void OnBattle(UIEventArgs args)
    {
        ShowAsteroidMap();
    }

    public void ShowAsteroidMap()
    {
        (View as BuilderMapView).EnterCampaignMode();
    }
    public void ShowHyperionAsteroid()
    {
        // Both asteroid shortcuts look up a fixed asteroid code and enter campaign mode focused on
        // it.
        var code = 500201;
        (View as BuilderMapView).EnterCampaignMode(View.GetAsteroidByCode(code));
    }
    public void ShowEndymionAsteroid()
    {
        var code = 500202;
        (View as BuilderMapView).EnterCampaignMode(View.GetAsteroidByCode(code));
    }

    private void OpenScanAndHistory(bool openAttackSheet)
    {
        // The battle log opens only after the PVP and login checks pass, and the attack badge is
        // cleared first.
        if (!CheckPVP()) return;

        if (!OpenLoginCheck()) return;

        DisableBattleButtonCounterAttacks();
        OpenBattleLog(openAttackSheet);
    }

    private void DisableBattleButtonCounterAttacks()
    {
        SetupUIForm<UIFormBattleButton>((p, a) =>
        {
            var form = p.GetFormInstance<UIFormBattleButton>();
            if (form == null) return;
            form.DisableCounterAttacks();
        });
    }

    public void OnBattleDefence()
    {
        OpenScanAndHistory(false);
    }

    private void StatsChangedHandler()
    {
        UpdateFormPlayer();
    }

    public void showAndroidQuests()
    {
        // Only the Android SocialAPI implementation has a quests screen, and other platforms do
        // nothing.
        if (MonoSingleton<SocialAPI>.@get.SocialAPIImpl is SocialAPI_Android)
        {
            (MonoSingleton<SocialAPI>.@get.SocialAPIImpl as SocialAPI_Android).showQuestsGUI();
        }
    }

    #region --- Executing data after start ---

    public void CheckAndExecuteData()
    {
        // With no params the method is called at once with true as the second argument. With
        // params it runs now or after the delay key's value in seconds.
        if (Data == null) return;
        if (Data.Params == null)
        {
            View.TouchHandler();
            InvokeMethodNoParams(Data.MethodName, true);
        }
        else
        {
            // The delay param must hold a float, since it is cast with (float). For example, 0.5
            // starts a job that waits half a second of real time before calling.
            var delay = (float) Data.Params.GetValueOrDefault(DELAY_PARAM_NAME, 0f);
            if (delay > 0)
            {
                _executeDataWithDelayJob = new Job(ExecuteDataWithDelay(delay, Data));
            }
            else
            {
                View.TouchHandler();
                InvokeMethod(Data.MethodName, Data.Params);   
            }
        }
        // Data is cleared even when the call is delayed. The job was handed its own reference, so
        // later writes to Data do not change it.
        Data = null;
    }

    private IEnumerator ExecuteDataWithDelay(float delay, ExecuteData data)
    {
        // Real time is used, so the delay runs the same whatever Time.timeScale is.
        var executeAt = Time.realtimeSinceStartup + delay;
        while (Time.realtimeSinceStartup < executeAt)
        {
            yield return null;
        }
        View.TouchHandler();
        InvokeMethod(data.MethodName, data.Params);
    }

    private void BuildHarvesterJimCall(Dictionary<string, object> params_)
    {
        // The achievement id comes from the asteroid_ach param. An empty value ends the call
        // before the highlight is cleared or the button killed.
        var recommendedId = params_.GetValueOrDefault(ASTEROID_RECOMMENDED_ACH_PARAM_NAME, string.Empty).ToString();
        if (string.IsNullOrEmpty(recommendedId))
        {
            return;
        }
        View.ResetHighlightClassAndAction();
        KillJimCall();
        // dontCheckQuestStatus is true here, so any status and any doability pass, while the
        // show_once preference check still applies.
        var quest = FindRecommendedAchievementById(recommendedId, true);
        if (quest == null)
        {
            return;
        }
        _lastRecommendedIdClicked = quest.Id;
        var tool = new RecommendedAchDialogsTool(View, quest);
        tool.SetupTool();
        AddChildTool(tool); 
    }

    private void BuySpiceHandlerWithParams(Dictionary<string, object> params_)
    {
        BuySpiceHandlerInternal(null);
    }

    #endregion

    private void SetupFormBenchmarkResults(UIFormProxy proxy, UIEventArgs args)
    {
        var form = proxy.GetFormInstance<UIFormBenchmarkResults>();
        if (form == null)
        {
            return;
        }
        List<BenchmarkScrollData> results;
        // The results list must arrive as the event param. Without it, the form is left
        // unsubscribed and empty.
        if (UIEventArgsWithObj.GetParamT(args, out results) == false)
        {
            return;
        }
        Subscribe(form.OnCloseEvent, BenchmarkResultsFormClosedHandler);
        form.Refresh(results);
    }

    private void BenchmarkResultsFormClosedHandler(UIEventArgs args)
    {
        // Closing the form also asks the App to drop its benchmark data, after which
        // HasBenchmarkResults no longer holds for the App's data.
        CloseUIForm<UIFormBenchmarkResults>();
        if (MonoSingleton<App>.isInstantinated)
        {
            MonoSingleton<App>.@get.DestroyBenchmarkData();
        }
    }

    private void ShowDeckControl()
    {
    }
}
