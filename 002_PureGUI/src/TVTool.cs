/*
 * Runs the replay browser form, which shows fetched attack replays for one command center level at
 * a time. From it the player can replay, share, visit a player or open a squad. Fetches go through
 * TVHelper, and results come back via ReplaysFetchedCallback, where only results for the current
 * level refresh the form. Swipes only store a direction; the swipe-end event applies it with
 * wrap-around, updates the level text and fetches that level. Viewed replay idents are kept in
 * player prefs as a JSON list.
 */
using System;

using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using static SyncData;

using UnityEngine;

public class TVTool : ToolBase
{
	public const string ViewedReplayIdentsPrefsName = "viewed_replay_idents";
	public const string TVTimeStampPrefsName = "tv_timestamp";
	public const string NextTVRequestTimestamp = "next_tv_request_timestamp";
	
	const int SAVED_IDENTS_MAX_COUNT = 50;

	public TVTool(MapView view) : base(view) 
	{
		// _currentCCLevel is static, so only the first tool clamps the player's level into the
		// battle range. Later instances reopen at the last level browsed.
		if(_currentCCLevel == -1)
 			_currentCCLevel = Mathf.Clamp(ClassSingleton<LibProcessor>.get.cc_level(), ConfigConstants.battle_min_cc_lvl, ConfigSearchHelper.GetCommandCenterMaxLevel());
	}

	private static int _currentCCLevel = -1;

	public override void AddAllForms ()
	{
		AddForm ( typeof(UIFormTV).Name);
	}
	
	public override void AddForm (string type)
	{
		if(type == typeof(UIFormTV).Name)
		{
			UIFormProxy tv = UIFormManager.Instance.GetFormProxy(typeof(UIFormTV));
			this.AddFormProxy(tv);
			
			this.SetupUIFormAndSetModal<UIFormTV>(SetupTVForm, null, true);
			
			tv.ShowOrHide(true);
		}
	}
	
	private void SetupTVForm(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormTV tvForm = proxy.GetFormInstance<UIFormTV>();
		if(tvForm == null)
			return;

		Subscribe(tvForm.ReplayEvent, ReplayHandler, true);
		Subscribe(tvForm.ShareEvent, ShareHandler, true);
		Subscribe(tvForm.VisitEvent, VisitHandler, true);
		Subscribe(tvForm.ViewSquadEvent, ViewSquadHandler, true);
		Subscribe(tvForm.NextSwipeEvent, SwipeNext, true);
		Subscribe(tvForm.PreviousSwipeEvent, SwipePrevious, true);
		Subscribe(tvForm.SwipeInTheMiddleEvent, SwipeEndHandler, true);
		Subscribe(tvForm.CloseEvent, CloseHandler, true);
		Subscribe(tvForm.AfterFormOpenedEvent, FetchReplaysAndRefreshForm, true);
		UpdateLCommandCenterLevelText();
	}

	private void FetchReplaysAndRefreshForm(UIEventArgs args)
	{
		MonoSingleton<TVHelper>.get.FetchReplays(_currentCCLevel);
	}

	private void ReplayFetchedHandler(int ccLevel, List<TVAttack> attacks)
	{
		zalleZo.Warn(this, "ReplayFetchedHandler");
		// Results for a level other than the one now shown are dropped, such as a fetch that
		// finishes after the player has swiped away.
		if (_currentCCLevel != ccLevel) {
			return;
		}
		
		UIFormTV form = this.GetForm<UIFormTV>();
		if(form == null)
			return;
		// The scroll reads TVHelper's cached attacks for the level rather than the callback list.
		// The timestamp is saved only when the form exists.
		form.RefreshScroll (DictionaryUtils.GetValueOrDefault (MonoSingleton<TVHelper>.get.attacks, _currentCCLevel));
		MonoSingleton<TVHelper>.get.SaveTimestamp();
	}

	private void ReplayHandler(UIEventArgs args)
	{
		TVAttack attack = (args as UIEventArgsWithObj).param as TVAttack;
		PlayReplay(attack.ident, squadWar: false);
		SaveIdent(attack.ident);
	}

	private void VisitHandler(UIEventArgs args)
	{
		string uid = (args as UIEventArgsWithObj).param.ToString();
		zalleZo.Warn("Visit uid", uid.ToString());
		Visit (null, uid, isBot: false, squadwarBase: false, squad_id: -1);
	}

	private void ViewSquadHandler(UIEventArgs args)
	{
		int squadID = (int) (args as UIEventArgsWithObj).param;
		// For the player's own squad, the squad tool opens as a child of the active tool when the
		// squad building is at least level one. Any other squad, or an unbuilt own squad, opens
		// the squad info view if the main builder's login check passes.
		if (squadID == ClassSingleton<LibModel>.get.squadId) 
		{
			MapObject builderSquad = View.FindSquad();
			if (builderSquad != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
			{
				var tool = View.ActiveTool;
				tool.RemoveChildTool (stopAllJobs: false);
				var squadTool = new SquadTool (tool.GetToolView (), builderSquad);
				squadTool.SetupTool ();
				tool.AddChildTool (squadTool);
				return;
			}
		}
		RemoveChildTool (stopAllJobs: false);
		if(View.ActiveTool != null && View.ActiveTool is MainBuilderTool && (View.ActiveTool as MainBuilderTool).OpenLoginCheck())
		{
			var tool = new SquadInfoTool (View, null, squadId: squadID, mode: UIFormSquadInfo.Mode.View, contentType: UIFormSquadInfo.ContentType.Members);
			tool.SetupTool();
			AddChildTool(tool);
		}
	}

	public static string NextTVRequestTimestampKey(int ccLevel)
	{
		// The level is appended as text, so level 7 gives next_tv_request_timestamp7.
		return NextTVRequestTimestamp + ccLevel;
	}

	private void SaveIdent(string ident)
	{
		// Stored idents are re-enqueued in saved order, with the new ident last, into a queue
		// built with SAVED_IDENTS_MAX_COUNT.
		FixedSizedQueue<string> queue = new FixedSizedQueue<string>(SAVED_IDENTS_MAX_COUNT);
		if (PlayerPrefsManager.HasKey(ViewedReplayIdentsPrefsName))
		{
			var previousIdents = JsonReader.Deserialize<List<string>>(PlayerPrefsManager.GetString(ViewedReplayIdentsPrefsName));
			if (previousIdents != null)
			{
				foreach (var item in previousIdents)
				{
					queue.Enqueue(item);
				}
			}
		}
		queue.Enqueue(ident);
		
		// A serialization or prefs failure is only logged, and the ident is not saved.
		try
		{
			PlayerPrefsManager.SetString(ViewedReplayIdentsPrefsName, JsonWriter.Serialize(queue));
		}
		catch (Exception ex)
		{
			zalleZo.Error(string.Empty, ex.ToString());
		}
	}

	private void ShareHandler(UIEventArgs args)
	{
		TVAttack attack = (args as UIEventArgsWithObj).param as TVAttack;
		
		SocialAPI.ShareReplayParams shareParams = new SocialAPI.ShareReplayParams();
		shareParams.attacker_name = attack.attacker_name;
		shareParams.defender_name = attack.defender_name;
		shareParams.replay_ident = attack.ident;
		shareParams.share_any_squad = false;
		shareParams.damage_percent = attack.damage_percent;
		shareParams.fame_count = attack.fame;
		shareParams.stars = attack.stars;
		
		// The callback passed to the share tool refreshes the TV scroll if the form is open.
		ShareReplayTool shareTool = new ShareReplayTool(View, shareParams, () =>
		{
			SetupUIForm<UIFormTV>
			(
				(p, a) =>
				{
					UIFormTV tvForm = p.GetFormInstance<UIFormTV>();
					if(tvForm != null)
					{
						tvForm.RefreshScroll();
					}
				}
			);
		});
		shareTool.SetupTool();
		AddChildTool(shareTool);
	}

	private void SwipeNext(UIEventArgs args)
	{
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}
		int direction;
		if (!UIEventArgsWithObj.GetParamInt(args, out direction)) {
			// Without an int argument, a forward swipe steps by one.
			direction = 1;
		}
		Select(direction);
	}
	
	private void SwipePrevious(UIEventArgs args)
	{
		// Unlike SwipeNext, a backward swipe also needs more than one factory in the view.
		if (View.Factories.Count > 1 && ClassSingleton<LibModel>.get.TutorialCompleted()) {
			int direction;
			if (!UIEventArgsWithObj.GetParamInt(args, out direction)) {
				direction = -1;
			}
			Select(direction);
		}
	}
	
	/// <summary>
	/// Swipes only record a direction; the level changes when SwipeEndHandler runs. The
	/// direction is cleared once it has been applied.
	/// </summary>
	private int selectDirection = 0;
	private void Select(int direction)
	{
		selectDirection = direction;
	}

	private void SwipeEndHandler(UIEventArgs args)
	{
		// A swipe end with no swipe recorded since the last one adds zero and refetches the same
		// level.
		int ccLevel = _currentCCLevel + selectDirection;
		selectDirection = 0;
		ccLevel = ControlSwipeIndex(ccLevel);
		_currentCCLevel = ccLevel;
		UpdateLCommandCenterLevelText();
		MonoSingleton<TVHelper>.get.FetchReplays(ccLevel);
	}

	/// <summary>
	/// Wraps out-of-range levels to the opposite end. With levels 3 to 10, stepping back from 3
	/// gives 2, which becomes 10, and 11 becomes 3.
	/// </summary>
	private int ControlSwipeIndex(int index)
	{
		int maxCCLevel = ConfigSearchHelper.GetCommandCenterMaxLevel();
		int minCCLevel = ConfigConstants.battle_min_cc_lvl;
		if (index < minCCLevel)
		{
			index = maxCCLevel;
		} 
		else if (index > maxCCLevel) 
		{
			index = minCCLevel;
		}
		return index;
	}
	
	private void UpdateLCommandCenterLevelText()
	{
		SetupUIForm<UIFormTV>
		(
			(p, a) =>
			{
				UIFormTV tvForm = p.GetFormInstance<UIFormTV>();
				if(tvForm != null)
				{
					tvForm.SetLevelText(_currentCCLevel);
				}	
			}
		);
	}

	public override void Destroy (bool stopAllJobs = false)
	{
		base.Destroy(stopAllJobs);
		MonoSingleton<TVHelper>.get.ResetNewAttacks();
	}

	private void CloseHandler(UIEventArgs args)
	{
		Destroy();
	}

	public override void RemoveAllForms ()
	{
		this.CloseFormProxy<UIFormTV>();
	}

	protected override void Initialize ()
	{
		MonoSingleton<TVHelper>.get.ReplaysFetchedCallback += ReplayFetchedHandler;
	}
	
	protected override void UnsubscribeToEvents ()
	{
		MonoSingleton<TVHelper>.get.ReplaysFetchedCallback -= ReplayFetchedHandler;
	}
}
