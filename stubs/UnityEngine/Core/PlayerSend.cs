// Stand-in for the Unity player's scene wiring: an event set in the editor (a button's onClick) calling a script's method.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public static partial class UnityPlayerLoop
    {
        // Sends METHOD to the scripts of the object at PATH (SendMessage); a text argument is handed over as the
        // method's parameter type (a number, or a type made from a text such as FileInfo).
        public static bool Send(string path, string method, string arg = null)
        {
            var go = Find(path);
            if (go == null) { Debug.LogWarning($"No object at '{path}'."); return false; }
            object value = arg;
            var type = go.GetComponents<MonoBehaviour>().Select(mb => MonoBehaviour.FindMethod(mb.GetType(), method, 1)).FirstOrDefault(m => m != null)?.GetParameters()[0].ParameterType;
            if (arg != null && type != null && type != typeof(string))
                value = type.GetConstructor(new[] { typeof(string) }) != null ? Activator.CreateInstance(type, arg) : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
            go.SendMessage(method, value);
            return true;
        }
    }
}
