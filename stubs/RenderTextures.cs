// Stand-in for the Unity engine API (not the engine): Texture, Texture2D, Texture2DArray, RenderTexture (holding pixels), Graphics and the texture enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5,
        BGRA32 = 14, R8 = 63
    }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default = 0, sRGB = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    /// <summary>Pixels are kept per array element and mip level, bottom row first.</summary>
    public abstract class Texture : Object
    {
        int m_Width, m_Height;
        TextureWrapMode m_WrapMode;
        FilterMode m_FilterMode = FilterMode.Bilinear;
        int m_AnisoLevel = 1;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public TextureWrapMode wrapMode { get => m_WrapMode; set => m_WrapMode = value; }
        public FilterMode filterMode { get => m_FilterMode; set => m_FilterMode = value; }
        public int anisoLevel { get => m_AnisoLevel; set => m_AnisoLevel = value; }
        public virtual int mipmapCount => 1;

        internal void SetSize(int w, int h) { m_Width = w; m_Height = h; }
        internal static int MipCount(int w, int h) => (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) + 1;
        internal int MipWidth(int mip) => Math.Max(1, width >> mip);
        internal int MipHeight(int mip) => Math.Max(1, height >> mip);

        /// <summary>The stored pixels of one element's mip level (null when there is none).</summary>
        internal abstract Color[] Level(int element, int mip);

        internal Color Texel(Color[] px, int mip, int x, int y)
        {
            int w = MipWidth(mip), h = MipHeight(mip);
            x = Wrap(x, w); y = Wrap(y, h);
            return px[y * w + x];
        }

        int Wrap(int i, int n)
        {
            if (wrapMode == TextureWrapMode.Repeat) { i %= n; return i < 0 ? i + n : i; }
            return Mathf.Clamp(i, 0, n - 1);
        }

        /// <summary>Samples at normalized (u, v): bilinear unless the filter mode is Point.</summary>
        internal Color Sample(int element, int mip, float u, float v)
        {
            Color[] px = Level(element, mip);
            if (px == null) return Color.white;
            int w = MipWidth(mip), h = MipHeight(mip);
            float x = u * w - 0.5f, y = v * h - 0.5f;
            if (filterMode == FilterMode.Point) return Texel(px, mip, (int)Math.Floor(x + 0.5f), (int)Math.Floor(y + 0.5f));
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.LerpUnclamped(Texel(px, mip, x0, y0), Texel(px, mip, x0 + 1, y0), fx);
            Color top = Color.LerpUnclamped(Texel(px, mip, x0, y0 + 1), Texel(px, mip, x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }

        /// <summary>Box-filters each mip level from the one above.</summary>
        internal void BuildMips(Color[][] levels)
        {
            for (int m = 1; m < levels.Length; m++)
            {
                int w = MipWidth(m), h = MipHeight(m), pw = MipWidth(m - 1), ph = MipHeight(m - 1);
                Color[] src = levels[m - 1], dst = levels[m];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int x0 = Math.Min(2 * x, pw - 1), x1 = Math.Min(2 * x + 1, pw - 1), y0 = Math.Min(2 * y, ph - 1), y1 = Math.Min(2 * y + 1, ph - 1);
                        dst[y * w + x] = (src[y0 * pw + x0] + src[y0 * pw + x1] + src[y1 * pw + x0] + src[y1 * pw + x1]) * 0.25f;
                    }
            }
        }

        internal Color[][] NewLevels(int w, int h, bool mipChain, Color fill)
        {
            SetSize(w, h);
            var levels = new Color[mipChain ? MipCount(w, h) : 1][];
            for (int m = 0; m < levels.Length; m++)
            {
                levels[m] = new Color[MipWidth(m) * MipHeight(m)];
                Array.Fill(levels[m], fill);
            }
            return levels;
        }

        /// <summary>Stores a colour as the format would (8-bit formats round to 1/255; no alpha reads 1).</summary>
        internal static Color Store(TextureFormat format, Color c)
        {
            switch (format)
            {
                // R8 and Alpha8 keep all four channels here, each rounded to 8 bits, whereas in
                // Unity these formats store a single channel.
                case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: case TextureFormat.R8: case TextureFormat.Alpha8:
                    return new Color(RoundTo8Bit(c.r), RoundTo8Bit(c.g), RoundTo8Bit(c.b), RoundTo8Bit(c.a));
                case TextureFormat.RGB24:
                    return new Color(RoundTo8Bit(c.r), RoundTo8Bit(c.g), RoundTo8Bit(c.b), 1f);
                default:
                    return c;
            }
        }
        static float RoundTo8Bit(float v) => (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f;
    }

    public class Texture2D : Texture
    {
        TextureFormat m_Format;
        Color[][] m_Levels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            m_Levels = NewLevels(Math.Max(1, width), Math.Max(1, height), mipChain, Store(textureFormat, new Color(0f, 0f, 0f, 0f)));
        }

        public override int mipmapCount => m_Levels.Length;

        static Texture2D s_White;
        public static Texture2D whiteTexture => s_White ??= Solid("UnityWhite", Color.white);
        static Texture2D Solid(string name, Color c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            t.SetPixels(new Color[] { c, c, c, c, c, c, c, c, c, c, c, c, c, c, c, c });
            return t;
        }

        internal override Color[] Level(int element, int mip) => element == 0 && mip >= 0 && mip < m_Levels.Length ? m_Levels[mip] : null;

        public void SetPixel(int x, int y, Color color, int mipLevel = 0)
        {
            int w = MipWidth(mipLevel), h = MipHeight(mipLevel);
            // Coordinates outside the mip level are dropped here, whereas Unity clamps or repeats
            // them according to the texture's wrap mode.
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            // The write goes straight into the levels that Sample, Graphics.Blit and
            // Graphics.CopyTexture read, so it shows without Apply, whereas in Unity pixel changes
            // reach the GPU only after Apply.
            m_Levels[mipLevel][y * w + x] = Store(m_Format, color);
        }

        public void SetPixels(Color[] colors, int miplevel = 0) => SetPixels(0, 0, MipWidth(miplevel), MipHeight(miplevel), colors, miplevel);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Texture2D.SetPixels: array size is smaller than the block.");
            int w = MipWidth(miplevel);
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Levels[miplevel][(y + j) * w + x + i] = Store(m_Format, colors[j * blockWidth + i]);
        }

        /// <summary>Rebuilds the mip levels from level 0 when asked.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // makeNoLongerReadable is ignored, so the pixels stay readable and writable; Unity
            // drops the CPU copy, so later pixel reads and writes fail.
            if (updateMipmaps) BuildMips(m_Levels);
        }

        /// <summary>Copies pixels from RenderTexture.active (bottom-left origin) into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null) { Debug.LogError("ReadPixels: no active RenderTexture (reading the screen is not supported by the stand-in)."); return; }
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            Color[] src = rt.Level(0, 0);
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j;
                    if (x < 0 || y < 0 || x >= rt.width || y >= rt.height) continue;
                    SetPixel(destX + i, destY + j, src[y * rt.width + x]);
                }
            if (recalculateMipMaps) BuildMips(m_Levels);
        }
    }

    public class Texture2DArray : Texture
    {
        readonly TextureFormat m_Format;
        readonly Color[][][] m_Slices; // [element][mip]

        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            this.depth = depth;
            m_Slices = new Color[depth][][];
            for (int e = 0; e < depth; e++) m_Slices[e] = NewLevels(Math.Max(1, width), Math.Max(1, height), mipChain, Store(textureFormat, new Color(0f, 0f, 0f, 0f)));
        }

        public int depth { get; }
        public override int mipmapCount => m_Slices.Length > 0 ? m_Slices[0].Length : 1;

        internal override Color[] Level(int element, int mip)
            => element >= 0 && element < depth && mip >= 0 && mip < m_Slices[element].Length ? m_Slices[element][mip] : null;

        public Color[] GetPixels(int arrayElement, int miplevel = 0) => (Color[])m_Slices[arrayElement][miplevel].Clone();
    }

    /// <summary>A render target that holds one level of pixels.</summary>
    public class RenderTexture : Texture
    {
        Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            SetSize(Math.Max(1, width), Math.Max(1, height));
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        internal Color[] Pixels()
        {
            if (m_Pixels == null || m_Pixels.Length != width * height) m_Pixels = new Color[width * height];
            return m_Pixels;
        }
        internal override Color[] Level(int element, int mip) => element == 0 && mip == 0 ? Pixels() : null;

        static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            for (int i = 0; i < s_Pool.Count; i++)
            {
                RenderTexture rt = s_Pool[i];
                // Reuse compares only size, format and depth, and readWrite and antiAliasing are
                // not compared (antiAliasing is not used at all), whereas Unity matches a
                // temporary texture on its whole set of settings.
                if (rt != null && rt.width == width && rt.height == height && rt.format == format && rt.depth == depthBuffer)
                {
                    s_Pool.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format, readWrite);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_Pool.Contains(temp)) s_Pool.Add(temp);
        }
    }

    public static class Graphics
    {
        /// <summary>Resamples source (bilinear, or nearest for Point filtering) into dest and makes dest the active target;
        /// a null dest is the screen, which draws nothing. The material is not run.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null || source == null) return;
            Color[] dst = dest.Pixels();
            int w = dest.width, h = dest.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    dst[y * w + x] = source.Sample(0, 0, (x + 0.5f) / w, (y + 0.5f) / h);
            RenderTexture.active = dest;
        }

        public static void CopyTexture(Texture src, int srcElement, Texture dst, int dstElement)
        {
            int mips = Math.Min(src.mipmapCount, dst.mipmapCount);
            if (src.width != dst.width || src.height != dst.height) { SizeError(src, dst); return; }
            for (int m = 0; m < mips; m++) CopyTexture(src, srcElement, m, dst, dstElement, m);
        }
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            Color[] from = src.Level(srcElement, srcMip), to = dst.Level(dstElement, dstMip);
            if (from == null || to == null || from.Length != to.Length) { SizeError(src, dst); return; }
            Array.Copy(from, to, from.Length);
        }

        static void SizeError(Texture src, Texture dst)
            => Debug.LogError($"Graphics.CopyTexture called with mismatching sizes or levels ({src.width}x{src.height} -> {dst.width}x{dst.height}).");
    }
}
