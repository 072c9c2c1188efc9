// Stand-in for Unity's audio: AudioClip, AudioSource (stores what it plays; no sound device) and
// AudioMixer (exposed float parameters; an unknown name fails, as in Unity).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>Every clip started on this source, in order (Play and PlayOneShot).</summary>
        public List<AudioClip> Played { get; } = new List<AudioClip>();

        public void Play()
        {
            isPlaying = clip != null;
            if (clip != null) Played.Add(clip);
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot != null) Played.Add(oneShot);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>Exposes a parameter, as the mixer asset does in Unity.</summary>
        public AudioMixer Expose(string name, float value = 0f)
        {
            exposed[name] = value;
            return this;
        }

        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
