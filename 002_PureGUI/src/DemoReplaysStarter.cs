/*
 * Plays an endless chain of battle replays fetched from a remote service. Once the city scene
 * exists, it subscribes to battle creation and starts a job that POSTs a JSON request and waits
 * for the reply. The reply is parsed into a dictionary, converted to SyncData and passed to
 * App.get.SimulateBattle. Each battle end starts another fetch, and a fetch that leaves no parsed
 * battle is retried at once, so the loop has no end of its own. Every frame the s key is held
 * advances the speed through 1, 2 and 4.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class DemoReplaysStarter : MonoBehaviour
{
    private BattleMapView _battleMapView;
    private SyncData _response;
    private BattleTest _battleTest;
    private BattlesTest _battles;

    /// <summary>
    /// The speeds cycled by the s key. The index persists across battles and is reapplied when each
    /// battle view initializes.
    /// </summary>
    private List<int> _battleSpeeds = new List<int>{ 1, 2, 4 };
    private int _battleSpeedIndex = 0;

    private string _getRandomBattleUrl = "http://replays.example/admin/get_random_replay";

    private Job _loadRandomBattleJob;
    private Dictionary<string, object> _loadedBattle;

    void Start()
    {
        StartCoroutine(WaitForCitySceneLoaded());
    }

    /// <summary>
    /// Posts a UTF-8 JSON body with a key and an ai_version of 5 to _getRandomBattleUrl through
    /// ZSecureHttpTransport. The callback writes into locals captured by the lambda. An error is
    /// reported, but the response text is still parsed afterwards.
    /// </summary>
    private IEnumerator LoadRandomBattle(string url)
    {
        RequestOptions request_options = new RequestOptions();
        request_options.skipWait = false;
        request_options.doResponseCallback = true;
        request_options.syncWait = false;
        HttpRequest request = new HttpRequest(RequestType.POST, new Uri(_getRandomBattleUrl), request_options);
        request.setContentType(HttpRequest.MIME_JSON);
        request.post_data = new System.Text.UTF8Encoding().GetBytes(JsonWriter.Serialize(new Dictionary<string, object>() { { "key", "YOUR_REPLAY_API_KEY" }, { "ai_version", 5 } }));

        IHttpTransport transport = new ZSecureHttpTransport();
        bool got_response = false;
        string response_error = string.Empty;
        string response_text = string.Empty;
        transport.sendRest(request, 
                           (err, resp) => {
                                response_error = err;
                                response_text = resp;
                                got_response = true;
                           });
        // Waits as many frames as the reply takes, with no upper bound.
        while (!got_response)
        {
            yield return null;
        }
        if (!string.IsNullOrEmpty(response_error))
        {
            zalleZo.Error(this, "Error downloading battle: " + response_error);
        }
        zalleZo.Internal(this, "Got new battle: " + response_text);
        _loadedBattle = JsonReader.Deserialize<Dictionary<string, object>>(response_text);
    }

    private void CreateLoadRandomBattleJob(string url)
    {
        zalleZo.Debug(this, "Loading new battle...");
        _loadedBattle = null;
        // _loadedBattle is cleared before the job starts, so the completion handler can tell
        // whether this fetch produced a battle.
        _loadRandomBattleJob = new Job(LoadRandomBattle(url), true);
        _loadRandomBattleJob.jobComplete += loadRandomBattleJobComplete;
    }

    private void ReleaseLoadRandomBattleJob()
    {
        _loadRandomBattleJob.jobComplete -= loadRandomBattleJobComplete;
        _loadRandomBattleJob = null;
    }

    private void loadRandomBattleJobComplete(bool complete)
    {
        // The old job is unsubscribed and dropped before deciding, so the retry below gets a fresh
        // job and handler.
        ReleaseLoadRandomBattleJob();
        if (_loadedBattle == null)
        {
            zalleZo.Debug(this, "No battle was loaded. Loading again");
            CreateLoadRandomBattleJob(_getRandomBattleUrl);
            return;
        }
        BattleDemoStart();
    }

    private IEnumerator WaitForCitySceneLoaded()
    {
        while (true)
        {
            yield return null;

            zalleZo.Debug(this, "Wating for scene to load");
            
            if (App.get.CityMapView != null)
            {
                App.get.OnBattleInstantiated += OnBattleInstantiated;
                CreateLoadRandomBattleJob(_getRandomBattleUrl);
                yield break;
            }
        }
    }

    void Update()
    {
        if(Input.GetKey("s"))
        {
            // Wraps after the last entry: the index goes 0, 1, 2, 0, giving speeds 1, 2, 4, 1.
            _battleSpeedIndex = (_battleSpeedIndex + 1) % _battleSpeeds.Count;
            App.get.Speed = _battleSpeeds[_battleSpeedIndex];
        }
    }

    private void BattleDemoStart()
    {                
        if(_loadedBattle == null)
            return;

        SyncQueue.DontUpdateServerTimeTESTONLY = true;
        StatUtils.DisableStats = true;

        _response = ConvertToSyncData(_loadedBattle);
        // Cleared after conversion, so the same battle cannot be started twice.
        _loadedBattle = null;

        zalleZo.Debug(this, "Starting new battle replay");

        App.get.SimulateBattle(_response);
    }

    /// <summary>
    /// Only system.replay_length, opponent, camera_waypoints and deployed_units are read from the
    /// reply, and a missing key throws KeyNotFoundException. The session id comes from LibModel,
    /// not from the reply.
    /// </summary>
    private SyncData ConvertToSyncData(Dictionary<string, object> dic)
    {
        SyncData result = new SyncData();
        
        result.system = new SyncData.SystemResponse();
        Dictionary<string, object> system = (Dictionary<string, object>)dic["system"];
        result.system.has_replay = 1;
        result.system.replay_length = int.Parse(system["replay_length"].ToString());
        result.system.session_id = LibModel.get.SessionId;

        result.opponent = (Dictionary<string, object>)dic["opponent"];
        result.camera_waypoints = ConvertToStringKeyWaypointValue((Dictionary<string, object>)dic["camera_waypoints"]);
        result.deployed_units = ConvertToStringKeyDeployActionsValue((Dictionary<string, object>)dic["deployed_units"]);
        
        return result;
    }

    /// <summary>
    /// Moves the handlers from any previous battle to the new one, so only the current battle's
    /// events reach this component.
    /// </summary>
    private void OnBattleInstantiated(BattleMapView battle)
    {
        if (_battleMapView != null)
        {
            _battleMapView.ViewInitialized -= BattleViewInitialized;
            _battleMapView.BattleEnd -= BattleEnded;
        }

        _battleMapView = battle;
        _battleMapView.ViewInitialized += BattleViewInitialized;
        _battleMapView.BattleEnd += BattleEnded;
    }

    private void BattleViewInitialized()
    {
        App.get.Speed = _battleSpeeds[_battleSpeedIndex];
    }

    private void BattleEnded()
    {
        CreateLoadRandomBattleJob(_getRandomBattleUrl);
    }

    private Dictionary<string, SyncData.DeployAction[]> ConvertToStringKeyDeployActionsValue(Dictionary<string, object> deployed_units)
    {
        Dictionary<string, SyncData.DeployAction[]> result = new Dictionary<string, SyncData.DeployAction[]>();
        SyncData.DeployAction sda;
        List<SyncData.DeployAction> values = new List<SyncData.DeployAction>();
        int at;
        int x;
        int y;
        foreach (var item in deployed_units)
        {
            // values is reused, but ToArray copies it, so clearing it here leaves the arrays
            // already stored intact.
            values.Clear();
            // Each value must already be an array of dictionaries, or the cast throws. at, x and y
            // are parsed from their string forms, so numbers and numeric strings both work.
            var item_value_array = (Dictionary<string, object>[])item.Value;
            foreach (Dictionary<string, object> item_value in item_value_array)
            {
                at = int.Parse(item_value["at"].ToString());
                x = int.Parse(item_value["x"].ToString());
                y = int.Parse(item_value["y"].ToString());
                
                sda = new SyncData.DeployAction();
                sda.Add("at", at);
                sda.Add("x", x);
                sda.Add("y", y);

                values.Add(sda);
            }

            result.Add(item.Key, values.ToArray());
        }
                
        return result;
    }

    private Dictionary<string, Waypoint> ConvertToStringKeyWaypointValue(Dictionary<string, object> camera_waypoints)
    {
        Dictionary<string, Waypoint> result = new Dictionary<string, Waypoint>();

        Waypoint wp;

        foreach (var item in camera_waypoints)
        {
            // t must be a nine-number array: 0 to 2 are the position, 3 to 6 are the quaternion x,
            // y, z, w, and 7 and 8 become the second and fourth constructor arguments. t =
            // [1,0,2,0,0,0,1,5,30] gives position (1,0,2), identity rotation, then 5 and 30.
            var t = ((Dictionary<string, object>)item.Value)["t"];
            object[] values = (object[])t;
            wp = new Waypoint(new Vector3(float.Parse(values[0].ToString()), float.Parse(values[1].ToString()), float.Parse(values[2].ToString())),
                                                  float.Parse(values[7].ToString()),
                                                  new Quaternion(float.Parse(values[3].ToString()), float.Parse(values[4].ToString()), float.Parse(values[5].ToString()), float.Parse(values[6].ToString())),
                                                  float.Parse(values[8].ToString())); ;
            result.Add(item.Key, wp);
        }

        return result;
    }
}
