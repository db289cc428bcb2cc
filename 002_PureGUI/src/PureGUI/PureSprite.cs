/*
 * A sprite widget that exposes the text and font of its normal state's font components; Reset
 * switches it to manual sizing and builds the normal state.
 */
using System;
using UnityEngine;

namespace PureGUI
{
	[AddComponentMenu("PureGUI/Sprite")]
	[System.Serializable]
	public class PureSprite : PureWidget
	{
		public static string WidgetName = "Sprite";

		public string Text
		{
			get
			{
				// The getter prefers SpriteFont over SpriteSysFont and returns null when neither
				// exists, while the setter writes to whichever of the two are present.
				if(NormalState != null)
				{
					if(NormalState.SpriteFont != null) return NormalState.SpriteFont.text;
					if(NormalState.SpriteSysFont != null) return NormalState.SpriteSysFont.text;
				}
				return null;
			}
			set
			{
				if(NormalState != null)
				{
					if(NormalState.SpriteFont != null)
					{
						if(value != NormalState.SpriteFont.text)
						NormalState.SpriteFont.text = value;
					}
					if(NormalState.SpriteSysFont != null)
					{
						if(value != NormalState.SpriteSysFont.text)
						NormalState.SpriteSysFont.text = value;
					}
				}
			}
		}

		public exBitmapFont FontInfo
		{
			get
			{
				// Null when there is no normal state or no sprite font; the system font supplies
				// no font info here.
				if(NormalState == null || NormalState.SpriteFont == null) return null;
				return NormalState.SpriteFont.fontInfo;
			}
		}

		public exSpriteFont Font
		{
			get
			{
				if(NormalState == null || NormalState.SpriteFont == null) return null;
				return NormalState.SpriteFont;
			}
		}
		
		protected override void Reset(){
			base.Reset();
			Transform.SizeMode = TransformSizeMode.Manual;
			
			this.InitContent();
		}

		protected override void InitContentImpl () 
		{
			base.InitContentImpl ();

			SetupState(ref normalState, "_NormalState");
		}
	}
}
