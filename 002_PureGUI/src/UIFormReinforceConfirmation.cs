/*
 * Runs the reinforcement confirmation dialog. SetupForm sets the title, lays out the cost display
 * and buttons for the chosen Mode, and fills a scroll list of deployed units. Costs are copied
 * into a SortedDictionary so they appear in ResourceType order, and each is styled through
 * CostValueType.EnoughResources. Scroll filling is tracked by _refreshing and a one-shot
 * ScrollPopulated subscription. The loading text shows until the scroll reports it is populated;
 * after that, the scroll is locked or unlocked by content size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFormReinforceConfirmation : UIForm
{
	public enum Mode
	{
		ScrollCostCounterOneTextButton = 0,
		ScrollCostCounterTwoTextButtons = 1,
		ScrollOneCostButton = 2,
		// The tools' names: one cost type is shown on the button, several in the counters.
		Single = ScrollOneCostButton,
		SINGLE_COST = ScrollOneCostButton,
		Group = ScrollCostCounterOneTextButton,
		FULL_COST = ScrollCostCounterOneTextButton
	}

	public FX_Btn ReinforceButton;

	public FX_Btn ChangeButton;

	public string OverlaysGroupId;

	public UIAction OnChangeClickedEvent = new UIAction();

	public UIAction OnReinforceClickedEvent = new UIAction();

	public UIAction OnCloseClickedEvent = new UIAction();

	public FxText TitleSprite;

	public FxText LoadingTextSprite;

	public UIIconValueCostCounter ReinforceButtonCostCounter;

	public GameObject CostCountersAboveButtonsGroup;

	public UISmoothTextCounter[] CostCountersAboveButtons;

	public UIScrollList ReinforceUnitsScroll;

	public FxFontStyle UpgradeCostAvailableStyle;

	public FxFontStyle ButtonWhiteFontStyle;

	public FxFontStyle UpgradeCostUnavailableStyle;

	public GameObject ShadowsScrollButtonsGroup;

	public CanvasGroup CountersLayoutCanvasGroup;

	/// <summary>
	/// Guards against adding the populated handler to ScrollPopulated twice.
	/// </summary>
	private bool _subscribedToScrollPopulated;

	/// <summary>
	/// True from a non-empty UpdateReinforceUnitsScroll until the scroll reports population;
	/// AfterFormOpened reads it to decide whether the loading text shows.
	/// </summary>
	private bool _refreshing;

	protected override void OnEnable()
	{
		base.OnEnable();
		LocalizeLocalizableSpritesTexts();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// A refresh still pending when the form is disabled no longer reaches the populated
		// handler.
		UnsubscribeFromScrollPopulated();
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		EnableLogicalGroup(OverlaysGroupId);
		LoadingTextSprite.gameObject.SetActive(_refreshing);
		ReinforceUnitsScroll.gameObject.SetActive(true);
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		LoadingTextSprite.text = GlobalConstants.DialogStrings.Loading;
	}

	private void OnReinforceUnitsScrollPopulated(UIScrollList obj)
	{
		_refreshing = false;
		CountersLayoutCanvasGroup.alpha = 1f;
		// The handler is one-shot; the next non-empty UpdateReinforceUnitsScroll subscribes again.
		UnsubscribeFromScrollPopulated();
		ControlScrollLock();
		LoadingTextSprite.gameObject.SetActive(false);
	}

	private void ControlScrollLock()
	{
		// When the content fits, scrolling is locked and the shadows group hidden; otherwise both
		// are restored.
		if (ReinforceUnitsScroll.ContentSizeLessThenScrollSize)
		{
			ReinforceUnitsScroll.Lock();
			ShadowsScrollButtonsGroup.SetActive(false);
		}
		else
		{
			ReinforceUnitsScroll.Unlock();
			ShadowsScrollButtonsGroup.SetActive(true);
		}
	}

	private void SubscribeToScrollPopulated()
	{
		if (!_subscribedToScrollPopulated)
		{
			ReinforceUnitsScroll.ScrollPopulated += OnReinforceUnitsScrollPopulated;
			_subscribedToScrollPopulated = true;
		}
	}

	private void UnsubscribeFromScrollPopulated()
	{
		// Removing a handler that was never added has no effect on the delegate, so this runs
		// unconditionally.
		ReinforceUnitsScroll.ScrollPopulated -= OnReinforceUnitsScrollPopulated;
		_subscribedToScrollPopulated = false;
	}

	public void SetupForm(Mode formMode, string title, string reinforceButtonText, Dictionary<ResourceType, CostValueType> reinforceCost, List<DeployedUnits> scrollData, bool changeButtonIsGray = true)
	{
		TitleSprite.text = title;
		SetupButtonsAndUpdateCost(formMode, reinforceButtonText, reinforceCost, changeButtonIsGray);
		UpdateReinforceUnitsScroll(scrollData);
	}

	public void UpdateReinforceUnitsScroll(List<DeployedUnits> scrollData)
	{
		// Cleared first so that a null or empty list leaves no refresh pending.
		_refreshing = false;
		if (scrollData != null && scrollData.Count > 0)
		{
			SubscribeToScrollPopulated();
			_refreshing = true;
			ShadowsScrollButtonsGroup.gameObject.SetActive(false);
			// The loading text follows the scroll object's own active flag, so it stays hidden
			// while the scroll is inactive until AfterFormOpened.
			LoadingTextSprite.gameObject.SetActive(ReinforceUnitsScroll.gameObject.activeSelf);
			// Sorts the caller's list in place by DeployedUnits' own ordering before the scroll
			// receives it as IScrollItemData.
			scrollData.Sort();
			ReinforceUnitsScroll.Refresh(scrollData.Cast<IScrollItemData>().ToList());
		}
		else
		{
			ReinforceUnitsScroll.Clear();
			LoadingTextSprite.gameObject.SetActive(false);
		}
	}

	public void ReinforceButtonClicked()
	{
		InvokeUIAction(OnReinforceClickedEvent);
	}

	public void ChangeButtonClicked()
	{
		InvokeUIAction(OnChangeClickedEvent);
	}

	public void CloseClicked()
	{
		InvokeUIAction(OnCloseClickedEvent);
	}

	private void ResetButtonsAndCounters()
	{
		ReinforceButtonCostCounter.ResetAll();
		ChangeButton.SetGrayScale(false);
		ChangeButton.gameObject.SetActive(false);
		UISmoothTextCounter[] costCountersAboveButtons = CostCountersAboveButtons;
		foreach (UISmoothTextCounter uISmoothTextCounter in costCountersAboveButtons)
		{
			uISmoothTextCounter.ResetCounter();
			uISmoothTextCounter.gameObject.SetActive(false);
		}
		CostCountersAboveButtonsGroup.SetActive(false);
	}

	private void SetupButtonsAndUpdateCost(Mode formMode, string reinforceButtonText, Dictionary<ResourceType, CostValueType> costs, bool changeButtonIsGray)
	{
		// The reset runs before the empty check, so a null or empty cost dictionary leaves the
		// counters, their group and the change button hidden.
		ResetButtonsAndCounters();
		// Keys come from a dictionary, so Add never meets a duplicate.
		SortedDictionary<ResourceType, CostValueType> sortedDictionary = new SortedDictionary<ResourceType, CostValueType>();
		if (costs == null || costs.Count == 0)
		{
			return;
		}
		foreach (KeyValuePair<ResourceType, CostValueType> cost in costs)
		{
			sortedDictionary.Add(cost.Key, cost.Value);
		}
		switch (formMode)
		{
		// Group mode: costs fill the counters above the buttons, and the button text takes the
		// unavailable style if any shown cost is short.
		case Mode.ScrollCostCounterOneTextButton:
		{
			SetupCostCounters(sortedDictionary, out var allResourcesAreSufficient3);
			ReinforceButtonCostCounter.SetupText(reinforceButtonText, (!allResourcesAreSufficient3) ? UpgradeCostUnavailableStyle : UpgradeCostAvailableStyle);
			ReinforceButtonCostCounter.Show();
			break;
		}
		// Same as the previous case, plus the change button. When changeButtonIsGray it is grayed
		// with the white font style; otherwise it uses the available style.
		case Mode.ScrollCostCounterTwoTextButtons:
		{
			SetupCostCounters(sortedDictionary, out var allResourcesAreSufficient2);
			ReinforceButtonCostCounter.SetupText(reinforceButtonText, (!allResourcesAreSufficient2) ? UpgradeCostUnavailableStyle : UpgradeCostAvailableStyle);
			ReinforceButtonCostCounter.Show();
			ChangeButton.FxTextProp.text = GlobalConstants.FormReinforceConfirmationConstants.ChangeButtonText;
			ChangeButton.FxTextProp.FxFontStyle = ((!changeButtonIsGray) ? UpgradeCostAvailableStyle : ButtonWhiteFontStyle);
			ChangeButton.gameObject.SetActive(true);
			ChangeButton.SetGrayScale(changeButtonIsGray);
			break;
		}
		// Single mode: only the first cost in ResourceType order goes on the button itself. The
		// remaining entries are ignored and the counter group stays hidden.
		case Mode.ScrollOneCostButton:
		{
			using (SortedDictionary<ResourceType, CostValueType>.Enumerator enumerator2 = sortedDictionary.GetEnumerator())
			{
				if (enumerator2.MoveNext())
				{
					KeyValuePair<ResourceType, CostValueType> current2 = enumerator2.Current;
					ReinforceButtonCostCounter.SetupCost(current2.Value, (!CostValueType.EnoughResources(current2.Value)) ? UpgradeCostUnavailableStyle : UpgradeCostAvailableStyle, true, TextAnchor.MiddleCenter);
					ReinforceButtonCostCounter.Show();
				}
			}
			break;
		}
		}
	}

	private void SetupCostCounters(SortedDictionary<ResourceType, CostValueType> costs, out bool allResourcesAreSufficient)
	{
		allResourcesAreSufficient = true;
		int num = 0;
		using (SortedDictionary<ResourceType, CostValueType>.Enumerator enumerator = costs.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<ResourceType, CostValueType> current = enumerator.Current;
				// Costs beyond the counter array are skipped and do not affect
				// allResourcesAreSufficient. With three costs and two counters, only the first two
				// are shown and checked.
				if (num >= CostCountersAboveButtons.Length)
				{
					break;
				}
				CostValueType value = current.Value;
				UISmoothTextCounter uISmoothTextCounter = CostCountersAboveButtons[num];
				bool flag = CostValueType.EnoughResources(value);
				if (!flag)
				{
					allResourcesAreSufficient = false;
				}
				uISmoothTextCounter.CostValue = value;
				FxFontStyle fxFontStyle = ((!flag) ? UpgradeCostUnavailableStyle : UpgradeCostAvailableStyle);
				// A null style leaves the counter's current font style as it is.
				if (fxFontStyle != null)
				{
					uISmoothTextCounter.Counter.FxFontStyle = fxFontStyle;
				}
				uISmoothTextCounter.gameObject.SetActive(true);
				num++;
			}
		}
		CostCountersAboveButtonsGroup.SetActive(true);
	}
}
