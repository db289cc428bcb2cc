/*
 * Holds the signed-in social user and one merged friend list, and hands platform work to an
 * implementation component that Awake always creates as SocialAPI_Android. Sign-in results arrive
 * through callbacks such as afterStartCheck, OnGcUserInfo and _onFbUserInfo. These merge the user,
 * set login flags, post the social status to the server, load friends and repost achievements.
 * Friend lists from the platforms are merged by ident; _bindFriends then posts their ids to
 * /bind_friends and marks the matching entries as bound. onStartCheck must have run before any
 * leaderboard score is posted, because postLeaderboardScore returns early until it has. Static
 * events report connections, failures, finished friend loads and account lists sent by the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Facebook.Unity;
using Pathfinding.Serialization.JsonFx;
using Prime31;
using UnityEngine;
using static GlobalConstants;

public class SocialAPI : MonoSingleton<SocialAPI> {
	/// <summary>
	/// Carries the data for sharing a replay. ToString leaves out share_any_squad and prints
	/// opponent_squad and its badge under different labels.
	/// </summary>
	public class ShareReplayParams {
		public string attacker_name;
		public string defender_name;
		public string replay_ident;
		public string opponent_squad;
		public SyncData.Badge opponent_squad_badge;
		public int percentage;
		public int stars;
		public int fame_count;
		public bool is_attack;
		public int damage_percent;
		public bool squad_war_replay;

		public bool share_any_squad;

		public override string ToString ()
		{
			return string.Format ("attacker_name: {0} defender_name: {1} replay_ident: {2} attacker_squad: {3} attacker_squad_badge: {4} percentage: {5} stars: {6} fame_count: {7} is_attack: {8} damage_percent: {9} squad_war_replay: {10}\n",  attacker_name, defender_name, replay_ident, opponent_squad, opponent_squad_badge, percentage, stars, fame_count, is_attack, damage_percent, squad_war_replay);
		}
		
	}
	
	/// <summary>
	/// Body that _sendSocialStatus serializes with JsonWriter and posts to /send_social_status.
	/// </summary>
	public class SendSocialStatusRequest {
		public Platforms platform;
		public string gc_id;
		public string fb_id;
		public string ios_adv_id;
		public string uid;
	}

	/// <summary>
	/// Body posted to /bind_friends: the local uid, the current platform, and the gc and fb ids of
	/// friends that _bindFriends did not skip.
	/// </summary>
	private class GetFriendsPacket {
		public string uid;
		public List<string> fb_ids;
		public List<string> gc_ids;
		public Platforms platform;
	}

	/// <summary>
	/// Reply of /send_social_status, read by _actionOnSendSocialResponse. An action of "true" means
	/// connected. An action of "list" means users holds either accounts to choose from or a single
	/// forced account to switch to.
	/// </summary>
	public class SendSocialStatusResponse {
		public string action;
		public UserData[] users;

		public override string ToString() {
			return string.Format ("[SendSocialStatusResponse: action={0},users={1}]", action, users);
		}

		/// <summary>
		/// One account in a "list" reply; force on a lone entry makes the app restart into that
		/// uid. It implements IScrollItemData so the array can feed a scroll list.
		/// </summary>
		public class UserData : IScrollItemData {
			public string uid;
			public string name;
			public string gc_id;
			public string fb_id;
			public int fame;
			public int level;
			public bool force;
			public bool fake_name;

			public override string ToString() {
				return string.Format ("[UserData: uid={0}, name={1}, gc_id={2}, fb_id={3}, fame={4}, level={5}, force={6}, fake_name={7}]", uid, name, gc_id, fb_id, fame, level, force, fake_name);
			}

			public string Name {
				get { return null; }
			}
		}
	}

	/// <summary>
	/// Reply of /bind_friends. Each record is matched back to local friends by gc_id and by fb_id,
	/// and favorite_squads replaces the whole FavouriteSquads contents.
	/// </summary>
	private class GetFriendsPacketResponse {
		public Rec[] records;
		public SquadInfo[] favorite_squads;

		public class Rec {
			public string uid;
			public int fame;
			public int old_fame;
			public int level;
			public string name;
			public string gc_id;
			public string fb_id;
			public string squad_name;
			public int squad_id;
			public int squad_lvl;
			public SyncData.Badge squad_badge;
		}

		public class SquadInfo {
			public int id;
			
			public SyncData.Badge badge;
			public string name;
			public int total_fame;
			public int min_fame;
			public int type;
			public int members_count;
			public int lvl;
		}
	}

	private enum GetFriendEnum {
		GC,
		FB
	}

	/// <summary>
	/// When true, onStartCheck returns at once, so no start check begins and _onStartCheckFired
	/// stays false, which also keeps postLeaderboardScore from posting.
	/// </summary>
	static public bool Testing = false;
	/// <summary>
	/// Query parameters naming the profile fields to request, including picture and installed.
	/// </summary>
	static public Dictionary<string, object> FACEBOOK_PROFILE_PARAMS = new Dictionary<string, object>{{"fields", "name,gender,birthday,locale,timezone,picture,installed"}};

	/// <summary>
	/// Invoked by RememberReplayAsShared with the replay ident after that ident is recorded in
	/// SharedInFbReplaysIdents.
	/// </summary>
	public CallbackS ReplaySharedInFb;
	public List<string> SharedInFbReplaysIdents = new List<string>();

	/// <summary>
	/// Starts empty. afterStartCheck replaces it as a whole, while mergeGC and mergeFB update it in
	/// place; SocialUser returns this same object.
	/// </summary>
	private SocialAPI.User _current_user = new SocialAPI.User ();
	/// <summary>
	/// Merged friend list from all platforms. Entries are added by _appendUniqFriends, AddFriend
	/// and android_GotGcFriends, filled in by the bind reply, and removed per platform by CleanUp.
	/// </summary>
	private List<SocialAPI.Friend> _friends = new List<SocialAPI.Friend>();

	private string _preferedUserId;

	/// <summary>
	/// Platform worker created in Awake. The delegating methods call it directly, and the Android
	/// callbacks cast it to SocialAPI_Android.
	/// </summary>
	private SocialAPI_Impl_Interface _socialAPIImpl;

	
	/// <summary>
	/// Account list from the last "list" reply that offered a choice, stored before
	/// accountListReceivedEvent is raised with it.
	/// </summary>
	[HideInInspector]
	public SocialAPI.SendSocialStatusResponse.UserData[] other_accounts;
	
	// ===========================================	
	// delegates
	// ===========================================
	#region delegates
	#region some gc internal events
	/// <summary>
	/// if OldAccountID mess done, there is a list of accounts to choose from instead of other work
	/// </summary>
	public static event Action<SendSocialStatusResponse.UserData[]> accountListReceivedEvent;
	#endregion

	#region FB Events
	/// <summary>
	/// User successfully connected to FB.
	/// </summary>
	public static event Action<SocialAPI.User> fbInitializedEvent;

	/// <summary>
	/// Failed to connect or got problems with user permission.
	/// </summary>
	public static event Action<FxError> fbFailEvent;

	/// <summary>
	/// All user friends from FB are got
	/// </summary>
	public static event Action fbFriendsGotEvent;
	#endregion

	#region GC Events
	/// <summary>
	/// User successfully connected to GC.
	/// </summary>
	public static event Action<SocialAPI.User> gcInitializedEvent;

	/// <summary>
	/// Failed to connect or got problems with user permission.
	/// </summary>
	public static event Action<string> gcFailEvent;

	/// <summary>
	/// All user friends from GC are got
	/// </summary>
	public static event Action gcFriendsGotEvent;
	#endregion
	#endregion
	
	/// <summary>
	/// One friend found on a platform. bind_attempted and IsBinded track the server bind done in
	/// _bindFriends, and avatar starts at -1.
	/// </summary>
	public class Friend {
		public string uid;
		public int fame;
		public int level;
		public string fb_id;
		public bool installed;
		public string gc_id;
		public string name;
		public bool bind_attempted;
		public bool IsBinded;
		public int old_fame;
		public int avatar = -1;

		public int squad_id;
		public SyncData.Badge squad_badge;
		public string squad_name;
		public int squad_lvl;
		
		public Texture2D pic_texture;
		public string pic_url;

		private string _ident;

		public override string ToString() {
			return string.Format ("<Friend> name: {0}, pic_texture: {1}, pic_url: {2}, fb_id: {3}, gc_id: {4}, installed: {5}, fame: {6}, old_fame: {7}, squad_id: {8}, squad_name: {9}", name, pic_texture != null, pic_url, fb_id, gc_id, installed, fame, old_fame, squad_id, squad_name);
		}

		/// <summary>
		/// Rebuilt on every read by joining fb_id then gc_id and skipping empty ones. For example,
		/// fb_id "12" with gc_id "G7" gives "12G7". A friend with neither id gives an empty string,
		/// which _appendUniqFriends rejects.
		/// </summary>
		public string ident
		{
			get
			{
				// Resetting the backing field first keeps repeated reads from piling ids onto the
				// previous result.
				_ident = string.Empty;

				if(!string.IsNullOrEmpty(fb_id))
				{
					_ident += fb_id;
				}

				if(!string.IsNullOrEmpty(gc_id))
				{
					_ident += gc_id;
				}

				return _ident;
			}
		}
	}
	
	/// <summary>
	/// The signed-in social identity. has_fb and has_gc only test whether the matching id is
	/// non-empty.
	/// </summary>
	public class User {
		public string fb_id;
		public string gc_id;
		public string gc_name = string.Empty;
		public string fb_name = string.Empty;

		public string gender = string.Empty;
		public string birthday = string.Empty;

		[Obsolete("This property is obsolete for setting user name.")]
		public string name;

		public Texture2D pic;

		public User() { }

		public override string ToString() {
			return string.Format ("<User> fb_id: {0}, gc_id: {1}, has pic: {2}", fb_id, gc_id, pic != null);
		}

		public bool has_fb() {
			return !string.IsNullOrEmpty(fb_id);
		}

		public bool has_gc() {
			return !string.IsNullOrEmpty(gc_id);
		}

		/// <summary>
		/// Copies the GC id, name and picture from a freshly signed-in user and mirrors the name
		/// into gc_name. fb_id and fb_name are left alone, so a user linked to both keeps both ids
		/// but only the latest name and picture.
		/// </summary>
		public void mergeGC(SocialAPI.User gc_user) {
			gc_id = gc_user.gc_id;
			name = gc_user.name;
			gc_name = name;
			pic = gc_user.pic;
		}

		/// <summary>
		/// Mirror of mergeGC for FB: copies fb_id, name and picture and sets fb_name, leaving the
		/// GC fields as they were.
		/// </summary>
		public void mergeFB(SocialAPI.User fb_user) {
			fb_id = fb_user.fb_id;
			name = fb_user.name;
			fb_name = name;
			pic = fb_user.pic;
		}
	}

	public SocialAPI.User SocialUser {
		get { return _current_user; }
	}

	public List<SocialAPI.Friend> friends {
		get { return _friends; }
	}

	public SocialAPI_Impl_Interface SocialAPIImpl {
		get { return _socialAPIImpl; }
	}
	
	/// <summary>
	/// Builds three test accounts from the local unique identifier, the last one equal to it, and
	/// raises accountListReceivedEvent with them. This lets the account chooser be exercised
	/// without a server reply.
	/// </summary>
	public void debug_FireAccountListReceivedEvent() {
		List<SendSocialStatusResponse.UserData> results = new List<SendSocialStatusResponse.UserData>();
		SendSocialStatusResponse.UserData rec;

		rec = new SendSocialStatusResponse.UserData();
		rec.uid = MonoSingleton<UserInfo>.@get.uniqueIdentifier + "2";
		rec.fb_id = MonoSingleton<UserInfo>.@get.uniqueIdentifier + "_fb";
		rec.name = "test_fb";
		rec.fame = 10;
		rec.level = 1;
		results.Add(rec);

		rec = new SendSocialStatusResponse.UserData();
		rec.uid = MonoSingleton<UserInfo>.@get.uniqueIdentifier + "1";
		rec.gc_id = MonoSingleton<UserInfo>.@get.uniqueIdentifier + "_fb";
		rec.name = "test_gc";
		rec.fame = 10;
		rec.level = 1;
		results.Add(rec);

		rec = new SendSocialStatusResponse.UserData();
		rec.uid = MonoSingleton<UserInfo>.@get.uniqueIdentifier;
		rec.name = "test_YOU";
		rec.fame = 10;
		rec.level = 1;
		results.Add(rec);

		accountListReceivedEvent.fire(results.ToArray());
	}
	
	/// <summary>
	/// Attaches the Android implementation to this GameObject. It has to exist before any
	/// delegating method runs, since those methods dereference _socialAPIImpl.
	/// </summary>
	void Awake() {
		_socialAPIImpl = gameObject.AddComponent<SocialAPI_Android>();
	}

	/// <summary>
	/// Runs the bind as a coroutine. cb is called once the request has finished, whether or not it
	/// failed, or at once when there is nothing to bind.
	/// </summary>
	public void bindFriends(Callback cb) {
		StartCoroutine(_bindFriends(cb));
	}

	/// <summary>
	/// Groups bound friends two per row for a scroll list. Unbound entries and any entry whose name
	/// equals the local user name are skipped, after the list has passed through Unique(). Five
	/// eligible friends give three PairOfFriends, and the last one has Friend2 null.
	/// </summary>
	public List<IScrollItemData> GetFriends()
	{
		List<IScrollItemData> res = new List<IScrollItemData>();
		PairOfFriends pair = null;

		foreach(Friend f in MonoSingleton<SocialAPI>.@get.friends.Unique())
		{
			if(f.IsBinded == false || f.name == MonoSingleton<UserInfo>.@get.userName)
				continue;

			// A new row starts when there is none yet or the current row already holds two
			// friends.
			if(pair == null || (pair.Friend1 != null && pair.Friend2 != null))
			{
				pair = new PairOfFriends();
				res.Add(pair);
			}

			if(pair.Friend1 == null)
			{
				pair.Friend1 = f;
			}
			else if(pair.Friend2 == null)
			{
				pair.Friend2 = f;
			}
		}

		return res;
	}
	
	private IEnumerator _bindFriends(Callback cb) {
		yield return null;

		GetFriendsPacket packet = new GetFriendsPacket ();
		packet.gc_ids = new List<string>();
		packet.fb_ids = new List<string>();
		packet.platform = PlatformHelper.currentPlatform();
		foreach (Friend friend in friends) {
			// A friend sent before but still unbound is skipped, so a refused id is not sent
			// again. Bound friends are resent each time so their data is refreshed.
			if (friend.bind_attempted && !friend.IsBinded)
				continue;
			
			if (!string.IsNullOrEmpty(friend.gc_id)) {
				friend.bind_attempted = true;
				packet.gc_ids.Add(friend.gc_id);
			}
			if (!string.IsNullOrEmpty(friend.fb_id)) {
				friend.bind_attempted = true;
				packet.fb_ids.Add(friend.fb_id);
			}
		}

		// With no ids and no pending favourite-squad refresh, no request is made, but cb still
		// runs so callers continue as usual.
		if(packet.fb_ids.Count == 0 && packet.gc_ids.Count == 0 && !ClassSingleton<FavouriteSquads>.@get.shouldRefresh) {
			zalleZo.Debug(this, "Nothing to bind");
			cb ();
			yield break;
		}

		packet.uid = MonoSingleton<UserInfo>.@get.uniqueIdentifier;
		
		string par = JsonWriter.Serialize (packet);
		zalleZo.Internal (this, "Requesting bind: " + par);
		yield return StartCoroutine (MonoSingleton<SyncQueue>.@get.requestRoute ("/bind_friends", par, (string response_error, string response_text) => {
			// The callback handles both outcomes. On error, friends and favourite squads stay as
			// they were, but the bound count is still pushed and cb still runs.
			if (!string.IsNullOrEmpty(response_error)) {
				zalleZo.Error(this, "Error while binding friends: " + response_error);
				
			}
			else {
				zalleZo.Internal(this, "Deserializing: " + response_text);
				var res = JsonReader.Deserialize<GetFriendsPacketResponse> (response_text);
				
				// A record carrying both ids updates the friend matched by gc_id and also the
				// friend matched by fb_id, and these can be two different entries.
				foreach (GetFriendsPacketResponse.Rec rec in res.records) {
					if (!string.IsNullOrEmpty(rec.gc_id))
						_addGcFriend(rec.gc_id, rec);
					if (!string.IsNullOrEmpty(rec.fb_id))
						_addFbFriend(rec.fb_id, rec);
				}

				// Favourite squads are cleared and rebuilt from each successful reply.
				// shouldRefresh is then reset, so a later bind with no ids can be skipped.
				ClassSingleton<FavouriteSquads>.@get.Clear();
				if (res.favorite_squads != null)
				{
					foreach (GetFriendsPacketResponse.SquadInfo s in res.favorite_squads)
						AddFavouriteSquad(s);
				}

				ClassSingleton<FavouriteSquads>.@get.shouldRefresh = false;
			}
			
			zalleZo.Debug(this, "New friends after binding: "+friends.ToPrettyString());
			(new SetBindedFriends(GetUniqUIDsFriendsCount())).ExecuteImmediatelyIfChanges();
			cb();
		}, false));
	}

	/// <summary>
	/// Copies a squad from the bind reply field by field into a SyncData.SquadInfo and adds it to
	/// FavouriteSquads.
	/// </summary>
	void AddFavouriteSquad(GetFriendsPacketResponse.SquadInfo squad)
	{
		SyncData.SquadInfo s = new SyncData.SquadInfo();
		s.id = squad.id;
		s.name = squad.name;
		s.min_fame = squad.min_fame;
		s.total_fame = squad.total_fame;
		s.type = squad.type;
		s.badge = squad.badge;
		s.members_count = squad.members_count;
		s.lvl = squad.lvl;
		ClassSingleton<FavouriteSquads>.@get.Add(s);
	}

	/// <summary>
	/// Adds a friend only when no entry has the same name. Names, not ids, decide duplicates here,
	/// so a second friend with an existing name is dropped.
	/// </summary>
	public void AddFriend(Friend friend)
	{
		if(friends == null)
			return;
		
		Friend f = _friends.Find(el => {return el.name == friend.name;});
		
		if(f == null)
		{
			friends.Add(friend);
		}
	}

	/// <summary>
	/// Removes at most one entry with the given name, scanning from the end so the most recently
	/// added match is the one removed.
	/// </summary>
	public void RemoveFriendByName(string name)
	{
		if(friends == null)
			return;
		
		for(int i = friends.Count - 1;i >= 0;i--)
		{
			if(friends[i].name == name)
			{
				friends.RemoveAt(i);
				break;
			}
		}
	}
				
	/// <summary>
	/// Counts bound friends by distinct name, so one person listed once per platform under the same
	/// name counts once. For example, bound entries named A, A and B give 2.
	/// </summary>
	private int GetUniqUIDsFriendsCount()
	{
		List<string> uids = new List<string>();
		foreach(SocialAPI.Friend f in friends)
		{
			if(f.IsBinded && !uids.Contains(f.name))
				uids.Add(f.name);
		}
		
		return uids.Count;
	}
	
	/// <summary>
	/// Counts bound entries that have a non-empty name; entries sharing a name are each counted.
	/// </summary>
	private int binded_friends_cnt() {
		int cnt = 0;
		foreach (Friend f in friends) {
			if (f.IsBinded && !string.IsNullOrEmpty(f.name))
				cnt++;
		}
		
		return cnt;
	}
	
	/// <summary>
	/// Updates the first friend whose gc_id matches with the server record and marks it bound, then
	/// returns true. Records without a name never match, so their friends stay unbound and the
	/// method returns false.
	/// </summary>
	private bool _addGcFriend(string gc_id, SocialAPI.GetFriendsPacketResponse.Rec rec) {
		foreach (Friend friend in _friends) {
			if (friend.gc_id == gc_id && !string.IsNullOrEmpty(rec.name)) {
				friend.fame = rec.fame;
				friend.old_fame = rec.old_fame;
				friend.level = rec.level;
				friend.name = rec.name;
				friend.squad_badge = rec.squad_badge;
				friend.squad_name = rec.squad_name;
				friend.squad_id = rec.squad_id;
				friend.squad_lvl = rec.squad_lvl;
				friend.IsBinded = true;
				
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Same as _addGcFriend, but the match is made on fb_id.
	/// </summary>
	private bool _addFbFriend(string fb_id, SocialAPI.GetFriendsPacketResponse.Rec rec) {
		foreach (Friend friend in _friends) {
			if (friend.fb_id == fb_id && !string.IsNullOrEmpty(rec.name)) {
				friend.fame = rec.fame;
				friend.old_fame = rec.old_fame;
				friend.level = rec.level;
				friend.name = rec.name;
				friend.squad_badge = rec.squad_badge;
				friend.squad_name = rec.squad_name;
				friend.squad_id = rec.squad_id;
				friend.squad_lvl = rec.squad_lvl;
				friend.IsBinded = true;
				
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns a cached texture at once. Otherwise it downloads pic_url at the requested size
	/// through TextureDownloadManager, or reports null when there is no URL. The downloaded texture
	/// is not stored on the friend here.
	/// </summary>
	public void getFriendPic(Friend friend, int width, int height, Action<Texture2D> cb) {
		if (friend.pic_texture != null) {
			cb(friend.pic_texture);
			return;
		}
		if (!string.IsNullOrEmpty(friend.pic_url)) {
            TextureDownloadManager.DownloadElement el = new TextureDownloadManager.DownloadElement();
            el.url = friend.pic_url;
            el.newWidth = width;
            el.newHeight = height;

            MonoSingleton<TextureDownloadManager>.@get.Load(el, cb);
		}
		else {
			cb(null);
		}
	}

	/// <summary>
	/// Set once the start check has been requested. It blocks repeated start checks and gates
	/// leaderboard posting, and it is cleared when the server forces a switch to another uid.
	/// </summary>
	private bool _onStartCheckFired;
	/// <summary>
	/// Starts the implementation's start check only while the flag is false. The flag is set
	/// afterwards in every non-testing call, so later calls only log.
	/// </summary>
	public void onStartCheck() {
		if (Testing) {
			zalleZo.Debug (this, "Do not initializing Social Api because in testing mode");
			return;
		}

		zalleZo.Debug (this, "Firing onStartCheck: " + _onStartCheckFired);
		if (!_onStartCheckFired) {
			StartCoroutine(_socialAPIImpl.onStartCheck (afterStartCheck));
		}
		_onStartCheckFired = true;
	}
    
    /// <summary>
    /// Handles the start check result. When an id is present, that user becomes the current user
    /// and the social status is posted. A GC id also reposts leaderboards, loads GC friends and
    /// sets the GC login flag. An FB id loads FB friends and sets the FB flag. Achievements are
    /// then reposted. Gender and birthday are sent in every case.
    /// </summary>
    private void afterStartCheck(User user) {
        bool is_initialize_gpgs = false;
        if (user.gc_id != null || user.fb_id != null) {
            zalleZo.Debug (this, "afterStart got: " + user);
            _current_user = user;

            is_initialize_gpgs = true;

            StartCoroutine (_sendSocialStatus ());
            
            if (null != user.gc_id) {
                repostAllLeaderboards ();
                getFriendsGC ();
                _executeSetGCAction (user.gc_id);
            }
            if (user.fb_id != null) {
                getFriendsFB();
                
                // Turns the id into a flag: a non-empty fb_id gives 1 and an empty one gives 0.
                int fb_id = string.IsNullOrEmpty(user.fb_id) ?  0 : 1;
                ExecuteFBLogin(fb_id);
            }
            
            repostAllAchivements();
            MonoSingleton<App>.@get.setBugsnagData(true);
        } else {
            zalleZo.Debug (this, "afterStart got nothing");
        }
        
        MonoSingleton<StatUtils>.@get.sendGenderAndBirthday(user);
        // On iPhone with no social id, the social status is still posted once per install so an
        // IDFA can reach the server. The prefs key stops this from repeating on later launches.
        if (PlatformHelper.currentPlatform () == Platforms.iphone && !is_initialize_gpgs && !hadAlreadyConnectedIDFA()) {
            zalleZo.Debug(this, "Force sending IDFA");
            setAlreadyConnectedIDFA();

            StartCoroutine(_sendSocialStatus());
        }
    }

    /// <summary>
    /// Only the presence of this prefs key matters; its stored value is never read.
    /// </summary>
    private static string ALREADY_CONNECTED_IDFA_PREFS_KEY = "_already_connected_idfa";
    private bool hadAlreadyConnectedIDFA() {
        return PlayerPrefsManager.HasKey(ALREADY_CONNECTED_IDFA_PREFS_KEY);
    }

    private void setAlreadyConnectedIDFA() {
        PlayerPrefsManager.SetInt(ALREADY_CONNECTED_IDFA_PREFS_KEY, 1);
    }

    /// <summary>
    /// Posts each stat from the user's world data to its leaderboard. postLeaderboardScore drops
    /// values of zero or less and does nothing before the start check.
    /// </summary>
    public void repostAllLeaderboards ()
    {
        postLeaderboardScore(SocialAPI.Leaderboards.fame, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "fame"));
        postLeaderboardScore(SocialAPI.Leaderboards.pvp_wins, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "win_attacks"));
        postLeaderboardScore(SocialAPI.Leaderboards.defense_wins, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "win_defends"));
        postLeaderboardScore(SocialAPI.Leaderboards.minerals_steal, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "win_minerals"));
        postLeaderboardScore(SocialAPI.Leaderboards.uranium_steal, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "win_uranium"));
        postLeaderboardScore(SocialAPI.Leaderboards.cc_destroyed_in_pvp, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "destroyed_40100"));
        postLeaderboardScore(SocialAPI.Leaderboards.units_donated_to_squad, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "total_donated_units"));
	    postLeaderboardScore(SocialAPI.Leaderboards.hero_kill, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "destroyed_heroes"));
	    postLeaderboardScore(SocialAPI.Leaderboards.ore_steal, ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "stats", "win_gold_ore"));
    }
    
    /// <summary>
    /// Starts GC sign-in; the outcome arrives at OnGcUserInfo or _onGcFail.
    /// </summary>
    public void initializeGC() {
        zalleZo.Debug (this, "initializeGC");
        StartCoroutine (_socialAPIImpl.initializeGC(OnGcUserInfo, _onGcFail));
	    Bugsnag.leaveBreadcrumb("Connecting to GC");
    }

	public void FindMatch()
	{
		_socialAPIImpl.findMatch();
	}
    
    private void _onGcFail(string message) {
        zalleZo.Debug (this, "_onGCFail: " + message);
        gcFailEvent.fire(message);
        // The status is posted even after a GC failure, so an existing FB id or IDFA still reaches
        // the server.
        StartCoroutine (_sendSocialStatus ());
	    Bugsnag.leaveBreadcrumb("GC connection failed: error = "+message);
    }
    
    /// <summary>
    /// Merges the GC identity into the current user, sets the GC login flag and raises
    /// gcInitializedEvent with the merged user. It then posts the status, loads GC friends and
    /// reposts achievements.
    /// </summary>
    public void OnGcUserInfo(SocialAPI.User user) {
        zalleZo.Debug (this, "_onGcUserInfo: " + user);
        _current_user.mergeGC (user);
        _executeSetGCAction (user.gc_id);
        gcInitializedEvent.fire (_current_user);
        StartCoroutine (_sendSocialStatus ());
        
        getFriendsGC ();
        repostAllAchivements();
	    Bugsnag.leaveBreadcrumb("GC connection success: gc_id = " + user.gc_id);
    }
	
	/// <summary>
	/// Runs FB sign-in as a Job; the outcome arrives at _onFbUserInfo or _onFbFail.
	/// </summary>
	public void initializeFacebook(bool requestPublishPermissions) {
		Job.make(_socialAPIImpl.initializeFB(requestPublishPermissions, _onFbUserInfo, _onFbFail), true);
		Bugsnag.leaveBreadcrumb("Connecting to facebook");
	}

	public bool fbHasPublishPermissions() {
		return _socialAPIImpl.fbHasPublishPermissions();
	}

	/// <summary>
	/// After the implementation disconnects, clears fb_id, sets the FB login flag to 0 and drops
	/// every friend that has an fb_id, then calls cb.
	/// </summary>
	public void DisconnectFB(Action cb) {
		Job.make(_socialAPIImpl.disconnectFB(() => {
			zalleZo.Debug(this, "Disconnected from fb");
			_current_user.fb_id = string.Empty;
			ExecuteFBLogin(0);
			CleanUp(true);
			cb();
		}), true);
	}

	public void logFbEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters = null) {
		_socialAPIImpl.logFbEvent(eventName, valueToSum, parameters);
	}

	/// <summary>
	/// Removes friends that carry an id of the given platform. A friend with both ids is removed by
	/// either disconnect.
	/// </summary>
	private void CleanUp(bool fb)
	{
		zalleZo.Debug(this, "[SocialAPI] CleanUP");

		if(fb)
		{
			_friends.RemoveAll((Friend el) => {return !string.IsNullOrEmpty(el.fb_id);});
		}
		else
		{
			_friends.RemoveAll((Friend el) => {return !string.IsNullOrEmpty(el.gc_id);});
		}
	}

	/// <summary>
	/// Sets the GC login flag to 1 for a non-empty id and to 0 otherwise. It uses SetGPSLogin on
	/// Android and SetGCLogin on iPhone; other platforms send nothing.
	/// </summary>
	void _executeSetGCAction(string gc_id_str) {

        // While LibModel exists and a defence is being streamed, no login action is sent.
        if (LibModel.isInstantinated && ClassSingleton<LibModel>.@get.IsStreamingDefence())
        {
            return;
        }

		int gc_id = string.IsNullOrEmpty(gc_id_str) ? 0 : 1;
		if (UnityEngine.Application.platform == RuntimePlatform.Android) {
			SetGPSLogin set_id = new SetGPSLogin(gc_id);
	        set_id.ExecuteImmediatelyIfChanges();			
		} else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
			SetGCLogin set_id = new SetGCLogin (gc_id);
			set_id.ExecuteImmediatelyIfChanges ();
		}
	}

	/// <summary>
	/// After the implementation disconnects, clears gc_id, sets the GC login flag to 0 and drops
	/// every friend that has a gc_id, then calls cb.
	/// </summary>
	public void DisconnectGC(Action cb) {
		Job.make(_socialAPIImpl.disconnectGC(() => {
			zalleZo.Debug(this, "Disconnected from gc");
			_current_user.gc_id = string.Empty;
	        _executeSetGCAction (string.Empty);
			CleanUp(false);
			cb();
        }), true);
	}

    /// <summary>
    /// Unlike OnGcUserInfo, this raises fbInitializedEvent with the incoming user rather than the
    /// merged _current_user.
    /// </summary>
    private void _onFbUserInfo(SocialAPI.User user) {
        zalleZo.Debug (this, "_onFbUserInfo: " + user);
        _current_user.mergeFB (user);
        int fb_id = string.IsNullOrEmpty (user.fb_id) ? 0 : 1;
        ExecuteFBLogin(fb_id);
        fbInitializedEvent.fire (user);
        StartCoroutine (_sendSocialStatus ());
        
        getFriendsFB ();
	    repostAllAchivements();
        
        MonoSingleton<StatUtils>.@get.sendGenderAndBirthday(user);
        Bugsnag.leaveBreadcrumb("Facebook connection success: fb_id = " + user.fb_id);
    }

    /// <summary>
    /// Sends SetFBLogin with the given 1 or 0, except while a defence is being streamed.
    /// </summary>
    private static void ExecuteFBLogin(int fb_id) {

        if (LibModel.isInstantinated && ClassSingleton<LibModel>.@get.IsStreamingDefence())
        {
            return;
        }

        SetFBLogin set_id = new SetFBLogin (fb_id);
        set_id.ExecuteImmediatelyIfChanges ();
    }
    
    private void _onFbFail(FxError error) {
        zalleZo.Debug (this, "_onFbFail: " + error);
        fbFailEvent.fire (error);
        Bugsnag.leaveBreadcrumb("Facebook connection failed: error = "+error);
    }
    
    // ===========================================
    // get friends
    // ===========================================
    private void getFriendsFB() {
        zalleZo.Internal (this, "Loading friends from FB");
        StartCoroutine(_socialAPIImpl.getFriendsFB(_onFbFriends));
    }

    /// <summary>
    /// Appends only friends whose ident is non-empty and not yet present. The idents of existing
    /// friends are gathered once, before the new friends are checked.
    /// </summary>
    void _appendUniqFriends (List<Friend> new_friends)
    {
        List<string> uids = new List<string>();

        foreach(Friend f in _friends)
        {
            uids.Add(f.ident);
        }

        foreach(Friend new_friend in new_friends)
        {
            if (string.IsNullOrEmpty(new_friend.ident))
            {
                zalleZo.Warn(this, "_appendUniqFriends -> new_friend.ident is empty !!!");
                continue;
            }

            if (uids.IndexOf(new_friend.ident) == -1)
            {
                _friends.Add(new_friend);
            }
            else
            {
                zalleZo.Internal(this, string.Format("Not appending friend fb:{0},gc:{1},name:{2} because his ident {3} already used (he already in)", new_friend.fb_id, new_friend.gc_id, new_friend.name, new_friend.ident));
            }
        }
    }

	/// <summary>
	/// Returns true only when no existing friend matches on fb_id, gc_id or name. One equal field
	/// is enough, and null equals null, so two friends both lacking an fb_id count as matching.
	/// </summary>
	bool IsItNewFriend(Friend f)
	{
        return _friends.FindAll(el => { return el.fb_id == f.fb_id || el.gc_id == f.gc_id || el.name == f.name; }).Count == 0;
    }

    /// <summary>
    /// fbFriendsGotEvent fires even for a null list, so listeners learn that the load has ended.
    /// </summary>
    private void _onFbFriends(List<Friend> new_friends) {
	    if (new_friends != null) {
		    zalleZo.Internal (this, "Received friends from FB " + new_friends.ToPrettyString ());
		    _appendUniqFriends (new_friends);
		    
		    zalleZo.Internal (this, "All friends now: " + (new_friends).ToPrettyString ());
	    } else {
		    zalleZo.Internal (this, "No new friends for fb");
	    }
	    fbFriendsGotEvent.fire ();
    }

    private void getFriendsGC() {
        zalleZo.Debug (this, "Loading friends from GC");
        StartCoroutine(_socialAPIImpl.getFriendsGC(_onGcFriends));
    }

    /// <summary>
    /// gcFriendsGotEvent fires even for a null list, so listeners learn that the load has ended.
    /// </summary>
    private void _onGcFriends(List<Friend> new_friends) {
        if (new_friends != null) {
            zalleZo.Internal (this, "Received friends from GC " + new_friends.ToPrettyString ());
            _appendUniqFriends (new_friends);
	    
	        zalleZo.Internal (this, "All friends now friends: " + friends.ToPrettyString ());
        } else {
            zalleZo.Debug(this, "No new friends for gc");
        }

		gcFriendsGotEvent.fire ();
	}
	// ===========================================
	// achievements and leaderboards
	// ==========================================
	public void post_achievement(string quest_id) {
		// Looks up the quest config by numeric id and forwards only achievement and GP_win quests
		// to the implementation. A non-numeric quest_id makes int.Parse throw, while a missing
		// config or type only logs.
		zalleZo.Debug (this, "Posting achievement: " + quest_id);
		
		Dictionary<string, object> quest = LibProcessor.GetConfigQuestByCode(int.Parse(quest_id));
		
		if (quest == null) {
			zalleZo.Warn(this, "No config for quest: " + quest_id);
			return;
		}
		
		if (!quest.ContainsKey("type")) {
			zalleZo.Warn(this, "Quest without a type! ID: "+quest_id);
			return;
		}
		
		QuestType quest_type;
		if (!EnumUtils.TryParse(quest["type"].ToString(), out quest_type) || (quest_type != QuestType.achievement && quest_type != QuestType.GP_win)) {
			zalleZo.Debug (this, "Not sending quest " + quest_id + " of type " + quest["type"].ToString());
			return;
		}

		StartCoroutine (_socialAPIImpl.postAchievement (quest_id, quest));
	}
	
	public void repostAllAchivements() {
		Job.make(_repostAllAchievements(), true);
	}
	
	/// <summary>
	/// Copies the world's quests first, so the loop runs over a fixed snapshot across the waits.
	/// Each quest whose status equals 2 is posted, with 0.1 seconds between posts.
	/// </summary>
	private IEnumerator _repostAllAchievements() {
		Dictionary<string, object> activeQuests = new Dictionary<string, object>();
		if (ClassSingleton<LibModel>.@get.world.ContainsKey("quests")) {
			foreach (KeyValuePair<string, object> pair in (ClassSingleton<LibModel>.@get.world["quests"] as Dictionary<string, object>))
				activeQuests.Add(pair.Key, pair.Value);
		} else {
			zalleZo.Debug(this, "No active quests. Doing nothing");
			yield break;
		}
		
		foreach (KeyValuePair<string, object> quest in activeQuests) {
			Dictionary<string, object> questDetails = quest.Value as Dictionary<string, object>;
			if (questDetails.ContainsKey("status") && (int)questDetails["status"] == 2) {
				post_achievement(quest.Key);
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	public void showAchievementGUI() {
		zalleZo.Debug (this, "Showing achievements gui");
		StartCoroutine (_socialAPIImpl.showAchievementsGUI ());
	}

	public void showLeaderboardGUI() {
		zalleZo.Debug (this, "Showing leaderboards gui");
		StartCoroutine (_socialAPIImpl.showLeaderboardsGUI ());
	}

	/// <summary>
	/// Values start at 1, so pvp_wins is 2 and ore_steal is 9. The member name, not its value, is
	/// used to look up the leaderboard config.
	/// </summary>
	public enum Leaderboards {
		fame = 1,
		pvp_wins,
		defense_wins,
		minerals_steal,
		uranium_steal,
		units_donated_to_squad,
		cc_destroyed_in_pvp,
		hero_kill,
		ore_steal
	}

	/// <summary>
	/// Posts only after the start check, for a named board and a positive score, and only when the
	/// board's config holds a non-empty id under the current platform's name. Each failed step logs
	/// and stops.
	/// </summary>
	public void postLeaderboardScore(Leaderboards board, long score) {
		if (!_onStartCheckFired) return;
		string boardName = Enum.GetName (typeof(Leaderboards), board);
		if (boardName == null) {
			zalleZo.Error(this, "Board name for enum " + board + " not found!");
			return;
		}
		if (score <= 0) {
			zalleZo.Debug(this, "Not posting <=0 score (" + score + ") for board " + boardName);
			return;
		}

		Dictionary<string, object> leaderboard = LibProcessor.GetConfigLeaderboardByName(boardName);
		if (leaderboard == null) {
			zalleZo.Debug (this, "leaderboard not found: " + boardName);
			return;
		}
		// The config maps platform names to board ids, so one board can have a separate id on each
		// platform.
		string leaderboardId = leaderboard.ContainsKey(PlatformHelper.currentPlatform().ToString() ) ? leaderboard[PlatformHelper.currentPlatform().ToString()] as string : null;
		if (!string.IsNullOrEmpty(leaderboardId)) {
			zalleZo.Debug (this, "Posting score " + score + " to leaderboard " + board + ", id: " + leaderboardId);
			StartCoroutine(_socialAPIImpl.postLeaderboardScore(board, leaderboardId, score));
		} else {
			zalleZo.Warn(this, "No leaderboard '"+board+"' found for platform '"+PlatformHelper.currentPlatform()+"'");
		}
	}

	/// <summary>
	/// Skips admin sessions and users with no GC id, FB id or IDFA. Otherwise it posts the
	/// platform, ids and uid, and passes a successful reply to _actionOnSendSocialResponse; errors
	/// are only logged.
	/// </summary>
	private IEnumerator _sendSocialStatus() {

        if (!string.IsNullOrEmpty(MonoSingleton<UserInfo>.@get.admin_id))
        {
	        zalleZo.Warn(this, "Not sending social status because of admin_id");
            yield break;
        }

		if (string.IsNullOrEmpty(_current_user.gc_id) && string.IsNullOrEmpty(_current_user.fb_id) && string.IsNullOrEmpty(UIDHelper.IDFA)) {
			zalleZo.Debug(this, "No gc or fb id or idfa for _sendSocialStatus!");
			yield break;
		}
		
		SendSocialStatusRequest send_social_status_request = new SendSocialStatusRequest();
		send_social_status_request.platform = PlatformHelper.currentPlatform();
		send_social_status_request.gc_id = _current_user.gc_id;
		send_social_status_request.fb_id = _current_user.fb_id;
		send_social_status_request.uid = MonoSingleton<UserInfo>.@get.uniqueIdentifier;

        string json = JsonWriter.Serialize(send_social_status_request);
		zalleZo.Internal (this, "Sending social status for user: " + _current_user + "\n" + json.prettyPrint());

		yield return StartCoroutine(MonoSingleton<SyncQueue>.@get.requestRoute ("/send_social_status", 
		                                           json, 
		                                           (string response_error, string response_text) => {
			if (string.IsNullOrEmpty(response_error)) {
				zalleZo.Internal (this, "WWW Response:\n" + response_text);
				var response = JsonReader.Deserialize<SendSocialStatusResponse>(response_text);
				_actionOnSendSocialResponse(response);
			} else {
				zalleZo.Error (this, "Error while checking GC: " + response_error +";"+response_text);
			}
		}, false));
	}

    /// <summary>
    /// Acts on the server verdict. "true" only logs. With "list", a single forced account restarts
    /// the app into it, a lone entry equal to the local uid is ignored, and any other list is
    /// stored and raised so the user can choose.
    /// </summary>
    private void _actionOnSendSocialResponse(SendSocialStatusResponse response) {
        if (string.IsNullOrEmpty(response.action)) {
            zalleZo.Debug (this, "No action in response!");
            return;
        }
        if (response.action == "true") {
            zalleZo.Debug(this, "Connected to following gc_id: " + _current_user.gc_id + "; fb_id: " + _current_user.fb_id);
        } else if (response.action == "list") {
			if (response.users == null || response.users.Length == 0) {
				zalleZo.Error(this, "Got action list but no records provided!");
				return;
			}
			
	        if (response.users.Length == 1 && response.users[0].force)
	        {
		        if (response.users[0].uid != MonoSingleton<UserInfo>.@get.uniqueIdentifier)
		        {
			        // reset flag, because other user should request acc purchases
			        _onStartCheckFired = false;
		        }

		        // Restarts with that uid as the preferred id, including when it equals the current
		        // uid.
		        MonoSingleton<App>.@get.setNewPreferedIdAndRestart(response.users[0].uid);
	        } else if (response.users.Length == 1 && response.users[0].uid == MonoSingleton<UserInfo>.@get.uniqueIdentifier) {
		        zalleZo.Debug(this, "The only returned user is us. Doing nothing");
	        } else {
		        other_accounts = response.users;
		        accountListReceivedEvent.fire (other_accounts);
	        }
        }
    }

	// we should check if user saw the screen with account switcher,
	// because sometimes gc_id that came from getPlayerInfo
	// is not valid.
	// Simple difficult example:
	// As we know - users can manually accept or deny permission to
	// access GC.
	public bool IsAccountChosen() {
		// Any non-empty stored string counts as chosen. SetAccountIsChosen stores "1" and
		// DropChosenAccountFlag deletes the key.
		return !string.IsNullOrEmpty(PlayerPrefsManager.GetString(UserInfo.PREFS_KEY_ALREADY_CHOSEN_ACCOUNT));
	}

	public void SetAccountIsChosen() {
		PlayerPrefsManager.SetString(UserInfo.PREFS_KEY_ALREADY_CHOSEN_ACCOUNT, "1");
	}

	public void DropChosenAccountFlag() {
		PlayerPrefsManager.DeleteKey(UserInfo.PREFS_KEY_ALREADY_CHOSEN_ACCOUNT);
	}

	/// <summary>
	/// Filled on the first query and reused afterwards, so the implementation is asked once per
	/// instance.
	/// </summary>
	private bool? _canPresentMessageDialog = null;
	public bool CanPresentMessageDialog() {
		if(_canPresentMessageDialog == null)
			_canPresentMessageDialog = _socialAPIImpl.canPresentMessageDialog();
		
		return (bool)_canPresentMessageDialog;
	}
	
	public void InstallFBMessenger() {
		Application.OpenURL(ShareStrings.FBMessengerURL());
	}
	
	public void fbInviteDialog() {
		zalleZo.Debug(this, "fbInviteDialog");
		
		// The invite dialog opens only when the current user has an FB id; otherwise it only
		// warns.
		if(SocialUser.has_fb())
		{
			Job.make(_socialAPIImpl.fbInviteDialog(), true);
		}
		else
		{
			zalleZo.Warn(this, "No connection to Facebook");
		}
	}
	
	public void fbRequestShareReplay(string replay_ident) {
		Job.make(_socialAPIImpl.fbRequestShareReplay(replay_ident));
	}

	public void fbShareReplay(string attacker, string defender, string replay_ident) {
		// Without publish permission it asks for permission again instead of sharing. Empty names
		// become "anonymous" before the share text is built.
		if (fbHasPublishPermissions()) {
			zalleZo.Debug(this, string.Format("FB Sharing replay. attacker: {0}, defender: {1}, ident: {2}", attacker, defender, replay_ident));
			attacker = !string.IsNullOrEmpty(attacker) ? attacker : "anonymous";
			defender = !string.IsNullOrEmpty(defender) ? defender : "anonymous";

			string mMessageText = ShareUtils.generateReplayShareString(attacker, defender);
			
			Job.make(_socialAPIImpl.fbShareReplay(mMessageText, replay_ident));
		}
		else {
			MonoSingleton<SocialConnectionHelper>.@get.AskAgainFbPermissions();
		}
	}

	public void FbShareInGame() {
		zalleZo.Debug (this, "FbShareInGame");

		// Shares only with publish permission; otherwise it asks for permission again.
		if (fbHasPublishPermissions()) {
			Job.make(_socialAPIImpl.fbShareInGame());
		} else {
			MonoSingleton<SocialConnectionHelper>.@get.AskAgainFbPermissions();
		}
	}

	public void ReportProgress() {
		zalleZo.Debug (this, "Report achievements progress");
		// Runs only when the world holds quests. It then walks the quest config and reports
		// progress for achievement and GP_win quests.
		if (ClassSingleton<LibModel>.@get.world.ContainsKey("quests")) {
			var list =  (Dictionary<string, object>)MonoSingleton<Config>.@get.Value<Dictionary<string, object>>("quests");
			
			foreach (KeyValuePair<string, object> quest in list) {
				int quest_id = int.Parse(quest.Key);
				
				var conf = LibProcessor.GetConfigQuestByCode(quest_id);          
				
				// Quests whose config is missing or has no name are logged and skipped.
				if (conf == null ||!conf.ContainsKey("name")) {
					zalleZo.Error (this, "Quest doesn't have config " + quest_id);
				}
				else {
					QuestType quest_type;
					if (!EnumUtils.TryParse(conf["type"], out quest_type)) {
						zalleZo.Error(this, string.Format("Can not recognize quest type. Quest Id is {0}. type value is {1}", quest_id, conf["type"]));
						continue;
					}
					if (quest_type != QuestType.achievement && quest_type != QuestType.GP_win)
						continue;

					QuestProgress pr = new QuestProgress(quest_id);
					pr.Execute();
					
					int progress_target = pr.target;
					// Progress is clamped to 0..target and turned into a whole percentage. 7 of 20
					// gives 35, 25 of 20 gives 100, a negative value gives 0, and a target of 0
					// reports 0 instead of dividing by zero.
					int progress_value = Math.Min(pr.progress, progress_target);
					progress_value = Math.Max(progress_value, 0);

					int progress = progress_target != 0 ? (progress_value * 100) / progress_target : 0;
					Job.make(_socialAPIImpl.reportProgress(quest_id.ToString(), progress));
				}
			}
		}
	}
	
	public void GCShareInGame() {
		zalleZo.Debug (this, "GCShareInGame");

		Job.make(_socialAPIImpl.gcShareInGame());
	}

	/// <summary>
	/// Builds the same share text as fbShareReplay, with empty names replaced by "anonymous", but
	/// does no permission check.
	/// </summary>
	public void GCShareReplay(string attacker, string defender, string replay_ident) {
		zalleZo.Debug(this, string.Format("FB Sharing replay. attacker: {0}, defender: {1}, ident: {2}", attacker, defender, replay_ident));
		attacker = !string.IsNullOrEmpty(attacker) ? attacker : "anonymous";
		defender = !string.IsNullOrEmpty(defender) ? defender : "anonymous";

		string mMessageText = ShareUtils.generateReplayShareString(attacker, defender);
				
		Job.make(_socialAPIImpl.gcShareReplay(mMessageText, replay_ident));
	}

    /// <summary>
    /// Builds the share text with empty names replaced by "anonymous" and hands cb to the
    /// implementation as given, which may be null.
    /// </summary>
    public void TwitterShareReplay(string attacker, string defender, string replay_ident, Action<string> cb = null) {
        zalleZo.Debug(this, string.Format("FB Sharing replay. attacker: {0}, defender: {1}, ident: {2}", attacker, defender, replay_ident));
        attacker = !string.IsNullOrEmpty(attacker) ? attacker : "anonymous";
        defender = !string.IsNullOrEmpty(defender) ? defender : "anonymous";

        string mMessageText = ShareUtils.generateReplayShareString(attacker, defender);

        _socialAPIImpl.twitterShareReplay(mMessageText, replay_ident, cb);
    }


    #region android gpgs native callbacks

    /// <summary>
    /// Receives friend JSON from the native side and builds friends from id, name and picture URL.
    /// They are appended directly, without the ident check in _appendUniqFriends, and then
    /// gcFriendsGotEvent fires. A missing or empty list raises nothing.
    /// </summary>
    public void android_GotGcFriends(string message) {
        var res = JsonReader.Deserialize<android_GcFriendsResponse> (message);
        if (res.all != null && res.all.Count() > 0) {
            zalleZo.Debug (this, "Received " + res.all.Count() + " friends from GC");
            List<Friend> new_friends = new List<SocialAPI.Friend>();
            foreach (android_GcFriend gc_friend in res.all) {
                Friend f = new SocialAPI.Friend();
                f.gc_id = gc_friend.id;
                f.name = gc_friend.name;
                f.pic_url = gc_friend.pic_url;
                new_friends.Add(f);
            }
            
            if (new_friends.Count > 0)
                _friends.AddRange(new_friends);

			gcFriendsGotEvent.fire ();
        }
    }

    public void android_loadAllQuests() {
        // Forwarded only when the implementation is the Android one; otherwise nothing happens.
        if (_socialAPIImpl is SocialAPI_Android) {
            (_socialAPIImpl as SocialAPI_Android).loadAllQuests();
        }
    }

    /// <summary>
    /// Passes the quest JSON on only when the implementation is the Android one.
    /// </summary>
    public void android_allQuestsLoaded(string json) {
        if (_socialAPIImpl is SocialAPI_Android) {
            (_socialAPIImpl as SocialAPI_Android).allQuestsLoaded(json);
        }
    }

    public class android_GcFriend {
        public string id; // id of user in gpgs
        public string name;
        public string pic_url;
    }

    public class android_GcFriendsResponse {
        public android_GcFriend[] all;
    }

    /// <summary>
    /// Recipient entry of a game request, filled from native JSON.
    /// </summary>
    public class GPSPlayer 
    {
        public string DisplayName;
        public string PlayerId;
        public bool IsConsumed;
        public int RecipientStatus;
    }


    public class GPSGameRequest
    {
        public long CreationTimestamp;
        public string Data;
        public long ExpirationTimestamp;
        public List<GPSPlayer> Recipients;
        public string RequestId;
        public string Sender;
        public int Type;

        /// <summary>
        /// Returns Data decoded from Base64, or null after logging when Data is null or not valid
        /// Base64.
        /// </summary>
        public byte[] decodedData()
        {
            byte[] res = null;
            
            try
            {
                res = Convert.FromBase64String(Data);
            }
            catch (Exception e)
            {
                zalleZo.Error(e);
            }
            
            return res;
        }

        /// <summary>
        /// Data holds Base64 twice: the outer layer decodes to UTF-8 text that is the Base64 of the
        /// ciphertext. Once ProtocolCipher is ready, the plaintext is parsed as a string
        /// dictionary. cb gets false and the data on success, or true and null if parsing throws.
        /// </summary>
        public void decryptData(Action<bool, Dictionary<string, string>> cb)
        {
            MonoSingleton<ProtocolCipher>.@get.waitForProtocolOrExecuteImmediately(() => {
                MonoSingleton<ProtocolCipher>.@get.Decrypt(Convert.FromBase64String(Encoding.UTF8.GetString(decodedData())), plaintext => {
                    try
                    {
                        Dictionary<string, string> raw_result = JsonReader.Deserialize<Dictionary<string, string>>(plaintext);
                        cb(false, raw_result);
                    }
                    catch(Exception e)
                    {
                        zalleZo.Error(e);
                        cb(true, null);
                    }
                });
            });
        }
    }


    public class GPSGameRequestResponse
    {
        public List<GPSGameRequest> inbound;
        public List<GPSGameRequest> outbound;
    }

	/// <summary>
	/// Takes the inbound request with the earliest CreationTimestamp. When the user has no referrer
	/// yet, it decrypts that request and sets the referrer to the uid it carries. Any exception is
	/// logged.
	/// </summary>
	public void android_GotRequests(string gifts_json)
    {
        try
        {
            zalleZo.Debug(this, "Got requests response: " + gifts_json);
            GPSGameRequestResponse r = JsonReader.Deserialize<GPSGameRequestResponse>(gifts_json);

            if (r.inbound != null && r.inbound.Count > 0)
            {
                // select first not readed request from list
                GPSGameRequest req = r.inbound.OrderBy((GPSGameRequest el) => {return el.CreationTimestamp;}).ToList()[0];

                // Only a soc ref value of 0 lets a referrer be set, so an existing referrer is
                // never replaced.
                if (ClassSingleton<LibModel>.@get.GetFromOurWorldNoDry("user", "soc", "ref") == 0)
                {
                    req.decryptData((bool error, Dictionary<string, string> data) => {                        
                        if (!error && data.ContainsKey("uid"))
                        {
                            SetReferrerAction action = new SetReferrerAction(data["uid"]);
                            action.ExecuteImmediatelyIfChanges();
                        }
                    });
                }
            }
        }
        catch (Exception e)
        {
            zalleZo.Error(e);
        }
    }

    public void android_GotGiftSent(string messag) {
        (_socialAPIImpl as SocialAPI_Android).onInvitePlayersSuccess(true);
    }

    /// <summary>
    /// Once ProtocolCipher is ready, encrypts the local uid as JSON and makes the ciphertext
    /// URL-friendly Base64. It places the result in the invite deep link and sends the invite with
    /// a fixed image.
    /// </summary>
    public void sendAndroidInviteFromCurrentUser(string title, string message, string call_to_action_text) {
        Dictionary<string, string> param = new Dictionary<string, string> { {"inviter_uid", MonoSingleton<UserInfo>.@get.uniqueIdentifier } };
        MonoSingleton<ProtocolCipher>.@get.waitForProtocolOrExecuteImmediately(() => {
            MonoSingleton<ProtocolCipher>.@get.Encrypt(JsonWriter.Serialize(param), ciphertext => {
                string deep_link_url = string.Format(ShareStrings.AndroidInviteDeepLink, Convert.ToBase64String(ciphertext).ConvertBase64ToUrlFriendly());
                sendAndroidInvite(title, message, deep_link_url, "https://cdn.example/images/fb_pic-with-play.png", call_to_action_text);
            });
        });
    }

    /// <summary>
    /// Sends only on GPGS-enabled platforms; other platforms log an error.
    /// </summary>
    public void sendAndroidInvite(string title, string message, string deep_link_url, string image_url, string call_to_action_text) {
        if (PlatformHelper.IsGpgsEnabledPlatform) {
            (_socialAPIImpl as SocialAPI_Android).sendAndroidInvite(title, message, deep_link_url, image_url, call_to_action_text);
        } else {
            zalleZo.Error(this, "NO gpgs on this platform: " + PlatformHelper.currentPlatform());
        }
    }

    /// <summary>
    /// Splits the comma-separated reply into a list for the Android implementation. A null message
    /// throws inside the try and is only logged.
    /// </summary>
    public void android_gotAndroidInvitesResult(string message) {
        zalleZo.Info(this, "Got message: " + message);
        if (string.IsNullOrEmpty(message)) {
            zalleZo.Warn(this, "Invites reply is empty. Doing nothing.");
        }
        
        try {
            string[] res = message.Split(',');
            (_socialAPIImpl as SocialAPI_Android).gotAndroidInvitaionsResult(new List<string>(res));
        }
        catch (Exception e) {
            zalleZo.Error(e);
        }
    }

    /// <summary>
    /// Checks invites only on GPGS-enabled platforms; other platforms log an error.
    /// </summary>
    public void checkAndroidInvites() {
        if (PlatformHelper.IsGpgsEnabledPlatform) {
            (_socialAPIImpl as SocialAPI_Android).checkAndroidInvites();
        } else {
            zalleZo.Error(this, "NO gpgs on this platform: " + PlatformHelper.currentPlatform());
        }
    }

    /// <summary>
    /// Expects at least two comma-separated fields: the inviter uid first and the raw invite data
    /// second. Extra fields are ignored, and fewer fields log a warning.
    /// </summary>
    public void android_gotIncomingInviteData(string message) {
        zalleZo.Info(this, "Got message: " + message);
        if (string.IsNullOrEmpty(message)) {
            zalleZo.Warn(this, "Invites data is empty. Doing nothing.");
        }

        try {
            string[] res = message.Split(',');
            if (res == null || res.Count() < 2) {
                zalleZo.Warn(this, "Invalid data in invite");
                return;
            }

            string inviter_uid = res[0];
            string raw_invite_data = res[1];

            (_socialAPIImpl as SocialAPI_Android).gotIncomingInviteData(inviter_uid, raw_invite_data);
        }
        catch (Exception e) {
            zalleZo.Error(e);
        }
    }

    public void android_gotAndroidInvitesFailed(string message) {

    }
    #endregion


    public void processFbAppRequests() {
        _socialAPIImpl.processFbAppRequests();
    }
    
    public void gcShareGameDialog() {
        _socialAPIImpl.gcShareGameDialog();
    }

    public void fbShareGameDialog() {
        _socialAPIImpl.fbShareGameDialog();
    }
    
    /// <summary>
    /// Records the ident once, then notifies ReplaySharedInFb whenever it has listeners, even when
    /// the ident was already recorded.
    /// </summary>
    public void RememberReplayAsShared(string ident) {
        if (!SharedInFbReplaysIdents.Contains(ident)) {
            SharedInFbReplaysIdents.Add(ident);
        }
        
        if (ReplaySharedInFb != null) {
            ReplaySharedInFb(ident);
        }
    }

	public void IssueAchievementChallenge(string id, string[] friends, string message)
	{
		_socialAPIImpl.issueAchievementChallenge(id, friends, message);
	}


    #region twitter
    public void InitializeTwitter() {
        zalleZo.Debug(this, "Initialize twitter");
        _socialAPIImpl.initializeTwitter();
    }

    public void showTwitterLoginDialog(Action<string> cb) {
        _socialAPIImpl.showTwitteLoginDialog(cb);
    }

    public bool has_twitter() {
        bool is_logged = _socialAPIImpl.twitterIsLoggedIn();
        return is_logged;
    }
    #endregion

	/// <summary>
	/// One scroll row holding up to two friends, built by GetFriends. Friend2 stays null on the
	/// last row when the count is odd.
	/// </summary>
	public class PairOfFriends : IScrollItemData
    {
        public SocialAPI.Friend Friend1;
        public SocialAPI.Friend Friend2;
        
        public string Name {
            get
            {
                return null;
            }
        }
    }
}
