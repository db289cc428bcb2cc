/*
 * Holds the per-level sink lists and delivers each message to every sink registered for its level,
 * in registration order. On each Log call it can first prefix the message with timing and memory
 * readings. The time and memory baselines belong to each instance, and they update whenever their
 * flag is on, even if no sink is registered for the level.
 */
using System.Collections.Generic;

public class zalleZoProvider
{
    private float _last_log_time = 0;
    public static bool SHOW_TIME = true;
    public static bool SHOW_MEMORY_USAGE = false;

	private long _last_memory_usage = 0;
	private	Dictionary<zalleZoLevels, List<zalleZoInterface>> _loggers = new Dictionary<zalleZoLevels, List<zalleZoInterface>>();

    private string prependTimeLogToMessage(string message)
    {
        float new_log_time = UnityEngine.Time.realtimeSinceStartup;
        // At 12.5 seconds, after a previous call at 12.25, this gives "[12.5000 +0.2500] ".
        string res = "[" + new_log_time.ToString("0.0000") + " +" + (new_log_time - _last_log_time).ToString("0.0000") + "] " + message;
        _last_log_time = new_log_time;
        return res;
    }

	private float toMegabytes(long mem)
	{
		return mem / 1024.0f / 1024.0f;
	}

    private string prependMemInfoToMessage(string message)
    {
        long mem_now = MonoSingleton<MemoryManagmentUtils>.get.MemInfo().usedSysMemory;
        long mem_delta = mem_now - _last_memory_usage;

        int BAD_DELTA = 100000; // expressed in bytes.

        string res = "[ " + (mem_delta > BAD_DELTA ? " !!!!! " : string.Empty) + "Mem: " + toMegabytes(mem_now).ToString("0.00") + " +" + toMegabytes(mem_delta).ToString("0.0000") + "] " + message;
        _last_memory_usage = mem_now;
        return res;
    }

	public void Add(zalleZoLevels level, zalleZoInterface logger)
	{
		List<zalleZoInterface> loggers;
		if (!_loggers.TryGetValue(level, out loggers)) {
			_loggers.Add(level, loggers = new List<zalleZoInterface>());
		}
		loggers.Add(logger);
	}

	public void RemoveLoggerClass(System.Type logger_to_remove)
	{
		foreach (var kv in _loggers) {
			kv.Value.RemoveAll(logger => logger.GetType() == logger_to_remove);
		}
	}

	public void Log(zalleZoLevels level, string message)
	{
        if (SHOW_TIME) {
            message = prependTimeLogToMessage(message);
        }

        if (SHOW_MEMORY_USAGE) {
            // This runs after the time prefix, so the memory block ends up first in the line, and
            // the first reading is measured against zero.
            message = prependMemInfoToMessage(message);
        }

		List<zalleZoInterface> loggers;
		if (_loggers.TryGetValue(level, out loggers)) {
			foreach (var logger in loggers) {
				logger.log(level, message);
			}
		}
	}
}
