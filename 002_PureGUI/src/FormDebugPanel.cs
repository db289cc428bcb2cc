/*
 * Builds and drives a sliding in-game debug menu: a tree of buttons and check boxes that run test
 * actions on the battle, camera, graphics, review prompt and social events. Init slides the form
 * in, builds the full element list once, and shows the entries of the current menu level through
 * PrepareScroll. Every entry names its parent layer path. Opening a group pushes the current level
 * on a stack, and Back and Home move back up it. Row clicks first store the clicked item and check
 * box in fields, then call the entry's handler, which reads them. Many handlers edit LibModel's
 * world dictionaries and call ReReceiveLastResponse so a running battle reloads with the change.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
using PureGUI;

/// <summary>
/// The form exposes the scroll list, the navigation buttons and the title. The private delegates
/// are each bound to one handler in the first Init and passed to DebugPanelElement entries.
/// CallbackObject entries also carry a payload, such as a target path or a unit code, that is
/// handed to their handler.
/// </summary>
public class FormDebugPanel : PureForm
{
	public PureScrollList	Scroll;
	public PureButton BackButton;
	public PureButton HomeButton;
	public PureLORLEBEXLabelWidget TitleText;
	
	private CallbackObject OpenGroupCallback;
	private Callback AddFriendCallback;
	private Callback AttackYourselfCallback;
	private Callback AttackYourselfWithPerksCallback;
	private Callback CleanMemoryCallback;
	private Callback ToggleTopAttackCallback;
	private Callback ShowSettingsFormCallback;
	private Callback Create10LocalPushesCallback;
	private Callback ToggleFpsCallback;
	private Callback ToggleLodHUDCallback;
	private Callback TogglePreviewGroupCallback;
	private Callback ToggleFakeBattleHUDCallback;
	private Callback ResetCameraCallback;
	private Callback CameraFlyByCallback;
	private Callback ToggleWaypointHUDCallback;
	private CallbackObject AddUnitsToDeployCallback;
	private CallbackObject AddUnitsToOurSquadCallback;
	private CallbackObject AddUnitsToOpponentSquadCallback;
	private CallbackObject AddVisualDebugCallback;
	private Callback ShowTurretTargetCallback;
	private Callback ShowHPDamageCallback;
	private Callback ToggleDeployLimitCallback;
	private Callback ResetOurSquadCallback;
	private Callback ResetOpponentSquadCallback;
	private Callback PerksAndEnergyCallback;
	private Callback ShowReviewCallback;
	private Callback RateInfoCallback;
	private Callback RateInfoResetCallback;
	private Callback AddOneDayPassedAskForRateInfoCallback;	
	private Callback AddOneDayPassedGameInstalledCallback;
	private Callback LoadPreview1Callback;
	private Callback LoadPreview2Callback;
	private Callback ToggleCameraHeightCallback;
	
	/// <summary>
	/// Slide-in values: the form starts at X = -310 and moves 650 units right to stop at X = 340,
	/// at 2000 units per second.
	/// </summary>
	private float _slideSpeed = 2000f;
	private float _formInitialX = -310f;
	private float _formInitialY = -200f;
	private float _slideBoundary = 650f;
	/// <summary>
	/// _inited makes the element list build only once. _appearing stops a second slide coroutine
	/// from starting until CloseForm clears it.
	/// </summary>
	private bool _inited;
	private bool _appearing;
	
	/// <summary>
	/// _totalScrollElements holds every entry of every level in the order they were added. That
	/// order is also their on-screen order inside a level, because PrepareScroll filters the list
	/// without sorting it.
	/// </summary>
	private List<DebugPanelElement> _totalScrollElements = new List<DebugPanelElement>();
	private List<IScrollItemData> _currentScrollList = new List<IScrollItemData>();
	/// <summary>
	/// _currentMenuLevel holds the hash of a layer path string, not the string itself. The root
	/// path "/r" is hashed once into _rootHashcode, and the stack keeps the hashes of the levels
	/// above the current one.
	/// </summary>
	private string _rootLayerName = "/r";
	private int _rootHashcode = -1;
	private int _currentMenuLevel = -1;
	private Stack<int> _previousMenuLevelsStack = new Stack<int>();
	/// <summary>
	/// Read once at construction, so the first FPS toggle inverts whatever FpsCounter reported at
	/// that moment.
	/// </summary>
	private bool _fpsShown = FpsCounter.FPSEnabled;
	/// <summary>
	/// _unitsMultiplier is the amount each squad click adds to a unit count. _numberOfUnitsToDeploy
	/// is the count written for each deploy click. _oldDeployLimit backs up the battle's unit limit
	/// while _newDeployLimit is in force.
	/// </summary>
	private int _unitsMultiplier = 10;
	private int _numberOfUnitsToDeploy = 100;
	private int _oldDeployLimit = int.MinValue;
	private int _newDeployLimit = 10000;

	public CallbackObject OnFpsInfoClicked;
	/// <summary>
	/// Local mirrors of the preview-group and fake-HUD render switches. Both start off and are
	/// flipped before being sent to SceneRenderMgr.
	/// </summary>
	private bool m_previewGroupIsActive = false;
	private bool m_fakeBattleHUDIsActive = false;
	
	protected override void OnEnable() 
	{
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	public override void  UpdateWidgets() 
	{
		base.UpdateWidgets();
	}

	public FormDebugPanel()
	{
	}

	/// <summary>
	/// Each frame adds PureTimer.DeltaTime * 2000 to progress and places the form at -310 +
	/// progress. At 60 fps that is about 33 units a frame, so the slide takes about 20 frames. On
	/// the frame that passes the boundary, X is clamped to exactly 340 and the coroutine ends.
	/// </summary>
	private IEnumerator AppearRoutine()
	{
		float progress = 0;
		while(progress <= _slideBoundary)
		{
			progress += PureTimer.DeltaTime * _slideSpeed;
			Transform.X = _formInitialX + progress;
			Transform.UpdateTransform();
			if(Transform.X >= _formInitialX + _slideBoundary)
			{
				Transform.X = _formInitialX + _slideBoundary;
				Transform.UpdateTransform();
				yield break;
			}
			yield return null;
		}
	}
	/// <summary>
	/// Static, so fake friend ids keep counting up across all panel instances for the life of the
	/// app.
	/// </summary>
	private static int _friendCounter = 0;
	/// <summary>
	/// Can be called every time the panel opens. The slide starts only if none is running, and the
	/// element tree is built only on the first call. The level is not reset on later calls, so the
	/// panel reopens on the group last shown. PrepareScroll runs on every call.
	/// </summary>
	public void Init()
	{
		if (!_appearing) 
		{
			_appearing = true;
			StartCoroutine(AppearRoutine());
		}
		if (!_inited) 
		{
			_rootHashcode = _rootLayerName.GetHashCode();
			_currentMenuLevel = _rootHashcode;
			TitleText.Text = string.Format("DEBUG (build {0})", BuildSettings.VERSION);

		
			// The handlers are attached only inside the _inited branch, so each delegate holds
			// exactly one handler. Attaching them again would make a click run its handler twice.
			OpenGroupCallback += OpenGroupHandler;
			ShowSettingsFormCallback += ShowSettingsFormHandler;
			AddFriendCallback += AddFriendHandler;
			AttackYourselfCallback += AttackYourselfHandler;
			AttackYourselfWithPerksCallback += AttackYourselfWithPerksHandler;
			ResetCameraCallback += ResetCameraHandler;
			Create10LocalPushesCallback+= Create10LocalPushesHandler;
			CameraFlyByCallback += CameraFlyByHandler;
			ToggleWaypointHUDCallback += WaypointHUDHandler;
			CleanMemoryCallback += CleanMemoryHandler;
			ToggleTopAttackCallback += ToggleTopAttackHandler;
			ToggleFpsCallback += ToggleFpsHandler;
			ToggleLodHUDCallback += ToggleLodHUDHandler;
			TogglePreviewGroupCallback += TogglePreviewGroupHandler;
			ToggleFakeBattleHUDCallback += ToggleFakeBattleHUDHandler;
			AddUnitsToDeployCallback += AddUnitsToDeployHandler;
			AddUnitsToOurSquadCallback += AddUnitsToOurSquadHandler;
			AddUnitsToOpponentSquadCallback += AddUnitsToOpponentSquadHandler;
			ResetOurSquadCallback += ResetOurSquadHandler;
			ResetOpponentSquadCallback += ResetOpponentSquadHandler;
			AddVisualDebugCallback += AddPathForUnit;
			ShowTurretTargetCallback += ShowTurretTarget;
			ShowHPDamageCallback += ShowHPDmg;
			ToggleDeployLimitCallback += ToggleDeployUnitsLimitHandler;
			PerksAndEnergyCallback += PerksAndEnergyHandler;
			ShowReviewCallback += ShowReviewHandler;
			LoadPreview1Callback += LoadPreview1;
			LoadPreview2Callback += LoadPreview2;
			RateInfoCallback += RateInfoHandler;
			RateInfoResetCallback += RateInfoResetHandler;
			AddOneDayPassedAskForRateInfoCallback += AddOneDayPassedToRateInfoHandler;
			AddOneDayPassedGameInstalledCallback += AddOneDayPassedToGameInstalledHandler;
			ToggleCameraHeightCallback += ToggleCameraHeight;

			// Group headers use OpenGroupCallback with the child path as payload. A header only
			// shows its children if that payload is spelled exactly like the parent path used by
			// those children.
			_totalScrollElements.Add(new DebugPanelElement("#G[BATTLE]##", "/r", OpenGroupCallback, "/r/battle", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[PERKS]##", "/r", OpenGroupCallback, "/r/perks", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[CAMERA]##", "/r", OpenGroupCallback, "/r/camera", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[GRAPHICS]##", "/r", OpenGroupCallback, "/r/graphics", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[MISC]##", "/r", OpenGroupCallback, "/r/misc", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[REVIEW]##", "/r/misc", OpenGroupCallback, "/r/misc/review", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[GPGS]##", "/r/misc", OpenGroupCallback, "/r/misc/gpgs", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[RATE]##", "/r", OpenGroupCallback, "/r/rate", false));

			// The final bool is true for check-box rows. The handlers that read _checkBoxReference
			// belong to such rows.
			_totalScrollElements.Add(new DebugPanelElement("Enable scaling", "/r/misc", SwitchEnableScaling, true));
			_totalScrollElements.Add(new DebugPanelElement("#G[ADD UNITS TO DEPLOY]##", "/r/battle", OpenGroupCallback, "/r/battle/add_units_to_deploy", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[ADD UNITS TO OUR SQUAD]##", "/r/battle", OpenGroupCallback, "/r/battle/add_units_to_our_squad", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[ADD UNITS TO OPPONENT'S SQUAD]##", "/r/battle", OpenGroupCallback, "/r/battle/add_units_to_opponent_squad", false));
			_totalScrollElements.Add(new DebugPanelElement("#G[VISUAL DEBUG]##", "/r/battle", OpenGroupCallback, "/r/battle/visual_debug", false));
			_totalScrollElements.Add(new DebugPanelElement("Attack yourself", "/r/battle", AttackYourselfCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Attack yourself + Perks", "/r/battle", AttackYourselfWithPerksCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Remove all units from our squad", "/r/battle", ResetOurSquadCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Remove all units from opponent's squad", "/r/battle", ResetOpponentSquadCallback, false));
			_totalScrollElements.Add(new DebugPanelElement(string.Format("Toggle deploy limit in battle\n(raise to {0} and back)", _newDeployLimit), "/r/battle", ToggleDeployLimitCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Start GM Siege Mode", "/r/battle", StartGMMode, false));
			_totalScrollElements.Add(new DebugPanelElement("Compare logs in the end of replay", "/r/battle", SwitchCompareLogs, true));
			_totalScrollElements.Add(new DebugPanelElement("Rate Info", "/r/rate", RateInfoCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("-1 Day Ask For Rate Me", "/r/rate", AddOneDayPassedAskForRateInfoCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("-1 Day Game Installed", "/r/rate", AddOneDayPassedGameInstalledCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Rate Info Reset", "/r/rate", RateInfoResetCallback, false));
			// The generated unit and visual-debug entries are added here, in the middle of the
			// list, so within /r/battle they come after the entries above and before the buff
			// entries added later.
			AddUnits("/r/battle/add_units_to_deploy", AddUnitsToDeployCallback);
			AddUnits("/r/battle/add_units_to_opponent_squad", AddUnitsToOpponentSquadCallback);
			AddUnits("/r/battle/add_units_to_our_squad", AddUnitsToOurSquadCallback);
			AddVisualDebug("/r/battle/visual_debug");

			_totalScrollElements.Add(new DebugPanelElement("Initiate camera FlyBy", "/r/camera", CameraFlyByCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Reset camera", "/r/camera", ResetCameraCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Waypoints HUD", "/r/camera", ToggleWaypointHUDCallback, false));

			_totalScrollElements.Add(new DebugPanelElement("Add fake friend", "/r/misc", AddFriendCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Clean memory", "/r/misc", CleanMemoryCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Toggle Attack button in Top", "/r/misc", ToggleTopAttackCallback, true));
			_totalScrollElements.Add(new DebugPanelElement("Show settings form", "/r/misc", ShowSettingsFormCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Create 10 Local Pushes", "/r/misc", Create10LocalPushesCallback, false));

			_totalScrollElements.Add(new DebugPanelElement("Show/Hide FPS", "/r/graphics", ToggleFpsCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Show/Hide Lod HUD", "/r/graphics", ToggleLodHUDCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Show/Hide Preview Objects Group", "/r/graphics", TogglePreviewGroupCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Show/Hide Fake battle HUD", "/r/graphics", ToggleFakeBattleHUDCallback, false));			
			_totalScrollElements.Add(new DebugPanelElement("Add Perks & Energy", "/r/perks", PerksAndEnergyCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 50% Crystal Drop Buff", "/r/battle", AddCrystalDropBuffOur, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% Loot Buff", "/r/battle", AddLootBuffOur, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS Dmg Buff", "/r/battle", AddUnitsDmgBuffOur, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS HP Buff", "/r/battle", AddBuildingsHPBuffOur, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS Dmg Buff OPPONENT", "/r/battle", AddUnitsDmgBuffOpp, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS HP Buff OPPONENT", "/r/battle", AddBuildingsHPBuffOpp, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS Dmg Buff", "/r/battle", AddBuildingsDmgBuffOur, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS HP Buff", "/r/battle", AddUnitsHPBuffOur, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% BUILDINGS Dmg Buff OPPONENT", "/r/battle", AddBuildingsDmgBuffOpp, false));
			_totalScrollElements.Add(new DebugPanelElement("Add 10% UNITS HP Buff OPPONENT", "/r/battle", AddUnitsHPBuffOpp, false));
			_totalScrollElements.Add(new DebugPanelElement("Show review", "/r/misc/review", ShowReviewCallback, false));
			_totalScrollElements.Add(new DebugPanelElement("Show Preview1", "/r/misc", LoadPreview1Callback, false));
			_totalScrollElements.Add(new DebugPanelElement("Show Preview2", "/r/misc", LoadPreview2Callback, false));
			_totalScrollElements.Add(new DebugPanelElement("Reset dont send mode", "/r/misc", ResetDontSendMode, false));
			_totalScrollElements.Add(new DebugPanelElement("Increment PVP wins", "/r/misc/gpgs", GPGSIncrementPVPWins, false));
			_totalScrollElements.Add(new DebugPanelElement("Increment Defense wins", "/r/misc/gpgs", GPGSIncrementDefenseWins, false));
			_totalScrollElements.Add(new DebugPanelElement("Increment Mineral steal", "/r/misc/gpgs", GPGSIncrementMineralSteal, false));
			_totalScrollElements.Add(new DebugPanelElement("Increment Uranium steal", "/r/misc/gpgs", GPGSIncrementUraniumSteal, false));
			_totalScrollElements.Add(new DebugPanelElement("Increment Units donated", "/r/misc/gpgs", GPGSIncrementUnitsDonated, false));
			_totalScrollElements.Add(new DebugPanelElement("Increment Destroyed CC", "/r/misc/gpgs", GPGSIncrementDestroyedCC, false));
			_totalScrollElements.Add(new DebugPanelElement("Increment Ore", "/r/misc/gpgs", GPGSIncrementOre, false));
			_totalScrollElements.Add(new DebugPanelElement("Toggle camera height", "/r/camera", ToggleCameraHeightCallback, false));
			_inited = true;
		}
		PrepareScroll();
	}

	/// <summary>
	/// Flips map object scaling, marks the object pool for reset, and restarts the app so the new
	/// setting takes effect everywhere.
	/// </summary>
	void SwitchEnableScaling()
	{
		MapObject.EnableScaling = !MapObject.EnableScaling;
		App.ResetObjectsPool = true;
		App.Instance.RestartApp(false);		
	}

	/// <summary>
	/// Reads the check box stored by DebugPanelToggleElementClicked_PureMessage just before this
	/// handler runs.
	/// </summary>
	void SwitchCompareLogs()
	{
		BattleMapView.CompareReplayInTheEnd = _checkBoxReference.IsChecked;
	}
	

	void StartGMMode()
	{
	}
	
	private void LoadPreview1()
	{ 
		CloseForm();
		TextAsset textAsset = Resources.Load("Preview") as TextAsset;
		LoadWorld(textAsset);
	}

	/// <summary>
	/// Replaces the world in the last server response with the JSON resource and replays that
	/// response locally. DontSendActionsTestOnly is set first, so actions taken in this loaded
	/// world are flagged not to be sent.
	/// </summary>
	void LoadWorld(TextAsset json)
	{
		Dictionary<string, object> world = JsonReader.Deserialize<Dictionary<string, object>>(json.text);
		SyncQueue.Instance.DontSendActionsTestOnly = true;
		App.Instance.LastResponse.world = world;
		App.Instance.ReReceiveLastResponse(false, false);
	}

	private void LoadPreview2()
	{ 
		CloseForm();
		TextAsset textAsset = Resources.Load("Preview2") as TextAsset;
		LoadWorld(textAsset);
	}

	/// <summary>
	/// When no GameCamera exists yet, it returns before CloseForm, so the panel stays open.
	/// </summary>
	void ToggleCameraHeight()
	{
		if (!GameCamera.isInstantinated)
			return;
		CloseForm();
		GameCamera.Instance.heightControl.SwitchPerfomanceMode();
	}

	/// <summary>
	/// Clears existing local pushes, then registers ten new ones. Their ids share one UTC timestamp
	/// prefix plus the loop index, so ids from the same click are distinct. They fire 30 apart from
	/// the server time: i = 0 fires at +30 and i = 9 at +300.
	/// </summary>
	void Create10LocalPushesHandler()
	{
		Push.Instance.removeAllLocalPushes();
		string uniqId= DateTime.UtcNow.ToString();
		for (int i = 0; i < 10; i++)
		{
			Dictionary<string, object> push = new Dictionary<string, object>();
			push.Add(PushManager.ID_KEY, uniqId + i.ToString());
			push.Add(PushManager.AT_KEY, SyncQueue.Instance.serverTimeSec + 30 * (i+1));
			push.Add(PushManager.TEXT_KEY, "This is a local push number " + (i+1).ToString());
			PushManager.Instance.RegisterPush(push);
		}
	}

	/// <summary>
	/// This handler and ShowTurretTarget copy the check box's new state into
	/// BattleVisualDebugHelper. They do nothing if no check box click has been recorded.
	/// </summary>
	private void ShowHPDmg()
	{
		if (_checkBoxReference != null)
			BattleVisualDebugHelper.DamageAndHP = _checkBoxReference.IsChecked;
	}


	private void ShowTurretTarget()
	{
		if (_checkBoxReference != null)
			BattleVisualDebugHelper.ShowTurretTarget = _checkBoxReference.IsChecked;
	}

	/// <summary>
	/// Gets the class id from the entry's payload. A checked box adds that class to path display
	/// and an unchecked one removes it.
	/// </summary>
	private void AddPathForUnit(object classId)
	{
		if (_checkBoxReference != null)
		{
			if (_checkBoxReference.IsChecked)
			{
				BattleVisualDebugHelper.AddUnitToShowPath((int)classId);
			}
			else
			{
				BattleVisualDebugHelper.RemoveUnit((int)classId);
			}
		}
	}

	/// <summary>
	/// Adds one check box per unit class, looking up config code classId + 1 and stopping at the
	/// first class with no config. Each row's starting state comes from BattleVisualDebugHelper, so
	/// the boxes match the helper's current settings. Two fixed check boxes follow: turret target
	/// and HP/damage display.
	/// </summary>
	private void AddVisualDebug(string groupLayer)
	{
		foreach (var classId in GlobalConstants.UnitCLassIds.IdsList) {
			var unitCode = classId + 1;
			var classData = LibProcessor.GetConfigUnitByCode(unitCode);
			if (classData == null) {
				break;
			}
			string elementName = string.Format ("{0}", classData["Name"].ToString(), classData["level"].ToString());
			var debugElement = new DebugPanelElement (elementName, groupLayer, AddVisualDebugCallback, classId, true);
			debugElement.CurrentCheckState = BattleVisualDebugHelper.PathEnabledForUnit (classId);
			_totalScrollElements.Add(debugElement);
		}
		
			var debugElementTurretTaget = new DebugPanelElement ("Show Turret Target", groupLayer, ShowTurretTargetCallback, true);
			debugElementTurretTaget.CurrentCheckState = BattleVisualDebugHelper.ShowTurretTarget;
			_totalScrollElements.Add(debugElementTurretTaget);

			var debugElementHP = new DebugPanelElement ("Show HP and DMG", groupLayer, ShowHPDamageCallback, true);
			debugElementHP.CurrentCheckState = BattleVisualDebugHelper.DamageAndHP;
			_totalScrollElements.Add (debugElementHP);
	}

	/// <summary>
	/// The buff wrappers pass a buff code, an amount and a side to AddBuff: true means our world
	/// and false means the opponent. The message template shows the new total.
	/// </summary>
	void AddCrystalDropBuffOur()
	{
		AddBuff("20004", 50, true, "Crystal Drop Chance increased by {0}%");
	}

	void AddLootBuffOur()
	{
		AddBuff("20003", 10, true, "Loot buff increased by {0}%");
	}
	void AddUnitsHPBuffOpp()
	{
		AddBuff("20010", 10, false, "OPPONENT UNITS Hitpoints Buff is now {0}%");
	}
	
	void AddBuildingsDmgBuffOpp()
	{
		AddBuff("20006", 10, false, "OPPONENT BUILDINGS Damage Buff is now {0}%");
	}

	void AddUnitsHPBuffOur()
	{
		AddBuff("20010", 10, true, "Our UNITS Hitpoints Buff is now {0}%");
	}

	void AddBuildingsDmgBuffOur()
	{
		AddBuff("20006", 10, true, "Our BUILDINGS Damage Buff is now {0}%");
	}
	
	void AddBuildingsHPBuffOpp()
	{
		AddBuff("20005", 10, false, "OPPONENT BUILDINGS Hitpoints Buff is now {0}%");
	}
	
	void AddUnitsDmgBuffOpp()
	{
		AddBuff("20009", 10, false, "OPPONENT UNITS Damage Buff is now {0}%");
	}
	
	void AddBuildingsHPBuffOur()
	{
		AddBuff("20005", 10, true, "Our BUILDINGS Hitpoints Buff is now {0}%");
	}

	void AddUnitsDmgBuffOur()
	{
		AddBuff("20009", 10, true, "Our UNITS Damage Buff is now {0}%");
	}

	/// <summary>
	/// The GPGS handlers cast the social implementation to SocialAPI_Android and add 1 to the named
	/// event.
	/// </summary>
	void GPGSIncrementPVPWins()
	{
		(SocialAPI.Instance.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_PVP_WINS", 1);
	}

	void GPGSIncrementDefenseWins()
	{
		(SocialAPI.Instance.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_DEFENSE_WINS", 1);
	}

	void GPGSIncrementMineralSteal()
	{
		(SocialAPI.Instance.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_MINERAL_STEAL", 1);
	}

	void GPGSIncrementUraniumSteal()
	{
		(SocialAPI.Instance.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_URANIUM_STEAL", 1);
	}
	
	void GPGSIncrementUnitsDonated()
	{
		(SocialAPI.Instance.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_UNITS_DONATED", 1);
	}

	void GPGSIncrementDestroyedCC()
	{
		(SocialAPI.Instance.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_DESTROYED_CC", 1);
	}

	void GPGSIncrementOre()
	{
		(SocialAPI.Instance.SocialAPIImpl as SocialAPI_Android).incrementEvent("GPGS_EVENT_ID_ORE", 1);
	}

	/// <summary>
	/// Closes the panel, then adds val to the buff's stored value inside the chosen world through
	/// ExecuteOnWorld. Example: a stored value of 10 plus 10 is written as 20 and shown as "... is
	/// now 20%". Nothing happens if that world is null.
	/// </summary>
	private void AddBuff(string code, int val, bool our, string msg)
	{
		CloseForm();
		
		var additionalWorld = our ? LibModel.Instance.our_world : LibModel.Instance.opponent;

		if (additionalWorld == null) {
			return;
		}

		LibModel.Instance.ExecuteOnWorld(additionalWorld, () => {
			var buffVal = LibModel.Instance.Get("buffs", code, "value");
			LibModel.Instance.Set("buffs",  code, "value", buffVal + val);
			LibModel.Instance.ClearLogTEST();
			
			ShowMessage(string.Format(msg, buffVal + val), MessageDetailsType.Normal);
		});

		// save buffs to replay
		if (App.Instance.AppState == AppState.Replay && our)
		{
			List<SyncData.DeployAction> actions = new List<SyncData.DeployAction>();
			BattleViewHelper.SaveAttackerBuffs(actions);
			
			if(actions != null && actions.Count > 0)
			{
				SyncData lResult = App.Instance.LastResponse;
				lResult.deployed_units[BattleAction.ATTACKER_BUFFS_KEY] = actions.ToArray();
			}
		}

		// The reload happens in battle or replay only. Elsewhere the change just stays in the
		// model.
		if (App.Instance.BattleOrReplay()) {
			App.Instance.ReReceiveLastResponse(false, false);
		}
	}

	/// <summary>
	/// For each block j = 100, 200, ..., 1000, a header is added if config j + 1 exists. Then codes
	/// j + 1 to j + 6 are added until the first missing one. Example: j = 100 adds a header from
	/// code 101 and units 101 to 106. Each unit is filed under groupLayer/its own Name, so it
	/// appears under the header whose castle Name gives the same path.
	/// </summary>
	private void AddUnits(string groupLayer, CallbackObject cb)
	{
		for (int j = 100; j <= 1000; j += 100) {
			Dictionary<string,object> castle = LibProcessor.GetConfigUnitByCode (j + 1);
			if (castle != null) {
				string castleName = string.Format ("#G[{0}]##", castle["Name"].ToString());
				string castleLayer = string.Format ("{0}/{1}", groupLayer, castle["Name"].ToString());
				_totalScrollElements.Add(new DebugPanelElement(castleName, groupLayer, OpenGroupCallback, castleLayer, false));
			}
			for (int i = 1; i <= 6; i++) {
				int unitCode = j + i;
				var unit = LibProcessor.GetConfigUnitByCode (unitCode);
				if (unit == null) {
					break;
				}
				string elementName = string.Format ("{0} (lvl {1})", unit["Name"].ToString(), unit["level"].ToString());
				string unitLayer = string.Format ("{0}/{1}", groupLayer, unit["Name"].ToString());
				_totalScrollElements.Add(new DebugPanelElement(elementName, unitLayer, cb, unitCode, false));
			}
		}
	}

	/// <summary>
	/// Back and Home are active only away from the root, which keeps the stack non-empty whenever
	/// Back can be pressed. The visible list is rebuilt from every entry whose MenuLevel equals the
	/// current level hash, in insertion order. ItemsData is cleared and the scroll reset before
	/// Refresh gets the new list.
	/// </summary>
	private void PrepareScroll()
	{
		BackButton.Active = _currentMenuLevel != _rootHashcode;
		HomeButton.Active = _currentMenuLevel != _rootHashcode;

		_currentScrollList.Clear();
		Scroll.ItemsData = null;
		foreach(DebugPanelElement element in _totalScrollElements)
		{
			if(element.MenuLevel == _currentMenuLevel)
			{
				_currentScrollList.Add((IScrollItemData)element);
			}
		}

		Scroll.ResetScroll();
		Scroll.Refresh(_currentScrollList);
	}

	/// <summary>
	/// The payload is the child's full path. Its hash becomes the new level, and the old level is
	/// pushed so Back can return to it.
	/// </summary>
	private void OpenGroupHandler(object newMenuLevelString)
	{
		_previousMenuLevelsStack.Push(_currentMenuLevel);
		_currentMenuLevel = ((string)newMenuLevelString).GetHashCode();
		PrepareScroll();
	}

	/// <summary>
	/// Closes the panel and opens the review dialog with the fixed texts from GlobalConstants. The
	/// out string is not used.
	/// </summary>
	private void ShowReviewHandler()
	{
		CloseForm();
		string str;
		fxSupportManager.Instance.askForReview(
			GlobalConstants.AskForReviewConstants.DialogTitle, 
			GlobalConstants.AskForReviewConstants.DialogDescription, 
			GlobalConstants.AskForReviewConstants.OpenButtonText, 
			GlobalConstants.AskForReviewConstants.LaterButtonText, 
			GlobalConstants.AskForReviewConstants.NeverButtonText, string.Empty, out str);
	}

	/// <summary>
	/// Creates any missing user, buildings, upgrades and resources dictionaries in our world, then
	/// writes fixed building and upgrade entries and sets energy to 10000. In battle the response
	/// is reloaded so the change applies now. Otherwise a message says it applies to the next
	/// battle.
	/// </summary>
	private void PerksAndEnergyHandler()
	{
		CloseForm();
		int energyCount = 10000;
		var user = DictionaryUtils.GetValueOrDefault(LibModel.Instance.our_world, "user", null) as Dictionary<string, object>;

		if (user == null) {
			user = new Dictionary<string, object>();
			LibModel.Instance.our_world["user"] = user;
		}

		var buildings = DictionaryUtils.GetValueOrDefault(user, "buildings", null) as Dictionary<string, object>;
		if (buildings == null) {
			buildings = new Dictionary<string, object>();
			user["buildings"] = buildings;
		}
		buildings["90100"] = 1;
		
		var upgrades = DictionaryUtils.GetValueOrDefault(user, "upgrades", null) as Dictionary<string, object>;
		if (upgrades == null) {
			upgrades = new Dictionary<string, object>();
			user["upgrades"] = upgrades;
		}
		upgrades["90100"] = 90105;
		
		var resources = DictionaryUtils.GetValueOrDefault(user, "resources", null) as Dictionary<string, object>;
		if (resources == null) {
			resources = new Dictionary<string, object>();
			user["resources"] = resources;
		}
		resources["energy"] = energyCount;

		if (App.Instance.AppState == AppState.Battle) {
			App.Instance.ReReceiveLastResponse(false, false);
		}
		else {
			ShowMessage(string.Format("{0} energy has been added to next battle", energyCount), MessageDetailsType.Normal);
		}
	}

	private void ShowSettingsFormHandler()
	{
		App.Instance.OpenSettings();
	}
	
	private void CleanMemoryHandler()
	{
		ResourcesManager.Instance.CleanupMemory();
	}

	/// <summary>
	/// Does nothing, and keeps the stored state, when nothing listens on OnFpsInfoClicked.
	/// </summary>
	private void ToggleFpsHandler()
	{
		if(OnFpsInfoClicked != null)
		{
			_fpsShown = !_fpsShown;
			OnFpsInfoClicked.Invoke(_fpsShown);
		}
	}

	private void ToggleLodHUDHandler()
	{
		LodHUD.ShowLodHUD = !LodHUD.ShowLodHUD;
	}	

	private void TogglePreviewGroupHandler()
	{
		m_previewGroupIsActive = !m_previewGroupIsActive;
		SubsystemMgrBase<SceneRenderMgr>.instance.SetActiveRenderToPreviewGroup(m_previewGroupIsActive);
	}

	private void ToggleFakeBattleHUDHandler()
	{
		m_fakeBattleHUDIsActive = !m_fakeBattleHUDIsActive;
		SubsystemMgrBase<SceneRenderMgr>.instance.ToggleFakeBattleHUDHandler(m_fakeBattleHUDIsActive);
	}

	/// <summary>
	/// Shows or hides the top form's attack button to match the check box that was just clicked.
	/// </summary>
	private void ToggleTopAttackHandler()
	{
		FormTop topForm = GUIBehaviour.Instance.FindForm<FormTop>();

		if (topForm != null) {
			topForm.ShowAttackButton = _checkBoxReference.IsChecked;
		}
	}

	/// <summary>
	/// Adds a fake friend whose ids, fame and name all come from the static counter, then advances
	/// it. The first click makes "Friend_0" with uid "0".
	/// </summary>
	private void AddFriendHandler()
	{
		SocialAPI.Friend friend = new SocialAPI.Friend();
		friend.uid = _friendCounter.ToString();
		friend.fame = _friendCounter;
		friend.fb_id = _friendCounter.ToString();
		friend.gc_id = _friendCounter.ToString();
		friend.name = string.Format("Friend_{0}",_friendCounter);
		friend.pic_url = string.Format("http://dummyimage.com/400x400/000/d2e82a.jpg&text={0}", "Friend" + _friendCounter);
		SocialAPI.Instance.friends.Add(friend);
		_friendCounter++;
	}
	
	private void AttackYourselfHandler()
	{
		CloseForm();
		App.Instance.AttackYourself();
	}
		
	private void ResetDontSendMode()
	{
		CloseForm();
		App.Instance.RestartApp(false);
	}
	
	/// <summary>
	/// PerksAndEnergyHandler runs first so the added energy and perks are already in our world when
	/// the self-attack starts. It also closes the panel.
	/// </summary>
	private void AttackYourselfWithPerksHandler()
	{
		PerksAndEnergyHandler();
		App.Instance.AttackYourself();
	}
	
	private void ResetCameraHandler()
	{
		CloseForm();
		GameCamera.Instance.IsTutorMode = false;
	}
	
	private void CameraFlyByHandler()
	{
		CloseForm();
		FlyBy.Instance.Play();
	}
	
	/// <summary>
	/// Turns the waypoint HUD on without toggling it. If a fly-by is running, the camera also goes
	/// into tutor mode.
	/// </summary>
	private void WaypointHUDHandler()
	{
		WaypointHUD.showWaypointHUD = true;
		if(WaypointHUD.Instance.IsFlyBy) GameCamera.Instance.IsTutorMode = true;
	}
	
	/// <summary>
	/// Sets our army to 100 of the chosen unit code, creating army and upgrades if missing. The
	/// user dictionary must already exist. The class's current upgrade code, or the chosen code if
	/// there is none, is removed from the army first, so one class keeps a single level. Example:
	/// class upgraded to 202, choosing 203 removes army "202", writes army "203" with count 100,
	/// and sets the upgrade to 203.
	/// </summary>
	private void AddUnitsToDeployHandler(object unitCode)
	{
		CloseForm();
		
		string key = ((int)unitCode).ToString();
		
		var army = DictionaryUtils.GetValueOrDefault(LibModel.Instance.our_world, "army", null) as Dictionary<string, object>;
		if (army == null) {
			army = new Dictionary<string, object>();
			LibModel.Instance.our_world["army"] = army;
		}
		
		var user = LibModel.Instance.our_world["user"] as Dictionary<string, object>;
		if (!user.ContainsKey("upgrades"))
		{
			user["upgrades"] = new Dictionary<string, object>();
		}
		var upgrades = user["upgrades"] as Dictionary<string, object>;
		
		string unitClassId = LibProcessor.GetConfigUnitByCode((int)unitCode)["class_id"].ToString();
		string upgradeCode = DictionaryUtils.GetValueOrDefault(upgrades, unitClassId, key).ToString();
		
		if (army.ContainsKey(upgradeCode)) {
			army.Remove(upgradeCode);
		}
		army[key] = new Dictionary<string, object>() { { "count" , _numberOfUnitsToDeploy } };
		upgrades[unitClassId] = (int)unitCode;
		
		if (App.Instance.AppState == AppState.Battle) {
			App.Instance.ReReceiveLastResponse(false, false);
		}
		else {
			ShowMessage(string.Format("{0} units of this type were added for next battle", _numberOfUnitsToDeploy), MessageDetailsType.Normal);
		}
	}

	/// <summary>
	/// Adds _unitsMultiplier units of unitCode to the world's squad_army, creating it if needed.
	/// Example: counts go 0 → 10 → 20 over two clicks. It shows a message and returns false when
	/// the user has no buildings or the "45200" building count is zero.
	/// </summary>
	private bool AddFakeUnitsToSquad(Dictionary<string, object> world, int unitCode)
	{
		var user = world["user"] as Dictionary<string, object>;
		var buildings = DictionaryUtils.GetValueOrDefault(user, "buildings", null) as Dictionary<string, object>;
		
		if (buildings == null) {
			ShowMessage("Buildings is null", MessageDetailsType.Critical);
			return false;
		}
		
		var squadCount = (int)DictionaryUtils.GetValueOrDefault(buildings, "45200", 0);
		
		if (squadCount == 0) {
			ShowMessage("There's no squad here", MessageDetailsType.Normal);
			return false;
		}
		
		var unitCodeString = unitCode.ToString();
		
		var squadArmy = DictionaryUtils.GetValueOrDefault(world, "squad_army", null) as Dictionary<string, object>;
		if (squadArmy == null)
		{
			squadArmy = new Dictionary<string, object>();
			world["squad_army"] = squadArmy;
		}
		
		var squadUnit = DictionaryUtils.GetValueOrDefault(squadArmy, unitCodeString, null) as Dictionary<string, object>;
		if (squadUnit == null)
		{
			squadUnit = new Dictionary<string, object>();
			squadArmy[unitCodeString] = squadUnit;
		}
		
		var ourMissiles = (int)DictionaryUtils.GetValueOrDefault(squadUnit, "count", 0);
		ourMissiles += _unitsMultiplier;
		squadUnit["count"] = ourMissiles;

		return true;
	}

	/// <summary>
	/// When the add fails, it returns before CloseForm, so the panel stays open next to the
	/// message.
	/// </summary>
	private void AddUnitsToOurSquadHandler(object unitCode)
	{
		var world = LibModel.Instance.our_world;

		if (!AddFakeUnitsToSquad(world, (int)unitCode))
			return;
		
		if (App.Instance.AppState == AppState.Battle) {
			App.Instance.ReReceiveLastResponse(false, false);
		}
		
		CloseForm();
	}

	/// <summary>
	/// Opponent squads change only during a battle. Outside one, only a message is shown before
	/// closing.
	/// </summary>
	private void AddUnitsToOpponentSquadHandler(object unitCode)
	{
		if (App.Instance.AppState == AppState.Battle) {
			
			var enemyWorld = LibModel.Instance.opponent;
			
			if (!AddFakeUnitsToSquad(enemyWorld, (int)unitCode))
				return;

			App.Instance.ReReceiveLastResponse(false, false);
		}
		else {
			ShowMessage("Battle only", MessageDetailsType.Critical);
		}
		
		CloseForm();
	}

	/// <summary>
	/// Swaps the battle's online unit limit between its own value and 10000. It stores the old
	/// value in _oldDeployLimit before raising, and restores it when the limit already equals
	/// 10000. The deploy form, if open, gets the new limit so its counter matches.
	/// </summary>
	void ToggleDeployUnitsLimitHandler()
	{
		CloseForm();
		
		if (App.Instance.BattleMapView != null && App.Instance.AppState == AppState.Battle) {
			if (App.Instance.BattleMapView.OnlineUnitsLimit == _newDeployLimit) // already raised
				App.Instance.BattleMapView.OnlineUnitsLimit = _oldDeployLimit;
			else {
				_oldDeployLimit = App.Instance.BattleMapView.OnlineUnitsLimit; // backup
				App.Instance.BattleMapView.OnlineUnitsLimit = _newDeployLimit;
			}
			
			FormDeployUnits deployForm = GUIBehaviour.Instance.FindForm<FormDeployUnits>();
			
			if (deployForm != null) {
				deployForm.UpdateOnlineUnitsLimit(App.Instance.BattleMapView.CurrentDeployedUnits, App.Instance.BattleMapView.OnlineUnitsLimit);
			}
		}
		else {
			ShowMessage("Battle only", MessageDetailsType.Critical);
		}
	}
	
	/// <summary>
	/// Sets squad_army to null instead of removing the key. A null world is skipped.
	/// </summary>
	private void ResetSquadArmy(Dictionary<string, object> world)
	{
		if (world == null)
			return;
		world["squad_army"] = null;
	}
	
	private void ResetOurSquadHandler()
	{
		ResetSquadArmy(LibModel.Instance.our_world);
	}

	private void ResetOpponentSquadHandler()
	{
		ResetSquadArmy(LibModel.Instance.opponent);
	}

	/// <summary>
	/// Finds the row under the clicked widget and stores the row and its button before calling the
	/// entry, so the handler can read those fields.
	/// </summary>
	private void DebugPanelElementClicked_PureMessage(object sender)
	{
		DebugPanelElementItem element = FormUtility.FindParentWidgetItem<DebugPanelElementItem>(sender as PureWidget);

		if (element != null) {
			_debugPanelElementReference = element;
			_buttonReference = element.ElemButton;
			element.Call();
		}
	}
	
	/// <summary>
	/// Stores the check box and copies its new state into the row's scroll data, the field
	/// AddVisualDebug seeds, before the entry's handler runs and reads _checkBoxReference.
	/// </summary>
	private void DebugPanelToggleElementClicked_PureMessage(object sender)
	{
		DebugPanelElementItem element = FormUtility.FindParentWidgetItem<DebugPanelElementItem>(sender as PureWidget);
		
		if (element != null) {
			_debugPanelElementReference = element;
			_checkBoxReference = element.ElemCheckBox;
			element.CurrentElementScrollData.CurrentCheckState = element.ElemCheckBox.IsChecked;
			element.Call();
		}
	}

	/// <summary>
	/// Returns to the level on top of the stack. Home clears the stack and jumps to the root.
	/// </summary>
	private void DebugPanelBackButtonClicked_PureMessage(object sender)
	{
		_currentMenuLevel = _previousMenuLevelsStack.Pop();
		PrepareScroll(); 
	}

	private void DebugPanelHomeButtonClicked_PureMessage(object sender)
	{
		_previousMenuLevelsStack.Clear();
		_currentMenuLevel = _rootHashcode;
		PrepareScroll();
	}

	private void CloseDebugPanel_PureMessage()
	{
		CloseForm();
	}

	/// <summary>
	/// Set by the click handlers just before an entry's handler is called. They keep the last
	/// clicked row until the next click.
	/// </summary>
	private PureButton _buttonReference;
	private DebugPanelElementItem _debugPanelElementReference;
	private PureCheckBox _checkBoxReference;

	/// <summary>
	/// Moves the form back to its start X so the next Init slides in from the left, and clears
	/// _appearing so a new slide can start.
	/// </summary>
	private void CloseForm()
	{
		Close();
		Transform.X = _formInitialX;
		Transform.UpdateTransform();
		_appearing = false;
	}

	/// <summary>
	/// Sends the message to the city map view's active tool, or to the battle view's tool when
	/// there is no city view. With no view or tool, the message is dropped.
	/// </summary>
	private void ShowMessage(string message, MessageDetailsType type = MessageDetailsType.Normal)
	{
		MapView mapView = App.Instance.CityMapView as MapView;
		
		if (object.ReferenceEquals(mapView, null))
		{
			mapView = App.Instance.BattleMapView as MapView;
		}
		
		if (mapView != null && mapView.ActiveTool != null)
		{
			mapView.ActiveTool.ShowMessage(message, type);
		}
	}

	/// <summary>
	/// Shows a popup built from the stored review data. The install age is now minus the stored
	/// install timestamp, in whole days. The user's choice is read in order: never, then reviewed,
	/// then no asks yet, then "Later". With no stored data it reports 0 days and "None".
	/// </summary>
	private void RateInfoHandler()
	{
		AskForReviewSupport.ReadAskForReviewPrefs((data) =>
		{
			string dataString = string.Empty;
			PopupParameters popupParams = new PopupParameters();
			popupParams.popup_type = "custom";
			popupParams.title = "Rate Me Info";
			popupParams.window_height = 200;
			popupParams.window_width = 600;
			dataString = !PlayerPrefsManager.HasKey(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE)
			           ? ("Just Installed")
			           : ("Game installed  " + (new TimeSpan(0, 0, DateTimeUtils.GetCurrentUNIXTimestamp() - int.Parse(PlayerPrefsManager.GetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE)))).Days + " days ago." + "\n");

			if(data == null)
			{
				dataString += "Last 'Rate me' was shown 0 days ago." + "\n";
				dataString += "User Choice - None";
			}
			else
			{
				dataString += "Last 'Rate me' was shown " + (new TimeSpan(0,0,DateTimeUtils.GetCurrentUNIXTimestamp() - data.lastAskDate)).Days + " days ago." + "\n";
				dataString += ("User Choice - " + (data.never_chosen ? "No, thx" : data.already_reviewed ? "Rate now" : data.ask_count == 0 ? "None" : "Later"));
			}

			popupParams.description = dataString;
			App.Instance.ShowPopups(new PopupParameters[] { popupParams });
		});
	}

	/// <summary>
	/// Sets the install time to now and clears the saved review data.
	/// </summary>
	private void RateInfoResetHandler()
	{
		PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE,DateTimeUtils.GetCurrentUNIXTimestamp().ToString());
		PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", string.Empty, () => { });
	}

	/// <summary>
	/// Moves the last-ask time back by 10*60*24*6 = 86400 seconds, the same amount the install
	/// handler subtracts. When no ask time is stored (0 or less), it is set to now minus 86400. The
	/// result is saved back in JSON form.
	/// </summary>
	private void AddOneDayPassedToRateInfoHandler()
	{
		AskForReviewSupport.ReadAskForReviewPrefs((data) =>
		{
			data = data == null ? new AskForReviewData() : data;
			data.lastAskDate = data.lastAskDate > 0 ? data.lastAskDate - ((10 * 60 * 24) * 6) : DateTimeUtils.GetCurrentUNIXTimestamp() - (10 * 60 * 24) * 6;
			string saveString = JsonWriter.Serialize(data);
			PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", saveString, () => { });
		});
	}
	
	/// <summary>
	/// Creates the install timestamp as now if missing, then moves it 86400 seconds into the past.
	/// Each click adds one more day to the age RateInfoHandler shows.
	/// </summary>
	private void AddOneDayPassedToGameInstalledHandler()
	{
		if(!PlayerPrefsManager.HasKey(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE))
		{
			PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE,DateTimeUtils.GetCurrentUNIXTimestamp().ToString());
		}

		int GameInstalledTimestamp = int.Parse(PlayerPrefsManager.GetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE));
		GameInstalledTimestamp -= 86400;
		PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE,GameInstalledTimestamp.ToString());
	}
}
