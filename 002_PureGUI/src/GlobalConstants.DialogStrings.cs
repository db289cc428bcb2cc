/*
 * Holds user-facing text as static string fields, each tagged with a Localizable key, grouped in
 * nested partial classes of GlobalConstants. HintsStrings returns a per-locale dictionary of
 * preloader messages and falls back to the "en" entry when the current locale has none.
 * DialogStrings keeps dialog titles, prompts, button captions and composite format strings, plus
 * three methods that pick a Game Center, Game Circle or Google+ variant by platform.
 * PushManagerMessages keeps notification text under keys with a separate prefix. None of the
 * fields is const or readonly, so their values can be replaced at run time, and callers get
 * whatever value is current when they read them.
 */
using System.Collections.Generic;

/// <summary>
/// Global constants.
/// All phrases required to be localizable
/// must have Localizable attribute.
/// </summary>

public static partial class GlobalConstants {
	public static partial class HintsStrings
	{
		/// <summary>
		/// Returns the inner dictionary stored for the current locale, or the "en" dictionary when
		/// that locale has no entry.
		/// </summary>
		public static Dictionary<string, string> GetPreloaderMessages() {
			// The locale is read once, so the ContainsKey test and the lookup on the next line
			// both use the same key.
			string locale = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
			// The fallback reads "en" directly with no second check, so PreloaderMessages must
			// hold an "en" entry. For example, a locale key that was never added gives false from
			// ContainsKey, and the "en" dictionary is returned.
			return PreloaderMessages.ContainsKey(locale) ? PreloaderMessages[locale] : PreloaderMessages["en"]; 
		}		
	}

	/// <summary>
	/// Each field's attribute carries its localization key, and its initializer is the English
	/// text. A field with no initializer starts as null and stays null until something assigns it,
	/// so code that reads it before then gets null rather than text.
	/// </summary>
	public static class DialogStrings {
		/// <summary>
		/// Shown to squad members once the commander has begun the search; SearchingEnemySquad and
		/// SquadwarSearchDescr below cover the waiting state itself.
		/// </summary>
		[Localizable("ds_sw_commander_started_search")]
		public static string YourCommanderStartedSquadWarSearching ="Your commander started squad war searching.  Squad war will start after some waiting. It is recommended to update defense if need.";
		
		[Localizable("ds_tap_to_deploy_on_free_area")]
		public static string TapToDeployOnFreeArea ="Tap on spot to deploy PIP on free area";
		
		/// <summary>
		/// This text is the same as SkipTutorAndEnterSocialNetCanvas below, but each has its own
		/// key, so the two can be translated differently.
		/// </summary>
		[Localizable("ds_skip_tutor_and_enter_social_net")]
		public static string SkipTutorAndEnterSocialNet = "You can skip tutorial and connect to social network right now. Or you can continue tutorial and connect to your social network later in game.";
		
		/// <summary>
		/// Shares its English text with the field above; only the key differs.
		/// </summary>
		[Localizable("ds_skip_tutor_and_enter_social_net_canvas")]
		public static string SkipTutorAndEnterSocialNetCanvas = "You can skip tutorial and connect to social network right now. Or you can continue tutorial and connect to your social network later in game.";
		
		[Localizable("ds_select_language")]
		public static string SelectLanguageButtonText = "Select language";

		[Localizable("ds_translator")]
		public static string TranslatorText = "Native English speaker, not required";
		
		/// <summary>
		/// Title of a pair with ChangeLocalePrompt. The prompt tells the player that the new
		/// language takes effect only in the next session.
		/// </summary>
		[Localizable("ds_change_locale_title")]
		public static string ChangeLocaleTitle = "Please restart your game";
		
		[Localizable("ds_change_locale_prompt")]
		public static string ChangeLocalePrompt = "You have selected a new language. Restart game to apply change on the next game session.";		

		/// <summary>
		/// Title of a pair with ChangeQualityPrompt, which follows the same restart-to-apply
		/// wording as the locale pair above.
		/// </summary>
		[Localizable("ds_change_quality_title")]		
		public static string ChangeQualityTitle = "Quality changed";
		
		[Localizable("ds_change_quality_prompt")]
		public static string ChangeQualityPrompt = "Graphics quality of the game has been changed. Restart the game to apply the change on the next game session.";

		/// <summary>
		/// Composite format string with two placeholders, filled in argument order. Formatted with
		/// 3 and 10 it reads "3 out of 10".
		/// </summary>
		[Localizable("ds_energy_count")]
		public static string EnergyCounter = "{0} out of {1}";
		
		/// <summary>
		/// From here through TwitterLoginError none of the fields has an initializer, so each holds
		/// null until it is assigned elsewhere.
		/// </summary>
		[Localizable("ds_report_player_dialog_title")]
		public static string ReportPlayerDialogTitle;
		
		[Localizable("ds_report_player_dialog_message")]
		public static string ReportPlayerDialogMessage;
		
		/// <summary>
		/// Title of a group of three, together with the message and the button caption that follow.
		/// </summary>
		[Localizable("ds_not_logged_to_gc_title")]
		public static string NotLoggedToGCTitle;
		
		[Localizable("ds_not_logged_to_gc_message")]
		public static string NotLoggedToGCMessage;
		
		[Localizable("ds_not_logged_to_gc_button_text")]
		public static string NotLoggedToGCButtonText;
		
		[Localizable("ds_moros_spheres")]
		public static string MorosSpheres;
		
		[Localizable("ds_retreat_defence_title")]
		public static string RetreatDefenceTitle;
		
		[Localizable("ds_retreat_defence_question")]
		public static string RetreatDefenceQuestion;
		
		[Localizable("ds_upgrade_hero_title")]
		public static string UpgradeHeroTitle;
		
		[Localizable("ds_increase_hero_level_up_to_format")]
		public static string IncreaseHeroLevelUpToFormat;
		
		[Localizable("ds_delete_military_units")]
		public static string DeleteMilitaryUnits;
		
		[Localizable("ds_delete_military_units_question")]
		public static string DeleteMilitaryUnitsQuestion;
		
		/// <summary>
		/// Title, in-progress message and error message for a purchase, in that order.
		/// </summary>
		[Localizable("ds_purchase_process_title")]
		public static string PurchaseProcessTitle;
		
		[Localizable("ds_purchase_process_message")]
		public static string PurchaseProcessMessage;
		
		[Localizable("ds_purchase_process_error")]
		public static string PurchaseProcessErrorMessage;
		
		[Localizable("ds_replay_shared_to_twitter")]
		public static string ReplaySharedToTwitter;
		
		[Localizable("ds_twitter_sharing_replay_error")]
		public static string TwitterSharingReplayError;
		
		[Localizable("ds_twitter_login_error")]
		public static string TwitterLoginError;
		
		/// <summary>
		/// Initializers resume here, so from this field on every field starts with its English
		/// text.
		/// </summary>
		[Localizable("ds_are_you_ready")]
		public static string AreYouReady = "Are you ready?";
		
		/// <summary>
		/// This field and SquadwarStartDescr have the same English text under different keys, so
		/// the commander and other members can get different translations.
		/// </summary>
		[Localizable("ds_squadwar_descr_start_commander")]
		public static string SquadwarStartDescrCommander = "A War is a strategic battle between two squads.";
		
		[Localizable("ds_squadwar_descr_start")]
		public static string SquadwarStartDescr = "A War is a strategic battle between two squads.";
		
		[Localizable("ds_squadwar_btn_start")]
		public static string SquadwarStartBtn = "Start war";
		
		[Localizable("ds_squadwar_btn_stop")]
		public static string SquadwarStopBtn = "Stop war";
		
		[Localizable("ds_squadwar_searching")]
		public static string SearchingEnemySquad = "Searching enemy squad";
		
		[Localizable("ds_squadwar_descr_search")]
		public static string SquadwarSearchDescr = "Searching can take several minutes";
		
		/// <summary>
		/// Title of a confirm pair with CancelSearchingEnemySquadMessage.
		/// </summary>
		[Localizable("ds_cancel_squadwar_searching_title")]
		public static string CancelSearchingEnemySquadTitle = "Cancel searching enemy squad";
		
		[Localizable("ds_cancel_squadwar_searching_message")]
		public static string CancelSearchingEnemySquadMessage = "Do you realy want to cancel searching enemy squad?";
		
		[Localizable("ds_asteroid_has_been_captured_message")]
		public static string AsteroidHasBeenCaptured = "Asteroid has been captured";		
		
		/// <summary>
		/// {0} is the only placeholder. The # sequences around it are ordinary characters to
		/// string.Format and are copied through unchanged.
		/// </summary>
		[Localizable("ds_recommend_ach_jim_message")]
		public static string RecommendAchJimMessage = "#BJim:##Captain, I have a job for you. #O{0}##";

		/// <summary>
		/// This message and the two that follow differ only in the processing hub named. Each takes
		/// one argument for {0}, which lands inside the # sequence.
		/// </summary>
		[Localizable("ds_recommend_mineral_spaceport")]
		public static string RecommendMineralSpaceportMessage = "As you wish Commander! We start immediately constructing a startship Mineral Processing Hub on the active Base #B{0}##.";
					
		[Localizable("ds_recommend_uranium_spaceport")]
		public static string RecommendUraniumSpaceportMessage = "As you wish Commander! We start immediately constructing a startship Uranium Processing Hub on the active Base #B{0}##.";
		
		[Localizable("ds_recommend_gold_ore_spaceport")]
		public static string RecommendGoldOreSpaceportMessage = "As you wish Commander! We start immediately constructing a startship GoldOre Processing Hub on the active Base #B{0}##.";
		
		/// <summary>
		/// The single-target question and message carry the same text, while the multitarget pair
		/// below differs between "defend" and "attack".
		/// </summary>
		[Localizable("ds_switch_singletarget_question")]
		public static string SwitchSingletargetQuestion = "Turn prismatic to attack 1 target?";

		[Localizable("ds_switch_singletarget_message")]
		public static string SwitchSingletargetMessage = "Turn prismatic to attack 1 target?";

		/// <summary>
		/// Question half of the multitarget pair. Its message counterpart follows a few lines
		/// below.
		/// </summary>
		[Localizable("ds_switch_multitarget_question")]
		public static string SwitchMultitargetQuestion = "Turn prismatic defend up to 5 targets?";
				
		[Localizable("ds_switch_multitarget_message")]
		public static string SwitchMultitargetMessage = "Turn prismatic attack up to 5 targets?";
		
		[Localizable("ds_nothing_to_save")]
		public static string NothingToSave = "Nothing to save";
		
		[Localizable("ds_return_later_title")]
		public static string ReturnLaterTitle = "Save and return?";
		
		[Localizable("ds_return_later_message")]
		public static string ReturnLaterMessage = "Save current state and return home? You will be able to continue editing";
		
		[Localizable("ds_cancel_hero_upg_title")]
		public static string CancelHeroUpgradeTitle = "Cancel hero upgrade?";
		
		/// <summary>
		/// One placeholder. Formatted with 5 it gives "x5".
		/// </summary>
		[Localizable("ds_x_count")]
		public static string XCountFormat = "x{0}";
		
		/// <summary>
		/// {0} takes the name of what is being upgraded. For example, "Hero" gives "Cancel Hero
		/// upgrade?".
		/// </summary>
		[Localizable("ds_cancel_hero_upg_msg_format")]
		public static string CancelHeroUpgradeMessageFormat = "Cancel {0} upgrade?";
		
		/// <summary>
		/// Four defend-mode texts follow: two questions (on, off) and then two longer messages in
		/// the same order.
		/// </summary>
		[Localizable("ds_switch_on_question")]
		public static string SwitchOnQuestion = "Turn defend on?";
		
		[Localizable("ds_switch_off_question")]
		public static string SwitchOffQuestion = "Turn defend off?";
		
		[Localizable("ds_switch_on_message")]
		public static string SwitchOnMessage = "Do you want to switch defend on so your hero will defend the base?";
		
		[Localizable("ds_switch_off_message")]
		public static string SwitchOffMessage = "Do you want to switch defend off so your hero will not defend the base?";
		
		/// <summary>
		/// Targeting-mode questions for the cannon (ground only, all) and the trap (air, ground).
		/// The four matching messages follow in the same order.
		/// </summary>
		[Localizable("ds_switch_ground_targets_question")]
		public static string SwitchGroundTargetsQuestion = "Turn defend ground targets only?";
			
		[Localizable("ds_switch_all_targets_question")]
		public static string SwitchAllTargetsQuestion = "Turn defend all targets?";
				
		[Localizable("ds_switch_trap_air_targets_question")]
		public static string SwitchTrapAirTargetsQuestion = "Turn defend air targets?";
				
		[Localizable("ds_switch_trap_ground_targets_question")]
		public static string SwitchTrapGroundTargetsQuestion = "Turn defend ground targets?";
		
		/// <summary>
		/// Messages that go with the four targeting questions above, each naming the cannon or the
		/// trap explicitly.
		/// </summary>
		[Localizable("ds_switch_ground_targets_message")]
		public static string SwitchGroundTargetsMessage = "Do you want to switch cannon to ground targets only?";
		
		[Localizable("ds_switch_all_targets_message")]
		public static string SwitchAllTargetsMessage = "Do you want to switch cannon to all targets?";
				
		[Localizable("ds_switch_trap_air_targets_message")]
		public static string SwitchTrapAirTargetsMessage = "Do you want to switch trap to air targets?";
				
		[Localizable("ds_switch_trap_ground_targets_message")]
		public static string SwitchTrapGroundTargetsMessage = "Do you want to switch trap to ground targets?";
		
		[Localizable("ds_upgrade_now_and_dont_ask")]
		public static string UpgradeNowAndDontAsk = "Do you want to upgrade now and do not ask anymore?";
		
		[Localizable("ds_complete_tutorial")]
		public static string CompleteTutorial = "You have to complete tutorial";
		
		[Localizable("ds_all_missions")]
		public static string AllMissions = "All missions";
		
		/// <summary>
		/// Title of a pair with ReclaimMessageFormat. Its {0} takes the buff, and the text ends
		/// with a colon, so whatever is shown after it follows directly.
		/// </summary>
		[Localizable("ds_reclaim_title")]
		public static string ReclaimTitle = "Reclaim Statue?";
		
		[Localizable("ds_reclaim_message_format")]
		public static string ReclaimMessageFormat = "Reclaim statue with buff {0}? It will give you:";
		
		[Localizable("ds_activation")]
		public static string Activation = "Activation";
		
		[Localizable("ds_tech_lab")]
		public static string TechLabHeader = "Technology module";
		
		[Localizable("ds_aurora")]
		public static string AuroraHeader = "Aurora Reactor";
		
		/// <summary>
		/// Two placeholders in order: the required command center level, then the current one.
		/// Formatted with 4 and 2, it states level 4 as required and level 2 as current.
		/// </summary>
		[Localizable("ds_ship_not_available")]
		public static string ShipNotAvailableYetFormat = "Command ship not available yet. Command center level {0} requied. Current level is {1}";
		
		[Localizable("ds_tech_lab_not_available")]
		public static string TechLabNotAvailableYet = "Technology module not available yet";
		
		[Localizable("ds_aurora_not_available")]
		public static string AuroraNotAvailableYet = "Aurora reactor is not available yet";
		
		[Localizable("ds_ship_not_available")]
		public static string ShipNotAvailableYet = "Ship not available yet";
		
		/// <summary>
		/// Confirmation text and the bare ship name used as a header.
		/// </summary>
		[Localizable("ds_ship_activated")]
		public static string CommandShipActivated = "Command Ship has been activated";
		
		[Localizable("ds_command_ship")]
		public static string CommandShip = "Command Ship";
		
		/// <summary>
		/// Short notices for a reinforce request that cannot go ahead.
		/// </summary>
		[Localizable("ds_nothing_to_reinforce")]
		public static string NothingToReinforce = "No units to reinforce";
		
		[Localizable("ds_squad_is_full")]
		public static string SquadIsFull = "Squad is full";
		
		
		[Localizable("ds_multiplayer_title")]
		public static string MultiplayerTitle = "Multiplayer";
		
		/// <summary>
		/// Even a lone punctuation mark has a key, so each language can supply its own form.
		/// </summary>
		[Localizable("ds_exclamation")]
		public static string SignExclamation = "!";
		
		/// <summary>
		/// The required level 3 is written into the text rather than passed as a placeholder, so
		/// changing the requirement means changing this string and its translations.
		/// </summary>
		[Localizable("ds_pvp_cc_lvl_mismatch")]
		public static string PVPCCLvlMismatch = "Command Center level 3 is required to open PvP battles!";
		
		/// <summary>
		/// Three placeholders in order: the unit, its level, then the sender. Formatted with
		/// "Tank", 2 and "Alex", it reads "You have received Tank level 2 from Alex".
		/// </summary>
		[Localizable("ds_unit_donated_format")]
		public static string UnitDonatedFormat = "You have received {0} level {1} from {2}";
		
		[Localizable("ds_reconnect")]
		public static string Reconnect = "Reconnect";
		
		[Localizable("ds_note")]
		public static string Note = "Note!";
		
		/// <summary>
		/// Squad application prompts: accept all, reject all, then per-player reject and accept,
		/// each taking the player name as {0}.
		/// </summary>
		[Localizable("ds_accept_all")]
		public static string AcceptAllInvitees = "Accept all applications?";
		
		[Localizable("ds_boost_healing_rate")]
		public static string BoostHealingRateTitle = "Boost healing rate?";
		
		[Localizable("ds_reject_all")]
		public static string RejectAllInvitees = "Reject all applications?";
		
		[Localizable("ds_reject_format")]
		public static string RejectPlayerFormat = "Reject player {0}'s application?";
		
		[Localizable("ds_accept_format")]
		public static string AcceptPlayerFormat = "Accept player {0}'s application?";
		
		/// <summary>
		/// {0} is the player and {1} is the rank. DemotePlayerFormat below uses the same argument
		/// order.
		/// </summary>
		[Localizable("ds_promote_player_format")]
		public static string PromotePlayerFormat = "Promote player {0} to {1}?";
		
		[Localizable("ds_demote_player_format")]
		public static string DemotePlayerFormat = "Demote player {0} to {1}?";
		
		/// <summary>
		/// One placeholder for the player name.
		/// </summary>
		[Localizable("ds_kick_from_squad_format")]
		public static string KickPlayerFormat = "Kick player {0} from squad?";
		
		[Localizable("ds_type_in_english")]
		public static string TypeInEnglish = "Type in English";
		
		[Localizable("ds_yes")]
		public static string Yes = "Yes";
		
		[Localizable("ds_no")]
		public static string No = "No";
		
		/// <summary>
		/// The \" escapes put literal double quotes around {0}, so a squad name "Alpha" shows as
		/// "Alpha" with its quotes.
		/// </summary>
		[Localizable("ds_create_squad_question_format")]
		public static string CreateSquadQuestionFormat = "You are about to create squad with name \"{0}\". Are you sure?";
		
		/// <summary>
		/// Same quoted-name pattern as CreateSquadQuestionFormat, with one argument.
		/// </summary>
		[Localizable("ds_join_squad_question_format")]
		public static string JoinSquadQuestionFormat = "You are about to join squad \"{0}\". Are you sure?";
		
		[Localizable("ds_creating_squad")]
		public static string CreatingSquad = "creating squad...";
		
		[Localizable("ds_joining_squad")]
		public static string JoiningSquad = "Joining squad...";
		
		/// <summary>
		/// Same quoted-name pattern, asked before the player leaves the squad.
		/// </summary>
		[Localizable("ds_leave_squad_question_format")]
		public static string LeaveSquadQuestionFormat = "You are about to leave squad \"{0}\". Are you sure?";
		
		[Localizable("ds_start_boosting")]
		public static string StartBoosting = "Start boosting!";
		
		[Localizable("ds_share_replay_button")]
		public static string ShareReplay = "SHARE REPLAY";

		[Localizable("ds_cannot_join_closed_squad")]
		public static string SquadIsClosedForJoining = "Squad is closed for joining";

		[Localizable("ds_join_request_sent")]
		public static string JoinRequestSent = "Join request sent";
		
		/// <summary>
		/// Two placeholders filled in argument order. The word "Double" is fixed text, not a
		/// placeholder.
		/// </summary>
		[Localizable("ds_boost_extractor_question_format")]
		public static string ExtractorBoostQuestionFormat = "Double {0} production for {1}?";
		
		/// <summary>
		/// Same two-placeholder shape as ExtractorBoostQuestionFormat. HeroplaceBoostQuestionFormat
		/// below follows it as well.
		/// </summary>
		[Localizable("ds_boost_factory_question_format")]
		public static string FactoryBoostQuestionFormat = "Increase production speed by {0} increase for {1}?";
		
		[Localizable("ds_fight_other_players")]
		public static string FightOtherPlayers = "FIGHT OTHER PLAYERS";
		
		[Localizable("ds_boost_heroplace_question_format")]
		public static string HeroplaceBoostQuestionFormat = "Increase regeneration speed by {0} increase for {1}?";
		
		/// <summary>
		/// The 100% figure is fixed text. Only the {0} slot is filled by the caller.
		/// </summary>
		[Localizable("ds_statue_boost_format")]
		public static string StatueBoostFormat = "Increase buff value by 100% for {0}?";
		
		[Localizable("ds_statue_boost_title")]
		public static string StatueBoostTitle = "Statue boost";
		
		[Localizable("ds_all_builders_are_busy")]
		public static string AllBuildersAreBusy = "All drones are busy";
		
		[Localizable("ds_want_finish_building_for_spice_question")]
		public static string WantFinishBuildingForSpiceQuestion = "Do you want to finish building for spice?";
		
		[Localizable("ds_please_wait_for_free_builder")]
		public static string PleaseWaitForFreeBuilder = "Please wait for free builder";
		
		/// <summary>
		/// One placeholder for what is still being built.
		/// </summary>
		[Localizable("ds_please_wait_for_harvester")]
		public static string PleaseWaitForHarvesterToBuild = "Please wait for {0} to finish building";
		
		[Localizable("ds_finish_now_question")]
		public static string FinishNowQuestion = "Finish now?";
		
		[Localizable("ds_are_you_sure")]
		public static string AreYouSure = "Are you sure?";
		
		[Localizable("ds_exit_app")]
		public static string ExitApplication = "Exit application";
		
		[Localizable("ds_connecting")]
		public static string Connecting = "Connecting";
		
		[Localizable("ds_process_reinforce")]
		public static string ProcessReinforce = "Process reinforce...";
		
		[Localizable("ds_reinforce_title")]
		public static string ReinforceTitle = "Reinforce";
		
		[Localizable("ds_process_finish_production")]
		public static string ProcessFinishProduction = "Process finish production...";
		
		[Localizable("ds_finish_production")]
		public static string FinishProductionTitle = "Finish production";
		
		[Localizable("ds_connecting_fail")]
		public static string ConnectingFail = "Connection failed";
		
		[Localizable("ds_buy_shield_for_spice")]
		public static string BuyShieldForSpice = "Buy Shield For Spice";
		
		/// <summary>
		/// Two placeholders. The R8 variant below takes only one, so callers of each must pass at
		/// least as many arguments as the highest placeholder index plus one, or string.Format
		/// throws FormatException.
		/// </summary>
		[Localizable("ds_buy_resource_for_spice_format")]
		public static string BuyResourceForSpiceFormat = "Buy {0} {1} For Spice";
		
		/// <summary>
		/// Single-placeholder variant of the format above; extra arguments passed to it are simply
		/// ignored.
		/// </summary>
		[Localizable("ds_buy_resource_for_spice_format_r8")]
		public static string BuyResourceForSpiceFormatR8 = "Buy {0} For Redmins";
		
		/// <summary>
		/// Two-placeholder question. The R7 variant below uses only {0}.
		/// </summary>
		[Localizable("ds_want_to_buy_resource_question_format")]
		public static string WantToBuyResourceQuestionFormat = "Do you want to buy {0} {1}?";
		
		[Localizable("ds_want_to_buy_resource_question_format_r7")]
		public static string WantToBuyResourceQuestionFormatR7 = "Do you want to buy {0}?";
		
		/// <summary>
		/// Formatted with "Gold", it gives "Not enough Gold".
		/// </summary>
		[Localizable("ds_not_enough_format")]
		public static string NotEnoughFormat = "Not enough {0}";
		
		[Localizable("ds_enter_shop")]
		public static string EnterShop = "Enter shop";
		
		[Localizable("ds_lose_active_shield")]
		public static string LoseActiveShield = "You have active shield! It will be lost!";
		
		[Localizable("ds_connecting_to_facebook")]
		public static string ConnectingToFacebook = "Connecting to Facebook right now!";
		
		[Localizable("ds_connect_to_fb_title")]
		public static string ConnectToFBTitle = "Connect to Facebook";
		
		[Localizable("ds_fb_permissions_title")]
		public static string FbPermissionsTitle = "Connect to Facebook";
		
		/// <summary>
		/// connectToGPTitle, connectToGCTitle and connectToGameCircleTitle are the three candidates
		/// that ConnectToGCTitle chooses among at the end of this class.
		/// </summary>
		[Localizable("ds_connect_to_gp_title")]
		public static string connectToGPTitle = "Connect to Google+";
		
		[Localizable("ds_no_connection")]
		public static string NoConnection = "No connection";
		
		[Localizable("ds_connect_to_gc_title")]
		public static string connectToGCTitle = "Connect to Game Center";
		
		[Localizable("ds_connect_to_game_circle_title")]
		public static string connectToGameCircleTitle = "Connect to Game Circle";
		
		[Localizable("ds_needs_reinforcement_units")]
		public static string NeedsReinforcementUnits = "I needs reinforcement units";
		
		[Localizable("ds_mute_player_dialog_title")]
		public static string MutePlayerDialogTitle = "Mute";
		
		/// <summary>
		/// Each \n starts a new line, so the dialog body shows as three lines with the player name
		/// in the first.
		/// </summary>
		[Localizable("ds_mute_player_dialog_message")]
		public static string MutePlayerDialogMessage = "You are going to mute player {0}.\nYou will never see player's messages.\nAre you shure?";
		
		/// <summary>
		/// Same three-line layout as MutePlayerDialogMessage, worded for a mute that lasts only the
		/// current session.
		/// </summary>
		[Localizable("ds_mute_player_this_session_dialog_message")]
		public static string MutePlayerThisSessionDialogMessage = "You are going to mute player {0}.\nYou won't see player's messages in current session.\nAre you shure?";
		
		/// <summary>
		/// Two placeholders around literal # sequences. Formatted with "Damage" and 5, it gives
		/// "Damage#G+5##".
		/// </summary>
		[Localizable("ds_param_to_green_style_param")]
		public static string ParamToGreenStyleParam = "{0}#G+{1}##";
		
		[Localizable("ds_fb_connection_needed")]
		public static string FBConnectionNeeded = "You are not connected to Facebook.";
		
		[Localizable("ds_fb_connect_invite")]
		public static string FBConnectInvite = "To save your game progress across devices and to share your progress connect to Facebook!";
		
		[Localizable("ds_fb_permissions_needed")]
		public static string FBPermissionsNeeded = "Would you like to give write permission, it will allow you divided achievements and hi scores.";
		
		/// <summary>
		/// gpConnectionNeeded, gamecircleConnectionNeeded and gcConnectionNeeded are the candidates
		/// that GCConnectionNeeded picks from by platform.
		/// </summary>
		[Localizable("ds_gp_connection_needed")]
		public static string gpConnectionNeeded = "You are not connected to Google+.";
		
		[Localizable("ds_gamecircle_connection_needed")]
		public static string gamecircleConnectionNeeded = "You are not connected to Game Circle. ";
		
		[Localizable("ds_gc_connection_needed")]
		public static string gcConnectionNeeded = "You are not connected to Game Center.";
		
		[Localizable("ds_connect")]
		public static string Connect = "Connect";
		
		[Localizable("ds_ability")]
		public static string Ability = "Ability";
		
		[Localizable("ds_trap_units")]
		public static string TrapUnits = "Unit";
		
		[Localizable("ds_spheres")]
		public static string Spheres = "Spheres";
		
		[Localizable("ds_without_shield")]
		public static string WithoutShield = "Without Shield";
		
		[Localizable("ds_later")]
		public static string Later = "Later";
		
		[Localizable("ds_connecting_to_google")]
		public static string ConnectingToGoogle = "Connecting to Google right now!";
		
		/// <summary>
		/// These four error texts name one service each. ErrorConnectingToGC below picks the
		/// Google, Game Center or Game Circle one by platform.
		/// </summary>
		[Localizable("ds_error_connecting_to_facebook")]
		public static string ErrorConnectingToFacebook = "There was an error while trying to connect to Facebook. Please try again later.";
		
		[Localizable("ds_error_connecting_to_google")]
		public static string ErrorConnectingToGoogle = "There was an error while trying to connect to Google. Please try again later.";
		
		[Localizable("ds_error_connecting_to_gamecenter")]
		public static string ErrorConnectingToGameCenter = "There was an error while trying to connect to Game Center. Please try again later.";
		
		[Localizable("ds_error_connecting_to_gamecircle")]
		public static string ErrorConnectingToGameCircle = "There was an error while trying to connect to Game Circle. Please try again later.";
		
		[Localizable("ds_end_battle_title")]
		public static string EndBattleTitle = "End Battle";
		
		[Localizable("ds_skip_tutorial_title")]
		public static string SkipTutorialTitle = "SkipTutorial";
		
		/// <summary>
		/// Shown when leaving a battle; EndBattleQuestion below is the plainer variant.
		/// </summary>
		[Localizable("ds_retreat_battle_question")]
		public static string RetreatBattleQuestion = "Captain, are you sure to retreat? You should earn at least 1 star to get loot!";
		
		[Localizable("ds_end_battle_question")]
		public static string EndBattleQuestion = "Do you really want to end battle?";
		
		[Localizable("ds_skip_tutorial_question")]
		public static string SkipTutorialQuestion = "Do you really want to skip tutorial?";
		
		/// <summary>
		/// This and MaybeOutOfSync both tell the player a restart is required. Restart below is the
		/// matching button caption.
		/// </summary>
		[Localizable("ds_connection_lost")]
		public static string ConnectionLost = "Connection lost. The game must be restarted.";
		
		/// <summary>
		/// Title of a pair with MaintenanceModeDesc.
		/// </summary>
		[Localizable("ds_maintenance_mode")]
		public static string MaintenanceMode = "Maintenance";
		
		[Localizable("ds_maintenance_mode_desc")]
		public static string MaintenanceModeDesc = "Game is on maintenance. We wiil be back shortly.";
		
		[Localizable("ds_network_error")]
		public static string NetworkError = "Network Error";
		
		[Localizable("ds_try_again")]
		public static string TryAgain = "Try Again";
		
		[Localizable("ds_no_new_messages_text")]
		public static string NoNewMessagesText = "No new messages";
		
		[Localizable("ds_maybe_out_of_sync")]
		public static string MaybeOutOfSync = "The game may be out of sync and must be restarted";
		
		[Localizable("ds_warning")]
		public static string Warning = "Warning";
		
		[Localizable("ds_restart")]
		public static string Restart = "Restart";
		
		[Localizable("ds_coming_soon")]
		public static string ComingSoon = "Coming soon";
		
		[Localizable("ds_squadwar_start_prepare")]
		public static string SquadwarStartPrepare = "Squad war preparing begins";
		
		[Localizable("ds_squadwar_start_active")]
		public static string SquadwarStartActive = "Squad war starts";
		
		[Localizable("ds_squadwar_start_results")]
		public static string SquadwarStartResults = "Squad war ends";
		
		/// <summary>
		/// Four placeholders in order: attacker, attacker's squad, defender, defender's squad.
		/// Formatted with "A", "S1", "B" and "S2", it reads "Player A (squad S1) attacked player B
		/// (squad S2)".
		/// </summary>
		[Localizable("ds_squadwar_battle")]
		public static string SquadwarBattle = "Player {0} (squad {1}) attacked player {2} (squad {3})";
		
		[Localizable("ds_ok")]
		public static string Ok = "Ok";
		
		[Localizable("ds_dont_want")]
		public static string DontWant = "Don't want";
		
		[Localizable("ds_continue")]
		public static string Continue = "CONTINUE";
		
		[Localizable("ds_go")]
		public static string GO = "GO";
		
		/// <summary>
		/// AttackMission and ATTACK have separate keys and casing, so each caption can be
		/// translated on its own.
		/// </summary>
		[Localizable("ds_attack_mission")]
		public static string AttackMission = "Attack";
		
		[Localizable("ds_attack")]
		public static string ATTACK = "ATTACK";
		
		[Localizable("ds_shop")]
		public static string SHOP = "SHOP";
		
		[Localizable("ds_cancel")]
		public static string Cancel = "Cancel";
		
		[Localizable("ds_remove")]
		public static string Remove = "Remove";
		
		[Localizable("ds_next")]
		public static string Next = "Next";
		
		[Localizable("ds_scan_error")]
		public static string ScanError = "Scan Error";
		
		[Localizable("ds_error")]
		public static string Error = "Error";
		
		/// <summary>
		/// {0} is the upgrade target. The 50% refund figure is fixed text, not a placeholder;
		/// CancelBuildingWarningFormat below does the same.
		/// </summary>
		[Localizable("ds_cancel_upgrade_warning_format")]
		public static string CancelUpgradeWarningFormat = "You are about to cancel upgrade to {0}.\nOnly 50% of the cost will be refunded.";
		
		[Localizable("ds_cancel_building_warning_format")]
		public static string CancelBuildingWarningFormat = "You are about to cancel building to {0}.\nOnly 50% of the cost will be refunded.";
		
		/// <summary>
		/// Warning and question pair for cancelling gathering. Neither takes a placeholder.
		/// </summary>
		[Localizable("ds_cancel_gatheringing_warning")]
		public static string CancelGatheringingWarning = "You are about to cancel gathering.";
		
		[Localizable("ds_cancel_gathering_question")]
		public static string CancelGatheringQuestion = "Cancel gathering?";
		
		[Localizable("ds_cancel_upgrade_question")]
		public static string CancelUpgradeQuestion = "Cancel upgrade?";
		
		[Localizable("ds_cancel_building_question")]
		public static string CancelBuildingQuestion = "Cancel building?";
		
		/// <summary>
		/// Three placeholders: the item sold, then the refund amount and what it is paid in.
		/// Formatted with "Mine", 100 and "Gold", the second line reads "Only 100 Gold will be
		/// refunded." after the \n break.
		/// </summary>
		[Localizable("ds_sell_format")]
		public static string SellFormat = "You are about to sell {0}.\nOnly {1} {2} will be refunded.";
		
		[Localizable("ds_sell_question")]
		public static string SellQuestion = "Sell?";
		
		[Localizable("ds_rearm")]
		public static string Rearm = "Re-arm";
		
		/// <summary>
		/// {0} and {1} describe the cost and {2} names the target. ReloadFormat and ReinforceFormat
		/// use the same three-slot order.
		/// </summary>
		[Localizable("ds_rearm_format")]
		public static string RearmFormat = "Do you want to spend {0} {1} to re-arm {2}?";
		
		[Localizable("ds_reload")]
		public static string Reload = "Reload";
		
		[Localizable("ds_reload_format")]
		public static string ReloadFormat = "Do you want to spend {0} {1} to reload {2}?";
		
		[Localizable("ds_recharge")]
		public static string Recharge = "Recharge";
		
		/// <summary>
		/// Four placeholders, the highest index 3, so at least four arguments are required.
		/// </summary>
		[Localizable("ds_recharge_format")]
		public static string RechargeFormat = "Do you want to recharge {0} {1} for {2} {3}?";
		
		/// <summary>
		/// Two placeholders for the price of recharging the whole ship.
		/// </summary>
		[Localizable("ds_rechargeall_format")]
		public static string RechargeAllFormat = "Do you want to completely recharge ship for {0} {1}?";
		
		[Localizable("ds_charge")]
		public static string Charge = "CHARGE";
		
		[Localizable("ds_activation_caps")]
		public static string ActivationCaps = "ACTIVATION";
		
		[Localizable("ds_reinforce")]
		public static string Reinforce = "Reinforce";
		
		[Localizable("ds_reinforce_format")]
		public static string ReinforceFormat = "Do you want to spend {0} {1} to reinforce {2}?";
		
		/// <summary>
		/// Two placeholders for the cost of re-arming every explosive; the target is fixed text.
		/// </summary>
		[Localizable("ds_rearmall_format")]
		public static string RearmAllormat = "Do you want to spend {0} {1} to re-arm all explosives?";
		
		/// <summary>
		/// Title, question and answer caption of one idle check, in that order.
		/// </summary>
		[Localizable("ds_are_you_here_title")]
		public static string AreYouHereTitle = "Missing you";
		
		[Localizable("ds_are_you_here_question")]
		public static string AreYouHereQuestion = "Are you here commander?";
		
		[Localizable("ds_yes_i_am_answer")]
		public static string YesIAmAnswer = "Yes, of course.";
		
		[Localizable("ds_show")]
		public static string Show = "Show";
		
		[Localizable("ds_help")]
		public static string Help = "Help";
		
		[Localizable("ds_speed_up")]
		public static string SpeedUp = "SPEED UP";
		
		[Localizable("ds_loading")]
		public static string Loading = "Loading ...";
		
		[Localizable("ds_synchronizing")]
		public static string Synchronizing = "Synchronizing ...";
		
		[Localizable("ds_live")]
		public static string Live = "LIVE";
		
		[Localizable("ds_replay_shared_to_squad")]
		public static string ReplaySharedToSquad = "Replay shared to squad";
		
		/// <summary>
		/// One placeholder for the time remaining before another share is allowed.
		/// </summary>
		[Localizable("ds_wait_share_replay")]
		public static string WaitShareReplay = "You can share another replay after {0}";
		
		[Localizable("ds_new_unit")]
		public static string NewUnit = "New";
		
		[Localizable("ds_you_will_earn")]
		public static string YouWillEarn = "You will earn";
		
		[Localizable("ds_write_story_wp")]
		public static string WriteStoryWP = "Write story:";
		
		/// <summary>
		/// Formatted with "5 min", this gives "5 min ago", and TimeInFutureFormat below gives "in 5
		/// min".
		/// </summary>
		[Localizable("ds_time_in_past_format")]
		public static string TimeInPastFormat = "{0} ago";
		
		[Localizable("ds_time_in_future_format")]
		public static string TimeInFutureFormat = "in {0}";
		
		/// <summary>
		/// Title and message pairs for leaving the editor without saving and with saving.
		/// </summary>
		[Localizable("ds_exit_without_saving_title")]
		public static string ExitWithouSavingTitle = "Exit without saving?";
		
		[Localizable("ds_exit_without_saving_message")]
		public static string ExitWithouSavingMessage = "All changes will be lost. Are you sure to exit without saving?";
		
		[Localizable("ds_save_and_exit_title")]
		public static string SaveAndExitTitle = "Save and exit";
		
		[Localizable("ds_save_and_exit_message")]
		public static string SaveAndExitMessage = "Save all and exit?";
		
		[Localizable("ds_remove_objects_title")]
		public static string RemoveAllObjectsTitle = "Remove all objects";
		
		[Localizable("ds_remove_objects_message")]
		public static string RemoveAllObjectsMessage = "Remove all objects";
		
		[Localizable("ds_not_all_objects_placed")]
		public static string NotAllObjectsPlaced = "all objects must be placed";
		
		[Localizable("ds_nothing_to_remove")]
		public static string NothingToRemove = "nothing to remove";
		
		/// <summary>
		/// Title and question shown before a layout is made active.
		/// </summary>
		[Localizable("ds_set_active_layout_title")]
		public static string SetActiveLayoutTitle = "Set active layout?";
		
		[Localizable("ds_set_active_layout_question")]
		public static string SetActiveLayoutQuestion = "Selected layout will become active. Do you want to continue?";
		
		/// <summary>
		/// Question and warning pair shown before entering edit mode.
		/// </summary>
		[Localizable("ds_enter_edit_mode_question")]
		public static string EnterEditQuestion = "Enter edit mode?";
		
		[Localizable("ds_enter_edit_mode_message")]
		public static string EnterEditMessage = "You can be attacked";
		
		[Localizable("ds_load_saved_edit_state_question")]
		public static string LoadSavedEditStateQuestion = "Load saved edit state?";
		
		[Localizable("ds_load_saved_edit_state_message")]
		public static string LoadSavedEditStateMessage = "Load last saved edit state?";
		
		[Localizable("ds_your_squad_is_not_in_top")]
		public static string YourSquadIsNotInTop = "Your squad is not ranked in the top";
		
		[Localizable("ds_win")]
		public static string Win = "Win";
		
		/// <summary>
		/// Result labels, each with its own key.
		/// </summary>
		[Localizable("ds_lost")]
		public static string Lost = "Lost";

		[Localizable("ds_defeated")]
		public static string Defeated = "Defeated";

		[Localizable("ds_defended")]
		public static string Defended = "Defended";

		[Localizable("ds_need_experience_level")]
		public static string NeedExperienceLevel = "Experience Level is not High Enough";
		
		[Localizable("ds_redmins_got_current_total")]
		public static string RedminsGotCurrentTotal = "You've got {0} Redmins! ({1} total.)";
		
		/// <summary>
		/// The pieces are joined into one string when the field is initialized. Every piece after
		/// the first starts with \n, so the text breaks into lines at those points. The # sequences
		/// inside are kept as literal characters.
		/// </summary>
		[Localizable("ds_rise_squad_level_text")]
		public static string RiseSquadLevelText = 
"As you level up in multiplayer conquest, your squad will level up as well." +
"\nSquad level up gives chances to upgrade squad technology which" +
"\nprovide several benefits. Winning new base in squad war increases" +
"\nsquad level and the game difficulty at the same time. Winning a base" +
"\ngives significantly more victory points rather then as if it was" +
"\nsquad-less-player's base win. Victory points earned gives level up for" +
"\nthe whole squad.#Y. Be warm - upgrades are expensive on higher level. #W" +
"\nTo distribute experience evenly over squad mates use squad management" +
"\nscreen. If a squad mate transferred from one squad to another the donator" +
"\ni.e. the squad which he leaves will transfer the amount of experience which" +
"\na player has earned in this squad. Please be informed that if the joining" +
"\nsquad is stronger in technology much less experience will be acquired." +
"\nPlease think twice before joining a strong squad.";

		/// <summary>
		/// Layout-editor messages for copying, activating and finishing layouts. None of them takes
		/// a placeholder.
		/// </summary>
		[Localizable("ds_cannot_copy_empty_layout")]
		public static string CannotCopyEmptyLayoutMessage = "Cannot copy empty layout";
		
		[Localizable("ds_cannot_activate_empty_layout")]
		public static string CannotActivateEmptyLayoutMessage = "Cannot activate empty layout";
		
		[Localizable("ds_allready_using_this_layout")]
		public static string AllreadyUsingThisLayoutMessage = "Allready using this layout";
		
		[Localizable("ds_you_should_complete_this_layout")]
		public static string YouShouldCompleteThisLayoutMessage = "You should compleate this layout firstly";
		
		[Localizable("ds_copy_layout_question")]
		public static string CopyLayoutQuestion = "Copy layout?";
		
		[Localizable("ds_submit_copy_layout_question")]
		public static string SubmitCopyLayoutQuestion = "This action will erase the existing layout in the slot you are currently editing. Continue?";

		[Localizable("ds_finish_edit_base_to_save")]
		public static string FinishEditBaseToSaveText = "Get ready to use your layout before quiting LayoutEditor.";
		
		/// <summary>
		/// One placeholder for the level needed. Formatted with 7, it says level 7 must be reached
		/// to unlock the layout.
		/// </summary>
		[Localizable("ds_need_level_format")]
		public static string NeedLevelFormatText = "You need to reach level {0} to unlock this layout";
		
		[Localizable("ds_got")]
		public static string GotText = "Got:";
		
		[Localizable("ds_not_in_squad")]
		public static string NotInSquadText = "You are not in the squad";

		[Localizable("ds_video_ads_not_available")]
		public static string VideoAdsNotAvailableText = "Video ads are not available right now. Please try later.";

		[Localizable("ds_scroll_up")]
		public static string ScrollUpText = "Scroll up";
		
		[Localizable("ds_scroll_down")]
		public static string ScrollDownText = "Scroll Down";
		
		/// <summary>
		/// Three literals joined into one string. The text has no {n} placeholders, and its #
		/// sequences are ordinary characters.
		/// </summary>
		[Localizable("ds_recommend_special_redmin")]
		public static string RecommendSpecialRedminText = "That is why galaxies instituted sense of hunger."
			+ "#BSPICE#NTO GET ALL DESIRED#NPLEASE YOU# EXCHANGING FOR #BSPICE##N YOU WILL#N GET YOU DESIRED. "
			+"Or look for #BSPECIAL REDMIN# in search engine.";
		
		/// <summary>
		/// Chooses the title by platform: iphone gets connectToGCTitle, amazon gets
		/// connectToGameCircleTitle, and every other value gets connectToGPTitle. The fields are
		/// read at call time, so a value assigned after startup is what is returned.
		/// </summary>
		public static string ConnectToGCTitle() {
			if (PlatformHelper.currentPlatform() == Platforms.iphone) {
				return connectToGCTitle;
			}
			// currentPlatform is queried again here rather than stored, so this test repeats the
			// call made by the iphone check.
			if (PlatformHelper.currentPlatform() == Platforms.amazon) {
				return connectToGameCircleTitle;
			}
			return connectToGPTitle;
		}
		
		/// <summary>
		/// Same platform choice as ConnectToGCTitle: the iphone and amazon checks in that order,
		/// and the Google+ text for every other platform.
		/// </summary>
		public static string GCConnectionNeeded() {
			if (PlatformHelper.currentPlatform() == Platforms.iphone) {
				return gcConnectionNeeded;
			}
			if (PlatformHelper.currentPlatform() == Platforms.amazon) {
				return gamecircleConnectionNeeded;
			}
			return gpConnectionNeeded;
		}
		
		/// <summary>
		/// Same selection again for the error text. For example, an amazon platform fails the
		/// iphone test, passes the second test and gets ErrorConnectingToGameCircle.
		/// </summary>
		public static string ErrorConnectingToGC() {
			if (PlatformHelper.currentPlatform() == Platforms.iphone) {
				return ErrorConnectingToGameCenter;
			}
			if (PlatformHelper.currentPlatform() == Platforms.amazon) {
				return ErrorConnectingToGameCircle;
			}
			return ErrorConnectingToGoogle;
		}
	}
	
	public static partial class PushManagerMessages {
		/// <summary>
		/// Keys in this class use the pmm_ prefix, which keeps them apart from the ds_ keys of
		/// DialogStrings.
		/// </summary>
		[Localizable("pmm_hero_recovered")]
		public static string HeroRecovered = "Your hero is back on the battlefield";
		
		[Localizable("pmm_redmin_for_video")]
		public static string RedminForVideo = "Your Redmin is coming back";
		
		/// <summary>
		/// All text here is fixed. The # sequences are literal characters, and there is no
		/// placeholder to fill.
		/// </summary>
		[Localizable("pmm_recommend_special_redmin")]
		public static string RecommendSpecialRedmin = "#BSPECIAL REDMIN#NYOU ARE DOING WELL. AS AN#BADVENTURER# YOU ARE CHILLING, BESIDE REDMINS ARE SLAUGHTERING. READY FOR WAR?#NREDMICUTIONER# IS BACK.";
	}
}
