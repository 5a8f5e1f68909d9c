// Stand-in for the Unity engine: MonoBehaviour (messages found by name, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal bool m_Awoken, m_Live, m_Started;

        #region Messages
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (s_Methods.TryGetValue((type, name, args), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (x.Name == name && x.GetParameters().Length == args && !x.IsAbstract) { m = x; break; }
            return s_Methods[(type, name, args)] = m;
        }

        // Sends a Unity message; an exception is logged and the frame goes on, as in Unity.
        internal bool Call(string name, params object[] args)
        {
            var m = FindMethod(GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(this, args);
                if (result is IEnumerator e && name == "Start") StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException, this); }
            return true;
        }

        internal bool Receive(string name, object value)
        {
            if (value != null && FindMethod(GetType(), name, 1) != null) return Call(name, value);
            return Call(name) || (FindMethod(GetType(), name, 1) != null && Call(name, new object[] { null }));
        }

        internal void Wake()
        {
            if (m_Destroyed || !gameObject.activeInHierarchy) return;
            if (!m_Awoken) { m_Awoken = true; Call("Awake"); }
            if (m_Destroyed || m_Live || !enabled || !gameObject.activeInHierarchy) return;
            m_Live = true;
            UnityPlayerLoop.s_Live.Add(this);
            Call("OnEnable");
        }

        internal void Sleep()
        {
            if (!m_Live) return;
            m_Live = false;
            UnityPlayerLoop.s_Live.Remove(this);
            Call("OnDisable");
        }

        internal void Die(bool markDestroyed = true)
        {
            if (m_Destroyed) return;
            Sleep();
            UnityPlayerLoop.StopCoroutinesOf(this);
            CancelInvoke();
            if (m_Awoken) Call("OnDestroy");
            m_Destroyed = markDestroyed;
        }
        #endregion

        #region Coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return UnityPlayerLoop.StartCoroutine(routine, this);
        }
        public void StopCoroutine(IEnumerator routine) => UnityPlayerLoop.StopCoroutines(c => c.m_Owner == this && c.m_Root == routine);
        public void StopCoroutine(Coroutine routine) => UnityPlayerLoop.StopCoroutines(c => c == routine);
        #endregion

        #region Invoke
        public void Invoke(string methodName, float time) => UnityPlayerLoop.AddTimer(new UnityPlayerLoop.Timer(this, methodName, time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => UnityPlayerLoop.AddTimer(new UnityPlayerLoop.Timer(this, methodName, time, repeatRate));
        public void CancelInvoke() => UnityPlayerLoop.s_Timers.RemoveAll(t => t.Owner == this);
        public void CancelInvoke(string methodName) => UnityPlayerLoop.s_Timers.RemoveAll(t => t.Owner == this && t.Method == methodName);
        public bool IsInvoking(string methodName) => UnityPlayerLoop.s_Timers.Exists(t => t.Owner == this && t.Method == methodName);
        public bool IsInvoking() => UnityPlayerLoop.s_Timers.Exists(t => t.Owner == this);
        #endregion
    }
}
