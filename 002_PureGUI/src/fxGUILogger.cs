/*
 * Keeps log messages in memory, grouped by level, and creates each level's list on its first
 * message. Clear drops all levels.
 */
using UnityEngine;
using System.Collections.Generic;

public class fxGUILogger: zalleZoInterface
{
	private Dictionary<zalleZoLevels, List<string>> _log = new Dictionary<zalleZoLevels, List<string>>();
	
	public Dictionary<zalleZoLevels, List<string>> Log	{
		get	{
			return _log;
		}
	}
	
	public void log(zalleZoLevels log_level, string message)
	{
		if (_log.ContainsKey(log_level) == false)
			_log.Add(log_level, new List<string>());
		_log[log_level].Add(message);
	}
	
	public void Clear()
	{
		_log.Clear();
	}
}
