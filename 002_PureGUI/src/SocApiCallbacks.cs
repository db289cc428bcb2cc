/*
 * Delegate types the social calls use to hand back the player, a user, the friend list, or an
 * error and result.
 */
using System.Collections.Generic;

// The callbacks of the social services.
public delegate void socApiOnStartCheck(SocialAPI.User me);
public delegate void socApiUserInfoCallback(SocialAPI.User user);
public delegate void socApiGetFriends(List<SocialAPI.Friend> friends);
public delegate void socApiFbUserInfoCallback(string error, object result);
