// Stand-in for the sender of client stats to the stats collector: there is no collector here, so the events go nowhere.
using System.Collections.Generic;
using UnityEngine;

public class FluentSender : MonoBehaviour
{
	public static class TAGS
	{
		public const string CLIENT_STATS_BATTLE = "client.stats.battle";
	}

	public void AddEvents(string tag, List<Dictionary<string, object>> events)
	{
	}
}
