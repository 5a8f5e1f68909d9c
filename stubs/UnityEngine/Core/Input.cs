// Stand-in for the Unity engine: Input (keys pressed by the player's `key` command; the mouse clicked, dragged or moved by
// its `click`, `drag` and `hover` commands on an object of the world, one pointer step a frame; touches by its `tap`).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Queued = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        private static readonly List<Touch> s_QueuedTouches = new List<Touch>(), s_Touches = new List<Touch>();

        private static readonly Queue<(Vector3 position, bool held)> s_Pointer = new Queue<(Vector3, bool)>();
        private static bool s_MouseHeld, s_MouseDown, s_MouseUp;
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_Touches.Count;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static bool GetKey(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && s_MouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_MouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_MouseUp;

        // A left click of the player at a screen point: the button is down during the next frame, up the frame after.
        public static void ClickAt(Vector3 position) => DragAt(position, position, 0);

        // The left button pressed at a screen point, held while the pointer moves to another in steps (a frame each), released there.
        public static void DragAt(Vector3 from, Vector3 to, int steps)
        {
            lock (s_Queued)
            {
                for (int i = 0; i <= steps; i++) s_Pointer.Enqueue((from + (to - from) * (steps == 0 ? 0f : (float)i / steps), true));
                s_Pointer.Enqueue((to, false));
            }
        }

        // The pointer moved to a screen point, no button held.
        public static void MoveTo(Vector3 position) { lock (s_Queued) s_Pointer.Enqueue((position, false)); }

        // A key press from the player: down during the next frame, up the frame after.
        public static void PressKey(KeyCode key) { lock (s_Queued) s_Queued.Add(key); }

        // A tap from the player: a touch at that screen point during the next frame.
        public static void Tap(Vector2 position) { lock (s_QueuedTouches) s_QueuedTouches.Add(new Touch { position = position, phase = TouchPhase.Began }); }

        internal static void NextFrame()
        {
            s_Touches.Clear();
            lock (s_QueuedTouches) { s_Touches.AddRange(s_QueuedTouches); s_QueuedTouches.Clear(); }
            s_Up.Clear(); s_Up.UnionWith(s_Down); s_Down.Clear();
            lock (s_Queued)
            {
                s_Down.UnionWith(s_Queued); s_Queued.Clear();
                bool held = s_MouseHeld;
                if (s_Pointer.Count > 0) (mousePosition, held) = s_Pointer.Dequeue();
                s_MouseDown = held && !s_MouseHeld; s_MouseUp = !held && s_MouseHeld; s_MouseHeld = held;
            }
        }
    }
}
