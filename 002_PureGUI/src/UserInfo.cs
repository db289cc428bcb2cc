using System;
using UnityEngine;

/// <summary>
/// Who plays, and the figures of the player and of the visited player that the views show. The
/// player's id is the device's id unless another was chosen: that one is kept, encrypted, in the
/// prefs; an admin id given by a link stands above both until the app ends.
/// </summary>
public class UserInfo : MonoSingleton<UserInfo>
{
	public static readonly string PREFS_KEY_PREFERED_USER_ID = "prefered_user_id";
	public static readonly string PREFS_KEY_ALREADY_CHOSEN_ACCOUNT = "already_chosen_account";
	public static readonly string LOCALE_SET_KEY = "locale_set";

	public string uniqueIdentifier;
	public string admin_id;
	public string userName;
	public string fb_id;
	public string gc_id;
	public bool had_successful_gc_login;
	public bool global_chat_banned;

	public string visitUserName;
	public int visitUserLevel;
	public SyncData.Badge visitSquadBadge;
	public string visitSquadName;
	public int visitSquadLevel;

	public int experience;
	public int level;
	public int fame;
	public int win_attacks;

	public int minerals;
	public int uranium;
	public int gold_ore;
	public int energy;
	public int spice;
	public int builders;
	public int mineralsLimit;
	public int uraniumLimit;
	public int goldOreLimit;
	public int buildersLimit;

	public int entity_fr;
	public int entity_sh;
	public int entity_cr;
	public int impulse_fr;
	public int impulse_sh;
	public int impulse_cr;
	public int spirit_fr;
	public int spirit_sh;
	public int spirit_cr;
	public int shadow_fr;
	public int shadow_sh;
	public int shadow_cr;
	public int statue_booster;

	/// <summary>
	/// Sets uniqueIdentifier: the admin id, else the chosen id from the prefs, else the device's id.
	/// </summary>
	public void restorePreferedIdentifier(Action cb)
	{
		if (!string.IsNullOrEmpty(admin_id))
		{
			uniqueIdentifier = admin_id;
			cb();
			return;
		}
		PlayerPrefsManager.GetStringEncrypted(PREFS_KEY_PREFERED_USER_ID, (id) => {
			uniqueIdentifier = string.IsNullOrEmpty(id) ? SystemInfo.deviceUniqueIdentifier : id;
			cb();
		});
	}

	public void setPreferedUserId(string id, Action cb)
	{
		uniqueIdentifier = id;
		PlayerPrefsManager.SetStringEncrypted(PREFS_KEY_PREFERED_USER_ID, id, cb);
	}

	public bool CheckOurNameOrUid(string nameOrUid)
	{
		return nameOrUid == uniqueIdentifier || nameOrUid == userName;
	}
}
