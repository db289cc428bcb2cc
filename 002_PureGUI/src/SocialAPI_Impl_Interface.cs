/*
 * Declares the social calls made on the platform's networks. A call that returns IEnumerator does
 * its work when stepped as a coroutine and reports through the callback it is given. The void and
 * bool members act at once. Facebook, game-centre and Twitter calls sit side by side, often in
 * matching pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The platform's social services (Facebook, the game centre, Twitter), as SocialAPI uses them.
/// </summary>
public interface SocialAPI_Impl_Interface
{
	IEnumerator onStartCheck(socApiOnStartCheck cb);

	/// <summary>
	/// onFail receives an FxError here, while initializeGC's onFail receives a string.
	/// </summary>
	IEnumerator initializeFB(bool requestPublishPermissions, socApiUserInfoCallback cb, Action<FxError> onFail);

	IEnumerator initializeGC(socApiUserInfoCallback cb, Action<string> onFail);

	void initializeTwitter();

	/// <summary>
	/// done takes no arguments, so a disconnect signals completion but carries no success or error.
	/// </summary>
	IEnumerator disconnectFB(Action done);

	IEnumerator disconnectGC(Action done);

	bool fbHasPublishPermissions();

	bool canPresentMessageDialog();

	IEnumerator getFriendsFB(socApiGetFriends cb);

	IEnumerator getFriendsGC(socApiGetFriends cb);

	IEnumerator fbInviteDialog();

	IEnumerator fbRequestShareReplay(string replay_ident);

	IEnumerator fbShareGameDialog();

	IEnumerator fbShareInGame();

	IEnumerator fbShareReplay(string shareString, string replay_ident);

	IEnumerator gcShareGameDialog();

	IEnumerator gcShareInGame();

	IEnumerator gcShareReplay(string shareString, string replay_ident);

	void processFbAppRequests();

	/// <summary>
	/// valueToSum is nullable, so an event can be logged with no summed value.
	/// </summary>
	void logFbEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters);

	void findMatch();

	void issueAchievementChallenge(string id, string[] friends, string message);

	IEnumerator postAchievement(string quest_id, Dictionary<string, object> quest_config);

	IEnumerator postLeaderboardScore(SocialAPI.Leaderboards board, string leaderboard_id, long score);

	IEnumerator reportProgress(string achievementID, double progress);

	IEnumerator showAchievementsGUI();

	IEnumerator showLeaderboardsGUI();

	bool twitterIsLoggedIn();

	void showTwitteLoginDialog(Action<string> cb);

	/// <summary>
	/// Like the Facebook and game-centre replay shares, but the result comes through a string
	/// callback rather than a coroutine.
	/// </summary>
	void twitterShareReplay(string shareString, string replay_ident, Action<string> cb);
}
