/*
 * Represents one visual state of a widget, backed by one sprite component that Type selects.
 * Setting Type destroys the other sprite components, adds the chosen one if absent, stores it as
 * SpriteBase and asks the parent PureTransform to relayout. The sprite getters run the same sync
 * lazily whenever their cached field is null. InitSelf, run once from Start or Reset, zeroes the
 * local position and moves the object off the Default layer. ExecuteInEditMode lets all of this
 * run in the editor.
 */
using UnityEngine;

namespace PureGUI
{
[System.Serializable]
[ExecuteInEditMode]
[AddComponentMenu("")]
public class PureState : MonoBehaviour
	{
	public const string NORMAL_STATE_NAME = "_NormalState";
	public const string ACTIVE_STATE_NAME = "_ActiveState";
	public const string DISABLED_STATE_NAME = "_DisabledState";

	public const string MARKED_NORMAL_STATE_NAME = "_OnNormalState";
	public const string MARKED_ACTIVE_STATE_NAME = "_OnActiveState";
	public const string MARKED_DISABLED_STATE_NAME = "_OnDisabledState";

	[SerializeField]
	PureStateType	type;
	[SerializeField]
	exSpriteBase	spriteBase;
	[SerializeField]
	exSprite		sprite;
	[SerializeField]
	exSpriteBorder spriteBorder;
	[SerializeField]
	exSpriteFont	spriteFont;
	[SerializeField]
	exSpriteSysFont spriteSysFont;
	[SerializeField]
	exSpriteTile spriteTile;

	/// <summary>
	/// Makes InitSelf run only once; Reset sets it back so the work repeats.
	/// </summary>
	bool m_needInitSelf = true;
	public bool CanBeChanged = true;

	protected void Start ()
		{
		InitSelf();
		}
	
	protected void Reset ()
		{
		// Resetting forces the Sprite type, unless CanBeChanged blocks the setter.
		this.Type =  PureStateType.Sprite;
		m_needInitSelf = true;
		InitSelf();
		}
	
	public void InitSelf ()
		{
		if (!m_needInitSelf)
			return;
		m_needInitSelf = false;	
		transform.localPosition = Vector3.zero;
		// Only objects on the Default layer move to the PureGUI layer; any other layer is kept.
		if (this.gameObject.layer == LayerMask.NameToLayer("Default"))
			this.gameObject.layer = LayerMask.NameToLayer("PureGUI");
		}

	public void UpdateTransform()
		{
		// Only the direct parent is asked to relayout, and nothing happens if that parent lacks a
		// PureTransform.
		if (transform.parent != null)
			{
			PureTransform parentT = transform.parent.GetComponent<PureTransform>();
			if (parentT != null)
				parentT.UpdateTransform();
			}
		}

	/// <summary>
	/// Size and anchor changes both go through the same parent relayout.
	/// </summary>
	void OnSpriteSizeUpdated()
		{
		UpdateTransform();
		}

	void OnSpriteAnchorUpdated()
		{
		UpdateTransform();
		}

	public PureStateType Type
		{
		get { return type; }
		set {
			// When CanBeChanged is false, assignments are ignored silently and the components stay
			// as they are.
			if (!CanBeChanged)
				return;
			type = value;
			UpdateSpriteType();
			UpdateTransform();
			}
		}

	void UpdateSpriteType ()
		{
		// All five references are re-read from the object each time, so components added or
		// removed elsewhere are picked up.
		sprite = GetComponent<exSprite>();
		spriteBorder = GetComponent<exSpriteBorder>();
		spriteFont = GetComponent<exSpriteFont>();
		spriteTile = GetComponent<exSpriteTile>();
		spriteSysFont = GetComponent<exSpriteSysFont>();

		// A type matching no branch destroys nothing and leaves spriteBase unchanged.
		if (type == PureStateType.Sprite)
			{
			if(spriteBorder != null) {
				// DestroyImmediate works in edit mode, where deferred Destroy cannot be used. The
				// stale field then compares equal to null, so the lazy getters sync again.
				DestroyImmediate(spriteBorder);
				}
			if(spriteFont != null) {
				DestroyImmediate(spriteFont);
				}
			if(spriteSysFont != null) {
				DestroyImmediate(spriteSysFont);
				}
			if(spriteTile != null) {
				DestroyImmediate(spriteTile);
				}

			if(sprite == null) {
				sprite = gameObject.AddComponent<exSprite>();
				}
			spriteBase = sprite;
			}
		else if(type == PureStateType.SpriteBorder)
			{
			if(sprite != null) {
				DestroyImmediate(sprite);
				}
			if(spriteFont != null) {
				DestroyImmediate(spriteFont);
				}
			if(spriteSysFont != null) {
				DestroyImmediate(spriteSysFont);
				}
			if(spriteTile != null) {
				DestroyImmediate(spriteTile);
				}

			if(spriteBorder == null) {
				spriteBorder = gameObject.AddComponent<exSpriteBorder>();
				}
			spriteBase = spriteBorder;
			}
		else if(type == PureStateType.SpriteFont)
			{
			if(sprite != null) {
				DestroyImmediate(sprite);
				}
			if(spriteBorder != null) {
				DestroyImmediate(spriteBorder);
				}
			if(spriteSysFont != null) {
				DestroyImmediate(spriteSysFont);
				}
			if(spriteTile != null) {
				DestroyImmediate(spriteTile);
				}

			if(spriteFont == null) {
				spriteFont = gameObject.AddComponent<exSpriteFont>();
				}
			spriteBase = spriteFont;
			}
		else if(type == PureStateType.SpriteSysFont)
			{
			if(sprite != null) {
				DestroyImmediate(sprite);
				}
			if(spriteBorder != null) {
				DestroyImmediate(spriteBorder);
				}
			if(spriteFont != null) {
				DestroyImmediate(spriteFont);
				}
			if(spriteTile != null) {
				DestroyImmediate(spriteTile);
				}

			if(spriteSysFont == null) {
				spriteSysFont = gameObject.AddComponent<exSpriteSysFont>();
				}
			spriteBase = spriteSysFont;
			}
		else if(type == PureStateType.SpriteTile)
			{
			if(sprite != null) {
				DestroyImmediate(sprite);
				}
			if(spriteBorder != null) {
				DestroyImmediate(spriteBorder);
				}
			if(spriteFont != null) {
				DestroyImmediate(spriteFont);
				}
			if(spriteSysFont != null) {
				DestroyImmediate(spriteSysFont);
				}

			if(spriteTile == null) {
				spriteTile = gameObject.AddComponent<exSpriteTile>();
				}
			spriteBase = spriteTile;
			}
		}

	public Color Color {
		get {
			// Going through the Sprite getter means a state without an exSprite re-syncs its
			// components on each read before the later branches run. Example: on a SpriteFont
			// state this resyncs, then returns the font's topColor. Black is returned when no
			// sprite component exists.
			if(this.Sprite != null) {
				return this.Sprite.color;
				}
			else if(this.spriteBorder != null) {
				return this.spriteBorder.color;
				}
			else if(this.spriteFont != null) {
				return this.spriteFont.topColor;
				}
			else if(this.spriteSysFont != null) {
				return this.spriteSysFont.topColor;
				}
			else if(this.spriteTile != null) {
				return this.spriteTile.color;
				}
			return Color.black;
			}
		set {
			if(this.Sprite != null) {
				this.Sprite.color = value;
				}
			else if(this.spriteBorder != null) {
				this.spriteBorder.color = value;
				}
			else if(this.spriteFont != null) {
				// Top and bottom get the same colour, giving flat text; the getter reports the top
				// colour only.
				spriteFont.topColor = spriteFont.botColor = value;
				}
			else if(this.spriteSysFont != null) {
				spriteSysFont.topColor = spriteSysFont.botColor = value;
				}
			else if(this.spriteTile != null) {
				this.spriteTile.color = value;
				}
			}
		}

	public exSpriteBase SpriteBase
		{
		get {
			// Getters can destroy components as a side effect when they differ from Type. Example:
			// SpriteBorder on a Sprite-type state syncs and then returns null.
			if(this.spriteBase == null) {
				UpdateSpriteType();
				}
			return this.spriteBase;
			}
		}

	public exSprite Sprite
		{
		get {
			if(this.sprite == null) {
				UpdateSpriteType();
				}
			return this.sprite;
			}
		}

	public exSpriteBorder SpriteBorder
		{
		get {
			if(this.spriteBorder == null) {
				UpdateSpriteType();
				}
			return this.spriteBorder;
			}
		}

	public exSpriteFont SpriteFont
		{
		get {
			if(this.spriteFont == null) {
				UpdateSpriteType();
				}
			return this.spriteFont;
			}
		}

	public exSpriteSysFont SpriteSysFont
		{
		get {
			if(this.spriteSysFont == null) {
				UpdateSpriteType();
				}
			return this.spriteSysFont;
			}
		}

	public exSpriteTile SpriteTile
		{
		get {
			if(this.spriteTile == null) {
				UpdateSpriteType();
				}
			return this.spriteTile;
			}
		}
	}
}
