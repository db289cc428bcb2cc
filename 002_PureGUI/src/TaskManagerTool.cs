/*
 * Shows a task and achievement list form and walks the player through claiming finished,
 * unrewarded achievements one after another, keeping a shared quest list in step with the form.
 * UpdateFormTaskmanager picks a quest, locks the list and scrolls to it. The form's scrolled-to
 * event then marks that quest seen and plays a star animation. The animation's completion callback
 * may find an already complete follow-up quest in the same group and claim a reward through
 * GetQuestRewardHandler, which updates the quest in place, plays a reward counter and reruns the
 * selection. The flags below carry state between these callbacks and block re-entry while a scroll
 * or animation is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TaskManagerTool : ToolBase
{
    /// <summary>
    /// List handed in by the caller and changed in place: flags are set and regular tasks are
    /// removed, so the caller's list reflects each claim.
    /// </summary>
    private List<QuestDetails> _quests;

    /// <summary>
    /// Id of the quest being scrolled to, or -1 for none. UpdateFormTaskmanager sets it, and
    /// ScrolledToHandler consumes and resets it.
    /// </summary>
    private int _scrollToId = -1;
    /// <summary>
    /// False until SetupTool runs. While false, an update that finds nothing to claim scrolls the
    /// list back to index 0.
    /// </summary>
    private bool _inited = false;
    /// <summary>
    /// Stays true from the start of a targeted scroll until ScrolledToHandler or
    /// StarsAnimationCompleted finishes. RefreshForm and UpdateFormTaskmanager return early while
    /// it is set.
    /// </summary>
    private bool _updatingIsInProcess;
    /// <summary>
    /// Name of a quest the next update should prefer over the normal search order.
    /// </summary>
    private string _autoClaimName = string.Empty;
    /// <summary>
    /// Lets GetQuestRewardHandler tell whether View.SendActions already ran UpdateFormTaskmanager,
    /// so the update doesn't run twice.
    /// </summary>
    private bool _updateFormStarted;
    /// <summary>
    /// Starts true, so scroll events the form raises on its own are ignored until a targeted scroll
    /// arms the handler.
    /// </summary>
    private bool _ignoreScrolledToHandler = true;

    public TaskManagerTool(MapView view, List<QuestDetails> quests)
        : base(view)
    {
        _quests = quests;
    }

    public override void SetupTool()
    {
        base.SetupTool();
        // Marks the tool ready only after base setup. From then on, updates with nothing to claim
        // no longer force the list to the top.
        _inited = true;
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // A repeated call during teardown returns here.
        if (_isDestroying) return;

        var builder = View.ActiveTool as MainBuilderTool;
        if (builder != null)
        {
            builder.CheckUnrewardedAchievements();
        }

        base.Destroy();
    }

    public void RefreshForm()
    {
        // Skips a rebuild while a targeted scroll or star animation is still pending.
        if (_updatingIsInProcess) return;

        this.SetupUIForm<UIFormTaskManager>((proxy, args) =>
        {
            UIFormTaskManager formInstance = proxy.GetFormInstance<UIFormTaskManager>();
            if (formInstance != null)
            {
                formInstance.Refresh(_quests);
            }
        }, null);
    }

    public void UpdateFormTaskmanager()
    {
        if (_updatingIsInProcess) return;

        // Scroll to uncollected reward achievements
        _updateFormStarted = true;
        // Setting this flag tells GetQuestRewardHandler that an update ran during
        // View.SendActions.
        _scrollToId = -1;

        var formTaskManager = GetForm<UIFormTaskManager>();
        if (formTaskManager != null)
        {
            MonoSingleton<SocialAPI>.Instance.ReportProgress();
            formTaskManager.Refresh(_quests);

            {
                // Search order: if a name is set, only that finished, unrewarded, unseen quest is
                // matched. Otherwise the first recommended quest wins, then a seen one, then an
                // unseen one. Example: for [A seen, B recommended], both finished and unrewarded,
                // index is 1 because the recommended check runs first.
                var index = -1;
                if (!string.IsNullOrEmpty(_autoClaimName))
                {
                    // Search for this achievement by name
                    index =
                        _quests.FindIndex(a => a.Name == _autoClaimName && a.Status == QuestStatus.Finished && !a.Rewarded && !a.Seen);
                }
                else
                {
                    // Search for unrewarded recommended achievements
                    index = _quests.FindIndex(a => a.Status == QuestStatus.Finished && !a.Rewarded && a.IsRecommended);

                    if (index == -1)
                    {
                        // Search for unrewarded seen achievements
                        index = _quests.FindIndex(a => a.Status == QuestStatus.Finished && !a.Rewarded && a.Seen);
                    }

                    if (index == -1)
                    {
                        // Search for unrewarded achievements
                        index = _quests.FindIndex(a => a.Status == QuestStatus.Finished && !a.Rewarded && !a.Seen);
                    }
                }

                // If the named quest no longer matches, the name is dropped and any unseen,
                // finished, unrewarded quest is used instead.
                if (!string.IsNullOrEmpty(_autoClaimName) && index == -1)
                {
                    _autoClaimName = string.Empty;

                    // Search for unrewarded achievements
                    index = _quests.FindIndex(a => a.Status == QuestStatus.Finished && !a.Rewarded && !a.Seen);
                }

                // Nothing to claim, so scrolling is freed. Before SetupTool, the list returns to
                // the top and the handler stays disarmed for that scroll.
                if (index == -1)
                {
                    formTaskManager.UnlockScroll();

                    if (!_inited)
                    {
                        _ignoreScrolledToHandler = true;
                        formTaskManager.ScrollToAchievement(0);
                    }

                    return;
                }
                else
                {
                    // Records the target, blocks further updates and locks scrolling. The handler
                    // is armed just before the scroll, so only this scroll's event is handled.
                    _scrollToId = _quests[index].Id;
                    _updatingIsInProcess = true;
                    formTaskManager.LockScroll();

                    _ignoreScrolledToHandler = false;
                    formTaskManager.ScrollToAchievement(index);
                }
            }
        }
    }

    private void StarsAnimationCompleted(int questId)
    {
        _autoClaimName = string.Empty;
        // Ends the in-process guard that ScrolledToHandler left set while the stars played.
        _updatingIsInProcess = false;

        bool claimNext = false;

        var form = GetForm<UIFormTaskManager>();
        if (form != null)
        {
            var i = _quests.FindIndex(q => q.Id == questId);
            if (i != -1)
            {
                var quest = _quests[i];

                var builder = View.ActiveTool as MainBuilderTool;
                // Only non-recommended quests chain on. The group is searched for a quest that
                // starts after this one and either shares its SortId or is itself not recommended.
                if (!quest.IsRecommended && builder != null)
                {
                    var group = builder.GetAchievementGroup(quest);
                    if (group != null)
                    {
                        var nextQuest = group.Find(a => a.StartAfter != 0 && a.StartAfter == questId && (a.SortId == quest.SortId || !a.IsRecommended));
                        if (nextQuest != null)
                        {
                            builder.SetProgress(nextQuest);

                            // If the follow-up is already complete after SetProgress, claimNext
                            // claims a reward right away. _autoClaimName keeps this quest's name
                            // for the next update's search.
                            if (nextQuest.value_progress == nextQuest.value_target)
                            {
                                claimNext = true;
                                _autoClaimName = _quests[i].Name;
                            }
                        }
                    }
                }

                // The widget is only redrawn when no claim follows, because the claim path
                // refreshes the form through its own update.
                var item = form.AllQuestsScrollList.GetWidgetAccordingData(form.AllQuestsScrollList.ItemsData.Find(i1 => i1 == quest)) as UITaskItemWidget;
                if (item != null && !claimNext)
                {
                    item.RefreshBase(item.ScrollItemData);
                }
            }

            // During the tutorial the list stays locked.
            if (ClassSingleton<LibModel>.Instance.TutorialCompleted())
            {
                form.UnlockScroll();
            }

            if (claimNext)
            {
                // Reuses the reward handler as if the form had raised its reward event for
                // questId.
                GetQuestRewardHandler(new UIEventArgsWithObj(form, questId));
            }
        }
    }

    public override void AddForm(string type)
    {
        // Only the task manager form type is handled; any other name does nothing.
        if (type == typeof (UIFormTaskManager).Name)
        {
            var proxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormTaskManager));
            AddFormProxy(proxy);
            proxy.SetupWithNullParam(SetupFormTaskManager, false);
            proxy.SetupForm();
            proxy.ShowOrHide(true);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof (UIFormTaskManager).Name);
    }

    public override void RemoveAllForms()
    {
        CloseFormProxy(GetFormProxy(typeof (UIFormTaskManager)));
    }

    private void SetupFormTaskManager(UIFormProxy proxy, UIEventArgs param)
    {
        var formInstance = proxy.GetFormInstance<UIFormTaskManager>();
        if (formInstance == null) return;

        // Every claim-flow callback in this class is reached through these subscriptions.
        Subscribe(formInstance.CloseEvent, OnCloseTasksForm);
        Subscribe(formInstance.OptionalStepEvent, OptionalStepHandler);
        Subscribe(formInstance.GetRewardEvent, GetQuestRewardHandler);
        Subscribe(formInstance.ScrollInitializedEvent, ScrollInitedHandler);
        Subscribe(formInstance.ScrolledToEvent, ScrolledToHandler);
        Subscribe(formInstance.OfferChallengeEvent, OfferChallengeHandler);
        Subscribe(formInstance.AchievementEvent, AchievementsHandler);

        // With no quest list there is nothing to select, so the first update is skipped.
        if (_quests != null)
        {
            UpdateFormTaskmanager();
        }
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }
    private void OnCloseTasksForm(UIEventArgs args)
    {
        Destroy();
    }
    private void OptionalStepHandler(UIEventArgs args)
    {
        int questId = -1;
        // Args that carry no int are ignored.
        if (UIEventArgsWithObj.GetParamInt(args, out questId))
        {
            new ExecuteQuestAction(questId).Execute(false, true, true, true);
        }
    }
    private void AchievementsHandler(UIEventArgs args)
    {
        MonoSingleton<SocialAPI>.Instance.showAchievementGUI();
    }

    private void OfferChallengeHandler(UIEventArgs args)
    {
        int questId;
        if (!UIEventArgsWithObj.GetParamInt(args, out questId)) return;
        zalleZo.Debug(this, "Offer challenge, id=" + questId);

        List<string> names = new List<string>();
        // Only friends with a non-empty gc_id are included; their name field is what gets sent.
        foreach (var o in MonoSingleton<SocialAPI>.Instance.friends)
        {
            var name = o;
            if (string.IsNullOrEmpty(name.gc_id)) continue;
            names.Add(name.name);
        }

        // The quest id is passed as a string identifier for the achievement.
        MonoSingleton<SocialAPI>.Instance.IssueAchievementChallenge(questId.ToString(), names.ToArray(), GlobalConstants.FormTaskManagerConstants.OfferChallengeText);

    }

    private void ScrollInitedHandler(UIEventArgs args)
    {
        // During the tutorial, with a scroll pending, the scroll-ready event replaces the
        // scrolled-to event: it arms the handler and calls it directly.
        if (!ClassSingleton<LibModel>.Instance.TutorialCompleted() && _updatingIsInProcess)
        {
            _ignoreScrolledToHandler = false;
            ScrolledToHandler(null);
        }
    }

    private void ScrolledToHandler(UIEventArgs obj)
    {
        if (_ignoreScrolledToHandler) return;

        // Disarms itself so that repeated scroll events handle a target at most once.
        _ignoreScrolledToHandler = true;
        
        var form = GetForm<UIFormTaskManager>();

        var id = _quests.FindIndex(quest => quest.Id == _scrollToId);
        if (id != -1)
        {
            _scrollToId = -1;

            // An unseen target is marked seen locally and through SeeQuestAction. If its widget
            // exists, the stars play and the method returns with the guard still set, and
            // StarsAnimationCompleted clears it later.
            if (!_quests[id].Seen)
            {
                _quests[id].Seen = true;

                var action = new SeeQuestAction(_quests[id].Id);
                ExecuteAction(action, false);

                if (form != null && form.AllQuestsScrollList.ItemsData != null)
                {
                    var item =
                        form.AllQuestsScrollList.GetWidgetAccordingData(
                            form.AllQuestsScrollList.ItemsData.Find(i => i == _quests[id])) as UITaskItemWidget;
                    if (item != null)
                    {
                        item.AnimateStars(_quests[id], StarsAnimationCompleted, _quests[id].Id);
                        return;
                    }
                }
            }
        }

        // Reached when no animation starts, so scrolling and the guard are released here.
        if (ClassSingleton<LibModel>.Instance.TutorialCompleted())
        {
            form.UnlockScroll();
        }

        _updatingIsInProcess = false;        
    }

    private void GetQuestRewardHandler(UIEventArgs args)
    {
        int questId = -1;
        if (UIEventArgsWithObj.GetParamInt(args, out questId))
        {
            var action = new GetQuestRewardAction(questId);
            var successfulRequest = ExecuteAction(action, true);

            // Local quest state changes only after the reward request succeeds.
            if (successfulRequest)
            {
                var formTaskManager = GetForm<UIFormTaskManager>();
                if (formTaskManager != null)
                {
                    // Walks from the end and stops at the first quest with this id.
                    for (var i = _quests.Count - 1; i > -1; i--)
                    {
                        if (_quests[i].Id == questId)
                        {
                            _quests[i].Rewarded = true;
                            _quests[i].IsRecommended = false;
                            _quests[i].RecommendedId = 16769023 + questId;

                            // Regular quests leave the list. Achievement and unknown types stay,
                            // marked as rewarded, play the reward counter and become the
                            // auto-claim target.
                            if (_quests[i].Type == QuestType.quest)
                            {
                                // Remove regular tasks from the list
                                _quests.RemoveAt(i);
                            }
                            else if(_quests[i].Type == QuestType.achievement || _quests[i].Type == QuestType.unknown)
                            {
                                StartAnimation(_quests[i]);
                                _autoClaimName = _quests[i].Name;
                                if (ParentTool is MainBuilderTool)
                                {
                                    (ParentTool as MainBuilderTool).UpdateAchievementAfterReward(_quests[i]);
                                }
                            }

                            break;
                        }
                    }


                    // Cleared before SendActions. If SendActions triggers UpdateFormTaskmanager,
                    // the flag turns true and the call below is skipped; otherwise the guard is
                    // cleared and the update runs here.
                    _updateFormStarted = false;

                    View.SendActions(true);
                    if (!_updateFormStarted)
                    {
                        _updatingIsInProcess = false;
                        UpdateFormTaskmanager();
                    }
                }
            }
        }
    }

    private void StartAnimation(QuestDetails quest)
    {
        var form = GetForm<UIFormTaskManager>();
        if (form == null) return;

        var widget = form.AllQuestsScrollList.GetWidgetAccordingData(form.AllQuestsScrollList.ItemsData.Find(i => i == quest)) as UITaskItemWidget;
        if (widget == null) return;

        // The label is swapped only while the icon group is cloned, so the copy shows the reward
        // (a reward string of "50" shows "+50") and the widget keeps its old text.
        var s = widget.AchievementReward.text;
        widget.AchievementReward.text = string.Format("+{0}", quest.GetRewardString());
        var go =
            (GameObject)
                UnityEngine.Object.Instantiate(widget.RewardCounterIconGroup, widget.RewardCounterIconGroup.transform.position, Quaternion.identity);

        widget.AchievementReward.text = s;
        var rt = go.GetComponent<RectTransform>();
        if (rt != null)
        {
            // Moves the clone under the form's parent and keeps its world position, so it appears
            // where the icon was.
            rt.SetParent(form.transform.parent, true);
        }
        else
        {
            go.transform.parent = form.transform.parent;
        }

        var anim = go.GetComponent("CounterSpriteAnimation") as CounterSpriteAnimation;
        // Without a CounterSpriteAnimation the clone is left in place and no sound plays.
        if (anim == null) return;

        anim.StartAnimation(AnimationFinishHandler);

        MapView.PlaySound2D(quest.GetRewardSound());
    }

    private static void AnimationFinishHandler(CounterSpriteAnimation sender, bool res)
    {
        if (sender == null) return;
        // Removes the cloned counter once its animation reports that it has finished.
        UnityEngine.Object.Destroy(sender.gameObject);
    }
}
