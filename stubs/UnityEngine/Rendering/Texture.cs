// Stands in for the Unity engine: textures; they keep their size, settings and pixels and draw nothing.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            m_Pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        /// <summary>
        /// Any length of array is taken here, unlike Unity, which rejects an array smaller than
        /// width times height.
        /// </summary>
        public void SetPixels(Color[] colors) { m_Pixels = (Color[])colors.Clone(); }

        public void Apply() { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
            return true;
        }

        // There is no image codec here: nothing is encoded, and data cannot be loaded.
        public byte[] EncodeToJPG() { return new byte[0]; }

        public bool LoadImage(byte[] data) { return false; }

        /// <summary>
        /// This stub always gives IntPtr.Zero, unlike Unity, which returns the graphics API's
        /// handle for the texture.
        /// </summary>
        public System.IntPtr GetNativeTexturePtr() { return System.IntPtr.Zero; }

        public void UpdateExternalTexture(System.IntPtr nativeTex) { }

        // Reads the screen: nothing is drawn here, so the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public int anisoLevel { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool generateMips { get; set; }
        public bool useMipMap { get; set; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // Every call makes a new texture here, unlike Unity, which pools and reuses temporary
            // render textures.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }

        bool m_Created;

        public bool Create() { return m_Created = true; }

        public bool IsCreated() { return m_Created; }

        public void Release() { m_Created = false; }
    }
}
