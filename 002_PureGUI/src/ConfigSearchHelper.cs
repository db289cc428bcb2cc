using System.Collections.Generic;

/// <summary>
/// Follows a chain of configs by the code under key ("UpgradeTo" or "UpgradeFrom") to its last
/// config; a config with no next code is its own end.
/// </summary>
public static class ConfigSearchHelper
{
	private const int CommandCenterClassId = 40100;

	public static Dictionary<string, object> GetBuildingConfigChain(string key, Dictionary<string, object> config)
	{
		while (config != null)
		{
			int next = (int)DictionaryUtils.GetValueOrDefault(config, key, (object)0);
			Dictionary<string, object> nextConfig = next > 0 ? LibProcessor.GetConfigItemByCode(next) : null;
			if (nextConfig == null)
				break;
			config = nextConfig;
		}
		return config;
	}

	public static Dictionary<string, object> GetUnitConfigChain(string key, Dictionary<string, object> config)
	{
		while (config != null)
		{
			int next = (int)DictionaryUtils.GetValueOrDefault(config, key, (object)0);
			Dictionary<string, object> nextConfig = next > 0 ? LibProcessor.GetConfigAllUnitsByCode(next) : null;
			if (nextConfig == null)
				break;
			config = nextConfig;
		}
		return config;
	}

	/// <summary>
	/// The level at the end of our command center's upgrade chain.
	/// </summary>
	public static int GetCommandCenterMaxLevel()
	{
		int code = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "upgrades", CommandCenterClassId.ToString());
		Dictionary<string, object> last = GetBuildingConfigChain("UpgradeTo", LibProcessor.GetConfigItemByCode(code));
		return last == null ? 1 : (int)DictionaryUtils.GetValueOrDefault(last, "level", (object)1);
	}
}
