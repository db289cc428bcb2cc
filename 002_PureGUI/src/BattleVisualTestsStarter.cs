/*
 * Replays recorded battles one after another once the city map exists. WaitForCitySceneLoaded
 * loads BattleTest entries from a JSON resource and subscribes to battle creation, and
 * BattleTestsStart turns the current entry into a SyncData response for App to simulate.
 * OnBattleInstantiated hooks each new view, and BattleEnded reports the result, advances
 * _battleIndex and schedules the next entry. Server time updates and stats are switched off while
 * entries remain and switched back on after the last one.
 */
using System.Collections.Generic;
using System.Collections;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// One recorded battle as read from JSON. BattleTestsStart reads only Opponent and the BattleResult
/// keys battle_length, battle_log, camera_waypoints and deployed_units.
/// </summary>
[System.Serializable]
public class BattleTest
{
	public bool PVP;
    public Dictionary<string, object> Attaker;
    public Dictionary<string, object> Opponent;
    public Dictionary<string, System.Object> BattleTrophies;
    public Dictionary<string, object> BattleResult;

    /// <summary>
    /// Boxes each int value into an object under the same key. A null input yields an empty
    /// dictionary rather than null, and duplicate keys cannot occur because the source is already a
    /// dictionary.
    /// </summary>
    public static Dictionary<string, object> ConverDictionaryToStringKeyObjectValue(Dictionary<string, int> dic)
    {
        Dictionary<string, object> newDic = new Dictionary<string, object>();
        
        if (dic == null)
        {
            return newDic;
        }

        foreach (KeyValuePair<string, int> pair in dic)
        {
            newDic.Add(pair.Key, pair.Value);
        }
        
        return newDic;
    }
}

[System.Serializable]
public class BattlesTest
{
    public BattleTest[] Battles;
}

public class BattleVisualTestsStarter : MonoBehaviour
{
    private BattleMapView _battleMapView;
    private SyncData _response;
    private BattleTest _battleTest;
    private BattlesTest _battles;
    /// <summary>
    /// Position in _battles.Battles of the battle being simulated. BattleEnded increments it, and
    /// BattleTestsStart ends the run once it reaches the array length.
    /// </summary>
    private int _battleIndex = 0;
    private int _battleSpeed = 10;

    private void Start()
    {
        StartCoroutine(WaitForCitySceneLoaded());
    }
    
    private IEnumerator WaitForCitySceneLoaded()
    {
        // Polls once per frame until App reports a CityMapView. It then subscribes, loads the test
        // data and starts the first battle exactly once before leaving the loop.
        while (true)
        {
            yield return null;
            
            if (MonoSingleton<App>.get.CityMapView != null)
            {
                MonoSingleton<App>.get.OnBattleInstantiated += OnBattleInstantiated;
                string js = Resources.Load("Tests/battle/battleDefeat").ToString();
                _battles = (BattlesTest)JsonReader.Deserialize(js, 0, typeof(BattlesTest));
                BattleTestsStart();
                break;
            }
        }
    }
    
    /// <summary>
    /// Compares values from a response against values from a request, field by field. The six
    /// Equals flags are computed once in the constructor, so later edits to the numeric fields do
    /// not update them or SuccessResult. AreEarnedResourcesEquals, by contrast, compares the
    /// current fields each time it is read.
    /// </summary>
    public class BattleAITestResult
    { // DataResponse
        public string OpponentUid; // Response / User / ResponseUser
        public int OpponentWorldId; // Response / User / ResponseUser
        public bool MineralsAvailableEquals; // Response / Battle
        public bool MineralsEarnedEquals; // Response / Battle
        public bool UraniumAvailableEquals; // Response / Battle
        public bool UraniumEarnedEquals; // Response / Battle
        public bool StarsEquals; // Response / Battle
        public bool DamageEquals; // Response / Battle
        public int MineralsAvailable_Response; // Response / Battle
        public int MineralsAvailable; // Request / Battle
        public int MineralsEarned_Response; // Response / Battle
        public int MineralsEarned; // Request / Battle
        public int UraniumAvailable_Response; // Response / Battle
        public int UraniumAvailable; // Request / Battle
        public int UraniumEarned_Response; // Response / Battle
        public int UraniumEarned; // Request / Battle
        public int Stars_Response; // Response / Battle
        public int Stars; // Request / Battle
        public int DamagePercents_Response; // Response / Battle
        public int DamagePercents; // Request / Battle

        private BattleAITestResult()
        {

        }

        public BattleAITestResult(string OpponentUid, int OpponentWorldId,
                                    int MineralsAvailable_Response, int MineralsEarned_Response, int UraniumAvailable_Response, int UraniumEarned_Response, int Stars_Response, int DamagePercents_Response,
                                    int MineralsAvailable, int MineralsEarned, int UraniumAvailable, int UraniumEarned, int Stars, int DamagePercents)
        {
            this.OpponentUid = OpponentUid;
            this.OpponentWorldId = OpponentWorldId;

            this.MineralsAvailable_Response = MineralsAvailable_Response;
            this.MineralsEarned_Response = MineralsEarned_Response;
            this.UraniumAvailable_Response = UraniumAvailable_Response;
            this.UraniumEarned_Response = UraniumEarned_Response;
            this.Stars_Response = Stars_Response;
            this.DamagePercents_Response = DamagePercents_Response;

            this.MineralsAvailable = MineralsAvailable;
            this.MineralsEarned = MineralsEarned;
            this.UraniumAvailable = UraniumAvailable;
            this.UraniumEarned = UraniumEarned;
            this.Stars = Stars;
            this.DamagePercents = DamagePercents;

            this.MineralsAvailableEquals = this.MineralsAvailable_Response == this.MineralsAvailable;
            this.MineralsEarnedEquals = this.MineralsEarned_Response == this.MineralsEarned;
            this.UraniumAvailableEquals = this.UraniumAvailable_Response == this.UraniumAvailable;
            this.UraniumEarnedEquals = this.UraniumEarned_Response == this.UraniumEarned;
            this.StarsEquals = this.Stars_Response == this.Stars;
            this.DamageEquals = this.DamagePercents_Response == this.DamagePercents;
        }

        public bool AreEarnedResourcesEquals
        {
            get
            {
                return (MineralsEarned == MineralsEarned_Response) && (UraniumEarned == UraniumEarned_Response);
            }
        }

        /// <summary>
        /// Returns false on the first mismatched flag. For example, MineralsEarned 100 against
        /// MineralsEarned_Response 90 leaves MineralsEarnedEquals false, so the result is false
        /// even if everything else matches.
        /// </summary>
        public bool SuccessResult()
        {
            if (!MineralsAvailableEquals)
                return false;
            if (!MineralsEarnedEquals)
                return false;
            if (!UraniumAvailableEquals)
                return false;
            if (!UraniumEarnedEquals)
                return false;
            if (!StarsEquals)
                return false;
            if (!DamageEquals)
                return false;

            return true;
        }
    }
    
    private void BattleTestsStart()
    {
        // Past the last entry the run is over. The handler is removed and the test-only switches
        // are restored, so later battles are not hooked and normal syncing resumes.
        if (_battleIndex >= _battles.Battles.Length)
        {
            MonoSingleton<App>.get.OnBattleInstantiated -= OnBattleInstantiated;
            SyncQueue.DontUpdateServerTimeTESTONLY = false;
            StatUtils.DisableStats = false;
            return;
        }

        // Keeps server time and stats from being changed by the simulated battles while entries
        // remain.
        SyncQueue.DontUpdateServerTimeTESTONLY = true;
        StatUtils.DisableStats = true;

        if (_battles == null)
            return;
        
        if (_battles.Battles.Length == 0)
            return;
        
        _battleTest = _battles.Battles[_battleIndex];

        _response = new SyncData();
        _response.system = new SyncData.SystemResponse();
        _response.system.has_replay = 1;
        // battle_length may arrive as any numeric type from JSON, so it is printed and reparsed as
        // an int.
        _response.system.replay_length = int.Parse(_battleTest.BattleResult["battle_length"].ToString());
        _response.system.opponent_world_created_at = 0;
        _response.system.session_id = ClassSingleton<LibModel>.get.SessionId;
        
        _response.opponent = _battleTest.Opponent;
        _response.battle_log = (string)_battleTest.BattleResult["battle_log"];
        _response.camera_waypoints = ConvertToStringKeyWaypointValue((Dictionary<string, object>)_battleTest.BattleResult["camera_waypoints"]);
        
        _response.deployed_units = ConvertToStringKeyDeployActionsValue((Dictionary<string, object>)_battleTest.BattleResult["deployed_units"]);
                
        // The chain continues only through the OnBattleInstantiated and BattleEnd handlers in this
        // class. If no BattleEnd follows, no further entries run.
        MonoSingleton<App>.get.SimulateBattle(_response);
    }

    private void OnBattleInstantiated(BattleMapView battle)
    {
        // Detaches from the previous view before switching, so an old view that still raises
        // events cannot call these handlers again.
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
        MonoSingleton<App>.get.Speed = _battleSpeed;
    }

    private void BattleEnded()
    {
        // Reports the finished simulation as a battle action carrying the damage from the view and
        // the current server time. It then asks LibProcessor to process requests.
        BattleAction action = new BattleAction("test", 0, 0, _battleMapView.DamageDone, null, null, null, null, null, null, -1, null, false, MonoSingleton<SyncQueue>.get.serverTimeSec, null, null, false, 0, false, null, false, 0, true, 0, 0, false, false, 0);
        action.Execute(false, false, true, true);

        ClassSingleton<LibProcessor>.get.ProcessRequests(false);

        ++_battleIndex;
        
        // StartNextBattle yields once before calling BattleTestsStart. The next simulation
        // therefore begins on a later step of the job, not inside this BattleEnd handler.
        new Job(StartNextBattle(), true);
    }

    private IEnumerator StartNextBattle()
    {
        yield return null;

        BattleTestsStart();
    }

    /// <summary>
    /// Each key maps to an array of dictionaries holding at, x and y, and each dictionary becomes a
    /// DeployAction with those three values parsed as ints. deployList is cleared and reused for
    /// every key, which works because ToArray copies its contents into a new array each time. For
    /// example, a key with two entries yields a two-element array.
    /// </summary>
    private Dictionary<string, SyncData.DeployAction[]> ConvertToStringKeyDeployActionsValue(Dictionary<string, object> deployed_units)
    {
        Dictionary<string, SyncData.DeployAction[]> newDeployActions = new Dictionary<string, SyncData.DeployAction[]>();
        SyncData.DeployAction newDeployAction;

        List<SyncData.DeployAction> deployList = new List<SyncData.DeployAction>();

        foreach (KeyValuePair<string, object> pair in deployed_units)
        {
            deployList.Clear();
            foreach (Dictionary<string, object> deployAction in (Dictionary<string, object>[])pair.Value)
            {
                int at = int.Parse(deployAction["at"].ToString());
                int x = int.Parse(deployAction["x"].ToString());
                int y = int.Parse(deployAction["y"].ToString());
                
                newDeployAction = new SyncData.DeployAction();
                newDeployAction.Add("at", at);
                newDeployAction.Add("x", x);
                newDeployAction.Add("y", y);

                deployList.Add(newDeployAction);
            }

            newDeployActions.Add(pair.Key, deployList.ToArray());
        }

        return newDeployActions;
    }

    /// <summary>
    /// Reads the array under t for each waypoint key. Elements 0 to 2 form the position, elements 3
    /// to 6 form the rotation in x, y, z, w order, and elements 7 and 8 fill the Waypoint's second
    /// and fourth constructor arguments, so every t array needs at least nine entries.
    /// </summary>
    private Dictionary<string, Waypoint> ConvertToStringKeyWaypointValue(Dictionary<string, object> camera_waypoints)
    {
        Dictionary<string, Waypoint> newCameraWaypoints = new Dictionary<string, Waypoint>();
        Waypoint newWaypoint;

        foreach (KeyValuePair<string, object> pair in camera_waypoints)
        {
            object[] wayPoints = (object[])((Dictionary<string, object>)pair.Value)["t"];
            
            newWaypoint = new Waypoint (new Vector3(
                                            float.Parse(wayPoints[0].ToString()),
                                            float.Parse(wayPoints[1].ToString()),
                                            float.Parse(wayPoints[2].ToString())),
                                        float.Parse(wayPoints[7].ToString()),
                                        new Quaternion(
                                            float.Parse(wayPoints[3].ToString()),
                                            float.Parse(wayPoints[4].ToString()),
                                            float.Parse(wayPoints[5].ToString()),
                                            float.Parse(wayPoints[6].ToString())),
                                        float.Parse(wayPoints[8].ToString()));
            
            newCameraWaypoints.Add(pair.Key, newWaypoint);
        }

        return newCameraWaypoints;
    }
}
