/*
 * Drives a squad info window that switches among three panels: a member list, a read-only
 * description, and an edit panel for description, badge, squad type and minimum fame. The Mode
 * property decides which panels are allowed, and ContentType picks the visible one. Setting Mode
 * corrects the content type, and a content type the mode forbids is refused. UpdateSquadInfoData
 * copies one SyncData.SquadInfo into every label, badge and the members scroll list, and keeps
 * that object for join and save. Button handlers either change local edit state or raise one of
 * the UIAction callbacks for the owning code to act on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class UIFormSquadInfo : UIForm
{
	/// <summary>
	/// Amount each fame arrow button moves the minimum fame; the fame handlers pass the same 100 as
	/// a literal.
	/// </summary>
	private const int INCREMENT_STEP = 100;
	/// <summary>
	/// Upper end of the minimum-fame range; ChangeMinFame clamps to 0..4000 and wraps around at
	/// both ends.
	/// </summary>
	private const int MAX_FAME = 4000;

	public UIBadgeWidget BadgeView;
	public UIBadgeWidget BadgeDescriptionView;
	public UIBadgeWidget BadgeEdit;
	public GameObject SquadLevelGroup;
	public FxText SquadLevelCounter;
	public string SquadInfoGroupId;
	public string SquadDescriptionGroupId;
	public string SquadDescriptionEditGroupId;
	public GameObject SquadInfoPlate;
	public FxText FormTitleSprite;
	public FxText SquadLevelSpriteLabel;
	public FxText MembersSpriteLabel;
	public FxText RequiredFameSpriteLabel;
	public FxText TypeSpriteLabel;
	public FxText DescriptionSquadTypeSpriteLabel;
	public FxText DescriptionRequiredFameSpriteLabel;
	public FxText DescriptionSquadTypeCounter;
	public FxText DescriptionRequiredFameCounter;
	public FxText SquadDescriptionLbl;
	public FxText SquadNameSpriteCounter;
	public FxText SquadLevelCircleCounter;
	public FxText SquadLevelSpriteCounter;
	public FxText MembersSpriteCounter;
	public FxText RequiredFameSpriteCounter;
	public FxText FameSpriteCounter;
	public FxText TypeSpriteCounter;
	public FX_Btn JoinButton;
	public FX_Btn BackButton;
	public FxText LoadingSprite;
	public FxText EditSquadNameTextSprite;
	public FxText EditSquadNameLabelTextSprite;

	[InputFieldFilter("filter_squad_description")]
	public FxTextInput EditSquadDescriptionInputText;

	public FxText EditSquadDescriptionLabelTextSprite;
	public FxText EditSquadBadgeLabelTextSprite;
	public FxText EditSquadTypeLabelTextSprite;
	public FxText EditSquadMinFameLabelTextSprite;
	public GameObject MainCellBackgrond;
	public FXBtnStyle JoinButtonEnabledStyle;
	public FXBtnStyle JoinButtonDisabledStyle;

	public GameObject AddSquadToFavouriteBtn;
	public GameObject RemoveSquadFromFavouriteBtn;
	public GameObject FavoriteSquadsButtonsContainer;

	public GameObject AddSquadToFavouriteBtn_Desc;
	public GameObject RemoveSquadFromFavouriteBtn_Desc;
	public GameObject FavoriteSquadsButtonsContainer_Desc;

	[NonSerialized]
	public UIForm.UIAction OnCloseCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnVisitCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnBackCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnSquadInfoCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnJoinSquadCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnSaveSquadEditChangesCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnNotEnglishSymbolsEntered = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnAddSquadToFavouriteCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnRemoveSquadFromFavouriteCallback = new UIForm.UIAction();

	[NonSerialized]
	public int KeyboardMaxTextWidthSquadDescription = 348;

	/// <summary>
	/// Uid of the member whose row was last clicked, or empty when none; MenuItemClicked sends it
	/// with the visit callback.
	/// </summary>
	private string _selectedSquadMemberUid = string.Empty;
	public string SquadLevelGroupId;
	public FX_Btn SaveChangesButton;
	private UIFormSquadInfo.ContentType _currentContentType;
	private UIFormSquadInfo.Mode _currentMode;
	public UITypedItemWidget.WidgetUsingType SquadInfoScrollWidgetUsingType;
	public UITypedItemWidget.WidgetVisualType SquadInfoScrollWidgetVisualType;
	private List<IScrollItemData> _squadMembersScrollItemData;
	public UIScrollList SquadMembersScrollList;
	private SyncData.SquadInfo _squadInfoData;
	public UIButtonsMenu SquadItemMenu;
	private bool _subscribedToMessageInputEvents;
	private bool _subscribedToSquadMembersScrollList;
	private UITypedItemWidget _selectedSquadItemWidget;
	/// <summary>
	/// Offset of the edit badge from the squad's own badge, counted by the next/previous badge
	/// buttons; UpdateSquadInfoData resets it to 0.
	/// </summary>
	private int _badgeIndex;

	[HideInInspector]
	public SquadType SquadType;

	public FxText SquadTypeSprite;

	[HideInInspector]
	public int SquadMinFame;

	public FxText SquadMinFameSprite;

	public void UpdateBadge(SyncData.SquadInfo data)
	{
		// While the edit panel is showing in edit mode, only the editable badge follows the data.
		// Otherwise both view badges and the level counter update.
		if (this.CurrentMode == UIFormSquadInfo.Mode.EditDescription && this.CurrentContentType == UIFormSquadInfo.ContentType.DescriptionEdit)
		{
			this.BadgeEdit.InitWithBadge(data.badge);
		}
		else
		{
			this.BadgeView.InitWithBadge(data.badge);
			this.BadgeDescriptionView.InitWithBadge(data.badge);
			this.SquadLevelGroup.SetActive(ConfigConstants.show_squads_level == 1);
			this.SquadLevelCounter.text = data.lvl.ToString();
		}
	}

	public string GetSquadName()
	{
		return this.EditSquadNameTextSprite.text;
	}

	public string GetSquadDescription()
	{
		return this.EditSquadDescriptionInputText.Message;
	}

	public UIFormSquadInfo.ContentType CurrentContentType
	{
		get
		{
			return this._currentContentType;
		}
		set
		{
			// A value the current mode does not allow is dropped silently and the panels stay as
			// they were.
			if (!this.CanChangeContentByModeFilter(value))
			{
				return;
			}
			// SetupContent runs before the field is stored, so code it calls still reads the
			// previous content type.
			this.SetupContent(value);
			this._currentContentType = value;
		}
	}

	public UIFormSquadInfo.Mode CurrentMode
	{
		get
		{
			return this._currentMode;
		}
		set
		{
			// The mode is stored first so that the content type set by the correction below passes
			// the mode filter.
			this._currentMode = value;
			this.CheckContentTypeByCurrentMode(this._currentMode);
		}
	}

	/// <summary>
	/// Members is allowed only in View, Description in View or ViewDescription, and DescriptionEdit
	/// only in EditDescription; any other pairing returns false.
	/// </summary>
	private bool CanChangeContentByModeFilter(UIFormSquadInfo.ContentType newValue)
	{
		UIFormSquadInfo.ContentType contentType = newValue;
		if (contentType != UIFormSquadInfo.ContentType.Members)
		{
			if (contentType != UIFormSquadInfo.ContentType.Description)
			{
				if (contentType == UIFormSquadInfo.ContentType.DescriptionEdit)
				{
					if (this.CurrentMode == UIFormSquadInfo.Mode.EditDescription)
					{
						return true;
					}
				}
			}
			else if (this.CurrentMode == UIFormSquadInfo.Mode.View || this.CurrentMode == UIFormSquadInfo.Mode.ViewDescription)
			{
				return true;
			}
		}
		else if (this.CurrentMode == UIFormSquadInfo.Mode.View)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moves the content type into a panel the new mode allows. For example, switching to View
	/// while DescriptionEdit shows falls back to Members, while a Description panel already open in
	/// View is kept.
	/// </summary>
	private void CheckContentTypeByCurrentMode(UIFormSquadInfo.Mode mode)
	{
		UIFormSquadInfo.Mode mode2 = mode;
		if (mode2 != UIFormSquadInfo.Mode.View)
		{
			if (mode2 != UIFormSquadInfo.Mode.ViewDescription)
			{
				if (mode2 == UIFormSquadInfo.Mode.EditDescription)
				{
					if (this.CurrentContentType != UIFormSquadInfo.ContentType.DescriptionEdit)
					{
						this.CurrentContentType = UIFormSquadInfo.ContentType.DescriptionEdit;
					}
				}
			}
			else if (this.CurrentContentType != UIFormSquadInfo.ContentType.Description)
			{
				this.CurrentContentType = UIFormSquadInfo.ContentType.Description;
			}
		}
		else if (this.CurrentContentType == UIFormSquadInfo.ContentType.DescriptionEdit)
		{
			this.CurrentContentType = UIFormSquadInfo.ContentType.Members;
		}
	}

	public List<IScrollItemData> SquadMembersScrollItemData
	{
		get
		{
			return this._squadMembersScrollItemData;
		}
	}

	protected override void OnEnable()
	{
		// Labels are localized and any open menu and description input are closed each time the
		// form becomes active.
		base.OnEnable();
		this.LocalizeLocalizableSpritesTexts();
		this.HideButtonsMenu(true);
		this.StopInputControlPrompt();
		// The subscribe helpers check a flag, so calling them again here and in
		// UpdateScrollSquadMembers never adds a handler twice.
		this.SubscribeToMessageInputEvents();
		this.SubscribeToSquadMembersScrollList();
		// Sets up the input filter named by the InputFieldFilter attribute on the description
		// field.
		InputFieldFilter.InitializeFilter(typeof(UIFormSquadInfo), this);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Unsubscribing clears the flags so the next OnEnable attaches the handlers again.
		this.UnsubscribeFromMessageInputEvents();
		this.UnsubscribeFromSquadMembersScrollList();
	}

	private void ControlSquadLevelGroupVisibility()
	{
		if (ConfigConstants.show_squads_level == 1)
		{
			base.EnableLogicalGroup(this.SquadLevelGroupId);
		}
		else
		{
			base.DisableLogicalGroup(this.SquadLevelGroupId);
		}
	}

	private void HideButtonsMenu(bool animation = true)
	{
		if (this.SquadItemMenu == null)
		{
			return;
		}
		// Hides the member action menu, animated by default; skipped when no menu is assigned.
		this.SquadItemMenu.Hide(animation);
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		this.SquadMembersScrollList.gameObject.SetActive(true);
	}

	private void StopInputControlPrompt()
	{
		// Ends any active typing in the description field and turns off its prompt text; the edit
		// buttons call this before changing other settings.
		this.EditSquadDescriptionInputText.BreakInput(true);
		this.EditSquadDescriptionInputText.ControlPromptText(false);
	}

	private void SubscribeToMessageInputEvents()
	{
		if (this._subscribedToMessageInputEvents)
		{
			return;
		}
		this.EditSquadDescriptionInputText.OnNotEnglishSymbolsEnteredEvent += this.NotEnglishSymbolsEnteredHandler;
		this.EditSquadDescriptionInputText.InputOwnerTextControlEvent += this.ControlChatMessageMaxSymbolsCount;
		this._subscribedToMessageInputEvents = true;
	}

	private void UnsubscribeFromMessageInputEvents()
	{
		this.EditSquadDescriptionInputText.OnNotEnglishSymbolsEnteredEvent -= this.NotEnglishSymbolsEnteredHandler;
		this.EditSquadDescriptionInputText.InputOwnerTextControlEvent -= this.ControlChatMessageMaxSymbolsCount;
		this._subscribedToMessageInputEvents = false;
	}

	private void SubscribeToSquadMembersScrollList()
	{
		if (this._subscribedToSquadMembersScrollList)
		{
			return;
		}
		this.SquadMembersScrollList.ScrollMoved += this.ScrollMovedHandler;
		this.SquadMembersScrollList.MouseWheelHappend += this.MouseWheelHappendHandler;
		this.SquadMembersScrollList.ScrollPopulated += this.MembersPopulated;
		this._subscribedToSquadMembersScrollList = true;
	}

	private void UnsubscribeFromSquadMembersScrollList()
	{
		this.SquadMembersScrollList.ScrollMoved -= this.ScrollMovedHandler;
		this.SquadMembersScrollList.MouseWheelHappend -= this.MouseWheelHappendHandler;
		this.SquadMembersScrollList.ScrollPopulated -= this.MembersPopulated;
		this._subscribedToSquadMembersScrollList = false;
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		this.SquadLevelSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadLevelLable;
		this.MembersSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers;
		this.RequiredFameSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
		this.TypeSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
		this.JoinButton.FxTextProp.text = GlobalConstants.FormSquadControlConstants.SquadInfoJoinButton;
		this.BackButton.FxTextProp.text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton;
		this.DescriptionSquadTypeSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
		this.DescriptionRequiredFameSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
		this.EditSquadNameLabelTextSprite.text = GlobalConstants.FormSquadControlConstants.SquadNameLable;
		this.EditSquadDescriptionLabelTextSprite.text = GlobalConstants.FormSquadControlConstants.SquadDescriptionLable;
		this.EditSquadBadgeLabelTextSprite.text = GlobalConstants.FormSquadControlConstants.BadgeLable;
		this.EditSquadTypeLabelTextSprite.text = GlobalConstants.FormSquadControlConstants.SquadTypeLable;
		this.EditSquadMinFameLabelTextSprite.text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
		this.SaveChangesButton.FxTextProp.text = GlobalConstants.FormBaseEditorConstants.SaveButtonTextText;
		// The default prompt is set only when the prompt text is present and still empty, so a
		// prompt set in the scene is kept.
		if (this.EditSquadDescriptionInputText.PromptText != null && string.IsNullOrEmpty(this.EditSquadDescriptionInputText.PromptText.text))
		{
			this.EditSquadDescriptionInputText.PromptText.text = GlobalConstants.FormSearchJoinCreateSquadConstants.ClickToTypeDescription;
		}
		this.LoadingSprite.text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
		this.SquadTypeSprite.text = L10N.GetLocalizedEnumTypeValueSquadType(this.SquadType);
	}

	/// <summary>
	/// Raised when the members list finishes filling. It shows the info plate again and hides the
	/// loading text that UpdateScrollSquadMembers turned on.
	/// </summary>
	private void MembersPopulated(object obj)
	{
		this.SquadInfoPlate.SetActive(true);
		this.LoadingSprite.gameObject.SetActive(false);
		this.SquadMembersScrollList.gameObject.SetActive(this.SquadMembersScrollItemData != null);
	}

	/// <summary>
	/// Filters text typed into the description. Any run of two or more whitespace characters
	/// becomes one space, then the text is cut to the configured maximum length. For example, "a
	/// b" becomes "a b".
	/// </summary>
	private string ControlChatMessageMaxSymbolsCount(FxTextInput sender, string val)
	{
		val = Regex.Replace(val, "\\s{2,}", " ");
		if (val.Length > ConfigConstants.squad_description_max_chars)
		{
			val = val.Substring(0, ConfigConstants.squad_description_max_chars);
		}
		return val;
	}

	/// <summary>
	/// Hides every group, then enables only the group for the requested panel and sets the title to
	/// the squad name, or the generic title when no data or name is present. Any member selection
	/// and menu are cleared at the end.
	/// </summary>
	private void SetupContent(UIFormSquadInfo.ContentType type)
	{
		this.HideAllContentTypeGroups();
		this.FormTitleSprite.text = string.Empty;
		UIFormSquadInfo.ContentType contentType = type;
		if (contentType != UIFormSquadInfo.ContentType.Members)
		{
			if (contentType != UIFormSquadInfo.ContentType.Description)
			{
				if (contentType == UIFormSquadInfo.ContentType.DescriptionEdit)
				{
					base.EnableLogicalGroup(this.SquadDescriptionEditGroupId);
					this.FormTitleSprite.text = ((this._squadInfoData == null || string.IsNullOrEmpty(this._squadInfoData.name)) ? GlobalConstants.FormSquadControlConstants.ViewSquadTitle : this._squadInfoData.name);
				}
			}
			else
			{
				base.EnableLogicalGroup(this.SquadDescriptionGroupId);
				this.FormTitleSprite.text = ((this._squadInfoData == null || string.IsNullOrEmpty(this._squadInfoData.name)) ? GlobalConstants.FormSquadControlConstants.ViewSquadTitle : this._squadInfoData.name);
			}
		}
		else
		{
			// The Members panel turns the main cell background back off after
			// HideAllContentTypeGroups switched it on.
			this.MainCellBackgrond.SetActive(false);
			base.EnableLogicalGroup(this.SquadInfoGroupId);
			this.ControlSquadLevelGroupVisibility();
			this.FormTitleSprite.text = ((this._squadInfoData == null || string.IsNullOrEmpty(this._squadInfoData.name)) ? GlobalConstants.FormSquadControlConstants.ViewSquadTitle : this._squadInfoData.name);
		}
		this.HideMenuAndUnselectLastSelectedSquadItem(true);
	}

	private void ScrollMovedHandler(UIScrollList obj)
	{
		// Only a drag by the user closes the member menu, not scroll movement from other causes.
		if (obj.Dragging)
		{
			this.HideMenuAndUnselectLastSelectedSquadItem(true);
		}
	}

	private void MouseWheelHappendHandler(UIScrollList obj)
	{
		this.HideMenuAndUnselectLastSelectedSquadItem(true);
	}

	private void HideMenuAndUnselectLastSelectedSquadItem(bool animation = true)
	{
		this.HideButtonsMenu(animation);
		this.RemoveLastSelectedSquadItemSelection();
		// The uid is cleared as well, so the next click on the same row selects it again instead
		// of toggling it off.
		this._selectedSquadMemberUid = string.Empty;
	}

	private void NotEnglishSymbolsEnteredHandler(FxTextInput sender)
	{
		this.InvokeUIAction(this.OnNotEnglishSymbolsEntered, null, false);
	}

	public void HideAllContentTypeGroups()
	{
		// Resets all panels: background shown, every logical group and the back button hidden,
		// before one panel is turned on again.
		this.MainCellBackgrond.SetActive(true);
		this.DisableAllLogicalGroups();
		this.BackButton.gameObject.SetActive(false);
	}

	public void ShowLoadingMessage()
	{
		this.LoadingSprite.gameObject.SetActive(true);
	}

	public void UpdateSquadInfoData(SyncData.SquadInfo data)
	{
		// Null data is ignored, and the previous contents stay on screen.
		if (data == null)
		{
			return;
		}
		// The loading text is shown only when the members panel is visible; MembersPopulated hides
		// it once the list is filled.
		this.LoadingSprite.gameObject.SetActive(this.CurrentContentType == UIFormSquadInfo.ContentType.Members);
		// Badge browsing restarts from the squad's own badge whenever new data arrives.
		this._badgeIndex = 0;
		this._squadInfoData = data;
		this.FormTitleSprite.text = data.name;
		this.SquadNameSpriteCounter.text = data.name;
		this.EditSquadNameTextSprite.text = data.name;
		string text = data.lvl.ToString();
		this.SquadLevelCircleCounter.text = text;
		this.SquadLevelSpriteCounter.text = text;
		this.MembersSpriteCounter.text = string.Format("{0}/{1}", TextHelper.ToDigitNumber(data.members_count), TextHelper.ToDigitNumber(ConfigConstants.squad_max_members));
		this.FameSpriteCounter.text = TextHelper.ToDigitNumber(data.total_fame);
		this.RequiredFameSpriteCounter.text = TextHelper.ToDigitNumber(data.min_fame);
		this.SquadType = (SquadType)data.type;
		this.TypeSpriteCounter.text = L10N.GetLocalizedEnumTypeValueSquadType(this.SquadType);
		this.SquadTypeSprite.text = this.TypeSpriteCounter.text;
		// UpdateBadge runs after SquadType is set and reads the current mode and content type to
		// pick which badge widgets to update.
		this.UpdateBadge(data);
		this.DescriptionRequiredFameCounter.text = this.RequiredFameSpriteCounter.text;
		this.DescriptionSquadTypeCounter.text = this.TypeSpriteCounter.text;
		this.EditSquadDescriptionInputText.Message = data.description;
		this.SquadMinFame = data.min_fame;
		this.SquadMinFameSprite.text = this.RequiredFameSpriteCounter.text;
		this.SquadDescriptionLbl.text = data.description;
		this.SetupFavoriteButtons(data);
		// The member list is refreshed last, after every label has its value.
		this.RefreshScrollSquadMembers(data);
	}

	public void SetupFavoriteButtons(SyncData.SquadInfo data)
	{
		// Both containers show only when the config flag equals 1; inside them exactly one of the
		// add and remove buttons is active, based on is_favorite.
		this.FavoriteSquadsButtonsContainer.SetActive(ConfigConstants.enable_favorite_squads == 1);
		this.AddSquadToFavouriteBtn.SetActive(!data.is_favorite);
		this.RemoveSquadFromFavouriteBtn.SetActive(data.is_favorite);
		this.FavoriteSquadsButtonsContainer_Desc.SetActive(ConfigConstants.enable_favorite_squads == 1);
		this.AddSquadToFavouriteBtn_Desc.SetActive(!data.is_favorite);
		this.RemoveSquadFromFavouriteBtn_Desc.SetActive(data.is_favorite);
	}

	private void RefreshScrollSquadMembers(SyncData.SquadInfo data)
	{
		// The list object is toggled on whether members exist, even when another panel is visible;
		// the rows themselves are only rebuilt for the Members panel.
		this.SquadMembersScrollList.gameObject.SetActive(data.members != null);
		if (this.CurrentContentType != UIFormSquadInfo.ContentType.Members)
		{
			return;
		}
		this.SetTypesForSquadInfoScrollWidget(data);
		if (data.members != null)
		{
			// The members are copied into a new list of IScrollItemData, which the scroll list and
			// the SquadMembersScrollItemData property expose.
			this._squadMembersScrollItemData = data.members.Cast<IScrollItemData>().ToList<IScrollItemData>();
			this.UpdateScrollSquadMembers();
		}
	}

	private void UpdateScrollSquadMembers()
	{
		if (this.CurrentContentType != UIFormSquadInfo.ContentType.Members)
		{
			return;
		}
		this.SubscribeToSquadMembersScrollList();
		// The info plate is hidden and the loading text is shown until ScrollPopulated calls
		// MembersPopulated.
		this.SquadInfoPlate.SetActive(false);
		this.LoadingSprite.gameObject.SetActive(true);
		this.SquadMembersScrollList.Refresh(this.SquadMembersScrollItemData);
	}

	private void SetTypesForSquadInfoScrollWidget(SyncData.SquadInfo data)
	{
		if (data.members == null)
		{
			return;
		}
		foreach (SyncData.SquadMember squadMember in data.members)
		{
			// Each member row is marked selected only when its uid matches the local user's
			// identifier, and it gets a back-reference to the squad and the widget types set on
			// this form.
			squadMember.selected = (squadMember.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier);
			squadMember.squad = data;
			squadMember.widget_using_type = (int)this.SquadInfoScrollWidgetUsingType;
			squadMember.widget_visual_type = (int)this.SquadInfoScrollWidgetVisualType;
		}
	}

	private void RemoveLastSelectedSquadItemSelection()
	{
		if (this._selectedSquadItemWidget != null)
		{
			this._selectedSquadItemWidget.Selected = false;
			this._selectedSquadItemWidget = null;
		}
	}

	private void TypedItemClicked(object sender)
	{
		// Any earlier highlight is cleared first, so at most one row is highlighted at a time.
		this.RemoveLastSelectedSquadItemSelection();
		UITypedItemWidget uitypedItemWidget = FormUtility.FindParentObject<UITypedItemWidget>(sender as Behaviour);
		if (uitypedItemWidget == null)
		{
			return;
		}
		if (uitypedItemWidget == null || uitypedItemWidget.SquadMemberInfo == null)
		{
			return;
		}
		// Clicking the row that is already selected toggles it off and hides the menu.
		if (this._selectedSquadMemberUid == uitypedItemWidget.SquadMemberInfo.uid)
		{
			this._selectedSquadMemberUid = string.Empty;
			this.HideButtonsMenu(true);
			return;
		}
		this.HideButtonsMenu(false);
		this._selectedSquadMemberUid = uitypedItemWidget.SquadMemberInfo.uid;
		// The local user's own row records the uid but gets no highlight and no menu.
		if (this._selectedSquadMemberUid == MonoSingleton<UserInfo>.get.uniqueIdentifier)
		{
			return;
		}
		this._selectedSquadItemWidget = uitypedItemWidget;
		this._selectedSquadItemWidget.Selected = true;
		if (this.SquadItemMenu != null)
		{
			// The menu offers only the visit action and is aligned to the clicked row inside the
			// scroll list.
			this.SquadItemMenu.SetupButtonsWithAutoAlignment(uitypedItemWidget.rectTransform, this.SquadMembersScrollList, new string[]
			{
				GlobalConstants.FormSquadControlConstants.Visit
			});
			this.SquadItemMenu.Show();
		}
	}

	public void MenuItemClicked(object sender)
	{
		this.HideButtonsMenu(false);
		this.RemoveLastSelectedSquadItemSelection();
		// The uid is passed to the visit callback before it is cleared below.
		this.InvokeUIAction(this.OnVisitCallback, new UIEventArgsWithObj(this, this._selectedSquadMemberUid), false);
		this._selectedSquadMemberUid = string.Empty;
	}

	public void CloseButtonClicked()
	{
		this.InvokeUIAction(this.OnCloseCallback, null, false);
	}

	public void InfoButtonClicked()
	{
		this.CurrentContentType = UIFormSquadInfo.ContentType.Description;
		// The back button is shown only after the switch to Description; SetupContent hides it
		// while changing panels.
		this.BackButton.gameObject.SetActive(true);
	}

	public void JoinButtonClicked()
	{
		this.InvokeUIAction(this.OnJoinSquadCallback, new UIEventArgsWithObj(this, this._squadInfoData), false);
	}

	public void SaveSquadEditChangesClicked()
	{
		this.StopInputControlPrompt();
		// Edits are written into the stored squad data object itself, with the description
		// trimmed, and that same object is handed to the save callback.
		this._squadInfoData.description = this.EditSquadDescriptionInputText.Message.Trim();
		this._squadInfoData.type = (int)this.SquadType;
		this._squadInfoData.min_fame = this.SquadMinFame;
		this.InvokeUIAction(this.OnSaveSquadEditChangesCallback, new UIEventArgsWithObj(this, this._squadInfoData), false);
	}

	public void BackButtonClicked()
	{
		// In the description modes Back always leaves the form through the callback. In View mode
		// it first returns from Description to Members, and only from Members raises the callback.
		if (this.CurrentMode == UIFormSquadInfo.Mode.EditDescription || this.CurrentMode == UIFormSquadInfo.Mode.ViewDescription)
		{
			this.InvokeUIAction(this.OnBackCallback, null, false);
			return;
		}
		if (this.CurrentContentType == UIFormSquadInfo.ContentType.Description)
		{
			this.CurrentContentType = UIFormSquadInfo.ContentType.Members;
		}
		else
		{
			this.InvokeUIAction(this.OnBackCallback, null, false);
		}
	}

	private void OnSquadDescriptionTriggerClicked()
	{
		MapView.PlaySound2D("gui", "text_output");
		// The trigger toggles editing: it stops input while typing is active, otherwise it starts
		// it.
		if (this.EditSquadDescriptionInputText.GetInputState() == InputState.Active)
		{
			this.EditSquadDescriptionInputText.BreakInput(true);
		}
		else
		{
			this.EditSquadDescriptionInputText.BeginInput();
		}
	}

	public void NextBadgeClicked()
	{
		this.StopInputControlPrompt();
		// When the offset comes back to 0, the generator seed is adjusted and the squad's own
		// badge is shown instead of a generated one. For example, moving from -1 to 0 shows the
		// stored badge.
		this._badgeIndex++;
		if (this._badgeIndex == 0)
		{
			BadgeGenerator.Instance().IncrementSeed();
			this.BadgeEdit.InitWithBadge(this._squadInfoData.badge);
		}
		else
		{
			this.BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetNextBadge());
		}
	}

	public void AddSquadToFavouriteClicked()
	{
		this.InvokeUIAction(this.OnAddSquadToFavouriteCallback, null, false);
	}

	public void RemoveSquadFromFavouriteClicked()
	{
		this.InvokeUIAction(this.OnRemoveSquadFromFavouriteCallback, null, false);
	}

	public void PreviousBadgeClicked()
	{
		this.StopInputControlPrompt();
		// Mirrors NextBadgeClicked: at offset 0 the seed is decremented and the stored badge is
		// shown, otherwise the generator's previous badge is used.
		this._badgeIndex--;
		if (this._badgeIndex == 0)
		{
			BadgeGenerator.Instance().DecrementSeed();
			this.BadgeEdit.InitWithBadge(this._squadInfoData.badge);
		}
		else
		{
			this.BadgeEdit.InitWithBadge(BadgeGenerator.Instance().GetPreviousBadge());
		}
	}

	public void NextSquadTypeClicked()
	{
		this.StopInputControlPrompt();
		this.ChangeType(1);
	}

	public void PreviousSquadTypeClicked()
	{
		this.StopInputControlPrompt();
		this.ChangeType(-1);
	}

	/// <summary>
	/// Finds the current type's name among the enum names and steps to the next or previous one,
	/// wrapping around. With three names, index 2 plus 1 gives 3 % 3 = 0, and index 0 moving back
	/// gives 2. The label is updated in the same step.
	/// </summary>
	private void ChangeType(int direction)
	{
		string[] names = Enum.GetNames(typeof(SquadType));
		int num = 0;
		while (num < names.Length)
		{
			if (this.SquadType.ToString() != names[num])
			{
				num++;
			}
			else
			{
				// Moving back from index 0 is handled separately, because (0 - 1) % length would
				// give -1.
				int num2 = (direction > 0 || num > 0) ? ((num + direction) % names.Length) : (names.Length - 1);
				this.SquadType = (SquadType)((int)Enum.Parse(typeof(SquadType), names[num2]));
				this.SquadTypeSprite.text = L10N.GetLocalizedEnumTypeValueSquadType(this.SquadType);
				break;
			}
		}
	}

	public void NextFamePointsClicked()
	{
		this.StopInputControlPrompt();
		this.ChangeMinFame(100);
	}

	public void PreviousFamePointsClicked()
	{
		this.StopInputControlPrompt();
		this.ChangeMinFame(-100);
	}

	/// <summary>
	/// Adds the change, clamps to 0..4000, and wraps at the ends. At 4000, a further +100 gives 0,
	/// and at 0, a further -100 gives 4000. From 3950, +100 stops at 4000 and only wraps on the
	/// next press.
	/// </summary>
	public void ChangeMinFame(int change)
	{
		bool flag = this.SquadMinFame == 4000;
		bool flag2 = this.SquadMinFame == 0;
		this.SquadMinFame = Mathf.Clamp(this.SquadMinFame + change, 0, 4000);
		if (this.SquadMinFame == 4000 && flag)
		{
			this.SquadMinFame = 0;
		}
		else if (this.SquadMinFame == 0)
		{
			if (flag2)
			{
				this.SquadMinFame = 4000;
			}
		}
		this.SquadMinFameSprite.text = TextHelper.ToDigitNumber(this.SquadMinFame);
	}

	public void SetJoinButtonEnabled(bool enabled)
	{
		// Both the style and interactable change together, so a disabled button looks disabled and
		// ignores clicks.
		this.JoinButton.Style = ((!enabled) ? this.JoinButtonDisabledStyle : this.JoinButtonEnabledStyle);
		this.JoinButton.interactable = enabled;
	}

	public void DisableScroll()
	{
		this.LoadingSprite.gameObject.SetActive(true);
		this.SquadMembersScrollList.gameObject.SetActive(false);
	}

	/// <summary>
	/// Which panel is visible; CanChangeContentByModeFilter decides which values a mode permits.
	/// </summary>
	public enum ContentType
	{
		Members,
		Description,
		DescriptionEdit
	}

	/// <summary>
	/// Which panels are allowed; setting CurrentMode moves the content type into an allowed one.
	/// </summary>
	public enum Mode
	{
		View,
		ViewDescription,
		EditDescription
	}
}
