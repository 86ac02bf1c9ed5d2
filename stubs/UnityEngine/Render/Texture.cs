// 替身：Unity 的 Texture、Texture2D、RenderTexture、Sprite、ImageConversion（stand-in for UnityEngine textures; pixels kept in memory, PNG/JPG through StbImageSharp/StbImageWriteSharp）
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        R8 = 63, RG16 = 62
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

        protected Texture() { }

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;   // row 0 is the bottom row, as in Unity; null = never written (all clear)
        Texture2D m_PixelsOwner;   // Object.Instantiate copies members: a copy shares the pixels until its first write

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            format = textureFormat;
        }

        public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D.width is read-only; use Reinitialize"); }
        public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D.height is read-only; use Reinitialize"); }

        Color32[] Pixels
        {
            get
            {
                if (m_Pixels == null) m_Pixels = new Color32[m_Width * m_Height];
                else if (!ReferenceEquals(m_PixelsOwner, this)) m_Pixels = (Color32[])m_Pixels.Clone();
                m_PixelsOwner = this;
                return m_Pixels;
            }
        }

        internal void Fill(Color32 c)
        {
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = c;
        }

        static int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (mode == TextureWrapMode.Clamp) return v < 0 ? 0 : (v >= size ? size - 1 : v);
            int m = v % size;
            return m < 0 ? m + size : m;
        }

        static Color ToColor(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        static Color32 ToColor32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels == null) return new Color(0f, 0f, 0f, 0f);
            return ToColor(m_Pixels[Wrap(y, m_Height, wrapMode) * m_Width + Wrap(x, m_Width, wrapMode)]);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = ToColor32(color);
        }

        public Color[] GetPixels()
        {
            var result = new Color[m_Width * m_Height];
            if (m_Pixels != null)
                for (int i = 0; i < result.Length; i++) result[i] = ToColor(m_Pixels[i]);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Width * m_Height)
                throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture size");
            Color32[] p = Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = ToColor32(colors[i]);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length != blockWidth * blockHeight)
                throw new ArgumentException("Texture2D.SetPixels: array size does not match the block size");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>No renderer: the screen is blank (opaque black); the part of the rect on the screen is copied to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    float sx = source.x + i, sy = source.y + j;
                    if (sx >= 0 && sy >= 0 && sx < Screen.width && sy < Screen.height) SetPixel(destX + i, destY + j, Color.black);
                }
        }

        /// <summary>No GPU: uploading is a no-op.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // ---- used by ImageConversion ----
        internal bool LoadEncoded(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Width <= 0 || img.Height <= 0) return false;
            m_Width = img.Width;
            m_Height = img.Height;
            bool alpha = img.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || img.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            m_Pixels = new Color32[m_Width * m_Height];
            m_PixelsOwner = this;
            for (int y = 0; y < m_Height; y++)
            {
                int src = (m_Height - 1 - y) * m_Width * 4;   // image rows are top-down
                for (int x = 0; x < m_Width; x++, src += 4)
                    m_Pixels[y * m_Width + x] = new Color32(img.Data[src], img.Data[src + 1], img.Data[src + 2], img.Data[src + 3]);
            }
            return true;
        }

        internal byte[] Encode(bool png, int quality)
        {
            bool alpha = png && format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
            int comps = alpha ? 4 : 3;
            var data = new byte[m_Width * m_Height * comps];
            for (int y = 0; y < m_Height; y++)
            {
                int dst = (m_Height - 1 - y) * m_Width * comps;
                for (int x = 0; x < m_Width; x++, dst += comps)
                {
                    Color32 c = m_Pixels != null ? m_Pixels[y * m_Width + x] : default;
                    data[dst] = c.r; data[dst + 1] = c.g; data[dst + 2] = c.b;
                    if (alpha) data[dst + 3] = c.a;
                }
            }
            var components = alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;
            using var stream = new MemoryStream();
            var writer = new StbImageWriteSharp.ImageWriter();
            if (png) writer.WritePng(data, m_Width, m_Height, components, stream);
            else writer.WriteJpg(data, m_Width, m_Height, components, stream, quality);
            return stream.ToArray();
        }
    }

    /// <summary>Unity's image file conversions for Texture2D (extension methods, as in Unity).</summary>
    public static class ImageConversion
    {
        /// <summary>
        /// The markNonReadable argument is ignored and the pixels stay readable. In Unity, passing
        /// true drops the CPU copy of the pixels after loading.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadEncoded(data);
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadEncoded(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode(true, 100);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.Encode(false, Mathf.Clamp(quality, 1, 100));
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.Encode(false, 75);
    }

    public class RenderTexture : Texture
    {
        public int depth;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>Pivot in pixels relative to the rect's lower-left corner (Unity's Sprite.pivot).</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture.name,
            };
        }
    }
}
