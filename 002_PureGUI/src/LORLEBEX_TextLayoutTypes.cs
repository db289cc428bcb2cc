/*
 * Plain data passed between layout and meshing: one entry per text element with its glyph, colours
 * and pixel offset, one record per line or word being built, and one colour range over text
 * element indices.
 */
using UnityEngine;
using System.Collections.Generic;

public class lorlebex_CharSetupType
{
    public LORLEBEX_Glyph glyphPtr;
    public Color selfColorTop;
    public Color selfColorButton;
    /// <summary>
    /// Pixel position of the glyph origin: x comes from horizontal alignment and y from vertical
    /// alignment.
    /// </summary>
    public Vector2 offsetXY;
}

public class lorlebex_TextLineType
{
    /// <summary>
    /// Sum of glyph advances, in pixels.
    /// </summary>
    public float lenght;

    /// <summary>
    /// Highest glyph top and lowest glyph bottom; both are reset to 0 when the record is cleared.
    /// </summary>
    public float topPos;
    public float bottomPos;
    public bool needClearFiestSpaceAfterWordTransfer;

    public float currentHeightOffset;// needfor BOXED line height displacement
    public bool isCompletelyFilledRow;// needfor BOXED line height displacement

    public List<lorlebex_CharSetupType> charSetupList = new List<lorlebex_CharSetupType>(32);
    /// <summary>
    /// First char of each word merged into the line, used for justify spacing and space trimming.
    /// </summary>
    public List<lorlebex_CharSetupType> startWordCharSetupList = new List<lorlebex_CharSetupType>(32);
}

public class lorlebex_ColorRangeType
{
    public int startCharIndex;
    public int lenght;

    public Color colorTop;
    public Color colorButton;

    public lorlebex_ColorRangeType(int in_startCharIndex, int in_lenght, Color in_colorTop, Color in_colorButton)
    {
        this.startCharIndex = in_startCharIndex;
        this.lenght = in_lenght;
        this.colorTop = in_colorTop;
        this.colorButton = in_colorButton;
    }
}
