/*
 * Wraps one step of a test: a delegate to run, its arguments, an expected value and an optional
 * comparer, plus a start offset and a retry interval. TestBase calls Execute until the delegate
 * returns a TestResult with completed set, then reads Result to judge it. Reset clears the outcome
 * so the step can run again.
 */
using System.Text;
using UnityEngine;

public class TestAction
{
    public delegate TestResult ActionDelegate(params object[] list);

    public delegate bool CompareDelegate(object actual, object expected);

    private TestAction.ActionDelegate _action;

    private TestAction.CompareDelegate _comparer;

    private object _expectedResult;

    private TestResult _actionResult;

    private float _startTime;

    private float _lastCallTime;

    private float _timeBetweenActions;

    private object[] _paramList;

    private string _id;

    private bool _firstCall = true;

    public TestAction(string id, float startTime, float timeBetweenActions, TestAction.ActionDelegate action, object expectedResult, TestAction.CompareDelegate comparer, params object[] list)
    {
        _id = id;
        _startTime = startTime;
        _action = action;
        _expectedResult = expectedResult;
        _paramList = list;
        _timeBetweenActions = timeBetweenActions;
        _comparer = comparer;
    }

    /// <summary>
    /// The first call runs at once; later calls run only after the interval has passed since the
    /// last one. For example, with an interval of 0.5 and a last call at 10.0, no retry happens
    /// before 10.5. A result with completed false keeps the step pending, and only the first such
    /// call is logged.
    /// </summary>
    public void Execute(StringBuilder logBuilder)
    {
        if (_action != null)
        {
            if (_firstCall || Time.time >= _lastCallTime + _timeBetweenActions)
            {
                _lastCallTime = Time.time;
                _actionResult = _action.Invoke(_paramList);
                if (_actionResult.completed)
                {
                    logBuilder.Append(string.Format("Action with id: '{0}' executed\n", _id));
                    logBuilder.Append(string.Format("The result is: {0}\n", Result.ToString().ToUpper()));
                }
                else
                {
                    if (_firstCall)
                        logBuilder.Append(string.Format("Action with id: '{0}' is executing\n", _id));
                }
                _firstCall = false;
            }
        }
    }

    public bool Executed
    {
        get
        {
            if (_actionResult == null)
                return false;
            return _actionResult.completed;
        }
    }

    public float StartTime
    {
        get
        {
            return _startTime;
        }
    }

    /// <summary>
    /// Uses the comparer when one is set. Otherwise it calls Equals on the actual value, and when
    /// that value is null it passes only if the expected value is also null. A step with no result
    /// yet reads as false.
    /// </summary>
    public bool Result
    {
        get
        {
            if (_actionResult == null)
                return false;
            if (_comparer != null)
                return _comparer(_actionResult.actualResult, _expectedResult);
            if (_actionResult.actualResult != null)
                return _actionResult.actualResult.Equals(_expectedResult);
            return _actionResult.actualResult == _expectedResult;
        }
    }

    public object ActualResult
    {
        get
        {
            if (_actionResult == null)
                return null;
            return _actionResult.actualResult;
        }
    }

    public void Reset()
    {
        _actionResult = null;
        _firstCall = true;
    }
}

/// <summary>
/// completed means the delegate is done, not that it passed; pass or fail comes from comparing
/// actualResult in TestAction.Result.
/// </summary>
public class TestResult
{
    public bool completed;

    public object actualResult;

    public TestResult(bool completed, object result = null)
    {
        this.completed = completed;
        this.actualResult = result;
    }
}
