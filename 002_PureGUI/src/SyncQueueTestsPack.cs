/*
 * Tests SyncQueue's handling of failed responses and of several queued requests by replacing the
 * network manager with FaultyWWWNetworkManager, whose Send hands out FaultyWWWwrapper objects
 * carrying scripted errors, a canned response and the posted bytes. Each action method runs as a
 * series of calls: the first sets up the fake manager, stops action flushing, sends the first
 * request and sets _testActionInited; later calls check whether the latest fake request is done,
 * record what they see, then send the next request or finish. Every finishing path resets
 * _testActionInited, _counter and the manager's error index, stops the queue and reenables
 * flushing before returning a finished TestResult. Comparers match the recorded values against
 * each action's expected value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Pathfinding.Serialization.JsonFx;

public class SyncQueueTestsPack : TestsPackBase
{
    public SyncQueueTestsPack(Tester tester) : base(tester) {}

    /// <summary>
    /// Shared by all actions, so only one action can be in progress at a time; each finishing path
    /// sets it back to false.
    /// </summary>
    bool _testActionInited = false;
    /// <summary>
    /// Index of the current request or scripted error; it also drives the fake manager's error
    /// index through SetIndex.
    /// </summary>
    int _counter = 0;
    public override IEnumerator InitTestsRoutine()
    {
        Tests.Add("Error in response", ErrorInResponse());
        Tests.Add("Errors in a row", ErrorsInARow());

        Tests.Add("Two errors, success, send all commands", SendCommandsAfterErrors());

        Tests.Add("Send server command after response", SendServerCommandAfterResponse());

        Tests.Add("Send server commands", SendServerCommands());

        Initialized = true;

        yield return null;
    }

    /// <summary>
    /// Every send fails with "error"; expected true means SyncQueue reports itself offline
    /// afterwards.
    /// </summary>
    TestBase ErrorInResponse()
    {
        TestBase result = new TestBase("Error in response",
            new TestAction[] { new TestAction("Error in response", 0, 0, ErrorResponse, true, null, null) }, null);
        return result;
    }

    TestBase ErrorsInARow()
    {
        // Four rounds: three scripted errors, then an empty error string for success. The expected
        // flags, the error list and the result buffer all need this length, since
        // ErrorsThenSuccess writes one IsOffline value per round.
        var errorsCount = 4;
        TestBase result = new TestBase("Errors in a row",
            new TestAction[] { new TestAction("Three errors in a row then success", 0, 0,
                ErrorsThenSuccess,
                new bool[] { true, true, true, false },
                BoolArrayComparer,
                new string[] { "error", "error", "error", string.Empty}, errorsCount, new bool[errorsCount]
                ) }, null
            );
        return result;
    }

    /// <summary>
    /// Three rounds, the first two failing; the final post body must contain all three command
    /// names, as checked by StringIncludeAllComparer.
    /// </summary>
    TestBase SendCommandsAfterErrors()
    {
        var requests = new List<SyncData.SystemRequest>();

        var request1 = new SyncData.SystemRequest();
        var request2 = new SyncData.SystemRequest();
        var request3 = new SyncData.SystemRequest();

        request1.user_id = UserInfo.Instance.uniqueIdentifier;
        request1.actions = new List<Dictionary<string, object>>();
        request1.actions.Add(new Dictionary<string, object> { { "cmd", "Request 1" }});
        request2.user_id = UserInfo.Instance.uniqueIdentifier;
        request2.actions = new List<Dictionary<string, object>>();
        request2.actions.Add(new Dictionary<string, object> { { "cmd", "Request 2" }});
        request3.user_id = UserInfo.Instance.uniqueIdentifier;
        request3.actions = new List<Dictionary<string, object>>();
        request3.actions.Add(new Dictionary<string, object> { { "cmd", "Request 3" }});

        requests = new List<SyncData.SystemRequest> { request1, request2, request3 };

        var expected = new string[] { "Request 1", "Request 2", "Request 3" };
        TestBase result = new TestBase("Two errors, success, send all commands",
            new TestAction[] { new TestAction("Two errors, success, send all commands", 0, 0,
                SendCommands,
                expected,
                StringIncludeAllComparer,
                requests, new string[] { "error", "error", string.Empty }
                ) }, null
            );
        return result;
    }

    /// <summary>
    /// Two requests where the second is queued while the first is still waiting; each recorded body
    /// must contain the matching command name.
    /// </summary>
    TestBase SendServerCommandAfterResponse()
    {
        var requests = new List<SyncData.SystemRequest>();

        var request1 = new SyncData.SystemRequest();
        var request2 = new SyncData.SystemRequest();

        request1.user_id = UserInfo.Instance.uniqueIdentifier;
        request1.actions = new List<Dictionary<string, object>>();
        request1.actions.Add(new Dictionary<string, object> { { "cmd", "Request 1" }});
        request2.user_id = UserInfo.Instance.uniqueIdentifier;
        request2.actions = new List<Dictionary<string, object>>();
        request2.actions.Add(new Dictionary<string, object> { { "cmd", "Request 2" }});

        requests = new List<SyncData.SystemRequest> { request1, request2 };

        var expected = new string[] { "Request 1", "Request 2" };
        TestBase result = new TestBase("Send server command after response",
            new TestAction[] { new TestAction("Send server command after response", 0, 0,
                SendServerCommandAfterResponseAction,
                expected,
                StringArrayIncludeComparer,
                requests, new string[requests.Count]
                ) }, null
            );
        return result;
    }

    /// <summary>
    /// Three server requests, each sent only after the previous fake request is done; the body
    /// recorded at each index must contain that request's command name.
    /// </summary>
    TestBase SendServerCommands()
    {
        var requests = new List<SyncData.SystemRequest>();

        var request1 = new SyncData.SystemRequest();
        var request2 = new SyncData.SystemRequest();
        var request3 = new SyncData.SystemRequest();

        request1.user_id = UserInfo.Instance.uniqueIdentifier;
        request1.actions = new List<Dictionary<string, object>>();
        request1.actions.Add(new Dictionary<string, object> { { "cmd", "Request 1" }});
        request2.user_id = UserInfo.Instance.uniqueIdentifier;
        request2.actions = new List<Dictionary<string, object>>();
        request2.actions.Add(new Dictionary<string, object> { { "cmd", "Request 2" }});
        request3.user_id = UserInfo.Instance.uniqueIdentifier;
        request3.actions = new List<Dictionary<string, object>>();
        request3.actions.Add(new Dictionary<string, object> { { "cmd", "Request 3" }});

        requests = new List<SyncData.SystemRequest> { request1, request2, request3 };

        var expected = new string[] { "Request 1", "Request 2", "Request 3" };
        TestBase result = new TestBase("Send server commands",
            new TestAction[] { new TestAction("Send server commands", 0, 0,
                SendServerCommandsAction,
                expected,
                StringArrayIncludeComparer,
                requests, new string[requests.Count]
            ) }, null
        );
        return result;
    }

    #region Actions

    /// <summary>
    /// Returns an unfinished result until the fake request is done, then reports
    /// SyncQueue.IsOffline.
    /// </summary>
    TestResult ErrorResponse(params object[] list)
    {
        if (!_testActionInited)
        {
            SyncQueue.Instance.DoNotFlushActions = true;
            var faultyWWWManager = FaultyWWWNetworkManager.GetManager();
            // Registers the fake so NetworkManager.Instance() below returns it and can be cast to
            // FaultyWWWNetworkManager.
            NetworkManager.TestInstanceSet(faultyWWWManager);
            (faultyWWWManager as FaultyWWWNetworkManager).SetError("error");

            var request1 = new SyncData.SystemRequest();
            request1.need_world = 1;
            request1.user_id = UserInfo.Instance.uniqueIdentifier;

            SyncQueue.Instance.SendAction(request1, ActionType.server);
            zalleZo.Debug(this, "ErrorResponse");
            _testActionInited = true;
        }

        var network = NetworkManager.Instance();
        var faulty = network as FaultyWWWNetworkManager;
        // wwwMock stays null until the queue calls Send, so a call made before that just waits.
        if(faulty.wwwMock != null && faulty.wwwMock.IsDone)
        {
            // Read before StopAll so the status comes from the failed response and not from the
            // teardown.
            var result = SyncQueue.Instance.IsOffline;

            SyncQueue.Instance.StopAll();

            _testActionInited = false;
            SyncQueue.Instance.DoNotFlushActions = false;
            return new TestResult(true, result);
        }
        return new TestResult(false, false);
    }

    /// <summary>
    /// False when either side is not a bool array or lengths differ; otherwise compares element by
    /// element.
    /// </summary>
    private bool BoolArrayComparer(object actual, object expected)
    {
        var result = true;
        bool[] actualArray = actual as bool[];
        bool[] expectedArray = expected as bool[];
        result = result && actualArray != null && expectedArray != null;
        if(!result)
            return false;

        result = result && actualArray.Length == expectedArray.Length;
        if(!result)
            return false;

        for(var j = 0; j < actualArray.Length; ++j)
        {
            result = result && (actualArray[j] == expectedArray[j]);
            if (!result)
                return false;
        }

        return true;
    }

    private bool StringIncludeComparer(object actual, object expected)
    {
        zalleZo.Debug(this, "actual:" + actual + " expected:" + expected);
        // Substring match: "{...Request 1...}" contains "Request 1".
        return actual.ToString().Contains(expected.ToString());
    }

    /// <summary>
    /// True only if every expected string occurs in the single actual string; the loop has no early
    /// exit, so each check is logged.
    /// </summary>
    private bool StringIncludeAllComparer(object actual, object expected)
    {
        var result = true;

        string[] expectedArray = expected as string[];
        foreach(var e in expectedArray)
        {
            result = (StringIncludeComparer(actual, e) && result);
        }
        return result;
    }

    /// <summary>
    /// Compares position by position; lengths must match, and each actual string must contain the
    /// expected string at the same index.
    /// </summary>
    private bool StringArrayIncludeComparer(object actual, object expected)
    {
        var result = true;

        string[] actualArray = actual as string[];
        string[] expectedArray = expected as string[];
        if(actualArray == null || expectedArray == null) return false;
        if (actualArray.Length != expectedArray.Length) return false;
        for(var j = 0; j < expectedArray.Length; ++j)
        {
            result = (StringIncludeComparer(actualArray[j], expectedArray[j]) && result);
        }
        return result;
    }

    #region methods for tests
    /// <summary>
    /// Each done fake request records IsOffline at _counter, then moves the error index on and
    /// clears wwwMock so the next call waits for the following Send. With errors
    /// {"error","error","error",""}, rounds 0 to 2 see failures and round 3 sees success, and the
    /// test finishes when _counter reaches 3.
    /// </summary>
    TestResult ErrorsThenSuccess(params object[] list)
    {
        var errors = list[0] as string[];
        var numberOfActions = (int)list[1];
        var resultArray = list[2] as bool[];

        if (!_testActionInited)
        {
            SyncQueue.Instance.DoNotFlushActions = true;
            var faultyWWWManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(faultyWWWManager);
            (faultyWWWManager as FaultyWWWNetworkManager).SetErrors(errors);
            (faultyWWWManager as FaultyWWWNetworkManager).SetResponse(_response);

            var request1 = new SyncData.SystemRequest();
            request1.need_world = 1;
            request1.user_id = UserInfo.Instance.uniqueIdentifier;

            SyncQueue.Instance.SendAction(request1, ActionType.server);
            zalleZo.Debug(this, "ErrorsThenSuccess");
            _testActionInited = true;
        }
        var network = NetworkManager.Instance();
        var faulty = network as FaultyWWWNetworkManager;
        if (faulty.wwwMock != null && faulty.wwwMock.IsDone)
        {
            // The slot is written before _counter advances, so the flags line up with the scripted
            // errors.
            resultArray[_counter] = SyncQueue.Instance.IsOffline;
            if(numberOfActions - 1 == _counter)
            {
                _testActionInited = false;
                _counter = 0;
                // Resets the error index for the next test that uses the manager.
                faulty.SetIndex(_counter);
                SyncQueue.Instance.StopAll();

                SyncQueue.Instance.DoNotFlushActions = false;
                return new TestResult(true, resultArray);
            }
            _counter++;
            faulty.SetIndex(_counter);
            faulty.wwwMock = null;
        }
        else
        {
            return new TestResult(false, resultArray);
        }
        return new TestResult(false, resultArray);
    }

    /// <summary>
    /// The number of rounds equals the number of scripted errors, not the number of requests; each
    /// completed round queues the next request as a user action.
    /// </summary>
    TestResult SendCommands(params object[] list)
    {
        var requests = list[0] as List<SyncData.SystemRequest>;
        var errors = list[1] as string[];
        var numberOfActions = errors.Length;
        if (!_testActionInited)
        {
            SyncQueue.Instance.DoNotFlushActions = true;
            var faultyWWWManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(faultyWWWManager);
            (faultyWWWManager as FaultyWWWNetworkManager).SetErrors(errors);
            (faultyWWWManager as FaultyWWWNetworkManager).SetResponse(_response);

            SyncQueue.Instance.SendAction(requests[_counter], ActionType.server);
            zalleZo.Debug(this, "SendCommands");
            _testActionInited = true;
        }

        var network = NetworkManager.Instance() as FaultyWWWNetworkManager;
        if(network.wwwMock != null && network.wwwMock.IsDone)
        {
            if(numberOfActions - 1 == _counter)
            {
                UTF8Encoding encoder = new UTF8Encoding();
                // Only the final request's post bytes are decoded, so that body has to carry every
                // queued command for the comparer to pass.
                var result = encoder.GetString(network.wwwMock.PostData, 0, network.wwwMock.PostData.Length);
                _testActionInited = false;
                _counter = 0;
                network.SetIndex(_counter);
                SyncQueue.Instance.StopAll();

                SyncQueue.Instance.DoNotFlushActions = false;
                return new TestResult(true, result);
            }
            _counter++;
            SyncQueue.Instance.SendAction(requests[_counter], ActionType.user);
            network.SetIndex(_counter);
            // Clearing wwwMock makes the next call wait for a new Send instead of seeing the
            // finished request again.
            network.wwwMock = null;
            return new TestResult(false, null);
        }

        return new TestResult(false, null);
    }

    /// <summary>
    /// Records the decoded post body of each request at its own index; the test finishes once the
    /// last request is done.
    /// </summary>
    TestResult SendServerCommandsAction(params object[] list)
    {
        var requests = list[0] as List<SyncData.SystemRequest>;
        var resultArray = list[1] as string[];
        var numberOfActions = requests.Count;
        if (!_testActionInited)
        {
            SyncQueue.Instance.DoNotFlushActions = true;
            var faultyWWWManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(faultyWWWManager);
            (faultyWWWManager as FaultyWWWNetworkManager).SetResponse(_response);

            SyncQueue.Instance.SendAction(requests[_counter], ActionType.server);
            zalleZo.Debug(this, "SendServerCommandsAction");
            _testActionInited = true;
        }

        var network = NetworkManager.Instance() as FaultyWWWNetworkManager;
        if(network.wwwMock != null && network.wwwMock.IsDone)
        {
            // wwwMock is cleared after the next SendAction, so the next poll waits for Send to
            // supply the fresh request instead of seeing the finished one again.
            UTF8Encoding encoder = new UTF8Encoding();
            var result = encoder.GetString(network.wwwMock.PostData, 0, network.wwwMock.PostData.Length);
            resultArray[_counter] = result;
            if(numberOfActions - 1 == _counter)
            {
                _testActionInited = false;
                _counter = 0;
                network.SetIndex(_counter);
                SyncQueue.Instance.StopAll();

                SyncQueue.Instance.DoNotFlushActions = false;
                return new TestResult(true, resultArray);
            }
            _counter++;
            SyncQueue.Instance.SendAction(requests[_counter], ActionType.server);
            network.SetIndex(_counter);
            network.wwwMock = null;
        }

        return new TestResult(false, null);
    }

    /// <summary>
    /// _responseReceived means a request body has been recorded and the last request is awaited;
    /// _responsesCounter is the next result slot.
    /// </summary>
    private bool _responseReceived = false;
    private int _responsesCounter = 0;
    /// <summary>
    /// Trace for two requests: while request 0 is still waiting, request 1 is queued and _counter
    /// becomes 1. A done (or still waiting, once _counter &gt; 0) request has its body stored in
    /// slot 0 and sets _responseReceived. The finishing branch then stores the next done body in
    /// slot 1.
    /// </summary>
    TestResult SendServerCommandAfterResponseAction(params object[] list)
    {
        var requests = list[0] as List<SyncData.SystemRequest>;
        var resultArray = list[1] as string[];
        if (!_testActionInited)
        {
            SyncQueue.Instance.DoNotFlushActions = true;
            var faultyWWWManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(faultyWWWManager);
            (faultyWWWManager as FaultyWWWNetworkManager).SetResponse(_response);

            SyncQueue.Instance.SendAction(requests[_counter], ActionType.server);
            zalleZo.Debug(this, "SendServerCommandAfterResponseAction");
            _testActionInited = true;
        }

        var network = NetworkManager.Instance() as FaultyWWWNetworkManager;
        // Finishes only after one body has been recorded, the fake request is done and the last
        // request has been queued.
        if(_responseReceived && network.wwwMock != null && network.wwwMock.IsDone && _counter == requests.Count - 1)
        {
            zalleZo.Debug(this, string.Format("response received. counter {0}", _counter));
            UTF8Encoding encoder = new UTF8Encoding();
            var result = encoder.GetString(network.wwwMock.PostData, 0, network.wwwMock.PostData.Length);

            resultArray[_responsesCounter] = result;

            _responseReceived = false;

            _testActionInited = false;
            _counter = 0;
            _responsesCounter = 0;
            network.SetIndex(_counter);
            SyncQueue.Instance.StopAll();

            SyncQueue.Instance.DoNotFlushActions = false;
            return new TestResult(true, resultArray);
        }

        var isOneRequestReceived = !_responseReceived && network.wwwMock != null && network.wwwMock.IsDone;
        // With a second request already queued, a request still waiting is recorded as well.
        var isStillWaiting = !_responseReceived && network.wwwMock != null && network.wwwMock.Waiting && _counter > 0;
        var isMoreToSend = !_responseReceived && network.wwwMock != null && network.wwwMock.Waiting && _counter < requests.Count - 1;
        if(isMoreToSend)
        {
            zalleZo.Debug(this, "response not yet received. sending another request");
            _counter++;
            // The is- flags were computed before _counter changed, so this call's recording step
            // still uses the earlier values.
            SyncQueue.Instance.SendAction(requests[_counter], ActionType.server);
        }

        if(isOneRequestReceived || isStillWaiting)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            var result = encoder.GetString(network.wwwMock.PostData, 0, network.wwwMock.PostData.Length);
            resultArray[_responsesCounter] = result;
            _responseReceived = true;
            _responsesCounter++;
            // Cleared so the finishing branch only sees a request created by a later Send.
            network.wwwMock = null;
        }

        return new TestResult(false, null);
    }

    /// <summary>
    /// Response text given to the fake manager, which puts it on every wrapper it creates.
    /// </summary>
    string _response = @"{""system"":{""user_id"":""f63471db7f488ffb75ad54a0a1f753ffb7155e78"",""download_time"":1370960085919,""errors"":[],""files"":{""config"":{""/shared_files/config_compiled.json"":""462d402a3197dc703c6cbee28952cefe""}}}}";
    #endregion //methods for tests
    #endregion //Actions
}

/// <summary>
/// NetworkManager whose Send builds a FaultyWWWwrapper with a scripted error and response and keeps
/// it in wwwMock for the tests to inspect.
/// </summary>
public class FaultyWWWNetworkManager : NetworkManager
{
    public FaultyWWWNetworkManager()
    {

    }

    public static NetworkManager GetManager()
    {
		return new FaultyWWWNetworkManager();
	}

    string _error = string.Empty;

    string[] _errors = null;
    /// <summary>
    /// Position in _errors used by the next Send; tests set it through SetIndex.
    /// </summary>
    int _errorIndex = 0;

    string _text = string.Empty;

    public FaultyWWWwrapper wwwMock = null;

    public void SetError(string error)
    {
        _error = error;
    }

    public void SetErrors(string[] errors)
    {
        _errors = errors;
    }

    public void SetResponse(string text)
    {
        _text = text;
    }

    public void SetIndex(int index)
    {
        _errorIndex = index;
    }

    /// <summary>
    /// An error list set through SetErrors takes precedence over the single error; _errorIndex must
    /// lie inside that list. An empty response text leaves the wrapper's text empty.
    /// </summary>
    public override WWWwrapper Send(string url, byte[] postData, System.Collections.Hashtable headers)
    {
        // Each Send replaces wwwMock, so tests only ever see the latest request.
        wwwMock = new FaultyWWWwrapper(url, postData, headers);

        if(_errors != null)
        {
            wwwMock.SetError(_errors[_errorIndex]);
        }
        else if(!string.IsNullOrEmpty(_error))
        {
            wwwMock.SetError(_error);
        }

        if(!string.IsNullOrEmpty(_text))
        {
            wwwMock.SetResponse(_text);
        }

        return wwwMock;
    }
}

/// <summary>
/// WWWwrapper whose error and text return scripted values and which keeps the posted bytes so tests
/// can decode what was sent.
/// </summary>
public class FaultyWWWwrapper : WWWwrapper
{
    string _error = string.Empty;
    string _text = string.Empty;
    /// <summary>
    /// Incremented on every read of error.
    /// </summary>
    public int ErrorCalls = 0;
    private byte[] _postData;

    public FaultyWWWwrapper(string url, byte[] postData, System.Collections.Hashtable headers) : base(url, postData, headers)
    {
        _postData = postData;
    }

    public byte[] PostData 
    { 
        get
        {
            return _postData;
        }
    }

    public override string error
    {
        get
        {
            ErrorCalls++;
            return _error;
        }
    }

    public void SetError(string error)
    {
        _error = error;
    }

    public override string text
    {
        get
        {
            return _text;
        }
    }

    public void SetResponse(string text)
    {
        _text = text;
    }

    /// <summary>
    /// Returns null, so no UnityEngine.WWW object is available for this wrapper.
    /// </summary>
    public override UnityEngine.WWW GetWaitObj()
    {
        return null;
    }
}
