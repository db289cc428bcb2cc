// Stands in for the game's server, its part for the home base: a saved base edit. The client sends apply_base_edit
// with "changes":"ignore" and the new place of each object it moved in obj_coords ({"id":{"x":..,"y":..}}), which
// the server writes into the player's map.
using System;
using System.Collections.Generic;

public partial class GameServer
{
	public void On_apply_base_edit(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		var map = (Dictionary<string, object>)p.World["map"];
		foreach (KeyValuePair<string, object> moved in (Dictionary<string, object>)action["obj_coords"])
		{
			var obj = (Dictionary<string, object>)map[moved.Key];
			foreach (KeyValuePair<string, object> field in (Dictionary<string, object>)moved.Value)
			{
				obj[field.Key] = Convert.ToInt32(field.Value);
			}
		}
	}
}
