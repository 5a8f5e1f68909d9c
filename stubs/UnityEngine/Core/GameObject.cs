// Stand-in for the Unity engine: GameObject (components, activation with Unity's messages, lookups, messages by name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;
        internal bool m_IsAsset;
        internal int m_Scene;

        public GameObject(string name)
        {
            this.name = name;
            m_Scene = SceneManagement.SceneManager.ActiveSceneIndex;
            // Every object here starts with a RectTransform, while Unity gives a plain Transform
            // to a GameObject created this way.
            Attach(new RectTransform());
            s_All.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag is set that is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !m_Destroyed && !m_IsAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        private void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Transform t) transform = t;
        }

        #region Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent asking for invalid type {componentType}");
                return null;
            }
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform)) return transform;
            foreach (var r in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (var t in r.Types)
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)NewInstance(componentType);
            Attach(c);
            if (activeInHierarchy && c is MonoBehaviour mb) mb.Wake();
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (!m_Components.Contains(c)) return;
            if (c is MonoBehaviour mb) mb.Die();
            m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Subtree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.m_Children.ToArray())
                foreach (var g in child.gameObject.Subtree(includeInactive)) yield return g;
        }
        #endregion

        #region Activation
        public void SetActive(bool value)
        {
            if (value == m_Active) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) HierarchyActiveChanged(!was);
        }

        // Sends Awake/OnEnable or OnDisable down the subtree whose active-in-hierarchy state just changed.
        internal void HierarchyActiveChanged(bool nowActive)
        {
            if (!nowActive) UnityPlayerLoop.StopCoroutinesOf(this);
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb) { if (nowActive) mb.Wake(); else mb.Sleep(); }
            foreach (var child in transform.m_Children.ToArray())
                if (child.gameObject.m_Active && !child.gameObject.m_IsAsset) child.gameObject.HierarchyActiveChanged(nowActive);
        }

        internal void BringToLife() { m_IsAsset = false; if (activeInHierarchy) HierarchyActiveChanged(true); }

        internal void DestroyGameObject()
        {
            if (m_Destroyed) return;
            foreach (var child in transform.m_Children.ToArray()) child.gameObject.DestroyGameObject();
            foreach (var c in m_Components.ToArray()) if (c is MonoBehaviour mb) mb.Die(false); // the others stay found till all are told
            UnityPlayerLoop.StopCoroutinesOf(this);
            transform.Detach();
            foreach (var c in m_Components) c.m_Destroyed = true;
            m_Destroyed = true;
            s_All.Remove(this);
        }

        // Copies the tree's objects and components (their fields are copied after, through the map); it stays asleep till BringToLife.
        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var go = new GameObject(name) { m_Active = m_Active, tag = tag, layer = layer, hideFlags = hideFlags, m_IsAsset = true };
            s_All.Remove(go);
            map[this] = go;
            map[transform] = go.transform;
            foreach (var c in m_Components)
                if (!(c is Transform)) { var copy = (Component)NewInstance(c.GetType()); go.Attach(copy); map[c] = copy; }
            foreach (var child in transform.m_Children)
            {
                var c = child.gameObject.CloneTree(map);
                c.transform.SetParent(go.transform, false);
                c.m_IsAsset = child.gameObject.m_IsAsset;
            }
            s_All.Add(go);
            return go;
        }
        #endregion

        #region Find and messages
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in s_All.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                    if (parts.Length == 1) return root;
                    else if (root.transform.Find(parts[1]) is Transform t && t.gameObject.activeInHierarchy) return t.gameObject;
                return null;
            }
            return s_All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var mb in m_Components.OfType<MonoBehaviour>().ToArray())
                received |= mb.Receive(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        #endregion
    }
}
