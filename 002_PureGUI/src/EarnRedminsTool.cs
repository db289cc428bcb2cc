/*
 * Shows the quest reward form for a list of quests and handles its close, optional-step and
 * claim-reward events. The tool keeps the caller's list and edits it in place when a reward is
 * claimed, then refreshes the form from it. Quest rewards are reset through the active
 * MainBuilderTool at construction and after each model change. Claiming sends actions, refreshes
 * inbox subscriptions, lets the parent MainBuilderTool update or remove achievements, and animates
 * the reward for tasks and achievements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class EarnRedminsTool : ToolBase
{
	#region Additional variables

	private List<QuestDetails> _quests = new List<QuestDetails>();

	#endregion

	public EarnRedminsTool(MapView view, List<QuestDetails> quests) : base(view)
	{
		// The passed list replaces the initial one, so edits made here are seen by anyone holding
		// the same list.
		_quests = quests;
		ResetRewards();
	}

	#region Tooltips

	public override void AddForm(string type)
	{
		if (type == typeof(UIFormEarnRedmins).Name)
		{
			UIFormProxy formProxyEarnRedmins = UIFormManager.Instance.GetFormProxy(typeof(UIFormEarnRedmins));

			AddFormProxy(formProxyEarnRedmins);

			// The setup callback subscribes the form's three events and fills it with _quests
			// before the form is set up and shown.
			formProxyEarnRedmins.SetupWithNullParam(SetupFormEarnRedmins, false);

			formProxyEarnRedmins.SetupForm(true);

			formProxyEarnRedmins.ShowOrHide(true);
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormEarnRedmins).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy(GetFormProxy(typeof(UIFormEarnRedmins)));
	}

	#endregion

	private void SetupFormEarnRedmins(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormEarnRedmins questsTooltip = proxy.GetFormInstance<UIFormEarnRedmins>();
		if (questsTooltip == null)
		{
			return;
		}

		Subscribe(questsTooltip.CloseEvent, OnCloseEarnRedminsForm);
		Subscribe(questsTooltip.OptionalStepEvent, OptionalStepHandler);
		Subscribe(questsTooltip.GetRewardEvent, GetQuestRewardHandler);

		questsTooltip.Refresh(_quests);
	}

	public void RefreshForm()
	{
		UIFormProxy formProxyEarnRedmins = GetFormProxy<UIFormEarnRedmins>();
		if (formProxyEarnRedmins != null)
		{
			formProxyEarnRedmins.SetupWithNullParam(RefreshFormList, false);
		}
	}

	private void RefreshFormList(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormEarnRedmins questsTooltip = proxy.GetFormInstance<UIFormEarnRedmins>();
		if (questsTooltip == null)
		{
			return;
		}

		questsTooltip.Refresh(_quests);
	}

	#region Implementing base functionality

	protected override void Initialize()
	{
		ClassSingleton<LibModel>.get.ModelChangedCallback += OnModelChanged;
	}

	protected override void UnsubscribeToEvents()
	{
		ClassSingleton<LibModel>.get.ModelChangedCallback -= OnModelChanged;
	}

	#endregion

	#region Handlers

	private void OnCloseEarnRedminsForm(UIEventArgs args)
	{
		Destroy(false);
	}

	private void OptionalStepHandler(UIEventArgs args)
	{
		int questId;
		if (!UIEventArgsWithObj.GetParamInt(args, out questId))
		{
			return;
		}

		// Only a successful step sends the queued actions and may prompt for a social connection.
		bool success = ExecuteQuestWithId(questId);
		if (success)
		{
			View.SendActions(true);
			MonoSingleton<SocialConnectionHelper>.get.ShowConnectionDialogIfNeeded();
		}
	}

	private void GetQuestRewardHandler(UIEventArgs args)
	{
		int questId;
		if (!UIEventArgsWithObj.GetParamInt(args, out questId))
		{
			return;
		}

		bool updateList = false;
		GetQuestRewardAction action = new GetQuestRewardAction(questId);
		QuestDetails questReward = null;

		bool res = ExecuteAction(action, true);
		if (res)
		{
			// The local list is updated only when the form is open; otherwise the reward action
			// still runs but _quests stays unchanged.
			UIFormEarnRedmins questsTooltip = GetForm<UIFormEarnRedmins>();
			if (questsTooltip != null)
			{
				for (int i = _quests.Count - 1; i > -1; i--)
				{
					if (_quests[i].Id == questId)
					{
						questReward = _quests[i];
						_quests[i].Rewarded = true;
						_quests[i].IsRecommended = false;
						// For example quest 5 gets RecommendedId 16769028.
						_quests[i].RecommendedId = 16769023 + questId;

						// Plain quests leave the list; tasks and achievements stay, marked
						// rewarded, and get the reward animation.
						if (_quests[i].Type == QuestType.quest)
						{
							_quests.RemoveAt(i);
						}
						else if (_quests[i].Type == QuestType.task || _quests[i].Type == QuestType.achievement)
						{
							StartAnimation(_quests[i]);
							if (ParentTool is MainBuilderTool)
							{
								// A true result from the parent suppresses the scroll to the top
								// below.
								updateList = (ParentTool as MainBuilderTool).UpdateAchievementAfterReward(_quests[i]);
							}
						}

						// Stops at the first match from the end, so with duplicate ids only the
						// last entry is updated.
						break;
					}
				}

				View.SendActions(true);

				ClassSingleton<LibModel>.get.RefreshSubscriptionsInInbox();

				if (ParentTool is MainBuilderTool && questReward != null)
				{
					(ParentTool as MainBuilderTool).RemoveAchievementAfterRewardRepeatableNotAlwaysVisible(questReward);
				}

				questsTooltip.Refresh(_quests);
				if (_quests.Count > 0 && !updateList)
				{
					questsTooltip.ScrollAllQuestsTo(0);
				}
			}
		}
	}

	#endregion

	private void OnModelChanged(Changes chs)
	{
		ResetRewards();
	}

	private void ResetRewards()
	{
		MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
		if (tool != null)
		{
			tool.ResetQuestRewards(_quests);
		}
	}

	public override void Destroy(bool stopAllJobs = false)
	{
		// Returns early once destruction has begun; otherwise the active MainBuilderTool checks
		// unrewarded social achievements before the base teardown.
		if (_isDestroying)
		{
			return;
		}

		MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
		if (tool != null)
		{
			tool.CheckUnrewardedSocialAchievements();
		}

		base.Destroy(stopAllJobs);

	}

	internal void ScrollToTop()
	{
		UIFormProxy formProxyEarnRedmins = GetFormProxy<UIFormEarnRedmins>();
		if (formProxyEarnRedmins != null)
		{
			formProxyEarnRedmins.SetupWithNullParam(ScrollListToTop, false);
		}
	}

	private void ScrollListToTop(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormEarnRedmins questsTooltip = proxy.GetFormInstance<UIFormEarnRedmins>();
		if (questsTooltip == null)
		{
			return;
		}

		questsTooltip.ScrollAllQuestsTo(0);
	}

	private void StartAnimation(QuestDetails quest)
	{
		UIFormEarnRedmins questsTooltip = GetForm<UIFormEarnRedmins>();
		if (questsTooltip == null)
		{
			return;
		}

		UIEarnRedminItemWidget listWidget = questsTooltip.AllQuestsScrollList.GetWidgetAccordingData(questsTooltip.AllQuestsScrollList.ItemsData.Find(i => i == quest)) as UIEarnRedminItemWidget;
		if (listWidget == null)
		{
			return;
		}

		// The counter shows the "+reward" string only while the icon group is cloned, so the copy
		// carries it and the list item keeps its original text.
		string tmp = listWidget.RewardCounter.text;
		listWidget.RewardCounter.text = string.Format("+{0}", quest.GetRewardString());
		GameObject questRewardTooltip = (GameObject)Object.Instantiate(listWidget.RewardCounterIconGroup, listWidget.RewardCounterIconGroup.transform.position, Quaternion.identity);
		listWidget.RewardCounter.text = tmp;

		RectTransform rt = questRewardTooltip.GetComponent<RectTransform>();
		if (rt != null)
		{
			// Reparenting to the form's parent with world position kept leaves the copy where the
			// list icon was, outside the scrolling list.
			rt.SetParent(questsTooltip.transform.parent, true);
		}
		else
		{
			questRewardTooltip.transform.parent = questsTooltip.transform.parent;
		}

		CounterSpriteAnimation animation = questRewardTooltip.GetComponent<CounterSpriteAnimation>();
		// Without an animation component the copy stays in place and no sound plays.
		if (animation == null)
		{
			return;
		}

		animation.StartAnimation(AnimationFinishHandler);
		MapView.PlaySound2D(quest.GetRewardSound());
	}

	private static void AnimationFinishHandler(CounterSpriteAnimation sender, bool res)
	{
		if (sender == null)
		{
			return;
		}

		// Destroys the animated copy once its animation reports back, whatever the result.
		Object.Destroy(sender.gameObject);
	}
}
