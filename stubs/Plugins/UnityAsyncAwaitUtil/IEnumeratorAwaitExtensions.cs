// Stand-in for Unity3d-AsyncAwaitUtil's awaiters: `await` on Unity's async operations and on coroutines, resuming on the main thread.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

public static class IEnumeratorAwaitExtensions
{
    public static SimpleCoroutineAwaiter GetAwaiter(this AsyncOperation operation)
    {
        var awaiter = new SimpleCoroutineAwaiter();
        operation.completed += _ => awaiter.Complete(null);
        return awaiter;
    }

    public static SimpleCoroutineAwaiter<UnityEngine.Object> GetAwaiter(this ResourceRequest request)
    {
        var awaiter = new SimpleCoroutineAwaiter<UnityEngine.Object>();
        request.completed += _ => awaiter.Complete(request.asset, null);
        return awaiter;
    }

    public static SimpleCoroutineAwaiter<UnityEngine.Object> GetAwaiter(this AssetBundleRequest request)
    {
        var awaiter = new SimpleCoroutineAwaiter<UnityEngine.Object>();
        request.completed += _ => awaiter.Complete(request.asset, null);
        return awaiter;
    }

    // The routine runs as a coroutine of the player loop; the await goes on when it ends.
    public static SimpleCoroutineAwaiter GetAwaiter(this IEnumerator coroutine)
    {
        var awaiter = new SimpleCoroutineAwaiter();
        void Start() { var c = UnityPlayerLoop.StartCoroutine(coroutine, null); if (c.m_Done) awaiter.Complete(null); else c.m_Finished = awaiter.Complete; }
        if (Thread.CurrentThread.ManagedThreadId == UnityPlayerLoop.MainThreadId) Start(); else MainThread.Post(Start);
        return awaiter;
    }

    public class SimpleCoroutineAwaiter : INotifyCompletion
    {
        private readonly object m_Lock = new object();
        private bool m_Done;
        private Exception m_Error;
        private Action m_Continuation;

        public bool IsCompleted => m_Done;
        public void GetResult() { if (m_Error != null) ExceptionDispatchInfo.Capture(m_Error).Throw(); }

        public void OnCompleted(Action continuation)
        {
            lock (m_Lock) if (!m_Done) { m_Continuation = continuation; return; }
            continuation();
        }

        internal void Complete(Exception error)
        {
            Action continuation;
            lock (m_Lock) { m_Error = error; m_Done = true; continuation = m_Continuation; m_Continuation = null; }
            // The continuation runs right here on whichever thread completes the awaiter;
            // Unity3d-AsyncAwaitUtil hands it to the Unity scheduler, which posts it to the main
            // thread when completion comes from another thread.
            continuation?.Invoke();
        }
    }

    public class SimpleCoroutineAwaiter<T> : SimpleCoroutineAwaiter
    {
        private T m_Result;
        public new T GetResult() { base.GetResult(); return m_Result; }
        internal void Complete(T result, Exception error) { m_Result = result; Complete(error); }
    }
}
