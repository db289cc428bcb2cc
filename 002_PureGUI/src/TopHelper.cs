using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Fetches the players' top and the squads' top from the game server and keeps the last answers.
/// </summary>
public class TopHelper : MonoSingleton<TopHelper>
{
	public class SquadInfo
	{
		public string name;
		public int lvl;
		public SyncData.Badge badge;
	}

	public class TopResponse
	{
		public class TopData
		{
			public string name;
			public int fame;
			public int old_fame;
			public int lvl;
			public int place;
			public int old_place;
			public int squad_id;
		}

		public TopData[] top100;
		// The rows around the player when the player is not in top100.
		public TopData[] top_excerpt;
		public Dictionary<string, SquadInfo> squads;
	}

	public class TopSquadsResponse
	{
		public class TopData
		{
			public int squad_id;
			public int members_count;
			public int total_fame;
			public int place;
			public int old_place;
		}

		public TopData[] top500;
		public Dictionary<string, SquadInfo> squads;
		// Server time in milliseconds when the squad challenge started; the two times below are in
		// seconds.
		public long started_at;
		public int squad_challenge_current_time;
		public int squad_challenge_total_time;
	}

	public TopResponse TopPlayers { get; private set; }

	public TopSquadsResponse TopSquads { get; private set; }

	public void GetTop(Action onFetched)
	{
		StartCoroutine(FetchRoutine("/top", response => TopPlayers = JsonReader.Deserialize<TopResponse>(response), onFetched));
	}

	public void GetSquadsTop(Action onFetched)
	{
		StartCoroutine(FetchRoutine("/top_squads", response => TopSquads = JsonReader.Deserialize<TopSquadsResponse>(response), onFetched));
	}

	/// <summary>
	/// On an error the last answer is kept and onFetched is not called.
	/// </summary>
	private IEnumerator FetchRoutine(string route, Action<string> parse, Action onFetched)
	{
		yield return StartCoroutine(SyncQueue.instance.requestRoute(route, "{}", (response_error, response_text) =>
		{
			if (!string.IsNullOrEmpty(response_error))
			{
				zalleZo.Error(this, "Error while fetching " + route + ": " + response_error);
				return;
			}
			parse(response_text);
			if (onFetched != null)
			{
				onFetched();
			}
		}));
	}

	/// <summary>
	/// The place a player with this fame would take among the known rows (top100 and the excerpt):
	/// the place of the first row with no more fame, or the place after the last row.
	/// </summary>
	public int EvaluatePlaceOnTopCurve(int fame)
	{
		List<TopResponse.TopData> rows = new List<TopResponse.TopData>();
		if (TopPlayers != null)
		{
			if (TopPlayers.top100 != null) rows.AddRange(TopPlayers.top100);
			if (TopPlayers.top_excerpt != null) rows.AddRange(TopPlayers.top_excerpt);
		}
		rows.Sort((a, b) => a.place.CompareTo(b.place));
		foreach (TopResponse.TopData row in rows)
		{
			if (row.fame <= fame)
			{
				return row.place;
			}
		}
		return rows.Count == 0 ? 1 : rows[rows.Count - 1].place + 1;
	}
}
