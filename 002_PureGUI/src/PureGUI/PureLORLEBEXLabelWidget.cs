/*
 * A label widget that owns a child text component named _lorlebex_Label. Init finds or creates
 * that child, and the widget keeps the child's position and field size matched to its own
 * rectangle. Text, alignment and clip calls pass through to the child and do nothing, or log a
 * warning, when the child is missing. TextWithColor parses inline markup: '#' plus a style key
 * opens a colour range from the format table, '##' closes the newest open range, and '#@digits#'
 * inserts a time relative to server time. Inserting a time registers the widget with the sprite
 * timer manager, and disabling the widget unregisters it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace PureGUI
{
//=================================================================================================================
[AddComponentMenu("PureGUI/LORLEBEXLabel")]
public class PureLORLEBEXLabelWidget : PureWidget
{
	/// <summary>
	/// Font size for a style with ExtraSize 1; SetFontStyle scales it, so ExtraSize 1.5 gives 27.
	/// </summary>
	public const int BASE_FONT_SIZE = 18;
	private const string CHILD_LABEL_OBJ_NAME = "_lorlebex_Label";
	
	[SerializeField]
	private LORLEBEX_Text m_LORLEBEXTextLabel;
	/// <summary>
	/// Set by TextWithColor. The plain Text setter clears colour ranges only when this flag is set,
	/// and then resets it.
	/// </summary>
	private bool m_usedTextWithColor = false;
	
	[SerializeField]
	protected exSpriteFontStyle m_fontStyle = null; 
	[SerializeField]
	protected exFontFormatTable m_fontFormatTable = null;
	
    public string Filter = string.Empty;
	
    public PureLORLEBEXLabelWidget()
    {
    }
	
	public static string WidgetName = "PureLORLEBEXLabelWidget";
	public LORLEBEX_Text GetLORLEBEXText() {return m_LORLEBEXTextLabel;}
	
	public exSpriteFontStyle FontStyle
	{
		get{ return m_fontStyle; }
		set
		{
			if( value != m_fontStyle ) {
				m_fontStyle = value;
				// Applies the new style to the child immediately. Assigning null stores null and
				// leaves the child's current look unchanged.
				SetFontStyle( FontStyle );
			}
		}
	}
	
	public exFontFormatTable FontFormatTable
	{
		get{ return m_fontFormatTable; }
		// Only stored here; it takes effect at the next TextWithColor assignment or
		// RefreshTextWithColor call.
		set
		{
			if( value != m_fontFormatTable ) {
				m_fontFormatTable = value;
			}
		}
	}
	
	public string Text
	{
		get	
		{								
			if( m_LORLEBEXTextLabel != null ) {
				return m_LORLEBEXTextLabel.Text;
			}
			Debug.LogWarning( " Try get text, but m_LORLEBEXTextLabel is.not created" );
			return null;
		}
		set
		{
			if( m_LORLEBEXTextLabel != null )
            {
				if( m_usedTextWithColor ) {
					m_usedTextWithColor = false;
					m_LORLEBEXTextLabel.ClearColorRanges();
				}

                m_LORLEBEXTextLabel.Text = value;
			}
			else {
				Debug.LogWarning( " Try set text, but m_LORLEBEXTextLabel is.not created" );
			}
		}
	}

    /// <summary>
    /// The last marked-up string that reached parsing (non-empty, with a format table present),
    /// kept so RefreshTextWithColor can re-run the time formatting.
    /// </summary>
    private string _originalText = string.Empty;
	
	public float GetTextWidth()
	{
		if( m_LORLEBEXTextLabel == null ) {
			return 0;
		}
		// Returns the measured size of the rendered text, not the widget rectangle, and 0 when
		// there is no child.
		return m_LORLEBEXTextLabel.GetTextDimension(false).x;
	}
	
	public float GetTextHeight()
	{
		if( m_LORLEBEXTextLabel == null ) {
			return 0;
		}
		return m_LORLEBEXTextLabel.GetTextDimension(false).y;
	}
	
	public void SetTextHorizontalAlignment( HORIZONTAL_ALIGMENT_ENUM value )
	{
		if( m_LORLEBEXTextLabel == null ) {
			return;
		}
		m_LORLEBEXTextLabel.HorizontalAligment = value;
	}
	
	public void SetTextVerticalAlignment( VERTICAL_ALIGMENT_ENUM value )
	{
		if( m_LORLEBEXTextLabel == null ) {
			return;
		}
		m_LORLEBEXTextLabel.VerticalAligment = value;
	}
	
	public void SetTextAlignment( TextAnchor value )
	{
		if( m_LORLEBEXTextLabel == null ) {
			return;
		}
		// Maps each of the nine anchors to a vertical and horizontal alignment pair; any other
		// value centres the text both ways.
		switch ( value )
		{	
		case TextAnchor.LowerCenter:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
			}
			break;
		case TextAnchor.LowerLeft:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
			}
			break;
		case TextAnchor.LowerRight:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
			}
			break;
		case TextAnchor.MiddleCenter:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
			}
			break;
		case TextAnchor.MiddleLeft:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
			}
			break;
		case TextAnchor.MiddleRight:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
			}
			break;
		case TextAnchor.UpperCenter:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_TOP;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
			}
			break;
		case TextAnchor.UpperLeft:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_TOP;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
			}
			break;
		case TextAnchor.UpperRight:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_TOP;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
			}
			break;
		default:
			{
				m_LORLEBEXTextLabel.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
				m_LORLEBEXTextLabel.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
			}
			break;
		}
	}
	
	public void SetClipType( TEXT_CLIP_BY_LIMIT_ENUM value )
	{
		if( m_LORLEBEXTextLabel == null ) {
			return;
		}
		m_LORLEBEXTextLabel.ClipLimit = value;
	}
	
	public TEXT_CLIP_BY_LIMIT_ENUM GetClipType()
	{
		if( m_LORLEBEXTextLabel == null ) {
			return TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP;
		}
		return m_LORLEBEXTextLabel.ClipLimit;
	}
	
	public string TextWithColor
	{
		set
		{
			if( m_LORLEBEXTextLabel != null ) {
				m_usedTextWithColor = true;
				SetTextWithStyleRegions( value );
			}
			else {
				Debug.LogWarning( " Try set text, but m_LORLEBEXTextLabel is.not created" );
			}
		}
	}
	
	protected override void Awake()
	{
		// Gives a widget that has no label yet a default size of 200 by 50 before Init creates the
		// label.
		if( m_LORLEBEXTextLabel == null )
		{
			Transform.Height 	= 50;
			Transform.Width 	= 200;
		}

		Init();
	}
	
	protected override void Start()
	{
		base.Start ();
	}
	
	protected override void Reset()
	{
		base.Reset();
		Transform.SizeMode = TransformSizeMode.Manual;
		
		Init();
	}
	
	public void InitManualy()
    {
		Init();
	}

    protected virtual void Init()
	{
		// Reuses an existing child, so Init can run from Awake, Reset and InitManualy without
		// creating duplicates.
		Transform childTransform = this.transform.FindChild( CHILD_LABEL_OBJ_NAME );
		if( childTransform != null ) {
			m_LORLEBEXTextLabel = childTransform.GetComponent<LORLEBEX_Text>();
		}
		
		if( m_LORLEBEXTextLabel == null ) 
		{
			m_LORLEBEXTextLabel = new GameObject( CHILD_LABEL_OBJ_NAME ).AddComponent<LORLEBEX_Text>();
			m_LORLEBEXTextLabel.transform.parent = this.transform;
			m_LORLEBEXTextLabel.transform.localPosition = Vector3.zero;
			
			// Places the new label at the widget's top-left corner and sizes its field to the
			// widget.
			UpdateLORLEBEXTextPos(); UpdateLORLEBEXTextLabelDimension();
			
			// A new object that lands on the default layer is moved to the PureGUI layer, like the
			// widget's other generated children.
			if( m_LORLEBEXTextLabel.gameObject.layer == LayerMask.NameToLayer(DEFAULT_LAYER_NAME) ) {
				m_LORLEBEXTextLabel.gameObject.layer = LayerMask.NameToLayer(PURE_GUI_LAYER_NAME);
			}
			
			if( m_LORLEBEXTextLabel.transform.parent != this.transform )
			{
				DestroyImmediate( m_LORLEBEXTextLabel.gameObject );
			}
		}
		
		// Without a style, the label gets a black shadow offset by (1, -2) and a black outline 1
		// unit wide. The property changes are batched between LockPropChange and UnlockPropChange.
		if( FontStyle != null )
		{
			SetFontStyle( FontStyle );			
		}
		else
		{
			m_LORLEBEXTextLabel.LockPropChange();
			
			m_LORLEBEXTextLabel.EnableShadow 	= true;
			m_LORLEBEXTextLabel.ShadowColor 		= Color.black;
			m_LORLEBEXTextLabel.ShadowDistance 	= new Vector3(1.0f, -2.0f, 0.0f);
			m_LORLEBEXTextLabel.EnableOutline 	= true;
			m_LORLEBEXTextLabel.OutLineWidth 	= 1.0f;
			m_LORLEBEXTextLabel.OutlineColor 	= Color.black;
			
			m_LORLEBEXTextLabel.UnlockPropChange();
		}
	}
	
	public override void OnSelfDimensionChange()
	{
		UpdateLORLEBEXTextPos();
		UpdateLORLEBEXTextLabelDimension();
	}
	
	public void UpdateLORLEBEXTextPos()
	{
		if( m_LORLEBEXTextLabel != null )
		{
			// The widget pivot is its centre, so shifting half the width left and half the height
			// up reaches the top-left corner; a 200x50 widget gives (-100, 25).
			Vector3 pos = new Vector3( -Transform.Width * 0.5f, Transform.Height * 0.5f );
			m_LORLEBEXTextLabel.transform.localPosition = pos;
		}
	}
	
	public void UpdateLORLEBEXTextLabelDimension()
	{
		if( m_LORLEBEXTextLabel != null )
		{
			Vector2 dimension = new Vector2( Transform.Width, Transform.Height );
			m_LORLEBEXTextLabel.TextFieldSize = dimension;
		}
	}
	
	
	private void SetFontStyle( exSpriteFontStyle in_style )
	{
		if( m_LORLEBEXTextLabel != null && in_style != null )
		{
			m_LORLEBEXTextLabel.LockPropChange();
			
			m_LORLEBEXTextLabel.SetTopAndBottomColor( in_style.TopColor, in_style.BotColor );
			m_LORLEBEXTextLabel.EnableOutline = in_style.OutlineEnable;
			m_LORLEBEXTextLabel.OutLineWidth = in_style.OutlineWidth;
			m_LORLEBEXTextLabel.OutlineColor = in_style.OutlineColor;
			m_LORLEBEXTextLabel.EnableShadow = in_style.ShadowEnable;
			m_LORLEBEXTextLabel.ShadowDistance = in_style.ShadowOffset;
			m_LORLEBEXTextLabel.ShadowColor = in_style.ShadowColor;
			// The cast truncates, so 18 * 1.25 = 22.5 becomes 22.
			m_LORLEBEXTextLabel.FontSize = (int)(BASE_FONT_SIZE * in_style.ExtraSize);
				
			m_LORLEBEXTextLabel.UnlockPropChange();
		}
	}
	
	/// <summary>
	/// Walks the markup with currentChar plus a lookahead nextChar. Plain characters are copied
	/// into formatedTextCharList and counted in addedCharIndex, which is the output position where
	/// colour ranges start and end.
	/// </summary>
	private void SetTextWithStyleRegions(string in_text)
	{
		// Empty input clears the label. Without a format table, the markup is shown as-is and is
		// not parsed.
		if( string.IsNullOrEmpty( in_text ) ) {
			m_LORLEBEXTextLabel.Text = string.Empty;
			return;
		}

		if( m_fontFormatTable == null ) {
			m_LORLEBEXTextLabel.Text = in_text;
			return;
		}

		_originalText = in_text;

		List< char > textList = new List<char>( in_text.ToCharArray() );
		List< char > formatedTextCharList = new List<char>( in_text.Length );

		Stack<lorlebex_ColorRangeType> stylesToAdd = new Stack<lorlebex_ColorRangeType>();  
		Stack<lorlebex_ColorRangeType> tagStack = new Stack<lorlebex_ColorRangeType>();  

		int addedCharIndex = 0;

		List<char>.Enumerator charIt = textList.GetEnumerator();
		char currentChar;
		char nextChar;
		if( charIt.MoveNext() ) {
			currentChar = nextChar = charIt.Current;
		} else {
			m_LORLEBEXTextLabel.Text = null;
			return;
		}

		bool isEnd = false;
		while ( !isEnd ) 
		{
			currentChar = nextChar;
			if( charIt.MoveNext() ) {
				nextChar = charIt.Current;
			} else {
				isEnd = true;
			}
			
			// add text's inner tags
			bool isTagFound = false;

			// A '#' that is the last character is never treated as a tag and is copied as text.
			if( IsSpecialTagChar( currentChar ) && !isEnd ) {
				if( IsSpecialTagChar( nextChar ) ) {

					// '##' closes the newest open range, and its length is the number of output
					// characters since it opened; a range opened at 3 and closed at 8 has length
					// 5. With nothing open, the first '#' is copied as text and the second is then
					// examined as a possible tag start.
					if( tagStack.Count > 0 ) {
						lorlebex_ColorRangeType topType = tagStack.Pop();
						topType.lenght = addedCharIndex - topType.startCharIndex;
						stylesToAdd.Push( topType );
						isTagFound = true;
					}
				} else if( nextChar == '@') {
					// When SyncQueue is not instantiated, the enumerator comes back unmoved, so
					// only '#@' is dropped and the digits follow as ordinary text.
					charIt = FormatTime( charIt, formatedTextCharList, ref addedCharIndex );
					isTagFound = true;
				} else {
					// Any other character after '#' is looked up as a style key; an unknown key
					// leaves the '#' as text.
					exSpriteFontStyle fontStyle = m_fontFormatTable.GetStyle(nextChar);
					if( fontStyle != null ) {
						// A length of -1 marks the range as open until '##' closes it.
						lorlebex_ColorRangeType type = new lorlebex_ColorRangeType(addedCharIndex, -1, fontStyle.TopColor, fontStyle.BotColor);
						tagStack.Push(type);
						isTagFound = true;
					}
				}
			}

			if( !isTagFound ) {
				++addedCharIndex;
				formatedTextCharList.Add( currentChar ); 
			} else {
				// A tag consumes two characters, so the lookahead advances once more before the
				// next iteration.
				if( charIt.MoveNext() ) {
					nextChar = charIt.Current;
				} else {
					isEnd = true;
				}
				continue;
			}
			
		}
		
		// Ranges still open when the text ends are discarded; only closed ones are applied.
		m_LORLEBEXTextLabel.ClearColorRanges();
		while ( stylesToAdd.Count > 0 ) {
			m_LORLEBEXTextLabel.SetColorRange( stylesToAdd.Pop() );
		}
		
		m_LORLEBEXTextLabel.Text = new String(formatedTextCharList.ToArray());
		m_LORLEBEXTextLabel.CommitPropChange();
	}
	
	public const char AT_CHAR = '@';
	private List<char>.Enumerator FormatTime( List<char>.Enumerator currentCharIt, List<char> formatedTextCharList, ref int addedCharIndex )
	{
		// Expects the enumerator on the '@'. It reads characters up to the next '#' and leaves the
		// enumerator on that '#' for the caller to step past.
		if (!SyncQueue.isInstantinated) { return currentCharIt; }

		if( !currentCharIt.MoveNext() ) {
			return currentCharIt;
		}

		char c = AT_CHAR;
		System.Text.StringBuilder sbr = new System.Text.StringBuilder( 10 );
		while ( (c = currentCharIt.Current ) != SPECIAL_TAG_CHAR ) {
			// If there is no closing '#', the rest of the text is consumed and nothing is
			// appended.
			if( !currentCharIt.MoveNext() ) {
				return currentCharIt;
			}
			sbr.Append( c );
		}
		
		string str = sbr.ToString();

		int timeSec = 0;
		// Contents that are not a number insert nothing.
		if( !int.TryParse( str, out timeSec ) ) {
			return currentCharIt;
		}

		// A positive difference means the timestamp is in the past. With server time 1000, a tag
		// of 940 gives 60 and the past format, while a tag of 1060 gives -60 and the future format
		// showing 60.
		int currentTime = SyncQueue.get.serverTimeSec - timeSec;

		SetupTimeStrings ();

		string timeFormat;
		if( currentTime >= 0 ){			
			timeFormat = TimeInPastString;
		} else {
			timeFormat = TimeInFutureString;
		}

		str = string.Format( timeFormat, FormUtility.FormatSecondsTwoMaxNoZeros( Math.Abs(currentTime), false, true ) );

		addedCharIndex += str.Length;
		formatedTextCharList.AddRange( str.ToCharArray() );

		// Registers with the timer manager at most once, until OnDisable clears the flag.
		if( !m_timerRegistered )
		{
			SpriteTimerManager.get.RegisterSprite( this );
			m_timerRegistered = true;				
		}
		
		return currentCharIt;
	}

	public string TimeInPastString = string.Empty;
	public string TimeInFutureString = string.Empty;
	/// <summary>
	/// A format that is exactly "{0}", as set by SetEmptyTimerStrings, is kept; any other value is
	/// replaced from the dialog strings on every call.
	/// </summary>
	private void SetupTimeStrings ()
	{
		//quick fix
		if( TimeInPastString != "{0}" ) {
			TimeInPastString = GlobalConstants.DialogStrings.TimeInPastFormat;
		}
		
		//quick fix
		if( TimeInFutureString != "{0}" ) {
			TimeInFutureString = GlobalConstants.DialogStrings.TimeInFutureFormat;
		}
	}

	private bool m_timerRegistered = false;
	protected override void OnDisable ()
	{
		SpriteTimerManager.get.UnregisterSprite(this);
		m_timerRegistered = false;
		base.OnDisable ();
	}
	
	const char SPECIAL_TAG_CHAR = '#';
	private static bool IsSpecialTagChar( char in_char )
	{
		return in_char == SPECIAL_TAG_CHAR;
	}
	
	private exSpriteFontStyle m_defaultFontStyle = null;
	private exSpriteFontStyle GetDefaultFontStyle()
	{
		if( m_defaultFontStyle == null ) {
			m_defaultFontStyle = new exSpriteFontStyle();
		}
		return m_defaultFontStyle;
	}

	/// <summary>
	/// Re-parses the last marked-up text, which recomputes any inserted times.
	/// </summary>
	public void RefreshTextWithColor() {
		TextWithColor = _originalText;
	}


	internal void SetEmptyTimerStrings()
	{
		// With both formats set to "{0}", time tags show only the formatted duration, because
		// SetupTimeStrings keeps that value.
		TimeInPastString = "{0}";
		TimeInFutureString = "{0}";
	}
}
}
