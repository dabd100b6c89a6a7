// Prefab templates that the game loads from Resources by path.
using System.Collections.Generic;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Audio;
using WhatTheBox;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterPrefabs()
        {
            Resources.Register("ResourcesManager", ResourcesManagerPrefab);
            Resources.Register("LevelSerializer", LevelSerializerPrefab);
        }

        static AudioClip Clip(string name)
        {
            // 44100 samples at 44100 Hz in 2 channels: one second of stereo per clip.
            return AudioClip.Create(name, 44100, 2, 44100, false);
        }

        /// <summary>The music and mixer managers and the shared resources, kept across scenes.</summary>
        static GameObject ResourcesManagerPrefab()
        {
            GameObject root = Go("ResourcesManager");
            MusicManager music = root.AddComponent<MusicManager>();
            music.ScoreBoardSource = Add<AudioSource>("ScoreBoard", root.transform);
            music.audioSources = new List<AudioSource> { Add<AudioSource>("Music A", root.transform), Add<AudioSource>("Music B", root.transform) };
            string[] tracks = { "Boxing Day", "Cardboard Funk", "Tape Runner", "Graveyard Shift", "Cold Storage" };
            for (int i = 0; i < tracks.Length; i++)
            {
                // Indices 3 and 4, the last two tracks, are the special-occasion ones.
                MusicSystem track = new MusicSystem { musicName = tracks[i], specialOccasion = i >= 3 };
                // Each track keeps calm at index 0 and action at index 1.
                track.differentVersions.Add(Clip(tracks[i] + " (calm)"));
                track.differentVersions.Add(Clip(tracks[i] + " (action)"));
                music.audioClipsList.Add(track);
            }
            music.resultsClips = new List<AudioClip> { Clip("Results 1"), Clip("Results 2") };

            MixerManager mixer = root.AddComponent<MixerManager>();
            mixer.audioMixer = new AudioMixer { name = "Master" };
            string[] snapshots = { "Default", "Menu", "LevelEditor", "0_10", "10_20", "20_30", "30_40", "40_50", "Scoreboard", "Pause" };
            mixer.Snapshots = new AudioMixerSnapshot[snapshots.Length];
            // The snapshots keep the order of the names array.
            for (int i = 0; i < snapshots.Length; i++) mixer.Snapshots[i] = new AudioMixerSnapshot(mixer.audioMixer, snapshots[i]);
            // The mixer starts on the first snapshot, "Default".
            mixer.currentSnapshot = mixer.Snapshots[0];

            ResourcesManager resources = root.AddComponent<ResourcesManager>();
            resources.ctrlMapper = Add<ControlMapper>("ControlMapper", root.transform);
            // The control mapper starts inactive.
            resources.ctrlMapper.gameObject.SetActive(false);
            return root;
        }
    }
}
