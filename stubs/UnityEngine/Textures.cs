// Stand-in for Unity's textures and sprites (UnityEngine): pixels held in memory; PNG encode and
// decode are handed on to the StbImageWriteSharp and StbImageSharp packages. Nothing is rendered.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] rgba;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub, so every texture is held as
        /// RGBA32 without mipmaps, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            rgba = new byte[w * h * 4];
        }

        public Color GetPixel(int x, int y)
        {
            int i = (y * width + x) * 4;
            return new Color(rgba[i] / 255f, rgba[i + 1] / 255f, rgba[i + 2] / 255f, rgba[i + 3] / 255f);
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            int i = (y * width + x) * 4;
            rgba[i] = (byte)(Mathf.Clamp01(c.r) * 255);
            rgba[i + 1] = (byte)(Mathf.Clamp01(c.g) * 255);
            rgba[i + 2] = (byte)(Mathf.Clamp01(c.b) * 255);
            rgba[i + 3] = (byte)(Mathf.Clamp01(c.a) * 255);
        }

        /// <summary>Copies a block of the active render texture into this one at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    var c = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.pixels.GetPixel(sx, sy) : Color.clear;
                    SetPixel(destX + x, destY + y, c);
                }
        }

        /// <summary>
        /// An empty body in this stub, unlike Unity, where Apply uploads the changed pixels to the
        /// GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A real PNG; rows are stored bottom-up as in Unity.</summary>
        public byte[] EncodeToPNG()
        {
            var flipped = new byte[rgba.Length];
            for (int y = 0; y < height; y++)
                System.Array.Copy(rgba, y * width * 4, flipped, (height - 1 - y) * width * 4, width * 4);
            using (var s = new MemoryStream())
            {
                new ImageWriter().WritePng(flipped, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, s);
                return s.ToArray();
            }
        }

        /// <summary>Reads a PNG (or JPG) and takes on its size.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch { return false; }
            Resize(img.Width, img.Height);
            for (int y = 0; y < height; y++)
                System.Array.Copy(img.Data, (height - 1 - y) * width * 4, rgba, y * width * 4, width * 4);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        internal readonly Texture2D pixels;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            pixels = new Texture2D(width, height);
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>
        /// Keeps only the rect and the texture's name, and drops the texture and pivot, unlike
        /// Unity's Sprite.Create.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { rect = rect, name = texture.name };
    }
}
