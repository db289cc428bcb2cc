/*
 * Renders one inbox message row in a scroll list. Refresh reads a SyncData.InboxMessage and, on
 * first use, builds a static table of button sprites for each color. On the first refresh, or when
 * the message type changes, it walks the widget's public fields by reflection. That pass applies
 * per-type positions from TransformChangableWidgetsSettingsList and per-type visibility from the
 * Invisibile attribute. Refresh then sets up the button and the localized title and message,
 * centres the two texts vertically, and shows either the sender's photo for squad invites or an
 * atlas image. Photos load asynchronously, and _photoUid ties each callback to the latest refresh.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;
using PureGUI;

[System.Serializable]
[AddComponentMenu("PureGUI/Widgets/InboxItemWidget")]
public class InboxItemWidget : PureScrollItem
{
	/// <summary>
	/// The message type the layout was last built for; Refresh compares it to skip the reflection
	/// pass when the type is unchanged.
	/// </summary>
	public SyncData.InboxMessage.Type	Type;

	public PureWidget BackgroundsGroup;
	/// <summary>
	/// ManualActiveSet keeps these out of the automatic visibility pass; the Selected property and
	/// SetupButton set them instead.
	/// </summary>
	[ManualActiveSet]
	public PureWidget SelectedBackground;
	[ManualActiveSet]
	public PureWidget UnselectedBackground;

	/// <summary>
	/// Hidden by the reflection pass for default messages.
	/// </summary>
	[Invisibile(SyncData.InboxMessage.Type.DefaultMessage)]
	public PureWidget FriendsPhotoGroup;
	public PureSprite FriendsBorder;
	public exSprite	  FriendsPhoto;
	public exSprite	  DefaultFriendIcon;

	/// <summary>
	/// Hidden for squad invites, which use the sender's photo group instead.
	/// </summary>
	[Invisibile(SyncData.InboxMessage.Type.InviteToSquadMessage)]
	public PureWidget ImageGroup;
	public PureSprite ImageBorder;
	public exSprite	Image;

	public PureLORLEBEXLabelWidget TitleTextSprite;
	public PureLORLEBEXLabelWidget MessageTextSprite;

	[ManualActiveSet]
	public PureWidget 				ButtonsGroup;
	[ManualActiveSet]
	public PureButton				Button;
	public PureLORLEBEXLabelWidget		ButtonText;
	public exSpriteFontStyle		RedButtonFontStyle;
	public exSpriteFontStyle		GreenButtonFontStyle;
	public exSpriteFontStyle		BlueButtonFontStyle;
	public exSpriteFontStyle		GrayButtonFontStyle;
	
	/// <summary>
	/// For each widget, a list of position, size and text alignment keyed by message type;
	/// ControlTransformChangableWidgets applies it.
	/// </summary>
	public List<TransformSettingsSetup>		TransformChangableWidgetsSettingsList = new List<TransformSettingsSetup>();

	/// <summary>
	/// Static and built once for all rows: for each color, exactly two sprites, with the normal
	/// state first and the active state second.
	/// </summary>
	static Dictionary<ColorsValues, AtlasSpriteIndex[]>	_buttonInAtlasColoredSpriteNames;

	private bool _inited;

	/// <summary>
	/// Uid of the photo the row is currently waiting for; null when no photo is wanted.
	/// </summary>
	private string _photoUid;

	private string _title			= string.Empty;
	public string Title
	{
		get { return _title; }
		private set
		{
			_title = value;
			TitleTextSprite.Text = _title;
		}
	}

	private bool _selected;
	public bool Selected
	{
		get { return _selected; }
		set
		{
			_selected = value;
			SelectedBackground.Active = value;
		}
	}

	private string _message			= string.Empty;
	public string Message
	{
		get { return _message; }
		private set
		{
			_message = value;
			// The body goes through TextWithColor, while the title uses Text.
			MessageTextSprite.TextWithColor = _message;
		}
	}

	public override void Refresh(IScrollItemData data)
	{
		SyncData.InboxMessage message = data as SyncData.InboxMessage;
		if (message == null) return;

        // делаем ссылку на объекты из аттласа, которые будем использовать для
        // рефреша кнопки по цвету
        InitializeButtonColoredSprite(GlobalConstants.LeaveButtonInAtlasColoredSpriteNames);

		// The reflection pass scans every public field, so it runs only on first use or when the
		// type changes.
		if(!_inited || message.type != Type)
		{
			Type = message.type;
			ControlPureWidgetVisibilityAndPosition(Type);
			_inited = true;
		}

        SetupButton(message);

		// An empty title gives empty text. Without parameters the localized string is used as it
		// is; with parameters it is pluralized with title_params. The message follows the same
		// rule with text and text_params.
		Title = string.IsNullOrEmpty(message.title) ?
		            string.Empty :
		            ((message.title_params == null || message.title_params.Length == 0) ?
		                L10N.GetLocalizedOrInputValue(message.title) :
		                L10N.GetPluralized(L10N.GetLocalizedOrInputValue(message.title), message.title_params));
		Message = string.IsNullOrEmpty(message.text) ?
		              string.Empty :
		              ((message.text_params == null || message.text_params.Length == 0) ?
		                  L10N.GetLocalizedOrInputValue(message.text) :
		                  L10N.GetPluralized(L10N.GetLocalizedOrInputValue(message.text), message.text_params));
		// Runs after both texts are set, because it measures their rendered heights.
		AlignTitleAndMessageByVerticalCenter();

		// Invites without a sender uid fall through to the image path.
		if(message.type == SyncData.InboxMessage.Type.InviteToSquadMessage && message.sender_uid != null)
		{
			ControlInviteToSquadFriendsFhoto (message);
		}
		else
		{
			// Clearing the uid makes any photo callback still pending from an earlier refresh
			// return without effect.
			_photoUid = null;
			SetupImage(message, Image);
		}
	}

	void ControlInviteToSquadFriendsFhoto (SyncData.InboxMessage msg)
	{
		// The default icon shows while the photo loads.
		DefaultFriendIcon.gameObject.SetActive (true);
		FriendsPhoto.gameObject.SetActive (false);

		string uid = msg.sender_uid;
		_photoUid = uid;
		MonoSingleton<SocialAPI_FriendPictureLoader>.get.UpdateFriendPic (
			msg.sender_uid,
			((int)FriendsPhoto.Size.x),
			((int)FriendsPhoto.Size.y),
			delegate (Texture2D res, string friendUid) {
				// If a later refresh changed _photoUid, the answer belongs to an old message and
				// is dropped. A reply for another uid becomes null, which brings back the default
				// icon.
				if (uid != _photoUid)
					return;
				if (friendUid != uid) {
					res = null;
				}
				SetupFriendPhoto (res);
			}
		);
	}

	void AlignTitleAndMessageByVerticalCenter()
	{
		LORLEBEX_Text titleText = TitleTextSprite.GetLORLEBEXText();
		LORLEBEX_Text messageText = MessageTextSprite.GetLORLEBEXText();

		if(titleText == null || messageText == null) return;

		// Heights of the rendered text, independent of each widget's own Height.
		float titleTextStringHeight		= titleText.GetTextDimension(false).y;
		float messageTextStringHeight	= messageText.GetTextDimension(false).y;

		float allWidgetHeight = (string.IsNullOrEmpty(TitleTextSprite.Text) || !TitleTextSprite.Active ?
		                             0.0f :
		                             titleTextStringHeight) +
		                        (string.IsNullOrEmpty(MessageTextSprite.Text) || !MessageTextSprite.Active ?
		                             0.0f :
		                             messageTextStringHeight);

		// Adds a 10 unit gap when anything is visible. Example: title 20 and message 30 give 50,
		// then 60; the title Y is -30 + 10 = -20 and the message Y works out to 15. The title then
		// covers -30 to -10, the message 0 to 30, and the block is centred on 0.
		float allAvailableTextHeight = allWidgetHeight == 0.0f ? 0.0f : allWidgetHeight + 10.0f;

		// With no visible message the title sits at 0; with no visible title the message sits at
		// 0.
		TitleTextSprite.Transform.Y = string.IsNullOrEmpty(MessageTextSprite.Text) || !MessageTextSprite.Active ?
		                                  0.0f :
		                                  -allAvailableTextHeight / 2.0f + titleTextStringHeight / 2.0f;

		// The terms H/2 - (H - messageTextStringHeight)/2 reduce to half the text height, so the
		// message widget's centre lands half the text height past the gap.
		MessageTextSprite.Transform.Y =
			string.IsNullOrEmpty(TitleTextSprite.Text) || !TitleTextSprite.Active ?
				0.0f :
				TitleTextSprite.Transform.Y + titleTextStringHeight / 2.0f + 10.0f + MessageTextSprite.Transform.Height / 2.0f - (MessageTextSprite.Transform.Height - messageTextStringHeight) / 2.0f;

		TitleTextSprite.Transform.UpdateTransform();
		MessageTextSprite.Transform.UpdateTransform();
	}

	void SetupImage(SyncData.InboxMessage msg, exSprite target)
	{
		// With no image id, the target keeps whatever sprite it already shows; an id not found in
		// any atlas has the same result.
		if(string.IsNullOrEmpty(msg.image_id))
		{
			return;
		}

		exAtlas atlas;
		int SpriteIndex;
		if(MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(msg.image_id, out atlas, out SpriteIndex))
		{
			target.SetSprite(atlas, SpriteIndex);
		}
	}

	void SetupFriendPhoto(Texture2D photo)
	{
		DefaultFriendIcon.gameObject.SetActive (photo == null);
		FriendsPhoto.gameObject.SetActive (photo != null);

		if (photo == null)
			return;

		FriendsPhoto.SetTexture (photo);
		FriendsPhoto.Commit ();
	}

	/// <summary>
	/// Returns at once after the first call, so any dictionary passed later is ignored. Colors
	/// whose names do not resolve to exactly two sprites are left out, and SetupButton then keeps
	/// the button's current sprites for those colors.
	/// </summary>
	static void InitializeButtonColoredSprite (Dictionary<ColorsValues, string[]> spriteNamesByColors)
	{
		if(_buttonInAtlasColoredSpriteNames != null)
			return;

		_buttonInAtlasColoredSpriteNames = new Dictionary<ColorsValues, AtlasSpriteIndex[]>();

		foreach (var pair in spriteNamesByColors) {
			List<AtlasSpriteIndex> atlasSpritesListByColor = new List<AtlasSpriteIndex>();

			for (int i = 0; i < pair.Value.Length; i++) {
				exAtlas atlas;
				int SpriteIndex;
				string str = pair.Value[i];
				if (!MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas (str, out atlas, out SpriteIndex))
					continue;

				AtlasSpriteIndex atlasSpriteIndex = new AtlasSpriteIndex () { Atlas = atlas, SpriteIndex = SpriteIndex };
				atlasSpritesListByColor.Add (atlasSpriteIndex);
			}

			if (atlasSpritesListByColor.Count != 2)
				continue;

			_buttonInAtlasColoredSpriteNames.Add (pair.Key, atlasSpritesListByColor.ToArray ());
		}
	}

	void SetupButton(SyncData.InboxMessage msg)
	{
		// Hidden first so a recycled row never keeps a button from its previous message.
		ButtonsGroup.Active = false;

		if(!msg.show_button) return;

		ButtonsGroup.Active = true;

		ButtonText.Text = L10N.GetLocalizedOrInputValue(msg.button_text);

		// The text is set even when the color has no sprites; the sprites and font style then stay
		// as they were.
		if(!_buttonInAtlasColoredSpriteNames.ContainsKey(msg.button_color))
			return;

		AtlasSpriteIndex[] atlasSpriteIndexByColors = _buttonInAtlasColoredSpriteNames[msg.button_color];
		if (atlasSpriteIndexByColors.Length != 2)
			return;

		AtlasSpriteIndex normalButtonAtlasSpriteIndex = atlasSpriteIndexByColors [0];
		AtlasSpriteIndex activeButtonAtlasSpriteIndex = atlasSpriteIndexByColors [1];

		Button.NormalState.gameObject.GetComponent<exSprite> ()
			.SetSprite (normalButtonAtlasSpriteIndex.Atlas, normalButtonAtlasSpriteIndex.SpriteIndex);

		Button.ActiveState.gameObject.GetComponent<exSprite> ()
			.SetSprite (activeButtonAtlasSpriteIndex.Atlas, activeButtonAtlasSpriteIndex.SpriteIndex);

		// Colors without a case of their own use the green font style.
		switch(msg.button_color)
		{
		case ColorsValues.Red:
			ButtonText.FontStyle = RedButtonFontStyle;
			break;
		case ColorsValues.Green:
			ButtonText.FontStyle = GreenButtonFontStyle;
			break;
		case ColorsValues.Blue:
			ButtonText.FontStyle = BlueButtonFontStyle;
			break;
		case ColorsValues.Gray:
			ButtonText.FontStyle = GrayButtonFontStyle;
			break;
		default:
			ButtonText.FontStyle = GreenButtonFontStyle;
			break;
		}
	}

	public void ControlPureWidgetVisibilityAndPosition(SyncData.InboxMessage.Type widgetType)
	{
		// GetFields returns only public fields; fields whose value is null or not a PureWidget are
		// skipped.
		FieldInfo[] fieldInfos = typeof(InboxItemWidget).GetFields();
		foreach(FieldInfo info in fieldInfos)
		{
			var attr = info.GetCustomAttributes (typeof(Invisibile), false) as Invisibile[];
			var manualActiveSet = info.GetCustomAttributes (typeof(ManualActiveSet), false) as ManualActiveSet[];
			var pw = info.GetValue (this) as PureWidget;

			if (pw == null)
				continue;

			// Positions are applied even to ManualActiveSet widgets; only the visibility step is
			// skipped for them.
			ControlTransformChangableWidgets (pw, widgetType);

			if (manualActiveSet != null && manualActiveSet.Length > 0) {
				continue;
			}

			ControlWidgetVisibilityByAttributes (pw, attr, widgetType);

			pw.Transform.UpdateTransform ();
		}
		// Updates the row itself after all its children have moved.
		Transform.UpdateTransform ();
	}

	// Если атрибутов нет или атрибутов несколько, то если хоть один из них объявлен говорящим о том,
    // что виджет не видим, то данный метод выставляет для виджета активное состояние в false
	private void ControlWidgetVisibilityByAttributes(PureWidget pw, Invisibile[] attributes, SyncData.InboxMessage.Type widgetType)
	{
		// виджет без параметров - активен
		if(attributes == null || attributes.Length == 0)
		{
			pw.Active = true;
			return;
		}

		// для скорости, если признак не активности найден, то вылетаем из цикла сразу же
		foreach(Invisibile attr in attributes)
		{
			// Each attribute overwrites Active, and the loop stops at the first one that hides the
			// widget. Example: FriendsPhotoGroup gets Active = false for a DefaultMessage.
			pw.Active = !attr.IsInvisible(widgetType);
			if(!pw.Active)
				break;
		}
	}

	private void ControlTransformChangableWidgets(PureWidget pw, SyncData.InboxMessage.Type widgetType)
	{
		// A widget without a setup entry, or without settings for this type, keeps its current
		// transform.
		TransformSettingsSetup transformSettingsSetup = TransformChangableWidgetsSettingsList.Find(el => el.Widget == pw);

		if(transformSettingsSetup == null)
			return;

		TransformSettings transformSettings = null;

		transformSettings = transformSettingsSetup.Settings.Find(el => el.Type == widgetType);
		if(transformSettings == null)
			return;

		// Exact type match, so subclasses of PureLORLEBEXLabelWidget take the plain branch and
		// keep their alignment.
		if(pw.GetType() == typeof(PureLORLEBEXLabelWidget))
		{
			LORLEBEX_Text text = (pw as PureLORLEBEXLabelWidget).GetLORLEBEXText();

			// Without its LORLEBEX text the label gets only position and size; alignment is
			// applied only when the text exists.
			if(text == null)
			{
				SetupWidgetTransformSettings(pw, transformSettings);
				pw.Transform.UpdateTransform();
				return;
			}

			text.LockPropChange();

			SetupWidgetTransformSettings(pw, transformSettings);

			text.VerticalAligment 	= transformSettings.LorlebexWidgetVerticalAlignment;
			text.HorizontalAligment = transformSettings.LorlebexWidgetHorizontalAlignment;

			text.UnlockPropChange();
		}
		else
		{
			SetupWidgetTransformSettings(pw, transformSettings);
		}
		pw.Transform.UpdateTransform();
	}

	private void SetupWidgetTransformSettings(PureWidget pw, TransformSettings settings)
	{
		pw.Transform.X = settings.X;
		pw.Transform.Width = settings.Width;
		pw.Transform.Y = settings.Y;
		pw.Transform.Height = settings.Height;
	}

	// аттрибут отключает автоматическое управление видимостью виджета по типу сообщения
	public class ManualActiveSet : System.Attribute
	{}

	// аттрибут, скрывающий виджет по типу сообщения
	public class Invisibile : System.Attribute
	{
		List<SyncData.InboxMessage.Type>	_typeFilter;

		/// <summary>
		/// Lists the message types for which the marked field is hidden. IsInvisible is a plain
		/// membership test, so an empty list never hides the field.
		/// </summary>
		public Invisibile(params SyncData.InboxMessage.Type[] invisible)
		{
			_typeFilter = new List<SyncData.InboxMessage.Type>();
			_typeFilter.AddRange(invisible);
		}

		public bool IsInvisible(SyncData.InboxMessage.Type member)
		{
			return _typeFilter.Contains(member);
		}
	}

	// аттрибут говорит, что виджет может менять свои параметры transform в момент обработки сообщения
	public class TransformChangable : System.Attribute
	{}

	// аттрибут носит вспомогательный характер, он показывает, что виджет является LORLEBEX виджетом,
	// и у него есть дополнительные параметры VerticalAligment и HorizontalAligment
	public class LORLEBEXWidgetAlignment : System.Attribute
	{}

	// Класс, необходимый для хранения виджетозависимых параметров, таких как X, Y, Width, Height и VerticalAligment, HorizontalAligment
	[System.Serializable]
	public class TransformSettings
	{
		/// <summary>
		/// One entry per message type, chosen by Type; the alignment values are used only for
		/// PureLORLEBEXLabelWidget widgets.
		/// </summary>
		[SerializeField]
		public SyncData.InboxMessage.Type						Type;
		[SerializeField]
		public float											X;
		[SerializeField]
		public float 											Y;
		[SerializeField]
		public float 											Width;
		[SerializeField]
		public float 											Height;
		[SerializeField]
		public HORIZONTAL_ALIGMENT_ENUM							LorlebexWidgetHorizontalAlignment;
		[SerializeField]
		public VERTICAL_ALIGMENT_ENUM							LorlebexWidgetVerticalAlignment;
	}

	[System.Serializable]
	public class TransformSettingsSetup
	{
		[SerializeField]
		public PureWidget  Widget;
		[SerializeField]
		public List<TransformSettings> Settings = new List<TransformSettings>();
	}

	/// <summary>
	/// An atlas and sprite index pair resolved once by name, so button sprites can be swapped
	/// without searching again.
	/// </summary>
	public class AtlasSpriteIndex
	{
		public exAtlas Atlas;
		public int SpriteIndex;
	}
}
