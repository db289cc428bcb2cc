/*
 * Displays a scrollable list of quests and forwards presses on item buttons to its owner through
 * callback fields. Refresh first resizes the list according to whether the first quest is
 * recommended, then flags the first non-recommended quest, shows a loading label and passes the
 * quests to the scroll list. The label is hidden again when the list raises its initialized event,
 * which is subscribed only while the form is enabled. Item buttons carry an integer id in their
 * content string, which is parsed and passed to the matching callback. The owner can also lock,
 * unlock or scroll the list to an index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;

public class FormTaskManager : PureForm
{  
	public CallbackI        GetRewardCallback;
	public CallbackI        OptionalStepCallback;
	public CallbackI        OfferChallengeCallback;
	public Callback         OnCloseClickedCallback;
	public Callback         OnAllQuestsScrollListInitializedCallback;

	public PureScrollList   AllQuestsScrollList;
	public PureWidget       QuestsGroup;
	public PureWidget       ScrollButtonsGroup;

	public PureLORLEBEXLabelWidget AllQuestsScrollLoadingTextSprite;
	public PureLORLEBEXLabelWidget TitleTextSprite;

	public PureClippingSetup ClippingSetup;

	public float AllQuestsScrollListDefaultY;
	public float AllQuestsScrollListDefaultHeight;

	protected override void OnEnable ()
	{
		base.OnEnable ();

		TitleTextSprite.Text = GlobalConstants.FormTaskManagerConstants.TitleText;
		AllQuestsScrollLoadingTextSprite.Text = GlobalConstants.FormTaskManagerConstants.LoadingText;

		// Paired with the removal in OnDisable, so the handler is attached once per enable cycle.
		AllQuestsScrollList.ScrollInitializedCallback += AllQuestsScrollListInitizalized;
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		AllQuestsScrollList.ScrollInitializedCallback -= AllQuestsScrollListInitizalized;
	}


	/// <summary>
	/// Hides the loading label that Refresh turned on, then tells the owner that the list is ready.
	/// </summary>
	void AllQuestsScrollListInitizalized(object obj)
	{
		AllQuestsScrollLoadingTextSprite.Active = false;

		if (OnAllQuestsScrollListInitializedCallback != null)
		{
			OnAllQuestsScrollListInitializedCallback();
		}
	}

	public void Refresh(List<QuestDetails> quests)
	{
		// Layout and flags are updated before the data reaches the scroll list, so the items it
		// passes on already carry the new first_not_recommended_achievement values.
		ControlAllQuestsScrollListParametersByRecommendedAchievementExistance (quests);
		ControlFirstNotRecommendedAchievement (quests);

		AllQuestsScrollLoadingTextSprite.Active = true;

		List<IScrollItemData> dataList = quests.Cast<IScrollItemData>().ToList();
		AllQuestsScrollList.Refresh(dataList);
	}

	void ControlAllQuestsScrollListParametersByRecommendedAchievementExistance(List<QuestDetails> quests)
	{
		if (quests == null || quests.Count == 0)
		{
			return;
		}

		const int TitleHeightOffset = 30; 

		// Only the first quest decides the layout. Null or empty input leaves the previous
		// position and height unchanged.
		QuestDetails quest = quests[0];
		if (!quest.IsRecommended)
		{
			// Integer division gives 30 / -2 = -15. With a default Y of 100 and height of 400, a
			// non-recommended first quest yields Y 85 and height 430. A recommended one restores
			// exactly 100 and 400.
			AllQuestsScrollList.Transform.Y = AllQuestsScrollListDefaultY + TitleHeightOffset / -2;
			AllQuestsScrollList.Transform.Height = AllQuestsScrollListDefaultHeight + TitleHeightOffset;
		}
		else
		{
			AllQuestsScrollList.Transform.Y = AllQuestsScrollListDefaultY;
			AllQuestsScrollList.Transform.Height = AllQuestsScrollListDefaultHeight;
		}
		AllQuestsScrollList.Transform.UpdateTransform();
	}

	void ControlFirstNotRecommendedAchievement(List<QuestDetails> quests)
	{
		if (quests == null)
		{
			return;
		}

		QuestDetails quest;
		bool foundFirstNotRecommendedAchievement = false;
		// At most one quest, the first non-recommended one, ends up true. Every other quest,
		// recommended ones included, is reset to false, which clears flags left by an earlier
		// Refresh.
		for (int i = 0; i < quests.Count; i++)
		{
			quest = quests[i];

			if (!quest.IsRecommended && !foundFirstNotRecommendedAchievement)
			{
				quest.first_not_recommended_achievement = true;
				foundFirstNotRecommendedAchievement = true;
			}
			else
			{
				quest.first_not_recommended_achievement = false;
			}
		}
	}

	void Close_PureMessage()
	{
		if (OnCloseClickedCallback != null)
		{
			OnCloseClickedCallback();
		}
	}

	void GetReward_PureMessage(object sender)
	{
		// The id comes from the button's content text. Text that isn't an integer skips the
		// callback silently; the same holds for the two handlers below.
		var button = sender as PureButton;
		int id;
		if (GetRewardCallback != null && int.TryParse(button.Content.ContentString, out id))
		{
			GetRewardCallback(id);
		}
	}

	void OptionalStep_PureMessage(object sender)
	{
		var button = sender as PureButton;
		int id;
		if (OptionalStepCallback != null && int.TryParse(button.Content.ContentString, out id))
		{
			OptionalStepCallback(id);
		}
	}

	void OfferChallenge_PureMessage(object sender)
	{
		var button = sender as PureButton;
		int id;
		if (OfferChallengeCallback != null && int.TryParse(button.Content.ContentString, out id))
		{
			OfferChallengeCallback(id);
		}
	}

    void ShowAchievements_PureMessage(object sender)
    {
        MonoSingleton<SocialAPI>.get.showAchievementGUI();
    }

	/// <summary>
	/// The scrolledCb action is handed straight to the scroll list along with the index.
	/// </summary>
	public void ScrollToAchievement (int achievementToClaimIndex, Action scrolledCb)
	{
		AllQuestsScrollList.ScrollTo(achievementToClaimIndex, true, scrolledCb);
	}

	public void UnlockScroll()
	{
		AllQuestsScrollList.Locked = false;
	}

	public void LockScroll()
	{
		AllQuestsScrollList.Locked = true;
	}
}
