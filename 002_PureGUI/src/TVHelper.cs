/*
 * Caches TV attack lists per cc_level, fetched from the /tv route, and tracks their new and viewed
 * flags. FetchReplays answers from the cache while the stored next-request time for that level is
 * still ahead of server time; otherwise it starts a download, or adds it as a child of one already
 * running. Parsing replaces the cached list, marks attacks started after the saved "tv_timestamp"
 * as new and applies stored viewed idents; ReplaysFetchedCallback then gets the level and list, or
 * null after a request error.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class TVHelper : MonoSingleton<TVHelper>
{
	private class TVResponse
	{
		public List<SyncData.TVAttack> result;
		public int next;
		public int cc_level;
	}

	private class TVRequestBody
	{
		public int cc_level;
	}
	
	/// <summary>
	/// Keyed by the cc_level field of each response.
	/// </summary>
	public Dictionary<int, List<SyncData.TVAttack>> attacks = new Dictionary<int, List<SyncData.TVAttack>>();

	private Job _downloadReplaysJob;
	public System.Action<int, List<SyncData.TVAttack>> ReplaysFetchedCallback;
	
	private void OnReplaysFetched(int ccLevel, List<SyncData.TVAttack> tvAttacks)
	{
		if (ReplaysFetchedCallback != null)
		{
			ReplaysFetchedCallback(ccLevel, tvAttacks);
		}
	}

	public void FetchReplays(int ccLevel)
	{
		var nextRequestTimestamp = PlayerPrefsManager.GetInt(TVTool.NextTVRequestTimestampKey(ccLevel));
		// An empty cached list always leads to a new request, even before the next-request time.
		if (attacks != null && attacks.ContainsKey(ccLevel) && attacks[ccLevel].Count > 0
			&& SyncQueue.instance.serverTimeSec < nextRequestTimestamp)
		{
			OnReplaysFetched(ccLevel, attacks[ccLevel]);
			return;
		}

		if (JobHelper.is_running(_downloadReplaysJob))
		{
			// A running download gets this request as a child job rather than being replaced.
			_downloadReplaysJob.createAndAddChildJob(downloadReplaysRoutine(ccLevel));
		}
		else {
			_downloadReplaysJob = new Job(downloadReplaysRoutine(ccLevel));
		}
	}

	public void IncreaseSharingReplayCount(string ident)
	{
		if (attacks == null)
		{
			return;
		}
		var attack = FindAttack(ident);
		if (attack != null)
		{
			attack.sharing_count++;
		}
	}

	public void IncreaseViewCount(string ident)
	{
		if (attacks == null)
		{
			return;
		}
		var attack = FindAttack(ident);
		if (attack != null)
		{
			attack.view_count++;
			attack.viewed = true;
		}
	}

	/// <summary>
	/// Linear scan over every level; the first attack with a matching ident wins.
	/// </summary>
	private SyncData.TVAttack FindAttack(string ident)
	{
		foreach(var a in attacks)
		{
			foreach (var at in a.Value)
			{
				if (at.ident == ident)
				{
					return at;
				}
			}
		}
		return null;
	}

	private string GetRequestJSON(int ccLevel)
	{
		var body = new TVRequestBody();
		body.cc_level = ccLevel;
		return JsonWriter.Serialize(body);
	}

	private IEnumerator downloadReplaysRoutine(int ccLevel)
	{
		zalleZo.Debug(this, "Fetching TV replays");
		yield return StartCoroutine(SyncQueue.instance.requestRoute("/tv", GetRequestJSON(ccLevel), (response_error, response_text)  => {
			if (string.IsNullOrEmpty(response_error))
			{
				ParseTVReplaysResponse(response_text);
			} else {
				zalleZo.Error(this, "Error while fetching TV replays: " + response_error);
				OnReplaysFetched(ccLevel, null);
			}
		}
		));
	}
	
	private void ParseTVReplaysResponse(string response_text)
	{
		var r = JsonReader.Deserialize<TVResponse>(response_text);
		// Stored under the level the response reports, not the one that was requested.
		attacks[r.cc_level] = r.result;

		// Read before the loop and written only by SaveTimestamp: with a saved 1000, an attack
		// started at 1200 is new and one at 900 is not.
		var prevServerTimestamp = PlayerPrefsManager.GetInt("tv_timestamp");
		PlayerPrefsManager.SetInt(TVTool.NextTVRequestTimestampKey(r.cc_level), r.next);

		foreach(var attack in r.result)
		{
			attack.new_attack = attack.battle_started_at > prevServerTimestamp;
		}

		if (PlayerPrefsManager.HasKey("viewed_replay_idents"))
		{
			var viewdAttackIdents = JsonReader.Deserialize<List<string>>(PlayerPrefsManager.GetString("viewed_replay_idents"));
			foreach (var attack in r.result)
			{
				// Overwrites viewed for every fetched attack, so an ident missing from the stored
				// list ends up false.
				attack.viewed = viewdAttackIdents.Contains(attack.ident);
			}
		}

		OnReplaysFetched(r.cc_level, r.result);
	}

	/// <summary>
	/// Skipped while a download runs; otherwise stores current server time as the baseline the next
	/// parse uses to mark new attacks.
	/// </summary>
	public void SaveTimestamp()
	{
		if (JobHelper.is_running(_downloadReplaysJob))
		{
			return;
		}

		if (attacks != null && attacks.Count > 0)
		{
			PlayerPrefsManager.SetInt("tv_timestamp", SyncQueue.instance.serverTimeSec);
		}
	}

	public void ResetNewAttacks()
	{
		if (attacks == null)
		{
			return;
		}

		foreach(var a in attacks)
		{
			foreach (var at in a.Value)
			{
				at.new_attack = false;
			}
		}
	}

	/// <summary>
	/// Counts new attacks across every cached level.
	/// </summary>
	public int NewAttacksCount
	{
		get {
			var count = 0;
			if (attacks == null)
			{
				return count;
			}

			foreach(var a in attacks)
			{
				foreach (var at in a.Value)
				{
					if (at.new_attack)
					{
						count++;
					}
				}
			}

			return count;
		}
	}
}
