/*
 * Plays back a recorded battle, a streaming defence or a campaign defence on a BattleMapView. It
 * chooses which forms to register, subscribes to the view's battle events, and copies stars,
 * resources, timer and lost units into the replay form. When the battle ends, a coroutine waits
 * DelayBeforeQuit seconds of real time and then replaces the playing form with a play-again or
 * battle-result form. Speed, pause, time-offset save/load, sharing and screen-recording buttons
 * act on the view, the App singleton and SyncQueue's server time. Initialize and
 * UnsubscribeToEvents must stay paired, and Destroy kills pending jobs before the base teardown.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayTool : ToolBase
{
	/// <summary>
	/// Upper bound of the speed cycle. SpeedClickedHandler takes the next power of two modulo twice
	/// this value, so with 4 the speeds run 1, 2, 4 and then back to 1.
	/// </summary>
	private int _maxSpeed = 4;
	/// <summary>
	/// Set when recording starts and cleared on stop. The results coroutine checks it so that a
	/// recording still running at battle end gets stopped.
	/// </summary>
	private bool _recording;
	/// <summary>
	/// Per-unit remaining and lost counts built from the replay's attack info. It is null until
	/// GetLostUnitsData fills it, and lookups by code return null while it is null.
	/// </summary>
	private List<DeployedUnits> _attackInfo;
	/// <summary>
	/// Elapsed battle time stored by the save button, in the same units as serverTime and
	/// BattleStartedTime. Because it is static it outlives this tool, so BattleBeginHandler can
	/// apply it after the replay restarts. Zero means nothing is saved.
	/// </summary>
	public static long _lastSavedOffset;
	/// <summary>
	/// Marks _lastSavedOffset as a one-shot value set by LoadTimeHandler, which BattleBeginHandler
	/// clears after one use. SaveTimeHandler sets it false, so an offset the user saved stays in
	/// place.
	/// </summary>
	public static bool _resetSavedOffset;
	/// <summary>
	/// Real-time wait before ShowPlayAgainInterface swaps forms at battle end. Nothing shown here
	/// changes it.
	/// </summary>
	private float DelayBeforeQuit = 3f;
	/// <summary>
	/// A separate wait used only by DelayRoutine before returning home. EndBattleOrSetDelayToZero
	/// sets it to zero, which leaves the results delay above unaffected.
	/// </summary>
	private float DELAY_BEFORE_QUIT = 3f;
	/// <summary>
	/// Results coroutine started in BattleEndHandler. Destroy kills it.
	/// </summary>
	private Job _showResultsJob;
	/// <summary>
	/// Return-home delay coroutine started by the exit button. Destroy kills it.
	/// </summary>
	private Job _delayJob;
	/// <summary>
	/// Defence perks by code, taken from the view and sorted by key. The first key becomes the
	/// default selection.
	/// </summary>
	private SortedDictionary<int, int> _defenceItems;
	/// <summary>
	/// Once BlockGUI sets it, OnRaycastHit ignores taps. Nothing here clears it.
	/// </summary>
	private bool _guiBlocked;

	public ReplayTool(MapView view)
		: base(view)
	{
	}

	/// <summary>
	/// The tutorial quest runs only when tutor_version is 1. The resources update afterwards fills
	/// the replay or defence form with the view's current values.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();
		if (ConfigConstants.tutor_version == 1)
		{
			ExecuteQuestOnStart();
		}
		ResourcesUpdateHandler();
	}

	/// <summary>
	/// Each branch fetches the proxy for its type and registers it. PlayAgain and BattleResult are
	/// only registered here and stay hidden until ShowPlayAgainInterface sets them up after the
	/// battle. A type name that matches no branch does nothing.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof(UIFormPlayingReplay).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormPlayingReplay));
			AddFormProxy(formProxy);
			this.SetupUIFormAndSetModal<UIFormPlayingReplay>(SetupFormPlayingReplay);
			formProxy.ShowOrHide(true);
		}
		else if (type == typeof(UIFormCampaignDefence).Name)
		{
			UIFormProxy formProxy2 = UIFormManager.Instance.GetFormProxy(typeof(UIFormCampaignDefence));
			AddFormProxy(formProxy2);
			this.SetupUIFormAndSetModal<UIFormCampaignDefence>(SetupFormCampaignDefence);
			formProxy2.ShowOrHide(true);
		}
		else if (type == typeof(UIFormPlayAgain).Name)
		{
			UIFormProxy formProxy3 = UIFormManager.Instance.GetFormProxy(typeof(UIFormPlayAgain));
			AddFormProxy(formProxy3);
		}
		else if (type == typeof(UIFormCutScene).Name)
		{
			UIFormProxy formProxy4 = UIFormManager.Instance.GetFormProxy(typeof(UIFormCutScene));
			AddFormProxy(formProxy4);
			this.SetupUIFormAndSetModal<UIFormCutScene>(SetupFormCutScene);
			formProxy4.ShowOrHide(true);
		}
		else if (type == typeof(UIFormWebSettingsButtons).Name)
		{
			// The settings buttons need no handlers, so they are set up directly rather than
			// through the modal helper, and shown on MainCanvas.
			UIFormProxy formProxy5 = UIFormManager.Instance.GetFormProxy(typeof(UIFormWebSettingsButtons));
			AddFormProxy(formProxy5);
			formProxy5.SetupForm();
			formProxy5.ShowOrHide(true, "MainCanvas");
		}
		else if (type == typeof(UIFormBattleResult).Name)
		{
			UIFormProxy formProxy6 = UIFormManager.Instance.GetFormProxy(typeof(UIFormBattleResult));
			AddFormProxy(formProxy6);
		}
		else if (type == typeof(UIFormRecordScreen).Name)
		{
			UIFormProxy formProxy7 = UIFormManager.Instance.GetFormProxy(typeof(UIFormRecordScreen));
			AddFormProxy(formProxy7);
			this.SetupUIFormAndSetModal<UIFormRecordScreen>(SetupFormRecordScreen);
			formProxy7.ShowOrHide(true, "MainCanvas");
		}
	}

	public override void AddAllForms()
	{
		// Campaign defence uses its own perk form instead of the replay and play-again forms. The
		// battle-result form is added only for the two modes in which ShowPlayAgainInterface will
		// pick it.
		if (ClassSingleton<LibModel>.get.CampaignDefence)
		{
			AddForm(typeof(UIFormCampaignDefence).Name);
		}
		else
		{
			AddForm(typeof(UIFormPlayingReplay).Name);
			AddForm(typeof(UIFormPlayAgain).Name);
		}
		if (ClassSingleton<LibModel>.get.IsStreamingDefence() || ClassSingleton<LibModel>.get.CampaignDefence)
		{
			AddForm(typeof(UIFormBattleResult).Name);
		}
	}

	public override void RemoveAllForms()
	{
		// Closes every form AddForm can register, whichever of them were actually added, then
		// turns off smooth counter animation.
		CloseFormProxy(GetFormProxy(typeof(UIFormPlayingReplay)));
		CloseFormProxy(GetFormProxy(typeof(UIFormCampaignDefence)));
		CloseFormProxy(GetFormProxy(typeof(UIFormPlayAgain)));
		CloseFormProxy(GetFormProxy(typeof(UIFormCutScene)));
		this.CloseFormProxy<UIFormWebSettingsButtons>();
		CloseFormProxy(GetFormProxy(typeof(UIFormBattleResult)));
		this.CloseFormProxy<UIFormRecordScreen>();
		SetEnableSmoothForResourcesCounters(false);
	}

	/// <summary>
	/// Wires the record and stop buttons to handlers that switch the button layout and the
	/// _recording flag.
	/// </summary>
	private void SetupFormRecordScreen(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormRecordScreen formInstance = proxy.GetFormInstance<UIFormRecordScreen>();
		if (!(formInstance == null))
		{
			Subscribe(formInstance.recordEvent, RecordHandler);
			Subscribe(formInstance.stopRecordEvent, StopRecordHandler);
		}
	}

	/// <summary>
	/// Switches the form to its stop-button layout and marks recording as active.
	/// </summary>
	private void RecordHandler(UIEventArgs args)
	{
		SetupUIForm<UIFormRecordScreen>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen formInstance = p.GetFormInstance<UIFormRecordScreen>();
			if (!(formInstance == null))
			{
				formInstance.SetupButtons(record: false);
				_recording = true;
			}
		});
	}

	/// <summary>
	/// Restores the default buttons but keeps record disabled until OnPreviewReady or an error
	/// callback enables it again.
	/// </summary>
	private void StopRecordHandler(UIEventArgs args)
	{
		SetupUIForm<UIFormRecordScreen>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen formInstance = p.GetFormInstance<UIFormRecordScreen>();
			if (!(formInstance == null))
			{
				formInstance.SetupButtons();
				formInstance.EnableRecordButton(false);
				_recording = false;
			}
		});
	}

	/// <summary>
	/// Called by the iOS recorder once a preview is ready. It re-enables record, then goes through
	/// the pause button's handler, so the form's paused flag follows the view's ReplayPausedByUser.
	/// </summary>
	private void OnPreviewReady()
	{
		SetupUIForm<UIFormRecordScreen>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen formInstance = p.GetFormInstance<UIFormRecordScreen>();
			if (!(formInstance == null))
			{
				formInstance.EnableRecordButton();
			}
		});
		PauseClickedHandler(null);
	}

	/// <summary>
	/// Resets the buttons so recording can be tried again. Like the other error callbacks, it
	/// leaves _recording unchanged, unlike StopRecordHandler.
	/// </summary>
	private void OnErrorStopRecord()
	{
		SetupUIForm<UIFormRecordScreen>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen formInstance = p.GetFormInstance<UIFormRecordScreen>();
			if (!(formInstance == null))
			{
				formInstance.SetupButtons();
				formInstance.EnableRecordButton();
			}
		});
	}

	/// <summary>
	/// A failed preview only re-enables the record button and keeps the current button layout.
	/// </summary>
	private void OnErrorPreviewShow()
	{
		SetupUIForm<UIFormRecordScreen>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen formInstance = p.GetFormInstance<UIFormRecordScreen>();
			if (!(formInstance == null))
			{
				formInstance.EnableRecordButton();
			}
		});
	}

	private void OnErrorStartRecord()
	{
		SetupUIForm<UIFormRecordScreen>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormRecordScreen formInstance = p.GetFormInstance<UIFormRecordScreen>();
			if (!(formInstance == null))
			{
				formInstance.SetupButtons();
				formInstance.EnableRecordButton();
			}
		});
	}

	/// <summary>
	/// Subscribes before starting, so that completion unlocks touch. CutSceneStarted locks only
	/// when the model's camera cut-scene control is on.
	/// </summary>
	private void SetupFormCutScene(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormCutScene formInstance = proxy.GetFormInstance<UIFormCutScene>();
		if (!(formInstance == null))
		{
			Subscribe(formInstance.AnimationCompleted, CutSceneCompletedHandler);
			formInstance.CutScene = ClassSingleton<LibModel>.get.ShowCutScene();
			CutSceneStarted();
		}
	}

	/// <summary>
	/// The mode flags are set before SetParametersForFormBattleResult fills in the values. Closing
	/// the form returns home.
	/// </summary>
	private void SetupFormBattleResult(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormBattleResult formInstance = proxy.GetFormInstance<UIFormBattleResult>();
		if (!(formInstance == null))
		{
			formInstance.StreamingReplayMode = ClassSingleton<LibModel>.get.StreamingDefence;
			formInstance.StreamingDefenceSW = ClassSingleton<LibModel>.get.StreamingDefenceSW;
			formInstance.CampaignDefenceMode = ClassSingleton<LibModel>.get.CampaignDefence;
			Subscribe(formInstance.CloseEvent, ExitBattleHandler);
			SetParametersForFormBattleResult(formInstance);
		}
	}

	/// <summary>
	/// Replay and checker mode both restart through PlayAgainHandler. Home and share reuse the
	/// handlers of the playing form.
	/// </summary>
	private void SetupFormPlayAgain(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormPlayAgain formInstance = proxy.GetFormInstance<UIFormPlayAgain>();
		if (!(formInstance == null))
		{
			Subscribe(formInstance.ReplayCallback, PlayAgainHandler);
			Subscribe(formInstance.ReturnHomeCallback, ExitClickedHandler);
			Subscribe(formInstance.ShareCallback, ShareReplayHandler);
			SetupFormPlayAgainForChecker(formInstance);
		}
	}

	/// <summary>
	/// Debug comparison shown only when FpsCounter.FPSEnabled. Each row shows the saved replay
	/// value, the current value, and saved minus current; for example, saved minerals 1200 against
	/// current 1000 gives a diff of 200.
	/// </summary>
	private void SetupFormPlayAgainForChecker(UIFormPlayAgain form)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (FpsCounter.FPSEnabled && form != null && battleMapView != null)
		{
			// Current resources count as 0, and the crystal as none, when the battle ended without
			// stars.
			int num = ((battleMapView.Stars > 0) ? battleMapView.MineralsEarned : 0);
			int num2 = ((battleMapView.Stars > 0) ? battleMapView.UraniumEarned : 0);
			int num3 = ((battleMapView.Stars > 0) ? battleMapView.GoldOreEarned : 0);
			CrystalType crystal = ((battleMapView.Stars > 0) ? battleMapView.Crystal : CrystalType.none);
			bool replayOk = ReplayViewHelper.AreReplayBattleResultsEqualToReplayInfo(battleMapView);
			// The crystal row shows whether the two values are equal rather than a difference.
			string text = string.Format("saved data / #Gcurrent data## / diff\n{0}\n{1}\n{2}\n{3}\n{4}\n{5}", $"{"stars"} {ClassSingleton<LibModel>.get.ReplayEarnedStars} / #G{battleMapView.Stars}## / {ClassSingleton<LibModel>.get.ReplayEarnedStars - battleMapView.Stars}", $"{"minerals"} {ClassSingleton<LibModel>.get.ReplayEarnedMinerals} / #G{num}## / {ClassSingleton<LibModel>.get.ReplayEarnedMinerals - num}", $"{"uranium"} {ClassSingleton<LibModel>.get.ReplayEarnedUranium} / #G{num2}## / {ClassSingleton<LibModel>.get.ReplayEarnedUranium - num2}", $"{"gold_ore"} {ClassSingleton<LibModel>.get.ReplayEarnedGoldOre} / #G{num3}## / {ClassSingleton<LibModel>.get.ReplayEarnedGoldOre - num3}", $"{"crystal"} {ClassSingleton<LibModel>.get.ReplayEarnedCrystal} / #G{crystal}## / {crystal == ClassSingleton<LibModel>.get.ReplayEarnedCrystal}", $"replay ok? = {((!replayOk) ? "#Rfalse##" : "#Gtrue##")}");
			form.SetCheckerText(text);
		}
	}

	private void SetupFormPlayingReplay(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormPlayingReplay formInstance = proxy.GetFormInstance<UIFormPlayingReplay>();
		if (!(formInstance == null))
		{
			Subscribe(formInstance.OnExitEvent, ExitClickedHandler);
			Subscribe(formInstance.OnSpeedEvent, SpeedClickedHandler);
			Subscribe(formInstance.OnPauseEvent, PauseClickedHandler);
			Subscribe(formInstance.OnShareEvent, ShareReplayHandler);
			Subscribe(formInstance.SaveTimeEvent, SaveTimeHandler);
			Subscribe(formInstance.LoadTimeEvent, LoadTimeHandler);
			Subscribe(formInstance.RunInCheckerEvent, RunInCheckerMode);
			formInstance.ReturnHomeButtonAlwaysVisible = ClassSingleton<LibModel>.get.StreamingDefenceSW;
			// Null in the defence modes, in which the form gets no lost-units list.
			formInstance.LostUnitsDataList = GetLostUnitsData();
			formInstance.StarsAnimator.ReInit();
			formInstance.SetPlayerNames();
			formInstance.ShowButtons();
			formInstance.SetEnableSmoothForCounters(false);
			formInstance.Paused = false;
			formInstance.ShowOrHideLiveText(ClassSingleton<LibModel>.get.IsStreamingDefence());
			ResourcesUpdateHandler();
			BattleTimerHandler();
			// Streaming defence hides the timer and buttons. With FullLog the timer and
			// return-home button come back, as CheckTimeAndReturnHomeButton also does later.
			if (ClassSingleton<LibModel>.get.IsStreamingDefence())
			{
				formInstance.HideTimerAndButtons();
				if (ClassSingleton<LibModel>.get.FullLog)
				{
					formInstance.ShowTimerAndReturnHomeButton();
				}
			}
		}
	}

	/// <summary>
	/// Resolves a unit code to its config, then finds the _attackInfo entry with the same class_id
	/// and level, so codes sharing class and level map to one entry. Returns null when the config
	/// is missing, _attackInfo is null or no entry matches. The (int) casts unbox, so the stored
	/// values must be boxed ints.
	/// </summary>
	private DeployedUnits GetDeployedUnitsDataByCode(int code)
	{
		Dictionary<string, object> configAllUnitsByCode = LibProcessor.GetConfigAllUnitsByCode(code);
		if (configAllUnitsByCode == null)
		{
			return null;
		}
		int level = (int)DictionaryUtils.GetValueOrDefault<string, object>(configAllUnitsByCode, "level", 0);
		int unitClass = (int)DictionaryUtils.GetValueOrDefault<string, object>(configAllUnitsByCode, "class_id", 0);
		DeployedUnits deployedUnits = _attackInfo?.Find((DeployedUnits i) => i.UnitClass == unitClass && i.UnitLevel == level);
		if (deployedUnits == null)
		{
			return null;
		}
		return deployedUnits;
	}

	/// <summary>
	/// Each deployment lowers the remaining count by one, clamped so it never drops below zero (a
	/// count of 0 stays 0), then refreshes that unit's widget.
	/// </summary>
	private void UnitDeployedHandler(int code)
	{
		DeployedUnits deployedUnitsDataByCode = GetDeployedUnitsDataByCode(code);
		if (deployedUnitsDataByCode != null)
		{
			deployedUnitsDataByCode.UnitsCount = Mathf.Clamp(deployedUnitsDataByCode.UnitsCount - 1, 0, int.MaxValue);
			RefreshLostUnits(code);
		}
	}

	public void HeroDestroyedHandler(MapObject hero)
	{
		RefreshLostUnits(hero.Code);
	}

	/// <summary>
	/// Runs only while the replay form exists and the view is a BattleMapView. The lost count comes
	/// from the view's LostUnits by code; for a hero it is forced to the whole UnitsCount.
	/// </summary>
	public void RefreshLostUnits(int unitCode)
	{
		SetupUIForm<UIFormPlayingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormPlayingReplay formInstance = p.GetFormInstance<UIFormPlayingReplay>();
			if (!(formInstance == null))
			{
				DeployedUnits deployedUnitsDataByCode = GetDeployedUnitsDataByCode(unitCode);
				if (deployedUnitsDataByCode != null)
				{
					BattleMapView battleMapView = View as BattleMapView;
					if (!(battleMapView == null))
					{
						deployedUnitsDataByCode.UnitsLost = DictionaryUtils.GetValueOrDefault(battleMapView.LostUnits, unitCode);
						if (deployedUnitsDataByCode.IsHero)
						{
							deployedUnitsDataByCode.UnitsLost = deployedUnitsDataByCode.UnitsCount;
						}
						formInstance.RefreshOneLostItemWidget(deployedUnitsDataByCode);
					}
				}
			}
		});
	}

	/// <summary>
	/// Returns null for streaming and campaign defence, when the view is not a battle view, or when
	/// there is no attack info. The list is created on the first call and appended to afterwards.
	/// </summary>
	private List<DeployedUnits> GetLostUnitsData()
	{
		if (ClassSingleton<LibModel>.get.IsStreamingDefence() || ClassSingleton<LibModel>.get.CampaignDefence)
		{
			return null;
		}
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView == null)
		{
			return null;
		}
		if (ClassSingleton<LibModel>.get.ReplayAttackInfo != null)
		{
			if (_attackInfo == null)
			{
				_attackInfo = new List<DeployedUnits>();
			}
			foreach (KeyValuePair<string, int> item in ClassSingleton<LibModel>.get.ReplayAttackInfo)
			{
				// Keys of ReplayAttackInfo are unit codes as strings; int.Parse throws on any key
				// that is not numeric.
				int num = int.Parse(item.Key);
				DeployedUnits item2 = DeployedUnits.GetItem(num, item.Value, DictionaryUtils.GetValueOrDefault(battleMapView.LostUnits, num));
				// Entries for which DeployedUnits.GetItem returns null are skipped.
				if (item2 != null)
				{
					_attackInfo.Add(item2);
				}
			}
			return _attackInfo;
		}
		return null;
	}

	private void SetupFormCampaignDefence(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormCampaignDefence formInstance = proxy.GetFormInstance<UIFormCampaignDefence>();
		if (!(formInstance == null))
		{
			Subscribe(formInstance.OnExitEvent, ExitClickedHandlerDefenceMode);
			formInstance.ResetForm();
			// The selection defaults to the smallest perk code before Setup draws the perk list.
			formInstance.SelectedDefenceItemCode = InitDefenceItemsAndGetSelectedClassId();
			formInstance.Setup(_defenceItems, formInstance.SelectedDefenceItemCode);
		}
	}

	/// <summary>
	/// Toggles the pause on the view, then copies ReplayPausedByUser into the form rather than
	/// flipping the form's own flag, so the two stay in step. The benchmark is told about the
	/// change.
	/// </summary>
	private void PauseClickedHandler(UIEventArgs args)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (!(battleMapView == null))
		{
			battleMapView.UserReplayPause();
			UIFormPlayingReplay form = GetForm<UIFormPlayingReplay>();
			if (form != null)
			{
				form.Paused = battleMapView.ReplayPausedByUser;
			}
			MonoSingleton<App>.get.ReportToBenchmarkWasPausedOrSpeedChanged();
		}
	}

	/// <summary>
	/// Works only while a battle is running. If more time has passed since battle start than the
	/// saved offset, the replay restarts and BattleBeginHandler applies the offset later. Otherwise
	/// server time is advanced by the saved offset.
	/// </summary>
	private void LoadTimeHandler(UIEventArgs args)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null && battleMapView.BattleBegan && !battleMapView.BattleEnded)
		{
			// Read once, so the update in the else branch adds the offset to the time taken before
			// the comparison.
			long serverTime = MonoSingleton<SyncQueue>.get.serverTime;
			if (MonoSingleton<SyncQueue>.get.serverTime - battleMapView.BattleStartedTime > _lastSavedOffset)
			{
				// With nothing saved, a one-shot offset of TimeForBattle minus 15000 is used; for
				// example, a TimeForBattle of 180000 gives an offset of 165000.
				if (_lastSavedOffset == 0L)
				{
					_lastSavedOffset = battleMapView.TimeForBattle - 15000;
					_resetSavedOffset = true;
				}
				PlayAgainHandler(null);
			}
			else
			{
				MonoSingleton<SyncQueue>.get.UpdateServerTime(serverTime + _lastSavedOffset);
			}
		}
	}

	/// <summary>
	/// CHECK_MODE is a static flag on App, set before the restart so that the new run sees it.
	/// </summary>
	public void RunInCheckerMode(UIEventArgs args)
	{
		App.CHECK_MODE = true;
		PlayAgainHandler(null);
	}

	/// <summary>
	/// Stores the elapsed time since battle start and labels the load button with the whole seconds
	/// left; for example, a TimeLeft of 95500 shows 95.
	/// </summary>
	private void SaveTimeHandler(UIEventArgs args)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (!(battleMapView == null) && battleMapView.BattleBegan && !battleMapView.BattleEnded)
		{
			_lastSavedOffset = MonoSingleton<SyncQueue>.get.serverTime - battleMapView.BattleStartedTime;
			_resetSavedOffset = false;
			UIFormPlayingReplay form = GetForm<UIFormPlayingReplay>();
			if (form != null)
			{
				form.SetLoadBtnText(FormUtility.FormatSecondsTwoMaxNoZeros((int)(battleMapView.TimeLeft / 1000)));
			}
		}
	}

	/// <summary>
	/// The lock argument is true unless tutor_version is 1.
	/// </summary>
	private void CutSceneStarted()
	{
		if (ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.get.CameraCutSceneControl())
		{
			TouchControl.LockTouchControlAndGUI(ConfigConstants.tutor_version != 1);
		}
	}

	private void CutSceneCompletedHandler(UIEventArgs args)
	{
		if (ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.get.CameraCutSceneControl())
		{
			TouchControl.UnlockTouchControlAndGUI();
		}
	}

	/// <summary>
	/// Every subscription here has a matching removal in UnsubscribeToEvents. The iOS recording
	/// callbacks are static events, so a missed removal would keep this tool referenced. The
	/// raycast handler is added only in campaign defence.
	/// </summary>
	protected override void Initialize()
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null)
		{
			battleMapView.BattleEnd += BattleEndHandler;
			battleMapView.BattleBegin += BattleBeginHandler;
			battleMapView.BattleTimer += BattleTimerHandler;
			battleMapView.ResourcesUpdate += ResourcesUpdateHandler;
			battleMapView.StreamingReplayPaused += StreamingReplayPauseHandler;
			battleMapView.StreamingReplayUnpaused += StreamingReplayUnpauseHandler;
			battleMapView.PerkCooldownChanged += PerksCooldownChanged;
			battleMapView.LostUnitChanged += RefreshLostUnits;
			battleMapView.HeroDestroyed += HeroDestroyedHandler;
			battleMapView.UnitDeployedNotIgnoreCallback += UnitDeployedHandler;
		}
		if (ClassSingleton<LibModel>.get.CampaignDefence)
		{
			MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback += OnRaycastHit;
		}
		ClassSingleton<LibProcessor>.get.ShowGUI += ShowGUIHandlerTutorialDialogsTool;
		iOSScreenRecording.VideoPreviewReadyCallback += OnPreviewReady;
		iOSScreenRecording.ErrorStartRecordingCallback += OnErrorStartRecord;
		iOSScreenRecording.ErrorPreviewShowCallback += OnErrorPreviewShow;
		iOSScreenRecording.ErrorStopRecordingCallback += OnErrorStopRecord;
	}

	/// <summary>
	/// Removing a handler that was never added is a no-op for C# events, so the raycast removal can
	/// run whenever GameCamera exists, even outside campaign defence.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView != null)
		{
			battleMapView.BattleEnd -= BattleEndHandler;
			battleMapView.BattleBegin -= BattleBeginHandler;
			battleMapView.BattleTimer -= BattleTimerHandler;
			battleMapView.ResourcesUpdate -= ResourcesUpdateHandler;
			battleMapView.StreamingReplayPaused -= StreamingReplayPauseHandler;
			battleMapView.StreamingReplayUnpaused -= StreamingReplayUnpauseHandler;
			battleMapView.PerkCooldownChanged -= PerksCooldownChanged;
			battleMapView.LostUnitChanged -= RefreshLostUnits;
			battleMapView.HeroDestroyed -= HeroDestroyedHandler;
			battleMapView.UnitDeployedNotIgnoreCallback -= UnitDeployedHandler;
		}
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
		}
		if (ClassSingleton<LibProcessor>.isInstantinated)
		{
			ClassSingleton<LibProcessor>.get.ShowGUI -= ShowGUIHandlerTutorialDialogsTool;
		}
		iOSScreenRecording.VideoPreviewReadyCallback -= OnPreviewReady;
		iOSScreenRecording.ErrorStartRecordingCallback -= OnErrorStartRecord;
		iOSScreenRecording.ErrorPreviewShowCallback -= OnErrorPreviewShow;
		iOSScreenRecording.ErrorStopRecordingCallback -= OnErrorStopRecord;
	}

	private void StreamingReplayUnpauseHandler()
	{
		ShowOrHideSynchronizingMessage(show: false);
	}

	private void StreamingReplayPauseHandler()
	{
		ShowOrHideSynchronizingMessage(show: true);
	}

	/// <summary>
	/// Shows the synchronizing text while the streaming replay is paused and hides it again on
	/// resume.
	/// </summary>
	private void ShowOrHideSynchronizingMessage(bool show)
	{
		SetupUIForm<UIFormPlayingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormPlayingReplay formInstance = p.GetFormInstance<UIFormPlayingReplay>();
			if (!(formInstance == null))
			{
				formInstance.ShowOrHideSynchronizingText(show);
			}
		});
	}

	/// <summary>
	/// Refreshes the timer, then, if an offset is saved, advances server time by it so that
	/// playback jumps ahead. A one-shot offset from LoadTimeHandler is cleared afterwards, while
	/// one saved by the user stays for later restarts. Counters animate smoothly from here on.
	/// </summary>
	private void BattleBeginHandler()
	{
		BattleTimerHandler();
		if (_lastSavedOffset > 0L)
		{
			MonoSingleton<SyncQueue>.get.UpdateServerTime(MonoSingleton<SyncQueue>.get.serverTime + _lastSavedOffset);
			if (_resetSavedOffset)
			{
				_lastSavedOffset = 0L;
				_resetSavedOffset = false;
			}
		}
		SetEnableSmoothForResourcesCounters(value: true);
	}

	private void SetEnableSmoothForResourcesCounters(bool value)
	{
		SetupUIForm<UIFormPlayingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormPlayingReplay formInstance = p.GetFormInstance<UIFormPlayingReplay>();
			if (!(formInstance == null))
			{
				formInstance.SetEnableSmoothForCounters(value);
			}
		});
	}

	/// <summary>
	/// Shows the loading blur and asks App to handle the last response again with the opponent but
	/// without the world. Load-time, checker mode and the play-again button all use this path to
	/// play the replay again.
	/// </summary>
	private void PlayAgainHandler(UIEventArgs args)
	{
		MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
		MonoSingleton<App>.get.ReReceiveLastResponse(lastNeedWorld: false, lastOpponent: true);
	}

	/// <summary>
	/// In replay mode, stars, damage and resource counts are copied into the replay form. Campaign
	/// defence shows only stars and damage, in its own form.
	/// </summary>
	private void ResourcesUpdateHandler()
	{
		if (!ClassSingleton<LibModel>.get.CampaignDefence)
		{
			SetupUIForm<UIFormPlayingReplay>(delegate(UIFormProxy p, UIEventArgs a)
			{
				UIFormPlayingReplay formInstance = p.GetFormInstance<UIFormPlayingReplay>();
				if (!(formInstance == null))
				{
					BattleMapView battleMapView = View as BattleMapView;
					formInstance.Stars = battleMapView.Stars;
					formInstance.DamageDone = battleMapView.TotalDamage;
					formInstance.AvailableMinerals = battleMapView.MineralsAvailable;
					formInstance.AvailableUranium = battleMapView.UraniumAvailable;
					formInstance.AvailableGoldOre = battleMapView.GoldOreAvailable;
					formInstance.GainedMinerals = battleMapView.MineralsEarned;
					formInstance.GainedUranium = battleMapView.UraniumEarned;
					formInstance.GainedGoldOre = battleMapView.GoldOreEarned;
					formInstance.UpdateWidgets();
				}
			});
			return;
		}
		SetupUIForm<UIFormCampaignDefence>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormCampaignDefence formInstance = p.GetFormInstance<UIFormCampaignDefence>();
			if (!(formInstance == null))
			{
				BattleMapView battleMapView = View as BattleMapView;
				formInstance.Stars = battleMapView.Stars;
				formInstance.DamageDone = battleMapView.TotalDamage;
				formInstance.UpdateWidgets();
			}
		});
	}

	/// <summary>
	/// Before the battle begins the form counts down TimeLeftBeforeBattleBegins, and afterwards
	/// TimeLeft. Both are divided by 1000 and passed with the began and retreating flags.
	/// </summary>
	private void BattleTimerHandler()
	{
		SetupUIForm<UIFormPlayingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormPlayingReplay formInstance = p.GetFormInstance<UIFormPlayingReplay>();
			BattleMapView battleMapView = View as BattleMapView;
			if (formInstance != null && battleMapView != null)
			{
				formInstance.ShowTime(((!battleMapView.BattleBegan) ? battleMapView.TimeLeftBeforeBattleBegins : battleMapView.TimeLeft) / 1000, battleMapView.BattleBegan, battleMapView.Retreating());
			}
		});
	}

	/// <summary>
	/// Public counterpart of the FullLog branch in SetupFormPlayingReplay, for streaming data that
	/// arrives after the form was set up.
	/// </summary>
	public void CheckTimeAndReturnHomeButton()
	{
		SetupUIForm<UIFormPlayingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormPlayingReplay formInstance = p.GetFormInstance<UIFormPlayingReplay>();
			if (!(formInstance == null) && ClassSingleton<LibModel>.get.IsStreamingDefence() && ClassSingleton<LibModel>.get.FullLog)
			{
				formInstance.ShowTimerAndReturnHomeButton();
			}
		});
	}

	/// <summary>
	/// Nothing happens while a tutorial is being skipped and not yet completed. Otherwise the final
	/// timer and resources are shown, and buttons and lost units are hidden. Campaign defence also
	/// drops an open message box child tool and resets the perk cooldown. The results coroutine
	/// starts last.
	/// </summary>
	private void BattleEndHandler()
	{
		if (!ClassSingleton<LibModel>.get.TutorialCompleted() && ClassSingleton<LibModel>.get.SkippingTutorial)
		{
			return;
		}
		BattleTimerHandler();
		if (!ClassSingleton<LibModel>.get.CampaignDefence)
		{
			UIFormPlayingReplay form = GetForm<UIFormPlayingReplay>();
			if (form != null)
			{
				ResourcesUpdateHandler();
				form.HideButtons();
				form.HideLostUnits();
				form.UpdateWidgets();
			}
		}
		if (ClassSingleton<LibModel>.get.CampaignDefence)
		{
			if (ChildTool is MessageBoxTool)
			{
				RemoveChildTool();
			}
			ResetCooldownInForm();
		}
		_showResultsJob = new Job(ShowPlayAgainInterface());
	}

	private void PerksCooldownChanged(bool cooldownIsActive)
	{
		SetupUIForm<UIFormCampaignDefence>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormCampaignDefence formInstance = p.GetFormInstance<UIFormCampaignDefence>();
			if (!(formInstance == null))
			{
				formInstance.UpdatePerksCooldown(cooldownIsActive);
			}
		});
	}

	private void ResetCooldownInForm()
	{
		SetupUIForm<UIFormCampaignDefence>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormCampaignDefence formInstance = p.GetFormInstance<UIFormCampaignDefence>();
			if (!(formInstance == null))
			{
				formInstance.ResetCooldownFlag();
			}
		});
	}

	private void HideCampDefenceReturnHomeButton()
	{
		SetupUIForm<UIFormCampaignDefence>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormCampaignDefence formInstance = p.GetFormInstance<UIFormCampaignDefence>();
			if (!(formInstance == null))
			{
				formInstance.HideReturnHomeButton();
			}
		});
	}

	/// <summary>
	/// Waits DelayBeforeQuit seconds of real time, which Time.timeScale and game speed do not
	/// affect. It then closes both playing forms and shows battle results for streaming or campaign
	/// defence, or play-again otherwise. One more frame passes before a running recording is
	/// stopped.
	/// </summary>
	private System.Collections.IEnumerator ShowPlayAgainInterface()
	{
		float startedAt = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < DelayBeforeQuit + startedAt)
		{
			yield return null;
		}
		CloseUIForm<UIFormPlayingReplay>();
		CloseUIForm<UIFormCampaignDefence>();
		if (ClassSingleton<LibModel>.get.IsStreamingDefence() || ClassSingleton<LibModel>.get.CampaignDefence)
		{
			UIFormProxy formProxy = GetFormProxy<UIFormBattleResult>();
			if (formProxy != null)
			{
				this.SetupUIFormAndSetModal<UIFormBattleResult>(SetupFormBattleResult, null);
				formProxy.ShowOrHide(true);
			}
		}
		else
		{
			UIFormProxy formProxy2 = GetFormProxy<UIFormPlayAgain>();
			if (formProxy2 != null)
			{
				this.SetupUIFormAndSetModal<UIFormPlayAgain>(SetupFormPlayAgain, null);
				formProxy2.ShowOrHide(true);
			}
		}
		yield return null;
		if (_recording)
		{
			StopRecordHandler(null);
		}
	}

	/// <summary>
	/// Closes the form, ends a running battle at once and zeroes the quit delay. DelayRoutine
	/// therefore calls ReturnHome as soon as any real time has passed, rather than after three
	/// seconds.
	/// </summary>
	private void ExitClickedHandler(UIEventArgs args)
	{
		CloseUIForm<UIFormPlayingReplay>();
		if (MonoSingleton<App>.isInstantinated)
		{
			MonoSingleton<App>.get.ControlBenchmarkCompletedEvent();
		}
		EndBattleOrSetDelayToZero();
		_delayJob = new Job(DelayRoutine(ReturnHome));
	}

	/// <summary>
	/// Asks for confirmation before retreating, and only while the battle is running. The answer
	/// arrives in YesHandler or NoHandler.
	/// </summary>
	private void ExitClickedHandlerDefenceMode(UIEventArgs args)
	{
		if (View is BattleMapView battleMapView && !battleMapView.BattleEnded)
		{
			ShowFormMessageBox(GlobalConstants.DialogStrings.RetreatDefenceTitle, GlobalConstants.DialogStrings.RetreatDefenceQuestion, YesParam.ExitCampaignDefence);
		}
	}

	/// <summary>
	/// flag is true when the current user's name matches the attacker's. In that case the opponent
	/// squad is the defender's and the fame is the attacker's; when the user was the defender it is
	/// the reverse. The replay pauses while ShareReplayTool runs as a child tool.
	/// </summary>
	private void ShareReplayHandler(UIEventArgs args)
	{
		bool flag = AttackByUs();
		SocialAPI.ShareReplayParams shareParams = new SocialAPI.ShareReplayParams
		{
			attacker_name = ClassSingleton<LibModel>.get.ReplayAttackerName,
			defender_name = ClassSingleton<LibModel>.get.ReplayDefenderName,
			replay_ident = ClassSingleton<LibModel>.get.ReplayIdent,
			opponent_squad = ((!flag) ? ClassSingleton<LibModel>.get.ReplayAttackerSquadName : ClassSingleton<LibModel>.get.ReplayDefenderSquadName),
			opponent_squad_badge = ((!flag) ? ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge : ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge),
			stars = ClassSingleton<LibModel>.get.ReplayEarnedStars,
			fame_count = ((!flag) ? ClassSingleton<LibModel>.get.ReplayDefenderEarnedFame : ClassSingleton<LibModel>.get.ReplayAttackerEarnedFame),
			is_attack = flag,
			damage_percent = ClassSingleton<LibModel>.get.ReplayDamagePercent,
			squad_war_replay = ClassSingleton<LibModel>.get.SquadWarReplay
		};
		(View as BattleMapView).PauseReplay();
		ShareReplayTool tool = new ShareReplayTool(View, shareParams);
		tool.SetupTool();
		AddChildTool(tool);
	}

	private bool AttackByUs()
	{
		return MonoSingleton<UserInfo>.get.userName == ClassSingleton<LibModel>.get.ReplayAttackerName;
	}

	/// <summary>
	/// Unlike ForceEndBattle, this also zeroes DELAY_BEFORE_QUIT. The battle is ended only if it
	/// has begun and not yet ended.
	/// </summary>
	private void EndBattleOrSetDelayToZero()
	{
		DELAY_BEFORE_QUIT = 0f;
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView.BattleBegan && !battleMapView.BattleEnded)
		{
			battleMapView.EndBattleImmediately();
		}
	}

	/// <summary>
	/// The streaming data is cleared and the squad-info request is set from SquadWarReplay before
	/// Destroy. A new session id is then created before the need-world request, and the blur covers
	/// the view while home loads.
	/// </summary>
	public void ReturnHome(UIEventArgs args = null)
	{
		ClassSingleton<LibModel>.get.ClearStreamingData();
		ClassSingleton<LibModel>.get.RequestSquadInfo = ClassSingleton<LibModel>.get.SquadWarReplay;
		Destroy();
		ClassSingleton<LibModel>.get.ResetSessionIdToNewSession();
		MonoSingleton<App>.get.SendNeedWorldRequest(loadActionsFromDisc: false, tellAboutSavedCommands: false);
		MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome, disableCurrentView: true, showButton: false);
	}

	private void SpeedClickedHandler(UIEventArgs args)
	{
		// For example, at speed 4: log2 gives 2, 2 to the power 3 is 8, and 8 % 8 is 0, which the
		// zero check below turns into 1.
		MonoSingleton<App>.get.Speed = (int)Mathf.Pow(2f, Mathf.Log(MonoSingleton<App>.get.Speed, 2f) + 1f) % (_maxSpeed * 2);
		if (MonoSingleton<App>.get.Speed == 0)
		{
			MonoSingleton<App>.get.Speed = 1;
		}
		MonoSingleton<App>.get.ReportToBenchmarkWasPausedOrSpeedChanged();
	}

	/// <summary>
	/// Only ExitCampaignDefence has an effect: the battle ends and the defence form's return-home
	/// button is hidden.
	/// </summary>
	private void YesHandler(UIEventArgs args)
	{
		YesParam param;
		if (UIEventArgsWithObj.GetParamEnum(args, out param))
		{
			if (param == YesParam.ExitCampaignDefence)
			{
				ForceEndBattle();
				HideCampDefenceReturnHomeButton();
			}
		}
	}

	private void ForceEndBattle()
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (battleMapView.BattleBegan && !battleMapView.BattleEnded)
		{
			battleMapView.EndBattleImmediately();
		}
	}

	/// <summary>
	/// Calls cb with null args once more than DELAY_BEFORE_QUIT real seconds have passed. A null cb
	/// just ends the routine.
	/// </summary>
	private System.Collections.IEnumerator DelayRoutine(System.Action<UIEventArgs> cb)
	{
		float startedAt = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - startedAt <= DELAY_BEFORE_QUIT)
		{
			yield return null;
		}
		if (cb != null)
		{
			cb(null);
		}
	}

	/// <summary>
	/// Answering No in the retreat box resumes the replay.
	/// </summary>
	private void NoHandler(UIEventArgs args)
	{
		BattleMapView battleMapView = View as BattleMapView;
		if (!(battleMapView == null))
		{
			battleMapView.ResumeReplay();
		}
	}

	/// <summary>
	/// _isDestroying guards against running the teardown twice. The jobs are killed before
	/// base.Destroy so that neither coroutine fires later, and speed is reset to 1 afterwards.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (!_isDestroying)
		{
			if (MonoSingleton<SocialConnectionHelper>.isInstantinated)
			{
				MonoSingleton<SocialConnectionHelper>.get.Reset();
			}
			ClearAllMessages();
			if (MonoSingleton<FlyBy>.isInstantinated)
			{
				MonoSingleton<FlyBy>.get.Stop();
			}
			JobHelper.kill_job(_delayJob);
			JobHelper.kill_job(_showResultsJob);
			base.Destroy();
			if (MonoSingleton<App>.isInstantinated)
			{
				MonoSingleton<App>.get.Speed = 1;
			}
		}
	}

	/// <summary>
	/// A null form sends the user straight home. The defender name is the local user unless
	/// StreamingDefenceSW is set, the fame is the before-battle value plus earned fame, and the
	/// level comes from the local user in campaign defence.
	/// </summary>
	private void SetParametersForFormBattleResult(UIFormBattleResult form)
	{
		if (form == null)
		{
			ExitBattleHandler(null);
			return;
		}
		BattleMapView battleMapView = View as BattleMapView;
		form.AttackerOriginalFame = ClassSingleton<LibModel>.get.ReplayAttackerFameBeforeBattle;
		form.Victory = battleMapView.Victory;
		form.OverallDamage = battleMapView.TotalDamage;
		form.MineralsEarned = battleMapView.MineralsEarned;
		form.UraniumEarned = battleMapView.UraniumEarned;
		form.GoldOreEarned = battleMapView.GoldOreEarned;
		form.CrystalEarned = battleMapView.Crystal;
		form.HasLootBuff = battleMapView.LootBuff != 0;
		form.MineralsLootBuff = battleMapView.BuffMinerals2;
		form.UraniumLootBuff = battleMapView.BuffUranium2;
		form.GoldOreLootBuff = battleMapView.BuffGoldOre2;
		form.HasCrystalBuff = battleMapView.HasCrystalBuff;
		form.AttackerName = ClassSingleton<LibModel>.get.ReplayAttackerName;
		form.AttackerLevel = ClassSingleton<LibModel>.get.ReplayAttackerLevel.ToString();
		form.Fame = ClassSingleton<LibModel>.get.ReplayAttackerEarnedFame;
		form.Stars = battleMapView.Stars;
		form.UpdateResourcesGroup(battleMapView.Victory, battleMapView.PVP);
		form.PVP = battleMapView.PVP;
		form.DefenderName = ((!ClassSingleton<LibModel>.get.StreamingDefenceSW) ? MonoSingleton<UserInfo>.get.userName : ClassSingleton<LibModel>.get.ReplayDefenderName);
		form.DefenderFame = ClassSingleton<LibModel>.get.ReplayDefenderFameBeforeBattle + ClassSingleton<LibModel>.get.ReplayDefenderEarnedFame;
		form.DefenderLevel = ((!ClassSingleton<LibModel>.get.CampaignDefence) ? ClassSingleton<LibModel>.get.ReplayDefenderLevel.ToString() : MonoSingleton<UserInfo>.get.level.ToString());
		form.ShowShareReplayButton(visible: false, shareButtonEnabled: false);
		form.StarsAnimator.ReInit();
		form.LostUnits = battleMapView.GetLostUnitsInfo();
		form.UpdateWidgets();
		// Outside campaign defence, in plain replays and SW streaming, having stars plays victory
		// music. In other streaming defence and in campaign defence the test is inverted; for
		// example, a campaign defence ending with 0 stars plays victory music.
		bool flag = ((!ClassSingleton<LibModel>.get.StreamingDefence || ClassSingleton<LibModel>.get.StreamingDefenceSW) && !ClassSingleton<LibModel>.get.CampaignDefence) ? (battleMapView.Stars > 0) : (battleMapView.Stars == 0);
		if (flag)
		{
			MonoSingleton<MusicManager>.get.StartVictoryMusic();
		}
		else
		{
			MonoSingleton<MusicManager>.get.StartDefeatMusic();
		}
	}

	private void ExitBattleHandler(UIEventArgs args)
	{
		ReturnHome(null);
	}

	/// <summary>
	/// SortedDictionary enumerates in ascending key order, so the loop returns the smallest perk
	/// code at once. Returns -1 when there are no perks.
	/// </summary>
	private int InitDefenceItemsAndGetSelectedClassId()
	{
		int result = -1;
		_defenceItems = (View as BattleMapView).DefenceCampaignPerks;
		if (_defenceItems.Count > 0)
		{
			foreach (KeyValuePair<int, int> defenceItem in _defenceItems)
			{
				return defenceItem.Key;
			}
		}
		return result;
	}

	/// <summary>
	/// Taps are ignored when the camera check fails or the GUI is blocked. A message is shown if a
	/// cooldown is active, a new perk cannot be deployed, or the selected perk is unavailable at
	/// the current server time. Otherwise the form records a deployment only when the view accepts
	/// the perk at the hit point.
	/// </summary>
	private void OnRaycastHit(Vector3 hit)
	{
		if (!CameraCallbacksCheck() || _guiBlocked)
		{
			return;
		}
		SetupUIForm<UIFormCampaignDefence>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormCampaignDefence formInstance = p.GetFormInstance<UIFormCampaignDefence>();
			if (!(formInstance == null))
			{
				int selectedDefenceItemCode = formInstance.SelectedDefenceItemCode;
				BattleMapView battleMapView = View as BattleMapView;
				if (battleMapView.PerkCooldownActive || !(View as BattleMapView).NewPerkCanBeDeployed || !Perk.PerkIsAvailable(selectedDefenceItemCode, MonoSingleton<SyncQueue>.get.serverTime))
				{
					ShowMessage(GlobalConstants.ObjectsManipulationStrings.PerkCooldownActive);
				}
				else if (battleMapView.DeployDefencePerk(selectedDefenceItemCode, hit))
				{
					formInstance.Deploy();
				}
			}
		});
	}

	internal void BlockGUI()
	{
		_guiBlocked = true;
	}

	private void CloseFormMessageBox(UIEventArgs args)
	{
		CloseUIForm<UIFormMessageBox>();
	}

	/// <summary>
	/// Opens a non-modal box. The title, message and yes parameter travel in the event args,
	/// SetupFormMessageBoxWithParams unpacks them, and YesHandler and NoHandler receive the answer.
	/// </summary>
	private void ShowFormMessageBox(string title, string message, YesParam yesCallbackParam)
	{
		AddMessageBoxTool(modal: false, SetupFormMessageBoxWithParams, new UIEventArgsWithObjects(null, title, message, yesCallbackParam), YesHandler, NoHandler);
	}

	private void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args)
	{
		// If the arguments cannot be unpacked, the form is left unchanged.
		if (UIEventArgsWithObjects.GetMessageBoxArguments(args, out var title, out var message, out YesParam param))
		{
			UIFormMessageBox formInstance = proxy.GetFormInstance<UIFormMessageBox>();
			if (formInstance != null)
			{
				formInstance.SetMessage(UIFormMessageBox.ButtonsSetup.YesNo, title, message, param);
			}
		}
	}
}
