/*
 * Debug driver that loads recorded battles from the Tests/replays JSON resource, waits for the
 * city view, then draws IMGUI buttons to start a chosen replay and to change speed, graphics
 * level, prefab preview and server-time pausing. A replay button calls BattleReplayStart, which
 * hands the battle to App.SimulateBattle; App then raises OnBattleInstantiated, where this
 * component hooks the view's ViewInitialized and BattleEnd events. ViewInitialized applies the
 * stored speed, and BattleEnd runs StartNextBattle, which unhooks, shows the loading screen,
 * destroys the view and requests the world again. _cityLoaded gates the replay grid: it turns
 * false when a replay starts and true once the city is found or the world is requested.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

public class FakeSceneReplayStarter : MonoBehaviour
{
	private const int Padding = 10;
	
	/// <summary>
	/// Size of each replay button and the screen offset of the replay grid; _width and _height also
	/// size the bottom row of control buttons.
	/// </summary>
	private int _width = 80;
	private int _height = 30;
	private int _top = 60;
	private int _left = 160;
	private BattleMapView _battleMapView;

	private int _battleIndex;

	private class ReplaysData
	{
		public SyncData[] Replays;
	}

	/// <summary>
	/// Filled in Start; BattleReplayStart and the replay grid both do nothing while it is null.
	/// </summary>
	private ReplaysData _replays;

	private bool _cityLoaded = false;
	/// <summary>
	/// When true, BattleReplayStart replaces the replay's deployments with the set built by
	/// CreateDeploys.
	/// </summary>
	private bool m_singleAttack = false;
	private bool m_showFakeAttack = true;
	private int _battleSpeed = 1;
	private bool _serverTimeStoped = false;
	private int _replayLength = 360000;
	/// <summary>
	/// Last nonzero App speed, restored by the Pause button; it starts at 0, so pausing before any
	/// speed was stored restores 0.
	/// </summary>
	private int _speedBeforeZero;

	/// <summary>
	/// Solid-colour button backgrounds, built on first use by GetVoidGreenTexture.
	/// </summary>
	private Texture2D m_greenVoidTexture;
	private Texture2D m_redVoidTexture;

	private void Start()
	{
		StartCoroutine(WaitForCitySceneLoaded());

		var txt = Resources.Load("Tests/replays") as TextAsset;
		_replays = JsonReader.Deserialize<ReplaysData>(txt.text);
	}

	/// <summary>
	/// Polls once per frame until App has a CityMapView, then optionally subscribes to battle
	/// creation and sets _cityLoaded; it yields before the first check, so the flag is never set on
	/// the frame the coroutine starts.
	/// </summary>
	private IEnumerator WaitForCitySceneLoaded(bool subscribe = true)
	{
		while (true)
		{
			yield return null;
			if (MonoSingleton<App>.instance.CityMapView != null)
			{
				if (subscribe)
				{
					MonoSingleton<App>.instance.OnBattleInstantiated += OnBattleInstantiated;
				}
				_cityLoaded = true;
				yield break;
			}
		}
	}

	private void BattleReplayStart()
	{
		if (_replays == null)
		{
			return;
		}

		// An index past the end of the array is ignored.
		if (_battleIndex > _replays.Replays.Length-1)
		{
			return;
		}

		// Sets the static test switches on SyncQueue and StatUtils before the battle is simulated.
		SyncQueue.DontUpdateServerTimeTESTONLY = true;
		StatUtils.DisableStats = true;
		var _battle = _replays.Replays[_battleIndex];
		// Every replay gets the same fixed length and session id before simulation.
		_battle.system.replay_length = _replayLength;
		_battle.system.session_id = "new_session";

		if (m_singleAttack)
		{
			// Six-argument form: prefix "10", levels 1 to 1, 500 between drops, 20000 between
			// levels, 40 between grid points, 50000 between classes; MaxUnitLevel 1 is below 10,
			// so the single class is named "101".
			_battle.deployed_units = CreateDeploys(50000,new DeployUnitsParametersTesting[]{new DeployUnitsParametersTesting("10",1,1,500,20000,40)});

		}
		MonoSingleton<App>.instance.SimulateBattle(_battle);

	}

	/// <summary>
	/// Unhooks from the previous view before hooking the new one, so handlers are not left attached
	/// to an old view.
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

	private void ReturnHomeButtonClicked(object obj)
	{
		if (_serverTimeStoped)
		{
			_battleMapView.ResumeReplayTESTONLY();
		}
		StartCoroutine(WaitForCitySceneLoaded());
	}

	private void BattleViewInitialized()
	{
		MonoSingleton<App>.instance.Speed = _battleSpeed;
	}

	private void BattleEnded()
	{
		// StartNextBattle yields one frame before its teardown, so the view is not unhooked and
		// destroyed inside the BattleEnd callback itself.
		new Job(StartNextBattle());
	}

	private IEnumerator StartNextBattle()
	{
		yield return null;
		_battleMapView.ViewInitialized -= BattleViewInitialized;
		_battleMapView.BattleEnd -= BattleEnded;
		MonoSingleton<App>.instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
		Destroy(_battleMapView);
		_battleMapView = null;
		yield return null;
		MonoSingleton<App>.instance.SendNeedWorldRequest();
		// Set right after the world request, without waiting for a city view, so the replay grid
		// returns on the next OnGUI.
		_cityLoaded = true;
	}
	
	/// <summary>
	/// Builds deploy actions keyed by unit class name: for each parameter set and each level from
	/// MinUnitLevel to MaxUnitLevel, it walks the edge of the square from cityX to fromCityX in
	/// four passes, one action per DeployXYInterval step. The time value "at" grows by
	/// DeployInterval per action; between levels and between parameter sets the last step is
	/// swapped for the matching gap.
	/// </summary>
	public Dictionary<string, SyncData.DeployAction[]> CreateDeploys(int IntervalBetweenDifferentClassesUnitsDeploy,params DeployUnitsParametersTesting[] parameters)
	{
		var deploys = new Dictionary<string, SyncData.DeployAction[]>();
		var deployActionList = new List<SyncData.DeployAction>();

		var padding = 10;
        var at = 0;
        string unitClass;
        SyncData.DeployAction deployAction;
        int x;
        int y;
        // Integer division truncates toward zero; for example an absolute MapOffset of 83 gives
        // cityX = -(80)/2 = -40 and fromCityX = 40.
        int cityX = -(Mathf.Abs(MapView.MapOffset) - 3) /2;
		int fromCityX = -cityX; 
		int overridePrev = 0;
		List<Int2> units = new List<Int2>();
		Int2 unitXY;
		foreach(DeployUnitsParametersTesting param in parameters)
		{
			for(int classLvl = param.MinUnitLevel; classLvl <= param.MaxUnitLevel;classLvl++)
			{
				// Levels get a leading zero only when MaxUnitLevel is at least 10 and the level is
				// below 10: prefix "10", max 12, level 3 gives "1003"; max 5, level 3 gives "103".
				unitClass = param.UnitClassNamePref + ( param.MaxUnitLevel < padding || classLvl >= padding ? classLvl.ToString() : "0" + classLvl.ToString());
				deployActionList.Clear();
				units.Clear();

				// Pass 1 runs along x = fromCityX upward in y, pass 2 along y = fromCityX downward
				// in x, pass 3 along x = cityX downward in y, and pass 4 along y = cityX upward in
				// x. With cityX -40 and step 40, the passes reach 12 points; if Int2 compares by
				// value, the four corners reached twice are skipped, leaving 8 actions.
				for (int i = 1; i <= 4; i++)
				{
					switch (i)
					{
						case 1:
							for (x = cityX; x <= fromCityX; x+=param.DeployXYInterval)
							{
								unitXY = new Int2(fromCityX,x,true);
								if (units.Contains(unitXY))
								{
									continue;
								}else{
									deployAction = new SyncData.DeployAction();
									deployAction.Add("at", at);
									deployAction.Add("x", fromCityX);
									deployAction.Add("y", x);
									deployActionList.Add(deployAction);
									units.Add(unitXY);
									at += param.DeployInterval;
								}
							}
							break;
						case 2:
							for (y = fromCityX; y >= cityX; y-=param.DeployXYInterval)
							{
								unitXY = new Int2(y,fromCityX,true);
								if (units.Contains(unitXY))
								{
									continue;
								}else{
									deployAction = new SyncData.DeployAction();
									deployAction.Add("at", at);
									deployAction.Add("x", y);
									deployAction.Add("y", fromCityX);
									deployActionList.Add(deployAction);
									units.Add(unitXY);
									at += param.DeployInterval;
								}
							}
							break;
						case 3:
							for (x = fromCityX; x >= cityX; x-=param.DeployXYInterval)
							{
								unitXY = new Int2(cityX,x,true);
								if (units.Contains(unitXY))
								{
									continue;
								}else{
									deployAction = new SyncData.DeployAction();
									deployAction.Add("at", at);
									deployAction.Add("x", cityX);
									deployAction.Add("y", x);
									deployActionList.Add(deployAction);
									units.Add(unitXY);
									at += param.DeployInterval;
								}
							}
							break;
						case 4:
							for (y = cityX; y <= fromCityX; y+=param.DeployXYInterval)
							{
								unitXY = new Int2(y,cityX,true);
								if (units.Contains(unitXY))
								{
									continue;
								}else{

									deployAction = new SyncData.DeployAction();
									deployAction.Add("at", at);
									deployAction.Add("x", y);
									deployAction.Add("y", cityX);
									deployActionList.Add(deployAction);
									units.Add(unitXY);
									at += param.DeployInterval;
								}
							}
							break;
					}
				}
				// A class name that recurs, with the same prefix and level in several parameter
				// sets, gets the new actions appended to its existing array.
				if(deploys.ContainsKey(unitClass))
				{
					List<SyncData.DeployAction> subList = new List<SyncData.DeployAction>();
					subList.AddRange(deploys[unitClass]);
					subList.AddRange(deployActionList);
					deploys[unitClass] = subList.ToArray();
				}else{
					deploys.Add(unitClass, deployActionList.ToArray());
				}
				// Undoes the last per-action step so the level gap replaces it: with
				// DeployInterval 500, a last action at 3500 and gap 20000, at goes 4000 → 3500 →
				// 23500.
				at -= param.DeployInterval;
				at += param.IntervalBetweenDifferentLevelsUnitsDeploy;
				overridePrev = param.IntervalBetweenDifferentLevelsUnitsDeploy;
			}
			// The final level gap is swapped for the class gap, so the next parameter set starts
			// IntervalBetweenDifferentClassesUnitsDeploy after the last action, e.g. 3500 + 50000
			// = 53500.
			at -= overridePrev;
			at += IntervalBetweenDifferentClassesUnitsDeploy;
		}
		return deploys;
	}

	/// <summary>
	/// Each colour is built once and cached; later calls return the cached texture whatever size
	/// they ask for.
	/// </summary>
	Texture2D GetVoidGreenTexture( int in_Wsize, int in_Hsize, bool in_isGreen)
	{
		if( (in_isGreen && m_greenVoidTexture==null)
		    ||
		    (!in_isGreen && m_redVoidTexture == null) )
		{
			Color[] pix = new Color[ in_Wsize * in_Hsize ];
			Color colorForDraw = in_isGreen?Color.green:Color.red;
			for(int i = 0; i < pix.Length; i++)
				pix[i] = colorForDraw;
			Texture2D newTexture2D = (Texture2D)(new Texture2D(in_Wsize, in_Hsize));
			newTexture2D.SetPixels(pix);
			newTexture2D.Apply();

			if(in_isGreen) m_greenVoidTexture = newTexture2D;
			else m_redVoidTexture = newTexture2D;
		}
		
		return in_isGreen?m_greenVoidTexture:m_redVoidTexture;
	}
	
	private void OnGUI()
	{
		// The control buttons show while the city is loaded or during a replay; the replay grid
		// further down needs the city loaded and no replay running.
		if (_cityLoaded || MonoSingleton<App>.instance.AppState == AppState.Replay)
		{
			var buttonRect = new Rect(0, 0, 120, 50);

			var style = GUI.skin.label;
			style.alignment = TextAnchor.MiddleCenter;
			style.normal.textColor = Color.black;

			// Green while preview replacement is off and red while it is on; the label drawn over
			// the same rect states the mode.
			if (GUI.Button(buttonRect, GetVoidGreenTexture((int)buttonRect.width, (int)buttonRect.height, !ObjectsPool.instance.ReplacePrefabsFromPreviewFolder)))
			{
				// Clicks on these three buttons only act while the city is loaded, so during a
				// replay they are drawn but change nothing.
				if(_cityLoaded) {
					// Toggling preview prefabs sets the pool-reset flag and restarts the app, then
					// re-receives the last response if App is in the Battle state.
					ObjectsPool.instance.ReplacePrefabsFromPreviewFolder = !ObjectsPool.instance.ReplacePrefabsFromPreviewFolder;
					App.ResetObjectsPool = true;
					MonoSingleton<App>.instance.RestartApp(false);
					if (MonoSingleton<App>.instance.AppState == AppState.Battle)
					{
						MonoSingleton<App>.instance.ReReceiveLastResponse(false,true);
					}
				}

			}
			GUI.Label(buttonRect, !ObjectsPool.instance.ReplacePrefabsFromPreviewFolder ? "Preview Off" : "Preview On", style);

			// The three toggles sit side by side, each 120 pixels wide.
			buttonRect.x += buttonRect.width;
			if (GUI.Button(buttonRect, GetVoidGreenTexture((int)buttonRect.width, (int)buttonRect.height,!m_singleAttack)))
			{
				if(_cityLoaded) 
					m_singleAttack = !m_singleAttack;
			}
			GUI.Label(buttonRect, !m_singleAttack ? "Mass Battle On" : "Mass Battle Off", style);

			buttonRect.x += buttonRect.width;
			if (GUI.Button(buttonRect, GetVoidGreenTexture((int)buttonRect.width, (int)buttonRect.height,m_showFakeAttack)))
			{
				if(_cityLoaded) 
					m_showFakeAttack = !m_showFakeAttack;
			}
			GUI.Label(buttonRect, !m_showFakeAttack ? "Show Replays" : "Hide Replays", style);

			// Bottom-row buttons are placed from the right edge: with _width 80, Lod2 starts at
			// right-90, Lod1 at right-180, Lod0 at right-270, Stop Server Time at right-450 (160
			// wide), Pause at right-558 and Look camera at right-657.
			var bottomPosition = Screen.height - _height - Padding;
			var rightPosition = Screen.width - 130;
			// GUI.Button is evaluated first, so the button is drawn and reacts to clicks even with
			// no battle view; only the pause/resume toggle is skipped.
			if (
				GUI.Button(
						new Rect(rightPosition - _width * 5 - 50, bottomPosition, _width * 2, _height),
						"Stop Server Time"
				) 
				&& _battleMapView != null
			)
			{
				if (!_serverTimeStoped)
				{
					_battleMapView.PauseReplayTESTONLY();
				}
				else {
					_battleMapView.ResumeReplayTESTONLY();
				}
				_serverTimeStoped = !_serverTimeStoped;
			}

			if (GUI.Button(
					new Rect(rightPosition - _width * 7.3f - 73, bottomPosition, _width, _height),
					"Look camera"
				)
				&& GameCamera.isInstantinated)
			{
				// Looks up a scene object by its fixed instance name and hands it to the look
				// camera; nothing happens if it is absent.
				var go = GameObject.Find("6001.1(Clone)");
				if (go != null)
				{
					GameCamera.instance.lookCamera.Enable(go);
				}
			}

			if (
				GUI.Button(
					new Rect(rightPosition - _width * 6.2f - 62, bottomPosition, _width, _height),
					"Pause"
				))
			{
				// Pause toggles: a nonzero speed is stored and replaced by 0, and a zero speed is
				// replaced by the stored one, e.g. 2 → 0 → 2.
				if (MonoSingleton<App>.instance.Speed > 0)
				{
					_speedBeforeZero = MonoSingleton<App>.instance.Speed;
				}

				MonoSingleton<App>.instance.Speed = MonoSingleton<App>.instance.Speed > 0 ? 0 : _speedBeforeZero;
			}

			if (
				GUI.Button(
					new Rect(rightPosition - _width * 3 - 30, bottomPosition, _width, _height),
					"Lod0"
				))
			{
				// Each LOD button first clears ChangeStatusInUpdateStatus, then sets a fixed
				// graphics level.
				PerformanceMonitor.instance.ChangeStatusInUpdateStatus = false;
				PerformanceMonitor.instance.CurrentStatus = P31PerformanceSettings.GraphicsLevels.Ultra;
			}

			if (
				GUI.Button(
					new Rect(rightPosition - (2 * _width) - 20, bottomPosition, _width, _height),
					"Lod1"
				))
			{
				PerformanceMonitor.instance.ChangeStatusInUpdateStatus = false;
				PerformanceMonitor.instance.CurrentStatus = P31PerformanceSettings.GraphicsLevels.High;
			}

			if (
				GUI.Button(
					new Rect(rightPosition - _width - 10, bottomPosition, _width, _height),
					"Lod2"
				))
			{
				PerformanceMonitor.instance.ChangeStatusInUpdateStatus = false;
				PerformanceMonitor.instance.CurrentStatus = P31PerformanceSettings.GraphicsLevels.Medium;
			}
		}

		if (!_cityLoaded)
		{
			return;
		}

		if (MonoSingleton<App>.instance.AppState == AppState.Replay)
		{
			return;	
		}

		if (_replays == null || _replays.Replays.Length == 0)
		{
			return;
		}

		if (!m_showFakeAttack)
		{
			return;
		}

		var rowCount = 0;
		var yPos = 0;

		// Four buttons per row: index 5 lands in row 1, column 1, at x = 160 + 10 + 80 = 250 and y
		// = 60 + 30*2 + 10 = 130; row 0 sits at y = 90.
		for (var i = 0; i < _replays.Replays.Length; i++)
		{
			if (rowCount == 4)
			{
				yPos++;
				rowCount = 0;
			}

			var t = _replays.Replays[i].system.name;
			if (string.IsNullOrEmpty(t))
			{
				// Unnamed replays are labelled by 1-based position.
				t = (i+1).ToString();
			}
			if (GUI.Button(
				new Rect(
					_left + Padding*rowCount + _width*rowCount,
					_top + _height*(yPos + 1) + Padding*yPos,
					_width, 
					_height
				), t
			))
			{
				_battleIndex = i;
				BattleReplayStart();
				// Hides the grid until the city is loaded again after the battle.
				_cityLoaded = false;
			}
			rowCount++;
		}
	}
}

/// <summary>
/// Settings for one unit class passed to CreateDeploys; the intervals are added to the same "at"
/// value as the deploy actions, and the five-argument constructor fixes MinUnitLevel at 1.
/// </summary>
public class DeployUnitsParametersTesting
{
	public int DeployInterval;
	public int IntervalBetweenDifferentLevelsUnitsDeploy;
	public int MinUnitLevel;
	public int MaxUnitLevel;
	public int DeployXYInterval;
	public string UnitClassNamePref = string.Empty;

	public DeployUnitsParametersTesting(string UnitClassNamePref,int MaxUnitLevel,int DeployInterval,int IntervalBetweenDifferentLevelsUnitsDeploy,int DeployXYInterval)
	{
		this.UnitClassNamePref = UnitClassNamePref;
		this.MinUnitLevel = 1;
		this.MaxUnitLevel = MaxUnitLevel;
		this.DeployInterval = DeployInterval;
		this.IntervalBetweenDifferentLevelsUnitsDeploy = IntervalBetweenDifferentLevelsUnitsDeploy;
		this.DeployXYInterval = DeployXYInterval;
	}
	public DeployUnitsParametersTesting(string UnitClassNamePref,int MinUnitLevel,int MaxUnitLevel,int DeployInterval,int IntervalBetweenDifferentLevelsUnitsDeploy,int DeployXYInterval)
	{
		this.UnitClassNamePref = UnitClassNamePref;
		this.MinUnitLevel = MinUnitLevel;
		this.MaxUnitLevel = MaxUnitLevel;
		this.DeployInterval = DeployInterval;
		this.IntervalBetweenDifferentLevelsUnitsDeploy = IntervalBetweenDifferentLevelsUnitsDeploy;
		this.DeployXYInterval = DeployXYInterval;
	}
}
