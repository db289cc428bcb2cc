/*
 * Keeps one shared manager, created lazily on first access to instance, that caches one
 * LORLEBEX_Font per Unity font name. It also holds the pixels-per-world-unit scale measured from
 * an orthographic camera. Text fields obtain their fonts through GetFontByUnityFont. When the
 * scale changes, the manager clears every cached font's glyphs and asks each font to rebuild its
 * registered text fields. Other entry points send a texture-rebuilt notice or a glyph-request lock
 * to every cached font, iterating over a copied list of the dictionary values.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Process-wide cache of LORLEBEX_Font objects keyed by Unity font name, plus the current
/// pixels-per-world-unit scale shared by all text.
/// </summary>
public class LORLEBEX_FontMgr
{
	/// <summary>
	/// Set true the first time instance builds the singleton; ResetFontMgr leaves it unchanged.
	/// </summary>
	public static bool Initialized = false;
	static LORLEBEX_FontMgr _instance;
	static public LORLEBEX_FontMgr instance
	{
		get
		{
			// Lazy creation without locking; whichever caller first reads instance creates the
			// manager.
			if( _instance == null ){
				_instance = new LORLEBEX_FontMgr();
				Initialized = true;
			}
			return _instance;
		}
	}

    Dictionary<string,LORLEBEX_Font> m_fontDictionary;
    bool m_lockRequestGlyphInTextureOnPause = false;

    public LORLEBEX_FontMgr()
    {
        Debug.LogWarning("LORLEBEX_FontMgr CONSTRUCTOR");
        m_fontDictionary = new Dictionary<string, LORLEBEX_Font>();
    }

    ~LORLEBEX_FontMgr()
    {
		Debug.LogWarning("LORLEBEX_FontMgr DESTRUCTOR");
    }


    /// <summary>
    /// Screen pixels per world unit; stays 1 until a camera is measured, and returns to 1 after
    /// ResetFontMgr.
    /// </summary>
    float m_pixelUnitSize = 1.0f;

    public float GetPixelUnitSize()
    {
        return m_pixelUnitSize;
    }

    public void CalculatePixelSizeForThisProjection( Camera in_camera )
    {
        // Example: orthographicSize 5 on a camera 1080 pixels high gives 10 world units of height,
        // so 108 pixels per unit.
        float cameraHeightUnits = in_camera.orthographicSize * 2;
        float oldPixSize = m_pixelUnitSize;
        m_pixelUnitSize = in_camera.pixelHeight / cameraHeightUnits;
        
        // Exact float comparison, so only an actual change triggers the full rebuild of every
        // font.
        if( m_pixelUnitSize != oldPixSize )
        {
            RebuldAllTextFields();
        }
    }

    public LORLEBEX_Font GetFontByUnityFont(Font in_font)
    {
        LORLEBEX_Font font = null;
        // The cache key is the Unity font name alone, so two fonts with the same name share one
        // entry.
        if (m_fontDictionary.ContainsKey(in_font.name))
        {
            font = m_fontDictionary[in_font.name];
        }
        else
        {
            font = new LORLEBEX_Font();
            // Init runs once per name, when the font is first added to the cache.
            font.Init(in_font);
            m_fontDictionary.Add(in_font.name, font);
        }
        return font;
    }

    /// <summary>
    /// Unlike GetFontByUnityFont, a missing name adds an LORLEBEX_Font that has never had Init called.
    /// </summary>
    public LORLEBEX_Font GetFontByName(string in_fontName)
    {
        LORLEBEX_Font font = null;
        if (m_fontDictionary.ContainsKey(in_fontName))
        {
            font = m_fontDictionary[in_fontName];
        }
        else
        {
            font = new LORLEBEX_Font();
            m_fontDictionary.Add(in_fontName, font);
        }
        return font;
    }

    public void ResetFontMgr()
    {
        m_pixelUnitSize = 1.0f;

        // Each cached font is cleared before the dictionary is emptied, so the next lookup creates
        // and initialises a fresh font.
        foreach (KeyValuePair<string, LORLEBEX_Font> element in m_fontDictionary)
        {
            element.Value.ClearFont();
        }
        m_fontDictionary.Clear();
    }

    public void RebuldAllTextFields()
    {
        List<LORLEBEX_Font> list = new List<LORLEBEX_Font>(m_fontDictionary.Values);// удаляем таким образом чтобы избежать Exception

        foreach (LORLEBEX_Font value in list)
        {
            if (value != null)
            {
                zalleZo.Info(this, "RebuldAllTextFields for font " + value.GetUnityFont().name);
                // Glyphs are cleared before fields rebuild, so each field requests its glyphs
                // again at the new pixel size.
                value.ForceClearAllGlyphs();
                value.RebuildAllTextFields();
            }
            else
            {
                zalleZo.Warn(this, "Font == null");
            }
        }
    }

    // rebuld при включении игры после сворачивания
    public void RebuldAllGlyphsAndAllTextFields()
    {
        List<LORLEBEX_Font> list = new List<LORLEBEX_Font>(m_fontDictionary.Values);// удаляем таким образом чтобы избежать Exception
        foreach (LORLEBEX_Font value in list)
        {
            if (value != null)
            {
                // Only notifies the fonts; unlike RebuldAllTextFields, no glyphs are cleared here.
                value.NotifyRegisteredTextFieldsWhatFontTextureWasRebuilt();
            }
        }
    }

    public static void SendMessageOnGame(string in_message, bool in_withSound)
    {
		// A message is shown only when Feature.IsItStage() is true and the app's city map has an
		// active tool; otherwise the call does nothing.
		if (Feature.IsItStage() == false)
			return;

        if (App.isInstantinated && App.get.CityMapView != null && App.get.CityMapView.ActiveTool != null)
        {            
            App.get.CityMapView.ActiveTool.ShowMessage(in_message, MessageDetailsType.Normal);
            if (in_withSound)
            {
                MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "tap_obstacle"));
            }
        }
    }

    public bool LockRequestGlyphInTextureOnPause
    { 
        set 
        {
            // Setting the current value again does nothing; a change is logged and passed to every
            // non-null cached font.
            if (m_lockRequestGlyphInTextureOnPause != value)
            {
                m_lockRequestGlyphInTextureOnPause = value;

				if (m_lockRequestGlyphInTextureOnPause)
				{
					zalleZo.Info(this, "LockRequestGlyphInTextureOnPause");
				}
				else
				{
					zalleZo.Info(this, "UnLockRequestGlyphInTextureOnPause");
				}

                List<LORLEBEX_Font> list = new List<LORLEBEX_Font>(m_fontDictionary.Values);// удаляем таким образом чтобы избежать Exception
                foreach (LORLEBEX_Font fnt in list)
                {
                    if (fnt != null)
                    {
                        fnt.LockRequestGlyphInTexture = value;
                    }
                }
            }
        }
    }
}
