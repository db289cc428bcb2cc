/*
 * Runs the troop-deploy phase of a battle on a BattleMapView. It opens and fills the battle forms,
 * and it subscribes to battle-view events, camera raycasts, screen-recording callbacks, app pause
 * and sync-queue responses. Camera taps do not deploy right away: OnRaycastHit stores them in
 * _deployTaps or _heroControlTap, DeployHeroPerk() queues perk requests, and PerformDeploy later
 * drains them through Deploy, DeployHeroControlTap and DeployHeroPerk(int). The remaining counts
 * in _units and _perks are built by InitUnits and are decremented by the deploy paths and by
 * HeroDestroyedHandler. When the battle ends, ShowResults waits a delay, closes the forms and then
 * either plays a cutscene or pushes a BattleResultTool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Main deploy tool
/// </summary>
public class DeployTool : ToolBase
{
	/// <summary>
	/// Failure count, read from SyncQueue.FailedAttempts, at or above which OnResponseFailed opens
	/// the connection-problems popup. This only happens in a PVP battle that has not ended and has
	/// a pending "save_battle" action.
	/// </summary>
	private const int CONNECTION_LOST_DIALOG_AFTER_ATTEMPTS_FAILED = 2;

	/// <summary>
	/// Hero class ids queued by DeployHeroPerk() when an already selected, deployed hero widget is
	/// clicked again. PerformDeploy dequeues them and passes each to DeployHeroPerk(int).
	/// </summary>
	private Queue<int> _heroPerksDeployQueue = new Queue<int>();
	/// <summary>
	/// World-space tap points collected by OnRaycastHit. Nothing is deployed inside the camera
	/// callback: each point waits here until PerformDeploy passes it to Deploy.
	/// </summary>
	private Queue<Vector3> _deployTaps = new Queue<Vector3>();
	/// <summary>
	/// Set once a pre-battle scan action is executed successfully, after which ScanHandler ignores
	/// further clicks. No code in this class clears it.
	/// </summary>
	private bool _scanClicked;

	/// <summary>
	/// Copy of LibModel.battle_trophies made by UpdateBattleTrophies; it stays null if the model
	/// has never had trophies. ResourcesUpdateHandler reads the fame values from it.
	/// </summary>
	private Dictionary<string, int> _battleTrophies;
	/// <summary>
	/// Computed once in the constructor and never recomputed. It is true only when the available
	/// perks mix Aurora ids with other ids, and it switches the battle-buttons and web-settings
	/// forms to their upper layout.
	/// </summary>
	private bool _twoRowsPerksInDeploy;

	/// <summary>
	/// Set in RecordHandler and cleared in StopRecordHandler. ShowResults reads it to stop a
	/// recording that is still running once the results are shown.
	/// </summary>
	private bool _recording;
	/// <summary>
	/// True while the popup opened by OnResponseFailed is shown. OnResponseFailed uses it to avoid
	/// opening the popup a second time, CheckConnectionLostPopup refreshes the popup text only
	/// while it is set, and OnResponseReceived clears it.
	/// </summary>
	private bool _connectionProblemsOpened;
	/// <summary>
	/// Server time in seconds of the next resend, computed as serverTimeSec plus GetResendTime().
	/// For example, 1000 plus 15 gives 1015, and the countdown text is shown until serverTimeSec
	/// reaches that value.
	/// </summary>
	private int _retryAt;
	/// <summary>
	/// Victory value seen by the previous ResourcesUpdateHandler call. It starts as null, so the
	/// first update that finds the form also closes any open message box and refreshes the
	/// end-battle buttons.
	/// </summary>
	private bool? _lastVictoryFlag;
	/// <summary>
	/// Coroutine started by BattleEndHandler to run ShowResults; Destroy kills it so the results
	/// cannot appear after the tool is gone.
	/// </summary>
	private Job _showResultsJob;
	/// <summary>
	/// Pending hero-control order. Only the latest tap before PerformDeploy is kept, because each
	/// new tap replaces it; DeployHeroControlTap consumes it and sets it back to null.
	/// </summary>
	private HeroControlTap _heroControlTap;
	/// <summary>
	/// Set by SelectedItemChangedHandler when the selected widget is a hero with control uses left.
	/// While it is true, OnRaycastHit can turn taps into hero-control orders instead of deploy
	/// taps.
	/// </summary>
	private bool _heroControlActive;
	/// <summary>
	/// Set by BlockGUI. Once it is true, OnRaycastHit drops every tap, and nothing in this class
	/// sets it back.
	/// </summary>
	private bool _guiBlocked;

	/// <summary>
	/// Calls TwoRowsPerksInDeploy, which casts View to BattleMapView and reads its AvailablePerks,
	/// so the view passed here must already be a battle view with its perks list in place.
	/// </summary>
	public DeployTool(MapView view) : base(view)
	{
		_twoRowsPerksInDeploy = TwoRowsPerksInDeploy();
	}

	/// <summary>
	/// Enables camera auto-touch, which Destroy turns off again. It then brings the timer, the
	/// buttons, the trophy copy and the resource counters in line with the battle's current state.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();

		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.@get.dragControl.AutoTouchEnabled = true;
		}
		BattleTimerHandler();
		SetButtons();
		UpdateBattleTrophies();
		ResourcesUpdateHandler();
	}

	/// <summary>
	/// A tutorial dialog pushed as a child hides the battle and record buttons. OnChildRemoved
	/// brings them back through SetButtons whenever any child tool is removed.
	/// </summary>
	public override void AddChildTool(ToolBase nextTool)
	{
		base.AddChildTool(nextTool);
		if (nextTool is TutorialDialogsTool)
		{
			HideBattleButtons();
		}
	}

	protected override void OnChildRemoved()
	{
		base.OnChildRemoved();
		SetButtons();
	}

	/// <summary>
	/// Hides the buttons of both the battle-buttons form and the record form. It is used when a
	/// tutorial child opens and after YesHandler ends the battle.
	/// </summary>
	private void HideBattleButtons()
	{
		SetupUIForm<UIFormBattleButtons>(
			delegate(UIFormProxy p, UIEventArgs a)
			{
				UIFormBattleButtons form = p.GetFormInstance<UIFormBattleButtons>();
				if (form != null)
				{
					form.HideButtons();
				}
			});

		SetupUIForm<UIFormRecordScreen>(
			delegate(UIFormProxy p, UIEventArgs a)
			{
				UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
				if (form == null)
				{
					return;
				}

				form.HideButtons();
			});
	}

	/// <summary>
	/// Rebuilds the trophy copy each time the model has trophies. When the model's dictionary is
	/// null, the earlier copy is kept, or the field stays null, and only a warning is logged.
	/// </summary>
	private void UpdateBattleTrophies()
	{
		if (ClassSingleton<LibModel>.@get.battle_trophies != null)
		{
			_battleTrophies = new Dictionary<string, int>();
			foreach (var pair in ClassSingleton<LibModel>.@get.battle_trophies)
			{

				_battleTrophies.Add(pair.Key, pair.Value);
			}
		}

		if (_battleTrophies == null || !_battleTrophies.ContainsKey("win_5") || !_battleTrophies.ContainsKey("on_lose_attacker_lose"))
		{
			zalleZo.Warn(this, "No battle trophies or battle_trophies doesn't contain win/lose keys!: " + (_battleTrophies == null ? null : LogUtils.ToPrettyString(_battleTrophies)));
		}
	}

	/// <summary>
	/// The ScanAction's ScanCost is read after Execute runs. When that cost is null, the form keeps
	/// the cost it already had, and its widgets are refreshed either way.
	/// </summary>
	private void UpdateScanCost()
	{
		SetupUIForm<UIFormBattleButtons>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormBattleButtons form = p.GetFormInstance<UIFormBattleButtons>();
			if (form != null)
			{
				var scanAction = new ScanAction(1, null, 1);
				scanAction.Execute(true, true, true);
				var cost = scanAction.ScanCost;
				if (cost != null)
				{
					form.ScanCost = cost.Value;
				}
				form.UpdateWidgets();
			}
		});

	}

	/// <summary>
	/// Remaining count per unit class id: heroes start at 1 and unit groups start at their group
	/// size. Filled by InitUnits and handed to the deploy form in SetupFormDeployUnits.
	/// </summary>
	private SortedDictionary<int, int> _units;
	/// <summary>
	/// Perk class id mapped to the count PerksDeployHelper.get_available_for_deploy returns at
	/// setup time. Deploy uses this dictionary instead of _units when the selected class is a perk.
	/// </summary>
	private SortedDictionary<int, int> _perks;

	/// <summary>
	/// Picks a default selection only when the form has none (-1). InitUnits selects the first
	/// attacker hero, so this search matters mainly when there are no heroes; it keeps the unit
	/// with the smallest "factory_pos" in its config.
	/// </summary>
	private void SetSelectedUnit()
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form != null)
			{
				if (form.SelectedUnitClass == -1)
				{
					int value = 0;
					int minOrderValue = int.MaxValue;
					foreach (int key in _units.Keys)
					{
						// The config lookup uses the class's upgrade code from the user's
						// upgrades. An upgrade value of 0 falls back to key + 1, so class 10 with
						// no upgrade is looked up as code 11.
						int upgradeKey = ClassSingleton<LibModel>.@get.Get("user", "upgrades", key.ToString());
						if (upgradeKey == 0)
						{
							upgradeKey = key + 1;
						}

						// Unit configs are tried first and item configs second; classes with
						// neither are skipped. If every class is skipped, value stays 0 and class
						// 0 becomes the selection.
						Dictionary<string, object> dictionary = LibProcessor.GetConfigAllUnitsByCode(upgradeKey);
						if (dictionary == null)
						{
							dictionary = LibProcessor.GetConfigItemByCode(upgradeKey);
						}
						if (dictionary == null)
						{
							continue;
						}

						// A missing "factory_pos" counts as int.MaxValue - 1, which is still below
						// the starting minimum. Such a unit can therefore win when no other unit
						// has a position; with positions 3 and 1, the unit at 1 is selected.
						int currentOrderValue = (int)dictionary.GetValueOrDefault("factory_pos", int.MaxValue - 1);
						if (currentOrderValue < minOrderValue)
						{
							minOrderValue = currentOrderValue;
							value = key;
						}
					}

					form.SelectedUnitClass = value;
				}

				form.RefreshUnitsDataList();
				form.UpdateWidgets();
			}
		});
	}

	/// <summary>
	/// Each known form name gets its proxy, is registered with this tool, is set up through its
	/// Setup callback and is shown on "MainCanvas". The attack timer is added only in PVP and has
	/// no setup callback, because BattleTimerHandler fills it. Unknown names do nothing.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof (UIFormDeployUnits).Name)
		{
			UIFormProxy newFormProxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormDeployUnits));
			AddFormProxy(newFormProxy);

			SetupUIFormAndSetModal<UIFormDeployUnits>(SetupFormDeployUnits, null, false, false);
			newFormProxy.ShowOrHide(true, "MainCanvas");
		}
		if (type == typeof (UIFormBattleButtons).Name)
		{
			UIFormProxy newFormProxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormBattleButtons));
			AddFormProxy(newFormProxy);

			SetupUIFormAndSetModal<UIFormBattleButtons>(SetupFormBattleButtons, null, false, false);
			newFormProxy.ShowOrHide(true, "MainCanvas");
		}
		if (type == typeof (UIFormResourcesInBattle).Name)
		{
			UIFormProxy newFormProxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormResourcesInBattle));
			AddFormProxy(newFormProxy);

			SetupUIFormAndSetModal<UIFormResourcesInBattle>(SetupFormResourcesInBattle, null, false, false);
			newFormProxy.ShowOrHide(true, "MainCanvas");
		}
		if (type == typeof (UIFormAttackTimer).Name)
		{
			if ((View as BattleMapView).PVP)
			{
				UIFormProxy newFormProxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormAttackTimer));
				AddFormProxy(newFormProxy);
				newFormProxy.ShowOrHide(true, "MainCanvas");
			}
		}
		else if (type == typeof (UIFormWebSettingsButtons).Name)
		{
			UIFormProxy newFormProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormWebSettingsButtons));
			AddFormProxy(newFormProxy);

			SetupUIFormAndSetModal<UIFormWebSettingsButtons>(SetupFormWebSettingsButtons, null, false, false);
			newFormProxy.ShowOrHide(true, "MainCanvas");
		}
		else if (type == typeof (UIFormPlayer).Name)
		{
			UIFormProxy newFormProxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormPlayer));
			AddFormProxy(newFormProxy);

			SetupUIFormAndSetModal<UIFormPlayer>(SetupFormPlayer, null, false, false);
			newFormProxy.ShowOrHide(true, "MainCanvas");
		}
		else if (type == typeof (UIFormRecordScreen).Name)
		{
			UIFormProxy newFormProxy = UIFormManager.Instance.GetFormProxy(typeof (UIFormRecordScreen));
			AddFormProxy(newFormProxy);

			SetupUIFormAndSetModal<UIFormRecordScreen>(SetupFormRecordScreen, null, false, false);
			newFormProxy.ShowOrHide(true, "MainCanvas");
		}
	}

	/// <summary>
	/// Adds the five core forms. The record-screen and web-settings forms are not added here and
	/// appear only when AddForm is called with their names, while RemoveAllForms closes all seven.
	/// </summary>
	public override void AddAllForms()
	{
		AddForm(typeof (UIFormDeployUnits).Name);
		AddForm(typeof (UIFormResourcesInBattle).Name);
		AddForm(typeof (UIFormAttackTimer).Name);
		AddForm(typeof (UIFormBattleButtons).Name);
		AddForm(typeof (UIFormPlayer).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy(GetFormProxy(typeof (UIFormDeployUnits)));
		CloseFormProxy(GetFormProxy(typeof (UIFormResourcesInBattle)));
		CloseFormProxy(GetFormProxy(typeof (UIFormBattleButtons)));
		CloseFormProxy(GetFormProxy(typeof (UIFormAttackTimer)));
		CloseFormProxy(GetFormProxy(typeof (UIFormPlayer)));
		CloseFormProxy<UIFormRecordScreen>();
		CloseFormProxy<UIFormWebSettingsButtons>();

		SetEnableSmoothForResourcesCounters(false);
	}

	/// <summary>
	/// Connects the three record buttons. The screen-recording callbacks connected in Initialize
	/// report back through OnPreviewReady and the OnError handlers.
	/// </summary>
	private void SetupFormRecordScreen(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormRecordScreen form = proxy.GetFormInstance<UIFormRecordScreen>();
		if (form == null)
		{
			return;
		}

		Subscribe(form.recordEvent, RecordHandler);
		Subscribe(form.stopRecordEvent, StopRecordHandler);
		Subscribe(form.playEvent, PlayHandler);
	}

	/// <summary>
	/// _recording is set inside the form callback, so it only becomes true when the record form
	/// exists. StopRecordHandler, by contrast, clears it whether or not the form is there.
	/// </summary>
	private void RecordHandler(UIEventArgs args)
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			form.SetupButtons(false);

			_recording = true;
		});
	}

	private void StopRecordHandler(UIEventArgs args)
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			form.SetupButtons(true);
			form.EnableRecordButton(false);
		});

		_recording = false;
	}

	/// <summary>
	/// Screen-recording callback for a finished preview. It re-enables recording, shows the play
	/// button and then calls PauseClickedHandler.
	/// </summary>
	private void OnPreviewReady()
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			form.EnableRecordButton(true);
			form.ShowPlayButton(true);
		});
		PauseClickedHandler(null);
	}

	/// <summary>
	/// Preview failed: the record button becomes usable again, but the play button is left as it
	/// was.
	/// </summary>
	private void OnErrorPreviewShow()
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			form.EnableRecordButton(true);
		});
	}

	/// <summary>
	/// Recording failed to start: the buttons go back to their idle layout with recording enabled.
	/// </summary>
	private void OnErrorStartRecord()
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			form.SetupButtons(true);
			form.EnableRecordButton(true);
		});
	}

	/// <summary>
	/// Recording failed to stop: the play button is hidden, because no preview will come, and the
	/// idle layout is restored.
	/// </summary>
	private void OnErrorStopRecord()
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			form.ShowPlayButton(false);
			form.SetupButtons(true);
			form.EnableRecordButton(true);
		});
	}

	/// <summary>
	/// Resets the record buttons and calls PauseClickedHandler. YesHandler and Deploy also call
	/// this method when ReplayPausedByUser is true, so the same path runs on those actions.
	/// </summary>
	private void PlayHandler(UIEventArgs args)
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			form.ShowPlayButton(false);
			form.SetupButtons(true);
			form.EnableRecordButton(true);
		});
		PauseClickedHandler(null);
	}

	/// <summary>
	/// Does nothing unless the view is a BattleMapView whose battle has not ended, so late
	/// callbacks after the battle leave the replay alone.
	/// </summary>
	private void PauseClickedHandler(UIEventArgs args)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView == null || battleMapView.BattleEnded)
		{
			return;
		}

		battleMapView.UserReplayPause();
	}

	/// <summary>
	/// Shows the opponent's card. Experience and fame are read inside ExecuteOnWorld on the
	/// opponent world, so the values come from that world rather than the player's. Level
	/// thresholds come from the configs for the current level and the level below it.
	/// </summary>
	private void SetupFormPlayer(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormPlayer form = proxy.GetFormInstance<UIFormPlayer>();
		if (form == null)
		{
			return;
		}

		int visitedPlayerLevel = MonoSingleton<UserInfo>.@get.visitUserLevel;
		int experience = 0;
		int fame = 0;

		ClassSingleton<LibModel>.@get.ExecuteOnWorld(ClassSingleton<LibModel>.@get.opponent,
			delegate
			{
				experience = ClassSingleton<LibModel>.@get.Get("user", "stats", "exp");
				fame = ClassSingleton<LibModel>.@get.Get("user", "stats", "fame");
			});

		Dictionary<string, object> dictionaryLevel = LibProcessor.GetConfigLevelsByCode(visitedPlayerLevel);
		Dictionary<string, object> dictionaryLastLevel = LibProcessor.GetConfigLevelsByCode(visitedPlayerLevel - 1);

		// A missing level config leaves its threshold at 0. For level 1, for example, lastLvlExp
		// stays 0 whenever the config for level 0 is null.
		int lastLvlExp = 0;
		int currentLvlExp = 0;
		if (dictionaryLastLevel != null)
		{
			lastLvlExp = (int) dictionaryLastLevel["exp"];
		}
		if (dictionaryLevel != null)
		{
			currentLvlExp = (int) dictionaryLevel["exp"];
		}

		string visitedUserName;
		// In PVE the visited name is passed through localization; in PVP the raw name is used.
		// Both fall back to NoName, PVE when localization yields an empty string and PVP only when
		// the name is null.
		if (!(View as BattleMapView).PVP)
		{
			string localizedName = L10N.GetLocalizedL10NInfo(MonoSingleton<UserInfo>.@get.visitUserName);
			visitedUserName = string.IsNullOrEmpty(localizedName) ? GlobalConstants.QuestsTitles.NoName : localizedName;
		}
		else
		{
			visitedUserName = MonoSingleton<UserInfo>.@get.visitUserName ?? GlobalConstants.QuestsTitles.NoName;
		}

		form.ResetForm();
		form.SetupFormValues((!(View as BattleMapView).PVP) ? UIFormPlayer.Mode.PVE : UIFormPlayer.Mode.PVP,
			currentLvlExp, lastLvlExp, experience, visitedPlayerLevel, fame, visitedUserName,
			MonoSingleton<UserInfo>.@get.visitSquadBadge, MonoSingleton<UserInfo>.@get.visitSquadName, MonoSingleton<UserInfo>.@get.visitSquadLevel);
		form.UpdateWidgets();
	}

	/// <summary>
	/// The order matters: InitUnits builds _units and _perks and selects the first hero before they
	/// are handed to the form, and SetSelectedUnit runs last so it sees the selection InitUnits
	/// made.
	/// </summary>
	private void SetupFormDeployUnits(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormDeployUnits form = proxy.GetFormInstance<UIFormDeployUnits>();
		if (form == null)
		{
			return;
		}

		Subscribe(form.DeployUnitWidgetClickedEvent, DeployUnitItemClickedHandler);
		Subscribe(form.SelectedItemChangedEvent, SelectedItemChangedHandler);

		form.ResetForm();
		InitUnits(form);
		form.Units = _units;
		form.Perks = _perks;

		form.ShowTutorialHelpText();
		form.InitializePerksItems();

		SetSelectedUnit();
	}

	/// <summary>
	/// Connects the scan and end-battle callbacks, sets the upper layout from _twoRowsPerksInDeploy
	/// and fills in the scan cost.
	/// </summary>
	private void SetupFormBattleButtons(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormBattleButtons form = proxy.GetFormInstance<UIFormBattleButtons>();
		if (form == null)
		{
			return;
		}

		Subscribe(form.OnScanCallback, ScanHandler);
		Subscribe(form.OnEndBattleCallback, EndButton);

		form.ScanButtonUpperMode = _twoRowsPerksInDeploy;
		UpdateScanCost();
	}

	/// <summary>
	/// Each perk id string is parsed with int.Parse, so a non-numeric entry throws FormatException.
	/// For example, one Aurora id plus one other id gives true, while only Aurora ids, or only
	/// other ids, give false.
	/// </summary>
	private bool TwoRowsPerksInDeploy()
	{
		BattleMapView battleMapView = View as BattleMapView;
		bool hasAuroraPerks = battleMapView.AvailablePerks.Find(
			el => GlobalConstants.AuroraPerksClassIds.IdsList.Contains(int.Parse(el))) != null;
		bool hasOtherPerks = battleMapView.AvailablePerks.Find(
			el => !GlobalConstants.AuroraPerksClassIds.IdsList.Contains(int.Parse(el))) != null;
		return hasAuroraPerks && hasOtherPerks;
	}

	/// <summary>
	/// Hides the damage and loot group and turns off smooth counting until the battle begins;
	/// BattleBeginHandler turns smoothing on and SetDamageGroup shows the group.
	/// </summary>
	private void SetupFormResourcesInBattle(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormResourcesInBattle form = proxy.GetFormInstance<UIFormResourcesInBattle>();
		if (form == null)
		{
			return;
		}

		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null)
		{
			form.OneStarBattle = battleMapView.IsOneStar;
		}

		form.DamageAndLootGroup.SetActive(false);
		form.StarsAnimator.ReInit();
		form.SetEnableSmoothForCounters(false);
		RefreshDefenceBonuses();
	}

	private void SetupFormWebSettingsButtons(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormWebSettingsButtons form = proxy.GetFormInstance<UIFormWebSettingsButtons>();
		if (form == null)
		{
			return;
		}

		ControlWebSettingsButtonBattleMode();
	}

	/// <summary>
	/// The upper layout applies only while the battle has not begun. BattleBeginHandler calls this
	/// again, so the flag drops to false once fighting starts.
	/// </summary>
	private void ControlWebSettingsButtonBattleMode()
	{
		SetupUIForm<UIFormWebSettingsButtons>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormWebSettingsButtons form = p.GetFormInstance<UIFormWebSettingsButtons>();
			if (form == null)
			{
				return;
			}

			BattleMapView battleMapView = View as BattleMapView;
			form.BattleStateUpperMode = _twoRowsPerksInDeploy && !battleMapView.BattleBegan;
		});
	}

	/// <summary>
	/// Builds a snapshot for the hero of classId from the application's current map view. It
	/// returns null when App is not instantiated, there is no map view, or no attacker hero has
	/// that class. A missing perk config or missing "class_id" gives HeroPerkClassId 0.
	/// </summary>
	public static HeroControlData RequestHeroActualData(int classId)
	{
		if (!MonoSingleton<App>.isInstantinated)
		{
			return null;
		}

		MapView mapView = MonoSingleton<App>.@get.GetCurrentMapView();
		if (mapView == null)
		{
			return null;
		}

		Hero hero = mapView.AttackerHeroes.Find(el => el.ClassId == classId) as Hero;
		if (hero == null)
		{
			return null;
		}

		Dictionary<string, object> perkConfig = LibProcessor.GetConfigHeroPerkByCode(hero.GetHeroPerkCode());
		HeroControlData data = new HeroControlData();
		data.HeroClassId = classId;
		data.HeroPerkClassId = perkConfig != null ? (int)perkConfig.GetValueOrDefault("class_id", 0) : 0;
		data.IsDeployed = hero.IsDeployed;
		data.HeroPerkUsed = hero.HeroPerkUsed || hero.UsedPerk();
		data.UseControlCount = hero.UserControls;
		// Remaining control uses are clamped to between 0 and UserControls. With 3 controls and 1
		// used the result is 2; with 3 controls and 5 used it is 0 rather than -2.
		data.UseLeftCount = Mathf.Clamp(hero.UserControls - hero.UserControlsUsed, 0, hero.UserControls);
		return data;
	}

	/// <summary>
	/// Same snapshot as RequestHeroActualData, but built from this tool's View instead of the
	/// application's current map view, and without the App and map-view null checks.
	/// </summary>
	private HeroControlData RequestHeroActualDataHandler(int classId)
	{
		Hero hero = View.AttackerHeroes.Find(el => el.ClassId == classId) as Hero;
		if (hero == null)
		{
			return null;
		}

		Dictionary<string, object> perkConfig = LibProcessor.GetConfigHeroPerkByCode(hero.GetHeroPerkCode());
		HeroControlData data = new HeroControlData();
		data.HeroClassId = classId;
		data.HeroPerkClassId = perkConfig != null ? (int)perkConfig.GetValueOrDefault("class_id", 0) : 0;
		data.IsDeployed = hero.IsDeployed;
		data.HeroPerkUsed = hero.HeroPerkUsed || hero.UsedPerk();
		data.UseControlCount = hero.UserControls;
		data.UseLeftCount = Mathf.Clamp(hero.UserControls - hero.UserControlsUsed, 0, hero.UserControls);
		return data;
	}

	/// <summary>
	/// Wires every event source this tool reacts to; UnsubscribeToEvents mirrors the list. The
	/// save-battle response handlers are attached only when the last response has
	/// require_save_battle set.
	/// </summary>
	protected override void Initialize()
	{
		MonoSingleton<GameCamera>.@get.raycastControl.OnRaycastHitCallback += OnRaycastHit;
		MonoSingleton<GameCamera>.@get.raycastControl.OnAutoTouchCallback += OnRaycastHit;

		BattleMapView battleMapView = View as BattleMapView;
		battleMapView.BattleEnd += BattleEndHandler;
		battleMapView.BattleBegin += BattleBeginHandler;
		battleMapView.BattleTimer += BattleTimerHandler;
		battleMapView.ResourcesUpdate += ResourcesUpdateHandler;
		battleMapView.CurrentDeployedUnitsChanged += DeployedUnitsChangedHanlder;
		battleMapView.PerkCooldownChanged += PerksCooldownChanged;
		battleMapView.HeroDestroyed += HeroDestroyedHandler;

		if (ClassSingleton<LibProcessor>.isInstantinated)
		{
			ClassSingleton<LibProcessor>.@get.ShowGUI += ShowGUIHandlerTutorialDialogsTool;
		}

		iOSScreenRecording.VideoPreviewReadyCallback += OnPreviewReady;
		iOSScreenRecording.ErrorStartRecordingCallback += OnErrorStartRecord;
		iOSScreenRecording.ErrorPreviewShowCallback += OnErrorPreviewShow;
		iOSScreenRecording.ErrorStopRecordingCallback += OnErrorStopRecord;

		MonoSingleton<App>.@get.Paused += PausedHandler;

		if (MonoSingleton<App>.@get.LastResponse != null && MonoSingleton<App>.@get.LastResponse.require_save_battle)
		{
			MonoSingleton<App>.@get.ResponseReceived += OnResponseReceived;
			MonoSingleton<SyncQueue>.@get.ResponseFailed += OnResponseFailed;
		}
	}

	/// <summary>
	/// Each singleton is checked before detaching, since the tool can be torn down while the app is
	/// shutting down. The response handlers are removed unconditionally, and removing a delegate
	/// that was never added is a no-op for C# events.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.@get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
		}
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.@get.raycastControl.OnAutoTouchCallback -= OnRaycastHit;
		}

		BattleMapView battleMapView = View as BattleMapView;
		battleMapView.BattleEnd -= BattleEndHandler;
		battleMapView.BattleBegin -= BattleBeginHandler;
		battleMapView.BattleTimer -= BattleTimerHandler;
		battleMapView.ResourcesUpdate -= ResourcesUpdateHandler;
		battleMapView.CurrentDeployedUnitsChanged -= DeployedUnitsChangedHanlder;
		battleMapView.PerkCooldownChanged -= PerksCooldownChanged;
		battleMapView.HeroDestroyed -= HeroDestroyedHandler;

		if (ClassSingleton<LibProcessor>.isInstantinated)
		{
			ClassSingleton<LibProcessor>.@get.ShowGUI -= ShowGUIHandlerTutorialDialogsTool;
		}

		iOSScreenRecording.VideoPreviewReadyCallback -= OnPreviewReady;
		iOSScreenRecording.ErrorStartRecordingCallback -= OnErrorStartRecord;
		iOSScreenRecording.ErrorPreviewShowCallback -= OnErrorPreviewShow;
		iOSScreenRecording.ErrorStopRecordingCallback -= OnErrorStopRecord;

		if (MonoSingleton<App>.isInstantinated)
		{
			MonoSingleton<App>.@get.Paused -= PausedHandler;
			MonoSingleton<App>.@get.ResponseReceived -= OnResponseReceived;
		}
		if (MonoSingleton<SyncQueue>.isInstantinated)
		{
			MonoSingleton<SyncQueue>.@get.ResponseFailed -= OnResponseFailed;
		}
	}

	/// <summary>
	/// The bool argument is not read, so pausing and resuming both lead here. In battle state, any
	/// such event before the battle begins sends the player home.
	/// </summary>
	private void PausedHandler(bool pause)
	{
		if (MonoSingleton<App>.@get.AppState != AppState.Battle)
		{
			return;
		}

		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null && !battleMapView.BattleBegan)
		{
			ReturnHome();
		}
	}

	/// <summary>
	/// Called on every battle timer tick. It rewrites the open popup so the retry countdown stays
	/// in step with _retryAt.
	/// </summary>
	private void CheckConnectionLostPopup()
	{
		if (!_connectionProblemsOpened)
		{
			return;
		}

		MonoSingleton<App>.@get.UpdatePopupMsg(GetReconnectInMessage());
	}

	/// <summary>
	/// Ignored outside PVP and after the battle ends. With at least two failed attempts and a
	/// queued save_battle, the retry time is recomputed on every failure, but the popup is opened
	/// only once.
	/// </summary>
	private void OnResponseFailed()
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView == null || !battleMapView.PVP || battleMapView.BattleEnded)
		{
			return;
		}

		if (MonoSingleton<SyncQueue>.isInstantinated
			&& MonoSingleton<SyncQueue>.@get.FailedAttempts >= CONNECTION_LOST_DIALOG_AFTER_ATTEMPTS_FAILED
			&& MonoSingleton<SyncQueue>.@get.HasActionWithNameInQueue("save_battle"))
		{
			_retryAt = MonoSingleton<SyncQueue>.@get.serverTimeSec + MonoSingleton<SyncQueue>.@get.GetResendTime();
			if (_connectionProblemsOpened)
			{
				return;
			}

			MonoSingleton<SyncQueue>.@get.ShowConnectionProblemsFormDetailed(GetReconnectInMessage(), GlobalConstants.DialogStrings.Connecting, string.Empty, true);
			_connectionProblemsOpened = true;
		}
	}

	/// <summary>
	/// Two lines of text: a failure line and a connecting line. While the retry time is still
	/// ahead, _retryAt is appended inside "#@" and "##"; once it has passed, the text has no
	/// countdown.
	/// </summary>
	private string GetReconnectInMessage()
	{
		if (_retryAt <= MonoSingleton<SyncQueue>.@get.serverTimeSec)
		{
			return string.Format("{0}\n{1}", GlobalConstants.DialogStrings.ConnectingFail, GlobalConstants.DialogStrings.Connecting);
		}

		return string.Format("{0}\n{1} #@{2}##", GlobalConstants.DialogStrings.ConnectingFail, GlobalConstants.DialogStrings.Connecting, _retryAt);
	}

	/// <summary>
	/// Runs on every response and from BattleEndHandler. The flag is cleared in every case, but the
	/// popup is destroyed only in PVP.
	/// </summary>
	private void OnResponseReceived()
	{
		if (!_connectionProblemsOpened)
		{
			return;
		}

		_connectionProblemsOpened = false;

		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView == null || !battleMapView.PVP)
		{
			return;
		}

		MonoSingleton<App>.@get.DestroyMainPopupTool();
	}

	/// <summary>
	/// obj.ClassId must be a key in _units, because the indexer throws KeyNotFoundException
	/// otherwise. The count never goes below 0, and the hero's perk widget is locked even when the
	/// count was already 0.
	/// </summary>
	private void HeroDestroyedHandler(MapObject obj)
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form == null)
			{
				return;
			}

			if (_units[obj.ClassId] > 0)
			{
				_units[obj.ClassId]--;
			}

			form.LockHeroPerkIfDied(obj.ClassId);
		});
	}

	/// <summary>
	/// Only queues the selected class. The actual deploy runs later in PerformDeploy through the
	/// int overload.
	/// </summary>
	private void DeployHeroPerk()
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form == null)
			{
				return;
			}

			_heroPerksDeployQueue.Enqueue(form.SelectedUnitClass);
		});
	}

	/// <summary>
	/// Deploys at cell (0, 0). On success, the count is reduced only when NotHeroOrUsedPerk allows
	/// it, and the form's item is updated even when the count stays the same. A failed deploy is
	/// reported as HeroIsBusy.
	/// </summary>
	private void DeployHeroPerk(int selectedUnitClass)
	{
		if ((View as BattleMapView).DeployUnit(selectedUnitClass, new Int2(0, 0, true), false, -1))
		{
			if (_units.ContainsKey(selectedUnitClass) && _units[selectedUnitClass] > 0)
			{
				if (NotHeroOrUsedPerk(selectedUnitClass))
				{
					_units[selectedUnitClass]--;
				}

				DeployUnitOfType(selectedUnitClass, false);
			}
		}
		else
		{
			ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.HeroIsBusy), MessageDetailsType.Normal);
		}
	}

	/// <summary>
	/// Rebuilds both dictionaries from the view. Heroes get a count of 1, and the first hero
	/// becomes the form's selection.
	/// </summary>
	private void InitUnits(UIFormDeployUnits form)
	{
		_units = new SortedDictionary<int, int>();
		for (int i = 0; i < View.AttackerHeroes.Count; i++)
		{
			if (i == 0)
			{
				form.SelectedUnitClass = View.AttackerHeroes[i].ClassId;
			}

			_units.Add(View.AttackerHeroes[i].ClassId, 1);
		}

		// Each unit group is keyed by the class of its first member and counted by its size. A
		// class already present, such as a hero, keeps its existing entry.
		foreach (int key in View.UnitsGeneral.Keys)
		{
			int classId = View.UnitsGeneral[key][0].ClassId;
			if (!_units.ContainsKey(classId))
			{
				_units.Add(classId, View.UnitsGeneral[key].Count);
			}
		}

		_perks = new SortedDictionary<int, int>();
		BattleMapView battleMapView = View as BattleMapView;
		// Perk ids are parsed as integers and added with Add, so a duplicate or non-numeric perk
		// id throws instead of being merged.
		foreach (string perk in battleMapView.AvailablePerks)
		{
			int perkClass = int.Parse(perk);
			_perks.Add(perkClass, PerksDeployHelper.get_available_for_deploy(perkClass));
		}

		// Adds class 45200 with a count of 1 when CanDeploySquad is true; Add throws if that class
		// is already in _units.
		if (View.CanDeploySquad())
		{
			_units.Add(45200, 1);
		}
	}

	/// <summary>
	/// Forwards the view's cooldown state to the deploy form so the perk widgets can show it.
	/// </summary>
	private void PerksCooldownChanged(bool cooldownIsActive)
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form != null)
			{
				form.UpdatePerksCooldown(cooldownIsActive);
			}
		});
	}

	/// <summary>
	/// Forwards the deployed-units change to the deploy form, which turns off its online-units
	/// counter.
	/// </summary>
	private void DeployedUnitsChangedHanlder()
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form != null)
			{
				form.DisableOnlineUnitsCounter();
			}
		});
	}

	/// <summary>
	/// Yes callback of the end-battle message box. A replay paused by the user is resumed first
	/// through PlayHandler, then the battle ends immediately and the buttons are hidden.
	/// </summary>
	private void YesHandler(UIEventArgs args)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView.ReplayPausedByUser)
		{
			PlayHandler(null);
		}

		battleMapView.EndBattleImmediately();
		HideBattleButtons();
	}

	/// <summary>
	/// Copies the view's resource totals and battle flags into the resources form. If Victory has
	/// changed since the last call, the open message box is closed and the end-battle button is
	/// reconsidered. After the form is updated, a victory also refreshes the counters of any open
	/// message box.
	/// </summary>
	private void ResourcesUpdateHandler()
	{
		BattleMapView battleView = View as BattleMapView;
		SetupUIForm<UIFormResourcesInBattle>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormResourcesInBattle form = p.GetFormInstance<UIFormResourcesInBattle>();
			if (form != null)
			{
				form.MineralsLeft = battleView.MineralsAvailable;
				form.UraniumLeft = battleView.UraniumAvailable;
				form.GoldOreLeft = battleView.GoldOreAvailable;
				form.MineralsEarned = battleView.GetMineralsEarned();
				form.UraniumEarned = battleView.GetUraniumEarned();
				form.GoldOreEarned = battleView.GetGoldOreEarned();
				form.Stars = battleView.Stars;

				if (!_lastVictoryFlag.HasValue || _lastVictoryFlag.Value != battleView.Victory)
				{
					CloseMessageBox();
					UpdateEndBattleButtonAndResourcesWidgets();
					_lastVictoryFlag = battleView.Victory;
				}

				form.DamageDone = battleView.TotalDamage;
				form.PVP = battleView.PVP;
				form.Squadwar = battleView.IsSquadWarOpponent;
				form.Crystal = battleView.Crystal;
				form.HasLootBuff = battleView.LootBuff != 0;
				form.HasMineralsLootBuff = battleView.BuffMinerals2 != 0;
				form.HasUraniumLootBuff = battleView.BuffUranium2 != 0;
				form.HasGoldOreLootBuff = battleView.BuffGoldOre2 != 0;
				form.HasCrystalBuff = battleView.HasCrystalBuff;
				// In PVP the chance shown is the view's DropChance. In PVE it is all or nothing:
				// 100 when a crystal type is set, 0 when it is CrystalType.none.
				form.CrystalChance = battleView.PVP
					? battleView.DropChance
					: (battleView.Crystal == CrystalType.none ? 0 : 100);

				int fame = 0;
				int fameLoss = 0;
				// UpdateBattleTrophies only warns when "win_5" or "on_lose_attacker_lose" is
				// missing, so a missing key leaves its value at 0 here.
				if (_battleTrophies != null)
				{
					_battleTrophies.TryGetValue("win_5", out fame);
					_battleTrophies.TryGetValue("on_lose_attacker_lose", out fameLoss);
					// The loss is shown as a negative number, so a trophy value of 12 is displayed
					// as -12.
					fameLoss = -fameLoss;
				}

				form.Fame = fame;
				form.FameLoss = fameLoss;
				form.UpdateWidgets();
			}
		});

		if (battleView.Victory)
		{
			UpdateFormMessageBox();
		}
	}

	/// <summary>
	/// RequestSquadInfo is set before leaving. In a battle view the return action runs with the
	/// flag set to !PVP; otherwise a world request is sent. The screen is then blurred and the tool
	/// destroys itself.
	/// </summary>
	private void ReturnHome()
	{
		ClassSingleton<LibModel>.@get.RequestSquadInfo = ClassSingleton<LibModel>.@get.IsSquadWarOpponent;

		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null)
		{
			ReturnFromBattleAction returnAction = new ReturnFromBattleAction(!battleMapView.PVP);
			returnAction.Execute(false, true, true, true);
		}
		else
		{
			MonoSingleton<App>.@get.SendNeedWorldRequest(false, false);
		}

		MonoSingleton<App>.@get.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome, true, false, false);
		Destroy(false);
	}

	/// <summary>
	/// Updates everything that depends on BattleBegan: buttons, defence bonuses, the damage group,
	/// smooth counters and the web-settings layout.
	/// </summary>
	private void BattleBeginHandler()
	{
		SetButtons();
		RefreshDefenceBonuses();
		SetDamageGroup();
		SetEnableSmoothForResourcesCounters(true);
		ControlWebSettingsButtonBattleMode();
	}

	private void SetEnableSmoothForResourcesCounters(bool value)
	{
		SetupUIForm<UIFormResourcesInBattle>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormResourcesInBattle form = p.GetFormInstance<UIFormResourcesInBattle>();
			if (form != null)
			{
				form.SetEnableSmoothForCounters(value);
			}
		});
	}

	/// <summary>
	/// Before the battle begins, this button returns home and records a statistic. During battle,
	/// without victory it asks to retreat with zero counters in grayscale; with victory it shows
	/// the earnings along with their loot buffs.
	/// </summary>
	private void EndButton(UIEventArgs args)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView.BattleBegan)
		{
			if (!battleMapView.Victory)
			{
				SetupMessageBoxWithResourcesCounters(GlobalConstants.FormBattleButtonsConstants.RetreatText,
					GlobalConstants.DialogStrings.RetreatBattleQuestion, GlobalConstants.DialogStrings.YouWillEarn,
					0, 0, 0, 0, 0, 0, true);
			}
			else
			{
				int uranium = battleMapView.UraniumEarned;
				int minerals = battleMapView.MineralsEarned;
				int goldOre = battleMapView.GoldOreEarned;
				// Both buffs are integer percentages of the same base and are truncated
				// separately. For 1000 minerals with LootBuff 20 and BuffMinerals2 10, the result
				// is 200 + 100 = 300; for 333 minerals with 20, it is 66.
				int mineralsLootBuff = minerals * battleMapView.LootBuff / 100 + minerals * battleMapView.BuffMinerals2 / 100;
				int uraniumLootBuff = uranium * battleMapView.LootBuff / 100 + uranium * battleMapView.BuffUranium2 / 100;
				int goldOreLootBuff = goldOre * battleMapView.LootBuff / 100 + goldOre * battleMapView.BuffGoldOre2 / 100;
				SetupMessageBoxWithResourcesCounters(GlobalConstants.DialogStrings.EndBattleTitle,
					GlobalConstants.DialogStrings.EndBattleQuestion, GlobalConstants.DialogStrings.YouWillEarn,
					uranium, minerals, goldOre, mineralsLootBuff, uraniumLootBuff, goldOreLootBuff, false);
			}
		}
		else
		{
			MonoSingleton<StatUtils>.@get.scanReturnHome();
			ReturnHome();
		}
	}

	/// <summary>
	/// Packs ten values in the order GetMessageBoxArguments reads them, so the order and count must
	/// stay in step. Pressing yes runs YesHandler.
	/// </summary>
	private void SetupMessageBoxWithResourcesCounters(string title, string message, string resourcesLabel, int uranium, int minerals, int goldOre, int mineralsLootBuff, int uraniumLootBuff, int goldOreLootBuff, bool grayScale)
	{
		AddMessageBoxTool(false, SetupMessageBoxForm,
			new UIEventArgsWithObjects(null, new object[] { title, message, resourcesLabel, uranium, minerals, goldOre, mineralsLootBuff, uraniumLootBuff, goldOreLootBuff, grayScale }),
			YesHandler, null, null, true);
	}

	/// <summary>
	/// Rebuilds the values from the event args. If they fail validation, the message box keeps its
	/// default content. The gold ore counter is added only when Feature.GoldOreGUI() is on.
	/// </summary>
	private void SetupMessageBoxForm(UIFormProxy proxy, UIEventArgs args)
	{
		string title;
		string message;
		string resourcesLabel;
		int uranium;
		int minerals;
		int goldOre;
		int mineralsLootBuff;
		int uraniumLootBuff;
		int goldOreLootBuff;
		bool grayScale;
		if (!GetMessageBoxArguments(args, out title, out message, out resourcesLabel, out uranium, out minerals, out goldOre,
			out mineralsLootBuff, out uraniumLootBuff, out goldOreLootBuff, out grayScale))
		{
			return;
		}

		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if (form != null)
		{
			form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, title, message, null, null, UIFormMessageBox.WindowMode.Normal, ResourceType.none, null, false);

			CostValueType[] counters = Feature.GoldOreGUI()
				? new CostValueType[]
				{
					new CostValueType(uranium, ResourceType.uranium, uraniumLootBuff),
					new CostValueType(minerals, ResourceType.minerals, mineralsLootBuff),
					new CostValueType(goldOre, ResourceType.gold_ore, goldOreLootBuff)
				}
				: new CostValueType[]
				{
					new CostValueType(uranium, ResourceType.uranium, uraniumLootBuff),
					new CostValueType(minerals, ResourceType.minerals, mineralsLootBuff)
				};
			form.SetupSmoothCounters(resourcesLabel, grayScale, counters);
		}
	}

	/// <summary>
	/// Requires exactly ten parameters. Each value is converted with ToString, so a null element
	/// throws NullReferenceException. Numbers that fail to parse stay 0, and the bool only becomes
	/// true from text such as "True". The method returns false when title, message or label is
	/// empty.
	/// </summary>
	public static bool GetMessageBoxArguments(UIEventArgs args, out string title, out string message, out string resourcesLabel, out int uranium, out int minerals, out int goldOre, out int mineralsLootBuff, out int uraniumLootBuff, out int goldOreLootBuff, out bool grayScale)
	{
		title = string.Empty;
		message = string.Empty;
		resourcesLabel = string.Empty;
		uranium = 0;
		minerals = 0;
		goldOre = 0;
		mineralsLootBuff = 0;
		uraniumLootBuff = 0;
		goldOreLootBuff = 0;
		grayScale = false;

		UIEventArgsWithObjects argsWithObjects = args as UIEventArgsWithObjects;
		if (argsWithObjects == null || argsWithObjects.parameters == null || argsWithObjects.parameters.Length != 10)
		{
			return false;
		}

		title = argsWithObjects.parameters[0].ToString();
		message = argsWithObjects.parameters[1].ToString();
		resourcesLabel = argsWithObjects.parameters[2].ToString();
		int.TryParse(argsWithObjects.parameters[3].ToString(), out uranium);
		int.TryParse(argsWithObjects.parameters[4].ToString(), out minerals);
		int.TryParse(argsWithObjects.parameters[5].ToString(), out goldOre);
		int.TryParse(argsWithObjects.parameters[6].ToString(), out mineralsLootBuff);
		int.TryParse(argsWithObjects.parameters[7].ToString(), out uraniumLootBuff);
		int.TryParse(argsWithObjects.parameters[8].ToString(), out goldOreLootBuff);
		bool.TryParse(argsWithObjects.parameters[9].ToString(), out grayScale);

		if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(message) || string.IsNullOrEmpty(resourcesLabel))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Closes the child only when it is a MessageBoxTool, so other child tools such as the results
	/// or tutorial stay open.
	/// </summary>
	private void CloseMessageBox()
	{
		MessageBoxTool messageBoxTool = ChildTool as MessageBoxTool;
		if (messageBoxTool == null)
		{
			return;
		}

		RemoveChildTool(false);
	}

	/// <summary>
	/// Called on victory resource updates. It recomputes the counters of an open end-battle box
	/// with the current earnings and does nothing when no message box is open.
	/// </summary>
	public void UpdateFormMessageBox()
	{
		MessageBoxTool messageBoxTool = ChildTool as MessageBoxTool;
		if (messageBoxTool == null)
		{
			return;
		}

		UIFormProxy proxy = messageBoxTool.GetFormMessageBoxProxy();
		if (proxy != null)
		{
			proxy.SetupWithNullParam(UpdateMessageBoxResourcesCounters, false);
		}
	}

	/// <summary>
	/// Uses the same buff formula as EndButton, with the label fixed to YouWillEarn and no
	/// grayscale, so the counters always show the win version.
	/// </summary>
	private void UpdateMessageBoxResourcesCounters(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormMessageBox form = proxy.GetFormInstance<UIFormMessageBox>();
		if (form != null)
		{
			BattleMapView battleMapView = View as BattleMapView;
			int uranium = battleMapView.UraniumEarned;
			int minerals = battleMapView.MineralsEarned;
			int goldOre = battleMapView.GoldOreEarned;
			int mineralsLootBuff = minerals * battleMapView.LootBuff / 100 + minerals * battleMapView.BuffMinerals2 / 100;
			int uraniumLootBuff = uranium * battleMapView.LootBuff / 100 + uranium * battleMapView.BuffUranium2 / 100;
			int goldOreLootBuff = goldOre * battleMapView.LootBuff / 100 + goldOre * battleMapView.BuffGoldOre2 / 100;

			CostValueType[] counters = Feature.GoldOreGUI()
				? new CostValueType[]
				{
					new CostValueType(uranium, ResourceType.uranium, uraniumLootBuff),
					new CostValueType(minerals, ResourceType.minerals, mineralsLootBuff),
					new CostValueType(goldOre, ResourceType.gold_ore, goldOreLootBuff)
				}
				: new CostValueType[]
				{
					new CostValueType(uranium, ResourceType.uranium, uraniumLootBuff),
					new CostValueType(minerals, ResourceType.minerals, mineralsLootBuff)
				};
			form.SetupSmoothCounters(GlobalConstants.DialogStrings.YouWillEarn, false, counters);
		}
	}

	/// <summary>
	/// Scanning is only possible before the battle begins. _scanClicked is set only when
	/// ExecuteAction succeeds, so a failed scan can be clicked again.
	/// </summary>
	private void ScanHandler(UIEventArgs args)
	{
		if (_scanClicked)
		{
			return;
		}

		BattleMapView battleMapView = View as BattleMapView;
		if (!battleMapView.BattleBegan)
		{
			ScanAction scanAction = new ScanAction(1, null, 1, false);
			if (ExecuteAction(scanAction, true))
			{
				_scanClicked = true;
				MonoSingleton<StatUtils>.@get.scanNext();
				MonoSingleton<StatUtils>.@get.scanStarted();
				MonoSingleton<App>.@get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Scanning, true, true, false);
			}
		}
	}

	/// <summary>
	/// In PVE it returns at once, which also skips CheckConnectionLostPopup. Times are in
	/// milliseconds and are shown in whole seconds: 65432 becomes 65, the pre-battle countdown
	/// before the start, and TimeLeft after it.
	/// </summary>
	private void BattleTimerHandler()
	{
		if (!(View as BattleMapView).PVP)
		{
			return;
		}

		SetupUIForm<UIFormAttackTimer>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormAttackTimer form = p.GetFormInstance<UIFormAttackTimer>();
			if (form != null)
			{
				BattleMapView battleMapView = View as BattleMapView;
				if (battleMapView.BattleBegan)
				{
					form.ShowTime(battleMapView.TimeLeft / 1000L, true, battleMapView.Retreating());
				}
				else
				{
					form.ShowTime(battleMapView.TimeLeftBeforeBattleBegins / 1000L, false, battleMapView.Retreating());
				}
			}
		});

		CheckConnectionLostPopup();
	}

	/// <summary>
	/// Refreshes all three button groups; it runs at setup, at battle begin and end, and whenever a
	/// child tool is removed.
	/// </summary>
	private void SetButtons()
	{
		UpdateEndBattleButtonAndResourcesWidgets();
		UpdateScanButton();
		SetupRecordButtons();
	}

	/// <summary>
	/// Once the battle has ended, or EndBattleImmediately has been called, the record buttons are
	/// hidden; until then they are reset to their idle layout without a play button.
	/// </summary>
	private void SetupRecordButtons()
	{
		SetupUIForm<UIFormRecordScreen>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen form = p.GetFormInstance<UIFormRecordScreen>();
			if (form == null)
			{
				return;
			}

			BattleMapView battleMapView = View as BattleMapView;
			if (battleMapView.BattleEnded || battleMapView.EndBattleImmediatelyCalled)
			{
				form.HideButtons();
			}
			else
			{
				form.ShowPlayButton(false);
				form.SetupButtons(true);
			}
		});
	}

	/// <summary>
	/// Scan is enabled only before the battle, in PVP, on a non-revenge day, outside squad war
	/// attacks, and against an opponent who is not a squad war opponent.
	/// </summary>
	private void UpdateScanButton()
	{
		SetupUIForm<UIFormBattleButtons>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormBattleButtons form = p.GetFormInstance<UIFormBattleButtons>();
			if (form != null)
			{
				BattleMapView battleMapView = View as BattleMapView;
				if (!battleMapView.IsSquadWarOpponent && !battleMapView.BattleBegan && !battleMapView.BattleEnded && !battleMapView.EndBattleImmediatelyCalled)
				{
					form.SetButtonState(form.ScanButton,
						battleMapView.PVP && ClassSingleton<LibModel>.@get.RevengeDay == 0 && !ClassSingleton<LibModel>.@get.SquadWarAttack, null);
				}
				else
				{
					form.SetButtonState(form.ScanButton, false, null);
				}
			}
		});
	}

	/// <summary>
	/// Three phases. Before the battle only "return home" shows. During the battle, with at least
	/// one star End is shown, and with zero stars Retreat. Once the battle is over, both are
	/// disabled.
	/// </summary>
	private void UpdateEndBattleButtonAndResourcesWidgets()
	{
		SetupUIForm<UIFormBattleButtons>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormBattleButtons form = p.GetFormInstance<UIFormBattleButtons>();
			if (form != null)
			{
				BattleMapView battleMapView = View as BattleMapView;
				if (!battleMapView.BattleBegan && !battleMapView.BattleEnded && !battleMapView.EndBattleImmediatelyCalled)
				{
					form.SetButtonState(form.EndBattleButton, false, null);
					form.SetButtonState(form.RetreatButton, true, GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText);
				}
				else if (battleMapView.BattleBegan && !battleMapView.BattleEnded && !battleMapView.EndBattleImmediatelyCalled)
				{
					form.SetButtonState(form.EndBattleButton, battleMapView.Stars > 0, null);
					form.SetButtonState(form.RetreatButton, battleMapView.Stars <= 0, GlobalConstants.FormBattleButtonsConstants.RetreatText);
				}
				else if (battleMapView.BattleEnded || battleMapView.EndBattleImmediatelyCalled)
				{
					form.SetButtonState(form.EndBattleButton, false, null);
					form.SetButtonState(form.RetreatButton, false, null);
				}
			}
		});
	}

	/// <summary>
	/// Reads the form directly through GetForm, and only shows the damage group while the battle is
	/// running.
	/// </summary>
	private void SetDamageGroup()
	{
		BattleMapView battleMapView = View as BattleMapView;
		UIFormResourcesInBattle form = GetForm<UIFormResourcesInBattle>();
		if (form != null && battleMapView.BattleBegan && !battleMapView.BattleEnded)
		{
			form.DamageAndLootGroup.SetActive(true);
			form.DamageDone = battleMapView.TotalDamage;
			form.UpdateWidgets();
		}
	}

	/// <summary>
	/// Passes BattleBegan so the form can show the defence bonuses for the current phase.
	/// </summary>
	private void RefreshDefenceBonuses()
	{
		SetupUIForm<UIFormResourcesInBattle>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormResourcesInBattle form = p.GetFormInstance<UIFormResourcesInBattle>();
			if (form != null)
			{
				BattleMapView battleMapView = View as BattleMapView;
				form.RefreshDefenceBonuses(battleMapView.BattleBegan);
			}
		});
	}

	/// <summary>
	/// Order of the end sequence: close any connection popup, do a final resource update, clear
	/// perk cooldowns, disable the buttons, and finally start the results coroutine.
	/// </summary>
	private void BattleEndHandler()
	{
		OnResponseReceived();
		ResourcesUpdateHandler();
		ResetCooldownInForm();
		SetButtons();
		_showResultsJob = new Job(ShowResults());
	}

	private void ResetCooldownInForm()
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form != null)
			{
				form.ResetCooldownFlag();
			}
		});
	}

	/// <summary>
	/// Waits in real time, so timeScale has no effect, then closes the forms. A victory scene plays
	/// when one exists and FlyBy is present; otherwise a BattleResultTool is pushed as a child.
	/// </summary>
	private IEnumerator ShowResults()
	{
		float startedAt = Time.realtimeSinceStartup;
		BattleMapView battleMapView = View as BattleMapView;
		float delay = 0f;
		bool playCutscene = false;
		if (battleMapView != null)
		{
			playCutscene = battleMapView.HasVictoryScene();
			// The delay applies only when some buildings still stand. For example, a value of 2500
			// ms gives 2.5 s, while a fully destroyed base shows its results at once.
			if (!battleMapView.AllBuildingsDestroyed())
			{
				delay = battleMapView.DelayBeforeFormWithResultsAppeared / 1000f;
			}
		}

		while (Time.realtimeSinceStartup < delay + startedAt)
		{
			yield return null;
		}

		UIFormResourcesInBattle form = GetForm<UIFormResourcesInBattle>();
		if (form != null)
		{
			form.DamageAndLootGroup.SetActive(false);
		}

		CloseUIForms();

		if (battleMapView != null && playCutscene && MonoSingleton<FlyBy>.isInstantinated)
		{
			battleMapView.PlayMissionCutscene();
		}
		else
		{
			BattleResultTool battleResultTool = new BattleResultTool(View);
			battleResultTool.SetupTool();
			AddChildTool(battleResultTool);
		}

		// A recording still running is stopped one frame after the results are set up.
		yield return null;

		if (_recording)
		{
			StopRecordHandler(null);
		}
	}

	/// <summary>
	/// Processes the pending input in a fixed order: first the hero-control tap, then the queued
	/// hero perks, then every stored tap. Nothing is deployed until this method runs.
	/// </summary>
	public void PerformDeploy()
	{
		if (_heroControlTap != null)
		{
			DeployHeroControlTap();
		}

		while (_heroPerksDeployQueue.Count > 0)
		{
			DeployHeroPerk(_heroPerksDeployQueue.Dequeue());
		}

		if (_deployTaps.Count == 0)
		{
			return;
		}

		while (_deployTaps.Count > 0)
		{
			Deploy(_deployTaps.Dequeue());
		}
	}

	/// <summary>
	/// Success refreshes the hero's widget; each known failure shows its own localized message, and
	/// any other result shows the Fail text. The tap is cleared even when View is not a
	/// BattleMapView.
	/// </summary>
	private void DeployHeroControlTap()
	{
		if (_heroControlTap == null)
		{
			return;
		}

		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null)
		{
			DeployHeroControlResult result = battleMapView.DeployHeroControlByClass(_heroControlTap.Hit, _heroControlTap.HeroClass);
			switch (result)
			{
				case DeployHeroControlResult.Success:
					RefreshItemByClassId(_heroControlTap.HeroClass);
					break;
				case DeployHeroControlResult.NoObjectsAtPosition:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.NoObjectsAtPosition), MessageDetailsType.Normal);
					break;
				case DeployHeroControlResult.HeroIsBusy:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.HeroIsBusy), MessageDetailsType.Normal);
					break;
				case DeployHeroControlResult.HeroAlreadyAttackingThisTarget:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.HeroAlreadyAttackingThisTarget), MessageDetailsType.Normal);
					break;
				case DeployHeroControlResult.NoMoreControls:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.NoMoreControls), MessageDetailsType.Normal);
					break;
				default:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.Fail), MessageDetailsType.Normal);
					break;
			}
		}

		_heroControlTap = null;
	}

	/// <summary>
	/// The tap's x and z are converted to a grid cell. The checks run in this order: a selection
	/// exists, special-perk cooldown, perk energy, remaining count, and finally the deploy itself.
	/// A failed deploy plays a denial sound and shows a message.
	/// </summary>
	private void Deploy(Vector3 hit)
	{
		Int2 hitPos = Int2.CreateFromFloat(hit.x, hit.z, true);
		if (View.ActiveTool == null)
		{
			return;
		}

		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form == null)
			{
				return;
			}

			int selectedUnitClass = form.SelectedUnitClass;
			if (selectedUnitClass == -1)
			{
				ShowMessage(GlobalConstants.ObjectsManipulationStrings.SelectUnitToDeploy, MessageDetailsType.Normal);
				return;
			}

			// isHero is decided from the fixed hero id list, while isPerk is decided from _perks,
			// so the count checks below read the perk dictionary for perks and the unit dictionary
			// for everything else.
			bool isHero = GlobalConstants.HeroesClassIds.IdsList.Contains(selectedUnitClass);
			bool isPerk = _perks.ContainsKey(selectedUnitClass);
			SortedDictionary<int, int> items = isPerk ? _perks : _units;
			int unitCode = ClassSingleton<LibModel>.@get.GetUnitCodeByClass(selectedUnitClass);

			List<string> specialPerks = DictionaryUtils.GetValueOrDefault<string, List<string>>(MonoSingleton<Config>.@get.classToCode, "special_perks", null);
			// Special perks are listed in the config's "special_perks" entry as code strings. They
			// are checked only for cooldown, not energy or count, and are handed to
			// DeploySpecialPerk at the tap point.
			bool isSpecialPerk = specialPerks != null && specialPerks.Contains(unitCode.ToString());
			if (isSpecialPerk)
			{
				if (!Perk.PerkIsAvailable(unitCode, MonoSingleton<SyncQueue>.@get.serverTime))
				{
					// Class 7960 gets the "try later" variant of the cooldown message; every other
					// special perk gets the plain one.
					ShowMessage(selectedUnitClass == 7960
						? GlobalConstants.ObjectsManipulationStrings.PerkCooldownActiveTryLater
						: GlobalConstants.ObjectsManipulationStrings.PerkCooldownActive, MessageDetailsType.Normal);
					return;
				}

				DeploySpecialPerk(hit, selectedUnitClass);
				return;
			}

			if (isPerk && !isHero)
			{
				if (MonoSingleton<UserInfo>.@get.energy < PerksDeployHelper.get_energy_for_deploy_perk(selectedUnitClass))
				{
					ShowMessage(GlobalConstants.ObjectsManipulationStrings.NotEnoughEnergy, MessageDetailsType.Normal);
					return;
				}

				if (!Perk.PerkIsAvailable(unitCode, MonoSingleton<SyncQueue>.@get.serverTime)
					&& !(View as BattleMapView).PerkCooldownActive
					&& (View as BattleMapView).NewPerkCanBeDeployed)
				{
					ShowMessage(GlobalConstants.ObjectsManipulationStrings.PerkCooldownActive, MessageDetailsType.Normal);
					return;
				}
			}

			// Heroes skip the count check. For other items, a missing or zero count shows
			// NoMoreUnits when the whole army is spent, and NoMoreUnitsOfType otherwise.
			if (!isHero && (!items.ContainsKey(selectedUnitClass) || items[selectedUnitClass] == 0))
			{
				if (NoMoreUnits())
				{
					ShowMessage(GlobalConstants.ObjectsManipulationStrings.NoMoreUnits, MessageDetailsType.Normal);
				}
				else
				{
					ShowMessage(GlobalConstants.ObjectsManipulationStrings.NoMoreUnitsOfType, MessageDetailsType.Normal);
				}
				return;
			}

			if ((View as BattleMapView).DeployUnit(selectedUnitClass, hitPos, false, -1))
			{
				BattleMapView battleMapView = View as BattleMapView;
				if (battleMapView.ReplayPausedByUser)
				{
					PlayHandler(null);
				}

				// A hero's count drops only when NotHeroOrUsedPerk says it is finished. Non-hero
				// counts drop by one per successful deploy.
				if (items.ContainsKey(selectedUnitClass) && items[selectedUnitClass] > 0)
				{
					if (NotHeroOrUsedPerk(selectedUnitClass))
					{
						items[selectedUnitClass]--;
					}

					DeployUnitOfType(selectedUnitClass, isPerk);
				}
			}
			else
			{
				ShowMessageIfCantDeploy();
			}
		});
	}

	/// <summary>
	/// Focus-perk results reuse the hero-control messages for their texts. Success refreshes the
	/// perk's widget, and results without a case show nothing.
	/// </summary>
	private void DeploySpecialPerk(Vector3 hit, int perkClass)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null)
		{
			DeployFocusPerkResult result = battleMapView.DeployFocusPerk(hit, perkClass);
			switch (result)
			{
				case DeployFocusPerkResult.Success:
					RefreshItemByClassId(perkClass);
					break;
				case DeployFocusPerkResult.NoObjectsAtPosition:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.NoObjectsAtPosition), MessageDetailsType.Normal);
					break;
				case DeployFocusPerkResult.Fail:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.Fail), MessageDetailsType.Normal);
					break;
				case DeployFocusPerkResult.CooldownIsActive:
					ShowMessage(GlobalConstants.ObjectsManipulationStrings.PerkCooldownActive, MessageDetailsType.Normal);
					break;
			}
		}
	}

	/// <summary>
	/// Taps are ignored when CameraCallbacksCheck fails, when the GUI is blocked, or once the
	/// battle has ended. Otherwise the tap is stored for PerformDeploy rather than acted on here.
	/// </summary>
	private void OnRaycastHit(Vector3 hit)
	{
		if (!CameraCallbacksCheck() || _guiBlocked)
		{
			return;
		}

		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView == null || battleMapView.BattleEnded)
		{
			return;
		}

		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form == null)
			{
				return;
			}

			int selectedUnitClass = form.SelectedUnitClass;
			Hero hero = View.AttackerHeroes.Find(h => h.ClassId == selectedUnitClass) as Hero;
			bool notHero = hero == null;
			// A deployed hero whose perk is still unused and who has no user control left must
			// have the ability picked from its widget; the tap is refused with a hint.
			bool mustSelectAbility = !notHero && hero.GetHeroPerkCode() > 0 && !hero.UsedPerk() && !hero.CanPerformUserControl();
			if (!notHero && hero.IsDeployed && mustSelectAbility)
			{
				ShowMessage(GlobalConstants.ObjectsManipulationStrings.SelectHeroAbility, MessageDetailsType.Normal);
				return;
			}

			// The tap becomes a hero order only when hero control is active for the selection, the
			// config's hero_control equals 1, and the selected hero is already deployed. In every
			// other case it is queued as a normal deploy tap.
			if (_heroControlActive && ConfigConstants.hero_control == 1
				&& View.AttackerHeroes.Find(h => h.ClassId == selectedUnitClass && (h as Unit).IsDeployed) != null)
			{
				HeroControlTap heroControlTap = new HeroControlTap();
				heroControlTap.Hit = hit;
				heroControlTap.HeroClass = selectedUnitClass;
				_heroControlTap = heroControlTap;
			}
			else
			{
				_deployTaps.Enqueue(hit);
			}
		});
	}

	/// <summary>
	/// The army counts as spent only when every hero is deployed with its perk used and the
	/// deployed total has reached the starting total. A view that is not a battle view also counts
	/// as spent.
	/// </summary>
	private bool NoMoreUnits()
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView == null)
		{
			return true;
		}

		bool heroesLeft = battleMapView.AttackerHeroes.Find(
			hero => !(hero as Hero).IsDeployed || !(hero as Hero).HeroPerkUsed) != null;
		return !heroesLeft && battleMapView.GetTotalDeployedUnits() >= battleMapView.GettotalAvailableUnitsAtStart();
	}

	/// <summary>
	/// MaxDeployedUnitsLimit is shown when the online limit has been reached; any other refusal is
	/// reported as a bad position.
	/// </summary>
	private void ShowMessageIfCantDeploy()
	{
		MapView.PlaySound2D("units", "placed_denied");
		if ((View as BattleMapView).CurrentDeployedUnits >= (View as BattleMapView).OnlineUnitsLimit)
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.MaxDeployedUnitsLimit, MessageDetailsType.Normal);
		}
		else
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.CanNotDeployHere, MessageDetailsType.Normal);
		}
	}

	/// <summary>
	/// Non-heroes always allow the decrement. A hero allows it only once its perk is used and it
	/// cannot take further user controls, so a hero with control uses left keeps its count of 1.
	/// </summary>
	private bool NotHeroOrUsedPerk(int selectedUnitClass)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView == null)
		{
			return true;
		}

		Hero hero = battleMapView.AttackerHeroes.Find(h => h.ClassId == selectedUnitClass) as Hero;
		if (hero != null)
		{
			return hero.UsedPerk() && !hero.CanPerformUserControl();
		}

		return true;
	}

	/// <summary>
	/// Tells the deploy form that one item was placed, using the perk flag, and hides the tutorial
	/// hint after the first deploy.
	/// </summary>
	public void DeployUnitOfType(int unitType, bool perkToDeploy)
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form != null)
			{
				form.DeployUnit(perkToDeploy);
				form.HideTutorialHelpText();
			}
		});
	}

	/// <summary>
	/// Does nothing while already being destroyed, or when the app is missing or quitting.
	/// Otherwise it stops the results coroutine and turns camera auto-touch off again before the
	/// base teardown.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (_isDestroying || !MonoSingleton<App>.isInstantinated || MonoSingleton<App>.@get.isQuit)
		{
			return;
		}

		if (MonoSingleton<SocialConnectionHelper>.isInstantinated)
		{
			MonoSingleton<SocialConnectionHelper>.@get.Reset();
		}

		ClearAllMessages();
		JobHelper.kill_job(_showResultsJob);

		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.@get.dragControl.AutoTouchEnabled = false;
		}

		base.Destroy(false);
	}

	/// <summary>
	/// Closes the deploy form and disables the End button. The flag it sets makes OnRaycastHit drop
	/// all further taps.
	/// </summary>
	internal void BlockGUI()
	{
		_guiBlocked = true;
		CloseUIForm<UIFormDeployUnits>();
		SetupUIForm<UIFormBattleButtons>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormBattleButtons form = p.GetFormInstance<UIFormBattleButtons>();
			if (form != null)
			{
				form.SetButtonState(form.EndBattleButton, false, null);
			}
		});
	}

	/// <summary>
	/// A click that leaves a deployed hero selected, both before and after, queues that hero's perk
	/// when it has one it can deploy. In practice this is a second tap on the same hero.
	/// </summary>
	private void DeployUnitItemClickedHandler(UIEventArgs args)
	{
		UIDeployUnitWidget widget;
		DeployWidgetState oldState;
		DeployWidgetState newState;
		if (!GetDeployUnitItemClickedHandlerArguments(args, out widget, out oldState, out newState))
		{
			return;
		}

		if (widget == null)
		{
			return;
		}

		DeployUnitsInfo info = widget.ScrollItemData as DeployUnitsInfo;
		if (info == null)
		{
			return;
		}

		if (info.Hero && info.HeroCurrentState == DeployUnitsInfo.HeroState.HeroDeployed && info.HeroHasAndCanPerkToDeploy()
			&& oldState == DeployWidgetState.Selected && newState == DeployWidgetState.Selected)
		{
			DeployHeroPerk();
		}
	}

	/// <summary>
	/// Expects three parameters: the widget, then the old and new states, which are parsed by
	/// EnumUtils. Any other shape, or a null widget, returns false.
	/// </summary>
	private bool GetDeployUnitItemClickedHandlerArguments(UIEventArgs args, out UIDeployUnitWidget widget, out DeployWidgetState oldState, out DeployWidgetState newState)
	{
		widget = null;
		oldState = DeployWidgetState.Normal;
		newState = DeployWidgetState.Normal;

		UIEventArgsWithObjects argsWithObjects = args as UIEventArgsWithObjects;
		if (argsWithObjects == null || argsWithObjects.parameters == null || argsWithObjects.parameters.Length != 3)
		{
			return false;
		}

		widget = argsWithObjects.parameters[0] as UIDeployUnitWidget;
		if (widget == null)
		{
			return false;
		}

		if (!EnumUtils.TryParse<DeployWidgetState>(argsWithObjects.parameters[1], out oldState))
		{
			return false;
		}

		if (!EnumUtils.TryParse<DeployWidgetState>(argsWithObjects.parameters[2], out newState))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Every event with a readable widget parameter first clears hero control, so switching to a
	/// non-hero, or to a hero with no uses left, turns it off.
	/// </summary>
	private void SelectedItemChangedHandler(UIEventArgs args)
	{
		UIDeployUnitWidget widget;
		if (!UIEventArgsWithObj.GetParamT<UIDeployUnitWidget>(args, out widget))
		{
			return;
		}

		_heroControlActive = false;
		if (widget == null)
		{
			return;
		}

		DeployUnitsInfo info = widget.ScrollItemData as DeployUnitsInfo;
		if (info == null)
		{
			return;
		}

		if (info.Hero && info.UseLeftCount > 0)
		{
			_heroControlActive = true;
		}
	}

	public void RefreshItemByClassId(int classId)
	{
		SetupUIForm<UIFormDeployUnits>(
		delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormDeployUnits form = p.GetFormInstance<UIFormDeployUnits>();
			if (form != null)
			{
				form.RefreshItemByClassId(classId);
			}
		});
	}

	/// <summary>
	/// Stores one pending hero-control order: the tap point in world space and the class of the
	/// hero that should act on it.
	/// </summary>
	private class HeroControlTap
	{
		public Vector3 Hit;
		public int HeroClass;
	}
}
