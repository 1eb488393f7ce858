// Stand-in for the engine's coroutines: yield null, WaitForSeconds(Realtime), WaitForEndOfFrame and nested routines, stepped by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { NextFrame, GameTime, RealTime, EndOfFrame, Routine }

        internal static readonly List<Coroutine> All = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal bool done;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        readonly List<Coroutine> _waiters = new List<Coroutine>();
        Wait _wait;
        int _frame, _phase;
        double _due;

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine is null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.Running)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine };
            c._stack.Push(routine);
            All.Add(c);
            c.Step();
            return c;
        }

        internal static void StopWhere(Func<Coroutine, bool> match) { foreach (var c in All.Where(match).ToArray()) c.Stop(); }

        internal void Stop()
        {
            if (done) return;
            done = true;
            All.Remove(this);
            foreach (var w in _waiters.ToArray()) if (!w.done) w.Step();
            _waiters.Clear();
        }

        void Step()
        {
            while (!done && _stack.Count > 0)
            {
                var e = _stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more) { _stack.Pop(); continue; }
                _frame = EngineLoop.Frame;
                _phase = EngineLoop.Phase;
                switch (e.Current)
                {
                    case IEnumerator inner: _stack.Push(inner); continue;
                    case Coroutine c when !c.done: _wait = Wait.Routine; c._waiters.Add(this); return;
                    // Game time here moves exactly 1/60 s per frame, whatever real time passes;
                    // Unity measures elapsed time instead. For example, a 1-second wait begun on
                    // frame 10 is due at 70/60 s, and it resumes after Update on frame 70.
                    case WaitForSeconds w: _wait = Wait.GameTime; _due = EngineLoop.GameTime + w.seconds; return;
                    // Real time is also worked out from the frame count here, so it follows game
                    // time to within a microsecond instead of following a wall clock.
                    case WaitForSecondsRealtime w: _wait = Wait.RealTime; _due = EngineLoop.RealTime + w.seconds; return;
                    case WaitForEndOfFrame _: _wait = Wait.EndOfFrame; return;
                    default: _wait = Wait.NextFrame; return;
                }
            }
            Stop();
        }

        // One pass over the routines due now: after Update (endOfFrame false) or after LateUpdate (true).
        internal static void Resume(bool endOfFrame)
        {
            var phase = EngineLoop.Phase;
            foreach (var c in All.ToArray())
            {
                if (c.done) continue;
                var later = c._frame < EngineLoop.Frame;
                var due = endOfFrame ? c._wait == Wait.EndOfFrame && c._phase < phase : c._wait switch
                {
                    Wait.NextFrame => later,
                    Wait.GameTime => later && EngineLoop.GameTime >= c._due - 1e-6,
                    Wait.RealTime => later && EngineLoop.RealTime >= c._due - 1e-6,
                    _ => false
                };
                if (due) c.Step();
            }
        }
    }
}
