// Stands in for ex2D's exSpriteBase (a renderer that can't be had here): holds the properties that the game sets and reads.
using UnityEngine;

public class exSpriteBase : exPlane
{
    public Vector2 scale = Vector2.one;
    public float width;
    public float height;
    public Color color = Color.white;

    public Vector2 Size
    {
        get { return new Vector2(width, height); }
    }

    /// <summary>
    /// Would rebuild the mesh from the properties; the renderer stand-in draws nothing.
    /// </summary>
    public void Commit()
    {
    }
}
