/*
 * Boots a builder-mode test scene and hands it to the GUITester on the same object. Awake sets
 * test flags, waits for the protocol and a restored user id, then starts Initialize, which in
 * order loads the config from the server, initializes forms, fills the model from the 'req'
 * fixture, instantiates the BuilderMapView prefab and finally gives GUITester the view, a
 * screenshots folder and the test data. Fixtures are text assets loaded from Resources under
 * Tests/<TestName>.
 */
using System.Collections;

using UnityEngine;

using PureGUI;

using Action = System.Action;

[RequireComponent(typeof(GUITester))]
public class TestSceneBuilder : MonoBehaviour
{
  public string TestName;
  string _path;

  GUITester _guiTester;

  public GameObject BuilderMapViewPrefab;
  BuilderMapView BuilderMapViewInst;

  void Awake()
  {
    App.get.AppState = AppState.Builder;

    SocialAPI.Testing = true;

    JobManager.Create();

    // Set once here, so TestName must already be assigned before Awake, e.g. in the inspector;
    // 'Shop' gives 'Tests/Shop'.
    _path = "Tests/" + TestName;

    ProtocolCipher.get.waitForProtocolOrExecuteImmediately(delegate
      {
        zalleZo.Debug(this, "Initialized protocol");
        UserInfo.get.restorePreferedIdentifier(delegate
          {
            zalleZo.Debug(this, "Restored uid");
            StartCoroutine(Initialize());
          });
      });
  }

  IEnumerator Initialize()
  {      
    GUIBehaviour.Create();
    SyncQueue.get.DoNotSendRestartApp = true;
    SyncQueue.get.DoNotShowInfoForm = true;

    // Each step is awaited, so forms initialize only after the config has loaded.
    yield return StartCoroutine(CheckConfig());

    yield return StartCoroutine(GUIBehaviour.get.InitializeForms());
    ReadModel();

    yield return StartCoroutine(InstantiateView(true));

    _guiTester = FindObjectOfType(typeof(GUITester)) as GUITester;

    if (_guiTester != null)
    {
      _guiTester.BulderMapView = BuilderMapViewInst;
      _guiTester.screenshotsPath = Application.dataPath + "/screenshots";
      // Setting TestData builds the test queue and starts the first test, so it comes last, after
      // the view is assigned.
      _guiTester.TestData = ReadTestData();
    }
  }
	
  IEnumerator InstantiateView(bool builder)
  {
    if (BuilderMapViewPrefab == null)
			{
			zalleZo.Error(this, "BuilderMapViewPrefab is not setted");
        yield return null;
      }

    BuilderMapViewInst = ((GameObject)Instantiate(BuilderMapViewPrefab)).GetComponent<BuilderMapView>();

    BuilderMapViewInst.DoNotGenerateObstaclesTESTONLY = true;
    BuilderMapViewInst.DoNotStopTimeTESTONLY = true;
  }

  IEnumerator CheckConfig ()
  {
    zalleZo.Debug(this, "Before load config 62");
    LoadConfig();
    zalleZo.Debug(this, "After load config 64");

    // Polls once per frame until Config reports it is loaded.
    while (!Config.get.ConfigLoaded)
    {
      yield return null;
    }

    App.LocalizeConstantMessages();

    zalleZo.Debug(this, "Config loaded 67");
    SyncQueue.get.ServerResponse -= OnResponse;
  }

  void LoadConfig()
  {
    SyncData.SystemRequest request = new SyncData.SystemRequest();

    request.need_world = 0;
    request.user_id = UserInfo.get.uniqueIdentifier;
    ClassSingleton<LibModel>.get.ResetSessionIdToNewSession();
    request.session_id = ClassSingleton<LibModel>.get.SessionId;

    if (UserInfo.get.userName != null)
    {
      request.name = UserInfo.get.userName;
    }

    SyncQueue.get.ServerResponse += OnResponse;

    SyncQueue.get.SendAction(request, ActionType.server);
  }

  /// <summary>
  /// Unsubscribes itself first so only the first server response is handled; only a Completed
  /// status starts loading the main config with the response's config list.
  /// </summary>
  IEnumerator OnResponse (SyncData response, QueueStatus status)
  {
    SyncQueue.get.ServerResponse -= OnResponse;
    zalleZo.Debug(this, "OnResponce 86. Status = " + status.ToString());

    if (status == QueueStatus.Completed)
    {
      yield return StartCoroutine(Config.get.LoadMainConfig(
        App.get.serverUrl, response.system.configs));
    }
  }
	
	GUITestsData ReadTestData()
  {
    string json = GetJSON(TestName);
    GUITestsData testData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<GUITestsData>(json);

		return testData;
  }

  void ReadModel()
  {
    string json = GetJSON("req");
    SyncData sync = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<SyncData>(json);
    App.get.FillModel(sync, AppState.Builder);
  }

  /// <summary>
  /// Loads the Resources text asset at Tests/&lt;TestName&gt;/&lt;fixture&gt;, e.g. Tests/Shop/req
  /// for the model, and returns its text.
  /// </summary>
  string GetJSON(string fixture)
  {
    string fixturePath = string.Format("{0}/{1}", _path, fixture);
    TextAsset jsonData = Resources.Load(fixturePath) as TextAsset;
    if (jsonData == null)
    {
      zalleZo.Error(this, string.Format("{0} not found", fixturePath));
    }
    return jsonData.text;
  }

  void ReadConfig()
  {
    string json = GetJSON("config");
    Config.get.LoadFromJSON(json);
  }
}
