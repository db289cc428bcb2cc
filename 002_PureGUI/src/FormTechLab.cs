/*
 * Drives a statue-making window through four states: choosing from a list, a chosen statue, one in
 * process and a finished one. Setting FormState rebuilds which widget groups and texts are
 * visible, and setting SelectedContentType switches the statue category tabs and notifies the
 * owner. The owner supplies list data, costs, timers and counters through the public Update
 * methods, and the form reports clicks back through its callback fields. The two nullable backing
 * fields are filled lazily with Start and Entity on first read or enable, so the widgets are
 * always configured through the setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

public class FormTechLab : PureForm
{  
	public Callback                     OnCloseCallback;
	public Callback                     BackClickedCallback;
	public Callback                     OnStartStateContentTypeChanged;

	public CallbackStatueData			OnStatueItemClicked;
	public CallbackStatueData           CreateStatueButtonClicked;
	public Callback                     FinishStatueButtonClicked;

	public Callback						DeployStatueButtonClicked;
	public Callback						ReclaimStatueButtonClicked;

	public PureLORLEBEXLabelWidget           TitleTextSprite;
	public PureWidget                   StartStateGroup;
	public PureWidget                   NotStartStateGroup;
	public PureWidget                   StatueChosenOrInProcessStateGroup;
	public PureWidget                   FinishedStateGroup;
	public PureWidget                   BottomCrystallsGroup;
	public PureSprite                   WindowDownBorderSprite;
	public PureButton                   BackButton;
	public PureLORLEBEXLabelWidget           BackButtonTextSprite;

	/// <summary>
	/// Start shows the statue list. StatueChosen and InProcess share the create/finish button.
	/// Finished shows deploy and reclaim.
	/// </summary>
	public enum State { Start, StatueChosen, InProcess, Finished }

	[HideInInspector]
	public StatueItemData SelectedStatueItem;
	/// <summary>
	/// Nullable so an unset state can be told apart from Start and applied through the setter.
	/// </summary>
	private State? _formSate;

	/// <summary>
	/// Reading an unset state goes through the setter, so even a read configures the groups. The
	/// setter re-applies the layout even when the value is unchanged.
	/// </summary>
	public State FormState
	{
		get
		{
			if (_formSate == null)
			{
				FormState = State.Start;
			}
			return _formSate.Value;
		}
		set
		{
			_formSate = value;
			ControlGroupsActivityByState(value);
		}
	}

	public CrystalsInfoPanel CrystalsPanel;

	public PureLORLEBEXLabelWidget StatueReasonTextSprite;

	public PureButton EntityButton;
	public PureLORLEBEXLabelWidget EntityButtonTextSprite;
	public PureSprite EntityButtonIconSprite;

	public PureButton ShadowButton;
	public PureLORLEBEXLabelWidget ShadowButtonTextSprite;
	public PureSprite ShadowButtonIconSprite;

	public PureButton SpiritButton;
	public PureLORLEBEXLabelWidget SpiritButtonTextSprite;
	public PureSprite SpiritButtonIconSprite;

    public PureButton ImpulseButton;
    public PureLORLEBEXLabelWidget ImpulseButtonTextSprite;
    public PureSprite ImpulseButtonIconSprite;

	public PureScrollList StatueScroll;
	public PureLORLEBEXLabelWidget LoadingMessageTextSprite;

	public int ContentButtonIconFromTextOffset;
	public int ContentButtonIconAndTextXoffset;

	private StatueType? _selectedContentType;
	private bool _statueScrollInitializedSubscribed = false;

	/// <summary>
	/// Captured on the first ControlScrollXPosition call and used as the base for later centering.
	/// </summary>
	private float? _scrollDefaultPosition;
	private int _maxUnscrollableElementsCount = 0;

	protected override void OnEnable()
	{
		base.OnEnable();
		LocalizeLocalizableSpritesTexts();

		// Defaults are assigned through the properties so that they configure widgets and fire
		// OnStartStateContentTypeChanged. ControlContent then re-applies the stored type on every
		// enable.
		if (_selectedContentType == null)
		{
			SelectedContentType = StatueType.Entity;
		}
		if (_formSate == null)
		{
			FormState = State.Start;
		}
		ControlContent(SelectedContentType);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Drops any pending scroll-initialized subscription and resets its flag, so the next
		// UpdateStatueScroll subscribes again.
		UnsubscribeFromStatueScrollInitialized();
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		LoadingMessageTextSprite.Text 			= GlobalConstants.DialogStrings.Loading;
		BackButtonTextSprite.Text 				= GlobalConstants.ShopStrings.BackText;
		DeployStatueButtonText.Text 			= GlobalConstants.FormSelectedObjectConstants.ButtonTextDeploy;
		ReclaimStatueButtonText.Text 			= GlobalConstants.FormSelectedObjectConstants.ButtonTextReclaim;
		DeployToGetBonusText.Text 				= GlobalConstants.FormTechLabConstants.DeployToGetBonusText;
		ReclaimToReceiveBonusText.Text 			= GlobalConstants.FormTechLabConstants.ReclaimToReceiveText;
		ResearchReasonText.Text 				= GlobalConstants.FormTechLabConstants.ResearchReasonText;
		EntityButtonTextSprite.Text 			= GlobalConstants.FormTechLabConstants.EnityButtonText;
		ShadowButtonTextSprite.Text 			= GlobalConstants.FormTechLabConstants.ShadowButtonText;
		SpiritButtonTextSprite.Text 			= GlobalConstants.FormTechLabConstants.SpiritButtonText;
		ImpulseButtonTextSprite.Text 			= GlobalConstants.FormTechLabConstants.ImpulseButtonText;

		// Runs after the texts are assigned, so icon placement is computed against the localized
		// labels.
		FormUtility.SetPositionForTextWithIcon(EntityButtonIconSprite, EntityButtonTextSprite, ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset);
		FormUtility.SetPositionForTextWithIcon(ShadowButtonIconSprite, ShadowButtonTextSprite, ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset);
		FormUtility.SetPositionForTextWithIcon(SpiritButtonIconSprite, SpiritButtonTextSprite, ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset);
		FormUtility.SetPositionForTextWithIcon(ImpulseButtonIconSprite, ImpulseButtonTextSprite, ContentButtonIconFromTextOffset, ContentButtonIconAndTextXoffset);
	}

	void BackButtonClicked_PureMessage(object sender)
	{
		if (BackClickedCallback != null)
		{
			BackClickedCallback();
		}
		// The owner is called before the reset, so it still sees SelectedStatueItem; switching to
		// Start then clears it.
		FormState = State.Start;
	}

	void CloseButtonClicked_PureMessage(object sender)
	{
		if (OnCloseCallback != null)
		{
			OnCloseCallback();
		}
	}

	void ControlGroupsActivityByState(State state)
	{
		// Everything is hidden or emptied first, and the switch below turns on only what the
		// target state needs.
		StartStateGroup.Active = false;
		NotStartStateGroup.Active = false;
		StatueChosenOrInProcessStateGroup.Active = false;
		FinishedStateGroup.Active = false;
		BackButton.Active = false;
		TimeCounterTextSprite.Text = string.Empty;
		ButtonActionInfoTextSprite.Text = string.Empty;
		InfoTextSprite.Text = string.Empty;
		ResearchReasonText.Active = false;
		ErrorTextSprite.Text = string.Empty;
		TimeCounterTitleTextSprite.Text = string.Empty;
		BottomCrystallsGroup.Active = false;
		WindowDownBorderSprite.Active = false;
		ButtonActionInfoTextSprite.Active = false;
		CreateFinishButton.Active = false;

		// The title shows the selected item's localized name with the "shop_item_" prefix, except
		// in Start or with no selection. Both the title and the info text are computed before
		// Start clears the selection.
		TitleTextSprite.Text = state == State.Start || SelectedStatueItem == null ? GlobalConstants.FormTechLabConstants.TitleText : 
			L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, SelectedStatueItem.ItemCode.ToString(), "shop_item_");
		if (SelectedStatueItem != null)
		{
			UpdateInfoText(L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, SelectedStatueItem.ItemCode.ToString(), string.Empty));
		}

		// Every state except Start reads SelectedStatueItem.ItemCode, so a selection must be set
		// before switching to them.
		switch (state)
		{
			case State.Start:
				SelectedStatueItem = null;
				StartStateGroup.Active = true;
				BottomCrystallsGroup.Active = true;
				break;
			case State.StatueChosen:
				TimeCounterTitleTextSprite.Text = GlobalConstants.FormTechLabConstants.TimeCounterTotalTimeTitleText;
				NotStartStateGroup.Active = true;
				StatueChosenOrInProcessStateGroup.Active = true;
				BackButton.Active = true;
				BottomCrystallsGroup.Active = true;
				CreateFinishButton.Active = true;
				SetModelToRenderer(SelectedStatueItem.ItemCode);
				break;
			case State.InProcess:
				TimeCounterTitleTextSprite.Text = GlobalConstants.FormTechLabConstants.ResearchTimeEstimateLabelText;
				ButtonActionInfoTextSprite.Text = GlobalConstants.FormTechLabConstants.FinishSculptingText;
				ButtonActionInfoTextSprite.Active = true;
				NotStartStateGroup.Active = true;
				StatueChosenOrInProcessStateGroup.Active = true;
				BottomCrystallsGroup.Active = true;
				ResearchReasonText.Active = true;
				CreateFinishButton.Active = true;
				SetModelToRenderer(SelectedStatueItem.ItemCode);
				break;
			case State.Finished:
				NotStartStateGroup.Active = true;
				FinishedStateGroup.Active = true;
				WindowDownBorderSprite.Active = true;
				SetModelToRenderer(SelectedStatueItem.ItemCode);
				break;
			default:
				break;
		}

		// Crystal counters are refreshed on every state change, whatever the state.
		UpdateCrystallCounters();
	}

	public void UpdateCrystallCounters()
	{
		// Each category passes its fr, sh and cr values from the user info singleton, followed by
		// the booster count.
		CrystalsPanel.UpdateEntityCrystallsCounters(MonoSingleton<UserInfo>.get.entity_fr, MonoSingleton<UserInfo>.get.entity_sh, MonoSingleton<UserInfo>.get.entity_cr);
		CrystalsPanel.UpdateShadowCrystallsCounters(MonoSingleton<UserInfo>.get.shadow_fr, MonoSingleton<UserInfo>.get.shadow_sh, MonoSingleton<UserInfo>.get.shadow_cr);
		CrystalsPanel.UpdateSpiritCrystallsCounters(MonoSingleton<UserInfo>.get.spirit_fr, MonoSingleton<UserInfo>.get.spirit_sh, MonoSingleton<UserInfo>.get.spirit_cr);
		CrystalsPanel.UpdateImpulseCrystallsCounters(MonoSingleton<UserInfo>.get.impulse_fr, MonoSingleton<UserInfo>.get.impulse_sh, MonoSingleton<UserInfo>.get.impulse_cr);

        CrystalsPanel.UpdateBoostCounter(MonoSingleton<UserInfo>.get.statue_booster);
    }

	public StatueType SelectedContentType
	{
		// An unset type defaults to Entity via the setter. The setter always calls ControlContent
		// and the callback, even for the same value.
		get
		{
			if(_selectedContentType == null)
			{
				SelectedContentType = StatueType.Entity;
			}
			return _selectedContentType.Value;
		}
		set
		{
			_selectedContentType = value;
			ControlContent(value);
			if (OnStartStateContentTypeChanged != null)
			{
				OnStartStateContentTypeChanged();
			}
		}
	}

	void StatueItemClicked_PureMessage(object sender)
	{
		// The sender may be a nested widget, so the code walks up to its StatueWidget. A click
		// with no such parent is ignored.
		var statueWidget = FormUtility.FindParentWidgetItem<StatueWidget>(sender as PureWidget);
		if (statueWidget == null)
		{
			return;
		}

		SelectedStatueItem = statueWidget.ScrollItemData as StatueItemData;
		// The state is set before the callback, so the owner already sees StatueChosen and the
		// rendered model.
		FormState = State.StatueChosen;
		if (OnStatueItemClicked != null)
		{
			OnStatueItemClicked (SelectedStatueItem);
		}
	}

	void ContentButtonClicked_PureMessage(object sender)
	{
		// The sender is matched by reference, and any other sender leaves the type unchanged.
		if (sender == EntityButton)
		{
			SelectedContentType = StatueType.Entity;
		}
		else if (sender == ShadowButton)
		{
			SelectedContentType = StatueType.Shadow;
		}
		else if (sender == SpiritButton)
		{
			SelectedContentType = StatueType.Spirit;
		}
		else if (sender == ImpulseButton)
		{
			SelectedContentType = StatueType.Impulse;
		}
	}

	#region ScrollList

	void ControlContent(StatueType type)
	{
		// All four tabs are re-enabled and then only the current one is disabled, so the active
		// tab can't be clicked again.
		EntityButton.Enabled = true;
		ShadowButton.Enabled = true;
		SpiritButton.Enabled = true;
		ImpulseButton.Enabled = true;

		switch (type)
		{
			case StatueType.Entity:
				StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.EnityStatuesReasonText;
				EntityButton.Enabled = false;
				break;
			case StatueType.Shadow:
				StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.ShadowStatuesReasonText;
				ShadowButton.Enabled = false;
				break;
			case StatueType.Spirit:
				StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.SpiritStatuesReasonText;
				SpiritButton.Enabled = false;
				break;
			case StatueType.Impulse:
				StatueReasonTextSprite.Text = GlobalConstants.FormTechLabConstants.ImpulseStatuesReasonText;
				ImpulseButton.Enabled = false;
				break;
			default:
				break;
		}
	}

	void SubscribeToStatueScrollInitialized()
	{
		// Guards against adding the handler twice when UpdateStatueScroll runs again before the
		// list finishes initializing.
		if (_statueScrollInitializedSubscribed)
		{
			return;
		}

		StatueScroll.ScrollInitializedCallback += StatueScrollInitialized;
		_statueScrollInitializedSubscribed = true;
	}

	void UnsubscribeFromStatueScrollInitialized()
	{
		StatueScroll.ScrollInitializedCallback -= StatueScrollInitialized;
		_statueScrollInitializedSubscribed = false;
	}

	void StatueScrollInitialized(object obj)
	{
		// One-shot: the handler detaches itself after the first initialization.
		UnsubscribeFromStatueScrollInitialized();
		HideLoadingMessage();
	}

	public void UpdateStatueScroll(List<StatueItemData> data)
	{
		if (data != null && data.Count > 0)
		{
			// The loading label and subscription come before Refresh, so an initialized event
			// raised during Refresh still hides the label. Null or empty data hides the list and
			// the label instead.
			ShowLoadingMessage();
			SubscribeToStatueScrollInitialized();

			StatueScroll.Active = true;
			StatueScroll.Refresh(data.Cast<IScrollItemData>().ToList());
			// Runs after Refresh with the item count, to decide locking and centering.
			ControlScrollXPosition(data.Count);
		}
		else
		{
			StatueScroll.Active = false;
			HideLoadingMessage();
		}
	}

	public void UpdateStatuePlacedCounters(int count, int max)
	{
		CrystalsPanel.UpdateStatuePlacedCounters (count, max);
	}

	public void ShowLoadingMessage()
	{
		LoadingMessageTextSprite.Text = GlobalConstants.DialogStrings.Loading;
		LoadingMessageTextSprite.Active = true;
	}

	public void HideLoadingMessage()
	{
		LoadingMessageTextSprite.Active = false;
	}

	void SetModelToRenderer(int code)
	{
		// An unknown code leaves the model untouched. The config must provide "asset_version",
		// while "builder_suffix" falls back to an empty string.
		var statueConfigurationItem = LibProcessor.GetConfigItemByCode(code);
		if (statueConfigurationItem != null)
		{
			FormUtility.SetModelToRenderer(Model, code, statueConfigurationItem["asset_version"].ToString(), 
				DictionaryUtils.GetValueOrDefault(statueConfigurationItem, "builder_suffix", string.Empty).ToString());

			if (Model.ObjectToRender != null)
			{
				// Stops any animation on the rendered statue so it is shown still.
				var animation = Model.ObjectToRender.GetComponentInChildren<Animation>();
				if (animation != null)
				{
					animation.Stop();
				}
			}
		}
	}

	void ControlScrollXPosition(int dataElementsCount)
	{
		if (_scrollDefaultPosition == null)
		{
			_scrollDefaultPosition = StatueScroll.Transform.X;
		}

		// A list 600 wide with items 150 wide fits 4, and 600/160 truncates to 3. With 3 items at
		// width 150, the list locks and moves to default X + 300 - 225 = default + 75, centering
		// the row. With 5 items it unlocks and stays at default X.
		_maxUnscrollableElementsCount = (int)(StatueScroll.Transform.Width / StatueScroll.Item.Transform.Width);
		bool scrolled = dataElementsCount > _maxUnscrollableElementsCount;

		StatueScroll.Locked = !scrolled;
		StatueScroll.Transform.X = scrolled ? _scrollDefaultPosition.Value :
			_scrollDefaultPosition.Value + StatueScroll.Transform.Width / 2 - StatueScroll.Item.Transform.Width * dataElementsCount / 2;
	}
	#endregion

	#region State - StatueChosen & InProcess
	/// <summary>
	/// In Start or Finished a click does nothing.
	/// </summary>
	void CreateFinishButtonClicked_PureMessage(object sender)
	{
		// When form state is StatueChosen then button has 'Create' label
		if (FormState == State.StatueChosen)
		{
			if (CreateStatueButtonClicked != null)
			{
				CreateStatueButtonClicked(SelectedStatueItem);
			}
		}
		// When form state is InProcess then button has 'FinishNow' label
		else if (FormState == State.InProcess)
		{
			if (FinishStatueButtonClicked != null)
			{
				FinishStatueButtonClicked();
			}
		}
	}

	public void UpdateStatueBuildingTimeCounter(int value)
	{
		// The value is in seconds and is formatted by FormUtility.
		TimeCounterTextSprite.Text = FormUtility.FormatSecondsWithoutZeros(value);
	}

	/// <summary>
	/// Updates "Finish Now" button and sets UnavailableCreateFinishButtonFontStyle fonts style,
	/// if the player has not enough spice to process the statue instantly.
	/// </summary>
	public void UpdateFinishNowButton(CostValueType value)
	{
		exSpriteFontStyle fontStyle = null;
		// A cost equal to the spice on hand counts as affordable. Only the text style signals
		// unaffordability, because the button's grayscale is always cleared here.
		if (value.Value > MonoSingleton<UserInfo>.get.spice)
		{
			fontStyle = UnavailableCreateFinishButtonFontStyle;
		}
		else
		{
			fontStyle = NormalCreateFinishButtonFontStyle;
		}
		CreateFinishButtonCostCounter.Setup(value, fontStyle);
		CreateFinishButton.SetGrayscalesValueForStates(false);
	}

	/// <summary>
	/// Updates "Create" button. Makes it grayscaled if grayScales param is set to true.
	/// </summary>
	public void UpdateCreateFinishButton(CrystalCost value, bool grayScales = false)
	{
		CreateFinishButtonCostCounter.Setup (value);
		ControlCreateFinishButtonGrayScale (grayScales);
	}

	/// <summary>
	/// Controls create finish button grayscale state.
	/// </summary>
	void ControlCreateFinishButtonGrayScale(bool grayScales)
	{
		// The cost counter may have no active icon, in which case only the font and button are
		// grayed.
		if (CreateFinishButtonCostCounter.ActiveIcon != null)
		{
			CreateFinishButtonCostCounter.ActiveIcon.SetGrayscalesValueForStates(grayScales);
		}
		CreateFinishButtonCostCounter.SetFontStyle(grayScales ? GrayCreateFinishButtonFontStyle : NormalCreateFinishButtonFontStyle);
		CreateFinishButton.SetGrayscalesValueForStates(grayScales);
	}

	public void UpdateInfoText(string value)
	{
		InfoTextSprite.Text = value;
	}
	#endregion

	#region State - Finished
	public PureLORLEBEXLabelWidget DeployStatueButtonText;
	public PureButton DeployStatueButton;
	public PureLORLEBEXLabelWidget ReclaimStatueButtonText;
	public PureButton ReclaimStatueButton;

	public PureLORLEBEXLabelWidget DeployToGetBonusText;
	public PureLORLEBEXLabelWidget ReclaimToReceiveBonusText;

	public PureLORLEBEXLabelWidget DeployToGetBonusCounterText;
	public IconValueCostCounter ReclaimToReceiveCounter;

	void DeployStatueButtonClicked_PureMessage(object sender)
	{
		if (DeployStatueButtonClicked != null)
		{
			DeployStatueButtonClicked();
		}
	}

	void ReclaimStatueButtonClicked_PureMessage(object sender)
	{
		if (ReclaimStatueButtonClicked != null)
		{
			ReclaimStatueButtonClicked();
		}
	}

	public void UpdateDeployToGetBonusCounter(string description)
	{
		// Uses TextWithColor rather than Text, so the description is assigned as-is through that
		// property.
		DeployToGetBonusCounterText.TextWithColor = description;
	}

	public void UpdateReclaimToReceiveBonusCounter(CrystalCost value)
	{
		// The reclaim reward is laid out anchored middle-left.
		ReclaimToReceiveCounter.Setup (TextAnchor.MiddleLeft, value);
	}

	public PureLORLEBEXLabelWidget ErrorTextSprite;

	public void UpdateErrorTextCounter(string text)
	{
		ErrorTextSprite.Text = text;
	}

	public exSpriteFontStyle NormalStateButtonStyle;
	public exSpriteFontStyle DisableStateButtonStyle;

	/// <summary>
	/// Deploy is only grayscaled and restyled, with Enabled left as is. Reclaim below changes
	/// Enabled itself.
	/// </summary>
	public void SetEnableToDeployButton(bool enabled)
	{
		DeployStatueButton.SetGrayscalesValueForStates(!enabled);
		DeployStatueButtonText.FontStyle = enabled ? NormalStateButtonStyle : DisableStateButtonStyle;
	}

	public void SetEnableToReclaimButton(bool enabled)
	{
		ReclaimStatueButton.Enabled = enabled;
		ReclaimStatueButtonText.FontStyle = enabled ? NormalStateButtonStyle : DisableStateButtonStyle;
	}
	#endregion 

	#region State InProcess

	public PureRenderer3DSetup Model;

	public PureLORLEBEXLabelWidget TimeCounterTitleTextSprite;
	public PureLORLEBEXLabelWidget TimeCounterTextSprite;
	public PureLORLEBEXLabelWidget ButtonActionInfoTextSprite;
	public PureLORLEBEXLabelWidget InfoTextSprite;
	public PureLORLEBEXLabelWidget ResearchReasonText;
	public PureButton CreateFinishButton;
	public IconValueCostCounter CreateFinishButtonCostCounter;
	public exSpriteFontStyle NormalCreateFinishButtonFontStyle;
	public exSpriteFontStyle UnavailableCreateFinishButtonFontStyle;
	public exSpriteFontStyle GrayCreateFinishButtonFontStyle;
	#endregion
}
