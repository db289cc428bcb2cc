/*
 * Drives a configurable popup window. InitializePopup reads a PopupParameters object into a title,
 * a message, an optional image and zero, one or two bottom buttons, and subscribes a shared click
 * handler to the callbacks of the buttons in use. ShowPopup activates the widget and starts any
 * image download. ClosePopup removes the handler, resets texts and button data, stops the
 * download, destroys the container texture, hides the widget and raises OnClosed. Window size is
 * delegated to a BorderedWindowSizeManager on the same GameObject when one exists. Clicks call the
 * matching callback when set and otherwise close the popup.
 */
using UnityEngine;
using System.Collections;

public class FormCustomWindow : PureGUI.PureForm , PopupInterface {

	/// <summary>
	/// Each callback receives an action string, a URL and a blur flag; when the matching callback
	/// is null, the click closes the popup instead.
	/// </summary>
	public OnPopupActionQuery OnCloseClickedCallback;

	public OnPopupActionQuery OnLeftButtonClickedCallback; 
	public OnPopupActionQuery OnCenterButtonClickedCallback;
	public OnPopupActionQuery OnRightButtonClickedCallback;

	/// <summary>
	/// Copied from the button parameters, passed back unchanged to the callbacks, and reset by
	/// ClosePopup.
	/// </summary>
	[HideInInspector]
	public bool LeftButtonDisableBlurscreen = false;
	[HideInInspector]
	public bool CenterButtonDisableBlurscreen = false;
	[HideInInspector]
	public bool RightButtonDisableBlurscreen = false;

	public enum CustomWindowContentType {OnlyText,ImageAndText}
	public enum CustomWindowBottomButtonsType {None,Center,LeftRightButtons}

	public PureGUI.PureSprite ImageSprite;
	public exSprite ImageContainerExSprite;
	public PureGUI.PureSprite TitleSprite;
	public PureGUI.PureButton ButtonCloseSprite;
	public PureGUI.PureButton ButtonLeftSprite;
	public PureGUI.PureButton ButtonCenterSprite;
	public PureGUI.PureButton ButtonRightSprite;
	public PureGUI.PureLORLEBEXLabelWidget TitleTextSprite;
	public PureGUI.PureLORLEBEXLabelWidget MessageTextSprite;
	public PureGUI.PureLORLEBEXLabelWidget ButtonLeftTextSprite;
	public PureGUI.PureLORLEBEXLabelWidget ButtonCenterTextSprite;
	public PureGUI.PureLORLEBEXLabelWidget ButtonRightTextSprite;
	public PureGUI.PureSprite DownloadImageSprite;

	/// <summary>
	/// Both start as None and OnlyText, and ClosePopup writes these same values back.
	/// </summary>
	private CustomWindowBottomButtonsType bottomButtonsType = CustomWindowBottomButtonsType.None;
	private CustomWindowContentType contentType = CustomWindowContentType.OnlyText;

	private BorderedWindowSizeManager	_sizeManager;

	/// <summary>
	/// The message's position in text-only layouts; its X is also used in image layouts.
	/// </summary>
	public float MessageTextDefaultX;
	public float MessageTextDefaultY;
	/// <summary>
	/// Fallbacks for image values the parameters omit; Awake overwrites all four from the image
	/// sprite's scene transform, so these initializers matter only before Awake.
	/// </summary>
	public float ImageSpriteDefaultX;
	public float ImageSpriteDefaultY = -100f;
	public float ImageSpriteDefaultWidth = 700f;
	public float ImageSpriteDefaultHeight = 300f;

	/// <summary>
	/// The message label size is captured on the first ControlMessageTextSpriteSize call and reused
	/// as the unadjusted size, so repeated sizing does not compound.
	/// </summary>
	private Vector2? _defaultMessageTextSpriteSize = null;

	private string titleText = string.Empty;
	private string messageText = string.Empty;
	[HideInInspector]
	public string ImageUrl = string.Empty;
	private string leftButtonText = string.Empty;
	private string centerButtonText = string.Empty;
	private string rightButtonText = string.Empty;
	private string leftButtonColor = "green";
	private string rightButtonColor = "green";
	private string centerButtonColor = "green";
	[HideInInspector]
	public string LeftButtonAction = string.Empty;
	[HideInInspector]
	public string CenterButtonAction = string.Empty;
	[HideInInspector]
	public string RightButtonAction = string.Empty;
	[HideInInspector]
	public string LeftButtonUrl = string.Empty;
	[HideInInspector]
	public string CenterButtonUrl = string.Empty;
	[HideInInspector]
	public string RightButtonUrl = string.Empty;

	public exSpriteFontStyle RedButtonTextStyle;
	public exSpriteFontStyle GreenButtonTextStyle;
	public exSpriteFontStyle GrayButtonTextStyle;

	private Job imageLoadJob;
	/// <summary>
	/// The handler from the last InitializePopup; it is added to each used button callback and to
	/// the close callback, and ClosePopup removes it.
	/// </summary>
	private OnPopupActionQuery _onButtonsClickedHandler;

	private bool closeButtonVisibility = true;
	private bool leftButtonVisibility = true;
	private bool centerButtonVisibility = true;
	private bool rightButtonVisibility = true;
	private bool titleVisibility = true;
	private bool messageVisibility = true;
	private string leftButtonSpriteName = string.Empty;

	public event OnPopupClosed OnClosed;

	#region Props
	[HideInInspector]
	public string TitleText
	{
		get { return titleText; }
		set
		{
			titleText = value;
			TitleTextSprite.Text = titleText; 
		}
	}

	[HideInInspector]
	public string MessageText
	{
		get { return messageText; }
		set {
			messageText = value;
			MessageTextSprite.TextWithColor = messageText;
		}
	}

	[HideInInspector]
	public string LeftButtonText
	{
		get { return leftButtonText; }
		set {
			leftButtonText = value;
			ButtonLeftTextSprite.Text = leftButtonText;
		}
	}

	[HideInInspector]
	public string CenterButtonText
	{
		get { return centerButtonText; }
		set
		{
			centerButtonText = value;
			ButtonCenterTextSprite.Text = centerButtonText;
		}
	}

	[HideInInspector]
	public string RightButtonText
	{
		get{ return rightButtonText;}
		set {
			rightButtonText = value;
			ButtonRightTextSprite.Text = rightButtonText;
		}
	}

	[HideInInspector]
	public string LeftButtonColor {
		get{return leftButtonColor;}
		set{
			leftButtonColor = value;
			SetColorToBottomButton(ButtonLeftSprite,ButtonLeftTextSprite,value);
		}
	}

	[HideInInspector]
	public string RightButtonColor
	{
		get{return rightButtonColor;}
		set{
			rightButtonColor = value;
			SetColorToBottomButton(ButtonRightSprite,ButtonRightTextSprite,value);
		}
	}

	[HideInInspector]
	public string CenterButtonColor
	{
		get { return centerButtonColor; }
		set {
			centerButtonColor = value;
			SetColorToBottomButton(ButtonCenterSprite,ButtonCenterTextSprite,value);
		}
	}

	/// <summary>
	/// Setting the type also toggles which bottom button widgets are active.
	/// </summary>
	public CustomWindowBottomButtonsType BottomButtonsType
	{
		get{ return bottomButtonsType;}
		set
		{
			bottomButtonsType = value;
			ControlButtonsVisibility(bottomButtonsType);
		}
	}

	/// <summary>
	/// Setting the content type repositions the message label.
	/// </summary>
	public CustomWindowContentType ContentType
	{ 
		get{return contentType;}
		set
		{
			contentType = value;
			ControlMessageTextSpritePosition(contentType);
		}
	}

	public bool CloseButtonVisibility
	{
		get{ return closeButtonVisibility;}
		set{
			closeButtonVisibility = value;
			ButtonCloseSprite.Active = value;
		}
	}

	public bool LeftButtonVisibility
	{
		get{return leftButtonVisibility;}
		set{
			leftButtonVisibility = value;
			ButtonLeftSprite.Active = value;
			ButtonLeftTextSprite.Active = value;
		} 
	}

	public bool CenterButtonVisibility
	{
		get { return centerButtonVisibility; }
		set{
			centerButtonVisibility = value;
			ButtonCenterSprite.Active =value;
			ButtonCenterTextSprite.Active = value;
		}
	}

	public bool RightButtonVisibility
	{ 
		get{ return rightButtonVisibility;}
		set{
			rightButtonVisibility = value;
			ButtonRightSprite.Active = value;
			ButtonRightTextSprite.Active = value;
		}
	}

	public bool TitleVisibility
	{
		get{return titleVisibility;}
		set{
			titleVisibility = value;
			TitleSprite.Active =  value;
			TitleTextSprite.Active = value;
		}
	}

	public bool MessageVisibility
	{
		get{return messageVisibility;}
		set{
			messageVisibility = value;
			MessageTextSprite.Active = value;
		}
	}

	/// <summary>
	/// Null or empty assignments are ignored and keep the previous name.
	/// </summary>
	public string LeftButtonSpriteName
	{
		get{ return leftButtonSpriteName;}
		set{ 
			if(string.IsNullOrEmpty(value)) {return;}
			leftButtonSpriteName = value;
		} 
	}

	#region Sizes
	public float Width
	{
		get
		{
			// Without a size manager the width reads as -1 and writes are dropped; Height behaves
			// the same.
			if(!CheckSizeManager())
			{
				return -1f;
			}
			return _sizeManager.Width;
		}
		set
		{
			if(!CheckSizeManager())
			{
				return;
			}
			_sizeManager.Width = value;
		}
	}

	public float Height
	{
		get
		{
			if(!CheckSizeManager())
			{
				return -1f;
			}
			return _sizeManager.Height;
		} 
		set
		{
			if(!CheckSizeManager())
			{
				return;
			}
			_sizeManager.Height = value;
		}
	}
	#endregion
	#endregion Props

	#region PUBLIC METHODS
	public void InitializePopup(PopupParameters param, OnPopupActionQuery onActionQuery = null)
	{
		// Size comes first, so the label sizing below works from the requested window size.
		if(param.window_width != null)
		{
			Width = (float)param.window_width;
		}
		if(param.window_height != null)
		{
			Height = (float)param.window_height;
		}

		// Stored before InitButtomButtons, because that method subscribes it to the button
		// callbacks.
		_onButtonsClickedHandler = onActionQuery;

		// An empty title hides the title bar. Localized parameters are shown as given; otherwise
		// GetTitle and GetDescription supply the text.
		TitleVisibility = !string.IsNullOrEmpty(param.title);

		TitleText = param.localized ? param.title : param.GetTitle(); 

		ImageUrl = param.pic_url;
		// The image stays hidden until Load succeeds.
		ImageSprite.Active = false;

		MessageText = param.localized ? param.description : param.GetDescription();
		if(param.description_alignment!=null)
		{
			MessageTextSprite.SetTextAlignment((TextAnchor)param.description_alignment);
		}
		else
		{
			MessageTextSprite.SetTextAlignment(TextAnchor.MiddleCenter);
		}


		ControlMessageTextSpriteSize(param);

		InitButtomButtons(param);

		// Set after the buttons. SetImagePositionAndSize below repeats the positioning once the
		// image geometry is known, because the ImageAndText message position depends on the image
		// transform.
		ContentType = string.IsNullOrEmpty(param.pic_url) ? CustomWindowContentType.OnlyText : CustomWindowContentType.ImageAndText;

		CloseButtonVisibility = !param.no_close;
		// The handler is added to the close callback only when the close button is shown.
		if(CloseButtonVisibility && _onButtonsClickedHandler != null)
		{
			OnCloseClickedCallback += _onButtonsClickedHandler;
		}

		if(ContentType == CustomWindowContentType.ImageAndText)
		{
			// Each image value comes from the parameters when present and otherwise from the
			// defaults captured in Awake.
			float pic_x;
			if(param.pic_x != null)
			{
				pic_x = (int)param.pic_x;
			}
			else
			{
				pic_x = ImageSpriteDefaultX;
			}

			float pic_y;
			if(param.pic_y != null)
			{
				pic_y = (int)param.pic_y;
			}
			else
			{
				pic_y = ImageSpriteDefaultY;
			}

			float pic_width;
			if(param.pic_width != null)
			{
				pic_width = (int)param.pic_width;
			}
			else
			{
				pic_width = ImageSpriteDefaultWidth;
			}

			float pic_height;
			if(param.pic_height != null)
			{
				pic_height = (int)param.pic_height;
			}
			else
			{
				pic_height = ImageSpriteDefaultHeight;
			}

			SetImagePositionAndSize(pic_x,pic_y,pic_width,pic_height);
		}
	}

	private void ControlMessageTextSpriteSize(PopupParameters param)
	{
		// The label size is captured once, before anything below changes it.
		if(_defaultMessageTextSpriteSize == null)
		{
			_defaultMessageTextSpriteSize = new Vector2(MessageTextSprite.Transform.Width,MessageTextSprite.Transform.Height);
		}
		if(!CheckSizeManager())
		{
			return;
		}
		// The left border width counts for both sides and is also subtracted from the height. A
		// 600 by 500 window with a 20-wide border, an 80-high centre button and a 60-high title
		// gives avWidth 600 - 40 = 560 and avHeight 500 - 40 - 30 - 40 = 390.
		float windowBorderSize = (_sizeManager.WidnowBorderLeft.Transform.Width * 2f);
		float avHeight = Height - (ButtonCenterSprite.Transform.Height / 2f) - (TitleSprite.Transform.Height / 2f) - windowBorderSize;
		float avWidth = Width - (windowBorderSize);
		// Without adjust_description_label_size, an explicit label size wins, else the captured
		// default capped at the available space; with it, the label fills the available space.
		if(!param.adjust_description_label_size)
		{
			MessageTextSprite.Transform.Width = param.description_label_width != null ? (int)param.description_label_width 
				: (_defaultMessageTextSpriteSize.Value.x > avWidth ? avWidth : _defaultMessageTextSpriteSize.Value.x);
			MessageTextSprite.Transform.Height = param.description_label_height != null ? (int)param.description_label_height
				: (_defaultMessageTextSpriteSize.Value.y > avHeight ? avHeight : _defaultMessageTextSpriteSize.Value.y);
		}
		else
		{
			MessageTextSprite.Transform.Width = avWidth;
			MessageTextSprite.Transform.Height = avHeight;
		}
	}

	public void ShowPopup()
	{
		Widget.Active = true;

		// The download starts only here, not in InitializePopup.
		if(!string.IsNullOrEmpty(ImageUrl))
		{
			LoadImage(ImageUrl);
		}
		
	}

	public void ClosePopup()
	{
		// Handler removal runs only when InitializePopup was given a handler.
		if(_onButtonsClickedHandler!=null)
		{
			if(OnCenterButtonClickedCallback!=null)
			{
				OnCenterButtonClickedCallback -= _onButtonsClickedHandler;
			}
			if(OnLeftButtonClickedCallback!=null)
			{
				OnLeftButtonClickedCallback -= _onButtonsClickedHandler;
			}
			if(OnRightButtonClickedCallback!=null)
			{
				OnRightButtonClickedCallback -= _onButtonsClickedHandler;
			}
			if(OnCloseClickedCallback!=null)
			{
				OnCloseClickedCallback -= OnCloseClickedCallback;
			}
			_onButtonsClickedHandler = null;
		}

		// clear agruments
		MessageText = string.Empty;
		TitleText = string.Empty;
		CloseButtonVisibility = false;
		CenterButtonText = string.Empty;
		LeftButtonText = string.Empty;
		RightButtonText = string.Empty;
		CenterButtonAction = string.Empty;
		LeftButtonAction = string.Empty;
		RightButtonAction = string.Empty;
		CenterButtonUrl = string.Empty;
		LeftButtonUrl = string.Empty;
		RightButtonUrl = string.Empty;
		CenterButtonDisableBlurscreen = false;
		LeftButtonDisableBlurscreen = false;
		RightButtonDisableBlurscreen = false;
		// Assigned through the fields, so the setters' visibility and repositioning do not run and
		// the buttons keep their current active state.
		contentType = CustomWindowContentType.OnlyText;
		bottomButtonsType = CustomWindowBottomButtonsType.None;
		// Zeroes the image geometry. This also runs the OnlyText message positioning before the
		// label is moved to the origin below.
		SetImagePositionAndSize(0f,0f,0f,0f);
		MessageTextSprite.Transform.X = 0f;
		MessageTextSprite.Transform.Y = 0f;
		ImageSprite.Active = false;
		// Stops the download indicator and kills any running load job.
		DownloadImageSprite.GetComponent<DownloadImage>().Stop();
		if(imageLoadJob!=null)
		{
			imageLoadJob.kill();
		}
		// Destroys the texture the image container's material holds and clears the reference; Load
		// assigns a fresh texture per download.
		if(ImageContainerExSprite.renderer.material != null && ImageContainerExSprite.renderer.material.mainTexture!=null)
		{
			Texture tex = ImageContainerExSprite.renderer.material.mainTexture;
			Destroy(tex);
			ImageContainerExSprite.renderer.material.mainTexture = null;
		}
		Widget.Active = false;

		// Raised last, after the popup is reset and hidden.
		if(OnClosed!=null)
		{
			OnClosed(this);
		}
	}

	public bool IsActive()
	{
		return Widget.Active;
	}
	#endregion PUBLIC METHODS


	#region MonoBehaviour
	void Awake()
	{
		// The message starts at its default position and the download indicator sits over the
		// image.
		MessageTextSprite.Transform.X = MessageTextDefaultX;
		MessageTextSprite.Transform.Y = MessageTextDefaultY;

		DownloadImageSprite.Transform.X = ImageSprite.Transform.X;
		DownloadImageSprite.Transform.Y = ImageSprite.Transform.Y; 

		// Overwrites the inspector image defaults with the scene layout.
		ImageSpriteDefaultX = ImageSprite.Transform.X;
		ImageSpriteDefaultY = ImageSprite.Transform.Y;
		ImageSpriteDefaultWidth = ImageSprite.Transform.Width;
		ImageSpriteDefaultHeight = ImageSprite.Transform.Height;
	}

	void Start()
	{
		// Start runs after Awake, so the transforms set there are in place.
		ControlMessageTextSpritePosition(ContentType);
	}
	#endregion MonoBehaviour

	#region Private Methods

	#region EVENTS
	private void CloseClicked_PureMessage(object sender)
	{
		// With a callback set, the popup stays open and closing is left to the callback; the close
		// button passes empty action and URL and false.
		if(OnCloseClickedCallback!=null)
		{
			OnCloseClickedCallback(string.Empty,string.Empty,false);
		}
		else
		{
			ClosePopup();
		}
	}

	private void CenterButtonClicked_PureMessage (object sender)
	{
		if(OnCenterButtonClickedCallback!=null)
		{
			OnCenterButtonClickedCallback(CenterButtonAction,CenterButtonUrl,CenterButtonDisableBlurscreen);
		}
		else
		{
			ClosePopup();
		}
	}

	private void LeftButtonClicked_PureMessage (object sender)
	{
		if(OnLeftButtonClickedCallback!=null)
		{
			OnLeftButtonClickedCallback(LeftButtonAction,LeftButtonUrl,LeftButtonDisableBlurscreen);
		}
		else
		{
			ClosePopup();
		}
	}

	private void RightButtonClicked_PureMessage (object sender)
	{
		if(OnRightButtonClickedCallback!=null)
		{
			OnRightButtonClickedCallback(RightButtonAction,RightButtonUrl,RightButtonDisableBlurscreen);
		}
		else
		{
			ClosePopup();
		}
	}
	#endregion

	private void InitButtomButtons(PopupParameters param)
	{
		if(param.buttons!=null)
		{
			// Three or more buttons still use the left/right layout, and only the first two are
			// read below; assigning the property also sets button visibility.
			switch (param.buttons.Length)
			{
				case 0:
					BottomButtonsType = CustomWindowBottomButtonsType.None;
					break;
				case 1:
					BottomButtonsType = CustomWindowBottomButtonsType.Center;
					break;
				case 2:
					BottomButtonsType = CustomWindowBottomButtonsType.LeftRightButtons;
					break;
				default:
					BottomButtonsType = CustomWindowBottomButtonsType.LeftRightButtons;
					break;
			}
		}
		else
		{
			BottomButtonsType = CustomWindowBottomButtonsType.None;
		}

		switch (BottomButtonsType)
		{
			case CustomWindowBottomButtonsType.None:
			{
				break;
			}
			case CustomWindowBottomButtonsType.Center:
			{
				// Center only arises from exactly one entry, so index 0 exists.
				PopupButton btn = param.buttons[0];
				CenterButtonAction = btn.action;
				CenterButtonText = param.localized? btn.text : btn.GetButtonText();
				CenterButtonUrl = btn.url;
				CenterButtonDisableBlurscreen = btn.disable_blurscreen;
				// A missing colour falls back to green; the setter swaps the button sprites and
				// the font style.
				CenterButtonColor = !string.IsNullOrEmpty(btn.color) ? btn.color : "green";
				if(_onButtonsClickedHandler!=null)
				{
					OnCenterButtonClickedCallback += _onButtonsClickedHandler;
				}
				break;
			}
			case CustomWindowBottomButtonsType.LeftRightButtons:
			{
				for(int i=0;i<param.buttons.Length;i++)
				{
					PopupButton btn = param.buttons[i];
					switch (i)
					{
						case 0:
						{
							LeftButtonAction = btn.action;
							LeftButtonText = param.localized ? btn.text : btn.GetButtonText();
							LeftButtonUrl = btn.url;
							LeftButtonDisableBlurscreen = btn.disable_blurscreen;
							LeftButtonColor = !string.IsNullOrEmpty(btn.color) ? btn.color : "green";
							if(_onButtonsClickedHandler!=null)
							{
								OnLeftButtonClickedCallback += _onButtonsClickedHandler;
							}
					
							break;
						}
						case 1:
						{
							RightButtonAction = btn.action;
							RightButtonText = param.localized ? btn.text : btn.GetButtonText();
							RightButtonUrl = btn.url;
							RightButtonDisableBlurscreen = btn.disable_blurscreen;
							RightButtonColor = !string.IsNullOrEmpty(btn.color) ? btn.color : "green";
							if(_onButtonsClickedHandler!=null)
							{
								OnRightButtonClickedCallback += _onButtonsClickedHandler;
							}
							break;
						}
						// Entries after the second are ignored.
						default:
							break;
					}
				}
				break;
			}
			default:
				break;
		}
	}

	public override void UpdateWidgets()
	{
		base.UpdateWidgets();
	}

	private void ControlButtonsVisibility(CustomWindowBottomButtonsType bt)
	{
		switch (bt)
		{
			case CustomWindowBottomButtonsType.None:
			{
				LeftButtonVisibility = false;
				CenterButtonVisibility = false;
				RightButtonVisibility = false;
				break;
			}
			case CustomWindowBottomButtonsType.Center:
			{
				LeftButtonVisibility = false;
				CenterButtonVisibility = true;
				RightButtonVisibility = false;		
				break;
			}
			case CustomWindowBottomButtonsType.LeftRightButtons:
			{
				LeftButtonVisibility = true;
				CenterButtonVisibility = false;
				RightButtonVisibility = true;
				break;
			}
			default:
				break;
		}
	}

	private void ControlMessageTextSpritePosition(CustomWindowContentType ct)
	{
		switch (ct)
		{
			case CustomWindowContentType.OnlyText:
			{
				MessageTextSprite.Transform.X = MessageTextDefaultX;
				MessageTextSprite.Transform.Y = MessageTextDefaultY;
				break;
			}
			case CustomWindowContentType.ImageAndText:
			{
				MessageTextSprite.Transform.X = MessageTextDefaultX;
				// Puts the label past the image's edge (the negated world y from Unity's transform
				// plus half the widget height), plus half of what remains of half the window
				// height. With Height 600, world y -100, image height 300 and button 80:
				// backCellContentCenter = 300 - (100 + 150 + 40) = 10, and label Y = 100 + 150 + 5
				// = 255.
				float backCellContentCenter = ((Height / 2f) - (-ImageSprite.transform.position.y  + (ImageSprite.Transform.Height/2f) + (ButtonCenterSprite.Transform.Height/2f)));
				MessageTextSprite.Transform.Y = -ImageSprite.transform.position.y + ImageSprite.Transform.Height/2f + backCellContentCenter/2f;
				break;
			}
			default:
				break;
		}
	}

	public void SetImagePositionAndSize(float x,float y,float width,float height)
	{
		ImageSprite.Transform.X = x;
		ImageSprite.Transform.Y = y;
		ImageSprite.Transform.Height = height;
		ImageSprite.Transform.Width = width;
		// The download indicator follows the image position, and the message is repositioned for
		// the current content type.
		DownloadImageSprite.Transform.X = ImageSprite.Transform.X;
		DownloadImageSprite.Transform.Y = ImageSprite.Transform.Y;
		ControlMessageTextSpritePosition(contentType);
	}

	private void SetColorToBottomButton(PureGUI.PureButton btn, PureGUI.PureLORLEBEXLabelWidget btnText, string color)
	{
		try
		{
			// Grayscale is on only for gray and off for every other colour.
			btn.SetGrayscalesValueForStates(color == "gray");
			string[] sprites;
			switch(color)
			{
				case "green":
					sprites = GetSpriteNamesAndSetButtonTextColor("green", btnText, GreenButtonTextStyle);
					break;
				case "red":
					sprites = GetSpriteNamesAndSetButtonTextColor("red", btnText, RedButtonTextStyle);
					break;
				case "gray":
					// Gray changes only the font style; the state sprites keep their previous
					// images.
					btnText.FontStyle = GrayButtonTextStyle;
					return;
				default:
					// Unknown colours are treated as green.
					sprites = GetSpriteNamesAndSetButtonTextColor("green", btnText, GreenButtonTextStyle);
					break;
			}
			if(sprites == null) {return;}
			int index;
			int index2;
			exAtlas atlas;
			exAtlas atlas2;
			// Name [0] goes to the normal state and [1] to the active state; both must be found in
			// App's atlas list, or neither state changes.
			if(sprites != null 
			   && sprites.Length == 2 
			   && MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(sprites[0],out atlas,out index) 
				&& MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(sprites[1],out atlas2,out index2))
			{	
				btn.NormalState.gameObject.GetComponent<exSprite>().SetSprite(atlas,index,false);
				btn.ActiveState.gameObject.GetComponent<exSprite>().SetSprite(atlas2,index2,false);
			}

		}catch(System.Exception e)
		{
			// Exceptions are handed to zalleZo.Error instead of leaving the colour setters.
			zalleZo.Error(e);
		}
	}

	private string[] GetSpriteNamesAndSetButtonTextColor(string color,PureGUI.PureLORLEBEXLabelWidget btnText, exSpriteFontStyle fontStyle)
	{
		// For an unknown colour, returns null and leaves the font style unchanged.
		if(!GlobalConstants.PopupButtonInAtlasColoredSpriteNames.ContainsKey(color))
		{
			return null;
		}
		string[] sprites = GlobalConstants.PopupButtonInAtlasColoredSpriteNames[color];
		btnText.FontStyle = fontStyle;
		return sprites;
	}
	#endregion Private Methods

	#region IMAGE LOADING
	private void LoadImage(string url)
	{
		CreateImageLoadJob(url);
		DownloadImageSprite.GetComponent<DownloadImage>().Show();

	}

	private void CreateImageLoadJob(string url)
	{
		// The job runs the Load coroutine; on completion the indicator stops and the job reference
		// is dropped.
		imageLoadJob = new Job(Load(url),true);
		imageLoadJob.jobComplete += ImageLoadJobComplete;
	}

	private void ReleaseImageLoadJob()
	{
		imageLoadJob.jobComplete -= ImageLoadJobComplete;
		imageLoadJob = null;
	}
	
	private void ImageLoadJobComplete(bool complete)
	{
		// The complete flag is not read; the indicator stops either way.
		DownloadImageSprite.GetComponent<DownloadImage>().Stop();
		ReleaseImageLoadJob();
	}
	private IEnumerator Load(string url)
	{
		if(string.IsNullOrEmpty(url)) {yield break;}
		WWW loader = new WWW(url);
		// Waits one frame before the first error check. An error at that point, or after isDone,
		// ends the coroutine with the image still hidden.
		yield return null;
		if(loader.error != null)
			yield break;
		while(!loader.isDone)
		{
			yield return null;
		}
		if(loader.error != null)
		{
			yield break;
		}
		
		// The image becomes visible only after a successful download.
		ImageSprite.Active = true;
		ImageContainerExSprite.SetTexture(loader.texture); 
		
	}

#endregion IMAGE LOADING

	#region HELPERS

	private bool CheckSizeManager()
	{
		
		// Looks the component up once and caches it; returns false while none is attached.
		if(_sizeManager == null)
		{
			_sizeManager = this.gameObject.GetComponent<BorderedWindowSizeManager>();
		}
		return _sizeManager != null;
	}
	#endregion HELPERS
}
