// Stand-in for Unity: coroutines (yield null, WaitForSeconds scaled, WaitForSecondsRealtime, nested
// IEnumerator, Coroutine), stepped by the frame loop after Update.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    /// <summary>
    /// Derives from YieldInstruction here, whereas Unity's WaitForSecondsRealtime is a
    /// CustomYieldInstruction and therefore an IEnumerator. Code that tests for IEnumerator or
    /// enumerates it sees a difference.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSecondsRealtime(float time) { Seconds = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal float WaitUntilTime = float.NegativeInfinity;
        internal float WaitUntilRealtime = float.NegativeInfinity;
        internal Coroutine WaitFor;
        internal int ResumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static void Reset() => Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && co.Owner == owner) co.Done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in Running)
            {
                if (ReferenceEquals(co.Owner, owner)) co.Done = true;
            }
        }

        // Resumes every coroutine whose wait is over; those started during this pass wait for the
        // next frame.
        internal static void Step()
        {
            foreach (Coroutine co in Running.ToArray())
            {
                if (co.Done || co.ResumeFrame > Time.frameCount) continue;
                if (Time.time < co.WaitUntilTime || Time.unscaledTime < co.WaitUntilRealtime) continue;
                if (co.WaitFor != null && !co.WaitFor.Done) continue;
                Advance(co);
            }
            Running.RemoveAll(co => co.Done);
        }

        private static void Advance(Coroutine co)
        {
            co.WaitFor = null;
            co.WaitUntilTime = co.WaitUntilRealtime = float.NegativeInfinity;
            while (!co.Done && co.Stack.Count > 0)
            {
                IEnumerator top = co.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    co.Done = true;
                    return;
                }
                if (co.Done) return;
                if (!moved)
                {
                    co.Stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.Stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        co.WaitUntilTime = Time.time + wait.Seconds;
                        break;
                    case WaitForSecondsRealtime wait:
                        co.WaitUntilRealtime = Time.unscaledTime + wait.Seconds;
                        break;
                    case Coroutine other:
                        co.WaitFor = other;
                        break;
                }
                co.ResumeFrame = Time.frameCount + 1;
                return;
            }
            co.Done = true;
        }
    }
}
