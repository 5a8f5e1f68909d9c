// Stand-in for the Unity engine: the main thread's work queue, drained by the player loop every frame.
using System;
using System.Collections.Concurrent;

namespace UnityEngine
{
    internal static class MainThread
    {
        private static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();

        // Safe from any thread; the action runs on the main thread at the next frame.
        public static void Post(Action action) => s_Queue.Enqueue(action);

        internal static void RunPending()
        {
            int count = s_Queue.Count;
            while (count-- > 0 && s_Queue.TryDequeue(out var action))
                action();
        }
    }
}
