/*
 * Displays one row of a scrolling list in three forms: a squad member, a squad, or a top-players
 * entry. Refresh picks the form from the runtime type of the data and runs the matching refresh
 * method. Each refresh method first calls CheckGroupsActivityReset. When the usage or visual type
 * changes, that call clears the cached values and runs a reflection pass over this class's fields.
 * The pass applies per-object layout overrides from TransformChangableWidgetsSettingsList, then
 * switches each object on or off from its Invisibile attributes. After that, the refresh methods
 * fill labels through Update helpers, which skip a write when the value matches the last one
 * shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;

[Serializable]
public class UITypedItemWidget : UIScrollItem
{
	#region Attribute Util

	/// <summary>
	/// Set only by ControlWidgetTypes, which never picks None. Because _previousType starts as
	/// None, the first Refresh always clears the cached values.
	/// </summary>
	public enum WidgetType
	{
		None,
			SquadMember,
			Squad,
			PlayersTop
	}

	/// <summary>
	/// Arrives as an int in the data's widget_using_type and is cast in CheckGroupsActivityReset.
	/// Invisibile attributes on the fields below list the values for which each element is hidden.
	/// </summary>
	public enum WidgetUsingType
	{
		PlayersTopInsideOneSquad,
		PlayersTopAllSquads,
		SquadsTop,
		SquadInfo,
		Separator,
		SquadInfoWithOptionalButton
	}

	/// <summary>
	/// Arrives as an int in widget_visual_type. Together with the usage type it selects both
	/// visibility and TransformSettings overrides.
	/// </summary>
	public enum WidgetVisualType
	{
		ShortA,
		ShortB,
		Long
	}

	/// <summary>
	/// Marks fields whose active state the reflection pass leaves alone; the refresh methods toggle
	/// these objects themselves. Their transform overrides are still applied.
	/// </summary>
	public class ManualActiveSet : Attribute
	{
	}

	/// <summary>
	/// Lists usage and/or visual types for which the marked field's object is deactivated during
	/// the layout pass. The constructor used fixes FilterType, and
	/// ControlWidgetVisibilityByAttributes reads FilterType to choose which IsInvisible overload to
	/// call.
	/// </summary>
	public class Invisibile : Attribute
	{
		public enum InvisibleFilterType
		{
			Using,
			Visual,
			Both
		}

		public InvisibleFilterType FilterType;
		public List<WidgetUsingType> InvisibleUsingTypeFilter;
		public List<WidgetVisualType> InvisibleVisualTypeFilter;

		public Invisibile(params WidgetUsingType[] invisible)
		{
			FilterType = InvisibleFilterType.Using;
			InvisibleUsingTypeFilter = new List<WidgetUsingType>();
			InvisibleUsingTypeFilter.AddRange(invisible);
		}

		/// <summary>
		/// The usage list is created empty here, so a usage check against a visual-only attribute
		/// matches nothing rather than reading a missing list.
		/// </summary>
		public Invisibile(params WidgetVisualType[] vType)
		{
			FilterType = InvisibleFilterType.Visual;
			InvisibleUsingTypeFilter = new List<WidgetUsingType>();
			InvisibleVisualTypeFilter = new List<WidgetVisualType>();
			InvisibleVisualTypeFilter.AddRange(vType);
		}

		/// <summary>
		/// Visual types come first as an array because only the last parameter can be params. With
		/// Both, the element is hidden when either list matches.
		/// </summary>
		public Invisibile(WidgetVisualType[] vType, params WidgetUsingType[] invisible)
		{
			FilterType = InvisibleFilterType.Both;
			InvisibleUsingTypeFilter = new List<WidgetUsingType>();
			InvisibleUsingTypeFilter.AddRange(invisible);
			InvisibleVisualTypeFilter = new List<WidgetVisualType>();
			InvisibleVisualTypeFilter.AddRange(vType);
		}

		/// <summary>
		/// Static helpers that take the lists directly; a null list counts as "not hidden".
		/// </summary>
		public static bool IsItemInvisible(WidgetUsingType member, List<WidgetUsingType> invisibleUsingTypeFilter)
		{
			return invisibleUsingTypeFilter != null && invisibleUsingTypeFilter.Contains(member);
		}

		public static bool IsItemInvisible(WidgetVisualType member, List<WidgetVisualType> invisibleVisualTypeFilter)
		{
			return invisibleVisualTypeFilter != null && invisibleVisualTypeFilter.Contains(member);
		}

		public static bool IsItemInvisible(WidgetVisualType vType, List<WidgetVisualType> invisibleVisualTypeFilter
		                                   , WidgetUsingType wType, List<WidgetUsingType> invisibleUsingTypeFilter)
		{
			return (invisibleVisualTypeFilter != null && invisibleVisualTypeFilter.Contains(vType)) ||
					(invisibleUsingTypeFilter != null && invisibleUsingTypeFilter.Contains(wType));
		}

		public bool IsInvisible(WidgetUsingType member)
		{
			return InvisibleUsingTypeFilter.Contains(member);
		}

		public bool IsInvisible(WidgetVisualType member)
		{
			return InvisibleVisualTypeFilter.Contains(member);
		}

		/// <summary>
		/// OR of both lists. OnlineStatusIndicator is hidden for ShortB or Long under any usage,
		/// and for the listed usages under any visual type.
		/// </summary>
		public bool IsInvisible(WidgetVisualType vType, WidgetUsingType wType)
		{
			return (InvisibleVisualTypeFilter != null && InvisibleVisualTypeFilter.Contains(vType)) ||
					(InvisibleUsingTypeFilter != null && InvisibleUsingTypeFilter.Contains(wType));
		}
	}

	/// <summary>
	/// Carries flags like those in TransformSettingsSetup. ControlTransformChangableWidgets takes
	/// its matching flags from the TransformSettingsSetup entry found by GameObject, not from this
	/// attribute.
	/// </summary>
	public class TransformChangable : Attribute
	{
		private bool _changeTransformOnlyByVisualTypeChanges;
		private bool _changeTransformOnlyByUsingTypeChanges;
		private bool _ignoreUnactiveState;

		public bool ChangeTransformOnlyByVisualTypeChanges { get { return _changeTransformOnlyByVisualTypeChanges; } }
		public bool ChangeTransformOnlyByUsingTypeChanges { get { return _changeTransformOnlyByUsingTypeChanges; } }
		public bool IgnoreUnactiveState { get { return _ignoreUnactiveState; } }

		public TransformChangable()
		{
		}

		public TransformChangable(bool changeTransformOnlyByVisualTypeChanges)
		{
			_changeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			_changeTransformOnlyByUsingTypeChanges = false;
		}

		/// <summary>
		/// When both flags are true, the visual flag wins and the usage flag is cleared, so
		/// settings end up matched on visual type alone.
		/// </summary>
		public TransformChangable(bool changeTransformOnlyByVisualTypeChanges, bool changeTransformOnlyByUsingTypeChanges)
		{
			_changeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			_changeTransformOnlyByUsingTypeChanges = changeTransformOnlyByUsingTypeChanges;

			if (_changeTransformOnlyByVisualTypeChanges && _changeTransformOnlyByUsingTypeChanges)
				_changeTransformOnlyByUsingTypeChanges = false;
		}

		public TransformChangable(bool changeTransformOnlyByVisualTypeChanges, bool changeTransformOnlyByUsingTypeChanges
		                          , bool IgnoreUnactiveState)
		{
			_changeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			_changeTransformOnlyByUsingTypeChanges = changeTransformOnlyByUsingTypeChanges;
			_ignoreUnactiveState = IgnoreUnactiveState;

			if (_changeTransformOnlyByVisualTypeChanges && _changeTransformOnlyByUsingTypeChanges)
				_changeTransformOnlyByUsingTypeChanges = false;
		}
	}

	/// <summary>
	/// One layout override for an element, matched on UsingType and/or VisualType. Each Change flag
	/// turns on one part of it. Width and Height feed both ChangeSize and SetLayoutElementMinSize.
	/// </summary>
	[Serializable]
	public class TransformSettings
	{
		[SerializeField]
		public WidgetUsingType UsingType;
		[SerializeField]
		public WidgetVisualType VisualType;
		[SerializeField]
		public bool ChangePosition;
		[SerializeField]
		public float X;
		[SerializeField]
		public float Y;
		[SerializeField]
		public bool ChangeSize;
		[SerializeField]
		public float Width;
		[SerializeField]
		public float Height;
		[SerializeField]
		public bool ChangeFxFontStyle;
		[SerializeField]
		public FxFontStyle FxFontStyle;
		[SerializeField]
		public bool ChangeTextAlingment;
		[SerializeField]
		public TextAnchor TextAlingment;

		[SerializeField]
		public bool SetLayoutElementMinSize;
	}

	/// <summary>
	/// Groups every override for one GameObject. Item is the key that
	/// ControlTransformChangableWidgets compares with the object resolved from each field.
	/// </summary>
	[Serializable]
	public class TransformSettingsSetup
	{
		[SerializeField]
		public GameObject Item;
		[SerializeField]
		public bool ChangeTransformOnlyByVisualTypeChanges;
		[SerializeField]
		public bool ChangeTransformOnlyByUsingTypeChanges;
		public bool IgnoreUnactiveState;
		[SerializeField]
		public List<TransformSettings> Settings = new List<TransformSettings>();

		public TransformSettingsSetup()
		{
		}

		/// <summary>
		/// This class does not clear either flag when both are set, so
		/// ControlTransformChangableWidgets ends up matching on usage type alone, because that
		/// lookup runs last.
		/// </summary>
		public TransformSettingsSetup(bool changeTransformOnlyByVisualTypeChanges, bool changeTransformOnlyByUsingTypeChanges, bool ignoreUnactiveState)
		{
			ChangeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			ChangeTransformOnlyByUsingTypeChanges = changeTransformOnlyByUsingTypeChanges;
			IgnoreUnactiveState = ignoreUnactiveState;
		}
	}

	#endregion

	[HideInInspector]
	[TransformChangable(true, false, true)]
	public GameObject Root;
	[HideInInspector]
	public GameObject Container;
	[HideInInspector]
	[Invisibile(WidgetUsingType.Separator)]
	public GameObject BackgroundsGroup;
	[HideInInspector]
	[ManualActiveSet]
	public Image SelectedBackground;
	[HideInInspector]
	[ManualActiveSet]
	public Image UnselectedBackground;

	[HideInInspector]
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.Separator)]
	public Image DecorTopPlaceIconSprite;

	[HideInInspector]
	public FxText CounterPositionSprite;
	[HideInInspector]
	[Invisibile(new WidgetVisualType[] { WidgetVisualType.Long, WidgetVisualType.ShortB }, WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton
		, WidgetUsingType.SquadsTop, WidgetUsingType.Separator, WidgetUsingType.PlayersTopAllSquads)]
	public Image OnlineStatusIndicator;

	[HideInInspector]
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.Separator)]
	public GameObject PositionChangeGroup;
	[HideInInspector]
	public FxText CounterPosisitionChangeSprite;
	[HideInInspector]
	public Image StatusUp;
	[HideInInspector]
	public Image StatusNeutral;
	[HideInInspector]
	public Image StatusDown;


	[HideInInspector]
	[TransformChangable(false, true)]
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.SquadsTop, WidgetUsingType.Separator)]
	public GameObject PlayerIconAndCounterGroup;

	[HideInInspector]
	public FxText CounterLevelSprite;

	[HideInInspector]
	[TransformChangable(false, true)]
	[Invisibile(WidgetUsingType.Separator)]
	public GameObject UpDownTextGroupLeft;
	[HideInInspector]
	[TransformChangable]
	public FxText UpTextSpriteLeft;
	[HideInInspector]
	[Invisibile(WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.SquadsTop)]
	public FxText DownTextSpriteLeft;
	[HideInInspector]
	[ManualActiveSet]
	public GameObject CustormUpTextSpriteLeftIconContainer;
	[HideInInspector]
	[ManualActiveSet]
	public Image CustormUpTextSpriteLeftIcon;

	[HideInInspector]
	[TransformChangable(false, true)]
	[Invisibile(WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.Separator)]
	public UIBadgeWidget SquadIconLeft;


	[HideInInspector]
	[Invisibile(WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton
				, WidgetUsingType.SquadsTop, WidgetUsingType.Separator)]
	[TransformChangable(false, true)]
	public UIBadgeWidget SquadIconRight;


	[HideInInspector]
	[TransformChangable(false, true)]
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.Separator)]
	public GameObject UpDownTextGroupRight;
	[HideInInspector]
	[TransformChangable]
	public FxText UpTextSpriteRight;

	[Invisibile(WidgetUsingType.PlayersTopAllSquads)]
	[TransformChangable]
	[HideInInspector]
	public FxText DownTextSpriteRight;


	[HideInInspector]
	[TransformChangable(false, true)]
	[Invisibile(WidgetUsingType.Separator)]
	public Image TrophyIcon;
	[HideInInspector]
	public FxText CounterFameSprite;

	[HideInInspector]
	[Invisibile(WidgetUsingType.Separator, WidgetUsingType.SquadInfoWithOptionalButton)]
	public FX_Btn MenuButton;

	[HideInInspector]
	[TransformChangable(false, true)]
	[Invisibile(WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.SquadInfo
				, WidgetUsingType.SquadsTop, WidgetUsingType.Separator)]
	public FX_Btn OptionalButton;


	[HideInInspector]
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.PlayersTopInsideOneSquad
				, WidgetUsingType.SquadsTop)]
	public GameObject SeparatorYesNoButtonsGroup;
	[HideInInspector]
	public FxText AcceptAllButtonText;
	[HideInInspector]
	public FxText RejectAllButtonText;

	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.PlayersTopInsideOneSquad
				, WidgetUsingType.SquadsTop)]
	[TransformChangable(false, true)]
	[HideInInspector]
	public FxText SingleLabelLeft;

	/// <summary>
	/// Recomputed on every Refresh; it decides which refresh method runs and how the Selected
	/// setter guards deselection.
	/// </summary>
	[HideInInspector]
	public WidgetType Type;
	[HideInInspector]
	public WidgetVisualType VisualType;
	/// <summary>
	/// UsingType and VisualType are written only in CheckGroupsActivityReset. Comparing incoming
	/// ints with them decides whether the full layout pass runs again.
	/// </summary>
	[HideInInspector]
	public WidgetUsingType UsingType;

	private string _separatorText;
	private string _fameText;
	private string _positionText;
	private string _positionChangeText;
	private string _supportRankText;
	private string _levelText;
	private bool _selected;
	private WidgetType _previousType;
	/// <summary>
	/// False until the first layout pass, so a fresh item runs
	/// ControlPureWidgetVisibilityAndPosition even when its types equal the serialized defaults.
	/// </summary>
	private bool _inited;
	[HideInInspector]
	public FxFontStyle PosisitionChangeDownFontStyle;
	[HideInInspector]
	public FxFontStyle PosisitionChangeUpFontStyle;

	[HideInInspector]
	public FxFontStyle CommanderRoleFontStyle;

	[HideInInspector]
	public FxFontStyle SergeantRoleFontStyle;

	[HideInInspector]
	public FxFontStyle SquadTypeFontStyle;

	private void SetPlayerNameFontStyle(FxFontStyle style)
	{
		UpTextSpriteLeft.FxFontStyle = style;
	}

	// Public fields
	public SyncData.SquadMember SquadMemberInfo;
	public SyncData.SquadInfo SquadInfo;
	public TopPlayersItem TopPlayerInfo;
	[HideInInspector]
	public string StatusIndicatorOnlineId;
	[HideInInspector]
	public string StatusIndicatorOfflineId;
	[HideInInspector]
	public string CustomBackgroundLightId;
	[HideInInspector]
	public string CustomBackgroundDarkId;
	[HideInInspector]
	public string AtWarIconId;
	[HideInInspector]
	public string NotParticipateWarIconId;

	[HideInInspector]
	[ManualActiveSet]
	public FxText InfoMessageText;
	[HideInInspector]
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.PlayersTopInsideOneSquad
				, WidgetUsingType.Separator)]
	public Image SquadLevelCounterBack;
	[HideInInspector]
	[ManualActiveSet]
	public FxText SquadLevelCounter;

	#region Properties

	/// <summary>
	/// Like most setters below, this one turns null into an empty string, caches the value, and
	/// writes it straight to its label. PositionChangeText and SupportRankText skip the null step.
	/// </summary>
	public string SeparatorText
	{
		get
		{
			return _separatorText;
		}

		private set
		{
			if (value == null)
				value = string.Empty;

			_separatorText = value;
			SingleLabelLeft.text = _separatorText;
		}
	}

	public string FameText
	{
		get
		{
			return _fameText;
		}

		private set
		{
			if (value == null)
				value = string.Empty;

			_fameText = value;
			CounterFameSprite.text = _fameText;
		}
	}

	public string PositionText
	{
		get
		{
			return _positionText;
		}

		private set
		{
			if (value == null)
				value = string.Empty;

			_positionText = value;
			CounterPositionSprite.text = _positionText;
		}
	}

	public string PositionChangeText
	{
		get
		{
			return _positionChangeText;
		}

		private set
		{
			_positionChangeText = value;
			CounterPosisitionChangeSprite.text = _positionChangeText;
		}
	}

	public string SupportRankText
	{
		get
		{
			return _supportRankText;
		}

		private set
		{
			_supportRankText = value;
			UpTextSpriteRight.text = _supportRankText;
		}
	}

	public string LevelText
	{
		get
		{
			return _levelText;
		}

		private set
		{
			if (value == null)
				value = string.Empty;

			_levelText = value;
			CounterLevelSprite.text = _levelText;
		}
	}

	/// <summary>
	/// The setter will not deselect the player's own squad row or own member row, so those stay
	/// highlighted whatever the data says. Any accepted value also shows or hides
	/// SelectedBackground.
	/// </summary>
	public bool Selected
	{
		get
		{
			return _selected;
		}
		set
		{
			// Own squad means SquadInfo.id equals LibModel's squadId. Own member row means the
			// member name equals the logged-in user name.
			if (Type == WidgetType.Squad && SquadInfo != null && 
			    ClassSingleton<LibModel>.get.squadId == SquadInfo.id && value == false)
				return;

			if (Type == WidgetType.SquadMember && SquadMemberInfo != null && 
			    SquadMemberInfo.name == MonoSingleton<UserInfo>.get.userName && value == false)
				return;
			
			_selected = value;
			// activeSelf is checked before SetActive, a pattern repeated throughout, so an
			// unchanged state triggers no activation call.
			if (SelectedBackground.gameObject.activeSelf != value)
				SelectedBackground.gameObject.SetActive(value);
		}
	}

	#endregion

	#region Unity Callbacks

	/// <summary>
	/// Button captions are set each time the item is enabled, and again on every Refresh.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		LocalizeTexts();
	}

	#endregion

	#region Private Methods

	private void LocalizeTexts()
	{
		AcceptAllButtonText.text = GlobalConstants.FormSquadControlConstants.AcceptAllBtnTextSquadItemWidget;
		RejectAllButtonText.text = GlobalConstants.FormSquadControlConstants.RejectAllBtnTextSquadItemWidget;
		OptionalButton.FxTextProp.text = GlobalConstants.SquadItemWidgetConstants.OptionalButtonText;
	}

	#endregion

	/// <summary>
	/// Classification and cache clearing run before the per-type method, because that method relies
	/// on the cached previous values to skip writes.
	/// </summary>
	protected override void Refresh(IScrollItemData data)
	{
		base.Refresh(data);

		LocalizeTexts();
		ControlWidgetTypes(data);
		ControlBackgroundStyle();

		switch (Type)
		{
			case WidgetType.SquadMember:
			RefreshSquadMemberItem(data as SyncData.SquadMember);
			break;

			case WidgetType.Squad:
			RefreshSquadItem(data as SyncData.SquadInfo);
			break;

			case WidgetType.PlayersTop:
			RefreshTopPlayersWidget(data as TopPlayersItem);
			break;
		}
	}

	/// <summary>
	/// Anything that is neither a squad member nor squad info, null included, becomes PlayersTop.
	/// RefreshTopPlayersWidget then gets null from the cast and returns. A change of kind clears
	/// the caches because the same labels carry different numbers for each kind.
	/// </summary>
	private void ControlWidgetTypes(IScrollItemData data)
	{
		Type = data is SyncData.SquadMember ? WidgetType.SquadMember
				: data is SyncData.SquadInfo ? WidgetType.Squad
				: WidgetType.PlayersTop;

		if (_previousType != Type)
		{
			ResetCatchedValues();
			_previousType = Type;
		}
	}

	private void RefreshSquadMemberItem(SyncData.SquadMember data)
	{
		if (data == null)
			return;

		// Member rows never show an info message, so any message left from a recycled squad row is
		// hidden.
		ControlInfoMessage(null);
		// Must run before anything reads UsingType or VisualType, such as
		// GetControlCustomUpTextSpriteActivity and the role and menu-button rules below.
		CheckGroupsActivityReset(data.widget_using_type, data.widget_visual_type);

		SetupOnlineStatusIndicatorForSquadMemberItem(data);

		bool customUpTextSpriteVisibility = GetControlCustomUpTextSpriteActivity(data);

		ControlCustomUpTextSpriteLeftIconVisibility(customUpTextSpriteVisibility);
		// The icon id depends only on participate_in_wars: the at-war icon when true, the
		// not-participating icon otherwise.
		if (customUpTextSpriteVisibility)
			FormUtility.SetImageFromAtlas(CustormUpTextSpriteLeftIcon, data.participate_in_wars ? AtWarIconId : NotParticipateWarIconId, false, false);

		// Stored before Selected is assigned, because the setter compares SquadMemberInfo.name
		// with the user name.
		SquadMemberInfo = data;
		Selected = data.selected;
		UpTextSpriteLeft.text = SquadMemberInfo.name;

		DownTextSpriteLeft.text = L10N.GetLocalizedEnumTypeValueSquadMemberRole((SquadMemberRole)SquadMemberInfo.type);
		DownTextSpriteRight.text = GlobalConstants.SquadItemWidgetConstants.SupportRankText;

		ControlSquadMemberItemSpritesVisibilityOnlyForPlayersTopInsideOneSquad(SquadMemberInfo);

		// The menu button is hidden on Separator layouts, and on the player's own row while a war
		// the player takes part in is preparing or active.
		bool menuButtonActivity = UsingType != WidgetUsingType.Separator;

		if (data.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier && WarIsActiveAndParticipateInWars(data))
		{
			menuButtonActivity = false;
		}

		if (MenuButton.gameObject.activeSelf != menuButtonActivity)
			MenuButton.gameObject.SetActive(menuButtonActivity);

		UpdateSupportRankText(SquadMemberInfo.squad_units_donated_weekly);
		UpdateFameText(SquadMemberInfo.fame);
		UpdateLevelText(SquadMemberInfo.level);
		UpdatePositionText(SquadMemberInfo.rank);

		// Runs after UpdatePositionText so the fixed text replaces the formatted rank. Any other
		// type writes separator_text to SingleLabelLeft instead.
		if (data.type == 3)
		{
			PositionText = GlobalConstants.FormSquadControlConstants.NewTextSquadItemWidget;
		}
		else
		{
			SeparatorText = data.separator_text;
		}

		// old_rank minus rank: moving from 7th to 4th gives 7 - 4 = 3, shown as an upward move of
		// 3.
		ControlPositionChangeElementsDisplay(SquadMemberInfo.old_rank - SquadMemberInfo.rank);
	}

	/// <summary>
	/// True only on PlayersTopInsideOneSquad with ShortA, for members of our own squad or members
	/// with no squad set. Non-participants always get the icon. Participants get it only when the
	/// war state is neither results nor None and AtWar() holds.
	/// </summary>
	private bool GetControlCustomUpTextSpriteActivity(SyncData.SquadMember data)
	{
		if (UsingType != WidgetUsingType.PlayersTopInsideOneSquad || VisualType != WidgetVisualType.ShortA)
			return false;

		if (data.squad != null && !data.squad.IsOurSquad())
			return false;

		var squadWarState = LibModel.GetWarState();

		if (data.participate_in_wars == false)
			return true;

		if (squadWarState == SyncData.SquadWarState.results || 
		    squadWarState == SyncData.SquadWarState.None)
			return false;

		return data.AtWar();
	}

	/// <summary>
	/// True only while the squad war is preparing or active, and only if the member is in another
	/// war or has war member data under their uid.
	/// </summary>
	private bool WarIsActiveAndParticipateInWars(SyncData.SquadMember data)
	{
		var squadWarState = LibModel.GetWarState();

		if (squadWarState != SyncData.SquadWarState.preparing && squadWarState != SyncData.SquadWarState.active)
			return false;

		if (data.in_other_war)
			return true;

		var squadWarMemberData = ClassSingleton<LibModel>.get.GetSquadWarMemberData(data.uid);
		return squadWarMemberData != null;
	}

	private void RefreshSquadItem(SyncData.SquadInfo data)
	{
		if (data == null)
			return;

		// A non-empty info_message shows the info label; null or empty hides it.
		ControlInfoMessage(data.info_message);

		ControlCustomUpTextSpriteLeftIconVisibility(false);
		CheckGroupsActivityReset(data.widget_using_type, data.widget_visual_type);

		DownTextSpriteLeft.FxFontStyle = SquadTypeFontStyle;
		SquadInfo = data;
		// Our own squad is selected either through data.selected or because its id matches
		// OurSquadBasicInfo. The Selected setter then keeps it from being cleared.
		Selected = data.selected || (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null &&
									 ClassSingleton<LibModel>.get.OurSquadBasicInfo.id == data.id);

		UpTextSpriteLeft.text = SquadInfo.name;
		DownTextSpriteLeft.text = L10N.GetLocalizedEnumTypeValueSquadType((SquadType)SquadInfo.type);
		// Shows the member count against the configured cap; for example, 12 members shows "12/"
		// followed by squad_max_members.
		UpTextSpriteRight.text = string.Format("{0}/{1}", SquadInfo.members_count, ConfigConstants.squad_max_members);

		DownTextSpriteRight.text = GlobalConstants.SquadItemWidgetConstants.MembersText;

		SquadLevelCounter.text = data.lvl.ToString();
		// The level background is shown only when show_squads_level equals 1.
		SquadLevelCounterBack.gameObject.SetActive(ConfigConstants.show_squads_level == 1);

		// IsActive reflects the visibility pass just run in CheckGroupsActivityReset, so a badge
		// is built only for an icon the current usage type shows.
		if (SquadIconLeft.IsActive())
		{
			UpdateLeftSquadBadge(data.badge);
		}

		if (SquadIconRight.IsActive())
		{
			UpdateRightSquadBadge(data.badge);
		}

		UpdateFameText(SquadInfo.total_fame);
		UpdatePositionText(SquadInfo.place);
		ControlPositionChangeElementsDisplay(SquadInfo.old_place - SquadInfo.place);
	}

	/// <summary>
	/// Public, unlike the other two refresh methods, so it can be called outside Refresh. Separator
	/// entries still run the layout pass before Container is hidden.
	/// </summary>
	public void RefreshTopPlayersWidget(TopPlayersItem data)
	{
		if (data == null)
			return;

		CheckGroupsActivityReset(data.widget_using_type, data.widget_visual_type);
		ControlCustomUpTextSpriteLeftIconVisibility(false);

		// A separator hides the whole Container and stops. A later non-separator refresh calls
		// SwitchOnWidget, so a recycled item does not stay blank.
		if (data.IsSeparator)
		{
			SwitchOffWidget();
			return;
		}

		ControlInfoMessage(null);

		SwitchOnWidget();
		TopPlayerInfo = data;

		// A SquadId of 0 hides the squad name label and left badge; any other value shows both and
		// refreshes them.
		bool squadIconsAndSquadNameVisibility = data.SquadId != 0;

		if (UpTextSpriteRight.gameObject.activeSelf != squadIconsAndSquadNameVisibility)
			UpTextSpriteRight.gameObject.SetActive(squadIconsAndSquadNameVisibility);

		if (SquadIconLeft.gameObject.activeSelf != squadIconsAndSquadNameVisibility)
			SquadIconLeft.gameObject.SetActive(squadIconsAndSquadNameVisibility);

		if (squadIconsAndSquadNameVisibility)
		{
			UpdateLeftSquadBadge(data.Badge);
			UpTextSpriteRight.text = data.CorpName;
		}

		SquadLevelCounter.text = data.SquadLevel.ToString();
		SquadLevelCounterBack.gameObject.SetActive(ConfigConstants.show_squads_level == 1);

		// The player's own row is highlighted and gets no menu button. Separator layouts also hide
		// the menu button.
		Selected = data.PlayerName == MonoSingleton<UserInfo>.get.userName;

		bool visibility = data.PlayerName != MonoSingleton<UserInfo>.get.userName && UsingType != WidgetUsingType.Separator;

		if (MenuButton.gameObject.activeSelf != visibility)
			MenuButton.gameObject.SetActive(visibility);

		UpTextSpriteLeft.text = data.PlayerName;
		DownTextSpriteLeft.text = string.Empty;

		UpdateFameText(data.Fame);
		UpdateLevelText(data.Level);
		UpdatePositionText(data.Rank);
		ControlPositionChangeElementsDisplay(data.PositionChange);
	}

	/// <summary>
	/// Shows the label with the message when it is non-empty; otherwise blanks the text and
	/// deactivates the label.
	/// </summary>
	private void ControlInfoMessage(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			if (!InfoMessageText.gameObject.activeSelf)
				InfoMessageText.gameObject.SetActive(true);

			InfoMessageText.text = message;
		}
		else
		{
			InfoMessageText.text = string.Empty;

			if (InfoMessageText.gameObject.activeSelf)
				InfoMessageText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reruns the reflection pass only when the item is new or when either incoming int differs
	/// from the stored type. Repeated refreshes with the same pair, for example SquadsTop and
	/// ShortA, skip reflection. The caches are cleared first so every label is rewritten under the
	/// new layout.
	/// </summary>
	private void CheckGroupsActivityReset(int usingType, int visualType)
	{
		if (_inited == false || usingType != (int)UsingType || visualType != (int)VisualType)
		{
			UsingType = (WidgetUsingType)usingType;
			VisualType = (WidgetVisualType)visualType;

			ResetCatchedValues();
			ControlPureWidgetVisibilityAndPosition(UsingType, VisualType);

			_inited = true;
		}
	}

	#region Util

	/// <summary>
	/// int.MinValue marks "nothing shown yet", so the first real value always differs and gets
	/// written.
	/// </summary>
	private int _previousSupportRank = int.MinValue;
	private int _previousFame = int.MinValue;
	private int _previousLevel = int.MinValue;
	private int _previousPosition = int.MinValue;
	private int _previousPositionChange = int.MinValue;

	/// <summary>
	/// Each Update helper formats and writes only when the value differs from the last one written.
	/// For example, fame 1500 on two refreshes in a row is written once.
	/// </summary>
	private void UpdateSupportRankText(int val)
	{
		if (_previousSupportRank == val)
			return;

		SupportRankText = TextHelper.ToDigitNumber(val);
		_previousSupportRank = val;
	}

	private void UpdateFameText(int val)
	{
		if (_previousFame == val)
			return;

		FameText = TextHelper.ToDigitNumber(val);
		_previousFame = val;
	}

	private void UpdateLevelText(int val)
	{
		if (_previousLevel == val)
			return;

		LevelText = TextHelper.ToDigitNumber(val);
		_previousLevel = val;
	}

	/// <summary>
	/// Negative positions show the NA text instead of a number; a rank of -1 displays NA.
	/// </summary>
	private void UpdatePositionText(int val)
	{
		if (_previousPosition == val)
			return;

		PositionText = val >= 0 ? TextHelper.ToDigitNumber(val) : GlobalConstants.FormSquadControlConstants.NATextSquadItemWidget;
		_previousPosition = val;
	}

	private string _lastStatusIndicatorOnlineId;
	/// <summary>
	/// Compares the chosen atlas id with the last one applied. ResetCatchedValues sets the cached
	/// id to null, which forces a reload.
	/// </summary>
	private void SetupOnlineStatusIndicatorForSquadMemberItem(SyncData.SquadMember data)
	{
		var newIndicatorId = data.online_status ? StatusIndicatorOnlineId : StatusIndicatorOfflineId;
		if (newIndicatorId == _lastStatusIndicatorOnlineId)
			return;

		FormUtility.SetImageFromAtlas(OnlineStatusIndicator, newIndicatorId, true, false);
		_lastStatusIndicatorOnlineId = newIndicatorId;
	}

	private SyncData.Badge _previousLeftSquadBadge;
	/// <summary>
	/// A write is skipped only when both badges are non-null and Equals holds. A null badge on
	/// either side always re-inits the icon and reapplies badge_scroll_scale.
	/// </summary>
	private void UpdateLeftSquadBadge(SyncData.Badge badge)
	{
		if (_previousLeftSquadBadge != null && badge != null && _previousLeftSquadBadge.Equals(badge))
			return;

		SquadIconLeft.InitWithBadge(badge);
		SquadIconLeft.SetScale(ConfigConstants.badge_scroll_scale);

		_previousLeftSquadBadge = badge;
	}

	private SyncData.Badge _previousRightSquadBadge;
	private void UpdateRightSquadBadge(SyncData.Badge badge)
	{
		if (_previousRightSquadBadge != null && badge != null && _previousRightSquadBadge.Equals(badge))
			return;

		SquadIconRight.InitWithBadge(badge);
		SquadIconRight.SetScale(ConfigConstants.badge_scroll_scale);

		_previousRightSquadBadge = badge;
	}

	/// <summary>
	/// Called when the data kind or layout types change, so the following Update calls rewrite
	/// their labels even if the numbers match those of the item shown before.
	/// </summary>
	private void ResetCatchedValues()
	{
		_previousSupportRank = int.MinValue;
		_previousFame = int.MinValue;
		_previousLevel = int.MinValue;
		_previousPosition = int.MinValue;
		_lastStatusIndicatorOnlineId = null;
		_previousLeftSquadBadge = null;
		_previousRightSquadBadge = null;
	}

	/// <summary>
	/// Hides the item's visible content through Container, which is used for separator entries in
	/// the top-players list.
	/// </summary>
	private void SwitchOffWidget()
	{
		if (!Container.gameObject.activeSelf)
			return;

		Container.gameObject.SetActive(false);
	}

	private void SwitchOnWidget()
	{
		if (Container.gameObject.activeSelf)
			return;

		Container.gameObject.SetActive(true);
	}

	/// <summary>
	/// Applies only to PlayersTopInsideOneSquad. The role label is shown, in its own style, for
	/// Commander or Sergeant; every other role hides it.
	/// </summary>
	private void ControlSquadMemberItemSpritesVisibilityOnlyForPlayersTopInsideOneSquad(SyncData.SquadMember squadMemberInfo)
	{
		if (UsingType != WidgetUsingType.PlayersTopInsideOneSquad)
			return;

		bool visibility = false;

		if (squadMemberInfo.type == (int)SquadMemberRole.Commander)
		{
			DownTextSpriteLeft.FxFontStyle = CommanderRoleFontStyle;
			visibility = true;
		}
		else if (squadMemberInfo.type == (int)SquadMemberRole.Sergeant)
		{
			DownTextSpriteLeft.FxFontStyle = SergeantRoleFontStyle;
			visibility = true;
		}

		if (DownTextSpriteLeft.gameObject.activeSelf != visibility)
			DownTextSpriteLeft.gameObject.SetActive(visibility);
	}

	private void ControlCustomUpTextSpriteLeftIconVisibility(bool visible)
	{
		if (CustormUpTextSpriteLeftIconContainer.activeSelf != visible)
			CustormUpTextSpriteLeftIconContainer.SetActive(visible);
	}

	/// <summary>
	/// Shows exactly one of the up, down, or neutral marks. At zero the counter is hidden.
	/// Otherwise it shows the absolute value: -3 displays 3 with the down mark.
	/// </summary>
	private void ControlPositionChangeElementsDisplay(int positionChange)
	{
		bool statusUpVisible = positionChange > 0;
		bool statusDownVisible = positionChange < 0;
		bool statusNeutralVisible = positionChange == 0;

		if (StatusUp.gameObject.activeSelf != statusUpVisible)
			StatusUp.gameObject.SetActive(statusUpVisible);

		if (StatusDown.gameObject.activeSelf != statusDownVisible)
			StatusDown.gameObject.SetActive(statusDownVisible);

		if (StatusNeutral.gameObject.activeSelf != statusNeutralVisible)
			StatusNeutral.gameObject.SetActive(statusNeutralVisible);

		if (CounterPosisitionChangeSprite.gameObject.activeSelf != !statusNeutralVisible)
			CounterPosisitionChangeSprite.gameObject.SetActive(!statusNeutralVisible);

		if (_previousPositionChange != positionChange)
			CounterPosisitionChangeSprite.text = TextHelper.ToDigitNumber(Math.Abs(positionChange));

		// Zero and negative both use the down style; at zero the counter is hidden anyway.
		CounterPosisitionChangeSprite.FxFontStyle = positionChange <= 0 ? PosisitionChangeDownFontStyle : PosisitionChangeUpFontStyle;

		_previousPositionChange = positionChange;
	}

	#endregion

	#region UITransformsChangableWidgets

	/// <summary>
	/// Overrides edited in the Inspector, one entry per GameObject.
	/// ControlTransformChangableWidgets searches them linearly for every object on each layout
	/// pass.
	/// </summary>
	[HideInInspector]
	public List<TransformSettingsSetup> TransformChangableWidgetsSettingsList = new List<TransformSettingsSetup>();

	public void ClearTransformChangableWidgetsSettings()
	{
		TransformChangableWidgetsSettingsList.Clear();
	}

	public void ClearTransformChangableWidgetSettings(TransformSettingsSetup set)
	{
		TransformChangableWidgetsSettingsList.Remove(set);
	}

	/// <summary>
	/// For each field from GetFieldsWsa that holds a GameObject or Component, transform overrides
	/// are applied first. Unless the field has ManualActiveSet, its active state is then set from
	/// its Invisibile attributes. A visited field with no Invisibile attribute is switched on.
	/// </summary>
	public void ControlPureWidgetVisibilityAndPosition(WidgetUsingType usingType, WidgetVisualType visualType)
	{
		Invisibile[] invisibleAttributes;
		ManualActiveSet[] manualActiveSetAttributes;
		GameObject go;
		bool manualActiveSetSetting;

		foreach (FieldInfo fi in typeof(UITypedItemWidget).GetFieldsWsa())
		{
			go = GetGameObject(this, fi);
			if (go == null)
				continue;

			ControlTransformChangableWidgets(go.GetComponent<RectTransform>(), usingType, visualType);

			manualActiveSetAttributes = fi.GetCustomAttributes(typeof(ManualActiveSet), false) as ManualActiveSet[];
			manualActiveSetSetting = manualActiveSetAttributes != null && manualActiveSetAttributes.Length > 0;
			if (manualActiveSetSetting)
				continue;

			invisibleAttributes = fi.GetCustomAttributes(typeof(Invisibile), false) as Invisibile[];
			ControlWidgetVisibilityByAttributes(go, invisibleAttributes, usingType, visualType);
		}
	}

	/// <summary>
	/// Each attribute recomputes visible and calls SetActive. The loop stops at the first attribute
	/// that hides the object, so with several attributes the object stays hidden if any of them
	/// matches. For example, DecorTopPlaceIconSprite under Separator ends up inactive.
	/// </summary>
	private void ControlWidgetVisibilityByAttributes(GameObject go, Invisibile[] attributes, WidgetUsingType usingType, WidgetVisualType visualType)
	{
		if (attributes == null || attributes.Length == 0)
		{
			go.SetActive(true);
			return;
		}

		Invisibile attribute;
		bool visible = false;

		for (int i = 0; i < attributes.Length; i++)
		{
			attribute = attributes[i];

			if (attribute.FilterType == Invisibile.InvisibleFilterType.Using)
				visible = attribute.IsInvisible(usingType) == false;
			else if (attribute.FilterType == Invisibile.InvisibleFilterType.Visual)
				visible = attribute.IsInvisible(visualType) == false;
			else if (attribute.FilterType == Invisibile.InvisibleFilterType.Both)
				visible = attribute.IsInvisible(visualType, usingType) == false;

			go.SetActive(visible);
			if (visible == false)
				break;	
		}
	}

	/// <summary>
	/// Finds the setup whose Item is this object, then one setting inside it. With both flags
	/// false, UsingType and VisualType must both match. A visual flag matches on VisualType only,
	/// and a usage flag on UsingType only. The usage lookup runs last, so it decides when both
	/// flags are set. No setup or no match leaves the object as it is.
	/// </summary>
	private void ControlTransformChangableWidgets(RectTransform rt, WidgetUsingType usingType, WidgetVisualType visualType)
	{
		if (rt == null)
			return;
		
		var key = TransformChangableWidgetsSettingsList.Find(el => el.Item == rt.gameObject);
		if (key == null)
			return;
		
		TransformSettings setting = null;

		if (key.ChangeTransformOnlyByVisualTypeChanges == false && key.ChangeTransformOnlyByUsingTypeChanges == false)
			setting = key.Settings.Find(el => el.UsingType == usingType && el.VisualType == visualType);

		if (key.ChangeTransformOnlyByVisualTypeChanges)
			setting = key.Settings.Find(el => el.VisualType == visualType);

		if (key.ChangeTransformOnlyByUsingTypeChanges)
			setting = key.Settings.Find(el => el.UsingType == usingType);
		
		if (setting == null)
			return;

		if (setting.SetLayoutElementMinSize == true)
		{
			// The LayoutElement is taken from this widget's own GameObject, not from the element,
			// so the row's minimum size in the list follows this setting's Width and Height.
			var layoutElement = base.gameObject.GetComponent<LayoutElement>();
			if (layoutElement != null)
			{
				layoutElement.minWidth = setting.Width;
				layoutElement.minHeight = setting.Height;
			}
		}

		if (setting.ChangePosition)
		{
			rt.anchoredPosition = new Vector2(setting.X, setting.Y);
		}

		if (setting.ChangeSize)
		{
			rt.sizeDelta = new Vector2(setting.Width, setting.Height);
		}

		// Font and alignment changes apply only when the element carries an FxText; otherwise
		// those two flags do nothing.
		if (setting.ChangeFxFontStyle)
		{
			FxText fxText = rt.gameObject.GetComponent<FxText>();

			if (fxText != null)
				fxText.FxFontStyle = setting.FxFontStyle;
		}

		if (setting.ChangeTextAlingment)
		{
			FxText fxText = rt.gameObject.GetComponent<FxText>();

			if (fxText != null)
				fxText.alignment = setting.TextAlingment;
		}
	}

	/// <summary>
	/// GameObject fields are returned as they are, and Component fields resolve to their
	/// GameObject. Any other value, such as strings, enums or data objects, gives null, so the
	/// reflection pass skips it.
	/// </summary>
	public static GameObject GetGameObject(UITypedItemWidget widget, FieldInfo fi)
	{
		GameObject result;
		object obj = fi.GetValue(widget);
		if (obj == null)
			return null;

		result = obj as GameObject;
		if (result != null)
			return result;

		Component component = obj as Component;
		if (component == null)
			return null;

		result = component.gameObject;

		return result;
	}

	#endregion

	#region BackgroundControl

	private void ControlBackgroundStyle()
	{

	}

	#endregion
}
