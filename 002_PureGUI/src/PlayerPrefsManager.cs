/*
 * Key-value storage over Unity PlayerPrefs. PlayerPrefsManager is a static front, and Create must
 * run before any other call, because every method forwards to the one Prefs instance it builds.
 * Prefs writes under a constant-prefix key. Reads fall back to the device-id-prefixed key and then
 * to the bare key, so values stored in either of those forms stay readable. The encrypted variants
 * pass values through the ProtocolCipher singleton asynchronously, store the ciphertext as hex,
 * and report through a callback.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

public abstract class PlayerPrefsBase
{
	/// <summary>
	/// Set by the Prefs constructor; Initialized returns it.
	/// </summary>
	protected bool _initialized = false;

	public abstract void SetStringEncrypted(string key, string value, Action cb);
	public abstract void GetStringEncrypted(string key, Action<string> cb);

	public abstract void SetString(string key, string value);
	public abstract string GetString(string key);

	public abstract void SetInt(string key, int value);

	public abstract int GetInt(string key);
	public abstract int GetInt(string key, int defaultValue);
	public abstract int? GetIntValue(string key);

	public bool Initialized()
	{
		return _initialized;
	}

	public abstract bool HasKey(string key);
	public abstract void DeleteKey(string key);

	public abstract void Save();
	public abstract void DeleteAll();

	/// <summary>
	/// With the flag, the key gets SystemInfo.deviceUniqueIdentifier and an underscore in front;
	/// otherwise it gets the constant prefix.
	/// </summary>
	public virtual string UserIdWithKey(string key, bool withUniqueOnMobile = false)
	{
		if (withUniqueOnMobile)
		{
			return SystemInfo.deviceUniqueIdentifier + "_" + key;
		}
		else
		{
			return "fix_" + key;
		}
	}
}

public static class PlayerPrefsManager
{
	private static PlayerPrefsBase _prefs;
	private static bool _created = false;

	static PlayerPrefsManager()
	{
	}

	public static void Create()
	{
		// Repeat calls keep the first instance. Before Create, _prefs is null and every forwarding
		// call throws NullReferenceException.
		if (_created)
		{
			return;
		}

		_prefs = new Prefs();
		_created = true;
	}

	public static bool Initialized()
	{
		return _prefs.Initialized();
	}

	public static string userIdWithKey(string key, bool with_unique_on_mobile = false)
	{
		return _prefs.UserIdWithKey(key, with_unique_on_mobile);
	}

	#region Setters

	public static void SetStringEncrypted(string key, string value, Action cb)
	{
		_prefs.SetStringEncrypted(key, value, cb);
	}

	public static void GetStringEncrypted(string key, Action<string> cb)
	{
		_prefs.GetStringEncrypted(key, cb);
	}

	public static void SetString(string key, string value)
	{
		_prefs.SetString(key, value);
	}

	public static string GetString(string key)
	{
		return _prefs.GetString(key);
	}

	public static void SetInt(string key, int value)
	{
		_prefs.SetInt(key, value);
	}

	public static int? GetIntValue(string key)
	{
		return _prefs.GetIntValue(key);
	}

	public static int GetInt(string key)
	{
		return _prefs.GetInt(key);
	}

	public static int GetInt(string key, int defaultValue)
	{
		return _prefs.GetInt(key, defaultValue);
	}

	#endregion

	public static bool HasKey(string key)
	{
		return _prefs.HasKey(key);
	}

	public static void DeleteKey(string key)
	{
		_prefs.DeleteKey(key);
	}

	public static void Save()
	{
		_prefs.Save();
	}

	public static void DeleteAll()
	{
		_prefs.DeleteAll();
	}
}

public class Prefs : PlayerPrefsBase
{
	public Prefs()
	{
		_initialized = true;
	}

	public override void SetStringEncrypted(string key, string value, Action cb)
	{
		// The cipher hands back ciphertext later. It is hex-encoded and stored, then cb runs.
		// Writing to disk still needs Save.
		MonoSingleton<ProtocolCipher>.get.Encrypt(value, delegate(byte[] ciphertext)
		{
			SetString(key, StringUtils.ToHexString(ciphertext));

			cb.Invoke();
		});
	}

	public override void GetStringEncrypted(string key, Action<string> cb)
	{
		try
		{
			// A missing or empty stored value gives cb(null). Exceptions from hex parsing or from
			// starting decryption are logged and also give cb(null), so callers must handle null.
			byte[] byteArrayText = StringUtils.HexToByteArray(GetString(key));
			if (byteArrayText == null || byteArrayText.Length == 0)
			{
				cb.Invoke(null);
			}
			else
			{
				MonoSingleton<ProtocolCipher>.get.Decrypt(byteArrayText, cb);
			}
		}
		catch (Exception ex)
		{
			zalleZo.Error(ex);
			cb.Invoke(null);
		}
	}

	public override void SetString(string key, string value)
	{
		PlayerPrefs.SetString(UserIdWithKey(key, false), value);
	}

	public override string GetString(string key)
	{
		// Lookup order is the constant-prefix key, then the device key, then the bare key. An
		// empty string counts as missing at each step, and "" is returned if none is found.
		var newWay = PlayerPrefs.GetString(UserIdWithKey(key, false));

		if(string.IsNullOrEmpty(newWay))
		{
			newWay = PlayerPrefs.GetString(UserIdWithKey(key, true));
		}

		if(String.IsNullOrEmpty(newWay))
		{
			newWay = PlayerPrefs.GetString(key);
		}

		return newWay;
	}

	public override void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(UserIdWithKey(key, false), value);
	}

	public override int GetInt(string key)
	{
		// Same order as GetString, but tested with HasKey. The bare-key step returns 0 when
		// nothing exists.
		if (PlayerPrefs.HasKey(UserIdWithKey(key, false)))
		{
			return PlayerPrefs.GetInt(UserIdWithKey(key, false));
		}
		if (PlayerPrefs.HasKey(UserIdWithKey(key, true)))
		{
			return PlayerPrefs.GetInt(UserIdWithKey(key, true));
		}

		return PlayerPrefs.GetInt(key);
	}

	public override int GetInt(string key, int defaultValue)
	{
		if (PlayerPrefs.HasKey(UserIdWithKey(key, false)))
		{
			return PlayerPrefs.GetInt(UserIdWithKey(key, false), defaultValue);
		}
		if (PlayerPrefs.HasKey(UserIdWithKey(key, true)))
		{
			return PlayerPrefs.GetInt(UserIdWithKey(key, true));
		}

		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public override int? GetIntValue(string key)
	{
		// HasKey checks only the two prefixed forms, so the bare key is tried separately. Returns
		// null when none exists, whereas GetInt returns 0.
		if (HasKey(key))
		{
			return GetInt(key);
		}
		if (PlayerPrefs.HasKey(key))
		{
			return PlayerPrefs.GetInt(key);
		}

		return null;
	}

	public override bool HasKey(string key)
	{
		// The bare, unprefixed key is not considered here.
		return PlayerPrefs.HasKey(UserIdWithKey(key, false)) || PlayerPrefs.HasKey(UserIdWithKey(key, true));
	}

	public override void DeleteKey(string key)
	{
		// Only the constant-prefix and bare forms are checked and removed; the device-prefixed
		// form is not touched.
		if (PlayerPrefs.HasKey(UserIdWithKey(key, false)))
		{
			PlayerPrefs.DeleteKey(UserIdWithKey(key, false));
		}

		if (PlayerPrefs.HasKey(key))
		{
			PlayerPrefs.DeleteKey(key);
		}
	}

	public override void Save()
	{
		PlayerPrefs.Save();
	}

	public override void DeleteAll()
	{
		// Clears every PlayerPrefs entry, including keys not written through this class.
		PlayerPrefs.DeleteAll();
	}
}
