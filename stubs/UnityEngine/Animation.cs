// Stand-in for the engine (UnityEngine): animation and effects. An Animator holds the parameters it is given,
// a ParticleSystem its emission switch and start values (it draws nothing), and an AnimationCurve is linear
// between its keys, holding the end values outside them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] keys;

        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time < keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }

    public class Animator : Behaviour
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = true; }
    }

    public class ParticleSystem : Component
    {
        bool emitting = true;

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule { system = this }; } }
        public Color startColor { get; set; } = Color.white;
        public float startLifetime { get; set; } = 5f;
    }
}
