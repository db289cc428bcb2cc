// Stands in for the part of Facebook's Unity SDK that the tree lacks (a sign-in service that can't be had here; beside the SDK's result types, which it answers with): logged out, FB.API answers an error result.
using System.Collections.Generic;
using Facebook;
using Facebook.Unity;
using UnityEngine;

public static class FB
{
	private const string NOT_LOGGED_IN = "not logged in";

	public static string AppId
	{
		get { return string.Empty; }
	}

	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
	{
		if (callback != null)
		{
			callback(new ErrorResult());
		}
	}

	public abstract class CompiledFacebookLoader : MonoBehaviour
	{
		protected abstract IFacebook fb { get; }
	}

	private class ErrorResult : IGraphResult
	{
		public string Error { get { return NOT_LOGGED_IN; } }
		public IDictionary<string, object> ResultDictionary { get { return null; } }
		public string RawResult { get { return null; } }
		public bool Cancelled { get { return false; } }
		public IList<object> ResultList { get { return null; } }
	}
}
