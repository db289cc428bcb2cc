/*
 * Builds processor tests from a JSON description fetched from the server and runs each test action
 * through the client-side processor. InitTestsRoutine deserializes a TestsData map and turns each
 * test's action list into TestAction entries whose trailing arguments ExecuteAction reads by
 * position: config, action data, start state, a world-already-loaded flag, world, ignore flag and
 * opponent. ExecuteAction swaps in the test config, loads the world and opponent only for a test's
 * first action, executes the command and returns the resulting changes string. The application's
 * config is put back at the end of each ExecuteAction call.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class ProcessorTestsPack : TestsPackBase
{
    /// <summary>
    /// Model world and opponent dictionaries handed to LibModel; they are only replaced on a test's
    /// first action, so later actions in the same test run on the model state left by earlier ones.
    /// </summary>
    private Dictionary<string, object> _worldCopy = new Dictionary<string, object>();
    private Dictionary<string, object> _opponentCopy = new Dictionary<string, object>();
    private Dictionary<string, object> _actionCopy = new Dictionary<string, object>();

    public ProcessorTestsPack(Tester tester) : base(tester)
    {
        // Read tests and configs from server
        LoadConfig = true;
    }

    public override IEnumerator InitTestsRoutine()
    {
        // Get tests json from server
        zalleZo.Debug(this, "Getting tests: " + App.Instance.serverUrl + "/get_tests");

        WWW www = new WWW(App.Instance.serverUrl + "/get_tests");
        yield return www;
        TestsData testsData = JsonReader.Deserialize<TestsData>(www.text);

        // If we did deserialize tests data
        if (testsData != null)
        {
            // Iterate all tests as pair <testName, testData>
            foreach (string testName in testsData.Keys)
            {
                // Create test from testData
                zalleZo.Debug(this, "Initializing: " + testName);

                // A test without actions ends the loop over all tests, so neither it nor any test
                // after it is registered.
                if (testsData[testName].actions == null || testsData[testName].actions.Count == 0) break;
                TestAction[] actions = new TestAction[testsData[testName].actions.Count];
                // The test keeps a reference to the actions array, which the loop below fills in
                // place.
                TestBase test = new TestBase(testName, actions, null, null);

                int i = 0;
                foreach (TestsData.Test.ActionData actionData in testsData[testName].actions)
                {
                    // int.MinValue marks "no state given"; ExecuteAction then reads the state of
                    // the action's map object from the model.
                    int state = int.MinValue;
                    if (actionData.action.ContainsKey("state"))
                    {
                        state = (int) actionData.action["state"];
                    }
                    var options = new Dictionary<string, object>();
                    options.Add("configs", testsData[testName].config);

                    if (!testsData[testName].user.ContainsKey("world"))
                    {
                        zalleZo.Error(this, "No world in user!");
                        break;
                    }
                    zalleZo.Debug(this, "New test action: "+actionData.action.ToPrettyString());

                    var world = testsData[testName].user["world"] as Dictionary<string, object>;

                    // The world may be nested under a "world" key beside an "opponent" key;
                    // otherwise the whole dictionary is the world and the opponent is null.
                    var world_world = world.ContainsKey("world") ? world["world"] : world;
                    var opponent = !world.ContainsKey("opponent") ? null : world["opponent"];

                    // Expected changes are opponent_changes followed by changes, the same order
                    // ExecuteAction uses for the actual string: "A" and "B" give "AB". The result
                    // is null only when there is no changes key and opponent_changes is empty.
                    string opponentChanges = DictionaryUtils.GetValueOrDefault(actionData.action, "opponent_changes", string.Empty).ToString();
                    string changes = !actionData.action.ContainsKey("changes") && string.IsNullOrEmpty(opponentChanges) ? null : opponentChanges +
                        actionData.action["changes"].ToString();

                    // i > 0 becomes the world-already-loaded flag, and an expected value of
                    // exactly "ignore" sets the ignore flag.
                    actions[i] = new TestAction(actionData.action["cmd"].ToString(), 0.0f, 0.0f, ExecuteAction,
                        changes,
                    null,
                        options,
                        actionData,
                        state,
                        i > 0,
                        world_world,
                        changes != null && changes == "ignore",
                        opponent);
                    i++;
                }

                // Register test on test pack
                Tests.Add(testName, test);
            }
        }

        // Say that we have registered all tests and ready for work
        Initialized = true;

        yield return null;
    }

    private TestResult ExecuteAction(params object[] list)
    {
        // Turned on for the duration of this action and turned off again once the model has been
        // committed.
        LibProcessor.forceClientProcessorActionsForTESTS = true;
        App.Instance.AppState = AppState.Builder;
        // Save previous configs
        Dictionary<string, object> prevConfigs = MonoSingleton<Config>.Instance.config;

        // Set configs from test
        MonoSingleton<Config>.Instance.config = (Dictionary<string, object>) list[0];
        // Constants are rebuilt right after the swap so they are taken from the test's config.
        ConfigConstants.InitConstants();
        (MonoSingleton<Config>.Instance.config["configs"] as Dictionary<string, object>)["actions"] = (prevConfigs["configs"] as Dictionary<string, object>)["actions"];

        // Set world from test
        TestsData.Test.ActionData actionData = (TestsData.Test.ActionData) list[1];
        // The rest of the method reads the prepared _actionCopy, not the raw test action.
        _actionCopy = BattleAction.PrepareSerializedParamsForBattleModifier(actionData.action);
        // A "battle" command switches the app to Battle; every other command keeps the Builder
        // state set above.
        if(DictionaryUtils.GetValueOrDefault(_actionCopy, "cmd", string.Empty).ToString() == "battle")
        {
            App.Instance.AppState = AppState.Battle;
        }
        bool world_exists = (bool)list[3];
        if (!world_exists)
        {
            var world = (Dictionary<string, object>) list[4];
            var opponent = (Dictionary<string, object>) list[6];
            // The model receives the results of DeepCloneJSON, not the test's own dictionaries.
            _worldCopy.Clear();
            _opponentCopy.Clear();
            _worldCopy = ObjectCopy.DeepCloneJSON(world);
            LibModel.instance.world = _worldCopy;
            if (opponent != null)
            {
                _opponentCopy = ObjectCopy.DeepCloneJSON(opponent);
            }
            // With no opponent this stays the dictionary emptied above, so the model gets an empty
            // dictionary, not null.
            LibModel.instance.opponent = _opponentCopy;
        }

        int state = (int)list[2];
        if (state == int.MinValue)
            state = LibModel.instance.Get("map", _actionCopy["object_id"].ToString(), "state");

        // Expected strings are read before Exec receives _actionCopy; opponent_changes is read
        // again afterwards for the actual result.
        string preChanges = DictionaryUtils.GetValueOrDefault(_actionCopy, "changes", string.Empty).ToString();
        string preOpponentChanges = DictionaryUtils.GetValueOrDefault(_actionCopy, "opponent_changes", string.Empty).ToString();
        zalleZo.Debug(this, "Executing action: " + _actionCopy.ToPrettyString());

        // Execute server action
        Dictionary<string, object> err = LibProcessor.instance.Exec((int) _actionCopy["object_code"],
                                                                    _actionCopy["cmd"].ToString(),
                                                                    state,
                                                                    _actionCopy, false);

        string opponentChanges = DictionaryUtils.GetValueOrDefault(_actionCopy, "opponent_changes", string.Empty).ToString();
        // Actual changes use the same opponent-first order as the expected string built in
        // InitTestsRoutine.
        string clientChanges = opponentChanges + LibModel.instance.GetChangesForServer();

        bool ignoreChanges = (bool) list[5];

        // Commit runs only after GetChangesForServer has been read.
        LibModel.instance.Commit(true);
        LibProcessor.forceClientProcessorActionsForTESTS = false;

        // Print info
        zalleZo.Debug(this, "err: " + err.ToPrettyString());
        zalleZo.Debug(this, string.Format("Actual Changes: {0} \nExpected Changes: {1}", clientChanges, preOpponentChanges + preChanges));
        // The verdict is only logged; the returned result carries "ignore" for ignored actions,
        // which equals the expected value stored for them.
        zalleZo.Debug(this, "Good? " + (ignoreChanges || clientChanges == DictionaryUtils.GetValueOrDefault(_actionCopy, "changes", string.Empty).ToString()));
        MonoSingleton<Config>.Instance.config = prevConfigs;
        
        return new TestResult(true, 
            ignoreChanges ? "ignore" : clientChanges);
    }
}

/// <summary>
/// Maps each test name to its config, user data (which must hold "world") and ordered list of
/// actions.
/// </summary>
public class TestsData : Dictionary<string, TestsData.Test>
{
    public TestsData() : base() {}
    public class Test
    {
        public Dictionary<string, object> config;
        public Dictionary<string, object> user;
        public List<ActionData> actions;
        
        public class ActionData
        {
            public Dictionary<string, object> action;
            public List<object> expect;
            public List<object> not_expect;
            public object errors;
        }
    }
}
