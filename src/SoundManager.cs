using UnityEngine;
using WhatTheBox;

/// <summary>
/// Plays the game's sound effects, by name, at a place in the world, with the effects volume; the
/// music volume goes to the music manager's sources. Volumes run from 0 to 10.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    public int sfxVolume = 10;
    public int musicVolume = 10;

    /// <summary>Creates the manager, kept across scenes, with the saved volumes.</summary>
    public static void Init()
    {
        if (instance != null)
            return;

        instance = new GameObject("SoundManager").AddComponent<SoundManager>();
        DontDestroyOnLoad(instance.gameObject);
        instance.ForceVolumes(SaveManager.GetInt("sfxvolume", 10), SaveManager.GetInt("mvolume", 10));
    }

    public void ForceVolumes(int sfx, int music)
    {
        sfxVolume = sfx;
        musicVolume = music;
        MusicManager musicManager = FindObjectOfType<MusicManager>();
        if (musicManager == null)
            return;
        foreach (AudioSource source in musicManager.audioSources)
            source.volume = music / 10f;
        if (musicManager.ScoreBoardSource != null)
            musicManager.ScoreBoardSource.volume = music / 10f;
    }

    /// <summary>Plays the clip "Sounds/name" from a new source at the position, gone when it ends.</summary>
    public void Play(string soundName, Vector3 position)
    {
        AudioSource source = new GameObject(soundName).AddComponent<AudioSource>();
        source.transform.position = position;
        source.clip = Resources.Load<AudioClip>("Sounds/" + soundName);
        source.volume = sfxVolume / 10f;
        source.Play();
        Destroy(source.gameObject, 2f);
    }
}

public static class SoundManagerExtensionMethods
{
    public static void PlaySound(this string soundName, Vector3 position)
    {
        SoundManager.Init();
        SoundManager.instance.Play(soundName, position);
    }

    /// <summary>A sound heard everywhere: played where the listener is.</summary>
    public static void PlaySound(this string soundName)
    {
        Camera listener = Camera.main;
        PlaySound(soundName, listener != null ? listener.transform.position : Vector3.zero);
    }
}
