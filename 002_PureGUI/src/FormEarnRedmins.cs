/*
 * Lists quests in a scroll list with a loading label that stays visible until the list reports it
 * has initialized. Refresh hides both; for a non-empty list it subscribes once to
 * ScrollInitializedCallback, shows both and fills the list. The handler then unsubscribes and
 * hides the label. Reward and optional-step buttons carry a quest index as their content string,
 * which is parsed and passed to the callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PureGUI;

public class FormEarnRedmins : PureForm
{
	public CallbackI GetRewardCallback;
	public CallbackI OptionalStepCallback;

	public Callback OnCloseClickedCallback;
	
	public PureLORLEBEXLabelWidget TitleSprite;
	
	public PureScrollList AllQuestsScrollList;
	
	public PureLORLEBEXLabelWidget AllQuestsScrollLoadingText;
	
	public PureClippingSetup ClippingSetup;
	
	/// <summary>
	/// Prevents a second += on repeated Refresh calls, which would run the handler twice.
	/// </summary>
	private bool _allQuestsScrollListSubscribedToInitialized;
	
	protected override void OnEnable ()
	{
		base.OnEnable();
		
		TitleSprite.Text = GlobalConstants.FormEarnRedminsConstants.Title;
		
		AllQuestsScrollLoadingText.Text = GlobalConstants.FormEarnRedminsConstants.LoadingText;
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		// Unsubscribing here also resets the flag, so the next Refresh can subscribe again.
		UnsubscribeFromAllQuestsScrollListInitialized();
	}
	
	#region subscribing to scroll list initialized
	
	private void SubscribeToAllQuestsScrollListInitialized()
	{
		if (_allQuestsScrollListSubscribedToInitialized)
		{
			return;
		}
		
		AllQuestsScrollList.ScrollInitializedCallback += AllQuestsScrollListInitizalized;
		
		_allQuestsScrollListSubscribedToInitialized = true;
	}
	
	private void UnsubscribeFromAllQuestsScrollListInitialized()
	{		
		AllQuestsScrollList.ScrollInitializedCallback -= AllQuestsScrollListInitizalized;
		
		_allQuestsScrollListSubscribedToInitialized = false;
	}
	
	private void AllQuestsScrollListInitizalized(object obj)
	{
		// The subscription lasts for one initialization only.
		UnsubscribeFromAllQuestsScrollListInitialized();
		
		AllQuestsScrollLoadingText.Active = false;
	}
	
	#endregion
	
	/// <summary>
	/// A null or empty list leaves both the scroll and the loading label hidden.
	/// </summary>
	public void Refresh(List<QuestDetails> _quests)
	{		
		AllQuestsScrollList.Active = false;
		
		AllQuestsScrollLoadingText.Active = false;

		if (_quests != null && _quests.Count > 0)
		{
			SubscribeToAllQuestsScrollListInitialized();
			
			AllQuestsScrollList.Active = true;
			
			AllQuestsScrollLoadingText.Active = true;
			
			List<IScrollItemData> questsLinq = _quests.Cast<IScrollItemData>().ToList();
			
			AllQuestsScrollList.Refresh(questsLinq);
		}
	}
	
	/// <summary>
	/// Redraws only the visible items whose quest has a countdown, so their timers advance.
	/// </summary>
	public void RefreshVisibleScrollItemsWithTimeCounter()
	{
		var items = AllQuestsScrollList.GetUsedElementItems();
		
		foreach (var item in items)
		{
			var quest = item.ScrollItemData as QuestDetails;
			
			if (quest.countdown)
			{
				item.Refresh(item.ScrollItemData);
			}
		}
	}
	
	public void ScrollAllQuestsTo(int index)
	{
		AllQuestsScrollList.ScrollTo(index, true);
	}
	
	private void Close_PureMessage()
	{
		if (OnCloseClickedCallback != null)
		{
			OnCloseClickedCallback();
		}
	}
	
	private void OptionalStep_PureMessage(object sender)
	{
		var button = sender as PureButton;
		
		int index;
		
		// Content that is not numeric is ignored, and no callback fires.
		if (OptionalStepCallback != null && int.TryParse(button.Content.ContentString, out index))
		{
			OptionalStepCallback(index);
		}
	}
	
	private void GetReward_PureMessage(object sender)
	{
		var button = sender as PureButton;
		
		int index;
		
		if (GetRewardCallback != null && int.TryParse(button.Content.ContentString, out index))
		{
			GetRewardCallback(index);
		}
	}
	
	private void ShowAchievements_PureMessage(object sender)
	{
		MonoSingleton<SocialAPI>.get.showAchievementGUI();
	}
}
