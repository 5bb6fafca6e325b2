// Stand-in for the Unity engine's textures: Texture, Texture2D (pixels kept in memory, PNG encoding)
// and RenderTexture (holds its settings; nothing renders into it), with their format enums.
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Base of the textures.
    /// </summary>
    public class Texture : Object
    {
        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int width { get; protected set; }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int height { get; protected set; }

        /// <summary>
        /// How the texture is sampled between pixels.
        /// </summary>
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>
    /// Texture whose pixels scripts read and write.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        private static Texture2D white;
        private readonly Color[] pixels;

        /// <summary>
        /// Makes a texture of the size, every pixel clear.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
            this.pixels = new Color[width * height];
        }

        /// <summary>
        /// A 4 by 4 white texture.
        /// </summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (Texture2D.white == null)
                {
                    Texture2D.white = new Texture2D(4, 4);
                    System.Array.Fill(Texture2D.white.pixels, Color.white);
                }

                return Texture2D.white;
            }
        }

        /// <summary>
        /// Colour of the pixel, clamped to the edges; y counts up from the bottom row.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            return this.pixels[Mathf.Clamp(y, 0, this.height - 1) * this.width + Mathf.Clamp(x, 0, this.width - 1)];
        }

        /// <summary>
        /// Sets the colour of the pixel; positions outside the texture are ignored.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < this.width && y < this.height)
            {
                this.pixels[y * this.width + x] = color;
            }
        }

        /// <summary>
        /// Sets every pixel, row by row from the bottom.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            System.Array.Copy(colors, this.pixels, Mathf.Min(colors.Length, this.pixels.Length));
        }

        /// <summary>
        /// Uploads the pixels to the graphics card: nothing to do here.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Copies screen pixels into the texture; nothing is drawn on the screen here, so the pixels stay.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// The pixels as an 8-bit RGBA PNG file.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[(this.width * 4 + 1) * this.height];
            int index = 0;
            for (int y = this.height - 1; y >= 0; y--)
            {
                raw[index++] = 0;
                for (int x = 0; x < this.width; x++)
                {
                    Color32 pixel = this.pixels[y * this.width + x];
                    raw[index++] = pixel.r;
                    raw[index++] = pixel.g;
                    raw[index++] = pixel.b;
                    raw[index++] = pixel.a;
                }
            }

            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }

            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)this.width);
            WriteBigEndian(header, 4, (uint)this.height);
            header[8] = 8;
            header[9] = 6;

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(MemoryStream png, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }

            System.Array.Copy(data, 0, chunk, 8, data.Length);
            WriteBigEndian(chunk, data.Length + 8, Crc32.Compute(chunk, 4, data.Length + 4));
            png.Write(chunk, 0, chunk.Length);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }

    /// <summary>
    /// Texture that a camera renders into; nothing is rendered here.
    /// </summary>
    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// Makes a render texture of the size.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Whether the texture has mipmaps.
        /// </summary>
        public bool useMipMap { get; set; }

        /// <summary>
        /// Whether the mipmaps are made after each render.
        /// </summary>
        public bool autoGenerateMips { get; set; } = true;
    }

    /// <summary>
    /// How a texture is sampled between pixels.
    /// </summary>
    public enum FilterMode
    {
        /// <summary>Nearest pixel.</summary>
        Point = 0,

        /// <summary>Blend of the nearest pixels.</summary>
        Bilinear = 1,
    }

    /// <summary>
    /// Pixel format of a <see cref="Texture2D"/>.
    /// </summary>
    public enum TextureFormat
    {
        /// <summary>8-bit red, green and blue.</summary>
        RGB24 = 3,

        /// <summary>8-bit red, green, blue and alpha.</summary>
        RGBA32 = 4,
    }

    /// <summary>
    /// Pixel format of a <see cref="RenderTexture"/>.
    /// </summary>
    public enum RenderTextureFormat
    {
        /// <summary>8-bit alpha, red, green and blue.</summary>
        ARGB32 = 0,
    }
}
