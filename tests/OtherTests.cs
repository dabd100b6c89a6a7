using System.IO;
using System.Linq;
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
                // The round trip through the level editor and back to the menu must still leave
                // exactly one console logger.
                host.Run("wait 1", "click MenuManager.GoLevelEditor", "wait 0.5", "click LevelEditor.BackToMenu", "click DialogManager.Yes", "wait 1");
                ConsoleGUILogger console = Assert.Single(Object.FindObjectsOfType<ConsoleGUILogger>());
                host.Run("key BackQuote");
                Assert.True(console.show);
                Assert.True(console.screenText.gameObject.activeSelf);
                // Fifteen lines are logged while the console is open. The list stops at logMax, so
                // only the newest logMax entries stay.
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
                // The file goes one folder above Application.dataPath and must be written before
                // Load reads it.
                File.WriteAllText(Path.Combine(Application.dataPath, "..", "config.json"), "{\"validateTags\": true, \"validTags\": [\"Deathmatch\", \"Small\"]}");
                Config config = Config.Load();
                Assert.True(config.validateTags);
                Assert.Equal(new[] { "Deathmatch", "Small" }, config.validTags);
            }
        }

        [Fact]
        public void DebugOptionsClearTheSaveFileAndNeedAGameForTheMinigame()
        {
            using (TestHost host = new TestHost())
            {
                // The value is saved to disk first, so ClearSaveFile has both a stored key and a
                // file to remove.
                SaveManager.SetInt("AO", 1);
                SaveManager.Save();
                // With no game running, the minigame option does not stay on after it is set.
                host.Run("set SROptions.Current.AloneMinigame true", "click SROptions.Current.ClearSaveFile");
                Assert.False(SROptions.Current.AloneMinigame);
                Assert.Equal(0, SaveManager.GetInt("AO", 0));
                Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, SaveManager.fileName)));
            }
        }

        [Fact]
        public void TheTestsSceneRunsTheTestAndDemoScripts()
        {
            using (TestHost host = new TestHost("Tests"))
            {
                // A chance of 0.5 over two Space presses gives two runs of 100 kills each.
                host.Run("set TestBoxPercent.percentChance 0.5", "key Space", "key Space");
                System.Text.RegularExpressions.MatchCollection runs = System.Text.RegularExpressions.Regex.Matches(host.Output,
                    @">(\d+)</color> obtained from 100 kills at .*Total so far: <color=#ffffff>(\d+)</color>");
                Assert.Equal(2, runs.Count);
                int first = int.Parse(runs[0].Groups[1].Value), second = int.Parse(runs[1].Groups[1].Value);
                // This is a wide band around the expected 50, so a random run rarely fails it.
                Assert.InRange(first, 30, 70);
                Assert.Equal(first, int.Parse(runs[0].Groups[2].Value));
                // The running total adds up across runs: after the second run it is first plus
                // second.
                Assert.Equal(first + second, int.Parse(runs[1].Groups[2].Value));

                TestVisible probe = Object.FindObjectOfType<TestVisible>();
                // The field is private and read by name, so renaming it breaks this test only when
                // it runs.
                Vector3 picked = (Vector3)typeof(TestVisible).GetField("idealDirectionDestination", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(probe);
                Assert.Equal(0f, picked.y, 3);
                Assert.True(picked.z > 0f && picked.z < 0.8f, "the clear ray next to the wall, not " + picked);

                Assert.Single(TestForTheKnife.testKnife);
                GameObject[] tiles = GameObject.FindObjectsOfType<GameObject>().Where(g => g.name == "StoneFloor(Clone)").ToArray();
                Assert.Equal(10000, tiles.Length);
                Assert.Contains(tiles, t => t.transform.position == new Vector3(-300f, 0f, 594f));
            }
        }

        [Fact]
        public void GetHelpersKeepTheirRulesForTheirCallers()
        {
            using (TestHost host = new TestHost(null))
            {
                host.Run("wait 2");
                // IntervalElapsedSince measures from Time.time. Two seconds have passed, so 1.5
                // has elapsed and 2.5 has not.
                float twoSecondsAgo = Time.time - 2f;
                Assert.True(twoSecondsAgo.IntervalElapsedSince(1.5f));
                Assert.False(twoSecondsAgo.IntervalElapsedSince(2.5f));
                // A time scale of zero freezes Time.time, so only the pause-independent variant,
                // which reads realtimeSinceStartup, can see the wait.
                Time.timeScale = 0f;
                float paused = Time.realtimeSinceStartup;
                host.Run("wait 1");
                Assert.True(paused.PauseIndependentIntervalElapsedSince(0.9f));

                // ColorString writes six lowercase hex digits, while Colored writes eight
                // uppercase RGBA digits.
                Assert.Equal("<color=#ff0000>5</color>", 5.ColorString(Color.red));
                Assert.Equal("<color=#00FF00FF>go</color>", "go".Colored(Color.green));
                Assert.Equal("<size=20>3</size>", 3.Sized(20));
                // ColorToHex gives lowercase with no '#', so the round trip matches only lowercase
                // input.
                Assert.Equal("7f3300", Get.HexToColor("#7f3300").ColorToHex());
                // The seconds are cut, not rounded, and padded: 125.7 gives 2 minutes and 5
                // seconds.
                Assert.Equal("2:05", Get.timerToString(125.7f));
                Assert.Equal(2.5f, "2.5".ParseToFloat(7f));
                // Text that does not parse yields the fallback.
                Assert.Equal(7f, "fast".ParseToFloat(7f));

                Camera camera = new GameObject("camera").AddComponent<Camera>();
                GameObject seen = GameObject.CreatePrimitive(PrimitiveType.Cube), behind = GameObject.CreatePrimitive(PrimitiveType.Cube);
                seen.transform.position = new Vector3(0f, 0f, 10f);
                behind.transform.position = new Vector3(0f, 0f, -5f);
                Assert.True(seen.GetComponent<Renderer>().IsVisibleFrom(camera, true));

                Assert.Equal("Bob", "<color=#ff0000>Bob</color>".SanitizeString());
                // Only the text inside the first tag pair survives, so the "ice" after the closing
                // tag is dropped.
                Assert.Equal("Al", "<b>Al</b>ice".SanitizeString());
                Assert.Equal("Plain name", "Plain name".SanitizeString());
            }
        }

        [Fact]
        public void GroundIsFoundBelowAPointUnderTheMapsHighestPoint()
        {
            using (TestHost host = new TestHost(null))
            {
                GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
                ground.transform.localScale = new Vector3(20f, 1f, 20f);
                // The default cube's top face is at y 0.5, and the position found is 3, so the
                // result sits above the surface.
                Vector3 found = new Vector3(2f, 30f, 2f).FindGroundPosition(-1);
                Assert.Equal(new Vector3(2f, 3f, 2f), found);
                // At x 50 the point lies outside the 20-wide cube, which spans -10 to 10, so it
                // comes back unchanged.
                Assert.Equal(new Vector3(50f, 5f, 50f), new Vector3(50f, 5f, 50f).FindGroundPosition(-1));
                // Ground counts only once the collider is tagged "Ground".
                Assert.False(new Vector3(2f, 1f, 2f).TestHasGround(-1));
                ground.tag = "Ground";
                Assert.True(new Vector3(2f, 1f, 2f).TestHasGround(-1));
            }
        }
    }
}
