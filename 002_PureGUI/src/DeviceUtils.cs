using System.Collections.Generic;
using UnityEngine;

public static class DeviceUtils
{
	/// <summary>
	/// The device's figures for the stats and the benchmark; a new dictionary each call.
	/// </summary>
	public static Dictionary<string, string> GetSystemInfo()
	{
		return new Dictionary<string, string> {
			{ "device_model", SystemInfo.deviceModel },
			{ "device_name", SystemInfo.deviceName },
			{ "operating_system", SystemInfo.operatingSystem },
			{ "processor_type", SystemInfo.processorType },
			{ "processor_count", SystemInfo.processorCount.ToString() },
			{ "system_memory_size", SystemInfo.systemMemorySize.ToString() },
			{ "graphics_device_name", SystemInfo.graphicsDeviceName },
			{ "graphics_memory_size", SystemInfo.graphicsMemorySize.ToString() }
		};
	}
}
