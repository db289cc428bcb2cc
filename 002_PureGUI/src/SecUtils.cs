/*
 * Gathers integrity and install-source strings on Android, either from a native Java helper or by
 * hashing the packaged classes.dex. detectChanges, downloadedFrom and checkFile each get the
 * helper's instance through its static instance() method, call one method on it and return the
 * string. They return null off Android, or when a step fails and is logged. check_classes instead
 * hands classesIntegrity to Job.make. Its callback stores the salted hash in the shared
 * classes_val field, which stays empty until that coroutine finishes.
 */
using System;
using System.Collections;
using System.Security.Cryptography;


public static class SecUtils
{
	/// <summary>
	/// Empty until the coroutine started by check_classes calls back; it then holds that result,
	/// which is null on platforms other than Android.
	/// </summary>
	public static string classes_val = string.Empty;

	public static void check_classes (string salt)
	{
		// The result reaches callers only through classes_val, because check_classes returns
		// before the hash is computed.
		Action<string> cb = (result) =>
		{
			classes_val = result;
		};
		Job.make (classesIntegrity (salt, cb), true);
	}

	public static string detectChanges (string salt)
	{
		string result = null;
		// Any exception from the Java bridge is logged and swallowed, so callers get null instead
		// of a throw.
		try {
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
				using (var klass = new UnityEngine.AndroidJavaClass ("gl.fx.unity_android_library.fxSupport")) {
					if (klass != null) {
						using (var instance = klass.CallStatic<UnityEngine.AndroidJavaObject> ("instance")) {
							if (instance != null) {
								result = instance.Call<string> ("check_signature", salt);
							}
							else {
								zalleZo.Error(new Exception("instance is null!"));
							}
						}
					}
					else {
						zalleZo.Error(new Exception("klass is null!"));
					}
				}
			}
		} catch (Exception e) {
			zalleZo.Error(e);
		}
		return result;
	}

	public static string downloadedFrom (string salt)
	{
		string result = null;
		try {
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
				using (var klass = new UnityEngine.AndroidJavaClass ("gl.fx.unity_android_library.fxSupport")) {
					if (klass != null) {
						using (var instance = klass.CallStatic<UnityEngine.AndroidJavaObject> ("instance")) {
							if (instance != null) {
								result = instance.Call<string> ("downloadedFrom", salt);
							}
							else {
								zalleZo.Error(new Exception("instance is null!"));
							}
						}
					}
					else {
						zalleZo.Error(new Exception("klass is null!"));
					}
				}
			}
		} catch (Exception e) {
			zalleZo.Error(e);
		}
		return result;
	}

	public static IEnumerator classesIntegrity(string salt, Action<string> cb)
	{
		string result = null;
		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
		{
			string urlScheme = "jar:file://";
			string apkPath = UnityEngine.Application.dataPath;
			string separator = "!/";
			string entry = "classes.dex";
			string url = urlScheme + apkPath + separator + entry;
			var www = new UnityEngine.WWW (url);
			yield return www;
			
			var md5 = new MD5CryptoServiceProvider();
			var hash = md5.ComputeHash(www.bytes);
			// The MD5 of the raw bytes is written as hex, the salt is appended, and that text is
			// hashed again, so the result depends on both the file contents and the salt.
			result = CryptoUtils.GetMd5FromString(StringUtils.ToHexString(hash) + salt);
		}
		
		// Runs on every platform; off Android the callback receives null.
		cb.Invoke(result);
	}

	public static string checkFile(string a_file, int a_start, int a_len)
	{
		string result = null;
		try {
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
				using (var klass = new UnityEngine.AndroidJavaClass ("gl.fx.unity_android_library.fxSupport")) {
					if (klass != null) {
						using (var instance = klass.CallStatic<UnityEngine.AndroidJavaObject> ("instance")) {
							if (instance != null) {
								// Passes the file name, a start offset and a length to the Java
								// check_file method and returns its string unchanged.
								result = instance.Call<string>("check_file", a_file, a_start, a_len);
							}
							else {
								zalleZo.Error(new Exception("instance is null!"));
							}
						}
					}
					else {
						zalleZo.Error(new Exception("klass is null!"));
					}
				}
			}
		} catch (Exception e) {
			zalleZo.Error(e);
		}
		return result;
	}
}
