// Stand-in for the Unity engine: a UnityEvent's persistent calls, as a prefab (or scene) sets them in the inspector:
// a method of the target object (a GameObject's own or one of its components') with the event's arguments or one fixed argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public PersistentListenerMode m_Mode;
        public Object m_ObjectArgument;
        public int m_IntArgument;
        public float m_FloatArgument;
        public string m_StringArgument;
        public bool m_BoolArgument;

        internal object[] Arguments(object[] eventArgs) => m_Mode switch
        {
            PersistentListenerMode.EventDefined => eventArgs,
            PersistentListenerMode.Void => new object[0],
            PersistentListenerMode.Object => new object[] { m_ObjectArgument },
            PersistentListenerMode.Int => new object[] { m_IntArgument },
            PersistentListenerMode.Float => new object[] { m_FloatArgument },
            PersistentListenerMode.String => new object[] { m_StringArgument },
            _ => new object[] { m_BoolArgument },
        };
    }

    public abstract partial class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(params object[] eventArgs)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (!call.m_Target) continue;
                var args = call.Arguments(eventArgs);
                // Here a GameObject target also tries each of its components, whereas Unity
                // invokes a persistent call only on the serialized target object itself.
                var targets = call.m_Target is GameObject go ? go.m_Components.Cast<Object>().Prepend(go) : new[] { call.m_Target };
                var found = targets.Select(t => (t, m: Find(t.GetType(), call.m_MethodName, args))).FirstOrDefault(x => x.m != null);
                if (found.m == null) { Debug.LogError($"Invalid method {call.m_MethodName} on {call.m_Target.name} in a persistent call."); continue; }
                // A GameObject argument is swapped for its component of the parameter's type,
                // whereas Unity passes the stored object argument as it is.
                var values = found.m.GetParameters().Select((p, i) => args[i] is GameObject g && typeof(Component).IsAssignableFrom(p.ParameterType) ? g.GetComponent(p.ParameterType) : args[i]).ToArray();
                try { found.m.Invoke(found.t, values); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
        }

        private static MethodInfo Find(Type type, string name, object[] args) => type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length && m.GetParameters().Select((p, i) =>
                args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i]) || (args[i] is GameObject g && typeof(Component).IsAssignableFrom(p.ParameterType) && g.GetComponent(p.ParameterType) != null)).All(x => x));
    }
}
