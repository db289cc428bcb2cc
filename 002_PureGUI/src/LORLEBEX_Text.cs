// Simple class of text controll
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

/// <summary>
/// Lays out a string as positioned glyph quads inside a textFieldSize box and renders them through
/// LORLEBEX_Mesh. Property setters set dirty flags and call CommitPropChange, which runs text
/// reading, layout, colouring and mesh rebuilding in that order; LockPropChange defers all of it.
/// Glyphs are reference-counted on the shared LORLEBEX_Font: UseGlyph and UnuseGlyph cover every
/// text element, while UseGlyphForRender and UnuseGlyphForRender cover only the characters shown
/// while the component is enabled.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class LORLEBEX_Text : MonoBehaviour {
#region FIELDS AND CONSTANTS
	/// <summary>
	/// Drawn in place of any text element longer than one UTF-16 unit, such as a surrogate pair or
	/// a base letter with combining marks.
	/// </summary>
	private const char ReplaicementUTF32Char = ' ';

	/// <summary>
	/// Serialized by Unity; writing its fields directly sets no dirty flags and triggers no
	/// rebuild, unlike the property setters.
	/// </summary>
	[HideInInspector]
	public TextProperties _privateProperties;

	public bool dontOverrideMaterials = false;

	/// <summary>
	/// While true, CommitPropChange returns at once and leaves the dirty flags set for a later
	/// commit.
	/// </summary>
	private bool m_propChangeIsLock = false;

	[System.Serializable]
	public class TextProperties
	{
		public string text = "Hello LORLEBEX World!";
		public Font font;
		public int fontSize = 16;
		public bool enableShadow = false;
		public bool enableOutline = false;
		public HORIZONTAL_ALIGMENT_ENUM horizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
		public VERTICAL_ALIGMENT_ENUM verticalAligment;
		public TEXT_CLIP_METOD_ENUM textClipMetod;
		public float lineSpacing = 1f;
		public Color fontColorTop = new Color(1f, 1f, 1f, 1f);
		public Color fontColorBottom = new Color(1f, 1f, 1f, 1f);	
		public Color shadowColor = new Color(0f, 0f, 0f, 1f);
		public Vector3 shadowDistance = new Vector3(1f, -1f, 0f);
		public Color outlineColor = new Color(0f, 0f, 0f, 1f);
		public float outLineWidth = 2f;
		/// <summary>
		/// 0 keeps fontSize in virtual units and 1 applies the full pixel-per-unit scale; see
		/// GetScaledFontSize.
		/// </summary>
		public float fontSizeScaleFactor = 1.0f;

		/// <summary>
		/// In world units; multiplied by the pixel unit size to give the layout box in pixels.
		/// </summary>
		public Vector2 textFieldSize = new Vector2(200f, 50f);
		public TEXT_CLIP_BY_LIMIT_ENUM textClipByLimit = TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_NO_CLIP;
	}

	private Mesh textMesh = null;
	private MeshFilter textMeshFilter = null;
	private Material fontMaterial = null;

	private Renderer m_textRenderer = null;
	private LORLEBEX_Font m_lorlebexFont = null;
	private LORLEBEX_Mesh m_lorlebexMesh = null;

	// build variant
	private bool m_useBreakTextChar = true;

	// work velue:
	private List<lorlebex_CharSetupType> m_charSetupList = new List<lorlebex_CharSetupType>();
	/// <summary>
	/// The part of m_charSetupList actually placed on lines, in line order, plus the break glyph
	/// when the text is clipped; this is the list the mesh draws.
	/// </summary>
	private List<lorlebex_CharSetupType> m_charSetupForRenderList = new List<lorlebex_CharSetupType>();
	private List<lorlebex_ColorRangeType> m_colorRangeList = new List<lorlebex_ColorRangeType>();

	/// <summary>
	/// Shared by every clipped layout; its glyph comes from GetBreakTextEndGlyph and is released
	/// before being replaced.
	/// </summary>
	private lorlebex_CharSetupType m_breakTextCharSetup = null;
	/// <summary>
	/// Text box in pixels, recomputed from textFieldSize on every layout.
	/// </summary>
	private Vector2 m_maxTextDimension;
	private Vector2 m_currentTextPossitionOffset;
	private Vector2 m_currentTextDimension;
	private Vector2 m_currentTextLinesDimension; // work like text dimension, but without begin or end spaces on lines
	/// <summary>
	/// Pixel size used for every glyph request; compared with GetScaledFontSize to decide whether
	/// glyphs must be requested again.
	/// </summary>
	private int m_internalFontSize;
	private bool m_isVerticalAligmentByRealTextDimension = false;

	private Vector2 m_currentCursorLTPosition;
	private Vector2 m_currentCursorDimension;

	/// <summary>
	/// Dirty flags consumed by CommitPropChange in declaration order; each reset step sets the
	/// flags for the steps after it.
	/// </summary>
	private bool m_needResetAndReadText;
	private bool m_needResetCharsOffsets;
	private bool m_needResetCharsColors;
	private bool m_needRebuildBuffers;
	
	/// <summary>
	/// True between OnEnable and OnDisable; only then are render glyphs held on the font texture
	/// and the mesh rebuilt.
	/// </summary>
	private bool m_isUsedByGraphics = false;
	/// <summary>
	/// The font's texture generation as of the last setup or notice; a mismatch means the font
	/// texture was rebuilt without this field being notified.
	/// </summary>
	private int m_restoreFontTextureGeneration;// check it if prop.change

	private bool m_isInit = false;

	[HideInInspector]
	public bool GUIChanged;
#endregion

#region PUBLIC FUNCTION AND PROPERTIES
	// Size of field where text will be draw in virtual screens(scaled)
	public Vector2 TextFieldSize {
		get {
			return _privateProperties.textFieldSize;
		}
		set {
			if(_privateProperties.textFieldSize != value) {
				// SelfInit runs before the write, so a freshly added component gets its properties
				// and font before the first commit.
				SelfInit();
				_privateProperties.textFieldSize = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	/// <summary>
	/// Lock TextField changed. Use Naccessary
	/// </summary>
	public void LockPropChange() {
		m_propChangeIsLock = true;
	}

	/// <summary>
	/// Unlock the prop chang.
	/// </summary>
	public void UnlockPropChange() {
		m_propChangeIsLock = false;
		CommitPropChange();
	}

	// SET AND GET TextProperyties!!!
	public string Text {
		get {
			return _privateProperties.text;
		}

		set {
			// Also passes when the field is not yet initialised, so the first assignment performs
			// setup even if the value is unchanged.
			if(_privateProperties.text != value || m_isInit == false) {
				SelfInit();
				_privateProperties.text = value;
				SafeSetNeedResetAndReadText();
			}
		}
	}
	public Font FontType {
		get {
			return _privateProperties.font;
		}
		// No equality check; ChangeFont runs SetupAll, which switches the LORLEBEX_Font only when
		// it wraps a different Unity font.
		set {
			_privateProperties.font = value;
			ChangeFont(value);			
		}
	}
	public int FontSize {
		get {
			return _privateProperties.fontSize;
		}
		set {
			if(_privateProperties.fontSize != value) {
				SelfInit();
				_privateProperties.fontSize = value;
				// Re-reading the text requests every glyph again, so it is skipped when the
				// truncated pixel size stays the same.
				if(m_internalFontSize != GetScaledFontSize()) {
					SafeSetNeedResetAndReadText();
				}
			}
		}
	}
	public float FontSizeScaleFactor {
		get {
			return _privateProperties.fontSizeScaleFactor;
		}
		set {
			if(_privateProperties.fontSizeScaleFactor != value) {
				SelfInit();
				_privateProperties.fontSizeScaleFactor = value;
				// Example: with pixel unit size 1 the scaled size equals fontSize for any factor,
				// so nothing is re-read.
				if(m_internalFontSize != GetScaledFontSize()) {
					SafeSetNeedResetAndReadText();
				}
			}
		}

	}
	public HORIZONTAL_ALIGMENT_ENUM HorizontalAligment {
		get {
			return _privateProperties.horizontalAligment;
		}
		set {
			if(_privateProperties.horizontalAligment != value) {
				SelfInit();
				_privateProperties.horizontalAligment = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public VERTICAL_ALIGMENT_ENUM VerticalAligment {
		get {
			return _privateProperties.verticalAligment;
		}
		set {
			if(_privateProperties.verticalAligment != value) {
				SelfInit();
				_privateProperties.verticalAligment = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public TEXT_CLIP_METOD_ENUM ClipMetod {
		get {
			return _privateProperties.textClipMetod;
		}
		set {
			if(_privateProperties.textClipMetod != value) {
				SelfInit();
				_privateProperties.textClipMetod = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public TEXT_CLIP_BY_LIMIT_ENUM ClipLimit {
		get {
			return _privateProperties.textClipByLimit;
		}
		set {
			if(_privateProperties.textClipByLimit != value) {
				SelfInit();
				_privateProperties.textClipByLimit = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public float LineSpacing {
		get {
			return _privateProperties.lineSpacing;
		}
		set {
			if(_privateProperties.lineSpacing != value) {
				SelfInit();
				_privateProperties.lineSpacing = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public Color FontColorTop {
		get {
			return _privateProperties.fontColorTop;
		}
		set {
			if(_privateProperties.fontColorTop != value) {
				SelfInit();
				_privateProperties.fontColorTop = value;
				// Marks layout dirty, which in turn flags a mesh rebuild; FillMesh reads the
				// gradient colours directly from these properties.
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public Color FontColorBottom {
		get {
			return _privateProperties.fontColorBottom;
		}
		set {
			if(_privateProperties.fontColorBottom != value) {
				SelfInit();
				_privateProperties.fontColorBottom = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public bool EnableShadow {
		get {
			return _privateProperties.enableShadow;
		}
		set {
			if(_privateProperties.enableShadow != value) {
				SelfInit();
				_privateProperties.enableShadow = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public Color ShadowColor {
		get {
			return _privateProperties.shadowColor;
		}
		set {
			if(_privateProperties.shadowColor != value) {
				SelfInit();
				_privateProperties.shadowColor = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public Vector3 ShadowDistance {
		get {
			return _privateProperties.shadowDistance;
		}
		set {
			if(_privateProperties.shadowDistance != value) {
				SelfInit();
				_privateProperties.shadowDistance = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public bool EnableOutline {
		get {
			return _privateProperties.enableOutline;
		}
		set {
			if(_privateProperties.enableOutline != value) {
				SelfInit();
				_privateProperties.enableOutline = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public Color OutlineColor {
		get {
			return _privateProperties.outlineColor;
		}
		set {
			if(_privateProperties.outlineColor != value) {
				SelfInit();
				_privateProperties.outlineColor = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}
	public float OutLineWidth {
		get {
			return _privateProperties.outLineWidth;
		}
		set {
			if(_privateProperties.outLineWidth != value) {
				SelfInit();
				_privateProperties.outLineWidth = value;
				m_needResetCharsOffsets = true;
				CommitPropChange();
			}
		}
	}

	// color management functions:
	public void SetColorRange(int in_startIndex, int in_lenght, Color in_topColor, Color in_colorButton) {
		// Indices count entries of m_charSetupList, one per text element including newlines, not
		// string chars or rendered glyphs.
		lorlebex_ColorRangeType colorRange  = new lorlebex_ColorRangeType(in_startIndex, in_lenght, in_topColor, in_colorButton);
		SetColorRange(colorRange);
	}
	public void SetColorRange(lorlebex_ColorRangeType in_colorRange) {
		// Ranges accumulate, and where they overlap the later ones win; nothing is applied until
		// AplayColorRanges or another commit.
		m_colorRangeList.Add(in_colorRange);
		m_needResetCharsColors = true;
	}
	public void ClearColorRanges() {
		m_colorRangeList.Clear();
		m_needResetCharsColors = true;
	}
	public bool ColorRangeIsEmpty() {
		return m_colorRangeList.Count == 0;
	}
	public void AplayColorRanges() {
		CommitPropChange();
	}

	// get internal dimensions
	public Vector2 GetTextDimension(bool in_internalScale = false) {
		// Internal values are in pixels; by default they are divided by the pixel unit size, so
		// 216 pixels at 108 pixels per unit returns 2.
		if(in_internalScale) {
			return m_currentTextDimension;
		} else {
			Vector2 scaledTempCopy = m_currentTextDimension;
			ScaleVector(ref scaledTempCopy);
			return scaledTempCopy;
		}
	}
	public Vector2 GetCursorPosition(bool in_internalScale = false) {
		if(in_internalScale) {
			return m_currentCursorLTPosition;
		} else {
			Vector2 scaledTempCopy = m_currentCursorLTPosition;
			ScaleVector(ref scaledTempCopy);
			return scaledTempCopy;
		}
	}
	public Vector2 GetCursorDimension(bool in_internalScale = false) {
		if(in_internalScale) {
			return m_currentCursorDimension;
		} else {
			Vector2 scaledTempCopy = m_currentCursorDimension;
			ScaleVector(ref scaledTempCopy);
			return scaledTempCopy;
		}
	}
	private void ScaleVector(ref Vector2 in_vector) {
		in_vector = in_vector / LORLEBEX_FontMgr.instance.GetPixelUnitSize();
	}

	/// <summary>
	/// Records the font's new generation and forces a mesh rebuild, unlocking changes first so the
	/// commit is not skipped.
	/// </summary>
	public void OnNotifyWhatFontTextureWasRebuilt(int in_restoreFontTextureGeneration) {
		m_needRebuildBuffers = true;
		m_restoreFontTextureGeneration = in_restoreFontTextureGeneration;
		UnlockPropChange();
		CommitPropChange();
	}
	/// <summary>
	/// Restore used font texture, after when FontMgr clean internal textures, and change generation.
	/// </summary>
	public void ForceReuseAllGlyphs() {
		// reuse glyphs
		for(int i = 0; i < m_charSetupList.Count; ++ i) {
			// Takes one more use of each glyph, by character index, at the current internal size;
			// the break glyph is requested at its own stored size.
			m_lorlebexFont.UseGlyph(m_internalFontSize, Convert.ToChar(m_charSetupList[i].glyphPtr.info.index));
		}
		if(m_breakTextCharSetup != null) {
			m_lorlebexFont.UseGlyph(m_breakTextCharSetup.glyphPtr.info.size, Convert.ToChar(m_breakTextCharSetup.glyphPtr.info.index));
		}
	}
	// PRIVATE UNITY FONT MANAGEMENT FUNCTION
	private void SetUnityFont(Font in_unityFontPtr) {
		if(in_unityFontPtr != _privateProperties.font) {
			SetupAll(in_unityFontPtr);
			_privateProperties.font = in_unityFontPtr;
		}
	}

	public List<lorlebex_CharSetupType> GetCharSetupForRenderList() {
		return m_charSetupForRenderList;
	}
#endregion

#region INTERNAL FUNCTIONS
	/// <summary>
	/// Scale and mesh are updated only while the component is enabled; a disabled field keeps
	/// m_needRebuildBuffers set until it is enabled.
	/// </summary>
	public void CommitPropChange() {
		if(m_propChangeIsLock) {
			return;
		}
		if(m_needResetAndReadText) {
			ResetAndReadText();
		}
		if(m_needResetCharsOffsets) {
			ResetCharsOffsets();
		}
		if(m_needResetCharsColors) {
			ResetCharsColors();
		}
		if(m_isUsedByGraphics) {
			if(m_needRebuildBuffers) {
				// The rebuild still goes ahead on a mismatch; the message only reports it.
				if(m_lorlebexFont.RestoreFontTextureGeneration != m_restoreFontTextureGeneration) {
					string errText = "LORLEBEX BUG: TextField restore texture generation != Font generation while RebuldBuffers";
					LORLEBEX_FontMgr.SendMessageOnGame( errText, true);
					zalleZo.Warn(this, errText);
				}
				RebuildBuffers();
			}
			// Layout is done in pixels, so the transform is scaled down by the pixel unit size; at
			// 108 pixels per unit the scale is 1/108, so one layout pixel covers one screen pixel.
			float wordScale = 1.0f/( LORLEBEX_FontMgr.instance.GetPixelUnitSize());
			transform.localScale = new Vector3(wordScale, wordScale, 1.0f);
		}
	}
			
	private void ResetAndReadText() {
		m_needResetAndReadText = false;
		// The size is fixed here; every glyph of this text is requested at it until the next
		// re-read.
		m_internalFontSize = GetScaledFontSize();
		// Earlier uses are returned before new ones are taken, keeping the font's per-glyph counts
		// balanced.
		FreeAllGlyphsFromFont();

		if(!string.IsNullOrEmpty(_privateProperties.text)) {
			lorlebex_CharSetupType charSetupPtr;
			string tmpTextElement;
			// Walks text elements rather than chars, so a surrogate pair or a combining sequence
			// makes a single char setup.
			TextElementEnumerator charEnum = StringInfo.GetTextElementEnumerator(_privateProperties.text);
			while( charEnum.MoveNext() ) 
			{
				charSetupPtr = new lorlebex_CharSetupType();
				tmpTextElement = charEnum.GetTextElement();				
				if(tmpTextElement.Length > 1) {
					// unsupport utf32 character, we need replaice it with some supported char
					charSetupPtr.glyphPtr = m_lorlebexFont.UseGlyph(m_internalFontSize, LORLEBEX_Text.ReplaicementUTF32Char);
				} else {
					// Convert.ToChar needs a one-char string, which the length check guarantees
					// here.
					charSetupPtr.glyphPtr = m_lorlebexFont.UseGlyph(m_internalFontSize, Convert.ToChar(tmpTextElement));
				}
				m_charSetupList.Add(charSetupPtr);
			}
		}

		m_needResetCharsOffsets = true;
		m_needResetCharsColors = true;
	}
	
	private void ResetCharsOffsets() {
		// The order matters: vertical alignment needs the line list built by the fill step, and
		// the cursor needs the offsets from both alignment passes.
		m_needResetCharsOffsets = false;

		// compute max text dimension
		m_maxTextDimension = _privateProperties.textFieldSize * LORLEBEX_FontMgr.instance.GetPixelUnitSize();
		
		// init vars
		List<lorlebex_TextLineType> textLinePtrList = new List<lorlebex_TextLineType>(8);
		
		// start calculate text
		if(m_isUsedByGraphics) {
			// Render holds on the old visible subset are dropped before the list is rebuilt and
			// taken again afterwards, so characters that no longer fit stop holding space in the
			// font texture.
			ReleaceRenderGlyphsFromFontTexture();
		}
		m_charSetupForRenderList.Clear();
		FillLinesByChars(textLinePtrList); // this also set main letters parameters in width and etc to true place     * >>>


		if(m_isUsedByGraphics) {
			HoldRenderGlyphsFromFontTexture();
		}

		DoHAlignForLines(textLinePtrList);
		DoVAlignForLines(textLinePtrList);

		UpdateCursorPositionAndDimension(textLinePtrList);
		// ... for cursor position work need currentHeightOffset from text line >>> 

		textLinePtrList.Clear();

		m_needRebuildBuffers = true;

	}
	private void ResetCharsColors() {		
		m_needResetCharsColors = false;

		// Per-char colours are first reset to the font colours; with no ranges nothing more is applied.
		int charSetupListLenght = m_charSetupList.Count;
		for(int i = 0; i < m_charSetupList.Count; ++ i) {
			m_charSetupList[i].selfColorTop 	= _privateProperties.fontColorTop;
			m_charSetupList[i].selfColorButton 	= _privateProperties.fontColorBottom;
		}

		if(ColorRangeIsEmpty()) {
			m_needRebuildBuffers = true;
			return;
		}

		for(int i = 0; i < m_colorRangeList.Count; ++ i) {
			lorlebex_ColorRangeType colorRange = m_colorRangeList[i];
			int startIndex = colorRange.startCharIndex;
			// A range that starts past the end is skipped, and one that runs past the end is cut;
			// start 3 with length 10 on 5 elements colours only indices 3 and 4.
			if(startIndex >= charSetupListLenght) {
				continue;
			}

			// calculate end index of range
			int endIndex = startIndex + colorRange.lenght;
			if(endIndex > charSetupListLenght) {
				endIndex = charSetupListLenght;
			}
			
			// set color for interval
			for(int j = startIndex; j < endIndex; ++ j) {
				m_charSetupList[j].selfColorTop 	= colorRange.colorTop;
				m_charSetupList[j].selfColorButton = colorRange.colorButton;
			}
		}

		m_needRebuildBuffers = true;
	}
	/// <summary>
	/// Collects characters into words in fromLine and moves each finished word onto the current
	/// line. A new line starts on a newline code or when a word no longer fits. maxAviableLines
	/// counts how many more lines clipping allows; when another line is needed at 0, the loop stops
	/// and the last line is trimmed to end with the break glyph.
	/// </summary>
	private void FillLinesByChars(List<lorlebex_TextLineType> inout_textLinePtrListRef) {
		
		// var
		lorlebex_TextLineType textLinePtr = new lorlebex_TextLineType();
		inout_textLinePtrListRef.Add(textLinePtr);
		bool needUpdateSrcLine = false;
		
		// Starts one font size down; used when counting how many more lines fit in the box.
		float currentHeightOffset = m_internalFontSize;
		float spacingInPixels = LineSpacing * m_internalFontSize;
		
		int maxAviableLines = 0;
		if(ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP) {
			if(spacingInPixels > 0) {
				// Example: a box 100 pixels high with a 20-pixel font and spacing 1.0 gives
				// floor((100-20)/20) = 4 extra lines, 5 in all.
				maxAviableLines = (int) Math.Floor( Math.Max(m_maxTextDimension.y - currentHeightOffset, 0) / spacingInPixels);
			} else {
				Debug.LogWarning("LORLEBEX_Text spacingInPixels is not positive" + _privateProperties.text);
			}
		}
		
		// var
		lorlebex_TextLineType fromLine = new lorlebex_TextLineType();
		lorlebex_CharSetupType charSetupPtr = null;
		lorlebex_CharSetupType charNextSetupPtr = null;
		{ // get first char ptr
			List<lorlebex_CharSetupType>.Enumerator charEnum = m_charSetupList.GetEnumerator();
			// Empty text leaves one empty line in the list and nothing to render.
			if(charEnum.MoveNext()) {
				charSetupPtr = charNextSetupPtr = charEnum.Current;
			} else {
				return;
			}

			// do work:
			bool breakMainLoop = false;
			bool isLastCircle = false;
			// charSetupPtr is the current char and charNextSetupPtr the one after it; on the last
			// pass the lookahead is null and isLastCircle is already true, which guards every
			// later use of the next char.
			while(isLastCircle == false) {
				charSetupPtr = charNextSetupPtr;

				// fill text lines struct:
				if(charEnum.MoveNext()) {
					charNextSetupPtr = charEnum.Current;
				} else {
					isLastCircle = true;
					charNextSetupPtr = null;
				}

				// test breake
				if(charSetupPtr.glyphPtr.info.index == 10)
				{
					if(maxAviableLines == 0) {
						if(ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP || ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.ONE_LINE_CLIP) {
							breakMainLoop = true;
							break;
						}
					}
					// NEW LINE TEST
					
					// append new line:
					textLinePtr = new lorlebex_TextLineType();
					inout_textLinePtrListRef.Add(textLinePtr);
					currentHeightOffset += spacingInPixels;
					maxAviableLines -= 1;
					needUpdateSrcLine = true;
					continue;
				}
				
				// add setup solid char to render list
				AddCharToSolidCharSet(fromLine, charSetupPtr);
				
				bool isTestedCharSpace = false;
				// if predicted existence next char
				if(isLastCircle == false) {
					// If the next char would bring the word to the box width, the word is flushed
					// now, so an overlong word can still wrap mid-word.
					float predictedNewLenght = fromLine.lenght + charNextSetupPtr.glyphPtr.info.width;
					if(predictedNewLenght >= m_maxTextDimension.x) {
						isTestedCharSpace = true;
					}
				} 
				
				// do work:
				if(isLastCircle
				   || charSetupPtr.glyphPtr.IsBreakinWord()
				   || charNextSetupPtr.glyphPtr.IsBreakinWord()
				   || isTestedCharSpace)
				{
					float maxAviableLenghtThisLine = 0;
					
					// test clip
					if(ClipLimit != TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP) {
						// try put line to textLinePtr
						maxAviableLenghtThisLine = Math.Max(m_maxTextDimension.x - textLinePtr.lenght, 0);
						// If the word fits it is appended; otherwise the line is marked full, for
						// justify, and the word moves to a new line unless the budget is used up
						// or the word alone is as wide as the box.
						if(fromLine.lenght <= maxAviableLenghtThisLine) {
							MergeToLineAndClearSrc(textLinePtr, fromLine, needUpdateSrcLine);
						} else {
							textLinePtr.isCompletelyFilledRow = true;
							// try - test clip by height of box:
							if(maxAviableLines == 0) {
								if(ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP || ClipLimit == TEXT_CLIP_BY_LIMIT_ENUM.ONE_LINE_CLIP) {
									breakMainLoop = true;
									break;
								}
							}
							
							if(fromLine.lenght < m_maxTextDimension.x) {
								// append new line:
								textLinePtr = new lorlebex_TextLineType();
								// A space word that arrives first on this new line is discarded by
								// MergeToLineAndClearSrc, so wrapped lines do not begin with a
								// space.
								textLinePtr.needClearFiestSpaceAfterWordTransfer = true;
								inout_textLinePtrListRef.Add(textLinePtr);
								currentHeightOffset += LineSpacing;
								maxAviableLines -= 1;
								needUpdateSrcLine = true;
								MergeToLineAndClearSrc(textLinePtr, fromLine, needUpdateSrcLine);
							} else {
								breakMainLoop = true;
								break;
							}
						}
					} else {
						MergeToLineAndClearSrc(textLinePtr, fromLine, needUpdateSrcLine);
					}
				}
			}
			
			//handle last circle
			// if mileage was brake process and time of shable of end of string, we must draw clip '...'
			if(breakMainLoop == true) {
				if(m_useBreakTextChar) {
					// init glyph ptr
					if(m_breakTextCharSetup == null) {
						m_breakTextCharSetup = new lorlebex_CharSetupType();
					} else {
						// The old break glyph is released before a new one is taken, so each field
						// holds at most one.
						m_lorlebexFont.ReleaceBreakTextEndGlyph(m_breakTextCharSetup.glyphPtr);
					}
					m_breakTextCharSetup.glyphPtr = m_lorlebexFont.GetBreakTextEndGlyph(m_internalFontSize);
  				}
				float breakTextCharSetupDeltaLenght = m_breakTextCharSetup.glyphPtr.info.width;
								
				// add line breaked by _maxTextDimension.
				// its clip string by width of clip char '...'
				if(ClipMetod == TEXT_CLIP_METOD_ENUM.TEXT_CLIP) {
					MergeToLineAndClearSrc(textLinePtr, fromLine, needUpdateSrcLine);
				}
				float currentMaxLenLeft = m_maxTextDimension.x - (textLinePtr.lenght + (m_useBreakTextChar ? breakTextCharSetupDeltaLenght : 0));
				for(int i = textLinePtr.charSetupList.Count - 1; currentMaxLenLeft < 0 && i != -1; -- i) {
					float delta = textLinePtr.charSetupList[i].glyphPtr.info.width;
					currentMaxLenLeft += delta;
					textLinePtr.lenght -= delta;
					textLinePtr.charSetupList.RemoveAt(i);
				}
				
				// add break clip '...' at end of string
				if(m_useBreakTextChar && currentMaxLenLeft >= 0) {
					textLinePtr.charSetupList.Add(m_breakTextCharSetup);
					textLinePtr.lenght += breakTextCharSetupDeltaLenght;
				}
			}
			
			// copying others lines
			int textLineRestRange = inout_textLinePtrListRef.Count - 1;
			for(int i = 0; i < textLineRestRange; ++ i) {
				textLinePtr = inout_textLinePtrListRef[i];
				RemoveBoundarySpaceChars( textLinePtr, false );
				m_charSetupForRenderList.AddRange(textLinePtr.charSetupList);
			}
			m_charSetupForRenderList.AddRange(inout_textLinePtrListRef[textLineRestRange].charSetupList);
		}
	}
	/// <summary>
	/// Builds a word's extents: topPos keeps the highest glyph top and bottomPos the lowest bottom,
	/// both starting from 0, and the length sums advances.
	/// </summary>
	private void AddCharToSolidCharSet(lorlebex_TextLineType inout_solidCharSet, lorlebex_CharSetupType in_charSetupPtr) {
		if(in_charSetupPtr.glyphPtr.IsControl()) {
			return;
		}
		
		if(inout_solidCharSet.topPos < in_charSetupPtr.glyphPtr.GetTopPos()) {
			inout_solidCharSet.topPos = in_charSetupPtr.glyphPtr.GetTopPos();
		}
		if(inout_solidCharSet.bottomPos > in_charSetupPtr.glyphPtr.GetBottomPos()) {
			inout_solidCharSet.bottomPos = in_charSetupPtr.glyphPtr.GetBottomPos();
		}
		inout_solidCharSet.lenght += in_charSetupPtr.glyphPtr.GetAdvance();
		inout_solidCharSet.charSetupList.Add(in_charSetupPtr);
		// A word's first char is recorded only once, so each word contributes one start entry when
		// merged.
		if(inout_solidCharSet.startWordCharSetupList.Count == 0) {
			inout_solidCharSet.startWordCharSetupList.Add(in_charSetupPtr);
		}
	}
	
	/// <summary>
	/// Moves a word onto a line, extending the line's length and vertical extents and recording the
	/// word's first char for justify; a leading space on a freshly wrapped line is discarded
	/// instead. The source word is cleared either way.
	/// </summary>
	private void MergeToLineAndClearSrc(lorlebex_TextLineType inout_toMerge, lorlebex_TextLineType in_fromMerge, bool in_clearSpaceLetters)
	{
		if(in_fromMerge.charSetupList.Count == 0) {
			return;
		}
		bool needClearSpaceLetter = false;
		
		if( in_clearSpaceLetters == true
		  && inout_toMerge.needClearFiestSpaceAfterWordTransfer == true
		  && in_fromMerge.charSetupList[0].glyphPtr.info.index == 32)
		{
			needClearSpaceLetter = true;
		}
		
		// The leading-space check applies only to the first word merged after a wrap.
		inout_toMerge.needClearFiestSpaceAfterWordTransfer = false;
		if(needClearSpaceLetter == true) {
			ClearLine(in_fromMerge);
		} else {
			inout_toMerge.lenght += in_fromMerge.lenght;
			inout_toMerge.startWordCharSetupList.Add(in_fromMerge.charSetupList[0]);
			if(inout_toMerge.topPos < in_fromMerge.topPos) {
				inout_toMerge.topPos = in_fromMerge.topPos;
			}
			if(inout_toMerge.bottomPos > in_fromMerge.bottomPos) {
				inout_toMerge.bottomPos = in_fromMerge.bottomPos;		
			}
			
			inout_toMerge.charSetupList.AddRange( in_fromMerge.charSetupList );
			ClearLine(in_fromMerge);
		}
	}
	
	private static bool CheckIsNonSpaceGlyph(lorlebex_CharSetupType in_char) {
		return in_char.glyphPtr.info.index == 32 ? false : true;
	}
	
	/// <summary>
	/// Removes spaces from one end of a line along with their word-start entries; a line made only
	/// of spaces is left unchanged because no non-space char is found.
	/// </summary>
	private void RemoveBoundarySpaceChars( lorlebex_TextLineType inout_textline, bool in_fromBegin) {
		int removedCharsCount = 0;

		lorlebex_CharSetupType nonSpaceGlyphPtr = null;
		lorlebex_CharSetupType nonSpaceStartPtr = null;

		if(in_fromBegin) {
			nonSpaceGlyphPtr = inout_textline.charSetupList.Find(CheckIsNonSpaceGlyph);
			nonSpaceStartPtr = inout_textline.startWordCharSetupList.Find(CheckIsNonSpaceGlyph);
			if(nonSpaceGlyphPtr != null) {
				int nonSpaceGlyphIndex = inout_textline.charSetupList.IndexOf(nonSpaceGlyphPtr);
				int nonSpaceStartIndex = inout_textline.startWordCharSetupList.IndexOf(nonSpaceStartPtr);
				
				removedCharsCount = nonSpaceGlyphIndex;
				// All removed chars are spaces of the same size, so one advance times the count
				// equals their total width.
				inout_textline.lenght -= inout_textline.charSetupList[0].glyphPtr.GetAdvance() * removedCharsCount;
				
				inout_textline.charSetupList.RemoveRange(0, nonSpaceGlyphIndex);
				inout_textline.startWordCharSetupList.RemoveRange(0, nonSpaceStartIndex);
			}
		} else {
			nonSpaceGlyphPtr = inout_textline.charSetupList.FindLast(CheckIsNonSpaceGlyph);
			nonSpaceStartPtr = inout_textline.startWordCharSetupList.FindLast(CheckIsNonSpaceGlyph);

			if(nonSpaceGlyphPtr != null) {
				int nonSpaceGlyphIndex = inout_textline.charSetupList.IndexOf(nonSpaceGlyphPtr);
				int nonSpaceStartIndex = inout_textline.startWordCharSetupList.IndexOf(nonSpaceStartPtr);

				// Example: 6 chars whose last non-space is at index 3 lose 2 trailing spaces.
				removedCharsCount = inout_textline.charSetupList.Count - (nonSpaceGlyphIndex + 1);
				inout_textline.lenght -= inout_textline.charSetupList[inout_textline.charSetupList.Count - 1].glyphPtr.GetAdvance() * removedCharsCount;
				
				int removedStartsCount = inout_textline.startWordCharSetupList.Count - (nonSpaceStartIndex + 1);
				inout_textline.charSetupList.RemoveRange(nonSpaceGlyphIndex + 1, removedCharsCount);
				inout_textline.startWordCharSetupList.RemoveRange(nonSpaceStartIndex + 1, removedStartsCount);
			}

		}
	}	
	private void ClearLine(lorlebex_TextLineType in_TextLine) {
		in_TextLine.lenght = 0;
		in_TextLine.bottomPos = 0;
		in_TextLine.topPos = 0;
		in_TextLine.charSetupList.Clear();
		in_TextLine.startWordCharSetupList.Clear();
	}
	
	/// <summary>
	/// Sets each char's x offset line by line from the alignment, and records the widest line and
	/// the leftmost line start.
	/// </summary>
	private void DoHAlignForLines(List<lorlebex_TextLineType> inout_textLinePtrListRef) {
		float xPosOffset = 0;
		float wordXSpacingForJustyfi = 0;
		m_currentTextDimension.x = 0;
		m_currentTextPossitionOffset.x = m_maxTextDimension.x; // min numeric value test
		for(int i = 0; i < inout_textLinePtrListRef.Count; ++i) {
			lorlebex_TextLineType fromLine = inout_textLinePtrListRef[i];
			if(fromLine.charSetupList.Count == 0) {
				continue;
			}
			xPosOffset = 0;
			wordXSpacingForJustyfi = 0;
			// tune char values
			if(HorizontalAligment != HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT) {
				// Cancels the first glyph's left bearing, so the visible ink starts at the line
				// origin.
				xPosOffset -= fromLine.charSetupList[0].glyphPtr.info.vert.x; // start char visible offset
			}
			if(HorizontalAligment != HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT) {
				LORLEBEX_Glyph charSetup = fromLine.charSetupList[fromLine.charSetupList.Count - 1].glyphPtr;
				if(charSetup.IsVisible()) {
					// Removes the gap between the last glyph's ink and its advance, so centring
					// and right alignment use the visible width.
					fromLine.lenght -= (charSetup.GetAdvance() - charSetup.info.vert.xMax); // end char visible offset
				}
			}
			
			switch (HorizontalAligment) {
			case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT:		break;
			// Example: box 200 with a 150-pixel line starts at 25 when centred and at 50 when
			// right-aligned.
			case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID: 		xPosOffset += (m_maxTextDimension.x - fromLine.lenght) * 0.5f; break;
			case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT: 	xPosOffset += (m_maxTextDimension.x - fromLine.lenght); break;
			case HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_JUSTIFY: 
				int wordCount = fromLine.startWordCharSetupList.Count;
				if(wordCount > 1) 
				{
					// Justify shares the spare width between word starts, with spaces counting as
					// words; 5 words and 40 spare pixels add 10 pixels before each of words 2 to
					// 5.
					wordXSpacingForJustyfi = (m_maxTextDimension.x - fromLine.lenght) / (wordCount - 1);
				} 
				break;
			}
			// find max
			if(m_currentTextDimension.x < fromLine.lenght) {
				m_currentTextDimension.x = fromLine.lenght;
			}
			if(xPosOffset < m_currentTextPossitionOffset.x) {
				// Offsets are floored to whole pixels.
				m_currentTextPossitionOffset.x = (float) System.Math.Floor(xPosOffset);
			}
			
			// chekers for alignment
			lorlebex_CharSetupType nextWordFirstChar = null;
			List<lorlebex_CharSetupType>.Enumerator startWordCharEnum = fromLine.startWordCharSetupList.GetEnumerator();
			bool isJustyfiLine = false;
			
			if(HorizontalAligment == HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_JUSTIFY) {
				// Only lines ended by wrapping are spread; lines ended by a newline, and the last
				// line, keep their natural spacing.
				isJustyfiLine = fromLine.isCompletelyFilledRow;
				
				if(fromLine.startWordCharSetupList.Count > 1) {
					// Moves past the first word start, which gets no extra space, to aim at the
					// second.
					startWordCharEnum.MoveNext();
					startWordCharEnum.MoveNext();
					nextWordFirstChar = startWordCharEnum.Current;
				}
			}
			
			// apply new values
			for(int j = 0; j < fromLine.charSetupList.Count; ++ j)
			{
				lorlebex_CharSetupType charSetup = fromLine.charSetupList[j];
				
				if(isJustyfiLine && nextWordFirstChar != null && charSetup == nextWordFirstChar)
				{
					if(startWordCharEnum.MoveNext()) {
						nextWordFirstChar = startWordCharEnum.Current;
					} else {
						nextWordFirstChar = null;
					}
					// add word spacing
					xPosOffset += wordXSpacingForJustyfi;
				}
				charSetup.offsetXY.x = (float) System.Math.Floor(xPosOffset);
				
				// step by advance to next char position
				xPosOffset += charSetup.glyphPtr.GetAdvance();
			}
		}
		m_currentTextLinesDimension.x = m_currentTextDimension.x;
	}
	/// <summary>
	/// Gives each line one y offset, stepping down by fontSize times LineSpacing from a first line
	/// chosen by the alignment, and sets the text height and vertical position offset.
	/// </summary>
	private void DoVAlignForLines(List<lorlebex_TextLineType> inout_textLinePtrListRef) {
		m_currentTextDimension.y = 0;
		m_currentTextLinesDimension.y = 0;
		m_currentTextPossitionOffset.y = 0;

		int maxLineCount = inout_textLinePtrListRef.Count;
		if(maxLineCount == 0) {
			return;
		}
		
		// default align {VALIGMENT_MID, VALIGMENT_TOP}
		float firstLineHeightOffset;
		// Offsets grow more negative going down from the box top; the first line sits one
		// small-letter height below it, or one ascender for bottom alignment.
		if(VerticalAligment == VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM) {
			firstLineHeightOffset = -m_lorlebexFont.GetAscender(m_internalFontSize);
		} else {
			if(m_isVerticalAligmentByRealTextDimension) {
				firstLineHeightOffset = - inout_textLinePtrListRef[0].topPos;
			} else {
				firstLineHeightOffset = - m_lorlebexFont.GetSmallLetterHeight(m_internalFontSize);
			}
		}
		float linesSpasing = m_internalFontSize * LineSpacing;
		
		float lineAlignOffset = 0;
		
		// calculate text dimension with out valign option:
		m_currentTextDimension.y = (float) System.Math.Floor((maxLineCount - 1) * linesSpasing - firstLineHeightOffset);
		if(m_isVerticalAligmentByRealTextDimension) {
			// add height of last letters
			m_currentTextDimension.y += -inout_textLinePtrListRef[maxLineCount - 1].bottomPos;
		}

		m_currentTextLinesDimension.y = (float) System.Math.Floor(maxLineCount * linesSpasing);
		
		if(VerticalAligment == VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID) {
			// Centring moves the block down by half the spare height; a 100-pixel box with 54
			// pixels of text moves it by 23.
			m_currentTextPossitionOffset.y -= (float) System.Math.Floor( (m_maxTextDimension.y - m_currentTextDimension.y) * 0.5f );
			firstLineHeightOffset = m_currentTextPossitionOffset.y + firstLineHeightOffset; 
			m_currentCursorLTPosition.y = firstLineHeightOffset; 
		} else if(VerticalAligment == VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM) {
			m_currentTextPossitionOffset.y -= (m_maxTextDimension.y - m_currentTextDimension.y);
			firstLineHeightOffset = m_currentTextPossitionOffset.y + firstLineHeightOffset;
		} else if(VerticalAligment == VERTICAL_ALIGMENT_ENUM.V_ALIGN_JUSTIFY) {
			if(maxLineCount > 1) {
				// Vertical justify shares the spare height between lines; a single line stays at
				// the top.
				lineAlignOffset = (m_maxTextDimension.y - m_currentTextDimension.y) / (maxLineCount - 1);
			}
		}
		
		for(int l = 0; l < maxLineCount; ++ l) {
			lorlebex_TextLineType textLinePtr = inout_textLinePtrListRef[l];
			// Every char of a line shares one floored y offset, which is also stored on the line
			// for the cursor.
			float lineHeightOffset = (float) System.Math.Floor(firstLineHeightOffset);
			textLinePtr.currentHeightOffset = lineHeightOffset;
			for(int textLineCount = textLinePtr.charSetupList.Count, charSetupIndex = 0; charSetupIndex < textLineCount; ++ charSetupIndex ) {
				lorlebex_CharSetupType charSetupPtr = textLinePtr.charSetupList[charSetupIndex];
				charSetupPtr.offsetXY.y = lineHeightOffset;
			}
			firstLineHeightOffset -= linesSpasing;
			firstLineHeightOffset -= lineAlignOffset;
		}
	}	
	/// <summary>
	/// The cursor sits after the last rendered char when the last line has any chars, otherwise at
	/// the line start for the alignment; its y is the last line's offset raised by the ascender.
	/// </summary>
	private void UpdateCursorPositionAndDimension(List<lorlebex_TextLineType> inout_textLinePtrListRef) {
		// set cursor position
		if(inout_textLinePtrListRef.Count != 0) {
			lorlebex_TextLineType lastLine = inout_textLinePtrListRef[ inout_textLinePtrListRef.Count - 1];
			if(lastLine.charSetupList.Count != 0) {
				int resultSetupListLenght = m_charSetupForRenderList.Count;
				int lastCharIndex = resultSetupListLenght - 1;
				m_currentCursorLTPosition.x = m_charSetupForRenderList[lastCharIndex].offsetXY.x;
				// move postion by lenght of last char
				m_currentCursorLTPosition.x += m_charSetupForRenderList[lastCharIndex].glyphPtr.GetAdvance();
			} else {
				// hz text align
				m_currentCursorLTPosition.x = 0;
				if(HorizontalAligment == HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID) {
					 m_currentCursorLTPosition.x += m_maxTextDimension.x * 0.5f;
				} else if (HorizontalAligment == HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT) {
					m_currentCursorLTPosition.x += m_maxTextDimension.x;
				}
			}
			m_currentCursorLTPosition.y = lastLine.currentHeightOffset; // it value update in DoValign 
			m_currentCursorLTPosition.y += m_lorlebexFont.GetAscender(m_internalFontSize);
		}

		m_currentCursorDimension.y = m_internalFontSize;
		m_currentCursorDimension.x = 0;
	}
	
	private void RebuildBuffers() {
		m_needRebuildBuffers = false;
		
		// The mesh reads the render list, colours and offsets back from this field through its
		// public accessors.
		m_lorlebexMesh.FillMesh(this);
	}

	private void HoldRenderGlyphsFromFontTexture() {
		for(int i = 0; i < m_charSetupForRenderList.Count; ++ i) {
			m_lorlebexFont.UseGlyphForRender(m_charSetupForRenderList[i].glyphPtr);
		}	
	}
	private void ReleaceRenderGlyphsFromFontTexture() {
		for(int i = 0; i < m_charSetupForRenderList.Count; ++ i) {
			m_lorlebexFont.UnuseGlyphForRender(m_charSetupForRenderList[i].glyphPtr);
		}
	}
#endregion
#region TEXT FIELD MAIN INIT
	// main loop state functions
	void Awake() {
		// Initialises properties, font and mesh, then reads the text; the resulting commit lays
		// out but skips the mesh, because the field is not yet marked as used by graphics.
		SelfInit();
		// we don't know about enable or disable state, bat we sure what this object be instanced [in scene, or by Instantiate()]
		// after this function we sure what for Update() but not sure about OnEnable()
		// script moved to disable state by designer, we must forced use memory need on startup only one time
		// next time we *not (*but can) *use memory if were necessary

		// force set text for notify fontField: for what we need init fontFields first
		SafeSetNeedResetAndReadText();
	}	
	void OnDestroy() {
		FreeAllGlyphsFromFontAndFreeFont();
	}
	void OnEnable() {
		// The flag guards against a second OnEnable without an OnDisable in between; render glyphs
		// are held only on the false-to-true change, keeping counts balanced with OnDisable.
		if(m_isUsedByGraphics == false) {
			m_isUsedByGraphics = true;
			HoldRenderGlyphsFromFontTexture();
			// UnlockPropChange already commits, so the following commit mainly reapplies the
			// transform scale.
			UnlockPropChange();
			CommitPropChange();
		} else {
			Debug.LogWarning("LORLEBEX OnEnable m_isUsedByGraphics is not FALSE");		
			Debug.LogWarning("LORLEBEX Maybe it was after recompilation time,  thats norm. (Unity send dbl OnEnable message after recompilation)");		
		}
	}
	void OnDisable() {
		if(m_isUsedByGraphics) {
			m_isUsedByGraphics = false;
			ReleaceRenderGlyphsFromFontTexture();
		} else {
			Debug.LogWarning("OnDisable m_isUsedByGraphics is not TRUE");
		}
	}
	void Update() {
		if(m_isUsedByGraphics == false) {
			// set warning, and notify TextField about change to (SAFE Render State)!!!
			string errText = "LORLEBEX BUG: TextField is visible BUT m_isUsedByGraphics is false  OnUpdate";
			LORLEBEX_FontMgr.SendMessageOnGame( errText, true);
			zalleZo.Warn(this, errText);
		}

		if(m_lorlebexFont != null) {
			// On a mismatch the text is re-read so glyphs are requested again from the rebuilt
			// texture, and the new generation is stored so the warning is raised once per change.
			if(m_lorlebexFont.RestoreFontTextureGeneration != m_restoreFontTextureGeneration) {
				string errText = "LORLEBEX BUG: TextField restore texture generation != Font generation while Update";
				LORLEBEX_FontMgr.SendMessageOnGame( errText, true);
				zalleZo.Warn(this, errText);
				UnlockPropChange();
				SafeSetNeedResetAndReadText();
				
				m_restoreFontTextureGeneration = m_lorlebexFont.RestoreFontTextureGeneration;
			}
		}
	}
	
#endregion
#region delete it
	public int GetVertexCount() {
		// Returns -1 while no mesh has been created.
		int resultV = -1;
		if(m_lorlebexMesh != null) {
			resultV = m_lorlebexMesh.GetVertexCount();
		} 
		return  resultV;
	}
#endregion
#region FONT AND FONTMESH INIT
	void ChangeFont(Font in_font) {
		SetupAll(in_font);
	}
	
	public void RefreshMeshEditor() {
		ForceRebuildTextField();
	}
	
	/// <summary>
	/// Forces rebuild all font info, exclude glyph mapping info.
	/// </summary> 
	public void ForceRebuildTextField() {
		SetupAll(_privateProperties.font);
		UnlockPropChange();
		SafeSetNeedResetAndReadText();
	}

	private void SetupAll(Font in_font) {
		SetupLORLEBEXFont(in_font);
		PrepareLORLEBEXMesh();
		PrepareTextRender();
	}
	private void PrepareTextRender() {
		// Load Renderer or Add New
		if(m_textRenderer == null && gameObject != null) {
			m_textRenderer = gameObject.GetComponent<MeshRenderer>();
			if(m_textRenderer == null) {
				m_textRenderer = gameObject.AddComponent<MeshRenderer>();
			}
		}			
		if(m_lorlebexFont != null) {
			// The material comes from the Unity font, so every field using the same font shares
			// one material.
			m_textRenderer.sharedMaterial = m_lorlebexFont.GetUnityFont().material;
		}
	}
	private void PrepareLORLEBEXMesh() {
		// Created only once; the Unity mesh is given to the MeshFilter at that point, so later
		// font changes keep the same mesh.
		if(m_lorlebexMesh == null) {
			m_lorlebexMesh = new LORLEBEX_Mesh();
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			meshFilter.mesh = m_lorlebexMesh.GetUnityMesh();
		}
	}
	private void SetupLORLEBEXFont(Font in_font) {		
		// The first setup only registers; switching to a different Unity font returns every glyph
		// and unregisters from the old font, then reads the text again with the new one.
		if(m_lorlebexFont == null) {
			// build new one
			m_lorlebexFont = LORLEBEX_FontMgr.instance.GetFontByUnityFont(in_font);
			m_lorlebexFont.RegistryTextField(this);
		} else if(m_lorlebexFont.GetUnityFont() != in_font) {
			FreeAllGlyphsFromFontAndFreeFont();

			m_lorlebexFont = LORLEBEX_FontMgr.instance.GetFontByUnityFont(in_font);
			m_lorlebexFont.RegistryTextField(this);

			SafeSetNeedResetAndReadText();
		}
		// Stored on every call, so Update's generation check starts from the font's current value.
		m_restoreFontTextureGeneration = m_lorlebexFont.RestoreFontTextureGeneration;
	}
#endregion

#region HANDLE EVENT
	private void OnViewportChangeSize() {
		m_needResetCharsOffsets = true;
		CommitPropChange();
	}
#endregion
#region PRIVATE FUNCTIONS
	public void FreeAllGlyphsFromFont() {
		// Render holds are returned before text holds, and only if they were taken.
		if(m_isUsedByGraphics) {
			ReleaceRenderGlyphsFromFontTexture();
		}
		m_charSetupForRenderList.Clear();
		
		lorlebex_CharSetupType charSetup;
		for(int i = 0; i < m_charSetupList.Count; ++ i ) {
			charSetup = m_charSetupList[i];
			m_lorlebexFont.UnuseGlyph(charSetup.glyphPtr);
		}
		m_charSetupList.Clear();		
	}
	public void FreeAllGlyphsFromFontAndFreeFont() {
		FreeAllGlyphsFromFont();
		if(m_lorlebexFont != null) {
			m_lorlebexFont.UnregistryTextField(this);
			m_lorlebexFont = null;
		}

	}
	
	private void SelfInit() {
		// Runs once per component: it fills in missing properties, falls back to Unity's built-in
		// Arial font when none is set, clears the font, mesh and break glyph references, then
		// builds them afresh through SetupAll.
		if(m_isInit == false) {
			m_isInit = true;
			if(_privateProperties == null) {
				_privateProperties = new TextProperties();
			}
			
			if(_privateProperties.font == null) {
				_privateProperties.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			}
			
			m_lorlebexFont = null;
			m_lorlebexMesh = null;
			m_breakTextCharSetup = null;

			SetupAll(_privateProperties.font);
		}
	}	
	private int GetScaledFontSize() {
		float scaledFontSize = _privateProperties.fontSize * LORLEBEX_FontMgr.instance.GetPixelUnitSize();
		// Example: fontSize 16, pixel unit size 2 and factor 0.5 give Lerp(16, 32, 0.5) = 24;
		// Mathf.Lerp clamps the factor to 0..1, and the cast truncates, so 24.9 would become 24.
		float resultDynamicFontSize = Mathf.Lerp(_privateProperties.fontSize, scaledFontSize, _privateProperties.fontSizeScaleFactor);
		return (int)resultDynamicFontSize;
	}

	public void GetScaledFontShadowOffsetSize(out Vector3 out_shadowOffset, out float out_outlineWidth) {
		// Shadow and outline scale by the same factor as the font size; with factor 1 and 2 pixels
		// per unit an outline width of 2 becomes 4.
		float scale = Mathf.Lerp(1, LORLEBEX_FontMgr.instance.GetPixelUnitSize(), _privateProperties.fontSizeScaleFactor);
		out_shadowOffset = ShadowDistance * scale;
		out_outlineWidth = OutLineWidth * scale;
	}
#endregion
#region 
	public void SetTopAndBottomColor(Color in_top, Color in_bottom) {
		SelfInit();
		if(_privateProperties.fontColorTop != in_top || _privateProperties.fontColorBottom != in_bottom) {
			_privateProperties.fontColorTop = in_top;
			_privateProperties.fontColorBottom = in_bottom;
			m_needResetCharsOffsets = true;
			CommitPropChange();
		}
	}

	private void SafeSetNeedResetAndReadText() {
		// While glyph requests are locked on the font, the read is only flagged and waits for a
		// later commit such as SafeCommitPropChangeAfterPause; otherwise it is committed at once.
		if(m_lorlebexFont.LockRequestGlyphInTexture == true) {
			m_needResetAndReadText = true;
		} else {
			m_needResetAndReadText = true;
			CommitPropChange();
		}
	}
	public void SafeCommitPropChangeAfterPause() {
		// Logs fields that still carry a deferred text read when they are committed after a pause.
		if(m_needResetAndReadText) {
			Debug.LogWarning("Text field restore after pause with text: " + _privateProperties.text);
		}

		CommitPropChange();
	}
#endregion
}
