// Stand-in for More Effective Coroutines (namespace MovementEffects): a small working replacement. The Timing
// component runs IEnumerator<float> processes in its Update; a process yields the Time.time at which it
// goes on (a past time, such as 0, means the next frame). Processes stop with the component's object.
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects
{
    public class Timing : MonoBehaviour
    {
        readonly List<IEnumerator<float>> processes = new List<IEnumerator<float>>();

        /// <summary>Runs the process at once up to its first yield, then on the frame loop.</summary>
        public void RunProcess(IEnumerator<float> coroutine)
        {
            if (Advance(coroutine)) processes.Add(coroutine);
        }

        void Update()
        {
            foreach (IEnumerator<float> p in processes.ToArray())
                if (Time.time >= p.Current && !Advance(p)) processes.Remove(p);
        }

        static bool Advance(IEnumerator<float> p)
        {
            try { return p.MoveNext(); }
            catch (System.Exception e) { Debug.LogException(e); return false; }
        }
    }
}
