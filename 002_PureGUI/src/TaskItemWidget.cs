/*
 * Scroll-list item that renders one QuestDetails entry as either a campaign mission card or an
 * achievement card. Refresh localizes the fixed captions, caches the full width of the progress
 * bar once, and then switches on the quest type to fill one of the two layouts. The achievement
 * layout decides the progress bar, stars, repeatable marker, claim, challenge and optional-step
 * buttons, and the spice reward from the item's status flags and LibModel records. Star animation
 * is handed to an optional StarsAnimator on the same GameObject; AnimateStars stores a completion
 * callback there, and OnDisable clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

[AddComponentMenu("PureGUI/Widgets/TaskItemWidget")]
public class TaskItemWidget : PureScrollItem
{
    public PureWidget DescriptionBox;

    public PureWidget CampaignItemsGroup;
    public PureLORLEBEXLabelWidget CampaignMissionId;
    public PureLORLEBEXLabelWidget CampaignMissionName;
    public PureLORLEBEXLabelWidget CampaignMissionDescription;
    public PureButton CampaignStartButton;

    public SmoothTextCounter AvailableLootMinerals;
    public SmoothTextCounter AvailableLootUranium;
    public IconValueCostCounter AvailableLootCrystal;

    public PureLORLEBEXLabelWidget TextCampaignTitleSprite;
    public PureLORLEBEXLabelWidget ButtonStartTextSprite;

    public PureLORLEBEXLabelWidget RecommendedAchievementTextSprite;
    public PureLORLEBEXLabelWidget AchievementsTextSprite;
    public PureWidget AchievementItemsGroup;
    public PureWidget AchievementRewardGroup;
    public PureWidget RecommendedAchievementTextGroup;

    public PureWidget AchievementStar1;
    public PureWidget AchievementStar2;
    public PureWidget AchievementStar3;
    public PureWidget AchievementStar4;
    public PureWidget AchievementStar5;

    public PureWidget AchievementStar1Inactive;
    public PureWidget AchievementStar2Inactive;
    public PureWidget AchievementStar3Inactive;
    public PureWidget AchievementStar4Inactive;
    public PureWidget AchievementStar5Inactive;

    public PureLORLEBEXLabelWidget AchievementDescription;
    public PureLORLEBEXLabelWidget AchievementTitle;
    public PureButton AchievementClaimRewardButton;
    public PureButton ButtonOfferChallenge;
    public PureLORLEBEXLabelWidget AchievementClaimRewardText;
    public PureLORLEBEXLabelWidget OfferChallengeButtonText;

    public PureButton AchievementOptionalStepButton;
    public PureLORLEBEXLabelWidget AchievementOptionalText;

    public PureWidget Repeatable;
    public PureSprite FinishedRepeatebleSprite;
    public PureSprite NotFinishedRepeatebleSprite;
    public PureSprite AchievementProgress;

    public PureLORLEBEXLabelWidget AchievementProgressText;
    public PureLORLEBEXLabelWidget AchievementCompleteText;

    public PureLORLEBEXLabelWidget AchievementReward;
    public PureSprite AchievementRewardIcon;

    public PureLORLEBEXLabelWidget RewardsLabelText;
    /// <summary>
    /// Horizontal gap added between the mission id text and the mission name.
    /// </summary>
    public int LabelTextOffset = 0;

    public PureWidget StarsGroup;

    static public string WidgetName = string.Empty;

    /// <summary>
    /// float.MinValue marks "not yet measured"; Refresh replaces it with the bar's width at full
    /// progress.
    /// </summary>
    private float _progressWidth = float.MinValue;

    /// <summary>
    /// Reused for every campaign refresh; only its cost and type change.
    /// </summary>
    private CrystalCost _availableLootCrystalCost = new CrystalCost(1, CrystalType.none);

    /// <summary>
    /// Star slots in order, indexed 0-4 by ActivateStars, so star counts above five would overrun
    /// them.
    /// </summary>
    private List<PureWidget> _achievementStars;
    private List<PureWidget> _achievementStarsInactive;

    public QuestDetails QuestDetailsItem;

    protected override void Awake()
    {
        base.Awake();

        // The null checks build each list only once, from the five inspector fields in order.
        if (_achievementStars == null)
        {
            _achievementStars = new List<PureWidget>() {
                AchievementStar1,
                AchievementStar2,
                AchievementStar3,
                AchievementStar4,
                AchievementStar5
            };
        }

        if (_achievementStarsInactive == null)
        {
            _achievementStarsInactive = new List<PureWidget>() {
                AchievementStar1Inactive,
                AchievementStar2Inactive,
                AchievementStar3Inactive,
                AchievementStar4Inactive,
                AchievementStar5Inactive
            };
        }
    }

    protected override void OnDisable()
    {
        // Drops the callback set by AnimateStars, so a disabled item no longer holds it.
        StarsAnimator sa = GetStarsAnimatorComponent();
        if (sa != null)
        {
            sa.OnAnimationCompleted = null;
        }

        base.OnDisable();
    }

    /// <summary>
    /// Each label is optional here; a missing reference is skipped instead of throwing.
    /// </summary>
    void LocalizeLocalizableTextSprites()
    {
        if (AchievementCompleteText != null)
        {
            AchievementCompleteText.Text = GlobalConstants.FormEarnRedminsConstants.AchievementCompleted;
        }

        if (AchievementsTextSprite != null)
        {
            AchievementsTextSprite.Text = GlobalConstants.FormTaskManagerConstants.AchievementsText;
        }

        if (RecommendedAchievementTextSprite != null)
        {
            RecommendedAchievementTextSprite.Text = GlobalConstants.FormTaskManagerConstants.RecommendedAchievementText;
        }

        if (RewardsLabelText != null)
        {
            RewardsLabelText.Text = GlobalConstants.FormTaskManagerConstants.RewardsLabelText;
        }

        if (AchievementClaimRewardText != null)
        {
            AchievementClaimRewardText.Text = GlobalConstants.FormEarnRedminsConstants.ClaimButtonText;
        }

        if (AchievementOptionalText != null)
        {
            AchievementOptionalText.Text = GlobalConstants.FormTaskManagerConstants.OptionalButtonText;
        }

        if (TextCampaignTitleSprite != null)
        {
            TextCampaignTitleSprite.Text = GlobalConstants.FormTaskManagerConstants.CampaignLabelText;
        }

        if (ButtonStartTextSprite != null)
        {
            ButtonStartTextSprite.Text = GlobalConstants.FormTaskManagerConstants.StartButtonText;
        }
        if (OfferChallengeButtonText != null)
        {
            OfferChallengeButtonText.Text = GlobalConstants.FormTaskManagerConstants.OfferChallengeButtonText;
        }
    }

    public override void Refresh(IScrollItemData data)
    {
        LocalizeLocalizableTextSprites();
        // Measured on the first refresh, before any width change, so the full width is kept as the
        // 100% reference.
        if(_progressWidth == float.MinValue && AchievementProgress != null) {
            _progressWidth = AchievementProgress.Transform.Width;
        }

        // The data must be a QuestDetails; quest types not listed in the switch leave the widget
        // unchanged.
        QuestDetailsItem = data as QuestDetails;

        switch (QuestDetailsItem.Type)
        {
            case QuestType.campaign:
                {
                    UpdateCampaign(QuestDetailsItem);
                    break;
                }
            case QuestType.earn_redmin:
            case QuestType.achievement:
            case QuestType.main:
                {
                    UpdateAchievement(QuestDetailsItem);
                    break;
                }
        }
    }

    void UpdateCampaign(QuestDetails item)
    {
        CampaignItemsGroup.Active = true;
        AchievementItemsGroup.Active = false;

        // The button's content carries the quest id, so its handler knows which mission to start.
        CampaignStartButton.Content.ContentString = item.Id.ToString();
        CampaignMissionId.Text = string.Format(GlobalConstants.TaskNames.MissionIdFormat, item.MissionIdx);
        CampaignMissionName.Text = item.Name;
        CampaignMissionDescription.TextWithColor = item.Description;

        AvailableLootMinerals.CounterValue = item.available_loot_minerals;
        AvailableLootUranium.CounterValue = item.available_loot_uranium;

        AvailableLootCrystal.Active = false;

        if (item.available_loot_crystal != CrystalType.none)
        {
            AvailableLootCrystal.Active = true;

            // The crystal shows a cost of 1, or 0 once the pve record for this mission has
            // crystal_earned above zero.
            _availableLootCrystalCost.Cost = 1;

            if(ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("pve", item.Id.ToString(), "crystal_earned") > 0)
            {
                _availableLootCrystalCost.Cost = 0;
            }

            _availableLootCrystalCost.Type = item.available_loot_crystal;

            AvailableLootCrystal.Setup(TextAnchor.MiddleLeft, _availableLootCrystalCost, 1f);
        }

        // Places the name right after the id text: id at X=10, text width 40, offset 5 puts the
        // name at X=55.
        CampaignMissionName.Transform.X = CampaignMissionId.Transform.X + CampaignMissionId.GetTextWidth() + LabelTextOffset;
        CampaignMissionName.Transform.UpdateTransform();
    }

    void UpdateAchievement(QuestDetails item)
	{
        // Resets the animator here, and ActivateStars resets it again.
        ResetStarsZoomAndAlpha();

        if (StarsGroup != null)
        {
            // earn_redmin quests show no stars at all.
            StarsGroup.Active = !(QuestDetailsItem.Type == QuestType.earn_redmin);
        }

        CampaignItemsGroup.Active = false;
        AchievementItemsGroup.Active = true;
        ButtonOfferChallenge.Active = false;

        AchievementTitle.Text = item.Name;
        AchievementDescription.Text = item.Description; 

        RecommendedAchievementTextSprite.Active = item.IsRecommended;
        AchievementsTextSprite.Active = item.first_not_recommended_achievement;

        // Recommended items shift down 30 units, which leaves room for the recommended caption.
        AchievementItemsGroup.Transform.Y = item.IsRecommended ? -30f : 0f;
        AchievementItemsGroup.Transform.UpdateTransform();

        // A positive "waiting" value in the quest record counts as finished for the repeatable
        // marker only, separate from item.Status.
        bool finished = ClassSingleton<LibModel>.get.Get("quests", item.Id.ToString(), "waiting") > 0;
        SetRepeatableValue(item.Repeatable, finished);

        ActivateStars(item);

        // With no progress the bar stays at zero width; otherwise, with progress 3, target 4 and a
        // full width of 200, the bar becomes 150 wide.
        float percentage = 0f;
        if (item.value_progress > 0)
        {
            percentage = (float)item.value_progress / (float)item.value_target;
        }

        AchievementProgress.Transform.Width = _progressWidth * percentage;
        AchievementProgress.Transform.UpdateTransform();
        AchievementProgressText.Text = string.Format("{0}/{1}", PureTextHelper.ToDigitNumber(item.value_progress), PureTextHelper.ToDigitNumber(item.value_target), AchievementProgress.Transform.Width);

        // Resets the reward area to its default state before the status branches below adjust it.
        AchievementRewardGroup.Active = true;
        AchievementCompleteText.Active = false;
        AchievementClaimRewardButton.Active = false;
        AchievementClaimRewardButton.Enabled = false;

        // Finished but unclaimed: the button is enabled and carries the quest id, but it stays
        // hidden for achievements that are not yet seen.
        if (item.Status == QuestStatus.Finished && !item.Rewarded)
        {
            AchievementClaimRewardButton.Active = true;

            if (item.Type == QuestType.achievement && !item.Seen)
            {
                AchievementClaimRewardButton.Active = false;
            }

            AchievementClaimRewardButton.Enabled = true;
            AchievementClaimRewardButton.Content.ContentString = item.Id.ToString();
        }
        else if (item.Status == QuestStatus.Finished && item.Rewarded)
        {
            AchievementRewardGroup.Active = false;
            AchievementCompleteText.Active = true;
        }
		else if (PlatformHelper.currentPlatform() == Platforms.iphone && SocialAPI.get.SocialUser.has_gc() && item.Type == QuestType.achievement && item.offer_challenge && item.StartAfter != 0)
		{
			ButtonOfferChallenge.Active = true;
            ButtonOfferChallenge.Content.ContentString = item.StartAfter.ToString();
		}

        // Main quests that are not finished offer the optional step, which also carries the quest
        // id.
        if (item.Status != QuestStatus.Finished && item.Type == QuestType.main)
        {
            AchievementOptionalStepButton.Active = true;
            AchievementOptionalStepButton.Enabled = true;
            AchievementOptionalText.Active = true;
            AchievementOptionalStepButton.Content.ContentString = item.Id.ToString();

            AchievementOptionalText.Text = GlobalConstants.FormTaskManagerConstants.OptionalButtonText;
        }
        else
        {
            AchievementOptionalStepButton.Active = false;
            AchievementOptionalText.Active = false;
        }

        // Only the spice entry of the reward map is shown; other resource rewards are not
        // displayed.
        if (item.reward.ContainsKey(ResourceType.spice.ToString()))
        {
            int reward = item.reward[ResourceType.spice.ToString()];

            AchievementReward.Active = true;
            AchievementReward.Text = PureTextHelper.ToDigitNumber(reward);
        }
        else
        {
            AchievementReward.Active = false;
        }
	}

    /// <summary>
    /// Shows MaxStars outlines, then fills PreviousStars of them, or Stars once a finished quest is
    /// rewarded or seen. Example: MaxStars 3, PreviousStars 1, Stars 2, finished and seen gives
    /// three outlines with two filled; if not finished, one is filled.
    /// </summary>
    void ActivateStars(QuestDetails item)
    {
        ResetStarsZoomAndAlpha();

        // Hides all ten slots first, so stars from a previously shown quest do not remain when
        // this item is reused.
        foreach (PureWidget w in _achievementStarsInactive)
        {
            w.Active = false;
        }

        foreach (PureWidget w in _achievementStars)
        {
            w.Active = false;
        }

        for (int i = 0; i < item.MaxStars; i++)
        {
            _achievementStarsInactive[i].Active = true;
        }


        int iterations = item.PreviousStars;

        if (item.Status == QuestStatus.Finished)
        {
            if (item.Rewarded || item.Seen)
            {
                iterations = item.Stars;
            }
        }

        for (int i = 0; i < iterations; i++)
        {
            _achievementStars[i].Active = true;
        }
    }

    void SetRepeatableValue(bool repeatable, bool finished)
    {
        Repeatable.Active = repeatable;

        FinishedRepeatebleSprite.Active = finished;
        NotFinishedRepeatebleSprite.Active = !finished;
    }

    StarsAnimator GetStarsAnimatorComponent()
    {
        return GetComponent<StarsAnimator>();
    }

    /// <summary>
    /// Without a StarsAnimator this is a no-op, as is AnimateStars.
    /// </summary>
    void ResetStarsZoomAndAlpha()
    {
        StarsAnimator sa = GetStarsAnimatorComponent();
        if (sa == null)
        {
            return;
        }

        sa.ReInit();
    }

    /// <summary>
    /// The animator is told to go from PreviousStars to Stars and to call the callback with cbParam
    /// when done.
    /// </summary>
    public void AnimateStars(QuestDetails questDetails, System.Action<int> starsAnimationCompletedCb, int cbParam)
    {
        StarsAnimator sa = GetStarsAnimatorComponent();
        if (sa == null)
        {
            return;
        }

        sa.SetLastStars(questDetails.PreviousStars);
        sa.UpdateStars(questDetails.Stars);
        sa.OnAnimationCompleted = starsAnimationCompletedCb;
        sa.AnimationCompletedParam = cbParam;
    }
}
