/*
 * Static text utilities for the GUI. They group digits with spaces, measure the width and height
 * of text in bitmap-font sprites and LORLEBEX label widgets, wrap or shrink text to fit a width,
 * and rebuild a bitmap or system-font sprite as a new LORLEBEX label. The bitmap measurements walk
 * the string character by character using glyph advances, tracking, scale and kerning, skipping
 * two-character '#' format codes. The LORLEBEX variants ask the text component for its dimension
 * and fall back to the widget's size when there is no text component.
 */
using System;
using UnityEngine;
using System.Globalization;

namespace PureGUI
{
	public class PureTextHelper
	{
		public static string ToDigitNumber( int number )
		{
			return ToDigitNumber( number.ToString() );
		}
		
		public static string ToDigitNumber( float number )
		{
			// Invariant culture makes '.' the separator, and only the integer part is grouped,
			// e.g. 12345.5f becomes '12 345.5'.
			String[] tokens = number.ToString( CultureInfo.InvariantCulture ).Split( new char[] { '.' } );
			
			if( tokens == null || tokens.Length == 0 )
				return number.ToString();
			
			string res = ToDigitNumber( tokens[0] );
			
			return res + ( tokens.Length == 2 ? "." + tokens[1] : string.Empty );
		}
		
		/// <summary>
		/// A minus sign counts as a character here, so '-123' becomes '- 123'.
		/// </summary>
		public static string ToDigitNumber( string number )
		{
			// Inserts a space every three characters counting from the right and stops before
			// index 0, so no leading space appears: for '1234567', index 4 gives '1234 567' and
			// index 1 gives '1 234 567'.
			for( int index = number.Length - 3; index > 0; index -= 3 )
			{
				number = number.Insert( index, " " );
			}
			
			return number;
		}
		
		public static bool CompareDigitNumber( string n1, string n2 )
		{
			// Treats '1 234' and '1234' as equal by removing every space from both strings; the
			// direct comparison returns early when the strings already match.
			return n1 == n2 || n1.Replace( " ", string.Empty ) == n2.Replace(" ", string.Empty);
		}
		
		/// <summary>
		/// Returns the widest line of the sprite font's text, or logs and returns -1 when the font
		/// or its font info is missing.
		/// </summary>
		public static float GetTextWidth( exSpriteFont font )
		{
			if( font == null )
			{
				Debug.LogError( "font == null" );
				return -1;
			}
			
			if( font.fontInfo == null )
			{
				Debug.LogError( "font.fontInfo == null" );
				return -1;
			}
			
			float[] lineWidth;
			
			if( font.useMultiline )
			{
				long lines = exStringHelper.CountLinesInString( font.text );
				lineWidth = new float[ lines ];
			}
			else
			{
				lineWidth = new float[ 1 ];
			}
			
			float[] charKernings = new float[ Mathf.Max( font.text.Length - 1, 0 ) ];
			float maxWidth = 0;
			float curWidth = 0;
			float curHeight = font.fontInfo.lineHeight;
			
			int currentLine = 0;
			for( int i = 0; i < font.text.Length; i++ )
			{
				// A '#' followed by a style code known to the format table, or by a second '#', is
				// a two-character format code with no width, and i++ plus continue skip both
				// characters. A trailing '#', or one followed by an unknown code, is measured as a
				// normal glyph.
				if( font.fontFormatTable != null && font.text[ i ] == '#' && i < font.text.Length - 1 )
				{
					char code = font.text[ i + 1 ];
					exSpriteFontStyle fontStyle = font.fontFormatTable.GetStyle( code );
					if( fontStyle != null || code == '#' )
					{
						i++;
						continue;
					}
				}
				
				char c = font.text[ i ];
		        String val = c.ToString();

		        // A newline ends a line only in multiline mode; otherwise it adds nothing and all
		        // the text is measured as one line.
		        if ( val == "\n" )
		        {
		            if( font.useMultiline )
		            {
			            if( curWidth > maxWidth )
			            {
			                maxWidth = curWidth;
			            }
			
			            lineWidth[currentLine] = curWidth;
			            curWidth = 0;
			            
			            curHeight += ( font.fontInfo.lineHeight + font.lineSpacing );
			            currentLine++;
		            }
		        }
		        else
		        {
					exBitmapFont.CharInfo ch = font.fontInfo.GetCharInfo( (int)c );
					
					if( ch != null )
					{
						// Glyph width is (xadvance + tracking) × scale × ppfScale.x; for example,
						// xadvance 10, tracking 2, scale 0.5 and ppfScale.x 2 give 12 units.
						curWidth += ( ch.xadvance + font.fontInfo.tracking ) * font.fontInfo.scale * font.ppfScale.x;
						if( font.useKerning && i < font.text.Length - 1 )
						{
							// Linear search over all kerning pairs for this character and the next
							// one. The first match's amount is added as-is, without the scale
							// factors applied to advances above.
							for( int j = 0; j < font.fontInfo.kernings.Count; j ++ )
							{
								exBitmapFont.KerningInfo kerning = font.fontInfo.kernings[ j ];
								if( kerning.first == c && kerning.second == font.text[ i + 1 ] )
								{
									curWidth += kerning.amount;
									charKernings[ i ] = kerning.amount;
									break;
								}
							}
						}
					}
		        }
			}
			
			// The last line has no trailing newline, so its width is compared here after the loop.
			if( curWidth > maxWidth )
			{
				maxWidth = curWidth;
			}
			lineWidth[ currentLine ] = curWidth;
			
			return maxWidth;
		}

		/// <summary>
		/// Falls back to the widget width when there is no LORLEBEX text.
		/// </summary>
		public static float GetTextWidth(PureLORLEBEXLabelWidget target)
		{
			LORLEBEX_Text labelText =  target.GetLORLEBEXText();
			if(labelText == null)
				return target.Transform.Width;
			var text_dimension = labelText.GetTextDimension(false);
			return text_dimension.x;
		}

		/// <summary>
		/// Same lookup as GetTextWidth, but returns the y dimension and falls back to the widget's
		/// height.
		/// </summary>
		public static float TextHeight(PureLORLEBEXLabelWidget target)
		{
			LORLEBEX_Text labelText =  target.GetLORLEBEXText();
			if(labelText == null)
				return target.Transform.Height;
			var text_dimension = labelText.GetTextDimension(false);
			return text_dimension.y;
		}
		
		/// <summary>
		/// Obsolete with error set to true, so any call fails to compile. The body creates a hidden
		/// temporary exSpriteFont to read ppfScale and destroys it immediately.
		/// </summary>
		[Obsolete("Fix me please!!!", true)]
		public static float TextHeight( string text, exBitmapFont fontInfo )
		{
			if( fontInfo == null )
			{
				Debug.LogError( "fontInfo == null" );
				return -1;
			}
				
			GameObject go = new GameObject( "PureTextHelper" );
			go.hideFlags = HideFlags.HideAndDontSave;
			
			exSpriteFont font = go.AddComponent< exSpriteFont >();
			font.text = text;
			font.useMultiline = true;
			font.fontInfo = fontInfo;
			
			long lines = exStringHelper.CountLinesInString( text );
			// Height is line count × lineHeight × scale × ppfScale.x, with no line spacing; for
			// example, 3 lines × 20 × 1 × 1 = 60.
			float height = lines * fontInfo.lineHeight * font.fontInfo.scale * font.ppfScale.x;
			
			UnityEngine.Object.DestroyImmediate( go );
			
			return height;
		}
		
		/// <summary>
		/// Same height formula for an existing sprite. It logs and returns -1 when the sprite, its
		/// font or its font info is missing.
		/// </summary>
		public static float TextHeight( PureSprite sprite )
		{
			if( sprite == null )
			{
				Debug.LogError( "sprite == null" );
				return -1;
			}
			
			exSpriteFont font = sprite.Font;
			
			if( font == null )
			{
				Debug.LogError( "font == null, may be sprite in not font?" );
				return -1;
			}
				
			exBitmapFont fontInfo = sprite.FontInfo;
			
			if( fontInfo == null )
			{
				Debug.LogError( "fontInfo == null" );
				return -1;
			}
			
			long lines = exStringHelper.CountLinesInString( font.text );
			float height = lines * fontInfo.lineHeight * font.fontInfo.scale * font.ppfScale.x;
			return height;
		}
		
		/// <summary>
		/// Greedy word wrap that also fails to compile if called. It splits on spaces and measures
		/// each word with the advance formula of GetTextWidth, without kerning or format codes. It
		/// breaks the line before any word that would push the line past width.
		/// </summary>
		[Obsolete("Fix me please!!!", true)]
		public static string FormatMultiline( string text, float width, exBitmapFont fontInfo )
		{
			string result = string.Empty;
			
			if( fontInfo == null )
			{
				Debug.LogError( "fontInfo == null" );
				return "*ERROR*";
			}
			
			if( Mathf.Abs( width ) < float.Epsilon )
			{
				Debug.LogWarning( "width == 0" );
				return "*ERROR*";
			}
				
			GameObject go = new GameObject( "PureTextHelper" );
			go.hideFlags = HideFlags.HideAndDontSave;
			
			exSpriteFont font = go.AddComponent< exSpriteFont >();
			
			string[] tokens = text.Split( new char[] { ' ' } );
			
			font.text = string.Empty;
			font.useMultiline = true;
			font.fontInfo = fontInfo;
			
			float currentWidth = 0;
			float width0;
			for( int i = 0; i < tokens.Length; i ++ )
			{
				string str = tokens[ i ];
				width0 = 0;
				for( int j = 0; j < str.Length; j ++ )
				{
					exBitmapFont.CharInfo ch = font.fontInfo.GetCharInfo( (int)str[j] );
					if( ch != null )
					{
						width0 += ( ch.xadvance + font.fontInfo.tracking ) * font.fontInfo.scale * font.ppfScale.x;
					}
				}
				
				// Example with width 100: a 60-wide word fits on the line, then a 50-wide word
				// gives 110 > 100, so a newline comes first and currentWidth restarts at 50. A
				// word beginning with newlines breaks regardless of width, and each leading '\n'
				// is copied out and stripped.
				if( ( currentWidth + width0 ) > width || str.StartsWith( "\n" ) )
				{
					if( !str.StartsWith( "\n" ) )
					{
						font.text += '\n';
						font.text += str;
						currentWidth = width0;
					}
					else
					{
						while( str.StartsWith( "\n" ) )
						{
							font.text += '\n';
							str = str.Substring( 1 );
							width0 -= 1;
						}
						font.text += str;
						currentWidth = width0;
					}
				}
				else
				{
					currentWidth += width0;
					font.text += str;
				}
				
				// Spaces are put back between words but never added to currentWidth.
				if( i < tokens.Length - 1 )
					font.text += ' ';
			}
			
			result = font.text;
			UnityEngine.Object.DestroyImmediate( go );
			
			return result;
		}

		/// <summary>
		/// Puts the label into MULTI_LINE_CLIP with CLIP_BY_SIGN and returns the widget's Text.
		/// Returns '*ERROR*' when there is no text component.
		/// </summary>
		public static string FormatMultiline(PureLORLEBEXLabelWidget sprite, string customText = null, float width = 0, bool apply = true)
		{
			LORLEBEX_Text  lorlebexText = sprite.GetLORLEBEXText();
			if(lorlebexText == null)
				return "*ERROR*";

			lorlebexText.ClipLimit=TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP;
			lorlebexText.ClipMetod=TEXT_CLIP_METOD_ENUM.CLIP_BY_SIGN;
			return sprite.Text;
		}

        /// <summary>
        /// Only labels with ONE_LINE_CLIP or NO_CLIP are changed. Starting from DefaultFontSize, it
        /// lowers the size one step at a time until the text width is no more than the widget
        /// width; for example, 24 with text 130 wide in a 100-wide widget tries 23, 22 and so on.
        /// </summary>
        public static void DecreaseFontSizeValueToFillOneLineTextInLorlebexWidgetWidth(PureLORLEBEXLabelWidget target, int DefaultFontSize)
        {
            LORLEBEX_Text label_text = target.GetLORLEBEXText();
            if ( label_text == null )
                return ;

            if(label_text.ClipLimit != TEXT_CLIP_BY_LIMIT_ENUM.ONE_LINE_CLIP && label_text.ClipLimit != TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP)
                return ;

			label_text.FontSize = DefaultFontSize;
            float text_width = label_text.GetTextDimension(false).x;
			while ( text_width > target.Transform.Width)
			{
                label_text.FontSize--;
				text_width = label_text.GetTextDimension(false).x;
			}
        }
		
		/// <summary>
		/// Builds a new LORLEBEX label that copies the old bitmap or system-font sprite's style,
		/// transform and anchor. Returns null if there is no sprite, no normal state, or no font.
		/// </summary>
		public static PureLORLEBEXLabelWidget CreateCloneOfPureSpriteWith( PureSprite in_PureSprite, Font in_targetFont )
		{
			if ( in_PureSprite == null )
			{
				zalleZo.Error("PureTextHelper -> CreateCloneOfPureSpriteWith", "Pure sprite is null");
				return null;
			}

			if ( in_PureSprite.NormalState == null )
			{
				zalleZo.Error("PureTextHelper -> CreateCloneOfPureSpriteWith", "Pure sprite normal state is null");
				return null;
			}
			
			PureLORLEBEXLabelWidget PureLORLEBEXLabelWidget = null;
			// A sprite with neither a bitmap font nor a system font yields null, without logging.
			if ( in_PureSprite.NormalState.SpriteFont == null && in_PureSprite.NormalState.SpriteSysFont == null )
				return PureLORLEBEXLabelWidget;

			exSpriteFontStyle font_tyle = null; 
			
			exSpriteFontStyle default_font_tyle = null; 
			float target_pure_sprite_line_spaceing = 1;
			bool target_pure_sprite_use_multi_line = false;
			HORIZONTAL_ALIGMENT_ENUM target_pure_sprite_h_aligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
			VERTICAL_ALIGMENT_ENUM target_pure_sprite_v_aligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
			
			
			exFontFormatTable format_table = null;
			
			if ( in_PureSprite.NormalState.SpriteFont != null )
			{
				exSpriteFont font = in_PureSprite.NormalState.SpriteFont ;
				
				// A lineSpacing of 0 is treated as 1.
				target_pure_sprite_line_spaceing = font.lineSpacing == 0 ? 1 : font.lineSpacing;
				target_pure_sprite_use_multi_line = font.useMultiline;
				
				format_table = font.fontFormatTable ;
				font_tyle = font.fontStyle ;
				// With no style asset, a temporary style is filled from the font's own colors,
				// outline, shadow and ppfScale, and the block below copies from it whenever
				// font_tyle is null.
				if ( font_tyle == null )
				{
					default_font_tyle = ScriptableObject.CreateInstance<exSpriteFontStyle>() ;
		
					default_font_tyle.TopColor    = font.topColor ;
					default_font_tyle.BotColor    = font.botColor ;
					default_font_tyle.OutlineEnable  = font.useOutline;
					default_font_tyle.OutlineWidth   = font.outlineWidth                      ;
		
					default_font_tyle.OutlineColor  = font.outlineColor  ;
					default_font_tyle.ShadowEnable  = font.useShadow;
					default_font_tyle.ShadowOffset  = new Vector3(
						font.shadowBias.x ,
						font.shadowBias.y ,
						0) ;
					
					default_font_tyle.ShadowColor   = font.shadowColor;
					
					default_font_tyle.ExtraSize     = font.ppfScale.x   ;
				}
			}
			else if ( in_PureSprite.NormalState.SpriteSysFont != null )
			{
				exSpriteSysFont font = in_PureSprite.NormalState.SpriteSysFont ;
				
				target_pure_sprite_line_spaceing = font.lineSpacing == 0 ? 1 : font.lineSpacing;
				target_pure_sprite_use_multi_line = font.useMultiline;
				
				// This branch never sets font_tyle, so system-font sprites always take the copy
				// from default_font_tyle below.
				default_font_tyle = ScriptableObject.CreateInstance<exSpriteFontStyle>() ;
				
				default_font_tyle.TopColor    = font.topColor ;
				default_font_tyle.BotColor    = font.botColor ;
				default_font_tyle.OutlineEnable  = font.useOutline;
				default_font_tyle.OutlineWidth   = font.outlineWidth                      ;
				
				default_font_tyle.OutlineColor  = font.outlineColor  ;
				default_font_tyle.ShadowEnable  = font.useShadow;
				default_font_tyle.ShadowOffset  = new Vector3(
					font.shadowBias.x ,
					font.shadowBias.y ,
					0) ;
				
				default_font_tyle.ShadowColor   = font.shadowColor;
				
				default_font_tyle.ExtraSize     = font.ppfScale.x   ;
			}
			
			
			PureLORLEBEXLabelWidget = new GameObject( in_PureSprite.Name ).AddComponent<PureLORLEBEXLabelWidget>();
			
			PureLORLEBEXLabelWidget.InitManualy();
			PureLORLEBEXLabelWidget.Active = in_PureSprite.Active ;
			PureLORLEBEXLabelWidget.Transform.Align = in_PureSprite.Transform.Align ;
			PureLORLEBEXLabelWidget.Transform.Depth = in_PureSprite.Transform.Depth ;
			PureLORLEBEXLabelWidget.Transform.ExpandType = in_PureSprite.Transform.ExpandType ;

			// A zero-size dimension is not copied, and the new widget keeps its own default size.
			if(in_PureSprite.Transform.Dimension.magnitude > float.Epsilon)
				PureLORLEBEXLabelWidget.Transform.Dimension = in_PureSprite.Transform.Dimension;
			PureLORLEBEXLabelWidget.Transform.PositionXYZ = in_PureSprite.Transform.PositionXYZ ;
			PureLORLEBEXLabelWidget.Transform.Parent = in_PureSprite.Transform.Parent ;
			
			PureLORLEBEXLabelWidget.FontFormatTable=format_table;
			
			LORLEBEX_Text LORLEBEX_Text = PureLORLEBEXLabelWidget.GetLORLEBEXText();
			if ( font_tyle == null )
			{
				LORLEBEX_Text.LockPropChange();
				LORLEBEX_Text.SetTopAndBottomColor( default_font_tyle.TopColor,
											   default_font_tyle.BotColor );

				LORLEBEX_Text.EnableOutline = default_font_tyle.OutlineEnable;
				LORLEBEX_Text.OutLineWidth = default_font_tyle.OutlineWidth;
				LORLEBEX_Text.OutlineColor = default_font_tyle.OutlineColor;

				LORLEBEX_Text.EnableShadow = default_font_tyle.ShadowEnable ;
				LORLEBEX_Text.ShadowDistance = default_font_tyle.ShadowOffset ;
				LORLEBEX_Text.ShadowColor = default_font_tyle.ShadowColor ;

				// The size is 18 × ExtraSize (ppfScale.x) × the sprite's local x scale, truncated
				// to an int: 18 × 1 × 1.5 = 27, and 18 × 1.2 × 1 = 21.6 gives 21.
				LORLEBEX_Text.FontSize = (int)(18 * default_font_tyle.ExtraSize * in_PureSprite.transform.localScale.x );
				LORLEBEX_Text.UnlockPropChange();
			}
			else
			{
				PureLORLEBEXLabelWidget.FontStyle = font_tyle; 
			}
			
			LORLEBEX_Text.LockPropChange();
			
			LORLEBEX_Text.LineSpacing = target_pure_sprite_line_spaceing;
			LORLEBEX_Text.ClipLimit = target_pure_sprite_use_multi_line ? TEXT_CLIP_BY_LIMIT_ENUM.MULTI_LINE_CLIP : TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP ;
			// These alignments are provisional; the anchor switches below overwrite them for each
			// of the nine anchors they list.
			LORLEBEX_Text.HorizontalAligment  = target_pure_sprite_h_aligment;
			LORLEBEX_Text.VerticalAligment  = target_pure_sprite_v_aligment;
			
			LORLEBEX_Text.Text = in_PureSprite.Text ;
			LORLEBEX_Text.FontType = in_targetFont;
			
			LORLEBEX_Text.UnlockPropChange();
			
			Vector2 d = PureLORLEBEXLabelWidget.Transform.Dimension ;
			
			// Takes the anchor from the bitmap font when present, otherwise from the system font,
			// matching the branch taken above.
			exPlane.Anchor anchor = in_PureSprite.NormalState.SpriteFont != null
				? in_PureSprite.NormalState.SpriteFont.anchor
				: in_PureSprite.NormalState.SpriteSysFont.anchor;
			
			// Example: a sprite anchored UpperLeft with dimension (200,40) gets inc_value
			// (100,-20) and left/top alignment, while MiddleCenter leaves the position unchanged.
			Vector2 inc_value = new Vector2(0,0);
			switch ( anchor ) 
			{
			case exSpriteFont .Anchor.UpperLeft    :
			case exSpriteFont .Anchor.MiddleLeft   :
			case exSpriteFont .Anchor.LowerLeft    :
				inc_value.x = d.x * 0.5f;
				LORLEBEX_Text.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_LEFT;
				break;
			case exSpriteFont .Anchor.UpperCenter  :
			case exSpriteFont .Anchor.MiddleCenter :
			case exSpriteFont .Anchor.LowerCenter  :
				LORLEBEX_Text.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_MID;
				break;

			case exSpriteFont .Anchor.UpperRight   :
			case exSpriteFont .Anchor.MiddleRight  :
			case exSpriteFont .Anchor.LowerRight   :
				inc_value.x = -d.x * 0.5f;
				LORLEBEX_Text.HorizontalAligment = HORIZONTAL_ALIGMENT_ENUM.H_ALIGN_RIGHT;
				break;
			}
			
			switch ( anchor ) 
			{
			case exSpriteFont .Anchor.UpperLeft    :
			case exSpriteFont .Anchor.UpperCenter  :
			case exSpriteFont .Anchor.UpperRight   :
				inc_value.y = -d.y * 0.5f;
				LORLEBEX_Text.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_TOP;
				break;
			case exSpriteFont .Anchor.MiddleLeft   :
			case exSpriteFont .Anchor.MiddleCenter :
			case exSpriteFont .Anchor.MiddleRight  :
				LORLEBEX_Text.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_MID;
				break;
			case exSpriteFont .Anchor.LowerLeft    :
			case exSpriteFont .Anchor.LowerCenter  :
			case exSpriteFont .Anchor.LowerRight   :
				inc_value.y = d.y * 0.5f;
				LORLEBEX_Text.VerticalAligment = VERTICAL_ALIGMENT_ENUM.V_ALIGN_BOTTOM;
				break;
			}
			
			PureLORLEBEXLabelWidget.Transform.PositionXY += inc_value;
			
			return PureLORLEBEXLabelWidget;
		}
	}
}
