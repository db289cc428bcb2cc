/*
 * Gathers UI constants into nested static classes of the partial GlobalConstants class: plain
 * string and int constants, lookup tables from keys or enum values to sprite names and widths, and
 * many static string fields each tagged with a Localizable key. Only two members compute anything:
 * ShareStrings.FBMessengerURL picks a URL by platform, and SelectedObjectIcons.Get looks a bubble
 * key up in a private map. The dictionaries are built by field initializers when their class
 * initializes, and every caller shares them. The Localizable fields have no initializers, so each
 * reads null until something assigns it.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class GlobalConstants
{
	public static partial class ShareStrings
	{
		/// <summary>
		/// Chooses between the two messenger share URLs by platform. When
		/// PlatformHelper.IsAnyAndroid is true, the Android value is returned. On any platform
		/// where that flag is false, the iOS value is returned as the fallback. The flag is read on
		/// every call, so nothing is cached here.
		/// </summary>
		public static string FBMessengerURL()
		{
			if(PlatformHelper.IsAnyAndroid) return FBMessenger_Android_URL;
			return FBMessenger_Ios_URL;
		}
	}

	/// <summary>
	/// Names bubble actions and turns any bubble key into a sprite name through Get. Each constant
	/// in this class appears as a key in _iconNamesMap, so passing one of them to Get always finds
	/// an entry.
	/// </summary>
	public static class SelectedObjectIcons
	{
		/// <summary>
		/// Uranium, Minerals and GoldOre resolve to "ui_bbl_uranium", "ui_bbl_crystal" and
		/// "ui_bbl_ore". The "minerals" key shares its crystal sprite with "collect" and "gather".
		/// </summary>
		public const string Uranium = "uranium";
		public const string Minerals = "minerals";
		public const string GoldOre = "gold_ore";
		/// <summary>
		/// The constant name and its value differ: Redmin holds "spice", which the map sends to
		/// "ui_bbl_ruby".
		/// </summary>
		public const string Redmin = "spice";
		/// <summary>
		/// SwitchOn resolves to the heroes defence sprite and SwitchOff to the heroes sleep sprite.
		/// The bare key "switch" also gives the defence sprite.
		/// </summary>
		public const string SwitchOn = "switch_on";
		public const string SwitchOff = "switch_off";
		public const string IonCannonSwitchOn = "ion_cannon_switch_on";
		public const string PrismaticMultyTarget = "prismatic_multy_target";
		public const string PrismaticSingle = "prismatic_single";
		public const string HeroesHeal = "heroes_heal";
		/// <summary>
		/// SW_Request and SW_Donate both resolve to "ui_bbl_request". SW_Results resolves to
		/// "ui_bbl_info", the same sprite as the plain "info" key.
		/// </summary>
		public const string SW_Attack = "sw_attack";
		public const string SW_Donate = "sw_donate";
		public const string SW_Request = "sw_request";
		/// <summary>
		/// SW_EditBase holds "sw_edit", not "edit_base". Both keys are in the map, and both resolve
		/// to "ui_bbl_edit".
		/// </summary>
		public const string SW_EditBase = "sw_edit";
		public const string SW_Results = "sw_results";
		public const string SW_Visit = "sw_visit";
		public const string SW_Watch = "sw_watch";
		
		/// <summary>
		/// Maps bubble action keys to sprite names, and several keys share one sprite. For example,
		/// "refuse" and "cancel" both give "ui_bbl_cancel", and "spice", "finish_now" and
		/// "finish_production_now" all give "ui_bbl_ruby". The collection initializer calls Add for
		/// each pair, so a repeated key throws ArgumentException while the class initializes. Every
		/// later use of the class then fails with TypeInitializationException. Keys use the default
		/// string comparer, which is ordinal and case-sensitive, so "Spice" would not match
		/// "spice".
		/// </summary>
		private static Dictionary<string, string> _iconNamesMap = new Dictionary<string, string> {
			{ "info", "ui_bbl_info" },
			{ "accept", "ui_bbl_accept" },
			
			{ "refuse", "ui_bbl_cancel" },
			{ "cancel", "ui_bbl_cancel" },
			{ "move", "ui_bbl_move" },
			{ "select_row", "ui_bbl_select_row" },
			{ "rotate_row", "ui_bbl_rotate_row" },
			{ "switch", "ui_bbl_heroes_defence" },
			{ "switch_on", "ui_bbl_heroes_defence" },
			{ "switch_off", "ui_bbl_heroes_sleep" },
			
			{ "upgrade", "ui_bbl_upgrade" },
			{ "upgrade2", "ui_bbl_upgrade" },
			{ "upgrade_now", "ui_bbl_upgrade" },
			{ "boost", "ui_bbl_boost" },
			
			{ "order", "ui_bbl_produce" },
			{ "upgrade_unit", "ui_bbl_research" },
			
			{ "collect", "ui_bbl_crystal" },
			{ "minerals", "ui_bbl_crystal" },
			{ "uranium", "ui_bbl_uranium" },
			{ "gold_ore", "ui_bbl_ore" },
			{ "spice", "ui_bbl_ruby" },
			{ "request", "ui_bbl_request" },
			{ "finish_production_now", "ui_bbl_ruby" },
			{ "sell", "ui_bbl_sell" },
			{ "gather", "ui_bbl_crystal" },
			{ "repair", "ui_bbl_repair" },
			{ "rearm", "ui_bbl_rearm" },
			{ "rearm_all", "ui_bbl_rearm_all" },
			{ "squad", "ui_bbl_corporation" },
			{ "reinforce", "ui_bbl_reinforce" },
			{ "recharge", "ui_bbl_recharge_2_small" },
			{ "recharge_all", "ui_bbl_recharge_small" },			
			{ "reload", "ui_bbl_uranium" },
			{ "create", "ui_bbl_create_obelisk" },
			{ "statue_reclaim", "ui_bbl_reclaim_obelisk" },
			{ "statue_boost", "ui_bbl_boost_obelisk" },
			
			{ "finish_now", "ui_bbl_ruby" },
			{ "edit_base", "ui_bbl_edit" },	
			{ "delete", "ui_bbl_delete" },
			
			{ "ion_cannon_switch_on", "ui_bbl_air_ground" },			
			{ "prismatic_multy_target", "ui_bbl_prismatic_massive_attack" },
			{ "prismatic_single", "ui_bbl_prismatic_attack" },
			{ "heroes_heal", "ui_bbl_heroes_heal" },
			{ "sw_results", "ui_bbl_info" },
			{ "sw_request", "ui_bbl_request" },
			{ "sw_donate", "ui_bbl_request" },
			{ "sw_edit", "ui_bbl_edit" },
			{ "sw_visit", "ui_bbl_recon_clanwar" },
			{ "sw_attack", "ui_bbl_attack_clanwar" },
			{ "sw_watch", "ui_bbl_sw_watch" },
			{ "rotate", "ui_bbl_disraptor_rotate" },			
		};
		
		/// <summary>
		/// Looks key up in _iconNamesMap through DictionaryUtils.GetValueOrDefault, passing
		/// string.Empty as the value to use when the key is absent. For example, Get(SW_Visit)
		/// passes "sw_visit" and yields "ui_bbl_recon_clanwar", while Get("upgrade2") yields
		/// "ui_bbl_upgrade", the same sprite as "upgrade" and "upgrade_now".
		/// </summary>
		public static string Get(string key)
		{
			return DictionaryUtils.GetValueOrDefault(_iconNamesMap, key, string.Empty);
		}
	}

	/// <summary>
	/// Holds two tables read by LineScaleInfoData enum value: a width for each WidthType and a
	/// sprite name for each IconType.
	/// </summary>
	public static class LineScaleWidgetConstants
	{
		/// <summary>
		/// Short maps to 202 and Long to 515. The field is public, static and not readonly, so any
		/// caller can replace the dictionary or change its entries, and every later reader sees
		/// that change. Reading an enum value that has no entry through the indexer throws
		/// KeyNotFoundException.
		/// </summary>
		public static Dictionary<LineScaleInfoData.WidthType, int> WidthTypes = new Dictionary<LineScaleInfoData.WidthType, int> {
			{LineScaleInfoData.WidthType.Short, 202},
			{LineScaleInfoData.WidthType.Long, 515}
		};

		/// <summary>
		/// Several icon types share a sprite: Heal reuses the hitpoints icon, EnergyInfo the energy
		/// capacity icon, and AbilityDuration the duration icon. Rearm points at "ui_bbl_rearm",
		/// the same sprite the bubble map gives for "rearm". Like WidthTypes, this dictionary is
		/// mutable shared state. An IconType with no entry throws KeyNotFoundException when read
		/// through the indexer.
		/// </summary>
		public static Dictionary<LineScaleInfoData.IconType, string> IconsMapping = new Dictionary<LineScaleInfoData.IconType, string> {
			{LineScaleInfoData.IconType.Damage, "ui_icon_damage"},
			{LineScaleInfoData.IconType.DamageIncrease, "ui_icon_increase_damage"},
			{LineScaleInfoData.IconType.DamagePerShotOrSeconds, "ui_icon_dps"},
			{LineScaleInfoData.IconType.DamageRadius, "ui_icon_damage_area"},
			{LineScaleInfoData.IconType.Hitpoints, "ui_icon_hitpoints"},
			{LineScaleInfoData.IconType.Heal, "ui_icon_hitpoints"},
			{LineScaleInfoData.IconType.Uranium, "ui_icon_uranium_big"},
			{LineScaleInfoData.IconType.Minerals, "ui_icon_minerals_big"},
			{LineScaleInfoData.IconType.GoldOre, "ui_icon_gold_ore_big"},
			{LineScaleInfoData.IconType.Energy, "ui_icon_energy_capacity"},
			{LineScaleInfoData.IconType.EnergyInfo, "ui_icon_energy_capacity"},
			{LineScaleInfoData.IconType.OnlineUnitsLimit, "ui_icon_radar_big"},
			{LineScaleInfoData.IconType.ProductionRateMinerals, "ui_icon_pr_cristal"},
			{LineScaleInfoData.IconType.ProductionRateGoldOre, "ui_icon_pr_ore"},
			{LineScaleInfoData.IconType.ProductionRateUranium, "ui_icon_pr_uran"},
			{LineScaleInfoData.IconType.Rearm, "ui_bbl_rearm"},
			{LineScaleInfoData.IconType.Units, "ui_icon_troops_capacity"},
			{LineScaleInfoData.IconType.Statue, "ui_icon_max_obelisk"},
			{LineScaleInfoData.IconType.Duration, "ui_icon_duration"},
			{LineScaleInfoData.IconType.AbilityDuration, "ui_icon_duration"},
			{LineScaleInfoData.IconType.HeroRegenTime, "ui_icon_time_heal"},
			{LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease, "ui_icon_speed_boost"},
			{LineScaleInfoData.IconType.HeroPerkDeployedUnits, "ui_icon_combat_units"},
			{LineScaleInfoData.IconType.HeroPerkDeployedUnitsKratos, "ui_icon_combat_units_kratos"},
			{LineScaleInfoData.IconType.DeathDamage, "ui_icon_death_damage"},
			{LineScaleInfoData.IconType.HeroControlUseCount, "ui_icon_hero_control_scale"},
			{LineScaleInfoData.IconType.SeeresSpheres, "ui_icon_siris_scale"},
			{LineScaleInfoData.IconType.DisruptDistance, "ui_icon_disraptor"},
			{LineScaleInfoData.IconType.ResourcesCapacityUnderAttack, "ui_icon_cc_capacity"}
		};
	}

	/// <summary>
	/// Asteroid bubble texts. Each attribute argument is the key the field is tied to. The field
	/// itself has no initializer, so it reads null until assigned.
	/// </summary>
	public static class AsteroidBubbleConstants
	{
		[Localizable("asteroid_bubble_change")]
		public static string Change;

		[Localizable("asteroid_bubble_change_title")]
		public static string ChangeTitle;

		[Localizable("asteroid_bubble_change_msg")]
		public static string ChangeMsg;

		[Localizable("asteroid_bubble_change_base")]
		public static string ChangePirateBase;

		[Localizable("asteroid_bubble_campaign_progress")]
		public static string CampaignProgress;

		[Localizable("asteroid_bubble_next_pirates_attack")]
		public static string NextPiratesAttack;

		/// <summary>
		/// NoColorOneParam is tied to a key without the asteroid_bubble_ prefix that the other
		/// fields in this class share.
		/// </summary>
		[Localizable("no_color_one_param")]
		public static string NoColorOneParam;
	}

	/// <summary>
	/// Squad war bubble texts, all tied to keys with the absw_ prefix. The key suffix and the field
	/// name differ slightly for some fields, such as "absw_result" for ResultText.
	/// </summary>
	public static class AsteroidBubbleSqaudWarConstants
	{
		[Localizable("absw_visit")]
		public static string VisitText;

		[Localizable("absw_edit")]
		public static string EditText;

		[Localizable("absw_donate")]
		public static string DonateText;

		[Localizable("absw_attack")]
		public static string AttackText;

		[Localizable("absw_request")]
		public static string RequestText;

		[Localizable("absw_result")]
		public static string ResultText;

		[Localizable("absw_units_inside")]
		public static string UnitsInsideText;

		[Localizable("absw_units_absent")]
		public static string UnitsAbsentText;

		[Localizable("absw_watch")]
		public static string WatchText;
	}

	/// <summary>
	/// Battle messages keyed with the bs_ prefix. OpponentShiledActivatedForHours and
	/// OpponentShiledActivatedForHoursNew are tied to separate keys, so each can hold different
	/// text.
	/// </summary>
	public static class BattleString
	{
		[Localizable("bs_opponent_shiled_activated_for_hours")]
		public static string OpponentShiledActivatedForHours;

		[Localizable("bs_opponent_shiled_activated_for_hours_new")]
		public static string OpponentShiledActivatedForHoursNew;

		[Localizable("bs_shiled_activated_for_hours")]
		public static string ShiledActivatedForHours;
	}

	/// <summary>
	/// Integer class ids for two bullet types. Because they are const, the values are copied into
	/// referencing code at compile time, so a change here takes effect only after every referencing
	/// assembly is rebuilt.
	/// </summary>
	public static class BulletsClassIds
	{
		public const int BlastBullet = 1650;
		public const int BouncerBullet = 19150;
	}

	/// <summary>
	/// Holds the main config name, "config", as a const string; like the other consts here, it is
	/// compiled into callers.
	/// </summary>
	public static class ConfigsNames
	{
		public const string MainConfig = "config";
	}

	/// <summary>
	/// Factory and laboratory messages keyed with the fs_ prefix. FactoryLevelRequiredFormat and
	/// ShipLevelRequiredFormat are named as format strings, and their placeholders come from the
	/// assigned text, not from this code.
	/// </summary>
	public static class FactoryStrings
	{
		[Localizable("fs_unlock_perk_to_upgrade")]
		public static string UnlockPerkToUpgrade;

		[Localizable("fs_build_science_facility")]
		public static string BuildScienceFacility;

		[Localizable("fs_unlock_unit_to_upgrade")]
		public static string UnlockUnitToUpgrade;

		[Localizable("fs_build_factory")]
		public static string BuildFactory;

		[Localizable("fs_military_base_is_full")]
		public static string MilitaryBaseIsFull;

		[Localizable("fs_science_facility_is_full")]
		public static string ScienceFacilityIsFull;

		[Localizable("fs_factory_building_name")]
		public static string FactoryBuildingName;

		[Localizable("fs_science_facility_building_name")]
		public static string ScienceFacilityBuildingName;

		[Localizable("fs_factory_level_required_format")]
		public static string FactoryLevelRequiredFormat;

		[Localizable("fs_ship_level_required_format")]
		public static string ShipLevelRequiredFormat;

		[Localizable("fs_factory_required")]
		public static string FactoryRequired;

		[Localizable("fs_science_facility_required")]
		public static string ScienceFacilityRequired;

		[Localizable("fs_laboratory_required")]
		public static string LaboratoryRequired;

		[Localizable("fs_units_laboratory_required")]
		public static string UnitsLaboratoryRequired;

		[Localizable("fs_aurora_required_level")]
		public static string AuroraRequiredLevel;

		[Localizable("fs_factory_stopped")]
		public static string FactoryStopped;

		[Localizable("fs_buildingIs_under_construction")]
		public static string BuildingIsUnderConstruction;

		[Localizable("fs_line_is_full")]
		public static string LineIsFull;

		[Localizable("fs_limit_reached")]
		public static string LimitReached;
	}

	/// <summary>
	/// File name pieces. Each starts with a slash, so concatenating one onto a directory string
	/// needs no extra separator.
	/// </summary>
	public static class FilesPaths
	{
		/// <summary>
		/// GeneralPostfix is a separate value. Config spells "v4" inside its own literal and
		/// ActionsFormat uses "v3", so changing GeneralPostfix changes neither path.
		/// </summary>
		public const string GeneralPostfix = "v4";
		public const string Config = "/cached_config_v4.json";
		/// <summary>
		/// Format strings with one placeholder each. For example, string.Format(ActionsFormat, 12)
		/// gives "/actions_v3.12.json", and string.Format(BattleFormat, 12) gives
		/// "/battle.12.json".
		/// </summary>
		public const string ActionsFormat = "/actions_v3.{0}.json";
		public const string BattleFormat = "/battle.{0}.json";
	}

	/// <summary>
	/// Timer labels for battle start and end, retreat end, and replay start and end. Each field
	/// reads null until assigned, like every Localizable field here.
	/// </summary>
	public static class FormAttackTimerConstants
	{
		[Localizable("fat_start_in")]
		public static string BattleStartInText;

		[Localizable("fat_end_in")]
		public static string BattleEndInText;

		[Localizable("fat_retreat_end_in")]
		public static string RetreatEndInText;

		[Localizable("fat_replay_start_in")]
		public static string ReplayStartInText;

		[Localizable("fat_replay_end_in")]
		public static string ReplayEndInText;
	}

	/// <summary>
	/// Base editor labels keyed with the fbec_ prefix. The erase mode button has two separate
	/// fields and keys, one for the switched-on text and one for the switched-off text.
	/// </summary>
	public static class FormBaseEditorConstants
	{
		[Localizable("fbec_lev")]
		public static string LevShot;

		[Localizable("fbec_home_button_text")]
		public static string HomeButtonTextText;

		[Localizable("fbec_save_button_text")]
		public static string SaveButtonTextText;

		[Localizable("fbec_finish_later_text")]
		public static string SaveButtonFinishLaterText;

		[Localizable("fbec_return_later_button_text")]
		public static string ReturnLaterButtonText;

		[Localizable("fbec_remove_all_button_text")]
		public static string RemoveAllButtonTextText;

		[Localizable("fbec_erase_mode_switched_on_button_text")]
		public static string EraseModeButtonSwitchedOnText;

		[Localizable("fbec_erase_mode_switched_off_button_text")]
		public static string EraseModeButtonSwitchedOffText;

		[Localizable("fbec_editor_mode_text")]
		public static string EditorModeText;

		[Localizable("fbec_editor_mode_war_base_text")]
		public static string EditorModeAtWarText;

		[Localizable("fbec_tap_here_text")]
		public static string TapHereText;

		[Localizable("fbec_select_object_text")]
		public static string SelectObjectText;
	}

	/// <summary>
	/// Battle button labels keyed with the fbb_ prefix, covering retreat, end battle, scan, battle,
	/// net game and the bonus texts.
	/// </summary>
	public static class FormBattleButtonsConstants
	{
		[Localizable("fbb_retreat")]
		public static string RetreatText;

		[Localizable("fbb_end_battle_text")]
		public static string EndBattleText;

		[Localizable("fbb_scan_text")]
		public static string ScanText;

		[Localizable("fbb_battle_text")]
		public static string BattleText;

		[Localizable("fbb_net_game_text")]
		public static string NetGameText;

		[Localizable("fbb_get_bonus_label_text")]
		public static string GetBonusLabelText;

		[Localizable("fbb_get_bonus_button_text")]
		public static string GetBonusButtonText;

		[Localizable("fbb_next_bonus_available_time_text")]
		public static string NextBonusAvailableTimeText;
	}

	/// <summary>
	/// Building upgrade form labels, the largest group in this class, all tied to keys with the
	/// fbu_ prefix.
	/// </summary>
	public static class FormBuildingUpgradeConstants
	{
		/// <summary>
		/// Holds the same key that tags DamageXParamFormat below. The const gives the raw key
		/// string, while the field gives whatever text is assigned for that key.
		/// </summary>
		public const string DamageXParamFormatLocalizationKey = "fbu_damage_x_param_format";

		[Localizable("fbu_next_level_perk")]
		public static string NextLevelPerkFormat;

		[Localizable("fbu_experience_counter_format")]
		public static string ExperienceCounterFormat;
		
		[Localizable("fbu_upgrade_button_text")]
		public static string UpgradeButtonText;

		[Localizable("fbu_upgrade_time_label_text")]
		public static string UpgradeTimeLabelText;

		[Localizable("fbu_effect_type_text")]
		public static string EffectTypeLabelText;

		[Localizable("fbu_time_to_create_text")]
		public static string TimeToCreateLabelText;

		[Localizable("fbu_affects_targets_text")]
		public static string AffectsTargetsLabelText;
		
		[Localizable("fbu_hitpoints_label_text")]
		public static string HitpointsLabelText;

		[Localizable("fbu_range_label_text")]
		public static string RangeLabelText;

		[Localizable("fbu_buff_label_text")]
		public static string BuffLabelText;

		[Localizable("fbu_available_technology_label_text")]
		public static string AvailableTechnologyLabelText;

		[Localizable("fbu_new_technology_label_text")]
		public static string NewTechnologyLabelText;

		[Localizable("fbu_units_built_label_text")]
		public static string UnitsBuiltLabelText;

		[Localizable("fbu_units_inside_label_text")]
		public static string UnitsInsideLabelText;

		[Localizable("fbu_max_statues_label_text")]
		public static string MaxStatuesLabelText;

		[Localizable("fbu_loading_cost_label_text")]
		public static string LoadingCostLabelText;

		[Localizable("fbu_units_capacity_label_text")]
		public static string UnitsCapacityLabelText;

		[Localizable("fbu_perks_capacity_label_text")]
		public static string PerksCapacityLabelText;

		[Localizable("fbu_capacity_label_text")]
		public static string CapacityLabelText;
		
		[Localizable("fbu_top_label_text")]
		public static string TopLabelText;

		[Localizable("fbu_middle_label_text")]
		public static string MiddleLabelText;

		[Localizable("fbu_bottom_label_text")]
		public static string BottomLabelText;

		[Localizable("fbu_units_ready_label_text")]
		public static string UnitsReadyLabelText;

		[Localizable("fbu_energy_capacity_label_text")]
		public static string EnergyCapacityLabelText;

		[Localizable("fbu_production_rate_label_text")]
		public static string ProductionRateLabelText;
		
		[Localizable("fbu_online_units_limit_label_text")]
		public static string OnlineUnitsLimitLabelText;

		[Localizable("fbu_upgrade_to_title")]
		public static string UpgradeToTitleText;

		[Localizable("fbu_build_to_title")]
		public static string BuildToTitleText;

		[Localizable("fbu_perk_upgrade_to_title")]
		public static string PerkUpgradeToTitleText;

		[Localizable("fbu_instant_label_text")]
		public static string InstantLabelText;

		[Localizable("fbu_counter_level_text")]
		public static string CounterLevelText;

		[Localizable("fbu_trigger_radius_text")]
		public static string TriggerRadiusText;

		[Localizable("fbu_damage_radius_text")]
		public static string DamageRadiusText;

		[Localizable("fbu_hero_perk_unit_type_text")]
		public static string HeroPerkUnitTypeText;

		[Localizable("fbu_hero_perk_duration_text")]
		public static string HeroPerkDurationText;

		[Localizable("fbu_transformation_text")]
		public static string TransformationText;

		[Localizable("fbu_damage_radius_without_double_points_text")]
		public static string DamageRadiusWithoutDoublePointsText;

		[Localizable("fbu_damage_type_text")]
		public static string DamageTypeText;

		[Localizable("fbu_movement_speed_text")]
		public static string MovementSpeedText;

		[Localizable("fbu_housing_space_text")]
		public static string HousingSpaceText;
		
		[Localizable("fbu_target_type_text")]
		public static string TargetTypeText;

		[Localizable("fbu_targets_text")]
		public static string TargetsText;

		[Localizable("fbu_favourite_target_text")]
		public static string FavouriteTargetText;

		[Localizable("fbu_damage_text")]
		public static string DamageText;

		[Localizable("fbu_re_arm_cost_text")]
		public static string ReArmCostText;

		[Localizable("fbu_cost_text")]
		public static string CostText;

		[Localizable("fbu_single_text")]
		public static string SingleText;

		[Localizable("fbu_multiple_text")]
		public static string MultipleText;

		[Localizable("fbu_splash_text")]
		public static string SplashText;
		
		[Localizable("fbu_air_text")]
		public static string AirText;
		
		[Localizable("fbu_ground_text")]
		public static string GroundText;
		
		[Localizable("fbu_airborne_text")]
		public static string AirborneText;

		[Localizable("fbu_all_text")]
		public static string AllText;

		[Localizable("fbu_any_text")]
		public static string AnyText;

		/// <summary>
		/// TwoParamsFormat, XParamFormat and DamageXParamFormat are named as format strings, and
		/// the number and order of their placeholders are set by the assigned text.
		/// </summary>
		[Localizable("fbu_two_params_format")]
		public static string TwoParamsFormat;

		[Localizable("fbu_x_param_format")]
		public static string XParamFormat;

		[Localizable("fbu_damage_x_param_format")]
		public static string DamageXParamFormat;

		[Localizable("fbu_ground_and_air_text")]
		public static string GroundAndAirText;

		[Localizable("fbu_walls_and_buildings_text")]
		public static string WallsAndBuildingsText;

		[Localizable("fbu_walls_text")]
		public static string WallsText;

		[Localizable("fbu_turrels_defence_text")]
		public static string TurrelsDefenceText;

		[Localizable("fbu_damage_per_shot_label_text")]
		public static string DamagePerShotLabelText;

		[Localizable("fbu_damage_per_seconds_label_text")]
		public static string DamagePerSecondsLabelText;

		[Localizable("fbu_repairs_per_operation")]
		public static string RepairsPerOperationLabelText;

		[Localizable("fbu_repairs_per_second")]
		public static string RepairsPerSecondLabelText;

		[Localizable("fbu_squad_hq_is_full_text")]
		public static string SquadHQIsFullText;

		[Localizable("fbu_statue_bonus_label")]
		public static string StatueBonusLabel;

		[Localizable("fbu_total_time_label_text")]
		public static string TotalTimeLabelText;

		[Localizable("fbu_traning_time_text")]
		public static string TraningTimeText;

		[Localizable("fbu_healer_text")]
		public static string HealerText;

		[Localizable("fbu_total_repairs_text")]
		public static string TotalRepairsLabelText;

		[Localizable("fbu_total_damage_text")]
		public static string TotalDamageLabelText;

		[Localizable("fbu_duration_text")]
		public static string PerkDurationText;

		[Localizable("fbu_recharge_time")]
		public static string RechargeTimeText;

		[Localizable("fbu_targets_count")]
		public static string TargetsCountText;

		[Localizable("fbu_max_dmg_limit_text")]
		public static string MaxDmgLimitText;

		[Localizable("fbu_radius_text")]
		public static string PerkRadiusText;

		[Localizable("fbu_energy_cost_label_text")]
		public static string PerkEnergyCostText;

		[Localizable("fbu_affects_explosives_text")]
		public static string PerkAffectsExplosivesText;

		[Localizable("fbu_hero_regen_time_text")]
		public static string HeroRegenTimeText;
		
		[Localizable("fbu_hero_perk_dps_increase_text")]
		public static string HeroPerkDPSIncreaseText;
		
		[Localizable("fbu_hero_perk_heal_text")]
		public static string HeroPerkHealText;

		[Localizable("fbu_hero_perk_speed_increase_text")]
		public static string HeroPerkMoveSpeedIncreaseText;

		[Localizable("fbu_hero_perk_deployed_units_text")]
		public static string HeroPerkDeployedUnitsText;

		[Localizable("fbu_defence_perk_duration_text")]
		public static string DefencePerkDurationText;

		[Localizable("fbu_dps_decrease_text")]
		public static string DpsDecreaseText;

		[Localizable("fbu_dps_defence_increase_text")]
		public static string DefenceDpsIncreaseText;

		[Localizable("fbu_damage_after_death_text")]
		public static string DamageAfterDeathText;

		[Localizable("fbu_max_spheres_text")]
		public static string MaxSpheres;

		[Localizable("fbu_moros_spheres_text")]
		public static string MorosSpheres;

		[Localizable("fbu_hero_control_use_count")]
		public static string HeroControlUseCount;

		[Localizable("fbu_move_speed_decrease")]
		public static string MoveSpeedDecrease;

		[Localizable("fbu_attack_speed_decrease")]
		public static string AttackSpeedDecrease;

		[Localizable("fbu_range_of_motion")]
		public static string RangeOfMotion;

		[Localizable("fbu_range")]
		public static string Range;

		[Localizable("fbu_max_all_statues_effect_format")]
		public static string MaxAllStatuesEffect;

		[Localizable("fbu_resources_capacity_under_attack")]
		public static string ResourcesCapacityUnderAttack;
	}

	/// <summary>
	/// Campaign form labels keyed with the fcmp_ prefix.
	/// </summary>
	public static class FormCampaignConstants
	{
		[Localizable("fcmp_title")]
		public static string TitleText;

		[Localizable("fcmp_total_available_loot")]
		public static string TotalAvailableLootText;

		[Localizable("fcmp_available_loot")]
		public static string AvailableLootText;

		[Localizable("fcmp_campaign_label_text")]
		public static string CampaignText;

		[Localizable("fcmp_attack_button_text")]
		public static string AttackButtonText;
	}

	public static class FormCampaignDefenceConstants
	{
		[Localizable("fcd_pirates_squad_name")]
		public static string PiratesSquadName;
	}

	/// <summary>
	/// Chat form labels keyed with the fchc_ prefix, one each for squad chat, global chat and the
	/// two squad prompts.
	/// </summary>
	public static class FormChatConstants
	{
		[Localizable("fchc_squad_chat")]
		public static string SquadChat;

		[Localizable("fchc_global_chat")]
		public static string GlobalChat;

		[Localizable("fchc_join_or_create_squad")]
		public static string JoinOrCreateSquad;

		[Localizable("fchc_join_squad_profit")]
		public static string JoinSquadProfit;
	}

	public static class FormConnectMessageStrings
	{
		[Localizable("fcm_title")]
		public static string Title;

		[Localizable("fcm_message")]
		public static string Message;

		[Localizable("fcm_button_text")]
		public static string ButtonText;
	}

	/// <summary>
	/// Support form labels. These keys use the ds_ prefix, and EmailFilter's key, "filter_email",
	/// has no prefix.
	/// </summary>
	public static class FormCustomSupportStrings
	{
		[Localizable("ds_custom_support_title")]
		public static string CustomSupportTitle;

		[Localizable("ds_custom_support_problem_description_label_text")]
		public static string CustomSupportProblemDescriptionLabelText;

		[Localizable("ds_custom_support_email_label_text")]
		public static string CustomSupportEmailLabelText;

		[Localizable("filter_email")]
		public static string EmailFilter;
	}

	public static class FormDeployUnitsConstants
	{
		[Localizable("fdepl_online_units_text")]
		public static string OnlineUnitsText;

		[Localizable("fdepl_energy_count_format")]
		public static string EnergyCountFormat;
	}

	/// <summary>
	/// Donate units labels keyed with the fdu_ prefix.
	/// </summary>
	public static class FormDonateUnitsConstants
	{
		[Localizable("fdu_left_text")]
		public static string LeftText;

		[Localizable("fdu_donate_units_label")]
		public static string DonateUnitsLabelText;

		[Localizable("fdu_sending")]
		public static string SendingText;
	}

	/// <summary>
	/// Labels for the earn form, keyed with the fer_ prefix. The class name and its field names
	/// stand as written.
	/// </summary>
	public static class FormEarnRedminsConstants
	{
		[Localizable("fer_form_title")]
		public static string Title;
		
		[Localizable("fer_refresh_in")]
		public static string RefreshIn;
		
		[Localizable("fer_achievement_completed")]
		public static string AchievementCompleted;
		
		[Localizable("fer_completed")]
		public static string Completed;
		
		[Localizable("fer_rewards")]
		public static string Rewards;
		
		[Localizable("fer_claim_button_text")]
		public static string ClaimButtonText;
		
		[Localizable("fer_loading_text")]
		public static string LoadingText;
		
		[Localizable("fer_video_ads_up_to_ruby")]
		public static string VideoAdsUpToRubyText;
		
		[Localizable("fer_special_offer")]
		public static string SpecialOfferText;

		[Localizable("fer_get_redmin_ach_title")]
		public static string GetRedminAchText;
	}

	/// <summary>
	/// Friends form labels keyed with ffr_. gpFailed and gcFailed keep their lower-case names, so
	/// references must use that exact spelling.
	/// </summary>
	public static class FormFriendsStrings
	{
		[Localizable("ffr_invitation_sent")]
		public static string InvitationHasBeenSent;

		[Localizable("ffr_gamecenter")]
		public static string GameCenter;

		[Localizable("ffr_googleplus")]
		public static string GooglePlus;

		[Localizable("ffr_gpfalse")]
		public static string gpFailed;

		[Localizable("ffr_gcfalse")]
		public static string gcFailed;

		[Localizable("ffr_title_text")]
		public static string TitleText;

		[Localizable("ffr_friends_tab_text")]
		public static string FriendsTabText;

		[Localizable("ffr_add_favorite_squad_text")]
		public static string AddFavoriteSquadTabText;

		[Localizable("ffr_remove_favorite_squad_text")]
		public static string RemoveFavoriteSquadTabText;

		[Localizable("ffr_squads_tab_text")]
		public static string SquadsTabText;

		[Localizable("ffr_invite_friends_button_text")]
		public static string InviteFriendsButtonText;

		[Localizable("ffr_android_text")]
		public static string AndroidText;

		[Localizable("ffr_ios_text")]
		public static string IosText;

		[Localizable("ffr_no_favorite_squads_text")]
		public static string NoFavoriteSquadsText;
	}

	/// <summary>
	/// Connect prompt labels. Later and Connect are tied to fgpc_ keys, while Title and Message are
	/// tied to fpgc_ keys; each field is tied to its key exactly as written.
	/// </summary>
	public static class FormGPConnectConstants
	{
		[Localizable("fgpc_later")]
		public static string Later;

		[Localizable("fgpc_connect")]
		public static string Connect;

		[Localizable("fpgc_title")]
		public static string Title;

		[Localizable("fpgc_message")]
		public static string Message;
	}

	public static class FormHijackBattleResultConstants
	{
		[Localizable("fhbr_form_title")]
		public static string Title;
	}

	/// <summary>
	/// Laboratory research form labels keyed with the flr_ prefix.
	/// </summary>
	public static class FormLaboratoryResearchConstants
	{
		[Localizable("flr_title_text")]
		public static string TitleText;
		
		[Localizable("flr_order_items_title_text")]
		public static string OrderItemsTitleText;

		[Localizable("flr_time_remaining_label_text")]
		public static string TimeRemainingLabelText;

		[Localizable("flr_max_level_text")]
		public static string MaxLevelText;

		[Localizable("flr_units_button_text")]
		public static string UnitsButtonText;

		[Localizable("flr_perks_button_text")]
		public static string PerksButtonText;
	}

	/// <summary>
	/// Login form settings and labels: length bounds, a character filter pattern, a delay and
	/// error-splitting values as consts, then localized texts.
	/// </summary>
	public static class FormLoginInputConstants
	{
		/// <summary>
		/// Login length bounds of 3 and 15 symbols, compiled into callers as int consts.
		/// </summary>
		public const int MinLoginSymbolsCount = 3;
		public const int MaxLoginSymbolsCount = 15;
		/// <summary>
		/// A verbatim string, so each backslash reaches the regex engine as written. The leading ^
		/// inside the brackets negates the class, so the pattern matches any one character that is
		/// not an ASCII letter, a digit, or one of . &amp; @ $ &lt; &gt; = ^ * - + _. For "Jo
		/// hn#1", it matches the space and the #. In .NET, \d also matches non-ASCII Unicode digits
		/// unless RegexOptions.ECMAScript is used.
		/// </summary>
		public const string RegexLoginFilter = @"[^A-Za-z\d\.&\@\$\<\>\=\^\*\-\+_]";
		public const float RestartDelayInSeconds = 0.2f;
		public const int SplitErrorStrCount = 1;
		public const int MaxErrorStrSymbolsCountForSplit = 70;

		[Localizable("fli_form_title")]
		public static string Title;

		[Localizable("fli_input_text_box_label")]
		public static string InputTextBoxLabel;

		[Localizable("fli_info_text_above_input_box")]
		public static string InfoTextAboveInputBox;
		
		[Localizable("fli_button_text")]
		public static string ButtonText;

		[Localizable("fli_later_button_text")]
		public static string LaterButtonText;

		[Localizable("fli_login_was_accepted")]
		public static string LoginWasSuccessfulyAccepted;

		[Localizable("fli_wait_message")]
		public static string WaitMessage;

		[Localizable("fli_error_login_already_exists")]
		public static string ErrorLoginAlreadyExists;

		[Localizable("fli_error_less_then_min_symbols_count")]
		public static string ErrorLessThenMinSymbolsCount;

		[Localizable("fli_error_unknown")]
		public static string ErrorUnknownError;

		[Localizable("fli_connection_lost")]
		public static string ConnectionLostError;

		[Localizable("fli_type_in_english")]
		public static string TypeInEnglish;

		[Localizable("fli_choose_another_login_title")]
		public static string ChooseAnotherLoginTitle;

		[Localizable("fli_error_title")]
		public static string ErrorTitle;

		[Localizable("fli_success_title")]
		public static string SuccessTitle;

		[Localizable("fli_prompt_text")]
		public static string PromptText;
	}

	/// <summary>
	/// Manage base form labels keyed with fmb_. The four fields whose names start with Error are
	/// tied to keys with the fmb_copy_error prefix.
	/// </summary>
	public static class FormManageBaseConstants
	{
		[Localizable("fmb_normal_base_button_text")]
		public static string NormalBaseButtonText;

		[Localizable("fmb_military_base_button_text")]
		public static string MilitaryBaseButtonText;

		[Localizable("fmb_edit_base_button_text")]
		public static string EditBaseButtonText;

		[Localizable("fmb_copy_base_button_text")]
		public static string CopyBaseButtonText;

		[Localizable("fmb_make_active_button_text")]
		public static string MakeActiveButtonText;

		[Localizable("fmb_empty_label")]
		public static string EmptyLabel;

		[Localizable("fmb_your_current_base_label")]
		public static string YourCurrentBaseLabel;

		[Localizable("fmb_your_current_war_base_label")]
		public static string YourCurrentWarBaseLabel;

		[Localizable("fmb_copy_base_label")]
		public static string CopyBaseLabel;

		[Localizable("fmb_select_to_copy_label")]
		public static string SelectToCopyLabel;

		[Localizable("fmb_no_layout_image")]
		public static string NoLayoutImageLabel;

		[Localizable("fmb_copy_error_state_is_active_from_no_valid")]
		public static string ErrorCopyToStateIsActiveFromStateIsNotValid;

		[Localizable("fmb_copy_error_state_is_active_for_war_and_cant_edit")]
		public static string ErrorCopyToStateIsActiveForWarAndCantEdit;

		[Localizable("fmb_copy_error_state_is_active_for_war_from_no_valid")]
		public static string ErrorCopyToStateIsActiveForWarFromStateIsNotValid;

		[Localizable("fmb_copy_error_from_empty_state")]
		public static string ErrorCopyFromStateIsEmpty;

		[Localizable("fmb_military_base_button_lock_reason_text")]
		public static string MilitaryBaseButtonLockReasonText;
	}

	public static class FormPlayerConstants
	{
		[Localizable("fpl_squad_war_base")]
		public static string SquadWarBase;
	}

	/// <summary>
	/// Problem report form labels keyed with the fprr_ prefix: a title, a message, and the report
	/// and refresh button texts.
	/// </summary>
	public static class FormProblemReportRefreshConstants
	{
		[Localizable("fprr_form_title")]
		public static string Title;

		[Localizable("fprr_message")]
		public static string Message;

		[Localizable("fprr_report_button_text")]
		public static string ReportButtonText;

		[Localizable("fprr_refresh_button_text")]
		public static string RefreshButtonText;
	}
}
