/*
 * Shows the list of recent attacks on the player along with the total fame change. RefreshScroll
 * shows the loading text, passes the data to the scroll list and sums the fame. When the scroll
 * reports it has been populated, the loading text is hidden, and the scroll buttons appear only if
 * the content is larger than the scroll area.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIFormLastAttacks : UIForm
{
	public UIAction CloseEvent = new UIAction();

	public FxText title;

	public FxText loadingText;

	public FxText totalFameText;

	public FxText totalText;

	public FxText messageText;

	public FxText buttonText;

    public FxFontStyle winStyle;

    public FxFontStyle lossStyle;

	public UIScrollList scroll;

	public GameObject scrollButtons;

	protected override void Awake()
	{
		base.Awake();
		// Subscribed once, so every time the scroll is populated, the loading text and button
		// visibility are updated.
		scroll.ScrollPopulated += ScrollPopulated;
	}

	private void ScrollPopulated(UIScrollList List)
	{
		loadingText.gameObject.SetActive(false);
		scrollButtons.SetActive(!scroll.ContentSizeLessThenScrollSize);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		title.text = GlobalConstants.FormLastAttacksConstants.TitleText;
		loadingText.text = GlobalConstants.DialogStrings.Loading;
		totalText.text = GlobalConstants.FormLastAttacksConstants.TotalLabelText;
		messageText.text = GlobalConstants.FormLastAttacksConstants.YouHaveBeenAttackedText;
		buttonText.text = GlobalConstants.DialogStrings.Ok;
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		scroll.gameObject.SetActive(true);
	}

	public void RefreshScroll(List<IScrollItemData> data)
	{
		loadingText.gameObject.SetActive(true);
		scroll.Refresh(data);
		UpdateForm(data);
	}

	private void UpdateForm(List<IScrollItemData> data)
	{
		int totalFame = 0;
		// The foreach casts each entry to SyncData.Attack.
		foreach (SyncData.Attack attack in data)
		{
			totalFame += attack.fame;
		}
		// Positive totals get a leading plus sign, so 12 becomes "+12"; zero and negative totals
		// print as they are, so -5 becomes "-5".
		totalFameText.text = ((totalFame <= 0) ? string.Format("{0}", totalFame) : string.Format("+{0}", totalFame));
	}

	public void OnCloseClick()
	{
		InvokeUIAction(CloseEvent);
	}
}
