using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using WhatTheBox;
using Xunit;

namespace Game.Tests
{
    public class MatchTests
    {
        static string F(string format, params object[] args) { return string.Format(CultureInfo.InvariantCulture, format, args); }

        /// <summary>The Loader, connected, with a room created on Factory (the first map toggle) after the given
        /// lobby commands (mode, duration...).</summary>
        static TestHost InMatch(params string[] lobby)
        {
            TestHost host = new TestHost();
            host.Run("wait 5", "toggle MapSelectionToggle.mToggle on");
            host.Run(lobby);
            host.Run("click CxLauncher.DoCreateRoom", "wait 2");
            return host;
        }

        /// <summary>Dismisses the mode explanation, spawns with the Fire button and waits out the spawn protection.</summary>
        static void Spawn(TestHost host) { host.Run("action Fire", "wait 1", "action Fire", "wait 2"); }

        /// <summary>Another player joins; the view id of its player, as the host prints it.</summary>
        static int Join(TestHost host, string name)
        {
            int start = host.Output.Length;
            host.Run("player-joins " + name, "wait 0.5");
            return int.Parse(Regex.Match(host.Output.Substring(start), name + "'s client instantiated \\S+ \\(view (\\d+)\\)").Groups[1].Value);
        }

        /// <summary>The bots, held still and silent as targets: the live one nearest to the local player beyond a distance.</summary>
        static CPlayerManager Target(float beyond = 0f)
        {
            CPlayerManager nearest = null;
            Vector3 me = CPlayerManager.myPlayer.transform.position;
            foreach (EnemyAI ai in EnemyAI.enemyAIList)
            {
                CPlayerManager bot = ai.GetComponent<CPlayerManager>();
                ai.canMove = false;
                bot.canShoot = false;
                float d = Vector3.Distance(bot.transform.position, me);
                if (bot.state == PlayerState.Live && d > beyond && (nearest == null || d < Vector3.Distance(nearest.transform.position, me))) nearest = bot;
            }
            return nearest;
        }

        static int MyView { get { return CPlayerManager.myPlayer.photonView.viewID; } }

        static double Angle(double degrees) { return ((degrees % 360) + 540) % 360 - 180; }

        /// <summary>Turns the camera with the mouse (5 degrees a frame for each unit of axis while alive) until the gun
        /// points at the target, and gives the box time to turn with it.</summary>
        static void AimAt(TestHost host, Vector3 target)
        {
            for (int k = 0; k < 2; k++)
            {
                Vector3 dir = target - CPlayerManager.myPlayer.GunSpawnPoint.position;
                Vector3 cam = Camera.main.transform.eulerAngles;
                double yaw = Math.Atan2(dir.x, dir.z) * 180 / Math.PI, pitch = -Math.Asin(dir.y / dir.magnitude) * 180 / Math.PI;
                host.Run(F("axis MouseHorizontal {0}", Angle(yaw - cam.y) / 5), F("axis MouseVertical {0}", -Angle(pitch - cam.x) / 5),
                    "frames 1", "axis MouseHorizontal 0", "axis MouseVertical 0", "wait 0.5");
            }
        }

        /// <summary>Faces the point and walks forward until within reach of it (at most the given seconds).</summary>
        static void WalkTo(TestHost host, Vector3 target, float reach = 1f, float seconds = 15f)
        {
            Transform me = CPlayerManager.myPlayer.transform;
            for (int i = 0; i < seconds * 10; i++)
            {
                Vector3 d = target - me.position;
                d.y = 0f;
                if (d.magnitude < reach) break;
                if (i % 10 == 0)
                {
                    host.Run("axis Vertical 0");
                    AimAt(host, new Vector3(target.x, CPlayerManager.myPlayer.GunSpawnPoint.position.y, target.z));
                    host.Run("axis Vertical 1");
                }
                host.Run("frames 6");
            }
            host.Run("axis Vertical 0", "wait 0.3");
        }

        [Fact]
        public void CreatingARoomLoadsTheMapAndSpawnsTheLocalPlayer()
        {
            using (TestHost host = InMatch())
            {
                Assert.Equal("Factory", SceneManager.GetActiveScene().name);
                Assert.Contains("We are Instantiating LocalPlayer from Factory", host.Output);
                CPlayerManager me = CPlayerManager.myPlayer;
                Assert.NotNull(me);
                Assert.True(me.photonView.isMine);
                Assert.Equal(2.5f, me.transform.position.y, 2);
                Assert.DoesNotContain("[Exception]", host.Output);
            }
        }

        [Fact]
        public void MatchRunsOutThenTheMasterReloadsTheNextMap()
        {
            using (TestHost host = InMatch("set CxLauncher.matchDurationSlider 1"))
            {
                Join(host, "Bob");
                Spawn(host);
                Assert.StartsWith("0:5", CGameManager.Instance.timerUI.text);
                host.Run("wait 58", "show CGameManager.modeExplainTitleInStats");
                Assert.StartsWith("Time's up! Restarting in 0:1", CGameManager.Instance.timerUI.text);
                Assert.Contains("CGameManager.modeExplainTitleInStats = \"Game over!\"", host.Output);
                Assert.Contains("Calling SendMatchOver", host.Output);
                host.Run("wait 16");
                Assert.Contains("Loaded a new map... Reload", host.Output);
                Assert.Equal("Factory", SceneManager.GetActiveScene().name);
                Assert.Equal("Factory", ReloadManager.lastLevelLoaded);
                Assert.Equal(2, CPlayerManager.playersList.Count);
                Assert.InRange(CGameManager.RemainingSeconds, 55f, 60f);
                Assert.DoesNotContain("[Exception]", host.Output);
            }
        }

        [Fact]
        public void MovingJumpingTurningAndZoomingTheCamera()
        {
            using (TestHost host = InMatch())
            {
                Spawn(host);
                Transform me = CPlayerManager.myPlayer.transform;
                Vector3 start = me.position;
                host.Run("axis Vertical 1", "wait 1", "axis Vertical 0", "wait 0.5");
                Assert.True(me.position.z - start.z > 5f);
                host.Run("action Jump", "wait 0.3");
                Assert.True(me.position.y > 2f);
                host.Run("wait 1");
                Assert.Equal(0.5f, me.position.y, 2);
                host.Run("axis MouseHorizontal 1", "frames 18", "axis MouseHorizontal 0", "wait 0.5");
                Assert.Equal(90f, Camera.main.transform.eulerAngles.y, 0);
                Assert.Equal(90f, me.eulerAngles.y, 0);
                host.Run("action ZoomSwitch", "wait 0.1");
                Assert.Equal(0, CPlayerManager.myPlayer.GetComponent<CameraManager>().currentZoom);
                Assert.False(CPlayerManager.myPlayer.liveBoxRenderer.activeSelf);
            }
        }

        [Fact]
        public void GunAndKnifeHitABotAndTheGunReloads()
        {
            using (TestHost host = InMatch())
            {
                Spawn(host);
                CPlayerManager bot = Target(4f);
                AimAt(host, bot.transform.position);
                int health = bot.Health;
                host.Run("action Fire", "wait 0.5", "show AmmoUI.tmpText");
                Assert.Contains("AmmoUI.tmpText = \"4<size=7>/5</size>\"", host.Output);
                Assert.Equal(health - 1, (int)bot.Health);
                host.Run("action Reload", "wait 0.5");
                Assert.InRange(AimUI.instance.aimView.fillAmount, 0.3f, 0.7f);
                host.Run("wait 0.6", "show AmmoUI.tmpText");
                Assert.Contains("AmmoUI.tmpText = \"5<size=7>/5</size>\"", host.Output);
                host.Run("action ChangeWeapons", "wait 0.1");
                Assert.False(AmmoUI.instance.tmpText.enabled);
                bot = Target();
                WalkTo(host, bot.transform.position, 1.3f);
                health = bot.Health;
                host.Run("action Fire", "wait 0.1");
                Assert.True(bot.Health < health);
            }
        }

        [Fact]
        public void DamageDeathRespawnRegenerationAndKillStreaks()
        {
            using (TestHost host = InMatch())
            {
                int bob = Join(host, "Bob");
                Spawn(host);
                host.Run(F("player-rpc Bob {0} RPCTakeDamage 1 {1}", MyView, bob), "wait 0.1", "show HealthUI.tmpText");
                Assert.Contains("HealthUI.tmpText = \"Health: 2\"", host.Output);
                host.Run("wait 6", "show HealthUI.tmpText");
                Assert.Contains("HealthUI.tmpText = \"Health: 3\"", host.Output);
                host.Run(F("player-rpc Bob {0} RPCTakeDamage 5 {1}", MyView, bob), "wait 0.1", "show AlertManager.middle");
                Assert.Equal(PlayerState.Dead, CPlayerManager.myPlayer.state);
                Assert.Equal(1, (int)CPlayerManager.myPlayer.Deaths);
                Assert.Contains("AlertManager.middle = \"5\"", host.Output);
                host.Run("wait 6");
                Assert.Equal(PlayerState.Live, CPlayerManager.myPlayer.state);
                Assert.Equal(3, (int)CPlayerManager.myPlayer.Health);
                for (int i = 0; i < 3; i++) host.Run(F("player-rpc Bob {0} KillMessage {1}", MyView, bob));
                host.Run("show AlertManager.top", "show CChat.actualKillMessages");
                Assert.Contains("killed Bob</color>", host.Output);
                Assert.Contains("can't contain itself!", host.Output);
                Assert.False(CPlayerManager.myPlayer.IsOnFire);
                for (int i = 0; i < 2; i++) host.Run(F("player-rpc Bob {0} KillMessage {1}", MyView, bob));
                Assert.True(CPlayerManager.myPlayer.IsOnFire);
                Assert.Equal(5, (int)CPlayerManager.myPlayer.Score);
            }
        }

        [Fact]
        public void ScoreboardInGameMenuAndLeavingToTheLobby()
        {
            using (TestHost host = InMatch())
            {
                Join(host, "Bob");
                Spawn(host);
                host.Run("hold-action Tab", "wait 0.5", "show CGameManager.ScoreListNames", "release-action Tab");
                Assert.Equal(1f, CGameManager.Instance.StatsPanel.alpha);
                Assert.Contains("Bob</color>\"]", host.Output);
                host.Run("wait 0.5", "action Esc", "wait 0.6");
                Assert.Equal(0f, CGameManager.Instance.StatsPanel.alpha);
                Assert.True(CGameManager.Instance.InGameMenu.interactable);
                host.Run("action Esc", "wait 0.6");
                Assert.False(CGameManager.Instance.InGameMenu.interactable);
                host.Run("click CGameManager.AreYouSureQuit", "show DialogManager.titleText", "click DialogManager.Yes", "wait 3");
                Assert.Contains("DialogManager.titleText = \"Quit to menu\"", host.Output);
                Assert.Equal("Loader", SceneManager.GetActiveScene().name);
                Assert.Equal(ClientState.JoinedLobby, PhotonNetwork.connectionStateDetailed);
                Assert.Empty(CPlayerManager.playersList);
                Assert.DoesNotContain("[Exception]", host.Output);
            }
        }

        [Fact]
        public void TeamDeathmatchPicksATeamAndScoresForIt()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 4"))
            {
                int bob = Join(host, "Bob");
                Assert.Equal(1f, CGameManager.Instance.PickTeamMenu.alpha);
                host.Run("click CGameManager.SelectTeam 1");
                Assert.Equal(0f, CGameManager.Instance.PickTeamMenu.alpha);
                Assert.Equal(1, (byte)CPlayerManager.myPlayer.Team);
                Spawn(host);
                host.Run(F("player-rpc Bob {0} KillMessage {1}", MyView, bob), "show CGameManager.ScoreListNames");
                Assert.Equal(1, CPlayerManager.BlueTeamScore);
                Assert.Equal(0, CPlayerManager.RedTeamScore);
                Assert.Contains("[ TEAM BLUE ]</color>\n<size=16><color=#00FFFFFF>", host.Output.Replace("\r", ""));
            }
        }

        [Fact]
        public void TeamSpawnAreasReachTheirTeamsAndCaptureTheFlagSpawnsThere()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 5"))
            {
                Join(host, "Bob");
                Assert.Equal(new[] { 1 }, SpawnArea.pointsBlue.ConvertAll(a => a.TeamNumber));
                Assert.Equal(new[] { 2 }, SpawnArea.pointsRed.ConvertAll(a => a.TeamNumber));
                Assert.True(CGameManager.Instance.UseTeamSpawns);
                host.Run("click CGameManager.SelectTeam 2");
                Assert.True(CPlayerManager.myPlayer.transform.position.x > 10f);
                Spawn(host);
                host.Run("player-rpc Bob " + MyView + " RPCTakeDamage 9 -1", "wait 0.1");
                Assert.Equal(PlayerState.Dead, CPlayerManager.myPlayer.state);
                host.Run("wait 7");
                Assert.Equal(PlayerState.Live, CPlayerManager.myPlayer.state);
                Assert.True(CPlayerManager.myPlayer.transform.position.x > 10f);
            }
        }

        [Fact]
        public void CaptureTheFlagPickUpCarryAndDeliver()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 5"))
            {
                Join(host, "Bob");
                host.Run("click CGameManager.SelectTeam 1");
                Spawn(host);
                FlagScript red = FlagScript.GetFlag(2);
                WalkTo(host, red.transform.position);
                Assert.True(red.BeingHeld);
                Assert.Equal("Red Tape is shipping!", AlertManager.instance.bottom.text);
                Assert.Equal(0, (int)CPlayerManager.myPlayer.CurrentWeapon);
                WalkTo(host, FlagBase.GetBase(1).transform.position, 2f);
                host.Run("wait 0.5");
                Assert.Equal("Blue Team delivers!", AlertManager.instance.bottom.text);
                Assert.Equal(1, (int)CPlayerManager.myPlayer.Score);
                Assert.True(red.IsInBase);
            }
        }

        [Fact]
        public void CarriedFlagDropsOnDeathAndItsTeamReturnsIt()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 5"))
            {
                int bob = Join(host, "Bob");
                host.Run("click CGameManager.SelectTeam 1");
                Spawn(host);
                FlagScript red = FlagScript.GetFlag(2);
                WalkTo(host, red.transform.position);
                WalkTo(host, Vector3.zero, 2f);
                host.Run(F("player-rpc Bob {0} RPCTakeDamage 9 {1}", MyView, bob), "wait 0.5");
                Assert.False(red.BeingHeld);
                Assert.Equal("Red Tape was lost in transit!", AlertManager.instance.bottom.text);
                Assert.False(red.IsInBase);
                Assert.Equal(0, (int)CPlayerManager.myPlayer.Score);
                host.Run("wait 6", "click CPlayerManager.ChangeTeam", "wait 0.1", "click CGameManager.SelectTeam 2", "action Tab", "wait 3");
                WalkTo(host, red.transform.position);
                host.Run("wait 0.5");
                Assert.Equal("Red Tape was returned to sender!", AlertManager.instance.bottom.text);
                Assert.True(red.IsInBase);
            }
        }
    }
}
