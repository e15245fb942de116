using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    private AudioSource musicSource;
    private readonly List<AudioSource> sources = new List<AudioSource>();

    private AudioSource MusicSource => (musicSource == null) ? musicSource = gameObject.AddComponent<AudioSource>() : musicSource;

    // Plays on a source that is free, adding one when all are busy
    public AudioSource Play(AudioClip clip)
    {
        var source = sources.FirstOrDefault(s => !s.isPlaying);
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            sources.Add(source);
        }

        source.clip = clip;
        source.Play();
        return source;
    }

    // A combo can have more hits than the group has clips: those play the last clip
    public AudioSource Play(SFXGroup group, int index)
    {
        return Play(group.clips[Mathf.Clamp(index, 0, group.clips.Length - 1)]);
    }

    public void PlayMusic(AudioClip clip)
    {
        MusicSource.clip = clip;
        MusicSource.loop = true;
        MusicSource.Play();
    }
}
