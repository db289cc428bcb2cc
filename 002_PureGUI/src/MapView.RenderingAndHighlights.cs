/*
 * Lays out config-defined test units in a grid, renders every map-object category each frame while
 * limiting how many animate, freezes objects and returns attacking units at a fixed pace, fades
 * the border mesh of unavailable cells, keeps beginner-help highlight state, and picks which wall
 * pieces show from the neighbouring walls. FreezeAllObjects runs FreezeRoutine as a job; that
 * routine queues frozen attackers in _returnedUnits, which ReturningUnitsRoutine empties one unit
 * per _period. The highlight methods share _targetObj, _targetMapObj, _highlightClassId,
 * _highlightAction and _lastActionChecked. SetupHighlight runs them in order: reset, set class and
 * action, search, then build the arrow data. UpdateWallVisual reads MapObjectsByPosition and
 * refreshes the neighbouring walls one level deep.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MapView : MonoBehaviour
{
	/// <summary>
	/// With true, creates one unit per "units" config entry, records it in TestUnits and places it
	/// near _testPosition. Ground units are placed first; flying units are held back and placed
	/// afterwards. With false, destroys every created GameObject and empties TestUnits.
	/// </summary>
	private void ShowAllUnits(bool value)
	{
		if (value)
		{
			Dictionary<string, object> units = Config.instance.Value<Dictionary<string, object>>("units");

			// priorIndex is the previous unit code, and X and Y are cell offsets from
			// _testPosition. All three carry over from the ground layout into the flying layout.
			int priorIndex = 0;
			int X = 0;
			int Y = 0;

			// Flying units are grouped by code so that they can be placed after the ground units.
			// Config keys are unique, so each list holds exactly one unit.
			Dictionary<int, List<MapObject>> unitsPerColumn = new Dictionary<int, List<MapObject>>();
			foreach (KeyValuePair<string, object> item in units)
			{
				// Every config key must parse as an int; int.Parse throws on any other text.
				var index = int.Parse(item.Key);
				var newUnit = MapObject.CreateUnit(index, string.Empty);
				// Null results and bomb objects get no placement and are not recorded in
				// TestUnits.
				if (newUnit == null || newUnit is BombBattleMapObject)
				{
					continue;
				}

				if (!TestUnits.ContainsKey(index))
				{
					TestUnits.Add(index, new List<MapObject>());
				}
				TestUnits[index].Add(newUnit);
				newUnit.SetState(new WaitingState(newUnit), false);

				if ((newUnit as Unit).IsFlying)
				{
					if (!unitsPerColumn.ContainsKey(index))
						unitsPerColumn.Add(index, new List<MapObject>());

					unitsPerColumn[index].Add(newUnit);
					continue;
				}

				var pos = _testPosition;
				// Consecutive codes share a row and step 2 cells along x, while a gap in the codes
				// starts a new row 2 cells further along y. Example: codes 1, 2 and 5 get offsets
				// (2,0), (4,0) and (0,2).
				if (newUnit.Code - priorIndex == 1)
				{
					X += 2;
				}
				else if (priorIndex > 0)
				{
					X = 0;
					Y += 2;
				}
				pos.x += X;
				pos.y += Y;

				newUnit.InstantiateUnit(pos);
				newUnit.Position = pos;
				priorIndex = index;
				TestAnimation(newUnit);
			}

			// Same stepping as the ground units, but a gap advances y by 4 instead of 2.
			foreach (var key in unitsPerColumn.Keys)
			{
				if (key - priorIndex == 1)
				{
					X += 2;
				}
				else if (priorIndex > 0)
				{
					X = 0;
					Y += 4;
				}
				foreach (var unit in unitsPerColumn[key])
				{
					var pos = _testPosition;
					pos.y += Y;
					pos.x += X;
					unit.InstantiateUnit(pos);
					unit.Position = pos;
					TestAnimation(unit);
				}
				priorIndex = key;

			}

			// Points the camera at the layout origin, but only if the watcher singleton already
			// exists.
			if (TargetWatcher.isInstantinated)
			{
				TargetWatcher.instance.SetTarget(_testPosition.ToVector3_XZ());
			}
		}
		else
		{
			foreach (var unitCode in TestUnits.Keys)
			{
				foreach (var unit in TestUnits[unitCode])
				{
					if (unit.GameObject != null)
					{
						Destroy(unit.GameObject);
					}
				}
			}
			TestUnits.Clear();
		}
	}

	/// <summary>
	/// Loops and plays the default clip both on the active LOD model and on the BasicTransform.
	/// Either step is skipped when its component or clip is missing.
	/// </summary>
	private void TestAnimation(MapObject unit)
	{
		if (unit.GameObject == null)
		{
			zalleZo.Error(this, "null obj for unit " + unit.Code);
			return;
		}
		var lmix = unit.GameObject.GetComponent<LODScript>();
		if (lmix != null && lmix.ActiveLOD != null)
		{
			lmix.ChangeModelForTests = true;
			var animation = lmix.ActiveLOD.GetComponent<Animation>();
			if (animation != null && animation.clip != null)
			{
				animation.clip.wrapMode = WrapMode.Loop;
				animation.Play(animation.clip.name);
			}
		}

		var props = unit.GameObject.GetComponent<ObjectPropertiesCommon>();
		if (props != null && props.BasicTransform != null)
		{
			var animation = props.BasicTransform.GetComponent<Animation>();
			if (animation != null && animation.clip != null)
			{
				animation.clip.wrapMode = WrapMode.Loop;
				animation.Play(animation.clip.name);
			}
		}
	}

	/// <summary>
	/// Half-open range [MapOffset, MapOffset + MapSize) on both axes. With MapOffset 2 and MapSize
	/// 40, coordinates 2 through 41 are inside and 42 is outside.
	/// </summary>
	public virtual bool PositionIsInsideMap(Int2 position)
	{
		return position.x >= MapOffset && position.x < MapSize + MapOffset && position.y >= MapOffset && position.y < MapSize + MapOffset;
	}

	protected void IncrementServerTime()
	{
		if (SyncQueue.isInstantinated)
		{
			SyncQueue.instance.IncrementServerTime();
		}
	}

	protected void AIRun(long limitTime = long.MaxValue)
	{
		if (ai != null)
		{
			ai.Run(limitTime);
		}
	}

	/// <summary>
	/// Outside battle, when the performance budget allows fewer animations than there are map
	/// objects, only a random subset of Freezables stays animated. Every other case renders and
	/// unfreezes all of them. The other categories are then rendered in a fixed order.
	/// </summary>
	protected void RenderModels(bool battle = true)
	{
		if ((!battle) && PerformanceMonitor.instance.AnimationsAllowedForCurrentPerformance < MapObjectsGeneral.Count)
		{
			// The animated subset is redrawn only after more than 7 seconds of server time. In
			// between, the freeze flags set last time stay as they are.
			if ((SyncQueue.instance.serverTimeSec - _lastTimeAnimationsChanged) > 7)
			{
				_randomIds.Clear();
				for (var i = 0; i < PerformanceMonitor.instance.AnimationsAllowedForCurrentPerformance; i++)
				{
					// The int overload of Random.Range excludes its upper bound, so the picks fall
					// in 0..Count-2. Picks can repeat, so fewer objects than allowed may end up
					// animated.
					_randomIds.Add(UnityEngine.Random.Range(0, Freezables.Count - 1));
				}

				// sameIndex always equals i, so each pick is matched against the object's list
				// position.
				var sameIndex = 0;
				for (var i = 0; i < Freezables.Count; i++)
				{
					var obj = Freezables[i];
					obj.RenderModel();
					if (_randomIds.Contains(sameIndex))
						obj.Unfreeze();
					else
						obj.Freeze();
					sameIndex++;
				}
				_lastTimeAnimationsChanged = SyncQueue.instance.serverTimeSec;
			}
			else
			{
				RenderListOfMapObjects(Freezables);
			}
		}
		else
		{
			// In battle, or within the budget, every freezable object is animated.
			for (var i = 0; i < Freezables.Count; i++)
			{
				var obj = Freezables[i];
				obj.RenderModel();
				obj.Unfreeze();
			}
		}

		RenderListOfMapObjects(_militaryBases);
		RenderListOfMapObjects(Walls);
		RenderListOfMapObjects(Bombs);

		//UNITS ==>
		RenderUnits(UnitsGeneral);
		RenderUnits(SquadUnitsGeneral);
		RenderHeroes(DefenderHeroes);
		RenderHeroes(AttackerHeroes);
		RenderUnits(DefendersSquadUnitsGeneral);
		//UNITS <==

		RenderListOfMapObjects(Drones);
		RenderListOfMapObjects(Bots);
		RenderListOfMapObjects(Heroplaces);
		RenderListOfMapObjects(Squads);
		if (_previewObject != null)
		{
			_previewObject.RenderModel();
		}
	}

	/// <summary>
	/// A null list is ignored.
	/// </summary>
	protected void RenderListOfMapObjects(List<MapObject> list)
	{
		if (list == null)
		{
			return;
		}
		for (var i = 0; i < list.Count; i++)
		{
			list[i].RenderModel();
		}
	}

	protected void RenderHeroes(List<MapObject> heroes)
	{
		if (heroes == null)
		{
			return;
		}
		for (int i = 0; i < heroes.Count; i++)
		{
			heroes[i].RenderModel();
		}
	}

	/// <summary>
	/// Null dictionaries and null per-code lists are both skipped.
	/// </summary>
	protected void RenderUnits(Dictionary<int, List<MapObject>> units)
	{
		if (units == null)
		{
			return;
		}
		foreach (var unitCode in units.Keys)
		{
			if (units[unitCode] == null)
			{
				continue;
			}
			for (var i = 0; i < units[unitCode].Count; i++)
			{
				units[unitCode][i].RenderModel();
			}
		}
	}

	public void SendActions(bool notifyNow = false)
	{
		LibProcessor.instance.ProcessRequests(notifyNow);
	}

	/// <summary>
	/// Returns 0 when there is no command center or it lacks the "fly_by_percent" property.
	/// </summary>
	public int GetFlyByPercent()
	{
		if (CommandCenter == null)
		{
			return 0;
		}
		return (int)CommandCenter.Properties.GetValueOrDefault("fly_by_percent", 0);
	}

	/// <summary>
	/// Targets only the first military base whose ClassId is 60100; if none matches, the camera is
	/// left as it is.
	/// </summary>
	public void MoveCameraToMilitaryBase()
	{
		for (int i = 0; i < _militaryBases.Count; i++)
		{
			var mapObject = _militaryBases[i];
			if (mapObject.ClassId == 60100)
			{
				TargetWatcher.instance.SetTarget(mapObject.ObjectTransform);
				break;
			}
		}
	}

	/// <summary>
	/// Prefers ObjectTransform and falls back to the GameObject transform. When both are null,
	/// nothing happens.
	/// </summary>
	public void MoveCameraToObj(MapObject obj, bool persistent = false)
	{
		if (obj == null)
		{
			return;
		}
		if (obj.ObjectTransform != null)
		{
			TargetWatcher.instance.SetTarget(obj.ObjectTransform, true, persistent);
		}
		else if (obj.GameObject != null)
		{
			TargetWatcher.instance.SetTarget(obj.GameObject.transform, true, persistent);
		}
	}

	/// <summary>
	/// With no highlight object found, the whole highlight state is cleared instead.
	/// </summary>
	public void MoveCameraToBeginnersHelpObject()
	{
		if (_targetObj != null)
		{
			TargetWatcher.instance.SetTarget(_targetObj.transform);
		}
		else
		{
			ResetHighlightClassAndAction();
		}
	}

	public System.Collections.Generic.SortedDictionary<ArrowDataType, System.Collections.Generic.List<ArrowData>> RecommendedArrowData
	{
		get
		{
			return _recommendedArrowData;
		}
	}

	public void StopWatcher()
	{
		if (TargetWatcher.isInstantinated)
			TargetWatcher.instance.Stop();
	}

	/// <summary>
	/// Kills any running freeze job first, so that only one FreezeRoutine is active at a time.
	/// </summary>
	protected void FreezeAllObjects(bool skipFrames)
	{
		if (_freezeJob != null)
			_freezeJob.kill();
		_freezeJob = new Job(FreezeRoutine(skipFrames));
	}

	/// <summary>
	/// Takes one unit from the front of _returnedUnits per _period of real time, using
	/// realtimeSinceStartup, which is unaffected by timeScale. Plain units also get a placement
	/// sound and an effect at their GameObject position, or at their map position when there is no
	/// GameObject. Every taken entry is passed to ClearUnit.
	/// </summary>
	private IEnumerator ReturningUnitsRoutine()
	{
		var startedAt = Time.realtimeSinceStartup;

		var deploySoundName = string.Format("{0}.{1}", "units", "placed");
		while (_returnedUnits.Count > 0)
		{
			var unit = _returnedUnits[0];
			_returnedUnits.Remove(unit);

			if (unit.GetObjectType() == MapObjectType.Unit)
			{
				var pos = unit.GameObject != null ? unit.GameObject.transform.position : unit.Position.ToVector3_XZ();
				PlaySound2D(deploySoundName);
				ObjectsPool.instance.request_effect_instantiation("4000000", "1", pos, Quaternion.identity, (unit as Unit).UnitIndex);
			}
			ClearUnit(unit);

			while ((Time.realtimeSinceStartup - startedAt) < _period)
			{
				yield return null;
			}
			startedAt = Time.realtimeSinceStartup;
		}
	}

	private void FreezeDefenders()
	{
		foreach (KeyValuePair<int, List<MapObject>> units in DefendersSquadUnitsGeneral)
		{
			for (int i = 0; i < units.Value.Count; i++)
			{
				MapObject obj = units.Value[i];
				obj.SetState(new FreezeState(obj), false);
			}
		}
		foreach (var heroplace in DefenderHeroes)
		{
			heroplace.SetState(new FreezeState(heroplace), false);
		}
	}

	private IEnumerator FreezeRoutine(bool skipFrames)
	{
		// With skipFrames, the work is spread over frames: one frame before and one after the
		// defenders, then one every tenth frozen attacker. Without it, the routine finishes in a
		// single step.
		if (skipFrames)
			yield return null;

		FreezeDefenders();

		if (skipFrames)
			yield return null;

		int counter = 0;
		foreach (var unitCode in UnitsGeneral.Keys)
		{
			for (var i = 0; i < UnitsGeneral[unitCode].Count; i++)
			{
				var unit = UnitsGeneral[unitCode][i];
				// Units in DeployWaitingState or WaitingState are neither frozen nor queued for
				// return.
				if (unit.ObjState is DeployWaitingState || unit.ObjState is WaitingState)
				{
					continue;
				}
				unit.SetState(new FreezeState(unit), false);
				_returnedUnits.Add(unit);
				counter++;
				if (skipFrames && counter % 10 == 0)
				{
					yield return null;
				}

			}
		}

		foreach (var unitCode in SquadUnitsGeneral.Keys)
		{
			for (var i = 0; i < SquadUnitsGeneral[unitCode].Count; i++)
			{
				var unit = SquadUnitsGeneral[unitCode][i];
				if (unit.ObjState is DeployWaitingState || unit.ObjState is WaitingState)
				{
					continue;
				}
				unit.SetState(new FreezeState(unit), false);
				_returnedUnits.Add(unit);
				counter++;
				if (skipFrames && counter % 10 == 0)
				{
					yield return null;
				}

			}
		}

		for (var i = 0; i < AttackerHeroes.Count; i++)
		{
			var unit = AttackerHeroes[i];
			if (unit.ObjState is DeployWaitingState || unit.ObjState is WaitingState)
			{
				continue;
			}
			unit.SetState(new FreezeState(unit), false);
			_returnedUnits.Add(unit);
			counter++;
			if (skipFrames && counter % 10 == 0)
			{
				yield return null;
			}

		}

		// The returning job is started only in the skipFrames path. It is created before the last
		// loop, so without skipFrames the queued units are not drained here.
		if (skipFrames)
		{
			_returningUnitsJob = new Job(ReturningUnitsRoutine());
		}

		// Freezes every remaining map object. counter continues from the attacker loops, so the
		// first yield here depends on how many attackers were frozen.
		foreach (var obj in this.MapObjectsGeneral.Values)
		{
			if (obj.ObjState is FreezeState)
				continue;

			counter++;
			if (counter % 10 == 0)
			{
				if (skipFrames)
					yield return null;
			}
			obj.SetState(new FreezeState(obj), false);
		}
	}

	public void ResetMeshTimer()
	{
		_meshTimer = SyncQueue.instance.serverTimeSec;
	}

	/// <summary>
	/// The first call, while _lastSetMesh is still 0, starts the show timer. Later calls restart it
	/// only once _showMeshTime seconds have passed since the last restart.
	/// </summary>
	public void UpdateMeshOfUnavailableCells()
	{
		if (_lastSetMesh == 0)
		{
			_lastSetMesh = SyncQueue.instance.serverTimeSec;
			ResetMeshTimer();
			return;
		}

		if ((SyncQueue.instance.serverTimeSec - _lastSetMesh) >= _showMeshTime)
		{
			ResetMeshTimer();
			_lastSetMesh = SyncQueue.instance.serverTimeSec;
		}
	}

	public void ControlMeshVisibility(bool enable, float alpha)
	{
		_meshRenderer.enabled = enable;
		SetMapBorderOpacity(alpha);
	}

	/// <summary>
	/// Runs once. Until it has run, SetMapBorderOpacity does nothing because _borderRenderInit is
	/// false.
	/// </summary>
	private void TryInitBorder()
	{
		if (_borderRenderInit)
			return;

		_borderRenderInit = true;
		_meshRenderer = GetComponent<MeshRenderer>();
		_borderMatterialPropBlock = new MaterialPropertyBlock();
	}

	private void SetMapBorderOpacity(float in_opacity)
	{
		if (!_borderRenderInit)
			return;

		var col = new Color(1, 1, 1, in_opacity);

		//Instanced Shader
		_borderMatterialPropBlock.SetColor(ShaderPropertyIDHolder.TintColor, col);
		_meshRenderer.SetPropertyBlock(_borderMatterialPropBlock);
	}

	/// <summary>
	/// Keeps the mesh visible for _showMeshTime seconds after _meshTimer. Opacity rises toward 0.5
	/// before _timeBeforeFading and falls after it. serverTime is compared with _meshTimer * 1000,
	/// i.e. on a millisecond scale.
	/// </summary>
	protected void ShowMeshOfUnavailableCells()
	{
		TryInitBorder();
		bool isTimeExpired = (SyncQueue.instance.serverTimeSec - _meshTimer) > _showMeshTime;
		if (isTimeExpired)
		{
			if (_meshRenderer.enabled)
			{
				ControlMeshVisibility(false, 0);
			}
		}
		else
		{
			// Re-enabling sets alpha 0; the code below then sets the actual opacity in the same
			// call.
			if (!_meshRenderer.enabled)
			{
				ControlMeshVisibility(true, 0);
			}
		}

		if (isTimeExpired)
		{
			return;
		}

		if (_meshRenderer.enabled && (SyncQueue.instance.serverTimeSec - _meshTimer >= _timeBeforeFading))
		{
			// Fading out. With _showMeshTime 10, _timeBeforeFading 5 and 7 s elapsed: (7000 -
			// 5000) / 5000 = 0.4, giving opacity 0.1.
			var alpha = (float)(SyncQueue.instance.serverTime - (_meshTimer + _timeBeforeFading) * 1000) / (float)((_showMeshTime - _timeBeforeFading) * 1000);
			SetMapBorderOpacity(0.5f - alpha);
		}
		else if ((SyncQueue.instance.serverTimeSec - _meshTimer) < _timeBeforeFading)
		{

			// Fading in. With the same values and 2 s elapsed: 2000 / 5000 = 0.4, giving opacity
			// 0.4. At 3 s the result 0.6 is clamped to 0.5.
			var alpha = (float)(SyncQueue.instance.serverTime - (_meshTimer) * 1000) / (float)((_showMeshTime - _timeBeforeFading) * 1000);
			SetMapBorderOpacity(Mathf.Clamp(0 + alpha, 0, 0.5f));
		}
	}

	public void HideMeshOfUnavailableCells()
	{
		// Moves the timer far into the past, so the next check finds it expired and hides the
		// mesh.
		_meshTimer = SyncQueue.instance.serverTimeSec - int.MaxValue;
		ShowMeshOfUnavailableCells();
	}

	public int HighlightClassId { get { return _highlightClassId; } }
	public string HighlightAction { get { return _highlightAction; } }
	public MapObject TargetMapObj { get { return _targetMapObj; } }
	public GameObject TargetObj { get { return _targetObj; } }
	public string HighlightMessage { get; set; }
	public string HighlightTitle { get; set; }
	public ArrowData HelpArrowData { get { return _arrowData; } }

	/// <summary>
	/// Above MAX_LEVEL_BEGINNERS_HELP, the highlight is cleared instead of set.
	/// </summary>
	public void SetHighlightClassAndAction(int highlightClass, string highlightAction)
	{
		if (UserInfo.instance.level > MAX_LEVEL_BEGINNERS_HELP)
		{
			ResetHighlightClassAndAction();
			return;
		}

		ResetHighlightObject();

		// Force to use right object when accepting the last received quest
		_lastActionChecked = string.Empty;

		// Start time used by HelpTimerIsUp.
		_highlightTimer = Time.time;
		_highlightClassId = highlightClass;
		_highlightAction = highlightAction;
	}

	/// <summary>
	/// A null argument leaves the previous widget data and arrows untouched. Otherwise
	/// _recommendedArrowData is rebuilt: the target-object arrow comes first, then one forms arrow
	/// per entry whose value is a dictionary.
	/// </summary>
	public void SetHighlightFormsWidgets(Dictionary<string, object> highlightFormsWidgets)
	{
		if (highlightFormsWidgets == null)
			return;

		_highlightFormsWidgets = highlightFormsWidgets;
		_recommendedArrowData.Clear();
		// First of all, show a target object if any and if necessary
		if (_targetObj != null && _targetMapObj != null)
		{
			_recommendedArrowData[ArrowDataType.OBJECTS_DATA_KEY] = new List<ArrowData>() { GetTargetObjectArrowData() };
		}

		// After that setup forms - widgets data
		foreach (var data in _highlightFormsWidgets)
		{
			var arrowData = new ArrowData();
			arrowData.ToolName = data.Key;
			var formWidgetData = data.Value as Dictionary<string, object>;
			if (formWidgetData == null)
			{
				continue;
			}
			arrowData.FormName = formWidgetData.GetValueOrDefault("form", string.Empty).ToString();
			arrowData.WidgetName = formWidgetData.GetValueOrDefault("widget", string.Empty).ToString();
			// A missing orientation defaults to South.
			EnumUtils.TryParse(formWidgetData.GetValueOrDefault("orientation", CursorMarkerDirection.South.ToString()).ToString(), out arrowData.Direction);
			arrowData.Type = ArrowDataType.FORMS_DATA_KEY;

			if (!_recommendedArrowData.ContainsKey(arrowData.Type))
			{
				_recommendedArrowData[arrowData.Type] = new List<ArrowData>();
			}

			_recommendedArrowData[arrowData.Type].Add(arrowData);
		}
	}

	/// <summary>
	/// Requires _targetMapObj to be non-null, because its fixed position is read.
	/// </summary>
	private ArrowData GetTargetObjectArrowData()
	{
		ArrowData arrowData = new ArrowData();
		arrowData.Type = ArrowDataType.OBJECTS_DATA_KEY;
		arrowData.Target = _targetObj;
		arrowData.Position = _targetMapObj.GetFixedPosition();
		arrowData.Direction = CursorMarkerDirection.South;
		return arrowData;
	}

	public void ResetHighlightClassAndAction()
	{
		ResetHighlightObject();

		_lastActionChecked = string.Empty;
		// A class id of -1 and an empty action are what Highlight treats as having no highlight.
		_highlightClassId = -1;
		_highlightAction = string.Empty;
		_highlightTimer = 0;
		HighlightMessage = string.Empty;
		HighlightTitle = string.Empty;
		ResetHighglightFormsAndWidgets();
		ClearArrowData();
		RecommendedAchDialogsTool.ForceAsteroidCode = 0;

		// The watcher target is reset only while the tutorial is not yet completed.
		if (TargetWatcher.isInstantinated)
		{
			// LibModel check is added as ResetHighlightClassAndAction can be called before a user is created
			if (ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.instance.TutorialCompleted())
				TargetWatcher.instance.ResetTarget();
		}
	}

	public void ClearArrowData()
	{
		_arrowData = null;
	}

	public void ResetHighglightFormsAndWidgets()
	{
		_highlightFormsWidgets = null;
		_recommendedArrowData.Clear();
	}

	public void ResetHighlightObject()
	{
		// Stops the watcher only if it is following the current highlight object, so unrelated
		// camera targets are kept.
		if (TargetWatcher.isInstantinated && TargetObj != null && TargetObj.transform == TargetWatcher.instance.Target)
		{
			TargetWatcher.instance.ResetTarget();
			TargetWatcher.instance.Stop();
		}
		_targetObj = null;
		_targetMapObj = null;
	}

	/// <summary>
	/// Once HIGHLIGHT_INTERVAL seconds of Time.time have passed since the highlight was set, clears
	/// everything, hides the marker and raises HighlightTimerIsUp.
	/// </summary>
	public bool HelpTimerIsUp()
	{
		if (Time.time - _highlightTimer > HIGHLIGHT_INTERVAL)
		{
			ResetHighlightClassAndAction();
			CursorMarkerTool.Instance.Hide();
			if (HighlightTimerIsUp != null)
			{
				HighlightTimerIsUp();
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// A widget target takes priority over a map object. The object is searched for lazily, and the
	/// result is stored in _arrowData, or cleared when nothing is found.
	/// </summary>
	public void Highlight(RectTransform targetWidget, bool doNotSearchObj = false)
	{
		if (_highlightClassId < 0 || string.IsNullOrEmpty(_highlightAction))
		{
			CursorMarkerTool.Instance.Hide();
			ResetHighlightClassAndAction();
			return;
		}

		if (HelpTimerIsUp())
			return;

		if (targetWidget != null)
		{
			HighlightWidget(targetWidget);
		}
		else
		{
			if (_targetObj == null && !doNotSearchObj)
			{
				SearchObjectToHighlight(_highlightClassId, _highlightAction);
			}
			if (_targetObj == null || _targetMapObj == null)
			{
				ClearArrowData();
				return;
			}

			_arrowData = GetTargetObjectArrowData();
		}
	}

	public void HighlightWidget(RectTransform targetWidget)
	{
		_arrowData = new ArrowData() { Type = ArrowDataType.FORMS_DATA_KEY, UITarget = targetWidget, Direction = CursorMarkerDirection.South };
	}

	public void SetHighlightObj(GameObject obj, MapObject mapObjectToHighlight)
	{
		_targetObj = obj;
		_targetMapObj = mapObjectToHighlight;
	}

	/// <summary>
	/// The lookup key is the class id followed by the action, so a repeated call with the same pair
	/// does nothing until _lastActionChecked is cleared. The key is recorded before the camera-mode
	/// check, so a call made outside Normal mode also counts as checked.
	/// </summary>
	public void SearchObjectToHighlight(int classId, string action, bool force = false, bool searchMaxLevel = false, int objCode = -1)
	{
		string newAction = classId.ToString() + action;
		int minLevel = int.MaxValue;
		int maxLevel = int.MinValue;
		if (_lastActionChecked != newAction)
		{
			_lastActionChecked = newAction;
			if (GameCamera.instance.GameCameraMode == GameCamera.CameraMode.Normal)
			{
				foreach (KeyValuePair<int, MapObject> item in MapObjectsGeneral)
				{
					// Filters on _highlightAction, not on the action parameter. force bypasses
					// both the normal-state check and the upgradeable check.
					if (item.Value.ClassId == classId &&
						(item.Value.RealStateIsNormal() && (_highlightAction != "upgrade" || Array.IndexOf(item.Value.Classes, "upgradeable") != -1) || force))
					{
						if (objCode != -1 && item.Value.Code != objCode)
							continue;

						// Picks the lowest level, or the highest when searchMaxLevel is set; on a
						// tie the first object found is kept. A missing level counts as 0. If
						// nothing matches, the previous target is left in place.
						int level = (int)item.Value.Properties.GetValueOrDefault("level", 0);
						if (searchMaxLevel)
						{
							if (level > maxLevel)
							{
								_targetObj = item.Value.GameObject;
								_targetMapObj = item.Value;
								maxLevel = level;
							}
						}
						else if (level < minLevel)
						{
							_targetObj = item.Value.GameObject;
							_targetMapObj = item.Value;
							minLevel = level;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears the old state, sets the class and action, and searches with force only when moveToObj
	/// is set. The camera moves only if an object was found and moveToObj is set.
	/// </summary>
	public void SetupHighlight(int arrowClassId, string arrowAction, bool moveToObj, Dictionary<string, object> arrowFormsWidgetsNames, bool maxLevel, int objCode = -1)
	{
		ResetHighlightClassAndAction();

		SetHighlightClassAndAction(arrowClassId, arrowAction);
		if (moveToObj)
		{
			SearchObjectToHighlight(_highlightClassId, _highlightAction, true, maxLevel, objCode);
		}
		SetHighlightFormsWidgets(arrowFormsWidgetsNames);
		if (TargetObj != null)
		{
			if (moveToObj)
				MoveCameraToBeginnersHelpObject();
		}

		CursorMarkerTool.Instance.Check();
	}

	public void AdjustRowOfWalls(List<MapObject> walls)
	{
		foreach (var wall in walls)
		{
			AdjustWall(wall, false);
		}
	}

	/// <summary>
	/// The visual is updated before the registration, and the visual update also refreshes the
	/// neighbouring walls.
	/// </summary>
	public void AdjustWall(MapObject obj, bool in_wallPrefubIsChange)
	{
		UpdateWallVisual(obj, true);
		UpdateWallRegistration(obj, in_wallPrefubIsChange);
	}

	/// <summary>
	/// Examines the four orthogonal cells, indexed relative to MapOffset. A neighbour counts only
	/// if it is a wall and either its DestinationY.y matches this wall's or one of the two values
	/// is negative. Same-code walls go into wallsNeighbour, and every counted wall goes into
	/// emptyNeighbour.
	/// </summary>
	private void UpdateWallVisual(MapObject obj, bool in_updateNeighbourWals)
	{
		if (obj == null || obj.GameObject == null)
		{
			return;
		}

		sbyte[,] m2 = new sbyte[4, 2] { { 0, 1 }, { 1, 0 }, { -1, 0 }, { 0, -1 } };

		MapObject[] emptyNeighbour = new MapObject[4];
		MapObject[] wallsNeighbour = new MapObject[4];
		bool onlyWallsNeighbour = true;

		int row = obj.Position.x - MapOffset;
		int col = obj.Position.y - MapOffset;

		for (int i = 0; i < 4; i++)
		{
			int neighbourX = row + m2[i, 0];
			int neighbourY = col + m2[i, 1];
			var neighbourObj = MapObjectsByPosition[neighbourX, neighbourY];

			if (neighbourObj == null)
			{
				continue;
			}

			if (neighbourObj.GetObjectType() != MapObjectType.Wall)
			{
				continue;
			}

			if (in_updateNeighbourWals)
			{
				// Neighbours are refreshed with false, so the recursion goes only one level deep.
				UpdateWallVisual(neighbourObj, false);
			}

			if (neighbourObj.DestinationY.y != obj.DestinationY.y && !(obj.DestinationY.y < 0 || neighbourObj.DestinationY.y < 0))
			{
				continue;
			}

			if (obj.Code == neighbourObj.Code)
			{
				wallsNeighbour[i] = neighbourObj;
			}
			else
			{
				onlyWallsNeighbour = false;
			}


			emptyNeighbour[i] = neighbourObj;

		}

		// Example: a wall whose only counted neighbours are same-code walls at Bottom and Right
		// shows LongWallX alone. Otherwise it shows the tower, plus WallX if there is any wall at
		// Bottom and WallZ if there is any wall at Left.
		bool showTower = false;
		bool showWallX = false;
		bool showWallZ = false;
		bool showLongWallX = false;
		bool showLongWallZ = false;

		/// Long walls determined by wallsNeighbour
		if (onlyWallsNeighbour)
		{
			if (wallsNeighbour[(int)WallNeighborDirection.Bottom] != null && wallsNeighbour[(int)WallNeighborDirection.Right] != null
				&& wallsNeighbour[(int)WallNeighborDirection.Top] == null && wallsNeighbour[(int)WallNeighborDirection.Left] == null)
			{
				showLongWallX = true;
			}
			else if (wallsNeighbour[(int)WallNeighborDirection.Top] != null && wallsNeighbour[(int)WallNeighborDirection.Left] != null
				&& wallsNeighbour[(int)WallNeighborDirection.Bottom] == null && wallsNeighbour[(int)WallNeighborDirection.Right] == null)
			{
				showLongWallZ = true;
			}
		}

		/// Tower and walls on the right and bottom sides fourth determined by emptyNeighbour
		if (showLongWallX == false && showLongWallZ == false)
		{
			showTower = true;

			if (emptyNeighbour[(int)WallNeighborDirection.Bottom] != null)
			{
				showWallX = true;
			}
			if (emptyNeighbour[(int)WallNeighborDirection.Left] != null)
			{
				showWallZ = true;
			}
		}

		// If any piece transform is missing, nothing is toggled, but WallRenderMgr is still
		// notified.
		if (obj.WallXTransform == null || obj.WallZTransform == null || obj.LongWallXTransform == null || obj.LongWallZTransform == null || obj.TowerTransform == null)
		{
			zalleZo.Warn(this, string.Format("Wall prefab has null references. Code {0}", obj.Code));
		}
		else
		{
			obj.TowerTransform.gameObject.SetActive(showTower);

			obj.WallXTransform.gameObject.SetActive(showWallX);
			obj.WallZTransform.gameObject.SetActive(showWallZ);

			obj.LongWallXTransform.gameObject.SetActive(showLongWallX);
			obj.LongWallZTransform.gameObject.SetActive(showLongWallZ);
		}

		WallRenderMgr.instance.DoOnWallSegmentChanged(obj);
	}
}
