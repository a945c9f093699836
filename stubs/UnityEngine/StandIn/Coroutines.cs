// Stand-in for Unity's coroutine scheduler: the first step runs at StartCoroutine; `yield return null` and
// WaitForSeconds resume after Update (scaled time), WaitForSecondsRealtime in unscaled time, WaitForEndOfFrame at
// the end of the frame; a yielded IEnumerator or Coroutine is waited for (the waiting one resumes as soon as it ends).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        internal enum WaitKind { NextFrame, Seconds, Realtime, EndOfFrame, Nested }

        private static readonly List<Coroutine> s_All = new List<Coroutine>();
        private static int s_Pass;

        internal static int Count { get { return s_All.Count; } }

        internal static void Reset()
        {
            s_All.Clear();
            s_Pass = 0;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            if (owner.m_Coroutines == null) owner.m_Coroutines = new List<Coroutine>();
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            if (c.m_Done || c.m_Running) return;
            bool moved;
            c.m_Running = true;
            try
            {
                moved = c.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogExceptionInternal(e);
                moved = false;
            }
            finally
            {
                c.m_Running = false;
            }
            if (c.m_Done) return;   // stopped from inside its own step
            if (!moved)
            {
                Finish(c);
                return;
            }
            object y = c.m_Routine.Current;
            c.m_YieldFrame = Time.s_FrameCount;
            c.m_YieldPass = s_Pass;
            c.m_WaitingOn = null;
            if (y == null)
            {
                c.m_Kind = WaitKind.NextFrame;
            }
            else if (y is WaitForSeconds)
            {
                c.m_Kind = WaitKind.Seconds;
                c.m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
            }
            else if (y is WaitForSecondsRealtime)
            {
                c.m_Kind = WaitKind.Realtime;
                c.m_Until = Time.s_UnscaledTime + ((WaitForSecondsRealtime)y).m_Seconds;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.m_Kind = WaitKind.EndOfFrame;
            }
            else if (y is Coroutine || y is IEnumerator)
            {
                Coroutine child = y as Coroutine;
                if (child == null) child = Start(c.m_Owner, (IEnumerator)y);
                if (child.m_Done)
                {
                    c.m_Kind = WaitKind.NextFrame;
                }
                else
                {
                    c.m_Kind = WaitKind.Nested;
                    c.m_WaitingOn = child;
                    if (child.m_Waiters == null) child.m_Waiters = new List<Coroutine>();
                    child.m_Waiters.Add(c);
                }
            }
            else
            {
                // WaitForFixedUpdate, AsyncOperation and any other unhandled value resume on the
                // next frame pass here. Unity instead waits for the physics step, or for the
                // operation to complete.
                c.m_Kind = WaitKind.NextFrame;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            if (c.m_Owner.m_Coroutines != null) c.m_Owner.m_Coroutines.Remove(c);
            List<Coroutine> waiters = c.m_Waiters;
            c.m_Waiters = null;
            if (waiters == null) return;
            foreach (Coroutine w in waiters)
            {
                if (w.m_Done || !ReferenceEquals(w.m_WaitingOn, c)) continue;
                w.m_WaitingOn = null;
                Step(w);
            }
        }

        private static void Kill(Coroutine c)
        {
            c.m_Done = true;
            c.m_WaitingOn = null;
            c.m_Waiters = null;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            if (owner.m_Coroutines == null) return;
            foreach (Coroutine c in owner.m_Coroutines.ToArray())
            {
                if ((routine != null && ReferenceEquals(c, routine)) || (enumerator != null && ReferenceEquals(c.m_Routine, enumerator)))
                {
                    Kill(c);
                    owner.m_Coroutines.Remove(c);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (owner.m_Coroutines == null || owner.m_Coroutines.Count == 0) return;
            foreach (Coroutine c in owner.m_Coroutines) Kill(c);
            owner.m_Coroutines.Clear();
        }

        // After Update: coroutines waiting for the next frame or for time.
        internal static void RunFramePass()
        {
            s_Pass++;
            int frame = Time.s_FrameCount;
            int n = s_All.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = s_All[i];
                if (c.m_Done || c.m_YieldFrame >= frame) continue;
                bool ready;
                switch (c.m_Kind)
                {
                    case WaitKind.NextFrame: ready = true; break;
                    case WaitKind.Seconds: ready = Time.s_Time >= c.m_Until; break;
                    case WaitKind.Realtime: ready = Time.s_UnscaledTime >= c.m_Until; break;
                    default: ready = false; break;
                }
                if (ready) Step(c);
            }
        }

        // End of the frame: coroutines waiting for WaitForEndOfFrame that yielded before this pass began.
        internal static void RunEndOfFramePass()
        {
            s_Pass++;
            int pass = s_Pass;
            int n = s_All.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = s_All[i];
                if (c.m_Done || c.m_Kind != WaitKind.EndOfFrame || c.m_YieldPass >= pass) continue;
                Step(c);
            }
            s_All.RemoveAll(c => c.m_Done);
        }
    }
}
