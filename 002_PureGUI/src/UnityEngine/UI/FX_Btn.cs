/*
 * Extends the UI Button with a style-driven layout, auto-repeat clicks, click sounds and an
 * Animator that is switched off between transitions. Assigning Style runs ValidateByStyle, which
 * sets navigation and the Animator, creates or updates named child parts and their RectTransforms,
 * then pushes a font style onto the text. DoStateTransition re-enables the Animator and swaps the
 * border sprite and text font per state, while the animation enter/exit hooks schedule the
 * Animator to sleep again. Pressing an auto button starts a repeating click job that pointer up,
 * exit, disable, destroy or a non-pressed transition stops.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;

namespace UnityEngine.UI
{
	/// <summary>
	/// Advanced button with image and text extensions.
	/// </summary>
	[AddComponentMenu("UI/FxButton", 30)]
	public class FX_Btn : Button
	{
		//=======================static
		public static OnBtnClickedSoundSender OnBtnClickedSoundSender;



		/// <summary>
		/// Name of the function that will be called when the button is clicked
		/// </summary>
		public string OnPointerClickHandlerName = string.Empty;

		/// <summary>
		/// Message name sent upward, with this button as argument, when a running auto-click job is
		/// killed; an empty name disables the message.
		/// </summary>
		public string AutoClickingFinishedHandlerName = string.Empty;

		/// <summary>
		/// ValidateByStyle passes these into ValidateParts; when true, existing parts get their
		/// RectTransforms reset to stretch fill instead of keeping their layout.
		/// ForceValidateTransform also forces the tile's transform.
		/// </summary>
		public static bool ForceValidateTransform;
		public static bool ForceValidateTileTransform;

		[SerializeField]
		private FXBtnStyle m_style;

		[SerializeField]
		private Image m_borderImg;

		[SerializeField]
		private FxText m_fxText;

		[SerializeField]
		private FxFontStyle m_fxFontStyleCommonState;

		[SerializeField]
		private FxFontStyle m_fxFontStyleDisableStateOverride;

		/// <summary>
		/// When true and BtnColliderOffset has a component above float.Epsilon,
		/// ValidateOffsetCollider keeps an 'offset_collider' child; otherwise that child is
		/// removed.
		/// </summary>
		[SerializeField]
		private bool m_useBtnColliderOffset = true;

		/// <summary>
		/// Expansion per side: x is added to the left and right edges, y to the bottom and top.
		/// </summary>
		[SerializeField]
		private Vector2 m_btnColliderOffset;

		/// <summary>
		/// When true, PlayClickedSound uses this button's preset and name override instead of the
		/// Style's.
		/// </summary>
		[SerializeField]
		private bool m_styleSoundIsOverride;

		[SerializeField]
		private FXBtnStyle.BtnSoundPresetENUM m_btnSoundPreset = FXBtnStyle.BtnSoundPresetENUM.Default;

		[SerializeField]
		private string m_btnSoundNameOverride;

		/// <summary>
		/// Setting a different style revalidates the whole button at once; assigning the same style
		/// does nothing, so a forced revalidation needs a direct ValidateByStyle call.
		/// </summary>
		public FXBtnStyle Style
		{
			get
			{
				return this.m_style;
			}
			set
			{
				if (this.m_style == value)
				{
					return;
				}
				this.m_style = value;
				this.ValidateByStyle();
			}
		}

		public Image BorderImg
		{
			get
			{
				return this.m_borderImg;
			}
			set
			{
				if (this.m_borderImg == value)
				{
					return;
				}
				this.m_borderImg = value;
			}
		}

		public FxText FxTextProp
		{
			get
			{
				return this.m_fxText;
			}
			set
			{
				if (this.m_fxText == value)
				{
					return;
				}
				this.m_fxText = value;
			}
		}

		/// <summary>
		/// Setting applies the style to the text immediately; the value also takes priority over
		/// the Style's common font style in FxFontStyleCommonState.
		/// </summary>
		public FxFontStyle FxFontStyleCommonStateOverride
		{
			get
			{
				return this.m_fxFontStyleCommonState;
			}

			set
			{
				if (this.m_fxFontStyleCommonState == value)
				{
					return;
				}
				this.m_fxFontStyleCommonState = value;
				this.SetFontStyle(value);
			}
		}

		/// <summary>
		/// Resolves the font for every non-disabled state: the override if set, else the Style's,
		/// else null.
		/// </summary>
		public FxFontStyle FxFontStyleCommonState
		{
			get
			{
				FxFontStyle ret = this.FxFontStyleCommonStateOverride;
				if (this.FxFontStyleCommonStateOverride == null && this.Style != null)
				{
					ret = this.Style.FxFontStyleCommonState;
				}
				return ret;
			}
		}

		public bool IsAutoClicking
		{
			get
			{
				return JobHelper.is_running(autoClickJob);
			}
		}

		void KillAutoKlickJob()
		{
			// Running state is read before the kill, so the finished message goes out only when a
			// job was actually running; repeated kills from pointer up, exit, disable and
			// transitions announce the end once.
			var was_runnung = IsAutoClicking;

			JobHelper.kill_job(autoClickJob);

			if(was_runnung)
			if(!string.IsNullOrEmpty(AutoClickingFinishedHandlerName))
			{
				gameObject.SendMessageUpwards(AutoClickingFinishedHandlerName, this, SendMessageOptions.DontRequireReceiver);
			}
		}

		Job autoClickJob = null;
		Job _sendAnimatorToSleepJob = null;

		public bool isAutoButton = false;
		/// <summary>
		/// Set by OnAnimationStateEnter and cleared by every DoStateTransition, so only a state
		/// exit that follows an enter with no new transition in between puts the Animator to sleep.
		/// </summary>
		bool m_animationTransitionNotBreak = false;

		void KillSendAnimatorToSleepJob()
		{
			JobHelper.kill_job(_sendAnimatorToSleepJob);
			_sendAnimatorToSleepJob = null;
		}

		/// <summary>
		/// Any pending sleep job is killed first, so at most one is held at a time.
		/// </summary>
		void BeginSendAnimatorToSleepJob()
		{
			KillSendAnimatorToSleepJob();
			_sendAnimatorToSleepJob = new Job(
				SendingAnimatorToSleepRoutine()
			);
		}

		/// <summary>
		/// Waits one frame, then disables the Animator so it stops evaluating until the next
		/// DoStateTransition enables it.
		/// </summary>
		IEnumerator SendingAnimatorToSleepRoutine()
		{
			yield return null;
			var animator = gameObject.GetComponent<Animator>();
			if(animator != null)
			{
				animator.enabled = false;
			}
		}

		public void OnAnimationStateEnter()
		{
			m_animationTransitionNotBreak = true;
		}

		/// <summary>
		/// The flag is cleared first, so a second exit without a new enter schedules nothing;
		/// nothing is scheduled when there is no Animator.
		/// </summary>
		public void OnAnimationStateExit()
		{
			if(m_animationTransitionNotBreak)
			{
				m_animationTransitionNotBreak = false;
				var animator = gameObject.GetComponent<Animator>();
				if(animator != null)
				{
					BeginSendAnimatorToSleepJob();
				}
			}
		}

		/// <summary>
		/// Starts auto-clicking only for interactable auto buttons, and never starts a second job
		/// while one runs.
		/// </summary>
		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);

			if(this.interactable)
			{
				if(isAutoButton)
				{
					if(!JobHelper.is_running(autoClickJob))
					{
						autoClickJob = new Job(AutoClickRoutine(eventData));
					}
				}
			}
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			KillAutoKlickJob();
		}

		public float autoClickDelay = 1f;
		public float autoClickRepeat = 0.3f;

		/// <summary>
		/// Clicks first after autoClickDelay, then every autoClickRepeat plus any touch speed-up
		/// delay. Time is measured in real time, so Time.timeScale has no effect. With the defaults
		/// 1 and 0.3 and no extra delay, holding the button clicks at about 1.0, 1.3 and 1.6
		/// seconds. The eventData from the press is reused for every click.
		/// </summary>
		IEnumerator AutoClickRoutine(PointerEventData eventData)
		{
			var delay = autoClickDelay;


			GameObject obj = this.gameObject;
			while(true)
			{
				float start_time = Time.realtimeSinceStartup;
				float finish_time = start_time + delay;


				while(Time.realtimeSinceStartup < finish_time)
					yield return null;


				// Unity's null check is also true for a destroyed object, which ends the routine.
				if(obj != null)
				{
					OnPointerClick(eventData);
				}
				else
				{
					yield break;
				}
				

				delay = autoClickRepeat;


				if(iOSForceTouchSingleton.isInstantinated)
				{
					delay += iOSForceTouchSingleton.get.GetUITouchSpeedUpDelay(); 
				}
			}


		}

		protected override void OnDisable()
		{
			base.OnDisable();
			KillAutoKlickJob();
		}

		/// <summary>
		/// Also kills the sleep job, which OnDisable leaves alone.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			KillSendAnimatorToSleepJob();
			KillAutoKlickJob();
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			KillAutoKlickJob();
		}

		/// <summary>
		/// The handler message and the sound depend on interactable here, while base.OnPointerClick
		/// runs in every case and applies the Button's own checks before invoking onClick.
		/// </summary>
		public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			if(this.interactable)
			{
				if(!string.IsNullOrEmpty(OnPointerClickHandlerName))
				{
					// The message goes to this object and its ancestors; DontRequireReceiver means
					// no error when none has a method of that name.
					gameObject.SendMessageUpwards(OnPointerClickHandlerName, this, SendMessageOptions.DontRequireReceiver);
				}

				PlayClickedSound();
			}

			base.OnPointerClick(eventData);
		}

		/// <summary>
		/// Sound name priority: with the override flag, this button's name override, else its
		/// preset lookup; without the flag, the Style's name override, else the Style's preset
		/// lookup. With neither flag nor Style, or with an empty result, nothing is sent.
		/// </summary>
		private void PlayClickedSound()
		{
			string sound_name = null;

			if(OnBtnClickedSoundSender != null)
			{
				if(StyleSoundIsOverride == true)
				{
					if(string.IsNullOrEmpty(BtnSoundNameOverride))
						sound_name = FXBtnStyle.BtnSoundNameByPreset[m_btnSoundPreset];
					else
						sound_name = BtnSoundNameOverride;
				}
				else if(Style != null)
				{
					if(string.IsNullOrEmpty(Style.BtnSoundNameOverride))
						sound_name = FXBtnStyle.BtnSoundNameByPreset[Style.BtnSoundPreset];
					else
						sound_name = Style.BtnSoundNameOverride;
				}

				if(!string.IsNullOrEmpty(sound_name))
				{
					OnBtnClickedSoundSender(sound_name);
				}
			}
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			// Clearing the flag stops an animation exit from the previous state from putting the
			// Animator to sleep during this new transition.
			m_animationTransitionNotBreak = false;

			// The Animator is enabled before the base transition because Selectable skips the
			// animation trigger when the Animator is not active and enabled.
			var animator = gameObject.GetComponent<Animator>();
			if(animator != null)
			{
				animator.enabled = true;
			}

			KillSendAnimatorToSleepJob();

			base.DoStateTransition(state, instant);

			// Any state other than Pressed, or loss of interactability, ends auto-clicking.
			if(!this.interactable || state != SelectionState.Pressed)
			{
				KillAutoKlickJob();
			}

			if(Style != null)
			{
				//sprite
				if(Style.BtnType == FXBtnStyle.BtnTypeENUM.MultiLayer)
				{
					// Border sprites are swapped only when the normal state has a sprite; a state
					// without its own sprite falls back to the normal one.
					if(Style.NormalState.MainSprite != null)
					{
						if(BorderImg != null)
						{
							FXBtnStateDescBase state_style = null;
							switch(state)
							{
								case SelectionState.Highlighted:
								{
									state_style = Style.HiglightedState;
									break;
								}
								case SelectionState.Pressed:
								{
									state_style = Style.PressedState;
									break;
								}
								case SelectionState.Disabled:
								{
									state_style = Style.DisabledState;
									break;
								}
								default:
								{
									state_style = Style.NormalState;
									break;
								}
							}

							if(state_style.MainSprite != null)
							{
								BorderImg.sprite = state_style.MainSprite;
							}
							else
							{
								BorderImg.sprite = Style.NormalState.MainSprite;
							}
						}
					}

				}

				//font style
				if(Style.UseTextField)
				{
					if(FxTextProp != null)
					{
						// Disabled uses FxFontStyleDisableState; every other state uses the common
						// style.
						if(state != SelectionState.Disabled)
						{
							FxTextProp.FxFontStyle = FxFontStyleCommonState;
						}
						else
						{
							FxTextProp.FxFontStyle = FxFontStyleDisableState;
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without a style. Order matters: ValidateParts assigns FxTextProp, which
		/// ValidateForntSlyles then styles.
		/// </summary>
		public void ValidateByStyle()
		{
			if(this.Style == null)
			{
				return;
			}

			this.ValidateSelf();
			this.ValidateParts(ForceValidateTransform, ForceValidateTileTransform);
			this.ValidateForntSlyles();
		}

		void ValidateSelf()
		{
			// Navigation is a struct copy, so it must be written back; mode None turns off
			// keyboard and gamepad navigation for this button.
			Navigation nav = this.navigation;
			nav.mode = Navigation.Mode.None;
			this.navigation = nav;

			if(Style.BtnType == FXBtnStyle.BtnTypeENUM.MultiLayer)
			{
				var animator = gameObject.GetComponent<Animator>();
				if(animator == null)
				{
					animator = gameObject.AddComponent<Animator>();
				}

				animator.applyRootMotion = false;
				// Unscaled time keeps transitions playing when Time.timeScale is 0, and
				// AlwaysAnimate keeps the Animator from being culled.
				animator.updateMode = AnimatorUpdateMode.UnscaledTime;
				animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

				// The controller is cleared before it is reassigned, which makes the animator
				// rebind. This only happens when the style has an override controller.
				if(Style.OverrideController != null)
				{
					animator.runtimeAnimatorController = null;
					animator.runtimeAnimatorController = Style.OverrideController;
				}
			}
		}

		protected override void Awake() 
		{
			base.Awake();

			ControlOffsetColliderActivity();
		}

		/// <summary>
		/// Parts are found by child name, so a renamed child leads the next validation to create a
		/// new one. Each part is created when missing, updated when present, and removed when the
		/// style no longer uses it.
		/// </summary>
		void ValidateParts(
			bool	in_forceValidateTransform,
			bool	in_forceValidateTileTransform
		)
		{
			GameObject myObj = this.gameObject;
			Transform myTransform = myObj.transform;

			Transform maskTranform = null;
			Transform borderTransform = null;
			Transform textTransform = null;
			Transform contentTransform = null;

			//sprite transforms
			Image.Type borderImgType = Style.StretchedBtn ? Image.Type.Sliced : Image.Type.Simple;

			// Shared by the border and the mask, and built from the force flag only.
			FXBtnStyle.BtnSubElementTransformDesc borderTransformDesc = new FXBtnStyle.BtnSubElementTransformDesc(in_forceValidateTransform);

			//content folder
			if(Style.BtnType == FXBtnStyle.BtnTypeENUM.MultiLayer)
			{
				//tile part
				maskTranform = myTransform.FindChild("bkg_mask");
				if(Style.UseTileBack)
				{
					if(maskTranform == null)
					{
						var maskObj = CreateImagePart(
							myTransform, 
							"bkg_mask", 
							Style.MaskSprite,
							borderImgType,
							Color.white,
							borderTransformDesc
						);

						// With a mask sprite, the Mask clips the tile child to that sprite without
						// drawing the sprite itself.
						if(Style.MaskSprite != null)
						{
							maskObj.AddComponent<Mask>().showMaskGraphic = false;
						}

						maskTranform = maskObj.transform;
					}
					else
					{
						ValidateImagePart(
							maskTranform.gameObject, 
							Style.MaskSprite,
							borderImgType,
							Style.MaskSprite != null ? Color.white : new Color(0f, 0f, 0f, 0f),
							borderTransformDesc
						);
					}


					// Without a mask sprite, the Image and Mask are stripped, leaving a plain
					// container so the tile is not clipped.
					if(Style.MaskSprite == null)
					{
						var img = maskTranform.gameObject.GetComponent<Image>();
						RemoveObject(img);

						var mask = maskTranform.gameObject.GetComponent<Mask>();
						RemoveObject(mask);
					}


					if(Style.UseTileBack)
					{
						// The offset is negated, so a positive tile offset insets the tile. For
						// example, TileTransformRectOffset (4,4,4,4) gives sizeDelta (-8,-8) and
						// anchoredPosition (0,0), which is four units inside each edge.
						var offsetStyle = new FXBtnStyle.BtnSubElementTransformDesc(
							in_forceValidateTransform ? true : in_forceValidateTileTransform, 
							-(Style.TileTransformRectOffset)
						);

						var tileTransform = maskTranform.FindChild("bkg_tile" );
						if(tileTransform == null)
						{
							tileTransform = CreateImagePart(
								maskTranform, 
								"bkg_tile", 
								Style.TileSprite,
								Image.Type.Tiled,
								Style.NormalState.MainColor,
								offsetStyle
							).transform;
						}
						else
						{
							ValidateImagePart(
								tileTransform.gameObject, 
								Style.TileSprite,
								Image.Type.Tiled,
								Style.NormalState.MainColor,
								offsetStyle
							);
						}
					}
				}
				else
				{
					if(maskTranform != null)
					{
						RemoveObject(maskTranform.gameObject);
					}

					maskTranform = null;

					Debug.LogWarning("Destroy Mask and Tile");
				}
					

				//text part
				textTransform = myTransform.FindChild("Text");
				if(Style.UseTextField)
				{
					if(textTransform == null)
					{
						textTransform = CreateTextPart(
							myTransform, 
							"Text"
						).transform;
					}
					else
					{
						ValidateTextPart(
							textTransform.gameObject,
							FXBtnStyle.BtnSubElementTransformDesc.Empty
						);
					}
				}
				else
				{
					if(textTransform != null)
					{
						RemoveObject(textTransform.gameObject);
					}

					// FxTextProp is cleared so later font updates and state transitions skip the
					// text.
					FxTextProp = null;

					Debug.LogWarning("Destroy Text");
				}
					


				//frame part
				borderTransform = myTransform.FindChild("border");
				if(borderTransform == null)
				{
					borderTransform = CreateImagePart(
						myTransform, 
						"border", 
						Style.NormalState.MainSprite,
						borderImgType,
						Style.NormalState.BorderColor,
						borderTransformDesc
					).transform;
				}
				else
				{
					ValidateImagePart(
						borderTransform.gameObject, 
						Style.NormalState.MainSprite,
						borderImgType,
						Style.NormalState.BorderColor,
						borderTransformDesc
					);
				}

				// BorderImg feeds the per-state sprite swap in DoStateTransition; it stays null
				// for other button types.
				this.BorderImg = borderTransform.gameObject.GetComponent< Image >();
			}
			else
			{
				this.BorderImg = null;
			}

			//reorder parts
			foreach(var ord in Style.LayerOrder)
			{
				Transform tr = null;

				switch(ord)
				{
					case FXBtnStyle.BtnLayerPartENUM.Tile:
					tr = maskTranform;
					break;

					case FXBtnStyle.BtnLayerPartENUM.Border:
					tr = borderTransform;
					break;

					case FXBtnStyle.BtnLayerPartENUM.Text:
					tr = textTransform;
					break;

					case FXBtnStyle.BtnLayerPartENUM.Content:
					tr = contentTransform;
					break;
				}

				if(tr != null)
				{
					// Moving each found part to the end in LayerOrder sequence leaves the last
					// listed part drawn on top; parts that were not found are skipped.
					tr.SetAsLastSibling();
				}
			}

			//custom parts
			ValidateOffsetCollider();
		}

		/// <summary>
		/// When both axes are at or below float.Epsilon, including negative values, the child is
		/// removed rather than shrunk.
		/// </summary>
		void ValidateOffsetCollider()
		{
			Transform myTransform = gameObject.transform;

			Transform colliderOffsetTr = myTransform.FindChild("offset_collider");

			GameObject colliderOffsetGo = null;
			if(m_useBtnColliderOffset)
			{
				if(m_btnColliderOffset.x > float.Epsilon || m_btnColliderOffset.y > float.Epsilon)
				{
					//create or reuse collider offset
					if(colliderOffsetTr == null)
					{
						colliderOffsetGo = CreateObjectAndLinkIt(myTransform, "offset_collider");
						colliderOffsetGo.AddComponent<Fx_BtnExpander>();
						colliderOffsetTr = colliderOffsetGo.transform;
					}
					else
					{
						colliderOffsetGo = colliderOffsetTr.gameObject;
					}

					// The same offset on opposite sides grows the rect evenly: BtnColliderOffset
					// (10,5) gives sizeDelta (20,10) and anchoredPosition (0,0). The update is
					// forced every time, so offset changes take effect.
					ValidateRectTransform(
						colliderOffsetGo, 
						new FXBtnStyle.BtnSubElementTransformDesc(true, new Vector4(m_btnColliderOffset.x, m_btnColliderOffset.y, m_btnColliderOffset.x, m_btnColliderOffset.y))
					);
				}
				else if(colliderOffsetTr != null)
				{
					colliderOffsetGo = colliderOffsetTr.gameObject;
					RemoveObject(colliderOffsetGo);
				}
			}
			else if(colliderOffsetTr != null)
			{
				colliderOffsetGo = colliderOffsetTr.gameObject;
				RemoveObject(colliderOffsetGo);
			}
		}



		/// <summary>
		/// Called from Awake, so the enlarged hit area is active only where PlatformHelper reports
		/// a mobile platform.
		/// </summary>
		void ControlOffsetColliderActivity()
		{
			Transform colliderOffsetTr = gameObject.transform.FindChild("offset_collider");

			if(colliderOffsetTr != null)
			{
				colliderOffsetTr.gameObject.SetActive(PlatformHelper.IsMobilePlatform);
			}
		}

		GameObject CreateObjectAndLinkIt(
			Transform	m_parentTransform,
			string		in_name
		)
		{
			// The layer is copied from the parent so the part shares the button's layer. The plain
			// Transform is replaced once ValidateRectTransform adds a RectTransform.
			GameObject ret = new GameObject();
			ret.name = in_name;
			ret.transform.parent = m_parentTransform;
			ret.layer = m_parentTransform.gameObject.layer;

			return ret;
		}

		GameObject CreateTextPart(
			Transform	m_parentTransform,
			string		in_name
		)
		{
			var ret = CreateObjectAndLinkIt(m_parentTransform, in_name);

			ValidateTextPart(
				ret,
				FXBtnStyle.BtnSubElementTransformDesc.Empty
			);

			return ret;
		}

		void ValidateTextPart(
			GameObject					in_gameObj,
			FXBtnStyle.BtnSubElementTransformDesc in_offcetDesc
		)
		{
			ValidateRectTransform(in_gameObj, in_offcetDesc);

			FxText text = in_gameObj.GetComponent<FxText>();

			// Text defaults are set only on a newly added FxText, so an existing text keeps its
			// content and alignment.
			if(text == null)
			{
				text = in_gameObj.AddComponent<FxText>();
				text.text = string.Empty;
				text.alignment = TextAnchor.MiddleCenter;
			}

			this.FxTextProp = text;
		}


		GameObject CreateImagePart(
			Transform	m_parentTransform,
			string		in_name,
			Sprite		in_sprite,
			Image.Type	in_type,
			Color		in_color,
			FXBtnStyle.BtnSubElementTransformDesc in_offcetDesc
		)
		{
			var ret = CreateObjectAndLinkIt(m_parentTransform, in_name);

			ValidateImagePart(
				ret,
				in_sprite,
				in_type, 
				in_color, 
				in_offcetDesc
			);

			return ret;
		}

		void ValidateImagePart(
			GameObject					in_gameObj,
			Sprite						in_sprite,
			Image.Type					in_type,
			Color						in_color, 
			FXBtnStyle.BtnSubElementTransformDesc in_offcetDesc
		)
		{
			ValidateRectTransform(in_gameObj, in_offcetDesc);

			Image screen = in_gameObj.GetComponent<Image>();

			// Sprite, type and colour are overwritten on every validation, even on an existing
			// Image.
			if(screen == null)
				screen = in_gameObj.AddComponent<Image>();

			screen.sprite = in_sprite;
			screen.type = in_type;
			screen.color = in_color;
		}

		RectTransform ValidateRectTransform(
			GameObject					in_gameObj,
			FXBtnStyle.BtnSubElementTransformDesc in_offcetDesc
		)
		{
			RectTransform ret = in_gameObj.GetComponent<RectTransform>();

			// An existing RectTransform keeps its layout unless the description forces an update;
			// a newly added one always gets the stretch-fill preset.
			bool wasObjected = ret != null;
			if(!wasObjected)
			{
				ret = in_gameObj.AddComponent<RectTransform>();
			}

			if(!wasObjected || in_offcetDesc.forceUpdateTransform)
			{
				SetStretchFillPresetForRectTransform(ref ret);

				// A zero offset leaves the plain stretch fill.
				if(in_offcetDesc.offcet.sqrMagnitude > float.Epsilon)
				{
					SetAnchorOffsetForRectTransform(ref ret, in_offcetDesc.offcet);
				}
			}

			return ret;
		}

		/// <summary>
		/// Anchors span the parent and offsets are zero, so the rect exactly covers its parent; the
		/// z of the anchored position is zeroed too.
		/// </summary>
		void SetStretchFillPresetForRectTransform(ref RectTransform inout_rectTransform)
		{
			inout_rectTransform.pivot = new Vector2(0.5f, 0.5f);
			inout_rectTransform.anchorMin = Vector2.zero;
			inout_rectTransform.anchorMax = Vector2.one;
			inout_rectTransform.localScale = Vector3.one;
			inout_rectTransform.offsetMax = Vector2.zero;
			inout_rectTransform.offsetMin = Vector2.zero;

			var apos = inout_rectTransform.anchoredPosition3D;
			apos.z = 0;
			inout_rectTransform.anchoredPosition3D= apos;
		}

		/// <summary>
		/// The Vector4 holds per-side extensions: x left, y bottom, z right, w top. With stretch
		/// anchors, sizeDelta adds both sides and anchoredPosition shifts the centre by half their
		/// difference. For example, (4,0,2,0) gives sizeDelta (6,0) and anchoredPosition (-1,0), so
		/// the left edge moves out 4 and the right edge 2.
		/// </summary>
		void SetAnchorOffsetForRectTransform(ref RectTransform inout_rectTransform, Vector4 in_offcet)
		{
			Vector2 newAnchoredSize = new Vector2(
				in_offcet.x + in_offcet.z,
				in_offcet.y + in_offcet.w
			);

			inout_rectTransform.anchoredPosition = new Vector2(
				(in_offcet.z - in_offcet.x) * 0.5f,
				(in_offcet.w - in_offcet.y) * 0.5f
			);

			inout_rectTransform.sizeDelta = newAnchoredSize;
		}

		/// <summary>
		/// During play, Destroy is deferred to the end of the frame; in edit mode DestroyImmediate
		/// is used because Destroy is not allowed there.
		/// </summary>
		void RemoveObject(GameObject in_object)
		{
			if(in_object == null)
			{
				return;
			}

			if(Application.isPlaying)
			{
				Destroy(in_object);
			}
			else
			{
				DestroyImmediate(in_object);
			}
		}

		/// <summary>
		/// Calls with components such as the Image and Mask resolve here and remove only that
		/// component.
		/// </summary>
		void RemoveObject(UnityEngine.Object in_object)
		{
			if(in_object == null)
			{
				return;
			}

			if(Application.isPlaying)
			{
				Destroy(in_object);
			}
			else
			{
				DestroyImmediate(in_object);
			}
		}

		/// <summary>
		/// Only the common style is applied here; the disabled style is applied by
		/// DoStateTransition.
		/// </summary>
		void ValidateForntSlyles()
		{
			if(Style == null)
			{
				return;
			}

			if(Style.UseTextField)
			{
				SetFontStyle(FxFontStyleCommonState);
			}
		}

		void SetFontStyle(FxFontStyle in_style)
		{
			if(FxTextProp != null)
			{
				FxTextProp.FxFontStyle = in_style;
			}
		}

		/// <summary>
		/// The result has no style and no child parts; they are built once Style is assigned.
		/// </summary>
		public static GameObject CreateDefaultFxButton()
		{
			var ret = new GameObject("FxButton");

			ret.AddComponent<RectTransform>();
			ret.AddComponent<CanvasRenderer>();

			var btn = ret.AddComponent<FX_Btn>();
			btn.transition = Selectable.Transition.Animation;

			return ret;
		}

		/// <summary>
		/// On an active object, flipping enabled twice runs OnDisable and OnEnable, so the
		/// Selectable re-applies its state transition and any auto-click job is killed.
		/// </summary>
		public void ForceRefresh()
		{
			bool enabledState = this.enabled;

			this.enabled = !enabledState;
			this.enabled = enabledState;
		}

		/// <summary>
		/// Unlike the common override, setting this does not update the text; it takes effect at
		/// the next Disabled transition.
		/// </summary>
		public FxFontStyle FxFontStyleDisableStateOverride
		{
			get
			{
				return this.m_fxFontStyleDisableStateOverride;
			}

			set
			{
				if(this.m_fxFontStyleDisableStateOverride == value)
				{
					return;
				}
				this.m_fxFontStyleDisableStateOverride = value;
			}
		}

		public FxFontStyle FxFontStyleDisableState
		{
			get
			{
				FxFontStyle ret = this.FxFontStyleDisableStateOverride;
				if(this.FxFontStyleDisableStateOverride == null && this.Style != null)
				{
					ret = this.Style.FxFontStyleDisableState;
				}
				return ret;
			}
		}

		/// <summary>
		/// Changes here and in BtnColliderOffset take effect only at the next ValidateByStyle.
		/// </summary>
		public bool UseBtnColliderOffset
		{
			get { return m_useBtnColliderOffset; }
			set 
			{ 
				if(m_useBtnColliderOffset == value)
				{
					return;
				}

				m_useBtnColliderOffset = value; 
			}
		}

		public Vector2 BtnColliderOffset
		{
			get { return m_btnColliderOffset; }
			set 
			{ 
				if(m_btnColliderOffset == value)
				{
					return;
				}
				m_btnColliderOffset = value;
			}
		}

		public bool StyleSoundIsOverride
		{
			get { return m_styleSoundIsOverride; }
			set { m_styleSoundIsOverride = value; }
		}

		public FXBtnStyle.BtnSoundPresetENUM BtnSoundPreset
		{
			get { return m_btnSoundPreset; }
			set { m_btnSoundPreset = value; }
		}

		public string BtnSoundNameOverride
		{
			get { return m_btnSoundNameOverride; }
			set { m_btnSoundNameOverride = value; }
		}

		private RectTransform _rectTransform;
		/// <summary>
		/// Cached after the first lookup; if the object has no RectTransform, one is added and
		/// given the stretch-fill preset.
		/// </summary>
		public RectTransform rectTransform
		{
			get
			{
				if(_rectTransform == null)
				{
					_rectTransform = GetComponent< RectTransform >();
					if(_rectTransform == null)
					{
						_rectTransform = ValidateRectTransform(gameObject, FXBtnStyle.BtnSubElementTransformDesc.Empty);
					}
				}

				return _rectTransform;
			}
		}

		public string ContentString;
		public Object ContentObject;
	}
}
