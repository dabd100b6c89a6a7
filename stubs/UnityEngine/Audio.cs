// Stand-in for the engine (UnityEngine, UnityEngine.Audio): audio plays no sound. A source holds its clip and
// is playing once Play is called; a mixer snapshot's TransitionTo makes it its mixer's current snapshot.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        AudioClip() { }

        /// <summary>A clip of that name; its samples are not kept.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>The snapshot last transitioned to, for the host to show.</summary>
        public AudioMixerSnapshot currentSnapshot { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        AudioMixerSnapshot() { }

        /// <summary>A snapshot of the mixer, as the host's scenes hold them.</summary>
        public AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; private set; }

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null) audioMixer.currentSnapshot = this;
        }
    }
}
