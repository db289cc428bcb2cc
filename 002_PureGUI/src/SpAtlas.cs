using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a collection of sprites that will be packed into a single coherent texture.
/// </summary>

public class SpAtlas : ScriptableObject
{
	/// <summary>
	/// If set to 'true', all changes made to the atlas will trigger an automatic rebuild.
	/// </summary>

	public bool AutoUpdate;

	/// <summary>
	/// If set to 'true', the resulting texture will be forced to be square. Best used with non-square sprites.
	/// </summary>

	public bool ForceSquare;

	/// <summary>
	/// This variable allows you to alter the identifier for this atlas. The identifier is appended to the end of the file name.
	/// For example if you specify an identifier '2', instead of "Texture.png", "Texture2.png" will be generated.
	/// </summary>

	public string Identifier;

	/// <summary>
	/// The resulting width of the atlas.
	/// </summary>

	public int Width;

	/// <summary>
	/// The resulting height of the atlas.
	/// </summary>

	public int Height;

	/// <summary>
	/// Padding style can be used to override the padding to prevent green pixel artifacts caused by area around the sprite becoming upscaled and mismatched.
	/// </summary>

	public SpPadStyle DefaultPadStyle;

	/// <summary>
	/// The resulting texture.
	/// </summary>

	public Texture2D Texture;

	/// <summary>
	/// Thank this nifty variable to check if anything changed and the atlas is dirty.
	/// </summary>

	public bool Dirty = true;

	/// <summary>
	/// If set to 'true', all new sprite sources will have 'Trim' enabled by default.
	/// </summary>

	public bool DefaultTrim = true;

	/// <summary>
	/// If higher than zero, all new sprite sources will have 'PadSize' set to this amount by default.
	/// </summary>

	public int DefaultPadSize = 1;
	/// <summary>
	/// Input entries to pack; each carries its own trim, padding, pivot, border and dirty settings.
	/// </summary>
	public List<SpSource> Sources = new List<SpSource>();
	/// <summary>
	/// Sprites kept next to the sources; nothing here keeps the two lists the same length or in the
	/// same order.
	/// </summary>
	public List<Sprite> Sprites = new List<Sprite>();
}
