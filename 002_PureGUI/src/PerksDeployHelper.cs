/*
 * Tracks how often each perk class has been deployed since the last reset, in one static
 * dictionary. Each deployment costs more energy than the last, base_energy + (n-1) × reuse_penalty
 * for the n-th use. deploy_perk bumps the count and takes that cost from UserInfo energy. The
 * query methods compute the next cost, or how many more deployments the current energy covers,
 * without changing state.
 */
using System.Collections.Generic;
using UnityEngine;

public class PerksDeployHelper
{
	public PerksDeployHelper() {}
	
	/// <summary>
	/// Class to number of deployments since reset was last called.
	/// </summary>
	private static Dictionary<int, int> _perks_deployed  = new Dictionary<int, int>();
	
	public static void deploy_perk(int class_)
	{
		if (!_perks_deployed.ContainsKey(class_))
			_perks_deployed[class_] = 0;
		_perks_deployed[class_]++;		
		MonoSingleton<UserInfo>.get.energy -= get_energy_for_i_deploy(class_, _perks_deployed[class_]);
	}
	
	public static int get_energy_for_deploy_perk(int class_)
	{
		var d = _perks_deployed.GetValueOrDefault(class_, 0) + 1;
		return get_energy_for_i_deploy(class_, d);
	}
	
	/// <summary>
	/// Example: base 10 and penalty 5 give costs of 10, 15 and 20 for deployments 1, 2 and 3.
	/// </summary>
	private static int get_energy_for_i_deploy(int class_, int i)
	{
		var bep = get_base_energy_and_penalty(class_);
		int result = bep.base_energy;
		if (i > 1)
		{
			var tmp = (i - 1) * bep.reuse_penalty;
			result += tmp;
		}
		return result;
	}
	
	public static int get_available_for_deploy(int class_)
	{
		var bep = get_base_energy_and_penalty(class_);
		return get_max_to_deploy(bep, _perks_deployed.GetValueOrDefault(class_, 0));
	}

	//returns the maximum times the perk can be deployed at the start
	public static int get_available_for_deploy_at_start(int class_)
	{
		var bep = get_base_energy_and_penalty(class_);
        return get_max_to_deploy(bep, 0);
	}
	
	/// <summary>
	/// Counts how many of the deployments after the first i the current energy pays for. Example:
	/// energy 40, i 0, costs 10, 15, 20 leave 30, 15, then -5, so the result is 2. A cost of 0 or
	/// less returns int.MaxValue, and 0 energy gives 0.
	/// </summary>
	private static int get_max_to_deploy(BaseEnergyAndPenalty base_energy_and_penalty, int i)
	{
		var energy_left = MonoSingleton<UserInfo>.get.energy;
		
		var result = 1;
		var energy_d = 0;
		
		energy_d = get_energy_for_i_deploy(base_energy_and_penalty.class_, i + result);
		if (energy_d <= 0) return int.MaxValue;
		
		while(energy_left > 0)
		{
			energy_d = get_energy_for_i_deploy(base_energy_and_penalty.class_, i + result);
			if (energy_d <= 0) return int.MaxValue;
			energy_left -= energy_d;
			if( energy_left >= 0 )
			  result++;
		}
		result--;
		
		return result;
	}
	
	public static BaseEnergyAndPenalty get_base_energy_and_penalty(int class_)
	{
		var result = new BaseEnergyAndPenalty(){class_ = class_};
		
		var unit = ClassSingleton<LibModel>.get.Get("user", "upgrades", class_.ToString());
		// With no upgrade recorded, class_+1 is used as the unit code. A missing config leaves
		// both values at 0, which makes get_max_to_deploy return int.MaxValue.
		if (unit == 0) unit = class_ + 1;
		var cfg = LibProcessor.GetConfigUnitByCode(unit);
		if (cfg == null) return result;
		
		result.base_energy = (int)cfg.GetValueOrDefault("base_energy", 0);
		result.reuse_penalty = (int)cfg.GetValueOrDefault("reuse_penalty", 0);
		return result;
	}
	
	public static void reset()
	{
		_perks_deployed.Clear();
	}
}

public class BaseEnergyAndPenalty
{
	public int reuse_penalty;
	public int base_energy;
	public int class_;
}
