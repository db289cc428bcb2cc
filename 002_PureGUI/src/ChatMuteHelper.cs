using System.Collections.Generic;

/// <summary>
/// The players whose chat messages we hide, kept in the prefs where the server's feature allows
/// it; a report sends the player and the message to the server.
/// </summary>
public static class ChatMuteHelper
{
	private const string PREFS_KEY_MUTED = "chat_muted_uids";

	private static HashSet<string> _muted;

	private static HashSet<string> Muted
	{
		get
		{
			if (_muted == null)
			{
				string stored = Feature.SaveToPrefMutedPlayersInChat() ? PlayerPrefsManager.GetString(PREFS_KEY_MUTED) : null;
				_muted = new HashSet<string>(string.IsNullOrEmpty(stored) ? new string[0] : stored.Split(','));
			}
			return _muted;
		}
	}

	public static bool IsMuted(string uid)
	{
		return uid != null && Muted.Contains(uid);
	}

	public static void Mute(string uid)
	{
		if (string.IsNullOrEmpty(uid) || !Muted.Add(uid) || !Feature.SaveToPrefMutedPlayersInChat())
			return;
		PlayerPrefsManager.SetString(PREFS_KEY_MUTED, string.Join(",", Muted));
	}

	public static void Report(string uid, string message)
	{
		new MutePlayerAction(uid, message).Execute();
	}
}
