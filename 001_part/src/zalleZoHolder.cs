/*
 * Keeps an in-memory history of log messages and turns it into a plain-text report. Each log call
 * stamps the message with seconds since startup and its level name, then files it into one of two
 * static queues. INTERNAL and the levels from WARN up go to the interesting queue, and everything
 * else goes to the general one. Logs merges both queues back into time order behind a header with
 * start time, build version and SystemInfoData output. Because the queues are static, every
 * instance writes into one shared history.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class zalleZoHolder : zalleZoInterface
{
	private class LogRec
	{
		public float time_from_start;
		public string message;

		public LogRec(float time_from_start, string message)
		{
			this.time_from_start = time_from_start;
			this.message = message;
		}
	}

	/// <summary>
	/// The two queues are kept apart, so routine DEBUG and INFO traffic and the higher-priority
	/// entries each have their own limit instead of sharing one.
	/// </summary>
	private static FixedSizedQueue<LogRec> _logs;
	private static FixedSizedQueue<LogRec> _interesting_logs;

	public static readonly int LOG_LIMIT = 2000;
	public static readonly int INTERESTING_LOGS_LIMIT = 2000;
	public static readonly zalleZoLevels INTERESTING_MIN_LOG_LEVEL = zalleZoLevels.WARN;

	/// <summary>
	/// Set when the type is first initialised, which is the zalleZo static constructor, not
	/// necessarily process start.
	/// </summary>
	private static DateTime _creation_date = DateTime.UtcNow;
	/// <summary>
	/// Both are set from outside, and until then Logs prints "N/A" for the version and -1 for the
	/// number.
	/// </summary>
	public static string BuildVersion = null;
	public static int BuildVersionNumber = -1;

	static zalleZoHolder()
	{
		_logs = new FixedSizedQueue<LogRec>();
		_logs.Limit = LOG_LIMIT;
		_interesting_logs = new FixedSizedQueue<LogRec>();
		_interesting_logs.Limit = INTERESTING_LOGS_LIMIT;
	}

	public static string SystemInfoData()
	{
		// Placeholders are numbered by argument position, not by text order: processorFrequency is
		// the last argument, so its label uses {30} even though it sits after processorType.
		return string.Format(
			"deviceModel: {0} | " +
			"deviceName: {1} | " +
			"deviceType: {2} | " +
			"deviceUniqueIdentifier: {3} | " +
			"graphicsDeviceID: {4} | " +
			"graphicsDeviceName: {5} | " +
			"graphicsDeviceVendor: {6} | " +
			"graphicsDeviceVendorID: {7} | " +
			"graphicsDeviceVersion: {8} | " +
			"graphicsMemorySize: {9} | " +
			"graphicsShaderLevel: {10} | " +
			"maxTextureSize: {11} | " +
			"npotSupport: {12} | " +
			"operatingSystem: {13} | " +
			"processorCount: {14} | " +
			"processorType: {15} | " +
			"processorFrequency: {30} | " +
			"supportedRenderTargetCount: {16} | " +
			"supports3DTextures: {17} | " +
			"supportsAccelerometer: {18} | " +
			"supportsComputeShaders: {19} | " +
			"supportsGyroscope: {20} | " +
			"supportsImageEffects: {21} | " +
			"supportsInstancing: {22} | " +
			"supportsLocationService: {23} | " +
			"supportsRenderTextures: {24} | " +
			"supportsRenderToCubemap: {25} | " +
			"supportsShadows: {26} | " +
			"supportsStencil: {27} | " +
			"supportsVibration: {28} | " +
			"systemMemorySize: {29}",

			SystemInfo.deviceModel,
			SystemInfo.deviceName,
			SystemInfo.deviceType,
			SystemInfo.deviceUniqueIdentifier,
			SystemInfo.graphicsDeviceID,
			SystemInfo.graphicsDeviceName,
			SystemInfo.graphicsDeviceVendor,
			SystemInfo.graphicsDeviceVendorID,
			SystemInfo.graphicsDeviceVersion,
			SystemInfo.graphicsMemorySize,
			SystemInfo.graphicsShaderLevel,
			SystemInfo.maxTextureSize,
			SystemInfo.npotSupport,
			SystemInfo.operatingSystem,
			SystemInfo.processorCount,
			SystemInfo.processorType,
			SystemInfo.supportedRenderTargetCount,
			SystemInfo.supports3DTextures,
			SystemInfo.supportsAccelerometer,
			SystemInfo.supportsComputeShaders,
			SystemInfo.supportsGyroscope,
			SystemInfo.supportsImageEffects,
			SystemInfo.supportsInstancing,
			SystemInfo.supportsLocationService,
			SystemInfo.supportsRenderTextures,
			SystemInfo.supportsRenderToCubemap,
			SystemInfo.supportsShadows,
			SystemInfo.supportsStencil,
			SystemInfo.supportsVibration,
			SystemInfo.systemMemorySize,
			SystemInfo.processorFrequency
		);
	}

	public static List<string> Logs()
	{
		List<string> ret = new List<string>();

		// "zzz" renders the local UTC offset, so in a zone two hours ahead the text ends in
		// GMT+02:00.
		string creation_time = _creation_date.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss \"GMT\"zzz");
		ret.Add("==========");
		// The "[0]" prefixes are literal text, not format placeholders, and the UTC value uses the
		// current culture's default DateTime format.
		ret.Add(string.Format("[0] Game started at {0} UTC", _creation_date));
		ret.Add(string.Format("[0] Game started at {0}", creation_time));
		ret.Add(string.Format("[0] Game started {0} seconds ago", Time.realtimeSinceStartup));
		ret.Add(string.Format("[0] Game version {0}", BuildVersion ?? "N/A"));
		ret.Add(string.Format("[0] Game version number {0}", BuildVersionNumber));
		ret.Add(string.Format("[0] {0}", SystemInfoData()));
		ret.Add("==========");
		ret.Add(string.Format("[0] Production build"));

		var all_logs = new List<LogRec>();
		all_logs.AddRange(_logs);
		all_logs.AddRange(_interesting_logs);
		// OrderBy is stable, so entries with equal timestamps keep general-queue entries ahead of
		// interesting-queue ones.
		var all_logs_sorted = all_logs.OrderBy(o => o.time_from_start).ToList();

		foreach (var action in all_logs_sorted) {
			ret.Add(action.message);
		}

		return ret;
	}

	public void log(zalleZoLevels log_level, string message)
	{
		LogRec new_log = new LogRec(Time.realtimeSinceStartup, string.Format("[{0}] {1}", Enum.GetName(typeof(zalleZoLevels), log_level), message));

		// INTERNAL is routed to the interesting queue explicitly, in addition to the levels that
		// compare at or above WARN.
		if (log_level >= INTERESTING_MIN_LOG_LEVEL || log_level == zalleZoLevels.INTERNAL) {
			_interesting_logs.EnqueueLimit(new_log);
		}
		else {
			_logs.EnqueueLimit(new_log);
		}
	}
}
