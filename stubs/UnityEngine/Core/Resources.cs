// Stand-in for the Unity engine: Resources (files in every `Resources` folder under the six top folders), TextAsset, ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes => m_Bytes;
        public string text => new StreamReader(new MemoryStream(m_Bytes), true).ReadToEnd();
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)NewInstance(type);
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        private static string[] s_Folders;
        private static IEnumerable<string> Folders => s_Folders ??= Directory.GetDirectories(Application.ProjectRoot, "00*")
            .SelectMany(d => Directory.GetDirectories(d, "Resources", SearchOption.AllDirectories)).ToArray();

        private static IEnumerable<string> Files(string path) => Folders
            .Select(f => Path.Combine(f, Path.GetDirectoryName(path) ?? ""))
            .Where(Directory.Exists)
            .SelectMany(d => Directory.GetFiles(d, Path.GetFileName(path) + ".*"))
            .Where(f => !f.EndsWith(".meta"));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) => Files(path).Select(f => Asset(f, type)).FirstOrDefault(a => a != null);

        public static T[] LoadAll<T>(string path) where T : Object => Folders
            .Select(f => Path.Combine(f, path)).Where(Directory.Exists)
            .SelectMany(d => Directory.GetFiles(d)).Where(f => !f.EndsWith(".meta"))
            .Select(f => Asset(f, typeof(T))).OfType<T>().ToArray();

        /// <summary>
        /// The asset is loaded at once and the request is complete before it is returned, where
        /// Unity loads it over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            request.Complete();
            return request;
        }

        /// <summary>
        /// Does nothing here, where Unity unloads the asset's data from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>
        /// Nothing is unloaded and the operation is already complete when returned, where Unity
        /// frees assets that nothing references over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // A file as the asset type asked for: a PNG is a Texture2D, a script's asset is a JSON file of its serialized fields,
        // a prefab is a JSON GameObject tree (the format of AssetBundle.cs), any other file but a PNG is a TextAsset.
        private static Object Asset(string file, Type type)
        {
            Object asset = null;
            if (typeof(Texture2D).IsAssignableFrom(type) && file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(file))) asset = tex;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                asset = FromJson(File.ReadAllText(file), type);
            else if (type == typeof(GameObject) && file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
                using (var doc = JsonDocument.Parse(File.ReadAllText(file))) asset = AssetBundle.Build(doc.RootElement, null);
            else if (type.IsAssignableFrom(typeof(TextAsset)) && !file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) asset = new TextAsset(File.ReadAllBytes(file));
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        private static Object FromJson(string json, Type type)
        {
            var asset = ScriptableObject.CreateInstance(type);
            var options = new JsonSerializerOptions { IncludeFields = true };
            foreach (var property in JsonDocument.Parse(json).RootElement.EnumerateObject())
                for (var t = type; t != null && t != typeof(ScriptableObject); t = t.BaseType)
                    if (t.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                    {
                        f.SetValue(asset, property.Value.Deserialize(f.FieldType, options));
                        break;
                    }
            return asset;
        }
    }
}
