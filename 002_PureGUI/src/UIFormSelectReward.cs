/*
 * Shows a scrollable list of selectable rewards with a resources panel and back and close buttons,
 * reporting each action through its UIAction events. UpdateRewardScroll shows a loading label and
 * subscribes to the scroll. The populated callback unsubscribes, hides the label and locks
 * scrolling when the content fits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFormSelectReward : UIForm
{
	public FxText TitleTextSprite;

	public FX_Btn BackButton;
	public UIResourcesInfoPanel ResourcesPanel;

	public UIScrollList RewardScroll;
	public FxText LoadingMessageTextSprite;

	public UIForm.UIAction OnCloseEvent
		= new UIForm.UIAction();

	public UIForm.UIAction BackClickedEvent
		= new UIForm.UIAction();

	public UIForm.UIAction GetRewardItemClickedEvent
		= new UIForm.UIAction();

	/// <summary>
	/// True while ScrollPopulated is attached; keeps refreshes from adding the handler twice.
	/// </summary>
	private bool _scrollSubscribed;


	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();

		RewardScroll.gameObject.SetActive(true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		LocalizeLocalizableSpritesTexts();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		UnsubscribeFromScroll();
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		TitleTextSprite.text = GlobalConstants.FormSelectRewardConstants.TitleText;
		LoadingMessageTextSprite.text = GlobalConstants.DialogStrings.Loading;
		if (BackButton.FxTextProp != null)
		{
			BackButton.FxTextProp.text = GlobalConstants.ShopStrings.BackText;
		}
	}

	public void BackButtonClicked()
	{
		InvokeUIAction(BackClickedEvent);
	}

	public void CloseButtonClicked()
	{
		InvokeUIAction(OnCloseEvent);
	}

	private void GetRewardItemClicked(object sender)
	{
		// Climbs from the clicked element to its UISelectRewardWidget; clicks outside such a
		// widget are ignored. The data is cast with as, so data of another type is sent as null.
		var widget = (sender as UIBehaviour).FindParentObject<UISelectRewardWidget>();
		if (widget == null)
		{
			return;
		}

		var data = widget.ScrollItemData as SelectRewardItemData;
		InvokeUIAction(GetRewardItemClickedEvent, new UIEventArgsWithObj(this, data));
	}

	private void SubscribeToScroll()
	{
		if (_scrollSubscribed)
		{
			return;
		}

		RewardScroll.ScrollPopulated += ScrollPopulated;
		_scrollSubscribed = true;
	}

	private void UnsubscribeFromScroll()
	{
		RewardScroll.ScrollPopulated -= ScrollPopulated;
		_scrollSubscribed = false;
	}

	private void ScrollPopulated(object obj)
	{
		// Detaching first makes the handler run once per refresh; UpdateRewardScroll attaches it
		// again.
		UnsubscribeFromScroll();

		HideLoadingMessage();

		ControlScrollLock();
	}

	private void ControlScrollLock()
	{
		// Locked when every item fits in view, since there is nothing to scroll.
		if (RewardScroll.ContentSizeLessThenScrollSize)
		{
			RewardScroll.Lock();
		}
		else
		{
			RewardScroll.Unlock();
		}
	}

	public void UpdateRewardScroll(List<SelectRewardItemData> data)
	{
		if (data != null && data.Count > 0)
		{
			ShowLoadingMessage();
			SubscribeToScroll();
			RewardScroll.Refresh(data.Cast<IScrollItemData>().ToList());
		}
		else
		{
			// Null or empty data clears the list without waiting for a populated callback.
			RewardScroll.Clear();
			HideLoadingMessage();
		}
	}

	public void ShowLoadingMessage()
	{
		LoadingMessageTextSprite.text = GlobalConstants.DialogStrings.Loading;
		LoadingMessageTextSprite.gameObject.SetActive(true);
	}

	public void HideLoadingMessage()
	{
		LoadingMessageTextSprite.gameObject.SetActive(false);
	}

	public void UpdateResourcesInfoPanel()
	{
		ResourcesPanel.Refresh();
	}
}
