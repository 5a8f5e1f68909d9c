// Stand-in for the Unity engine: cameras, lights, renderers, colliders, audio, animators and lighting settings (values kept, nothing drawn or simulated).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }
}

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns whatever FindObjectOfType gives, with no check of tag, where Unity's main is the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Draws nothing here, where Unity renders the camera's view into its target.
        /// </summary>
        public void Render() { }
        // No projection is set up: world coordinates stand for screen points.
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, position.y, float.NegativeInfinity), Vector3.forward);
    }

    public class Light : Behaviour { }
    public class AudioSource : Behaviour { }

    public class Renderer : Component, IShownValue
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material[] materials { get => m_Materials; set => m_Materials = value ?? new Material[0]; }
        public Material material { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
        string IShownValue.ShownValue => string.Join(", ", System.Linq.Enumerable.Select(m_Materials, m => m?.name));
    }
    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 size { get => m_Size; set => m_Size = value; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;
        public Pose(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
    }

    public static class LayerMask
    {
        private static readonly string[] s_Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only Unity's built-in layer names are listed, so a layer named in the project's settings
        /// gives -1 here, where Unity gives its index.
        /// </summary>
        public static int NameToLayer(string layerName) => System.Array.IndexOf(s_Layers, layerName);
    }

    public struct AnimatorStateInfo
    {
        internal string m_Tag;
        public bool IsTag(string tag) => m_Tag == tag;
    }

    // No animation clips play: parameters are kept and read back; each layer stays in its state, whose tag the prefab gives.
    public class Animator : Behaviour, IShownValue
    {
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        [SerializeField] private string[] m_Layers = { "Base Layer" };
        [SerializeField] private string[] m_StateTags = new string[0];
        public int GetLayerIndex(string layerName) => System.Array.IndexOf(m_Layers, layerName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Tag = layerIndex >= 0 && layerIndex < m_StateTags.Length ? m_StateTags[layerIndex] : null };
        string IShownValue.ShownValue => string.Join(", ", System.Linq.Enumerable.Select(m_Parameters, p => p.Key + "=" + p.Value));
        public void SetBool(string name, bool value) => m_Parameters[name] = value;
        public bool GetBool(string name) => m_Parameters.TryGetValue(name, out var v) && (bool)v;
        public void SetInteger(string name, int value) => m_Parameters[name] = value;
    }

    public class Cubemap : Texture { }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// GetTemporary always makes a new texture and ReleaseTemporary does nothing, where Unity
        /// pools temporary render textures for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Rendering.DefaultReflectionMode defaultReflectionMode { get; set; }
        public static Cubemap customReflection { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment() { }
    }
}
