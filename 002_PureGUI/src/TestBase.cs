/*
 * Runs a named test as a list of TestActions driven by repeated Run calls, timing each action by
 * its StartTime against the moment the test started. A call made while not executing resets every
 * action and the log. Further calls execute pending actions until all report done, then log the
 * outcome and raise Completed. In sequential mode one action runs at a time and each finished
 * action restarts the clock for the next; otherwise every due pending action runs on each call.
 * Stop ends a run early and can force a failed result.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TestBase
{
    public delegate void ShowGUI(params object[] list);

    private string _testName;

    private TestAction[] _actions;

    private bool _result;

    private bool _executing;

    private TestBase.ShowGUI showGUI;

    private object[] showGUIParams;

    private bool _sequentialAction;

    private float _timeStarted = -1f;

    // Определяет поведение теста при останове
    private bool _setResultFalseOnStop = true;

    private StringBuilder logBuilder = new StringBuilder();

    public event Callback Completed;

    /// <summary>
    /// A test made this way has no actions, so it counts as completed on its first Run and its
    /// result stays true.
    /// </summary>
    public TestBase()
    {
        _result = true;
    }

    public TestBase(string name, TestAction[] actions, TestBase.ShowGUI showGUI = null, params object[] showGUIParams) : this(name, actions, false, showGUI, showGUIParams)
    {
    }

    public TestBase(string name, TestAction[] actions, bool sequentionalAction, TestBase.ShowGUI showGUI, params object[] showGUIParams)
    {
        _testName = name;
        _actions = actions;
        _result = true;
        this.showGUI = showGUI;
        this.showGUIParams = showGUIParams;
        _sequentialAction = sequentionalAction;
    }

    protected virtual void OnCompleted()
    {
        if (Completed != null)
        {
            Completed();
        }
    }

    public void TestGUI()
    {
        if (showGUI != null)
            showGUI(showGUIParams);
    }

    public List<bool> GetTestResults()
    {
        List<bool> list = new List<bool>();
        foreach (TestAction action in _actions)
        {
            list.Add(action.Result);
        }
        return list;
    }

    public List<object> GetActionResults()
    {
        List<object> list = new List<object>();
        foreach (TestAction action in _actions)
        {
            list.Add(action.ActualResult);
        }
        return list;
    }

    /// <summary>
    /// Folds each action's Result into _result with AND, so once any action fails the value stays
    /// false until ResetTest sets it back to true. A false set by Stop with SetResultFalseOnStop
    /// also sticks here.
    /// </summary>
    public bool TestResult
    {
        get
        {
            if (_actions != null)
                foreach (TestAction action in _actions)
                    _result = _result && action.Result;
            return _result;
        }
    }

    public string Name
    {
        get
        {
            return _testName;
        }
    }

    public float TimeStarted
    {
        get
        {
            return _timeStarted;
        }
    }

    public bool IsExecuting
    {
        get
        {
            return _executing;
        }
    }

    public bool SetResultFalseOnStop
    {
        get
        {
            return _setResultFalseOnStop;
        }
        set
        {
            _setResultFalseOnStop = value;
        }
    }

    /// <summary>
    /// When the test is not executing (first call, or after completion or Stop), it restarts:
    /// actions reset, the log is cleared and the clock is set. Completion is checked before any
    /// actions run, so the call after the last action finishes is the one that logs the result and
    /// raises Completed.
    /// </summary>
    public void Run()
    {
        if (!_executing)
        {
            ResetTest();
            this._timeStarted = Time.time;
            logBuilder.Append(string.Format("test '{0}' started at {1}\n", _testName, this._timeStarted));
        }
        if (!TestCompleted())
        {
            if (_actions != null)
            {
                _executing = true;
                foreach (TestAction action in _actions)
                {
                    if (!action.Executed)
                    {
                        // Actions whose start offset has not been reached are skipped for now; for
                        // example, StartTime 2 on a test started at 5.0 waits until Time.time
                        // reaches 7.0.
                        if (!CheckTime(action))
                            continue;

                        // Only the first pending, due action runs per call. If it finishes, the
                        // clock moves to now, so the next action's StartTime counts from this
                        // point.
                        if (SequentialAction)
                        {
                            action.Execute(logBuilder);
                            if (action.Executed)
                                this._timeStarted = Time.time;
                            break;
                        }
                        else
                        {
                            action.Execute(logBuilder);
                        }

                    }
                }
            }
        }
        else
        {
            _executing = false;
            logBuilder.Append("Test completed with result: " + TestResult.ToString().ToUpper() + "\n");
            OnCompleted();
        }
    }

    private bool CheckTime(TestAction action)
    {
        return Time.time >= this._timeStarted + action.StartTime;
    }

    private void ResetTest()
    {
        logBuilder = new StringBuilder();
        if (_actions != null)
        {
            foreach (TestAction action in _actions)
            {
                action.Reset();
            }
        }
        _result = true;
    }

    public string Log
    {
        get
        {
            return logBuilder.ToString();
        }
    }

    /// <summary>
    /// Leaves the actions as they are; the next Run call sees _executing false and restarts the
    /// test from scratch.
    /// </summary>
    public void Stop()
    {
        _executing = false;
        if (SetResultFalseOnStop)
            _result = false;
        logBuilder.Append("Test stopped\n");
        OnCompleted();
    }

    private bool TestCompleted()
    {
        if (_actions != null)
        {
            foreach (TestAction action in _actions)
            {
                if (!action.Executed)
                    return false;
            }
        }
        return true;
    }

    public bool SequentialAction
    {
        get
        {
            return _sequentialAction;
        }
    }
}
