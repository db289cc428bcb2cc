/*
 * Holds the data exchanged in client–server sync, as plain public fields that a JSON reader fills
 * by name; JsonFx JsonName attributes map some fields to short keys. The nested types model
 * requests and responses, battle and replay records, squads, squad-war members, badges and chat
 * messages. Squad-war views are built from SquadInfo's squad_war and squad_war_enemy arrays:
 * SquadInfo.GetAttacks turns each member's two opponent slots into SquadWarAttack records, caches
 * them newest first, and other methods read from that cache. Several helpers also read shared
 * singletons, such as LibModel's OurSquadInfo and the server clock, so their results depend on
 * that state at the time of the call.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public partial class SyncData
{
	public Dictionary<string, object> online;
	public bool check_replay_test;
	public SystemResponse system;
	public bool visit_squadbase;
	public bool full_squad_info;
	public bool replay_check_need_battle_action;
	public int battle_id;
	public string battle_uid;
	public bool streaming_defence;
	public bool streaming_defence_sw;
	public SquadInfo[] squad_search_results;
	public SquadInfo[] squad_search_results_random;
	public Dictionary<string, SquadInfo> squads;
	public SquadBasicInfo squad;
	public Dictionary<string, object> world;
	public Dictionary<string, object> opponent;
	public Dictionary<string, int> battle_trophies;
	public int server_battle_id;
	public bool opponent_is_bot;
	/// <summary>
	/// Starts as true and stays true unless the incoming data sets it false.
	/// </summary>
	public bool full_replay = true;
	public Dictionary<string, int> resources;
	public bool scan_failure;
	public bool replay_failure;
	public bool squad_create_failure;
	public int shield;
	public Dictionary<string, object> visit_world;
	public Dictionary<string, DeployAction[]> deployed_units;
	public string battle_log;
	public Dictionary<string, Waypoint> camera_waypoints;
	public Dictionary<string, int> damage_done;
	public Attack[] attacks;
	public Attack[] attacks_by_us;
	public string uid_token;
	public string last_transaction_id;
	
	public string replay_ident;
	public int replay_ai_version;
	public int replay_fixed_collect;
	public string replay_attacker_uid;
	public string replay_defender_uid;
	public string replay_attacker_name;
	public string replay_defender_name;
	public int replay_attacker_fame;
	public int replay_defender_fame;
	public int replay_attacker_fame_before_battle;
	public int replay_defender_fame_before_battle;
	public int replay_attacker_level;
	public int replay_defender_level;
	public int replay_attacker_cc_level;
	public int replay_minerals;
	public int replay_uranium;
	public int replay_gold_ore;
	public int replay_attacker_minerals;
	public int replay_attacker_uranium;
	public int replay_attacker_gold_ore;
	public string replay_crystal;
	public Dictionary<string, int> replay_attack_info;
	public Dictionary<string, int> replay_attack_info_destroyed;
	public Dictionary<string, object> replay_attacker_stats;
	public int replay_day;
	public int replay_id;
	public int replay_stars;
	public int replay_damage_percent;
	public string[] products_to_consume;
	public string[] ingame_id_products_to_consume;
	public Dictionary<string,object> perf_settings;
	public string login_password;
	public bool require_save_battle;
	public Dictionary<string, object>[] actions_to_execute;
	
	
	public string replay_attacker_squad_name;
	public string replay_defender_squad_name;
	public SyncData.Badge replay_attacker_squad_badge;
	public SyncData.Badge replay_defender_squad_badge;
	public int replay_attacker_squad_lvl;
	public int replay_defender_squad_lvl;
	public int replay_attacker_squad_exp;
	public int replay_defender_squad_exp;
	
	public int asteroid_id;
	public int mission_code;
	public bool short_response;
	
	/// <summary>
	/// May be absent; GetSaleType handles a null value.
	/// </summary>
	public Flags flags;

	/// <summary>
	/// The three WarStateIs helpers test a SquadWarState against fixed sets of states; because None
	/// and idle share the value of none, those aliases fall outside every set.
	/// </summary>
	public static bool WarStateIsActiveOrResults(SquadWarState state)
	{
		return state == SquadWarState.active || state == SquadWarState.results;
	}

	public static bool WarStateIsActiveOrPreparing(SquadWarState state)
	{
		return state == SquadWarState.active || state == SquadWarState.preparing;
	}

	public static bool WarStateIsActiveOrPreparingOrResults(SquadWarState state)
	{
		return state == SquadWarState.active || state == SquadWarState.preparing || state == SquadWarState.results;
	}

	/// <summary>
	/// Returns the sale type when flags were sent, otherwise an empty string, so callers never
	/// receive null because flags is missing.
	/// </summary>
	public string GetSaleType()
	{
		return flags != null ? flags.sale_type : string.Empty;
	}
	
	/// <summary>
	/// A single inbox entry as read from sync data; Name is always null, and the message text may
	/// carry a time marker that HasTimeParameterAndInThePast inspects.
	/// </summary>
	public class InboxMessage : IScrollItemData
	{
		public enum Type
		{
			InviteToSquadMessage,
			DefaultMessage,
			MessageFromSquad,
			/// <summary>
			/// The explicit value makes ShopInventory share 3 with no other member, since the three
			/// before it take 0, 1 and 2.
			/// </summary>
			ShopInventory = 3,
		}

		public Type type;

		/// <summary>
		/// The numeric values order priorities from Low (-1) to Highest (2), so they can be
		/// compared as integers.
		/// </summary>
		public enum Priority
		{
			Highest = 2,
			High = 1,
			Normal = 0,
			Low = -1,
		}

		public Priority priority;

		public bool show_button;
		public ColorsValues button_color;
		public string button_text;

		public string image_id;
		public string text;
		public string title;

		public string[] text_params;
		public string[] title_params;
		public long applied_at;

		/// <summary>
		/// Defaults to true, so time-marked messages are checked unless the data turns this off.
		/// </summary>
		public bool hide_if_time_param_in_past = true;
		public Dictionary<string, object> action;

		public string sender_uid;
		public string sender_name;

		public int action_id;
		public bool empty_timer_strings;
		public bool alternative_timer_strings;
		public string time_in_past_string;
		public string time_in_future_string;

		public string questId;

		public string sound_id;

		public bool google_quest;
		public int squad_id;
		public int code;
		
		public Badge squad_badge;
		public bool subscription;

		public bool HasTimeParameterAndInThePast()
		{
			if (!hide_if_time_param_in_past)
				return false;

			if (string.IsNullOrEmpty(text))
				return false;

			// A quick check: with no parameters, the regex only runs when an "@" is present.
			if (text.IndexOf("@") == -1 && (text_params == null || text_params.Length == 0))
				return false;

			var localizedText = text;

			if (text_params != null && text_params.Length > 0)
				localizedText = L10N.GetPluralized(L10N.GetLocalizedOrInputValue(localizedText), text_params);

			// The named group takes only the digits between "@" and "#"; only the first marker in
			// the text is read.
			var match = Regex.Match(localizedText, @"[@](?<time>\d+)[#]");
			if (!match.Success)
				return false;

			long time;
			// A run of digits too long for a long fails to parse, and the method returns false
			// instead of throwing.
			if (!long.TryParse(match.Groups["time"].Value, out time))
				return false;

			return MonoSingleton<SyncQueue>.I.serverTimeSec > time;
		}

		public string Name { get { return null; } }
	}

	/// <summary>
	/// Request envelope for a sync call; JSON writes the field names as they are.
	/// </summary>
	public class SystemRequest
	{
		public string target_server;
		public bool immediate_request;
		public bool replay_check_mode_saved_battles;
		public int need_world;
		public string user_id;
		public string name;
		public string game_version;
		public int ai_version;
		public int min_ai_version;
		public double build_timestamp;
		public string locale;
		public int request_num;
		public int lifetime_request_num;
		public bool streaming_defence_playing;
		public bool streaming_defence_playing_sw;
		public bool first_streaming_defence_sw_request;
		public string streaming_defence_playing_sw_defender_uid;
		public int streaming_defence_world_id;
		public bool full_squad_info;

		public List<Dictionary<string, object>> actions;
		public List<Stat> stats;

		public string session_id;
		public string session_token;
		public string uid_token;
		/// <summary>
		/// Starts as an empty string, not null, so it is always present when the request is
		/// serialized.
		/// </summary>
		public string replay_checker_forced_ident = string.Empty;
		public bool saved_commands;
		public bool last_command;
		public string last_opponent_uid;
		public bool last_opponent_is_bot;
		public bool pve;
		public Platforms platform;
		public int build;
		public Dictionary<string, string> system_info;
		public string android_adv_id;
		public int online_version;
		public bool demo_mode;
		public bool replay_check_mode;
		public bool beta_mode;
	}

	/// <summary>
	/// Response header of a sync call, holding errors, config locations, visit and opponent details
	/// and popups.
	/// </summary>
	public class SystemResponse
	{
		/// <summary>
		/// One server-reported error; the flags tell how the client should treat it.
		/// </summary>
		public class Errors {
			public string code;
			public bool non_critical;
			public bool notify_only;
			public bool ignore;
			public string message_code;
			public bool show_message;
		}
		public class Configs {
			public ConfigData main;
			public Dictionary<string, ConfigData> locales;
			public Dictionary<string, ConfigData> config_parts;
		}
		/// <summary>
		/// Points to one config download, with an md5 value for checking the content.
		/// </summary>
		public class ConfigData {
			public string url;
			public string full_url;

			public string URL	{
				get	{
					if (string.IsNullOrEmpty(full_url))
						return MonoSingleton<App>.I.serverUrl + url;

					return full_url;
				}
			}

			public string md5;
		}


		public string name;
		public string visit_username;
		public int visit_userlevel;
		public Badge visit_squad_badge;
		public string visit_squad_name;
		public int visit_squad_lvl;
		public long download_time;
		public int request_num;
		public List<Errors> errors;
		public Configs configs;
		public string opponent_uid;
		public int opponent_world_id;
		public double opponent_world_created_at;
		public bool squadwar_opponent;

		public int has_replay;
		public int replay_length;
		public int revenge_id;
		public int revenge_day;
		public bool demo_battle;
		public string session_id;
		public int squad_id;
		public PopupParameters[] popups;
		public bool global_chat_banned;
	}

	/// <summary>
	/// One attack entry from the broadcast list, as scroll item data for the UI.
	/// </summary>
	public class TVAttack : IScrollItemData
	{
		public string ident;
		public string attacker_uid;
		public string defender_uid;
		public Badge attacker_squad_badge;
		public Badge defender_squad_badge;
		public string attacker_squad_name;
		public string defender_squad_name;
		public string attacker_name;
		public string defender_name;
		public int attacker_squad_id;
		public int defender_squad_id;
		public int attacker_squad_lvl;
		public int defender_squad_lvl;
		public int battle_started_at;
		public Dictionary<string, int> attack_info;
		public Dictionary<string, int> attack_info_destroyed;
		public bool new_attack;
		public bool viewed;
		public int sharing_count;
		public int view_count;
		public int top_rank_attacker;
		public int top_rank_defender;
		public int defender_fame;
		public int attacker_fame;
		public int defender_cc_level;
		public int uranium;
		public int minerals;
		public int gold_ore;
		public int[] heroes;
		public int walls_main_lvl;
		public int walls_main_lvl_cnt;
		public int walls_total_cnt;
		public int damage_percent;
		public int fame;
		public int stars;
		/// <summary>
		/// Starts at 1, so paging begins on the first page.
		/// </summary>
		public int current_page = 1;

		public List<IScrollItemData> deployed_units;

		public string Name { get { return null; } }
	}

	/// <summary>
	/// One attack from the history lists (attacks and attacks_by_us); deployed_units holds scroll
	/// items for display.
	/// </summary>
	public class Attack : IScrollItemData
	{
		public bool replay_available;
		public int id;
		public string ident;
		public bool can_revenge;
		public string attacker_uid;
		public string defender_uid;
		public int created_at;
		public int replay_day;
		public int minerals;
		public int attacker_minerals;
		public int uranium;
		public int attacker_uranium;
		public int fame;
		public int fame_for_attacker;
		public int gold_ore;
		public int attacker_gold_ore;
		public string crystal;
		public bool seen;
		public bool first_shown;
		public bool graves_collected;
		public string attacker_name;
		public string defender_name;
		public int attacker_level;
		public int attacker_fame;
		public int defender_fame;
		public int stars;
		public int battle_started_at;
		public bool attacks_by_us;
		public Dictionary<string, int> attack_info;
		public Dictionary<string, int> attack_info_destroyed;
		public string squad_name;
		public Badge squad_badge;
		public int squad_id;
		public bool is_bot;
		public int damage_percent;
		public int squad_lvl;
		public int squad_exp;
		/// <summary>
		/// Nullable, so "not yet checked" stays distinct from an explicit true or false.
		/// </summary>
		public bool? is_checked;
		public List<IScrollItemData> deployed_units;

		public string Name { get { return null; } }
	}

	/// <summary>
	/// One squad-war attack; SquadWarMember builds these from its opponent slots instead of reading
	/// them from JSON.
	/// </summary>
	public class SquadWarAttack : IScrollItemData
	{
		public string ident;
		public string attacker_uid;
		public string defender_uid;
		public int created_at;
		public string attacker_name;
		public string defender_name;
		public int stars;
		public int max_stars;
		public int damage_percent;
		public string attacker_squad_name;
		public Badge attacker_squad_badge;
		public int attacker_squad_id;
		public string defender_squad_name;
		public Badge defender_squad_badge;
		public int defender_squad_id;
		public int widget_using_type;
		public int widget_visual_type;

		public string Name { get { return null; }}

		/// <summary>
		/// Counts only the stars this attack added beyond earlier attacks on the same defender,
		/// reading our squad's cached attack list. Any earlier attack (older created_at, different
		/// ident) with at least as many stars makes the result 0; otherwise the smallest gap to an
		/// earlier attack wins. Example: this attack has 3 stars and earlier ones have 1 and 2,
		/// giving gaps 2 and 1, so the result is 1. With no earlier attack the result is the full
		/// star count.
		/// </summary>
		internal int GetAttackNewStars()
		{
			if(stars == 0 || ClassSingleton<LibModel>.I.OurSquadInfo == null)
			{
				return 0;
			}
			
			List<SyncData.SquadWarAttack> attacks = ClassSingleton<LibModel>.I.OurSquadInfo.GetAttacks();
			if(attacks == null)
			{
				return 0;
			}
			
			int resultStars = stars;
			for (int i = 0; i < attacks.Count; i++)
			{
				// The ident check keeps the attack from matching itself, and the created_at check
				// limits the comparison to attacks that happened earlier.
				if(attacks[i].defender_uid == defender_uid && attacks[i].ident != ident && attacks[i].created_at < created_at)
				{
					if(attacks[i].stars >= stars)
					{
						resultStars = 0;
						break;
					}
					
					int starDif = stars - attacks[i].stars;
					if(starDif < resultStars)
					{
						resultStars = starDif;
					}
				}
			}
			
			return resultStars;
		}
	}


	/// <summary>
	/// Squad emblem made of three parts, each a name and a color index; the short JSON keys keep
	/// the data small.
	/// </summary>
	public class Badge
	{
		[JsonName("dc")]
		public int decor_color;
		[JsonName("bc")]
		public int back_color;
		[JsonName("ic")]
		public int image_color;
		[JsonName("d")]
		public string decor;
		[JsonName("b")]
		public string back;
		[JsonName("i")]
		public string image;

		/// <summary>
		/// Calls the typed overload when given a Badge and falls back to reference equality for any
		/// other object.
		/// </summary>
		public override bool Equals (object obj)
		{
			if(obj is Badge)
			{
				return Equals (obj as Badge);
			}
			
			return base.Equals (obj);
		}

		/// <summary>
		/// Two badges are equal when all six fields match; a null argument gives false.
		/// </summary>
		public bool Equals(Badge obj)
		{
			if(obj == null)
			{
				return false;
			}
			
			return (decor == obj.decor 
				&& back == obj.back 
				&& image == obj.image
				&& decor_color == obj.decor_color
				&& back_color == obj.back_color
				&& image_color == obj.image_color);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Fills the icon and back parts from config constants; decor stays null and decor_color
		/// stays 0.
		/// </summary>
		public static Badge GetDefaultBage()
		{
			Badge badge = new Badge();
			badge.image_color = ConfigConstants.badge_default_icon_color;
			badge.image = ConfigConstants.badge_default_icon_name;
			badge.back_color = ConfigConstants.badge_default_back_color;
			badge.back = ConfigConstants.badge_default_back_name;

			return badge;
		}

		/// <summary>
		/// Starts from the default badge and swaps only the icon name, so the colors and back stay
		/// the same as the default.
		/// </summary>
		public static Badge GetPirateBadge()
		{
			Badge badge = GetDefaultBage();
			badge.image = ConfigConstants.pirate_bage_icon_name;

			return badge;
		}

		/// <summary>
		/// Copies the icon and back parts into a new instance; decor and decor_color keep their
		/// defaults, and a null source throws.
		/// </summary>
		public static Badge CreateCloneBage(Badge in_srcBadge)
		{
			Badge badge = new Badge();
			badge.image_color = in_srcBadge.image_color;
			badge.image = in_srcBadge.image;
			badge.back_color = in_srcBadge.back_color;
			badge.back = in_srcBadge.back;

			return badge;
		}
	}

	/// <summary>
	/// A squad record, including its squad-war state; the squad-war methods compare squad_war, this
	/// squad's members, with squad_war_enemy, the opposing members.
	/// </summary>
	public class SquadInfo : IScrollItemData
	{
		/// <summary>
		/// Used for maximum stars: the member count times 5, e.g. 10 members give 50.
		/// </summary>
		public const int MAX_STARS_PER_BATTLE = 5;

		public int id;
		public string name;
		public string description;
		public int type;
		public int members_count;
		public Badge badge;
		public int lvl;
		public int exp;
		public int min_fame;
		public int total_fame;
		public int old_total_fame;
		public int place;
		public int old_place;
		public SquadMember[] members;
		public int widget_using_type;
		public int widget_visual_type;
		public bool selected;
		public int squad_war_id;
		public bool is_favorite;
		public string info_message;
		public int last_matchmaking_run;
		public SquadWarState squad_war_state;
		public int squad_war_cooldown;
		public SquadWarMember[] squad_war;
		public SquadWarMember[] squad_war_enemy;
		public Dictionary<string, Onlines> onlines;
		public SquadInfo enemy_squad;

		public string Name { get { return null; }}

		/// <summary>
		/// Lazily built cache of squad-war attacks; _attacksInited tells GetAttacks whether the
		/// list is already filled.
		/// </summary>
		private List<SquadWarAttack> _attacks = new List<SquadWarAttack>();
		private bool _attacksInited;

		/// <summary>
		/// True only when our squad info is loaded and carries the same id.
		/// </summary>
		public bool IsOurSquad()
		{
			return (ClassSingleton<LibModel>.I.OurSquadInfo != null
				&& ClassSingleton<LibModel>.I.OurSquadInfo.id == id);
		}

		public int GetOurSquadMaxStars()
		{
			if(squad_war == null)
			{
				return 0;
			}

			return (squad_war.Length * MAX_STARS_PER_BATTLE);
		}
		
		/// <summary>
		/// Our stars are the total defence_status of the enemy members, and the enemy's stars are
		/// the total for our members, so each side scores through the other side's array.
		/// </summary>
		public int GetOurSquadCurrentStars()
		{
			return GetDefenceStatusSum(squad_war_enemy);
		}
		
		public int GetEnemySquadMaxStars()
		{
			if(squad_war_enemy == null)
			{
				return 0;
			}

			return squad_war_enemy.Length * MAX_STARS_PER_BATTLE;
		}
		
		public int GetEnemySquadCurrentStars()
		{
			return GetDefenceStatusSum(squad_war);
		}

		/// <summary>
		/// Sums defence_status over the array; a null array gives 0.
		/// </summary>
		private int GetDefenceStatusSum(SquadWarMember[] membersList)
		{
			if(membersList == null)
			{
				return 0;
			}

			int result = 0;
			for (int i = 0; i < membersList.Length; i++)
			{
				result += membersList[i].defence_status;
			}

			return result;
		}

		public int GetDestroyedByOurSquadBasesCount()
		{
			return GetDestroyedBasesCount(squad_war_enemy);
		}
		
		public int GetDestroyedByEnemySquadBasesCount()
		{
			return GetDestroyedBasesCount(squad_war);
		}

		/// <summary>
		/// Counts members whose defence_status is above zero, i.e. bases that gave up at least one
		/// star; a null array gives 0.
		/// </summary>
		private int GetDestroyedBasesCount(SquadWarMember[] membersList)
		{
			if(membersList == null)
			{
				return 0;
			}

			int result = 0;
			for (int i = 0; i < membersList.Length; i++)
			{
				if(membersList[i].defence_status > 0)
				{
					result++;
				}
			}

			return result;
		}

		public int GetOurTotalAttacks()
		{
			return GetTotalAttacks(squad_war);
		}

		/// <summary>
		/// Each member's attack allowance comes from config, e.g. 15 members with 2 attacks each
		/// give 30.
		/// </summary>
		public int GetOurMaxAttacks()
		{
			return (squad_war.Length * ConfigConstants.squad_war_max_attacks_count);
		}

		public int GetEnemyTotalAttacks()
		{
			return GetTotalAttacks(squad_war_enemy);
		}

		public int GetEnemyMaxAttacks()
		{
			return (squad_war_enemy.Length * ConfigConstants.squad_war_max_attacks_count);
		}

		/// <summary>
		/// Sums attacks_count across members; unlike the star helpers it expects a non-null array.
		/// </summary>
		private int GetTotalAttacks(SquadWarMember[] members)
		{
			int result = 0;
			for (int i = 0; i < members.Length; i++)
			{
				result += members[i].attacks_count;
			}

			return result;
		}

		public int GetOurVictoriousAttacks()
		{
			return GetTotalVictoriousAttacks(squad_war);
		}

		public int GetEnemyVictoriousAttacks()
		{
			return GetTotalVictoriousAttacks(squad_war_enemy);
		}

		/// <summary>
		/// Each member has two opponent slots, and each slot with at least one star counts once, so
		/// one member adds 0, 1 or 2.
		/// </summary>
		private int GetTotalVictoriousAttacks(SquadWarMember[] membersList)
		{
			int result = 0;
			for (int i = 0; i < membersList.Length; i++)
			{
				if(membersList[i].opponent_1_stars > 0)
				{
					result++;
				}
				if(membersList[i].opponent_2_stars > 0)
				{
					result++;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Returns 0 when no attacks were made, which avoids dividing by zero; e.g. 12 stars over 8
		/// attacks give 1.5.
		/// </summary>
		public float GetOurAverageNewStarsPerAttack()
		{
			int totalAttacks = GetOurTotalAttacks();
			if(totalAttacks == 0)
			{
				return 0;
			}
			return (float)GetOurSquadCurrentStars() / totalAttacks;
		}
		
		/// <summary>
		/// Adds both slots' damage percents for every member and divides by the attack count, e.g.
		/// 300 total percent over 4 attacks give 75.
		/// </summary>
		public float GetOurAverageDmgPerAttack()
		{
			int totalAttacks = GetOurTotalAttacks();
			if(totalAttacks == 0)
			{
				return 0;
			}
			
			int totalDmg = GetTotalDamagePercent(squad_war);
			return (float)totalDmg / totalAttacks;
		}
		
		public float GetEnemyAverageNewStarsPerAttack()
		{
			int totalAttacks = GetEnemyTotalAttacks();
			if(totalAttacks == 0)
			{
				return 0;
			}
			return (float)GetEnemySquadCurrentStars() / totalAttacks;
		}
		
		public float GetEnemyAverageDmgPerAttack()
		{
			int totalAttacks = GetEnemyTotalAttacks();
			if(totalAttacks == 0)
			{
				return 0;
			}
			
			int totalDmg = GetTotalDamagePercent(squad_war_enemy);
			return (float)totalDmg / totalAttacks;
		}

		private int GetTotalDamagePercent(SquadWarMember[] members)
		{
			int result = 0;
			for (int i = 0; i < members.Length; i++)
			{
				result += members[i].opponent_1_dmg_percent;
				result += members[i].opponent_2_dmg_percent;
			}

			return result;
		}

		/// <summary>
		/// These three totals read the per-member loot properties, which add both opponent slots,
		/// over our side only.
		/// </summary>
		public int GetTotalMineralsLoot()
		{
			int result = 0;
			for (int i = 0; i < squad_war.Length; i++)
			{
				result += squad_war[i].mineral_total_loot;
			}
			return result;
		}
		
		public int GetTotalUraniumLoot()
		{
			int result = 0;
			for (int i = 0; i < squad_war.Length; i++)
			{
				result += squad_war[i].uranium_total_loot;
			}
			return result;
		}
		
		public int GetTotalGoldOreLoot()
		{
			int result = 0;
			for (int i = 0; i < squad_war.Length; i++)
			{
				result += squad_war[i].gold_ore_total_loot;
			}
			return result;
		}

		/// <summary>
		/// Looks among enemy members first, then among our own, and returns null when neither side
		/// has the uid.
		/// </summary>
		internal SquadWarMember GetOpponentByUid(string opponentUid)
		{
			SquadWarMember result = FindSquadWarMemberByUid(opponentUid, squad_war_enemy);
			if(result == null)
			{
				result = FindSquadWarMemberByUid(opponentUid, squad_war);
			}
		
			return result;
		}

		private SquadWarMember FindSquadWarMemberByUid(string memberUid, SquadWarMember[] members)
		{
			if(members == null)
			{
				return null;
			}

			for (int i = 0; i < members.Length; i++)
			{
				if(members[i].uid == memberUid)
				{
					return members[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Empties the cache and resets the flag so the next GetAttacks call rebuilds it; needed
		/// after the squad-war arrays change, because GetAttacks does not rebuild on its own.
		/// </summary>
		public void ClearAttacks()
		{
			_attacks.Clear();
			_attacksInited = false;
		}

		/// <summary>
		/// The first call builds the list from both sides and sorts it newest first by created_at;
		/// later calls return the same list object until ClearAttacks runs.
		/// </summary>
		public List<SquadWarAttack> GetAttacks()
		{
			if(_attacksInited)
				return _attacks;

			_attacksInited = true;
			// The enemy flag tells each member which squad is attacker and which is defender when
			// squad names and badges are filled in.
			AddSquadWarAttacks(squad_war, _attacks, false);
			AddSquadWarAttacks(squad_war_enemy, _attacks, true);
			_attacks.Sort(delegate(SyncData.SquadWarAttack el1, SyncData.SquadWarAttack el2)
			{
				return el2.created_at.CompareTo(el1.created_at);
			});
			return _attacks;
		}

		/// <summary>
		/// Adds up to two attacks per member, one for each filled opponent slot that resolves to a
		/// known member; a null array adds nothing.
		/// </summary>
		private void AddSquadWarAttacks (SquadWarMember[] squadwarMembers, List<SquadWarAttack> attacks, bool enemy)
		{
			if(squadwarMembers == null)
			{
				return;
			}

			for (int i = 0; i < squadwarMembers.Length; i++) 
			{
				SquadWarAttack firstAttack = squadwarMembers[i].GetFirstAtack(enemy);
				if(firstAttack != null)
				{
					attacks.Add(firstAttack);
				}
				SquadWarAttack secondAttack = squadwarMembers[i].GetSecondAtack(enemy);
				if(secondAttack != null)
				{
					attacks.Add(secondAttack);
				}
			}

		}

		/// <summary>
		/// Compares the star total of squad_war_enemy members (held in enemyStars) with that of
		/// squad_war members (held in ourStars): a larger first total gives Victory, a smaller one
		/// Defeated, and equal totals Draw.
		/// </summary>
		internal ButtleResult GetSquadWarResult()
		{
			int enemyStars = GetOurSquadCurrentStars();
			int ourStars = GetEnemySquadCurrentStars();
			if(enemyStars > ourStars)
			{
				return ButtleResult.Victory;
			}
			else if(enemyStars < ourStars)
			{
				return ButtleResult.Defeated;
			}
			
			return ButtleResult.Draw;
		}

		/// <summary>
		/// Builds a key from the attack count and war state, e.g. 7 attacks while active give
		/// "7.active"; callers can compare keys to see whether either one changed.
		/// </summary>
		internal string GetAttacksAndStateKey()
		{
			return string.Format("{0}.{1}", GetAttacks().Count.ToString(), squad_war_state.ToString());
		}

		/// <summary>
		/// The key for no attacks while preparing, "0.preparing", in the same format as
		/// GetAttacksAndStateKey.
		/// </summary>
		internal string GetAttacksAndStateEmptyKey()
		{
			return string.Format("{0}.{1}", 0, SquadWarState.preparing);
		}

		/// <summary>
		/// Returns the first member with a matching uid, or null when there are no members or no
		/// match.
		/// </summary>
		internal SquadMember GetSquadMember(string uid)
		{
			if(members == null)
			{
				return null;
			}

			return Array.Find<SquadMember>(members, delegate(SquadMember m) {	return m.uid == uid; });
		}

		/// <summary>
		/// Sends each received online entry, keyed by user, with its version to the
		/// OnlineStateManager; nothing happens when onlines is null.
		/// </summary>
		internal void RefreshOnlines()
		{
			if(onlines == null)
				return;

			foreach(var pair in onlines)
			{
				OnlineStateManager.Instance.UpdateOnlineState(pair.Key, pair.Value.online, pair.Value.version, false);
			}
		}

		/// <summary>
		/// Applies a live battle event to the defending member, looking among our members first and
		/// then among the enemy's. The attacker and lock time are always copied, but live replay is
		/// allowed only while the new lock time is still ahead of server time, because UnderAttack
		/// reads attack_locked_till after it has been set.
		/// </summary>
		internal void UpdateSquadWarMembersOnBattle(SmartFoxManager.OnSquadSquadWarBattleData data)
		{
			if(squad_war == null && squad_war_enemy == null)
			{
				return;
			}

			SquadWarMember sqMember = squad_war == null ? null : Array.Find<SquadWarMember>(squad_war, delegate(SquadWarMember m) {	return m.uid == data.defender_uid; });

			if(sqMember == null && squad_war_enemy != null)
			{
				sqMember = Array.Find<SquadWarMember>(squad_war_enemy, delegate(SquadWarMember m) {	return m.uid == data.defender_uid; });
			}

			if(sqMember != null)
			{
				sqMember.attacker_uid = data.attacker_uid;
				sqMember.attack_locked_till = data.defender_locked_till;
				sqMember.can_show_live_replay = data.can_show_live_replay && sqMember.UnderAttack();
			}
		}

	}

	/// <summary>
	/// One squad member as listed in squad data and the UI.
	/// </summary>
	public class SquadMember : IScrollItemData
	{
		public string uid;
		public string name;
		public int type;
		public int level;
		public int fame;
		public int old_fame;
		public int rank;
		public int old_rank;
		public SquadInfo squad;
		public int widget_using_type;
		public int widget_visual_type;
		public bool selected;
		public string separator_text;
		
		public int squad_units_donated_weekly;
		
		public bool online_status;
		/// <summary>
		/// Read-only alias of online_status.
		/// </summary>
		public bool online { get { return online_status; } }
		public bool in_other_war;
		public int squad_war_member_index;
		/// <summary>
		/// Defaults to true when the data leaves it out.
		/// </summary>
		public bool participate_in_wars = true;

		public bool ShowSquadWarMemberIcon = false;

		public override string ToString ()
		{
			return string.Format ("[SquadMember uid={0}, name={1}, type={2}, level={3}, fame={4}, old_fame={5}, rank={6}, old_rank={7}, online={8}]", 
			                      uid, name, type, level, fame, old_fame, rank, old_rank, online_status);
		}

		/// <summary>
		/// True only when LibModel exists, our squad info and its war roster are loaded, and this
		/// member's uid appears in that roster.
		/// </summary>
		public bool AtWar()
		{
			if(!ClassSingleton<LibModel>.isInstantinated || ClassSingleton<LibModel>.I.OurSquadInfo == null || ClassSingleton<LibModel>.I.OurSquadInfo.squad_war == null)
			{
				return false;
			}
			SquadWarMember atWar = Array.Find<SquadWarMember>(ClassSingleton<LibModel>.I.OurSquadInfo.squad_war, delegate(SquadWarMember e) { return e.uid == uid; });
			
			return atWar != null;
		}

		public string Name { get { return null; }}
	}
	
	public class Onlines
	{
		public Dictionary<string, object> online;
		public int version;
	}

	/// <summary>
	/// One participant in a squad war, with two opponent slots that record the results of that
	/// member's attacks.
	/// </summary>
	public class SquadWarMember : IScrollItemData
	{
			public int squad_id;
			public int enemy_squad_id;
			public int attacks_count;
			public int defence_status;
			/// <summary>
			/// Starts at 2 when the data gives no type.
			/// </summary>
			public int type = 2;

		    public string uid;
		    public int fame;
		    public int sort_id;
		    public int level;
		    public bool in_squad;
		    public int cc_level;
		    public int attack_locked_till;
		    public string attacker_uid;
            public bool? online_status;
		    public bool can_show_live_replay;
            public int member_rank;

			public string opponent_1_uid;
            public int opponent_1_stars;
            public int opponent_1_dmg_percent;
            public int opponent_1_minerals;
            public int opponent_1_uranium;
            public int opponent_1_gold_ore;
            public  string opponent_1_ident;
			public int opponent_1_replay_created_at;

			public string opponent_2_uid;
			public int opponent_2_stars;
			public int opponent_2_dmg_percent;
			public int opponent_2_minerals;
			public int opponent_2_uranium;
			public int opponent_2_gold_ore;
			public string opponent_2_ident;
			public int opponent_2_replay_created_at;

			public string name;

		/// <summary>
		/// Builds the config code 40100 + cc_level and checks that the config item with that code
		/// has a matching "level"; any mismatch, a missing item or cc_level 0 falls back to 40101.
		/// Example: cc_level 3 gives 40103 when that item's level is 3, otherwise 40101.
		/// </summary>
		public string GetCommandCenterCode()
		{
			if(cc_level == 0)
			{
				return 40101.ToString();
			}
			
			int code = 40100 + cc_level;
			Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(code);
			if(config == null || (int)DictionaryUtils.GetValueOrDefault(config, "level", 0) != cc_level)
			{
				return 40101.ToString();
			}
			
			return code.ToString();
		}
		
		private Dictionary<string, object> GetCommandCenterConfig()
		{
			return LibProcessor.GetConfigItemByCode(GetCommandCenterCode());
		}
		
		/// <summary>
		/// Reads one integer field from the command-center config; a missing config or field gives
		/// 0.
		/// </summary>
		private int GetLootByFieldName(string fieldName)
		{
			Dictionary<string, object> config = GetCommandCenterConfig();
			if(config == null)
			{
				return 0;
			}
			
			return (int)DictionaryUtils.GetValueOrDefault(config, fieldName, 0);
		}
		
		/// <summary>
		/// These three properties read the per-level loot values from the command-center config
		/// instead of stored fields.
		/// </summary>
		public int minerals_available
		{
			get
			{
				return GetLootByFieldName("squad_war_minerals");
			}
		}
		
		public int uranium_available
		{
			get
			{
				return GetLootByFieldName("squad_war_uranium");
			}
		}
		
		public int gold_ore_available
		{
			get
			{
				return GetLootByFieldName("squad_war_gold_ore");
			}
		}
		
		/// <summary>
		/// Loot totals add both opponent slots, e.g. 100 and 250 minerals give 350.
		/// </summary>
		public int mineral_total_loot
		{
			get
			{
				return (opponent_1_minerals + opponent_2_minerals);
			}
		}
		
		public int uranium_total_loot
		{
			get
			{
				return (opponent_1_uranium + opponent_2_uranium);
			}
		}
		
		public int gold_ore_total_loot
		{
			get
			{
				return (opponent_1_gold_ore + opponent_2_gold_ore);
			}
		}
		
		/// <summary>
		/// False when the player's uid already fills either opponent slot, so the same target is
		/// not taken twice.
		/// </summary>
		public bool CanAttack(string player_uid)
		{
			return opponent_1_uid != player_uid && opponent_2_uid != player_uid;
		}
		
		/// <summary>
		/// On equal stars the second slot's ident is returned.
		/// </summary>
		public string best_replay_ident
		{
			get
			{
				return (opponent_1_stars > opponent_2_stars ? opponent_1_ident: opponent_2_ident);
			}
		}
		
		public int best_replay_stars
		{
			get
			{
				return Math.Max(opponent_1_stars, opponent_2_stars);
			}
		}
		
		public int best_replay_damage
		{
			get
			{
				return Math.Max(opponent_1_dmg_percent, opponent_2_dmg_percent);
			}
		}
		
		/// <summary>
		/// Clamped to the range from 0 to the configured maximum, e.g. a maximum of 2 with 3
		/// recorded attacks gives 0, not -1.
		/// </summary>
		public int attacks_left
		{
			get
			{
				return Mathf.Clamp(ConfigConstants.squad_war_max_attacks_count - attacks_count, 0, ConfigConstants.squad_war_max_attacks_count);
			}
		}

		/// <summary>
		/// Both donation helpers return 0 when no online state is loaded for this uid; the current
		/// figure is the total limit minus what is left, e.g. 10 minus 4 gives 6.
		/// </summary>
		public int GetDonateMaxLimit()
		{
			var online = OnlineStateManager.Instance.GetOnline(uid);
			if(online == null)
			{
				return 0;
			}
			
			return online.GetTotalLimit(true);
		}
		
		public int GetDonatedCurrentLimit()
		{
			var online = OnlineStateManager.Instance.GetOnline(uid);
			if(online == null)
			{
				return 0;
			}
			
			return (online.GetTotalLimit(true) - online.GetLimitLeft(true));
		}

		public string Name { get { return null; }}

		/// <summary>
		/// Builds an attack record from the first opponent slot; returns null when the slot is
		/// empty or the defender is not in either war roster. Reading squad names and badges
		/// requires our squad info and its enemy_squad to be loaded; the enemy flag swaps which
		/// squad is shown as attacker.
		/// </summary>
		internal SquadWarAttack GetFirstAtack(bool enemy)
		{
			if(string.IsNullOrEmpty(opponent_1_uid))
			{
				return null;
			}

			SyncData.SquadWarMember opponent = ClassSingleton<LibModel>.I.OurSquadInfo == null ? null : ClassSingleton<LibModel>.I.OurSquadInfo.GetOpponentByUid(opponent_1_uid);
			if(opponent == null)
			{
				return null;
			}
			
			SquadWarAttack attack = new SquadWarAttack();
			attack.ident = opponent_1_ident;
			attack.attacker_uid = uid;
			attack.defender_uid = opponent_1_uid;
			attack.created_at = opponent_1_replay_created_at;
			attack.attacker_name = name;	
			attack.defender_name = opponent.name;
			attack.stars = opponent_1_stars;
			// Max stars is taken from the defender's defence_status, not from the per-battle
			// maximum.
			attack.max_stars =  opponent.defence_status;
			attack.damage_percent = opponent_1_dmg_percent;
			attack.attacker_squad_id = squad_id;
			attack.attacker_squad_name = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.name : ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.name;
			attack.attacker_squad_badge = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.badge : ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.badge;
			attack.defender_squad_id = enemy_squad_id;
			attack.defender_squad_name = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.name : ClassSingleton<LibModel>.I.OurSquadInfo.name;
			attack.defender_squad_badge = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.badge : ClassSingleton<LibModel>.I.OurSquadInfo.badge;
			return attack;
		}
		
		/// <summary>
		/// Same as GetFirstAtack, but reads the second opponent slot.
		/// </summary>
		internal SquadWarAttack GetSecondAtack(bool enemy)
		{
			if(string.IsNullOrEmpty(opponent_2_uid))
			{
				return null;
			}
			
			SyncData.SquadWarMember opponent = ClassSingleton<LibModel>.I.OurSquadInfo == null ? null : ClassSingleton<LibModel>.I.OurSquadInfo.GetOpponentByUid(opponent_2_uid);
			if(opponent == null)
			{
				return null;
			}
			
			SquadWarAttack attack = new SquadWarAttack();
			attack.ident = opponent_2_ident;
			attack.attacker_uid = uid;
			attack.defender_uid = opponent_2_uid;
			attack.created_at = opponent_2_replay_created_at;
			attack.attacker_name = name;	
			attack.defender_name = opponent.name;
			attack.stars = opponent_2_stars;
			attack.max_stars =  opponent.defence_status;
			attack.damage_percent = opponent_2_dmg_percent;
			attack.attacker_squad_id = squad_id;
			attack.attacker_squad_name = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.name : ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.name;
			attack.attacker_squad_badge = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.badge : ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.badge;
			attack.defender_squad_id = enemy_squad_id;
			attack.defender_squad_name = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.name : ClassSingleton<LibModel>.I.OurSquadInfo.name;
			attack.defender_squad_badge = !enemy ? ClassSingleton<LibModel>.I.OurSquadInfo.enemy_squad.badge : ClassSingleton<LibModel>.I.OurSquadInfo.badge;
			return attack;
		}

		/// <summary>
		/// Picks the attack on this member with the most stars, using damage to break ties; on a
		/// full tie the one met first in the newest-first list stays. Returns null when nothing is
		/// loaded or nothing matches.
		/// </summary>
		internal SquadWarAttack GetEnemyBestAttack()
		{
			if(ClassSingleton<LibModel>.I.OurSquadInfo == null)
			{
				return null;
			}

			List<SquadWarAttack> attacks = ClassSingleton<LibModel>.I.OurSquadInfo.GetAttacks();
			if(attacks == null || attacks.Count == 0 )
			{
				return null;
			}

			SquadWarAttack result = null;

			for (int i = 0; i < attacks.Count; i++)
			{
				if(attacks[i].defender_uid == uid)
				{
					if(result == null || result.stars < attacks[i].stars || (result.stars == attacks[i].stars && result.damage_percent < attacks[i].damage_percent))
					{
						result = attacks[i];
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Lists the attackers of every cached attack against this member, newest first; repeat
		/// attacks by one player show up more than once. Returns null, not an empty list, when
		/// there are no attacks at all.
		/// </summary>
		internal List<string> GetAttackers()
		{
			if(ClassSingleton<LibModel>.I.OurSquadInfo == null)
			{
				return null;
			}
			
			List<SquadWarAttack> attacks = ClassSingleton<LibModel>.I.OurSquadInfo.GetAttacks();
			if(attacks == null || attacks.Count == 0)
			{
				return null;
			}
			
			List<string> result = new List<string>();
			
			for (int i = 0; i < attacks.Count; i++)
			{
				if(attacks[i].defender_uid == uid)
				{
					result.Add(attacks[i].attacker_uid);
				}
			}
			
			return result;
		}

		/// <summary>
		/// Returns the filled opponent slots in order; the list may be empty but is never null.
		/// </summary>
		internal List<string> GetTargets()
		{
			List<string> result = new List<string>();
			if(!string.IsNullOrEmpty(opponent_1_uid))
			{
				result.Add(opponent_1_uid);
			}
			if(!string.IsNullOrEmpty(opponent_2_uid))
			{
				result.Add(opponent_2_uid);
			}

			return result;
		}

		/// <summary>
		/// True while the lock time, in server seconds, is still ahead of the current server time.
		/// </summary>
		internal bool UnderAttack()
		{
			return attack_locked_till > MonoSingleton<SyncQueue>.I.serverTimeSec;
		}

		/// <summary>
		/// Compares squad_id with our basic squad id; returns false when that info is not loaded.
		/// </summary>
		public bool IsEnemy()
		{
			if(ClassSingleton<LibModel>.I.OurSquadBasicInfo == null)
			{
				return false;
			}
			return ClassSingleton<LibModel>.I.OurSquadBasicInfo.id != squad_id;
		}
	}

	public class SquadWarDonateItem
	{
		public int count;
	}

	/// <summary>
	/// A dictionary whose Add returns itself so calls can be chained; the new modifier hides the
	/// base Add, so chaining works only through a DeployAction reference.
	/// </summary>
	public class DeployAction : Dictionary<string, object>
	{
		public new DeployAction Add(string key, object value)
		{
			base.Add(key, value);
			return this;
		}
	}

	public class SquadBasicInfo
	{
		public int id;
		public string name;
		public Badge badge;
		public int role;
		public int lvl;
		public int exp;
		public SquadWarState squad_war_state;
		public int last_matchmaking_run;
	}

	/// <summary>
	/// A chat entry; the short JsonName keys map the core fields, and the donation properties read
	/// live online state for the sender.
	/// </summary>
	public class ChatMessage : IScrollItemData
	{
			public int id;
			[JsonName("tp")]
			public ChatMessageMode type;
			[JsonName("msg")]
			public string message;
			[JsonName("msg_p")]
			public string[] message_params;

			[JsonName("s_u")]
			public string sender_uid;
			[JsonName("s_n")]
			public string sender_name;
			[JsonName("s_l")]
			public int sender_level;
			[JsonName("s_q_r")]
			public int sender_squad_role;
			[JsonName("s_q_n")]
			public string sender_squad_name;
			[JsonName("ts")]
			public int timestamp;
			[JsonName("sf_ts")]
			public long sf_timestamp;

		public string replay_ident;
		public string attacker_squad;
		public Badge attacker_squad_badge;
		public string attacker_name;
		public string defender_name;
		public int percent;
		public int stars;
		public bool is_attack;
		public int ai_version;
		public int trophy_count;
		public bool is_squad_war_replay;
		public string yes_no_buttons_label;
		public string yes_button_text;
		public string no_button_text;
		public int damage_percent;
		[JsonName("s_id")]
		public int squad_id;
		public bool ignore;

		private string _ident;

		public bool OnlineLoaded()
		{
			return OnlineStateManager.Instance.GetOnline(sender_uid) != null;
		}

		/// <summary>
		/// Builds a reinforcement request entry for a user with the fixed message key; the type is
		/// not set here.
		/// </summary>
		public static ChatMessage CreateChatMessageForUser(string userUid, string userName, bool squadWar, int squadWarId)
		{
			ChatMessage result = new SyncData.ChatMessage();
			result.sender_uid = userUid;
			result.sender_name = userName;
			result.is_squad_war = squadWar;
			result.squad_war_id = squadWarId;
			result.message = GlobalConstants.DialogStrings.NeedsReinforcementUnits;
			return result;
		}

		/// <summary>
		/// Computed once and cached; e.g. sender "u1", timestamp 100 and id 7 give "u11007".
		/// Changing those fields later does not change the cached value.
		/// </summary>
		public string getIdent()
		{
			if (_ident == null)
				_ident = sender_uid + timestamp.ToString() + id.ToString();
			return _ident;
		}
		
		public bool IsItOurs()
		{
			return sender_uid == MonoSingleton<UserInfo>.I.uniqueIdentifier;
		}

		[JsonName("isw")]
		public bool is_squad_war;
		
		[JsonName("swid")]
		public int squad_war_id;
		
		
		/// <summary>
		/// Units already donated, i.e. limit minus what is left, clamped to 0..limit; e.g. limit 5
		/// with 2 left gives 3.
		/// </summary>
		public int limit_donated
		{
			get
			{
				return Mathf.Clamp(limit - limit_left, 0, limit);
			}
		}
		/// <summary>
		/// The donation limit properties return 0 when no online state is loaded for the sender, so
		/// a missing state looks the same as a fully donated request.
		/// </summary>
		public int limit_left
		{
			get
			{
				var ono = OnlineStateManager.Instance.GetOnline(sender_uid);
				if(ono == null)
				{
					return 0;
				}

				return ono.GetLimitLeft(is_squad_war);
			}
		}

		public int max_user_limit
		{
			get
			{
				return OnlineStateManager.OnlineAndVersion.GetUserUnitsMax(is_squad_war);
			}
		}
		
		public int user_limit
		{
			get
			{
				var ono = OnlineStateManager.Instance.GetOnline(sender_uid);
				if(ono == null)
				{
					return 0;
				}
				return ono.GetUserUnitsToDonateLeft(MonoSingleton<UserInfo>.I.userName, is_squad_war);
			}
		}
		
		public int limit
		{
			get
			{
				var ono = OnlineStateManager.Instance.GetOnline(sender_uid);
				if(ono == null)
				{
					return 0;
				}
				return ono.GetTotalLimit(is_squad_war);
			}
		}
		
		/// <summary>
		/// Needs room for the current user and an unfilled request; with no online state both
		/// checks see 0, so the result is false.
		/// </summary>
		public bool CanDonate()
		{
			return user_limit > 0 && !RequestFullyDonated();
		}
		
		public bool RequestFullyDonated()
		{			
			return limit_left <= 0 ;
		}
		
		/// <summary>
		/// Localizes the message key and, when parameters exist, passes them to string.Format; an
		/// empty message gives an empty string.
		/// </summary>
		public string GetLocalizedMessage()
		{
			if(string.IsNullOrEmpty(message))
			{
				return string.Empty;
			}
			
			if(message_params != null && message_params.Length > 0)
				return string.Format(L10N.GetLocalizedOrInputValue(message), message_params);
			else
				return L10N.GetLocalizedOrInputValue(message);
		}
		
		/// <summary>
		/// The war id only matters for squad-war requests; for ordinary requests any squadWarId
		/// matches.
		/// </summary>
		public bool IsItSameRequest(string senderUid, bool forSquadWar, int squadWarId = 0)
		{
			return type == ChatMessageMode.DonateMessage
				&& sender_uid == senderUid
					&& is_squad_war == forSquadWar 
					&& (!forSquadWar || squad_war_id == squadWarId);
		}
		
		public void SaveLastSquadChatMessageTimestamp()
		{
			PlayerPrefsManager.SetInt("chat_last_msg", timestamp);
		}
		
		public string Name { get { return null; }}

		internal bool DonatedAtLeastOne()
		{
			var ono = OnlineStateManager.Instance.GetOnline(sender_uid);
			if(ono == null)
			{
				return false;
			}
			return ono.GetUserUnitsToDonated(MonoSingleton<UserInfo>.I.userName, is_squad_war) > 0;
		}

		/// <summary>
		/// Returns true when our squad info is not loaded, so membership is assumed rather than
		/// denied.
		/// </summary>
		public bool in_squad
		{
			get
			{
				if(ClassSingleton<LibModel>.I.OurSquadInfo == null)
				{
					return true;
				}

				return ClassSingleton<LibModel>.I.OurSquadInfo.GetSquadMember(sender_uid) != null;
			}
		}

		/// <summary>
		/// Per-tool fade flags keyed by a caller-supplied hash; unknown keys read as false.
		/// </summary>
		private Dictionary<int, bool> _fadeout = new Dictionary<int, bool>();
		
		public void SetFadeout(int toolHash, bool value)
		{
			_fadeout[toolHash] = value;
		}
		
		public bool Fadeout(int toolHash)
		{
			return DictionaryUtils.GetValueOrDefault(_fadeout, toolHash, false);
		}

		/// <summary>
		/// Keeps the spinner entry at the end of the list: a spinner found at any index above zero
		/// is removed, then a fresh one is appended. Exceptions are logged and not rethrown; null
		/// or empty lists are left unchanged.
		/// </summary>
		public static void ControlSpinnerMessage(List<ChatMessage> messages)
		{
			try
			{
				if(messages == null || messages.Count == 0)
				{
					return;
				}

				int spinnerIndex = messages.FindIndex(delegate(ChatMessage el) { return el.type == ChatMessageMode.Spinner; });
				if(spinnerIndex > 0)
				{
					messages.RemoveAt(spinnerIndex);
				}
				messages.Add( new ChatMessage() { type = ChatMessageMode.Spinner } );
			}
			catch(Exception e)
			{
				zalleZo.Error("SmartFoxManager", e.ToString());
			}
		}
	}

	/// <summary>
	/// Result data for a replay check, including destroyed counts and the raw battle dictionary.
	/// </summary>
	public class ReplayCheckData
	{
		public int replay_id;
		public int stars;
		public int minerals;
		public int uranium;
		public int gold_ore;
		public int crystal;
		public Dictionary<string, int> attack_info_destroyed;
		public int replay_day;
		public bool is_checked;
		public int battle_id;
		public string battle_uid;
		public Dictionary<string, object> battle;
	}
	
	public class Flags
	{
		public string sale_type;
	}

	/// <summary>
	/// Squad-war phases; None and idle are aliases of none and share its value 0.
	/// </summary>
	public enum SquadWarState
	{
		none = 0,
		searching = 1,
		preparing = 2,
		active = 3,
		results = 4,
		None = none,
		idle = none,
	}
}
