using System.IO;
using UnityEngine;
using WhatTheBox;
using Xunit;

namespace Game.Tests
{
    public class OtherTests
    {
        [Fact]
        public void ConsoleKeyShowsTheLastLogsUpToItsCap()
        {
            using (TestHost host = new TestHost())
            {
                ConsoleGUILogger console = ConsoleGUILogger.instance;
                host.Run("key BackQuote");
                Assert.True(console.show);
                Assert.True(console.screenText.gameObject.activeSelf);
                for (int i = 0; i < 15; i++) Debug.Log("line " + i);
                Assert.Equal(console.logMax, ConsoleGUILogger.logs.Count);
                Assert.Contains("line 14", console.screenText.text);
                Assert.DoesNotContain("line 4<", console.screenText.text);
                host.Run("key BackQuote");
                Assert.False(console.screenText.gameObject.activeSelf);
            }
        }

        [Fact]
        public void ConfigLoadsTheTagRulesFromAboveTheDataFolder()
        {
            using (TestHost host = new TestHost(null))
            {
                File.WriteAllText(Path.Combine(Application.dataPath, "..", "config.json"), "{\"validateTags\": true, \"validTags\": [\"Deathmatch\", \"Small\"]}");
                Config config = Config.Load();
                Assert.True(config.validateTags);
                Assert.Equal(new[] { "Deathmatch", "Small" }, config.validTags);
            }
        }

        [Fact]
        public void DebugOptionsChangeTheGameAndTellTheirListeners()
        {
            using (TestHost host = new TestHost())
            {
                SaveManager.SetInt("AO", 1);
                SaveManager.Save();
                string changed = null;
                SROptions.Current.PropertyChanged += (sender, name) => changed = name;
                host.Run("set SROptions.Current.ToggleUIVisibility false", "set SROptions.Current.AloneMinigame true",
                    "click SROptions.Current.ClearSaveFile", "click SROptions.Current.OnPropertyChanged ToggleUIVisibility");
                Assert.False(CGameManager.showingCanvases);
                Assert.False(SROptions.Current.AloneMinigame);
                Assert.Equal(0, SaveManager.GetInt("AO", 0));
                Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, SaveManager.fileName)));
                Assert.Equal("ToggleUIVisibility", changed);
            }
        }
    }
}
