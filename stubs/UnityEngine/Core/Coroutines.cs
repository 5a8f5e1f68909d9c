// Stand-in for the Unity engine: coroutine handles and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_EndOfFrame;
        internal float m_ResumeAt;
        internal Func<bool> m_Ready;
        internal int m_Frame;
        internal Action<Exception> m_Finished;
        internal Coroutine(IEnumerator root, MonoBehaviour owner) { m_Root = root; m_Owner = owner; m_Stack.Push(root); }

        internal bool CanResume(bool endOfFrame) => !m_Done && m_EndOfFrame == endOfFrame && m_Frame != Time.frameCount && Time.time >= m_ResumeAt && (m_Ready == null || m_Ready());

        // Runs the routine up to its next yield and records what it waits for.
        internal void Step()
        {
            m_Frame = Time.frameCount; m_EndOfFrame = false; m_Ready = null; m_ResumeAt = 0f;
            while (m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    m_Done = true;
                    if (m_Finished != null) m_Finished(ex); else Debug.LogException(ex, m_Owner);
                    return;
                }
                if (!moved) { m_Stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator e: m_Stack.Push(e); continue;
                    case WaitForSeconds w: m_ResumeAt = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: m_EndOfFrame = true; m_Frame = -1; return;
                    case AsyncOperation op: m_Ready = () => op.isDone; return;
                    case Coroutine c: m_Ready = () => c.m_Done; return;
                    default: return;
                }
            }
            m_Done = true;
            m_Finished?.Invoke(null);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }
}
