// Stand-in for the Unity engine's coroutine types (UnityEngine): Coroutine, YieldInstruction, WaitForSeconds, AsyncOperation; EngineLoop steps them once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        internal bool done;
        private object waitOn;
        private float waitLeft;
        private int lastFrame;

        private Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        // Runs the routine up to its first yield at once, like the engine does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
            var c = new Coroutine(owner, routine);
            running.Add(c);
            c.Step();
            return c;
        }

        /// <summary>
        /// Searches the coroutines of every owner, so a routine started on one behaviour can be
        /// stopped through another; Unity's StopCoroutine only stops coroutines started on the
        /// behaviour it is called on.
        /// </summary>
        internal static Coroutine Find(IEnumerator routine) => running.Find(c => c.routine == routine);

        internal void Stop() {
            done = true;
            running.Remove(this);
        }

        private void Step() {
            lastFrame = EngineLoop.inFrame ? EngineLoop.FrameCount : EngineLoop.FrameCount - 1;
            bool more;
            try { more = routine.MoveNext(); } catch (Exception e) { EngineLoop.Report(e); more = false; }
            if (!more || done) { Stop(); return; }
            object y = routine.Current;
            waitOn = y is IEnumerator nested ? Start(owner, nested) : y;
            waitLeft = y is WaitForSeconds w ? w.seconds : 0f;
        }

        private bool Ready() {
            switch (waitOn) {
                case WaitForSeconds _: return (waitLeft -= Time.deltaTime) <= 1e-5f;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        // One pass per frame: yield null resumes on the next frame; routines of dead or inactive objects end.
        internal static void StepAll() {
            foreach (Coroutine c in running.ToArray()) {
                if (c.done || c.lastFrame == EngineLoop.FrameCount) continue;
                if (!Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready()) c.Step();
            }
        }
    }
}
