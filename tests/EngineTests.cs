using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class EngineTests
    {
        [Fact]
        public void LightsGoOffBelowQualityTwoAndComeBack()
        {
            using (TestHost host = new TestHost(null))
            {
                DisableLightIfLow lamp = new GameObject("lamp", typeof(Light)).AddComponent<DisableLightIfLow>();
                QualitySettings.SetQualityLevel(1);
                DisableLightIfLow.UpdateAllLights();
                Assert.False(lamp.GetComponent<Light>().enabled);
                QualitySettings.SetQualityLevel(2);
                DisableLightIfLow.UpdateAllLights();
                Assert.True(lamp.GetComponent<Light>().enabled);
            }
        }

        [Fact]
        public void TvScreensFollowTheTvOptionWhenEnabled()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject tv = new GameObject("tv");
                tv.SetActive(false);
                TVScreenController controller = tv.AddComponent<TVScreenController>();
                controller.screen = new[] { new GameObject("screen") };
                controller.screen[0].SetActive(false);
                tv.SetActive(true);
                Assert.True(controller.screen[0].activeSelf);
                WhatTheBox.SaveManager.SetInt("TV", 0);
                tv.SetActive(false);
                tv.SetActive(true);
                Assert.False(controller.screen[0].activeSelf);
            }
        }

        [Fact]
        public void EachSceneLoadPlaysAnOrdinaryTrackNoneTwiceUntilAllHavePlayed()
        {
            using (TestHost host = new TestHost(null))
            {
                Engine.RegisterScene("Arena", () => { });
                MusicManager music = new GameObject("music", typeof(AudioSource)).AddComponent<MusicManager>();
                music.ScoreBoardSource = music.GetComponent<AudioSource>();
                music.resultsClips.Add(AudioClip.Create("results", 1, 1, 44100, false));
                AudioSource track = music.gameObject.AddComponent<AudioSource>();
                music.audioSources = new List<AudioSource> { track };
                for (int i = 0; i < 4; i++)
                {
                    MusicSystem song = new MusicSystem { musicName = "song" + i, specialOccasion = i == 3 };
                    song.differentVersions.Add(AudioClip.Create("song" + i, 1, 1, 44100, false));
                    music.audioClipsList.Add(song);
                }
                List<string> played = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    SceneManager.LoadScene("Arena");
                    host.Frames(1);
                    played.Add(track.clip.name);
                }
                Assert.Equal(new[] { "song0", "song1", "song2" }, played.OrderBy(n => n));
                Assert.True(track.isPlaying && music.ScoreBoardSource.isPlaying);
            }
        }
    }
}
