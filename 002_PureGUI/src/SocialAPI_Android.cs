/*
 * Android side of the game's social layer, which talks to Google Play Game Services (GPS) and
 * Facebook through the Prime31 plugins and to a native Java support library through
 * AndroidJavaClass. Awake subscribes handlers to the plugin events and initialises both SDKs.
 * onStartCheck then restores any live sessions into a SocialAPI.User, and initializeGC and
 * initializeFB run explicit logins. Most GPS features are gated on the _gps_connected flag, which
 * the sign-in paths set and the failure and sign-out paths clear. Quest data moves from
 * loadAllEvents to onAllEventsLoaded, then to loadAllQuests and allQuestsLoaded, which caches
 * quests for milestone reward lookups and turns them into inbox messages.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Prime31;


using Pathfinding.Serialization.JsonFx;

using System.Linq;

/// <summary>
/// Shared Facebook, Twitter, permission and share-link helpers come from SocialAPI_Impl_Base, and
/// this class forwards or wraps them to meet SocialAPI_Impl_Interface. Coroutine methods here often
/// finish straight away and deliver their results later through plugin or encryption callbacks.
/// </summary>
public class SocialAPI_Android : SocialAPI_Impl_Base, SocialAPI_Impl_Interface
{
    public SocialAPI_Android() : base()
    {

    }

    /// <summary>
    /// Remembers the kind of the last share started by fbShareReplay, gcShareReplay or
    /// fbShareInGame. onShareOrMessageSuccessEvent reads it when a share succeeds. gcShareInGame
    /// leaves it unchanged, and a newer share overwrites it before an older one reports back.
    /// </summary>
    ShareType _shareType;
    #region CORE IMPLEMENTATION

    /// <summary>
    /// Constant platform tag that callers can use to tell this implementation apart from others.
    /// </summary>
    public string platform() { return "android"; }

        #region GOOGLE CONNECT CORE METHODS

        /// <summary>
        /// Stays null until allQuestsLoaded deserializes a non-null quest array. A later failed
        /// parse keeps the previous list, so milestone lookups use the last good payload.
        /// </summary>
        List<GPGQuest> _all_quests = null;
        /// <summary>
        /// This is a cached flag, not a live query. It is set true by a signed-in onStartCheck, by
        /// initializeGC and by _onGcSuccess. It is set false by _onGcFail, by a failed silent login
        /// and by disconnectGC.
        /// </summary>
        bool _gps_connected = false;

        /// <summary>
        /// Every GPS feature gate in this class goes through this flag, except incrementEvent,
        /// which asks PlayGameServices.isSignedIn directly.
        /// </summary>
        bool GPSConnected()
        {
            return _gps_connected;
        }

        /// <summary>
        /// Unity runs this before the object is used. The handlers are attached before
        /// PlayGameServices.init and FacebookAndroid.init so that events raised during start-up are
        /// already routed here. authenticationFailedEvent gets the global _onGcFail, which clears
        /// the stored login hint for every failed login, including those started by initializeGC.
        /// </summary>
        private void Awake()
        {
            // revealAchievement
            GPGManager.revealAchievementFailedEvent += onRevealAchievementFailed;
            GPGManager.unlockAchievementFailedEvent += onUnlockAchievementFailed;
            GPGManager.incrementAchievementFailedEvent += onIncrementAchievementFailed;
            GPGManager.submitScoreFailedEvent += onSubmitScoreFailed;

            GPGManager.revealAchievementSucceededEvent += onRevealAchievementSuccess;
            GPGManager.unlockAchievementSucceededEvent += onUnlockAchievementSuccess;
            // The increment success event is routed to onUnlockAchievementSuccess, so increments
            // are logged with the unlock wording.
            GPGManager.incrementAchievementSucceededEvent += onUnlockAchievementSuccess;
            GPGManager.submitScoreSucceededEvent += onSubmitScoreSuccess;
            GPGManager.authenticationFailedEvent += _onGcFail;

            GPGManager.finishedSharingEvent += onSharingDone;

            GPGManager.allEventsLoadedEvent += onAllEventsLoaded;
            GPGManager.questListLauncherAcceptedQuestEvent += onQuestListLauncherAcceptedQuest;
            GPGManager.questClaimedRewardsForQuestMilestoneEvent += onQuestClaimedRewardsForQuestMilestoneEvent;
            GPGManager.questCompletedEvent += onQuestCompletedEvent;

            GPGMultiplayerManager.onInvitePlayersCompletedEvent += onInvitePlayersSuccess;

            // The OAuth client id is built by appending the googleusercontent suffix to the
            // configured Game Services id. The three booleans are passed through to the plugin
            // unchanged.
            PlayGameServices.init(GlobalConstants.GOOGLE_PLAY_GAME_SERVICES_ID + ".apps.googleusercontent.com", false, true, true);
            PlayGameServices.setToastSettings(GPGToastPlacement.Top);

            // Listen to the FB events
            FacebookManager.loginFailedEvent += onFbLoginFailedEvent;
            FacebookManager.graphRequestFailedEvent += onFbGraphRequestFailedEvent;
            FacebookManager.shareDialogFailedEvent += onShareOrMessagesFailedEvent;
            FacebookManager.shareDialogSucceededEvent += onShareOrMessageSuccessEvent;

            // Facebook is initialised last, after its failure and share-dialog handlers are in
            // place.
            FacebookAndroid.init(false);
        }


        public void issueAchievementChallenge(string id, string[] friends, string message)
        {

        }

        // Matchmaking
        public void findMatch()
        {
        }

        /// <summary>
        /// Restores existing sessions without prompting. If GPS is already signed in, the user is
        /// filled from the local player and the avatar, gifts are fetched and loadAllEvents is
        /// started. Otherwise, if an earlier GPS login succeeded, a silent login runs through
        /// initializeGC. A valid Facebook session is handled afterwards and overwrites name.
        /// Example: GPS name "A" and Facebook name "B" give a user named "B" with both gc_id and
        /// fb_id set. cb always receives a User, which may be empty.
        /// </summary>
        public IEnumerator onStartCheck(socApiOnStartCheck cb)
        {
            zalleZo.Debug(this, "onStartCheck");
            SocialAPI.User me = new SocialAPI.User();


            if (PlayGameServices.isSignedIn())
            {
                zalleZo.Debug(this, "GPS already connected");

                _gps_connected = true;

                GPGPlayerInfo user_data = (GPGPlayerInfo)PlayGameServices.getLocalPlayerInfo();
                me.gc_id = user_data.playerId;
                me.name = user_data.name;

                // The yield makes the avatar texture land in me.pic before the Facebook step and
                // the final callback.
                yield return StartCoroutine(fetchPicFromUrl(user_data.avatarUrl, delegate(Texture2D texture)
                {
                    me.pic = texture;
                }));

                fetchGPSGifts();

                //load1001 СОБЫТИЯ
                PlayGameServices.loadAllEvents();
            }
            else if (UserInfo.instance.had_successful_gc_login)
            {
                zalleZo.Debug(this, "Authenticating GPS");

                // The silent login replaces me with the user it delivers. initializeGC hands that
                // user over from a separate job after its own wait ends.
                yield return StartCoroutine(initializeGC(delegate(SocialAPI.User new_user)
                {
                    me = new_user;
                }, delegate(String message)
                {
                    zalleZo.Debug(this, "Failed to connect to GPS: " + message);
                }));
            }

            // Facebook profile
            if (FacebookAndroid.isSessionValid())
            {
                // The Prime31 Facebook graph client needs the Android session token before fetchMe
                // can query the profile. The token is also handed to executeSocialTokensAction.
                Prime31.Facebook.instance.accessToken = FacebookAndroid.getAccessToken();
                executeSocialTokensAction(Prime31.Facebook.instance.accessToken);

                yield return StartCoroutine(fetchMe(delegate (string error, object result)
                {
                    // A fetch error or a null result drops the token and logs out, so a stale
                    // session is not reused on the next start.
                    if(error != null)
                    {
                        zalleZo.Error(this, "Error fetching data from facebook: " + error);
                        Prime31.Facebook.instance.accessToken = null;
                        FacebookAndroid.logout();
                    }
                    else if (result == null)
                    {
                        zalleZo.Error(this, "Error fetching data from facebook: result is null ...");
                        Prime31.Facebook.instance.accessToken = null;
                        FacebookAndroid.logout();
                    }
                    else 
                    {
                        Utils.logObject(result);

                        // The result is expected to be a dictionary holding "id" and "name".
                        // Gender, birthday and a non-null profile_texture are copied only when
                        // present.
                        Dictionary<string, object> dict = result as Dictionary<string, object>;
                        me.fb_id = dict["id"] as string;
                        me.name = dict["name"] as string;
                        if (dict.ContainsKey("gender"))
                        {
                            me.gender = dict["gender"] as string;
                        }

                        if (dict.ContainsKey("birthday"))
                        {
                            me.birthday = dict["birthday"] as string;
                        }

                        if (dict.ContainsKey("profile_texture") && dict["profile_texture"] != null)
                        {
                            me.pic = dict["profile_texture"] as Texture2D;
                        }
                    }
                }));

                // App requests are processed only after the profile fetch, and only while the
                // session is valid.
                processFbAppRequests();
            }
            else
            {
                zalleZo.Debug(this, "Facebook not initialized");
            }

            // This runs on every path, including when neither service is connected, in which case
            // the User is left with default fields.
            cb(me);
        }

        /// <summary>
        /// If the flag already says connected, it builds the user from the local player and avatar,
        /// then calls cb from the image callback even when the texture failed to load. Otherwise it
        /// starts a silent login and yields each frame until the success or failure event fires.
        /// The local handlers detach both subscriptions so a second login does not fire them again.
        /// cb is not called on failure; onFail is called instead.
        /// </summary>
        public IEnumerator initializeGC(socApiUserInfoCallback cb, System.Action<string> onFail)
        {
            
            zalleZo.Debug(this, "Initializing GPS");
            if (GPSConnected())
            {
                zalleZo.Debug(this, "GPS already authenticated");

                _gps_connected = true;

                GPGPlayerInfo user_data = (GPGPlayerInfo)PlayGameServices.getLocalPlayerInfo();
                yield return StartCoroutine(WebUtils.fetchImageAtUrl(user_data.avatarUrl, delegate (Texture2D texture)
                {
                    if (texture == null)
                    {
                        zalleZo.Debug(this, "Error while loading profile image for user");
                    }

                    SocialAPI.User user = new SocialAPI.User();
                    user.gc_id = user_data.playerId;
                    user.name = user_data.name;
                    user.pic = texture;

                    // Records a successful login so that the next onStartCheck tries a silent
                    // login even if GPS is not signed in at that point.
                    UserInfo.instance.had_successful_gc_login = true;
                    fetchGPSGifts();

                    cb(user);
                }));
            }
            else
            {
                // The locals are declared first and assigned afterwards so that each lambda can
                // unsubscribe itself and its partner.
                System.Action<string> _onGc = null;
                System.Action<string> _onGcFailLocal = null;
                var wait = true;
                _onGc = (param) =>
                {
                    zalleZo.Debug(this, "_onGC");
                    wait = false;
                    GPGManager.authenticationSucceededEvent -= _onGc;
                    GPGManager.authenticationFailedEvent -= _onGcFailLocal;
                    _gps_connected = true;

                    UserInfo.instance.had_successful_gc_login = true;

                    // On success the user is built in a separate job. wait is cleared first, so
                    // this coroutine can end before cb receives the user.
                    Job.make(_onGcSuccess(param, cb), true);
                };

                _onGcFailLocal = (param) =>
                {
                    zalleZo.Debug(this, "_onGC fail");
                    wait = false;
                    GPGManager.authenticationFailedEvent -= _onGcFailLocal;
                    GPGManager.authenticationSucceededEvent -= _onGc;
                    _gps_connected = false;

                    onFail(param);
                };

                GPGManager.authenticationSucceededEvent += _onGc;
                GPGManager.authenticationFailedEvent += _onGcFailLocal;

                // Debug logging is turned on right before every silent login attempt made from
                // here.
                PlayGameServices.enableDebugLog(true);
                PlayGameServices.attemptSilentAuthentication();

                while (wait)
                {
                    yield return null;
                }
            }

        }

        /// <summary>
        /// Finishes a login that initializeGC started. It sets the flag again, fetches the avatar,
        /// then in the image callback builds the user, fetches gifts, starts loadAllEvents (which
        /// leads to the quest load) and finally calls cb. A missing avatar only logs, and pic is
        /// left null.
        /// </summary>
        private IEnumerator _onGcSuccess(string param, socApiUserInfoCallback cb)
        {
            zalleZo.Debug(this, "GPS authentication succeded, " + param);

            _gps_connected = true;

            GPGPlayerInfo user_data = (GPGPlayerInfo)PlayGameServices.getLocalPlayerInfo();
            yield return StartCoroutine(WebUtils.fetchImageAtUrl(user_data.avatarUrl, delegate (Texture2D texture)
            {
                if (texture == null)
                {
                    zalleZo.Debug(this, "Error while loading profile image for user");
                }

                SocialAPI.User user = new SocialAPI.User();
                user.gc_id = user_data.playerId;
                user.name = user_data.name;
                user.pic = texture;

                fetchGPSGifts();

                //load1001 Events
                PlayGameServices.loadAllEvents();

                cb(user);
            }));
        }

        /// <summary>
        /// Global failure handler attached in Awake. It fires alongside the local handler in
        /// initializeGC and clears the hint that makes onStartCheck retry a silent login.
        /// </summary>
        private void _onGcFail(string param)
        {
            UserInfo.instance.had_successful_gc_login = false;
            _gps_connected = false;
            zalleZo.Debug(this, "GPS authentication failed, " + param);
        }

        #endregion

        #region FACEBOOK CORE METHODS

        /// <summary>
        /// Clears cached permissions, then either reuses a valid session or asks
        /// authenticateFacebook to log in, and runs done in both cases. done drops the
        /// login-failure subscription, shares the token, fetches the profile and processes app
        /// requests. The coroutine ends at once, and results arrive later through cb or onFail.
        /// </summary>
        public IEnumerator initializeFB(bool requestPublishPermissions, socApiUserInfoCallback cb, System.Action<FxError> onFail)
        {
            zalleZo.Debug(this, "Initializing FB");
            ClearPermissionsCache();

            System.Action done = null;
            System.Action<P31Error> facebookLoginFailed = null;

            // Unsubscribes itself so one failed attempt reports once. It stays attached if login
            // succeeds, until done removes it.
            facebookLoginFailed = delegate (P31Error error)
            {
                FacebookManager.loginFailedEvent -= facebookLoginFailed;

				FxError fx_error = new FxError(error);
                zalleZo.Debug(this, "Facebook login failed: " + fx_error);
				onFail(fx_error);
            };

            done = delegate ()
            {
                zalleZo.Debug(this, "Facebook session opened");

                FacebookManager.loginFailedEvent -= facebookLoginFailed;
                executeSocialTokensAction(Prime31.Facebook.instance.accessToken);
                StartCoroutine(fetchMe(delegate (string error, object result)
                {
                    if (error != null)
                    {
						// A profile fetch error is turned into an FxError carrying only the
						// message, the session is cleared, and the caller gets onFail.
						FxError fx_error = new FxError();
						fx_error.message = error;
                        zalleZo.Error(this, fx_error.ToString());
                        Prime31.Facebook.instance.accessToken = null;
                        FacebookAndroid.logout();

						onFail(fx_error);
                    }
                    else
                    {
                        SocialAPI.User me = new SocialAPI.User();
                        Utils.logObject(result);

                        // Same field rules as onStartCheck. This path has no separate branch for a
                        // null result.
                        Dictionary<string, object> dict = result as Dictionary<string, object>;
                        me.fb_id = dict["id"] as string;
                        me.name = dict["name"] as string;
                        if (dict.ContainsKey("gender"))
                            me.gender = dict["gender"] as string;
                        if (dict.ContainsKey("birthday"))
                            me.birthday = dict["birthday"] as string;
                        if (dict.ContainsKey("profile_texture") && dict["profile_texture"] != null)
                            me.pic = dict["profile_texture"] as Texture2D;

                        cb(me);
                    }
                }));

                processFbAppRequests();
            };

            // Subscribing before authenticateFacebook ensures a failure raised during the login
            // flow reaches onFail.
            FacebookManager.loginFailedEvent += facebookLoginFailed;
            if (FacebookAndroid.isSessionValid())
            {
                Prime31.Facebook.instance.accessToken = FacebookAndroid.getAccessToken();
                done();
            }
            else
            {
                authenticateFacebook(requestPublishPermissions, delegate ()
                {
                    done();
                });
            }

            yield break;
        }

        /// <summary>
        /// On a device it asks the native activity for all users' info. No friend list is built
        /// here, and cb receives null immediately on every platform. Java-side exceptions are
        /// logged and not rethrown.
        /// </summary>
        public IEnumerator getFriendsGC(socApiGetFriends cb)
        {
            zalleZo.Debug(this, "Getting friends GPS");
            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxActivity"))
                    {
                        if (klass != null)
                        {
                            using (AndroidJavaObject activity = klass.GetStatic<AndroidJavaObject>("currentActivity"))
                            {
                                zalleZo.Debug(this, "Got instance");
                                if (activity != null)
                                {
                                    activity.Call("getAllUsersInfo");
                                }
                                else
                                {
                                    zalleZo.Error(new Exception("currentActivity is null!"));
                                }
                            }
                        }
                        else
                        {
                            zalleZo.Error(new Exception("klass is null!"));
                        }
                    }
                }
                catch (Exception e)
                {
                    zalleZo.Error(e);
                }
            }

            cb(null);

            yield break;
        }

        /// <summary>
        /// cb is only called when a Facebook session is valid. With no session the coroutine ends
        /// and cb is never invoked. The graph response is parsed in _onGetFriendsFB.
        /// </summary>
        public IEnumerator getFriendsFB(socApiGetFriends cb)
        {
            if (FacebookAndroid.isSessionValid())
            {
                Prime31.Facebook.instance.accessToken = FacebookAndroid.getAccessToken();
                zalleZo.Debug(this, "getFriendsFB  FacebookAndroid.getAccessToken() received");
                Prime31.Facebook.instance.graphRequest("/me/friends", HTTPVerb.GET, SocialAPI.FACEBOOK_PROFILE_PARAMS, delegate (string name, object result) { StartCoroutine(_onGetFriendsFB(name, result, cb)); });
            }

            yield break;
        }

        /// <summary>
        /// Walks result["data"] and builds one Friend per entry, with "installed" defaulting to
        /// false when absent. cb always runs with the list collected so far. Example: if the third
        /// entry throws (say a non-bool "installed"), the exception is logged and cb gets the first
        /// two friends. A null result gives an empty list.
        /// </summary>
        private IEnumerator _onGetFriendsFB(string name, object result, socApiGetFriends cb)
        {
            List<SocialAPI.Friend> friends = new List<SocialAPI.Friend>();
            try
            {
                if (result != null)
                {
                    zalleZo.Debug(this, "Friends: " + Json.encode(result));

                    IDictionary data = result as IDictionary;
                    if (data != null)
                    {
                        if (data.Contains("data"))
                        {
                            IList friends_array = data["data"] as IList;
                            if (friends_array != null)
                            {
                                foreach (IDictionary friend in friends_array)
                                {
                                    SocialAPI.Friend new_friend = new SocialAPI.Friend();
                                    new_friend.name = friend["name"] as string;
                                    new_friend.fb_id = friend["id"] as string;
                                    new_friend.installed = friend.Contains("installed") ? (bool)friend["installed"] : false;
                                    new_friend.pic_url = fetchPicUrlFromUserData(friend);
                                    zalleZo.Debug(this, "Adding friend: " + new_friend);
                                    friends.Add(new_friend);
                                }
                            }
                            else
                            {
                                zalleZo.Warn(this, "Friends array is malformed");
                            }
                        }
                        else
                        {
                            zalleZo.Warn(this, "Data is malformed");
                        }
                    }
                    else
                    {
                        zalleZo.Warn(this, "Data is null");
                    }
                }
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
            cb(friends);
            yield break;
        }

        #endregion

    #endregion
    #region CORE

    /// <summary>
    /// Facebook is checked first. It reloads existing achievements before posting the new one.
    /// Then, if GPS is connected, the quest config is searched for a per-platform id. Samsung and
    /// T-Store builds reuse the Android key, so on Samsung the key is "android_gc_id". A missing or
    /// empty id only logs.
    /// </summary>
    public IEnumerator postAchievement(string quest_id, Dictionary<string, object> quest_config)
    {


        // facebook
        if (FacebookAndroid.isSessionValid())
        {
            yield return StartCoroutine(fetchFbAchievements());

            postFbAchievement(quest_id, quest_config);

            
        }

        // play games
        if (GPSConnected())
        {
            Platforms currentPlatform = PlatformHelper.currentPlatform();
            if (currentPlatform == Platforms.samsung || currentPlatform == Platforms.tstore)
                currentPlatform = Platforms.android;

            string gc_key = currentPlatform + "_gc_id";
            string gc_id = quest_config.ContainsKey(gc_key) ? quest_config[gc_key].ToString() : null;

            if (string.IsNullOrEmpty(gc_id))
            {
                zalleZo.Debug(this, "Achievement " + quest_id + " does't have gc id at key " + gc_key + ". Not posting");
            }
            else
            {
                zalleZo.Debug(this, "Posting android achievement " + gc_id);
                // The second argument is passed unchanged to the plugin's unlock call.
                PlayGameServices.unlockAchievement(gc_id, true);
            }
        }
    }

    #endregion
    #region ACHIEVEMENTS

    /// <summary>
    /// Opens the native achievements screen only when the flag says connected. Otherwise it only
    /// logs.
    /// </summary>
    public IEnumerator showAchievementsGUI()
    {
        if (GPSConnected())
        {
            zalleZo.Debug(this, "Showing Android native achievements gui");
            PlayGameServices.showAchievements();
        }
        else
        {
            zalleZo.Debug(this, "Can't show achievement gui - GPS not connected");
        }

        yield return null;
    }

    #endregion
    #region LEADERBOARDS

    /// <summary>
    /// Same connection gate as the achievements screen, for the native leaderboard screen.
    /// </summary>
    public IEnumerator showLeaderboardsGUI()
    {
        if (GPSConnected())
        {
            zalleZo.Debug(this, "Showing Android native leaderboard gui");
            PlayGameServices.showLeaderboards();
        }
        else
        {
            zalleZo.Debug(this, "Can't show leaderboard gui - GPS not connected");
        }

        yield return null;
    }

    #endregion

    #region LEGACY
    /// <summary>
    /// The GPS score is submitted before the board name check. An enum value with no defined name
    /// still reaches Play Games but stops before the Facebook post, which uses the enum name as its
    /// board key.
    /// </summary>
    public IEnumerator postLeaderboardScore(SocialAPI.Leaderboards board, string leaderboard_id, long score)
    {
        if (GPSConnected())
        {
            Debug.Log("Reporting score " + score + " on leaderboard " + leaderboard_id);
            PlayGameServices.submitScore(leaderboard_id, score);
        }

        string board_name = Enum.GetName(board.GetType(), board);
        if (board_name == null)
        {
            zalleZo.Error(this, "Board name for enum " + board + " not found!");
            yield break;
        }

        if (FacebookAndroid.isSessionValid())
        {
            postFbLeaderboard(board_name, score);
        }

        yield return null;
    }
    #endregion

    #region EVENTS
    /// <summary>
    /// A null increment or an empty event id is dropped. Otherwise the increment is sent only while
    /// Play Games reports itself signed in, regardless of the cached flag.
    /// </summary>
    public void incrementEvent(string gpgs_event_id, int? inc)
    {
        zalleZo.Debug(this, string.Format("Posting diff {0} to event {1}", inc, gpgs_event_id));

        if (string.IsNullOrEmpty(gpgs_event_id) || inc == null)
        {
            zalleZo.Debug(this, "Invalid event. Not posting");
            return;
        }

        if (Prime31.PlayGameServices.isSignedIn())
        {
            Prime31.PlayGameServices.incrementEvent(gpgs_event_id, inc.Value);
        }
    }
    #endregion

    /// <summary>
    /// Signs out and clears both the flag and the saved login hint, so onStartCheck will not
    /// silently reconnect. done runs whether or not a connection existed.
    /// </summary>
    public IEnumerator disconnectGC(Action done)
    {
        if (GPSConnected())
        {
            zalleZo.Debug(this, "Disconnecting from GC");
            _gps_connected = false;
            PlayGameServices.signOut();

            UserInfo.instance.had_successful_gc_login = false;
        }

        done();
        yield return null;
    }

    /// <summary>
    /// Uses the FacebookCombo wrapper rather than FacebookAndroid. done always runs.
    /// </summary>
    public IEnumerator disconnectFB(Action done)
    {
        if (FacebookCombo.isSessionValid())
        {
            FacebookCombo.logout();
        }

        done();
        yield return null;
    }

    #region FRIENDS
    /// <summary>
    /// Shows the native app invite dialog for the configured app link.
    /// </summary>
    public IEnumerator fbInviteDialog()
    {
        zalleZo.Info(this, "FB app invite to: " + GlobalConstants.ShareStrings.FBApplink);
        FacebookAndroid.showAppInviteDialog(GlobalConstants.ShareStrings.FBApplink);

        yield return null;
    }

    public IEnumerator fbRequestShareReplay(string replay_ident)
    {
        yield break;
    }
    #endregion

    /// <summary>
    /// Public wrapper that exposes the base message-dialog check through the interface.
    /// </summary>
    public bool canPresentMessageDialog()
    {
        return canPresentMessageDlg();
    }

    #region FB SHARES EVENTS

    /// <summary>
    /// Builds the share parameters asynchronously through the base helper, then, in its callback,
    /// uses the messages flow when the base check allows it and the native share dialog otherwise.
    /// The parameter map must contain link, name, caption, description and picture, or the lookups
    /// throw.
    /// </summary>
    public IEnumerator fbShareReplay(string shareString, string replay_ident)
    {
        zalleZo.Debug(this, "Starting sharing replay on FB");
        _shareType = ShareType.Replay;

        fbWithShareReplayFbParam(shareString, replay_ident,
                                  (Dictionary<string, string> fb_param) =>
                                  {
                                      if (canPresentMessageDialog(fb_param["link"], fb_param["name"], fb_param["caption"], fb_param["description"], fb_param["picture"]))
                                      {
                                          shareWithMessages(fb_param["link"], fb_param["name"], fb_param["description"], fb_param["caption"], fb_param["picture"]);
                                      }
                                      else
                                      {
                                          // showFacebookShareDialog takes object values, so the
                                          // string map is copied into a new Dictionary<string,
                                          // object>.
                                          var copy = fb_param.ToDictionary(p => p.Key, p => (object)p.Value);
                                          FacebookAndroid.showFacebookShareDialog(copy);
                                      }
                                  }
                                );

        yield break;
    }

    /// <summary>
    /// Encrypts a small JSON object holding the replay id. The ciphertext is Base64-encoded, made
    /// URL-friendly and inserted into the Play share URL template. Once the protocol is ready, it
    /// opens either the native support dialog or the Play Games share dialog, depending on the
    /// feature flag. The coroutine returns before the dialog appears.
    /// </summary>
    public IEnumerator gcShareReplay(string shareString, string replay_ident)
    {
        zalleZo.Debug(this, "Starting sharing replay on GC");
        _shareType = ShareType.Replay;

        var param = new Dictionary<string, string>{
																{ "replay_ident", replay_ident }
															};

        ProtocolCipher.instance.waitForProtocolOrExecuteImmediately(() => 
                             {
                                 ProtocolCipher.instance.Encrypt(JsonWriter.Serialize(param),

                                                            (byte[] ciphertext) =>
                                                            {
                                                                var url = string.Format(GlobalConstants.ShareStrings.GPShareURL, CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext)));
                                                                // With the flag on, the share goes through
                                                                // fxShowShareDialog, which also needs the GPS flag
                                                                // set. With it off, the plugin dialog is called
                                                                // directly without that check.
                                                                if (Feature.FxSharing())
                                                                {
                                                                    fxShowShareDialog(String.Format(GlobalConstants.ShareStrings.GPlusShareReplay, shareString), url);
                                                                }
                                                                else
                                                                {
                                                                    PlayGameServices.showShareDialog(String.Format(GlobalConstants.ShareStrings.GPlusShareReplay, shareString), url);
                                                                }
                                                            });
                             });


        yield break;
    }

    /// <summary>
    /// Always uses the native Facebook share dialog with base-generated in-game options. It sets
    /// _shareType so that the success handler treats the result as an in-game share.
    /// </summary>
    public IEnumerator fbShareInGame()
    {
        zalleZo.Debug(this, "Starting sharing In Game");
        _shareType = ShareType.InGame;


        var fb_param = fbGenerateShareInGameDialogOpts();

        var copy = fb_param.ToDictionary(p => p.Key, p => (object)p.Value);
        FacebookAndroid.showFacebookShareDialog(copy);
        yield break;
    }

    /// <summary>
    /// Calls showShareDialog on the Java support singleton from instance(). It does nothing but log
    /// when the GPS flag is false. Java exceptions and null handles are logged, not thrown.
    /// </summary>
    private void fxShowShareDialog(string prefillText = null, string urlToShare = null)
    {
        if (GPSConnected())
        {
            try
            {
                using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                {
                    if (klass != null)
                    {
                        using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance"))
                        {
                            if (activity != null)
                            {
                                activity.Call("showShareDialog", prefillText, urlToShare);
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
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
        }
        else
        {
            zalleZo.Debug(this, "GPS is not connected");
        }
    }

    /// <summary>
    /// Shares the in-game description and URL through the native helper or the Play Games dialog,
    /// following the same feature flag as gcShareReplay.
    /// </summary>
    public IEnumerator gcShareInGame()
    {
        if (Feature.FxSharing()){
            fxShowShareDialog(GlobalConstants.ShareStrings.FBInGameDescription, GlobalConstants.ShareStrings.GPInGameURL);
        }
        else{
            PlayGameServices.showShareDialog(GlobalConstants.ShareStrings.FBInGameDescription, GlobalConstants.ShareStrings.GPInGameURL);
        }

        yield break;
    }


    #endregion
    #region EVENTS

    /// <summary>
    /// The achievement and score handlers below only log plugin results.
    /// </summary>
    void onRevealAchievementFailed(string achievementId, string error)
    {
        zalleZo.Debug(this, "Failed to reveal achievement " + achievementId + ", error: " + error);
    }
    void onUnlockAchievementFailed(string achievementId, string error)
    {
        zalleZo.Debug(this, "Failed to unlock achievement " + achievementId + ", error: " + error);
    }

    void onIncrementAchievementFailed(string achievementId, string error)
    {
        zalleZo.Debug(this, "Failed to increment achievement " + achievementId + ", error: " + error);
    }

    void onSubmitScoreFailed(string leaderboardId, string error)
    {
        zalleZo.Debug(this, "Failed to post score to " + leaderboardId + ", error: " + error);
    }

    void onRevealAchievementSuccess(string achievementId)
    {
        zalleZo.Debug(this, "Successfuly revealed achievement " + achievementId);
    }

    void onUnlockAchievementSuccess(string achievementId, bool newly)
    {
        zalleZo.Debug(this, "Successfuly unlocked achievement " + achievementId + ", newly: " + newly);
    }

    void onIncrementAchievementSuccess(string achievementId, bool newly)
    {
        zalleZo.Debug(this, "Successfuly incremented achievement " + achievementId + ", newly: " + newly);
    }

    /// <summary>
    /// Logs the leaderboard id and the plugin's result data in readable form.
    /// </summary>
    void onSubmitScoreSuccess(string leaderboard_id, Dictionary<string, object> _params)
    {
        zalleZo.Debug(this, "Successfuly posted score to leaderboard: " + leaderboard_id);
        zalleZo.Debug(this, "Data: " + LogUtils.ToPrettyString(_params));
    }

    /// <summary>
    /// Global login-failure handler. Besides the warning log, it leaves a Bugsnag breadcrumb that
    /// later crash reports carry.
    /// </summary>
    public void onFbLoginFailedEvent(P31Error error)
    {
		FxError fx_error = new FxError(error);
		zalleZo.Warn(this, "onFbLoginFailedEvent: " + fx_error);
        Bugsnag.leaveBreadcrumb("onFbLoginFailedEvent: " + fx_error);
    }

    public void onFbGraphRequestFailedEvent(P31Error error)
    {
        FxError fx_error = new FxError(error);
        zalleZo.Warn(this, "onFbGraphRequestFailedEvent: " + fx_error);
    }

    /// <summary>
    /// Forwards to the base processing only while a Facebook session is valid. Calls made inside
    /// this class reach this gated version.
    /// </summary>
    public void processFbAppRequests()
    {
        if (FacebookAndroid.isSessionValid())
            base.processFbAppRequests();
    }

    public IEnumerator gcShareGameDialog()
    {
        yield break;
    }

    public IEnumerator fbShareGameDialog()
    {
        yield break;
    }
    #endregion

    /// <summary>
    /// Handler for the multiplayer invite dialog. A successful invite records a count of one
    /// through SetGPSInvites, applied only if the action reports a change.
    /// </summary>
    public void onInvitePlayersSuccess(bool success)
    {
        if (success)
        {
            var gpg_invites_action = new SetGPSInvites
                                     (
                                         1
                                     );

            gpg_invites_action.ExecuteImmediatelyIfChanges();
        }
        else
        {
            zalleZo.Debug(this, "Invitaions done but no room has been created");
        }
    }

    #region FBONOR SHARING EVENTS
    /// <summary>
    /// A null or empty error means success. The in-game GPS share stat is sent and the shared flag
    /// is set through SetGCSharedInGame.
    /// </summary>
    public void onSharingDone(String error)
    {
        if (String.IsNullOrEmpty(error))
        {
            StatUtils.instance.sendGcShareInGame();
            SetGCSharedInGame GPGSSharedInGameAction = new SetGCSharedInGame();
            GPGSSharedInGameAction.ExecuteImmediatelyIfChanges();
        }
        else
        {
            zalleZo.Warn(this, "Error while showing share dialog: " + error);
        }
    }
    #endregion

    // progress
    public IEnumerator reportProgress(string achievementID, double progress)
    {
        yield break;
    }

    #region PERMISSIONS

    public bool fbHasPublishPermissions()
    {
        return hasPublishPermissions();
    }

    #endregion

    #region FX GIFTS
    /// <summary>
    /// Builds a payload with the user's unique id, the gift type and the current Unix time,
    /// serialises it to JSON, encrypts it and passes the Base64 ciphertext and description to the
    /// native sendGift. It only works while the GPS flag is set. The outer try only covers
    /// scheduling; the send itself runs later in the encryption callback.
    /// </summary>
    public void sendGPSGift(String type, String description)
    {
        Bugsnag.leaveBreadcrumb("sendGPSGift");
        if (GPSConnected())
        {
            try
            {
                using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                {
                    if (klass != null)
                    {
                        using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance"))
                        {
                            if (activity != null)
                            {
                                //LOAD DATA
                                Dictionary<string, string> dataForServer = new Dictionary<string, string>();
                                // The same uid, type and timestamp fields form the whole
                                // plaintext, so each gift carries its own send time.
                                dataForServer["uid"] = UserInfo.instance.uniqueIdentifier;
                                dataForServer["type"] = type;
                                dataForServer["sent_at"] = DateTimeUtils.GetCurrentUNIXTimestamp().ToString();

                                string payload_json = JsonWriter.Serialize(dataForServer);
                                //ENCODE
                                ProtocolCipher.instance.waitForProtocolOrExecuteImmediately(()=> {
                                    ProtocolCipher.instance.Encrypt(payload_json, (byte[] ciphertext) =>
                                    {

                                        // This call runs in a later callback, so it fetches its
                                        // own support instance rather than the one the using
                                        // block disposes.
                                        try
                                        {
                                            using (AndroidJavaClass gift_klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                                            using (AndroidJavaObject gift_activity = gift_klass.CallStatic<AndroidJavaObject>("instance"))
                                            {
                                                gift_activity.Call("sendGift", Convert.ToBase64String(ciphertext), description);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            zalleZo.Error(e);
                                        }
                                    });
                                });                                         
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
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
        }
        else
        {
            zalleZo.Debug(this, "GPS is not connected");
        }
    }



    /// <summary>
    /// Asks the native support singleton to fetch gifts. This is called after each GPS sign-in path
    /// and does nothing but log when the flag is false.
    /// </summary>
    public void fetchGPSGifts()
    {
        zalleZo.Debug(this, "fetchGPSGifts");
        Bugsnag.leaveBreadcrumb("fetchGPSGifts");

        if (GPSConnected())
        {
            try
            {
                using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                {
                    if (klass != null)
                    {
                        using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance"))
                        {
                            if (activity != null)
                            {
                                activity.Call("getGifts");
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
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
        }
        else
        {
            zalleZo.Debug(this, "GPS is not connected");
        }
    }

    #endregion
    #region SAVE_GAMES
    public void sendSaveGameToGooglePlay(string data, string game_name)
    {
    }

    public void saveReplayToSaveGameInGooglePlay(string defender_name, int fame_earned, int stars_earned, string replay_ident)
    {
    }
    #endregion

    #region INBOX

    /// <summary>
    /// Each event is logged, then the quest load starts. loadAllEvents on sign-in therefore also
    /// triggers a quest refresh.
    /// </summary>
    void onAllEventsLoaded(List<GPGEvent> events)
    {
        zalleZo.Debug(this, "All events loaded");

        foreach (var curent_event in events)
        {
            zalleZo.Debug(this, string.Format("count: {0}, eventDesc: {1}, eventId: {2}, imageUrl: {3}, name: {4}, visible: {5}",
                                            curent_event.count, curent_event.eventDescription, curent_event.eventId, curent_event.imageUrl, curent_event.name, curent_event.visible));
        }

        loadAllQuests();
    }

    /// <summary>
    /// Logs the accepted quest and records a quest-accepted stat.
    /// </summary>
    void onQuestListLauncherAcceptedQuest(GPGQuest quest)
    {
        zalleZo.Debug(this, "Quest accepted: " + quest.ToFxJson());
		StatUtils.instance.gpgs_quest_accepted(quest);
    }

    /// <summary>
    /// Runs when a milestone reward is claimed. When GPGS is disabled by config it returns without
    /// granting anything. Otherwise it sends a reward request carrying the milestone's reward data,
    /// plus the quest name and description when the quest is found, or empty strings when it is
    /// not. Execute returns an error text, and null or empty counts as success for the stats.
    /// </summary>
    void onQuestClaimedRewardsForQuestMilestoneEvent(GPGQuestMilestone milestone)
    {
		zalleZo.Internal(this, "Claimed reward for quest milestone: " + milestone.ToFxJson());

		if (ConfigConstants.enable_gpgs == 0)
		{
			zalleZo.Internal(this, "GPGS not enabled");
			return;
		}
		
        // Finds no quest if a milestone reward event arrives before allQuestsLoaded has ever filled
        // _all_quests, because the list stays null until a quest payload deserializes. Matching is
        // on the quest's current milestone id only, so a milestone that is no longer current finds
        // no quest.
        GPGQuest quest = _all_quests != null ? _all_quests.Find(q => q.currentMilestone.questMilestoneId == milestone.questMilestoneId) : null;
        GPGSQuestRewardRequest req = null;
 		if(quest == null) 
        {
           zalleZo.Error(this, "Can't find quest for completed milestone: " + milestone.questId);
		   req = new GPGSQuestRewardRequest(milestone.rewardData, string.Empty, string.Empty);
        }
        else
        {
            req = new GPGSQuestRewardRequest(milestone.rewardData, quest.name, quest.questDescription);
        }

        string serve_res = req.Execute();
        if(!string.IsNullOrEmpty(serve_res))
        {
            zalleZo.Error(this, "Error executing reward request action: " + serve_res);
            StatUtils.instance.gpgs_quest_milestone_reward_error(milestone);
        }
        else
        {
            StatUtils.instance.gpgs_quest_milestone_reward_successful(milestone);
        }
	}

    public class QuestRewardData
    {
		public string model_class;
		public string model_object;
		public string model_name;
		public int amount;
		public int id;
        public string sig;
        
    }

    /// <summary>
    /// Logs completion and records the quest-completed stat, without granting rewards.
    /// </summary>
    void onQuestCompletedEvent(GPGQuest quest)
    {
        zalleZo.Debug(this, "Quest completed: " + quest.ToFxJson());
		StatUtils.instance.gpgs_quest_completed(quest);
    }

    /// <summary>
    /// Asks the native support singleton to load quests, after the events load. It is skipped with
    /// a log message when the GPS flag is false.
    /// </summary>
    public void loadAllQuests()
    {
        zalleZo.Debug(this, "Loading quests");
        if (GPSConnected())
        {
            try
            {
                using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                {
                    if (klass != null)
                    {
                        using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance"))
                        {
                            if (activity != null)
                            {
                                activity.Call("loadQuests");
                            }
                            else
                            {
                                zalleZo.Error(new Exception("activity is null!"));
                            }
                        }
                    }
                    else
                    {
                        zalleZo.Error(new Exception("klass is null!"));
                    }
                }
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
        }
        else
        {
            zalleZo.Debug(this, "GPS is not connected");
        }
    }

    /// <summary>
    /// Parses the quest JSON and caches it when parsing yields an array. It then adds one inbox
    /// message for each quest that is accepted, finished or ready. A parse failure is logged, and
    /// the older cached list is still turned into messages.
    /// </summary>
    public void allQuestsLoaded(string json)
    {
        zalleZo.Debug(this, "Got all quests: " + json);

        GPGQuest[] all_quests = null;

        try
        {
            all_quests = JsonReader.Deserialize<GPGQuest[]>(json);
        }
        catch (Exception ex)
        {
            zalleZo.Error("SocialAPI_Impl_Android -> allQuestsLoaded", "Error during GPG quests deserialization. e.Message = " + ex.Message);
        }


        if (all_quests != null)
        {
            _all_quests = new List<GPGQuest>(all_quests);
        }

        long last_msg = 0;
        // The last processed inbox message time comes from player prefs. A missing or unparsable
        // value leaves last_msg at 0.
        if (PlayerPrefsManager.HasKey("inbox_last_msg"))
            Int64.TryParse(PlayerPrefsManager.GetString("inbox_last_msg"), out last_msg);

        if (_all_quests != null && _all_quests.Count > 0)
        {
            foreach (var quest in _all_quests)
            {
                // Ready
                if (quest.stateEnum == GPGQuestState.QUEST_ACCEPTED ||
                   quest.stateEnum == GPGQuestState.QUEST_FINISHED ||
                   quest.stateEnum == GPGQuestState.QUEST_READY)
                {
                    // Example: an expiration of 5000 with the current time 4400 gives seconds_left
                    // 600. The placeholder text receives the expiration timestamp itself, not
                    // seconds_left.
                    int quest_expiration_timestamp = DateTimeUtils.ConvertToTimestamp(quest.expirationTimestamp);
                    int seconds_left = quest_expiration_timestamp - DateTimeUtils.GetCurrentUNIXTimestamp();

                    zalleZo.Debug(this, string.Format("Adding quest {0}. seconds_left: {1}", quest.questId, seconds_left));
                    string seconds_left_txt = string.Format(GlobalConstants.FormInboxConstants.SecondsLeftAsPlaceholder, quest_expiration_timestamp);
                    zalleZo.Debug(this, "seconds_left_txt: " + seconds_left_txt);

                    string text = string.Format(GlobalConstants.FormInboxConstants.TimeLeftForQuest, seconds_left_txt);

                    // Accepted quests get the show label, and finished or ready quests get the
                    // accept label.
                    string button_text = quest.stateEnum == GPGQuestState.QUEST_ACCEPTED ? GlobalConstants.FormInboxConstants.FiQuestShow : GlobalConstants.FormInboxConstants.FiQuestAccept;

                    // Messages are flagged not to be removed and carry the quest id and the Google
                    // quest marker, so the client can route the button to the quest.
                    var message = new Dictionary<string, object>() {
                                                                { "inbox_params",
                                                                    new Dictionary<string, object>() {
                                                                        { "type", (int)InboxModelType.TYPE_BUTTON },
                                                                        { "show_button", true },
                                                                        { "button_color", (int)InboxModelColor.COLOR_BLUE },
                                                                        { "button_text", button_text },
                                                                        { "image_id", GlobalConstants.FormInboxConstants.IconId },
                                                                        { "text", text },
                                                                        { "title", quest.name },
                                                                        { "empty_timer_strings", true },
                                                                        { "questId", quest.questId },
                                                                        { GlobalConstants.FormInboxConstants.GoogleQuestKey, true }
                                                                    }
                                                                },
                                                                { "created_at", quest.startTimestamp },
                                                                { "apply_at", DateTimeUtils.ConvertToTimestamp(quest.startTimestamp) <= last_msg && seconds_left > 0? last_msg + 1 : DateTimeUtils.ConvertToTimestamp(quest.startTimestamp) },
                                                                { "priority", -1 },
                                                                { "dont_remove",  true},
                                                                { "object_id", (int)SubscriberInboxMessageObjectIdsCode.ID_POINTER_TOOLTIP_AREA_QUEST_FE },
                                                                { "object_code", (int)SubscriberInboxMessageObjectCodeCode.CODE_FE_TOOLTIP },
                                                                { "cmd",((int)ServerCommands.InvokeToolMethodNoParams).ToString() },
                                                                { "method",GlobalConstants.FormInboxConstants.ServerMethodName }
                                                              };

                    zalleZo.Debug(this, "Adding inbox message: " + LogUtils.ToPrettyString(message));

                    ClassSingleton<LibModel>.instance.AddInboxMessage(message, false, true);
                }
            }

            // The counter is refreshed only when the App singleton exists, so quests that load
            // before the app object is created do not touch it.
            if (MonoSingleton<App>.isInstantinated)
                App.instance.UpdateInboxCounter();
        }
    }

    /// <summary>
    /// Opens the native quest list and records a stat, but only when the GPS flag is set.
    /// </summary>
    public void showQuestsGUI()
    {
        if (GPSConnected())
        {
            zalleZo.Debug(this, "Showing Android native quests gui");
            PlayGameServices.showQuestList();
			StatUtils.instance.gpgs_quest_gui_opened();
        }
        else
        {
            zalleZo.Debug(this, "Can't show quests gui - GPS not connected");
        }
    }
    #endregion

    #region FB SHARE DIALOG EVENTS
    void onShareOrMessagesFailedEvent(P31Error error)
    {
        zalleZo.Debug(this, "onShareOrMessagesFailedEvent: " + error.ToString());
    }

    /// <summary>
    /// Each successful Facebook share or message bumps the message counter first. The link is then
    /// processed with the type set by the most recent share call.
    /// </summary>
    void onShareOrMessageSuccessEvent(string message)
    {
        zalleZo.Debug(this, "onShareOrMessageSuccessEvent: " + message);

        var inc_msg_counter_action = new IncrementFBMsgCounterAction();
        inc_msg_counter_action.Execute();


        processFbDialogLink(_shareType, message);
    }

    #endregion

    #region TWITTER
    /// <summary>
    /// The Twitter methods below forward to the base helpers, with Android login state read from
    /// TwitterCombo.
    /// </summary>
    public void initializeTwitter()
    {
        twitterInit();
    }

    public override bool twitterIsLoggedIn()
    {
        return TwitterCombo.isLoggedIn();
    }

    public void showTwitteLoginDialog(System.Action<string> cb)
    {
        showTwitterLoginDialog(cb);
    }

    public override void twitterShareReplay(string shareString, string replay_ident, Action<string> cb)
    {
        base.twitterShareReplay(shareString, replay_ident, cb);
    }

    #endregion

    #region FX INVITE

    /// <summary>
    /// Passes the invite fields to the native sendInvite in the same order. It requires the GPS
    /// flag, and errors are only logged.
    /// </summary>
    public void sendAndroidInvite(string title, string message, string deep_link_url, string image_url, string call_to_action_text)
    {
        if (GPSConnected())
        {
            try
            {
                using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                {
                    if (klass != null)
                    {
                        using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance"))
                        {
                            if (activity != null)
                            {
                                activity.Call("sendInvite", title, message, deep_link_url, image_url, call_to_action_text);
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
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
        }
        else
        {
            zalleZo.Debug(this, "GPS is not connected");
        }
    }

    /// <summary>
    /// Asks the native side to check for pending invites. It is gated and logged like the other
    /// support calls.
    /// </summary>
    public void checkAndroidInvites()
    {
        if (GPSConnected())
        {
            try
            {
                using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
                {
                    if (klass != null)
                    {
                        using (AndroidJavaObject activity = klass.CallStatic<AndroidJavaObject>("instance"))
                        {
                            if (activity != null)
                            {
                                activity.Call("checkAndroidInvites");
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
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
        }
        else
        {
            zalleZo.Debug(this, "GPS is not connected");
        }
    }

    /// <summary>
    /// Records the number of invited ids. Example: three ids give SetGPSInvites(3). A null or empty
    /// list records nothing.
    /// </summary>
    public void gotAndroidInvitaionsResult(List<string> ids)
    {
        zalleZo.Info(this, "Invited these ids: " + (ids != null ? string.Join(",", ids.ToArray()) : string.Empty));
        if (ids != null && ids.Count > 0)
        {
            var gpg_invites_action = new SetGPSInvites
                                     (
                                         ids.Count
                                     );

            gpg_invites_action.ExecuteImmediatelyIfChanges();
        }
        else
        {
            zalleZo.Debug(this, "Invitaions done but no room has been created");
        }
    }

    /// <summary>
    /// Incoming invite data is only logged here.
    /// </summary>
    public void gotIncomingInviteData(string id, string link)
    {
        zalleZo.Info(this, "Got invitaion data. Id: " + id + "; Link " + link);
    }

    #endregion

    /// <summary>
    /// The explicit interface implementation routes interface calls to the logFbEvent inherited
    /// from the base class.
    /// </summary>
    void SocialAPI_Impl_Interface.logFbEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters)
    {
        logFbEvent(eventName, valueToSum, parameters);
    }
}
