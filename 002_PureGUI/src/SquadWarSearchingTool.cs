/*
 * Runs the squad war opponent-search screen. Setup requests squad info, and once it loads, or the
 * war state changes to searching, a UIFormSearchOpponent is filled with a countdown, a
 * founder-only cancel button and the war member list. Initialize subscribes to view, loader and
 * sync-queue events, and UnsubscribeToEvents removes them. The tool destroys itself on pause,
 * close, sync errors, leaving the squad or any state other than searching, and switches to the war
 * view when the war is active or preparing. Cancelling goes through a yes/no message box whose yes
 * answer destroys the tool and then calls StopSquadWar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SquadWarSearchingTool : ToolBase
{
		public SquadWarSearchingTool(MapView view) : base(view)
		{
		}

		public override void SetupTool()
		{
				base.SetupTool();
				SquadDataLoaderHelper.Instance.GetSquadInfo(true);
		}

		public override void Destroy(bool stopAllJobs = false)
		{
				// Several handlers call Destroy, so this guard makes every call after teardown has
				// started do nothing.
				if (_isDestroying)
				{
						return;
				}
				
				// Remove exclamation logic
				var mainBuilderTool = ParentTool as MainBuilderTool;
				// The exclamation is hidden only when the parent tool is a MainBuilderTool; any
				// other parent is skipped.
				if (mainBuilderTool != null) mainBuilderTool.ShowExclamationOnSquadWarButton(false);
				
				base.Destroy(stopAllJobs);
		}

		protected override void Initialize()
		{
				var builderView = View as BuilderMapView;
				if (builderView != null)
				{
						builderView.SquadWarStateChangedCallback += SquadWarStateChangedHandler;
						builderView.PauseCallback += PausedHandler;
				}

				SquadDataLoaderHelper sdlh = SquadDataLoaderHelper.Instance;
				sdlh.SquadDataLoadingComplete += SquadInfoLoaded;
				
				// NotifyOnlyErrorsCallback
				SyncQueue sq = MonoSingleton<SyncQueue>.get;
				sq.NotifyOnlyErrorsCallback += NotifyOnlyErrorsHandler;
		}

		protected override void UnsubscribeToEvents()
		{
				var builderView = View as BuilderMapView;
				if (builderView != null)
				{
						builderView.SquadWarStateChangedCallback -= SquadWarStateChangedHandler;
						builderView.PauseCallback -= PausedHandler;
				}

				var sdlh = SquadDataLoaderHelper.Instance;
				sdlh.SquadDataLoadingComplete -= SquadInfoLoaded;
		
				// Unsubscribe
				if(MonoSingleton<SyncQueue>.isInstantinated)
				{
					SyncQueue sq = MonoSingleton<SyncQueue>.get;
					sq.NotifyOnlyErrorsCallback -= NotifyOnlyErrorsHandler;
				}
		}

		private void NotifyOnlyErrorsHandler()
		{
			Destroy();
		}

		private void SquadInfoLoaded()
		{
				SetupUIForm<UIFormSearchOpponent>(UpdateFormSearchOpponent);
		}

		private void PausedHandler(bool pause)
		{
				Destroy();
		}

		protected override void SquadWarStateChangedHandler()
		{
				base.SquadWarStateChangedHandler();

				// Both membership and basic info are needed, because the war state is read from
				// the basic info.
				if (ClassSingleton<LibModel>.get.IsInSquad && ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
				{
						SyncData.SquadWarState warState = ClassSingleton<LibModel>.get.OurSquadBasicInfo.squad_war_state;
						if (SyncData.WarStateIsActiveOrPreparing(warState))
						{
								SwitchToSquadWar();
						}
						else if (warState == SyncData.SquadWarState.searching)
						{
								SetupUIForm<UIFormSearchOpponent>(UpdateFormSearchOpponent);
						}
						else
						{
								Destroy();
						}
				}
				else
				{
						Destroy();
				}
		}

		public override void AddForm(string type)
		{
				// Only the search form name is handled, and any other type string is ignored.
				if (type == typeof(UIFormSearchOpponent).Name)
				{
						var proxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSearchOpponent));
						AddFormProxy(proxy);

						// The modal setup subscribes to the form's events, the update then fills
						// its data, and only after both is the form shown.
						SetupUIFormAndSetModal<UIFormSearchOpponent>(InitialFormSetupSearchOpponent);
						SetupUIForm<UIFormSearchOpponent>(UpdateFormSearchOpponent);

						proxy.ShowOrHide(true);
				}
		}

		private void UpdateFormSearchOpponent(UIFormProxy proxy, UIEventArgs args)
		{
				UIFormSearchOpponent form = proxy.GetFormInstance<UIFormSearchOpponent>();
				if (form == null) return;

				form.TotalTime = ConfigConstants.squadwar_search_period;
				// With an example period of 300 and last_matchmaking_run 1000, timeLeft is 300 -
				// 100 = 200. With no basic info, timeLeft is 0.
				int timeLeftSec = ConfigConstants.squadwar_search_period -
				                  (ClassSingleton<LibModel>.get.OurSquadBasicInfo == null
						                  ? ConfigConstants.squadwar_search_period
						                  : ClassSingleton<LibModel>.get.OurSquadBasicInfo.last_matchmaking_run % ConfigConstants.squadwar_search_period);
				int correctServerTime = MonoSingleton<SyncQueue>.get.serverTimeSec % ConfigConstants.squadwar_search_period;
				// Continuing the example with serverTimeSec 1250 gives 50, so CurrentTime = |50 +
				// 200| % 300 = 250. The modulo folds sums up to twice the period back into range.
				form.CurrentTime = Mathf.Abs(correctServerTime + timeLeftSec) % ConfigConstants.squadwar_search_period;

				// The cancel button is enabled only for the founder, and it is disabled when basic
				// info is missing.
				form.CheckCancelButton(ClassSingleton<LibModel>.get.OurSquadBasicInfo != null &&
				                       ClassSingleton<LibModel>.get.OurSquadBasicInfo.role == SyncData.SquadMemberRole.founder);

				form.UpdateSquadWarMembersScroll(GetSquadWarMembers());
				form.CreateTimerJob();
		}

		private List<SyncData.SquadMember> GetSquadWarMembers()
		{
				var result = new List<SyncData.SquadMember>();
				if (ClassSingleton<LibModel>.get.OurSquadInfo == null || ClassSingleton<LibModel>.get.OurSquadInfo.members == null || ClassSingleton<LibModel>.get.OurSquadInfo.squad_war == null)
						return result;
				
				// Each squad_war entry is matched to a member by uid, and entries with no match
				// are skipped. The shared member object is changed in place: a sort_id of 0
				// becomes index 1.
				foreach (var item in ClassSingleton<LibModel>.get.OurSquadInfo.squad_war)
				{
						var member = Array.Find(ClassSingleton<LibModel>.get.OurSquadInfo.members,
								el => el.uid == item.uid);
						if (member == null) continue;
						member.squad_war_member_index = item.sort_id + 1;
						result.Add(member);
				}
				return result;
		}

		private void InitialFormSetupSearchOpponent(UIFormProxy proxy, UIEventArgs args)
		{
				UIFormSearchOpponent form = proxy.GetFormInstance<UIFormSearchOpponent>();
				if (form == null) return;

				// These subscriptions are made only in the initial setup, so refreshes do not add
				// duplicate handlers.
				Subscribe(form.OnFinished, TimerFinishedHandler);
				Subscribe(form.OnCloseButtonClickedEvent, CloseHandler);
				Subscribe(form.OnCancelButtonClickedEvent, CancelSearchHandler);
		}

		private void CloseHandler(UIEventArgs args)
		{
				Destroy();
		}

		private void CancelSearchHandler(UIEventArgs args)
		{
				ShowMsgBoxForSquadWar(GlobalConstants.DialogStrings.CancelSearchingEnemySquadTitle,
						GlobalConstants.DialogStrings.CancelSearchingEnemySquadMessage,
						GlobalConstants.DialogStrings.Yes, SquadWarParam.stop_squad_war);
		}

		private void ShowMsgBoxForSquadWar(string title, string msg, string button, SquadWarParam yesParam)
		{
				// The four values are packed into an object array, and SetupMessageBoxForSquadWar
				// unpacks them in the same order.
				AddMessageBoxTool(true, SetupMessageBoxForSquadWar, new UIEventArgsWithObjects(null, new object[] { title, msg, button, yesParam }), OnOkMessageBoxHandler);
		}

		private void SetupMessageBoxForSquadWar(UIFormProxy proxy, UIEventArgs args)
		{
				string title, msg, button;
				SquadWarParam yesParam;
				// If the arguments cannot be unpacked, the box is left unconfigured.
				if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out title, out msg, out button, out yesParam)) return;

				var form = proxy.GetFormInstance<UIFormMessageBox>();
				if (form == null) return;

				form.SetMessage(UIFormMessageBox.ButtonsSetup.YesNoClose, title, msg, yesParam);
				form.SetupYesButtonText(button);
		}

		public void OnOkMessageBoxHandler(UIEventArgs args)
		{
				UIEventArgsWithObj ea = args as UIEventArgsWithObj;
				object obj = ea == null ? null : ea.param;
				if (obj != null)
				{
						string str = obj.ToString();
						// The parameter is matched by its string form. The tool is destroyed
						// before the stop request is sent.
						if (str == SquadWarParam.stop_squad_war.ToString())
						{
								Destroy();
								StopSquadWar();
						}
				}
		}

		private void TimerFinishedHandler(UIEventArgs args)
		{
				// When the countdown ends, the form is refreshed, which recomputes the time and
				// members and starts a new timer job.
				SetupUIForm<UIFormSearchOpponent>(UpdateFormSearchOpponent);
		}

		public override void AddAllForms()
		{
				AddForm(typeof(UIFormSearchOpponent).Name);
		}

		public override void RemoveAllForms()
		{
				CloseFormProxy<UIFormSearchOpponent>();
		}
}
