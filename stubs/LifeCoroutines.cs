// Stand-in for the Unity engine API (not the engine): coroutines (Coroutine, YieldInstruction, WaitForSeconds).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Resumes the coroutine once Time.time (scaled) has advanced by the given seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// A running routine of a MonoBehaviour. Yields: null (or anything else) resumes next frame,
    /// WaitForSeconds by scaled time, an IEnumerator runs as a sub-routine, a Coroutine waits for it.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_ResumeTime;
        int m_Frame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Tick()
        {
            if (m_Done) return;
            bool ready = m_Wait switch
            {
                WaitForSeconds _ => Time.time >= m_ResumeTime,
                Coroutine c => c.m_Done,
                _ => Time.frameCount > m_Frame,
            };
            if (ready) MoveNext();
        }

        /// <summary>Runs the routine up to its next yield.</summary>
        internal void MoveNext()
        {
            m_Frame = Time.frameCount;
            try
            {
                while (!m_Done)
                {
                    var top = m_Stack.Peek();
                    if (!top.MoveNext())
                    {
                        m_Stack.Pop();
                        if (m_Stack.Count == 0) Stop();
                        continue;
                    }
                    if (m_Done) return;
                    if (top.Current is IEnumerator nested) { m_Stack.Push(nested); continue; }
                    m_Wait = top.Current;
                    if (m_Wait is WaitForSeconds w) m_ResumeTime = Time.time + w.m_Seconds;
                    return;
                }
            }
            catch
            {
                Stop();
                throw;
            }
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }
}
