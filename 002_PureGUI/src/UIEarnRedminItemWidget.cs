/*
 * Fills one scroll-list row for a quest from a QuestDetails record. It picks either a video-ad
 * layout or a regular achievement layout, then shows progress or a countdown, the claim and
 * optional-step buttons, and the reward amount. Refresh is called by the scroll base class with
 * the row's data and passes it to UpdateAchievement. That method reads the quest's "waiting" and
 * "at" values from LibModel, sets visibility for every part of the row, and ends by calling
 * ControlRewardValuesAndVisibility. OnEnable re-runs Refresh for video-ad rows, so the
 * ad-readiness check is repeated each time such a row becomes active.
 */
using UnityEngine;
using UnityEngine.UI;
using LGUID = GlobalConstants.FormEarnRedminsConstants;

// Script for controll QuestItem prefab.
// Holds instances of UI components and defines some specific methods to controll widget's visibility and5 values.
public class UIEarnRedminItemWidget : UIScrollItem
{
    /// <summary>
    /// Default style for RewardCounter; it is reapplied on every reward update because rows are
    /// reused.
    /// </summary>
    public FxFontStyle TextAvailableStyle;

    /// <summary>
    /// Applied to RewardCounter only for minerals rewards flagged no_changes_reward.
    /// </summary>
    public FxFontStyle TextUnavailableStyle;

    public FxText AchievementTitle;

    public FxText AchievementCompleteText;

    public FxText AlwaysVisibleCompleteText;

    public GameObject AchievementRewardGroup;

    public FX_Btn AchievementClaimRewardButton;

    public FxText AchievementClaimRewardText;

    public FX_Btn AchievementOptionalStepButton;

    public FxText AchievementOptionalText;

    public GameObject RewardGroup;

    public GameObject RewardCounterIconGroup;

    public FxText RewardText;

    public FxText RewardCounter;

    public Image GemsReward;

    public Image MineralsReward;

    public GameObject Repeatable;

    public Image FinishedRepeatebleSprite;

    public Image NotFinishedRepeatebleSprite;

    public Image Slider;

    public Image AchievementProgress;

    public FxText AchievementProgressText;

    public GameObject CountdownGroup;

    public FxText CountdownSprite;

    public FxText RefreshText;

    public GameObject HeaderGroup;

    public FxText HeaderText;

    public GameObject VideoAdsGroup;
    public FxText VideoAdsRubyIconLabel;
    public FxText VideoAdsTitleText;
    public FxText VideoAdsDetailText;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Before the first Refresh, or for other data types, the cast yields null and nothing is
        // redrawn.
        var item = ScrollItemData as QuestDetails;
        if (item != null && item.IsVideoAds)
        {
            //force refresh when popup show up;
            Refresh(ScrollItemData);
        }
    }

    //Rewrite for binding escpecific method - Refresh(IScrollItemData);
    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        // Data must be a QuestDetails, since UpdateAchievement reads its members without a null
        // check.
        UpdateAchievement(data as QuestDetails);
    }

    //Main data update method. Initialize visiblity of elements and update values.
    private void UpdateAchievement(QuestDetails item)
    {
        // Stays false unless an unfinished video-ad row finds no ad ready; it grays the optional
        // button near the end.
        bool showAds = false;

        VideoAdsGroup.gameObject.SetActive(item.IsVideoAds);
        AchievementTitle.gameObject.SetActive(!item.IsVideoAds);
        if (item.IsVideoAds)
        {
            VideoAdsTitleText.text = item.Name;
            // The quest description is used as a format string, with {0} the configured minimum
            // and {1} the configured maximum.
            VideoAdsDetailText.text = string.Format(item.Description, ConfigConstants.video_ads_redmins_min, ConfigConstants.video_ads_redmins_max);
            VideoAdsRubyIconLabel.text = string.Format(LGUID.VideoAdsUpToRubyText, ConfigConstants.video_ads_redmins_max);
        }
        else
        {
            // Name and description are joined by a newline only when the description is non-empty:
            // "A" and "B" give "A\nB", and "A" with an empty description gives "A".
            AchievementTitle.text = (!string.IsNullOrEmpty(item.Name) ? item.Name : string.Empty)
                                    + (!string.IsNullOrEmpty(item.Description) ? "\n" + item.Description : string.Empty);
        }

        // Header shows only for non-empty custom text; the text is assigned either way.
        HeaderGroup.SetActive(!string.IsNullOrEmpty(item.HeaderCustomText));

        HeaderText.text = item.HeaderCustomText;

        AchievementClaimRewardText.text = LGUID.ClaimButtonText;
        AchievementCompleteText.text = LGUID.AchievementCompleted;
        AlwaysVisibleCompleteText.text = LGUID.Completed;
        RewardText.text = LGUID.Rewards;
        RefreshText.text = LGUID.RefreshIn;

        // A positive "waiting" value for this quest id switches the row to countdown handling
        // below and counts as completed for repeatable quests.
        bool iCountdanOwn = ClassSingleton<LibModel>.get.Get("quests", item.Id.ToString(), "waiting") > 0;

        // Repeatable quests show the finished sprite while waiting or finished; other quests show
        // it only when Status is Finished.
        ControlAchievementCompletedCheckboxVisibility(item.Repeatable, item.Repeatable ? iCountdanOwn || item.Status == QuestStatus.Finished : item.Status == QuestStatus.Finished);

        // Runs after the checkbox setup, so it overrides the Repeatable group for this quest.
        if (item.DontShowFinished)
        {
            Repeatable.SetActive(false);
        }

        float progres = 0f;
        // The slider is hidden during an active countdown and for quests without has_progress.
        var isSliderVisible = !(item.countdown && iCountdanOwn) && item.has_progress;
        Slider.gameObject.SetActive(isSliderVisible);

        if (item.countdown && iCountdanOwn)
        {
            var at = ClassSingleton<LibModel>.get.Get("quests", item.Id.ToString(), "at");
            // The countdown group is visible only for a positive "at" value; Clamp turns any
            // negative value into 0 before formatting.
            CountdownGroup.SetActive(at > 0);
            CountdownSprite.SetEmptyTimeFormatStrings();
            CountdownSprite.text = string.Format("#@{0}##", Mathf.Clamp(at, 0, int.MaxValue));
        }
        else
        {
            AchievementProgressText.gameObject.SetActive(true);
            CountdownGroup.SetActive(false);

            // In this branch progress text is forced visible; in the countdown branch it keeps its
            // earlier state and fillAmount stays 0.
            AchievementProgressText.text = string.Format(
                "{0}/{1}",
                TextHelper.ToDigitNumber(item.value_progress),
                TextHelper.ToDigitNumber(item.value_target));

            if (item.value_progress > 0)
            {
                // Example: 3 of 10 gives a fill of 0.3; zero progress leaves the fill at 0.
                progres = (float)item.value_progress / (float)item.value_target;
            }
        }

        AchievementProgress.fillAmount = progres;

        // Resets to defaults so the branches below start from the same state on reused rows.
        AchievementRewardGroup.SetActive(true);
        AchievementCompleteText.gameObject.SetActive(false);
        AlwaysVisibleCompleteText.gameObject.SetActive(false);

        // Covers an always-visible, non-repeatable quest that is finished and rewarded: only the
        // optional step and the "Completed" label remain. The early return skips the reward values
        // and SetGrayScale.
        bool condition = item.always_visible && !item.Repeatable &&
                         item.Status == QuestStatus.Finished && item.Rewarded;

        if (condition) {

            AchievementOptionalStepButton.gameObject.SetActive(item.optional_step);
            AchievementOptionalStepButton.enabled = item.optional_step;

            AchievementOptionalText.gameObject.SetActive(item.optional_step);
            AchievementOptionalText.text = item.button_name;

            AchievementOptionalStepButton.ContentString = item.Id.ToString();

            AchievementClaimRewardButton.gameObject.SetActive(false);
            AchievementClaimRewardButton.enabled = false;

            AlwaysVisibleCompleteText.gameObject.SetActive(true);

            RewardGroup.SetActive(false);

            return;
        }

        // Claim button shows only when finished but not yet rewarded; finished and rewarded swaps
        // the reward group for the complete text.
        if (item.Status == QuestStatus.Finished && !item.Rewarded)
        {
            AchievementClaimRewardButton.gameObject.SetActive(true);
            AchievementClaimRewardButton.enabled = true;

            AchievementClaimRewardButton.ContentString = item.Id.ToString();

        }
        else if (item.Status == QuestStatus.Finished && item.Rewarded)
        {
            AchievementClaimRewardButton.gameObject.SetActive(false);
            AchievementClaimRewardButton.enabled = false;
            AchievementRewardGroup.SetActive(false);
            AchievementCompleteText.gameObject.SetActive(true);


        }
        else
        {
            AchievementClaimRewardButton.gameObject.SetActive(false);
            AchievementClaimRewardButton.enabled = false;
        }

        // Unfinished, non-waiting quests get the optional step. Otherwise, the else branch
        // re-decides the reward group and complete text, overriding the block above.
        if (item.Status != QuestStatus.Finished && !iCountdanOwn) {

            AchievementOptionalStepButton.gameObject.SetActive(item.optional_step);
            AchievementOptionalStepButton.enabled = item.optional_step;

            // Gray-out only applies to video-ad rows while no ad is ready.
            showAds = item.IsVideoAds && !fxUnityAds.IsReady(null);
            AchievementOptionalText.gameObject.SetActive(item.optional_step);
            AchievementOptionalText.text = item.button_name;

            AchievementOptionalStepButton.ContentString = item.Id.ToString();

            if (item.optional_step && !string.IsNullOrEmpty(item.optional_btn_check_method))
            {
                // The method is looked up by name on this widget's type and invoked with no
                // arguments; its result is cast to bool, and true hides the button. has_messenger
                // below has that shape.
                var check_callback = WsaExtensions.GetMethodWsa(GetType(), item.optional_btn_check_method);
                if (check_callback != null)
                {
                    AchievementOptionalStepButton.gameObject
                        .SetActive(!(bool)check_callback.Invoke(this, null));
                }
            }
        }
        else
        {
            AchievementOptionalStepButton.gameObject.SetActive(false);
            AchievementOptionalText.gameObject.SetActive(false);

            // Example: a waiting quest hides rewards and shows the complete text even if not
            // rewarded.
            AchievementRewardGroup.SetActive(!iCountdanOwn && !item.Rewarded);
            AchievementCompleteText.gameObject.SetActive(iCountdanOwn || item.Rewarded);


        }
        AchievementOptionalStepButton.SetGrayScale(showAds);

        ControlRewardValuesAndVisibility(item);
    }

    /// <summary>
    /// Reports whether SocialAPI can present its message dialog.
    /// </summary>
    public bool has_messenger()
    {
        return MonoSingleton<SocialAPI>.get.CanPresentMessageDialog();
    }

    private void ControlRewardValuesAndVisibility(QuestDetails item)
    {
        RewardCounter.FxFontStyle = TextAvailableStyle;

        // Spice is checked first and shows GemsReward; minerals show MineralsReward. Only positive
        // amounts count, so {spice: 0, minerals: 50} falls through to minerals.
        bool isSpiceReward = item.reward.ContainsKey(ResourceType.spice.ToString());
        if (isSpiceReward && item.reward[ResourceType.spice.ToString()] > 0)
        {
            RewardGroup.SetActive(true);

            int reward = item.reward[ResourceType.spice.ToString()];

            RewardCounter.gameObject.SetActive(true);
            RewardCounter.text = FormUtility.FormatedDigitsToSeparatoredText(reward);

            GemsReward.gameObject.SetActive(true);
            MineralsReward.gameObject.SetActive(false);
        }
        else if (item.reward.ContainsKey(ResourceType.minerals.ToString()) && item.reward[ResourceType.minerals.ToString()] > 0)
        {
            if (item.no_changes_reward)
            {
                RewardCounter.FxFontStyle = TextUnavailableStyle;
            }

            RewardGroup.SetActive(true);

            int reward = item.reward[ResourceType.minerals.ToString()];

            RewardCounter.gameObject.SetActive(true);
            RewardCounter.text = FormUtility.FormatedDigitsToSeparatoredText(reward);

            GemsReward.gameObject.SetActive(false);
            MineralsReward.gameObject.SetActive(true);
        }
        else
        {
            // With no positive reward the group is hidden; RewardCounter keeps its previous text.
            RewardGroup.SetActive(false);
        }

        SetupRewardResourceTextStyle(isSpiceReward);
    }

    private void ControlAchievementCompletedCheckboxVisibility(bool repeatable, bool finished)
    {
        // The group shows only for repeatable quests; exactly one of the two sprites is active.
        Repeatable.SetActive(repeatable);

        FinishedRepeatebleSprite.gameObject.SetActive(finished);
        NotFinishedRepeatebleSprite.gameObject.SetActive(!finished);
    }

    //Optional method. Could be called from AchievementOptionalStepButton. Useful if it's nessesary to codify optional function behaviour. 
    public void OptionalButtonClicked(GameObject sender)
    {

    }

    private void SetupRewardResourceTextStyle(bool isSpiceReward)
    {
    }
}
