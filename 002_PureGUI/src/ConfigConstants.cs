/*
 * Holds game tuning values as public static fields, each starting from a compiled-in default and
 * overwritten from configuration when InitConstants runs. InitConstants asks LibProcessor for one
 * configuration entry per field, under a code spelled like the field it fills. It passes each
 * entry to GetConstantValue, which picks the value out of the entry's dictionary through an
 * optional type prefix. Integer and string fields keep their current value when nothing comes
 * back, while string-array fields take whatever comes back, null included. ConvertStringToVector
 * turns slash-separated triples such as the asteroid_N strings into Vector3 values.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Every member is static, so the values are shared process-wide through the type name. Nothing is
/// stored per instance, and code that reads a field before InitConstants has run sees the
/// compiled-in default.
/// </summary>
public class ConfigConstants
{
    /// <summary>
    /// An integer field with an initializer keeps that value when configuration supplies nothing
    /// for its code. One without an initializer, such as units_exp below, starts at 0 and stays
    /// there in that case.
    /// </summary>
    public static int asteroid_change_base_period = 172800;
    public static int units_exp;
    public static int edit_mode_props_builder = 1;
    public static int unit_dmg_return_time = 500;
    public static int unit_dmg_max_dist = 40;
    public static int unit_dmg_offset = 17;
    /// <summary>
    /// Slash-separated item lists held as single strings: by default edit_mode_prop_wl has three
    /// items, edit_mode_classes_wl four numeric ones and edit_mode_actions_wl two. A loaded value
    /// replaces the whole string, not single items.
    /// </summary>
    public static string edit_mode_prop_wl = "direction/multitarget/attack_ground";
    public static string edit_mode_classes_wl = "10700/10800/10900/18100";
    public static string edit_mode_actions_wl = "rotate/switch";
    /// <summary>
    /// Map-edge settings are loaded one by one, and the loader does not compare them, so any
    /// combination configuration gives is stored as it is.
    /// </summary>
    public static int left_outer_border = 23;
    public static int map_bottom_corner_y_coord = 20;
    // The two closed corners of the map that MapView builds from these; by default their top
    // edge lies past map_bottom_corner_y_coord and their right edge left of their left one, so no
    // cell is closed.
    public static int left_top_corner_y_coord = 21;
    public static int left_top_corner_plus_map_size_div_2 = 21;
    public static int math_test_need_in = 0;
    /// <summary>
    /// Uses camelCase where its neighbours use snake_case, and InitConstants requests it under that
    /// same camelCase code. Renaming the field without changing that code string stops it from
    /// loading.
    /// </summary>
    public static int rightBottomCornerClosed2X = 0;
    /// <summary>
    /// Three slash-separated numbers in the form ConvertStringToVector reads, so "45/230/0" parses
    /// to (45, 230, 0).
    /// </summary>
    public static string shadow_light_rotation = "45/230/0";
    public static int range_increase_defender_units = 1;
    public static int range_increase_attacker_units = 2;
    /// <summary>
    /// String-array fields have no initializer, so they are null until InitConstants finds an array
    /// value for them. They return to null whenever a later load finds none.
    /// </summary>
    public static string[] dont_apply_roll_to_targets_classes;
    public static string[] dont_apply_force_to_targets_classes;
    public static string[] force_cant_be_applied_classes;
    public static int gc_tv;
    public static int resources_in_cc;
    public static int show_defender_buffs;
    /// <summary>
    /// Squad war settings. The three percentages default to 100 won, 20 lost and 50 tie, and
    /// nothing in the loader keeps them ordered or within 0 to 100.
    /// </summary>
    public static int squad_war_members_limit = 10;
    public static int squad_war_setup;
    public static int squadwar_search_period = 600;
    public static int squadwar_won_percent = 100;
    public static int squadwar_lost_percent = 20;
    public static int squadwar_tie_percent = 50;
    /// <summary>
    /// Twelve positions stored as x/y/z text, and every default has y equal to 1.
    /// ConvertStringToVector turns asteroid_4's "-24/1/6.6" into (-24, 1, 6.6). If a loaded entry
    /// is not a string, the field becomes null, and ConvertStringToVector reports that and returns
    /// the zero vector.
    /// </summary>
    public static string asteroid_0 = "0/1/0";
    public static string asteroid_1 = "1/1/-18";
    public static string asteroid_2 = "-19/1/-18";
    public static string asteroid_3 = "-34/1/-11";
    public static string asteroid_4 = "-24/1/6.6";
    public static string asteroid_5 = "-7/1/18";
    public static string asteroid_6 = "16/1/12";
    public static string asteroid_7 = "22/1/-6";
    public static string asteroid_8 = "18/1/-23";
    public static string asteroid_9 = "-6/1/-34";
    public static string asteroid_10 = "-38/1/-31";
    public static string asteroid_11 = "-22/1/-43";
    public static int squad_message_from_commander_max_length = 60;
    public static int squad_war_max_attacks_count = 2;
    public static int check_subscriptions;
    /// <summary>
    /// The loader applies no unit conversion to these deploy intervals and delays, so each number
    /// is stored exactly as configuration gives it.
    /// </summary>
    public static int campaign_squad_units_deploy_interval = 1000;
    public static int skip_tutor_on_start = 1;
    public static int campaign_defence_capsule_deploy_delay = 3500;
    public static int campaign_defence_deploy_interval = 100;
    public static int streaming_pause_wait_interval = 330;
    public static int hero_control = 0;
    public static int remove_units_enable = 0;
    public static int jim_call_delay = 5;
    public static int allow_save_editor_state;
    public static int include_ai8_fixes = 0;
    public static int buffs_round = 0;
    public static int min_cc_lvl_base_edit = 3;
    public static int enable_gpgs;
    public static int gold_ore_storage_cc_level = 7;
    public static int battle_collect_no_limit = 0;
    public static int minerals_spice_rate = 1;
    public static int uranium_spice_rate = 1;
    public static int gold_ore_spice_rate = 60;
    public static int flyby_time = 1;
    /// <summary>
    /// With defaults, the camera start "5/25/-5" and end "5/30/-5" parse to points that differ only
    /// in y, by 5.
    /// </summary>
    public static string flyby_drag_control_start_pos = "0/0/0";
    public static string flyby_maincamera_start_pos = "5/25/-5";
    public static string flyby_maincamera_end_pos = "5/30/-5";
    public static int splash_air_strike;
    public static int splash_air_spot;
    public static int zoom_send_interval = 15;
    public static int smooth_units_distribution = 1;
    public static int loot_version = 1;
    public static int show_crystal_in_battle;
    public static int factory_min_width = 3;
    public static int units_creation_delay_end = 2;
    public static int units_creation_delay = 1;
    /// <summary>
    /// Rotation triples such as battle_ship_dest_rot "15/291/348" parse to (15, 291, 348).
    /// ConvertStringToVector does no range check, so negative values or values over 360 are kept as
    /// written.
    /// </summary>
    public static string builder_ship_start_coord = "-39/11/-50";
    public static string builder_ship_dest_offset = "0/4/0";
    public static string builder_ship_dest_rot = "0/90/0";
    public static string battle_ship_start_coord = "42/10/-24";
    public static string battle_ship_dest_coord = "35/7/-19";
    public static string battle_ship_dest_rot = "15/291/348";
    public static string battle_end_ship_dest_coord = "-103/55/51";
    public static string battle_end_ship_dest_rot = "342/297/338";
    /// <summary>
    /// Stays null until InitConstants loads an array for it.
    /// </summary>
    public static string[] attack_perks_classes;
    public static int perks_deploy_cooldown = 1500;
    public static string research_center_bbl_offset = "0/3/-8";
    /// <summary>
    /// A composite format string with one placeholder: string.Format("Art/Flags/{0}", "x") gives
    /// "Art/Flags/x". A loaded replacement is stored unchecked. Without {0} it would ignore the
    /// argument, and with {1} it would throw FormatException when formatted with a single argument.
    /// </summary>
    public static string flags_pics_path_format = "Art/Flags/{0}";
    /// <summary>
    /// Size limits are stored one by one. squad_name_min_chars (3) and squad_name_max_chars (20)
    /// are loaded separately, and the loader never compares the minimum with the maximum.
    /// </summary>
    public static int squad_max_members = 25;
    public static int chat_max_messages = 500;
    public static int global_chat_max_messages = 500;
    public static int chat_message_max_chars = 140;
    public static int full_screen_chat_message_max_chars = 200;
    public static int squad_name_max_chars = 20;
    public static int squad_name_min_chars = 3;
    public static int squad_description_max_chars = 100;
    /// <summary>
    /// Thirteen badge color arrays in all: squad_badge_colors, squad_badge_back_colors and color1
    /// to color11. Each is null until loaded.
    /// </summary>
    public static string[] squad_badge_colors;
    public static string[] squad_badge_back_colors;
    public static string[] color1;
    public static string[] color2;
    public static string[] color3;
    public static string[] color4;
    public static string[] color5;
    public static string[] color6;
    public static string[] color7;
    public static string[] color8;
    public static string[] color9;
    public static string[] color10;
    public static string[] color11;
    public static string[] squad_badge_backs;
    public static string[] squad_badge_decors;
    public static string[] squad_badge_images;
    /// <summary>
    /// Each default equals its field's name; image_3, for example, holds "image_3". There is no
    /// image_13 field. "image_13" appears only as the default of pirate_bage_icon_name.
    /// </summary>
    public static string back_1 = "back_1";
    public static string back_2 = "back_2";
    public static string back_3 = "back_3";
    public static string back_4 = "back_4";
    public static string back_5 = "back_5";
    public static string image_1 = "image_1";
    public static string image_2 = "image_2";
    public static string image_3 = "image_3";
    public static string image_4 = "image_4";
    public static string image_5 = "image_5";
    public static string image_6 = "image_6";
    public static string image_7 = "image_7";
    public static string image_8 = "image_8";
    public static string image_9 = "image_9";
    public static string image_10 = "image_10";
    public static string image_11 = "image_11";
    public static string image_12 = "image_12";
    public static string image_14 = "image_14";
    /// <summary>
    /// Badge scale integers default to 40, 40, 60 and 100 in declaration order.
    /// </summary>
    public static int badge_scroll_scale = 40;
    public static int badge_progress_scale = 40;
    public static int badge_progress_icon_only_scale = 60;
    public static int badge_inbox_scale = 100;
    /// <summary>
    /// Both language lists are null until loaded.
    /// </summary>
    public static string[] supported_languages;
    public static string[] supported_languages_wsa;
    public static int one_user_donate_limit = 5;
    public static int one_user_donate_limit_squadwar = 5;
    public static int lag_monitor_enabled = 1;
    public static int lag_monitor_interval = 4;
    /// <summary>
    /// These three timing values load one after another with no cross-checks, so configuration may
    /// set retreat_time above battle_time.
    /// </summary>
    public static int retreat_time = 7000;
    public static int battle_time = 180000;
    public static int max_retreat_interval = 1000;
    public static int battle_min_cc_lvl = 3;
    public static int squad_build_code = 45201;
    public static int badge_battle_widget_scale = 30;
    public static int chicken_bots_orange_weight = 400;
    public static int expected_server_lock_time_on_pause = 190;
    public static int collect_boost_amp = 2;
    /// <summary>
    /// Endpoint strings. A loaded value replaces each one whole, and the loader does not check its
    /// format.
    /// </summary>
    public static int webplayer_pushes_generation_interval_sec = 60;
    public static string webplayer_pushes_generation_pushes_endpoint = "http://pusher.example/fbpush_v1";
    public static string webplayer_pushes_generation_pushes_endpoint_stage = "http://stage.example";
    public static int badge_dbl_deploy_widget_scale = 60;
    public static int badge_single_deploy_widget_scale = 60;
    public static int number_of_cached_friends_pictures = 50;
    public static int shadow_strength_in_persent = 50;
    public static int bombs_damage_reduction_coeff = 100;
    public static int tutor_version = 1;
    public static int badge_single_deploy_perk_scale = 150;
    public static string badge_default_back_name = string.Empty;
    public static int badge_dbl_deploy_perk_scale = 100;
    public static int badge_default_icon_color = 256256256;
    public static int badge_default_back_color = 256256256;
    /// <summary>
    /// Has the same default text as image_7 but is loaded under its own code, so configuring
    /// image_7 leaves this value unchanged.
    /// </summary>
    public static string badge_default_icon_name = "image_7";
    /// <summary>
    /// Spelled "bage", and InitConstants requests it under that exact spelling.
    /// </summary>
    public static string pirate_bage_icon_name = "image_13";
    public static int crystal_drop_delay = 4;
    public static int crystal_bubble_delay = 7;
    public static int gc_invite_all = 1;
    public static int gc_invite_friends_number;
    /// <summary>
    /// Null until an array arrives from configuration.
    /// </summary>
    public static string[] fb_messages_quests;
    public static int mouse_move_control = 0;
    /// <summary>
    /// Spelled "perfomance" in both the field and its load code, so the two must stay in step.
    /// </summary>
    public static int high_perfomance_scale_factor = 140;
    public static int height_start_percent = 70;
    public static int height_end_percent = 100;
    public static int min_disk_space = 5;
    /// <summary>
    /// Replay tolerances default to 5000 for resources, 20 for gold ore, 5 for lost units and 60
    /// for the need-world delay.
    /// </summary>
    public static int check_replay_resources_allowed_difference = 5000;
    public static int check_replay_gold_ore_allowed_difference = 20;
    public static int check_replay_lost_units_allowed_difference = 5;
    public static int check_replay_need_world_allowed_delay_sec = 60;
    public static int min_hero_level_to_get_ability = 5;
    /// <summary>
    /// Reconnect settings default to 2, 20 and 2 and are loaded independently.
    /// </summary>
    public static int smartfox_reconnect_interval_seconds = 2;
    public static int smartfox_reconnect_max_interval_seconds = 20;
    public static int smartfox_reconnect_multiplication_coef = 2;
    public static int show_pause_button_in_replay = 1;
    public static int wp8_save_screen_correction_coefs_to_player_prefs = 1;
    public static int outback_height_percent = 20;
    public static int min_cc_level_to_view_earn_redmin_button = 3;
    public static int smartfox_can_connect_min_cc_level = 6;
    public static int is_over_gui_check_interval_mobile_mc = 100;
    public static int is_over_gui_check_interval_canvas_mc = 1;
    public static int push_disable_sound_at_night = 1;
    public static int push_disable_vibration_at_night = 1;
    /// <summary>
    /// Without configuration, push_night_local_start is 0 (it has no initializer) and
    /// push_night_local_end is 8.
    /// </summary>
    public static int push_night_local_start;
    public static int push_night_local_end = 8;
    public static int first_war_exp_stars_count = 30;
    public static int second_war_exp_stars_count = 60;
    public static int buffs_cap = 0;
    public static int show_squads_level = 0;
    public static string custom_support_url = "https://support.example/support_json";
    public static int enable_favorite_squads;
    public static int enable_campaign_stars_progress_slider = 0;
    public static int hijack_battle_time_in_ticks = 0;
    public static int star_bonus_period;
    /// <summary>
    /// Both default to 0, and the loader does not check that the minimum stays below the maximum.
    /// </summary>
    public static int video_ads_redmins_min;
    public static int video_ads_redmins_max;
    public static int show_disconnect_icon = 0;
    public static int show_lost_donate_requests_buttons = 0;
    public static int show_chat_scroll_up_down_buttons = 0;
    /// <summary>
    /// Has no initializer, so it stays 0 unless configuration supplies a value.
    /// </summary>
    public static int support_message_max_chars;
    public static int wsa_particles_reduce_fraction_value = 0;
    public static int sort_inbox_messages_by_priority = 0;

    /// <summary>
    /// Gets an entry's value in two lookups. The first reads the optional "type_prefix", with
    /// string.Empty passed as the fallback. The second reads the key built from that prefix
    /// followed by "value". A null entry gives null at once, so callers can pass LibProcessor's
    /// result without checking it.
    /// </summary>
    public static object GetConstantValue (Dictionary<string, object> config)
    {
        if (config == null)
        {
            return null;
        }
        // The prefix object goes through ToString, so a non-string prefix still builds a key; a
        // boxed 3 gives "3value".
        string type_prefix = DictionaryUtils
                             .GetValueOrDefault(config, "type_prefix", string.Empty)
                             .ToString();
        // With prefix "s_" the key is "s_value"; with the fallback it is just "value".
        string value_key = string.Format("{0}{1}", type_prefix, "value");
        // Passes null as the fallback. The stored object comes back unconverted, and InitConstants
        // reads a null result as no value.
        return DictionaryUtils.GetValueOrDefault(config, value_key, null);
    }

    /// <summary>
    /// Parses "x/y/z" text into a Vector3. For example, "5/25/-5" gives (5, 25, -5). Null, empty
    /// text, or text that does not split into exactly three parts gives the zero vector.
    /// </summary>
    public static Vector3 ConvertStringToVector(string str)
    {
        // Starts at (0, 0, 0), so every early return hands back zeros for the components not yet
        // parsed.
        Vector3 result = new Vector3();
        // Only null and empty input reach the error report. A wrong part count or a bad number
        // returns without any report.
        if (string.IsNullOrEmpty(str))
        {
            zalleZo.Error("ConfigConstants", "[ConvertStringToVector] string is NULL");
            return result;
        }
        // "1/2" splits into two parts and "1/2/3/4" into four, and both skip parsing and return
        // (0, 0, 0). A trailing slash, as in "1/2/3/", also makes four parts, the last one empty.
        string[] splits = str.Split(new char[] { '/' });
        if (splits != null && splits.Length == 3)
        {
            // Each component is written in place as it parses. On the first failure the earlier
            // components stay set and the later ones stay zero, so "3/x/5" gives (3, 0, 0).
            // float.TryParse uses the invariant culture's number format, so decimals like "6.6"
            // are read with a dot separator on every device.
            if (!float.TryParse(splits[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result.x))
            {
                return result;
            }
            // The y and z parses use the same styles as x. NumberStyles.Float allows surrounding
            // spaces, a sign and an exponent, so " 5 /2.5e1/-5" gives (5, 25, -5). AllowThousands
            // lets a comma pass as a group separator, so "1,5" is read as 15, not 1.5.
            if (!float.TryParse(splits[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result.y))
            {
                return result;
            }
            if (!float.TryParse(splits[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result.z))
            {
                return result;
            }
        }
        // Reached both after all three parts parse and when the part count is not three.
        return result;
    }

    /// <summary>
    /// Loads the fields one request at a time, in the order written. Each step is independent of
    /// the others, so the order matters only if a step throws. In that case the fields before it
    /// hold loaded values and those after it keep what they had.
    /// </summary>
    public static void InitConstants ()
    {
        // units_exp has no initializer, so when configuration gives nothing it stays 0 on the
        // first call, or keeps whatever an earlier call set.
        Dictionary<string, object> config = LibProcessor.GetConfigConstantByCode("units_exp");
        object res = GetConstantValue(config);
        // Integer steps unbox with (int), which accepts only a boxed int. A boxed long or double
        // throws InvalidCastException, which ends the method and leaves every later field
        // untouched.
        units_exp = (res != null) ? (int)res : units_exp;

        config = LibProcessor.GetConfigConstantByCode("dont_apply_roll_to_targets_classes");
        res = GetConstantValue(config);
        // Array steps assign res as string[] without a null check. A missing entry, or a value of
        // another type such as a list of objects, sets the field to null even if an earlier call
        // had loaded it.
        dont_apply_roll_to_targets_classes = res as string[];

        config = LibProcessor.GetConfigConstantByCode("dont_apply_force_to_targets_classes");
        res = GetConstantValue(config);
        dont_apply_force_to_targets_classes = res as string[];

        config = LibProcessor.GetConfigConstantByCode("force_cant_be_applied_classes");
        res = GetConstantValue(config);
        force_cant_be_applied_classes = res as string[];

        config = LibProcessor.GetConfigConstantByCode("gc_tv");
        res = GetConstantValue(config);
        gc_tv = (res != null) ? (int)res : gc_tv;

        config = LibProcessor.GetConfigConstantByCode("asteroid_change_base_period");
        res = GetConstantValue(config);
        // A configured 0 is a real value and replaces 172800; only a null result keeps the
        // default.
        asteroid_change_base_period = (res != null) ? (int)res : asteroid_change_base_period;

        config = LibProcessor.GetConfigConstantByCode("edit_mode_props_builder");
        res = GetConstantValue(config);
        edit_mode_props_builder = (res != null) ? (int)res : edit_mode_props_builder;

        config = LibProcessor.GetConfigConstantByCode("unit_dmg_return_time");
        res = GetConstantValue(config);
        unit_dmg_return_time = (res != null) ? (int)res : unit_dmg_return_time;

        config = LibProcessor.GetConfigConstantByCode("unit_dmg_max_dist");
        res = GetConstantValue(config);
        unit_dmg_max_dist = (res != null) ? (int)res : unit_dmg_max_dist;

        config = LibProcessor.GetConfigConstantByCode("unit_dmg_offset");
        res = GetConstantValue(config);
        unit_dmg_offset = (res != null) ? (int)res : unit_dmg_offset;

        config = LibProcessor.GetConfigConstantByCode("squad_war_setup");
        res = GetConstantValue(config);
        squad_war_setup = (res != null) ? (int)res : squad_war_setup;

        // String steps test res for null before assigning, so a missing entry keeps the default. A
        // non-null value of another type, such as a boxed 5, makes res as string null and clears
        // the field.
        config = LibProcessor.GetConfigConstantByCode("edit_mode_prop_wl");
        res = GetConstantValue(config);
        if (res != null)
        {
            edit_mode_prop_wl = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("edit_mode_classes_wl");
        res = GetConstantValue(config);
        if (res != null)
        {
            edit_mode_classes_wl = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("edit_mode_actions_wl");
        res = GetConstantValue(config);
        if (res != null)
        {
            edit_mode_actions_wl = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("left_outer_border");
        res = GetConstantValue(config);
        left_outer_border = (res != null) ? (int)res : left_outer_border;

        config = LibProcessor.GetConfigConstantByCode("map_bottom_corner_y_coord");
        res = GetConstantValue(config);
        map_bottom_corner_y_coord = (res != null) ? (int)res : map_bottom_corner_y_coord;

        // The corner values and map_bottom_corner_y_coord are loaded one by one with no
        // cross-check. Configuring only one of them can shift its edge relative to the others.
        config = LibProcessor.GetConfigConstantByCode("left_top_corner_y_coord");
        res = GetConstantValue(config);
        left_top_corner_y_coord = (res != null) ? (int)res : left_top_corner_y_coord;

        config = LibProcessor.GetConfigConstantByCode("left_top_corner_plus_map_size_div_2");
        res = GetConstantValue(config);
        left_top_corner_plus_map_size_div_2 = (res != null) ? (int)res : left_top_corner_plus_map_size_div_2;

        config = LibProcessor.GetConfigConstantByCode("math_test_need_in");
        res = GetConstantValue(config);
        math_test_need_in = (res != null) ? (int)res : math_test_need_in;

        // Requested under the camelCase code that matches the field's camelCase name.
        config = LibProcessor.GetConfigConstantByCode("rightBottomCornerClosed2X");
        res = GetConstantValue(config);
        rightBottomCornerClosed2X = (res != null) ? (int)res : rightBottomCornerClosed2X;

        // The loaded string is stored unparsed. A malformed triple only shows when something turns
        // it into numbers, and through ConvertStringToVector it would become zeros.
        config = LibProcessor.GetConfigConstantByCode("shadow_light_rotation");
        res = GetConstantValue(config);
        if (res != null)
        {
            shadow_light_rotation = res as string;
        }

        // Defaults are 1 for defenders and 2 for attackers, and each can be overridden alone.
        config = LibProcessor.GetConfigConstantByCode("range_increase_defender_units");
        res = GetConstantValue(config);
        range_increase_defender_units = (res != null) ? (int)res : range_increase_defender_units;

        config = LibProcessor.GetConfigConstantByCode("range_increase_attacker_units");
        res = GetConstantValue(config);
        range_increase_attacker_units = (res != null) ? (int)res : range_increase_attacker_units;

        config = LibProcessor.GetConfigConstantByCode("resources_in_cc");
        res = GetConstantValue(config);
        resources_in_cc = (res != null) ? (int)res : resources_in_cc;
        
        config = LibProcessor.GetConfigConstantByCode("show_defender_buffs");
        res = GetConstantValue(config);
        show_defender_buffs = (res != null) ? (int)res : show_defender_buffs;
        
        // squad_war_members_limit (default 10) is loaded here and squad_max_members (default 25)
        // much later, and the two are never compared.
        config = LibProcessor.GetConfigConstantByCode("squad_war_members_limit");
        res = GetConstantValue(config);
        squad_war_members_limit = (res != null) ? (int)res : squad_war_members_limit;
        
        config = LibProcessor.GetConfigConstantByCode("squadwar_search_period");
        res = GetConstantValue(config);
        squadwar_search_period = (res != null) ? (int)res : squadwar_search_period;

        // The win, loss and tie percentages load in that order, each falling back to its own
        // default.
        config = LibProcessor.GetConfigConstantByCode("squadwar_won_percent");
        res = GetConstantValue(config);
        squadwar_won_percent = (res != null) ? (int)res : squadwar_won_percent;

        config = LibProcessor.GetConfigConstantByCode("squadwar_lost_percent");
        res = GetConstantValue(config);
        squadwar_lost_percent = (res != null) ? (int)res : squadwar_lost_percent;

        config = LibProcessor.GetConfigConstantByCode("squadwar_tie_percent");
        res = GetConstantValue(config);
        squadwar_tie_percent = (res != null) ? (int)res : squadwar_tie_percent;

        // The twelve asteroid positions load in index order from 0 to 11. Each can be overridden
        // alone, leaving the rest at their defaults.
        config = LibProcessor.GetConfigConstantByCode("asteroid_0");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_0 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_1");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_1 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_2");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_2 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_3");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_3 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_4");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_4 = res as string;
        }
        
        config = LibProcessor.GetConfigConstantByCode("asteroid_5");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_5 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_6");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_6 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_7");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_7 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_8");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_8 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_9");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_9 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_10");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_10 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("asteroid_11");
        res = GetConstantValue(config);
        if (res != null)
        {
            asteroid_11 = res as string;
        }

        // Defaults to 60 and is stored unchecked, so a configured 0 or negative length is kept as
        // is.
        config = LibProcessor.GetConfigConstantByCode("squad_message_from_commander_max_length");
        res = GetConstantValue(config);
        squad_message_from_commander_max_length = (res != null) ? (int)res : squad_message_from_commander_max_length;

        config = LibProcessor.GetConfigConstantByCode("squad_war_max_attacks_count");
        res = GetConstantValue(config);
        squad_war_max_attacks_count = (res != null) ? (int)res : squad_war_max_attacks_count;

        config = LibProcessor.GetConfigConstantByCode("check_subscriptions");
        res = GetConstantValue(config);
        check_subscriptions = (res != null) ? (int)res : check_subscriptions;

        // The three campaign timing values default to 1000, 3500 and 100 and are loaded one by
        // one.
        config = LibProcessor.GetConfigConstantByCode("campaign_squad_units_deploy_interval");
        res = GetConstantValue(config);
        campaign_squad_units_deploy_interval = (res != null) ? (int)res : campaign_squad_units_deploy_interval;

        config = LibProcessor.GetConfigConstantByCode("skip_tutor_on_start");
        res = GetConstantValue(config);
        skip_tutor_on_start = (res != null) ? (int)res : skip_tutor_on_start;

        config = LibProcessor.GetConfigConstantByCode("campaign_defence_capsule_deploy_delay");
        res = GetConstantValue(config);
        campaign_defence_capsule_deploy_delay = (res != null) ? (int)res : campaign_defence_capsule_deploy_delay;

        config = LibProcessor.GetConfigConstantByCode("campaign_defence_deploy_interval");
        res = GetConstantValue(config);
        campaign_defence_deploy_interval = (res != null) ? (int)res : campaign_defence_deploy_interval;

        config = LibProcessor.GetConfigConstantByCode("streaming_pause_wait_interval");
        res = GetConstantValue(config);
        streaming_pause_wait_interval = (res != null) ? (int)res : streaming_pause_wait_interval;

        // Flag-like integers such as hero_control and remove_units_enable are stored as loaded, so
        // a 2 or -1 from configuration is kept as it is.
        config = LibProcessor.GetConfigConstantByCode("hero_control");
        res = GetConstantValue(config);
        hero_control = (res != null) ? (int)res : hero_control;

        config = LibProcessor.GetConfigConstantByCode("remove_units_enable");
        res = GetConstantValue(config);
        remove_units_enable = (res != null) ? (int)res : remove_units_enable;
        
        config = LibProcessor.GetConfigConstantByCode("jim_call_delay");
        res = GetConstantValue(config);
        jim_call_delay = (res != null) ? (int)res : jim_call_delay;

        config = LibProcessor.GetConfigConstantByCode("allow_save_editor_state");
        res = GetConstantValue(config);
        allow_save_editor_state = (res != null) ? (int)res : allow_save_editor_state;
        
        config = LibProcessor.GetConfigConstantByCode("include_ai8_fixes");
        res = GetConstantValue(config);
        include_ai8_fixes = (res != null) ? (int)res : include_ai8_fixes;

        config = LibProcessor.GetConfigConstantByCode("buffs_round");
        res = GetConstantValue(config);
        buffs_round = (res != null) ? (int)res : buffs_round;

        config = LibProcessor.GetConfigConstantByCode("min_cc_lvl_base_edit");
        res = GetConstantValue(config);
        min_cc_lvl_base_edit = (res != null) ? (int)res : min_cc_lvl_base_edit;

        config = LibProcessor.GetConfigConstantByCode("enable_gpgs");
        res = GetConstantValue(config);
        enable_gpgs = (res != null) ? (int)res : enable_gpgs;
        
        // Defaults to 7. Like the other level thresholds, it is not compared with
        // battle_min_cc_lvl or min_cc_lvl_base_edit.
        config = LibProcessor.GetConfigConstantByCode("gold_ore_storage_cc_level");
        res = GetConstantValue(config);
        gold_ore_storage_cc_level = (res != null) ? (int)res : gold_ore_storage_cc_level;

        config = LibProcessor.GetConfigConstantByCode("battle_collect_no_limit");
        res = GetConstantValue(config);
        battle_collect_no_limit = (res != null) ? (int)res : battle_collect_no_limit;
        
        // The three rates default to 1, 1 and 60 and are loaded independently.
        config = LibProcessor.GetConfigConstantByCode("minerals_spice_rate");
        res = GetConstantValue(config);
        minerals_spice_rate = (res != null) ? (int)res : minerals_spice_rate;

        config = LibProcessor.GetConfigConstantByCode("uranium_spice_rate");
        res = GetConstantValue(config);
        uranium_spice_rate = (res != null) ? (int)res : uranium_spice_rate;

        config = LibProcessor.GetConfigConstantByCode("gold_ore_spice_rate");
        res = GetConstantValue(config);
        gold_ore_spice_rate = (res != null) ? (int)res : gold_ore_spice_rate;

        config = LibProcessor.GetConfigConstantByCode("flyby_time");
        res = GetConstantValue(config);
        flyby_time = (res != null) ? (int)res : flyby_time;

        // The flyby positions are stored as text. "0/0/0" parses to the zero vector, the same
        // result ConvertStringToVector gives for bad input, so the Vector3 alone cannot tell the
        // two apart.
        config = LibProcessor.GetConfigConstantByCode("flyby_drag_control_start_pos");
        res = GetConstantValue(config);
        if (res != null)
        {
            flyby_drag_control_start_pos = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("flyby_maincamera_start_pos");
        res = GetConstantValue(config);
        if (res != null)
        {
            flyby_maincamera_start_pos = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("flyby_maincamera_end_pos");
        res = GetConstantValue(config);
        if (res != null)
        {
            flyby_maincamera_end_pos = res as string;
        }

        // The splash values have no initializer, so each stays 0 when configuration has nothing
        // for it.
        config = LibProcessor.GetConfigConstantByCode("splash_air_strike");
        res = GetConstantValue(config);
        splash_air_strike = (res != null) ? (int)res : splash_air_strike;

        config = LibProcessor.GetConfigConstantByCode("splash_air_spot");
        res = GetConstantValue(config);
        splash_air_spot = (res != null) ? (int)res : splash_air_spot;

        config = LibProcessor.GetConfigConstantByCode("zoom_send_interval");
        res = GetConstantValue(config);
        zoom_send_interval = (res != null) ? (int)res : zoom_send_interval;

        config = LibProcessor.GetConfigConstantByCode("smooth_units_distribution");
        res = GetConstantValue(config);
        smooth_units_distribution = (res != null) ? (int)res : smooth_units_distribution;

        config = LibProcessor.GetConfigConstantByCode("loot_version");
        res = GetConstantValue(config);
        loot_version = (res != null) ? (int)res : loot_version;
        
        config = LibProcessor.GetConfigConstantByCode("show_crystal_in_battle");
        res = GetConstantValue(config);
        show_crystal_in_battle = (res != null) ? (int)res : show_crystal_in_battle;

        config = LibProcessor.GetConfigConstantByCode("factory_min_width");
        res = GetConstantValue(config);
        factory_min_width = (res != null) ? (int)res : factory_min_width;

        // units_creation_delay_end is loaded before units_creation_delay. With defaults, the end
        // value 2 is twice the start value 1, and the loader keeps no relation between them.
        config = LibProcessor.GetConfigConstantByCode("units_creation_delay_end");
        res = GetConstantValue(config);
        units_creation_delay_end = (res != null) ? (int)res : units_creation_delay_end;

        config = LibProcessor.GetConfigConstantByCode("units_creation_delay");
        res = GetConstantValue(config);
        units_creation_delay = (res != null) ? (int)res : units_creation_delay;

        // Builder ship placement strings: builder_ship_dest_offset "0/4/0" gives (0, 4, 0), and
        // builder_ship_dest_rot "0/90/0" gives (0, 90, 0).
        config = LibProcessor.GetConfigConstantByCode("builder_ship_start_coord");
        res = GetConstantValue(config);
        if (res != null)
        {
            builder_ship_start_coord = res as string;
        }
               
        config = LibProcessor.GetConfigConstantByCode("builder_ship_dest_offset");
        res = GetConstantValue(config);
        if (res != null)
        {
            builder_ship_dest_offset = res as string;
        }
        
        config = LibProcessor.GetConfigConstantByCode("builder_ship_dest_rot");
        res = GetConstantValue(config);
        if (res != null)
        {
            builder_ship_dest_rot = res as string;
        }

        // Parsed with defaults, battle_ship_start_coord "42/10/-24" and battle_ship_dest_coord
        // "35/7/-19" differ by (-7, -3, 5).
        config = LibProcessor.GetConfigConstantByCode("battle_ship_start_coord");
        res = GetConstantValue(config);
        if (res != null)
        {
            battle_ship_start_coord = res as string;
        }
        
        config = LibProcessor.GetConfigConstantByCode("battle_ship_dest_coord");
        res = GetConstantValue(config);
        if (res != null)
        {
            battle_ship_dest_coord = res as string;
        }
        
        config = LibProcessor.GetConfigConstantByCode("battle_ship_dest_rot");
        res = GetConstantValue(config);
        if (res != null)
        {
            battle_ship_dest_rot = res as string;
        }

        // The end-of-battle defaults parse to (-103, 55, 51) for the position and (342, 297, 338)
        // for the rotation.
        config = LibProcessor.GetConfigConstantByCode("battle_end_ship_dest_coord");
        res = GetConstantValue(config);
        if (res != null)
        {
            battle_end_ship_dest_coord = res as string;
        }
        
        config = LibProcessor.GetConfigConstantByCode("battle_end_ship_dest_rot");
        res = GetConstantValue(config);
        if (res != null)
        {
            battle_end_ship_dest_rot = res as string;
        }

        // If configuration has no array here, attack_perks_classes is null afterwards, so readers
        // have to handle null.
        config = LibProcessor.GetConfigConstantByCode("attack_perks_classes");
        res = GetConstantValue(config);
        attack_perks_classes = res as string[];
        
        config = LibProcessor.GetConfigConstantByCode("perks_deploy_cooldown");
        res = GetConstantValue(config);
        perks_deploy_cooldown = (res != null) ? (int)res : perks_deploy_cooldown;
        
        // The default "0/3/-8" parses to (0, 3, -8).
        config = LibProcessor.GetConfigConstantByCode("research_center_bbl_offset");
        res = GetConstantValue(config);
        if (res != null)
        {
            research_center_bbl_offset = res as string;
        }

        // Replaced whole when configured. The loader does not check for a {0} placeholder.
        config = LibProcessor.GetConfigConstantByCode("flags_pics_path_format");
        res = GetConstantValue(config);
        if (res != null)
        {
            flags_pics_path_format = res as string;
        }
        
        // The chat and squad text limits load in declaration order, each keeping its default when
        // missing.
        config = LibProcessor.GetConfigConstantByCode("squad_max_members");
        res = GetConstantValue(config);
        squad_max_members = (res != null) ? (int)res : squad_max_members;

        config = LibProcessor.GetConfigConstantByCode("chat_max_messages");
        res = GetConstantValue(config);
        chat_max_messages = (res != null) ? (int)res : chat_max_messages;

        config = LibProcessor.GetConfigConstantByCode("global_chat_max_messages");
        res = GetConstantValue(config);
        global_chat_max_messages = (res != null) ? (int)res : global_chat_max_messages;

        config = LibProcessor.GetConfigConstantByCode("chat_message_max_chars");
        res = GetConstantValue(config);
        chat_message_max_chars = (res != null) ? (int)res : chat_message_max_chars;

        config = LibProcessor.GetConfigConstantByCode("full_screen_chat_message_max_chars");
        res = GetConstantValue(config);
        full_screen_chat_message_max_chars = (res != null) ? (int)res : full_screen_chat_message_max_chars;

        config = LibProcessor.GetConfigConstantByCode("squad_name_max_chars");
        res = GetConstantValue(config);
        squad_name_max_chars = (res != null) ? (int)res : squad_name_max_chars;

        config = LibProcessor.GetConfigConstantByCode("squad_name_min_chars");
        res = GetConstantValue(config);
        squad_name_min_chars = (res != null) ? (int)res : squad_name_min_chars;

        config = LibProcessor.GetConfigConstantByCode("squad_description_max_chars");
        res = GetConstantValue(config);
        squad_description_max_chars = (res != null) ? (int)res : squad_description_max_chars;

        // The thirteen color arrays load back to back. Each is set on its own, so some can be null
        // while others are loaded.
        config = LibProcessor.GetConfigConstantByCode("squad_badge_colors");
        res = GetConstantValue(config);
        squad_badge_colors = res as string[];

        config = LibProcessor.GetConfigConstantByCode("squad_badge_back_colors");
        res = GetConstantValue(config);
        squad_badge_back_colors = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color1");
        res = GetConstantValue(config);
        color1 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color2");
        res = GetConstantValue(config);
        color2 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color3");
        res = GetConstantValue(config);
        color3 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color4");
        res = GetConstantValue(config);
        color4 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color5");
        res = GetConstantValue(config);
        color5 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color6");
        res = GetConstantValue(config);
        color6 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color7");
        res = GetConstantValue(config);
        color7 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color8");
        res = GetConstantValue(config);
        color8 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color9");
        res = GetConstantValue(config);
        color9 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color10");
        res = GetConstantValue(config);
        color10 = res as string[];

        config = LibProcessor.GetConfigConstantByCode("color11");
        res = GetConstantValue(config);
        color11 = res as string[];

        // The three badge part arrays follow the same rule and become null when nothing
        // array-shaped comes back.
        config = LibProcessor.GetConfigConstantByCode("squad_badge_backs");
        res = GetConstantValue(config);
        squad_badge_backs = res as string[];

        config = LibProcessor.GetConfigConstantByCode("squad_badge_decors");
        res = GetConstantValue(config);
        squad_badge_decors = res as string[];

        config = LibProcessor.GetConfigConstantByCode("squad_badge_images");
        res = GetConstantValue(config);
        squad_badge_images = res as string[];

        // Each name field falls back to its compiled default, which matches the code it is loaded
        // under. back_3, for example, stays "back_3" unless configuration supplies another string.
        config = LibProcessor.GetConfigConstantByCode("back_1");
        res = GetConstantValue(config);
        if (res != null)
        {
            back_1 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("back_2");
        res = GetConstantValue(config);
        if (res != null)
        {
            back_2 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("back_3");
        res = GetConstantValue(config);
        if (res != null)
        {
            back_3 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("back_4");
        res = GetConstantValue(config);
        if (res != null)
        {
            back_4 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("back_5");
        res = GetConstantValue(config);
        if (res != null)
        {
            back_5 = res as string;
        }

        // image_1 to image_12 and image_14 load in order, with no image_13 request.
        config = LibProcessor.GetConfigConstantByCode("image_1");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_1 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_2");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_2 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_3");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_3 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_4");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_4 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_5");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_5 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_6");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_6 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_7");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_7 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_8");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_8 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_9");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_9 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_10");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_10 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_11");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_11 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_12");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_12 = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("image_14");
        res = GetConstantValue(config);
        if (res != null)
        {
            image_14 = res as string;
        }

        // The four badge scale values default to 40, 40, 60 and 100.
        config = LibProcessor.GetConfigConstantByCode("badge_scroll_scale");
        res = GetConstantValue(config);
        badge_scroll_scale = (res != null) ? (int)res : badge_scroll_scale;

        config = LibProcessor.GetConfigConstantByCode("badge_progress_scale");
        res = GetConstantValue(config);
        badge_progress_scale = (res != null) ? (int)res : badge_progress_scale;

        config = LibProcessor.GetConfigConstantByCode("badge_progress_icon_only_scale");
        res = GetConstantValue(config);
        badge_progress_icon_only_scale = (res != null) ? (int)res : badge_progress_icon_only_scale;
        
        config = LibProcessor.GetConfigConstantByCode("badge_inbox_scale");
        res = GetConstantValue(config);
        badge_inbox_scale = (res != null) ? (int)res : badge_inbox_scale;


        // Both donate limits default to 5 and load separately, so configuration can make them
        // differ.
        config = LibProcessor.GetConfigConstantByCode("one_user_donate_limit");
        res = GetConstantValue(config);
        one_user_donate_limit = (res != null) ? (int)res : one_user_donate_limit;

        config = LibProcessor.GetConfigConstantByCode("one_user_donate_limit_squadwar");
        res = GetConstantValue(config);
        one_user_donate_limit_squadwar = (res != null) ? (int)res : one_user_donate_limit_squadwar;

        config = LibProcessor.GetConfigConstantByCode("lag_monitor_enabled");
        res = GetConstantValue(config);
        lag_monitor_enabled = (res != null) ? (int)res : lag_monitor_enabled;

        config = LibProcessor.GetConfigConstantByCode("lag_monitor_interval");
        res = GetConstantValue(config);
        lag_monitor_interval = (res != null) ? (int)res : lag_monitor_interval;

        // retreat_time (7000), battle_time (180000) and max_retreat_interval (1000) load one after
        // another without cross-checks.
        config = LibProcessor.GetConfigConstantByCode("retreat_time");
        res = GetConstantValue(config);
        retreat_time = (res != null) ? (int)res : retreat_time;

        config = LibProcessor.GetConfigConstantByCode("battle_time");
        res = GetConstantValue(config);
        battle_time = (res != null) ? (int)res : battle_time;

        config = LibProcessor.GetConfigConstantByCode("max_retreat_interval");
        res = GetConstantValue(config);
        max_retreat_interval = (res != null) ? (int)res : max_retreat_interval;

        config = LibProcessor.GetConfigConstantByCode("battle_min_cc_lvl");
        res = GetConstantValue(config);
        battle_min_cc_lvl = (res != null) ? (int)res : battle_min_cc_lvl;

        config = LibProcessor.GetConfigConstantByCode("squad_build_code");
        res = GetConstantValue(config);
        squad_build_code = (res != null) ? (int)res : squad_build_code;

        config = LibProcessor.GetConfigConstantByCode("badge_battle_widget_scale");
        res = GetConstantValue(config);
        badge_battle_widget_scale = (res != null) ? (int)res : badge_battle_widget_scale;

        config = LibProcessor.GetConfigConstantByCode("chicken_bots_orange_weight");
        res = GetConstantValue(config);
        chicken_bots_orange_weight = (res != null) ? (int)res : chicken_bots_orange_weight;

        // Defaults to 190 when configuration gives nothing.
        config = LibProcessor.GetConfigConstantByCode("expected_server_lock_time_on_pause");
        res = GetConstantValue(config);
        expected_server_lock_time_on_pause = (res != null) ? (int)res : expected_server_lock_time_on_pause;
        
        config = LibProcessor.GetConfigConstantByCode("collect_boost_amp");
        res = GetConstantValue(config);
        collect_boost_amp = (res != null) ? (int)res : collect_boost_amp;
        
        // Both language lists become null when missing, so a reader cannot tell a missing list
        // from a value that failed the as string[] cast.
        config = LibProcessor.GetConfigConstantByCode("supported_languages");
        res = GetConstantValue(config);
        supported_languages = res as string[];

        config = LibProcessor.GetConfigConstantByCode("supported_languages_wsa");
        res = GetConstantValue(config);
        supported_languages_wsa = res as string[];

        // Defaults to 60, and a configured 0 replaces it like any other integer.
        config = LibProcessor.GetConfigConstantByCode("webplayer_pushes_generation_interval_sec");
        res = GetConstantValue(config);
        webplayer_pushes_generation_interval_sec = (res != null) ? (int)res : webplayer_pushes_generation_interval_sec;
        
        // Both endpoints keep their compiled defaults unless configuration supplies a string. A
        // non-string value clears them to null.
        config = LibProcessor.GetConfigConstantByCode("webplayer_pushes_generation_pushes_endpoint");
        res = GetConstantValue(config);
        if(res != null)
        {
            webplayer_pushes_generation_pushes_endpoint = res as string;
        }
        
        config = LibProcessor.GetConfigConstantByCode("webplayer_pushes_generation_pushes_endpoint_stage");
        res = GetConstantValue(config);
        if(res != null)
        {
            webplayer_pushes_generation_pushes_endpoint_stage = res as string;
        }
        
        config = LibProcessor.GetConfigConstantByCode("badge_dbl_deploy_widget_scale");
        res = GetConstantValue(config);
        badge_dbl_deploy_widget_scale = (res != null) ? (int)res : badge_dbl_deploy_widget_scale;
        
        config = LibProcessor.GetConfigConstantByCode("badge_single_deploy_widget_scale");
        res = GetConstantValue(config);
        badge_single_deploy_widget_scale = (res != null) ? (int)res : badge_single_deploy_widget_scale;

        // Defaults to 50.
        config = LibProcessor.GetConfigConstantByCode("number_of_cached_friends_pictures");
        res = GetConstantValue(config);
        number_of_cached_friends_pictures = (res != null) ? (int)res : number_of_cached_friends_pictures;
        
        // Requested under the spelling "persent", which has to stay in step with the field name.
        config = LibProcessor.GetConfigConstantByCode("shadow_strength_in_persent");
        res = GetConstantValue(config);
        shadow_strength_in_persent = (res != null) ? (int)res : shadow_strength_in_persent;
        
        config = LibProcessor.GetConfigConstantByCode("bombs_damage_reduction_coeff");
        res = GetConstantValue(config);
        bombs_damage_reduction_coeff = (res != null) ? (int)res : bombs_damage_reduction_coeff;
        
        config = LibProcessor.GetConfigConstantByCode("tutor_version");
        res = GetConstantValue(config);
        tutor_version = (res != null) ? (int)res : tutor_version;

        config = LibProcessor.GetConfigConstantByCode("badge_single_deploy_perk_scale");
        res = GetConstantValue(config);
        badge_single_deploy_perk_scale = (res != null) ? (int)res : badge_single_deploy_perk_scale;

        config = LibProcessor.GetConfigConstantByCode("badge_default_back_name");
        res = GetConstantValue(config);
        if (res != null)
        {
            badge_default_back_name = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("badge_dbl_deploy_perk_scale");
        res = GetConstantValue(config);
        badge_dbl_deploy_perk_scale = (res != null) ? (int)res : badge_dbl_deploy_perk_scale;

        // Both default colors are plain integers and load with the same unbox rule as the others.
        config = LibProcessor.GetConfigConstantByCode("badge_default_icon_color");
        res = GetConstantValue(config);
        badge_default_icon_color = (res != null) ? (int)res : badge_default_icon_color;

        config = LibProcessor.GetConfigConstantByCode("badge_default_back_color");
        res = GetConstantValue(config);
        badge_default_back_color = (res != null) ? (int)res : badge_default_back_color;

        // Loaded separately from image_7, so the default icon name and the image_7 field can
        // diverge once either one is configured.
        config = LibProcessor.GetConfigConstantByCode("badge_default_icon_name");
        res = GetConstantValue(config);
        if (res != null)
        {
            badge_default_icon_name = res as string;
        }
        
        // Requested under the "bage" spelling that the field uses.
        config = LibProcessor.GetConfigConstantByCode("pirate_bage_icon_name");
        res = GetConstantValue(config);
        if (res != null)
        {
            pirate_bage_icon_name = res as string;
        }
        
        // The crystal delays default to 4 and 7 and are not compared.
        config = LibProcessor.GetConfigConstantByCode("crystal_drop_delay");
        res = GetConstantValue(config);
        crystal_drop_delay = (res != null) ? (int)res : crystal_drop_delay;

        config = LibProcessor.GetConfigConstantByCode("crystal_bubble_delay");
        res = GetConstantValue(config);
        crystal_bubble_delay = (res != null) ? (int)res : crystal_bubble_delay;
        
        // gc_invite_all defaults to 1. gc_invite_friends_number has no initializer and so defaults
        // to 0.
        config = LibProcessor.GetConfigConstantByCode("gc_invite_all");
        res = GetConstantValue(config);
        gc_invite_all = (res != null) ? (int)res : gc_invite_all;

        config = LibProcessor.GetConfigConstantByCode("gc_invite_friends_number");
        res = GetConstantValue(config);
        gc_invite_friends_number = (res != null) ? (int)res : gc_invite_friends_number;

        // Another array step, so a missing entry leaves fb_messages_quests null.
        config = LibProcessor.GetConfigConstantByCode("fb_messages_quests");
        res = GetConstantValue(config);
        fb_messages_quests = res as string[];
        
        config = LibProcessor.GetConfigConstantByCode("mouse_move_control");
        res = GetConstantValue(config);
        mouse_move_control = (res != null) ? (int)res : mouse_move_control;

        config = LibProcessor.GetConfigConstantByCode("high_perfomance_scale_factor");
        res = GetConstantValue(config);
        high_perfomance_scale_factor = (res != null) ? (int)res : high_perfomance_scale_factor;

        // The height percentages default to 70 and 100. The loader accepts a start above the end.
        config = LibProcessor.GetConfigConstantByCode("height_start_percent");
        res = GetConstantValue(config);
        height_start_percent = (res != null) ? (int)res : height_start_percent;

        config = LibProcessor.GetConfigConstantByCode("height_end_percent");
        res = GetConstantValue(config);
        height_end_percent = (res != null) ? (int)res : height_end_percent;
        
        config = LibProcessor.GetConfigConstantByCode("min_disk_space");
        res = GetConstantValue(config);
        min_disk_space = (res != null) ? (int)res : min_disk_space;
        
        // The four replay tolerances load independently, each keeping its default when missing.
        config = LibProcessor.GetConfigConstantByCode("check_replay_resources_allowed_difference");
        res = GetConstantValue(config);
        check_replay_resources_allowed_difference = (res != null) ? (int)res : check_replay_resources_allowed_difference;
        
        config = LibProcessor.GetConfigConstantByCode("check_replay_gold_ore_allowed_difference");
        res = GetConstantValue(config);
        check_replay_gold_ore_allowed_difference = (res != null) ? (int)res : check_replay_gold_ore_allowed_difference;
        
        config = LibProcessor.GetConfigConstantByCode("check_replay_lost_units_allowed_difference");
        res = GetConstantValue(config);
        check_replay_lost_units_allowed_difference = (res != null) ? (int)res : check_replay_lost_units_allowed_difference;
        
        config = LibProcessor.GetConfigConstantByCode("check_replay_need_world_allowed_delay_sec");
        res = GetConstantValue(config);
        check_replay_need_world_allowed_delay_sec = (res != null) ? (int)res : check_replay_need_world_allowed_delay_sec;
        
        config = LibProcessor.GetConfigConstantByCode("min_hero_level_to_get_ability");
        res = GetConstantValue(config);
        min_hero_level_to_get_ability = (res != null) ? (int)res : min_hero_level_to_get_ability;
        
        // The three reconnect values are loaded with no check that the interval stays below the
        // maximum.
        config = LibProcessor.GetConfigConstantByCode("smartfox_reconnect_interval_seconds");
        res = GetConstantValue(config);
        smartfox_reconnect_interval_seconds = (res != null) ? (int)res : smartfox_reconnect_interval_seconds;
        
        config = LibProcessor.GetConfigConstantByCode("smartfox_reconnect_max_interval_seconds");
        res = GetConstantValue(config);
        smartfox_reconnect_max_interval_seconds = (res != null) ? (int)res : smartfox_reconnect_max_interval_seconds;
        
        config = LibProcessor.GetConfigConstantByCode("smartfox_reconnect_multiplication_coef");
        res = GetConstantValue(config);
        smartfox_reconnect_multiplication_coef = (res != null) ? (int)res : smartfox_reconnect_multiplication_coef;
        
        config = LibProcessor.GetConfigConstantByCode("show_pause_button_in_replay");
        res = GetConstantValue(config);
        show_pause_button_in_replay = (res != null) ? (int)res : show_pause_button_in_replay;
        
        config = LibProcessor.GetConfigConstantByCode("wp8_save_screen_correction_coefs_to_player_prefs");
        res = GetConstantValue(config);
        wp8_save_screen_correction_coefs_to_player_prefs = (res != null) ? (int)res : wp8_save_screen_correction_coefs_to_player_prefs;
        
        config = LibProcessor.GetConfigConstantByCode("outback_height_percent");
        res = GetConstantValue(config);
        outback_height_percent = (res != null) ? (int)res : outback_height_percent;
        
        config = LibProcessor.GetConfigConstantByCode("min_cc_level_to_view_earn_redmin_button");
        res = GetConstantValue(config);
        min_cc_level_to_view_earn_redmin_button = (res != null) ? (int)res : min_cc_level_to_view_earn_redmin_button;
        
        config = LibProcessor.GetConfigConstantByCode("smartfox_can_connect_min_cc_level");
        res = GetConstantValue(config);
        smartfox_can_connect_min_cc_level = (res != null) ? (int)res : smartfox_can_connect_min_cc_level;
        
        // The mobile and canvas check intervals default to 100 and 1.
        config = LibProcessor.GetConfigConstantByCode("is_over_gui_check_interval_mobile_mc");
        res = GetConstantValue(config);
        is_over_gui_check_interval_mobile_mc = (res != null) ? (int)res : is_over_gui_check_interval_mobile_mc;
        
        config = LibProcessor.GetConfigConstantByCode("is_over_gui_check_interval_canvas_mc");
        res = GetConstantValue(config);
        is_over_gui_check_interval_canvas_mc = (res != null) ? (int)res : is_over_gui_check_interval_canvas_mc;

        // The night push settings default to sound and vibration flags of 1 and a window from 0 to
        // 8. The loader accepts any integers, including a start after the end.
        config = LibProcessor.GetConfigConstantByCode("push_disable_sound_at_night");
        res = GetConstantValue(config);
        push_disable_sound_at_night = (res != null) ? (int)res : push_disable_sound_at_night;

        config = LibProcessor.GetConfigConstantByCode("push_disable_vibration_at_night");
        res = GetConstantValue(config);
        push_disable_vibration_at_night = (res != null) ? (int)res : push_disable_vibration_at_night;

        config = LibProcessor.GetConfigConstantByCode("push_night_local_start");
        res = GetConstantValue(config);
        push_night_local_start = (res != null) ? (int)res : push_night_local_start;

        config = LibProcessor.GetConfigConstantByCode("push_night_local_end");
        res = GetConstantValue(config);
        push_night_local_end = (res != null) ? (int)res : push_night_local_end;

        // Defaults are 30 and 60. Nothing keeps the second count above the first.
        config = LibProcessor.GetConfigConstantByCode("first_war_exp_stars_count");
        res = GetConstantValue(config);
        first_war_exp_stars_count = (res != null) ? (int)res : first_war_exp_stars_count;

        config = LibProcessor.GetConfigConstantByCode("second_war_exp_stars_count");
        res = GetConstantValue(config);
        second_war_exp_stars_count = (res != null) ? (int)res : second_war_exp_stars_count;

        config = LibProcessor.GetConfigConstantByCode("buffs_cap");
        res = GetConstantValue(config);
        buffs_cap = (res != null) ? (int)res : buffs_cap;

        config = LibProcessor.GetConfigConstantByCode("show_squads_level");
        res = GetConstantValue(config);
        show_squads_level = (res != null) ? (int)res : show_squads_level;

        // Keeps its default unless configuration supplies a value; a non-string value clears it to
        // null.
        config = LibProcessor.GetConfigConstantByCode("custom_support_url");
        res = GetConstantValue(config);
        if (res != null)
        {
            custom_support_url = res as string;
        }

        config = LibProcessor.GetConfigConstantByCode("enable_favorite_squads");
        res = GetConstantValue(config);
        enable_favorite_squads = (res != null) ? (int)res : enable_favorite_squads;

        config = LibProcessor.GetConfigConstantByCode("enable_campaign_stars_progress_slider");
        res = GetConstantValue(config);
        enable_campaign_stars_progress_slider = (res != null) ? (int)res : enable_campaign_stars_progress_slider;


        // Defaults to 0 and is stored as loaded.
        config = LibProcessor.GetConfigConstantByCode("hijack_battle_time_in_ticks");
        res = GetConstantValue(config);
        hijack_battle_time_in_ticks = (res != null) ? (int)res : hijack_battle_time_in_ticks;

        config = LibProcessor.GetConfigConstantByCode("star_bonus_period");
        res = GetConstantValue(config);
        star_bonus_period = (res != null) ? (int)res : star_bonus_period;
        
        // Both default to 0, and the loader does not check that the minimum stays below the
        // maximum.
        config = LibProcessor.GetConfigConstantByCode("video_ads_redmins_min");
        res = GetConstantValue(config);
        video_ads_redmins_min = (res != null) ? (int)res : video_ads_redmins_min;

        config = LibProcessor.GetConfigConstantByCode("video_ads_redmins_max");
        res = GetConstantValue(config);
        video_ads_redmins_max = (res != null) ? (int)res : video_ads_redmins_max;

        config = LibProcessor.GetConfigConstantByCode("show_disconnect_icon");
        res = GetConstantValue(config);
        show_disconnect_icon = (res != null) ? (int)res : show_disconnect_icon;

        config = LibProcessor.GetConfigConstantByCode("show_lost_donate_requests_buttons");
        res = GetConstantValue(config);
        show_lost_donate_requests_buttons = (res != null) ? (int)res : show_lost_donate_requests_buttons;

        config = LibProcessor.GetConfigConstantByCode("show_chat_scroll_up_down_buttons");
        res = GetConstantValue(config);
        show_chat_scroll_up_down_buttons = (res != null) ? (int)res : show_chat_scroll_up_down_buttons;
        
        config = LibProcessor.GetConfigConstantByCode("support_message_max_chars");
        res = GetConstantValue(config);
        support_message_max_chars = (res != null) ? (int)res : support_message_max_chars;
        
        config = LibProcessor.GetConfigConstantByCode("wsa_particles_reduce_fraction_value");
        res = GetConstantValue(config);
        wsa_particles_reduce_fraction_value = (res != null) ? (int)res : wsa_particles_reduce_fraction_value;
        
        // The final step. When the method gets here without an exception, each field it read
        // reflects configuration wherever a value was found.
        config = LibProcessor.GetConfigConstantByCode("sort_inbox_messages_by_priority");
        res = GetConstantValue(config);
        sort_inbox_messages_by_priority = (res != null) ? (int)res : sort_inbox_messages_by_priority;
    }
}
