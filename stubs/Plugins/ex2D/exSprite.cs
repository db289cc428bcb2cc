// Stands in for ex2D's exSprite (a renderer that can't be had here): holds its atlas element or its own texture.
using UnityEngine;

public class exSprite : exSpriteBase
{
    public enum DestroableSpriteType
    {
        Strong,
        Resource
    }

    public DestroableSpriteType DestroableMethod;
    public exAtlas atlas;
    public int index = -1;
    public Texture texture;

    /// <summary>
    /// True while the sprite shows a texture of its own rather than an atlas element.
    /// </summary>
    public bool HaveNonAtlasTexture
    {
        get { return texture != null; }
    }

    public void SetSprite(exAtlas atlas, int index, bool useAtlasSize = true)
    {
        this.atlas = atlas;
        this.index = index;
        texture = null;
    }

    public void SetTexture(Texture texture)
    {
        this.texture = texture;
        atlas = null;
        index = -1;
    }

    public void ClearTextureResource()
    {
        texture = null;
    }

    public void Clear()
    {
        atlas = null;
        index = -1;
        texture = null;
    }
}
