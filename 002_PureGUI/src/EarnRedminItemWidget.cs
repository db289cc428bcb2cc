/*
 * Shows one quest in a list from a QuestDetails: its title, a progress bar or a countdown,
 * completion marks, claim and optional-step buttons, and the reward. Timer values come from
 * LibModel under "quests", the quest id, and the keys "waiting" and "at", and are compared with
 * the server time from SyncQueue. The buttons carry the quest id as their content string. An
 * optional step can be hidden by a bool method of this class whose name comes from the data and is
 * found by reflection.
 */
using System.Reflection;
using UnityEngine;
using PureGUI;

[AddComponentMenu( "PureGUI/Widgets/EarnRedminItemWidgetInspector" )]
public class EarnRedminItemWidget : PureScrollItem
{
    public static string        WidgetName      = string.Empty;

    public exSpriteFontStyle    TextAvailableStyle;
    public exSpriteFontStyle    TextUnavailableStyle;
    
    public PureGUI.PureWidget               AchievementItemsGroup;
    public PureGUI.PureWidget               AchievementRewardGroup;

    public PureGUI.PureLORLEBEXLabelWidget       AchievementTitle;
    public PureGUI.PureButton               AchievementClaimRewardButton;
    public PureGUI.PureLORLEBEXLabelWidget       AchievementClaimRewardText;
    public PureGUI.PureButton               AchievementOptionalStepButton;
    public PureGUI.PureLORLEBEXLabelWidget       AchievementOptionalText;
    public PureGUI.PureWidget               Repeatable;
    public PureGUI.PureSprite               FinishedRepeatebleSprite;
    public PureGUI.PureSprite               NotFinishedRepeatebleSprite;
    public PureGUI.PureSprite               AchievementProgress;
    public PureGUI.PureLORLEBEXLabelWidget       AchievementProgressText;
    public PureGUI.PureLORLEBEXLabelWidget       AchievementCompleteText;
    public PureGUI.PureLORLEBEXLabelWidget       AlwaysVisibleCompleteText;

    public PureGUI.PureSprite               GemsReward;
    public PureGUI.PureLORLEBEXLabelWidget       RewardText;
    public PureGUI.PureLORLEBEXLabelWidget       RefreshText;
    public PureGUI.PureLORLEBEXLabelWidget       RewardCounter;

    public PureGUI.PureWidget               Slider;
    public PureGUI.PureLORLEBEXLabelWidget       CountdownSprite;
    public PureGUI.PureWidget               CountdownGroup;
    public PureGUI.PureWidget               RewardGroup;

    public PureGUI.PureWidget               MineralsReward;

    public QuestDetails                     QuestDetailsItem;

    /// <summary>
    /// float.MinValue marks a width not yet measured. The first Refresh stores the bar's full
    /// width, and later widths are scaled from it.
    /// </summary>
    private float _progressWidth = float.MinValue;

    public override void                    Refresh( PureGUI.IScrollItemData data )
    {
        if( _progressWidth == float.MinValue && AchievementProgress != null )
        {
            _progressWidth = AchievementProgress.Transform.Width;
        }

        UpdateAchievement( data as QuestDetails );
    }

    private void                            UpdateAchievement( QuestDetails item )
    {
        AchievementTitle.Text               = ( string.IsNullOrEmpty( item.Name ) ? string.Empty : item.Name ) +
                ( ( string.IsNullOrEmpty( item.Description ) ) ? string.Empty : "\n" + item.Description );
        AchievementClaimRewardText.Text     = GlobalConstants.FormEarnRedminsConstants.ClaimButtonText;
        AchievementCompleteText.Text        = GlobalConstants.FormEarnRedminsConstants.AchievementCompleted;
        AlwaysVisibleCompleteText.Text      = GlobalConstants.FormEarnRedminsConstants.Completed;
        RewardText.Text                     = GlobalConstants.FormEarnRedminsConstants.Rewards;
        RefreshText.Text                    = GlobalConstants.FormEarnRedminsConstants.RefreshIn;

        // A "waiting" value above zero means a quest timer is running.
        bool timerInProgess                    = ClassSingleton<LibModel>.get.Get( "quests", item.Id.ToString(), "waiting" ) > 0;

        // The first argument is always true, so the Repeatable group always shows. A repeatable
        // quest counts as done while its timer runs or once it is finished; other quests count as
        // done only once finished.
        ControlAchievementCompletedCheckboxVisibility( true, item.Repeatable ? timerInProgess || item.Status == QuestStatus.Finished : item.Status == QuestStatus.Finished );

        float valueToProgressWidth = 0f;

        // Hidden while a countdown timer runs, and for quests without progress.
        Slider.Active                   = ( !item.countdown || !timerInProgess ) && item.has_progress;

        if( item.countdown && timerInProgess )
        {
            // Seconds left are "at" minus the current server seconds. The group hides when that is
            // zero or less, and the text is clamped at zero.
            var secondsLeft = 
                ClassSingleton<LibModel>.get.Get( "quests", item.Id.ToString(), "at" )
                - MonoSingleton<SyncQueue>.get.serverTimeSec;
            
            CountdownGroup.Active   = secondsLeft > 0;
            
            CountdownSprite.Text    = FormUtility.FormatSecondsWithoutZeros( Mathf.Clamp( secondsLeft, 0, int.MaxValue ), true, false );
        }
        else
        {
            AchievementProgressText.Active  = true;
            CountdownGroup.Active           = false;

            AchievementProgressText.Text    = 
                string.Format( "{0}/{1}", PureTextHelper.ToDigitNumber( item.value_progress ),
                               PureTextHelper.ToDigitNumber( item.value_target ), AchievementProgress.Transform.Width );

            // Example: progress 3 of a target of 4 gives 0.75, so a 200-wide bar becomes 150. Zero
            // progress, or a running countdown, leaves the bar at zero width.
            if( item.value_progress > 0 )
            {
                valueToProgressWidth = (float)item.value_progress / (float)item.value_target;
            }
        }

        AchievementProgress.Transform.Width = _progressWidth * valueToProgressWidth;
        AchievementProgress.Transform.UpdateTransform();

        // Sets defaults for these groups; the branches below turn them on or off.
        AchievementRewardGroup.Active = true;
        AchievementCompleteText.Active = false;
        AlwaysVisibleCompleteText.Active = false;

        // A finished, rewarded, non-repeatable quest that stays visible shows only the completed
        // text and the optional step. It hides the reward group and returns before the claim and
        // reward logic.
        if( item.always_visible && !item.Repeatable && item.Status == QuestStatus.Finished && item.Rewarded )
        {
            AchievementOptionalStepButton.Active        = item.optional_step;
            AchievementOptionalStepButton.Enabled       = item.optional_step;
            AchievementOptionalText.Active              = item.optional_step;

            AchievementOptionalText.Text                = item.button_name;
            AchievementOptionalStepButton.Content.ContentString = item.Id.ToString();

            AchievementClaimRewardButton.Active     = false;
            AchievementClaimRewardButton.Enabled    = false;
            AlwaysVisibleCompleteText.Active        = true;
            RewardGroup.Active = false;
            return;
        }

        // A finished but unclaimed quest enables the claim button; a finished and claimed one
        // swaps the reward group for the completed text.
        if( item.Status == QuestStatus.Finished && !item.Rewarded )
        {
            AchievementClaimRewardButton.Active     = true;
            AchievementClaimRewardButton.Enabled    = true;

            AchievementClaimRewardButton.Content.ContentString = item.Id.ToString();
        }
        else if( item.Status == QuestStatus.Finished && item.Rewarded )
        {
            AchievementClaimRewardButton.Active     = false;
            AchievementClaimRewardButton.Enabled    = false;
            AchievementRewardGroup.Active           = false;
            AchievementCompleteText.Active          = true;
        }
        else
        {
            AchievementClaimRewardButton.Active     = false;
            AchievementClaimRewardButton.Enabled    = false;
        }

        // An unfinished quest with no running timer offers the optional step. Otherwise the
        // optional step is hidden, and the reward group shows unless a timer runs, in which case
        // the completed text shows instead.
        if( item.Status != QuestStatus.Finished && !timerInProgess )
        {
            AchievementOptionalStepButton.Active        = item.optional_step;
            AchievementOptionalStepButton.Enabled       = item.optional_step;
            AchievementOptionalText.Active              = item.optional_step;

            AchievementOptionalText.Text                = item.button_name;
            AchievementOptionalStepButton.Content.ContentString = item.Id.ToString();
            
            // GetMethod finds a public method of this class by the given name. It is called with
            // no arguments and must return bool; true hides the button. A name that is not found
            // leaves the button as set above.
            if( item.optional_step && !string.IsNullOrEmpty( item.optional_btn_check_method ) )
            {
                MethodInfo methodInfo = this.GetType().GetMethod( item.optional_btn_check_method );

                if( methodInfo != null )
                {
                    AchievementOptionalStepButton.Active = !( bool )methodInfo.Invoke( this, null );
                }
            }
        }
        else
        {
            AchievementOptionalStepButton.Active        = false;
            AchievementOptionalText.Active              = false;
            
            AchievementRewardGroup.Active               = !timerInProgess;
            AchievementCompleteText.Active              = timerInProgess;
        }

        ControlRewardValuesAndVisibility( item );
    }

    /// <summary>
    /// A public, parameterless bool method that optional_btn_check_method can name; it asks
    /// SocialAPI whether a message dialog can be shown.
    /// </summary>
    public bool                             has_messenger()
    {
        return MonoSingleton< SocialAPI >.get.CanPresentMessageDialog();
    }

    /// <summary>
    /// The font style is reset first because Refresh can run again on the same widget. Spice takes
    /// precedence over minerals, minerals use the unavailable style when no_changes_reward is set,
    /// and any other reward hides the group.
    /// </summary>
    private void                            ControlRewardValuesAndVisibility( QuestDetails item )
    {
        RewardCounter.FontStyle = TextAvailableStyle;

        if( item.reward.ContainsKey( ResourceType.spice.ToString() ) )
        {
            RewardGroup.Active      = true;

            int rewardValue                 = item.reward[ ResourceType.spice.ToString() ];

            RewardCounter.Active            = true;
            RewardCounter.Text              = FormUtility.FormatedDigitsToSeparatoredText( rewardValue );

            GemsReward.Active               = true;
            MineralsReward.Active           = false;
        }
        else if( item.reward.ContainsKey( ResourceType.minerals.ToString() ) )
        {
            if( item.no_changes_reward ) RewardCounter.FontStyle = TextUnavailableStyle;

            RewardGroup.Active = true;

            int rewardValue                 = item.reward[ ResourceType.minerals.ToString() ];
            
            RewardCounter.Active            = true;
            RewardCounter.Text              = FormUtility.FormatedDigitsToSeparatoredText( rewardValue );

            GemsReward.Active               = false;
            MineralsReward.Active           = true;
        }
        else
        {
            RewardGroup.Active = false;
        }
    }
    
    /// <summary>
    /// Shows either the finished mark or the unfinished mark, never both.
    /// </summary>
    private void                            ControlAchievementCompletedCheckboxVisibility( bool repeatable, bool finished )
    {
        Repeatable.Active                   = repeatable;
        FinishedRepeatebleSprite.Active     = finished;
        NotFinishedRepeatebleSprite.Active  = !finished;
    }
}
