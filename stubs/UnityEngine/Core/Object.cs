// Stand-in for the Unity engine: UnityEngine.Object (names, Destroy, Find, Instantiate as a real clone, Unity's null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Plugins")]
[assembly: InternalsVisibleTo("UnityPlayer")]

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceId = ++s_NextId;
        private string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : m_Name;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else m_Name = value; }
        }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static implicit operator bool(Object o) => !(o is null) && !o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            if (!aLive || !bLive) return aLive == bLive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !this;
        public override int GetHashCode() => m_InstanceId;

        #region Destroy
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!obj) return;
            if (t > 0f) UnityPlayerLoop.Schedule(t, () => Destroy(obj));
            else UnityPlayerLoop.QueueDestroy(obj);
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, so assets are destroyed as well,
        /// while Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go: go.DestroyGameObject(); break;
                case Transform tr: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: c.gameObject.RemoveComponent(c); break;
                default: obj.m_Destroyed = true; break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
        }
        #endregion

        #region Find
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => LiveObjects(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => LiveObjects(type).ToArray();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => LiveObjects(typeof(T), includeInactive).Cast<T>().FirstOrDefault();

        private static bool InScene(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent) if (t.gameObject.m_IsAsset || t.gameObject.m_Destroyed) return false;
            return true;
        }

        private static IEnumerable<Object> LiveObjects(Type type, bool includeInactive = false)
        {
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (!go.activeInHierarchy && !(includeInactive && InScene(go))) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }
        #endregion

        #region Instantiate
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);

        private static Object Clone(Object original, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original is Material m ? new Material(m) : (Object)NewInstance(original.GetType());
                if (!(copy is Material)) CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            var clone = srcGo.CloneTree(map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, false);
            clone.m_Scene = SceneManagement.SceneManager.ActiveSceneIndex;
            clone.BringToLife();
            return original is GameObject ? clone : (Object)map[original];
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return RuntimeHelpers.GetUninitializedObject(t);
            return Activator.CreateInstance(t, true);
        }

        // Copies what Unity serializes: public or [SerializeField] fields that are not [NonSerialized].
        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static bool Serialized(Type t)
        {
            if (t.IsArray) return Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t));
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                // A null field of a [Serializable] class type stays null in the copy here, while
                // Unity's serializer fills such a field with a new instance of that class.
                case null: case string _: case ValueType _: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(CopyValue(x, map));
                    return list;
            }
            var copy = NewInstance(v.GetType());
            CopyFields(v, copy, map);
            return copy;
        }
        #endregion
    }
}
