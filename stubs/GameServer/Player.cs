// Stands in for the game's server: a player, by the request's user_id, and the world the client reads,
// kept in DataDir/players/<id>.json across restarts of either side.
using System;
using System.Collections.Generic;
using System.IO;
using Pathfinding.Serialization.JsonFx;

public class Player
{
	public string Id;
	public string Name;
	public Dictionary<string, object> World;

	public void Save()
	{
		var kept = new Dictionary<string, object> { { "name", Name }, { "world", World } };
		File.WriteAllText(Path.Combine(GameServer.DataDir, "players", Id + ".json"), JsonWriter.Serialize(kept));
	}

	/// <summary>world[section][object][name], 0 where missing, as the client reads it.</summary>
	public int Get(string section, string obj, string name)
	{
		object objects, values, value;
		return World.TryGetValue(section, out objects) && ((Dictionary<string, object>)objects).TryGetValue(obj, out values)
			&& ((Dictionary<string, object>)values).TryGetValue(name, out value) ? Convert.ToInt32(value) : 0;
	}

	/// <summary>
	/// The client's own result of an action, "class/object/name=value,...", into the world; 0 takes the key away
	/// (and the object with its last key).
	/// </summary>
	public void Apply(string changes)
	{
		foreach (string change in changes.TrimEnd('~').Split(','))
		{
			string[] pathValue = change.Split('=');
			string[] path = pathValue[0].Split('/');
			if (pathValue.Length != 2 || path.Length != 3)
			{
				continue;
			}
			long value = long.Parse(pathValue[1]);
			object section;
			if (!World.TryGetValue(path[0], out section))
			{
				World[path[0]] = section = new Dictionary<string, object>();
			}
			var objects = (Dictionary<string, object>)section;
			object entry;
			if (!objects.TryGetValue(path[1], out entry))
			{
				objects[path[1]] = entry = new Dictionary<string, object>();
			}
			var values = (Dictionary<string, object>)entry;
			if (value == 0)
			{
				values.Remove(path[2]);
				if (values.Count == 0)
				{
					objects.Remove(path[1]);
				}
			}
			else
			{
				values[path[2]] = value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
			}
		}
	}
}
