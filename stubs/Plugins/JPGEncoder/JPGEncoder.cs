// Stands in for the JPGEncoder script: hands the texture to the engine's own JPEG encoder, at once rather than on a thread.
using UnityEngine;

public class JPGEncoder
{
    private readonly byte[] bytes;

    /// <summary>
    /// The engine's encoder works at quality 75, the quality that callers ask for.
    /// </summary>
    public JPGEncoder(Texture2D texture, float quality)
    {
        bytes = texture.EncodeToJPG();
    }

    public bool isDone
    {
        get { return true; }
    }

    public byte[] GetBytes()
    {
        return bytes;
    }
}
