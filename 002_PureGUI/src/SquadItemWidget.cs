/*
 * Drives one row of a scrolling list that can show a squad member, a squad or a top-players entry,
 * all laid out from one shared set of child widgets. Refresh picks the row kind from the runtime
 * type of the data, then the matching refresh method rebuilds the layout only when the data's
 * using type or visual type changes, and afterwards fills labels, badges, selection and
 * rank-change arrows. The layout pass reflects over the public widget fields, applies stored
 * per-type rectangles from TransformChangableWidgetsSettingsList and then shows or hides each
 * widget from its Invisibile attribute. The text properties keep a cached string and push it into
 * the bound label widgets, so those widget fields must be assigned before any refresh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using PureGUI;

[AddComponentMenu("PureGUI/Widgets/SquadItemWidget")]
[Serializable]

public class SquadItemWidget : PureScrollItem
{
	/// <summary>
	/// Marks a widget field whose Active state the layout pass leaves alone; its stored rectangle
	/// is still applied, but the refresh code or the Selected property switches it on and off.
	/// </summary>
	public class ManualActiveSet : Attribute
	{
		public ManualActiveSet()
        {
		}
	}
	
	/// <summary>
	/// Lists the using types and/or visual types for which the marked widget field is hidden;
	/// ControlWidgetVisibilityByAttributes reads it, and the FilterType chosen by the constructor
	/// decides which lists are consulted.
	/// </summary>
	public class Invisibile : Attribute
	{
		public enum InvisibleFilterType
		{
			Using,
			Visual,
			Both
		}
		
		/// <summary>
		/// Set by the constructor that was used; only the filter lists that the constructor created
		/// are non-null, and ControlWidgetVisibilityByAttributes dispatches on this value to avoid
		/// touching the others.
		/// </summary>
		private InvisibleFilterType _type;
		private List<WidgetUsingType> _invisibleUsingTypeFilter;
		private List<WidgetVisualType> _invisibleVisualTypeFilter;
		
		public Invisibile(params WidgetUsingType[] invisible)
        {
			_type = InvisibleFilterType.Using;
			_invisibleUsingTypeFilter = new List<WidgetUsingType>();
			_invisibleUsingTypeFilter.AddRange(invisible);
		}
		
		public Invisibile(WidgetVisualType invisible)
        {
			_type = InvisibleFilterType.Visual;
			_invisibleVisualTypeFilter = new List<WidgetVisualType>();
			_invisibleVisualTypeFilter.Add(invisible);
		}
		
		/// <summary>
		/// Overload resolution sends an attribute such as (ShortA, WidgetUsingType.Separator) here,
		/// giving a Both filter that hides the widget if either the visual type or the using type
		/// matches.
		/// </summary>
		public Invisibile(WidgetVisualType vType, params WidgetUsingType[] invisible)
        {
			_type = InvisibleFilterType.Both;
			_invisibleUsingTypeFilter = new List<WidgetUsingType>();
			_invisibleUsingTypeFilter.AddRange(invisible);
			_invisibleVisualTypeFilter = new List<WidgetVisualType>();
			_invisibleVisualTypeFilter.Add(vType);
		}
		
		/// <summary>
		/// Used by attributes such as (ShortA, ShortB, SquadInfo, ...): with visual type ShortB the
		/// widget is hidden even under a using type that is not listed.
		/// </summary>
		public Invisibile(WidgetVisualType vType1, WidgetVisualType vType2, params WidgetUsingType[] invisible)
        {
			_type = InvisibleFilterType.Both;
			_invisibleUsingTypeFilter = new List<WidgetUsingType>();
			_invisibleUsingTypeFilter.AddRange(invisible);
			_invisibleVisualTypeFilter = new List<WidgetVisualType>();
			_invisibleVisualTypeFilter.Add(vType1);
			_invisibleVisualTypeFilter.Add(vType2);
		}
		
		/// <summary>
		/// Although only visual types are given, the filter is Both with an empty using list, so
		/// the Both check reduces to a visual-type test.
		/// </summary>
		public Invisibile(params WidgetVisualType[] vType)
        {
			_type = InvisibleFilterType.Both;
			_invisibleUsingTypeFilter = new List<WidgetUsingType>();
			_invisibleVisualTypeFilter = new List<WidgetVisualType>();
			_invisibleVisualTypeFilter.AddRange(vType);
		}
		
		public InvisibleFilterType FilterType
        {
			get
				{
					return _type;
				}
		}

		public bool IsInvisible(WidgetUsingType member)
        {
			return _invisibleUsingTypeFilter.Contains(member);
		}
		
		public bool IsInvisible(WidgetVisualType member)
        {
			return _invisibleVisualTypeFilter.Contains(member);
		}
		
		/// <summary>
		/// Either list matching is enough to hide; a null list counts as no match, so a Both filter
		/// never throws here.
		/// </summary>
		public bool IsInvisible(WidgetVisualType vType, WidgetUsingType wType)
        {
			return (_invisibleVisualTypeFilter != null && _invisibleVisualTypeFilter.Contains(vType)) || (_invisibleUsingTypeFilter != null && _invisibleUsingTypeFilter.Contains(wType));
		}
	}
	
	/// <summary>
	/// Describes how a widget's stored rectangle is chosen; the constructors never leave both
	/// "only" flags true, and when both are passed true the visual-type flag is kept.
	/// </summary>
	public class TransformChangable : Attribute
	{
		private bool _changeTransformOnlyByVisualTypeChanges;
		private bool _changeTransformOnlyByUsingTypeChanges;
		private bool _ignoreUnactiveState;

		public TransformChangable()
		{
		}
		
		public TransformChangable(bool changeTransformOnlyByVisualTypeChanges)
		{
			_changeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			_changeTransformOnlyByUsingTypeChanges = false;
		}
		
		public TransformChangable(bool changeTransformOnlyByVisualTypeChanges, bool changeTransformOnlyByUsingTypeChanges)
		{
			_changeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			_changeTransformOnlyByUsingTypeChanges = changeTransformOnlyByUsingTypeChanges;
			if (_changeTransformOnlyByVisualTypeChanges && _changeTransformOnlyByUsingTypeChanges)
				_changeTransformOnlyByUsingTypeChanges = false;
		}
		
		public TransformChangable(bool changeTransformOnlyByVisualTypeChanges, bool changeTransformOnlyByUsingTypeChanges, bool IgnoreUnactiveState)
		{
			_changeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			_changeTransformOnlyByUsingTypeChanges = changeTransformOnlyByUsingTypeChanges;
			_ignoreUnactiveState = IgnoreUnactiveState; 
			if (_changeTransformOnlyByVisualTypeChanges && _changeTransformOnlyByUsingTypeChanges)
				_changeTransformOnlyByUsingTypeChanges = false;
		}
		
		public bool ChangeTransformOnlyByVisualTypeChanges 
         { 
			get{return _changeTransformOnlyByVisualTypeChanges;} 
		}

		public bool ChangeTransformOnlyByUsingTypeChanges
        {
			get { return _changeTransformOnlyByUsingTypeChanges; }
		}
		
		public bool IgnoreUnactiveState
        {
			get { return _ignoreUnactiveState; }
		}
	}
	
	/// <summary>
	/// Each Invisibile list below names the row kinds that hide the field; fields without the
	/// attribute are switched on by every layout pass unless they carry ManualActiveSet.
	/// </summary>
	[Invisibile(WidgetUsingType.Separator)]
	public PureWidget BackgroundsGroup;
	[ManualActiveSet, TransformChangable(true, false, true)]
	public PureWidget SelectedBackground;
	[ManualActiveSet, TransformChangable(changeTransformOnlyByVisualTypeChanges: true)]
	public PureWidget UnselectedBackground;
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.SquadsTop, WidgetUsingType.Separator)]
	public PureWidget PlayerIconAndCounterGroup;
	[Invisibile(WidgetUsingType.Separator), TransformChangable]
	public PureWidget TrophyIconFameCounterGroup;
	[Invisibile(WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.Separator), TransformChangable]
	public PureWidget SquadMembersCountGroups;
	[Invisibile(WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.Separator), TransformChangable]
	public BadgeWidget SquadIcon;
	[Invisibile(WidgetUsingType.Separator)]
	public PureLORLEBEXLabelWidget CounterFameSprite;
	[Invisibile(WidgetUsingType.Separator)]
	public PureLORLEBEXLabelWidget CounterLevelSprite;
	[Invisibile(WidgetUsingType.Separator)]
	public PureLORLEBEXLabelWidget CounterSquadMemebersCountSprite;
	[Invisibile(WidgetUsingType.Separator)]
	public PureLORLEBEXLabelWidget SquadMemebersLabelText;
	[Invisibile(WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.SquadsTop, WidgetUsingType.Separator), TransformChangable]
	public PureWidget SupportRankGroup;
	public PureLORLEBEXLabelWidget CounterSupportRank;
	public PureLORLEBEXLabelWidget SupportRankLabelText;	
	[Invisibile(WidgetUsingType.Separator)]
	public PureSprite TrophyIcon;
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.Separator)]
	public PureLORLEBEXLabelWidget CounterPositionSprite;
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.Separator)]
	public PureSprite DecorTopPlaceIconSprite;
	[Invisibile(WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.SquadsTop, WidgetUsingType.SquadInfo, WidgetUsingType.Separator), TransformChangable]
	public PureWidget NameTypeGroup;
	[TransformChangable]
	public PureLORLEBEXLabelWidget NameSprite;
	public PureLORLEBEXLabelWidget TypeSprite;
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.Separator)]
	public PureWidget PositionChangeGroup;
	public PureLORLEBEXLabelWidget CounterPosisitionChangeSprite;
	public PureSprite StatusUp;
	public PureSprite StatusNeutral;
	public PureSprite StatusDown;
	[Invisibile(WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.Separator), TransformChangable]
	public PureLORLEBEXLabelWidget NameSpriteVerticalCenter;
	/// <summary>
	/// With VisualType Long and UsingType PlayersTopAllSquads neither list matches, so this group
	/// is shown; with ShortA, or with any of the listed using types, it is hidden.
	/// </summary>
	[Invisibile(WidgetVisualType.ShortA, WidgetVisualType.ShortB, WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.SquadsTop, WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.Separator)]
	public PureWidget SquadIconNameGroupVerticalCenter;
	public BadgeWidget SquadIconVerticalCenter;
	[TransformChangable]
	public PureLORLEBEXLabelWidget SquadNameVerticalCenterSprite;
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.SquadsTop)]
	public PureLORLEBEXLabelWidget SeparatorTextSprite;
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.SquadsTop)]
	public PureWidget SeparatorYesNoButtonsGroup;
	[Invisibile(WidgetVisualType.Long, WidgetVisualType.ShortB, WidgetUsingType.SquadInfo, WidgetUsingType.SquadInfoWithOptionalButton, WidgetUsingType.SquadsTop, WidgetUsingType.Separator, WidgetUsingType.PlayersTopAllSquads)]
	public PureButton OnlineStatusIndicator;
	[ManualActiveSet]
	public PureLORLEBEXLabelWidget AcceptAllButtonText;
	[ManualActiveSet]
	public PureLORLEBEXLabelWidget RejectAllButtonText;
	[Invisibile(WidgetUsingType.Separator, WidgetUsingType.SquadInfoWithOptionalButton), TransformChangable(changeTransformOnlyByVisualTypeChanges: true)]
	public PureButton MenuButton;
	[TransformChangable(changeTransformOnlyByVisualTypeChanges: true)]
	public PureWidget ElementsGroupLeft;
	[TransformChangable(changeTransformOnlyByVisualTypeChanges: true)]
	public PureWidget ElementsGroupRight;
	[Invisibile(WidgetUsingType.SquadInfo, WidgetUsingType.SquadsTop, WidgetUsingType.PlayersTopInsideOneSquad, WidgetUsingType.PlayersTopAllSquads, WidgetUsingType.Separator)]
	public PureButton OptionalButton;
	public PureLORLEBEXLabelWidget OptionalButtonTextSprite;
	[ManualActiveSet]
	public PureWidget RightEdgeMarker;
	[ManualActiveSet, TransformChangable(true, false, true)]
	public PureWidget RightEdgeWithoutBorderMarker;
	/// <summary>
	/// Set by ControlWidgetTypes on every Refresh; ControlWidgetTypes itself never yields None.
	/// </summary>
	public WidgetType Type;
	/// <summary>
	/// Cast from the integer in the data, so the declaration order of WidgetVisualType must match
	/// the values the data carries.
	/// </summary>
	public WidgetVisualType VisualType;
	public WidgetUsingType UsingType;

	public exSpriteFontStyle PosisitionChangeDownFontStyle;
	public exSpriteFontStyle PosisitionChangeUpFontStyle;
	public exSpriteFontStyle CommanderRoleFontStyle;
	public exSpriteFontStyle SergeantRoleFontStyle;
	public exSpriteFontStyle SquadTypeFontStyle;

	public SyncData.SquadMember SquadMemberInfo;
	public SyncData.SquadInfo SquadInfo;
	public TopPlayersItem TopPlayerInfo;
	
	/// <summary>
	/// One entry per widget whose rectangle changes with row kind; ControlTransformChangableWidgets
	/// finds the entry by widget reference and leaves widgets without one untouched.
	/// </summary>
	public List<TransformSettingsSetup> TransformChangableWidgetsSettingsList = new List<TransformSettingsSetup>();
	
	private string _nameText;
	private string _separatorText;
	private string _squadNameTopPlayersText;
	private string _typeText;
	private string _fameText;
	private string _positionText;
	private string _positionChangeText;
	private string _supportRankText;
	private string _levelText;
	private string _squadCurrentToTotalMembersText;
	
	private bool _selected;
	
	/// <summary>
	/// False until the first layout pass; the refresh methods rerun the reflection-based layout
	/// only on the first refresh or when the data's using or visual type differs from the current
	/// one.
	/// </summary>
	private bool _inited = false;

	/// <summary>
	/// Sentinel meaning the name label's original Y has not yet been captured; float.MinValue is
	/// not expected as a real coordinate.
	/// </summary>
	private float _initialNameSpriteYBeforeCorrection = float.MinValue;
	
	/// <summary>
	/// The data fields widget_using_type are cast straight to this enum, so the member order fixes
	/// the integer mapping: 0 is PlayersTopInsideOneSquad, 4 is Separator.
	/// </summary>
	public enum WidgetUsingType
	{
		PlayersTopInsideOneSquad,
		PlayersTopAllSquads,
		SquadsTop,
		SquadInfo,
		Separator,
		SquadInfoWithOptionalButton,
		// The squad control form's header row, drawn as a separator with its text.
		HEADER = Separator
	}
	
	public enum WidgetVisualType
	{
		ShortA,
		ShortB,
		Long
	}
	
	public enum WidgetType
	{
		None,
		SquadMember,
		Squad,
		PlayersTop
	}
	
	/// <summary>
	/// One stored rectangle for a using-type and visual-type combination; which of the two keys is
	/// compared depends on the owning setup's flags.
	/// </summary>
	[Serializable]
	public class TransformSettings
	{
		[SerializeField]
		public WidgetUsingType UsingType;
		[SerializeField]
		public WidgetVisualType VisualType;
		[SerializeField]
		public float X;
		[SerializeField]
		public float Y;
		[SerializeField]
		public float Width;
		[SerializeField]
		public float Height;
	}
	
	[Serializable]
	public class TransformSettingsSetup
	{
		[SerializeField]
		public PureWidget Widget;
		[SerializeField]
		public List<TransformSettings> Settings = new List<TransformSettings>();
		[SerializeField]
		public bool ChangeTransformOnlyByVisualTypeChanges;
		[SerializeField]
		public bool ChangeTransformOnlyByUsingTypeChanges;
		public bool IgnoreUnactiveState;

		public TransformSettingsSetup()
		{
		}

		public TransformSettingsSetup(bool changeTransformOnlyByVisualTypeChanges, bool changeTransformOnlyByUsingTypeChanges, bool ignoreUnactiveState)
		{
			ChangeTransformOnlyByVisualTypeChanges = changeTransformOnlyByVisualTypeChanges;
			ChangeTransformOnlyByUsingTypeChanges = changeTransformOnlyByUsingTypeChanges;
			IgnoreUnactiveState = ignoreUnactiveState;
		}
	}
	
	/// <summary>
	/// Null becomes the empty string, and the text goes to both name labels so the normal and
	/// vertically centred layouts stay in step whichever one is active.
	/// </summary>
	public string NameText 
	{ 
		get {return _nameText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_nameText = value; 
				NameSprite.Text = _nameText;
				NameSpriteVerticalCenter.Text = _nameText;
			}
	}
	
	private void SetPlayerNameFontStyle(exSpriteFontStyle style)
	{
		NameSprite.FontStyle = style;
		NameSpriteVerticalCenter.FontStyle = style;
	}

	public string SeparatorText
	{ 
		get {return _separatorText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_separatorText = value; 
				SeparatorTextSprite.Text = _separatorText;
			}
	}
	
	public string SquadNameTopPlayersText
	{ 
		get {return _squadNameTopPlayersText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_squadNameTopPlayersText = value; 
				SquadNameVerticalCenterSprite.Text = _squadNameTopPlayersText;
			}
	}	
	
	public string TypeText 
	{ 
		get {return _typeText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_typeText = value; 
				TypeSprite.Text = _typeText;
			}
	}
	
	public string FameText 
	{ 
		get {return _fameText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_fameText = value; 
				CounterFameSprite.Text = _fameText;
			}
	}
	
	public string PositionText 
	{ 
		get {return _positionText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_positionText = value; 
				CounterPositionSprite.Text = _positionText;
			}
	}
	
	/// <summary>
	/// Unlike most of the text properties, this one passes null through to the label unchanged.
	/// </summary>
	public string PositionChangeText 
	{ 
		get {return _positionChangeText;} 
		private set 
			{
				_positionChangeText = value; 
				CounterPosisitionChangeSprite.Text = _positionChangeText;
			}
	}
	
	public string SupportRankText 
	{ 
		get {return _supportRankText;} 
		private set 
			{
				_supportRankText = value; 
				CounterSupportRank.Text = _supportRankText;
			}
	}
	
	public string LevelText 
	{ 
		get {return _levelText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_levelText = value; 
				CounterLevelSprite.Text = _levelText;
			}
	}
	
	public string SquadCurrentToTotalMembersText 
	{ 
		get {return _squadCurrentToTotalMembersText;} 
		private set 
			{
				if (value == null)
					value = string.Empty;
				_squadCurrentToTotalMembersText = value; 
				CounterSquadMemebersCountSprite.Text = _squadCurrentToTotalMembersText;
			}
	}
	
	/// <summary>
	/// Deselecting is ignored for a squad row that shows the player's own squad (LibModel squadId
	/// equals the row's id), so that row stays highlighted; SquadInfo must already hold the new
	/// data when this runs.
	/// </summary>
	public bool Selected 
	{ 
		get {return _selected;} 
		set 
			{
				if (Type == WidgetType.Squad && SquadInfo != null && ClassSingleton<LibModel>.get.squadId == SquadInfo.id && !value)
					return;
				_selected = value; 
				SelectedBackground.Active = value; 
			}
	}
	

	
	/// <summary>
	/// Fixed captions are written on every enable, so they show the current GlobalConstants values
	/// each time the item becomes active again.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		
		SquadMemebersLabelText.Text = GlobalConstants.SquadItemWidgetConstants.MembersText;
		SupportRankLabelText.Text = GlobalConstants.SquadItemWidgetConstants.SupportRankText;
		AcceptAllButtonText.Text = GlobalConstants.FormSquadControlConstants.AcceptAllBtnTextSquadItemWidget;
		RejectAllButtonText.Text = GlobalConstants.FormSquadControlConstants.RejectAllBtnTextSquadItemWidget;
		OptionalButtonTextSprite.Text = GlobalConstants.SquadItemWidgetConstants.OptionalButtonText;
	}
	
	/// <summary>
	/// ControlWidgetTypes must run first because the switch depends on Type; any data that is
	/// neither a squad member nor squad info is treated as a top-players entry, and if the cast
	/// then gives null the refresh method returns without changes.
	/// </summary>
	public override void Refresh(IScrollItemData data) 
	{	
		ControlWidgetTypes(data);
		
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
		
	private void RefreshSquadMemberItem(SyncData.SquadMember data)
	{
		if (data == null)
			return;
		
		// The widget types stored on the item are replaced by the ones in the data before the
		// layout pass, so later checks such as the MenuButton test use the new using type.
		if (!_inited || data.widget_using_type != (int)UsingType || data.widget_visual_type != (int)VisualType)
		{
			UsingType = (WidgetUsingType)data.widget_using_type;
			VisualType = (WidgetVisualType)data.widget_visual_type;
			ControlPureWidgetVisibilityAndPosition(UsingType, VisualType);
			_inited = true;
		}
		
		OnlineStatusIndicator.Enabled = data.online;
		
		SquadMemberInfo = data;
		// The member refresh takes selection straight from the data; the own-squad lock in
		// Selected applies only to squad rows.
		Selected = data.selected;
		NameText = SquadMemberInfo.name;
		TypeText = L10N.GetLocalizedEnumTypeValueSquadMemberRole((SquadMemberRole)SquadMemberInfo.type);
		// Runs after TypeText is set, so for PlayersTopInsideOneSquad rows it only decides whether
		// the role label is visible, which font it uses and where the name sits.
		ControlSquadMemberItemSpritesVisibilityOnlyForPlayersTopInsideOneSquad(SquadMemberInfo);

		SquadNameTopPlayersText = SquadMemberInfo.squad != null ? SquadMemberInfo.squad.name : string.Empty;
		
		// The menu is hidden on the player's own row and on separator rows, and shown otherwise.
		MenuButton.Active = data.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier || UsingType == WidgetUsingType.Separator ? false : true;
		
		SupportRankText = PureTextHelper.ToDigitNumber(SquadMemberInfo.squad_units_donated_weekly);
		FameText = PureTextHelper.ToDigitNumber(SquadMemberInfo.fame);
		LevelText = PureTextHelper.ToDigitNumber(SquadMemberInfo.level);
		
		PositionText = PureTextHelper.ToDigitNumber(SquadMemberInfo.rank);
		// Recruits show the "new" caption instead of a number and do not update SeparatorText, so
		// that label keeps whatever text it held from the previous refresh.
		if (data.type == (int)SquadMemberRole.Recruit)
		{
			PositionText = GlobalConstants.FormSquadControlConstants.NewTextSquadItemWidget;
		}
		else
		{
			SeparatorText = data.separator_text;
		}
		
		// Positive means the member moved up: old rank 5 and new rank 3 give 2, which shows the up
		// arrow with the count 2.
		ControlPositionChangeElementsDisplay(SquadMemberInfo.old_rank - SquadMemberInfo.rank);
	}

	private void RefreshSquadItem(SyncData.SquadInfo data)
	{
		if (data == null)
			return;
		if (!_inited || data.widget_using_type != (int)UsingType || data.widget_visual_type != (int)VisualType)
		{
			UsingType = (WidgetUsingType)data.widget_using_type;
			VisualType = (WidgetVisualType)data.widget_visual_type;
			ControlPureWidgetVisibilityAndPosition(UsingType, VisualType);
			_inited = true;
		}
		
		TypeSprite.FontStyle = SquadTypeFontStyle;
		
		SquadInfo = data;
		// Highlighted when the data marks it selected or when it is the player's own squad; the
		// Selected setter also blocks later deselection of that squad.
		Selected = (data.selected || (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null && ClassSingleton<LibModel>.get.OurSquadBasicInfo.id == data.id));
		NameText = SquadInfo.name;
		TypeText = L10N.GetLocalizedEnumTypeValueSquadType((SquadType)SquadInfo.type);
		// Shows the member count over the configured maximum, for example 12 members against a
		// maximum of 30 gives "12/30".
		SquadCurrentToTotalMembersText = string.Format("{0}/{1}", PureTextHelper.ToDigitNumber(SquadInfo.members_count), ConfigConstants.squad_max_members);
		
		// The badge is only built when the layout pass has left SquadIcon active, so hidden rows
		// skip the badge work.
		if (SquadIcon.Active)
		{
			SquadIcon.InitWithBadge(data.badge);
			SquadIcon.SetScale(ConfigConstants.badge_scroll_scale);
		}
		
		if (SquadIcon.Active)
		{
			SquadIcon.InitWithBadge(data.badge);
			SquadIcon.SetScale(ConfigConstants.badge_scroll_scale);
		}
		
		FameText = PureTextHelper.ToDigitNumber(SquadInfo.total_fame);
		// Squads have no level, so the level counter is cleared.
		LevelText = string.Empty;
		PositionText = PureTextHelper.ToDigitNumber(SquadInfo.place);
		// Same sign rule as members: old place 4 and new place 7 give -3, showing the down arrow
		// with the count 3.
		ControlPositionChangeElementsDisplay(SquadInfo.old_place - SquadInfo.place);
	}
	
	public void RefreshTopPlayersWidget(TopPlayersItem data)
	{
		if (data == null)
			return;

		if (!_inited || data.widget_using_type != (int)UsingType || data.widget_visual_type != (int)VisualType)
		{
			UsingType = (WidgetUsingType)data.widget_using_type;
			VisualType = (WidgetVisualType)data.widget_visual_type;
			ControlPureWidgetVisibilityAndPosition(UsingType, VisualType);
			_inited = true;
		}
		
		// Separator entries only hide the backgrounds and element groups and return, so their
		// labels keep old values; later real entries must call SwitchOnWidget because the item may
		// have shown a separator before.
		if (data.IsSeparator)
		{
			SwitchOffWidget();
			return;
		}
		else
		{
			SwitchOnWidget();
		}
		
		RootWidget.Active = true;
		TopPlayerInfo = data;
		bool isUs = string.Equals(MonoSingleton<UserInfo>.get.uniqueIdentifier, data.Uid);
		
		// Players without a squad (SquadId 0) get no badge and name group, and
		// SquadNameTopPlayersText is not updated for them.
		SquadIconNameGroupVerticalCenter.Active = !(data.SquadId == 0);
		
		if (data.SquadId != 0)
		{
			SquadIconVerticalCenter.InitWithBadge(data.Badge);
			SquadIconVerticalCenter.SetScale(ConfigConstants.badge_scroll_scale);
			SquadNameTopPlayersText = data.CorpName;
		}
		
		Selected = (data.Uid == MonoSingleton<UserInfo>.get.uniqueIdentifier);
		MenuButton.Active = data.Uid == MonoSingleton<UserInfo>.get.uniqueIdentifier || UsingType == WidgetUsingType.Separator ? false : true;
		NameText = data.PlayerName;
		TypeText = string.Empty;
		FameText = PureTextHelper.ToDigitNumber(data.Fame);
		
		LevelText = PureTextHelper.ToDigitNumber(data.Level);
		// A negative rank is shown as the not-available caption rather than a number.
		if (data.Rank < 0)
			PositionText = GlobalConstants.FormSquadControlConstants.NATextSquadItemWidget;
		else
			PositionText = PureTextHelper.ToDigitNumber(data.Rank);
		ControlPositionChangeElementsDisplay(data.PositionChange);
	}
	
	private void SwitchOffWidget()
	{
		BackgroundsGroup.Active = false;
		ElementsGroupLeft.Active = false;
		ElementsGroupRight.Active = false;
	}
	
	private void SwitchOnWidget()
	{
		BackgroundsGroup.Active = true;
		ElementsGroupLeft.Active = true;
		ElementsGroupRight.Active = true;
	}
	
	/// <summary>
	/// All three arrows are cleared first so exactly one ends up active; a change of zero shows the
	/// neutral marker and hides the counter.
	/// </summary>
	private void ControlPositionChangeElementsDisplay(int positionChange)
	{
		StatusUp.Active = false;
		StatusNeutral.Active = false;
		StatusDown.Active = false;
		CounterPosisitionChangeSprite.Active = true;
		
		if (positionChange > 0)
		{
			StatusUp.Active = true;
		}
		else if (positionChange < 0)
		{
			StatusDown.Active = true;
		}
		else if (positionChange == 0)
		{
			StatusNeutral.Active = true;
			CounterPosisitionChangeSprite.Active = false;
		}
		
		CounterPosisitionChangeSprite.Text = PureTextHelper.ToDigitNumber(Math.Abs(positionChange));
		
		// Only upward moves use the up font; a downward move, and a zero move whose counter is
		// hidden anyway, use the down font.
		CounterPosisitionChangeSprite.FontStyle = StatusUp.Active ? PosisitionChangeUpFontStyle : PosisitionChangeDownFontStyle;
	}
	
	/// <summary>
	/// Applies only to PlayersTopInsideOneSquad rows: commanders and sergeants show their role
	/// label with the name at its original height, and other roles hide the label and move the name
	/// to Y 0.
	/// </summary>
	private void ControlSquadMemberItemSpritesVisibilityOnlyForPlayersTopInsideOneSquad(SyncData.SquadMember squadMemberInfo)
	{
		if (UsingType != WidgetUsingType.PlayersTopInsideOneSquad)
			return;

		// The original Y is captured once, before any call can move the name to 0; capturing it
		// later could store 0 and lose the position that commanders and sergeants need.
		if (_initialNameSpriteYBeforeCorrection == float.MinValue)
			_initialNameSpriteYBeforeCorrection = NameSprite.Transform.Y;

		TypeSprite.Active = false;
		if (squadMemberInfo.type == (int)SquadMemberRole.Commander)
		{
			TypeSprite.FontStyle = CommanderRoleFontStyle;
			TypeSprite.Active = true;
			NameSprite.Transform.Y = _initialNameSpriteYBeforeCorrection;
		}
		else if (squadMemberInfo.type == (int)SquadMemberRole.Sergeant)
		{
			TypeSprite.FontStyle = SergeantRoleFontStyle;
			TypeSprite.Active = true;
			NameSprite.Transform.Y = _initialNameSpriteYBeforeCorrection;
		}
		else
		{
			NameSprite.Transform.Y = 0;
		}
	}

	/// <summary>
	/// Falls through to PlayersTop for any other data type, including null.
	/// </summary>
	private void ControlWidgetTypes(IScrollItemData data)
	{
		Type =	(data is SyncData.SquadMember) ? WidgetType.SquadMember :
				(data is SyncData.SquadInfo) ? WidgetType.Squad :
				WidgetType.PlayersTop;
	}
	
	/// <summary>
	/// Public fields are read by reflection, and any whose value is not a PureWidget (texts, enums,
	/// lists, font styles, data) is skipped by the as-cast; for each widget the stored rectangle is
	/// applied first, then visibility, then the widget's transform is updated, and finally the
	/// item's own transform.
	/// </summary>
	public void ControlPureWidgetVisibilityAndPosition(WidgetUsingType usingType, WidgetVisualType visualType)
	{	
		Invisibile[] attributes;
		ManualActiveSet[] manual;
		FieldInfo[] fields = typeof(SquadItemWidget).GetFields();
		foreach (FieldInfo field in fields)
		{
			attributes = field.GetCustomAttributes(typeof(Invisibile), false) as Invisibile[];
			manual = field.GetCustomAttributes(typeof(ManualActiveSet), false) as ManualActiveSet[];
			PureWidget widget = field.GetValue(this) as PureWidget;
			if (widget == null)
				continue;
			
			ControlTransformChangableWidgets(widget, usingType, visualType);
			
			// ManualActiveSet widgets keep their current Active state and skip the per-widget
			// transform update here; ControlTransformChangableWidgets has already updated them if
			// a rectangle was stored.
			if (manual != null && manual.Length > 0)
				continue;
			
			ControlWidgetVisibilityByAttributes(widget, attributes, usingType, visualType);
			widget.Transform.UpdateTransform();
		}
		Transform.UpdateTransform();
	}
	
	/// <summary>
	/// A widget without an Invisibile attribute is always activated; otherwise each attribute is
	/// tested with the lists its FilterType covers, and the loop stops at the first attribute that
	/// hides the widget.
	/// </summary>
	private void ControlWidgetVisibilityByAttributes(PureWidget pw, Invisibile[] attributes, WidgetUsingType usingType, WidgetVisualType visualType)
	{
		if (attributes == null || attributes.Length == 0)
		{
			pw.Active = true;
			return;
		}
		
		foreach (Invisibile attr in attributes)
		{
			if (attr.FilterType == Invisibile.InvisibleFilterType.Using)
				pw.Active = !attr.IsInvisible(usingType);
			else if (attr.FilterType == Invisibile.InvisibleFilterType.Visual)
				pw.Active = !attr.IsInvisible(visualType);
			else if (attr.FilterType == Invisibile.InvisibleFilterType.Both)
				pw.Active = !attr.IsInvisible(visualType, usingType);

			if (!pw.Active)
                break;
		}
	}
	
	/// <summary>
	/// Finds the widget's setup by reference, then the first matching rectangle; the using-type
	/// lookup runs last, so if a setup had both "only" flags set its result would win over the
	/// visual-type lookup.
	/// </summary>
	private void ControlTransformChangableWidgets(PureWidget pw, WidgetUsingType usingType, WidgetVisualType visualType)
	{
		TransformSettingsSetup tss = TransformChangableWidgetsSettingsList.Find(el => el.Widget == pw);
		if (tss == null)
			return;

		TransformSettings ts = null;
		
		// With neither flag set both keys must match; for example SquadsTop with Long needs an
		// entry for exactly that pair, otherwise the widget keeps its current rectangle.
		if (!tss.ChangeTransformOnlyByVisualTypeChanges && !tss.ChangeTransformOnlyByUsingTypeChanges)
			ts = tss.Settings.Find(el => el.UsingType == usingType && el.VisualType == visualType);
		
		if (tss.ChangeTransformOnlyByVisualTypeChanges)
			ts = tss.Settings.Find(el => el.VisualType == visualType);
		
		if (tss.ChangeTransformOnlyByUsingTypeChanges)
			ts = tss.Settings.Find(el => el.UsingType == usingType);
		
		if (ts == null)
			return;
		
		pw.Transform.X = ts.X;
		pw.Transform.Width = ts.Width;
		pw.Transform.Y = ts.Y;
		pw.Transform.Height = ts.Height;
		
		pw.Transform.UpdateTransform();
	}
	
	public float GetRightEdgeGlobalX()
	{
		// Reads the Unity transform (lowercase) for a world-space x, unlike the PureGUI Transform
		// used for layout elsewhere.
		return RightEdgeMarker.transform.position.x;
	}
	
	public float GetRightEdgeWithoutBorderGlobalX()
	{
		return RightEdgeWithoutBorderMarker.transform.position.x;
	}
	
	public float GetLeftEdgeGlobalX()
	{
		// Treats the sprite's world position as its centre and subtracts half of its PureGUI
		// width; for example x 10 and width 4 give 8.
		return DecorTopPlaceIconSprite.transform.position.x - DecorTopPlaceIconSprite.Transform.Width/2;
	}		
}
