/*
 * Builds and runs an in-game debug panel. Init fills one flat list of UIDebugPanelItem entries,
 * and each entry is tagged with a slash path such as "/r/battle". The form shows only the entries
 * whose level matches the hashed current path. Group entries call OpenGroupHandler, which pushes
 * the current level on a stack and redraws; Back pops that stack and Root jumps to "/r". Leaf
 * handlers flip static flags read elsewhere, edit the world dictionaries held by LibModel and
 * re-apply the last server response, or start app actions. SetupTool must run Init before the
 * panel is shown, and RefreshForm re-syncs two checkbox items on every redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// The panel form is UIFormDebugPanel, added through AddForm and closed through CloseForm.
/// </summary>
public class DebugTool : ToolBase
{
	/// <summary>
	/// Raised with the deploy-scroll-mask checkbox state by ControlDeployUnitsScrollMask, both when
	/// that item is pressed and on every RefreshForm. While it has no subscribers, nothing is sent.
	/// </summary>
	public static System.Action<bool> SCROLL_MASK_SWITCHED;

	/// <summary>
	/// Holds every menu entry from every level. GetScrollData filters it by level, and
	/// RefreshAllHandler clears it and rebuilds it through Init.
	/// </summary>
	private List<UIDebugPanelItem> _items = new List<UIDebugPanelItem>();
	/// <summary>
	/// Kept so ControlDeployUnitsScrollMask can read this item's check state. It is reassigned each
	/// time Init runs.
	/// </summary>
	private UIDebugPanelItem _switchedScrollDeployunitsItemData;
	/// <summary>
	/// Kept so RefreshMaintenanceItemData can re-sync this item's checkbox with the server URL.
	/// </summary>
	private UIDebugPanelItem _maintenanceItemData;
	/// <summary>
	/// Hash of the root path "/r". Menu levels are compared as string hash codes, not as strings.
	/// </summary>
	private int _rootMenuLevel = "/r".GetHashCode();
	/// <summary>
	/// Hash of the path on display. It stays -1 until Init sets it to the root.
	/// </summary>
	private int _currentMenuLevel = -1;
	private bool m_EnvIsActive = true;
	private bool m_HalfResolutionIsActive = false;
	/// <summary>
	/// Resolution captured on the first half-resolution toggle and reused to restore full size.
	/// Because of this, later toggles never halve a size that is already halved.
	/// </summary>
	private Resolution? m_FullResolution = null;
	private bool m_HaveFullResolution = false;
	private bool m_fakeBattleHUDIsActive = false;

	private bool m_previewGroupIsActive = false;

	/// <summary>
	/// Starts from the FPS counter's own setting, so the first toggle inverts what is on screen.
	/// </summary>
	private bool _fpsShown = FpsCounter.FPSEnabled;

	/// <summary>
	/// Invoked with the new FPS visibility as a bool. While it is null, ToggleFpsHandler does not
	/// flip _fpsShown either.
	/// </summary>
	public static CallbackObject OnFpsInfoClicked;

	/// <summary>
	/// Added to a squad unit's count on each press of a squad item, so the count goes 0, then 10,
	/// then 20.
	/// </summary>
	private int _unitsMultiplier = 10;
	/// <summary>
	/// Count written into our army for the chosen unit, replacing any earlier count rather than
	/// adding to it.
	/// </summary>
	private int _numberOfUnitsToDeploy = 100;
	public static bool RecoverOpponentMines = false;

	/// <summary>
	/// Levels left by each OpenGroupHandler call, popped again by the Back button.
	/// </summary>
	private Stack<int> _previousMenuLevelsStack = new Stack<int>();

	/// <summary>
	/// Deploy limit saved just before raising it. It stays int.MinValue until the first raise.
	/// </summary>
	private int _oldDeployLimit = int.MinValue;
	/// <summary>
	/// Limit used while the raise is active. It is also shown in the menu label.
	/// </summary>
	private int _newDeployLimit = 10000;

	public static bool TestNoConsume = false;
	public static bool disableAnimators = false;
	/// <summary>
	/// Three-state switch set by the scroll items: false after the pooled entry, true after the
	/// non-pooled entry, and null after the exit entry.
	/// </summary>
	public static bool? debugScroll = null;
	public static int scrollItemsCount = 0;
	public static bool UI_MODE = false;
	public static bool SHOW_HP_IN_PREVIEW = false;
    /// <summary>
    /// Suffix appended to server URLs to simulate maintenance. Maintenance mode counts as on when
    /// customServerUrl contains this suffix.
    /// </summary>
    public static string SimulateMaintenacePostFix = "/ping";

    /// <summary>
    /// Local on/off state for the battle music debug panel, flipped and passed on by its menu item.
    /// </summary>
    bool battleMusicDebagActive = false;

	public DebugTool (MapView view) : base(view)
	{
	}

	protected override void Initialize ()
	{
	}

	protected override void UnsubscribeToEvents ()
	{
	}

	/// <summary>
	/// Base setup runs first, and then Init builds the menu. The panel has no entries until this
	/// has run.
	/// </summary>
	public override void SetupTool ()
	{
		base.SetupTool ();
		
		Init ();
	}

	public override void AddForm (string type)
	{
		// Only the debug panel's form type name is handled; any other name is ignored.
		if (type == typeof(UIFormDebugPanel).Name) {
			UIFormProxy FormDebugPanelProxy = UIFormManager.Instance.GetFormProxy (typeof(UIFormDebugPanel));
			AddFormProxy (FormDebugPanelProxy);

			SetupUIFormAndSetModal<UIFormDebugPanel> (SetupFormDebugPanel);
		}
	}

	/// <summary>
	/// Hooks the form's Close, Back and Root events to this tool. Skipped when the proxy yields no
	/// form instance.
	/// </summary>
	void SetupFormDebugPanel (UIFormProxy proxy, UIEventArgs args)
	{
		UIFormDebugPanel formDebugPanel = proxy.GetFormInstance<UIFormDebugPanel> ();

		if (formDebugPanel != null) {
			Subscribe (formDebugPanel.CloseEvent, CloseHandler);
			Subscribe (formDebugPanel.BackEvent, BackButtonHandler);
			Subscribe (formDebugPanel.RootEvent, RootButtonHandler);
		}
	}

	/// <summary>
	/// Returns the created item so the caller can keep it, as Init does for the scroll mask and
	/// maintenance entries.
	/// </summary>
	UIDebugPanelItem Add (string name, string menuLevel, System.Action<UIDebugPanelItem> subscription, bool isCheckBox = false, bool currentCheckState = false)
	{
		UIDebugPanelItem dp = new UIDebugPanelItem (name, menuLevel, subscription, isCheckBox, currentCheckState);
		_items.Add (dp);
		return dp;
	}

	/// <summary>
	/// Variant whose callback also receives args. Group entries pass the child path string here for
	/// OpenGroupHandler.
	/// </summary>
	void Add (string name, string menuLevel, System.Action<UIDebugPanelItem, object> subscription, object args, bool isCheckBox = false, bool currentCheckState = false)
	{
		_items.Add (new UIDebugPanelItem (name, menuLevel, subscription, args, isCheckBox, currentCheckState));
	}

	void Add (UIDebugPanelItem item)
	{
		_items.Add (item);
	}

	/// <summary>
	/// Fills _items and resets the view to the root. Running it again without clearing _items first
	/// would list every entry twice, which is why RefreshAllHandler clears before calling it.
	/// </summary>
	void Init ()
	{
		_currentMenuLevel = _rootMenuLevel;

		// Top-level groups sit at "/r", and each one opens the path given as its argument.
		Add ("#G[BATTLE]##", "/r", OpenGroupHandler, "/r/battle");
		Add ("#G[PERKS]##", "/r", OpenGroupHandler, "/r/perks");
		Add ("#G[CAMERA]##", "/r", OpenGroupHandler, "/r/camera");
		Add ("#G[GRAPHICS]##", "/r", OpenGroupHandler, "/r/graphics");
		Add ("#G[PREVIEW]##", "/r", OpenGroupHandler, "/r/preview");
		Add ("#G[COLOR GRADING]##", "/r", OpenGroupHandler, "/r/colorgrade");
		Add ("#G[MISC]##", "/r", OpenGroupHandler, "/r/misc");
		Add ("#G[RATE]##", "/r", OpenGroupHandler, "/r/rate");
		Add ("#G[CAMPAIGN PREVIEW]##", "/r", OpenGroupHandler, "/r/campaignpreview");
		Add ("#G[SQUAD WARS]##", "/r", OpenGroupHandler, "/r/squadwars");
		Add ("#G[PAYMENTS]##", "/r", OpenGroupHandler, "/r/payments");
		Add ("#G[SOCIAL]##", "/r", OpenGroupHandler, "/r/social");
		Add ("#G[HIJACK]##", "/r", OpenGroupHandler, "/r/hijack");
        AddHijack();

        Add("#G[REVIEW]##", "/r/misc", OpenGroupHandler, "/r/misc/review");
		
		Add("#G[SCROLL]##", "/r/misc", OpenGroupHandler, "/r/misc/scroll");

		Add ("#G[DRAG THRESHOLD]##", "/r/misc", OpenGroupHandler, "/r/misc/threshold");
		Add ("#G[UI THRESHOLD]##", "/r/misc/threshold", OpenGroupHandler, "/r/misc/threshold/ui_threshold");
		// The label captures Screen.dpi and the current camera drag point at the moment Init runs.
		// It does not change with later threshold presses until the menu is rebuilt.
		Add (string.Format ("#G[CAMERA DRAG THRESHOLD] DPI={0} DRAG={1}##", Screen.dpi, GameCamera.instance.dragControl.minDragPoint), "/r/misc/threshold", OpenGroupHandler, "/r/misc/threshold/drag_threshold");

		Add ("#G[GPGS]##", "/r/social", OpenGroupHandler, "/r/social/gpgs");
		
		Add ("Show Form Account Select", "/r/social", (e) => {
			SocialAPI.instance.debug_FireAccountListReceivedEvent ();
		});

        // The invite items are added only when PlatformHelper.IsGpgsEnabledPlatform is true.
        if (PlatformHelper.IsGpgsEnabledPlatform)
		{
            Add("Show Android invite form", "/r/social", (e) => {
            	SocialAPI.instance.sendAndroidInviteFromCurrentUser("Test invite title", "Test invite message", "Test call to action");
        	});

	        Add("Check android invites", "/r/social", (e) => {
	            SocialAPI.instance.checkAndroidInvites();
	        });
		}
        
		Add ("Increment PVP wins", "/r/social/gpgs", GPGSIncrementPVPWins);
		Add ("Increment Defense wins", "/r/social/gpgs", GPGSIncrementDefenseWins);
		Add ("Increment Mineral steal", "/r/social/gpgs", GPGSIncrementMineralSteal);
		Add ("Increment Uranium steal", "/r/social/gpgs", GPGSIncrementUraniumSteal);
		Add ("Increment Units donated", "/r/social/gpgs", GPGSIncrementUnitsDonated);
		Add ("Increment Destroyed CC", "/r/social/gpgs", GPGSIncrementDestroyedCC);
		Add ("Increment Ore", "/r/social/gpgs", GPGSIncrementOre);

		Add ("Toggle real payments", "/r/payments", (e) => {
			URLSchemeManager.instance.RealPaymentsOnStage = !URLSchemeManager.instance.RealPaymentsOnStage;
			zalleZo.Info (this, "RealPayments: " + URLSchemeManager.instance.RealPaymentsOnStage);
		});

		Add ("Request prices", "/r/payments", (e) => {
			Payments.instance.requestPriceForItemsWithIapCodes ();
			zalleZo.Info (this, "Requested prices");
		});

		Add ("Add FAKE Redmin", "/r/payments", (e) => {
			AddFakeRedmin ();
			zalleZo.Info (this, "Added fake redming");
		});

		// For checkbox entries, the last argument is the flag's current value, so the box matches
		// the real state when the panel opens.
		Add ("Switch Off/On Consume", "/r/payments", (e) => {
			Payments.ConsumePaymentsIsOn = !Payments.ConsumePaymentsIsOn;
			zalleZo.Info (this, "ConsumePaymentsIsOn: " + Payments.ConsumePaymentsIsOn);
		}, true, Payments.ConsumePaymentsIsOn);

		Add ("Enable scaling", "/r/misc", SwitchEnableScaling, true, false);

		Add ("#G[ADD UNITS TO DEPLOY]##", "/r/battle", OpenGroupHandler, "/r/battle/add_units_to_deploy");
		Add ("#G[ADD UNITS TO OUR SQUAD]##", "/r/battle", OpenGroupHandler, "/r/battle/add_units_to_our_squad");
		Add ("#G[ADD UNITS TO OPPONENT'S SQUAD]##", "/r/battle", OpenGroupHandler, "/r/battle/add_units_to_opponent_squad");
		Add ("#G[VISUAL DEBUG]##", "/r/battle", OpenGroupHandler, "/r/battle/visual_debug");
		
		Add ("Attack yourself", "/r/battle", AttackYourselfHandler);
		Add ("Attack yourself + Perks", "/r/battle", AttackYourselfWithPerksHandler);
		// Toggles TestScene between "Jane" and empty. If TestScene holds any other non-empty
		// value, a press clears it.
		Add ("Enable Jane Scene After Battle", "/r/battle", (e) => BattleMapView.TestScene = string.IsNullOrEmpty (BattleMapView.TestScene) ? "Jane" : string.Empty, true);
		Add ("Add 10000 HP  to all Units in battle", "/r/battle", (e) => BattleMapView.ExtraHitpointsTEST = !BattleMapView.ExtraHitpointsTEST, true);
		Add ("Recover Opponent Mines", "/r/battle", RecoverOpponentMinesHandler, true);
		// Unlike the toggles that flip a flag, this one copies the checkbox state into
		// BattleMapView.TestCampaignDefence.
		Add ("Campaign defence", "/r/battle", (e) => BattleMapView.TestCampaignDefence = e.CurrentCheckState, true, BattleMapView.TestCampaignDefence);
		Add ("Remove all units from our squad", "/r/battle", ResetOurSquadHandler);
		Add ("Remove all units from opponent's squad", "/r/battle", ResetOpponentSquadHandler);
		// The label is built from _newDeployLimit, so it shows the raised value.
		Add (string.Format ("Toggle deploy limit in battle\n(raise to {0} and back)", _newDeployLimit), "/r/battle", ToggleDeployUnitsLimitHandler);
		
		
		Add ("Start GM Siege Mode", "/r/battle", StartGMMode);
		Add ("Compare logs in the end of replay", "/r/battle", SwitchCompareLogs, true);

		// Unit pickers: each call builds per-class subgroups under its own path, with leaf items
		// bound to the matching handler.
		AddUnits ("/r/battle/add_units_to_deploy", AddUnitsToDeployHandler);
		AddUnits ("/r/battle/add_units_to_opponent_squad", AddUnitsToOpponentSquadHandler);
		AddUnits ("/r/battle/add_units_to_our_squad", AddUnitsToOurSquadHandler);
		// Visual debug entries are checkboxes, one per unit or hero class, plus two global
		// switches.
		AddVisualDebug ("/r/battle/visual_debug");

		Add ("Add 50% Crystal Drop Buff", "/r/battle", AddCrystalDropBuffOur);
		Add ("Add 10% Loot Buff", "/r/battle", AddCrystalDropBuffOur);
		Add ("Add 10% UNITS Dmg Buff", "/r/battle", AddUnits10DmgBuffOur);
		Add ("Add 10% BUILDINGS HP Buff", "/r/battle", AddBuildings10HPBuffOur);

		Add ("Add 1000% UNITS Dmg Buff", "/r/battle", AddUnits1000DmgBuffOur);
		Add ("Add 1000% UNITS HP Buff", "/r/battle", AddUnits1000HPBuffOur);

		Add ("Add 10% UNITS Dmg Buff OPPONENT", "/r/battle", AddUnitsDmgBuffOpp);
		Add ("Add 10% BUILDINGS HP Buff OPPONENT", "/r/battle", AddBuildings10HPBuffOpp);

		Add ("Add 10% BUILDINGS Dmg Buff", "/r/battle", AddBuildingsDmgBuffOur);
		Add ("Add 10% UNITS HP Buff", "/r/battle", AddBuildingsDmgBuffOur);

		Add ("Add 10% BUILDINGS Dmg Buff OPPONENT", "/r/battle", AddBuildingsDmgBuffOpp);
		Add ("Add 10% UNITS HP Buff OPPONENT", "/r/battle", AddBuildingsDmgBuffOpp);




		// Flips the local flag and passes it to BattleMusicController on every press.
		Add ("Enable / Disable battle music debug panel", "/r/battle", (e) => {
			battleMusicDebagActive = !battleMusicDebagActive;
			BattleMusicController.instance.ControlDebugPanel(battleMusicDebagActive);
		}, true );


		Add ("Rate Info", "/r/rate", RateInfoHandler);
		Add ("-1 Day Ask For Rate Me", "/r/rate", AddOneDayPassedToRateInfoHandler);
		Add ("-1 Day Game Installed", "/r/rate", AddOneDayPassedToGameInstalledHandler);
		Add ("Rate Info Reset", "/r/rate", RateInfoResetHandler);

		Add ("Show Asteroids Map", "/r/campaignpreview", ShowAsteroidsMapHandler);
		Add ("Return To Game", "/r/campaignpreview", ReturnToGameHandler);

		Add ("Refresh all", "/r/squadwars", RefreshAllHandler);
		Add ("Start Squad War", "/r/squadwars", SquadWarsStartHandler);
		Add ("Stop Squad War (if still can)", "/r/squadwars", SquadWarsStopHandler);
		Add ("Edit Squad War base", "/r/squadwars", SquadWarsEditBaseHandler);
		Add ("List squadwar players for us", "/r/squadwars", OpenGroupHandler, "/r/squadwars/players_us");
		Add ("List squadwar players for enemy", "/r/squadwars", OpenGroupHandler, "/r/squadwars/players_enemy");

		// The player lists are filled from the squad info available when Init runs. "Refresh all"
		// rebuilds them.
		ListSquadWarPlayers ("/r/squadwars/players_us", VisitSquadWarPlayerHandler, AttackSquadWarPlayerHandler, PlayReplaySquadWarPlayerHandler, DonateUnitToSquadWarHandler, false);
		ListSquadWarPlayers ("/r/squadwars/players_enemy", VisitSquadWarPlayerHandler, AttackSquadWarPlayerHandler, PlayReplaySquadWarPlayerHandler, DonateUnitToSquadWarHandler, true);


		Add ("Toggle camera height", "/r/camera", ToggleCameraHeight);
		Add ("Initiate camera FlyBy", "/r/camera", CameraFlyByHandler);
		Add ("Reset camera", "/r/camera", ResetCameraHandler);
		Add ("Waypoints HUD", "/r/camera", WaypointHUDHandler);

		// The item is stored first, and then its check state is forced to true, so the first
		// RefreshForm broadcasts true to SCROLL_MASK_SWITCHED subscribers.
		_switchedScrollDeployunitsItemData = 
			Add ("SWITCH ON DEPLOY SCROLL MASK", "/r/misc", _ => ControlDeployUnitsScrollMask (), true);
		_switchedScrollDeployunitsItemData.CurrentCheckState = true;

		Add ("SHOW HARVESTER PATH GLOBAL MAP", "/r/misc", _ => GlobalMapViewMgr.PATH_ENABLED = !GlobalMapViewMgr.PATH_ENABLED, true, GlobalMapViewMgr.PATH_ENABLED);
		Add ("LOG STATISTICS", "/r/misc", _ => FpsCounter.ENABLE_LOG = !FpsCounter.ENABLE_LOG, true, FpsCounter.ENABLE_LOG);

		Add ("SWITCH OFF TEXT SHADOWS", "/r/misc", _ => FxText.SHADOWS_SWITCHED_ON = !FxText.SHADOWS_SWITCHED_ON, true, false);
		Add ("SWITCH OFF TEXT OUTLINE", "/r/misc", _ => FxText.OUTLINE_SWITCHED_ON = !FxText.OUTLINE_SWITCHED_ON, true, false);

		Add ("RTT ONCE", "/r/misc", _ => UIRenderer3D.onlyOneRTT = !UIRenderer3D.onlyOneRTT, true, false);
		Add ("DISABLE MASKS", "/r/misc", _ => UIBase.disableMasks = !UIBase.disableMasks, true, false);
		Add ("SWITCH PULL OFF FORM SHOP SCROLL", "/r/misc/scroll", _ => UIFormShop.usePool = !UIFormShop.usePool, true, false);

		Add ("ALL UNITS", "/r/preview", _ => App.instance.OnShowUnits ());
		Add ("UI Mode for Hint Bubbles", "/r/misc", _ => UI_MODE = !UI_MODE, true, false);
		Add ("Add fake friend", "/r/misc", AddFriendHandler);
		Add ("Clear memory", "/r/misc", CleanMemoryHandler);
		// Executes a ProducedErrorAction and then sends every queued request at once.
		Add ("Houston", "/r/misc", _ => {
			ProducedErrorAction error = new ProducedErrorAction ();
			error.Execute (false, true, true, true);
			SyncQueue.instance.SendAllRequestsImmediately (true);
		});

		Add ("Test server battle", "/r/misc", LoadServerBattleTest);
		Add ("Clear assetbundles cache", "/r/misc", CleanAssetBundlesCacheHandler);
		Add ("Toggle Attack button in Top", "/r/misc", ToggleTopAttackHandler, true);
		Add ("Show settings form", "/r/misc", ShowSettingsFormHandler);
		Add ("Create 10 Local Pushes", "/r/misc", Create10LocalPushesHandler);

		Add ("Show/Hide GUI by 4 fingers", "/r/misc", ShowHideGUIHandler, true);

		Add ("[UNITYADS] Check video", "/r/misc", _ => fxUnityAds.IsReady ());
		Add ("[UNITYADS] Show video", "/r/misc", _ => fxUnityAds.ShowAd ());

		Add ("Hide GUI", "/r/misc", HideGUIOnCanvas, true);

		// The initial check state reflects whether the configured server URL already carries the
		// maintenance suffix.
		_maintenanceItemData = Add("SIMULATE MAINTENANCE", "/r/misc", _ => ControlMainenanceMode(), true, App.instance.customServerUrl.IndexOf(SimulateMaintenacePostFix) != -1);
		Add("Disable console logs", "/r/misc", _ => zalleZo.removeConsoleLoggers());
		Add("Enable console logs", "/r/misc", _ => zalleZo.addConsoleLoggers());
		Add("Show review", "/r/misc/review", ShowReviewHandler);

		Add("Show Preview1", "/r/preview", LoadPreview1);
		Add("Show Preview2", "/r/preview", LoadPreview2);
		Add("Show Preview3", "/r/preview", LoadPreview3);
		Add("Show Bubbles in Preview", "/r/preview", (e) => SHOW_HP_IN_PREVIEW = !SHOW_HP_IN_PREVIEW, true);

		Add("Clear PlayerPrefs", "/r/misc", _ => {
			PlayerPrefsManager.DeleteAll();
		});

		// These three items set debugScroll and close the panel. The non-pooled item adds 50 to
		// scrollItemsCount on each press, so two presses give 100.
		Add("Add 1000 pooled items to language scroll", "/r/misc/scroll", (e) => {
			debugScroll = false;
			CloseForm ();
		});

		Add("Add next 50 non-pooled items to language scroll", "/r/misc/scroll", (e) => {
			debugScroll = true;
			scrollItemsCount += 50;
			CloseForm ();
		});

		Add("Exit from debug mode", "/r/misc/scroll", (e) => {
			debugScroll = null;
			CloseForm ();
		});

		Add("Disable Animators", "/r/misc", (e) => disableAnimators = !disableAnimators, true);

		Add("Reset dont send mode", "/r/misc", ResetDontSendMode);

		Add ("Crash hard", "/r/misc", CrashHard);

		// Shows ten messages at once, Critical for even i and Normal for odd i, then starts a
		// coroutine that shows ten more with random delays.
		Add ("Add messages", "/r/misc", (e) => {
			for(var i = 0; i < 10; ++i)
			{
				MessageDetailsType t = i % 2 == 0 ? MessageDetailsType.Critical : MessageDetailsType.Normal;
				App.instance.ShowMessage("Test message " + i, t);
			}

			Job.make (AddMessagesRouting (10));
		});

		Add ("Show/Hide FPS", "/r/graphics", ToggleFpsHandler);
		Add ("On/Off Memory Stat (Android)", "/r/graphics", (e) => MemoryManagmentUtils.ENABLE_ANDROID_MEMORY_STAT = !MemoryManagmentUtils.ENABLE_ANDROID_MEMORY_STAT, true, MemoryManagmentUtils.ENABLE_ANDROID_MEMORY_STAT);
		Add ("Show/Hide Lod HUD", "/r/graphics", ToggleLodHUDHandler);
		Add ("Show/Hide Preview Objects Group", "/r/graphics", TogglePreviewGroupHandler);
		Add ("Show/Hide Fake battle HUD", "/r/graphics", ToggleFakeBattleHUDHandler);
		Add ("Show/RUN FULL BENCHMARK", "/r/graphics", (item) => { App.instance.StartBenchmark(true); CloseForm (); });
		Add ("Show/Hide Environment", "/r/graphics", ToggleEnvHandler);
		Add ("Toggle half resolution", "/r/graphics", ToggleHalfResolution);

		Add ("Add Perks & Energy", "/r/perks", PerksAndEnergyHandler);
		
		
		// The UI thresholds set EventSystem.pixelDragThreshold. The camera thresholds below go to
		// the camera's drag control instead.
		Add ("Threshold 5", "/r/misc/threshold/ui_threshold", e => SetDragThreshold (5));
		Add ("Threshold 10", "/r/misc/threshold/ui_threshold", e => SetDragThreshold (10));
		Add ("Threshold 20", "/r/misc/threshold/ui_threshold", e => SetDragThreshold (20));
		Add ("Threshold 40", "/r/misc/threshold/ui_threshold", e => SetDragThreshold (40));
		Add ("Threshold 60", "/r/misc/threshold/ui_threshold", e => SetDragThreshold (60));
		Add ("Threshold 80", "/r/misc/threshold/ui_threshold", e => SetDragThreshold (80));
		Add ("Threshold 100", "/r/misc/threshold/ui_threshold", e => SetDragThreshold (100));
		
			
		Add ("Threshold 3", "/r/misc/threshold/drag_threshold", e => GameCamera.instance.dragControl.UpdateMinDragPoint (3));
		Add ("Threshold 5", "/r/misc/threshold/drag_threshold", e => GameCamera.instance.dragControl.UpdateMinDragPoint (5));
		Add ("Threshold 11", "/r/misc/threshold/drag_threshold", e => GameCamera.instance.dragControl.UpdateMinDragPoint (11));
		Add ("Threshold 16", "/r/misc/threshold/drag_threshold", e => GameCamera.instance.dragControl.UpdateMinDragPoint (16));
		Add ("Threshold 20", "/r/misc/threshold/drag_threshold", e => GameCamera.instance.dragControl.UpdateMinDragPoint (20));
		Add ("Threshold 25", "/r/misc/threshold/drag_threshold", e => GameCamera.instance.dragControl.UpdateMinDragPoint (25));
		Add ("Threshold 30", "/r/misc/threshold/drag_threshold", e => GameCamera.instance.dragControl.UpdateMinDragPoint (30));
	}
	
	/// <summary>
	/// Finds the EventSystem by object name. Does nothing when either the object or its component
	/// is missing.
	/// </summary>
	void SetDragThreshold (int threshold)
	{
		GameObject  eSys = GameObject.Find("EventSystem");
		if (eSys != null) {
			EventSystem curSys = eSys.GetComponent<EventSystem> ();
			if (curSys != null) {
				curSys.pixelDragThreshold = threshold;
				zalleZo.Debug (this, "Drag Threshold = " + curSys.pixelDragThreshold);
			}
		}
	}

	List<IScrollItemData> GetScrollData ()
	{
		// Keeps the order of _items and returns only the entries whose MenuLevel equals the
		// current level hash, as scroll data for the form.
		return _items.Where (e => e.MenuLevel == _currentMenuLevel).Cast<IScrollItemData> ().ToList ();
	}

	/// <summary>
	/// Returns before closing the panel when no GameCamera exists.
	/// </summary>
	void ToggleCameraHeight (UIDebugPanelItem item)
	{
		if (!GameCamera.isInstantinated)
			return;

		CloseForm ();
		GameCamera.instance.heightControl.SwitchPerfomanceMode ();
	}

	/// <summary>
	/// Toggles the suffix on the instance URL and on the static URL-scheme URL, each according to
	/// its own current content.
	/// </summary>
	void ControlMainenanceMode ()
	{
		App.instance.customServerUrl = ChangeUrlFromMaintenance (App.instance.customServerUrl);
		App.customServerUrlFromURLSCHEME = ChangeUrlFromMaintenance (App.customServerUrlFromURLSCHEME);
	}

	/// <summary>
	/// Adds the suffix when it is absent and removes it when present. Example: "a/b/" loses its
	/// trailing slash and becomes "a/b/ping"; passed in again, Replace strips every "/ping" and
	/// gives "a/b". Null or empty input comes back unchanged.
	/// </summary>
	static string ChangeUrlFromMaintenance (string url)
	{
		if (string.IsNullOrEmpty (url))
			return url;

		if (url.IndexOf (SimulateMaintenacePostFix) == -1) {
            if (url.EndsWith("/"))
                url = url.Remove(url.Length - 1);
			url += SimulateMaintenacePostFix;
        }
		else
			url = url.Replace (SimulateMaintenacePostFix, string.Empty);

		return url;
	}

	/// <summary>
	/// No-op before Init has stored the item, or when there are no subscribers.
	/// </summary>
	void ControlDeployUnitsScrollMask ()
	{
		if (_switchedScrollDeployunitsItemData == null)
			return;

		if (SCROLL_MASK_SWITCHED != null) {
			SCROLL_MASK_SWITCHED (_switchedScrollDeployunitsItemData.CurrentCheckState);
		}
	}

	/// <summary>
	/// Called on every RefreshForm, so the checkbox follows URL changes made anywhere, not only by
	/// this item.
	/// </summary>
	void RefreshMaintenanceItemData ()
	{
		if (_maintenanceItemData == null)
			return;

		_maintenanceItemData.CurrentCheckState = App.instance.customServerUrl.IndexOf (SimulateMaintenacePostFix) != -1;
	}

	/// <summary>
	/// Each GPGS handler increments one named event by 1 through the SocialAPI_Android
	/// implementation.
	/// </summary>
	void GPGSIncrementPVPWins (UIDebugPanelItem item)
	{
		(SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).incrementEvent ("GPGS_EVENT_ID_PVP_WINS", 1);
	}

	void GPGSIncrementOre (UIDebugPanelItem item)
	{
		(SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).incrementEvent ("GPGS_EVENT_ID_ORE", 1);
	}

	void GPGSIncrementDestroyedCC (UIDebugPanelItem item)
	{
		(SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).incrementEvent ("GPGS_EVENT_ID_DESTROYED_CC", 1);
	}

	void GPGSIncrementUraniumSteal (UIDebugPanelItem item)
	{
		(SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).incrementEvent ("GPGS_EVENT_ID_URANIUM_STEAL", 1);
	}

	void GPGSIncrementUnitsDonated (UIDebugPanelItem item)
	{
		(SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).incrementEvent ("GPGS_EVENT_ID_UNITS_DONATED", 1);
	}

	void GPGSIncrementMineralSteal (UIDebugPanelItem item)
	{
		(SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).incrementEvent ("GPGS_EVENT_ID_MINERAL_STEAL", 1);
	}

	void GPGSIncrementDefenseWins (UIDebugPanelItem item)
	{
		(SocialAPI.instance.SocialAPIImpl as SocialAPI_Android).incrementEvent ("GPGS_EVENT_ID_DEFENSE_WINS", 1);
	}

	/// <summary>
	/// Coroutine started through Job.make. Before each of count messages it waits a random 0.3 to 3
	/// seconds, and it closes the panel after the last message.
	/// </summary>
	IEnumerator AddMessagesRouting (int count = 5)
	{
		for (int i = 0; i < count; ++i) {
			float delay = UnityEngine.Random.Range (0.3f, 3f);
			yield return fxTimer.Wait (delay);
			
			App.instance.ShowMessage (string.Format ("Message with delay {0}", delay));
		}
		
		CloseForm ();
	}

	/// <summary>
	/// Android only: gets the Java support singleton through its static "instance" method and calls
	/// crashHard on it. On other platforms it does nothing. The using blocks dispose both JNI
	/// handles.
	/// </summary>
	void CrashHard (UIDebugPanelItem item)
	{
		if (Application.platform == RuntimePlatform.Android) {
			using (var klass = new AndroidJavaClass ("gl.fx.unity_android_library.fxSupport")) {
				if (klass != null) {
					using (var obj = klass.CallStatic<AndroidJavaObject> ("instance")) {
						if (obj != null) {
							obj.Call ("crashHard");
						} else
							zalleZo.Error (new System.Exception ("instance is null!"));
					}
				} else
					zalleZo.Error (new System.Exception ("klass is null!"));
			}
		}
	}

	/// <summary>
	/// Closes the panel and restarts the app; nothing else is reset here.
	/// </summary>
	void ResetDontSendMode (UIDebugPanelItem item)
	{
		CloseForm ();
		App.instance.RestartApp ();
	}

	/// <summary>
	/// Replaces the world in the last server response with a generated layout and replays that
	/// response, so the current view rebuilds from the generated data. The world is marked preview
	/// = true, and DontSendActionsTestOnly is set before the response is re-received.
	/// </summary>
	void LoadPreviewWorld (Dictionary<int, int> dic, Dictionary<int, Int2> offsets = null, System.Func<Dictionary<string, object>, int, int, int> objPropModifier = null)
	{
		var generatedWorld = GenerateMapForPreview (dic, offsets, objPropModifier);
		generatedWorld ["preview"] = true;
		SyncQueue.instance.DontSendActionsTestOnly = true;
		App.instance.LastResponse.world = generatedWorld;
		App.instance.ReReceiveLastResponse ();
	}
	
	/// <summary>
	/// Copies the live world through a JSON round trip, drops "heroes" and "map", and fills a new
	/// map with one object per config code. Each dic entry (base, n) yields codes base+1 to base+n,
	/// or just base when n is 0; for example, (40100, 12) gives 40101 to 40112. Codes with no
	/// config or with zero Width are skipped.
	/// </summary>
	static Dictionary<string, object> GenerateMapForPreview (Dictionary<int, int> dic, Dictionary<int, Int2> offsets = null, System.Func<Dictionary<string, object>, int, int, int> objPropModifier = null)
	{
		Dictionary<string, object> result = JsonReader.Deserialize<Dictionary<string, object>> (JsonWriter.Serialize (LibModel.instance.world));
		result.Remove ("heroes");
		result.Remove ("map");

		Dictionary<string, object> modifiedMap = new Dictionary<string, object> ();
		result.Add ("map", modifiedMap);

		// One template is reused for every object. Each placement is copied through another JSON
		// round trip, so later edits to baseDic do not reach earlier entries.
		Dictionary<string, object> baseDic = new Dictionary<string, object> ();
		baseDic.Add ("code", 0);
		baseDic.Add ("x", 0);
		baseDic.Add ("y", 0);
		baseDic.Add ("state", (int)MapObjectState.Normal);
		baseDic.Add ("attacks_left", 750);

		// Objects are stacked along z starting at -22, and a new column starts at x + maxWidth
		// once z passes 16. With width 3 and no offsets, a column holds 13 objects: z goes -22,
		// -19 and so on, and exceeds 16 after the thirteenth.
		int rangeOfObj = 16;
		int startMapCoord = -22;
		int startCoordX = startMapCoord;
		int startCoordZ = startMapCoord;

		int currentX = startCoordX;
		int currentZ = startCoordZ;

		int gridSize = 2;
		int buildingSize = 3;
		int counter = 0;

		Dictionary<string, object> configItem;

		int maxWidth = 0;
		int initCode;
		Int2 offset;
		foreach (KeyValuePair<int, int> kvp in dic) {
			// Starting the loop at 1 skips the base code itself. A count of 0 instead places only
			// the base code.
			int z = (kvp.Value == 0) ? 0 : 1;
			for (int i = z; i <= kvp.Value; ++i) {
				initCode = kvp.Key + i;
				// The modifier receives the template, the base code and the zero-based level, and
				// returns the code to use. It may also edit baseDic.
				if (objPropModifier != null)
					initCode = objPropModifier (baseDic, kvp.Key, i - 1);

				configItem = LibProcessor.GetConfigItemByCode (initCode);
				if (configItem == null)
					continue;

				offset = GetOffset (kvp.Key, initCode, offsets);
				buildingSize = (int)DictionaryUtils.GetValueOrDefault (configItem, "Width", 0);
				if (buildingSize == 0)
					continue;

				// The widest footprint in the current column, x offset included, decides how far
				// the next column shifts.
				if (maxWidth < buildingSize + offset.x)
					maxWidth = buildingSize + offset.x;

				baseDic ["code"] = initCode;
				// The centre is the column corner plus half the size plus half the offset, all in
				// integer division. Width 3 at x -22 with x offset 2 gives -22 + 1 + 1 = -20.
				baseDic ["x"] = currentX + buildingSize / 2 + offset.x / 2;
				baseDic ["y"] = currentZ + buildingSize / 2 + offset.y / 2;
				baseDic ["state"] = (int)MapObjectState.Normal;
				baseDic ["attacks_left"] = (int)DictionaryUtils.GetValueOrDefault (configItem, "max_attacks", 0);
				// Keys are the running counter as strings: "0", "1" and so on.
				modifiedMap.Add (((int)counter).ToString (), JsonReader.Deserialize<Dictionary<string, object>> (JsonWriter.Serialize (baseDic)));

				currentZ += buildingSize + offset.y;
				++counter;

				// The wrap test runs after placing, so the last object in a column may start at or
				// below 16 and still extend past it.
				if (currentZ > rangeOfObj) {
					currentZ = startCoordZ;
					currentX += maxWidth;
					maxWidth = 0;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Shared result for GetOffset, reset and rewritten on every call.
	/// </summary>
	static Int2 _tempOffset = new Int2 ();

	/// <summary>
	/// An entry for the exact code wins over one for the class key; with neither entry, or with no
	/// table, the result is (0,0). In LoadPreview3, 50201 gets its own (2,4), while 50202 falls
	/// back to the 50200 entry, (2,2).
	/// </summary>
	static Int2 GetOffset (int classId, int code, Dictionary<int, Int2> offsets = null)
	{
		_tempOffset.x = 0;
		_tempOffset.y = 0;
		if (offsets == null)
			return _tempOffset;
		
		Int2 offsetFromDic;
		if (offsets.ContainsKey (code)) {
			offsetFromDic = offsets [code];
		} else if (offsets.ContainsKey (classId)) {
			offsetFromDic = offsets [classId];
		} else
			return _tempOffset;
		
		_tempOffset.x = offsetFromDic.x;
		_tempOffset.y = offsetFromDic.y;
		return _tempOffset;
	}

	/// <summary>
	/// Closes the panel and triggers the review prompt with the constant texts and an empty store
	/// URL.
	/// </summary>
	void ShowReviewHandler (UIDebugPanelItem item)
	{
		CloseForm ();
		string str;
		string appStoreUrl = String.Empty;
		fxSupportManager.instance.askForReview (GlobalConstants.AskForReviewConstants.DialogTitle,
			GlobalConstants.AskForReviewConstants.DialogDescription, GlobalConstants.AskForReviewConstants.OpenButtonText,
			GlobalConstants.AskForReviewConstants.LaterButtonText, GlobalConstants.AskForReviewConstants.NeverButtonText, appStoreUrl, out str);
	}

	/// <summary>
	/// The buff handlers below differ only in buff code, amount and side; AddBuff does the work.
	/// </summary>
	void AddUnitsDmgBuffOpp (UIDebugPanelItem item)
	{
		AddBuff ("20009", 10, false, "OPPONENT UNITS Damage Buff is now {0}%");
	}

	void AddBuildings10HPBuffOpp (UIDebugPanelItem item)
	{
		AddBuff ("20005", 10, false, "OPPONENT BUILDINGS Hitpoints Buff is now {0}%");
	}

	void AddBuildingsDmgBuffOpp (UIDebugPanelItem item)
	{
		AddBuff ("20006", 10, false, "OPPONENT BUILDINGS Damage Buff is now {0}%");
	}

	void AddBuildingsDmgBuffOur (UIDebugPanelItem item)
	{
		AddBuff ("20006", 10, true, "Our BUILDINGS Damage Buff is now {0}%");
	}

	void AddCrystalDropBuffOur (UIDebugPanelItem item)
	{
		AddBuff ("20004", 50, true, "Crystal Drop Chance increased by {0}%");
	}

	void AddBuildings10HPBuffOur (UIDebugPanelItem item)
	{
		AddBuff ("20005", 10, true, "Our BUILDINGS Hitpoints Buff is now {0}%");
	}

	void AddUnits10DmgBuffOur (UIDebugPanelItem item)
	{
		AddBuff ("20009", 10, true, "Our UNITS Damage Buff is now {0}%");
	}
	
	void AddUnits1000DmgBuffOur (UIDebugPanelItem item)
	{
		AddBuff ("20009", 1000, true, "Our UNITS Damage Buff is now {0}%");
	}
	
	void AddUnits1000HPBuffOur (UIDebugPanelItem item)
	{
		AddBuff ("20010", 1000, true, "Our UNITS Hitpoints Buff is now {0}%");
	}

	/// <summary>
	/// Adds val to buffs/code/value in the chosen world, so presses accumulate: a buff at 0 reads
	/// 10, then 20. Returns after closing the panel when that world is null. In a replay, our buffs
	/// are also saved into the last response's deployed units. In battle or replay, the last
	/// response is then re-received to apply the change.
	/// </summary>
	void AddBuff (string code, int val, bool our, string msg)
	{
		CloseForm ();

		Dictionary<string, object> ourOrOpponentWorld = our ? LibModel.instance.our_world : LibModel.instance.opponent;

		if (ourOrOpponentWorld == null)
			return;

		// Get and Set take no world argument, so the read and the write run inside ExecuteOnWorld
		// on the chosen world.
		LibModel.instance.ExecuteOnWorld (ourOrOpponentWorld, () => {
			int tempVal = LibModel.instance.Get ("buffs", code, "value");
			LibModel.instance.Set ("buffs", code, "value", tempVal + val);

			LibModel.instance.ClearLogTEST ();
			App.instance.ShowMessage (string.Format (msg, tempVal + val));
		});

		if (App.instance.AppState == AppState.Replay) {
			if (our) {
				List<SyncData.DeployAction> attackerBuffs = new List<SyncData.DeployAction> ();
				BattleViewHelper.SaveAttackerBuffs (attackerBuffs);
				if (attackerBuffs != null && attackerBuffs.Count > 0) {
					SyncData response = App.instance.LastResponse;
					response.deployed_units [BattleAction.ATTACKER_BUFFS_KEY] = attackerBuffs.ToArray ();
				}
			}
		}

		if (App.instance.BattleOrReplay ())
			App.instance.ReReceiveLastResponse ();
	}

	/// <summary>
	/// In battle, the energy applies at once by re-receiving the last response. Elsewhere it only
	/// takes effect in the next battle, as the message says.
	/// </summary>
	void PerksAndEnergyHandler (UIDebugPanelItem item)
	{
		CloseForm ();
		var energy = AddEnergy (10000);

		if (App.instance.AppState == AppState.Battle)
			App.instance.ReReceiveLastResponse ();
		else {
			App.instance.ShowMessage (string.Format ("{0} energy has been added to next battle", energy));
		}
	}

	/// <summary>
	/// Flips the locally kept flag, which starts true, and pushes it to the global map environment.
	/// </summary>
	void ToggleEnvHandler (UIDebugPanelItem item)
	{
		m_EnvIsActive = !m_EnvIsActive;
		SceneRenderMgr.instance.GetGlobalMapEnvViewController().SetEnvActive(m_EnvIsActive);
	}

	/// <summary>
	/// Halves with integer division, so 1920x1080 becomes 960x540 at the same refresh rate.
	/// Fullscreen is forced on in both directions.
	/// </summary>
	void ToggleHalfResolution (UIDebugPanelItem item)
	{
		if (!m_FullResolution.HasValue)
		{
			m_FullResolution = Screen.currentResolution;
		}
		
		m_HalfResolutionIsActive = !m_HalfResolutionIsActive;
		
		if (m_HalfResolutionIsActive)
		{

			zalleZo.Info(this, "Setting half resolution:" + m_FullResolution.Value.width / 2 + "x" + m_FullResolution.Value.height / 2 + " at " + m_FullResolution.Value.refreshRate );
			Screen.SetResolution(m_FullResolution.Value.width / 2, m_FullResolution.Value.height / 2, true, m_FullResolution.Value.refreshRate);
			
		}
		else
		{
			zalleZo.Info(this, "Setting full resolution:" + m_FullResolution.Value.width + "x" + m_FullResolution.Value.height + " at " + m_FullResolution.Value.refreshRate);
			Screen.SetResolution(m_FullResolution.Value.width, m_FullResolution.Value.height, true, m_FullResolution.Value.refreshRate);
		}
	}

	void ToggleFakeBattleHUDHandler (UIDebugPanelItem item)
	{
		m_fakeBattleHUDIsActive = !m_fakeBattleHUDIsActive;
		SceneRenderMgr.instance.ToggleFakeBattleHUDHandler(m_fakeBattleHUDIsActive);
	}

	void TogglePreviewGroupHandler (UIDebugPanelItem item)
	{
		m_previewGroupIsActive = !m_previewGroupIsActive;
		SceneRenderMgr.instance.SetActiveRenderToPreviewGroup(m_previewGroupIsActive);
	}

	void ToggleLodHUDHandler (UIDebugPanelItem item)
	{
		LodHUD.ShowLodHUD = !LodHUD.ShowLodHUD;
	}

	/// <summary>
	/// _fpsShown flips only when a listener exists, so the stored state stays in step with what was
	/// sent.
	/// </summary>
	void ToggleFpsHandler (UIDebugPanelItem item)
	{
		if (OnFpsInfoClicked != null) {
			_fpsShown = !_fpsShown;
			OnFpsInfoClicked (_fpsShown);
		}
	}

	void HideGUIOnCanvas (UIDebugPanelItem item)
	{
		UICamera.instance.ShowHideGUI ();
	}

	void CleanMemoryHandler (UIDebugPanelItem item)
	{
		ResourcesManager.instance.CleanupMemory ();
	}

	public static bool ShowHideGUIBy4Fingers = false;

	void ShowHideGUIHandler (UIDebugPanelItem item)
	{
		ShowHideGUIBy4Fingers = !ShowHideGUIBy4Fingers;
	}

	/// <summary>
	/// Clears all existing local pushes, then schedules ten pushes 30 seconds apart counted from
	/// server time: +30 s up to +300 s. IDs are the UTC time string plus the index, so each batch
	/// gets fresh IDs.
	/// </summary>
	void Create10LocalPushesHandler (UIDebugPanelItem item)
	{
		Push.instance.removeAllLocalPushes ();

		string idBase = DateTime.UtcNow.ToString ();

		for (int i = 0; i < 10; ++i) {
			Dictionary<string, object> settings = new Dictionary<string, object> ();
			settings.Add (PushManager.ID_KEY, idBase + i);
			settings.Add (PushManager.AT_KEY, SyncQueue.instance.serverTimeSec + 30 * (i + 1));
			settings.Add (PushManager.TEXT_KEY, "This is a local push number " + (i + 1));
			PushManager.instance.RegisterPush (settings);
		}
	}

	void ShowSettingsFormHandler (UIDebugPanelItem item)
	{
		App.instance.OpenSettings ();
	}

	/// <summary>
	/// Copies the checkbox state instead of flipping a flag.
	/// </summary>
	void ToggleTopAttackHandler (UIDebugPanelItem item)
	{
		UIFormTop.ShowAttackButton = item.CurrentCheckState;
	}

	/// <summary>
	/// Caching.CleanCache returns false when the cache is in use, and nothing is removed in that
	/// case.
	/// </summary>
	void CleanAssetBundlesCacheHandler (UIDebugPanelItem item)
	{
		bool cleanCacheRes = Caching.CleanCache ();
		if (cleanCacheRes)
			zalleZo.Info (this, "Cache was cleaned successfully");
		else {
			zalleZo.Warn (this, "Cache was in use. Not cleaned");
		}
	}

	static int _friendCounter = 0;
	/// <summary>
	/// Appends a fake friend whose fame and IDs come from a static counter, so successive presses
	/// give Friend_0, Friend_1 and so on. squad_id is randomly 0 or 1, because the int Range
	/// excludes its upper bound.
	/// </summary>
	void AddFriendHandler (UIDebugPanelItem item)
	{
		SocialAPI.Friend friend = new SocialAPI.Friend ();
		friend.fame = _friendCounter;
		friend.fb_id = _friendCounter.ToString ();
		friend.gc_id = _friendCounter.ToString ();
		friend.name = string.Format ("Friend_{0}", _friendCounter);
		friend.pic_url = string.Format ("http://dummyimage.com/400x400/000/d2e82a.jpg&text={0}", "Friend" + _friendCounter);
		friend.squad_badge = SyncData.Badge.GetDefaultBage ();
		friend.squad_id = UnityEngine.Random.Range (0, 2);
		friend.squad_name = "Noname";
		SocialAPI.instance.friends.Add (friend);
		_friendCounter++;
	}

	void CameraFlyByHandler (UIDebugPanelItem item)
	{
		CloseForm ();
		FlyBy.instance.Play ();
	}

	void ResetCameraHandler (UIDebugPanelItem item)
	{
		CloseForm ();
		GameCamera.instance.IsTutorMode = false;
	}

	/// <summary>
	/// Only turns the HUD on; nothing in this tool turns it off. Tutor mode is switched on while a
	/// fly-by is running.
	/// </summary>
	void WaypointHUDHandler (UIDebugPanelItem item)
	{
		WaypointHUD.showWaypointHUD = true;

		if (WaypointHUD.instance.IsFlyBy) {
			GameCamera.instance.IsTutorMode = true;
		}
	}

	/// <summary>
	/// Adds one checkbox per unit and hero class, labelled with the Name from the config for
	/// classId + 1, or that code when Name is missing; the hero config is the fallback. The first
	/// class with neither config ends the loop and skips every class after it. Two more checkboxes
	/// follow, each starting from the helper's current value.
	/// </summary>
	void AddVisualDebug (string groupLayer)
	{
		List<int> units = new List<int> ();
		units.AddRange (GlobalConstants.UnitCLassIds.IdsList);
		units.AddRange (GlobalConstants.HeroesClassIds.IdsList);
		for(int i = 0; i < units.Count; ++i)
		{
			int classId = units[i];
			int code = classId + 1;
			var unitParams = LibProcessor.GetConfigAllUnitsByCode(code);
			if (unitParams == null)
			{
				unitParams = LibProcessor.GetConfigHeroByCode(code);
				if (unitParams == null)
					break;
			}
				
			var name = string.Format ("{0}", DictionaryUtils.GetValueOrDefault (unitParams, "Name", code).ToString (), unitParams["level"].ToString ());
			var dp = new UIDebugPanelItem(name, groupLayer, AddPathForUnit, classId, true, false);
			dp.CurrentCheckState = BattleVisualDebugHelper.PathEnabledForUnit(classId);
			Add(dp);
		}

		UIDebugPanelItem showTurretTarget = new UIDebugPanelItem("Show Turret Target", groupLayer, ShowTurretTarget, true, false);
		showTurretTarget.CurrentCheckState = BattleVisualDebugHelper.ShowTurretTarget;
		Add(showTurretTarget);
		
		UIDebugPanelItem showHPDmg = new UIDebugPanelItem("Show HP and DMG", groupLayer, ShowHPDmg, true, false);
		showHPDmg.CurrentCheckState = BattleVisualDebugHelper.DamageAndHP;
		Add(showHPDmg);
	}

	/// <summary>
	/// classId arrives boxed as the item argument set up in AddVisualDebug.
	/// </summary>
	void AddPathForUnit (UIDebugPanelItem item, object classId)
	{
		if (item.CurrentCheckState)
			BattleVisualDebugHelper.AddUnitToShowPath ((int)classId);
		else
			BattleVisualDebugHelper.RemoveUnit ((int)classId);
	}

	void ShowTurretTarget (UIDebugPanelItem item)
	{
		BattleVisualDebugHelper.ShowTurretTarget = item.CurrentCheckState;
	}
	
	void ShowHPDmg (UIDebugPanelItem item)
	{
		BattleVisualDebugHelper.DamageAndHP = item.CurrentCheckState;
	}

	/// <summary>
	/// Leaves the panel open when AddFakeUnitsToSquad refuses. Otherwise it re-applies the change
	/// in battle and closes the panel.
	/// </summary>
	void AddUnitsToOurSquadHandler (UIDebugPanelItem item, object unitCode)
	{	
		var world = LibModel.instance.our_world; 
		if (!AddFakeUnitsToSquad (world, (int)unitCode))
			return;
		
		if (App.instance.AppState == AppState.Battle)
			App.instance.ReReceiveLastResponse ();

		CloseForm ();
	}

	/// <summary>
	/// Works only in battle, where the opponent world is edited and then re-received. Elsewhere it
	/// shows a Critical message and closes the panel.
	/// </summary>
	void AddUnitsToOpponentSquadHandler (UIDebugPanelItem item, object unitCode)
	{	
		if (App.instance.AppState == AppState.Battle) {
			Dictionary<string, object> world = LibModel.instance.opponent; 
			if (!AddFakeUnitsToSquad (world, (int)unitCode))
				return;

			App.instance.ReReceiveLastResponse ();
		} else {
			App.instance.ShowMessage ("Battle only", MessageDetailsType.Critical);
		}

		CloseForm ();
	}
	
	/// <summary>
	/// Needs a nonzero "45200" entry among the user's buildings; otherwise it shows a message and
	/// returns false. It creates squad_army and the unit entry when they are missing, including
	/// when ResetSquadArmy has left squad_army null, then adds _unitsMultiplier to count.
	/// </summary>
	bool AddFakeUnitsToSquad (Dictionary<string, object> world, int unitCode)
	{
		var user = world ["user"] as Dictionary<string, object>;
		var buildings = DictionaryUtils.GetValueOrDefault (user, "buildings", null) as Dictionary<string, object>;
		if (buildings == null) {
			App.instance.ShowMessage ("Buildings is null", MessageDetailsType.Critical);
			return false;
		}

		int squadLevel = (int)DictionaryUtils.GetValueOrDefault (buildings, "45200", 0);

		if (squadLevel == 0) {
			App.instance.ShowMessage ("There's no squad here");
			return false;
		}

		string key = unitCode.ToString ();
		
		var squadArmy = DictionaryUtils.GetValueOrDefault (world, "squad_army", null) as Dictionary<string, object>;
		if (squadArmy == null) {
			squadArmy = new Dictionary<string, object> ();
			world ["squad_army"] = squadArmy;
		}
			
		var unitSquadObj = DictionaryUtils.GetValueOrDefault (squadArmy, key, null) as Dictionary<string, object>;
		if (unitSquadObj == null) {
			unitSquadObj = new Dictionary<string, object> ();
			squadArmy [key] = unitSquadObj;
		}
			
		var count = (int)DictionaryUtils.GetValueOrDefault (unitSquadObj, "count", 0);
		count = count + _unitsMultiplier;
		unitSquadObj ["count"] = count;

		return true;
	}

	/// <summary>
	/// Replaces the class's army entry with the chosen code. If upgrades maps class C to code A and
	/// code B is chosen, army entry "A" is removed, "B" is set to count 100, and upgrades[C]
	/// becomes B. With no upgrade entry, the chosen code itself is the key that gets removed.
	/// </summary>
	void AddUnitsToDeployHandler (UIDebugPanelItem item, object unitCode)
	{
		CloseForm ();
		string key = ((int)unitCode).ToString ();

		var our_army = DictionaryUtils.GetValueOrDefault (LibModel.instance.our_world, "army", null) as Dictionary<string, object>;
		if (our_army == null) {
			our_army = new Dictionary<string, object> ();
			LibModel.instance.our_world ["army"] = our_army;
		}
		
		var user = LibModel.instance.our_world ["user"] as Dictionary<string, object>;
		// The upgrades tree is created when absent because it is written below.
		if (!user.ContainsKey("upgrades"))
		    user.Add("upgrades", new Dictionary<string, object>());
		var upgradesTree = user["upgrades"] as Dictionary<string, object>;
		
		string classId = LibProcessor.GetConfigUnitByCode((int)unitCode)["class_id"].ToString();
		string currUnitCode = DictionaryUtils.GetValueOrDefault(upgradesTree, classId, key).ToString();
		if (our_army.ContainsKey(currUnitCode))
		    our_army.Remove(currUnitCode);
		
		our_army [key] = new Dictionary<string, object> {{"count", _numberOfUnitsToDeploy}};
		upgradesTree[classId] = (int)unitCode;

		if (App.instance.AppState == AppState.Battle)
			App.instance.ReReceiveLastResponse ();
		else {
			App.instance.ShowMessage (string.Format ("{0} units of this type were added for next battle", _numberOfUnitsToDeploy));
		}
	}

	/// <summary>
	/// Adds the standard unit classes and then one extra class id under the same path.
	/// </summary>
	void AddUnits (string groupLayer, System.Action<UIDebugPanelItem, object> cb)
	{
		AddUnitOfList(GlobalConstants.UnitCLassIds.IdsList, groupLayer, cb);
		List <int> customUnitsList = new List<int>();
		customUnitsList.Add(8090);
		AddUnitOfList(customUnitsList, groupLayer, cb);
	}
	
	/// <summary>
	/// For each class id, adds a group entry named from the config for id+1; it sits under
	/// groupLayer and opens groupLayer/class_id. Then it adds up to eleven leaves for codes id+1 to
	/// id+11 in that sub-path, each passing its code to cb. Codes with no config are skipped, and
	/// leaves are added even when their group entry was not.
	/// </summary>
	void AddUnitOfList (List<int> unitsList, string groupLayer, System.Action<UIDebugPanelItem, object> cb)
	{
		for(int i = 0; i < unitsList.Count; ++i)
		{
			var configUnit = LibProcessor.GetConfigUnitByCode((unitsList[i] + 1));
			if(configUnit != null)
			{
				var parentName = string.Format ("#G[{0}]##",DictionaryUtils.GetValueOrDefault (configUnit, "Name", unitsList[i] + 1).ToString());
				var newLayer = string.Format ("{0}/{1}", groupLayer, DictionaryUtils.GetValueOrDefault (configUnit, "class_id", unitsList[i]).ToString());
				Add (parentName, groupLayer, OpenGroupHandler, newLayer);
			}
			
			for(int levelUnits = 0; levelUnits <= 10; ++levelUnits)
			{
				int code = unitsList[i] + 1 + levelUnits;
				configUnit = LibProcessor.GetConfigUnitByCode(code);
				if(configUnit == null)
					continue;
				
				var name = string.Format ("{0} (lvl {1})", code.ToString(), configUnit["level"].ToString());
				var newLayer = string.Format ("{0}/{1}", groupLayer, DictionaryUtils.GetValueOrDefault (configUnit, "class_id", unitsList[i]).ToString());
				Add(name, newLayer, cb, code);
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole menu and picks up new squad war data. Init resets the level to root, but
	/// the back stack keeps its entries.
	/// </summary>
	void RefreshAllHandler (UIDebugPanelItem item)
	{
		_items.Clear ();
		Init ();
	}

	void DonateUnitToSquadWarHandler (UIDebugPanelItem item, object _ary)
	{
	}

	/// <summary>
	/// Runs only when the player has a best replay ident. The ident is wrapped as {"replay_ident":
	/// ...} JSON, encrypted once the protocol is ready, Base64-encoded in URL-friendly form, and
	/// passed to ProcessUrlAction as both arguments. The blur and the close happen inside the
	/// callback, after encryption finishes.
	/// </summary>
	void PlayReplaySquadWarPlayerHandler (UIDebugPanelItem item, object _squadwar_player)
	{
		var squadwar_player = _squadwar_player as SyncData.SquadWarMember;
		string uid = squadwar_player.uid.ToString ();

		zalleZo.Debug (this, "Trying to play replay for user " + uid);

		if (!string.IsNullOrEmpty (squadwar_player.best_replay_ident)) {
			zalleZo.Debug (this, "Playing replay " + squadwar_player.best_replay_ident);

			var param = new Dictionary<string, string> ();
			param.Add ("replay_ident", squadwar_player.best_replay_ident);
			ProtocolCipher.instance.waitForProtocolOrExecuteImmediately (() => {
				ProtocolCipher.instance.Encrypt (JsonWriter.Serialize ((param)), ciphertext => {
					string url = CryptoUtils.ConvertBase64ToUrlFriendly (Convert.ToBase64String (ciphertext));
					ProcessUrlAction process = new ProcessUrlAction (url, url);
					process.Execute (false);

					App.instance.SetBlurScreen (GlobalConstants.LoadingTextStrings.Loading);
					CloseForm ();
				});
			});

		} else {
			zalleZo.Error (this, "No replay for player " + uid);
		}
	}

	/// <summary>
	/// Execute returns a null or empty string on success and an error text otherwise. On success,
	/// requests are processed immediately and the panel closes.
	/// </summary>
	void AttackSquadWarPlayerHandler (UIDebugPanelItem item, object _squadwar_player)
	{
		var squadwar_player = _squadwar_player as SyncData.SquadWarMember;
		string uid = squadwar_player.uid.ToString ();

		zalleZo.Debug (this, "Trying to attack user " + uid);
		SquadWarAttackAction sw_attack_action = new SquadWarAttackAction (uid);
		var result = sw_attack_action.Execute (false);

		if (string.IsNullOrEmpty (result)) {
			App.instance.SetBlurScreen (GlobalConstants.LoadingTextStrings.Loading, disableCurrentView: false);
			LibProcessor.instance.ProcessRequests (true);
			CloseForm ();
			zalleZo.Info (this, "Done attacking user");
		} else {
			zalleZo.Error (this, "Error attacking user: " + result);
		}
	}

	/// <summary>
	/// Same success rule as the attack handler; it visits the player's squad base using their squad
	/// id.
	/// </summary>
	void VisitSquadWarPlayerHandler (UIDebugPanelItem item, object _squadwar_player)
	{
		var squadwar_player = _squadwar_player as SyncData.SquadWarMember;
		string uid = squadwar_player.uid.ToString ();

		zalleZo.Debug (this, "Trying to visit user " + uid);
		VisitAction visit_action = new VisitAction (uid, null, false, visit_squadbase: true, visit_squad_id: squadwar_player.squad_id);
		var result = visit_action.Execute (false);

		if (string.IsNullOrEmpty (result)) {
			LibProcessor.instance.ProcessRequests (true);
			CloseForm ();
			zalleZo.Info (this, "Done visiting user");
		} else {
			zalleZo.Error (this, "Error visiting user: " + result);
		}
	}

	void SquadWarsEditBaseHandler (UIDebugPanelItem item)
	{
		zalleZo.Info (this, "Editing squadwar base");
	}

	/// <summary>
	/// Needs the app, the city view, squad membership, a squad map object and at least a level-one
	/// squad builder. Otherwise it returns or logs an error. After success, requests are processed
	/// at once and our squad detail info is reset.
	/// </summary>
	void SquadWarsStopHandler (UIDebugPanelItem item)
	{
		if (!App.isInstantinated || App.instance.CityMapView == null) return;

		var MO_squad = App.instance.CityMapView.FindSquad ();
		if (LibModel.instance.IsInSquad && MO_squad != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt ()) {
			SquadStopWarAheadOfScheduleAction squad_stop_war_action =
				new SquadStopWarAheadOfScheduleAction (MO_squad.Code, MO_squad.State, MO_squad.ObjectId, LibModel.instance.squadId);

			var result = squad_stop_war_action.Execute (false);

			if (string.IsNullOrEmpty (result)) {
				LibProcessor.instance.ProcessRequests (true);
				LibModel.instance.ResetOurSquadDetailedInfo (); 
				zalleZo.Info (this, "Done stopping war");
			} else {
				zalleZo.Error (this, "Error stopping squad war: " + result);
			}
		} else {
			zalleZo.Error (this, "No squad found");
		}
	}

	/// <summary>
	/// Same preconditions and result handling as SquadWarsStopHandler, but it starts the war.
	/// </summary>
	void SquadWarsStartHandler (UIDebugPanelItem item)
	{
		if (!App.isInstantinated || App.instance.CityMapView == null)
			return;

		var MO_squad = App.instance.CityMapView.FindSquad ();
		if (LibModel.instance.IsInSquad && MO_squad != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt ()) {
			SquadStartWarAction squad_start_war_action = new SquadStartWarAction (MO_squad.Code, MO_squad.State, MO_squad.ObjectId, LibModel.instance.squadId);
			var result = squad_start_war_action.Execute (false);

			if (string.IsNullOrEmpty (result)) {
				LibProcessor.instance.ProcessRequests (true);
				LibModel.instance.ResetOurSquadDetailedInfo ();
				zalleZo.Info (this, "Done starting war");
			} else {
				zalleZo.Error (this, "Error starting squad war: " + result);
			}
		} else {
			zalleZo.Error (this, "No squad found");
		}

	}

	/// <summary>
	/// Picks our list or the enemy list. For each player it adds a group entry opening
	/// groupLayer/name, holding Visit, Attack, Last replay and Donate marine items bound to that
	/// player. Nothing is added outside a squad or when squad info is missing.
	/// </summary>
	void ListSquadWarPlayers (string groupLayer, System.Action<UIDebugPanelItem, object> Visit, System.Action<UIDebugPanelItem, object> Attack, System.Action<UIDebugPanelItem, object> Replay, System.Action<UIDebugPanelItem, object> DonateUnit, bool enemy_players)
	{
		zalleZo.Debug (this, "Showing players for enemy?: " + enemy_players.ToString ());

		if (LibModel.instance.IsInSquad && LibModel.instance.OurSquadInfo != null) {
			SyncData.SquadWarMember[] squad_war_players = !enemy_players ? LibModel.instance.OurSquadInfo.squad_war : LibModel.instance.OurSquadInfo.squad_war_enemy;

			if (squad_war_players != null) {
				zalleZo.Debug (this, "There is " + squad_war_players.Length + " players to show");
				foreach (SyncData.SquadWarMember player_sw in squad_war_players) {
					var newLayer = string.Format ("{0}/{1}", groupLayer, player_sw.name);
					zalleZo.Debug (this, "Adding user " + player_sw.name + " at " + newLayer);

					Add (player_sw.name, groupLayer, OpenGroupHandler, newLayer);
					Add ("Visit", newLayer, Visit, player_sw);
					Add ("Attack", newLayer, Attack, player_sw);
					Add ("Last replay", newLayer, Replay, player_sw);
					Add ("Donate marine", newLayer, DonateUnit, new List<object> { player_sw, 101 });
				}
			}
		}
	}

	/// <summary>
	/// Pushes the current level so Back can return to it, then switches to the hash of the target
	/// path. For example, "/r/battle" shows every entry added with that path.
	/// </summary>
	void OpenGroupHandler (UIDebugPanelItem item, object newMenuLevelString)
	{
		_previousMenuLevelsStack.Push(_currentMenuLevel);
		_currentMenuLevel = ((string)newMenuLevelString).GetHashCode ();
		RefreshForm ();
	}

	/// <summary>
	/// Needs a city view. The camera mode is set before the view switches back.
	/// </summary>
	void ReturnToGameHandler (UIDebugPanelItem item)
	{
		if (!App.isInstantinated || App.instance.CityMapView == null)
			return;

        GameCamera.instance.GameCameraMode = GameCamera.CameraMode.Normal;
		App.instance.CityMapView.BackToMainBuilderMode ();
	}

	/// <summary>
	/// Needs a city view. The camera switches to Asteroids mode before campaign mode is entered.
	/// </summary>
	void ShowAsteroidsMapHandler (UIDebugPanelItem item)
	{
		if (!App.isInstantinated || App.instance.CityMapView == null)
			return;

        GameCamera.instance.GameCameraMode = GameCamera.CameraMode.Asteroids;
		App.instance.CityMapView.EnterCampaignMode ();
	}

	/// <summary>
	/// Sets the install time to now and clears the stored ask-for-review data.
	/// </summary>
	void RateInfoResetHandler (UIDebugPanelItem item)
	{
		PlayerPrefsManager.SetString (StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp ().ToString ());
		PlayerPrefsManager.SetStringEncrypted ("ask_for_review_data", string.Empty, () => {
		});
	}

	/// <summary>
	/// Creates the install timestamp when it is missing, then moves it one day (86400 s) back, so
	/// each press ages the install by another day.
	/// </summary>
	void AddOneDayPassedToGameInstalledHandler (UIDebugPanelItem item)
	{
		if (!PlayerPrefsManager.HasKey (StatUtils.PREFS_KEY_INSTALLED_FOR_RATE))
			PlayerPrefsManager.SetString (StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp ().ToString ());

		int previousValue = int.Parse (PlayerPrefsManager.GetString (StatUtils.PREFS_KEY_INSTALLED_FOR_RATE));
		previousValue -= 86400;
		PlayerPrefsManager.SetString (StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, previousValue.ToString ());
	}

	/// <summary>
	/// Moves the last ask date one day back. With no data, or a date of 0 or less, it starts from
	/// now minus one day.
	/// </summary>
	void AddOneDayPassedToRateInfoHandler (UIDebugPanelItem item)
	{
		AskForReviewSupport.ReadAskForReviewPrefs ((AskForReviewData data) => {
			data = (data != null) ? data : new AskForReviewData ();
			data.lastAskDate = data.lastAskDate <= 0 ? DateTimeUtils.GetCurrentUNIXTimestamp () - 86400 : data.lastAskDate - 86400;
			string resultStr = JsonWriter.Serialize (data);
			PlayerPrefsManager.SetStringEncrypted ("ask_for_review_data", resultStr, () => {
			});
		});
	}

	/// <summary>
	/// Day counts are whole days taken from a span in seconds: a gap of 200000 s shows 2. The
	/// choice label checks never_chosen first, then already_reviewed, then ask_count 0 for None,
	/// and otherwise shows Later.
	/// </summary>
	void RateInfoHandler (UIDebugPanelItem item)
	{
		AskForReviewSupport.ReadAskForReviewPrefs ((AskForReviewData data) => {
			string message = string.Empty;

			PopupParameters p = new PopupParameters ();
			p.popup_type = "custom";
			p.title = "Rate Me Info";

			p.window_height = 200;
			p.window_width = 600;

			message += !PlayerPrefsManager.HasKey (StatUtils.PREFS_KEY_INSTALLED_FOR_RATE) ? "Just Installed" : "Game installed  " + new TimeSpan (0, 0, DateTimeUtils.GetCurrentUNIXTimestamp () - int.Parse (PlayerPrefsManager.GetString (StatUtils.PREFS_KEY_INSTALLED_FOR_RATE))).Days + " days ago.\n";
			if (data == null) {
				message += "Last 'Rate me' was shown 0 days ago.\n";
				message += "User Choice - None";
			} else {
				message += "Last 'Rate me' was shown " + new TimeSpan (0, 0, DateTimeUtils.GetCurrentUNIXTimestamp () - data.lastAskDate).Days + " days ago.\n";
				message += "User Choice - " + (data.never_chosen ? "No, thx" : (data.already_reviewed ? "Rate now" : (data.ask_count == 0) ? "None" : "Later"));
			}

			p.description = message;

			App.instance.ShowPopups (new PopupParameters[] { p });
		});
	}

	void StartGMMode (UIDebugPanelItem item)
	{
	}

	void SwitchCompareLogs (UIDebugPanelItem item)
	{
		BattleMapView.CompareReplayInTheEnd = item.CurrentCheckState;
	}

	/// <summary>
	/// A limit equal to 10000 counts as raised, so a press restores the saved limit; otherwise it
	/// saves the current limit and raises it. From 50, one press gives 10000 and the next gives 50.
	/// </summary>
	void ToggleDeployUnitsLimitHandler (UIDebugPanelItem item)
	{
		CloseForm ();
		if (App.instance.BattleMapView != null && App.instance.AppState == AppState.Battle) {
			if (App.instance.BattleMapView.OnlineUnitsLimit == _newDeployLimit) {
				App.instance.BattleMapView.OnlineUnitsLimit = _oldDeployLimit;
			} else {
				_oldDeployLimit = App.instance.BattleMapView.OnlineUnitsLimit;
				App.instance.BattleMapView.OnlineUnitsLimit = _newDeployLimit;
			}
		} else {
			App.instance.ShowMessage ("Battle only", MessageDetailsType.Critical);
		}
	}

	/// <summary>
	/// Flips scaling, requests an objects pool reset, and restarts the app to apply both.
	/// </summary>
	void SwitchEnableScaling (UIDebugPanelItem item)
	{
		MapObject.EnableScaling = !MapObject.EnableScaling;
		App.ResetObjectsPool = true;
		App.instance.RestartApp ();
	}

	void AttackYourselfHandler (UIDebugPanelItem item)
	{
		CloseForm ();
		App.instance.AttackYourself ();
	}

	void RecoverOpponentMinesHandler (UIDebugPanelItem item)
	{
		RecoverOpponentMines = !RecoverOpponentMines;
	}

	/// <summary>
	/// Closes the panel, unloads EntryScene and loads the HijackTest scene.
	/// </summary>
	void LoadServerBattleTest (UIDebugPanelItem item)
	{
		CloseForm ();
		SceneManager.UnloadScene ("EntryScene");
		SceneManager.LoadScene ("HijackTest");
	}

	/// <summary>
	/// Energy is written into our world before the self-attack starts.
	/// </summary>
	void AttackYourselfWithPerksHandler (UIDebugPanelItem item)
	{
		AddEnergy (10000);
		AttackYourselfHandler (item);
	}

	/// <summary>
	/// Makes sure the user, buildings, upgrades and resources dictionaries exist in our world, and
	/// sets building "90100" to 1. It sets two perk upgrades to base+6 and base+3, and overwrites
	/// energy with the given amount rather than adding to it. Returns that amount.
	/// </summary>
	static int AddEnergy (int energyToAdd)
	{
		Dictionary<string, object> world = LibModel.instance.our_world;
		var user = DictionaryUtils.GetValueOrDefault (world, "user", null) as Dictionary<string, object>;
		if (user == null) 
		{
			user = new Dictionary<string, object> ();
			LibModel.instance.our_world ["user"] = user;
		}

		var our_buildings = DictionaryUtils.GetValueOrDefault (user, "buildings", null) as Dictionary<string, object>;
		if (our_buildings == null) 
		{
			our_buildings = new Dictionary<string, object> ();
			user ["buildings"] = our_buildings;
		}

		//Powerplant
		our_buildings [90100.ToString()] = 1;

		//Perks
		var our_upgrades = DictionaryUtils.GetValueOrDefault (user, "upgrades", null) as Dictionary<string, object>;
		if (our_upgrades == null) 
		{
			our_upgrades = new Dictionary<string, object> ();
			user["upgrades"] = our_upgrades;
		}

		int energyPerkLevel = 90100;
		our_upgrades[energyPerkLevel.ToString()] = energyPerkLevel + 6;

		int trainingPerkLevel = 90300;
		our_upgrades[trainingPerkLevel.ToString()] = trainingPerkLevel + 3;

		//Energy
		var our_resources = DictionaryUtils.GetValueOrDefault (user, "resources", null) as Dictionary<string, object>;
		if (our_resources == null) 
		{
			our_resources = new Dictionary<string, object> ();
			user ["resources"] = our_resources;
		}

		our_resources["energy"] = energyToAdd;
		return energyToAdd;
	}

	void ResetOurSquadHandler (UIDebugPanelItem item)
	{
		ResetSquadArmy (LibModel.instance.our_world);
	}

	/// <summary>
	/// Sets squad_army to null instead of removing the key. AddFakeUnitsToSquad treats null as
	/// missing and creates it again.
	/// </summary>
	void ResetSquadArmy (Dictionary<string, object> world)
	{
		if (world == null)
			return;
		
		world ["squad_army"] = null;
	}

	void ResetOpponentSquadHandler (UIDebugPanelItem item)
	{
		ResetSquadArmy (LibModel.instance.opponent);
	}

	/// <summary>
	/// Runs BuySpiceAction with a DUMMY transaction of type FAKE that carries the same code as its
	/// store object.
	/// </summary>
	void AddFakeRedmin ()
	{
		int code = 1111115;
		Payments.PurchaseTransaction transaction = new Payments.PurchaseTransaction () { 
			type = Payments.PurchaseTransactionType.DUMMY,
			transaction_data = new Dictionary<string, string> () {
				{ "type", "FAKE"},
				{ "code", code.ToString ()}
			},
			store_object_code = code.ToString (),
		};

		BuySpiceAction action = new BuySpiceAction (code, transaction);
		action.Execute (false);
	}

	void CloseHandler (UIEventArgs args)
	{
		CloseForm ();
	}

	/// <summary>
	/// Pop needs a non-empty stack. RefreshForm calls HideButtons at the root level.
	/// </summary>
	void BackButtonHandler (UIEventArgs args)
	{
		_currentMenuLevel = _previousMenuLevelsStack.Pop();
		RefreshForm ();
	}

	/// <summary>
	/// Jumps straight to the root without clearing the back stack.
	/// </summary>
	void RootButtonHandler (UIEventArgs args)
	{
		_currentMenuLevel = _rootMenuLevel;
		RefreshForm ();
	}

	public void CloseForm ()
	{
		CloseUIForm<UIFormDebugPanel> ();
	}

	/// <summary>
	/// Before filling the scroll, it re-syncs the maintenance checkbox and rebroadcasts the scroll
	/// mask state, so both match current state on every redraw. Buttons are hidden at the root and
	/// shown at every other level.
	/// </summary>
	void RefreshForm ()
	{
		SetupUIForm<UIFormDebugPanel> ((p, a) => {
			UIFormDebugPanel dp = p.GetFormInstance<UIFormDebugPanel> ();
			
			if (dp != null) {
				RefreshMaintenanceItemData ();
				ControlDeployUnitsScrollMask ();
				dp.RefreshScroll (GetScrollData ());
				if (_currentMenuLevel == _rootMenuLevel)
					dp.HideButtons ();
				else
					dp.ShowButtons ();
			}
		});
	}

	/// <summary>
	/// Shows the panel on TopCanvas and then refreshes it. Does nothing when no proxy has been
	/// added yet, for example before AddForm.
	/// </summary>
	public void ShowForm ()
	{
		UIFormProxy proxy = GetFormProxy<UIFormDebugPanel> ();
		if (proxy != null) {
			proxy.ShowOrHide (true, "TopCanvas");
			RefreshForm ();
		}
	}

	#region AbstractTool overrides
	/// <summary>
	/// Registers the debug panel form through AddForm.
	/// </summary>
	public override void AddAllForms ()
	{
		AddForm (typeof(UIFormDebugPanel).Name);
	}
	
	public override void RemoveAllForms ()
	{
		CloseFormProxy<UIFormDebugPanel> ();
	}
	#endregion

    private void AddHijack() {}
    private void AddColorGrade() {}

    /// <summary>
    /// Each entry maps a base code to how many consecutive codes to place; GenerateMapForPreview
    /// does the layout.
    /// </summary>
    private void LoadPreview1(UIDebugPanelItem item) {
        CloseForm();
        Dictionary<int, int> dic = new Dictionary<int, int>();
        dic.Add(40100, 12);
        dic.Add(30100, 12);
        dic.Add(30200, 11);
        dic.Add(30300, 12);
        dic.Add(30400, 11);
        dic.Add(30500, 6);
        dic.Add(30600, 6);

        dic.Add(10100, 14);
        dic.Add(10200, 13);
        dic.Add(10300, 9);
        dic.Add(10400, 8);
        dic.Add(10500, 9);
        dic.Add(10600, 9);
        dic.Add(10700, 4);
        dic.Add(10800, 4);
        dic.Add(11100, 5);

        dic.Add(12100, 7);
        dic.Add(13100, 5);
        dic.Add(14100, 5);
        dic.Add(15100, 4);
        dic.Add(16100, 1);
        dic.Add(18100, 4);

        LoadPreviewWorld(dic);
    }

    /// <summary>
    /// Entries with 0 place the base code itself. 20100 gets a (2, 2) offset for extra spacing.
    /// </summary>
    private void LoadPreview2(UIDebugPanelItem item) {
        CloseForm();
        Dictionary<int, int> dic = new Dictionary<int, int>();
        dic.Add(10900, 6);
        dic.Add(11000, 2);
        dic.Add(45200, 6);
        dic.Add(46200, 1);
        dic.Add(46300, 1);
        dic.Add(46400, 1);
        dic.Add(70100, 9);
        dic.Add(75100, 4);
        dic.Add(80100, 1);

        dic.Add(20100, 11);
        dic.Add(5000, 3);
        dic.Add(5100, 3);
        dic.Add(5200, 3);
        dic.Add(5300, 3);
        dic.Add(95001, 0);
        dic.Add(95002, 0);
        dic.Add(95201, 0);
        dic.Add(95202, 0);
        dic.Add(95203, 0);
        dic.Add(95204, 0);
        dic.Add(95205, 0);
        dic.Add(95206, 0);
        dic.Add(95207, 0);
        dic.Add(95208, 0);
        dic.Add(95209, 0);
        dic.Add(95211, 0);
        dic.Add(95212, 0);
        dic.Add(95213, 0);
        dic.Add(95214, 0);
        dic.Add(95215, 0);
        dic.Add(95216, 0);
        dic.Add(95217, 0);
        dic.Add(95218, 0);
        dic.Add(95219, 0);
        dic.Add(95220, 0);
        dic.Add(95221, 0);
        dic.Add(95222, 0);
        dic.Add(95299, 0);

        Dictionary<int, Int2> offsets = new Dictionary<int, Int2>();
        offsets.Add(20100, new Int2( 2, 2, true));


        LoadPreviewWorld(dic, offsets);
    }

    /// <summary>
    /// Offsets for exact codes override the class-wide ones for 50100 and 50200, so 50201 gets (2,
    /// 4) while the rest of its class gets (2, 2).
    /// </summary>
    private void LoadPreview3(UIDebugPanelItem item) {
        CloseForm();
        Dictionary<int, int> dic = new Dictionary<int, int>();
        dic.Add(50100, 12);
        dic.Add(60100, 10);
        dic.Add(50200, 8);

        Dictionary<int, Int2> offsets = new Dictionary<int, Int2>();
        offsets.Add(50100, new Int2(2, 4, true));
        offsets.Add(60101, new Int2(2, 0, true));
        offsets.Add(60102, new Int2(2, 0, true));
        offsets.Add(60103, new Int2(2, 2, true));
        offsets.Add(60104, new Int2(2, 2, true));
        offsets.Add(60105, new Int2(2, 2, true));
        offsets.Add(60106, new Int2(2, 2, true));
        offsets.Add(60107, new Int2(2, 2, true));
        offsets.Add(60108, new Int2(2, 4, true));
        offsets.Add(60109, new Int2(2, 4, true));
        offsets.Add(60110, new Int2(2, 6, true));
        offsets.Add(50201, new Int2(2, 4, true));
        offsets.Add(50200, new Int2(2, 2, true));

        dic.Add(90300, 4);
        offsets.Add(90301, new Int2(4, 4, true));
        offsets.Add(90302, new Int2(4, 4, true));
        offsets.Add(90303, new Int2(4, 6, true));
        offsets.Add(90304, new Int2(4, 6, true));
        LoadPreviewWorld(dic, offsets);
    }
}
