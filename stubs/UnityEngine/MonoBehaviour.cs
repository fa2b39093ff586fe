// Stand-in for the Unity engine's MonoBehaviour (UnityEngine): coroutines on top of Behaviour; messages are sent by EngineLoop.
using System.Collections;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine) => Coroutine.Find(routine)?.Stop();
    }
}
