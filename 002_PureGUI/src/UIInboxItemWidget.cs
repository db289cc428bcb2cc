/*
 * Fills one inbox row in a scrolling list from a SyncData.InboxMessage. Refresh uses the message
 * type to pick which group to show, then sets up the action button, the time-format strings and
 * the localized title and message. It then fills in a friend photo, a squad badge or an image.
 * Images come from Resources (after an "r:" prefix), from http or https URLs through the texture
 * download manager, or from the sprite atlas. Photo and download callbacks arrive later and
 * compare a remembered sender name or URL, so a result meant for an earlier message is dropped.
 * Message sizing is deferred: Refresh sets a flag and LateUpdate measures the text once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UIInboxItemWidget : UIScrollItem
{
	/// <summary>
	/// Marks image_id as a Resources path; SetupImage strips these characters before loading, so
	/// "r:icons/x" loads "icons/x".
	/// </summary>
	private const string ResourceUriPref = "r:";
	[HideInInspector]
	public SyncData.InboxMessage.Type Type;
	public Image SelectedBackground;
	public Image UnselectedBackground;
	public GameObject FriendsPhotoGroup;
	public RawImage FriendsPhoto;
	public Texture DefaultIcon;
	public GameObject ImageGroup;
	public GameObject BadgeGroup;
	public Image AtlasImage;
	public RawImage TexureImage;
	public FxText TitleTextSprite;
	public FxText MessageTextSprite;
	public FX_Btn InboxButton;
	public FXBtnStyle RedButtonStyle;
	public FXBtnStyle GreenButtonStyle;
	public FXBtnStyle BlueButtonStyle;
	public UIBadgeWidget badgeWidget;
	public LayoutElement MessageLayoutElement;
	public int MaxMessageNonBestFitHeight;
	public int MessageResizeTextMinSize;
	private bool _selected;
	private bool _needToControlMessageLayout;
	/// <summary>
	/// Null until the first layout pass records the designer-set height; it is restored whenever
	/// the text fits again.
	/// </summary>
	private float? _defaultMessageLayoutPreferredHeight;
	private string _title = string.Empty;
	private string _message = string.Empty;
	/// <summary>
	/// Sender whose photo this row currently expects; the photo callback ignores any result once
	/// this no longer matches.
	/// </summary>
	private string _photoSender;
	/// <summary>
	/// Static cache keyed by Resources path and shared by every widget instance; nothing in this
	/// class removes entries.
	/// </summary>
	private static Dictionary<string, Texture2D> _resourcesTexuresBuffer = new Dictionary<string, Texture2D>();

	public string Title
	{
		get
		{
			return _title;
		}
		private set
		{
			_title = value;
			TitleTextSprite.text = _title;
		}
	}

	public bool Selected
	{
		get
		{
			return _selected;
		}
		set
		{
			_selected = value;
			// Only the selected background is toggled; the unselected one is left as it is.
			SelectedBackground.gameObject.SetActive(value);
		}
	}

	public string Message
	{
		get
		{
			return _message;
		}
		private set
		{
			_message = value;
			MessageTextSprite.text = _message;
		}
	}

	/// <summary>
	/// Unity calls LateUpdate after every Update of the frame, so the message is measured once per
	/// Refresh rather than every frame.
	/// </summary>
	private void LateUpdate()
	{
		if ( _needToControlMessageLayout )
		{
			ControlMessageLayout();
			_needToControlMessageLayout = false;
		}
	}

	protected override void Refresh( IScrollItemData data )
	{
		base.Refresh(data);
		// Data that is not an inbox message leaves the row as it was after the base refresh.
		SyncData.InboxMessage messageData = data as SyncData.InboxMessage;
		if ( messageData == null )
		{
			return;
		}
		ControlBackgroundStyle();
		Type = messageData.type;
		// A default message that carries a squad badge is treated as an admin message and gets the
		// badge group instead of the image group.
		bool isAdminMessage = Type == SyncData.InboxMessage.Type.DefaultMessage && messageData.squad_badge != null;
		FriendsPhotoGroup.SetActive(Type == SyncData.InboxMessage.Type.InviteToSquadMessage);
		ImageGroup.SetActive( (Type == SyncData.InboxMessage.Type.DefaultMessage || Type == SyncData.InboxMessage.Type.ShopInventory) && messageData.squad_badge == null );
		BadgeGroup.SetActive(Type == SyncData.InboxMessage.Type.MessageFromSquad || isAdminMessage);
		SetupButton(messageData);
		if (messageData.alternative_timer_strings)
		{
			// Three exclusive time-format modes: custom localized future and past strings, empty
			// formats, or the default setup.
			MessageTextSprite.SetTimeStrings( L10N.GetLocalizedOrInputValue(messageData.time_in_future_string), L10N.GetLocalizedOrInputValue(messageData.time_in_past_string) ); 
		}
		else if (messageData.empty_timer_strings)
		{
			MessageTextSprite.SetEmptyTimeFormatStrings();
		}
		else
		{
			MessageTextSprite.SetupTimeStrings();
		}

		// Empty when the source is null or empty; otherwise localized, and pluralized with the
		// params when any exist. A text with no params only goes through GetLocalizedOrInputValue.
		Title = !string.IsNullOrEmpty( messageData.title ) ? ( ( messageData.title_params != null && messageData.title_params.Length > 0 ) ? L10N.GetPluralized( L10N.GetLocalizedOrInputValue( messageData.title ), messageData.title_params ) : L10N.GetLocalizedOrInputValue( messageData.title ) ) : string.Empty;
		Message = !string.IsNullOrEmpty( messageData.text ) ? ( ( messageData.text_params != null && messageData.text_params.Length > 0 ) ? L10N.GetPluralized( L10N.GetLocalizedOrInputValue( messageData.text ), messageData.text_params ) : L10N.GetLocalizedOrInputValue( messageData.text ) ) : string.Empty;
		// LateUpdate measures whatever Message holds by then, including the squad filtering below.
		_needToControlMessageLayout = true;
		if ( messageData.type == SyncData.InboxMessage.Type.MessageFromSquad )
		{
			// Filtering runs after localization, so the visibility check below sees the filtered
			// text.
			Message = FxTextInput.FilterFromStringUtf32CharsAndControlChars(Message);
		}
		TitleTextSprite.gameObject.SetActive( !string.IsNullOrEmpty(Title) );
		MessageTextSprite.gameObject.SetActive( !string.IsNullOrEmpty( Message ) );
		// Cleared so that a pending photo callback from this row's previous message is ignored.
		_photoSender = null;
		// An invite with a null sender name falls through to SetupImage.
		if ( messageData.type == SyncData.InboxMessage.Type.InviteToSquadMessage && messageData.sender_name != null )
		{
			ControlInviteToSquadFriendsFhoto(messageData);
		}
		else if(messageData.type == SyncData.InboxMessage.Type.MessageFromSquad || isAdminMessage)
		{
				SetupBadge(messageData, isAdminMessage);
		}
		else
		{
			SetupImage(messageData);
		}
	}

	private void ControlMessageLayout()
	{
		// Recorded before this method first overwrites preferredHeight.
		if (_defaultMessageLayoutPreferredHeight == null)
		{
			_defaultMessageLayoutPreferredHeight = MessageLayoutElement.preferredHeight;
		}

		var textHeight = MessageTextSprite.GetTextHeight();
		// Text at or above the limit turns best fit on, shrinking from the current font size down
		// to MessageResizeTextMinSize, and caps the box. With a limit of 120 and text 150 high,
		// the box becomes 120 high and the text shrinks.
		if (textHeight >= MaxMessageNonBestFitHeight)
		{
			MessageTextSprite.resizeTextForBestFit = true;
			MessageTextSprite.resizeTextMaxSize = MessageTextSprite.fontSize;
			MessageTextSprite.resizeTextMinSize = MessageResizeTextMinSize;
			MessageLayoutElement.preferredHeight = MaxMessageNonBestFitHeight;
		}
		else
		{
			MessageTextSprite.resizeTextForBestFit = false;
			MessageLayoutElement.preferredHeight = _defaultMessageLayoutPreferredHeight.Value;
		}
	}

	private void SetupBadge(SyncData.InboxMessage msg, bool showOnlyMessageBadge = false)
	{
		// The own squad's badge is used only when this is not an admin message, squad_id is not
		// -1, our squad info is loaded and the ids match. Otherwise the message badge is used, or
		// the default badge when the message has none.
		var badge = showOnlyMessageBadge == false
			&& msg.squad_id != -1
			&& ClassSingleton<LibModel>.get.OurSquadBasicInfo != null
			&& msg.squad_id == ClassSingleton<LibModel>.get.OurSquadBasicInfo.id ? 
				ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge
				: (msg.squad_badge ?? SyncData.Badge.GetDefaultBage());
		badgeWidget.InitWithBadge(badge);
		badgeWidget.SetScale(ConfigConstants.badge_inbox_scale);
		badgeWidget.gameObject.SetActive(true);
	}

	private void ControlInviteToSquadFriendsFhoto(SyncData.InboxMessage msg)
	{
		// Hidden until the callback arrives, so the previous sender's photo does not stay on
		// screen meanwhile.
		FriendsPhoto.gameObject.SetActive(false);
		var senderName = msg.sender_name;
		_photoSender = senderName;
		var size = FriendsPhoto.rectTransform.sizeDelta;
		MonoSingleton<SocialAPI_FriendPictureLoader>.get.UpdateFriendPic(senderName, (int)size.x, (int)size.y, delegate(Texture2D res, string friendName)
		{
			// The row was refreshed with another message after this request; drop the result.
			if ( senderName != _photoSender )
				return;
			// The loader answered for a different name, so SetupFriendPhoto shows DefaultIcon
			// instead.
			if ( friendName != senderName )
			{
				res = null;
			}
			SetupFriendPhoto(res);
		});
	}

	private void SetupImage( SyncData.InboxMessage msg )
	{
		if ( string.IsNullOrEmpty( msg.image_id ) )
		{
			return;
		}
		// Both are hidden first; each branch below shows at most one of them.
		AtlasImage.gameObject.SetActive(false);
		TexureImage.gameObject.SetActive(false);
		// IndexOf matches anywhere in the string, and the resource prefix wins when both kinds of
		// marker are present.
		var httpImage = msg.image_id.IndexOf( "http://" ) != -1 || msg.image_id.IndexOf( "https://" ) != -1;
		var resourcesImage = msg.image_id.IndexOf( ResourceUriPref ) != -1;
		if ( resourcesImage )
		{
			TexureImage.gameObject.SetActive(true);
			LoadResourceImageAndSet( msg.image_id.Remove( 0, ResourceUriPref.Length ), TexureImage);

		}
		else if ( httpImage )
		{
			DownloadImage( msg.image_id, TexureImage);
		}
		else
		{
			// An id that is not found in the atlas falls back to DefaultIcon on the raw image.
			if (!FormUtility.SetImageFromAtlas(AtlasImage, msg.image_id))
			{
				TexureImage.texture = DefaultIcon;
				TexureImage.gameObject.SetActive(true);
			}
			else
			{
				AtlasImage.gameObject.SetActive(true);
			}
		}
	}

	public void LoadResourceImageAndSet( string uri, RawImage target )
	{
		var texture = Resources.Load( uri ) as Texture2D;
		// Only non-null textures are cached, so a missing resource is searched again on every
		// call, and a miss leaves the target's texture unchanged.
		if (_resourcesTexuresBuffer.ContainsKey(uri))
		{
			texture = _resourcesTexuresBuffer[uri];
		}
		else
		{
			texture = Resources.Load(uri) as Texture2D;
			if (texture != null)
			{
				_resourcesTexuresBuffer.Add(uri, texture);
			}
		}
	 
		if ( texture != null )
		{
			target.texture = texture;
		}
	}

	private static void DownloadImage( string imageUrl, RawImage target )
	{
		if ( string.IsNullOrEmpty( imageUrl ) )
		{
			return;
		}
		// A pooled texture is shown at once; otherwise the image is requested asynchronously at
		// the target's on-screen size.
		Texture2D texture = MonoSingleton<TextureDownloadManager>.get.GetFromPool( imageUrl );
		if ( texture != null )
		{
			target.texture = texture;
			target.gameObject.SetActive( true );
		}
		else
		{
			var url = imageUrl;
			var size = target.rectTransform.sizeDelta;
			MonoSingleton<TextureDownloadManager>.get.Load( url, (int) size.x, (int) size.y, true, delegate( Texture2D texture2D, string textureUrl )
			{
				// The callback belongs to a different URL.
				if ( url != textureUrl )
				{
					return;
				}
				// Unity's null check is also true for a target destroyed while the download ran.
				if ( texture2D != null && target != null )
				{
					target.texture = texture2D;
					target.gameObject.SetActive( true );
				}
			} );
		}
	}

	private void SetupFriendPhoto( Texture2D photo )
	{
		if ( FriendsPhoto == null )
		{
			return;
		}
		FriendsPhoto.gameObject.SetActive( true );
		// A null photo, from a failed or mismatched load, is shown as DefaultIcon.
		FriendsPhoto.texture = photo != null ? photo : DefaultIcon;
	}

	private void SetupButton ( SyncData.InboxMessage msg )
	{
		if ( !msg.show_button )
		{
			InboxButton.gameObject.SetActive( false );
			return;
		}
		InboxButton.gameObject.SetActive( true );
		InboxButton.FxTextProp.text = L10N.GetLocalizedOrInputValue( msg.button_text );
		// Red and Blue pick their own styles; Green and any other color get the green style.
		var style = GreenButtonStyle;
		switch ( msg.button_color )
		{
			case ColorsValues.Red:
				style = RedButtonStyle;
				break;
			case ColorsValues.Blue:
				style = BlueButtonStyle;
				break;
			case ColorsValues.Green:
			default:
				style = GreenButtonStyle;
				break;
		}
		InboxButton.Style = style;
	}

	private void ControlBackgroundStyle()
	{
	}
}
