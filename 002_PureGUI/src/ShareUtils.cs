/*
 * Builds replay share text and opens the Android share dialog with it. shareReplay asks
 * URLSchemeManager for a URL for the replay identifier. Only inside that callback does it format
 * the message and call shareString on the Java helper, logging if the class or instance is
 * missing. generateReplayIdent hashes a number joined with the user's unique identifier into a
 * short URL-friendly string. generateReplayShareString fills the share format with the two names.
 */
using System;

public static class ShareUtils
{
	public static void shareReplay(string share_string, string replay_ident)
	{
		MonoSingleton<URLSchemeManager>.get.generateReplayUrl(replay_ident, url =>
		{
			// The URL exists only inside this callback, so the formatting and the share call must
			// stay here.
			string text = string.Format(GlobalConstants.ShareStrings.ReplayShareWithIdentFormat, share_string, url);
			using (var klass = new UnityEngine.AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
			{
				if (klass != null)
				{
					using (var instance = klass.CallStatic<UnityEngine.AndroidJavaObject>("instance"))
					{
						if (instance != null)
						{
							instance.Call("shareString", GlobalConstants.ShareStrings.ReplayShareDialogTitle, text);
						}
						else
						{
							zalleZo.Error(new Exception("instance is null!"));
						}
					}
				}
				else
				{
					zalleZo.Error(new Exception("klass is null!"));
				}
			}
		});
	}

	public static string generateReplayIdent(int at)
	{
		// The hash is deterministic, so the same number for the same user always gives the same
		// ident.
		return CryptoUtils.GetShortBase64Md5FromStringUrlFriendly(at.ToString() + MonoSingleton<UserInfo>.get.uniqueIdentifier);
	}

	public static string generateReplayShareString(string attacker, string defender)
	{
		return string.Format(GlobalConstants.ShareStrings.ReplayShareFormat, attacker ?? string.Empty, defender ?? string.Empty);
	}
}
