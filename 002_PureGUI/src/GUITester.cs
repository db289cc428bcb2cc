/*
 * Runs scripted GUI tests: setting TestData turns each test's action descriptions into a queue of
 * TestBase objects, subscribes to LibModel model changes and takes the first test. Update then
 * calls Run on the current test each frame; when a test completes its log is reported and the next
 * test is dequeued. Each action delegate receives its GUITestActionData and returns a TestResult
 * whose first argument is false while it is still waiting, as for a click-marker job or a model
 * change. A failed test, or any ERROR or FATAL message captured by the registered logger, halts
 * the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;

using PureGUI;

using Action = System.Action;

public class GUITester : MonoBehaviour
{
	readonly Queue<TestBase> _tests = new Queue<TestBase>();
  public BuilderMapView BulderMapView;
  /// <summary>
  /// Collects ERROR and FATAL messages once registered in Awake; CheckLogErrors reads them after
  /// each test.
  /// </summary>
  fxGUILogger _logger = new fxGUILogger();
	
	/// <summary>
	/// When set, the click message was already sent and ExecuteAction only polls for _changes,
	/// which OnModelChanged fills.
	/// </summary>
	bool _waiting;
	Changes _changes;
	bool initialized;

  bool _stopTesting;

  Job _clickJob;
  public GameObject clickMarker;
  public float clickMarkerTimeout = 1f;

	void Awake()
	{
    zalleZo.RegisterLog(zalleZoLevels.ERROR, _logger);
    zalleZo.RegisterLog(zalleZoLevels.FATAL, _logger);
	}

	public string screenshotsPath;

	/// <summary>
	/// Recreate the screenshots folder, deleting any previous contents
	/// </summary>
	void CreateScreeshotsDirectory()
	{
		if (Directory.Exists(screenshotsPath))
		{
			Directory.Delete(screenshotsPath, true);
		}
		Directory.CreateDirectory(screenshotsPath);
	}

	void CreateTests(GUITestsData testData)
	{
    CreateScreeshotsDirectory();

		foreach (GUITestData data in testData.tests)
		{
			TestAction[] actions = new TestAction[data.actions.Count];
      int i = 0;

      foreach (GUITestActionData action_data in data.actions)
      {
        TestAction.ActionDelegate action_delegate;

        // Types other than screenshot, select and scroll fall back to the widget message action.
        switch (action_data.type)
        {
          case GUIActionType.screenshot: action_delegate = ExecuteScreenshotAction;    break;
          case GUIActionType.select    : action_delegate = ExecuteSelectAction;        break;
          case GUIActionType.scroll    : action_delegate = ExecuteScrollAction;        break;
          default                      : action_delegate = ExecuteAction;              break;
        }

        string requiredChanges = action_data.changes;
        // Actual and expected are compared as exact strings; ChangesToString returns the required
        // text itself on a regex match, so a match compares equal.
        TestAction.CompareDelegate compare_delegate = (ac, ex) => ((string)ac).Equals((string)ex);

        actions[i++] = new TestAction(action_data.id, action_data.timeout, 0f,
          action_delegate, requiredChanges, compare_delegate, new object[] { action_data });
      }

      TestBase test = new TestBase(data.name, actions);
			_tests.Enqueue(test);
		}

		ViewInitialized();
	}

	public GUITestsData TestData
	{
		set { CreateTests(value); }
	}

	void ViewInitialized()
	{
    initialized = true;

		ClassSingleton<LibModel>.get.ModelChangedCallback += OnModelChanged;

		DequeueTest();
	}

	TestBase _currentTest;
	
	void DequeueTest()
	{
		if (_tests.Count > 0)
		{
			_currentTest = _tests.Dequeue();
			_currentTest.Completed += TestCompleted;
		}
		else
		{
			_currentTest = null;
		}
	}

	void TestCompleted ()
	{
    if (_currentTest != null)
    {
      if (!_currentTest.TestResult)
      {
        zalleZo.Error(this, _currentTest.Log);
        _stopTesting = true;
      }
      else
      {
        zalleZo.Debug(this, _currentTest.Log);
      }

		  _currentTest.Completed -= TestCompleted;
    }

    CheckLogErrors();
		
		DequeueTest();
	}

  void CheckLogErrors()
  {
    if (_logger.Log.ContainsKey(zalleZoLevels.ERROR))
    {
      foreach (string line in _logger.Log[zalleZoLevels.ERROR])
      {
        Debug.Log(line);
      }
      _stopTesting = true;
    }

    if (_logger.Log.ContainsKey(zalleZoLevels.FATAL))
    {
      foreach (string line in _logger.Log[zalleZoLevels.FATAL])
      {
        Debug.Log(line);
      }
      _stopTesting = true;
    }
  }

  void Update()
	{
    // A failed test or a logged error freezes the run for the rest of the session; nothing in this
    // class clears the flag.
    if (_stopTesting) return;

    if (initialized && _currentTest != null)
    {
      _currentTest.Run();
    }
	}

  /// <summary>
  /// Serializes changes as Class/Object/Name=Value joined by ';', e.g.
  /// Building/5/level=2;Gold/0/amount=100, trims trailing non-word characters, and matches the
  /// result case-insensitively against requiredChanges used as a whole-string regex. It returns
  /// requiredChanges on a match and the actual text otherwise, so the later string comparison shows
  /// the real changes when a test fails.
  /// </summary>
  static string ChangesToString(Changes changes, string requiredChanges)
  {
    StringBuilder str = new StringBuilder();

    int i = 1;
    foreach (ChangeValue value in changes)
    {
      str.Append(value.Class);
      str.Append("/");
      str.Append(value.Object);
      str.Append("/");
      str.Append(value.Name);
      str.Append("=");
      str.Append(value.Value);

      if (i < changes.Count)
      {
        str.Append(";");
      }

      i++;
    }

    string pattern = "^" + requiredChanges + "$";

    string actual = str.ToString();
    actual = Regex.Replace(actual, @"\W+$", string.Empty);

    return Regex.IsMatch(actual, pattern, RegexOptions.IgnoreCase) ? requiredChanges : actual;
  }

	void OnModelChanged(Changes changes)
	{
		_changes = changes;
	}
  
  TestResult ExecuteScrollAction(params object[] list)
  {
    GUITestActionData actionData = list[0] as GUITestActionData;

    if (actionData == null)
    {
      return new TestResult(true, "Error");
    }

    string pattern = actionData.path;

    // The greedy match keeps everything up to the last 'ScrollList', e.g.
    // 'Panel/ItemsScrollList[3]' gives 'Panel/ItemsScrollList'; the first bracketed number, 3, is
    // the index scrolled to.
    string objectPath = Regex.Match(pattern, @".+ScrollList").Value;
    GameObject target = GameObject.Find(objectPath);
        
    if(target == null)
    {
      zalleZo.Error(this, String.Format("GUI widget {0} not found.", actionData.path));      
      return new TestResult(true, "Error");
    }

    PureScrollList scrollList = target.GetComponent<PureScrollList>();

    int value = 0;
    if (Int32.TryParse(Regex.Match(pattern, @"(?<=\[)\d+(?=\])").Value, out value))
    {      
      scrollList.ScrollTo(value);
      return new TestResult(true, string.Empty);
    }

    return new TestResult(true, "Error");
  }

  TestResult ExecuteSelectAction(params object[] list)
  {
    GUITestActionData actionData = list[0] as GUITestActionData;

    if (actionData != null && actionData.path != string.Empty)
	  {
      GameObject target = GameObject.Find(actionData.path);

      if(target == null)
      {
        zalleZo.Error(this, String.Format("GUI widget {0} not found.", actionData.path));      
        return new TestResult(true, "Error");
      }
      // Without a GameCamera the select counts as done without touching anything.
      if (!GameCamera.isInstantinated)
      {
        return new TestResult(true, string.Empty);
      }

      if (ModalFormsAreAbsent())
      {
        GameCamera.get.raycastControl.OnTouch(target.transform.position);
      }
      else
      {
        zalleZo.Error(this, "Modal form is open");
        return new TestResult(true, "Error");
      }
	  }
	  else
	  {
		  zalleZo.Error(this, "The path to the building is not specified");
	  }

    return new TestResult(true, string.Empty);
  }

  /// <summary>
  /// Treats a form as blocking only when its PureMotionBehaviour has a Motion with TakeScreenshoot
  /// set; forms without one never block.
  /// </summary>
  bool ModalFormsAreAbsent()
  {
    PureForm[] modalForms = FindObjectsOfType(typeof(PureForm)) as PureForm[];
    if (modalForms == null) return true;

    foreach (PureForm form in modalForms)
    {
      PureMotionBehaviour movement = form.GetComponent<PureMotionBehaviour>();

      if (movement != null && movement.Motion != null && movement.Motion.TakeScreenshoot)
        return false;
    }

    return true;
  }

	TestResult ExecuteScreenshotAction(params object[] list)
	{
    GUITestActionData actionData = list[0] as GUITestActionData;
		// Saves to screenshotsPath as '<action id>.png', e.g. id 'shop' gives
		// screenshots/shop.png.
		Application.CaptureScreenshot(string.Format("{0}/{1}.png", screenshotsPath, actionData.id));
    zalleZo.Debug(this, string.Format("Screenshot {0} captured. Time={1}", 
      actionData.id, Time.time));
		return new TestResult(true, string.Empty);
	}

  /// <summary>
  /// Parents the marker to the widget at local z -1, shows it for clickMarkerTimeout seconds, then
  /// detaches and hides it.
  /// </summary>
  IEnumerator Click(PureWidget widget)
  {
    clickMarker.transform.parent = widget.transform;
    clickMarker.transform.localPosition = new Vector3(0, 0, -1);
    clickMarker.SetActive(true);
    yield return new WaitForSeconds(clickMarkerTimeout);
    clickMarker.transform.parent = null;
    clickMarker.SetActive(false);
  }

  /// <summary>
  /// Works over several frames: the first call starts the click-marker job and returns false, calls
  /// during the job return false, and the next call sends the message (SendClickedMessage by
  /// default) to target with widget as argument. With no expected changes it finishes at once;
  /// otherwise it polls until OnModelChanged delivers changes and returns their comparison string.
  /// </summary>
  TestResult ExecuteAction(params object[] list)
  {
    if (_clickJob != null && _clickJob.running)
    {
      return new TestResult(false, string.Empty);
    }

    GUITestActionData actionData = list[0] as GUITestActionData;
		
		if (!_waiting && actionData != null && actionData.path != string.Empty)
		{
			PureWidget widget = FindWidget(actionData.path);
			// An empty target sends the message to the widget itself.
			PureWidget target = actionData.target != string.Empty ? FindWidget(actionData.target) : widget;
			
			if (widget == null || target == null)
			{
				return new TestResult(true, "error");
			}

			try
			{
        string message = actionData.message != string.Empty ? actionData.message : "SendClickedMessage";

        if (_clickJob == null)
        {
          _clickJob = new Job(Click(target));
          return new TestResult(false, string.Empty);
        }

        target.SendMessage(message, widget);
        zalleZo.Debug(this, String.Format("Widget {0} send message {2} successfully, Time={1}",
          actionData.path, Time.time, actionData.message));
			}
			catch
			{
        zalleZo.Error(this, String.Format("Widget {0} has not message {1}", widget.name, actionData.message));
			}
		}

		// Clearing _changes and _clickJob here readies both for the next action.
		if (actionData != null && actionData.changes == string.Empty)
		{
      _changes = null;
      _clickJob = null;
			return new TestResult(true, string.Empty);
		}

		// From here on, repeated calls skip the send block and only wait for a model change.
		_waiting = true;

    if (_changes != null)
		{
      Changes changes = _changes;
			_changes = null;
			_waiting = false;

      string requestString = ChangesToString(changes, actionData.changes);
      zalleZo.Debug(this, String.Format("Changes={0}", requestString));

      _clickJob = null;
      return new TestResult(true, requestString);
		}
			
		return new TestResult(false, string.Empty);
	}

  /// <summary>
  /// Strips a trailing [n] from path and returns n, e.g. 'Button[2]' becomes 'Button' and returns
  /// 2; with no index the path is unchanged and 0 is returned.
  /// </summary>
  int GetWidgetPosition(ref string path)
  {
    Match digitInBrackets = Regex.Match(path, @"(?<=\[)\d+(?=\]$)");

    int postition = 0;
    if (Int32.TryParse(digitInBrackets.Value, out postition))
    {
      path = Regex.Replace(path, @"\[\d+\]$", string.Empty);
    }

    return postition;
  }

  /// <summary>
  /// Resolves a '/'-separated path: the first segment is found with GameObject.Find, and each later
  /// segment is searched below the current transform with SearchAll, taking the match at its [n]
  /// index, 0 by default. Any exception in a step, such as an index past the matches, reports the
  /// path so far and returns null, as does an inactive final object.
  /// </summary>
  PureWidget FindWidget(string widgetPath)
  {
    string[] path = Regex.Split(widgetPath, @"/");

    if (path.Length == 0) return null;

    StringBuilder pathString = new StringBuilder(path[0]);
    GameObject root = GameObject.Find(path[0]);
    
    if (root != null)
    {
      Transform target = root.transform;

      for (int i = 1; i < path.Length; ++i)
      {
        try
        {
          string node = path[i];
          // AppendLine puts each segment on its own line in the error message.
          pathString.AppendLine("/" + node);

          int position = GetWidgetPosition( ref node );

          Transform[] widgets = target.SearchAll(node);
          target = widgets[position];
        }
        catch
        {
          zalleZo.Error(this, String.Format("GUI Element {0} not found", pathString));
          return null;
        }
      }

		if (!target.gameObject.activeSelf)
		{
			zalleZo.Error(this, string.Format("GUI widgets found but not active. Time={0}", Time.time));
			return null;
		}
		return target.GetComponent<PureWidget>();
    }

    zalleZo.Error(this, String.Format("GUI Element {0} not found", pathString));
    return null;
  }
}
