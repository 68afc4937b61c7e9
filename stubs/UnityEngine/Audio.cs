// Stand-in for the engine's audio types (UnityEngine): AudioClip, and an AudioSource that records what it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, mute;
        // No clock: a source plays from Play until Stop.
        public bool isPlaying { get; private set; }
        // Stand-in only: every clip given to PlayOneShot, in order, and its volume scale.
        [NonSerialized] private List<AudioClip> m_oneShots;
        [NonSerialized] private List<float> m_oneShotVolumes;
        public List<AudioClip> oneShots => m_oneShots ??= new List<AudioClip>();
        public List<float> oneShotVolumes => m_oneShotVolumes ??= new List<float>();

        private void OnDisable() => Stop();
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { oneShots.Add(clip); oneShotVolumes.Add(volumeScale); }
    }
}
