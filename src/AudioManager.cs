/*
 * Plays sound effects as one-shots on a single soundSource, and music on a pool of extra
 * AudioSources added to the same object, reusing any source that has stopped. Music started with
 * muteWithSounds is listed and copies the sound source's mute in every Update, so muting sounds
 * also silences that music. Instance finds the component with FindObjectOfType on first read and
 * caches it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    private static AudioManager m_instance = null;

    public AudioSource soundSource;
    private readonly List<AudioSource> musicSources = new List<AudioSource>();
    private readonly List<AudioSource> mutedWithSounds = new List<AudioSource>();

    public static AudioManager Instance {
        get {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<AudioManager>();
            }

            return m_instance;
        }
    }

    void Awake()
    {
        // A soundSource set beforehand is kept; PlaySound and PlayMusic both need one, so it is
        // added when none was given.
        if (soundSource == null)
        {
            soundSource = gameObject.AddComponent<AudioSource>();
        }
    }

    void Update()
    {
        // Music marked muteWithSounds follows the sound source's mute, also when it changes later.
        foreach (var source in mutedWithSounds)
        {
            source.mute = soundSource.mute;
        }
    }

    public void PlaySound(AudioClip clip, float volume)
    {
        soundSource.PlayOneShot(clip, volume);
    }

    public void PlayMusic(AudioClip clip, float volume, bool loop, float pitch, bool muteWithSounds)
    {
        // A stopped music source is reused; otherwise a new one is added.
        var source = musicSources.FirstOrDefault(s => !s.isPlaying);
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            musicSources.Add(source);
        }

        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        source.pitch = pitch;
        source.mute = muteWithSounds && soundSource.mute;
        // Removing first keeps a reused source from being listed twice, and drops it from
        // mute-following when this call does not ask for that.
        mutedWithSounds.Remove(source);
        if (muteWithSounds)
        {
            mutedWithSounds.Add(source);
        }
        source.Play();
    }

    public void StopMusic(AudioClip[] clips)
    {
        foreach (var source in musicSources.Where(s => clips.Contains(s.clip)))
        {
            source.Stop();
        }
    }

    public void StopAllMusic(AudioClip[] except)
    {
        // An empty except array stops every music source.
        foreach (var source in musicSources.Where(s => !except.Contains(s.clip)))
        {
            source.Stop();
        }
    }
}
