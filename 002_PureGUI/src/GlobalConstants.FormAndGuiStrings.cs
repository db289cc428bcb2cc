public static partial class GlobalConstants
{
    /// <summary>
    /// Each nested class groups the text of one form under a shared key prefix, here frc_. Every
    /// field is a mutable static string with no initializer, so it reads null until some code
    /// assigns it. The Localizable attribute only records the key that GetLocalizedValue later
    /// looks up.
    /// </summary>
    public static class FormReinforceConfirmationConstants
    {
        /// <summary>
        /// The lookup uses the attribute argument, not the field name. Renaming FinishTitle keeps
        /// the key frc_finish_title, but editing the string makes GetLocalizedValue request a
        /// different entry. With genetive set, the requested key becomes frc_finish_title_genetive.
        /// </summary>
        [Localizable("frc_finish_title")]
        public static string FinishTitle;
        [Localizable("frc_title_text")]
        public static string TitleText;
        [Localizable("frc_reinforce_question_text")]
        public static string ReinforceQuestionText;
        /// <summary>
        /// The ship entries follow FinishTitle and TitleText with frc_ship_ in place of frc_.
        /// Changing a key on one side leaves its counterpart unchanged, so the two stay in step
        /// only if both are edited.
        /// </summary>
        [Localizable("frc_ship_finish_title")]
        public static string ShipFinishTitle;
        [Localizable("frc_ship_title_text")]
        public static string ShipTitleText;
        /// <summary>
        /// Both button labels are looked up separately from the titles. Changing one of them does
        /// not affect the question text or the titles above.
        /// </summary>
        [Localizable("frc_reinforce_button_text")]
        public static string ReinforceButtonText;
        [Localizable("frc_change_button_text")]
        public static string ChangeButtonText;
    }

    /// <summary>
    /// Battle loot texts, all under the frib_ prefix. Field names and keys do not always match word
    /// for word, so find entries in the localization data by the key string rather than by the
    /// field name.
    /// </summary>
    public static class FormResourcesInBattleConstants
    {
        [Localizable("frib_available_loot_text")]
        public static string AvailableLootText;
        [Localizable("frib_defeat_text")]
        public static string DefeatText;
        /// <summary>
        /// ChanceToGetText reads frib_chance_to_get_50_percents, while ChanceToGetTextOld reads
        /// frib_chance_to_get_text_old. They are two separate entries, so editing one key leaves
        /// the other field pointing where it did.
        /// </summary>
        [Localizable("frib_chance_to_get_50_percents")]
        public static string ChanceToGetText;
        [Localizable("frib_chance_to_get_text_old")]
        public static string ChanceToGetTextOld;
        [Localizable("frib_damage_text")]
        public static string DamageText;
        /// <summary>
        /// DamageFormatText has its own key, frib_damage_format_text, distinct from
        /// frib_damage_text, so the plain label and the format text are translated independently.
        /// </summary>
        [Localizable("frib_damage_format_text")]
        public static string DamageFormatText;
        /// <summary>
        /// The general loot reason and the one-star battle loot reason are separate keys.
        /// OneStarBattleLootReasonLabelText adds one_star_battle_ to the base key wording.
        /// </summary>
        [Localizable("frib_loot_reason_text")]
        public static string LootReasonLabelText;
        [Localizable("frib_one_star_battle_loot_reason_text")]
        public static string OneStarBattleLootReasonLabelText;
        [Localizable("frib_defence_bonuses_text")]
        public static string DefenceBonusesText;
    }

    /// <summary>
    /// Science facility labels under fsf_. Each of the four fields resolves its own key, and none
    /// depends on another.
    /// </summary>
    public static class FormScienceFacilityConstants
    {
        [Localizable("fsf_title_text")]
        public static string TitleText;
        [Localizable("fsf_powerups_ready_label_text")]
        public static string PowerupsReadyLabelText;
        [Localizable("fsf_capacity_label_text")]
        public static string CapacityLabelText;
        [Localizable("fsf_total_time_label_text")]
        public static string TotalTimeLabelText;
    }

    /// <summary>
    /// Squad search, join and create texts, all keyed with fsjcs_. Blank lines split the fields
    /// into three runs: status messages, then button and search-sheet texts, then form labels and
    /// input hints.
    /// </summary>
    public static class FormSearchJoinCreateSquadConstants
    {
        [Localizable("fsjcs_request_sent")]
        public static string RequestSent;
        [Localizable("fsjcs_squad_info")]
        public static string SquadInformation;
        [Localizable("fsjcs_kicked_out")]
        public static string KickedOut;
        [Localizable("fsjcs_accepted")]
        public static string Accepted;

        [Localizable("fsjcs_join_squad_button_text")]
        public static string JoinSquadButtonText;
        [Localizable("fsjcs_create_squad_button_text")]
        public static string CreateSquadButtonText;
        [Localizable("fsjcs_search_squad_button_text")]
        public static string SearchSquadButtonText;
        /// <summary>
        /// The search-sheet entries share the fsjcs_search_sheet_ prefix. The message panel ones
        /// add message_panel_, so a key's position in that nesting is visible from its string
        /// alone.
        /// </summary>
        [Localizable("fsjcs_search_sheet_search_button_text")]
        public static string SearchSquadSearchSheetSearchButtonText;
        [Localizable("fsjcs_search_sheet_message_panel_accept_text")]
        public static string SearchSquadSearchSheetMessagePanelAcceptText;
        [Localizable("fsjcs_search_sheet_message_panel_search_squad_text")]
        public static string SearchSquadSearchSheetMessagePanelSearchSquadText;
        [Localizable("fsjcs_search_sheet_message_panel_searching")]
        public static string SearchSquadSearchSheetMessagePanelSearching;
        [Localizable("fsjcs_search_sheet_message_panel_not_found")]
        public static string SearchSquadSearchSheetMessagePanelSquadsNotFound;

        /// <summary>
        /// The Lable spelling appears in both the field names and their keys. A search for these
        /// keys in the localization data has to use that spelling as written.
        /// </summary>
        [Localizable("fsjcs_squad_name_lable")]
        public static string SquadNameLable;
        [Localizable("fsjcs_squad_description_lable")]
        public static string SquadDescriptionLable;
        [Localizable("fsjcs_squad_type_lable")]
        public static string SquadTypeLable;
        [Localizable("fsjcs_squad_min_fame_lable")]
        public static string SquadMinFameLable;
        [Localizable("fsjcs_badge_lable")]
        public static string BadgeLable;
        [Localizable("fsjcs_click_to_type_name")]
        public static string ClickToTypeName;
        [Localizable("fsjcs_click_to_type_description")]
        public static string ClickToTypeDescription;
        [Localizable("fsjcs_click_to_type_squad_name_to_search")]
        public static string ClickToTypeSquadNameToSearch;
        /// <summary>
        /// These fields hold only message text. Nothing in this class enforces a name length or a
        /// character set.
        /// </summary>
        [Localizable("fsjcs_min_squad_name_symbols")]
        public static string MinSquadNameSymbols;
        [Localizable("fsjcs_squad_name_in_english_please")]
        public static string SquadNameInEnglishPlease;
        [Localizable("fsjcs_squads_war_info_message")]
        public static string SquadsWarInfoMessage;
    }

    /// <summary>
    /// Reward selection form: one title and one button label, both under fsrc_.
    /// </summary>
    public static class FormSelectRewardConstants
    {
        [Localizable("fsrc_title")]
        public static string TitleText;
        [Localizable("fsrc_get_reward_button_text")]
        public static string GetRewardButtonText;
    }

    /// <summary>
    /// War member selection texts under fswm_. Every field whose name ends in Format also has a key
    /// ending in _format, and InWar and OutOfWar form a pair of labels with keys fswm_in_war and
    /// fswm_out_war.
    /// </summary>
    public static class FormSelectWarMembersConstants
    {
        [Localizable("fswm_in_war")]
        public static string InWar;
        [Localizable("fswm_out_war")]
        public static string OutOfWar;
        [Localizable("fswm_need_select_min_members_count_format")]
        public static string NeedSelectMinMembersFormat;
        [Localizable("fswm_members_count_in_war_format")]
        public static string MembersCountInWarFormat;
        [Localizable("fswm_selected_members_format")]
        public static string SelectedMembersFormat;
        [Localizable("fswm_select_war_participants_title")]
        public static string SelectWarParticipantsTitle;
        [Localizable("fswm_members_limit_error_format")]
        public static string MembersLimitErrorFormat;
        [Localizable("fswm_at_other_war_format")]
        public static string AtOtherWarFormat;
    }

    /// <summary>
    /// Texts for the selected member panel, keyed with fsmi_. Several keys carry wording that the
    /// field names drop.
    /// </summary>
    public static class FormSelectedMemberInfoConstants
    {
        [Localizable("fsmi_delete_military_units_question")]
        public static string DeleteMilitaryUnitsQuestion;
        [Localizable("fsmi_delete_military_units")]
        public static string DeleteMilitaryUnits;
        [Localizable("fsmi_attack")]
        public static string Attack;
        [Localizable("fsmi_unused")]
        public static string Unused;
        [Localizable("fsmi_best_attack")]
        public static string BestAttack;
        [Localizable("fsmi_best_attack_vs_player")]
        public static string BestAttackVsPlayer;
        [Localizable("fsmi_not_attacked_yet")]
        public static string NotAttacked;
        [Localizable("fsmi_you_are_not_in_war")]
        public static string YouAreNotInWar;
        [Localizable("fsmi_attacks_finished")]
        public static string AttacksFinished;
        /// <summary>
        /// AlreadyAttacked and UnderAttack read keys starting with fsmi_player_, which the field
        /// names leave out.
        /// </summary>
        [Localizable("fsmi_player_already_attacked")]
        public static string AlreadyAttacked;
        [Localizable("fsmi_player_under_attack")]
        public static string UnderAttack;
        /// <summary>
        /// WarWinBonus and LootBuffText each read their own entry under fsmi_, so neither takes
        /// text from the attack labels above.
        /// </summary>
        [Localizable("fsmi_war_win_bonus")]
        public static string WarWinBonus;
        [Localizable("fsmi_loot_buff_text")]
        public static string LootBuffText;
    }

    /// <summary>
    /// Settings form texts under fsc_, the largest group in this file. Blank lines split it into
    /// three runs: general settings and links, the TStore texts, then title and account buttons.
    /// </summary>
    public static class FormSettingsConstants
    {
        [Localizable("fsc_you_are_playing_galaxy_control")]
        public static string YouArePlayingGalaxyControl;
        [Localizable("fsc_change_your_language")]
        public static string ChangeYourLanguage;
        /// <summary>
        /// IosMessage and AndroidMessage use separate keys, so each platform's text is translated
        /// on its own. Choosing which one to show is not done in this class.
        /// </summary>
        [Localizable("fsc_ios_message")]
        public static string IosMessage;
        [Localizable("fsc_android_message")]
        public static string AndroidMessage;
        [Localizable("fsc_tstore_button_text")]
        public static string TStoreButtonText;
        [Localizable("fsc_music_and_sounds_label")]
        public static string MusicAndSoundLabel;
        [Localizable("fsc_music_label")]
        public static string MusicLabel;
        [Localizable("fsc_sfx_label")]
        public static string SfxLabel;
        [Localizable("fsc_support_button_text")]
        public static string SupportButtonText;
        [Localizable("fsc_faq_button_text")]
        public static string FaqButtonText;
        /// <summary>
        /// The High, Auto and Low button labels sit next to GraphicsQualityText as three
        /// independent keys. Only the labels live here.
        /// </summary>
        [Localizable("fsc_high_button_text")]
        public static string HighButtonText;
        [Localizable("fsc_auto_button_text")]
        public static string AutoButtonText;
        [Localizable("fsc_low_button_text")]
        public static string LowButtonText;
        [Localizable("fsc_tos_button_text")]
        public static string TosButtonText;
        [Localizable("fsc_privacy_button_text")]
        public static string PrivacyButtonText;
        [Localizable("fsc_fraud_button_text")]
        public static string FraudButtonText;
        [Localizable("fsc_parents_button_text")]
        public static string ParentsButtonText;
        [Localizable("fsc_graphics_quality_text")]
        public static string GraphicsQualityText;

        /// <summary>
        /// Every TStore field uses the fsc_tstore_ prefix. TStoreMesssageText has three s letters
        /// in its field name, while its key is fsc_tstore_message_text, so a text search for one
        /// spelling will not find the other.
        /// </summary>
        [Localizable("fsc_tstore_agreement_text")]
        public static string TStoreAgreementText;
        [Localizable("fsc_tstore_privacy_text")]
        public static string TStorePrivacyText;
        [Localizable("fsc_tstore_coupon_text")]
        public static string TStoreCouponText;
        [Localizable("fsc_tstore_contact_text")]
        public static string TStoreContactText;
        [Localizable("fsc_tstore_forum_text")]
        public static string TStoreForumText;
        [Localizable("fsc_tstore_message_text")]
        public static string TStoreMesssageText;
        /// <summary>
        /// The coupon form title and OK label and the success and failure titles and messages each
        /// have a key. TStoreOkText, with key fsc_tstore_ok_text, is a separate entry from
        /// TStoreFormCouponOkText.
        /// </summary>
        [Localizable("fsc_tstore_form_coupon_title_text")]
        public static string TStoreFormCouponTitleText;
        [Localizable("fsc_tstore_form_coupon_ok_text")]
        public static string TStoreFormCouponOkText;
        [Localizable("fsc_tstore_success_title_text")]
        public static string TStoreSuccessTitleText;
        [Localizable("fsc_tstore_failed_title_text")]
        public static string TStoreFailedTitleText;
        [Localizable("fsc_tstore_success_message_text")]
        public static string TStoreSuccessMessageText;
        [Localizable("fsc_tstore_failed_message_text")]
        public static string TStoreFailedMessageText;
        [Localizable("fsc_tstore_ok_text")]
        public static string TStoreOkText;
        [Localizable("fsc_tstore_clipboard_text")]
        public static string TStoreClipboardText;

        /// <summary>
        /// The final run covers the About button, the form title and the account buttons. Facebook,
        /// Google, logout and disconnect each get their own key.
        /// </summary>
        [Localizable("fsc_about_button_text")]
        public static string AboutButtonText;
        [Localizable("fsc_title_text")]
        public static string TitleText;
        [Localizable("fsc_connect_to_facebook_button_text")]
        public static string ConnectToFacebookButtonText;
        [Localizable("fsc_sign_in_with_google_button_text")]
        public static string SignInWithGoogleButtonText;
        [Localizable("fsc_logout_button_text")]
        public static string LogoutButtonText;
        [Localizable("fsc_disconnect_button_text")]
        public static string DisconnectButtonText;
    }

    /// <summary>
    /// Replay sharing texts use fshr_, and the video form below uses fshv_. The two prefixes differ
    /// by a single letter, so check which one a new key belongs to.
    /// </summary>
    public static class FormSharingReplayConstants
    {
        [Localizable("fshr_title")]
        public static string TitleText;
        [Localizable("fshr_share_to_squad")]
        public static string ShareToSquadText;
        [Localizable("fshr_share_to_google")]
        public static string ShareToGoogleText;
        [Localizable("fshr_share_to_twitter")]
        public static string ShareToTwitterText;
        [Localizable("fshr_share_to_facebook")]
        public static string ShareToFacebookText;
    }

    /// <summary>
    /// Video offer texts under fshv_. The yes and no labels are independent entries, and
    /// WatchTillEnd reads fshv_watch_till_end.
    /// </summary>
    public static class FormShowVideoConstants
    {
        [Localizable("fshv_title")]
        public static string Title;
        [Localizable("fshv_up_label_text")]
        public static string UpLabelText;
        [Localizable("fshv_bottom_label_text")]
        public static string BottomLabelText;
        [Localizable("fshv_yes_show_video_text")]
        public static string YesShowVideoText;
        [Localizable("fshv_no_show_video_text")]
        public static string NoShowVideoText;
        [Localizable("fshv_watch_till_end")]
        public static string WatchTillEnd;
    }

    /// <summary>
    /// A single entry with the fstut_ prefix, which differs from the other form prefixes.
    /// </summary>
    public static class FormSkipTutorialConstants
    {
        [Localizable("fstut_skip_text")]
        public static string SkipTutorial;
    }

    /// <summary>
    /// FAQ keys run from faq_squad1 to faq_squad11 across all three sections. The button titles
    /// take 1, 4 and 7, and each section's body takes the numbers after its button: preparation
    /// uses 5 and 6, and war uses 8 to 11.
    /// </summary>
    public static class FormSquadWarFAQConstants
    {
        [Localizable("faq_squad1")]
        public static string WhatIsWarButtonText;
        [Localizable("faq_squad4")]
        public static string StageOfPreparationButtonText;
        [Localizable("faq_squad7")]
        public static string StageOfWarButtonText;

        /// <summary>
        /// The numbering runs across all three sections. Adding an entry to one section means
        /// choosing a faq_squad number that none of the eleven existing keys uses.
        /// </summary>
        [Localizable("faq_squad2")]
        public static string WhatIsWarFAQ1;
        [Localizable("faq_squad3")]
        public static string WhatIsWarFAQ2;
        [Localizable("faq_squad5")]
        public static string StageOfPreparationFAQ1;
        [Localizable("faq_squad6")]
        public static string StageOfPreparationFAQ2;
        [Localizable("faq_squad8")]
        public static string StageOfWarFAQ1;
        [Localizable("faq_squad9")]
        public static string StageOfWarFAQ2;
        [Localizable("faq_squad10")]
        public static string StageOfWarFAQ3;
        [Localizable("faq_squad11")]
        public static string StageOfWarFAQ4;
    }

    /// <summary>
    /// War result texts under fsqwr_. ExpForDestroyText reads
    /// fsqwr_level_for_enmy_bases_destroy_text, whose wording and enmy spelling differ from the
    /// field name, so search for that key exactly as written.
    /// </summary>
    public static class FormSquadWarResultConstants
    {
        [Localizable("fsqwr_attacks_used_text")]
        public static string AttacksUsedText;
        [Localizable("fsqwr_attacks_won_text")]
        public static string AttacksWonText;
        [Localizable("fsqwr_new_stars_per_attack_text")]
        public static string NewStarsPerAttackText;
        [Localizable("fsqwr_average_destruction_text")]
        public static string AverageDestructionText;
        [Localizable("fsqwr_you_can_collect_loot_text")]
        public static string YouCanCollectLootText;
        [Localizable("fsqwr_view_map_button_text")]
        public static string ViewMapButtonText;
        [Localizable("fsqwr_start_war_button_text")]
        public static string StartWarButtonText;
        [Localizable("fsqwr_level_for_enmy_bases_destroy_text")]
        public static string ExpForDestroyText;
        /// <summary>
        /// EarnedStarsFormatText keeps the _format ending in its key, like the format fields in the
        /// other groups.
        /// </summary>
        [Localizable("fsqwr_earned_stars_format")]
        public static string EarnedStarsFormatText;
        [Localizable("fsqwr_war_victory_text")]
        public static string WarVictoryText;
        [Localizable("fsqwr_war_report_text")]
        public static string WarReportText;
        [Localizable("fsqwr_earned_exp_text")]
        public static string EarnedExpText;
    }

    /// <summary>
    /// War info form texts under fswi_. The three button fields read keys ending in _text, and
    /// AttackFormatNotUsed reads fswi_attack_not_used_format.
    /// </summary>
    public static class FormSquadsWarInfoConstants
    {
        [Localizable("fswi_war_events_text")]
        public static string WarEventsButtonText;
        [Localizable("fswi_our_squad_info_text")]
        public static string OurSquadInfoButtonText;
        [Localizable("fswi_enemy_squad_info_text")]
        public static string EnemySquadInfoButtonText;
        [Localizable("fswi_attack_not_used_format")]
        public static string AttackFormatNotUsed;
    }

    /// <summary>
    /// TV form texts under ftv_. AttackerArmyText reads ftv_atacker_army, spelled with one t, and
    /// TVText reads ftv_title rather than a key containing tv.
    /// </summary>
    public static class FormTVConstants
    {
        [Localizable("ftv_new")]
        public static string NewText;
        [Localizable("ftv_viewed")]
        public static string ViewedText;
        [Localizable("ftv_atacker_army")]
        public static string AttackerArmyText;
        [Localizable("ftv_shared")]
        public static string SharedText;
        [Localizable("ftv_title")]
        public static string TVText;
        [Localizable("ftv_empty")]
        public static string EmptyText;
        [Localizable("ftv_share")]
        public static string ShareText;
        [Localizable("ftv_watch")]
        public static string WatchText;
        [Localizable("ftv_ranked")]
        public static string RankedText;
        [Localizable("ftv_views")]
        public static string ViewsText;
    }

    /// <summary>
    /// Task manager texts under ftm_. AchievementsInGP and RecommendedAchievementText use keys
    /// whose wording differs from the field names, ftm_achievements_in_gp and
    /// ftm_recommended_achievements_text.
    /// </summary>
    public static class FormTaskManagerConstants
    {
        [Localizable("ftm_title")]
        public static string TitleText;
        [Localizable("ftm_achievements_in_gp")]
        public static string AchievementsInGP;
        [Localizable("ftm_loading")]
        public static string LoadingText;

        [Localizable("ftm_optional_button_text")]
        public static string OptionalButtonText;
        [Localizable("ftm_achievements_text")]
        public static string AchievementsText;
        [Localizable("ftm_recommended_achievements_text")]
        public static string RecommendedAchievementText;
        [Localizable("ftm_rewards_label_text")]
        public static string RewardsLabelText;
        [Localizable("ftm_completed")]
        public static string CompletedText;
        [Localizable("ftm_campaign_label_text")]
        public static string CampaignLabelText;
        [Localizable("ftm_start_button_text")]
        public static string StartButtonText;
        [Localizable("ftm_offer_challenge_button_text")]
        public static string OfferChallengeButtonText;
        [Localizable("ftm_offer_challenge_text")]
        public static string OfferChallengeText;
    }

    /// <summary>
    /// Tech lab texts under ftech_. The four button fields spell the first type Enity in both field
    /// name and key, and keep that order: enity, shadow, spirit, impulse.
    /// </summary>
    public static class FormTechLabConstants
    {
        [Localizable("ftech_title")]
        public static string TitleText;
        [Localizable("ftech_enity_button_text")]
        public static string EnityButtonText;
        [Localizable("ftech_shadow_button_text")]
        public static string ShadowButtonText;
        [Localizable("ftech_spirit_button_text")]
        public static string SpiritButtonText;
        [Localizable("ftech_impulse_button_text")]
        public static string ImpulseButtonText;
        [Localizable("ftech_you_have_counter_text")]
        public static string YouHaveCounterText;
        [Localizable("ftech_statue_placed_counter_text")]
        public static string StatuePlacedCounterText;

        /// <summary>
        /// These four fields use bare numeric strings as keys instead of an ftech_ prefix.
        /// GetLocalizedValue passes them through unchanged, so with genetive set the key becomes
        /// 5000_genetive. Their order here is Enity, Impulse, Spirit, Shadow, which differs from
        /// the button order above.
        /// </summary>
        [Localizable("5000")]
        public static string EnityStatuesReasonText;
        [Localizable("5100")]
        public static string ImpulseStatuesReasonText;
        [Localizable("5200")]
        public static string SpiritStatuesReasonText;
        [Localizable("5300")]
        public static string ShadowStatuesReasonText;

        /// <summary>
        /// The remaining tech lab entries return to the ftech_ prefix. BuffDescriptionCounterText
        /// reads ftech_buff_description_text, without counter in the key.
        /// </summary>
        [Localizable("ftech_time_counter_total_time_title_text")]
        public static string TimeCounterTotalTimeTitleText;
        [Localizable("ftech_finish_sculpting_text")]
        public static string FinishSculptingText;
        [Localizable("ftech_deploy_statue_button_text")]
        public static string DeployStatueButtonText;
        [Localizable("ftech_reclaim_statue_button_text")]
        public static string ReclaimStatueButtonText;
        [Localizable("ftech_deploy_to_get_bonus_text")]
        public static string DeployToGetBonusText;
        [Localizable("ftech_reclaim_to_receive_text")]
        public static string ReclaimToReceiveText;
        [Localizable("ftech_buff_description_text")]
        public static string BuffDescriptionCounterText;
        [Localizable("ftech_statue_widget_error_description")]
        public static string StatueWidgetErrorDescription;
        [Localizable("ftech_research_time_estimate_label_text")]
        public static string ResearchTimeEstimateLabelText;
        [Localizable("ftech_research_reason_text")]
        public static string ResearchReasonText;
    }

    /// <summary>
    /// These keys use the fdc_ prefix rather than one derived from the class name. All five are
    /// independent labels for deck mode, card choice and the fight buttons.
    /// </summary>
    public static class FormUniversalConstants
    {
         [Localizable("fdc_deck_mode_form_title")]
        public static string DeckModeTitle;
        [Localizable("fdc_choose_card_form_title")]
        public static string ChooseAvailableCardModeTitle;
        [Localizable("fdc_apply_btn_text")]
        public static string ApplyButtonText;
        [Localizable("fdc_fight_btn_text")]
        public static string FightButtonText;
        [Localizable("fdc_fight_offline_btn_text")]
        public static string FightOfflineButtonText;
    }

    /// <summary>
    /// Utility texts under fu_. Each one-letter field reads fu_ followed by the same letter: B
    /// reads fu_B and m reads fu_m. C# identifiers are case sensitive, so M and m are two fields,
    /// and their keys differ only by letter case.
    /// </summary>
    public static class FormUtilityConstants
    {
        [Localizable("fu_icon_not_found")]
        public static string IconNotFoundText;
        [Localizable("fu_B")]
        public static string B;
        [Localizable("fu_M")]
        public static string M;
        [Localizable("fu_K")]
        public static string K;
        [Localizable("fu_w")]
        public static string w;
        [Localizable("fu_d")]
        public static string d;
        [Localizable("fu_h")]
        public static string h;
        [Localizable("fu_m")]
        public static string m;
        [Localizable("fu_s")]
        public static string s;
        /// <summary>
        /// day and days are separate entries, so the singular and plural forms come from two keys.
        /// hrsp, minp, secp and ago read fu_hrsp, fu_minp, fu_secp and fu_ago as written.
        /// </summary>
        [Localizable("fu_day")]
        public static string day;
        [Localizable("fu_days")]
        public static string days;
        [Localizable("fu_hour")]
        public static string hour;
        [Localizable("fu_hrsp")]
        public static string hrsp;
        [Localizable("fu_minp")]
        public static string minp;
        [Localizable("fu_secp")]
        public static string secp;
        [Localizable("fu_ago")]
        public static string ago;
    }

    /// <summary>
    /// Visit form: two return labels, keyed fv_home_text and fv_to_map_text.
    /// </summary>
    public static class FormVisitConstants
    {
        [Localizable("fv_home_text")]
        public static string ReturnHome;
        [Localizable("fv_to_map_text")]
        public static string ReturnToMap;
    }

    public static partial class GuiButtons
    {
        /// <summary>
        /// GuiButtons is declared partial, so other members of the same class may be declared in
        /// another file. The keys shown here share the gbc_ prefix.
        /// </summary>
        [Localizable("gbc_activate")]
        public static string Activate;
        [Localizable("gbc_finish_production")]
        public static string FinishProductionText;
        [Localizable("gbc_earn")]
        public static string EarnText;
        [Localizable("gbc_chart")]
        public static string ChartText;
        [Localizable("gbc_missions")]
        public static string MissionsText;
        [Localizable("gbc_settings")]
        public static string SettingsText;
        [Localizable("gbc_goals")]
        public static string GoalsText;
        [Localizable("gbc_friends")]
        public static string FriendsText;
        [Localizable("gbc_squad")]
        public static string SquadText;
        [Localizable("gbc_squad_war")]
        public static string SquadWarText;
        [Localizable("gbc_inbox")]
        public static string InboxText;

        /// <summary>
        /// BattleText and the build, shield, army and drone labels after it each resolve their own
        /// gbc_ key. ShieldNoneText is a separate entry from ShieldText.
        /// </summary>
        [Localizable("gbc_battle")]
        public static string BattleText;

        [Localizable("gbc_build")]
        public static string BuildText;
        [Localizable("gbc_shield")]
        public static string ShieldText;
        [Localizable("gbc_shield_none")]
        public static string ShieldNoneText;
        [Localizable("gbc_army")]
        public static string ArmyText;
        [Localizable("gbc_drones")]
        public static string DronesText;
        [Localizable("gbc_max")]
        public static string MaxText;

        /// <summary>
        /// LevelText reads gbc_level_text_new, so a search for gbc_level_text alone matches only
        /// the start of the key.
        /// </summary>
        [Localizable("gbc_no_name_text")]
        public static string NoNameText;
        [Localizable("gbc_level_text_new")]
        public static string LevelText;
        [Localizable("gbc_fame_text")]
        public static string FameText;

        /// <summary>
        /// The resource names are candidates for the genetive lookup. GetLocalizedValue(true) on
        /// MineralsText's attribute requests gbc_minerals_text_genetive, which is a different entry
        /// from the plain key.
        /// </summary>
        [Localizable("gbc_minerals_text")]
        public static string MineralsText;
        [Localizable("gbc_uranium_text")]
        public static string UraniumText;
        [Localizable("gbc_gold_ore_text")]
        public static string GoldOreText;
        [Localizable("gbc_redmins_text")]
        public static string RedminsText;

        [Localizable("gbc_reinforce_all")]
        public static string ReinforceAllText;

        /// <summary>
        /// ShipText, IncomingText and the two asteroid labels close the gbc_ set. AsteroidsHome and
        /// AsteroidsBattlelog read gbc_asteroids_home and gbc_asteroids_battlelog.
        /// </summary>
        [Localizable("gbc_ship")]
        public static string ShipText;
        [Localizable("gbc_incoming")]
        public static string IncomingText;

        [Localizable("gbc_asteroids_home")]
        public static string AsteroidsHome;
        [Localizable("gbc_asteroids_battlelog")]
        public static string AsteroidsBattlelog;
    }

    /// <summary>
    /// Hint texts under gui_hint_, matching several GuiButtons labels by subject. Some keys are
    /// shortened, such as gui_hint_uran for HintUranium and gui_hint_drons for HintDrons, and
    /// HintLevel reads gui_hint_level_new.
    /// </summary>
    public static class GuiHintsButtons
    {
        [Localizable("gui_hint_shield")]
        public static string HintShield ;
        [Localizable("gui_hint_redmin")]
        public static string HintRedmin;
        [Localizable("gui_hint_minerals")]
        public static string HintMinerals;
        [Localizable("gui_hint_uran")]
        public static string HintUranium;
        [Localizable("gui_hint_drons")]
        public static string HintDrons ;
        [Localizable("gui_hint_level_new")]
        public static string HintLevel;
        [Localizable("gui_hint_fame")]
        public static string HintFame;
        [Localizable("gui_hint_gold_ore")]
        public static string HintGoldOre;
        [Localizable("gui_hint_ship")]
        public static string HintShip;
        [Localizable("gui_hint_army")]
        public static string HintArmy;
    }

    /// <summary>
    /// From here most groups hold const strings instead of localized fields. The compiler copies a
    /// const value into every place that uses it, so changing one means rebuilding all code that
    /// references it.
    /// </summary>
    public static class MathOperations
    {
        public const string Divide = "divide";
        public const string Multiply = "multiply";
    }

    /// <summary>
    /// Object class names as lower snake case values. Several values are shortened forms of the
    /// field names, such as broken_mil_base for BrokenMilitaryBase and factory_upg for
    /// Factory_Upgradeable, so match on the value text. Perks and Units equal ProductionTypes.Perks
    /// and ProductionTypes.Units, so the string perks compares equal to both.
    /// </summary>
    public static class ObjectClasses
    {
        public const string Collector = "collector";
        public const string Storage = "storage";
        public const string Upgradeable = "upgradeable";
        public const string Buildable = "buildable";
        public const string CommandCenter = "command_center";
        public const string Rotatable = "rotatable";
        /// <summary>
        /// Rotatable4 has its own value, rotatable_4, which is not equal to rotatable.
        /// </summary>
        public const string Rotatable4 = "rotatable_4";
        public const string Factory = "factory";
        public const string NewFactory = "new_factory";
        public const string UnitsLab = "units_lab";
        public const string Aurora = "aurora";
        public const string Ship = "ship";
        public const string BrokenShip = "broken_ship";
        public const string MilitaryBase = "military_base";
        public const string BrokenMilitaryBase = "broken_mil_base";
        public const string RepairedMilitaryBase = "repaired_mil_base";
        public const string Wall = "wall";
        /// <summary>
        /// The new variants put new in different places: bomb_new for BombNew but new_factory for
        /// NewFactory.
        /// </summary>
        public const string Bomb = "bomb";
        public const string BombNew = "bomb_new";
        public const string Upgrade = "upgrade";
        public const string UpgShip = "upg_ship";
        public const string DronBay = "dron_bay";
        public const string Laboratory = "laboratory";
        public const string Obstacle = "obstacle";
        public const string Decor = "decor";
        public const string Factory_Upgradeable = "factory_upg";
        public const string Pirates = "pirates";
        public const string ResearchCenter = "research_center";
        public const string Statue = "statue"; 
        public const string TechLab = "tech_lab";
        public const string Heroplace = "heroplace";
        public const string Squad = "squad";
        public const string Asteroid = "asteroid";
        public const string ResourceAsteroid = "res_asteroid";
        public const string PlayerAsteroid = "player_asteroid";
        public const string SpaceportStorage = "spaceport_storage";
        public const string Healer = "healer";
        public const string Perks = "perks";
        public const string HeroPerks = "hero_perks";
        public const string SpecialPerks = "special_perks";
        public const string Hero = "hero";
        public const string Units = "units";
        public const string LabUnit = "lab_unit";
        public const string AuroraPerk = "aurora_perk";
        public const string Mine = "mine";
        public const string Bombshell = "bombshell";
        public const string RocketCharge = "rocket_charge";
        public const string BallisticMissile = "ballistic_missile";
        public const string ElectronicWarfare = "electronic_warfare";
    }

    /// <summary>
    /// Object placement and deployment messages. Every key starts with err_oms_ except
    /// SelectHeroAbility, which reads err_select_hero_ability.
    /// </summary>
    public static class ObjectsManipulationStrings
    {
        [Localizable("err_oms_can_not_move_here")]
        public static string CanNotMoveHere;
        [Localizable("err_oms_out_of_bounds")]
        public static string OutOfBounds;
        [Localizable("err_oms_can_not_deploy_here")]
        public static string CanNotDeployHere;
        [Localizable("err_oms_max_deployed_units_limit")]
        public static string MaxDeployedUnitsLimit;
        [Localizable("err_oms_not_enough_energy")]
        public static string NotEnoughEnergy;
        [Localizable("err_oms_perk_cooldown_active")]
        public static string PerkCooldownActive;
        [Localizable("err_oms_perk_cooldown_active_try_later")]
        public static string PerkCooldownActiveTryLater;
        [Localizable("err_oms_select_unit_to_deploy")]
        public static string SelectUnitToDeploy;
        [Localizable("err_oms_no_more_units_of_type")]
        public static string NoMoreUnitsOfType;
        [Localizable("err_oms_no_more_units")]
        public static string NoMoreUnits;
        [Localizable("err_oms_can_not_build_here")]
        public static string CanNotBuildHere;
        [Localizable("err_oms_no_army")]
        public static string NoArmy;
        [Localizable("err_select_hero_ability")]
        public static string SelectHeroAbility;
    }

    /// <summary>
    /// Const key strings written in upper snake case. The two values follow different styles, so
    /// any lookup has to use the exact text.
    /// </summary>
    public static class PlayerKeys
    {
        public const string LAST_PERFORMANCE_STATUS_KEY = "last_performance_status";
        public const string FPS_COUNTER_KEY = "GI_DebugInfo_FPSInfo";
    }

    /// <summary>
    /// OpenUri holds the value url, not uri, so matching has to compare against the value rather
    /// than the field name.
    /// </summary>
    public static class PopupActions
    {
        public const string Restart = "restart";
        public const string OpenUri = "url";
    }

    /// <summary>
    /// Production type names. Both values also appear in ObjectClasses, so a comparison against the
    /// string cannot tell the two groups apart.
    /// </summary>
    public static class ProductionTypes
    {
        public const string Perks = "perks";
        public const string Units = "units";
    }

    /// <summary>
    /// Quest titles use mixed key prefixes: campaign_name, quests_titles_ for four fields, and
    /// quests_ for NoName and Undefined.
    /// </summary>
    public static class QuestsTitles
    {
        [Localizable("campaign_name")]
        public static string CampaignName;
        [Localizable("quests_titles_recommended_quest")]
        public static string RecommendedQuest;
        [Localizable("quests_titles_quest")]
        public static string Quest;
        [Localizable("quests_titles_campaign")]
        public static string Campaign;
        [Localizable("quests_titles_achievement")]
        public static string Achievement;
        [Localizable("quests_no_name")]
        public static string NoName;
        [Localizable("quests_undefined")]
        public static string Undefined;
    }

    /// <summary>
    /// Squad war asteroid actions, each value prefixed sw_. The value for EditBase is sw_edit,
    /// which drops the word base.
    /// </summary>
    public static class SquadWarAsteroidActions
    {
        public const string Visit = "sw_visit";
        public const string EditBase = "sw_edit";
        public const string Donate = "sw_donate";
        public const string Attack = "sw_attack";
        public const string Request = "sw_request";
        public const string Results = "sw_results";
        public const string Watch = "sw_watch";
    }

    /// <summary>
    /// A single flag value, appsflyer, given in lower case.
    /// </summary>
    public static class StatsFlags
    {
        public const string AppsFlyer = "appsflyer";
    }

    /// <summary>
    /// Icon ids come in pairs, one per switch state. The prismatic pair is named by target mode,
    /// multitarget and single target, rather than on and off.
    /// </summary>
    public static class SwitchButtonIcons
    {
        public const string HeroplaceIconIdSwitchOn = "bbl_heroes_defence";
        public const string HeroplaceIconIdSwitchOff = "bbl_heroes_sleep";
        public const string IonCannonIconIdSwitchOn = "bbl_air_ground";
        public const string IonCannonIconIdSwitchOff = "bbl_air_ground";
        public const string PrismaticIconIdMultitarget = "bbl_prismatic_massive_attack";
        public const string PrismaticIconIdSingletarget = "bbl_prismatic_attack";
    }

    /// <summary>
    /// One format entry for mission names, under the tn_ prefix.
    /// </summary>
    public static class TaskNames
    {
        [Localizable("tn_mission_id_format")]
        public static string MissionIdFormat;
    }

    /// <summary>
    /// World section names. SquadArmySw and MapSquadWar share the _sw suffix in their values,
    /// squad_army_sw and map_sw, while their base sections are squad_army and map.
    /// </summary>
    public static class WorldSections
    {
        public const string Map = "map";
        public const string Army = "army";
        public const string SquadArmy = "squad_army";
        public const string SquadArmySw = "squad_army_sw";
        public const string User = "user";
        public const string Quests = "quests";
        public const string Pve = "pve";
        public const string Tokens = "tokens";
        public const string FactoryUnits = "factory_units";
        public const string Reinforce = "reinforce";
        public const string Buffs = "buffs";
        /// <summary>
        /// Buffs and BuffsBoosts are distinct values, buffs and buffs_boosts, so one does not match
        /// the other.
        /// </summary>
        public const string BuffsBoosts = "buffs_boosts";
        public const string Heroes = "heroes";
        public const string Online = "online";
        public const string MapSquadWar = "map_sw";
        public const string Resources = "resources";
        public const string Limits = "limits";
    }

}
