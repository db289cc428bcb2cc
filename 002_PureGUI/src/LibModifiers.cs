/*
 * Runs configuration-driven modifiers against the shared LibModel world. ExecuteModifier resolves
 * each value of one modifier: '$' entries come from the item and are scaled by buffs, '@' entries
 * come from the command, and '#' entries come from the command's map object. Call then passes the
 * "modifier" name to ModifiersCaller.Call. Handlers take (params, cmd, item), read and write
 * LibModel through Get and Set, and leave outputs in cmd for later '@' lookups. A handler returns
 * null to continue or an error dictionary, usually with "code". execute_action runs a config list
 * of modifiers in order and stops at the first non-null result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using LibPVP;
using UnityEngine;

/// <summary>
/// Every handler below has the same shape (params_, cmd, item) and the same return rule: null lets
/// the caller go on, and a non-null dictionary reports an error or a result that ends
/// execute_action's chain.
/// </summary>
public class LibModifiers : ClassSingleton<LibModifiers>
{
	/// <summary>
	/// Invoked by PingCallback after each Call that does not throw, unless LibModel is in DryMode;
	/// when it is null, nothing is notified.
	/// </summary>
	public Action Callback;

	/// <summary>
	/// Builds the parameter dictionary for one modifier and runs it. Missing '$' and '@' keys
	/// resolve to the text "0", so later int.Parse calls read zero instead of failing. Returns null
	/// when the modifier is switched off by its "if" or "skip_on_client" entries, otherwise
	/// whatever Call returns.
	/// </summary>
	public Dictionary<string, object> ExecuteModifier(Dictionary<string, object> modifier, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Receives the value of the "modifier" entry, which names the handler to call; it stays
		// empty when the entry is absent. The "modifier" entry is also copied into the resolved
		// dictionary like any other entry.
		string @object = string.Empty;
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		if (modifier == null)
		{
			zalleZo.Error(this, "Modifier is blank");
		}
		foreach (KeyValuePair<string, object> item2 in modifier)
		{
			if ((string)item2.Key == "modifier")
			{
				@object = item2.Value.ToString();
			}
			// Every value is converted with ToString before its prefix is examined, so entries
			// must not hold null. Boxed ints, bools and lists all reach the prefix checks through
			// their text form.
			string text = item2.Value.ToString();
			object obj = null;
			// An empty string keeps its original value and skips prefix handling, because text[0]
			// would throw on an empty string.
			if (string.IsNullOrEmpty(text))
			{
				obj = item2.Value;
			}
			else if (text[0] == '$')
			{
				// '$key' reads the item (the item's config entry). For example, "$damage" with
				// item["damage"] = 50 and a total buff of 20 for "damage" resolves to the text
				// "60".
				string key = text.Substring(1);
				if (item.ContainsKey(key))
				{
					// A string is itself IEnumerable, so string item values are stored as objects
					// and never buffed. Only non-string scalars such as boxed ints go through
					// get_buffed_value.
					if (item[key] is IEnumerable)
					{
						obj = item[key];
					}
					else
					{
						// The buffed number replaces text, so the stored value is a string.
						// Handlers that need a number parse it again.
						text = get_buffed_value(item[key], key, item).ToString();
					}
				}
				else
				{
					text = "0";
				}
			}
			else if (text[0] == '@')
			{
				// '@key' reads values that earlier modifiers wrote into cmd, such as results of
				// add_param or read_config. This is how a chain of modifiers passes data forward.
				string key = text.Substring(1);
				if (cmd.ContainsKey(key))
				{
					if (cmd[key] is IEnumerable)
					{
						obj = cmd[key];
					}
					else
					{
						// Scalar command values are copied as text with no buff applied. Lists and
						// strings are kept as objects, as with '$'.
						text = cmd[key].ToString();
					}
				}
				else
				{
					text = "0";
				}
			}
			else if (text[0] == '#')
			{
				// '#field' reads an integer field of the map object named by cmd["object_id"].
				// Such modifiers therefore require cmd to contain "object_id".
				text = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text.Substring(1)).ToString();
			}
			else
			{
				// Values without a prefix keep their original type, so a boxed int stays an int.
				// Handlers that cast directly, such as divide_param's (int) cast of "round" or the
				// (bool) cast of "skip_on_client", depend on this.
				obj = item2.Value;
			}
			// A resolved object takes precedence over the text. Keys cannot collide here because
			// they come from another dictionary.
			if (obj != null)
			{
				dictionary.Add(item2.Key as string, obj);
			}
			else
			{
				dictionary.Add(item2.Key as string, text);
			}
			// The "if" test runs after each entry so that entries after a false condition are not
			// resolved. This makes the entry order of the modifier matter: an "if" of "@flag"
			// resolving to "0" stops before a later '#' lookup that needs "object_id".
			if (dictionary.ContainsKey("if"))
			{
				if (int.TryParse(dictionary["if"].ToString(), out var result) && result == 0)
				{
					break;
				}
			}
		}
		// After the loop, "if" counts as false for the integer 0 or the text "false" in any case.
		// This is how a bool stored by check_param_for_variable and read back as "@name" ("True"
		// or "False") controls a modifier. Any other value, such as "1" or "yes", lets it run.
		if (dictionary.ContainsKey("if") && ((int.TryParse(dictionary["if"].ToString(), out var result2) && result2 == 0) || (bool.TryParse(dictionary["if"].ToString(), out var result3) && !result3)))
		{
			return null;
		}
		// The cast needs a boxed bool. The default false lets modifiers without the key run.
		if ((bool)DictionaryUtils.GetValueOrDefault(dictionary, "skip_on_client", (object)false))
		{
			return null;
		}
		// cmd and item are passed on unchanged, so a handler can write results into the same cmd
		// that later modifiers in the chain read.
		return Call(@object, dictionary, cmd, item);
	}

	/// <summary>
	/// Scales an integer value by its buff percentage. Collections and values that do not parse as
	/// int are returned unchanged. The item's "class_id" (empty by default) restricts which buffs
	/// count.
	/// </summary>
	public object get_buffed_value(object val, string key, Dictionary<string, object> item)
	{
		int v;
		if (val is IEnumerable || !int.TryParse(val.ToString(), out v))
		{
			return val;
		}
		string class_id = DictionaryUtils.GetValueOrDefault(item, "class_id", string.Empty).ToString();
		// Percentage multiplier: get_buff plus 100, so a total buff of 20 gives 120 and no buff
		// gives 100.
		double buff_amp = get_buff_amp(key, class_id);
		// The two branches differ only in the order of floating-point operations: 120 * 50 / 100
		// versus 1.2 * 50. Both give 60 here, but the order can change the floored result by one
		// when the exact product is a whole number.
		if (ConfigConstants.buffs_round == 1)
		{
			return (int)Math.Floor(buff_amp * (double)v / 100.0);
		}
		return (int)Math.Floor(buff_amp / 100.0 * (double)v);
	}

	public double get_buff_amp(string key, string class_id)
	{
		return get_buff(key, class_id) + 100;
	}

	/// <summary>
	/// Sums matching buffs from the world's "buffs" and "buffs_boosts" sections. For "buffs", the
	/// same code's "buffs_boosts" value is subtracted first. Example: a buffs value of 30 and a
	/// boosts value of 10 for one code give max(30 - 10, 0) + 10 = 30, before caps.
	/// </summary>
	public int get_buff(string key, string class_id)
	{
		int num = 0;
		num += GetBuffValueFromSection("buffs", "buffs_boosts", key, class_id);
		return num + GetBuffValueFromSection("buffs_boosts", null, key, class_id);
	}

	/// <summary>
	/// Walks every buff code in world[section]. The keys must parse as integers because int.Parse
	/// throws otherwise. A missing section adds nothing.
	/// </summary>
	private int GetBuffValueFromSection(string section, string subtract_section, string key, string class_id)
	{
		int num = 0;
		Dictionary<string, object> dictionary = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.get.world, section, null) as Dictionary<string, object>;
		if (dictionary == null)
		{
			return num;
		}
		foreach (KeyValuePair<string, object> item in dictionary)
		{
			// Codes whose config item cannot be found are ignored.
			Dictionary<string, object> configItemByCode = LibProcessor.GetConfigItemByCode(int.Parse(item.Key));
			if (configItemByCode == null)
			{
				continue;
			}
			// "affect_class" must be stored as a string[]. An absent or empty list makes the buff
			// apply to every class, and any other list type reads as null here with the same
			// effect.
			string[] array = DictionaryUtils.GetValueOrDefault(configItemByCode, "affect_class", null) as string[];
			if (array != null && array.Length > 0 && Array.IndexOf(array, class_id) == -1)
			{
				continue;
			}
			string text = DictionaryUtils.GetValueOrDefault(configItemByCode, "amp_field", string.Empty).ToString();
			// Only buffs whose "amp_field" equals the requested key count. Example: a buff with
			// amp_field "damage" adds to get_buff("damage", ...) and to no other key.
			if (!string.IsNullOrEmpty(text) && text == key)
			{
				int num2 = 0;
				if (!string.IsNullOrEmpty(subtract_section))
				{
					// Reads the same code's "value" in the other section. It is used as the amount
					// to subtract before this buff is added.
					num2 = ClassSingleton<LibModel>.get.Get(subtract_section, item.Key, "value");
				}
				num += GetBuffValue(item, configItemByCode, num2);
			}
		}
		return num;
	}

	/// <summary>
	/// Returns the model "value" minus subtract_value, floored at 0 and then capped by the config's
	/// "buff_cap". Without a cap the value is its own limit. Example: value 40, subtract 10,
	/// buff_cap 25 gives max(30, 0) = 30, then min(30, 25) = 25. Both entries must be boxed ints
	/// for the casts.
	/// </summary>
	public static int GetBuffValue(KeyValuePair<string, object> buff_model_data, Dictionary<string, object> buff_config, int subtract_value)
	{
		if (buff_config == null)
		{
			return 0;
		}
		// Buff entries whose model data is not a dictionary contribute 0.
		if (!(buff_model_data.Value is Dictionary<string, object> dictionary))
		{
			return 0;
		}
		int num = Math.Max((int)DictionaryUtils.GetValueOrDefault(dictionary, "value", (object)0) - subtract_value, 0);
		return Math.Min(num, (int)DictionaryUtils.GetValueOrDefault(buff_config, "buff_cap", (object)num));
	}

	/// <summary>
	/// Notifies Callback unless LibModel.DryMode is set. In DryMode nothing is signalled at all.
	/// </summary>
	public void PingCallback()
	{
		if (!ClassSingleton<LibModel>.get.DryMode && Callback != null)
		{
			Callback();
		}
	}

	/// <summary>
	/// Passes the handler name and resolved params to ModifiersCaller.Call and pings Callback after
	/// a result comes back.
	/// </summary>
	public Dictionary<string, object> Call(string method, Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		try
		{
			// The result is returned as is, so null (continue) and error dictionaries both reach
			// ExecuteModifier's caller.
			Dictionary<string, object> result = ModifiersCaller.Call(method, params_, cmd, item);
			PingCallback();
			return result;
		}
		catch (Exception e)
		{
			zalleZo.Error(e);
			zalleZo.Error(this, "method:" + method + " cmd: " + DictionaryUtils.ToFxJson(cmd) + " params: " + DictionaryUtils.ToFxJson(params_));
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("exception:", e.Message);
			return dictionary;
		}
	}

	/// <summary>
	/// Creates a map object from "id", "code", "state", "x" and "y", all parsed as int. An id whose
	/// "code" is nonzero counts as taken. Because remove_object sets every field to 0, a removed id
	/// can be added again.
	/// </summary>
	public Dictionary<string, object> add_object(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.Get("map", params_["id"].ToString(), "code") != 0)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "map_id_already_exists");
			dictionary.Add("id", params_["id"]);
			return dictionary;
		}
		ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "code", int.Parse(params_["code"].ToString()));
		ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "state", int.Parse(params_["state"].ToString()));
		ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "x", int.Parse(params_["x"].ToString()));
		ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), "y", int.Parse(params_["y"].ToString()));
		return null;
	}

	public Dictionary<string, object> remove_key(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Missing p1, p2 or p3 are passed to RemoveKey as empty strings.
		ClassSingleton<LibModel>.get.RemoveKey(DictionaryUtils.GetValueOrDefault(params_, "p1", string.Empty).ToString(), DictionaryUtils.GetValueOrDefault(params_, "p2", string.Empty).ToString(), DictionaryUtils.GetValueOrDefault(params_, "p3", string.Empty).ToString(), true);
		return null;
	}

	public Dictionary<string, object> get_buff_for_key_class(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Stores the raw buff total (without the +100 that get_buff_amp adds) in cmd["buff"].
		cmd["buff"] = get_buff(DictionaryUtils.GetValueOrDefault(params_, "key", string.Empty).ToString(), DictionaryUtils.GetValueOrDefault(params_, "class_id", string.Empty).ToString());
		return null;
	}

	/// <summary>
	/// Clears a map object by setting every one of its fields to 0 instead of removing the entry.
	/// The id must already exist in the map section.
	/// </summary>
	public Dictionary<string, object> remove_object(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Field names are copied into a list first, so the map entry is not written to while it is
		// being enumerated.
		List<string> list = new List<string>();
		foreach (KeyValuePair<string, object> item2 in (ClassSingleton<LibModel>.get.world["map"] as Dictionary<string, object>)[params_["id"].ToString()] as Dictionary<string, object>)
		{
			list.Add(item2.Key);
		}
		foreach (string item3 in list)
		{
			ClassSingleton<LibModel>.get.Set("map", params_["id"].ToString(), item3, 0);
		}
		return null;
	}

	public Dictionary<string, object> subtract_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Integer difference stored in cmd[name] for later '@' use. Example: value1 "@gold" = 100
		// and value2 30 give 70.
		int value = int.Parse(params_["value1"].ToString()) - int.Parse(params_["value2"].ToString());
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	/// <summary>
	/// Consumes one unit per element of the list in params "value". Example: a model value of 5
	/// with a three-element list leaves 2.
	/// </summary>
	public Dictionary<string, object> subtract_length(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		int num2 = (params_["value"] as IList).Count;
		// When the list is longer than the stored amount, the model is left unchanged and the
		// result reports "required" and "have".
		if (num < num2)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "insufficient_resource");
			dictionary.Add("class", params_["class"]);
			dictionary.Add("object", params_["object"]);
			dictionary.Add("name", params_["name"]);
			dictionary.Add("required", num2);
			dictionary.Add("have", num);
			return dictionary;
		}
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), num - num2);
		return null;
	}

	public Dictionary<string, object> apply_battle_results(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Battle results are handled entirely by BattleModifier; its result is returned as is.
		return BattleModifier.apply_battle_modifier(params_, cmd, item);
	}

	/// <summary>
	/// Subtracts a parsed amount from a model field.
	/// </summary>
	public Dictionary<string, object> subtract(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		int num2 = int.Parse(params_["value"].ToString());
		Dictionary<string, object> result = null;
		// When the amount is larger than the stored value, the result carries
		// "insufficient_resource" with the required and available amounts.
		if (num < num2)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "insufficient_resource");
			dictionary.Add("class", params_["class"]);
			dictionary.Add("object", params_["object"]);
			dictionary.Add("name", params_["name"]);
			dictionary.Add("required", num2);
			dictionary.Add("have", num);
			result = dictionary;
		}
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), num - num2);
		return result;
	}

	public Dictionary<string, object> check_map_empty(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> load_replays(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	/// <summary>
	/// Schedules the map object's finish time as cmd["at"] plus "length_second". A missing length
	/// is added to params_ as 0, so the object finishes at cmd["at"]. Example: at 1000 with length
	/// 60 stores 1060, which on_finish later compares against.
	/// </summary>
	public Dictionary<string, object> set_process_length(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (!params_.ContainsKey("length_second"))
		{
			params_.Add("length_second", 0);
		}
		ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", int.Parse(cmd["at"].ToString()) + int.Parse(params_["length_second"].ToString()));
		return null;
	}

	/// <summary>
	/// Finishes a timed process. While the stored finish time is later than cmd["at"], it returns
	/// "too_early_to_finish"; for example, expected 1060 and now 1000 give diff 60. Otherwise it
	/// clears "at" to 0, the value other handlers treat as not in a process, and sets "state" to
	/// new_state.
	/// </summary>
	public Dictionary<string, object> on_finish(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
		int num2 = int.Parse(cmd["at"].ToString());
		if (num > num2)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "too_early_to_finish");
			dictionary.Add("expected", num);
			dictionary.Add("now", num2);
			dictionary.Add("diff", num - num2);
			return dictionary;
		}
		ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", 0);
		ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "state", int.Parse(params_["new_state"].ToString()));
		return null;
	}

	public Dictionary<string, object> update(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Overwrites the model field with the parsed value, whatever it held before.
		int value = int.Parse(params_["value"].ToString());
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), value);
		return null;
	}

	/// <summary>
	/// Adds a parsed amount to a model field, clamping overflow. Example: 2,147,483,600 + 100
	/// overflows and stores int.MaxValue (2,147,483,647).
	/// </summary>
	public Dictionary<string, object> add(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = int.Parse(params_["value"].ToString());
		int num2 = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		int value;
		try
		{
			// checked makes the addition throw OverflowException instead of wrapping around to a
			// negative number.
			checked
			{
				value = num2 + num;
			}
		}
		catch (OverflowException)
		{
			value = int.MaxValue;
		}
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), value);
		return null;
	}

	public Dictionary<string, object> add_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Sum stored in cmd[name] so later modifiers can read it as "@name".
		int value = int.Parse(params_["value1"].ToString()) + int.Parse(params_["value2"].ToString());
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	public Dictionary<string, object> random_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// A new generator is built from the given seed on each call, so the same seed, min and max
		// always give the same value.
		MersenneTwister mersenneTwister = new MersenneTwister(uint.Parse(params_["seed"].ToString()));
		int value = mersenneTwister.Next(int.Parse(params_["min"].ToString()), int.Parse(params_["max"].ToString()));
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	/// <summary>
	/// Divides a model field by "value", rounding down with Math.Floor. This is toward negative
	/// infinity, so 7 / 2 gives 3 and -7 / 2 gives -4.
	/// </summary>
	public Dictionary<string, object> divide(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = int.Parse(params_["value"].ToString());
		int num2 = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), (int)Math.Floor((double)num2 / (double)num));
		return null;
	}

	/// <summary>
	/// Uses the invariant culture and allows only a sign and a decimal point. "1.5" parses on any
	/// device locale, while thousands separators, exponents and surrounding spaces are rejected.
	/// </summary>
	private double DoubleParse(string val)
	{
		return double.Parse(val, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Divides value1 by value2 into cmd[name]. A nonzero "round" rounds halves away from zero (5 /
	/// 2 = 2.5 becomes 3), otherwise it floors (becomes 2). "round" must be a boxed int because of
	/// the cast.
	/// </summary>
	public Dictionary<string, object> divide_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int value = 0;
		if (params_.ContainsKey("round") && (int)params_["round"] != 0)
		{
			value = (int)Math.Round(DoubleParse(params_["value1"].ToString()) / DoubleParse(params_["value2"].ToString()), MidpointRounding.AwayFromZero);
		}
		else
		{
			value = (int)Math.Floor(DoubleParse(params_["value1"].ToString()) / DoubleParse(params_["value2"].ToString()));
		}
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	/// <summary>
	/// Writes value as a percentage of total into cmd[name], rounding up when "round" is missing or
	/// equals _ceil and down when it equals _floor. Example: value 1, total 3 gives 33.3, stored as
	/// 34 with ceiling and 33 with floor. Any other "round" text writes nothing.
	/// </summary>
	public Dictionary<string, object> percent_of_total(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (!params_.ContainsKey("round") || params_["round"].ToString() == RoundOperators._ceil.ToString())
		{
			cmd[params_["name"].ToString()] = (int)Math.Ceiling(double.Parse(params_["value"].ToString()) * 100.0 / double.Parse(params_["total"].ToString()));
		}
		else if (!params_.ContainsKey("round") || params_["round"].ToString() == RoundOperators._floor.ToString())
		{
			cmd[params_["name"].ToString()] = (int)Math.Floor(double.Parse(params_["value"].ToString()) * 100.0 / double.Parse(params_["total"].ToString()));
		}
		return null;
	}

	public Dictionary<string, object> get_percent(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Floored share of a value. Example: value 250 at 15 percent is 37.5, stored as 37.
		int value = (int)Math.Floor(double.Parse(params_["value"].ToString()) * double.Parse(params_["percent"].ToString()) / 100.0);
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	/// <summary>
	/// Multiplies a model field in 64-bit arithmetic, where the product of two ints cannot
	/// overflow, then clamps it to the int range. Example: 100000 * 100000 = 10,000,000,000, stored
	/// as int.MaxValue.
	/// </summary>
	public Dictionary<string, object> multiply(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		long val = int.Parse(params_["value"].ToString());
		long num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		long num2 = num * val;
		if (num2 > int.MaxValue)
		{
			num2 = int.MaxValue;
		}
		else if (num2 < int.MinValue)
		{
			num2 = int.MinValue;
		}
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), (int)num2);
		return null;
	}

	public Dictionary<string, object> multiply_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Product of two parsed ints stored in cmd[name].
		int value = int.Parse(params_["value1"].ToString()) * int.Parse(params_["value2"].ToString());
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	/// <summary>
	/// Keeps the smaller of the model value and "value", acting as an upper cap. Example: stored
	/// 120 with value 100 becomes 100, while stored 80 stays 80.
	/// </summary>
	public Dictionary<string, object> min(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int b = int.Parse(params_["value"].ToString());
		int a = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), Mathf.Min(a, b));
		return null;
	}

	/// <summary>
	/// Keeps the larger of the model value and "value", acting as a floor. Example: stored 3 with
	/// value 5 becomes 5.
	/// </summary>
	public Dictionary<string, object> max(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int b = int.Parse(params_["value"].ToString());
		int a = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString(), Mathf.Max(a, b));
		return null;
	}

	public Dictionary<string, object> max_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Larger of the two parsed values stored in cmd[name].
		int value = Mathf.Max(int.Parse(params_["value1"].ToString()), int.Parse(params_["value2"].ToString()));
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	/// <summary>
	/// Grants 10 fame to the user's resources only when "destroyed" is 31 or more. A missing
	/// "destroyed" leaves fame unchanged.
	/// </summary>
	public Dictionary<string, object> give_fame(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = ClassSingleton<LibModel>.get.Get("user", "resources", "fame");
		if (params_.ContainsKey("destroyed") && int.Parse(params_["destroyed"].ToString()) > 30)
		{
			ClassSingleton<LibModel>.get.Set("user", "resources", "fame", num + 10);
		}
		return null;
	}

	/// <summary>
	/// Adds one unit of type "value" to a queue kept in model fields: "&lt;queue&gt;_start" and
	/// "&lt;queue&gt;_end" bound the slots, "&lt;queue&gt;_&lt;i&gt;" holds a type and
	/// "&lt;queue&gt;_&lt;i&gt;counter" holds its count. "on_top" must be present and parse as int.
	/// </summary>
	public Dictionary<string, object> push(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		string arg = params_["queue"].ToString();
		int num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_end");
		int num2 = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_start");
		// Number of occupied slots, end minus start. Example: start 4 and end 6 mean slots 4 and
		// 5.
		int num3 = num - num2;
		int num4 = int.Parse(params_["value"].ToString());
		// Front insertion happens only when "on_top" equals the pushed type, the queue is not
		// empty and the head slot holds a different type. If the head already holds that type,
		// control falls through to the merge loop, and the head's counter grows.
		if (int.Parse(params_["on_top"].ToString()) == num4 && num3 > 0 && ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num2) != num4)
		{
			// Moves every slot one place back, starting from the last, so each slot is copied
			// before it is overwritten. Example: slots [7 x2, 9 x1] with 4 pushed on top become [4
			// x1, 7 x2, 9 x1] and end rises by one.
			for (int num5 = num3 - 1; num5 >= 0; num5--)
			{
				int num6 = num2 + num5;
				int num7 = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num6);
				int num8 = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num6 + "counter");
				num6++;
				ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num6, num7);
				ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num6 + "counter", num8);
			}
			ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num2, num4);
			ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num2 + "counter", 1);
			ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_end", num + 1);
			return null;
		}
		// Without front insertion, the first slot already holding the same type gets its counter
		// raised instead of a new slot. Example: pushing 9 into [7 x2, 9 x1] gives [7 x2, 9 x2].
		for (int i = 0; i < num3; i++)
		{
			int num9 = num2 + i;
			if (ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num9) == num4)
			{
				int value = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num9 + "counter");
				ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num9 + "counter", value + 1);
				return null;
			}
		}
		// No matching slot exists, so a new slot with counter 1 is added at the end index and end
		// advances.
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num, num4);
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num + "counter", 1);
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_end", num + 1);
		return null;
	}

	/// <summary>
	/// Takes one unit from the head of the queue described at push and writes its type into
	/// cmd[name].
	/// </summary>
	public Dictionary<string, object> pop(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		string arg = params_["queue"].ToString();
		int num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_start");
		int num2 = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num);
		cmd[params_["name"].ToString()] = num2;
		// A head type of 0 means an empty queue: cmd[name] is set to 0 and nothing else changes.
		if (num2 == 0)
		{
			return null;
		}
		int num3 = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num + "counter") - 1;
		ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num + "counter", num3);
		// When the head's counter reaches 0, the slot is cleared and start advances; end stays as
		// it is. Example: head 7 x2 pops as 7 and leaves 7 x1, and the next pop clears it and
		// moves start on.
		if (num3 == 0)
		{
			ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_" + num, 0);
			ClassSingleton<LibModel>.get.Set(params_["class"].ToString(), params_["object"].ToString(), arg + "_start", num + 1);
		}
		return null;
	}

	/// <summary>
	/// Runs read_config for its effect on cmd and returns null even when the lookup fails, so the
	/// chain continues. On a failed lookup cmd[name] is not written.
	/// </summary>
	public Dictionary<string, object> read_config_no_error(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		read_config(params_, cmd, item);
		return null;
	}

	/// <summary>
	/// Walks the config from p1 through the optional p2 and p3 keys and an optional list index p4,
	/// then writes the value found into cmd[name]. Example: p1 "units", p2 a unit code and p3
	/// "HousingSpace" read that unit's housing space. Each missing level returns "nodata" with the
	/// key that failed.
	/// </summary>
	public Dictionary<string, object> read_config(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		Dictionary<string, object> dictionary = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(params_["p1"].ToString());
		// Without p3, the result is 0.
		object obj = (object)0;
		Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
		if (dictionary == null || dictionary.Count == 0)
		{
			dictionary2.Add("code", "nodata");
			dictionary2.Add("key", params_["p1"].ToString());
			return dictionary2;
		}
		if (params_.ContainsKey("p2"))
		{
			if (dictionary.ContainsKey(params_["p2"].ToString()))
			{
				dictionary = (dictionary[params_["p2"].ToString()] as Dictionary<string, object>);
			}
			else
			{
				dictionary2.Add("code", "nodata");
				dictionary2.Add("key", params_["p2"].ToString());
				return dictionary2;
			}
		}
		if (params_.ContainsKey("p3"))
		{
			if (dictionary.ContainsKey(params_["p3"].ToString()))
			{
				obj = dictionary[params_["p3"].ToString()];
			}
			else
			{
				dictionary2.Add("code", "nodata");
				dictionary2.Add("key", params_["p3"].ToString());
				return dictionary2;
			}
		}
		IList list = obj as IList;
		string @object = DictionaryUtils.GetValueOrDefault(params_, "p4", string.Empty).ToString();
		int result;
		// p4 applies only when it parses as a non-negative int and the value is a list. Example:
		// [10, 20, 30] with p4 2 gives 30, while p4 3 returns "nodata" naming all four keys.
		if (int.TryParse(@object, out result) && result >= 0 && list != null)
		{
			if (list.Count > result)
			{
				obj = list[result];
			}
			else
			{
				dictionary2.Add("code", "nodata");
				dictionary2.Add("key", string.Format("p1 {0} p2 {1} p3 {2} p4 {3}", params_["p1"], params_["p2"], params_["p3"], result));
				return dictionary2;
			}
		}
		// A non-empty "raw_value" stores the config value unchanged. Otherwise it is buffed with
		// p3 as the buff key, and the dictionary reached at p2 serves as the item, so its
		// "class_id" filters the buffs.
		if (!string.IsNullOrEmpty(DictionaryUtils.GetValueOrDefault(params_, "raw_value", string.Empty).ToString()))
		{
			cmd[params_["name"].ToString()] = obj;
		}
		else
		{
			cmd[params_["name"].ToString()] = get_buffed_value(obj, DictionaryUtils.GetValueOrDefault(params_, "p3", string.Empty).ToString(), dictionary);
		}
		return null;
	}

	public Dictionary<string, object> check_param_for_variable(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (!params_.ContainsKey("operator") || params_["operator"].ToString() == CheckParamOperators._equal.ToString())
		{
			// With no operator or _equal, the values are compared as strings, so "5" and "05"
			// count as different.
			cmd[params_["name"].ToString()] = (params_["expected"].ToString() == params_["actual"].ToString());
		}
		else if (!params_.ContainsKey("operator") || params_["operator"].ToString() == CheckParamOperators._not_equal.ToString())
		{
			cmd[params_["name"].ToString()] = (params_["expected"].ToString() != params_["actual"].ToString());
		}
		else if (params_["operator"].ToString() == CheckParamOperators._more.ToString())
		{
			cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) <= int.Parse(params_["actual"].ToString()));
		}
		else if (params_["operator"].ToString() == CheckParamOperators._less.ToString())
		{
			cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) >= int.Parse(params_["actual"].ToString()));
		}
		else if (params_["operator"].ToString() == CheckParamOperators._more_equal.ToString())
		{
			cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) < int.Parse(params_["actual"].ToString()));
		}
		else if (params_["operator"].ToString() == CheckParamOperators._less_equal.ToString())
		{
			cmd[params_["name"].ToString()] = (int.Parse(params_["expected"].ToString()) > int.Parse(params_["actual"].ToString()));
		}
		return null;
	}

	/// <summary>
	/// Returns an error dictionary when expected and actual fail the chosen check. A missing or
	/// empty operator means string equality, and an unknown operator text passes. For _more, the
	/// check passes only when expected is greater than actual: expected 10 with actual 7 passes,
	/// and 7 with 7 fails.
	/// </summary>
	public Dictionary<string, object> check_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		string @object = DictionaryUtils.GetValueOrDefault(params_, "operator", string.Empty).ToString();
		bool flag = false;
		if (string.IsNullOrEmpty(@object) || @object == CheckParamOperators._equal.ToString())
		{
			if (params_["expected"].ToString() != params_["actual"].ToString())
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._not_equal.ToString())
		{
			if (params_["expected"].ToString() == params_["actual"].ToString())
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._more.ToString())
		{
			if (int.Parse(params_["expected"].ToString()) <= int.Parse(params_["actual"].ToString()))
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._less.ToString())
		{
			if (int.Parse(params_["expected"].ToString()) >= int.Parse(params_["actual"].ToString()))
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._more_equal.ToString())
		{
			if (int.Parse(params_["expected"].ToString()) < int.Parse(params_["actual"].ToString()))
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._less_equal.ToString() && int.Parse(params_["expected"].ToString()) > int.Parse(params_["actual"].ToString()))
		{
			flag = true;
		}
		// The error carries the configured "error_message" as its code, plus "class_id_to_fix"
		// (default -1), "action_to_fix" and "res" (default empty).
		if (flag)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", params_["error_message"]);
			dictionary.Add("expected", params_["expected"]);
			dictionary.Add("actual", params_["actual"]);
			dictionary.Add("class_id_to_fix", int.Parse(DictionaryUtils.GetValueOrDefault(params_, "class_id_to_fix", -1).ToString()));
			dictionary.Add("action_to_fix", DictionaryUtils.GetValueOrDefault(params_, "action_to_fix", string.Empty).ToString());
			dictionary.Add("res", DictionaryUtils.GetValueOrDefault(params_, "res", string.Empty).ToString());
			return dictionary;
		}
		return null;
	}

	/// <summary>
	/// Checks whether actual matches any element of the expected list. Values are compared through
	/// their string forms, so the int 5 matches "5". An expected value that is not a list counts as
	/// no match.
	/// </summary>
	public Dictionary<string, object> check_param_include(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		IList list = params_["expected"] as IList;
		// "dont_raise_error" must be a boxed int. When it is nonzero, a missing match returns null
		// instead of an error.
		bool num = (int)DictionaryUtils.GetValueOrDefault(params_, "dont_raise_error", 0) != 0;
		if (params_.ContainsKey("search_result"))
		{
			// "search_result" is set to 1 beforehand and changed to 0 on a match, so 0 means
			// found. With dont_raise_error, 1 is left as the signal that nothing was found.
			cmd[params_["search_result"].ToString()] = 1;
		}
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				object obj = list[i];
				if (obj.ToString() == params_["actual"].ToString())
				{
					if (params_.ContainsKey("search_result"))
					{
						cmd[params_["search_result"].ToString()] = 0;
					}
					return null;
				}
			}
		}
		if (num)
		{
			return null;
		}
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("code", params_["error_message"]);
		dictionary.Add("expected", params_["expected"]);
		dictionary.Add("actual", params_["actual"]);
		return dictionary;
	}

	/// <summary>
	/// Passes only when the model value is strictly greater than "value". Example: having 10 with
	/// value 10 returns the error.
	/// </summary>
	public Dictionary<string, object> above(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = 0;
		num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		if (num <= int.Parse(params_["value"].ToString()))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "should be above, but it's less or equal");
			return dictionary;
		}
		return null;
	}

	/// <summary>
	/// Passes when the model value is at least "value". Example: having 9 with value 10 returns the
	/// error.
	/// </summary>
	public Dictionary<string, object> above_equal(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = 0;
		num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		if (num < int.Parse(params_["value"].ToString()))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "should be above or equal, but it's less");
			return dictionary;
		}
		return null;
	}

	/// <summary>
	/// Passes when the model value is at most "value". Example: having 11 with value 10 returns the
	/// error.
	/// </summary>
	public Dictionary<string, object> below_equal(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = 0;
		num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		if (num > int.Parse(params_["value"].ToString()))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "should be below or equal, but it's more");
			return dictionary;
		}
		return null;
	}

	/// <summary>
	/// Passes only when the model value equals the parsed "value".
	/// </summary>
	public Dictionary<string, object> equals(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = 0;
		num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		if (num != int.Parse(params_["value"].ToString()))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "should be equal, but it's not");
			return dictionary;
		}
		return null;
	}

	/// <summary>
	/// Returns an error when the model value equals the parsed "value".
	/// </summary>
	public Dictionary<string, object> not_equals(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = 0;
		num = ClassSingleton<LibModel>.get.Get(params_["class"].ToString(), params_["object"].ToString(), params_["name"].ToString());
		if (num == int.Parse(params_["value"].ToString()))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "should be equal, but it's not");
			return dictionary;
		}
		return null;
	}

	public Dictionary<string, object> command_like(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> defence_campaign_battle(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Campaign defence battles are handled entirely by BattleModifier; its result is returned
		// as is.
		return BattleModifier.apply_defence_campaign_battle(params_, cmd, item);
	}

	/// <summary>
	/// Looks up config[section][class], then [state] when given, then [name], and runs the
	/// modifiers listed there in order through ExecuteModifier. Each missing level returns "nodata"
	/// with the key that failed. All modifiers share the same cmd and item, so values written by
	/// one modifier are visible to the next through '@'.
	/// </summary>
	public Dictionary<string, object> execute_action(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		Dictionary<string, object> dictionary = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(params_["section"].ToString());
		if (dictionary == null)
		{
			Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
			dictionary2.Add("code", "nodata");
			dictionary2.Add("key", params_["section"]);
			return dictionary2;
		}
		if (!dictionary.ContainsKey(params_["class"].ToString()))
		{
			Dictionary<string, object> dictionary3 = new Dictionary<string, object>();
			dictionary3.Add("code", "nodata");
			dictionary3.Add("key", params_["class"]);
			return dictionary3;
		}
		Dictionary<string, object> dictionary4 = dictionary[params_["class"].ToString()] as Dictionary<string, object>;
		if (dictionary4 == null)
		{
			Dictionary<string, object> dictionary5 = new Dictionary<string, object>();
			dictionary5.Add("code", "nodata");
			dictionary5.Add("key", params_["class"]);
			return dictionary5;
		}
		// "state" arrives from callers as a model int and is looked up by its text form. Example:
		// state 2 selects the "2" entry of the class.
		if (params_.ContainsKey("state"))
		{
			if (!dictionary4.ContainsKey(params_["state"].ToString()))
			{
				Dictionary<string, object> dictionary6 = new Dictionary<string, object>();
				dictionary6.Add("code", "nodata");
				dictionary6.Add("key", params_["state"]);
				return dictionary6;
			}
			dictionary4 = (dictionary4[params_["state"].ToString()] as Dictionary<string, object>);
		}
		if (!dictionary4.ContainsKey(params_["name"].ToString()))
		{
			Dictionary<string, object> dictionary7 = new Dictionary<string, object>();
			dictionary7.Add("code", "nodata");
			dictionary7.Add("key", params_["name"]);
			return dictionary7;
		}
		Dictionary<string, object>[] array = dictionary4[params_["name"].ToString()] as Dictionary<string, object>[];
		object[] array2 = dictionary4[params_["name"].ToString()] as object[];
		if (array == null && array2 == null)
		{
			Dictionary<string, object> dictionary8 = new Dictionary<string, object>();
			dictionary8.Add("code", "nodata");
			dictionary8.Add("key", params_["name"]);
			return dictionary8;
		}
		// The first non-null result ends the chain. It can be an error from a check handler or the
		// "exception:" dictionary from Call.
		if (array != null)
		{
			Dictionary<string, object>[] array3 = array;
			foreach (Dictionary<string, object> modifier in array3)
			{
				Dictionary<string, object> result = ExecuteModifier(modifier, cmd, item);
				if (result != null)
				{
					return result;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Copies one integer model field, at p1/p2/p3, into cmd[name]. A missing key returns "nodata"
	/// without naming which key was missing.
	/// </summary>
	public Dictionary<string, object> read_model(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int value = 0;
		if (!params_.ContainsKey("p1") || !params_.ContainsKey("p2") || !params_.ContainsKey("p3") || !params_.ContainsKey("name"))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "nodata");
			return dictionary;
		}
		value = ClassSingleton<LibModel>.get.Get(params_["p1"].ToString(), params_["p2"].ToString(), params_["p3"].ToString());
		cmd[params_["name"].ToString()] = value;
		return null;
	}

	/// <summary>
	/// Counts every position in params "graves", which must be a Dictionary&lt;string,
	/// List&lt;Int2&gt;&gt;, and credits resource_count for each one through add. Example: lists of
	/// 3 and 2 positions with resource_count 5 add 25 to the named resource.
	/// </summary>
	public Dictionary<string, object> collect_graves(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = 0;
		foreach (KeyValuePair<string, List<Int2>> item2 in params_["graves"] as Dictionary<string, List<Int2>>)
		{
			num += item2.Value.Count;
		}
		// params_ is rewritten in place into the user/resources/<resource> form that add expects.
		// The caller's dictionary keeps these changes.
		params_["class"] = "user";
		params_["object"] = "resources";
		params_["name"] = params_["resource"];
		params_["value"] = (int.Parse(params_["resource_count"].ToString()) * num);
		return add(params_, cmd, item);
	}

	public Dictionary<string, object> sqrt_param(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Only a decimal point is allowed, under the current culture, and the root is truncated:
		// "10" gives 3 and "16" gives 4.
		int value = (int)Math.Sqrt(double.Parse(params_["value"].ToString(), NumberStyles.AllowDecimalPoint));
		if (!cmd.ContainsKey(params_["name"].ToString()))
		{
			cmd.Add(params_["name"].ToString(), value);
		}
		else
		{
			cmd[params_["name"].ToString()] = value;
		}
		return null;
	}

	public Dictionary<string, object> show_message(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// In DryMode no message is queued. Otherwise the whole params_ dictionary is handed to
		// SetShowMessage.
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		ClassSingleton<LibProcessor>.get.SetShowMessage(true, params_);
		return null;
	}

	public Dictionary<string, object> register_push(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (!ClassSingleton<LibModel>.get.DryMode)
		{
			ClassSingleton<LibProcessor>.get.RegisterPush(params_);
		}
		return null;
	}

	public Dictionary<string, object> reset_push(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (!ClassSingleton<LibModel>.get.DryMode)
		{
			ClassSingleton<LibProcessor>.get.ResetPush(params_);
		}
		return null;
	}

	/// <summary>
	/// Applies each params entry by the text in its key. Keys with "reset_" remove the user entry
	/// named by the value. Keys with "cmd_" set allowed_action[key + value] to 1: {"cmd_build":
	/// "42"} sets "cmd_build42". Keys with "param_" set allowed_action[key without the prefix] to
	/// the int value: {"param_limit": "3"} sets "limit".
	/// </summary>
	public Dictionary<string, object> allow_action(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		foreach (string key in params_.Keys)
		{
			// IndexOf finds the marker anywhere in the key, and "reset_" is tested first, so a key
			// containing both markers is treated as a reset.
			if (key.IndexOf("reset_") >= 0)
			{
				ClassSingleton<LibModel>.get.RemoveKey("user", params_[key].ToString(), string.Empty, false);
			}
			else if (key.IndexOf("cmd_") >= 0)
			{
				ClassSingleton<LibModel>.get.Set("user", "allowed_action", key + params_[key].ToString(), 1);
			}
			else if (key.IndexOf("param_") >= 0)
			{
				ClassSingleton<LibModel>.get.Set("user", "allowed_action", key.Substring("param_".Length), int.Parse(params_[key].ToString()));
			}
		}
		// Filters are refreshed once after all keys have been applied.
		ClassSingleton<LibProcessor>.get.SetFilters(true);
		return null;
	}

	public Dictionary<string, object> verify_transaction(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> apply_scan(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squadwar_attack(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> apply_visiting(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> apply_replay_modifier(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	/// <summary>
	/// Builds a BasicAction from params_ and the "cmd" entry and runs it. DryMode skips it, and a
	/// missing "cmd" returns "no cmd".
	/// </summary>
	public Dictionary<string, object> create_cc_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (!params_.ContainsKey("cmd"))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "no cmd");
			return dictionary;
		}
		BasicAction basicAction = new BasicAction(40101, 1, -1, params_, params_["cmd"].ToString());
		// When Feature.TutorialLessRequests holds, a "scan" action is not executed. It is handed
		// to ShouldLoadTutorialMission with the larger of the cmd and params "asteroid_id"
		// (default 0) and the item's "code", which must exist.
		if (basicAction.ActionName == "scan" && Feature.TutorialLessRequests())
		{
			int asteroidId = Math.Max((int)int.Parse(DictionaryUtils.GetValueOrDefault(cmd, "asteroid_id", 0).ToString()), (int)int.Parse(DictionaryUtils.GetValueOrDefault(params_, "asteroid_id", 0).ToString()));
			ClassSingleton<LibProcessor>.get.ShouldLoadTutorialMission(int.Parse(DictionaryUtils.GetValueOrDefault(params_, "mission", 0).ToString()), asteroidId, basicAction.Parameters, params_["cmd"].ToString(), item["code"].ToString());
		}
		else
		{
			basicAction.Execute(false, true, true, true);
		}
		return null;
	}

	/// <summary>
	/// Completes unit production for the factory in cmd["object_id"]. In DryMode it only estimates
	/// times and capacity into cmd. Otherwise it forces every queued unit to finish now by running
	/// "on_finish_one_unit" repeatedly. A stored "at" of 0 or less means the factory is not
	/// producing.
	/// </summary>
	public Dictionary<string, object> finish_units_production(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") <= 0)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "factory is not in production state");
			return dictionary;
		}
		string text = params_["queue"].ToString();
		// The queue is read from the same _start, _end, _<i> and _<i>counter fields that push and
		// pop maintain.
		int value = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_start");
		int num = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_end") - value;
		// The count starts at 1 and adds every slot's counter, so the finishing loop below runs
		// once more than the number of queued units.
		int num2 = 1;
		int num3 = 0;
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			// "boost_till" is compared against unit finish times: a unit is produced at boosted
			// speed while boost_till is later than the time it starts.
			int num4 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "boost_till");
			int num5 = (int)DictionaryUtils.GetValueOrDefault(item, "boost_amp", 1);
			int value2 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "spaceport_id");
			int value3 = ClassSingleton<LibModel>.get.Get("map", value2.ToString(), "code");
			Dictionary<string, object> configItemByCode = LibProcessor.GetConfigItemByCode(value3);
			// Free capacity is the spaceport config's "MaxLimit" minus the factory's stored
			// "total". "MaxLimit", "HousingSpace" and "BuildTime" must be boxed ints.
			int num6 = (int)configItemByCode["MaxLimit"] - ClassSingleton<LibModel>.get.Get("factory_units", cmd["object_id"].ToString(), "total");
			int num7 = 0;
			int num8 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
			// flag fixes whether boosted build times count toward total_time, judged at the
			// current unit's finish time. flag2 follows the boost as simulated time moves forward.
			bool flag = num4 > num8;
			bool flag2 = flag;
			// Time still left on the unit in production, its finish time minus the command time.
			int value4 = num8 - (int)cmd["at"];
			int value5 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "out");
			int value6 = ClassSingleton<LibModel>.get.Get("user", "upgrades", value5.ToString());
			int num9 = (int)LibProcessor.GetConfigUnitByCode(value6)["HousingSpace"];
			int num10 = 0;
			int num11 = 0;
			// The unit currently in production occupies space first, and the remaining time on it
			// starts both running totals.
			num6 -= num9;
			num7 += value4;
			num11 = num7;
			for (int i = 0; i < num; i++)
			{
				int value7 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + (value + i));
				int value8 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + (value + i) + "counter");
				value6 = ClassSingleton<LibModel>.get.Get("user", "upgrades", value7.ToString());
				Dictionary<string, object> configUnitByCode = LibProcessor.GetConfigUnitByCode(value6);
				int num12 = (int)configUnitByCode["HousingSpace"];
				int num13 = (int)configUnitByCode["BuildTime"];
				int num14 = num13;
				if (flag)
				{
					// Boosted time rounds halves away from zero. Example: BuildTime 45 with
					// boost_amp 2 gives 22.5, rounded to 23.
					num14 = (int)Math.Round((double)num13 / (double)num5, MidpointRounding.AwayFromZero);
				}
				num11 += num14 * value8;
				int num15 = num12 * value8;
				bool flag3 = true;
				int num16 = 0;
				// Records the moment the base fills: when this slot's units no longer fit and no
				// limit time is set yet, num16 is how many still fit and num10 starts from the
				// time reached so far. Example: 10 free space with housing 5 per unit gives 2.
				if (num6 < num15 && num10 == 0)
				{
					num16 = (int)Math.Floor((double)num6 / (double)num12);
					num10 = num7;
				}
				// While boosted, units are timed one by one so the boost can end partway through a
				// slot. Units after that take their full BuildTime.
				if (flag2)
				{
					for (int j = 0; j < value8; j++)
					{
						int num17 = (!flag2) ? num13 : num14;
						num8 += num17;
						if (j < num16)
						{
							num10 += num17;
						}
						num7 += num17;
						flag2 = (num4 > num8);
						flag3 = false;
					}
				}
				else if (num16 > 0)
				{
					// Without a boost, the units that still fit add their full build time to the
					// limit time at once.
					num10 += num16 * num13;
				}
				num6 -= num15;
				if (flag3)
				{
					// Unboosted slots add their full time to the real total here, since the
					// per-unit loop did not run for them.
					num7 += num13 * value8;
				}
			}
			// Example: 100 s left on the current unit, no boost, and one slot of 3 units with
			// BuildTime 60 and housing 5, with MaxLimit 20, total 5 and current housing 5. This
			// gives total_time 280, total_time_real 280, time_to_limit 100 + 2*60 = 220, and free
			// space 10 - 15 = -5, so the base is reported full.
			cmd["total_time"] = num11;
			cmd["total_time_real"] = num7;
			// When capacity was never exceeded, the limit time is the time at which the whole
			// queue finishes.
			if (num10 == 0)
			{
				num10 = num7;
			}
			cmd["time_to_limit"] = num10;
			if (num6 < 0)
			{
				Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
				dictionary2.Add("code", "military base is full");
				return dictionary2;
			}
			return null;
		}
		for (int k = 0; k < num; k++)
		{
			num3 = value + k;
			num2 += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + num3 + "counter");
		}
		int num18 = 0;
		// params_ is rewritten in place so execute_action runs the factory class's
		// "on_finish_one_unit" list for the object's current state.
		params_["section"] = "actions";
		params_["class"] = params_["factory_class"].ToString();
		params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
		params_["name"] = "on_finish_one_unit";
		int num19 = 0;
		for (int l = 0; l < num2; l++)
		{
			// Each pass adds the time skipped by finishing now to num18, then sets "at" to the
			// command time so the finish action treats the unit as due. Example: at 1300 with
			// cmd["at"] 1000 adds 300.
			if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") > 0)
			{
				num18 += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") - int.Parse(cmd["at"].ToString());
			}
			ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", int.Parse(cmd["at"].ToString()));
			Dictionary<string, object> dictionary3 = execute_action(params_, cmd, item);
			if (dictionary3 != null)
			{
				return dictionary3;
			}
		}
		// After the loop, a "stopped" field of 1 reports that production could not be finished.
		num19 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "stopped");
		if (num19 == 1)
		{
			Dictionary<string, object> dictionary4 = new Dictionary<string, object>();
			dictionary4.Add("code", "can not finish production");
			return dictionary4;
		}
		// cmd["total_time"] holds the total number of seconds skipped across all forced finishes.
		cmd["total_time"] = num18;
		return null;
	}

	/// <summary>
	/// Finishes every unit whose finish time "at" is at or before the command time. Production must
	/// be running ("at" nonzero and "stopped" not 1), and cmd must hold "current_units",
	/// "housing_space" and "units_limit". cmd["at"] is set to each unit's own finish time while its
	/// action runs, and it is restored to the original command time on every exit path.
	/// </summary>
	public Dictionary<string, object> build_all_units_till_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0 || ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "stopped") == 1)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "factory is not in production state");
			return dictionary;
		}
		string text = params_["queue"].ToString();
		int value = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_start");
		int num = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_end") - value;
		int num2 = 1;
		int num3 = 0;
		for (int i = 0; i < num; i++)
		{
			num3 = value + i;
			num2 += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + num3 + "counter");
		}
		int num4 = int.Parse(cmd["at"].ToString());
		params_["section"] = "actions";
		params_["class"] = "factory";
		params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
		for (int j = 0; j < num2; j++)
		{
			params_["name"] = "on_finish_one_unit";
			// Stops when nothing is in production or the next unit is not yet due. Example:
			// command time 1000 with a next finish at 1010 ends the loop.
			if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0 || num4 < ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at"))
			{
				break;
			}
			// If the next unit would push current units past the limit, "stop_production" runs
			// instead of finishing it. An error from that action is returned; otherwise the loop
			// ends.
			if (int.Parse(cmd["current_units"].ToString()) + int.Parse(cmd["housing_space"].ToString()) > int.Parse(cmd["units_limit"].ToString()))
			{
				params_["name"] = "stop_production";
				Dictionary<string, object> dictionary2 = execute_action(params_, cmd, item);
				if (dictionary2 != null)
				{
					cmd["at"] = num4;
					return dictionary2;
				}
				break;
			}
			cmd["at"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
			Dictionary<string, object> dictionary3 = execute_action(params_, cmd, item);
			if (dictionary3 != null)
			{
				cmd["at"] = num4;
				return dictionary3;
			}
			// When another unit is due before the command time, its type ("out" looked up in the
			// user's upgrades) and its HousingSpace are read into cmd first. This lets the next
			// iteration's limit check use the correct size.
			if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") > 0 && num4 >= ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at"))
			{
				params_["p1"] = "user";
				params_["p2"] = "upgrades";
				params_["p3"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "out");
				params_["name"] = "unit_type";
				dictionary3 = read_model(params_, cmd, item);
				if (dictionary3 != null)
				{
					cmd["at"] = num4;
					return dictionary3;
				}
				// cmd_version 1 reads housing space from the "units" config. Other versions read
				// it from the section named by the item's "production_type".
				if (cmd.ContainsKey("cmd_version") && int.Parse(cmd["cmd_version"].ToString()) == 1)
				{
					params_["p1"] = "units";
				}
				else
				{
					params_["p1"] = item["production_type"];
				}
				params_["p2"] = cmd["unit_type"];
				params_["p3"] = "HousingSpace";
				params_["name"] = "housing_space";
				dictionary3 = read_config(params_, cmd, item);
				if (dictionary3 != null)
				{
					cmd["at"] = num4;
					return dictionary3;
				}
				if (int.Parse(cmd["current_units"].ToString()) + int.Parse(cmd["housing_space"].ToString()) > int.Parse(cmd["units_limit"].ToString()))
				{
					params_["name"] = "stop_production";
					dictionary3 = execute_action(params_, cmd, item);
					if (dictionary3 != null)
					{
						cmd["at"] = num4;
						return dictionary3;
					}
					break;
				}
			}
		}
		cmd["at"] = num4;
		return null;
	}

	/// <summary>
	/// Same finishing loop for the "new_factory" class, without the housing limit checks and
	/// without the "stopped" test at entry.
	/// </summary>
	public Dictionary<string, object> build_all_units_till_cmd_new(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "factory is not in production state");
			return dictionary;
		}
		string text = params_["queue"].ToString();
		int value = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_start");
		int num = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_end") - value;
		int num2 = 1;
		int num3 = 0;
		for (int i = 0; i < num; i++)
		{
			num3 = value + i;
			num2 += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + num3 + "counter");
		}
		int num4 = int.Parse(cmd["at"].ToString());
		params_["section"] = "actions";
		params_["class"] = "new_factory";
		params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
		for (int j = 0; j < num2; j++)
		{
			params_["name"] = "on_finish_one_unit";
			if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0 || num4 < ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at"))
			{
				break;
			}
			cmd["at"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at");
			Dictionary<string, object> dictionary2 = execute_action(params_, cmd, item);
			if (dictionary2 != null)
			{
				cmd["at"] = num4;
				return dictionary2;
			}
		}
		cmd["at"] = num4;
		return null;
	}

	/// <summary>
	/// Takes unit_count units of unit_class out of the factories listed in world["factory_units"]
	/// and counts them under "reinforce" for the same factory. Each unit lowers that factory's
	/// "total" by the housing space read from the "units" config. Nothing happens when the section
	/// is absent.
	/// </summary>
	public Dictionary<string, object> reinforce_factory_units(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (!ClassSingleton<LibModel>.get.world.ContainsKey("factory_units"))
		{
			return null;
		}
		List<string> list = new List<string>();
		foreach (KeyValuePair<string, object> item2 in ClassSingleton<LibModel>.get.world["factory_units"] as Dictionary<string, object>)
		{
			list.Add(item2.Key);
		}
		string text = params_["unit_class"].ToString();
		int num = int.Parse(params_["unit_count"].ToString());
		int value = ClassSingleton<LibModel>.get.Get("user", "upgrades", text);
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Clear();
		dictionary["p1"] = "units";
		dictionary["p2"] = value;
		dictionary["p3"] = "HousingSpace";
		dictionary["name"] = "housing_space";
		// read_config stores the buffed HousingSpace in cmd["housing_space"], which must be a
		// boxed int for the cast below. Any lookup error is returned.
		Dictionary<string, object> dictionary2 = read_config(dictionary, cmd, item);
		if (dictionary2 != null && dictionary2.Count > 0)
		{
			return dictionary2;
		}
		int num2 = (int)DictionaryUtils.GetValueOrDefault(cmd, "housing_space", 0);
		// Ordinal sorting fixes the factory order, so the rotation below visits factories in the
		// same sequence on every call.
		list.Sort(StringComparer.Ordinal);
		// cmd's "smooth_units_distribution" defaults to 1. With 1, each unit comes from the first
		// factory in rotation order that has one. With a larger value, it comes from the factory
		// with the highest "total" among those that have one, and on ties the first one visited
		// wins.
		int num3 = (int)DictionaryUtils.GetValueOrDefault(cmd, "smooth_units_distribution", 1);
		for (int i = 0; i < num; i++)
		{
			int num4 = ClassSingleton<LibModel>.get.Get("user", "stats", "units_spent_count");
			int num5 = 0;
			int num6 = int.MinValue;
			string text2 = string.Empty;
			int num7 = int.MinValue;
			for (int j = 0; j < list.Count; j++)
			{
				// The scan starts at the index stored in the user's "units_spent_count", so
				// consecutive units rotate across factories. Example: with 3 factories and a
				// stored index of 1, the order is 1, 2, 0.
				num5 = (num4 + j) % list.Count;
				string text3 = list[num5];
				int num8 = ClassSingleton<LibModel>.get.Get("factory_units", text3, text);
				if (num8 <= 0)
				{
					continue;
				}
				int num9 = ClassSingleton<LibModel>.get.Get("factory_units", text3, "total");
				if (num3 == 1)
				{
					ClassSingleton<LibModel>.get.Set("factory_units", text3, text, num8 - 1);
					ClassSingleton<LibModel>.get.Set("factory_units", text3, "total", num9 - num2);
					int value2 = ClassSingleton<LibModel>.get.Get("reinforce", text3, text);
					ClassSingleton<LibModel>.get.Set("reinforce", text3, text, value2 + 1);
					break;
				}
				if (num9 > num6)
				{
					num6 = num9;
					text2 = text3;
					num7 = num8;
				}
			}
			if (num3 > 1 && !string.IsNullOrEmpty(text2))
			{
				ClassSingleton<LibModel>.get.Set("factory_units", text2, text, num7 - 1);
				ClassSingleton<LibModel>.get.Set("factory_units", text2, "total", num6 - num2);
				int value3 = ClassSingleton<LibModel>.get.Get("reinforce", text2, text);
				ClassSingleton<LibModel>.get.Set("reinforce", text2, text, value3 + 1);
			}
			// The next start is one past the last index scanned. In the first-match mode, a hit at
			// index 1 moves the start to 2. A full scan, which is always the case in the
			// highest-total mode, ends back at the same start.
			num4 = (num5 + 1) % list.Count;
			ClassSingleton<LibModel>.get.Set("user", "stats", "units_spent_count", num4);
		}
		return null;
	}

	/// <summary>
	/// Removes one unit from the factory queue. Index 0 means the unit already in production:
	/// cmd[out_1] is set to 1, its type is read into cmd[out_2], and the queue is left unchanged. A
	/// larger index counts queued units one by one across slot counters.
	/// </summary>
	public Dictionary<string, object> remove_from_queue(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		string text = params_["queue"].ToString();
		int num = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_start");
		int num2 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_end");
		cmd["unit_type"] = 0;
		int num3 = int.Parse(params_["index"].ToString());
		if (num3 == 0)
		{
			cmd[params_["out_1"].ToString()] = 1;
			params_["p1"] = "user";
			params_["p2"] = "upgrades";
			params_["p3"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "out");
			params_["name"] = params_["out_2"].ToString();
			Dictionary<string, object> dictionary = read_model(params_, cmd, item);
			if (dictionary != null)
			{
				return dictionary;
			}
		}
		else
		{
			cmd[params_["out_1"].ToString()] = 0;
			int num4 = num2 - num;
			int num5 = 0;
			int num6 = -1;
			int num7 = 0;
			// Finds the slot holding the index-th queued unit. Example: counters [2, 3] with index
			// 3 give cumulative totals 2 and then 5, so slot 1 is chosen. An index past the total
			// returns "incorrect index".
			for (int i = 0; i < num4; i++)
			{
				num5 = num + i;
				num7 += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + num5 + "counter");
				if (num7 >= num3)
				{
					num6 = i;
					break;
				}
			}
			if (num6 < 0)
			{
				Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
				dictionary2.Add("code", "incorrect index");
				return dictionary2;
			}
			int num8 = num + num6;
			params_["p1"] = "user";
			params_["p2"] = "upgrades";
			params_["p3"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + num8);
			params_["name"] = params_["out_2"].ToString();
			Dictionary<string, object> dictionary3 = read_model(params_, cmd, item);
			if (dictionary3 != null && dictionary3.Count > 0)
			{
				return dictionary3;
			}
			int num9 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + num8 + "counter");
			if (num9 == 0)
			{
				Dictionary<string, object> dictionary4 = new Dictionary<string, object>();
				dictionary4.Add("code", "incorrect index");
				return dictionary4;
			}
			// A slot holding several units just loses one from its counter. The last unit of a
			// slot removes the slot.
			if (num9 > 1)
			{
				ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), text + "_" + num8 + "counter", num9 - 1);
			}
			else
			{
				// Moves each following slot and counter forward by one. The last slot takes the
				// contents of the slot one past the end, that slot's type is then set to 0, and
				// end shrinks by one.
				for (int j = num8; j < num + num4; j++)
				{
					int value = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + (j + 1));
					ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), text + "_" + j, value);
					num9 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), text + "_" + (j + 1) + "counter");
					ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), text + "_" + j + "counter", num9);
				}
				int num10 = num4 + num;
				ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), text + "_" + num10, 0);
				ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), text + "_end", num2 - 1);
			}
		}
		return null;
	}

	/// <summary>
	/// Runs the ship's "on_finish_one_energy" actions for up to "recharges" times while the stored
	/// finish time is at or before cmd["at"]. Unlike finish_recharge_now, it never moves "at"
	/// forward, so a charge that is not yet due ends the loop.
	/// </summary>
	public Dictionary<string, object> recharge_till_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "ship is not in recharging state");
			return dictionary;
		}
		Dictionary<string, object> dictionary2 = null;
		int num = int.Parse(cmd["at"].ToString());
		params_["section"] = "actions";
		params_["class"] = "ship";
		params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
		params_["name"] = "on_finish_one_energy";
		int num2 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "recharges");
		for (int i = 0; i < num2; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") > num)
			{
				break;
			}
			dictionary2 = execute_action(params_, cmd, item);
			if (dictionary2 != null)
			{
				return dictionary2;
			}
		}
		return null;
	}

	/// <summary>
	/// Finishes up to "recharges" charges at once by setting "at" to the command time before each
	/// action. The skipped seconds are added up into cmd["total_time"]. Example: at 1200 and now
	/// 1000 add 200; if the action then sets at to 1250, the next pass adds 250, for a total of
	/// 450.
	/// </summary>
	public Dictionary<string, object> finish_recharge_now(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") == 0)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "ship is not in recharging state");
			return dictionary;
		}
		Dictionary<string, object> dictionary2 = null;
		int num = int.Parse(cmd["at"].ToString());
		params_["section"] = "actions";
		params_["class"] = "ship";
		params_["state"] = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "state");
		params_["name"] = "on_finish_one_energy";
		int num2 = ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "recharges");
		int num3 = 0;
		for (int i = 0; i < num2; i++)
		{
			num3 += ClassSingleton<LibModel>.get.Get("map", cmd["object_id"].ToString(), "at") - num;
			ClassSingleton<LibModel>.get.Set("map", cmd["object_id"].ToString(), "at", num);
			dictionary2 = execute_action(params_, cmd, item);
			if (dictionary2 != null)
			{
				return dictionary2;
			}
		}
		cmd["total_time"] = num3;
		return null;
	}

	public Dictionary<string, object> post_achievement(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (!ClassSingleton<LibModel>.get.DryMode)
		{
			// The achievement id comes from cmd["quest_id"], not from params. DryMode skips the
			// call.
			MonoSingleton<SocialAPI>.get.post_achievement(cmd["quest_id"].ToString());
		}
		return null;
	}

	/// <summary>
	/// All six token keys must exist in cmd, since missing keys throw. For each non-empty token,
	/// the existing "tokens" entry for that platform key is removed and the token is stored as a
	/// field with value 1. "make_changes" must be a boxed int, and 1 becomes the flag passed to
	/// RemoveKey.
	/// </summary>
	public Dictionary<string, object> save_social_tokens(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		string text = cmd["ios_token"].ToString();
		string text2 = cmd["android_token"].ToString();
		string text3 = cmd["fb_token"].ToString();
		string text4 = cmd["amazon_token"].ToString();
		string text5 = cmd["wp8_token"].ToString();
		string text6 = cmd["steam_token"].ToString();
		bool flag = (int)DictionaryUtils.GetValueOrDefault(cmd, "make_changes", 0) == 1;
		if (!string.IsNullOrEmpty(text))
		{
			zalleZo.Debug(this, "Sending ios token");
			ClassSingleton<LibModel>.get.RemoveKey("tokens", "ios", string.Empty, flag);
			ClassSingleton<LibModel>.get.Set("tokens", "ios", text, 1);
		}
		if (!string.IsNullOrEmpty(text2))
		{
			zalleZo.Debug(this, "Sending android token");
			ClassSingleton<LibModel>.get.RemoveKey("tokens", "android", string.Empty, flag);
			ClassSingleton<LibModel>.get.Set("tokens", "android", text2, 1);
		}
		if (!string.IsNullOrEmpty(text3))
		{
			zalleZo.Debug(this, "Sending fb token");
			ClassSingleton<LibModel>.get.RemoveKey("tokens", "fb", string.Empty, flag);
			ClassSingleton<LibModel>.get.Set("tokens", "fb", text3, 1);
		}
		if (!string.IsNullOrEmpty(text4))
		{
			zalleZo.Debug(this, "Sending amazon token");
			ClassSingleton<LibModel>.get.RemoveKey("tokens", "amazon", string.Empty, flag);
			ClassSingleton<LibModel>.get.Set("tokens", "amazon", text4, 1);
		}
		if (!string.IsNullOrEmpty(text5))
		{
			zalleZo.Debug(this, "Sending wp8 token");
			ClassSingleton<LibModel>.get.RemoveKey("tokens", "wp8", string.Empty, flag);
			ClassSingleton<LibModel>.get.Set("tokens", "wp8", text5, 1);
		}
		if (!string.IsNullOrEmpty(text6))
		{
			zalleZo.Debug(this, "Sending steam token");
			ClassSingleton<LibModel>.get.RemoveKey("tokens", "steam", string.Empty, flag);
			ClassSingleton<LibModel>.get.Set("tokens", "steam", text6, 1);
		}
		return null;
	}

	public Dictionary<string, object> url_processor(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> delayed_stats(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> apply_skip_tutorial_modifier(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	/// <summary>
	/// Builds one Stat from the params and sends it through StatUtils in a single call. Text fields
	/// read with "as string" become null when their value is not a string. DryMode sends nothing.
	/// </summary>
	public Dictionary<string, object> stats(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		string section = DictionaryUtils.GetValueOrDefault(params_, "section", string.Empty) as string;
		string type = DictionaryUtils.GetValueOrDefault(params_, "type", string.Empty) as string;
		string subtype = DictionaryUtils.GetValueOrDefault(params_, "subtype", string.Empty) as string;
		string name = DictionaryUtils.GetValueOrDefault(params_, "name", string.Empty) as string;
		string data = DictionaryUtils.GetValueOrDefault(params_, "data", string.Empty) as string;
		int index = int.Parse(DictionaryUtils.GetValueOrDefault(params_, "v", 0).ToString());
		string text = DictionaryUtils.GetValueOrDefault(params_, "flags", string.Empty) as string;
		List<StatFlag> list = new List<StatFlag>();
		if (!string.IsNullOrEmpty(text))
		{
			// "flags" is a comma-separated list. Each entry goes through StatFlag's explicit
			// conversion from string, and entries that fail that cast are reported and skipped. An
			// empty list is passed as null.
			string[] array = text.Split(',');
			foreach (string obj in array)
			{
				try
				{
					list.Add((StatFlag)obj);
				}
				catch (InvalidCastException exception)
				{
					zalleZo.Error(this, "Error casting flag: " + obj);
					zalleZo.Error(exception);
				}
			}
		}
		Stat data2 = new Stat(section, type, subtype, name, index, data, (list.Count <= 0) ? null : list);
		MonoSingleton<StatUtils>.get.sendOneByFlag(data2);
		return null;
	}

	/// <summary>
	/// Writes "value" into cmd[name] only when check_value lies within min and max, both ends
	/// included. Example: min 1, max 5 and check_value 5 write the value, while 6 does not. Integer
	/// text is stored as an int, and other values are stored as they are.
	/// </summary>
	public Dictionary<string, object> set_if_in_range(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		int num = int.Parse(params_["check_value"].ToString());
		if (num <= int.Parse(params_["max"].ToString()) && num >= int.Parse(params_["min"].ToString()))
		{
			if (int.TryParse(params_["value"].ToString(), out var result))
			{
				cmd[params_["name"].ToString()] = result;
			}
			else
			{
				cmd[params_["name"].ToString()] = params_["value"];
			}
		}
		return null;
	}

	public Dictionary<string, object> connect_referrer(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> array_value(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		IList list = params_["array"] as IList;
		int num = int.Parse(params_["index"].ToString());
		// An index at or past the list length returns "bad action" and leaves cmd unchanged.
		if (num < list.Count)
		{
			cmd[params_["name"].ToString()] = list[num];
		}
		else
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "bad action");
			return dictionary;
		}
		return null;
	}

	/// <summary>
	/// Runs the action named by params_ ("section", "class", "state", "name") once for each
	/// matching object in a map section (default "map"). A fresh cmd holding that object's id, code
	/// and the caller's "at" is used each time, and the item is the object's "items" config. The
	/// first non-empty error stops the loop.
	/// </summary>
	public Dictionary<string, object> iterate_map_objects(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		List<string> list = new List<string>();
		// "code_filter" and the codes listed in Config.classToCode for "class_name_filter" form
		// one allow list. An empty list lets every code through.
		string text = DictionaryUtils.GetValueOrDefault(params_, "code_filter", string.Empty).ToString();
		if (!string.IsNullOrEmpty(text))
		{
			list.Add(text);
		}
		string text2 = DictionaryUtils.GetValueOrDefault(params_, "class_name_filter", string.Empty).ToString();
		if (!string.IsNullOrEmpty(text2))
		{
			List<string> list2 = DictionaryUtils.GetValueOrDefault(MonoSingleton<Config>.get.classToCode, text2, null) as List<string>;
			if (list2 != null)
			{
				list.AddRange(list2);
			}
		}
		string text3 = DictionaryUtils.GetValueOrDefault(params_, "class_id_filter", string.Empty).ToString();
		string text4 = DictionaryUtils.GetValueOrDefault(params_, "state_filter", string.Empty).ToString();
		string text5 = DictionaryUtils.GetValueOrDefault(params_, "map_section", "map").ToString();
		// The chosen section name is recorded only in the caller's cmd. The per-object cmd built
		// below does not carry it.
		cmd["map_section"] = text5;
		Dictionary<string, object> dictionary = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.get.world, text5, null) as Dictionary<string, object>;
		if (dictionary == null)
		{
			return null;
		}
		string text6 = DictionaryUtils.GetValueOrDefault(params_, "key", null) as string;
		foreach (KeyValuePair<string, object> item2 in dictionary)
		{
			if (!string.IsNullOrEmpty(text6) && item2.Key != text6)
			{
				continue;
			}
			int num = ClassSingleton<LibModel>.get.Get(text5, item2.Key, "state");
			if (!string.IsNullOrEmpty(text4) && num.ToString() != text4)
			{
				continue;
			}
			int num2 = ClassSingleton<LibModel>.get.Get(text5, item2.Key, "code");
			Dictionary<string, object> configItemByCode = LibProcessor.GetConfigItemByCode(num2);
			// Objects without a config item pass the "class_id_filter" check.
			if (!string.IsNullOrEmpty(text3) && configItemByCode != null && DictionaryUtils.GetValueOrDefault(configItemByCode, "class_id", string.Empty).ToString() != text3)
			{
				continue;
			}
			if (list.Count > 0 && !list.Contains(num2.ToString()))
			{
				continue;
			}
			Dictionary<string, object> params_2 = new Dictionary<string, object>
			{
				{
					"object_id",
					item2.Key
				},
				{
					"object_code",
					num2
				},
				{
					"at",
					DictionaryUtils.GetValueOrDefault(cmd, "at", 0)
				}
			};
			// Objects whose code has no "items" config are skipped without error.
			Dictionary<string, object> dictionary2 = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("items", num2.ToString());
			if (dictionary2 != null)
			{
				Dictionary<string, object> dictionary3 = execute_action(params_, params_2, dictionary2);
				if (dictionary3 != null && dictionary3.Count > 0)
				{
					return dictionary3;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Picks a weighted index. Weights are summed in order, and the first index whose running sum
	/// exceeds roll_value is written to cmd[name]. Example: weights [50, 30, 20] with roll 65 give
	/// sums 50 and then 80, so the index is 1. A roll at or above the total (100) writes nothing.
	/// </summary>
	public Dictionary<string, object> get_index_by_roll(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		IList list = params_["array"] as IList;
		int num = int.Parse(params_["roll_value"].ToString());
		int num2 = 0;
		int value = 0;
		for (int i = 0; i < list.Count; i++)
		{
			num2 += int.Parse(list[i].ToString());
			if (num < num2)
			{
				cmd[params_["name"].ToString()] = value;
				break;
			}
			value++;
		}
		return null;
	}

	public Dictionary<string, object> get_array_sum(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		IList list = params_["array"] as IList;
		int num = 0;
		for (int i = 0; i < list.Count; i++)
		{
			// Each element is parsed from its text form, so strings and boxed numbers both work.
			num += int.Parse(list[i].ToString());
		}
		cmd[params_["name"].ToString()] = num;
		return null;
	}

	/// <summary>
	/// Compares the client's VERSION_NUMBER with "target_version" and returns an error when the
	/// check fails. A build number of 0 skips the check entirely. The operator describes the build
	/// relative to the target: with target 500 and build 510, _more passes and _less fails.
	/// </summary>
	public Dictionary<string, object> check_client_version(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		string @object = DictionaryUtils.GetValueOrDefault(params_, "operator", string.Empty).ToString();
		bool flag = false;
		int buildNumber = BuildSettings.VERSION_NUMBER;
		if (buildNumber == 0)
		{
			return null;
		}
		if (string.IsNullOrEmpty(@object) || @object == CheckParamOperators._equal.ToString())
		{
			if (int.Parse(params_["target_version"].ToString()) != buildNumber)
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._not_equal.ToString())
		{
			if (int.Parse(params_["target_version"].ToString()) == buildNumber)
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._more.ToString())
		{
			if (int.Parse(params_["target_version"].ToString()) >= buildNumber)
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._less.ToString())
		{
			if (int.Parse(params_["target_version"].ToString()) <= buildNumber)
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._more_equal.ToString())
		{
			if (int.Parse(params_["target_version"].ToString()) > buildNumber)
			{
				flag = true;
			}
		}
		else if (@object == CheckParamOperators._less_equal.ToString() && int.Parse(params_["target_version"].ToString()) < buildNumber)
		{
			flag = true;
		}
		// The error reports the configured message as its code, plus the target and the actual
		// build number.
		if (flag)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", params_["error_message"]);
			dictionary.Add("target_version", params_["target_version"]);
			dictionary.Add("actual", buildNumber);
			return dictionary;
		}
		return null;
	}

	public Dictionary<string, object> get_client_platform(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Stores the platform as its enum integer so later modifiers can compare it numerically.
		cmd[params_["name"].ToString()] = (int)PlatformHelper.currentPlatform();
		return null;
	}

	public Dictionary<string, object> fb_login(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		MonoSingleton<SocialConnectionHelper>.get.ConnectToFacebookWithoutDialog();
		return null;
	}

	public Dictionary<string, object> check_fb_messenger(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (!MonoSingleton<SocialAPI>.get.CanPresentMessageDialog())
		{
			MonoSingleton<SocialAPI>.get.InstallFBMessenger();
		}
		return null;
	}

	public Dictionary<string, object> check_messenger(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Not skipped in DryMode. It returns "check_messender_false" when the message dialog
		// cannot be shown but the messenger URL scheme can be opened.
		if (!MonoSingleton<SocialAPI>.get.CanPresentMessageDialog() && Etcetera.canOpenURL("fb-messenger://"))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("code", "check_messender_false");
			return dictionary;
		}
		return null;
	}

	public Dictionary<string, object> gc_login(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		MonoSingleton<SocialConnectionHelper>.get.ConnectToGCWithoutDialog();
		return null;
	}

	public Dictionary<string, object> gps_login(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		MonoSingleton<SocialConnectionHelper>.get.ConnectToGCWithoutDialog();
		return null;
	}

	public Dictionary<string, object> share_gc_ingame(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		// Sharing happens only when CheckConnection confirms the connection; otherwise it returns
		// null without prompting.
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
		{
			MonoSingleton<SocialAPI>.get.GCShareInGame();
		}
		return null;
	}

	public Dictionary<string, object> invite_fb_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
		{
			MonoSingleton<SocialAPI>.get.fbInviteDialog();
		}
		return null;
	}

	public Dictionary<string, object> invite_gps_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
		{
			MonoSingleton<SocialAPI>.get.sendAndroidInviteFromCurrentUser(GlobalConstants.ShareStrings.GPSInviteTitle, GlobalConstants.ShareStrings.GPSInviteGiftMessage, GlobalConstants.ShareStrings.GPSInviteCallToActionText);
		}
		return null;
	}

	public Dictionary<string, object> share_fb_ingame(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
		{
			MonoSingleton<SocialAPI>.get.FbShareInGame();
		}
		return null;
	}

	public Dictionary<string, object> share_game_gc_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
		{
			MonoSingleton<SocialAPI>.get.gcShareGameDialog();
		}
		return null;
	}

	public Dictionary<string, object> share_game_fb_dialog(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
		{
			MonoSingleton<SocialAPI>.get.fbShareGameDialog();
		}
		return null;
	}

	/// <summary>
	/// Opens the builder shop at the category named by "p1", matched case-insensitively to
	/// ShopCategory. This happens only when the active tool is a MainBuilderTool. An unknown name
	/// throws inside the try and is reported, and null is still returned.
	/// </summary>
	public Dictionary<string, object> open_shop_category(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		try
		{
			if (string.IsNullOrEmpty(params_["p1"].ToString()))
			{
				return null;
			}
			ShopCategory category = (ShopCategory)(int)Enum.Parse(typeof(ShopCategory), params_["p1"].ToString(), ignoreCase: true);
			if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null && MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
			{
				(MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OpenShopCategory(category, -1);
			}
		}
		catch (Exception e)
		{
			zalleZo.Error(e);
		}
		return null;
	}

	public Dictionary<string, object> open_battle_history(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		// Every UI handler checks the App instance, its city view and the active tool before
		// touching them, so it does nothing while that view is not set up.
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null && MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
		{
			(MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OnBattleDefence();
		}
		return null;
	}

	public Dictionary<string, object> open_friends_form(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		try
		{
			if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null && MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
			{
				(MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OpenFriendsForm();
			}
		}
		catch (Exception e)
		{
			zalleZo.Error(e);
		}
		return null;
	}

	public Dictionary<string, object> name_base(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		try
		{
			if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null && MonoSingleton<App>.get.CityMapView.ActiveTool is MainBuilderTool)
			{
				(MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool).OpenLoginCheck();
			}
		}
		catch (Exception e)
		{
			zalleZo.Error(e);
		}
		return null;
	}

	public Dictionary<string, object> squad_start_war(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_stop_war_ahead_of_schedule(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_get_info(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_search(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_send_request(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_join_open(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_leave(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_create(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_change_settings(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_change_role(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_make_commander(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_make_sergeant(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_kick(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_find_to_join(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_make_recruit(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_accept_invite(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> squad_reject_invite(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> donate_to_recipient(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		// Forwards the params to OnlineStateManager with the three fixed key names it expects.
		// DryMode skips the call.
		return OnlineStateManager.Instance.DonateToRecipientHelper(params_, cmd, "dnts", "dntu", "dntus");
	}

	public Dictionary<string, object> donate_to_recipient_to_squad_war(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		// Same helper as donate_to_recipient, with different key names and no third key.
		return OnlineStateManager.Instance.DonateToRecipientHelper(params_, cmd, "dntws", "dntwu", null);
	}

	public Dictionary<string, object> remove_units_from_online_squad(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		return OnlineStateManager.Instance.RemoveUnitsFromSquadHelper(params_, cmd, null, "dntu", null);
	}

	public Dictionary<string, object> remove_units_from_online_squadwar(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		return OnlineStateManager.Instance.RemoveUnitsFromSquadHelper(params_, cmd, "dntws", "dntwu", null);
	}

	public Dictionary<string, object> squad_invite_friend(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> sfs_create_request(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		return OnlineStateManager.Instance.UpdateDonateRequest(params_, cmd, "dnts", "dntus");
	}

	public Dictionary<string, object> save_transaction(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	/// <summary>
	/// Opens the squad info view for a numeric "squad_id". A missing or non-numeric id does
	/// nothing. The tool is attached as a child of the deepest tool under the MainBuilderTool.
	/// </summary>
	public Dictionary<string, object> open_squad_info(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		string text = DictionaryUtils.GetValueOrDefault(params_, "squad_id", string.Empty).ToString();
		if (!int.TryParse(text, out var result))
		{
			return null;
		}
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null)
		{
			MainBuilderTool mainBuilderTool = MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool;
			if (mainBuilderTool != null)
			{
				ToolBase latestChildOrOurself = mainBuilderTool.GetLatestChildOrOurself();
				SquadInfoTool childTool = new SquadInfoTool(latestChildOrOurself.GetToolView(), null, result, UIFormSquadInfo.Mode.View, UIFormSquadInfo.ContentType.Members);
				childTool.SetupTool();
				latestChildOrOurself.AddChildTool(childTool);
			}
		}
		return null;
	}

	/// <summary>
	/// Calls a named method with no parameters on the active tool, only while the app is in the
	/// Builder state. "remove_child_tool" must be a boxed bool and defaults to true.
	/// </summary>
	public Dictionary<string, object> invoke_tool_method_no_prms(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		string text = DictionaryUtils.GetValueOrDefault(params_, "method", string.Empty).ToString();
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		bool removeChildTool = (bool)DictionaryUtils.GetValueOrDefault(params_, "remove_child_tool", true);
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null)
		{
			MonoSingleton<App>.get.CityMapView.ActiveTool.InvokeMethodNoParams(text, removeChildTool);
		}
		return null;
	}

	/// <summary>
	/// Selects a map object in the builder and optionally triggers one of its actions. The object
	/// is found by the first nonzero value among "obj_id", "obj_class" and "obj_code", in that
	/// order. Nothing happens when no object is found or when selection does not produce a
	/// SelectObjectTool.
	/// </summary>
	public Dictionary<string, object> select_obj_and_action(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder && MonoSingleton<App>.get.CityMapView != null)
		{
			MainBuilderTool mainBuilderTool = MonoSingleton<App>.get.CityMapView.ActiveTool as MainBuilderTool;
			if (mainBuilderTool == null)
			{
				return null;
			}
			int id = int.Parse(DictionaryUtils.GetValueOrDefault(params_, "obj_id", 0).ToString());
			MapObject mapObject = null;
			if (id != 0)
			{
				mapObject = MonoSingleton<App>.get.CityMapView.FindObjectById(id);
			}
			else
			{
				int objectClassId = int.Parse(DictionaryUtils.GetValueOrDefault(params_, "obj_class", 0).ToString());
				if (objectClassId != 0)
				{
					mapObject = MonoSingleton<App>.get.CityMapView.FindFirstObjectByClass(objectClassId);
				}
				else
				{
					int objectCode = int.Parse(DictionaryUtils.GetValueOrDefault(params_, "obj_code", 0).ToString());
					if (objectCode != 0)
					{
						mapObject = MonoSingleton<App>.get.CityMapView.FindFirstObjectByCode(objectCode, false);
					}
				}
			}
			if (mapObject == null)
			{
				return null;
			}
			// Any open child tool is closed first, so the selection tool becomes the
			// MainBuilderTool's child and can be read back.
			mainBuilderTool.RemoveChildTool(false);
			mainBuilderTool.AddSelectedTool(mapObject, false, default(Int2));
			SelectObjectTool selectObjectTool = mainBuilderTool.ChildTool as SelectObjectTool;
			if (selectObjectTool == null)
			{
				return null;
			}
			string highlightActionName = DictionaryUtils.GetValueOrDefault(params_, "highlight_action", string.Empty).ToString();
			if (!string.IsNullOrEmpty(highlightActionName))
			{
				selectObjectTool.HighlightAction(highlightActionName);
			}
			// The "obj_action" text is passed to ActionClickedHandler as if its button had been
			// clicked.
			string text = DictionaryUtils.GetValueOrDefault(params_, "obj_action", 0).ToString();
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			selectObjectTool.ActionClickedHandler(new UIEventArgsWithObj(null, text));
		}
		return null;
	}

	public Dictionary<string, object> open_url(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		// An empty or missing "url" opens nothing.
		string text = DictionaryUtils.GetValueOrDefault(params_, "url", string.Empty).ToString();
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		Etcetera.showWebView(text);
		return null;
	}

	/// <summary>
	/// Presses a widget on a form. Both form_name and widget_name are required. When tool_name is
	/// given, it walks the chain of child tools from the active tool and uses the first one whose
	/// runtime type name matches; otherwise it uses the active tool.
	/// </summary>
	public Dictionary<string, object> push_form_button(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		string text = DictionaryUtils.GetValueOrDefault(params_, "form_name", string.Empty).ToString();
		string text2 = DictionaryUtils.GetValueOrDefault(params_, "widget_name", string.Empty).ToString();
		string text3 = DictionaryUtils.GetValueOrDefault(params_, "tool_name", string.Empty).ToString();
		if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(text2))
		{
			return null;
		}
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null)
		{
			if (!string.IsNullOrEmpty(text3))
			{
				for (ToolBase toolBase = MonoSingleton<App>.get.CityMapView.ActiveTool; toolBase != null; toolBase = toolBase.ChildTool)
				{
					if (toolBase.GetType().Name == text3)
					{
						toolBase.PushFormWidget(text, text2);
						break;
					}
				}
			}
			else
			{
				MonoSingleton<App>.get.CityMapView.ActiveTool.PushFormWidget(text, text2);
			}
		}
		return null;
	}

	public Dictionary<string, object> mute_player(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> show_message_tool(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		string message = DictionaryUtils.GetValueOrDefault(params_, "message", string.Empty).ToString();
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null)
		{
			// The message text is treated as a localization key and shown as a normal message.
			MonoSingleton<App>.get.CityMapView.ActiveTool.ShowMessage(L10N.GetLocalizedL10NInfo(message, false), MessageDetailsType.Normal);
		}
		return null;
	}

	public Dictionary<string, object> gpgs_quest_check_sig(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> gpgs_add_reward_to_inbox(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> find_match(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		MonoSingleton<SocialAPI>.get.FindMatch();
		return null;
	}

	public Dictionary<string, object> self_check(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Stores SecUtils.checkFile's result for the given file, start and length in cmd under
		// "self_check_file_" plus the file name, where later modifiers can read it with '@'.
		string text = params_["a_file"].ToString();
		cmd["self_check_file_" + text] = SecUtils.checkFile(text, int.Parse(params_["a_start"].ToString()), int.Parse(params_["a_len"].ToString()));
		return null;
	}

	public Dictionary<string, object> self_check_detect_changes(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Stores SecUtils.detectChanges's result for the given salt in cmd.
		cmd["self_check_detect_changes"] = SecUtils.detectChanges(params_["salt"].ToString());
		return null;
	}

	public Dictionary<string, object> self_check_downloaded_from(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		cmd["self_check_downloaded_from"] = SecUtils.downloadedFrom(params_["salt"].ToString());
		return null;
	}

	public Dictionary<string, object> self_check_classes(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		cmd["self_check_classes_check"] = SecUtils.classes_val;
		return null;
	}

	public Dictionary<string, object> gpgs_increment_event(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		// cmd's "gpgs_increment" must be a boxed bool. It defaults to true, and false skips the
		// call.
		bool flag = (bool)DictionaryUtils.GetValueOrDefault(cmd, "gpgs_increment", true);
		if (!flag)
		{
			return null;
		}
		if (MonoSingleton<SocialAPI>.isInstantinated && MonoSingleton<SocialAPI>.get.SocialAPIImpl is SocialAPI_Android)
		{
			try
			{
				// Only the Android implementation receives the event. A non-integer "value" is
				// skipped, and any exception is reported without failing the modifier.
				if (int.TryParse(DictionaryUtils.GetValueOrDefault(params_, "value", string.Empty).ToString(), out var result))
				{
					(MonoSingleton<SocialAPI>.get.SocialAPIImpl as SocialAPI_Android).incrementEvent(params_["event_id"] as string, result);
				}
			}
			catch (Exception e)
			{
				zalleZo.Error(e);
			}
		}
		return null;
	}

	public Dictionary<string, object> apply_base_edit(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> apply_squad_war_base_edit(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> save_battle(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> change_uid(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		string text = DictionaryUtils.GetValueOrDefault(params_, "new_uid", string.Empty).ToString();
		// Nothing happens without an App instance or with an empty "new_uid".
		if (!MonoSingleton<App>.isInstantinated || string.IsNullOrEmpty(text))
		{
			return null;
		}
		ClassSingleton<LibProcessor>.get.SetNeedNewUserId(text);
		return null;
	}

	/// <summary>
	/// Copies every resolved parameter into cmd, overwriting keys that already exist. Because
	/// ExecuteModifier adds all entries, this also copies "modifier" and, when present, "if".
	/// </summary>
	public Dictionary<string, object> save_params_to_cmd(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (params_ == null || params_.Count == 0)
		{
			return null;
		}
		foreach (KeyValuePair<string, object> item2 in params_)
		{
			cmd[item2.Key] = item2.Value;
		}
		return null;
	}

	/// <summary>
	/// Shows a localized dialog scenario line by line. Each line looks like "&gt;name: center:
	/// Text(Button;handler&amp;delay*handler_delay)". That example gives the right-side avatar
	/// "name", alignment center, text "Text", button "Button" and handler "handler". If no line
	/// matches, "fallback_method" is invoked on the active tool with params_.
	/// </summary>
	public Dictionary<string, object> show_dialogs(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		string localizedL10NInfo = L10N.GetLocalizedL10NInfo(params_["scenario"].ToString(), false);
		bool flag = false;
		if (!string.IsNullOrEmpty(localizedL10NInfo))
		{
			string[] array = localizedL10NInfo.Split('\n');
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				Match match = Regex.Match(text, "(?<avatarposition>[<>])(?<avatarname>(.*?))[:](\\s*(?<alignment>[a-z]*?)[:])?\\s*(?<text>.*?)(((\\()(?<buttontext>.*?)([;](?<handler_name>.*?))?([\\&](?<delay>.*?))?([\\*](?<handler_delay>.*?))?(\\)))|$)");
				if (!match.Success)
				{
					continue;
				}
				flag = true;
				if (!match.Groups["avatarposition"].Success)
				{
					continue;
				}
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary["form"] = typeof(UIFormTutorial).Name;
				dictionary["id"] = int.Parse(DictionaryUtils.GetValueOrDefault(params_, "id", 0).ToString());
				dictionary["description"] = match.Groups["text"].Value;
				// With no button text, the default continue caption is used. A button text of "-"
				// disables the continue button.
				dictionary["button"] = ((!match.Groups["buttontext"].Success || string.IsNullOrEmpty(match.Groups["buttontext"].Value)) ? GlobalConstants.DialogStrings.Continue : match.Groups["buttontext"].Value);
				dictionary["continue_btn_active"] = (!match.Groups["buttontext"].Success || !(match.Groups["buttontext"].Value == "-"));
				Alignment result;
				// A missing or unknown alignment word falls back to Alignment.center.
				dictionary["alignment"] = (match.Groups["alignment"].Success && EnumUtils.TryParse<Alignment>(match.Groups["alignment"].Value, out result) ? result : Alignment.center);
				// Lines other than the last move to the next message and the last one closes,
				// unless a handler name is given.
				string value = ((i + 1 < array.Length) ? "next_message" : "close_message");
				if (match.Groups["handler_name"].Success)
				{
					value = match.Groups["handler_name"].Value;
				}
				dictionary["on_button"] = value;
				dictionary["avatar"] = match.Groups["avatarname"].Value;
				// '>' places the avatar on the right and '<' on the left.
				dictionary["position"] = ((!(match.Groups["avatarposition"].Value == ">")) ? UIFormTutorial.AvatarPositions.left.ToString() : UIFormTutorial.AvatarPositions.right.ToString());
				dictionary["dont_localize"] = true;
				dictionary["dont_show_immediately"] = (bool)DictionaryUtils.GetValueOrDefault(params_, "dont_show_immediately", false);
				if (match.Groups["delay"].Success)
				{
					dictionary["delay"] = match.Groups["delay"].Value;
				}
				if (match.Groups["handler_delay"].Success)
				{
					dictionary["handler_delay"] = match.Groups["handler_delay"].Value;
				}
				// Each line becomes its own tutorial message through show_message. The lines are
				// already localized, so "dont_localize" is set.
				show_message(dictionary, null, null);
			}
		}
		if (!flag)
		{
			string text2 = DictionaryUtils.GetValueOrDefault(params_, "fallback_method", string.Empty).ToString();
			if (!string.IsNullOrEmpty(text2) && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Builder && MonoSingleton<App>.get.CityMapView != null && MonoSingleton<App>.get.CityMapView.ActiveTool != null)
			{
				MonoSingleton<App>.get.CityMapView.ActiveTool.InvokeMethod(text2, params_);
			}
		}
		return null;
	}

	public Dictionary<string, object> chartboost_cache_rewarded_video(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		return null;
	}

	public Dictionary<string, object> chartboost_start_rewarded_video(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		return null;
	}

	public Dictionary<string, object> beta_reset_account(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> beta_transfer_account_from_prod(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> send_message_to_squad(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> validate_squad_level(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> check_can_edit_warbase(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		return null;
	}

	public Dictionary<string, object> inc_replay_sharing_count(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		// Uses the replay id from cmd; an empty id does nothing.
		string text = DictionaryUtils.GetValueOrDefault(cmd, "replay_ident", string.Empty).ToString();
		if (!string.IsNullOrEmpty(text))
		{
			MonoSingleton<TVHelper>.get.IncreaseSharingReplayCount(text);
		}
		return null;
	}

	public Dictionary<string, object> hijack_end_battle(Dictionary<string, object> params_, Dictionary<string, object> cmd, Dictionary<string, object> item)
	{
		if (ClassSingleton<LibModel>.get.DryMode)
		{
			return null;
		}
		// Calls HijackModeLeave on SmartFoxManager unless in DryMode.
		MonoSingleton<SmartFoxManager>.get.HijackModeLeave();
		return null;
	}
}
