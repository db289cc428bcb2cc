using UnityEngine;
using System;

/// <summary>
/// An individual sprite texture source used by SpAtlas.
/// </summary>

[Serializable]
public class SpSource
{
	/// <summary>
	/// Identifier of the sprite texture.
	/// </summary>

	public string Identifier;

	/// <summary>
	/// Determines whether the texture will be trimmed by default.
	/// </summary>

	public bool Trim;

	/// <summary>
	/// How much should the texture be padded by default.
	/// </summary>

	public int PadSize = 0;

	/// <summary>
	/// Pad style can be used to override the 'PadSize' above to only pad certain edges.
	/// </summary>

	public SpPadStyle PadStyle;

	/// <summary>
	/// If checked, the custom pivot will be used.
	/// </summary>

	public bool UseCustomPivot;
	
	/// <summary>
	/// If checked, the custom border will be used.
	/// </summary>

	public bool UseCustomBorder;

	/// <summary>
	/// Custom pivot to be used in the output.
	/// </summary>

	public Vector2 CustomPivot = new Vector2(0.5f, 0.5f);

	/// <summary>
	/// Custom border to be used in the sliced output.
	/// </summary>

	public Vector4 CustomBorder = new Vector4();

	/// <summary>
	/// Flag is basically the first selected texture that is used to help speed up the process.
	/// </summary>

	public SpFlag Flag = SpFlag.JustCreated;
	
	/// <summary>
	/// Thank this nifty variable to check if anything changed since last time and atlas needs to regenerate this sprite.
	/// </summary>

	public bool Dirty = true;
}
