// Stand-in for Unity's Texture, Texture2D and RenderTexture: sizes, sampling settings and (Texture2D) pixels are
// kept; nothing is uploaded or drawn. Art placeholders (created by Resources through the parameterless
// constructors) are 1x1 blank textures.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureFormat { RGBA32 = 4 }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width = 1;
        [SerializeField] internal int m_Height = 1;
        [SerializeField] FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] int m_Aniso = 1;
        [SerializeField] float m_MipBias;

        internal Texture() { }

        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }

        public FilterMode filterMode { get { return m_FilterMode; } set { m_FilterMode = value; } }
        public int anisoLevel { get { return m_Aniso; } set { m_Aniso = value; } }
        public float mipMapBias { get { return m_MipBias; } set { m_MipBias = value; } }
    }

    public class Texture2D : Texture
    {
        [SerializeField] TextureFormat m_Format = TextureFormat.RGBA32;
        [SerializeField] bool m_MipChain = true;
        [SerializeField] Color[] m_Pixels = new Color[1];

        // Placeholder: a 1x1 clear texture.
        internal Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture2D: width and height must not be negative");
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Pixels = new Color[width * height];
        }

        // Coordinates outside the texture repeat (the default wrap mode), as in Unity.
        int Index(int x, int y)
        {
            x %= m_Width; if (x < 0) x += m_Width;
            y %= m_Height; if (y < 0) y += m_Height;
            return y * m_Width + x;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (m_Width == 0 || m_Height == 0) return;
            m_Pixels[Index(x, y)] = color;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            return m_Pixels[Index(x, y)];
        }

        // Rows from the bottom up, left to right, as Unity lays them out.
        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size must be at least width*height");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        // Unity's ImageConversion.LoadImage: decodes PNG or JPG data (StbImageSharp) into this texture's size and pixels.
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            m_Width = image.Width;
            m_Height = image.Height;
            m_Pixels = new Color[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    m_Pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            return true;
        }

        // Uploads the pixels to the graphics card in Unity; there is no graphics card here and the pixels are already kept.
        public void Apply() { }

        // Reads a rectangle of the active render target (RenderTexture.active, or the screen when none) into this texture
        // at (destX, destY). Nothing is ever rendered, so what is read is a cleared target: transparent black pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            int targetWidth = target != null ? target.width : Screen.width;
            int targetHeight = target != null ? target.height : Screen.height;
            int x0 = Mathf.FloorToInt(source.x), y0 = Mathf.FloorToInt(source.y);
            int w = Mathf.FloorToInt(source.width), h = Mathf.FloorToInt(source.height);
            for (int y = 0; y < h; y++)
            {
                int sy = y0 + y, dy = destY + y;
                if (sy < 0 || sy >= targetHeight || dy < 0 || dy >= m_Height) continue;
                for (int x = 0; x < w; x++)
                {
                    int sx = x0 + x, dx = destX + x;
                    if (sx < 0 || sx >= targetWidth || dx < 0 || dx >= m_Width) continue;
                    m_Pixels[dy * m_Width + dx] = Color.clear;
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture s_Active;

        [SerializeField] int m_Depth;
        [SerializeField] RenderTextureFormat m_Format = RenderTextureFormat.Default;

        // Placeholder: a 1x1 render texture.
        internal RenderTexture() { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
        }

        public static RenderTexture active { get { return s_Active; } set { s_Active = value; } }
    }
}
