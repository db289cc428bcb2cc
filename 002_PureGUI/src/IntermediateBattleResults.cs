/*
 * Tracks a raid's outcome while it runs. The constructor reads the command center's stock, the
 * available resources, the total hitpoints, the per-building loot records and the shield settings
 * from a command dictionary, and seeds the attacker's totals. Each time a building is damaged,
 * UpdateResourcesForBuildingForDamage lowers its hitpoints in the shared loot map and turns the
 * newly lost share of hitpoints into earned resources. It then recomputes the damage percent,
 * stars, shield seconds and the attacker's totals. GetResourcesLootForBuilding gives the loot for
 * a given hitpoint value and changes no totals, but it does write that hitpoint value into the
 * same loot map.
 */
using System;
using System.Collections.Generic;


public class IntermediateBattleResults
{
    /// <summary>
    /// Positions in the three-element arrays returned by both loot methods: minerals, uranium, gold
    /// ore.
    /// </summary>
    public const int MINERALS_INDEX = 0;
    public const int URANIUM_INDEX = 1;
    public const int GOLD_ORE_INDEX = 2;

    /// <summary>
    /// One building's record in loot. hp_now and resources_left are rewritten as damage arrives,
    /// while hp_max and resources_capacity stay the base of every proportional loot calculation.
    /// </summary>
    public class Entity
    {
        public ResourceType type;    // Тип ресурса
        public int resources_left;   // Сколько не использовано
        public int resources_capacity;
        public int hp_max;           // Максимум жизни
        public int hp_now;           // Текущая жизнь
    }

    /// <summary>
    /// Maps a building id to the hp_max added to sum_damage when that building was recorded at zero
    /// hitpoints.
    /// </summary>
    public Dictionary<int, int> damage_debug = new Dictionary<int, int>();

    /// <summary>
    /// Keyed by building id and taken from the command's resources_data entry; ids not in it yield
    /// zero loot from both loot methods.
    /// </summary>
    public Dictionary<int, Entity> loot;
    // Кристаллы в КЦ  на тек. момент
    public int cc_minerals;
    /// <summary>
    /// Starts equal to cc_minerals and shrinks as the command center loses hitpoints; the uranium
    /// and gold ore pairs below work the same way.
    /// </summary>
    public int cc_minerals_left;
    // Уран в КЦ  на тек. момент
    public int cc_uranium;
    public int cc_uranium_left;
    // Gold ore in CC currently
    public int cc_gold_ore;
    public int cc_gold_ore_left;

    // Разрушен ли КЦ?
    public bool is_cc_destroyed;

    // Здоровье КЦ
    public int cc_hitpoints;

    // Оставшиеся кристаллы в рейде
    public int minerals_available;

    // Оставшийся уран в рейде
    public int uranium_available;

    // Оставшийся gold ore в рейде
    public int gold_ore_available;

    // Ресурсов получено в результате боя
    public int minerals_earned;
    public int uranium_earned;
    public int gold_ore_earned;

    // Сколько урона получили здания
    public int sum_damage;

    // Процент получения урона
    public int damage_percent;

    // Звезды
    public int stars;

    // Время в секундах, которое будет щит у игрока
    public int shield_seconds;

    //Количество кристаллов на начало рейда
    public int attacker_minerals_on_start;

    //Количество урана на начало рейда
    public int attacker_uranium_on_start;

    //Count of Gold Ore on start of raid
    public int attacker_gold_ore_on_start;

    // Resources count after battle
    public int attacker_minerals;
    public int attacker_uranium;
    public int attacker_gold_ore;

    // Кол-во ЖОЗ на старте боя
    public int total_hitpoints;

    // Новые правила щита
    private bool new_shield_times;
    // Only one star is possible for the whole battle
    public bool one_star;

    /// <summary>
    /// Shield durations by key, filled once in the constructor; ShieldSeconds reads the p50/cc pair
    /// or the four banded keys depending on new_shield_times.
    /// </summary>
    private Dictionary<string, int> shield_times = new Dictionary<string, int>();

    /// <summary>
    /// The keys resources_data, total_hitpoints, cc_id, the cc_* values, the *_available values and
    /// both shield_time_* values must be present, or the indexer throws. The int values are unboxed
    /// directly, so they must be boxed ints. one_star, new_shield_times and the four banded shields
    /// fall back to defaults when missing. The three attacker arguments become both the starting
    /// and the current totals.
    /// </summary>
    public IntermediateBattleResults(Dictionary<string, object> cmd, int attacker_minerals, int attacker_uranium, int attacker_gold_ore)
    {
        one_star = (bool)DictionaryUtils.GetValueOrDefault(cmd, "one_star", false);
        loot = cmd["resources_data"] as Dictionary<int, Entity>;
        var total_hitpoints_temp = cmd["total_hitpoints"];
        total_hitpoints = (int)total_hitpoints_temp;
        var cc_id_value = cmd["cc_id"];
        cc_id = (int)cc_id_value;
        var cc_minerals_value = cmd["cc_minerals"];
        cc_minerals = (int)cc_minerals_value;
        var cc_uranium_value = cmd["cc_uranium"];
        cc_uranium = (int)cc_uranium_value;
        var cc_gold_ore_value = cmd["cc_gold_ore"];
        cc_gold_ore = (int)cc_gold_ore_value;
        cc_minerals_left = cc_minerals;
        cc_uranium_left = cc_uranium;
        cc_gold_ore_left = cc_gold_ore;
        var cc_hitpoints_value = cmd["cc_hitpoints"];
        cc_hitpoints = (int)cc_hitpoints_value;
        var minerals_available_value = cmd["minerals_available"];
        minerals_available = (int)minerals_available_value;
        var uranium_available_value = cmd["uranium_available"];
        uranium_available = (int)uranium_available_value;
        var gold_ore_available_value = cmd["gold_ore_available"];
        gold_ore_available = (int)gold_ore_available_value;

        // These go through ToString and int.Parse, so any value whose text parses as an int is
        // accepted, not only boxed ints.
        shield_times["shield_time_p50"] = int.Parse(cmd["shield_time_p50"].ToString());
        shield_times["shield_time_cc"] = int.Parse(cmd["shield_time_cc"].ToString());

        // When the key is missing the default text False is parsed; a present value must have text
        // that parses as a boolean.
        new_shield_times = bool.Parse(DictionaryUtils.GetValueOrDefault(cmd, "new_shield_times", false.ToString()).ToString());

        shield_times["shield_29"] = int.Parse(DictionaryUtils.GetValueOrDefault(cmd, "shield_29", 0).ToString());
        shield_times["shield_49"] = int.Parse(DictionaryUtils.GetValueOrDefault(cmd, "shield_49", 0).ToString());
        shield_times["shield_89"] = int.Parse(DictionaryUtils.GetValueOrDefault(cmd, "shield_89", 0).ToString());
        shield_times["shield_90"] = int.Parse(DictionaryUtils.GetValueOrDefault(cmd, "shield_90", 0).ToString());

        attacker_uranium_on_start = attacker_uranium;
        attacker_minerals_on_start = attacker_minerals;
        attacker_gold_ore_on_start = attacker_gold_ore;

        this.attacker_minerals = attacker_minerals_on_start;
        this.attacker_uranium = attacker_uranium_on_start;
        this.attacker_gold_ore = attacker_gold_ore_on_start;
    }

    /// <summary>Compute how many stars the destruction is worth</summary>
    /// <param name="damage_percents">Percent of dealt damage</param>
    /// <param name="cc_is_destroyed">Whether the command center is destroyed</param>
    /// <param name="one_star">Whether only one star is possible</param>
    public static int ComputeStars(int damage_percents, bool cc_is_destroyed, bool one_star)
    {
        if (one_star)
        {
            return damage_percents == 100 ? 1 : 0;
        }

        int stars = 0;
        if (cc_is_destroyed == true)
        {
            stars += 1;
        }
        if (damage_percents >= 50)
        {
            stars += 1;
        }
        if (damage_percents > 67)
        {
            stars += 1;
        }
        if (damage_percents > 83)
        {
            stars += 1;
        }
        if (damage_percents == 100)
        {
            stars += 1;
        }

        return stars;
    }

    /// <summary>
    /// Gets the count of seconds of shield after the battle based on how much damage was dealt
    /// </summary>
    /// <param name="damage_percents">Percent of dealt damage</param>
    /// <param name="is_cc_destroyed">Whether the command center is destroyed</param>
    public int ShieldSeconds(int damage_percents, bool is_cc_destroyed)
    {
        int seconds = 0;
        if (new_shield_times)
        {
            if (damage_percents >= 50 || is_cc_destroyed)
            {
                if (damage_percents < 30)
                    seconds = DictionaryUtils.GetValueOrDefault(shield_times, "shield_29", 0);
                else if (damage_percents < 50)
                    seconds = DictionaryUtils.GetValueOrDefault(shield_times, "shield_49", 0);
                else if (damage_percents < 90)
                    seconds = DictionaryUtils.GetValueOrDefault(shield_times, "shield_89", 0);
                else
                    seconds = DictionaryUtils.GetValueOrDefault(shield_times, "shield_90", 0);
            }
        }
        else
        {
            if (damage_percents >= 50)
            {
                var shield_time_50 = shield_times["shield_time_p50"];
                seconds = int.Parse(shield_time_50.ToString());
            }
            if (is_cc_destroyed)
            {
                seconds = int.Parse(shield_times["shield_time_cc"].ToString());
            }
        }
        return seconds;
    }

    /// <summary>
    /// Gets resources loot for building, construction etc - everything, lived on battle field
    /// </summary>
    /// <param name="id">building uniqueness</param>
    /// <param name="hp_now">count of HP left</param>
    /// <returns>List of resources with indexes 0 minerals, 1 uranium and 2 gold</returns>
    public int[] GetResourcesLootForBuilding(int id, int hp_now)
    {
        var ret = new int[] { 0, 0, 0 };

        if (!loot.ContainsKey(id))
            return ret;

        var entity = loot[id];

        // This writes into the shared entity, so a later UpdateResourcesForBuildingForDamage call
        // starts from this value, and at zero it returns no gain.
        entity.hp_now = hp_now;

        if (cc_id == id)
        {
            is_cc_destroyed = entity.hp_now == 0;
            var minerals_earned = (int)Math.Floor((double)cc_minerals * (entity.hp_max - entity.hp_now) / entity.hp_max);
            var uranium_earned = (int)Math.Floor((double)cc_uranium * (entity.hp_max - entity.hp_now) / entity.hp_max);
            var gold_earned = (int)Math.Floor((double)cc_gold_ore * (entity.hp_max - entity.hp_now) / entity.hp_max);
            ret[0] = minerals_earned;
            ret[1] = uranium_earned;
            ret[2] = gold_earned;
        }
        else
        {
            var currentResource = (int)Math.Floor((double)entity.resources_capacity * (entity.hp_max - entity.hp_now) / entity.hp_max);

            if (entity.type == ResourceType.minerals)
            {
                ret[0] = currentResource;
            }
            else if (entity.type == ResourceType.uranium)
            {
                ret[1] = currentResource;
            }
            else if (entity.type == ResourceType.gold_ore)
            {
                ret[2] = currentResource;
            }
        }

        return ret;
    }

    /// <summary>
    /// A single array that every UpdateResourcesForBuildingForDamage call reuses and returns, so
    /// the next call overwrites it; callers that keep the values must copy them.
    /// </summary>
    private int[] _resUpdate = new int[] { 0, 0, 0 };
    /// <summary>
    /// Update resources of a building after it took damage
    /// </summary>
    /// <param name="id">Uniquess of entity</param>
    /// <param name="hp_now">HP left</param>
    public int[] UpdateResourcesForBuildingForDamage(int id, int hp_now)
    {
        // Overkill damage is clamped, so negative hitpoints count as exactly zero.
        hp_now = Math.Max(hp_now, 0);
        _resUpdate[0] = 0;
        _resUpdate[1] = 0;
        _resUpdate[2] = 0;
        if (!loot.ContainsKey(id))
            return _resUpdate;

        var entity = loot[id];
        // A building already at zero is skipped, so its hp_max is never added to sum_damage twice
        // and it yields no more loot.
        if (entity.hp_now == 0)
            return _resUpdate;

        entity.hp_now = hp_now;

        if (cc_id == id)
        {
            is_cc_destroyed = entity.hp_now == 0;

            // Each *_left value is recomputed from the full stock rather than lowered step by
            // step, so rounding down does not build up across hits; the gain is the drop in
            // *_left.
            var crystals_now = cc_minerals_left;
            var mineral_earned = (int)Math.Floor((double)cc_minerals * (entity.hp_max - entity.hp_now) / entity.hp_max);
            cc_minerals_left = cc_minerals - mineral_earned;
            var minerals_early = crystals_now - cc_minerals_left;
            var uranium_now = cc_uranium_left;
            var uranium_gain = (int)Math.Floor((double)cc_uranium * (entity.hp_max - entity.hp_now) / entity.hp_max);
            cc_uranium_left = cc_uranium - uranium_gain;
            var uranium_early = uranium_now - cc_uranium_left;
            var gold_ore_now = cc_gold_ore_left;
            var gold_ore_gain = (int)Math.Floor((double)cc_gold_ore * (entity.hp_max - entity.hp_now) / entity.hp_max);
            cc_gold_ore_left = cc_gold_ore - gold_ore_gain;
            var gold_ore_early = gold_ore_now - cc_gold_ore_left;
            minerals_earned += minerals_early;
            minerals_available -= minerals_early;
            uranium_earned += uranium_early;
            uranium_available -= uranium_early;
            gold_ore_earned += gold_ore_early;
            gold_ore_available -= gold_ore_early;
            _resUpdate[0] = minerals_early;
            _resUpdate[1] = uranium_early;
            _resUpdate[2] = gold_ore_early;
        }
        else
        {
            var resourceGain = (int)Math.Floor((double)entity.resources_capacity * (entity.hp_max - entity.hp_now) / entity.hp_max);

            var resourceLeft = entity.resources_capacity - resourceGain;
            // r is the loot freed by this hit alone; resources_left keeps what remains after all
            // earlier hits.
            var r = entity.resources_left - resourceLeft;
            entity.resources_left = resourceLeft;

            if (entity.type == ResourceType.minerals)
            {
                minerals_earned += r;
                minerals_available -= r;
                _resUpdate[0] = r;
            }
            else if (entity.type == ResourceType.uranium)
            {
                uranium_earned += r;
                uranium_available -= r;
                _resUpdate[1] = r;
            }
            else if (entity.type == ResourceType.gold_ore)
            {
                gold_ore_earned += r;
                gold_ore_available -= r;
                _resUpdate[2] = r;
            }
        }

        // Only destroyed buildings count toward sum_damage, and each counts with its full hp_max;
        // partial damage adds nothing to the percent.
        if (entity.hp_now == 0)
        {
            sum_damage += entity.hp_max;
            int debug_value = DictionaryUtils.GetValueOrDefault(damage_debug, id, 0);
            damage_debug[id] = debug_value + entity.hp_max;
        }


        // An integer percent of the starting hitpoints, truncated: 750 of 1000 gives 75. It is 0
        // until some building is destroyed.
        damage_percent = sum_damage <= 0 ? 0 : sum_damage * 100 / total_hitpoints;

        stars = ComputeStars(damage_percent, is_cc_destroyed, one_star);

        shield_seconds = ShieldSeconds(damage_percent, is_cc_destroyed);
        // Attacker totals are recomputed each time from the starting amounts plus everything
        // earned so far.
        attacker_minerals = attacker_minerals_on_start + minerals_earned;
        attacker_uranium = attacker_uranium_on_start + uranium_earned;
        attacker_gold_ore = attacker_gold_ore_on_start + gold_ore_earned;

        return _resUpdate;
    }



    public Dictionary<string, object> intermediate_bt_run_parameters;


    /// <summary>
    /// Id of the command center; a loot id equal to it uses the cc_* stocks instead of the entity's
    /// own capacity.
    /// </summary>
    public int cc_id;
}
