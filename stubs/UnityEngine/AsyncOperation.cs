// Stand-in for the Unity engine: an operation that finishes over frames (scene loads, web requests, unloads).
using System;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        private Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        // Added after the operation is done, the handler runs at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        // Callable from any thread: marks the operation done and runs the completed handlers on the main thread.
        internal void Complete()
        {
            progress = 1f;
            MainThread.Post(() => { m_IsDone = true; m_Completed?.Invoke(this); });
        }
    }
}
