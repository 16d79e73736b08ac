// Stand-in for Unity's engine (UnityEngine): only what this project calls.
using System;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp }

    public enum TextureFormat { RGB24, RGBA32, ARGB32, RGBAHalf }

    public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public class Texture : Object
    {
        internal bool readable = true;

        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public int mipmapCount { get; protected set; } = 1;
        public virtual bool isReadable => readable;

        internal void CheckReadable()
        {
            if (!isReadable) throw new UnityException("Texture '" + name + "' is not readable.");
        }

        // Texel (x, y) of level 0, indices already inside the texture; what a sampler reads.
        internal virtual Color Texel(int x, int y) => throw new NotSupportedException(GetType().Name + " cannot be sampled here.");

        internal int Wrap(int i, int n)
        {
            return wrapMode == TextureWrapMode.Clamp ? Math.Clamp(i, 0, n - 1) : ((i % n) + n) % n;
        }

        // Bilinear filter between the four texels around (u * width - 0.5, v * height - 0.5).
        internal Color Sample(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            int xa = Wrap(x0, width), xb = Wrap(x0 + 1, width), ya = Wrap(y0, height), yb = Wrap(y0 + 1, height);
            return Color.Lerp(Color.Lerp(Texel(xa, ya), Texel(xb, ya), tx), Color.Lerp(Texel(xa, yb), Texel(xb, yb), tx), ty);
        }

        internal static int MipCount(int w, int h, bool chain)
        {
            int n = 1;
            if (chain) for (int s = Math.Max(w, h); s > 1; s >>= 1) n++;
            return n;
        }

        internal static int MipSize(int size, int mip) => Math.Max(1, size >> mip);

        internal static Color[][] NewChain(int w, int h, int count, Color fill)
        {
            var chain = new Color[count][];
            for (int m = 0; m < count; m++)
            {
                chain[m] = new Color[MipSize(w, m) * MipSize(h, m)];
                Array.Fill(chain[m], fill);
            }
            return chain;
        }

        // Levels 1.. from level 0: each texel is the average of a 2 x 2 block of the level above.
        internal static void RebuildMips(Color[][] chain, int w, int h)
        {
            for (int m = 1; m < chain.Length; m++)
            {
                int pw = MipSize(w, m - 1), ph = MipSize(h, m - 1), cw = MipSize(w, m), ch = MipSize(h, m);
                Color[] src = chain[m - 1], dst = chain[m];
                for (int y = 0; y < ch; y++)
                    for (int x = 0; x < cw; x++)
                    {
                        int x0 = Math.Min(2 * x, pw - 1), x1 = Math.Min(2 * x + 1, pw - 1);
                        int y0 = Math.Min(2 * y, ph - 1) * pw, y1 = Math.Min(2 * y + 1, ph - 1) * pw;
                        dst[y * cw + x] = (src[y0 + x0] + src[y0 + x1] + src[y1 + x0] + src[y1 + x1]) / 4f;
                    }
            }
        }

        internal static void CopyInto(Color[] colors, Color[] level, bool hasAlpha)
        {
            if (colors == null || colors.Length < level.Length)
                throw new ArgumentException("SetPixels needs at least " + level.Length + " colours.");
            for (int i = 0; i < level.Length; i++) level[i] = Keep(colors[i], hasAlpha);
        }

        internal static Color Keep(Color c, bool hasAlpha)
        {
            if (!hasAlpha) c.a = 1;
            return c;
        }
    }

    public class Texture2D : Texture
    {
        Color[][] mips;
        readonly bool mipChain;

        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            this.mipChain = mipChain;
            Resize(width, height);
        }

        bool HasAlpha => format != TextureFormat.RGB24;

        public void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            mipmapCount = MipCount(width, height, mipChain);
            mips = NewChain(width, height, mipmapCount, Keep(new Color(0, 0, 0, 0), HasAlpha));
        }

        internal override Color Texel(int x, int y) => mips[0][y * width + x];

        // Instantiate's copy gets pixels of its own.
        protected override Object Clone()
        {
            var copy = (Texture2D)base.Clone();
            copy.mips = Array.ConvertAll(mips, level => (Color[])level.Clone());
            return copy;
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return Texel(Wrap(x, width), Wrap(y, height));
        }

        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            return Sample(u, v);
        }

        public Color[] GetPixels() => GetPixels(0);

        public Color[] GetPixels(int miplevel)
        {
            CheckReadable();
            return (Color[])mips[miplevel].Clone();
        }

        public void SetPixels(Color[] colors) => SetPixels(colors, 0);

        /// <summary>
        /// There is no readability check here, so SetPixels still writes after Apply(..., true).
        /// Unity throws a UnityException on a texture that is not readable.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) => CopyInto(colors, mips[miplevel], HasAlpha);

        public void SetPixels32(Color32[] colors) => SetPixels(colors == null ? null : Array.ConvertAll(colors, c => (Color)c));

        public void Apply() => Apply(true, false);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (updateMipmaps) RebuildMips(mips, width, height);
            if (makeNoLongerReadable) readable = false;
        }

        // Copies the source rectangle of RenderTexture.active to (destX, destY) of level 0.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null) throw new UnityException("ReadPixels: no active RenderTexture.");
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    // Source texels outside the active texture, and targets outside this texture,
                    // are skipped silently. Unity reports an error when asked to read pixels out
                    // of bounds.
                    if (x >= 0 && y >= 0 && x < rt.width && y < rt.height && dx >= 0 && dy >= 0 && dx < width && dy < height)
                        mips[0][dy * width + dx] = Keep(rt.pixels[y * rt.width + x], HasAlpha);
                }
        }
    }

    public class Cubemap : Texture
    {
        readonly Color[][][] faces = new Color[6][][];
        readonly TextureFormat format;

        public Cubemap(int size, TextureFormat format, bool mipChain)
        {
            width = height = size;
            this.format = format;
            mipmapCount = MipCount(size, size, mipChain);
            for (int f = 0; f < 6; f++) faces[f] = NewChain(size, size, mipmapCount, Keep(new Color(0, 0, 0, 0), HasAlpha));
        }

        bool HasAlpha => format != TextureFormat.RGB24;

        Color[][] Face(CubemapFace face) => faces[(int)face];

        public Color[] GetPixels(CubemapFace face) => GetPixels(face, 0);

        public Color[] GetPixels(CubemapFace face, int miplevel)
        {
            CheckReadable();
            return (Color[])Face(face)[miplevel].Clone();
        }

        public void SetPixels(Color[] colors, CubemapFace face) => SetPixels(colors, face, 0);

        /// <summary>
        /// As with Texture2D here, writing skips the readability check that Unity makes before
        /// SetPixels.
        /// </summary>
        public void SetPixels(Color[] colors, CubemapFace face, int miplevel) => CopyInto(colors, Face(face)[miplevel], HasAlpha);

        public void Apply()
        {
            foreach (var chain in faces) RebuildMips(chain, width, height);
        }
    }
}
