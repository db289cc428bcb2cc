/*
 * Caches Unity shader property IDs so that callers can set material properties by integer instead
 * of by name. Each ID starts at -1, and the getters return -1 until InitPropertyID runs, because
 * reading a property does not trigger initialization. InitPropertyID fills every field in one
 * pass.
 */
using UnityEngine;

public static class ShaderPropertyIDHolder
{
	/// <summary>
	/// -1 marks an ID that has not been looked up yet.
	/// </summary>
	static private int _mainTextureUVShaderID = -1; // "_MainTex_ST"
	static private int _maskTextureUVShaderID = -1; // "_MaskTex_ST"
	static private int _gradientTextureUVShaderID = -1; // "_GradientTex_ST"

	static private int _tintColor = -1;
	static private int _opacity = -1;

	static private int _color = -1;
	static private int _color2 = -1;

	static private int _noiseMapAnimationOffset = -1;

	static private int _fillLevel = -1;
	static private int _minHeight = -1;
	static private int _maxHeight = -1;

	static private bool m_isInit = false;


	static public int MainTextureUV
	{
		get { return _mainTextureUVShaderID; }
	}
	
	static public int MaskTextureUV
	{
		get { return _maskTextureUVShaderID; }
	}

	static public int GradientTextureUV
	{
		get { return _gradientTextureUVShaderID; }
	}

	static public int TintColor
	{
		get { return _tintColor; }
	}

	static public int Opacity
	{
		get { return _opacity; }
	}
	
	static public int Color
	{
		get { return _color; }
	}

	static public int Color2
	{
		get { return _color2; }
	}
	

	static public int NoiseMapAnimationOffset
	{
		get { return _noiseMapAnimationOffset; }
	}
	
	
	static public int FillLevel
	{
		get { return _fillLevel; }
	}
	
	static public int MinHeight
	{
		get { return _minHeight; }
	}
	
	static public int MaxHeight
	{
		get { return _maxHeight; }
	}
	
	/// <summary>
	/// Runs InitPropertyID only if no initialization has happened yet.
	/// </summary>
	static void TryInitPropertyID()
	{
		if (m_isInit)
		{
			return;
		}

		InitPropertyID();
	}
	
	public static void InitPropertyID()
	{
		// Calling this again just recomputes the same values, because Shader.PropertyToID returns
		// the same ID for the same name during a session.
		m_isInit = true;
		
		_mainTextureUVShaderID = Shader.PropertyToID("_MainTex_ST");
		_maskTextureUVShaderID = Shader.PropertyToID("_MaskTex_ST");
		_gradientTextureUVShaderID = Shader.PropertyToID("_GradientTex_ST");

		_tintColor =	Shader.PropertyToID("_TintColor");
		_opacity =		Shader.PropertyToID("_Opacity");

		_color =	Shader.PropertyToID("_Color");
		_color2 =	Shader.PropertyToID("_Color2");

		_noiseMapAnimationOffset = Shader.PropertyToID("_NoiseMapAnimationOffset");

		_fillLevel = Shader.PropertyToID("_FillLevel");
		_minHeight = Shader.PropertyToID("_MinHeight");
		_maxHeight = Shader.PropertyToID("_MaxHeight");
	}
}
