// Stand-in for the Unity engine: textures, sprites, materials and shaders (values kept, nothing drawn).
using System.Collections.Generic;
using System.IO;
using Hjg.Pngcs;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // Pixels are kept bottom row first, as in Unity.
    public class Texture2D : Texture
    {
        internal Color32[] m_Pixels;
        internal readonly TextureFormat m_Format;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// mipChain is ignored here and no mipmaps are made, unlike Unity, which builds a mip chain
        /// when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Resize(width, height); m_Format = textureFormat; }
        internal void Resize(int w, int h) { width = w; height = h; m_Pixels = new Color32[w * h]; }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        /// <summary>
        /// Apply does nothing in this stub, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Nothing is drawn on the screen: the pixels read are black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    m_Pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is ignored in this stub, while Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// This stub always gives a new shader with the name asked for, while Unity gives null when
        /// no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; m_Properties = new Dictionary<string, object>(source.m_Properties); }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        /// <summary>
        /// Here only names set on this material count, while Unity asks the shader, so a shader
        /// property never set still counts there.
        /// </summary>
        public bool HasProperty(string name) => m_Properties.ContainsKey(name);
        public void SetFloat(string name, float value) => m_Properties[name] = value;
        public float GetFloat(string name) => m_Properties.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => m_Properties[name] = value;
        public void SetTextureScale(string name, Vector2 value) => m_Properties[name + "_ST.scale"] = value;
        public void SetTextureOffset(string name, Vector2 value) => m_Properties[name + "_ST.offset"] = value;
    }

    // PNG files are read and written with Hjg.Pngcs; other image formats are not decoded.
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            PngReader reader;
            try { reader = new PngReader(new MemoryStream(data)); }
            catch (System.Exception) { tex.Resize(8, 8); return false; }
            var info = reader.ImgInfo;
            reader.SetUnpackedMode(true);
            var plte = info.Indexed ? reader.GetMetadata().GetPLTE() : null;
            var trns = info.Indexed ? reader.GetMetadata().GetTRNS() : null;
            tex.Resize(info.Cols, info.Rows);
            int max = (1 << info.BitDepth) - 1;
            for (int row = 0; row < info.Rows; row++)
            {
                var line = reader.ReadRowInt(row);
                int[] s = info.Indexed ? ImageLineHelper.Palette2rgb(line, plte, trns, null) : line.Scanline;
                int ch = info.Indexed ? (trns != null ? 4 : 3) : info.Channels;
                int m = info.Indexed ? 255 : max;
                for (int x = 0; x < info.Cols; x++)
                {
                    byte V(int i) => (byte)(s[x * ch + i] * 255 / m);
                    tex.m_Pixels[(info.Rows - 1 - row) * info.Cols + x] = ch switch
                    {
                        1 => new Color32(V(0), V(0), V(0), 255),
                        2 => new Color32(V(0), V(0), V(0), V(1)),
                        3 => new Color32(V(0), V(1), V(2), 255),
                        _ => new Color32(V(0), V(1), V(2), V(3)),
                    };
                }
            }
            reader.End();
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.m_Format != TextureFormat.RGB24;
            var info = new ImageInfo(tex.width, tex.height, 8, alpha);
            var ms = new MemoryStream();
            var writer = new PngWriter(ms, info);
            for (int row = 0; row < tex.height; row++)
            {
                var line = new ImageLine(info);
                for (int x = 0; x < tex.width; x++)
                {
                    var p = tex.m_Pixels[(tex.height - 1 - row) * tex.width + x];
                    if (alpha) ImageLineHelper.SetPixel(line, x, p.r, p.g, p.b, p.a); else ImageLineHelper.SetPixel(line, x, p.r, p.g, p.b);
                }
                writer.WriteRow(line, row);
            }
            writer.End();
            return ms.ToArray();
        }
    }
}
