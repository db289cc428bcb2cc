// Stands in for ex2D's exFontManager: puts one bitmap font on every sprite font of the scene.
using UnityEngine;

public class exFontManager
{
    public static readonly exFontManager Instance = new exFontManager();

    public exBitmapFont Font;

    public void ReplaceSceneFonts()
    {
        foreach (exSpriteFont spriteFont in Object.FindObjectsOfType<exSpriteFont>())
            spriteFont.fontInfo = Font;
    }
}
