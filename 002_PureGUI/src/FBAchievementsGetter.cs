using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Pathfinding.Serialization.JsonFx;
using Prime31;

/// <summary>
/// Fetches one Graph API path, as FbPaginator does for one page, and hands the result on.
/// </summary>
class FBAchievementsGetter
{
	string _request;
	Dictionary<string,string> _request_params;

	public FBAchievementsGetter(string request, Dictionary<string,string> request_params)
	{
		_request = request;
		_request_params = request_params;
	}

	/// <summary>
	/// The callback runs once the request answers, with the error (empty on success) and the result.
	/// </summary>
	public IEnumerator request(Action<string, object> cb)
	{
		bool fetching = true;
		string error = string.Empty;
		object result = null;

		if (PlatformHelper.currentPlatform() == Platforms.canvas)
		{
			FB.API(_request, Facebook.Unity.HttpMethod.GET, delegate(IGraphResult res) {
				if (string.IsNullOrEmpty(res.Error))
					result = JsonReader.Deserialize<Dictionary<string, object>>(res.RawResult);
				else
					error = res.Error;
				fetching = false;
			}, _request_params);
		}
		else
		{
			Dictionary<string, object> obj_dict = _request_params.ToDictionary(item => item.Key, item => (object) item.Value);
			Prime31.Facebook.instance.graphRequest(_request, HTTPVerb.GET, obj_dict, (err, fb_result) => {
				error = err ?? string.Empty;
				result = fb_result;
				fetching = false;
			});
		}

		while (fetching)
		{
			yield return null;
		}
		cb(error, result);
	}
}
