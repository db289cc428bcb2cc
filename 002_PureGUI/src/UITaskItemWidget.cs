/*
 * Shows one quest or achievement row from a QuestDetails. Refresh relabels the static texts, then
 * UpdateAchievement sets the title, progress bar, star row, claim and optional-step buttons and
 * the spice reward from the quest's status and flags. A row flagged as the achievements summary
 * shows only the summary group with a collected/total star counter. The star row is drawn from
 * PreviousStars or Stars, and AnimateStars hands the change between them to StarsAnimator. Its
 * completion callback is cleared when the widget is disabled. Buttons carry the quest id in
 * ContentString.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITaskItemWidget : UIScrollItem
{
    public GameObject RecommendedAchievementTextGroup;
    public FxText RecommendedAchievementTextSprite;
    public FxText AchievementsTextSprite;
    public GameObject AchievementRewardGroup;
    public GameObject RewardCounterIconGroup;
    public GameObject BackgroundGroup;
    public GameObject AchievementsCompleteGroup;
    public GameObject SocialGroup;

    public FxText AchievementDescription;       //localizable
    public FxText AchievementTitle;
    /// <summary>
    /// Its ContentString is set to the quest id when a reward is claimable.
    /// </summary>
    public FX_Btn AchievementClaimRewardButton;
    public FX_Btn ButtonOfferChallenge;
    public FX_Btn AchievementOptionalStepButton;

    // labels:
    public FxText CompletedText;                //localizable 
    public FxText CounterText;
    public FxText AchievementClaimRewardText;   //localizable
    public FxText OfferChallengeButtonText;     //localizable
    public FxText AchievementOptionalText;      //localizable

    public GameObject Repeatable;
    public Image FinishedRepeatebleSprite;
    public Image NotFinishedRepeatebleSprite;
    public Image AchievementProgress;
    public FxText AchievementProgressText;
    public FxText AchievementCompleteText;      //localizable
    public FxText AchievementReward;
    public FxText RewardsLabelText;             //localizable
    public FxText AchievementsAlsoInGPText;     //localizable

    public GameObject RewardsCounterSpriteGroup;
    public GameObject StarsGroup;
    public UIMaskableGraphicAnimator StarsAnimator;
    /// <summary>
    /// Filled stars; index i is the i-th star. Together with the inactive outlines below, both
    /// lists need at least MaxStars entries.
    /// </summary>
    public List<GameObject> AchievementStars;
    public List<GameObject> AchievementStarsInactive;

    protected override void OnDisable()
    {
        base.OnDisable();
        // Drops the handler passed to AnimateStars, so the animator does not keep it after the row
        // is disabled.
        ClearStarsAnimatorCallback();
    }

    /// <summary>
    /// The optional labels are null-checked, but CompletedText and AchievementsAlsoInGPText are
    /// written unconditionally and must be assigned. This runs on every Refresh.
    /// </summary>
    private void LocalizeLocalizableTextSprites()
    {
        if (AchievementCompleteText != null)
        {
            AchievementCompleteText.text = GlobalConstants.FormEarnRedminsConstants.AchievementCompleted;
        }

        if (AchievementsTextSprite != null)
        {
            AchievementsTextSprite.text = GlobalConstants.FormTaskManagerConstants.AchievementsText;
        }

        if (RecommendedAchievementTextSprite != null)
        {
            RecommendedAchievementTextSprite.text = GlobalConstants.FormTaskManagerConstants.RecommendedAchievementText;
        }

        if (RewardsLabelText != null)
        {
            RewardsLabelText.text = GlobalConstants.FormTaskManagerConstants.RewardsLabelText;
        }

        if (AchievementClaimRewardText != null)
        {
            AchievementClaimRewardText.text = GlobalConstants.FormEarnRedminsConstants.ClaimButtonText;
        }

        if (AchievementOptionalText != null)
        {
            AchievementOptionalText.text = GlobalConstants.FormTaskManagerConstants.OptionalButtonText;
        }

        if (OfferChallengeButtonText != null)
        {
            OfferChallengeButtonText.text = GlobalConstants.FormTaskManagerConstants.OfferChallengeButtonText;
        }

        CompletedText.text = GlobalConstants.FormTaskManagerConstants.CompletedText;
        AchievementsAlsoInGPText.text = GlobalConstants.FormTaskManagerConstants.AchievementsInGP;
    }

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        LocalizeLocalizableTextSprites();

        UpdateAchievement(data);
    }

    private void UpdateAchievement(IScrollItemData data)
    {
        QuestDetails item = data as QuestDetails;
        
        // Data that isn't a QuestDetails is ignored after the base refresh.
        if (item == null) return;
        
        ResetStarsZoomAndAlpha();

        // Quests of type earn_redmin show no star row at all.
        bool visible = item.Type != QuestType.earn_redmin;
        StarsGroup.SetActive(visible);
        if (visible)
        {
            ActivateStars(item);
        }

        // Hidden on every update; nothing in this widget turns it back on.
        ButtonOfferChallenge.gameObject.SetActive(false);

        AchievementTitle.text = item.Name;
        AchievementDescription.text = item.Description;

        BackgroundGroup.SetActive(!item.isAchievementsCompleteInfo);

        AchievementsCompleteGroup.SetActive(item.isAchievementsCompleteInfo);

        // The heading group shows for recommended rows and for the first non-recommended
        // achievement, never on the summary row. The two texts below pick which heading appears.
        RecommendedAchievementTextGroup.SetActive((item.IsRecommended || item.first_not_recommended_achievement) && !item.isAchievementsCompleteInfo);

        if (item.isAchievementsCompleteInfo)
        {
            // Shown only on Android when has_gc() is true. The early return below leaves the
            // progress, buttons and reward untouched, so the summary row relies on its background
            // group being hidden.
            SocialGroup.SetActive(PlatformHelper.currentPlatform() == Platforms.android && MonoSingleton<SocialAPI>.get.SocialUser.has_gc());
            CounterText.text = string.Format("{0}/{1}",
                item.CurrentTotalAchievementsStars,
                item.TotalAchievementsStars);
            return;
        }

        RecommendedAchievementTextSprite.gameObject.SetActive(item.IsRecommended);
        AchievementsTextSprite.gameObject.SetActive(item.first_not_recommended_achievement);

        // "Finished" for the repeatable icon comes from the quests model's waiting value for this
        // id being above 0, not from item.Status.
        bool finished = ClassSingleton<LibModel>.get.Get("quests", item.Id.ToString(), "waiting") > 0;
        SetRepeatableValue(item.Repeatable, finished);

        float progress = 0;
        if (item.value_progress > 0)
        {
            // 3 of 8 fills 0.375 of the bar; with no progress the fill stays 0.
            progress = (float)item.value_progress / item.value_target;
        }
        AchievementProgress.fillAmount = progress;
        AchievementProgressText.text = string.Format("{0}/{1}",
            TextHelper.ToDigitNumber(item.value_progress),
            TextHelper.ToDigitNumber(item.value_target));

        // active by default
        AchievementRewardGroup.SetActive(true);
        AchievementCompleteText.gameObject.SetActive(false);

        // buttons for utility functions assumed to be disabled
        AchievementClaimRewardButton.gameObject.SetActive(false);
        // Hidden and disabled up front so each branch below only has to turn on what it needs.
        AchievementClaimRewardButton.enabled = false;

        // normal achievement that player just finished, reward ready to be claimed
        if (item.Status == QuestStatus.Finished && !item.Rewarded)
        {
            AchievementClaimRewardButton.gameObject.SetActive(true);

            // this achievement already claimed, but was finished and completed not all stars stage
            if (item.Type == QuestType.achievement && !item.Seen)
            {
                AchievementClaimRewardButton.gameObject.SetActive(false);
            }

            // Enabled and given the quest id even when the unseen-achievement case above has
            // hidden it.
            AchievementClaimRewardButton.enabled = true;

            AchievementClaimRewardButton.ContentString = item.Id.ToString();
        }
        // quest done and already claimed, reward group is not shown
        else if (item.Status == QuestStatus.Finished && item.Rewarded)
        {
            AchievementRewardGroup.SetActive(false);
            AchievementCompleteText.gameObject.SetActive(true);
        }

        // Any unfinished achievement offers the optional step with the quest id; the label text is
        // reset each time. Every other case hides both.
        if (item.Status != QuestStatus.Finished && item.Type == QuestType.achievement)
        {
            AchievementOptionalStepButton.gameObject.SetActive(true);
            AchievementOptionalStepButton.enabled = true;
            AchievementOptionalText.gameObject.SetActive(true);
            AchievementOptionalText.text = GlobalConstants.FormTaskManagerConstants.OptionalButtonText;

            AchievementOptionalStepButton.ContentString = item.Id.ToString();
        }
        else
        {
            AchievementOptionalStepButton.gameObject.SetActive(false);
            AchievementOptionalText.gameObject.SetActive(false);
        }

        // check must be placed after logic with reward group, because check is about spice reward
        if (item.reward.ContainsKey(ResourceType.spice.ToString()))
        {
            // The reward dictionary is keyed by resource name and holds integer amounts, shown
            // through ToDigitNumber.
            int spice_reward = item.reward[ResourceType.spice.ToString()];
            AchievementReward.gameObject.SetActive(true);
            AchievementReward.text = TextHelper.ToDigitNumber(spice_reward);
        }
        else
        {
            AchievementReward.gameObject.SetActive(false);
        }
    }

    private void ActivateStars(QuestDetails item)
    {
        // Everything is hidden first, so a row reused for a quest with fewer stars keeps no
        // leftovers.
        ResetStarsZoomAndAlpha();
        for ( int i = 0; i < AchievementStarsInactive.Count; ++i )
        {
            AchievementStarsInactive[i].SetActive(false);
        }
        for ( int i = 0; i < AchievementStars.Count; ++i )
        {
            AchievementStars[i].SetActive(false);
        }

        for ( int i = 0; i < item.MaxStars; ++i )
        {
            AchievementStarsInactive[i].SetActive(true);
        }

        // A finished quest shows its new Stars only once rewarded or seen; before that the old
        // count stays. Example: Previous 1, Stars 2, MaxStars 3, finished but unseen gives 3
        // outlines with 1 filled.
        int stars = item.PreviousStars;
        if ( item.Status == QuestStatus.Finished )
        {
            if ( item.Rewarded || item.Seen )
            {
                stars = item.Stars;
            }
        }

        for ( int i = 0; i < stars; ++i )
        {
            AchievementStars[i].SetActive(true);
        }
    }

    private void SetRepeatableValue(bool repeatable, bool finished)
    {
        Repeatable.SetActive(repeatable);
        FinishedRepeatebleSprite.gameObject.SetActive(finished);
        NotFinishedRepeatebleSprite.gameObject.SetActive(!finished);
    }

    private UIMaskableGraphicAnimator GetStarsAnimatorComponent()
    {
        return GetComponent<UIMaskableGraphicAnimator>();
    }

    private void ResetStarsZoomAndAlpha()
    {
        StarsAnimator.ReInit();
    }

    public void AnimateStars(QuestDetails questDetails, Action<int> starsAnimationCompletedCb, int cbParam)
    {
        // The handler and its argument are stored first. The animator then gets PreviousStars as
        // its starting count and Stars as the target.
        StarsAnimator.OnAnimationCompleted = starsAnimationCompletedCb;
        StarsAnimator.AnimationCompletedParam = cbParam;
        StarsAnimator.SetLastObjectsCount(questDetails.PreviousStars);
        StarsAnimator.UpdateObjects(questDetails.Stars);
    }

    private void ClearStarsAnimatorCallback()
    {
        StarsAnimator.OnAnimationCompleted = null;
    }

    public void OnGP()
    {
        // Sends OnAchievements up the hierarchy with no argument.
        SendMessageUpwards("OnAchievements");
    }
}
