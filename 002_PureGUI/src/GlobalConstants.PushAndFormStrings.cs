/*
 * Holds the game's player-facing GUI text as static string fields, grouped into nested static
 * classes by screen or feature. The groups cover push notifications, payment and achievement link
 * patterns, object and unit-order forms, squad screens, the inbox, account selection, context
 * menus, attack history, the review prompt, battle results, leaderboards and sharing. Most fields
 * carry a Localizable attribute whose argument is a key string, but each field is a plain mutable
 * static. Any code that assigns one therefore replaces its English default, or fills it if it was
 * declared without one. Many strings are composite format patterns for string.Format, whose
 * numbered placeholders callers must supply in order, and a few members are const or unattributed.
 */
using System.Collections.Generic;

public static partial class GlobalConstants
{
    public static partial class PushManagerMessages
    {
        /// <summary>
        /// Each field pairs a key, given as the attribute argument, with an English default. The
        /// fields are neither const nor readonly, so the default is only what a caller reads until
        /// something assigns the field. A replacement text for a pattern must keep the same
        /// numbered placeholders. A missing placeholder silently drops its argument, and a
        /// placeholder with no matching argument, such as {1} when only one value is passed, makes
        /// string.Format throw FormatException.
        /// </summary>
        [Localizable("pmm_ship_is_recharged")]
        public static string ShipIsRecharged = "Ship's energy is recharged!";
        [Localizable("pmm_shield_is_about_to_run_out")]
        public static string ShieldIsAboutToRunOut = "Our shield is about to run out!";
        /// <summary>
        /// Takes one argument. For example, string.Format(UpgradeCompleted, "Factory") yields
        /// "Upgrade of Factory has been completed", and ConstructionCompleted below works the same
        /// way.
        /// </summary>
        [Localizable("pmm_upgrade_completed")]
        public static string UpgradeCompleted = "Upgrade of {0} has been completed";
        [Localizable("pmm_construction_completed")]
        public static string ConstructionCompleted = "Construction of {0} has been completed";
        /// <summary>
        /// Takes two positional arguments, name then level. With "Scout" and 3 this gives "Unit
        /// Scout is upgraded to level 3", and swapping the arguments swaps them in the text.
        /// PerkUpgradedToLevel follows the same shape.
        /// </summary>
        [Localizable("pmm_unit_upgraded_to_level")]
        public static string UnitUpgradedToLevel = "Unit {0} is upgraded to level {1}";
        [Localizable("pmm_perk_upgraded_to_level")]
        public static string PerkUpgradedToLevel = "Perk {0} is upgraded to level {1}";
        [Localizable("pmm_army_is_ready_for_attack")]
        public static string ArmyIsReadyForAttack = "Our army is ready for attack!";
        /// <summary>
        /// ComeBack and ComeBack1 through ComeBack5 share one English default but use six distinct
        /// keys. Each can therefore take its own translated wording while all six read the same in
        /// English.
        /// </summary>
        [Localizable("pmm_come_back")]
        public static string ComeBack = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_1")] 
        public static string ComeBack1 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_2")]
        public static string ComeBack2 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_3")]
        public static string ComeBack3 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_4")] 
        public static string ComeBack4 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_5")]
        public static string ComeBack5 = "Hey commander, your army need a leader!";
        [Localizable("pmm_tutor_not_completed_message")]
        public static string TutorNotCompletedMessage = "Hey, it's Jim. I need your help!";
        [Localizable("pmm_resources_need_to_be_collected")]
        public static string ResourcesNeedToBeCollectedMessage = "Commander, it's time to gather resources!";
        /// <summary>
        /// AsteroidInvasionBegin, AsteroidInvasionEnd and AsteroidWasEarnedByPirates each take one
        /// {0}, inserted unchanged into the sentence. For example, "Alpha" gives "Captain, pirates
        /// are attacking Alpha!".
        /// </summary>
        [Localizable("pmm_asteroid_invasion_begin")]
        public static string AsteroidInvasionBegin = "Captain, pirates are attacking {0}!";
        [Localizable("pmm_asteroid_invasion_end")]
        public static string AsteroidInvasionEnd = "Captain, pirates will leave {0} soon!";
        [Localizable("pmm_asteroid_was_earned_by_pirates")]
        public static string AsteroidWasEarnedByPirates = "Captain, the asteroid {0} captured by pirates. We need to get him back!";
        /// <summary>
        /// The unsuffixed harvester message and its uranium, minerals and gold ore variants each
        /// use a separate key and take no arguments. Choosing among them is a matter of which field
        /// a caller reads, not of formatting.
        /// </summary>
        [Localizable("pmm_harvester_storage_is_full")]
        public static string HarvesterStorageIsFull = "Captain warehouse harvester is full! Return and collect resources!";
        [Localizable("pmm_harvester_storage_is_full_uranium")]
        public static string HarvesterStorageIsFullUranium = "Captain uranium harvester storage is full! Return and collect resources!";
        [Localizable("pmm_harvester_storage_is_full_minerals")]
        public static string HarvesterStorageIsFullMinerals = "Captain minerals harvester storage is full! Return and collect resources!";
        [Localizable("pmm_harvester_storage_is_full_gold_ore")]
        public static string HarvesterStorageIsFullGoldOre = "Captain gold ore harvester storage is full! Return and collect resources!";
        /// <summary>
        /// A short heading with no placeholders, kept under its own key apart from the longer
        /// harvester body texts above it.
        /// </summary>
        [Localizable("pmm_harvester_storage_is_full_title")]
        public static string HarvesterStorageIsFullTitle = "Spaceport storage is full";
    }

    /// <summary>
    /// PaymentsStrings and FBAchievementsStrings hold link patterns rather than sentences, yet they
    /// still carry Localizable keys. Each can therefore be reassigned per key like any display
    /// text.
    /// </summary>
    public static class PaymentsStrings
    {
    	/// <summary>
    	/// {0} is a base address and {1} a product id. string.Format(FbProductOgUrl, b, 42) appends
    	/// "/fb_product?product_id=42" to b. string.Format inserts both arguments verbatim and does
    	/// no escaping, so encoding has to happen before the call.
    	/// </summary>
    	[Localizable("pay_fb_product_og_url")]
        public static string FbProductOgUrl = "{0}/fb_product?product_id={1}";
    }

    public static class FBAchievementsStrings
    {
    	/// <summary>
    	/// Same two-argument shape as the product pattern: {0} is the base and {1} the id. An id of
    	/// 7 yields the base followed by "/fb_achievement_og?id=7".
    	/// </summary>
    	[Localizable("fb_achievements_url")]
        public static string FbAchievementsUrl = "{0}/fb_achievement_og?id={1}";
    }

    /// <summary>
    /// Every attributed field in this class is declared without an initializer, so each reads null
    /// until something assigns it. Passing one of them as the format to string.Format before then
    /// throws ArgumentNullException rather than printing text.
    /// </summary>
    public static class FormSelectedObjectConstants
    {
        /// <summary>
        /// A single dictionary instance, created empty during type initialization and shared by all
        /// readers. With the default comparer, keys match ordinally and case-sensitively. Add
        /// throws ArgumentException on a duplicate key, the indexer setter overwrites instead, and
        /// the indexer getter throws KeyNotFoundException for an absent key, whereas TryGetValue
        /// returns false.
        /// </summary>
        public static Dictionary<string, string> localizedActionNames = new Dictionary<string, string>();
        [Localizable("fso_build")]
        public static string ButtonTextBuild;
        /// <summary>
        /// SwitchOn and SwitchOff are two separate texts under separate keys, not one text with an
        /// on or off argument.
        /// </summary>
        [Localizable("fso_switching_on")]
        public static string SwitchOn;
        [Localizable("fso_switching_off")]
        public static string SwitchOff;
        /// <summary>
        /// CanAttackAll, CanAttackGround and CanAttackAir are three fixed texts, one per key, with
        /// no placeholder for the target type. Multitarget and SingleTarget below follow the same
        /// pattern.
        /// </summary>
        [Localizable("fso_can_attack_all")]
        public static string CanAttackAll;
        [Localizable("fso_can_attack_ground")]
        public static string CanAttackGround;
        [Localizable("fso_can_attack_air")]
        public static string CanAttackAir;
        [Localizable("fso_multitarget")]
        public static string Multitarget;
        [Localizable("fso_singletarget")]
        public static string SingleTarget;
        [Localizable("fso_donate_request_send")]
        public static string DonateRequestSent;
        [Localizable("fso_accept")]
        public static string ButtonTextAccept;
        [Localizable("fso_burst")]
        public static string ButtonTextBurst;
        [Localizable("fso_boost_left")]
        public static string ButtonTextBoostLeft;
        [Localizable("fso_cancel")]
        public static string ButtonTextCancel;
        [Localizable("fso_collect")]
        public static string ButtonTextCollect;
        [Localizable("fso_finish_now")]
        public static string ButtonTextFinishNow;
        [Localizable("fso_gather")]
        public static string ButtonTextGather;
        [Localizable("fso_info")]
        public static string ButtonTextInfo;
        [Localizable("fso_move")]
        public static string ButtonTextMove;
        [Localizable("fso_order")]
        public static string ButtonTextOrder;
        [Localizable("fso_refuse")]
        public static string ButtonTextRefuse;
        [Localizable("fso_repair")]
        public static string ButtonTextRepair;
        [Localizable("fso_rearm")]
        public static string ButtonTextRearm;
        /// <summary>
        /// The rearm and recharge labels each come in a single form and an "all" form with distinct
        /// keys. A translation can therefore word the bulk action differently from the single one.
        /// </summary>
        [Localizable("fso_rearm_all")]
        public static string ButtonTextRearmAll;
        [Localizable("fso_recharge")]
        public static string ButtonTextRecharge;
        [Localizable("fso_recharge_all")]
        public static string ButtonTextRechargeAll;
        [Localizable("fso_research")]
        public static string ButtonTextResearch;
        [Localizable("fso_rotate_row")]
        public static string ButtonTextRotateRow;
        [Localizable("fso_select_row")]
        public static string ButtonTextSelectRow;
        [Localizable("fso_sell")]
        public static string ButtonTextSell;
        [Localizable("fso_upgrade")]
        public static string ButtonTextUpgrade;
        [Localizable("fso_upgrade_now")]
        public static string ButtonTextUpgradeNow;
        /// <summary>
        /// ButtonRequest and ButtonRequestNow are separate labels. RequestNowTitle and
        /// RequestNowMsg below form a separate title and body pair under their own keys.
        /// </summary>
        [Localizable("fso_request")]
        public static string ButtonRequest;
        [Localizable("fso_request_now")]
        public static string ButtonRequestNow;
        [Localizable("fso_full")]
        public static string ButtonFull;
        [Localizable("fso_request_now_title")]
        public static string RequestNowTitle;
        [Localizable("fso_request_now_msg")]
        public static string RequestNowMsg;
        [Localizable("fso_reinforce")]
        public static string ButtonTextReinforce;
        [Localizable("fso_squad")]
        public static string ButtonTextSquad;
        [Localizable("fso_walls")]
        public static string WallsText;

        /// <summary>
        /// These fields follow the same key-to-field pattern as those above and likewise start
        /// null.
        /// </summary>
        [Localizable("fso_reload")]
        public static string ButtonTextReload;
        [Localizable("fso_create")]
        public static string ButtonTextCreate;
        [Localizable("fso_deploy")]
        public static string ButtonTextDeploy;
        [Localizable("fso_reclaim")]
        public static string ButtonTextReclaim;
        [Localizable("fso_statue_boost")]
        public static string ButtonTextStatueBoost;
        [Localizable("fso_fully_loaded")]
        public static string ButtonTextFullyLoaded;
        [Localizable("fso_heal")]
        public static string ButtonTextHeal;
        [Localizable("fso_edit_base")]
        public static string EditBase;
        [Localizable("fso_delete")]
        public static string Delete;
        [Localizable("fso_rotate")]
        public static string Rotate;
    }

    /// <summary>
    /// Mixes both kinds of field: FactoryButtonText and TechModuleButtonText start null, while
    /// every field after them starts with English text.
    /// </summary>
    public static class FormOrderUnitsConstants
    {
        [Localizable("fou_factory_button_text")]
        public static string FactoryButtonText;
        [Localizable("fou_tech_module_button_text")]
        public static string TechModuleButtonText;
        [Localizable("fou_show_spaceport_button")]
        public static string ShowSpaceportButtonText = "Show";
        [Localizable("fou_show_spaceport_text")]
        public static string ShowSpaceportText = "Upgrade Spaceport";
        [Localizable("fou_order_units_tutorial_message")]
        public static string OrderUnitsTutorialMessage = "Tap and hold";
        [Localizable("fou_form_title")]
        public static string Title = "Factory";
        /// <summary>
        /// Takes one argument placed after the words, so 25 gives "SPEED UP 25".
        /// </summary>
        [Localizable("fou_speed_up_button_text")]
        public static string SpeedUpButtonText = "SPEED UP {0}";
        /// <summary>
        /// Its default is only "{0}", so it passes the argument through unchanged:
        /// string.Format(ReinforceButtonText, 7) gives "7". A text assigned under this key can wrap
        /// the value in words.
        /// </summary>
        [Localizable("fou_reinforce_button_text")]
        public static string ReinforceButtonText = "{0}";
        /// <summary>
        /// Takes two arguments, current then maximum. For example, 12 and 20 give "Units limit:
        /// 12/20".
        /// </summary>
        [Localizable("fou_units_limit")]
        public static string UnitsLimit = "Units limit: {0}/{1}";
        [Localizable("fou_total_producing_time")]
        public static string TotalProducingTime = "Total producing time";
        [Localizable("fou_reinforce_title_text")]
        public static string ReinforceTitleText = "Reinforce units";
    }

    /// <summary>
    /// Holds two kinds of member. The Localizable statics can be reassigned per key, while the
    /// const strings have fixed text that the compiler copies into each place that uses them.
    /// </summary>
    public static class SquadErrorCodes
    {
        [Localizable("squad_not_in_squad_msg")]
        public static string YouAreNotInSquad;
        [Localizable("squad_cannot_share_replay")]
        public static string CannotShareReplayToSquad;
        /// <summary>
        /// SquadWarMembersLimit and ReplayIsNotAvailable start with English defaults, while the two
        /// fields above them start null.
        /// </summary>
        [Localizable("squad_war_members_length_mismatch")]
        public static string SquadWarMembersLimit = "This squad does not have enough members for the war to begin.";
        [Localizable("squad_replay_is_not_available")]
        public static string ReplayIsNotAvailable = "Replay is not available";
        /// <summary>
        /// Action error codes that the squad creation hints show.
        /// </summary>
        public const string WrongCommandCenterUpgradeLevel = "command center upgrade level mismatch";
        /// <summary>
        /// Like WrongCommandCenterUpgradeLevel, this is a const with no Localizable attribute, so
        /// its text never changes at run time. Comparing against it with default string equality
        /// needs an exact, case-sensitive match. Because the value is copied in at compile time, a
        /// change only reaches code recompiled against it.
        /// </summary>
        public const string StorageOrCollectorsLimit = "storage or collector limit reached";
    }

    /// <summary>
    /// Every field from the first one through SquadWarParticipateText has no initializer and reads
    /// null until assigned. Only the last three fields carry English defaults.
    /// </summary>
    public static class FormSquadControlConstants
    {
        /// <summary>
        /// The loss and win formats are separate keys, so each outcome can be phrased on its own.
        /// </summary>
        [Localizable("fsqc_fame_counter_format_loss")]
        public static string ShareReplayFameCounterLossFormat;
        [Localizable("fsqc_fame_counter_format_win")]
        public static string ShareReplayFameCounterWinFormat;
        /// <summary>
        /// JustNow and ChatConnectionError sit with the chat-related texts but, like them, carry no
        /// default.
        /// </summary>
        [Localizable("fsqc_just_now")]
        public static string JustNow;
        [Localizable("fsqc_chat_connection_error")]
        public static string ChatConnectionError;
        [Localizable("fsqc_applications_header")]
        public static string ApplicationsHeader;
        [Localizable("fsqc_accept_menu")]
        public static string AcceptMenu;
        [Localizable("fsqc_reject_menu")]
        public static string RejectMenu;
        [Localizable("fsqc_at_war")]
        public static string AtWar;
        [Localizable("fsqc_saving_squad")]
        public static string SquadSaving;
        [Localizable("fsqc_squad_saving_error")]
        public static string SquadSavingError;
        [Localizable("fsqc_squad_name_error")]
        public static string SquadNameValidationError;
        [Localizable("fsqc_squad_description_error")]
        public static string SquadDescriptionValidationError;
        [Localizable("fsqc_save_squad_settings")]
        public static string SaveSquadSettings;
        [Localizable("fsqc_view_squad_title")]
        public static string ViewSquadTitle;
        [Localizable("fsqc_edit_squad_title")]
        public static string EditSquadTitle;
        [Localizable("fsqc_visit")]
        public static string VisitTitle;
        [Localizable("fsqc_tap_cooldown_message")]
        public static string TapCooldownMessage;
        [Localizable("fsqc_reconnect")]
        public static string Reconnect;
        [Localizable("fsqc_titles_members")]
        public static string SquadInfoTitlesMembers;
        [Localizable("fsqc_titles_required_fame")]
        public static string SquadInfoTitlesRequiredFame;
        [Localizable("fsqc_titles_type")]
        public static string SquadInfoTitlesType;
        [Localizable("fsqc_leave_button")]
        public static string SquadInfoLeaveButton;
        [Localizable("fsqc_join_request_button")]
        public static string SquadJoinRequestButton;
        [Localizable("fscq_request_button")]
        public static string SquadRequestButton;
        [Localizable("fscq_reinforcement")]
        public static string Reinforcement;
        [Localizable("fsqc_join_button")]
        public static string SquadInfoJoinButton;
        [Localizable("fsqc_back_button")]
        public static string SquadInfoBackButton;
        [Localizable("fsqc_loading_squad_info")]
        public static string LoadingSquadInfo;
        [Localizable("fsqc_loading_messages_history")]
        public static string LoadingMessagesHistory;
        [Localizable("fsqc_loading_error")]
        public static string LoadingError;
        [Localizable("fsqc_squad_name_lable")]
        public static string SquadNameLable;
        [Localizable("fsqc_squad_description_lable")]
        public static string SquadDescriptionLable;
        [Localizable("fsqc_squad_type_lable")]
        public static string SquadTypeLable;
        [Localizable("fsqc_squad_min_fame_lable")]
        public static string SquadMinFameLable;
        [Localizable("fsqc_level_label")]
        public static string SquadLevelLable;
        [Localizable("fsqc_badge_lable")]
        public static string BadgeLable;
        [Localizable("fsqc_commander_message")]
        public static string CommanderMessage;
        [Localizable("fsqc_send_message")]
        public static string SendMessage;
        [Localizable("fsqc_send")]
        public static string Send;
        [Localizable("fsqc_save_changes_button_text")]
        public static string SaveChangesButtonText;
        [Localizable("fsqc_click_to_type_message")]
        public static string ClickToTypeMessage;
        /// <summary>
        /// PromoteToCommander, PromoteToSergeant, DemoteToRecruit and KickFromSquad are menu texts.
        /// Further down, each has a matching dialog title and dialog body, all under distinct keys.
        /// </summary>
        [Localizable("fsqc_promote_to_commander")]
        public static string PromoteToCommander;
        [Localizable("fsqc_promote_to_sergeant")]
        public static string PromoteToSergeant;
        [Localizable("fsqc_demote_to_recruit")]
        public static string DemoteToRecruit;
        [Localizable("fsqc_squad_war_setup")]
        public static string SquadWarSetup;
        [Localizable("fsqc_kick_from_squad")]
        public static string KickFromSquad;
        [Localizable("fsqc_visit_command")]
        public static string Visit;
        [Localizable("fsqc_chat_yes_button_text")]
        public static string ChatYesButtonText;
        [Localizable("fsqc_chat_no_button_text")]
        public static string ChatNoButtonText;
        [Localizable("fsqc_chat_donate_button_text")]
        public static string ChatDonateButtonText;
        [Localizable("fsqc_no_squad")]
        public static string NoSquad;
        [Localizable("fsqc_new_applicants_counter_button_text")]
        public static string NewApplicantsCounterButtonText;
        [Localizable("fsqc_new_text_squad_item_widget")]
        public static string NewTextSquadItemWidget;
        [Localizable("fsqc_na_text_squad_item_widget")]
        public static string NATextSquadItemWidget;
        /// <summary>
        /// There is one promote title but two promote dialog bodies, one for commander and one for
        /// sergeant. Kick-out and demote each have one title and one body.
        /// </summary>
        [Localizable("fsqc_dialog_title_attention")]
        public static string DialogTitleAttention;
        [Localizable("fsqc_dialog_title_promote")]
        public static string DialogTitlePromote;
        [Localizable("fsqc_dialog_title_kick_out")]
        public static string DialogTitleKickOut;
        [Localizable("fsqc_dialog_title_demote")]
        public static string DialogTitleDemote;
        [Localizable("fsqc_promote_to_commander_dialog_text")]
        public static string PromoteToCommanderDialogText;
        [Localizable("fsqc_promote_to_sergeant_dialog_text")]
        public static string PromoteToSergeantDialogText;
        [Localizable("fsqc_kick_out_dialog_text")]
        public static string KickOutDialogText;
        [Localizable("fsqc_demote_to_recruit_dialog_text")]
        public static string DemoteToRecruitDialogText;
        [Localizable("fsqc_view_info")]
        public static string SquadInfoViewInfo;
        [Localizable("fsqc_donate_thank_you")]
        public static string DonateThankYou;
        /// <summary>
        /// WantToJoinYourSquadText and AcceptToJoinYourSquadQuestionText are separate keys, so the
        /// statement and the question are translated independently.
        /// </summary>
        [Localizable("fsqc_want_to_join_your_squad")]
        public static string WantToJoinYourSquadText;
        [Localizable("fsqc_accept_to_join_your_squad_question")]
        public static string AcceptToJoinYourSquadQuestionText;
        [Localizable("fsqc_chat_accept_button_text")]
        public static string AcceptButtonText;
        [Localizable("fsqc_squad_level_button_text")]
        public static string SquadLevelButton;
        [Localizable("fsqc_squad_participate_title")]
        public static string SquadWarParticipateTitle;
        [Localizable("fsqc_squad_participate_text")]
        public static string SquadWarParticipateText;
        /// <summary>
        /// These three defaults mean the fields show readable English even if nothing assigns them,
        /// unlike every earlier field in this class.
        /// </summary>
        [Localizable("fsqc_no_war_events")]
        public static string NoWarEventsText = "No Events";
        [Localizable("fsqc_accept_all_button_text_squad_item_widget")]
        public static string AcceptAllBtnTextSquadItemWidget = "Accept All";
        [Localizable("fsqc_reject_all_button_text_squad_item_widget")]
        public static string RejectAllBtnTextSquadItemWidget = "Reject All";

    }

   

    /// <summary>
    /// Combines attributed texts with unattributed strings and consts. The attributed title and
    /// text fields start null, while the quest texts start with English defaults.
    /// </summary>
    public static class FormInboxConstants
    {
        /// <summary>
        /// The special, bonus and subscription messages each come as a title and text pair under
        /// matching key names.
        /// </summary>
        [Localizable("inbox_redmin_special_title")]
        public static string InboxRedminSpecialTitle;
        [Localizable("inbox_redmin_special_text")]
        public static string InboxRedminSpecialText;
        [Localizable("inbox_redmin_bonus_title")]
        public static string InboxRedminBonusTitle;
        [Localizable("inbox_redmin_bonus_text")]
        public static string InboxRedminBonusText;
        [Localizable("inbox_subscribtion_title")]
        public static string InboxSubsciptionTitle;
        [Localizable("inbox_subscribtion_text")]
        public static string InboxSubsciptionText;
        [Localizable("fi_title_text")]
        public static string TitleText;
        [Localizable("fi_global_chat_label_text")]
        public static string GlobalChatLabelText;
        [Localizable("fi_banned_label_text")]
        public static string BannedLabelText;
        /// <summary>
        /// MuteAction, RecconnectAction and ReportAction carry no Localizable attribute. They are
        /// ordinary mutable statics holding English words, with no key tied to them.
        /// </summary>
        public static string MuteAction = "Mute";
        public static string RecconnectAction = "Recconnect";
        public static string ReportAction = "Report";
        /// <summary>
        /// Takes one argument placed before "left", so "2 hours" gives "About 2 hours left".
        /// </summary>
        [Localizable("fi_time_left_for_quest")]
        public static string TimeLeftForQuest = "About {0} left";
        [Localizable("fi_quest_show")]
        public static string FiQuestShow = "Show";
        [Localizable("fi_quest_accept")]
        public static string FiQuestAccept = "Accept";
        /// <summary>
        /// An FxText countdown token: {0} is the server timestamp that the countdown runs to.
        /// </summary>
        public const string SecondsLeftAsPlaceholder = "#@{0}##";
        /// <summary>
        /// IconId and GoogleQuestKey hold the same text but are separate constants, so editing one
        /// leaves the other unchanged. Being const, each value is compiled into the code that uses
        /// it.
        /// </summary>
        public const string IconId = "google_quest";
        /// <summary>
        /// The inbox parameter that marks a Play Games quest (read by LibModel).
        /// </summary>
        public const string GoogleQuestKey = "google_quest";
        /// <summary>
        /// The tool method that the quest message's button invokes by name.
        /// </summary>
        public const string ServerMethodName = "showAndroidQuests";
    }

   

    /// <summary>
    /// The four attributed fields start null. The service names below them have no attribute and
    /// start with fixed English values.
    /// </summary>
    public static class FormAccountSelectConstants
    {
		[Localizable("fas_title")]
        public static string TitleText;
		[Localizable("fas_change")]
        public static string ChangeText;
		[Localizable("fas_guest")]
        public static string GuestText;
		[Localizable("fas_player")]
        public static string PlayerText;
        /// <summary>
        /// These names are mutable statics, not const, so any code can reassign them at run time
        /// and every later reader sees the new value.
        /// </summary>
        public static string GameCenterText = "Game Center";
        public static string GameCircleText = "Game Circle";
        public static string GooglePlusText = "Google plus"; 
        public static string FacebookText = "Facebook";
    }

  

    /// <summary>
    /// Several labels come in mixed-case and upper-case pairs, each with its own key: Visit and
    /// VisitUpCase, ShareReplay and ShareReplayUpCase, Scout and ScoutUpperCase, and ViewSquad and
    /// ViewSquadUpCase. The upper-case form is stored text, not derived from its partner.
    /// </summary>
    public static class SelectedItemMenuConstants
    {
        /// <summary>
        /// InviteToSquad is the only field in this class without an English default, so it reads
        /// null until assigned.
        /// </summary>
        [Localizable("sim_invite_to_squad")]
        public static string InviteToSquad;
        [Localizable("sim_visit")]
        public static string Visit = "Visit";
        [Localizable("sim_visit_up_case")]
        public static string VisitUpCase = "VISIT";
        [Localizable("sim_view")]
        public static string View = "View";
        [Localizable("sim_share_replay")]
        public static string ShareReplay = "Share Replay";
        [Localizable("sim_share_replay_up_case")]
        public static string ShareReplayUpCase = "SHARE REPLAY";
        [Localizable("sim_attack")]
        public static string Attack = "Attack";
        [Localizable("sim_view_squad")]
        public static string ViewSquad = "View Squad";
        [Localizable("sim_mute")]
        public static string Mute = "Mute";
        [Localizable("sim_report")]
        public static string Report = "Report";
        [Localizable("sim_change")]
        public static string Change = "Change";
        [Localizable("sim_choose")]
        public static string Choose = "Choose";
        [Localizable("sim_scout")]
        public static string Scout = "Scout";
        [Localizable("sim_scout_upper_case")]
        public static string ScoutUpperCase = "SCOUT";
        [Localizable("sim_view_on_map")]
        public static string ViewOnMap = "View on map";
        [Localizable("sim_view_squad_up_case")]
        public static string ViewSquadUpCase = "VIEW SQUAD";
        /// <summary>
        /// This field is unattributed, so unlike the labels above it no localization key is tied to
        /// it.
        /// </summary>
        public static string FacebookIconContentStringKey = "facebook";
    }

   

    /// <summary>
    /// The first eight fields start null. The scan, result, replay and revenge labels start with
    /// English defaults.
    /// </summary>
    public static class FormScanAndHistoryConstants
    {
        [Localizable("fsh_no_attack_text")]
        public static string NoAttackText;
        [Localizable("fsh_no_attack_by_us_text")]
        public static string NoAttackByUsText;
        [Localizable("fsh_loading_text")]
        public static string LoadingText;
        [Localizable("fsh_defence_log_button_text")]
        public static string DefenceLogButtonText;
        [Localizable("fsh_attack_log_button_text")]
        public static string AttackLogButtonText;
        [Localizable("fsh_match_cost_text")]
        public static string MatchCostText;
        [Localizable("fsh_your_trophies_text")]
        public static string YourTrophiesText;
        [Localizable("fsh_title_frame_text")]
        public static string TitleFrameText;
        [Localizable("fsh_scan_button_text")]
        public static string ScanButtonText = "SCAN";
        [Localizable("fsh_you_won_text")]
        public static string YouWonText = "You won";
        [Localizable("fsh_you_lost_text")]
        public static string YouLostText = "You lost";
        [Localizable("fsh_replay_button_text")]
        public static string ReplayButtonText = "Replay";
        [Localizable("fsh_revenge_button_text")]
        public static string RevengeButtonText = "Revenge";
    }

   

    /// <summary>
    /// Groups a storage key and prompt tuning values with the dialog texts. Three of the four Key*
    /// strings mirror the name of a const int default below. The fourth,
    /// KeyRateMeDaysIntervalToShow, pairs with the RateMeDaysIntervalToShow string array instead.
    /// </summary>
    public static class AskForReviewConstants
    {
        /// <summary>
        /// UserPrefsKey is const, so its text is compiled into every user. Changing it means data
        /// saved under the old text is no longer found under the new one.
        /// </summary>
        public const string UserPrefsKey = "ask_for_review_data";
        public const string KeyMinDaysDifferenceAfterGameFirstStartTime = "min_days_difference_after_game_first_start_time";
        public const string KeyMinFameCount = "min_fame_count";
        public const string KeyMinUnactiveSecondsInterval = "min_unactive_seconds_interval";
        public const string KeyRateMeDaysIntervalToShow = "rate_me_days_interval_to_show";
        /// <summary>
        /// The three defaults are 5, 500 and 5. As compile-time constants, they are copied into
        /// callers, so a new value only takes effect where that code is recompiled.
        /// </summary>
        public const int MinDaysDifferenceAfterGameFirstStartTime = 5;
        public const int MinFameCount = 500;
        public const int MinUnactiveSecondsInterval = 5;

        /// <summary>
        /// Four entries stored as strings rather than numbers, so a reader that needs arithmetic
        /// must convert them; for example, int.Parse("14") gives 14. Unlike the consts above, this
        /// is a mutable static array, so changing an element is seen by every reader.
        /// </summary>
        public static string[] RateMeDaysIntervalToShow = { "2", "4", "8", "14" };
        /// <summary>
        /// The dialog title, description and the never, later and open button labels all start null
        /// until assigned.
        /// </summary>
        [Localizable("afr_title")]
        public static string DialogTitle;
        [Localizable("afr_description")]
        public static string DialogDescription;
        [Localizable("afr_never_button_text")]
        public static string NeverButtonText;
        [Localizable("afr_later_button_text")]
        public static string LaterButtonText;
        [Localizable("afr_open_button_text")]
        public static string OpenButtonText;
    }

   

    /// <summary>
    /// The title, total and attacked texts start null. The three format patterns below carry
    /// English defaults.
    /// </summary>
    public static class FormLastAttacksConstants
    {
        [Localizable("fla_title")]
        public static string TitleText;
        [Localizable("fla_total_label_text")]
        public static string TotalLabelText;
        [Localizable("fla_you_ve_been_attacked")]
        public static string YouHaveBeenAttackedText;
        /// <summary>
        /// Both arguments are written back to back inside the parentheses with no separator. With
        /// "-" and 25 the result is "You lost (-25)", and YouWonFormat behaves the same way.
        /// </summary>
        [Localizable("fla_you_lost_format")] 
        public static string YouLostFormat = "You lost ({0}{1})";
        [Localizable("fla_you_won_format")]
        public static string YouWonFormat = "You won ({0}{1})";
        /// <summary>
        /// Takes one argument placed before "ago", so "5 min" gives "5 min ago".
        /// </summary>
        [Localizable("fla_time_format")]
        public static string TimeFormat = "{0} ago";
    }

   

    /// <summary>
    /// OptionalButtonText starts null, while MembersText and SupportRankText carry English
    /// defaults.
    /// </summary>
    public static class SquadItemWidgetConstants
    {
        [Localizable("sqitw_optional_button_text")]
        public static string OptionalButtonText;

        [Localizable("sqitw_members")]
        public static string MembersText = "Members";
        [Localizable("sqitw_support_rank")]
        public static string SupportRankText = "Support rank";
    }

    /// <summary>
    /// Apart from WinsCountFormat, every field here has no initializer and reads null until
    /// assigned.
    /// </summary>
    public static class FormSquadWarMainConstants
    {
        /// <summary>
        /// Has no attribute, so no key is tied to it. It takes two arguments, so 3 and 5 give
        /// "3/5".
        /// </summary>
        public static string WinsCountFormat = "{0}/{1}";
        [Localizable("fswm_preparation")]
        public static string PreparationLabelText;
        [Localizable("fswm_active")]
        public static string ActiveLabelText;
        [Localizable("fswm_results")]
        public static string ResultsLabelText;
        [Localizable("fswm_attacks_remaining_format")]
        public static string AttacksRemainingFormatText;
        [Localizable("fswm_war_info_button_text")]
        public static string WarInfoButtonText;
        [Localizable("fswm_enemy_button_text")]
        public static string EnemyButtonText;
        [Localizable("fswm_ally_button_text")]
        public static string AllyButtonText;
        [Localizable("fswm_attack_button_text")]
        public static string AttackButtonText;
        [Localizable("fswm_war_win_loot_label")]
        public static string WarWinLootLabelText;
        [Localizable("fswm_squads_war_faq_url")]
        public static string SquadsWarFaqUrl;
        [Localizable("fswm_not_war_member_peparation")]
        public static string NotWarMemberPeparation;
        [Localizable("fswm_not_war_member_battle")]
        public static string NotWarMemberBattle;
        [Localizable("fswm_not_war_member_battle_result")]
        public static string NotWarMemberBattleResult;
    }

    /// <summary>
    /// The first seven labels start null. The loot, pause and resume labels carry English defaults.
    /// </summary>
    public static class FormPlayingReplayConstants
    {
        [Localizable("fplr_replay_label_text")]
        public static string ReplayLabelText;
        [Localizable("fplr_vs_text")]
        public static string VsText;
        [Localizable("fplr_return_home_button_text")]
        public static string ReturnHomeButtonText;
        [Localizable("fplr_play_again_text")]
        public static string PlayAgainButtonText;
        [Localizable("fplr_attacker_label_text")]
        public static string AttackerLabelText;
        [Localizable("fplr_defender_label_text")]
        public static string DefenderLabelText;
        [Localizable("fplr_attacker_army_text")]
        public static string AttackerArmyText;
        [Localizable("fplr_available_loot_text")]
        public static string AvailableLootText = "Available loot";
        [Localizable("fplr_loot_gained_text")]
        public static string LootGainedText = "Loot gained";
        [Localizable("fplr_pause_text")]
        public static string PauseText = "Pause";
        /// <summary>
        /// The field is named UnpauseText but its default reads "Resume"; callers read the field,
        /// so the wording can change without renaming it.
        /// </summary>
        [Localizable("fplr_unpause_text")]
        public static string UnpauseText = "Resume";
    }

   

    /// <summary>
    /// Fields named StreamingReplay, whose keys begin with fbr_str_, sit beside the regular result
    /// texts under separate keys, so the two wordings can differ. Every field except
    /// EnemyGotLabelText starts null.
    /// </summary>
    public static class FormBattleResultConstants
    {
        [Localizable("fbr_got_nothing")]
        public static string GotNothing;
        [Localizable("fbr_got_nothing_reason")]
        public static string GotNothingReason;
        [Localizable("fbr_victory_title_text")]
        public static string VictoryTitleText;
        [Localizable("fbr_draw_title_text")]
        public static string DrawTitleText;
        [Localizable("fbr_defeat_title_text")]
        public static string DefeatTitleText;
        [Localizable("fbr_str_victory_title_text")]
        public static string StreamingReplayVictoryTitleText;
        [Localizable("fbr_str_defeat_title_text")]
        public static string StreamingReplayDefeatTitleText;
        [Localizable("fbr_str_got_nothing_reason")]
        public static string StreamingReplayGotNothingReason;
        [Localizable("fbr_str_units_expended_label_text")]
        public static string StreamingReplayUnitsExpendedLabelText;
        [Localizable("fbr_units_expended_label_text")]
        public static string UnitsExpendedLabelText;
        [Localizable("fbr_no_units_expended_label_text")]
        public static string NoUnitsExpendedLabelText;
        [Localizable("fbr_overal_damage_label_text")]
        public static string OveralDamageLabelText;
        [Localizable("fbr_you_got_label_text")]
        public static string YouGotLabelText;
        [Localizable("fbr_got_label_text")]
        public static string GotLabelText;
        [Localizable("fbr_continue_button_text")]
        public static string ContinueButtonText;
        [Localizable("fbr_player_text")]
        public static string PlayerText;
        [Localizable("fbr_build_laboratory_hint")]
        public static string BuildLaboratoryHint;
        [Localizable("fbr_attacker_role_label")]
        public static string AttackerRoleLabel;
        [Localizable("fbr_defender_role_label")]
        public static string DefenderRoleLabel;
        /// <summary>
        /// The only field in this class with an initializer, so it never reads null even when
        /// nothing assigns it.
        /// </summary>
        [Localizable("fbr_str_enemy_got_label_text")]
        public static string EnemyGotLabelText = "Противник получил";
    }

   

    /// <summary>
    /// The tab, search, sign-in, loading and competition texts start null. Only ProcessingTimeText
    /// has a default.
    /// </summary>
    public static class FormTopConstants
    {
        [Localizable("ftc_button_top_squads")]
        public static string ButtonTopSquadsText;
        [Localizable("ftc_button_top_players")]
        public static string ButtonTopPlayersText;
        [Localizable("ftc_button_top_friends")]
        public static string ButtonTopFriendsText;
        [Localizable("ftc_find_me_button_text")]
        public static string FindMeButtonText;
        [Localizable("ftc_find_my_squad_button_text")]
        public static string FindMySquadButtonText;
        [Localizable("ftc_leaderboard_button_text")]
        public static string LeaderboardButtonText;
        [Localizable("ftc_gc_leaderboard_button_text")]
        public static string GCLeaderboardButtonText;
        [Localizable("ftc_sing_in_button_text")]
        public static string SingInButtonText;
        [Localizable("ftc_sing_in_gc_button_text")]
        public static string SingInGCButtonText;
        [Localizable("ftc_loading")]
        public static string LoadingText;
        [Localizable("ftc_error_loading")]
        public static string DataNotReceivedLoadingText;
        [Localizable("ftc_squad_competition_title")]
        public static string SquadCompetitionTitle;
        [Localizable("ftc_ends_in")]
        public static string EndsIn;
        [Localizable("ftc_lable1")]
        public static string SquadCompetitionLabel;
        [Localizable("ftc_squads_coming_soon")]
        public static string SquadAreComingSoonLabel;
        [Localizable("ftc_processing")]
        public static string ProcessingTimeText = "Processing";
    }

    public static partial class ShareStrings
    {
        /// <summary>
        /// Collects invite, replay-sharing, issue-mail and social-post texts, together with link
        /// patterns and one unattributed key string. Every field from here through GPlusShareReplay
        /// starts null, while the later fields carry defaults.
        /// </summary>
        [Localizable("shs_gps_invite_gift_message")]
        public static string GPSInviteGiftMessage;
        [Localizable("shs_gps_invite_title")]
        public static string GPSInviteTitle;
        [Localizable("shs_gps_invite_cta")]
        public static string GPSInviteCallToActionText;
        [Localizable("shs_you_can_share_only_your_replays")]
        public static string YouCanShareOnlyYourReplays;
        [Localizable("shs_cannot_share_this_replay")]
        public static string CannotShareThisReplay;
        /// <summary>
        /// Attack and defence phrasings of a shared replay use separate keys, so each direction is
        /// translated on its own.
        /// </summary>
        [Localizable("shs_replay_share_attack")]
        public static string ReplayAttackAgainst;
        [Localizable("shs_replay_share_defence")]
        public static string ReplayDefenceAgainst;
        [Localizable("shs_replay_share_format")]
        public static string ReplayShareFormat;
        [Localizable("shs_replay_share_withIdent_format")]
        public static string ReplayShareWithIdentFormat;
        [Localizable("shs_replay_share_dialog_title")]
        public static string ReplayShareDialogTitle;
        /// <summary>
        /// The issue-mail title, body and subject are three independent keys, each starting null.
        /// </summary>
        [Localizable("shs_send_issue_email_dialog_title")]
        public static string SendIssueEmailDialogTitle;
        [Localizable("shs_send_issue_email_dialog_body")]
        public static string SendIssueEmailDialogBody;
        [Localizable("shs_send_issue_email_dialog_subject")]
        public static string SendIssueEmailDialogSubject;
        [Localizable("shs_fb_invite_friends_message")]
        public static string FBInviteFriendsMessage;
        [Localizable("shs_fb_invite_title")]
        public static string FBInviteTitle;
        [Localizable("shs_gplus_share_desc")]
        public static string GPlusShareReplay;
        /// <summary>
        /// {0} is placed after "data=" in the link and inserted verbatim by string.Format, so any
        /// encoding of the value must happen before formatting.
        /// </summary>
        [Localizable("shs_galaxycontrol_android_invite_deep_link")]
        public static string AndroidInviteDeepLink = "galaxycontrol://?data={0}";
        [Localizable("shs_fb_share_replay_message")]
        public static string FBShareReplayMessage = "Share replay";
        /// <summary>
        /// This field is unattributed, unlike its neighbours, so no localization key is tied to it.
        /// It is still a mutable static.
        /// </summary>
        public static string FBInvitedFriendsIDs_PrefKey = "FB_InvitedIDs";
        /// <summary>
        /// FBShareURL, GCShareURL and GPShareURL share one default pattern with a single {0} for
        /// the data value. They are separate fields with separate keys, so each service's link can
        /// be changed on its own.
        /// </summary>
        [Localizable("shs_fb_share_url")]
        public static string FBShareURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol&data={0}";
        [Localizable("shs_fb_messenger_android_url")]
        public static string FBMessenger_Android_URL = "https://play.google.com/store/apps/details?id=com.facebook.orca";
        [Localizable("shs_fb_messenger_ios_url")]
        public static string FBMessenger_Ios_URL = "https://itunes.apple.com/us/app/facebook-messenger/id454638411?mt=8";
        [Localizable("shs_gc_share_url")]
        public static string GCShareURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol&data={0}";
        [Localizable("shs_gp_share_url")]
        public static string GPShareURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol&data={0}";
        /// <summary>
        /// The in-game links use the same base as the share links without the data parameter, and
        /// they take no arguments.
        /// </summary>
        [Localizable("shs_fb_ingame_url")]
        public static string FBInGameURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol";
        [Localizable("shs_fb_applink")]
        public static string FBApplink = "http://applink.example/applink";
        [Localizable("shs_gc_ingame_url")]
        public static string GCInGameURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol";
        [Localizable("shs_gp_ingame_url")]
        public static string GPInGameURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol";
        /// <summary>
        /// The share and in-game picture links differ only in their image file, and neither takes
        /// arguments.
        /// </summary>
        [Localizable("shs_fb_share_pic_url")]
        public static string FBSharePicURL = "https://cdn.example/images/fb_pic-with-play.png";
        [Localizable("shs_fb_ingame_pic_url")]
        public static string FBInGamePicURL = "https://cdn.example/images/fb_pic.png";
        [Localizable("shs_fb_share_href_url")]
        public static string FBShareHrefURL = "https://apps.facebook.com/galaxycontrol";
        /// <summary>
        /// FBShareTitle and FBInGameTitle default to a bare {0}, so string.Format returns the
        /// argument alone; for example, "Alpha" stays "Alpha".
        /// </summary>
        [Localizable("shs_fb_share_title")]
        public static string FBShareTitle = "{0}";
        [Localizable("shs_fb_ingame_title")]
        public static string FBInGameTitle = "{0}";
        [Localizable("shs_fb_share_caption")]
        public static string FBShareCaption = "Galaxy Control";
        /// <summary>
        /// Joins two arguments with one space, so "Win!" and "x" give "Win! x".
        /// </summary>
        [Localizable("shs_share_twitter_format")]
        public static string ShareTwitterFormat = "{0} {1}";
        [Localizable("shs_fb_ingame_caption")]
        public static string FBInGameCaption = "Galaxy Control";
        /// <summary>
        /// The share and in-game descriptions have identical defaults but separate keys, as do the
        /// two captions above.
        /// </summary>
        [Localizable("shs_fb_share_description")]
        public static string FBShareDescription = "Build your base and battle with other players to control the galaxy!";
        [Localizable("shs_fb_ingame_description")]
        public static string FBInGameDescription = "Build your base and battle with other players to control the galaxy!";
        [Localizable("shs_fb_share_action_name")]
        public static string FBShareActionName = "Watch Now!";
        /// <summary>
        /// Takes three arguments in order. For example, ("Alpha", 30, "") gives "Victory over Alpha
        /// +30 fame " with the pattern's trailing space left in place.
        /// </summary>
        [Localizable("gp_save_game_name")]
        public static string GPSaveGameName = "Victory over {0} +{1} fame {2}";
    }
}
