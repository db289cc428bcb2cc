// Stands in for ex2D's exSpriteSysFont (a renderer that can't be had here): holds the text and font properties that the game sets and reads.
using UnityEngine;

public class exSpriteSysFont : exSpriteBase
{
    public string text = "";
    public bool useMultiline;
    public float lineSpacing;
    public Vector2 ppfScale = Vector2.one;
    public Color topColor = Color.white;
    public Color botColor = Color.white;
    public bool useOutline;
    public float outlineWidth;
    public Color outlineColor = Color.black;
    public bool useShadow;
    public Vector2 shadowBias;
    public Color shadowColor = Color.black;
}
