/*
 * Makes a UI panel show the matching part of a screenshot texture behind it, and stretches the
 * panel toward a chosen side when the screen differs from the reference layout. Each LateUpdate
 * checks for a screen size change. A change recomputes the layout size and resizes the panel from
 * its first saved position and size. Then, every frame or only when forced, UpdateRect turns the
 * panel's size and position into a normalized UV rect and hands it, with the screenshot texture,
 * to the OverlayImage on the same object. Enabling, a screen change, an App pause event or setting
 * UpdateEveryFrame forces the next update.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class OverlayPart : MonoBehaviour
{
	public Side side;
	private bool alignmentType;
	private bool _forceUpdate = true;
	private Vector2 _fixedPosition;
	private Vector2 _fixedSize;
	private float _lastScreenHeight;
	private float _lastScreenWidth;
	[HideInInspector]
	private bool _updateEveryFrame = true;
	private bool _saved;
	[HideInInspector]
	public Rect OverlayRect;
	private RectTransform rectTransform;
	private float normalizedHeight;
	private float normalizedWidth;

	// Properties
	public bool UpdateEveryFrame
	{
		get
		{
			return this._updateEveryFrame;
		}
		set
		{
			this._forceUpdate = true;
			this._updateEveryFrame = value;
		}
	}

	// Methods
	private void Awake()
	{
		MonoSingleton<App>.get.Paused += OnPauseHandler;
	}

	private void CheckScreen()
	{
		if (this._lastScreenWidth != Screen.width || this._lastScreenHeight != Screen.height)
		{
			this.FillNormalizedWidthAndHeight();
			this._forceUpdate = true;
		}
	}

	private void FillNormalizedWidthAndHeight()
	{
		this._lastScreenWidth = Screen.width;
		this._lastScreenHeight = Screen.height;
		float ratio = (((float) Screen.width) / ((float) Screen.height));
		// A screen no wider than REFERENCE_RATIO keeps REFERENCE_WIDTH and derives the height as
		// REFERENCE_WIDTH / ratio. A wider one keeps REFERENCE_HEIGHT and derives the width as
		// REFERENCE_HEIGHT * ratio; a 1600x1200 screen gives ratio 1.333.
		this.alignmentType = GlobalConstants.REFERENCE_RATIO >= ratio;
		this.normalizedWidth = !this.alignmentType ? (GlobalConstants.REFERENCE_HEIGHT * ratio) : GlobalConstants.REFERENCE_WIDTH;
		this.normalizedHeight = this.alignmentType ? (GlobalConstants.REFERENCE_WIDTH / ratio) : GlobalConstants.REFERENCE_HEIGHT;
		if (this.side != Side.none)
		{
			// Only the difference from the reference size is passed, and UpdateSizeAndPosition
			// ignores zero or negative differences.
			this.UpdateSizeAndPosition(this.normalizedWidth - GlobalConstants.REFERENCE_WIDTH, this.normalizedHeight - GlobalConstants.REFERENCE_HEIGHT);
		}
	}

	private void FillWidthAndHeightStandalone()
	{
		this.UpdateSizeAndPosition((float) Screen.width, (float) Screen.height);
	}

	private void LateUpdate()
	{
		this.CheckScreen();
		if (this.UpdateEveryFrame || this._forceUpdate)
		{
			this.UpdateRect();
			// The force flag is cleared only after an update has run, so a request made between
			// frames is served on the next LateUpdate.
			this._forceUpdate = false;
		}
	}

	private void OnDestroy()
	{
		// Unsubscribes only when an App instance exists, so destroying this object does not
		// require App.
		if (MonoSingleton<App>.isInstantinated)
		{
			MonoSingleton<App>.get.Paused -= OnPauseHandler;
		}
	}

	private void OnEnable()
	{
		this.FillNormalizedWidthAndHeight();
		this._forceUpdate = true;
	}

	private void OnPauseHandler(bool value)
	{
		this._forceUpdate = true;
	}

	/// <summary>
	/// Keeps the image's forced x and y and replaces only the far corner with width and height,
	/// which yields a width by height rect while x and y stay zero. The UV rect is read from
	/// OverlayRect, so UpdateRect fills it before calling this.
	/// </summary>
	public void SetImageTexture(Texture texture, float width, float height)
	{
		OverlayImage image = base.GetComponent<OverlayImage>();
		if (image != null)
		{
			image.texture = texture;
			Vector4 forcedRect = image.ForcedPositionAndSize;
			forcedRect.z = width;
			forcedRect.w = height;
			image.ForcedPositionAndSize = forcedRect;
			image.UVRect = this.OverlayRect;
		}
	}

	public void UpdateRect()
	{
		// rectTransform is assigned only in UpdateSizeAndPosition, so this method does nothing
		// until a side other than none has caused a resize.
		if (!(this.rectTransform == null))
		{
			UIScreenshoter screenshot = base.GetComponentInParent<UIScreenshoter>();
			if (!(screenshot == null))
			{
				UIForm form = base.GetComponentInParent<UIForm>();
				if (!(form == null))
				{
					// UV size is the panel's scaled size as a fraction of the layout size: a
					// 200-wide panel at form scale 1 on a layout 1000 wide covers 0.2 of the
					// texture width.
					this.OverlayRect.size = new Vector2((float) ((form.transform.localScale.x * this.rectTransform.sizeDelta.x) / this.normalizedWidth), (float) ((form.transform.localScale.y * this.rectTransform.sizeDelta.y) / this.normalizedHeight));
					if (this.alignmentType)
					{
						// The UV origin is the screen centre, 0.5. Vertical position divides by
						// the layout height, which is at least 640 when alignmentType is true.
						this.OverlayRect.position = new Vector2((float) (0.5 + ((base.transform.localPosition.x * form.transform.localScale.x) / GlobalConstants.REFERENCE_WIDTH)), (float) (0.5 + (base.transform.position.y / this.normalizedHeight)));
					}
					else
					{
						// For a wider screen the fixed axis is vertical, so y is measured against
						// REFERENCE_HEIGHT and x against the derived layout width.
						this.OverlayRect.position = new Vector2((float) (0.5 + (base.transform.position.x / this.normalizedWidth)), (float) (0.5 + (base.transform.position.y / GlobalConstants.REFERENCE_HEIGHT)));
					}
					this.SetImageTexture(screenshot.BackImage.texture, this.rectTransform.sizeDelta.x, this.rectTransform.sizeDelta.y);
				}
			}
		}
	}

	private void UpdateRectStandalone()
	{
		if (!(this.rectTransform == null))
		{
			UIScreenshoter screenshot = base.GetComponentInParent<UIScreenshoter>();
			if (!(screenshot == null))
			{
				OverlayImage image = base.GetComponent<OverlayImage>();
				if (!(image == null))
				{
					UIForm form = base.GetComponentInParent<UIForm>();
					if (!(form == null))
					{
						image.texture = screenshot.BackImage.texture;
						Vector4 forcedRect = image.ForcedPositionAndSize;
						forcedRect.z = this.rectTransform.rect.width;
						forcedRect.w = this.rectTransform.rect.height;
						image.ForcedPositionAndSize = forcedRect;
						image.UVRect = new Rect(0.5f + ((this.rectTransform.localPosition.x * form.transform.localScale.x) / ((float) Screen.width)), 0.5f + ((this.rectTransform.localPosition.y * form.transform.localScale.y) / ((float) Screen.height)), (this.rectTransform.rect.width * form.transform.localScale.x) / ((float) Screen.width), (this.rectTransform.rect.height * form.transform.localScale.y) / ((float) Screen.height));
					}
				}
			}
		}
	}

	/// <summary>
	/// The first call saves the anchored position and size, and each later call starts from those
	/// saved values, so repeated resizes never accumulate.
	/// </summary>
	private void UpdateSizeAndPosition(float width, float height)
	{
		this.rectTransform = base.GetComponent<RectTransform>();
		if (!this._saved)
		{
			this._saved = true;
			this._fixedPosition = this.rectTransform.anchoredPosition;
			this._fixedSize = this.rectTransform.sizeDelta;
		}
		Vector2 position = this._fixedPosition;
		Vector2 size = this._fixedSize;
		float horizontalDelta = width * 0.5f;
		// Left and right panels respond only to width, top and bottom only to height. Half of the
		// delta is added to the size: a width delta of 200 gives size.x + 100, and Side.left also
		// moves position.x by -100.
		if ((horizontalDelta > 0f) && ((this.side != Side.top) && (this.side != Side.bottom)))
		{
			int horizontalMultiplier = (this.side != Side.left) ? 0 : -1;
			position.x = this._fixedPosition.x + (horizontalDelta * horizontalMultiplier);
			size.x = this._fixedSize.x + horizontalDelta;
		}
		float verticalDelta = height * 0.5f;
		if ((verticalDelta > 0f) && ((this.side != Side.left) && (this.side != Side.right)))
		{
			// Bottom panels move down by the half delta while top panels keep their y.
			int verticalMultiplier = (this.side != Side.top) ? -1 : 0;
			position.y = this._fixedPosition.y + (verticalDelta * verticalMultiplier);
			size.y = this._fixedSize.y + verticalDelta;
		}
		this.rectTransform.anchoredPosition = position;
		this.rectTransform.sizeDelta = size;
	}

	// Nested Types
	public enum Side
	{
		none,
		left,
		right,
		top,
		bottom
	}
}
