using System.Collections.Generic;

/// <summary>
/// The players invited to our squad in this session: each is invited once.
/// </summary>
public static class InviteToSquadHelper
{
	private static readonly HashSet<string> _invited = new HashSet<string>();

	public static bool IsInvited(string player)
	{
		return _invited.Contains(player);
	}

	/// <summary>
	/// True, and the player counts as invited from now on, unless already invited.
	/// </summary>
	public static bool CanSendInvitation(string player)
	{
		return _invited.Add(player);
	}

	public static void Clear()
	{
		_invited.Clear();
	}
}
