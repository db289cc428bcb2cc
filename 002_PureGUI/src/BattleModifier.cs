/*
 * Settles a finished attack against another player's base. `apply_battle_modifier` swaps the
 * model's world for the opponent's and walks the opponent's map to total hitpoints and sort
 * storages, collectors, spaceports and the command center. It then works out how much of each
 * resource is lootable, spreads that amount over those objects, and converts the per-object
 * `damage_done` into what the attacker took, stars, trophies and resource losses. Outside dry mode
 * it also deducts deployed units or perk energy from the attacker, then writes every result back
 * into `cmd`. All helpers share the static `_modifier_params` scratch dictionary and the
 * `LibModel` singleton's `world`, which must be restored before any return that follows the swap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Stateless apart from `_modifier_params`. Every method signals failure by returning a non-empty
/// dictionary (usually with a "code" entry) and success by returning null.
/// </summary>
public static class BattleModifier
{
	/// <summary>
	/// Scratch argument bag reused by every `LibModifiers` call in this class. Callers clear and
	/// refill it right before each call, because any helper invoked in between overwrites its
	/// contents.
	/// </summary>
	static Dictionary<string, object> _modifier_params = new Dictionary<string, object>();

	/// <summary>
	/// Clamps the level difference (opponent minus attacker) into the configured [min, max] range
	/// and reads the matching "cc_modifier_N" value from `params_`. Example: min -2, max 3,
	/// attacker 5, opponent 10 gives diff 5, which is above 3, so the key "cc_modifier_3" is used.
	/// </summary>
	static double get_cc_modifier(Dictionary<string, object> params_, int attacker_cc_level, int opponent_cc_level)
	{
		// The bounds go through `ToString` and `Parse`, so they may be stored as strings or as
		// boxed numbers.
		int cc_modifier_max = int.Parse(params_[ScriptParams.cc_modifier_max].ToString());
		int cc_modifier_min = int.Parse(params_[ScriptParams.cc_modifier_min].ToString());
		int diff = opponent_cc_level - attacker_cc_level;
		if (diff > cc_modifier_max)
		{
			return double.Parse(params_[string.Format("cc_modifier_{0}", cc_modifier_max)].ToString());
		}
		if (diff < cc_modifier_min)
		{
			return double.Parse(params_[string.Format("cc_modifier_{0}", cc_modifier_min)].ToString());
		}
		return double.Parse(params_[string.Format("cc_modifier_{0}", diff)].ToString());
	}

	public static Dictionary<string, object> apply_battle_modifier(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// The opponent world must be loaded with a map before anything is computed. Otherwise an
		// error dictionary is returned and no model state is touched.
		if (ClassSingleton<LibModel>.get.opponent == null || !ClassSingleton<LibModel>.get.opponent.ContainsKey("map"))
		{
			Dictionary<string, object> res = new Dictionary<string, object>();
			res.Add("code", "opponent's world was not loaded");
			return res;
		}
		// When set, a full-hp `Entity` record is built for each counted object in `resources_data`
		// and returned through `cmd` at the end.
		bool intermediate_run = (bool)DictionaryUtils.GetValueOrDefault<string, object>(cmd, "intermediate_run", false);
		// These three reads happen before the world swap, so they come from the world active on
		// entry. They are the baseline used at the end to cap earnings against that same world's
		// limits.
		int opponent_minerals_available = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.minerals.ToString());
		int opponent_gas_available = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.uranium.ToString());
		int opponent_gold_available = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.gold_ore.ToString());
		// `is_pve` is true exactly when `cmd` carries no mission key. Every later branch on
		// `is_pve` follows this definition.
		bool is_pve = cmd.ContainsKey(ScriptParams.mission) ? false : true;
		cmd[Commands.pvp] = (is_pve ? 1 : 0);
		// Time used for collector collection and boost checks: `fixed_collect` if present, else
		// `at`, else 0.
		int attacker_time_at = (int)DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.fixed_collect, DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.at, 0));
		int mission_deposits_minerals = 0;
		int mission_deposits_gas = 0;
		int mission_deposits_ore = 0;
		Dictionary<int, IntermediateBattleResults.Entity> resources_data = new Dictionary<int, IntermediateBattleResults.Entity>();
		int asteroid_id = (int)DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.asteroid_id, 0);
		// With a mission and no asteroid, the mission's deposits in the pve node are read. They
		// are removed later from the opponent's totals before loot is computed.
		if (!is_pve && asteroid_id == 0)
		{
			mission_deposits_minerals = ClassSingleton<LibModel>.get.Get(ScriptParams.pve, cmd[ScriptParams.mission].ToString(), ScriptParams.minerals);
			mission_deposits_gas = ClassSingleton<LibModel>.get.Get(ScriptParams.pve, cmd[ScriptParams.mission].ToString(), ScriptParams.uranium);
			mission_deposits_ore = ClassSingleton<LibModel>.get.Get(ScriptParams.pve, cmd[ScriptParams.mission].ToString(), ScriptParams.gold_ore);
		}
		// `battle_started_at` is in milliseconds. `battle_started` is whole seconds, e.g. 12345678
		// ms becomes 12345 s. The millisecond value is still needed for unit limit times.
		long battle_started_at = long.Parse(cmd[Commands.battle_started_at].ToString());
		int battle_started = (int)Math.Floor(battle_started_at / 1000d);
		// Commits the current world's pending changes and keeps them in `changes`. They are
		// applied to the log only after the world is restored at the end of the battle-state
		// branch.
		Changes changes = ClassSingleton<LibModel>.get.Commit(true, true);
		Dictionary<string, object> world_ = ClassSingleton<LibModel>.get.world;
		// From here on, every Get and Set targets the opponent's data. Each error return below
		// restores `world_` first, or the caller would be left on the opponent's world.
		ClassSingleton<LibModel>.get.world = ClassSingleton<LibModel>.get.opponent;
		int opponent_cc_code = ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.upgrades, "40100");//unfortunatly, there is no another way to get lvl of enemy's CC
		// May return null when the opponent has no such upgrade entry. The loot branch and
		// `apply_resource_percent` check for null before using it.
		Dictionary<string, object> opponent_cc_item = LibProcessor.GetConfigItemByCode(opponent_cc_code);
		// Stays 0 if no command-center object is found, in which case later CC reads and writes go
		// to map key "0".
		int cc_minerals_id = 0;
		int cc_minerals_hp = 0;
		// Capacities come from the opponent's limits. Minerals and uranium later have the CC
		// capacity removed so only storage capacity is left; gold ore keeps the full limit.
		int max_uranium_capacity = ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.limits, ResourceType.uranium.ToString());
		List<int> destroyed_storage_uranium = new List<int>();
		int max_minerals_capacity = ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.limits, ResourceType.minerals.ToString());
		List<int> destroyed_storage_minerals = new List<int>();
		int max_gold_ore_capacity = ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.limits, ResourceType.gold_ore.ToString());
		List<int> destroyed_storage_gold_ore = new List<int>();
		// Receives every collector on the opponent's map, whether or not it is damaged in the
		// battle.
		List<int> destroyed_collector = new List<int>();
		int total_hitpoints = 0;
		List<int> spaceport_minerals = new List<int>();
		List<int> spaceport_uranium = new List<int>();
		List<int> spaceport_gold_ore = new List<int>();
		List<string> server_changes = new List<string>();
		// Classification pass over the opponent's map. Each key is an object id string; its code
		// is resolved to a config item.
		foreach (var res in ClassSingleton<LibModel>.get.opponent[ScriptParams.map] as Dictionary<string, object>)
		{
			int code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ScriptParams.code);
			Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode(code);
			int id = int.Parse(res.Key);
			string[] current_classes = DictionaryUtils.GetValueOrDefault<string, object>(config_item, ScriptParams.classes, null) as string[];
			// Objects without a classes array, or with an indestructible class, take no part in
			// hitpoint totals or loot.
			if (current_classes == null)
			{
				continue;
			}
			if (CanNotBeDestroyed(current_classes))
			{
				continue;
			}
			IntermediateBattleResults.Entity entity = null;
			// Walls and bombs are left out of `total_hitpoints` and get no `Entity`. Every other
			// counted object adds its buffed maximum hitpoints.
			if (Array.IndexOf(current_classes, TriggerClasses.wall) == -1 && Array.IndexOf(current_classes, TriggerClasses.bomb) == -1)
			{
				var configParams = config_item;
				// A constructed heroplace that defends is measured with its hero's config, so the
				// hero's hitpoints count instead of the building's.
				var heroParams = GetHeroplaceParams(res.Key, config_item);
				if (heroParams != null)
				{
					//If it is heroplace then we need to use params from hero
					configParams = heroParams;
				}
				
				// The base value comes from `configParams` (possibly the hero), but the buff
				// lookup still uses the building's `config_item`.
				int current_max_hitpoints = (int)LibModifiers.get.get_buffed_value(configParams[ScriptParams.Hitpoints],
															CommandParams.Hitpoints, config_item);
				total_hitpoints += current_max_hitpoints;
				// The entity starts at full health with resource type none. The type is refined
				// below if the object stores or collects a resource.
				if (intermediate_run)
				{
					entity = new IntermediateBattleResults.Entity();
					entity.hp_max = current_max_hitpoints;
					entity.hp_now = entity.hp_max;
					entity.type = ResourceType.none;
					resources_data[id] = entity;
				}
			}

			bool is_spaceport = Array.IndexOf(current_classes, TriggerClasses.spaceport_storage) != -1;

			// The command center, storages and spaceport storages share the capacity logic.
			// Collectors are handled only in the else branch, so an object with both classes is
			// treated as a storage.
			if (Array.IndexOf(current_classes, TriggerClasses.command_center) != -1
				|| Array.IndexOf(current_classes, TriggerClasses.storage) != -1 || is_spaceport)
			{
				int current_capacity = 0;
				// An upgrade under construction keeps the capacity of the level it upgrades from.
				// Any other building under construction gets 0. A finished building uses its own
				// `MaxStored`.
				if (ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ScriptParams.state) == LibBuildings.under_constraction
					&& Array.IndexOf(current_classes, TriggerClasses.upgrade) != -1)
				{
					int old_code = (int)config_item[ConfigParams.UpgradeFrom];
					current_capacity = (int)LibProcessor.GetConfigItemByCode(old_code)[ConfigParams.MaxStored];
				}
				else if (ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ScriptParams.state) != LibBuildings.under_constraction)
				{
					current_capacity = (int)config_item[ConfigParams.MaxStored];
				}

				// The command center's id and buffed hitpoints are remembered, and its capacity is
				// written to the map so it can be read back as `cc_capacity`.
				if (Array.IndexOf(current_classes, TriggerClasses.command_center) != -1)
				{
					cc_minerals_id = int.Parse(res.Key);
					cc_minerals_hp = (int)LibModifiers.get.get_buffed_value(config_item[ScriptParams.Hitpoints],
													CommandParams.Hitpoints, config_item);
					ClassSingleton<LibModel>.get.Set(ScriptParams.map, res.Key, ScriptParams.capacity, current_capacity);
				}
				else
				{
					// The resource is matched by comparing the config string with the enum names.
					// Spaceports go to their own lists and are looted by percentage rather than by
					// capacity share.
					if (config_item[ResParams.Resource].ToString() == ResourceType.minerals.ToString())
					{
						if (is_spaceport)
						{
							spaceport_minerals.Add(id);
						}
						else
						{
							destroyed_storage_minerals.Add(id);
						}
						if (intermediate_run)
						{
							entity.type = ResourceType.minerals;
						}
					}
					else if (config_item[ResParams.Resource].ToString() == ResourceType.uranium.ToString())
					{
						if (is_spaceport)
						{
							spaceport_uranium.Add(id);
						}
						else
						{
							destroyed_storage_uranium.Add(id);
						}
						if (intermediate_run)
						{
							entity.type = ResourceType.uranium;
						}
					}
					else if (config_item[ResParams.Resource].ToString() == ResourceType.gold_ore.ToString())
					{
						if (is_spaceport)
						{
							spaceport_gold_ore.Add(id);
						}
						else
						{
							destroyed_storage_gold_ore.Add(id);
						}
						if (intermediate_run)
						{
							entity.type = ResourceType.gold_ore;
						}
					}
					// Only regular storages get a capacity on the map. `set_storages_resources`
					// reads it back to weight each storage's share.
					if (!is_spaceport)
					{
						ClassSingleton<LibModel>.get.Set(ScriptParams.map, res.Key, ScriptParams.capacity, current_capacity);
					}
				}
			}
			else if (Array.IndexOf(current_classes, TriggerClasses.collector) != -1)
			{
				// Only the entity's type is set here. The collector's loot amount is filled in
				// after the collect step below.
				if (intermediate_run)
				{
					var id_row = config_item[ResParams.Resource].ToString();
					if (id_row == ResourceType.uranium.ToString())
					{
						entity.type = ResourceType.uranium;
					}
					else if (id_row == ResourceType.minerals.ToString())
					{
						entity.type = ResourceType.minerals;
					}
					else if (id_row == ResourceType.gold_ore.ToString())
					{
						entity.type = ResourceType.gold_ore;
					}
				}
				destroyed_collector.Add(id);
			}
		}

		// Defaults, replaced in each branch below. With a mission everything is fully lootable and
		// uncapped. In squad war only storages and ore are lootable. Otherwise the values come
		// from `params_` and are then overridden per opponent CC level.
		int max_storages_percent = 100;
		int max_storages_absolute = Int32.MaxValue;
		int max_collector_percent = 100;
		int max_loot_ore = 1600;
		int ore_loot_percent = 6;
		int ore_collectors_percent = 75;
		int spaceport_loot_percent = 50;
		bool squad_war = (bool)DictionaryUtils.GetValueOrDefault<string, object>(cmd, "squadwar", false);
		// For example, with a mission `max_loot_ore` becomes `Int32.MaxValue` and all percentages
		// become 100.
		if (!is_pve)
		{
			max_storages_percent = 100;
			max_collector_percent = 100;
			spaceport_loot_percent = 100;
			max_storages_absolute = Int32.MaxValue;
			ore_collectors_percent = 100;
			max_loot_ore = Int32.MaxValue;
			ore_loot_percent = 100;
		}
		else if (squad_war)
		{
			max_storages_percent = 100;
			max_collector_percent = 0;
			spaceport_loot_percent = 0;
			max_storages_absolute = Int32.MaxValue;
			ore_collectors_percent = 0;
			max_loot_ore = Int32.MaxValue;
			ore_loot_percent = 100;
		}
		else
		{
			// Casts assume `params_` holds boxed ints for these keys; a missing key throws.
			max_storages_percent = (int)params_[ScriptParams.max_storages_percent];
			max_storages_absolute = (int)params_[ScriptParams.max_storages_absolute];
			max_collector_percent = (int)params_[ScriptParams.max_collector_percent];
			// The opponent CC code is reported back only in this branch.
			cmd[Commands.opponent_cc_code] = opponent_cc_code;
			if (opponent_cc_item != null)
			{
				if (opponent_cc_item.ContainsKey(ScriptParams.CrystalDropChance))
				{
					// Marks the battle as eligible for a drop check. The flag can be cleared again
					// after the stars are known.
					cmd[Commands.check_drop] = 1;
				}

				// Each value from the opponent's CC config falls back to the value already chosen
				// when its key is absent.
				max_storages_percent = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, "loot_percent", max_storages_percent);
				max_storages_absolute = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ScriptParams.max_loot, max_storages_absolute);
				max_collector_percent = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ScriptParams.collectors_percent, max_collector_percent);
				max_loot_ore = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ScriptParams.max_loot_ore, max_loot_ore);
				ore_loot_percent = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ScriptParams.ore_loot_percent, ore_loot_percent);
				ore_collectors_percent = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ScriptParams.ore_collectors_percent, ore_collectors_percent);
				spaceport_loot_percent = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ScriptParams.spaceport_loot_percent, spaceport_loot_percent);
			}
		}

		int storage_minerals = 0;
		int storage_gas = 0;
		int storage_ore = 0;

		// Reads back the capacity written for the command center during the classification pass.
		int cc_capacity = ClassSingleton<LibModel>.get.Get(ScriptParams.map, cc_minerals_id.ToString(), ScriptParams.capacity);

		int max_cc_loot_minerals = 0;
		int max_cc_loot_gas = 0;
		int max_cc_loot_ore = 0;

		// The CC's extra share is applied only when the global constant is non-zero, there is no
		// mission, and the opponent CC config was found.
		bool apply_resource_percent = ConfigConstants.resources_in_cc != 0 && is_pve && opponent_cc_item != null;
		// Now read from the opponent's world. This is the pool loot is taken from, adjusted below
		// for mission deposits and squad war.
		int opponent_resource_minerals = ClassSingleton<LibModel>.get.Get("user", ScriptParams.resources, ResourceType.minerals.ToString());
		if (!is_pve)
		{
			opponent_resource_minerals -= mission_deposits_minerals;
		}
		if (squad_war)
		{
			opponent_resource_minerals = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, "squad_war_minerals", 0);
		}
		int max_cc_loot_percent_absolute_minerals = 0;

		// Leaves only the storage capacity, which `set_storages_resources` uses as the denominator
		// when sharing loot.
		max_uranium_capacity -= cc_capacity;
		max_minerals_capacity -= cc_capacity;
		//LOOT
		if (opponent_resource_minerals > cc_capacity)
		{
			storage_minerals = cc_capacity;
			max_cc_loot_percent_absolute_minerals = (int)Math.Floor(Math.Min(max_storages_absolute, Math.Floor((opponent_resource_minerals - cc_capacity) * max_storages_percent / 100d)));
			// The CC takes `resource_percent` of the storage loot on top of its capacity. With
			// 10%: 150 moves from 1500 to the CC, leaving 1350 for storages and 2150 in the CC.
			if (apply_resource_percent)
			{
				max_cc_loot_minerals = ((int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ConfigParams.resource_percent, 0) * max_cc_loot_percent_absolute_minerals) / 100;
				max_cc_loot_percent_absolute_minerals -= max_cc_loot_minerals;
				max_cc_loot_minerals += cc_capacity;
				storage_minerals = max_cc_loot_minerals;
			}
		}
		else
		{
			// At or below the CC capacity, everything is held in the command center and storages
			// get nothing.
			storage_minerals = opponent_resource_minerals;
		}
		// The command center's share. It is written to the CC map object later and read back when
		// the CC is damaged.
		int cc_storage_minerals = storage_minerals;

		int opponent_resource_gas = ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.resources, ResourceType.uranium.ToString());
		if (!is_pve)
		{
			opponent_resource_gas -= mission_deposits_gas;
		}
		if (squad_war)
		{
			opponent_resource_gas = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, "squad_war_uranium", 0);
		}
		int max_cc_loot_percent_absolute_gas = 0;
		// Same split as minerals, using the uranium pool and the same CC capacity.
		if (opponent_resource_gas > cc_capacity)
		{
			storage_gas = cc_capacity;
			max_cc_loot_percent_absolute_gas = (int)Math.Floor(Math.Min(max_storages_absolute, Math.Floor((opponent_resource_gas - cc_capacity) * max_storages_percent / 100d)));
			if (apply_resource_percent)
			{
				max_cc_loot_gas = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ConfigParams.resource_percent, 0) * max_cc_loot_percent_absolute_gas / 100;
				max_cc_loot_percent_absolute_gas -= max_cc_loot_gas;
				max_cc_loot_gas += cc_capacity;
				storage_gas = max_cc_loot_gas;
			}
		}
		else
		{
			storage_gas = opponent_resource_gas;
		}
		int cc_storage_gas = storage_gas;

		int opponent_resource_ore = ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.resources, ResourceType.gold_ore.ToString());
		if (!is_pve)
		{
			opponent_resource_ore -= mission_deposits_ore;
		}
		if (squad_war)
		{
			opponent_resource_ore = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, "squad_war_gold_ore", 0);
		}
		int max_cc_loot_percent_absolute_ore = 0;
		// Ore has no CC capacity split: a percentage of the whole pool capped by `max_loot_ore`.
		// Example: 5000 ore at 6% gives 300, under a cap of 1600, so 300.
		max_cc_loot_percent_absolute_ore = (int)Math.Floor(Math.Min(max_loot_ore, Math.Floor(opponent_resource_ore * ore_loot_percent / 100d)));
		// Without this branch the CC holds no ore and all lootable ore goes to ore storages.
		if (apply_resource_percent)
		{
			max_cc_loot_ore = (int)DictionaryUtils.GetValueOrDefault<string, object>(opponent_cc_item, ConfigParams.resource_percent, 0) * max_cc_loot_percent_absolute_ore / 100;
			max_cc_loot_percent_absolute_ore -= max_cc_loot_ore;
			storage_ore = max_cc_loot_ore;
		}
		int cc_storage_ore = storage_ore;

		// Total lootable from CC plus storages. Collector loot is added on top in the loop below.
		storage_minerals += max_cc_loot_percent_absolute_minerals;
		storage_gas += max_cc_loot_percent_absolute_gas;
		storage_ore += max_cc_loot_percent_absolute_ore;

		//COLLECTORS
		int spaceport_loot_minerals = 0;
		// The `spaceport_loot_*` counters accumulate the whole lootable amount from collectors,
		// spaceports, the CC and storages. They become the "after splicing" and "available"
		// outputs.
		int spaceport_loot_uranium = 0;
		int spaceport_loot_gold_ore = 0;

		Dictionary<int, CollectorResources> destroyed_collector_statistic = new Dictionary<int, CollectorResources>();
		// Runs a collect on every collector at the attack time to learn what it holds. The looted
		// percentage of that amount becomes the collector's stored loot.
		foreach (int collector in destroyed_collector)
		{
			int code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, collector.ToString(), ScriptParams.code);
			int state = ClassSingleton<LibModel>.get.Get(ScriptParams.map, collector.ToString(), ScriptParams.state);
			Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode(code);
			ResourceType resource_type = (ResourceType)System.Enum.Parse(typeof(ResourceType), config_item[ResParams.Resource].ToString());

			CollectAction collect = new CollectAction(code,
				state,
				collector);
			int loot = 0;
			collect.AddParameter(ScriptParams.at, attacker_time_at);
			// The collect runs against the opponent's world. Its output is read from the map's
			// "out" field in dry mode and from `OutValue` otherwise.
			string error = collect.Execute(true, true, true, !ClassSingleton<LibModel>.get.DryMode);
			// A failed collect leaves a zero record of type none, which is still saved for the
			// collector below.
			CollectorResources set_local = new CollectorResources(0, 0, ResourceType.none);
			if (string.IsNullOrEmpty(error))
			{
				int collect_out = 0;
				if (ClassSingleton<LibModel>.get.DryMode)
				{
					collect_out = ClassSingleton<LibModel>.get.Get(ScriptParams.map, collector.ToString(), "out");
				}
				else
				{
					collect_out = collect.OutValue;
				}
				if (resource_type == ResourceType.minerals)
				{
					// Example: 837 collected at a 50% collector percentage gives floor(418.5) =
					// 418 lootable minerals.
					loot = (int)Math.Floor(Math.Floor(collect_out * max_collector_percent / 100d));
					storage_minerals = storage_minerals + loot;
					spaceport_loot_minerals = spaceport_loot_minerals + loot;
					// In dry mode the opponent's mineral total is set to the value computed before
					// the collects, with its mission and squad-war adjustments.
					if (ClassSingleton<LibModel>.get.DryMode)
					{
						ClassSingleton<LibModel>.get.Set(ScriptParams.user, ScriptParams.resources, resource_type.ToString(), opponent_resource_minerals);
					}
				}
				else if (resource_type == ResourceType.uranium)
				{
					loot = (int)Math.Floor(Math.Floor(collect_out * max_collector_percent / 100d));
					storage_gas = storage_gas + loot;
					spaceport_loot_uranium = spaceport_loot_uranium + loot;
					if (ClassSingleton<LibModel>.get.DryMode)
					{
						ClassSingleton<LibModel>.get.Set(ScriptParams.user, ScriptParams.resources, resource_type.ToString(), opponent_resource_gas);
					}
				}
				else if (resource_type == ResourceType.gold_ore)
				{
					// Ore collectors use their own percentage instead of `max_collector_percent`.
					loot = (int)Math.Floor(Math.Floor(collect_out * ore_collectors_percent / 100d));
					storage_ore = storage_ore + loot;
					spaceport_loot_gold_ore = spaceport_loot_gold_ore + loot;
					if (ClassSingleton<LibModel>.get.DryMode)
					{
						ClassSingleton<LibModel>.get.Set(ScriptParams.user, ScriptParams.resources, resource_type.ToString(), opponent_resource_ore);
					}
				}

				set_local.ValueTotal = collect_out;
				set_local.Val = loot;
				set_local.Type = resource_type;
				if (intermediate_run)
				{
					IntermediateBattleResults.Entity entity = resources_data[collector];
					entity.resources_capacity = loot;
					entity.resources_left = loot;
				}
			}
			destroyed_collector_statistic.Add(collector, set_local);
		}
		//save resources for collectors
		foreach (var dic in destroyed_collector_statistic)
		{
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, dic.Key.ToString(), ScriptParams.resource_type, (int)dic.Value.Type);
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, dic.Key.ToString(), ScriptParams.resource_count, dic.Value.Val);
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, dic.Key.ToString(), CommandParams.resource_collected_count, dic.Value.ValueTotal);
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, dic.Key.ToString(), CommandParams.resource_lost, 0);
		}

		// Spaceports contribute a percentage of their current cargo; there is one call per
		// resource.
		spaceport_loot_minerals = spaceport_loot_minerals + set_spaceports_resources(spaceport_minerals, spaceport_loot_percent, ResourceType.minerals, intermediate_run, resources_data);
		spaceport_loot_uranium = spaceport_loot_uranium + set_spaceports_resources(spaceport_uranium, spaceport_loot_percent, ResourceType.uranium, intermediate_run, resources_data);
		spaceport_loot_gold_ore = spaceport_loot_gold_ore + set_spaceports_resources(spaceport_gold_ore, spaceport_loot_percent, ResourceType.gold_ore, intermediate_run, resources_data);

		// Stores the command center's share of each resource on its map object, read back when the
		// CC appears in `damage_done`.
		ClassSingleton<LibModel>.get.Set(ScriptParams.map, cc_minerals_id.ToString(), ResourceType.minerals.ToString(), cc_storage_minerals);
		ClassSingleton<LibModel>.get.Set(ScriptParams.map, cc_minerals_id.ToString(), ResourceType.uranium.ToString(), cc_storage_gas);
		ClassSingleton<LibModel>.get.Set(ScriptParams.map, cc_minerals_id.ToString(), ResourceType.gold_ore.ToString(), cc_storage_ore);
		spaceport_loot_minerals = spaceport_loot_minerals + cc_storage_minerals;
		spaceport_loot_uranium = spaceport_loot_uranium + cc_storage_gas;
		spaceport_loot_gold_ore = spaceport_loot_gold_ore + cc_storage_ore;

		//uranium
		spaceport_loot_uranium = spaceport_loot_uranium + set_storages_resources(destroyed_storage_uranium, max_cc_loot_percent_absolute_gas, max_uranium_capacity, ResourceType.uranium, intermediate_run, resources_data, !is_pve);
		//minerals
		spaceport_loot_minerals = spaceport_loot_minerals + set_storages_resources(destroyed_storage_minerals, max_cc_loot_percent_absolute_minerals, max_minerals_capacity, ResourceType.minerals, intermediate_run, resources_data, !is_pve);
		//ore
		spaceport_loot_gold_ore = spaceport_loot_gold_ore + set_storages_resources(destroyed_storage_gold_ore, max_cc_loot_percent_absolute_ore, max_gold_ore_capacity, ResourceType.gold_ore, intermediate_run, resources_data, !is_pve);

		int attacker_resource_minerals = 0;//attacker got
		int attacker_resource_gas = 0;//attacker got
		int attacker_resource_ore = 0;//attacker got

		int mission_deposits_minerals_damage = 0;
		int mission_deposits_uranium_damage = 0;
		int mission_deposits_gold_ore_damage = 0;
		bool repeat_victory = false;
		// defender HQ damage
		int damage_to_user_cc = 0;

		// One "destroyed_<class_id>" entry per destroyed object, walls and bombs included. These
		// are added to the attacker's stats later.
		List<string> destroyed_attributes = new List<string>();
		List<int> destroyed_bombs = new List<int>();

		// `damage_done` maps object id strings to damage dealt. Each entry is turned into
		// destruction flags and the loot taken from that object.
		foreach (var res in cmd["damage_done"] as Dictionary<string, int>)
		{
			int code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ScriptParams.code);
			int original_id = int.Parse(res.Key);
			Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode(code);

			var configParams = config_item;
			// Uses the same hero substitution as the classification pass, so a heroplace's
			// hitpoints here match those counted in `total_hitpoints`.
			var heroParams = GetHeroplaceParams(res.Key, config_item);
			if (heroParams != null)
			{
				//If it is heroplace then we need to use params from hero
				configParams = heroParams;
			}
			int hitpoints = (int)LibModifiers.get.get_buffed_value(configParams[ScriptParams.Hitpoints],
															CommandParams.Hitpoints, config_item);
			// An object counts as destroyed once damage reaches its buffed hitpoints.
			bool is_destroyed = hitpoints <= res.Value;
			if (is_destroyed)//destroyed
			{
				bool is_wall = Array.IndexOf(config_item[ScriptParams.classes] as string[], TriggerClasses.wall) != -1;
				bool is_bomb = Array.IndexOf(config_item[ScriptParams.classes] as string[], TriggerClasses.bomb) != -1;
				// Destroyed bombs are queued for removal or explosion. Other destroyed objects,
				// walls excepted, add their hitpoints to the damage used for the star percentage.
				if (is_bomb)
				{
					destroyed_bombs.Add(int.Parse(res.Key));
				}
				else if(!is_wall)
				{
					damage_to_user_cc += hitpoints;
				}
				destroyed_attributes.Add(string.Format("destroyed_{0}", config_item["class_id"].ToString()));

				// Destroyed walls and bombs hold no resources, so they skip the loot calculation.
				if (is_bomb || is_wall)
				{
					continue;
				}
			}
			int res_curr = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ScriptParams.resource_count);
			// Loot scales with damage: floor(damage × stored / hitpoints). Example: 600 damage on
			// 1200 hp holding 900 gives 450.
			int current_attacker_resource_value = (int)Math.Floor((double)res.Value * res_curr / hitpoints);

			// The command center yields each of its three stored shares in proportion to damage.
			// All of it also counts as loss to be taken from the opponent's resource totals.
			if (original_id == cc_minerals_id)
			{
				int cc_minerals = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ResourceType.minerals.ToString());
				int cc_gas = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ResourceType.uranium.ToString());
				int cc_ore = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ResourceType.gold_ore.ToString());

				int current_cc_minerals = (int)Math.Floor((double)res.Value * cc_minerals / hitpoints);
				int current_cc_gas = (int)Math.Floor((double)res.Value * cc_gas / hitpoints);
				int current_cc_ore = (int)Math.Floor((double)res.Value * cc_ore / hitpoints);
				attacker_resource_gas += current_cc_gas;
				attacker_resource_minerals += current_cc_minerals;
				attacker_resource_ore += current_cc_ore;

				mission_deposits_uranium_damage = mission_deposits_uranium_damage + current_cc_gas;
				mission_deposits_minerals_damage = mission_deposits_minerals_damage + current_cc_minerals;
				mission_deposits_gold_ore_damage = mission_deposits_gold_ore_damage + current_cc_ore;

				// Only damage exactly equal to the CC's hitpoints sets this flag, which
				// `ComputeStars` receives. Without a mission it also increments an event counter.
				if (hitpoints == res.Value)
				{
					repeat_victory = true;
					if (is_pve)
					{
						_modifier_params.Clear();
						_modifier_params[ScriptParams.event_id] = "GPGS_EVENT_ID_PLACEHOLDER_1";
						_modifier_params[ScriptParams.value] = 1;
						Dictionary<string, object> error_ = LibModifiers.get.gpgs_increment_event(_modifier_params, cmd, item);
						if (error_ != null && error_.Count > 0)
						{
							// Restores the attacker's world before returning the error.
							ClassSingleton<LibModel>.get.world = world_;
							return error_;
						}
					}
				}
			}
			else if (destroyed_collector.IndexOf(original_id) != -1)
			{
				int tmp = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, CommandParams.resource_type);
				if (tmp == (int)ResourceType.minerals)
				{
					attacker_resource_minerals += current_attacker_resource_value;
				}
				else if (tmp == (int)ResourceType.uranium)
				{
					attacker_resource_gas += current_attacker_resource_value;
				}
				else if (tmp == (int)ResourceType.gold_ore)
				{
					attacker_resource_ore += current_attacker_resource_value;
				}
				// Read back later as `resource_lost` when the collector's `collected_at` time is
				// recomputed.
				ClassSingleton<LibModel>.get.Set(ScriptParams.map, res.Key, ScriptParams.resource_lost, current_attacker_resource_value);
			}
			else
			{
				int resource_type = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, CommandParams.resource_type);
				if (resource_type == (int)ResourceType.minerals)
				{
					attacker_resource_minerals += current_attacker_resource_value;
					if (spaceport_minerals.Contains(int.Parse(res.Key)))
					{
						ClassSingleton<LibModel>.get.Set(ScriptParams.map, res.Key, CommandParams.resource_lost, current_attacker_resource_value);
					}
					else
					{
						mission_deposits_minerals_damage = mission_deposits_minerals_damage + current_attacker_resource_value;
					}	
				}
				else if (resource_type == (int)ResourceType.uranium)
				{
					attacker_resource_gas += current_attacker_resource_value;
					if (spaceport_uranium.Contains(int.Parse(res.Key)))
					{
						ClassSingleton<LibModel>.get.Set(ScriptParams.map, res.Key, CommandParams.resource_lost, current_attacker_resource_value);
					}
					else
					{
						mission_deposits_uranium_damage = mission_deposits_uranium_damage + current_attacker_resource_value;
					}
				}
				else if (resource_type == (int)ResourceType.gold_ore)
				{
					attacker_resource_ore += current_attacker_resource_value;
					if (spaceport_gold_ore.Contains(int.Parse(res.Key)))
					{
						ClassSingleton<LibModel>.get.Set(ScriptParams.map, res.Key, CommandParams.resource_lost, current_attacker_resource_value);
					}
					else
					{
						mission_deposits_gold_ore_damage = mission_deposits_gold_ore_damage + current_attacker_resource_value;
					}
				}

			}
		}

		// Integer percentage of counted hitpoints destroyed; `total_hitpoints` must be non-zero.
		// Example: 2345 × 100 / 10000 = 23.
		int percent_hp_loss = damage_to_user_cc * 100 / total_hitpoints;
		bool one_star = (bool)DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.one_star, false);
		int love_trophies = IntermediateBattleResults.ComputeStars(percent_hp_loss, repeat_victory, one_star);
		// Evaluated as (no stars and not dry mode) or mission present. Either case cancels the
		// drop check flagged earlier.
		if (love_trophies == 0 && !ClassSingleton<LibModel>.get.DryMode || !is_pve)
		{
			cmd[Commands.check_drop] = 0;
		}
		int _trophies = 0;
		int opponent_trophies = 0;
		//Trophies
		if (!ClassSingleton<LibModel>.get.DryMode)
		{
			if (!is_pve || squad_war)
			{
				_trophies = 0;
				opponent_trophies = 0;
			}
			else if (ClassSingleton<LibModel>.get.battle_trophies != null)
			{
				if (love_trophies > 0)
				{
					// Example: 2 stars reads "win_2" for the attacker and the negated
					// "win_opponent_lose_2" for the opponent.
					_trophies = ClassSingleton<LibModel>.get.battle_trophies[string.Format("win_{0}", love_trophies)];
					opponent_trophies = -ClassSingleton<LibModel>.get.battle_trophies[string.Format("win_opponent_lose_{0}", love_trophies)];
				}
				else
				{
					_trophies = -ClassSingleton<LibModel>.get.battle_trophies["on_lose_attacker_lose"];
					opponent_trophies = ClassSingleton<LibModel>.get.battle_trophies["on_lose_opponent_gain"];
				}
			}
			else if (MonoSingleton<App>.get.AppState != AppState.Replay)
			{
				zalleZo.Error("BattleModifier -> apply_battle_modifier", "Battle trophies are empty!");
				Dictionary<string, object> res = new Dictionary<string, object>();
				res.Add("code", "no battle trophies");
				ClassSingleton<LibModel>.get.world = world_;
				return res;
			}
		}
		// Any star means victory. This decides the resource deductions, the collector rewind and
		// whether earnings are kept.
		bool is_victory = love_trophies > 0;
		//Apply TROPHIES
		if (!ClassSingleton<LibModel>.get.DryMode)
		{
			// Still on the opponent's world, so this adjusts the opponent's fame. The attacker's
			// `_trophies` are applied only after the world is restored.
			_modifier_params.Clear();
			if (opponent_trophies != 0)
			{
				_modifier_params[ScriptParams._class] = ScriptParams.user;
				_modifier_params[ScriptParams._object] = ScriptParams.stats;
				_modifier_params[ScriptParams.name] = ScriptParams.fame;
				_modifier_params[ScriptParams.value] = System.Math.Abs(opponent_trophies);
				if (opponent_trophies < 0)
				{
					Dictionary<string, object> subtract_trophies_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
					if (subtract_trophies_error != null && subtract_trophies_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return subtract_trophies_error;
					}
				}
				else
				{
					Dictionary<string, object> add_trophies_error = LibModifiers.get.add(_modifier_params, cmd, item);
					if (add_trophies_error != null && add_trophies_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return add_trophies_error;
					}
				}
			}
			//remove lost resources
			int subtract_opponent_minerals = mission_deposits_minerals_damage;
			int subtract_opponent_uranium = mission_deposits_uranium_damage;
			int subtract_opponent_gold_ore = mission_deposits_gold_ore_damage;
			// Opponent-side deductions, the unit bookkeeping and the final change list happen only
			// in the Battle app state. Other states just restore the world.
			if (MonoSingleton<App>.get.AppState == AppState.Battle)
			{

				// Opponent resources and spaceport cargo are reduced only without a mission and
				// outside squad war. On defeat the helpers subtract 0.
				if (is_pve && !squad_war)
				{
					Dictionary<string, object> subtract_opponent_minerals_error = subtract_opponent_resources(cmd, item, is_victory, ResourceType.minerals, subtract_opponent_minerals);
					if (subtract_opponent_minerals_error != null && subtract_opponent_minerals_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return subtract_opponent_minerals_error;
					}

					Dictionary<string, object> subtract_opponent_uranium_error = subtract_opponent_resources(cmd, item, is_victory, ResourceType.uranium, subtract_opponent_uranium);

					if (subtract_opponent_uranium_error != null && subtract_opponent_uranium_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return subtract_opponent_uranium_error;
					}

					Dictionary<string, object> subtract_opponent_gold_ore_error = subtract_opponent_resources(cmd, item, is_victory, ResourceType.gold_ore, subtract_opponent_gold_ore);

					if (subtract_opponent_gold_ore_error != null && subtract_opponent_gold_ore_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return subtract_opponent_gold_ore_error;
					}

					Dictionary<string, object> subtract_spaceport_minerals_error = subtract_spaceports_resources(cmd, item, spaceport_minerals, is_victory);
					if (subtract_spaceport_minerals_error != null && subtract_spaceport_minerals_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return subtract_spaceport_minerals_error;
					}

					Dictionary<string, object> subtract_spaceport_uranium_error = subtract_spaceports_resources(cmd, item, spaceport_uranium, is_victory);
					if (subtract_spaceport_uranium_error != null && subtract_spaceport_uranium_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return subtract_spaceport_uranium_error;
					}

					Dictionary<string, object> subtract_spaceport_gold_ore_error = subtract_spaceports_resources(cmd, item, spaceport_gold_ore, is_victory);
					if (subtract_spaceport_gold_ore_error != null && subtract_spaceport_gold_ore_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return subtract_spaceport_gold_ore_error;
					}

					// The opponent is credited with a successful defence when the attacker earned
					// no stars. Inside this branch the value is always 1.
					if (love_trophies == 0)
					{
						_modifier_params.Clear();

						// Replaces the shared scratch dictionary with a fresh instance. Later
						// calls all use the new one.
						_modifier_params = new Dictionary<string, object>();
						_modifier_params[ScriptParams._class] = ScriptParams.user;
						_modifier_params[ScriptParams._object] = ScriptParams.stats;
						_modifier_params[ScriptParams.name] = ScriptParams.win_defends;

						_modifier_params[ScriptParams.value] = (love_trophies != 0 ? 0 : 1);
						Dictionary<string, object> add_defender_win_defends_error = LibModifiers.get.add(_modifier_params, cmd, item);
						if (add_defender_win_defends_error != null && add_defender_win_defends_error.Count > 0)
						{
							ClassSingleton<LibModel>.get.world = world_;
							return add_defender_win_defends_error;
						}
					}

					// Moves each collector's `collected_at` back so it appears to hold what is
					// left after the loot. Example: 3600/h is 1 per second; 500 collected minus
					// 200 lost leaves 300, so `collected_at` becomes `battle_started` − 300.
					foreach (int collector in destroyed_collector)
					{
						int collector_code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, collector.ToString(), ScriptParams.code);
						Dictionary<string, object> collector_config = LibProcessor.GetConfigItemByCode(collector_code);
						double resource_per_second = double.Parse(LibModifiers.get.get_buffed_value(collector_config[ConfigParams.ResourcePerHour],
							ConfigParams.ResourcePerHour, collector_config).ToString()) / 3600.0;

						int resource_collected = ClassSingleton<LibModel>.get.Get(ScriptParams.map, collector.ToString(), CommandParams.resource_collected_count);
						int resource_lost = ClassSingleton<LibModel>.get.Get(ScriptParams.map, collector.ToString(), CommandParams.resource_lost);
						int resource_left = resource_collected - resource_lost;
						resource_left = Math.Max(0, resource_left);


						int seconds = (int)Math.Floor(resource_left / resource_per_second);

						// A boost active at attack time divides the rewind by the boost factor,
						// since the collector fills faster.
						bool has_boost = ClassSingleton<LibModel>.get.Get(ScriptParams.map, collector.ToString(), ScriptParams.boost_till) > attacker_time_at;
						if (has_boost)
						{
							seconds /= ConfigConstants.collect_boost_amp;
						}
						int left_at = battle_started - seconds;
						// On defeat `collected_at` is left unchanged.
						if (is_victory)
						{
							ClassSingleton<LibModel>.get.Set(ScriptParams.map, collector.ToString(), ScriptParams.collected_at, left_at);
						}
					}

					//Applying turret shields
					Dictionary<int, int> prismatic_bullets = DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.prismatics_shots, null) as Dictionary<int, int>;
					Dictionary<string, object> prismatic_shots_error = ProcessTowersShots(prismatic_bullets, cmd, item);
					if (prismatic_shots_error != null && prismatic_shots_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return prismatic_shots_error;
					}

					//Processing destroyed bombs
					Dictionary<string, object> destroyed_bombs_error = ProcessBomds(destroyed_bombs, cmd, item);
					if (destroyed_bombs_error != null && destroyed_bombs_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return destroyed_bombs_error;
					}
					//heroes damages
					Dictionary<int, int> heroes_damages = DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.defender_heroes_damage, null) as Dictionary<int, int>;
					Dictionary<string, object> execute_heroes_damages_error = ExecuteRegenCmd(heroes_damages, cmd, destroyed_attributes);
					if (execute_heroes_damages_error != null && execute_heroes_damages_error.Count > 0)
					{
						ClassSingleton<LibModel>.get.world = world_;
						return execute_heroes_damages_error;
					}
				}

				// Collects the opponent's pending changes as one comma-separated "key=value"
				// string for the server.
				server_changes.Add(ClassSingleton<LibModel>.get.GetChangesForServer());
				List<string> changes_sorted = new List<string>();
				// De-duplicates by the part before '='. A later value replaces the earlier one in
				// its first position. Example: "a=1,b=2,a=3" becomes "a=3","b=2".
				foreach (string ch in server_changes)
				{
					string[] splitted = ch.Split(',');
					foreach (string val in splitted)
					{
						if (val == string.Empty)
						{
							continue;
						}
						int existing_index = -1;
						for (int i = 0; i < changes_sorted.Count; i++)
						{
							bool exists = (changes_sorted[i].Split('=')[0] == val.Split('=')[0]);
							if (exists)
							{
								existing_index = i;
								break;
							}
						}
						if (existing_index != -1)
						{
							changes_sorted[existing_index] = val;
						}
						else
						{
							changes_sorted.Add(val);
						}
					}
				}
				// Ordinal sorting gives a stable, culture-independent order for the joined string.
				changes_sorted.Sort(StringComparer.Ordinal);
				string opponent_changes = string.Join(",", changes_sorted.ToArray());
				cmd[Commands.opponent_changes] = opponent_changes;
				// Commits the opponent's changes, switches back to the attacker's world, and
				// replays the changes committed before the swap into the log.
				ClassSingleton<LibModel>.get.Commit(true, true);
				ClassSingleton<LibModel>.get.world = world_;
				ClassSingleton<LibModel>.get.ApplyChangesToLog(changes);
				//add destroyed objects to the attacker's stats
				if (is_pve)
				{
					_modifier_params.Clear();
					foreach (string obj in destroyed_attributes)
					{
						_modifier_params[ScriptParams._class] = ScriptParams.user;
						_modifier_params[ScriptParams._object] = ScriptParams.stats;
						_modifier_params[ScriptParams.name] = obj;
						_modifier_params[ScriptParams.value] = 1;
						Dictionary<string, object> add_destoyed_objects_error = LibModifiers.get.add(_modifier_params, cmd, item);
						if (add_destoyed_objects_error != null && add_destoyed_objects_error.Count > 0)
						{
							return add_destoyed_objects_error;
						}
					}
				}
				//Calculate stars difference
				if (!is_pve)
				{
					int former_stars = 0;
					former_stars = ClassSingleton<LibModel>.get.Get(ScriptParams.pve, DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.mission, ScriptParams.none).ToString(), ScriptParams.stars);
					cmd[ScriptParams.new_stars_pve] = love_trophies > former_stars ? love_trophies - former_stars : 0;
				}

				// The attacker's fame changes by `_trophies`. The event counter is incremented by
				// the same value, even when it is negative.
				if (_trophies != 0)
				{
					_modifier_params.Clear();
					_modifier_params[ScriptParams._class] = ScriptParams.user;
					_modifier_params[ScriptParams._object] = ScriptParams.stats;
					_modifier_params[ScriptParams.name] = ScriptParams.fame;
					_modifier_params[ScriptParams.value] = System.Math.Abs(_trophies);
					if (_trophies < 0)
					{
						Dictionary<string, object> subtract_trophies_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
						if (subtract_trophies_error != null && subtract_trophies_error.Count > 0)
						{
							return subtract_trophies_error;
						}
					}
					else
					{
						Dictionary<string, object> add_trophies_error = LibModifiers.get.add(_modifier_params, cmd, item);
						if (add_trophies_error != null && add_trophies_error.Count > 0)
						{
							return add_trophies_error;
						}
					}
					//achievments
					_modifier_params.Clear();
					_modifier_params[ScriptParams.event_id] = "GPGS_EVENT_ID_PLACEHOLDER_2";
					_modifier_params[ScriptParams.value] = _trophies;
					Dictionary<string, object> error_ = LibModifiers.get.gpgs_increment_event(_modifier_params, cmd, item);
					if (error_ != null && error_.Count > 0)
					{
						return error_;
					}
				}
				//apply heroplace regeneration
				Dictionary<int, int> attacker_heroes_damage = DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.attacker_heroes_damage, null) as Dictionary<int, int>;
				Dictionary<string, object> execute_heroes_damage_error = ExecuteRegenCmd(attacker_heroes_damage, cmd, null);
				if (execute_heroes_damage_error != null && execute_heroes_damage_error.Count > 0)
				{
					return execute_heroes_damage_error;
				}
				//remove deployed units from attacker
				string user_spaceship_id = string.Empty;
				foreach (var so in ClassSingleton<LibModel>.get.world[ScriptParams.map] as Dictionary<string, object>)
				{
					int map_code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, so.Key, ScriptParams.code);
					Dictionary<string, object> map_item = LibProcessor.GetConfigItemByCode(map_code);
					string[] map_item_classes = map_item[ConfigParams.classes] as string[];
					if (Array.IndexOf(map_item_classes, TriggerClasses.ship) != -1)
					{
						user_spaceship_id = so.Key;
						break;
					}
				}
				// Earliest deploy offset seen so far across unit ids, or -1 if none.
				int unit_limits_new_at = -1;
				//now removes deployed attributes
				Dictionary<string, List<SyncData.DeployAction>> armies = params_[ScriptParams.deployed_units] as Dictionary<string, List<SyncData.DeployAction>>;
				List<string> deployed_id_list = new List<string>(System.Linq.Enumerable.ToList(armies.Keys));
				deployed_id_list.Sort(StringComparer.Ordinal);
				foreach (string id in deployed_id_list)//only need actions here
				{
					List<SyncData.DeployAction> all_units = armies[id];
					string node = ScriptParams.units;
					int unit_id = 0;
					// Keys that are not numbers, or have no unit config, are skipped silently.
					if (!int.TryParse(id, out unit_id))
					{
						continue;
					}
					Dictionary<string, object> unit_config = LibProcessor.GetConfigUnitByCode(unit_id);
					if (unit_config == null)
					{
						continue;
					}
					if (Array.IndexOf(unit_config[ScriptParams.classes] as string[], ScriptParams.perks) != -1)
					{
						node = ScriptParams.perks;
					}
					// For perks, `length` stays at the total number of deploy actions. For units
					// it is replaced below by the count of normal units.
					int length = all_units.Count;
					if (node != ScriptParams.perks)
					{
						int normal_unit_count = 0;
						int summoned_unit_count = 0;
						bool hero_deployed = false;//never remove heroes, as NW still thinks we had 1 hero, and we are unable to deploy next hero even after 30 sec as there will datamismatch 14->15
												   //take normal & summoned units separately
						bool execute_unit_reinforce = false;
						// Counts placed units (actions with lx or ly), separating squad-summoned
						// ones from normal ones. An ignored or hero action stops the count and
						// marks the whole id as a hero deploy.
						for (int a = 0; a < length; a++)
						{
							if (all_units[a].ContainsKey(Commands.ignore) || (int)DictionaryUtils.GetValueOrDefault<string, object>(all_units[a], ScriptParams.hero, 0) == 1)
							{
								hero_deployed = true;
								break;
							}
							bool is_unit = all_units[a].ContainsKey(Commands.lx) || all_units[a].ContainsKey(Commands.ly);
							if (is_unit)
							{
								int fight_partiteer = (int)DictionaryUtils.GetValueOrDefault<string, object>(all_units[a], ScriptParams.squad, 0);

								if (fight_partiteer == 1)
								{
									summoned_unit_count = summoned_unit_count + 1;
								}
								else
								{
									normal_unit_count = normal_unit_count + 1;
								}
							}
						}

						//check campaign (special) missions
						if (!is_pve && summoned_unit_count > 0)
						{
							bool fixed_cw = false;
							if (asteroid_id > 0)
							{
								fixed_cw = ClassSingleton<LibModel>.get.Get(ScriptParams.map, asteroid_id.ToString(), ScriptParams.state) == LibBuildings.mission_capturing_base;
							}
							Dictionary<string, object> mission_params = LibProcessor.GetConfigCampaignMissionByCode(DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.mission, string.Empty).ToString());
							if (mission_params != null && !fixed_cw)
							{
								string[] miss_units = DictionaryUtils.GetValueOrDefault<string, object>(mission_params, ScriptParams.mission_units, null) as string[];
								if (miss_units != null)
								{
									int pos = Array.IndexOf(miss_units, id);
									if (pos == -1)
									{
										Dictionary<string, object> res = new Dictionary<string, object>();
										res.Add("code", "wrong units deployed");
										return res;
									}
									// Example: an entry pair "id","3" with 4 summoned units fails
									// with the incorrect-count error.
									if (int.Parse(miss_units[pos + 1]) < summoned_unit_count)
									{
										Dictionary<string, object> res = new Dictionary<string, object>();
										res.Add("code", "incorrect number of units deployed");
										return res;
									}
									execute_unit_reinforce = true;
								}
							}
						}

						// Hero ids are left out of all deductions below.
						if (hero_deployed)
						{
							continue;//check heroes at server side
						}
						_modifier_params.Clear();
						//we cannot ignore normal units, as NW is not the same in terms of units limits
						if (normal_unit_count > 0)
						{
							//these line are for unit system redesign, just reinforced factory
							_modifier_params.Clear();
							_modifier_params[ScriptParams.unit_class] = (int)unit_config[ConfigParams.class_id];
							_modifier_params[ScriptParams.unit_count] = normal_unit_count;
							Dictionary<string, object> reinforce_factory_error = LibModifiers.get.reinforce_factory_units(_modifier_params, cmd, item);
							if (reinforce_factory_error != null && reinforce_factory_error.Count > 0)
							{
								return reinforce_factory_error;
							}
						}

						// Only normal units are deducted from the army. An id with just summoned
						// units is skipped.
						if (normal_unit_count != 0)
						{
							length = normal_unit_count;
						}
						else
						{
							continue;
						}
					}
					//node = units or perks
					if (node == ScriptParams.perks)
					{
						// Perks need a ship. The allowed classes are the ship's `CanBuildClasses`
						// plus those of the current level of upgrade 90300; the unit's `class_id`
						// must appear as a string among them.
						if (user_spaceship_id != string.Empty)
						{
							int spaceship_code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, user_spaceship_id, ScriptParams.code);
							Dictionary<string, object> spaceship_config = LibProcessor.GetConfigItemByCode(spaceship_code);
							List<string> allow_unit_build_classes = new List<string>();
							string[] CanBuildClasses_spaceship = spaceship_config[ScriptParams.CanBuildClasses] as string[];
							if (CanBuildClasses_spaceship != null)
							{
								allow_unit_build_classes.AddRange(CanBuildClasses_spaceship);
							}
							int perk_id = 90300;
							int perk_lvl = ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.upgrades, perk_id.ToString());
							Dictionary<string, object> perk_config = LibProcessor.GetConfigItemByCode(perk_lvl);
							if (perk_config != null)
							{
								string[] CanBuildClasses_perk_config = DictionaryUtils.GetValueOrDefault<string, object>(perk_config, ScriptParams.CanBuildClasses, null) as string[];
								if (CanBuildClasses_perk_config != null)
								{
									allow_unit_build_classes.AddRange(CanBuildClasses_perk_config);
								}
							}
							if (allow_unit_build_classes.Count == 0 || !allow_unit_build_classes.Contains(unit_config[ConfigParams.class_id].ToString()))
							{
								Dictionary<string, object> res = new Dictionary<string, object>();
								res.Add("code", "you can not use this perk yet");
								return res;
							}
							// Energy is base × n plus the reuse penalty × (0+1+…+(n−1)). Example:
							// n = 3, base 10, penalty 5 gives 30 + 5 × 3 = 45, taken from both the
							// ship and the user.
							var maximum = length - 1;
							var sum = (maximum + 1) * maximum / 2;
							int quant_penalty_sum = (int)sum * (int)unit_config[ConfigParams.reuse_penalty];
							int calculated_energy = ((int)unit_config[ConfigParams.base_energy] * length) + quant_penalty_sum;
							_modifier_params.Clear();
							_modifier_params[ScriptParams._class] = ScriptParams.map;
							_modifier_params[ScriptParams._object] = user_spaceship_id;
							_modifier_params[ScriptParams.name] = ResourceType.energy.ToString();
							_modifier_params[ScriptParams.value] = calculated_energy;
							Dictionary<string, object> subtract_energy_map_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
							if (subtract_energy_map_error != null && subtract_energy_map_error.Count > 0)
							{
								return subtract_energy_map_error;
							}
							//now remove energy from player
							_modifier_params.Clear();
							_modifier_params[ScriptParams._class] = ScriptParams.user;
							_modifier_params[ScriptParams._object] = ScriptParams.resources;
							_modifier_params[ScriptParams.name] = ResourceType.energy.ToString();
							_modifier_params[ScriptParams.value] = calculated_energy;
							Dictionary<string, object> subtract_energy_user_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
							if (subtract_energy_user_error != null && subtract_energy_user_error.Count > 0)
							{
								return subtract_energy_user_error;
							}
						}
						else
						{
							Dictionary<string, object> res = new Dictionary<string, object>();
							res.Add("code", "Perks are not available as you have no ship built");
							return res;
						}
					}
					else
					{
						//remove units
						_modifier_params.Clear();
						_modifier_params[ScriptParams._class] = ScriptParams.army;
						_modifier_params[ScriptParams._object] = id;
						_modifier_params[ScriptParams.name] = ScriptParams.count;
						_modifier_params[ScriptParams.value] = length;
						Dictionary<string, object> subtract_count_units_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
						if (subtract_count_units_error != null && subtract_count_units_error.Count > 0)
						{
							return subtract_count_units_error;
						}
						//remove count
						_modifier_params.Clear();
						_modifier_params[ScriptParams._class] = ScriptParams.user;
						_modifier_params[ScriptParams._object] = node;
						_modifier_params[ScriptParams.name] = ScriptParams.count;
						_modifier_params[ScriptParams.value] = (int)unit_config[ConfigParams.HousingSpace] * length;
						Dictionary<string, object> subtract_count_user_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
						if (subtract_count_user_error != null && subtract_count_user_error.Count > 0)
						{
							return subtract_count_user_error;
						}
						//earliest deploy time
						List<SyncData.DeployAction> actions = all_units;
						for (int a = 0; a < actions.Count; a++)
						{
							SyncData.DeployAction act = actions[a];
							if (unit_limits_new_at < 0 || (int)act[ScriptParams.at] < unit_limits_new_at)
							{
								unit_limits_new_at = (int)act[ScriptParams.at];
							}
						}
					}
					// Offsets are added to the millisecond start time and floored to seconds, e.g.
					// 12345000 + 2500 gives 12347.
					if (unit_limits_new_at != -1)
					{
						int unit_limits_new_time = (int)Math.Floor((battle_started_at + unit_limits_new_at) / 1000d);
						cmd[Commands.unit_limits_new_at] = unit_limits_new_time;
					}
				}
			}
			else
			{
				ClassSingleton<LibModel>.get.world = world_;
			}
		}
		else
		{
			ClassSingleton<LibModel>.get.world = world_;
		}

		// Remaining lootable per resource after what the attacker took. Replaced by the full
		// totals when `intermediate_run` is set.
		cmd[Commands.minerals_available] = spaceport_loot_minerals - attacker_resource_minerals;
		cmd[Commands.uranium_available] = spaceport_loot_uranium - attacker_resource_gas;
		cmd[Commands.gold_ore_available] = spaceport_loot_gold_ore - attacker_resource_ore;
		if (!ClassSingleton<LibModel>.get.DryMode)
		{
			// Caps earnings so the attacker's total does not exceed its limit. Example: 9000 held,
			// 2000 earned, limit 10000 gives 1000.
			attacker_resource_minerals = Math.Min(opponent_minerals_available + attacker_resource_minerals, ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.limits, ResourceType.minerals.ToString())) - opponent_minerals_available;
			attacker_resource_gas = Math.Min(opponent_gas_available + attacker_resource_gas, ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.limits, ResourceType.uranium.ToString())) - opponent_gas_available;
			attacker_resource_ore = Math.Min(opponent_gold_available + attacker_resource_ore, ClassSingleton<LibModel>.get.Get(ScriptParams.user, ScriptParams.limits, ResourceType.gold_ore.ToString())) - opponent_gold_available;
		}
		// A defeat keeps nothing, regardless of the damage dealt.
		if (!is_victory)
		{
			attacker_resource_minerals = 0;
			attacker_resource_gas = 0;
			attacker_resource_ore = 0;
		}
		cmd["minerals_earned"] = attacker_resource_minerals;
		cmd["uranium_earned"] = attacker_resource_gas;
		cmd["gold_ore_earned"] = attacker_resource_ore;
		cmd[Commands.minerals_after_splicing] = spaceport_loot_minerals;
		cmd[Commands.uranium_after_splicing] = spaceport_loot_uranium;
		cmd[Commands.gold_ore_after_splicing] = spaceport_loot_gold_ore;
		cmd["stars"] = love_trophies;
		cmd["damage_percent"] = damage_to_user_cc * 100 / total_hitpoints;
		cmd["victory"] = love_trophies > 0 ? 1 : 0;
		// Detailed data for intermediate results: entities, CC contents and shield timings from
		// `params_`. Optional shield keys default to 0 or false.
		if (intermediate_run)
		{
			cmd["total_hitpoints"] = total_hitpoints;
			cmd["resources_data"] = resources_data;
			cmd["cc_id"] = cc_minerals_id;
			cmd["cc_minerals"] = ClassSingleton<LibModel>.get.Get(ScriptParams.map, cc_minerals_id.ToString(), ResourceType.minerals.ToString());
			cmd["cc_uranium"] = ClassSingleton<LibModel>.get.Get(ScriptParams.map, cc_minerals_id.ToString(), ResourceType.uranium.ToString());
			cmd["cc_gold_ore"] = ClassSingleton<LibModel>.get.Get(ScriptParams.map, cc_minerals_id.ToString(), ResourceType.gold_ore.ToString());
			cmd["cc_hitpoints"] = cc_minerals_hp;
			cmd[CommandParams.shield_time_p50] = int.Parse(params_[ScriptParams.shield_time_p50].ToString());
			cmd[CommandParams.shield_time_cc] = int.Parse(params_[ScriptParams.shield_time_cc].ToString());
			cmd[CommandParams.new_shield_times] = bool.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, CommandParams.new_shield_times, bool.FalseString).ToString());
			cmd["shield_29"] = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "shield_29", 0).ToString());
			cmd["shield_49"] = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "shield_49", 0).ToString());
			cmd["shield_89"] = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "shield_89", 0).ToString());
			cmd["shield_90"] = int.Parse(DictionaryUtils.GetValueOrDefault<string, object>(params_, "shield_90", 0).ToString());
			cmd[Commands.minerals_available] = (spaceport_loot_minerals);
			cmd[Commands.uranium_available] = (spaceport_loot_uranium);
			cmd[Commands.gold_ore_available] = (spaceport_loot_gold_ore);
		}

		// Null means success; all results are already written into `cmd`.
		return null;
	}

	/// <summary>
	/// Returns the hero's config only for a constructed object whose `class_id` is 46400 and whose
	/// `dont_defend` flag is 0. The hero is found through the map's `hero_id` and the heroes node's
	/// code. Every other case returns null, so the caller keeps the building's own config.
	/// </summary>
	private static Dictionary<string, object> GetHeroplaceParams(string id, Dictionary<string, object> configParams)
	{
		//collect params from hero instead of heroplace
		int state = ClassSingleton<LibModel>.get.Get("map", id, ScriptParams.state);
		bool attacking = ClassSingleton<LibModel>.get.Get(ScriptParams.map, id, ScriptParams.dont_defend) == 0;
		if (state == LibBuildings.constructed)
		{
            if (attacking)
			{
				if ((int)DictionaryUtils.GetValueOrDefault<string, object>(configParams, "class_id", 0) == 46400)
				{
					int heroCode = ClassSingleton<LibModel>.get.Get("map", id, ConfigParams.hero_id);
					int heroId = ClassSingleton<LibModel>.get.Get("heroes", heroCode.ToString(), "code");
					Dictionary<string, object> heroData = LibProcessor.GetConfigHeroByCode(heroId);
					return heroData;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Subtracts each tower's shot count from its `attacks_left` and stops at the first error. A
	/// null or empty map does nothing.
	/// </summary>
	private static Dictionary<string, object> ProcessTowersShots(Dictionary<int, int> prismatics_shots, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		Dictionary<string, object> process_towers_shots_error = null;
		if (prismatics_shots != null && prismatics_shots.Count > 0)
		{

			foreach (KeyValuePair<int, int> shots_data in prismatics_shots)
			{
				_modifier_params.Clear();
				_modifier_params[ScriptParams._class] = ScriptParams.map;
				_modifier_params[ScriptParams._object] = shots_data.Key;
				_modifier_params[ScriptParams.name] = "attacks_left";
				_modifier_params[ScriptParams.value] = shots_data.Value;
				process_towers_shots_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
				if (process_towers_shots_error != null && process_towers_shots_error.Count > 0)
				{
					return process_towers_shots_error;
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Bombs with the `bomb_new` class are set to the exploded state and stay on the map. Other
	/// bombs are removed from the map and from the user's building count by `class_id`. Stops at
	/// the first error.
	/// </summary>
	private static Dictionary<string, object> ProcessBomds(List<int> destroyed_bombs, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		Dictionary<string, object> process_destroyed_bombs_error = null;
		foreach (int destroyed_bomb in destroyed_bombs)
		{
			int destroyed_bomb_code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, destroyed_bomb.ToString(), ScriptParams.code);
			string destroyed_bomb_id = LibProcessor.GetConfigItemByCode(destroyed_bomb_code)["class_id"].ToString();
			var configParams = LibProcessor.GetConfigItemByCode(destroyed_bomb_code);
			if (Array.IndexOf((string[])configParams[ScriptParams.classes], TriggerClasses.bomb_new) != -1)
			{
				_modifier_params.Clear();
				_modifier_params[ScriptParams._class] = ScriptParams.map;
				_modifier_params[ScriptParams._object] = destroyed_bomb.ToString();
				_modifier_params[ScriptParams.name] = ScriptParams.state;
				_modifier_params[ScriptParams.value] = LibBuildings.exploded;
				process_destroyed_bombs_error = LibModifiers.get.update(_modifier_params, cmd, item);
				if (process_destroyed_bombs_error != null && process_destroyed_bombs_error.Count > 0)
				{
					return process_destroyed_bombs_error;
				}
			}
			else
			{
				_modifier_params.Clear();
				_modifier_params[ScriptParams._class] = ScriptParams.user;
				_modifier_params[ScriptParams._object] = ScriptParams.buildings;
				_modifier_params[ScriptParams.name] = destroyed_bomb_id;
				_modifier_params[ScriptParams.value] = 1;
				process_destroyed_bombs_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
				if (process_destroyed_bombs_error != null && process_destroyed_bombs_error.Count > 0)
				{
					return process_destroyed_bombs_error;
				}

				_modifier_params.Clear();
				_modifier_params[ScriptParams.id] = destroyed_bomb;
				process_destroyed_bombs_error = LibModifiers.get.remove_object(_modifier_params, cmd, item);
				if (process_destroyed_bombs_error != null && process_destroyed_bombs_error.Count > 0)
				{
					return process_destroyed_bombs_error;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Takes each spaceport's recorded loss from its current cargo, or 0 on defeat. The loss was
	/// reset in `set_spaceports_resources` and set in the damage loop.
	/// </summary>
	static Dictionary<string, object> subtract_spaceports_resources(Dictionary<string, object> cmd, Dictionary<string, object> item, List<int> spaceports_ids, bool loot_gained)
	{
		for (int i = 0; i < spaceports_ids.Count; i++)
		{
			int id = spaceports_ids[i];
			int current_cargo = ClassSingleton<LibModel>.get.Get(ScriptParams.map, id.ToString(), CommandParams.resource_lost);
			_modifier_params.Clear();
			_modifier_params[ScriptParams._class] = ScriptParams.map;
			_modifier_params[ScriptParams._object] = id.ToString();
			_modifier_params[ScriptParams.name] = ScriptParams.current_res;
			_modifier_params[ScriptParams.value] = loot_gained ? current_cargo : 0;
			Dictionary<string, object> subtract_collector_from_spaceport_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
			if (subtract_collector_from_spaceport_error != null && subtract_collector_from_spaceport_error.Count > 0)
			{
				return subtract_collector_from_spaceport_error;
			}
		}
		return null;
	}

	/// <summary>
	/// Subtracts the opponent's loss of one resource, or 0 when no loot was gained. Only the
	/// modifier's error result is passed back.
	/// </summary>
	static Dictionary<string, object> subtract_opponent_resources(Dictionary<string, object> cmd, Dictionary<string, object> item, bool loot_gained, ResourceType resource_type, int opponent_res_lost)
	{
		_modifier_params.Clear();
		_modifier_params[ScriptParams._class] = ScriptParams.user;
		_modifier_params[ScriptParams._object] = ScriptParams.resources;
		_modifier_params[ScriptParams.name] = resource_type.ToString();
		_modifier_params[ScriptParams.value] = loot_gained ? opponent_res_lost : 0;
		Dictionary<string, object> subtract_opponent_resource_error = LibModifiers.get.subtract(_modifier_params, cmd, item);
		if (subtract_opponent_resource_error != null && subtract_opponent_resource_error.Count > 0)
		{
			return subtract_opponent_resource_error;
		}
		return null;
	}

	/// <summary>
	/// Splits `total_resources` over storages by capacity ÷ `total_capacity`, each capped at its
	/// own capacity, and writes each share and its type to the map. Example: 1350 over capacity
	/// 6000 gives a 3000-capacity storage 675. Zero totals give every storage 0. Returns the sum
	/// written.
	/// </summary>
	static int set_storages_resources(List<int> storages_ids, int total_resources, int total_capacity, ResourceType resource_type, bool intermediate_run, Dictionary<int, IntermediateBattleResults.Entity> resources_data, bool try_save_diff)
	{
		int loot_resource = 0;
		for (int i = 0; i < storages_ids.Count; i++)
		{
			int id = storages_ids[i];
			int capacity = ClassSingleton<LibModel>.get.Get(ScriptParams.map, id.ToString(), ScriptParams.capacity);
			int loot = 0;
			if (total_resources > 0 && total_capacity > 0)
			{
				loot = (int)Math.Floor((double)capacity * total_resources / total_capacity);
				loot = Math.Min(loot, capacity);
			}
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, id.ToString(), ScriptParams.resource_count, loot);
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, id.ToString(), ScriptParams.resource_type, (int)resource_type);
			loot_resource += loot;
			// Flooring can leave a remainder. Example: three 2000-capacity storages sharing 1000
			// get 333 each, so the last one is raised to 334, never above its capacity.
			if (try_save_diff && i == storages_ids.Count - 1)
			{
				int delta_loss = total_resources - loot_resource;
				if (delta_loss > 0)
				{
					int new_loot = Math.Min(capacity, loot + delta_loss);
					delta_loss = new_loot - loot;
					loot_resource += delta_loss;
					ClassSingleton<LibModel>.get.Set(ScriptParams.map, id.ToString(), ScriptParams.resource_count, new_loot);
				}
			}
			if (intermediate_run)
			{
				IntermediateBattleResults.Entity entity = resources_data[id];
				entity.resources_capacity = loot;
				entity.resources_left = loot;
			}
		}
		return loot_resource;
	}

	/// <summary>
	/// Each spaceport yields a percentage of its current cargo, e.g. 750 at 50% gives 375. Its loss
	/// is reset to 0 so the damage loop can record it fresh. Returns the total.
	/// </summary>
	static int set_spaceports_resources(List<int> spaceports_ids, int loot_percent, ResourceType resource_type, bool intermediate_run, Dictionary<int, IntermediateBattleResults.Entity> resources_data)
	{
		int loot_data = 0;
		for (int i = 0; i < spaceports_ids.Count; i++)
		{
			int id = spaceports_ids[i];
			int current_resources = ClassSingleton<LibModel>.get.Get(ScriptParams.map, id.ToString(), ScriptParams.current_res);
			int loot = (int)Math.Floor(current_resources * loot_percent / 100d);
			loot_data += loot;
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, id.ToString(), ScriptParams.resource_count, loot);
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, id.ToString(), ScriptParams.resource_type, (int)resource_type);
			ClassSingleton<LibModel>.get.Set(ScriptParams.map, id.ToString(), CommandParams.resource_lost, 0);
			if (intermediate_run)
			{
				IntermediateBattleResults.Entity entity = resources_data[id];
				entity.resources_capacity = loot;
				entity.resources_left = loot;
			}
		}
		return loot_data;
	}

	/// <summary>
	/// Runs the heroplace regen action for each hero id with its hp lost, the command's time, and
	/// the heroplace's id, code and state. Appends one "destroyed_heroes" per hero when a list is
	/// given, and stops at the first error. Null input does nothing.
	/// </summary>
	private static Dictionary<string,object> ExecuteRegenCmd(Dictionary<int, int> heroes, Dictionary<string, object> cmd, List<string> destroyed_objects)
	{
		if (heroes != null)
		{
			Dictionary<string, object> actionParams = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> res in heroes)
			{
				// Both dictionaries are reused across heroes, so they are cleared on each pass.
				actionParams.Clear();
				_modifier_params.Clear();
				_modifier_params[ScriptParams.section] = ScriptParams.actions;
				_modifier_params[ScriptParams._class] = ScriptParams.heroplace;
				_modifier_params[ScriptParams.name] = ScriptParams.regen;
				actionParams["hp_lost"] = res.Value;
				actionParams[ScriptParams.at] = DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.at, 0);
				int heroplace_id = ClassSingleton<LibModel>.get.Get(ScriptParams.heroes, res.Key.ToString(), "heroplace_id");
				actionParams[CommandParams.object_id] = heroplace_id;
				int object_code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, heroplace_id.ToString(), ScriptParams.code);
				actionParams["object_code"] = object_code;
				int state = ClassSingleton<LibModel>.get.Get(ScriptParams.map, heroplace_id.ToString(), ScriptParams.state);
				actionParams["state"] = state;
				_modifier_params[ScriptParams.state] = state;
				Dictionary<string, object> regenHeroError = LibModifiers.get.execute_action(_modifier_params, actionParams, LibProcessor.GetConfigItemByCode(object_code));
				if (regenHeroError != null && regenHeroError.Count > 0)
				{
					return regenHeroError;
				}
				if (destroyed_objects != null)
				{
					destroyed_objects.Add("destroyed_heroes");
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Scores a defence battle on the current world, with no world swap and no loot. It totals
	/// hitpoints as the main battle does but without hero substitution, sets the stars in `cmd`,
	/// then applies tower shots, bombs and defender hero regen.
	/// </summary>
	internal static Dictionary<string, object> apply_defence_campaign_battle(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		List<int> destroyed_bombs = new List<int>();
		int total_hitpoints = 0;
		int total_hitpoints_destroyed = 0;
		bool destroyed_hq = false;
		foreach (var res in ClassSingleton<LibModel>.get.world[ScriptParams.map] as Dictionary<string, object>)
		{
			int code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ScriptParams.code);
			Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode(code);
			string[] current_classes = DictionaryUtils.GetValueOrDefault<string, object>(config_item, ScriptParams.classes, null) as string[];
			if (current_classes == null)
			{
				continue;
			}
			if (CanNotBeDestroyed(current_classes))
			{
				continue;
			}
			if (Array.IndexOf(current_classes, TriggerClasses.wall) == -1 && Array.IndexOf(current_classes, TriggerClasses.bomb) == -1)
			{
				int current_max_hitpoints = (int)LibModifiers.get.get_buffed_value(config_item[ScriptParams.Hitpoints],
														CommandParams.Hitpoints, config_item);
				total_hitpoints += current_max_hitpoints;
			}
		}
		foreach (var res in cmd["damage_done"] as Dictionary<string, int>)
		{
			int code = ClassSingleton<LibModel>.get.Get(ScriptParams.map, res.Key, ScriptParams.code);
			Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode(code);
			int hitpoints = (int)LibModifiers.get.get_buffed_value(config_item[ScriptParams.Hitpoints],
															CommandParams.Hitpoints, config_item);
			bool is_destroyed = hitpoints <= res.Value;
			string[] classes = config_item[ScriptParams.classes] as string[];
			if (is_destroyed)//destroyed
			{
				bool is_wall = Array.IndexOf(classes, TriggerClasses.wall) != -1;
				bool is_bomb = Array.IndexOf(classes, TriggerClasses.bomb) != -1;
				if (is_bomb)
				{
					destroyed_bombs.Add(int.Parse(res.Key));
				}
				else if (!is_wall)
				{
					total_hitpoints_destroyed += hitpoints;
				}
				// Destroying any command-center object sets the flag passed to `ComputeStars`.
				if (Array.IndexOf(classes, TriggerClasses.command_center) != -1)
				{
					destroyed_hq = true;
				}
			}
		}

		// Integer percentage as in the main battle; `total_hitpoints` must be non-zero.
		int percent_hp_loss = total_hitpoints_destroyed * 100 / total_hitpoints;
		bool one_star = (bool)DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.one_star, false);
		cmd["stars"] = IntermediateBattleResults.ComputeStars(percent_hp_loss, destroyed_hq, one_star);

		Dictionary<string, object> process_towers_shots_error;
		Dictionary<int, int> prismatic_bullets = DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.prismatics_shots, null) as Dictionary<int, int>;
		process_towers_shots_error = ProcessTowersShots(prismatic_bullets, cmd, item);
		if (process_towers_shots_error != null && process_towers_shots_error.Count > 0)
		{
			return process_towers_shots_error;
		}


		//Processing destroyed bombs
		Dictionary<string, object> process_destroyed_bombs_error;
		process_destroyed_bombs_error = ProcessBomds(destroyed_bombs, cmd, item);
		if (process_destroyed_bombs_error != null && process_destroyed_bombs_error.Count > 0)
		{
			return process_destroyed_bombs_error;
		}

		//heroes damages
		Dictionary<int, int> heroes_damages = DictionaryUtils.GetValueOrDefault<string, object>(cmd, ScriptParams.defender_heroes_damage, null) as Dictionary<int, int>;
		Dictionary<string, object> execute_heroes_damages_error = ExecuteRegenCmd(heroes_damages, cmd, null);
		if (execute_heroes_damages_error != null && execute_heroes_damages_error.Count > 0)
		{
			return execute_heroes_damages_error;
		}
		return null;

	}

	/// <summary>
	/// True when any class is one of twelve listed ones. Such objects are left out of hitpoint
	/// totals and loot classification.
	/// </summary>
	private static bool CanNotBeDestroyed(string[] classes)
	{
		return
			   Array.IndexOf(classes, TriggerClasses.obstacle) != -1
			|| Array.IndexOf(classes, TriggerClasses.military_base) != -1
			|| Array.IndexOf(classes, TriggerClasses.broken_mil_base) != -1
			|| Array.IndexOf(classes, TriggerClasses.decor) != -1
			|| Array.IndexOf(classes, TriggerClasses.statue) != -1
			|| Array.IndexOf(classes, TriggerClasses.research_center) != -1
			|| Array.IndexOf(classes, TriggerClasses.new_factory) != -1
			|| Array.IndexOf(classes, TriggerClasses.ship) != -1
			|| Array.IndexOf(classes, TriggerClasses.broken_ship) != -1
			|| Array.IndexOf(classes, TriggerClasses.units_lab) != -1
			|| Array.IndexOf(classes, TriggerClasses.aurora) != -1
			|| Array.IndexOf(classes, TriggerClasses.asteroid) != -1;
	}

}
