// Stand-in for the Unity player's screen and keyboard: find objects by path, click, type, press keys, print the hierarchy.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    internal interface IShownValue { string ShownValue { get; } }
    internal interface ITextInput { void TypeText(string text); }

    public static partial class UnityPlayerLoop
    {
        // PATH is a GameObject path from a root, e.g. "LoginView/m_LoginButton"; inactive objects are found too.
        // NAME#N is the Nth child of that name (from 1), e.g. "MeetingsView/.../m_MeetingPrefab(Clone)#2".
        public static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            foreach (var root in GameObject.s_All.Where(g => g.transform.parent == null && g.name == parts[0]).ToArray())
            {
                var t = root.transform;
                foreach (var part in parts.Skip(1))
                {
                    var m = Regex.Match(part, @"^(.+)#(\d+)$");
                    string name = m.Success ? m.Groups[1].Value : part;
                    if ((t = t.m_Children.Where(c => c.gameObject.name == name).Skip(m.Success ? int.Parse(m.Groups[2].Value) - 1 : 0).FirstOrDefault()) == null) break;
                }
                if (t != null) return t.gameObject;
            }
            return null;
        }

        // A click on the object: its pointer-click handlers (Button.onClick, Toggle, the scripts' own handlers); an object of
        // the world (with a collider and no such handler) gets the mouse clicked at its position, its scripts OnMouseDown and OnMouseUp.
        public static bool Click(string path)
        {
            var go = Find(path);
            var handlers = go == null ? new IPointerClickHandler[0] : go.GetComponents<IPointerClickHandler>();
            if (handlers.Length == 0 && go != null && go.activeInHierarchy && go.GetComponent<Collider>() != null)
            {
                Input.ClickAt(ScreenPointOf(go));
                foreach (var mb in go.GetComponents<MonoBehaviour>()) if (mb.m_Live) { mb.Call("OnMouseDown"); mb.Call("OnMouseUp"); }
                return true;
            }
            if (handlers.Length == 0 || !go.activeInHierarchy) { Debug.LogWarning($"Nothing active to click at '{path}'."); return false; }
            EventSystem.Select(go);
            foreach (var h in handlers)
                try { h.OnPointerClick(new PointerEventData(EventSystem.current)); } catch (Exception ex) { Debug.LogException(ex); }
            return true;
        }

        // Where an object of the world stands on the screen.
        static Vector3 ScreenPointOf(GameObject go) => Camera.main != null ? Camera.main.WorldToScreenPoint(go.transform.position) : go.transform.position;

        // The mouse pressed on an object of the world, moved by (dx, dy) screen points over a few frames and released.
        public static bool Drag(string path, float dx, float dy)
        {
            var go = Find(path);
            if (go == null || !go.activeInHierarchy) { Debug.LogWarning($"Nothing active to drag at '{path}'."); return false; }
            var from = ScreenPointOf(go);
            Input.DragAt(from, from + new Vector3(dx, dy, 0), 5);
            return true;
        }

        // The mouse moved over an object of the world, no button pressed.
        public static bool Hover(string path)
        {
            var go = Find(path);
            if (go == null || !go.activeInHierarchy) { Debug.LogWarning($"Nothing active to hover at '{path}'."); return false; }
            Input.MoveTo(ScreenPointOf(go));
            return true;
        }

        // Types into an input field: selects it, sets its text (onValueChanged) and ends the edit (onEndEdit).
        public static bool TypeText(string path, string text)
        {
            var go = Find(path);
            var field = go == null ? null : go.GetComponent<ITextInput>();
            if (field == null) { Debug.LogWarning($"No input field at '{path}'."); return false; }
            EventSystem.Select(go);
            try { field.TypeText(text); } catch (Exception ex) { Debug.LogException(ex); }
            return true;
        }

        public static void Key(KeyCode key) => Input.PressKey(key);

        // The app going to the background and back: OnApplicationFocus and OnApplicationPause to the active scripts.
        public static void Pause(bool paused)
        {
            foreach (var mb in s_Live.ToArray()) mb.Call("OnApplicationFocus", !paused);
            foreach (var mb in s_Live.ToArray()) mb.Call("OnApplicationPause", paused);
        }

        public static string Tree(string path = null)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(path))
            {
                var go = Find(path);
                if (go == null) return $"No object at '{path}'.";
                Print(go, 0, sb);
            }
            else foreach (var root in GameObject.s_All.Where(g => g.transform.parent == null).ToArray()) Print(root, 0, sb);
            return sb.ToString().TrimEnd();
        }

        private static void Print(GameObject go, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(go.name);
            var comps = go.m_Components.Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToArray();
            if (comps.Length > 0) sb.Append(" [").Append(string.Join(", ", comps)).Append(']');
            if (go.m_IsAsset) sb.Append(" (prefab)");
            else if (!go.activeSelf) sb.Append(" (inactive)");
            foreach (var v in go.m_Components.OfType<IShownValue>()) if (v.ShownValue != null) sb.Append(" \"").Append(v.ShownValue).Append('"');
            sb.AppendLine();
            foreach (var child in go.transform.m_Children) Print(child.gameObject, depth + 1, sb);
        }
    }
}
