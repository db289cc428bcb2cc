/*
 * Routes a modifier name to the member of the same name on LibModifiers.get. The string in method
 * picks the target, and params_, cmd and item are passed through unchanged. Whatever that member
 * returns is returned as is, with no wrapping. Every case follows this one-line pattern, so the
 * only rule kept here is the mapping from label to member. A name with no case reaches the default
 * branch and throws.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class is a wrapper for all modifiers.
/// </summary>
public static class ModifiersCaller
{
  /// <summary>
  /// method is compared with each label by exact, case-sensitive string equality, so "Add" or "add
  /// " will not match "add". cmd and item default to null when omitted and are forwarded as null,
  /// so each target member must accept a missing command or item. The returned dictionary comes
  /// straight from the target, and so may be null if the target returns null.
  /// </summary>
  public static Dictionary<string, object> Call(string method, Dictionary<string, object> params_, Dictionary<string, object> cmd = null, Dictionary<string, object> item = null)
  {
    // The labels are compile-time constants, and duplicates are a compile error, so their order
    // has no effect on which member runs. A new modifier needs both a member on LibModifiers.get
    // and a matching case here. Otherwise Call throws for its name.
    switch (method)
    {
      case "add_object":
        // LibModifiers.get is read on every call rather than cached, so each dispatch uses
        // whatever object that member yields at the moment of the call.
        return LibModifiers.get.add_object(params_, cmd, item);

      case "remove_key":
        return LibModifiers.get.remove_key(params_, cmd, item);

      // The label text must equal the member name character for character. Renaming the member
      // means updating this string and every stored name that refers to it.
      case "get_buff_for_key_class":
        return LibModifiers.get.get_buff_for_key_class(params_, cmd, item);

      case "remove_object":
        return LibModifiers.get.remove_object(params_, cmd, item);

      case "subtract_param":
        return LibModifiers.get.subtract_param(params_, cmd, item);

      case "subtract_length":
        return LibModifiers.get.subtract_length(params_, cmd, item);

      case "apply_battle_results":
        return LibModifiers.get.apply_battle_results(params_, cmd, item);

      // "subtract" and "subtract_param" are separate labels reaching separate members. Matching is
      // whole-string, never by prefix, so one never falls back to the other.
      case "subtract":
        return LibModifiers.get.subtract(params_, cmd, item);
        
      case "check_map_empty":
        return LibModifiers.get.check_map_empty(params_, cmd, item);
        
      case "load_replays":
        return LibModifiers.get.load_replays(params_, cmd, item);

      case "set_process_length":
        return LibModifiers.get.set_process_length(params_, cmd, item);

      case "on_finish":
        return LibModifiers.get.on_finish(params_, cmd, item);

      // The string "update" is just a label here. It goes to the member named update like any
      // other case and has no link to Unity's Update message.
      case "update":
        return LibModifiers.get.update(params_, cmd, item);

      case "add":
        return LibModifiers.get.add(params_, cmd, item);

      case "add_param":
        return LibModifiers.get.add_param(params_, cmd, item);

      case "random_param":
        return LibModifiers.get.random_param(params_, cmd, item);

      // The labels "divide", "divide_param", "multiply" and "multiply_param" each map one to one.
      // Passing a suffix variant that has no label, for example a misspelled one, reaches the
      // default throw, not the nearest name.
      case "divide":
        return LibModifiers.get.divide(params_, cmd, item);

      case "divide_param":
        return LibModifiers.get.divide_param(params_, cmd, item);
                        
      case "percent_of_total":
        return LibModifiers.get.percent_of_total(params_, cmd, item);
                        
      case "get_percent":
        return LibModifiers.get.get_percent(params_, cmd, item);
                        
      case "multiply":
        return LibModifiers.get.multiply(params_, cmd, item);

      case "multiply_param":
        return LibModifiers.get.multiply_param(params_, cmd, item);

      // Only "min", "max" and "max_param" are routed in this family. Any other variant name ends
      // in the default branch.
      case "min":
        return LibModifiers.get.min(params_, cmd, item);

      case "max":
        return LibModifiers.get.max(params_, cmd, item);

      case "max_param":
        return LibModifiers.get.max_param(params_, cmd, item);

      case "give_fame":
        return LibModifiers.get.give_fame(params_, cmd, item);

      case "push":
        return LibModifiers.get.push(params_, cmd, item);

      case "pop":
        return LibModifiers.get.pop(params_, cmd, item);

      // "read_config_no_error" and "read_config" are distinct entries. Choosing between them is
      // entirely up to the caller's string, since nothing here falls back from one to the other on
      // failure.
      case "read_config_no_error":
        return LibModifiers.get.read_config_no_error(params_, cmd, item);

      case "read_config":
        return LibModifiers.get.read_config(params_, cmd, item);

      // Three labels start with "check_param". Exact matching keeps "check_param_for_variable",
      // "check_param" and "check_param_include" apart regardless of the order they are listed in.
      case "check_param_for_variable":
        return LibModifiers.get.check_param_for_variable(params_, cmd, item);

      case "check_param":
        return LibModifiers.get.check_param(params_, cmd, item);

      case "check_param_include":
        return LibModifiers.get.check_param_include(params_, cmd, item);

      // The comparison labels routed here are "above", "above_equal", "below_equal", "equals" and
      // "not_equals". Any other comparison spelling reaches the default throw.
      case "above":
        return LibModifiers.get.above(params_, cmd, item);

      case "above_equal":
        return LibModifiers.get.above_equal(params_, cmd, item);

      case "below_equal":
        return LibModifiers.get.below_equal(params_, cmd, item);

      // C# identifiers are case-sensitive, so the member equals called here is a separate member
      // from object.Equals.
      case "equals":
        return LibModifiers.get.equals(params_, cmd, item);

      case "not_equals":
        return LibModifiers.get.not_equals(params_, cmd, item);

      case "command_like":
        return LibModifiers.get.command_like(params_, cmd, item);
        
      case "defence_campaign_battle":
        return LibModifiers.get.defence_campaign_battle(params_, cmd, item);
        
      case "execute_action":
        return LibModifiers.get.execute_action(params_, cmd, item);
        
      case "read_model":
        return LibModifiers.get.read_model(params_, cmd, item);
        
      case "collect_graves":
        return LibModifiers.get.collect_graves(params_, cmd, item);
        
      case "sqrt_param":
        return LibModifiers.get.sqrt_param(params_, cmd, item);
        
      // "show_message" and "show_message_tool" are separate labels with separate targets.
      case "show_message":
        return LibModifiers.get.show_message(params_, cmd, item);
        
      case "register_push":
        return LibModifiers.get.register_push(params_, cmd, item);
        
      case "reset_push":
        return LibModifiers.get.reset_push(params_, cmd, item);
        
      case "allow_action":
        return LibModifiers.get.allow_action(params_, cmd, item);
        
      case "verify_transaction":
        return LibModifiers.get.verify_transaction(params_, cmd, item);
        
      case "apply_scan":
        return LibModifiers.get.apply_scan(params_, cmd, item);
        
      case "squadwar_attack":
        return LibModifiers.get.squadwar_attack(params_, cmd, item);
        
      case "apply_visiting":
        return LibModifiers.get.apply_visiting(params_, cmd, item);
        
      case "apply_replay_modifier":
        return LibModifiers.get.apply_replay_modifier(params_, cmd, item);
        
      case "create_cc_cmd":
        return LibModifiers.get.create_cc_cmd(params_, cmd, item);
        
      case "finish_units_production":
        return LibModifiers.get.finish_units_production(params_, cmd, item);
        
      // Both "build_all_units_till_cmd" and "build_all_units_till_cmd_new" stay reachable. Each
      // goes to its own member, and the caller's string decides which one runs.
      case "build_all_units_till_cmd":
        return LibModifiers.get.build_all_units_till_cmd(params_, cmd, item);
        
      case "build_all_units_till_cmd_new":
        return LibModifiers.get.build_all_units_till_cmd_new(params_, cmd, item);
        
      case "reinforce_factory_units":
        return LibModifiers.get.reinforce_factory_units(params_, cmd, item);
        
      case "remove_from_queue":
        return LibModifiers.get.remove_from_queue(params_, cmd, item);
        
      case "recharge_till_cmd":
        return LibModifiers.get.recharge_till_cmd(params_, cmd, item);
        
      case "finish_recharge_now":
        return LibModifiers.get.finish_recharge_now(params_, cmd, item);
        
      case "post_achievement":
        return LibModifiers.get.post_achievement(params_, cmd, item);
        
      case "save_social_tokens":
        return LibModifiers.get.save_social_tokens(params_, cmd, item);
        
      case "url_processor":
        return LibModifiers.get.url_processor(params_, cmd, item);
      
      case "delayed_stats":
        return LibModifiers.get.delayed_stats(params_, cmd, item);
        
      case "apply_skip_tutorial_modifier":
        return LibModifiers.get.apply_skip_tutorial_modifier(params_, cmd, item);

      case "stats":
        return LibModifiers.get.stats(params_, cmd, item);
      
      case "set_if_in_range":
        return LibModifiers.get.set_if_in_range(params_, cmd, item);
      
      //referals
      case "connect_referrer":
        // This case forwards the same three arguments as every other case. The preceding grouping
        // comment has no effect on dispatch.
        return LibModifiers.get.connect_referrer(params_, cmd, item);
      
      case "array_value":
        return LibModifiers.get.array_value(params_, cmd, item);
      
      case "iterate_map_objects":
        return LibModifiers.get.iterate_map_objects(params_, cmd, item);
      
      case "get_index_by_roll":
        return LibModifiers.get.get_index_by_roll(params_, cmd, item);

      case "get_array_sum":
        return LibModifiers.get.get_array_sum(params_, cmd, item);

      case "check_client_version":
        return LibModifiers.get.check_client_version(params_, cmd, item);

      case "get_client_platform":
        return LibModifiers.get.get_client_platform(params_, cmd, item);

      case "fb_login":
        return LibModifiers.get.fb_login(params_, cmd, item);
      
      // "check_fb_messenger" and "check_messenger" map to different members, even though their
      // cases sit next to each other without a blank line.
      case "check_fb_messenger":
        return LibModifiers.get.check_fb_messenger(params_, cmd, item);
      case "check_messenger":
        return LibModifiers.get.check_messenger(params_, cmd, item);

      case "gc_login":
        return LibModifiers.get.gc_login(params_, cmd, item);
      
      case "gps_login":
        return LibModifiers.get.gps_login(params_, cmd, item);
        
      case "share_gc_ingame":
        return LibModifiers.get.share_gc_ingame(params_, cmd, item);
        
      case "invite_fb_dialog":
        return LibModifiers.get.invite_fb_dialog(params_, cmd, item);
        
      case "invite_gps_dialog":
        return LibModifiers.get.invite_gps_dialog(params_, cmd, item);
        
      case "share_fb_ingame":
        return LibModifiers.get.share_fb_ingame(params_, cmd, item);

      case "share_game_gc_dialog":
        return LibModifiers.get.share_game_gc_dialog(params_, cmd, item);

      case "share_game_fb_dialog":
        return LibModifiers.get.share_game_fb_dialog(params_, cmd, item);
      
      case "open_shop_category":
        return LibModifiers.get.open_shop_category(params_, cmd, item);

      case "open_battle_history":
        return LibModifiers.get.open_battle_history(params_, cmd, item);

      case "open_friends_form":
        return LibModifiers.get.open_friends_form(params_, cmd, item);

      case "name_base":
        return LibModifiers.get.name_base(params_, cmd, item);
      // squads
      case "squad_start_war":
        return LibModifiers.get.squad_start_war(params_, cmd, item);
      case "squad_stop_war_ahead_of_schedule":
        return LibModifiers.get.squad_stop_war_ahead_of_schedule(params_, cmd, item);
      case "squad_get_info":
        return LibModifiers.get.squad_get_info(params_, cmd, item);
      case "squad_search":
        return LibModifiers.get.squad_search(params_, cmd, item);
      case "squad_send_request":
        return LibModifiers.get.squad_send_request(params_, cmd, item);
      case "squad_join_open":
        return LibModifiers.get.squad_join_open(params_, cmd, item);
      case "squad_leave":
        return LibModifiers.get.squad_leave(params_, cmd, item);
      case "squad_create":
        return LibModifiers.get.squad_create(params_, cmd, item);
      case "squad_change_settings":
        return LibModifiers.get.squad_change_settings(params_, cmd, item);
      case "squad_change_role":
        return LibModifiers.get.squad_change_role(params_, cmd, item);
      case "squad_make_commander":
        return LibModifiers.get.squad_make_commander(params_, cmd, item);
      case "squad_make_sergeant":
        return LibModifiers.get.squad_make_sergeant(params_, cmd, item);
      case "squad_kick":
        return LibModifiers.get.squad_kick(params_, cmd, item);
      case "squad_find_to_join":
        return LibModifiers.get.squad_find_to_join(params_, cmd, item);
      case "squad_make_recruit":
        return LibModifiers.get.squad_make_recruit(params_, cmd, item);
      case "squad_accept_invite":
        return LibModifiers.get.squad_accept_invite(params_, cmd, item);
      case "squad_reject_invite":
        return LibModifiers.get.squad_reject_invite(params_, cmd, item);
      // "donate_to_recipient" and "donate_to_recipient_to_squad_war" are matched as whole strings,
      // so the shorter label never catches the longer one.
      case "donate_to_recipient":
        return LibModifiers.get.donate_to_recipient(params_, cmd, item);
      case "donate_to_recipient_to_squad_war":
        return LibModifiers.get.donate_to_recipient_to_squad_war(params_, cmd, item);
      // The pair "remove_units_from_online_squad" and "remove_units_from_online_squadwar" differ
      // only in the suffix. Callers must send the exact form.
      case "remove_units_from_online_squad":
        return LibModifiers.get.remove_units_from_online_squad(params_, cmd, item);
      case "remove_units_from_online_squadwar":
        return LibModifiers.get.remove_units_from_online_squadwar(params_, cmd, item);
      case "squad_invite_friend":
        return LibModifiers.get.squad_invite_friend(params_, cmd, item);
        
      case "sfs_create_request":
        return LibModifiers.get.sfs_create_request(params_, cmd, item);
      case "save_transaction":
        return LibModifiers.get.save_transaction(params_, cmd, item);
      case "open_squad_info":
        return LibModifiers.get.open_squad_info(params_, cmd, item);

      case "invoke_tool_method_no_prms":
        return LibModifiers.get.invoke_tool_method_no_prms(params_, cmd, item);

      case "select_obj_and_action":
        return LibModifiers.get.select_obj_and_action(params_, cmd, item);

      case "open_url":
        return LibModifiers.get.open_url(params_, cmd, item);

      case "push_form_button":
        return LibModifiers.get.push_form_button(params_, cmd, item);

      case "mute_player":
        return LibModifiers.get.mute_player(params_, cmd, item);

      case "show_message_tool":
        return LibModifiers.get.show_message_tool(params_, cmd, item);

      case "gpgs_quest_check_sig":
        return LibModifiers.get.gpgs_quest_check_sig(params_, cmd, item);

      case "gpgs_add_reward_to_inbox":
        return LibModifiers.get.gpgs_add_reward_to_inbox(params_, cmd, item);

      case "find_match":
        return LibModifiers.get.find_match(params_, cmd, item);

      // Four labels begin with "self_check". Each is dispatched independently, and none is reached
      // through another.
      case "self_check":
        return LibModifiers.get.self_check(params_, cmd, item);

      case "self_check_detect_changes":
        return LibModifiers.get.self_check_detect_changes(params_, cmd, item);

      case "self_check_downloaded_from":
        return LibModifiers.get.self_check_downloaded_from(params_, cmd, item);

      case "self_check_classes":
        return LibModifiers.get.self_check_classes(params_, cmd, item);

      case "gpgs_increment_event":
        return LibModifiers.get.gpgs_increment_event(params_, cmd, item);

      case "apply_base_edit":
        return LibModifiers.get.apply_base_edit(params_, cmd, item);

      // "apply_base_edit" and "apply_squad_war_base_edit" are distinct labels, each forwarding to
      // its own member.
      case "apply_squad_war_base_edit":
        return LibModifiers.get.apply_squad_war_base_edit(params_, cmd, item);

      case "save_battle":
        return LibModifiers.get.save_battle(params_, cmd, item);
      case "change_uid":
        return LibModifiers.get.change_uid(params_, cmd, item);

      case "save_params_to_cmd":
        return LibModifiers.get.save_params_to_cmd(params_, cmd, item);
          
      case "show_dialogs":
        return LibModifiers.get.show_dialogs(params_, cmd, item);
      // The remaining cases use deeper indentation. This has no effect, and they forward params_,
      // cmd and item like all the others.
      case "chartboost_cache_rewarded_video":
          return LibModifiers.get.chartboost_cache_rewarded_video(params_, cmd, item);
      case "chartboost_start_rewarded_video":
          return LibModifiers.get.chartboost_start_rewarded_video(params_, cmd, item);
      case "beta_reset_account":
          return LibModifiers.get.beta_reset_account(params_, cmd, item);
      case "beta_transfer_account_from_prod":
          return LibModifiers.get.beta_transfer_account_from_prod(params_, cmd, item);
      case "send_message_to_squad":
          return LibModifiers.get.send_message_to_squad(params_, cmd, item);
      case "validate_squad_level":
          return LibModifiers.get.validate_squad_level(params_, cmd, item);
      case "check_can_edit_warbase":
          return LibModifiers.get.check_can_edit_warbase(params_, cmd, item);
      case "inc_replay_sharing_count":
          return LibModifiers.get.inc_replay_sharing_count(params_, cmd, item);
      case "hijack_end_battle":
          return LibModifiers.get.hijack_end_battle(params_, cmd, item);
      // A null method matches no label and lands here. String concatenation turns null into an
      // empty string, so the message is just "No method ".
      default:
        throw new System.ArgumentException("No method " + method);
    }
  }
}
