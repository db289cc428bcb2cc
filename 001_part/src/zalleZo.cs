/*
 * Sends tagged log calls through one shared zalleZoProvider. The static constructor fills the
 * provider's per-level sink lists, and RegisterLog or the console sink methods can add more later.
 * Each Internal, Debug, Info, Warn, Error and Fatal overload builds "[tag] message" and hands it
 * to the provider. The tag comes from a string or from an object's runtime type name. The provider
 * then sends the message to every sink registered for that level. GlobalLogHandler feeds Unity
 * errors and exceptions into the same path, and StartDebug keeps three static fields between
 * calls.
 */
using System;
using UnityEngine;

public static class zalleZo
{
	private static readonly zalleZoProvider _logger;
	private static long _lastMemory = 0;
	private static float _lastStartDebug = 0;
	private static string _lastThat = "VERY FIRST";

	/// <summary>
	/// The platform's name, set by App when it wakes.
	/// </summary>
	public static string current_platform;

	/// <summary>
	/// zalleZoHolder takes every level, so the report keeps the full history. The Flurry and GA sinks
	/// only receive ERROR and FATAL.
	/// </summary>
	static zalleZo()
	{
		_logger = new zalleZoProvider();

		var _zalleZoHolder = new zalleZoHolder();
		_logger.Add(zalleZoLevels.INTERNAL, _zalleZoHolder);
		_logger.Add(zalleZoLevels.DEBUG, _zalleZoHolder);
		_logger.Add(zalleZoLevels.INFO, _zalleZoHolder);
		_logger.Add(zalleZoLevels.WARN, _zalleZoHolder);
		_logger.Add(zalleZoLevels.ERROR, _zalleZoHolder);
		_logger.Add(zalleZoLevels.FATAL, _zalleZoHolder);

		var _fxBugsnagLogger = new fxBugsnagLogger();
		_logger.Add(zalleZoLevels.INTERNAL, _fxBugsnagLogger);
		_logger.Add(zalleZoLevels.DEBUG, _fxBugsnagLogger);
		_logger.Add(zalleZoLevels.INFO, _fxBugsnagLogger);
		_logger.Add(zalleZoLevels.WARN, _fxBugsnagLogger);
		_logger.Add(zalleZoLevels.ERROR, _fxBugsnagLogger);
		_logger.Add(zalleZoLevels.FATAL, _fxBugsnagLogger);

		var _fxFlurryLogger = new fxFlurryLogger();
		_logger.Add(zalleZoLevels.ERROR, _fxFlurryLogger);
		_logger.Add(zalleZoLevels.FATAL, _fxFlurryLogger);

		var _fxGALogger = new fxGALogger();
		_logger.Add(zalleZoLevels.ERROR, _fxGALogger);
		_logger.Add(zalleZoLevels.FATAL, _fxGALogger);

		// At this point only the four sinks above are registered, and removal matches exact types,
		// so this call takes nothing out and console output stays off until addConsoleLoggers
		// runs.
		removeConsoleLoggers();
	}

	/// <summary>
	/// Removes every instance of the three console sink types from every level, including
	/// duplicates left by repeated addConsoleLoggers calls.
	/// </summary>
	public static void removeConsoleLoggers()
	{
		_logger.RemoveLoggerClass(typeof(fxNSLogLogger));
		_logger.RemoveLoggerClass(typeof(fxUnityLogger));
		_logger.RemoveLoggerClass(typeof(fxWebConsoleLogger));
	}

	/// <summary>
	/// Creates fresh instances on each call, and Add does not check for duplicates, so calling this
	/// twice without removeConsoleLoggers in between delivers each message twice to each console
	/// sink type.
	/// </summary>
	public static void addConsoleLoggers()
	{
		fxNSLogLogger _fxNSLogLogger = new fxNSLogLogger();
		_logger.Add(zalleZoLevels.INTERNAL, _fxNSLogLogger);
		_logger.Add(zalleZoLevels.DEBUG, _fxNSLogLogger);
		_logger.Add(zalleZoLevels.INFO, _fxNSLogLogger);
		_logger.Add(zalleZoLevels.WARN, _fxNSLogLogger);
		_logger.Add(zalleZoLevels.ERROR, _fxNSLogLogger);
		_logger.Add(zalleZoLevels.FATAL, _fxNSLogLogger);

		var _fxUnityLogger = new fxUnityLogger();
		_logger.Add(zalleZoLevels.INTERNAL, _fxUnityLogger);
		_logger.Add(zalleZoLevels.DEBUG, _fxUnityLogger);
		_logger.Add(zalleZoLevels.INFO, _fxUnityLogger);
		_logger.Add(zalleZoLevels.WARN, _fxUnityLogger);
		_logger.Add(zalleZoLevels.ERROR, _fxUnityLogger);
		_logger.Add(zalleZoLevels.FATAL, _fxUnityLogger);

		var _fxWebConsoleLogger = new fxWebConsoleLogger();
		_logger.Add(zalleZoLevels.INTERNAL, _fxWebConsoleLogger);
		_logger.Add(zalleZoLevels.DEBUG, _fxWebConsoleLogger);
		_logger.Add(zalleZoLevels.INFO, _fxWebConsoleLogger);
		_logger.Add(zalleZoLevels.WARN, _fxWebConsoleLogger);
		_logger.Add(zalleZoLevels.ERROR, _fxWebConsoleLogger);
		_logger.Add(zalleZoLevels.FATAL, _fxWebConsoleLogger);
	}

	/// <summary>
	/// Only Error and Exception entries are handled, and warnings, asserts and plain logs are
	/// ignored. The entry first goes through this class under the "Global" tag, then also to
	/// Bugsnag.instance when one exists.
	/// </summary>
	public static void GlobalLogHandler(string logString, string stackTrace, LogType type)
	{
		if (type == LogType.Error || type == LogType.Exception)
		{
			Error("Global", logString + "\n" + stackTrace);
			var This = global::Bugsnag.instance;
			if (This != null)
			{
				This.HandleLog(logString, stackTrace, type);
			}
		}
	}

	public static void RegisterLog(zalleZoLevels log_level, zalleZoInterface log)
	{
		_logger.Add(log_level, log);
	}

	public static void Internal(string that, string message)
	{
		_logger.Log(zalleZoLevels.INTERNAL, "[" + that + "] " + message);
	}
	/// <summary>
	/// The tag is the runtime type name, so a subclass instance is tagged with the subclass name,
	/// and a null object throws NullReferenceException before anything is logged.
	/// </summary>
	public static void Internal(object that, string message)
	{
		_logger.Log(zalleZoLevels.INTERNAL, "[" + that.GetType().Name + "] " + message);
	}

	public static void Debug(string that, string message)
	{
		_logger.Log(zalleZoLevels.DEBUG, "[" + that + "] " + message);
	}
	/// <summary>
	/// Emits at ERROR level, so the line reaches every ERROR sink, including Flurry and GA. The
	/// line carries the previous call's tag and the change since that call. The very first call
	/// reports "VERY FIRST" and differences from zero.
	/// </summary>
	public static void StartDebug(string that, string message)
	{
		var mem_info = MonoSingleton<MemoryManagmentUtils>.get.MemInfo();
		// Integer division truncates, so a reading of 157286400 becomes 150, and changes smaller
		// than one unit between calls do not show.
		var mem = mem_info.usedSysMemory / 1024 / 1024;
		var time = Time.realtimeSinceStartup;
		_logger.Log(zalleZoLevels.ERROR, "[" + _lastThat + "] " + "[mem diff = " + (mem - _lastMemory) + "][time diff = " + (time - _lastStartDebug) + "][total mem = " + mem + "] " + message);
		_lastThat = that;
		_lastMemory = mem;
		_lastStartDebug = time;
	}
	public static void Debug(object that, string message)
	{
		_logger.Log(zalleZoLevels.DEBUG, "[" + that.GetType().Name + "] " + message);
	}

	public static void Info(string that, string message)
	{
		_logger.Log(zalleZoLevels.INFO, "[" + that + "] " + message);
	}
	public static void Info(object that, string message)
	{
		_logger.Log(zalleZoLevels.INFO, "[" + that.GetType().Name + "] " + message);
	}

	public static void Warn(string that, string message)
	{
		_logger.Log(zalleZoLevels.WARN, "[" + that + "] " + message);
	}
	public static void Warn(object that, string message)
	{
		_logger.Log(zalleZoLevels.WARN, "[" + that.GetType().Name + "] " + message);
	}

	public static void Error(string that, string message)
	{
		_logger.Log(zalleZoLevels.ERROR, "[" + that + "] " + message);
	}

	/// <summary>
	/// No bracketed tag is added, and the text is the exception message with its stack trace on the
	/// next line.
	/// </summary>
	public static void Error(Exception e)
	{
		_logger.Log(zalleZoLevels.ERROR, e.Message + "\n" + e.StackTrace);
	}

	public static void Error(object that, string message)
	{
		_logger.Log(zalleZoLevels.ERROR, "[" + that.GetType().Name + "] " + message);
	}

	public static void Fatal(object that, string message)
	{
		_logger.Log(zalleZoLevels.FATAL, "[" + that.GetType().Name + "] " + message);
	}

	public static void Fatal(string that, string message)
	{
		_logger.Log(zalleZoLevels.FATAL, "[" + that + "] " + message);
	}
}
