/*
 * Wraps the Facebook and Twitter SDK calls used by the game: login, profile and picture fetching,
 * incoming app-request handling, achievement and score posting, share and invite dialog
 * parameters, and an Android bridge for a native message dialog. Callback-based SDK calls are
 * turned into coroutines by setting a local flag inside the callback and polling it once per
 * frame. Request and share payloads are JSON-serialized, encrypted through ProtocolCipher once the
 * protocol is ready, and carried as URL-friendly base64. The canvas platform goes through
 * Facebook.Unity's FB.API, and other platforms go through Prime31. Shared fields link the steps:
 * fbWithShareReplayFbParam stores the replay ident that processFbDialogLink later records, and
 * fetchFbAchievements fills the posted-achievement cache that postFbAchievement checks before
 * posting.
 */
using UnityEngine;
using System;
using System.Collections;

using System.Linq;
using System.Collections.Generic;
using Prime31;
using Facebook.Unity;
using g = DictionaryUtils;
using Pathfinding.Serialization.JsonFx;

using Unity = UnityEngine;
using SA = SocialAPI;

/// <summary>
/// Holds state shared by all the social flows; derived classes can override fetchMe,
/// hasPublishPermissions, twitterShareReplay and twitterIsLoggedIn, and call the protected helpers.
/// </summary>
public class SocialAPI_Impl_Base : MonoBehaviour
{
    
    /// <summary>
    /// Chooses which stat and which state action processFbDialogLink runs when a dialog result
    /// contains post_id.
    /// </summary>
    public enum ShareType
    {
        Replay,
        InGame
    }

    /// <summary>
    /// Largest number of achievement ids sent in one Graph request; fetchAchievementsData splits
    /// 120 ids into requests of 50, 50 and 20.
    /// </summary>
    private const int IDS_REQUEST_COUNT = 50;
    public readonly string[] read_permissions = new string[] { "email", "user_birthday" };
    public readonly string[] publish_permissions = new string[] { "publish_actions" };
    /// <summary>
    /// Ids of achievements already on Facebook, checked by postFbAchievement to avoid reposting;
    /// filled from fetched achievement URLs and after each successful post.
    /// </summary>
    private List<string> postedFbAchievements = new List<string>();

    /// <summary>
    /// Prevents overlapping /me/apprequests fetches; set in processFbAppRequests and cleared on
    /// error or when processFbAppRequestsResult finishes.
    /// </summary>
    private bool processingFbRequests;

    /// <summary>
    /// Replay ident from the most recent fbWithShareReplayFbParam call, read by processFbDialogLink
    /// once a post succeeds; empty means nothing to remember.
    /// </summary>
    private string _replayIdentToShare = string.Empty;

    /// <summary>
    /// Set after the first fetchFbAchievements run completes, whether or not the paginated request
    /// succeeded, so later calls return at once.
    /// </summary>
    private bool achievements_fetched = false;
    /// <summary>
    /// True while a fetch is running; a second caller waits on it rather than starting a parallel
    /// fetch.
    /// </summary>
    private bool achievements_fetching = false;

    /// <summary>
    /// Bridges Prime31 getMe into a coroutine and hands cb a dictionary of id, name, gender, locale
    /// and timezone, or an error string; a missing Facebook instance is reported through cb before
    /// any request is made.
    /// </summary>
    public virtual IEnumerator fetchMe(socApiFbUserInfoCallback cb)
    {
        if (Prime31.Facebook.instance == null)
        {
            if (cb != null) {
                cb.Invoke("Facebook.instance is null", null);
            }
            yield break;
        }
        
        // Written only by the getMe callback; the loop below polls it every frame until the
        // response arrives.
        bool in_progress = true;
        string error = null;
        Dictionary<string, object> result = null;
        Prime31.Facebook.instance.getMe((string err, FacebookMeResult res) => {
            
            if (string.IsNullOrEmpty(err) && res == null) {
                cb.Invoke("Facebook.instance.getMe -> result is null ...", null);
            } else {
                zalleZo.Debug(this, DictionaryUtils.ToFxJson(res));
                
                error = err;
                if (res != null) {
                    // Copies just the five profile fields into a plain dictionary, so callers
                    // never hold the SDK result object.
                    result = new Dictionary<string, object>();
                    result["id"] = res.id;
                    result["name"] = res.name;
                    result["gender"] = res.gender;
                    result["locale"] = res.locale;
                    result["timezone"] = res.timezone;
                }
            }
            in_progress = false;
        });
        while (in_progress) {
            yield return null;
        }
             
        // An error wins over a result: cb gets the error and whatever result was built, and the
        // method stops.
        if (error != null) {
            cb.Invoke(error, result);
            yield break;
        } else if (result == null) {
            cb.Invoke("Facebook.instance.getMe -> result is null ...", result);
            yield break;
        }
        
        if (cb != null) {
            cb.Invoke(error, result);
        }
    }
    
    /// <summary>
    /// Follows the picture → data → url nesting of Graph user data; the non-generic IDictionary
    /// indexer returns null for a missing "picture" key, so that case falls through to null.
    /// </summary>
    public string fetchPicUrlFromUserData(IDictionary result)
    {
        if (result["picture"] != null)
        {
            IDictionary picture = result["picture"] as IDictionary;
            IDictionary pic_data = picture["data"] as IDictionary;
            string url = pic_data["url"] as string;
            bool silhouette = false;
            // is_silhouette is optional; when it is absent the picture counts as real.
            if (pic_data.Contains("is_silhouette")) {
                silhouette = (bool)pic_data["is_silhouette"];
            }
            
            // A silhouette is the default placeholder image, so it is reported as no picture
            // rather than as a URL.
            if (silhouette) {
                return null;
            }

            return url;
        }
        return null;
    }
    
    /**
        fetches pic from user data
        cb(Texture picTexture) will be called when we got result or null if no pic
     */
    public IEnumerator fetchPicFromUserData(IDictionary result, Action<Texture2D> cb)
    {
        // Returns through cb with null, making no network call, when the user data has no usable
        // picture.
        string url = fetchPicUrlFromUserData(result);
        if (string.IsNullOrEmpty(url))
        {
            cb.Invoke(null);
            yield break;
        }

        // Yielding on the nested coroutine keeps this coroutine alive until the download finishes,
        // so a caller that yields on it gets the texture first.
        yield return StartCoroutine(fetchPicFromUrl(url, cb));
    }

    public IEnumerator fetchPicFromUrl(string url, Action<Texture2D> cb)
    {
        // An empty URL gives cb null straight away rather than starting a download.
        if (string.IsNullOrEmpty(url)) {
            cb.Invoke(null);
            yield break;
        }

        // The texture is passed on unchanged, null included; a null is logged before cb runs.
        yield return StartCoroutine(WebUtils.fetchImageAtUrl(url, (Texture2D new_texture) => {
            if (new_texture == null)
            {
                zalleZo.Debug(this, "Error while loading profile image for user");
            }
            cb.Invoke(new_texture);
        }));
    }
    
    public void executeSocialTokensAction(string fb_token)
    {
        // The streaming-defence check runs only if LibModel exists; if it does not, the action is
        // sent anyway.
        if (ClassSingleton<LibModel>.isInstantinated) {
            if (ClassSingleton<LibModel>.get.IsStreamingDefence())
                return;
        }
        zalleZo.Debug(this, "Executing action SocialTokens");
        // Only the Facebook token slot of SocialTokens is filled; ExecuteImmediatelyIfChanges
        // applies it.
        SocialTokens action = new SocialTokens(null, null, fb_token, null, null, null);
        action.ExecuteImmediatelyIfChanges();
    }

    /// <summary>
    /// Starts FacebookAuthHelper with the publish-permission choice; cb runs, after a log line,
    /// when the helper invokes the wrapping delegate.
    /// </summary>
    public void authenticateFacebook(bool requestPublishPermissions, Callback cb)
    {
        System.Action blob = null;

        blob = () =>
        {
            zalleZo.Debug(this, "Done requesting read permissions");
            cb();
        };

        zalleZo.Debug(this, "Logging in with permissions: " + requestPublishPermissions.ToString());
        new FacebookAuthHelper(requestPublishPermissions, blob).start();
    }
    
    /// <summary>
    /// Reads the decrypted request JSON: "t" sets the type ("i" → INVITE, "r" → SHARE_REPLAY, other
    /// codes leave it as it was), "u" fills data_uid and "ri" fills data_replayId. For
    /// {"t":"i","u":"42"} the struct becomes INVITE with data_uid "42". Missing or null keys leave
    /// fields untouched, and a parse exception is logged and swallowed, so fb_struct keeps whatever
    /// was set before the failure.
    /// </summary>
    private void parseRawData(string data, FBRequestInternalStructure fb_struct){
        try{
            zalleZo.Internal(this, "Data to parse: " + data);
            Dictionary<string, object> data_arr = JsonReader.Deserialize<Dictionary<string, object>>(data);
            string type = data_arr.ContainsKey("t") && data_arr["t"] != null ? data_arr["t"].ToString() : string.Empty;
            if(!string.IsNullOrEmpty(type)){
                switch(type){
                    case "i" : fb_struct.type = EFBRequestsTypes.INVITE;break;
                    case "r" : fb_struct.type = EFBRequestsTypes.SHARE_REPLAY;break;
                }
            }
            string uid = data_arr.ContainsKey("u") && data_arr["u"] != null ? data_arr["u"].ToString() : string.Empty;
            if(!string.IsNullOrEmpty(uid)){
                fb_struct.data_uid = uid;
            }
            
            string replayId = data_arr.ContainsKey("ri") && data_arr["ri"] != null ? data_arr["ri"].ToString() : string.Empty;
            if(!string.IsNullOrEmpty(replayId)){
                fb_struct.data_replayId = replayId;
            }
        }
        catch(Exception e){
            zalleZo.Error(e);
        }
    }
    
    /// <summary>
    /// Builds a request struct with type UNKNOWN from the request id and sender id, then, if the
    /// request carries data, decrypts it and lets parseRawData fill in type and payload. cb is
    /// called from the outer finally when the coroutine ends, so the caller receives the struct
    /// even when the data is missing or cannot be decrypted.
    /// </summary>
    private IEnumerator parseRequest(IDictionary request, Action<FBRequestInternalStructure> cb){
        string request_id = request["id"] as string;
        string from_id = (((IDictionary)request["from"])["id"]).ToString();
        FBRequestInternalStructure fb_struct = new FBRequestInternalStructure(EFBRequestsTypes.UNKNOWN, request_id, from_id, string.Empty, string.Empty);
        try {
            if(request["data"] != null){
                bool in_progress = true;
                string data = request["data"] as string;
                // Decryption waits until ProtocolCipher is ready; when it already is, the delegate
                // runs straight away.
                MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() =>
                {
                    try {
                        zalleZo.Debug(this, "Data: " + CryptoUtils.ConvertBase64FromUrlFriendly(data));
                        // Undoes FbSerializeRequestData's encoding: URL-friendly base64 back to
                        // standard base64, then to bytes, then decrypted to a string.
                        MonoSingleton<ProtocolCipher>.get.Decrypt(Convert.FromBase64String(CryptoUtils.ConvertBase64FromUrlFriendly(data)), delegate(string decrypted_data) {
                            try{
                                if (!string.IsNullOrEmpty(decrypted_data)) {
                                    parseRawData(decrypted_data, fb_struct);
                                } else {
                                    zalleZo.Debug(this, "No data in request: " + fb_struct.request_id.ToString());
                                }
                            } catch(Exception e){
                                    zalleZo.Error(e);
                            } finally {
                                // Clears the wait flag even when parsing throws, so the polling
                                // loop below cannot spin forever on a bad payload.
                                in_progress = false;
                            }
                        });
                    } catch(Exception e) {
                        zalleZo.Error(e);
                    } finally {
                        in_progress = false;
                    }
                });
                // Keeps the coroutine, and the callback in finally, pending until the decrypt path
                // has cleared the flag.
                while (in_progress) {
                    yield return null;
                }
            }
        } finally {
            cb(fb_struct);
        }
    }
    
    /// <summary>
    /// Walks the "data" list of an apprequests response one request at a time, waiting for each
    /// parseRequest to finish before starting the next. Invites update stats and may set the
    /// referrer, replay shares are kept, and anything else is counted as unknown. The finally block
    /// clears processingFbRequests, so another fetch can start once this one ends.
    /// </summary>
    private IEnumerator processFbAppRequestsResult(object result)
    {
        try{
            List<string> requests = new List<string>();
            FBRequestInternalStructure replay_result;
            IDictionary res_dict = result as IDictionary;
            IList data_arr = res_dict["data"] as IList;

            foreach (IDictionary request in data_arr)
            {
                bool processing = true;
                // Starts the parse coroutine and then polls processing, so the callback for one
                // request has finished before the next request is parsed.
                StartCoroutine(parseRequest(request, delegate(FBRequestInternalStructure request_struct){
                                            try{
                                                zalleZo.Internal(this, "Got request struct: " + Json.encode(request_struct));
                                                switch(request_struct.type){
                                                    case EFBRequestsTypes.INVITE:
                                                        MonoSingleton<StatUtils>.get.fbInviteRequest();
                                                        // A referrer is set only when the invite carries a
                                                        // uid and the user/soc/ref value is still 0, so the
                                                        // first invite processed sets it and later ones do
                                                        // not.
                                                        if (!string.IsNullOrEmpty(request_struct.data_uid) && ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "soc", "ref") == 0)
                                                        {
                                                            SetReferrerAction setReferrer = new SetReferrerAction(request_struct.data_uid);
                                                            setReferrer.ExecuteImmediatelyIfChanges();
                                                        }
                                                        break;

                                                    case EFBRequestsTypes.SHARE_REPLAY:
                                                        replay_result = request_struct;
                                                        break;

                                                    default:
                                                        MonoSingleton<StatUtils>.get.fbUnknownRequest();
                                                        break;
                                                }
                                                // Ids are collected after the type switch; an
                                                // exception inside the switch skips this Add but
                                                // still clears processing.
                                                requests.Add(request_struct.request_id);
                                            }
                                            catch(Exception e){
                                                zalleZo.Error(e);
                                            } finally {
                                                processing = false;
                                            }
                                        }));
                while (processing) {
                    yield return null;
                }
            }
        }
        finally {
            zalleZo.Debug(this, "Done processing requests");
            processingFbRequests = false;
        }
    }
    
    /// <summary>
    /// Encrypts {"replay_ident": ident} the same way as the share links, then passes the
    /// URL-friendly ciphertext as both arguments of ProcessUrlAction.
    /// </summary>
    private void StartReplay(string replay_ident)
    {
        var param = new Dictionary<string, string>() { { "replay_ident", replay_ident } };
        MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() =>
        {
            MonoSingleton<ProtocolCipher>.get.Encrypt(JsonWriter.Serialize(param), ciphertext =>
            {
                var callback = CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext));
                var processUrlAction = new ProcessUrlAction(callback, callback);
                processUrlAction.Execute(false, true, true, true);
            });
        });
    }

    /// <summary>
    /// Shared completion handler for the canvas and Prime31 request paths: an error clears the
    /// guard at once, and a result is handed to a Job running processFbAppRequestsResult, which
    /// clears the guard when it finishes.
    /// </summary>
    protected void processFbResponseOnAppRequests(string error, object result) {
        try{
            if (!string.IsNullOrEmpty(error)) {
                zalleZo.Warn(this, "Error getting facebook requests: " + error);
                processingFbRequests = false;
            } else {
                Job.make(processFbAppRequestsResult(result), true);
            }
        }
        catch(Exception e){
            zalleZo.Error(e);
            // Clearing the guard here lets a later processFbAppRequests call try again after an
            // exception.
            processingFbRequests = false;
        }
    }

    /// <summary>
    /// Does nothing while an earlier apprequests fetch is still being processed; otherwise it picks
    /// the SDK by platform and sends the response to processFbResponseOnAppRequests.
    /// </summary>
    protected void processFbAppRequests()
    {
        try{
            if (!processingFbRequests) {
                processingFbRequests = true;
                if (PlatformHelper.currentPlatform() == Platforms.canvas) {
                    FB.API("/me/apprequests", Facebook.Unity.HttpMethod.GET, (Facebook.Unity.IGraphResult fb_result) => {
                        if (!string.IsNullOrEmpty(fb_result.Error)) {
                            processFbResponseOnAppRequests(fb_result.Error, null);
                        } else {
                            // Deserializes the raw canvas response into a dictionary, giving it
                            // the same "data" list shape that processFbAppRequestsResult reads
                            // from the Prime31 path.
                            processFbResponseOnAppRequests(fb_result.Error, JsonReader.Deserialize<Dictionary<string, object>>(fb_result.RawResult));
                        }
                    });
                } else {
                    Prime31.Facebook.instance.graphRequest("/me/apprequests", processFbResponseOnAppRequests);
                }
            }
        }
        catch(Exception e){
            zalleZo.Error(e);
            processingFbRequests = false;
        }
    }

    /// Achievements handling

    private List<string> GetIds(List<IDictionary> data)
    {
        // Gathers achievement ids from every page: for each item in a page's "data" list it reads
        // data.achievement.id. Items without an id are logged and skipped, and an exception stops
        // the walk, returning the ids collected so far.
        List<string> ids_list = new List<string>();
        try
        {
            foreach (var data_part in data)
            {
                var data_list = data_part["data"] as IList;
                foreach (IDictionary item in data_list)
                {
                    var item_data = item["data"] as Dictionary<string, object>;
                    var achievement = item_data["achievement"] as Dictionary<string, object>;
                    if (achievement != null && achievement.ContainsKey("id"))
                    {
                        ids_list.Add(achievement["id"].ToString());
                    }
                    else
                    {
                        zalleZo.Error(this, "Achievement without id: " + DictionaryUtils.ToFxJson(item));
                    }
                }
            }
        }
        catch (Exception e)
        {
            zalleZo.Error(this, "Error parsing data");
            zalleZo.Error(e);
        }
        return ids_list;
    }

    /// <summary>
    /// Lazily splits data into consecutive chunks of count items, with a shorter last chunk: five
    /// items with count 2 give [a,b], [c,d], [e]. An empty list yields nothing.
    /// </summary>
    private IEnumerable parts(List<string> data, int count)
    {
        int k = 0;
        var part = new List<string>();
        for (int i = 0; i < data.Count; ++i)
        {
            ++k;
            part.Add(data[i]);
            // The i == data.Count - 1 test flushes the trailing partial chunk, which would
            // otherwise be lost when the count is not a multiple of count.
            if (k == count || i == data.Count - 1)
            {
                yield return part;
                k = 0;
                // Each chunk gets a new list, so a chunk already yielded is not changed when the
                // next one is built.
                part = new List<string>();
            }
        }
        yield break;
    }

    /// <summary>
    /// Asks Graph for game_achievements of each chunk of ids, joined with commas, one request at a
    /// time; every response goes to parseFbAchievements, which logs and ignores a null or malformed
    /// response.
    /// </summary>
    private IEnumerator fetchAchievementsData(List<string> ids_list)
    {
        foreach (var ids in parts(ids_list, IDS_REQUEST_COUNT))
        {
            var fields = string.Join(",", (ids as List<string>).ToArray());
            var request_params = new Dictionary<string, string> {
                                        {"ids", fields},
                                        {"fields", "game_achievements"}
                                };
            FBAchievementsGetter request = new FBAchievementsGetter("/", request_params);
            yield return StartCoroutine(request.request(delegate(string error, object result) { parseFbAchievements(result as Dictionary<string, object>); }));
        }
    }

    /// <summary>
    /// Loads the user's posted achievements for this app into postedFbAchievements, once per
    /// instance. It waits for any fetch in progress, requires publish permission, pages through
    /// /me/achievements filtered by the stage or production app id, and then looks up details for
    /// the ids found.
    /// </summary>
    protected IEnumerator fetchFbAchievements()
    {
        // Waiting before the other checks means a concurrent caller sees achievements_fetched set
        // by the first fetch and returns without requesting again.
        if (achievements_fetching)
        {
            while (achievements_fetching)
                yield return null;
        }

        // Without publish permission achievements_fetched stays false, so a later call can fetch
        // once permission is granted and the permission cache has been cleared.
        if (!hasPublishPermissions()) {
            zalleZo.Debug(this, "Will not fetch fb achievements. Because no write permissions");
            yield break;
        }
        
        if (achievements_fetched)
            yield break;
        
        zalleZo.Debug(this, "Fetching fb achievement");

        achievements_fetching = true;

        var request_params = new Dictionary<string, string>() {
                                {"fields", "data"},
                                {"limit", "500"},
                                {"app_id_filter", Feature.IsItStage() || Feature.IsItFBStageApp() ? GlobalConstants.FB_ID_STAGE : GlobalConstants.FB_ID_PROD}
                            };
        FbPaginator paginator = new FbPaginator("/me/achievements", request_params);
        yield return StartCoroutine(paginator.request(null));

        if (paginator.Success)
        {
            List<IDictionary> data = paginator.response;
            List<string> ids_list = GetIds(data);
            yield return StartCoroutine(fetchAchievementsData(ids_list));
        }

        // Marked fetched even when the paginator failed, so this instance does not try the fetch
        // again.
        achievements_fetched = true;
        achievements_fetching = false;

        yield return null;

    }
    /// <summary>
    /// Cached permission answer; null means not yet computed for the current session.
    /// </summary>
    private bool? _hasPublishPermissions;
    /// <summary>
    /// Drops the cached answer so that the next hasPublishPermissions call reads the session
    /// permissions again.
    /// </summary>
    protected void ClearPermissionsCache()
    {
        _hasPublishPermissions = null;
    }
    /// <summary>
    /// Computes the answer only while the session is valid and nothing is cached. With permissions
    /// ["email","publish_actions"] it caches true; when the session is invalid it returns false
    /// without caching, so the value is worked out once a valid session exists.
    /// </summary>
    protected virtual bool hasPublishPermissions()
    {
        List<System.Object> perms;
        if (FacebookCombo.isSessionValid() && _hasPublishPermissions == null) {
            perms = FacebookCombo.getSessionPermissions();
            if (perms != null) {
                _hasPublishPermissions = perms.Contains("publish_stream") || perms.Contains("publish_actions");
            } else {
                _hasPublishPermissions = false;
            }
            
        }
        
        return _hasPublishPermissions.GetValueOrDefault(false);
    }

    /// <summary>
    /// For each achievement in a Graph response, parses its URL and adds the "id" query value to
    /// postedFbAchievements. A response without "data" is logged and ignored; an exception stops
    /// the loop but keeps the ids already added.
    /// </summary>
    protected void parseFbAchievements(Dictionary<string, object> fb_data)
    {
        try
        {
            if (fb_data == null || !fb_data.ContainsKey("data"))
            {
                zalleZo.Error(this, "Unknown achievements format. Doing nothing");
                return;
            }

            IList data = fb_data["data"] as IList;
            foreach (IDictionary item in data)
            {
                var item_data = item["data"] as Dictionary<string, object>;
                var achievement = item_data["achievement"] as Dictionary<string, object>;
                var url = WebUtils.parseURL(achievement["url"].ToString());
                if (Feature.IsItStage()) {
                    zalleZo.Debug(this, "Parsing achievement url: " + achievement["url"].ToString());
                    zalleZo.Debug(this, "Got parsed url: " + LogUtils.ToPrettyString(url));
                }
                if (url != null && url.ContainsKey("id"))
                {
                    // These ids are compared with quest ids in postFbAchievement, which is how an
                    // earlier post is recognized.
                    postedFbAchievements.Add(url["id"]);
                }
                else
                {
                    zalleZo.Error(this, "Achievement without id: " + LogUtils.ToPrettyString(fb_data));
                }
            }
        }
        catch (Exception e)
        {
            zalleZo.Error(this, "Error parsing achievements");
            zalleZo.Error(e);
        }

        if (Feature.IsItStage())
            zalleZo.Debug(this, "Parsed and got posted achievements: " + LogUtils.ToPrettyString(postedFbAchievements));
    }
    /// <summary>
    /// Posts a quest's achievement only when its config has a non-zero score_fb, publish permission
    /// is present and the quest id is not already in postedFbAchievements. A successful post adds
    /// the id, so it is not posted twice in this session.
    /// </summary>
    protected void postFbAchievement(string quest_id, Dictionary<string, object> quest_config)
    {
        try
        {
            // score_fb is unboxed as int; a value of another boxed type throws and is logged by
            // the catch below.
            if (!quest_config.ContainsKey("score_fb") || (int)quest_config["score_fb"] == 0)
            {
                return;
            }

            if (!hasPublishPermissions() || postedFbAchievements.Contains(quest_id))
                return;

            string achievementUrl = fbAchievementUrl(quest_id);
            zalleZo.Debug(this, string.Format("Posting achievement {0} to facebook: {1}", quest_id, achievementUrl));
            // Canvas sends string parameters through FB.API; other platforms send object
            // parameters through Prime31. Both add the id only when the response has no error.
            if (PlatformHelper.currentPlatform() == Platforms.canvas) {
                Dictionary<string, string> sroa_param = new Dictionary<string, string>() {{"achievement", achievementUrl}};
                zalleZo.Debug(this, string.Format("Posting facebook achievement. Url: {0}. AppId: {1}, AccessTokenExpiration: {2}, IsLoggedIn: {3}, UserId: {4}", achievementUrl, FB.AppId, AccessToken.CurrentAccessToken.ExpirationTime, FB.IsLoggedIn, AccessToken.CurrentAccessToken.UserId));
                FB.API("/me/achievements", Facebook.Unity.HttpMethod.POST, (Facebook.Unity.IGraphResult result) => {
                    zalleZo.Debug(this, string.Format("Facebook achievement {0} posted with result {1}, {2}", quest_id, result.Error, result.RawResult));
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        postedFbAchievements.Add(quest_id);
                    }
                    else 
                    {
                        zalleZo.Error("postFbAchievement", string.Format("Error: {0}", result.Error));
                    }
                }, sroa_param);
            } else {
                Dictionary<string, object> sroa_params = new Dictionary<string, object>() { {"achievement", achievementUrl} };
                Prime31.Facebook.instance.graphRequest("/me/achievements", HTTPVerb.POST, sroa_params, delegate(string error, object fb_result) {
                    zalleZo.Debug(this, string.Format("Facebook achievement {0} posted with result {1}, {2}", quest_id, error, (fb_result ?? string.Empty).ToString()));
                    if (string.IsNullOrEmpty(error))
                    {
                        postedFbAchievements.Add(quest_id);
                    }
                });
            }
        }
        catch(Exception e){
            zalleZo.Error(e);
        }
    }

    /// <summary>
    /// Posts a score only for the single leaderboard named at facebook.leaderboard_to_post_score in
    /// config; when that entry is missing the id is empty and nothing is posted. The score is sent
    /// as a string, and results are only logged.
    /// </summary>
    protected void postFbLeaderboard(string leaderboard_id, long score)
    {
        try{
            string imp_lrdbrd_id = g.GetValueOrDefault(MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[] { "facebook" }), "leaderboard_to_post_score", string.Empty).ToString();
            if (string.IsNullOrEmpty(imp_lrdbrd_id) || leaderboard_id != imp_lrdbrd_id)
            {
                zalleZo.Debug(this, "Would not post to facebook leaderboard: " + leaderboard_id + " becausee != " + imp_lrdbrd_id ?? string.Empty);
                return;
            }

            if (!hasPublishPermissions()) {
                zalleZo.Debug(this, "Would not post to facebook leaderboard: " + leaderboard_id + " no permissions");
                return;
            }
            if (PlatformHelper.currentPlatform() == Platforms.canvas) {
                Dictionary<string, string> postp = new Dictionary<string, string>() { {"score", score.ToString()} };
                zalleZo.Debug(this, "Posting score to facebook: " + LogUtils.ToPrettyString(postp));
                FB.API("/me/scores", Facebook.Unity.HttpMethod.POST, (Facebook.Unity.IGraphResult result) => {
                    zalleZo.Debug(this, string.Format("Facebook score {0} posted with result {1}, {2}", score, result.Error, result.RawResult));
                }, postp);
            } else {
                Dictionary<string, object> postp = new Dictionary<string, object>() { {"score", score.ToString() } };
                zalleZo.Debug(this, "Posting score to facebook: " + LogUtils.ToPrettyString(postp));
                Prime31.Facebook.instance.graphRequest("/me/scores", HTTPVerb.POST, postp, delegate(string error, object fb_result) {
                    zalleZo.Debug(this, string.Format("Facebook score {0} posted with result {1}, {2}", score, error, (fb_result ?? string.Empty).ToString()));
                });
            }
        }
        catch(Exception e){
            zalleZo.Error(e);
        }
    }

    /// <summary>
    /// Deletes handled app requests: on canvas with one DELETE call per id, elsewhere with a single
    /// Prime31 batch. A null or empty list returns after a log line.
    /// </summary>
    private void deleteRequests(List<string> requests_ids)
    {
        if (requests_ids == null || requests_ids.Count == 0)
        {
            zalleZo.Debug(this, "No requests to delete");
            return;
        }

        if (PlatformHelper.currentPlatform() == Platforms.canvas) {
            foreach (var id in requests_ids)
            {
                FB.API("/" + id.ToString(), Facebook.Unity.HttpMethod.DELETE, (Facebook.Unity.IGraphResult fb_result) => {
                    if (!string.IsNullOrEmpty(fb_result.Error)) {
                        zalleZo.Warn(this, "Error deleting request: " + fb_result.Error);
                    } else {
                        zalleZo.Debug(this, "Deleted request: " + id.ToString());
                    }
                });
            }
        } else {
            var batchRequests = new List<FacebookBatchRequest>();
            foreach (var request_id in requests_ids)
                batchRequests.Add(new FacebookBatchRequest(request_id, "DELETE"));

            Prime31.Facebook.instance.graphRequestBatch(batchRequests, (error, data) => {
                if (!string.IsNullOrEmpty(error))
                {
                    zalleZo.Warn(this, string.Format("Error deleting {0} requests: {1}", requests_ids.Count, error));
                }
                else
                {
                    zalleZo.Debug(this, "Deleted: " + requests_ids.Count + " request");
                }
            });
        }
    }

    /// <summary>
    /// Serializes the request data to JSON, encrypts it once the protocol is ready, and hands cb
    /// URL-friendly base64; parseRequest reverses these steps for incoming requests.
    /// </summary>
    protected void FbSerializeRequestData(FBRequestData data, Action<string> cb){
        MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() =>
        {
            MonoSingleton<ProtocolCipher>.get.Encrypt(JsonWriter.Serialize(data), (cipher) =>
            {
                cb(CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(cipher)));
            });
        });
    }
    
    /// <summary>
    /// Stores the replay ident for processFbDialogLink, then builds the share options around a link
    /// formatted with the encrypted {"replay_ident": ident}. Both key sets (name/picture/link and
    /// title/imageURL/contentURL) carry the same values, and actions holds the action button as a
    /// JSON string. callback runs only after encryption completes.
    /// </summary>
    protected void fbWithShareReplayFbParam(string shareString, string replay_ident, Action<Dictionary<string, string>> callback){
        _replayIdentToShare = replay_ident;
        var param = new Dictionary<string, string>() { { "replay_ident", replay_ident } };
        MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() =>
        {
            MonoSingleton<ProtocolCipher>.get.Encrypt(JsonWriter.Serialize(param), (ciphertext) =>
            {
                var link = string.Format(GlobalConstants.ShareStrings.FBShareURL, CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext)));

                var actionBtn = new Dictionary<string, string>
                {
                    {"name", GlobalConstants.ShareStrings.FBShareActionName},
                    {"link", link}
                };

                var actionsBtns = new List<Dictionary<string, string>>()
                {
                    actionBtn,
                };

                var dictionary = new Dictionary<string, string>
                {
                    {"name" ,GlobalConstants.ShareStrings.FBShareTitle},
                    {"title" ,GlobalConstants.ShareStrings.FBShareTitle},
                    {"link", link},
                    {"contentURL", link},
                    {"caption", string.Format(GlobalConstants.ShareStrings.FBShareCaption, shareString)},
                    {"description", GlobalConstants.ShareStrings.FBShareDescription},
                    {"picture", GlobalConstants.ShareStrings.FBSharePicURL},
                    {"imageURL", GlobalConstants.ShareStrings.FBSharePicURL},
                    {"actions", JsonWriter.Serialize(actionsBtns)},
                    {"ref", "replay"}
                };
                callback(dictionary);
            });
        });
    }
    
    /// <summary>
    /// Builds the same encrypted replay link, puts it in the tweet text and posts it. A pair of
    /// handlers watches the request's finish and fail events: either outcome unsubscribes both,
    /// then cb gets an empty string on success or the error text on failure. The share stat is sent
    /// only when cb is set.
    /// </summary>
    public virtual void twitterShareReplay(string shareString, string replay_ident, Action<string> cb)
    {
        zalleZo.Debug(this, string.Format("twitterShareReplay. shareString: {0}, replay_ident: {1}", shareString, replay_ident));

        var param = new Dictionary<string, string>() { { "replay_ident", replay_ident } };
        MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() =>
        {
            MonoSingleton<ProtocolCipher>.get.Encrypt(JsonWriter.Serialize(param), (ciphertext) =>
            {
                var link = string.Format(GlobalConstants.ShareStrings.FBShareURL, CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext)));
                var postString = string.Format(GlobalConstants.ShareStrings.ShareTwitterFormat,
                    string.Format(GlobalConstants.ShareStrings.FBShareCaption, shareString),
                    link);

                // Declared as null first so each handler can refer to the other when
                // unsubscribing.
                System.Action<object> onReguestFinish = null;
                System.Action<string> onRequestFailed = null;
                onReguestFinish = delegate (object res)
                {
                    TwitterManager.requestDidFinishEvent -= onReguestFinish;
                    TwitterManager.requestDidFailEvent -= onRequestFailed;
                    if (cb != null)
                    {
                        cb(string.Empty);

                        MonoSingleton<StatUtils>.get.sendTwitterShareReplay();
                    }
                };
                onRequestFailed = delegate (string error)
                {
                    TwitterManager.requestDidFinishEvent -= onReguestFinish;
                    TwitterManager.requestDidFailEvent -= onRequestFailed;
                    if (cb != null)
                    {
                        cb(error);
                    }
                };

                TwitterManager.requestDidFinishEvent += onReguestFinish;
                TwitterManager.requestDidFailEvent += onRequestFailed;

                TwitterCombo.postStatusUpdate(postString);
            });
        });
    }
    
    /// <summary>
    /// Builds the fixed in-game share options from constants, with no encryption and ref "ingame";
    /// the duplicated key names mirror the replay share options.
    /// </summary>
    protected Dictionary<string, string> fbGenerateShareInGameDialogOpts(){
        var link = GlobalConstants.ShareStrings.FBInGameURL;
        var dictionary = new Dictionary<string , string> {
        {"contentURL", link},
        {"link", link},
        {"title", GlobalConstants.ShareStrings.FBInGameCaption},
        {"caption", GlobalConstants.ShareStrings.FBInGameCaption},
        {"imageURL", GlobalConstants.ShareStrings.FBInGamePicURL},
        {"picture", GlobalConstants.ShareStrings.FBInGamePicURL},
        {"description", GlobalConstants.ShareStrings.FBInGameDescription},
        {"name", GlobalConstants.ShareStrings.FBInGameTitle},
        {"ref", "ingame"}
        };
        return dictionary;
    }

    /// <summary>
    /// Builds invite dialog parameters, adds the encrypted request data with type "i" and the
    /// user's unique identifier, and calls callback with them after encryption. Friends who already
    /// have the game are excluded.
    /// </summary>
    protected void fbWithInviteDialogFbParam(Action<Dictionary<string,string>> callback)
    {
        zalleZo.Debug(this, "Starting fb invite dialog");

        var parameters = new Dictionary<string, string>() { };
        parameters.Add("message", GlobalConstants.ShareStrings.FBInviteFriendsMessage);
        parameters.Add("ref", "invite");
        parameters.Add("title", GlobalConstants.ShareStrings.FBInviteTitle);
        FBRequestData request_data = new FBRequestData();
        request_data.type = "i";
        request_data.uid = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        FbSerializeRequestData(request_data, delegate(string data_str){
            parameters.Add("data", data_str);
            
            AddExcludeIdsParameterForFriendsWithInstalledGame(parameters);
                
            zalleZo.Debug(this, "Showing fb invite dialog");
            
            callback(parameters);
            
            Bugsnag.leaveBreadcrumb("Facebook invitation dialog opened");
        });
    }
    
    /// <summary>
    /// Adds exclude_ids as a JSON array of the Facebook ids of friends marked as installed, and
    /// only when at least one such friend exists. Errors are logged and the parameters are left
    /// without exclude_ids.
    /// </summary>
    protected void AddExcludeIdsParameterForFriendsWithInstalledGame(Dictionary<string, string> parameters)
    {
        try
        {
            var friendsIdsWithInstalledGame = new List<string>();
            List<SA.Friend> friends = MonoSingleton<SocialAPI>.get.friends;
            foreach(var friend in friends)
            {
                if(!string.IsNullOrEmpty(friend.fb_id) && friend.installed)
                {
                    friendsIdsWithInstalledGame.Add(friend.fb_id);
                }
            }
            if (friendsIdsWithInstalledGame.Count > 0)
                parameters.Add("exclude_ids", JsonWriter.Serialize(friendsIdsWithInstalledGame.ToArray()));
        }
        catch(Exception e)
        {
            zalleZo.Error(e);
        }
    }

    /// <summary>
    /// Reads the result text of a dialog. Text containing "didComplete" counts as a sent invite.
    /// Otherwise, text containing "post_id" counts as a successful share, and the stat and state
    /// follow currentShareType. Any other text is ignored. Because "didComplete" is tested first,
    /// text containing both markers counts only as an invite.
    /// </summary>
    protected void processFbDialogLink(ShareType currentShareType, string message){
        try{
            zalleZo.Warn(this, "processFbDialogLink " + message);
            if ((message.IndexOf("didComplete")) != -1) {
                zalleZo.Debug(this, "Setting fb invites");
                var action = new SetFBInvites(1);
                action.ExecuteImmediatelyIfChanges();

                Bugsnag.leaveBreadcrumb("facebook invitation was sent");
            } else if ((message.IndexOf("post_id")) != -1){
                switch (currentShareType)
                {
                    case ShareType.Replay:
                        MonoSingleton<StatUtils>.get.sendFbShareReplay();
                        DailyReplayShared();
                        break;
                    case ShareType.InGame:
                        MonoSingleton<StatUtils>.get.sendFbShareInGame();
                        var state = new SetFBSharedInGame();
                        state.ExecuteImmediatelyIfChanges();
                        break;
                }
                
                // Records the ident kept by the last fbWithShareReplayFbParam call whenever it is
                // non-empty, whatever the share type.
                if (!string.IsNullOrEmpty(_replayIdentToShare))
                {
                    MonoSingleton<SA>.get.RememberReplayAsShared(_replayIdentToShare);
                }
            }
            else 
            {
                zalleZo.Debug(this, "Not an request dialog");
            }
        }
        catch(Exception e){
            zalleZo.Error(e);
        }
    }

    /// <summary>
    /// Marks today's replay share through a state action; ExecuteImmediatelyIfChanges applies it.
    /// </summary>
    protected void DailyReplayShared(){
        SetDailyReplayShared action = new SetDailyReplayShared();
        action.ExecuteImmediatelyIfChanges();
    }
    
    /// <summary>
    /// Selects the stage or production Graph endpoint from facebook.graph_api_endpoints in config,
    /// falling back to a built-in default, and formats it with the achievement id into the
    /// achievement URL.
    /// </summary>
    protected string fbAchievementUrl(string id){
        string graphApiUrl = g.GetValueOrDefault(MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[]{"facebook", "graph_api_endpoints"}), Feature.IsItFBStageApp() ? "stage" : "prod", "http://apps.facebook.com/galaxycontrol_stage").ToString();
        return string.Format(GlobalConstants.FBAchievementsStrings.FbAchievementsUrl, graphApiUrl, id);
    }

    /// <summary>
    /// Chooses the logEvent overload by whether a value to sum is present, so a null value is left
    /// out rather than sent as zero.
    /// </summary>
    public void logFbEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters)
    {
        if (valueToSum.HasValue)
        {
            FacebookCombo.logEvent(eventName, valueToSum.Value, parameters);
        }
        else
        {
            FacebookCombo.logEvent(eventName, parameters);
        }
    }



    /// <summary>
    /// Builds replay share options with an empty ident and asks the native side whether the message
    /// dialog can be shown. It also resets _replayIdentToShare to empty as a side effect.
    /// canPresent is read as soon as the share call returns.
    /// </summary>
    protected bool canPresentMessageDlg()
    {
        bool canPresent = false;
        fbWithShareReplayFbParam(string.Empty, string.Empty, delegate (Dictionary<string, string> fb_param)
        {
            if (canPresentMessageDialog(fb_param["link"], fb_param["name"], fb_param["caption"],
                    fb_param["description"], fb_param["picture"]))
            {
                canPresent = true;
            }
            else
            {
                canPresent = false;
            }
        });

        return canPresent;
    }

    protected bool canPresentMessageDialog(string link, string name, string caption, string desc, string pic_url)
    {
        zalleZo.Debug(this, "canPresentMessageDialog");
        Bugsnag.leaveBreadcrumb("canPresentMessageDialog");

        // The editor has no Android runtime, so the method answers false without trying the JNI
        // call.
        if (PlatformHelper.currentPlatform() == Platforms.editor)
        {
            return false;
        }

        var result = false;
        try
        {
            // Calls the static instance() of the Android support class, then
            // canPresentMessageDialog on it; the using blocks release the JNI references, and any
            // failure is logged and leaves the answer false.
            using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
            {
                if (klass != null)
                {
                    using (AndroidJavaObject instance = klass.CallStatic<AndroidJavaObject>("instance"))
                    {
                        if (instance != null)
                        {
                            result = instance.Call<bool>("canPresentMessageDialog");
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
        zalleZo.Debug(this, "canPresentMessageDialog: " + result);
        return result;
    }

    /// <summary>
    /// Passes the five share strings to the native shareWithMessageDialog through the same JNI path
    /// as canPresentMessageDialog; it does nothing in the editor, and failures are only logged.
    /// </summary>
    protected void shareWithMessages(string link, string name, string caption, string desc, string pic_url)
    {
        zalleZo.Debug(this, "shareWithMessageDialog");
        Bugsnag.leaveBreadcrumb("shareWithMessageDialog");
        if (PlatformHelper.currentPlatform() == Platforms.editor)
        {
            return;
        }

        try
        {
            using (AndroidJavaClass klass = new AndroidJavaClass("gl.fx.unity_android_library.fxSupport"))
            {
                if (klass != null)
                {
                    using (AndroidJavaObject instance = klass.CallStatic<AndroidJavaObject>("instance"))
                    {
                        if (instance != null)
                        {
                            instance.Call("shareWithMessageDialog", link, name, caption, desc, pic_url);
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

    /// <summary>
    /// Reads the Twitter consumer key and secret from the twitter.&lt;environment&gt; config
    /// section, and initializes the plugin only when both are non-empty.
    /// </summary>
    protected void twitterInit()
    {
        var fbConf = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[] { "twitter", Feature.Env() });
        string consumerKey = g.GetValueOrDefault(fbConf, "consumer_key", string.Empty).ToString();
        string consumerSecret = g.GetValueOrDefault(fbConf, "consumer_secret", string.Empty).ToString();

        if (!string.IsNullOrEmpty(consumerKey) && !string.IsNullOrEmpty(consumerSecret))
        {
            TwitterCombo.init(consumerKey, consumerSecret);
        }
    }

    /// <summary>
    /// Shows the Twitter login dialog with a pair of handlers for the outcome: either outcome
    /// unsubscribes both, then cb gets an empty string on success or the error text on failure.
    /// </summary>
    protected void showTwitterLoginDialog(Action<string> cb)
    {
        Action<string> onLoginSuccess = null;
        Action<string> onLoginFailed = null;

        onLoginSuccess = (string result) =>
        {
            zalleZo.Debug(this, "Twitter login success: " + result);
            TwitterManager.loginSucceededEvent -= onLoginSuccess;
            TwitterManager.loginFailedEvent -= onLoginFailed;
            if (cb != null)
            {
                cb(string.Empty);
            }
        };

        onLoginFailed = (string error) =>
        {
            zalleZo.Debug(this, "Twitter login failed: " + error);
            TwitterManager.loginSucceededEvent -= onLoginSuccess;
            TwitterManager.loginFailedEvent -= onLoginFailed;
            if (cb != null)
            {
                cb(error);
            }
        };

        TwitterManager.loginSucceededEvent += onLoginSuccess;
        TwitterManager.loginFailedEvent += onLoginFailed;

        TwitterCombo.showLoginDialog();
    }

    /// <summary>
    /// Returns the Twitter plugin's login state; subclasses can override it.
    /// </summary>
    public virtual bool twitterIsLoggedIn()
    {
        return TwitterCombo.isLoggedIn();
    }
}
