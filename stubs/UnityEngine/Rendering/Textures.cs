// Stand-in for the Unity engine: textures, sprites, materials and shaders (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public sealed class Shader : Object
    {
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
        public bool HasProperty(string name) => m_Properties.ContainsKey(name);
        public void SetFloat(string name, float value) => m_Properties[name] = value;
        public float GetFloat(string name) => m_Properties.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => m_Properties[name] = value;
        public void SetTextureScale(string name, Vector2 value) => m_Properties[name + "_ST.scale"] = value;
        public void SetTextureOffset(string name, Vector2 value) => m_Properties[name + "_ST.offset"] = value;
    }
}
