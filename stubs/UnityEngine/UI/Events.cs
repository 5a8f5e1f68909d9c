// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent with runtime listeners and the persistent calls a prefab sets).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        protected readonly List<Delegate> m_Listeners = new List<Delegate>();
        protected void Add(Delegate d) => m_Listeners.Add(d);
        /// <summary>
        /// List.Remove drops only the first equal delegate, whereas Unity's RemoveListener removes
        /// every runtime listener with that target and method.
        /// </summary>
        protected void Remove(Delegate d) => m_Listeners.Remove(d);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction d in m_Listeners.ToArray()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> d in m_Listeners.ToArray()) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (UnityAction<T0, T1> d in m_Listeners.ToArray()) d(arg0, arg1); }
    }
}
