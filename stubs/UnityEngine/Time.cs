// Stand-in for Unity's UnityEngine assembly (the engine can't run here): the clock, MonoBehaviour
// coroutines and WaitForSeconds. Time.Advance plays the host's frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public static class Time {
        public static float time { get; private set; }

        /// Moves the clock on and resumes the coroutines that are due by then.
        public static void Advance (float seconds) {
            time += seconds;
            MonoBehaviour.ResumeDue();
        }
    }

    public sealed class WaitForSeconds {
        internal readonly float m_seconds;
        public WaitForSeconds (float seconds) { m_seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour {
        static readonly List<KeyValuePair<float, IEnumerator>> s_waiting = new List<KeyValuePair<float, IEnumerator>>();

        /// Runs the routine to its first yield; it resumes once the clock reaches the wait's end.
        public void StartCoroutine (IEnumerator routine) => Step(routine);

        static void Step (IEnumerator routine) {
            if (!routine.MoveNext()) return;
            float wait = routine.Current is WaitForSeconds w ? w.m_seconds : 0f;
            s_waiting.Add(new KeyValuePair<float, IEnumerator>(Time.time + wait, routine));
        }

        internal static void ResumeDue () {
            List<KeyValuePair<float, IEnumerator>> due = s_waiting.FindAll(p => p.Key <= Time.time);
            s_waiting.RemoveAll(p => p.Key <= Time.time);
            foreach (KeyValuePair<float, IEnumerator> p in due) Step(p.Value);
        }
    }
}
