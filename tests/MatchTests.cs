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
        /// <summary>
        /// Invariant culture keeps '.' as the decimal point in command strings whatever the
        /// machine's culture.
        /// </summary>
        static string F(string format, params object[] args) { return string.Format(CultureInfo.InvariantCulture, format, args); }

        /// <summary>The Loader, connected, with a room created on Factory (the first map toggle) after the given
        /// lobby commands (mode, duration...).</summary>
        static TestHost InMatch(params string[] lobby)
        {
            TestHost host = new TestHost();
            // mToggle on the first MapSelectionToggle picks Factory. Lobby commands run afterwards
            // can still change the map or mode.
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
            // Only output after the join is searched, so an earlier player with the same name is
            // not matched. With no match, int.Parse throws.
            int start = host.Output.Length;
            host.Run("player-joins " + name, "wait 0.5");
            return int.Parse(Regex.Match(host.Output.Substring(start), name + "'s client instantiated \\S+ \\(view (\\d+)\\)").Groups[1].Value);
        }

        /// <summary>The bots, held still and silent as targets: the live one nearest to the local player beyond a distance.</summary>
        static CPlayerManager Target(float beyond = 0f)
        {
            // Every bot is frozen and disarmed, not only the one returned. Bots within beyond are
            // skipped, and null comes back when no live bot is left.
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

        /// <summary>
        /// Wraps an angle into -180 to 180, so turns go the short way: 350 gives -10 and -350 gives
        /// 10.
        /// </summary>
        static double Angle(double degrees) { return ((degrees % 360) + 540) % 360 - 180; }

        /// <summary>Turns the camera with the mouse (5 degrees a frame for each unit of axis while alive) until the gun
        /// points at the target, and gives the box time to turn with it.</summary>
        static void AimAt(TestHost host, Vector3 target)
        {
            // Two passes: the first turn moves the gun point, so the second corrects what is left.
            for (int k = 0; k < 2; k++)
            {
                Vector3 dir = target - CPlayerManager.myPlayer.GunSpawnPoint.position;
                Vector3 cam = Camera.main.transform.eulerAngles;
                // Each delta is divided by 5 and held for one frame, so a 90° turn is axis 18 for
                // a frame. The vertical axis runs against the camera's x angle.
                double yaw = Math.Atan2(dir.x, dir.z) * 180 / Math.PI, pitch = -Math.Asin(dir.y / dir.magnitude) * 180 / Math.PI;
                host.Run(F("axis MouseHorizontal {0}", Angle(yaw - cam.y) / 5), F("axis MouseVertical {0}", -Angle(pitch - cam.x) / 5),
                    "frames 1", "axis MouseHorizontal 0", "axis MouseVertical 0", "wait 0.5");
            }
        }

        /// <summary>Faces the point and walks forward until within reach of it (at most the given seconds).</summary>
        static void WalkTo(TestHost host, Vector3 target, float reach = 1f, float seconds = 15f)
        {
            Transform me = CPlayerManager.myPlayer.transform;
            // Runs seconds × 10 steps of 6 frames each. Every tenth step the player stops, re-aims
            // and walks on.
            for (int i = 0; i < seconds * 10; i++)
            {
                Vector3 d = target - me.position;
                // Only the flat distance counts, so a height difference never keeps the walk from
                // ending.
                d.y = 0f;
                if (d.magnitude < reach || CPlayerManager.myPlayer.state != PlayerState.Live) break;
                if (i % 10 == 0)
                {
                    host.Run("axis Vertical 0");
                    // The aim point is at gun height so the turn stays level.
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
                // The local player spawns with its box at y 2.5.
                Assert.Equal(2.5f, me.transform.position.y, 2);
                Assert.DoesNotContain("[Exception]", host.Output);
            }
        }

        [Fact]
        public void MatchRunsOutThenTheMasterReloadsTheNextMap()
        {
            // Slider 1 makes a one-minute match, so the timer reads 0:5x just after spawning.
            using (TestHost host = InMatch("set CxLauncher.matchDurationSlider 1"))
            {
                Join(host, "Bob");
                Spawn(host);
                Assert.StartsWith("0:5", CGameManager.Instance.timerUI.text);
                // At 58 s the time is up and the restart countdown starts. Another 16 s covers the
                // countdown and the reload.
                host.Run("wait 58", "show CGameManager.modeExplainTitleInStats");
                Assert.StartsWith("Time's up! Restarting in 0:1", CGameManager.Instance.timerUI.text);
                Assert.Contains("CGameManager.modeExplainTitleInStats = \"Game over!\"", host.Output);
                Assert.Contains("Calling SendMatchOver", host.Output);
                host.Run("wait 16");
                Assert.Contains("Loaded a new map... Reload", host.Output);
                Assert.Equal("Factory", SceneManager.GetActiveScene().name);
                Assert.Equal("Factory", ReloadManager.lastLevelLoaded);
                Assert.Equal(2, CPlayerManager.playersList.Count);
                // The reloaded map starts a fresh minute and keeps both players.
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
                // One second forward covers more than 5 units. After jumping, the box lands back
                // at y 0.5.
                host.Run("axis Vertical 1", "wait 1", "axis Vertical 0", "wait 0.5");
                Assert.True(me.position.z - start.z > 5f);
                host.Run("action Jump", "wait 0.3");
                Assert.True(me.position.y > 2f);
                host.Run("wait 1");
                Assert.Equal(0.5f, me.position.y, 2);
                // Axis 1 for 18 frames at 5° a frame is 90°, and the box turns with the camera.
                host.Run("axis MouseHorizontal 1", "frames 18", "axis MouseHorizontal 0", "wait 0.5");
                Assert.Equal(90f, Camera.main.transform.eulerAngles.y, 0);
                Assert.Equal(90f, me.eulerAngles.y, 0);
                // ZoomSwitch goes to zoom 0 and hides the player's own box.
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
                // The gun target is a bot more than 4 units away; the knife later takes the
                // nearest bot.
                CPlayerManager bot = Target(4f);
                AimAt(host, bot.transform.position);
                int health = bot.Health;
                // One shot costs one of 5 rounds and takes one health from the bot.
                host.Run("action Fire", "wait 0.5", "show AmmoUI.tmpText");
                Assert.Contains("AmmoUI.tmpText = \"4<size=7>/5</size>\"", host.Output);
                Assert.Equal(health - 1, (int)bot.Health);
                // Half a second into the reload the aim ring is part filled; by 1.1 s the clip is
                // full.
                host.Run("action Reload", "wait 0.5");
                Assert.InRange(AimUI.instance.aimView.fillAmount, 0.3f, 0.7f);
                host.Run("wait 0.6", "show AmmoUI.tmpText");
                Assert.Contains("AmmoUI.tmpText = \"5<size=7>/5</size>\"", host.Output);
                // Switching to the knife hides the ammo text. Stopping 1.3 units away is close
                // enough for the knife to reach.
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
                // One damage from Bob takes health from 3 to 2 and moves the live box off its rest
                // position.
                host.Run(F("player-rpc Bob {0} RPCTakeDamage 1 {1}", MyView, bob), "wait 0.1", "show HealthUI.tmpText");
                Assert.Contains("HealthUI.tmpText = \"Health: 2\"", host.Output);
                Assert.NotEqual(Vector3.zero, CPlayerManager.myPlayer.liveBox.transform.localPosition);
                // Within 6 s, health regenerates back to 3.
                host.Run("wait 6", "show HealthUI.tmpText");
                Assert.Contains("HealthUI.tmpText = \"Health: 3\"", host.Output);
                // Five damage kills. With alerts off, the middle alert stays hidden.
                host.Run("set SROptions.Current.ToggleShowAlerts false", F("player-rpc Bob {0} RPCTakeDamage 5 {1}", MyView, bob), "wait 0.1");
                Assert.Equal(PlayerState.Dead, CPlayerManager.myPlayer.state);
                Assert.Equal(1, (int)CPlayerManager.myPlayer.Deaths);
                Assert.False(AlertManager.instance.middle.gameObject.activeSelf);
                // With alerts back on, one second into death the countdown shows 4. Within 5 more
                // seconds the player respawns at full health.
                host.Run("set SROptions.Current.ToggleShowAlerts true", "wait 1", "show AlertManager.middle");
                Assert.Contains("AlertManager.middle = \"4\"", host.Output);
                host.Run("wait 5");
                Assert.Equal(PlayerState.Live, CPlayerManager.myPlayer.state);
                Assert.Equal(3, (int)CPlayerManager.myPlayer.Health);
                // Three kills give the streak message but no fire; five kills set the player on
                // fire with score 5.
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
                // Holding Tab opens the scoreboard, and it is still up right after release. Esc
                // then closes it and opens the menu.
                host.Run("hold-action Tab", "wait 0.5", "show CGameManager.ScoreListNames", "release-action Tab");
                Assert.Equal(1f, CGameManager.Instance.StatsPanel.alpha);
                Assert.Contains("Bob</color>\"]", host.Output);
                host.Run("wait 0.5", "action Esc", "wait 0.6");
                Assert.Equal(0f, CGameManager.Instance.StatsPanel.alpha);
                Assert.True(CGameManager.Instance.InGameMenu.interactable);
                // A second Esc closes the in-game menu.
                host.Run("action Esc", "wait 0.6");
                Assert.False(CGameManager.Instance.InGameMenu.interactable);
                // Quitting needs the dialog's Yes. Back in the Loader, the player list is empty.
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
                // In team deathmatch a joiner must pick a team first; team 1 is blue.
                Assert.Equal(1f, CGameManager.Instance.PickTeamMenu.alpha);
                host.Run("click CGameManager.SelectTeam 1");
                Assert.Equal(0f, CGameManager.Instance.PickTeamMenu.alpha);
                Assert.Equal(1, (byte)CPlayerManager.myPlayer.Team);
                Spawn(host);
                host.Run(F("player-rpc Bob {0} KillMessage {1}", MyView, bob), "show CGameManager.ScoreListNames");
                Assert.Equal(1, CPlayerManager.BlueTeamScore);
                Assert.Equal(0, CPlayerManager.RedTeamScore);
                Assert.Contains("[ TEAM BLUE ]</color>\n<size=16><color=#00FFFFFF>", host.Output.Replace("\r", ""));

                // With Bob on the shooter's team the shot leaves lastHitBy at -1. Moving him to
                // team 2 lets the shot land.
                host.Run("set CPlayerManager.playersList.1.Team 1", "set CPlayerManager.playersList.1.state Live");
                CPlayerManager other = CPlayerManager.playersList[1];
                // Placing him 5 units straight ahead keeps the aim short.
                other.transform.position = CPlayerManager.myPlayer.transform.position + CPlayerManager.myPlayer.transform.forward * 5f;
                AimAt(host, other.transform.position);
                host.Run("action Fire", "wait 1");
                Assert.Equal(-1, other.lastHitBy);
                host.Run("set CPlayerManager.playersList.1.Team 2", "action Fire", "wait 0.5");
                Assert.Equal(MyView, other.lastHitBy);
            }
        }

        [Fact]
        public void TeamSpawnAreasReachTheirTeamsAndCaptureTheFlagSpawnsThere()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 5"))
            {
                Join(host, "Bob");
                // Mode 5 has one blue spawn area for team 1 and one red spawn area for team 2.
                Assert.Equal(new[] { 1 }, SpawnArea.pointsBlue.ConvertAll(a => a.TeamNumber));
                Assert.Equal(new[] { 2 }, SpawnArea.pointsRed.ConvertAll(a => a.TeamNumber));
                Assert.True(CGameManager.Instance.UseTeamSpawns);
                host.Run("click CGameManager.SelectTeam 2");
                // Team 2 spawns past x 10, and respawns there after a death with no killer (-1).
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
                // Flag 2 is red. A blue player picks it up by walking into it and holds weapon 0
                // while carrying it.
                FlagScript red = FlagScript.GetFlag(2);
                WalkTo(host, red.transform.position);
                Assert.True(red.BeingHeld);
                Assert.Equal("Red Tape is shipping!", AlertManager.instance.bottom.text);
                Assert.Equal(0, (int)CPlayerManager.myPlayer.CurrentWeapon);
                // Reaching the blue base scores 1 and sends the red flag home.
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
                // A death away from base drops the flag where it fell, with no score.
                WalkTo(host, Vector3.zero, 2f);
                host.Run(F("player-rpc Bob {0} RPCTakeDamage 9 {1}", MyView, bob), "wait 0.5");
                Assert.False(red.BeingHeld);
                Assert.Equal("Red Tape was lost in transit!", AlertManager.instance.bottom.text);
                Assert.False(red.IsInBase);
                Assert.Equal(0, (int)CPlayerManager.myPlayer.Score);
                // After switching to red, touching the dropped red flag returns it.
                host.Run("wait 6", "click CPlayerManager.ChangeTeam", "wait 0.1", "click CGameManager.SelectTeam 2", "action Tab", "wait 3");
                WalkTo(host, red.transform.position);
                host.Run("wait 0.5");
                Assert.Equal("Red Tape was returned to sender!", AlertManager.instance.bottom.text);
                Assert.True(red.IsInBase);
            }
        }

        [Fact]
        public void KingOfTheBoxesScoresTheSoleOccupantAndMovesEveryMinute()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 3"))
            {
                Join(host, "Bob");
                // shown is taken before spawning, so the wait below ends 60.5 s after it, just
                // past the minute when the sphere moves.
                float shown = Time.time;
                Spawn(host);
                Transform sphere = CGameManager.Instance.kingOfBoxSphere.transform;
                Assert.True(sphere.gameObject.activeSelf);
                Assert.Contains(KingOfBoxPossiblePoint.points, p => p.transform.position == sphere.position);
                // Standing alone in the sphere scores 1 within 4 s. Standing 12 units out, on the
                // side away from x 5, scores nothing.
                WalkTo(host, sphere.position, 2f);
                int score = CPlayerManager.myPlayer.Score;
                host.Run("wait 4");
                Assert.Equal(score + 1, (int)CPlayerManager.myPlayer.Score);
                WalkTo(host, sphere.position + (sphere.position.x > 5f ? Vector3.left : Vector3.right) * 12f, 1f);
                score = CPlayerManager.myPlayer.Score;
                host.Run("wait 4");
                Assert.Equal(score, (int)CPlayerManager.myPlayer.Score);
                host.Run(F("wait {0}", shown + 60.5f - Time.time));
                // Just past the minute the sphere is still growing back; 2 s later it is back at
                // scale 15.
                Assert.True(sphere.localScale.x < 15f);
                host.Run("wait 2");
                Assert.Equal(15f, sphere.localScale.x, 2);
            }
        }

        [Fact]
        public void JuggerboxFirePassesToTheKiller()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 2"))
            {
                int bob = Join(host, "Bob");
                // Eleven seconds with nobody spawned must pass without an ArgumentOutOfRange in
                // the log.
                host.Run("wait 11");
                Assert.DoesNotContain("ArgumentOutOfRange", host.Output);
                Spawn(host);
                host.Run("wait 8");
                // Eight seconds after spawning, the local player is the Juggerbox with max health
                // 5.
                Assert.True(CPlayerManager.myPlayer.IsOnFire);
                Assert.Equal("You're the Juggerbox!", AlertManager.instance.top.text);
                Assert.Equal(5, (int)CPlayerManager.myPlayer.MaxHealth);
                // Bob's kill moves the fire to him.
                host.Run(F("player-rpc Bob {0} RPCTakeDamage 5 {1}", MyView, bob), "wait 0.1");
                Assert.Equal(PlayerState.Dead, CPlayerManager.myPlayer.state);
                Assert.False(CPlayerManager.myPlayer.IsOnFire);
                Assert.True(CPlayerManager.playersList.Find(p => p.photonView.viewID == bob).IsOnFire);
                Assert.Contains("Bob</color> is now the Juggerbox!", AlertManager.instance.top.text);
            }
        }

        [Fact]
        public void OneShotKillsWithOneBulletAndAKillReloads()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 1"))
            {
                int bob = Join(host, "Bob");
                Spawn(host);
                // One-shot mode gives max health 1 and a one-round clip, and the clip stays empty
                // 3 s after firing.
                Assert.Equal(1, (int)CPlayerManager.myPlayer.MaxHealth);
                Assert.Equal("1<size=7>/1</size>", AmmoUI.instance.tmpText.text);
                host.Run("action Fire", "wait 3");
                Assert.Equal("<color=red>0</color><size=7>/1</size>", AmmoUI.instance.tmpText.text);
                // A kill refills the clip, and one damage kills.
                host.Run(F("player-rpc Bob {0} KillMessage {1}", MyView, bob), "wait 0.1");
                Assert.Equal("1<size=7>/1</size>", AmmoUI.instance.tmpText.text);
                host.Run(F("player-rpc Bob {0} RPCTakeDamage 1 {1}", MyView, bob), "wait 0.1");
                Assert.Equal(PlayerState.Dead, CPlayerManager.myPlayer.state);
            }
        }

        [Fact]
        public void BotsPlayAloneWithThePlayerAndGoWhenAnotherJoins()
        {
            using (TestHost host = new TestHost())
            {
                // Alone in a new room there is one BoxBot half a second in. By 2 s it is gone and
                // three EnemyAI play.
                host.Run("wait 5", "toggle MapSelectionToggle.mToggle on", "click CxLauncher.DoCreateRoom", "wait 0.5");
                Assert.Single(BoxBot.bots);
                host.Run("wait 1.5");
                Assert.Empty(BoxBot.bots);
                Assert.Equal(3, EnemyAI.enemyAIList.Count);
                Spawn(host);
                Transform me = CPlayerManager.myPlayer.transform;
                // Strafe back and forth, five steps each way, until some bot targets the player,
                // for at most 30 steps.
                for (int i = 0; i < 30 && !EnemyAI.enemyAIList.Exists(ai => ai.target == me); i++)
                    host.Run("axis Horizontal " + (i % 10 < 5 ? 1 : -1), "wait 0.1");
                host.Run("axis Horizontal 0");
                Assert.Contains(EnemyAI.enemyAIList, ai => ai.CurrentlyInView.Contains(me) && ai.target == me);
                // Firing is decided every 3 seconds, not rolled again every frame.
                CPlayerManager hunter = EnemyAI.enemyAIList.Find(ai => ai.target == me).GetComponent<CPlayerManager>();
                int toggles = 0;
                for (int i = 0; i < 120; i++)
                {
                    bool firing = hunter.IsFiring;
                    host.Frames(1);
                    if (hunter.IsFiring != firing) toggles++;
                }
                Assert.InRange(toggles, 0, 3);
                // The bots get up to 30 s to kill the player.
                for (int i = 0; i < 150 && CPlayerManager.myPlayer.state == PlayerState.Live; i++) host.Run("wait 0.2");
                Assert.Equal(PlayerState.Dead, CPlayerManager.myPlayer.state);
                CPlayerManager local = CPlayerManager.myPlayer;
                host.Run("wait 10");
                Assert.Contains("Wandering!", host.Output);
                Assert.Contains("Respawning enemy AI", host.Output);
                // The respawned player is the same object. Meanwhile the bots wander and respawn.
                Assert.Same(local, CPlayerManager.myPlayer);
                // A real player joining removes every bot.
                host.Run("player-joins Bob", "wait 0.5");
                Assert.Empty(EnemyAI.enemyAIList);
                Assert.Equal(2, CPlayerManager.playersList.Count);
            }
        }

        [Fact]
        public void FactoryPropsCratesVariantsAndTheGate()
        {
            using (TestHost host = InMatch())
            {
                Join(host, "Bob");
                Spawn(host);
                Assert.True(TVScreenController.TVScreens[0].screen[0].activeSelf);
                Assert.True(DisableLightIfLow.lightsToDisable[0].light.enabled);
                // The muzzle flash shows for at least two frames and is gone by 0.3 s.
                host.Run("action Fire", "frames 2");
                Transform flash = CPlayerManager.myPlayer.muzzleFlashPoint.GetChild(0);
                Assert.True(flash.gameObject.activeSelf);
                host.Run("wait 0.3");
                Assert.False(flash.gameObject.activeSelf);
                BoxRandomizer crates = BoxRandomizer.randomizers[0];
                // The room property box<ID> picks which crate option is active, and only that
                // option is.
                int option = (int)PhotonNetwork.room.customProperties["box" + crates.ID];
                Assert.Equal(new[] { option == 0, option == 1 }, Array.ConvertAll(crates.Options, o => o.activeSelf));
                ProximityGate gate = UnityEngine.Object.FindObjectOfType<ProximityGate>();
                // Within 1.5 units the gate opens and reaches OpenY within a second. About 5 s
                // after the player walks away, it closes.
                WalkTo(host, gate.transform.position, 1.5f);
                Assert.True(gate.Open);
                host.Run("wait 1");
                Assert.Equal(gate.OpenY, gate.GateObject.position.y, 2);
                WalkTo(host, Vector3.zero, 2f);
                host.Run("wait 5");
                Assert.False(gate.Open);
                host.Run("wait 6");
                // Exactly one falling box appears within 11 s of walking back, and it lands at y
                // 0.5.
                EnvFallingBox crate = Assert.Single(EnvFallingBox.dynBoxes);
                host.Run("wait 4");
                Assert.Equal(0.5f, crate.transform.position.y, 1);
            }
        }

        [Fact]
        public void JoinersTakeTheMastersCrateVariantsAndAskForTheMastersLevel()
        {
            using (TestHost host = new TestHost())
            {
                // No name is typed, so the dialog's Yes goes on as a guest. Other carries box1=1,
                // so the joiner shows crate option 1, the master's choice.
                host.Run("wait 5", "room Other scene=Factory box1=1 version=1.7.1cx password= maps=Factory",
                    "room Arena scene=CustomLevel version=1.7.1cx password=secret maps=Arena.json", "click CxLauncher.Connect", "click DialogManager.Yes", "wait 3");
                Assert.Equal("Factory", SceneManager.GetActiveScene().name);
                Assert.False(PhotonNetwork.isMasterClient);
                Assert.Contains("Player1's client instantiated BoxPlayer", host.Output);
                // A joiner is not master and spawns no bots.
                Assert.Empty(EnemyAI.enemyAIList);
                Assert.Equal(new[] { false, true }, Array.ConvertAll(BoxRandomizer.randomizers[0].Options, o => o.activeSelf));
                // Joining a custom-level room loads CustomLevel and asks the master for the level.
                // The answer builds its objects, here one with uid 2.
                host.Run("click CGameManager.LeaveRoom", "wait 3", "click CxLauncher.ReallyConnect Arena", "wait 3");
                Assert.Equal("CustomLevel", SceneManager.GetActiveScene().name);
                Assert.Contains("RPC SendRequestForMap sent to the master client", host.Output);
                host.Run(F("player-rpc Player1 {0} ReceiveNewMap {1}", MyView, "{\"name\":\"Arena\",\"img\":\"\",\"sky\":0,\"map\":[{\"uid\":2,\"x\":\"3\",\"y\":\"0.5\",\"z\":\"3\",\"sx\":\"1\",\"sy\":\"1\",\"sz\":\"1\"}]}"));
                Assert.Equal(new[] { 2 }, EditableObject.editableObjects.ConvertAll(e => (int)e.uniqueID));
            }
        }

        [Fact]
        public void CemeteryGraveKillsAndTheGhostFloats()
        {
            // Turning off the first toggle and turning on map 1 makes Cemetery the only map.
            using (TestHost host = InMatch("toggle MapSelectionToggle.mToggle off", "toggle CxLauncher.possibleMaps.1.toggle on"))
            {
                Assert.Equal("Cemetery", SceneManager.GetActiveScene().name);
                Join(host, "Bob");
                Spawn(host);
                Transform ghost = UnityEngine.Object.FindObjectOfType<AnimateBasedOnServerTime>().transform;
                // The ghost moves on the server clock, so it has risen by the time the walk to the
                // grave ends.
                float y = ghost.position.y;
                WalkTo(host, UnityEngine.Object.FindObjectOfType<KillOnTouch>().transform.position, 1f);
                Assert.Equal(PlayerState.Dead, CPlayerManager.myPlayer.state);
                Assert.True(ghost.position.y > y);
            }
        }

        /// <summary>Opens the chat with Enter, types the line and sends it with Enter.</summary>
        static void Say(TestHost host, string line) { host.Run("action Enter", "type CChat.ChatInput " + line, "action Enter", "frames 1"); }

        static string Chat { get { return CChat.instance.actualChat.text; } }

        [Fact]
        public void ChatTeamChatBadWordsAndTheSpamLimit()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 4"))
            {
                int bob = Join(host, "Bob");
                host.Run("click CGameManager.SelectTeam 1");
                Spawn(host);
                // Enter opens typing, and a second Enter sends the line and closes it.
                host.Run("action Enter");
                Assert.True(CChat.TypingChat);
                host.Run("type CChat.ChatInput hello there", "action Enter");
                Assert.False(CChat.TypingChat);
                Assert.EndsWith("</color>: hello there", Chat);
                // /t sends to the team only, and the line is tagged [TEAM].
                Say(host, "/t blue only");
                Assert.Contains("[TEAM] </color>", Chat);
                Assert.EndsWith(": blue only", Chat);
                // A /t line from Bob is not shown to this team-1 player.
                host.Run(F("player-rpc Bob {0} ReceiveChatMessage \"/t red only\" {0}", bob));
                Assert.DoesNotContain("red only", Chat);
                // A sender id with no player, 4242, still shows, labelled by its number.
                host.Run(F("player-rpc Bob {0} ReceiveChatMessage \"sent before leaving\" 4242", bob));
                Assert.EndsWith("4242: sent before leaving", Chat);
                // Listed words are masked.
                Say(host, "fuck this");
                Assert.EndsWith(": #@#! this", Chat);
                // Five lines within a few frames trip the limit. The silence outlasts 2 s and is
                // over within 7.5 s.
                Say(host, "one more");
                Say(host, "and one more");
                Assert.EndsWith("You are sending messages too fast.</color><color=#ffeb04> ></color>", Chat);
                host.Run("wait 2");
                Say(host, "still silenced");
                Assert.DoesNotContain("still silenced", Chat);
                host.Run("wait 5.5");
                Say(host, "back again");
                Assert.EndsWith(": back again", Chat);
            }
        }

        [Fact]
        public void ChatCommands()
        {
            using (TestHost host = InMatch())
            {
                Join(host, "Bob");
                Spawn(host);
                // /help lists commands with their parameter types; /help with a name shows that
                // command's description.
                Say(host, "/help");
                Assert.Contains("</color>sensitivity <i><Single></i> amount <color", Chat);
                Say(host, "/help nick");
                Assert.Contains("<i>Set a new nickname</i>", Chat);
                Say(host, "/foo");
                Assert.Contains("Command <b>'foo'</b> was not found!", Chat);
                Say(host, "/nick");
                Assert.Contains("Incorrect amount of parameters!", Chat);
                Say(host, "/nick ThisNameIsMuchTooLong");
                Assert.Contains("Nicknames need to have between 1 and 16 characters", Chat);
                // /set is refused unless the room is customized.
                Say(host, "/set gravity 10");
                Assert.Contains("This room doesn't support customization", Chat);
                // The sensitivity command applies the value and saves it.
                Say(host, "/sensitivity 30");
                Assert.Equal(30f, CameraManager.sensitivity);
                Assert.Equal(30f, SaveManager.GetFloat("Sensitivity", 0f));
                // A frozen timer stays at 300 s, the five-minute default.
                Say(host, "/toggletimer");
                Assert.True(CGameManager.freezeTime);
                host.Run("wait 3");
                Assert.InRange(CGameManager.RemainingSeconds, 299f, 300f);
                Say(host, "/debug");
                host.Run("wait 0.1");
                Assert.Contains("Grounded", CGameManager.Instance.debugText.text);
                // /rotatemap loads the next map within a second; with one map that is Factory
                // again.
                Say(host, "/rotatemap");
                host.Run("wait 1");
                Assert.Contains("Loaded a new map... Factory", host.Output);
                // After the reload, the description is the last chat line, and the line two above
                // holds none of it.
                Say(host, "/help nick");
                string[] lines = Chat.Split('\n');
                Assert.StartsWith("<i>Set a new nickname</i>", lines[lines.Length - 1]);
                Assert.DoesNotContain("Set a new nickname", lines[lines.Length - 3]);
                Say(host, "/quit");
                host.Run("wait 3");
                Assert.Equal("Loader", SceneManager.GetActiveScene().name);
                // The timer this client froze as master does not freeze another player's room.
                host.Run("room Other version=1.7.1cx scene=Factory", "wait 2.5", "click ServerListing.JoinRoom", "wait 3");
                float remaining = CGameManager.RemainingSeconds;
                host.Run("wait 3");
                Assert.InRange(CGameManager.RemainingSeconds, remaining - 3.5f, remaining - 2.5f);
            }
        }

        [Fact]
        public void NickOutlastsARestart()
        {
            string data;
            using (TestHost host = InMatch())
            {
                Say(host, "/nick Boxy");
                Assert.Equal("Boxy", PhotonNetwork.playerName);
                // The data folder is moved aside before the host is disposed. It then replaces any
                // folder already at the new host's data path.
                data = host.DataDir + "-kept";
                System.IO.Directory.Move(host.DataDir, data);
            }
            using (TestHost host = new TestHost(null))
            {
                if (System.IO.Directory.Exists(host.DataDir)) System.IO.Directory.Delete(host.DataDir, true);
                System.IO.Directory.Move(data, host.DataDir);
                // The Loader is loaded only after the kept data is in place, so it reads the saved
                // name.
                host.Run("scene Loader", "wait 1");
                Assert.Equal("Boxy", PhotonNetwork.playerName);
                Assert.Equal("Boxy", PlayerNameInputField.instance._inputField.text);
            }
        }

        [Fact]
        public void KillsAndTheMatchEndReportToGameSparksAndTheLevelFollows()
        {
            using (TestHost host = InMatch("set CxLauncher.matchDurationSlider 1"))
            {
                string account = System.IO.Path.Combine(host.DataDir, "GameSparks", "account.txt");
                // Currency3=1, appended before the kill, gives the <sprite=3> alert. The events
                // file records the kill first.
                System.IO.File.AppendAllText(account, "Currency3=1\n");
                int bob = Join(host, "Bob");
                Spawn(host);
                host.Run(F("player-rpc Bob {0} KillMessage {1}", MyView, bob), "wait 0.2");
                string events = System.IO.Path.Combine(host.DataDir, "GameSparks", "events.txt");
                Assert.Equal("killed", System.IO.File.ReadAllLines(events)[0]);
                Assert.Equal("<sprite=3> obtained", AlertManager.instance.bottom.text);
                // Currency1=150 is the experience handed out at the end of the match: level 2,
                // shown as 150/225.
                System.IO.File.AppendAllText(account, "Currency1=150\n");
                // Two seconds past the timer the match has ended, and EndMatch is the second
                // event.
                host.Run(F("wait {0}", CGameManager.RemainingSeconds + 2f));
                Assert.Equal("EndMatch kills=1 deaths=0 placement=0 score=0 win=1", System.IO.File.ReadAllLines(events)[1]);
                Assert.StartsWith("Gained <color=#00ff00>150</color>", CGameManager.Instance.modeExplainDescriptionInStats.text);
                Assert.Equal(150L, (long)ExpManager.currentExp);
                Assert.Equal(2, ExpManager.currentExp.GetLevel());
                Assert.Equal("2", CGameManager.Instance.statsLevelSlider.levelText.text);
                Assert.Equal("150/225", CGameManager.Instance.statsLevelSlider.expText.text);
            }
        }

        [Fact]
        public void MasterCustomizesTheRoomForEveryone()
        {
            using (TestHost host = InMatch("set CxLauncher.GameModeDropdown 6"))
            {
                int bob = Join(host, "Bob");
                Spawn(host);
                CPlayerManager other = CPlayerManager.playersList.Find(p => p.photonView.viewID == bob);
                // Before /customize, playerspeed 12 reaches only this player; Bob stays at 7.
                Say(host, "/set playerspeed 12");
                host.Run("wait 1.1");
                Assert.Equal(12f, (float)CPlayerManager.myPlayer.vel);
                Assert.Equal(7f, (float)other.vel);
                Say(host, "/customize");
                Assert.Contains("Customization on!", Chat);
                // After /customize, values go to everyone. Gravity 5000 is held to 1000, and an
                // unknown name is reported.
                Say(host, "/set gravity 5000");
                Say(host, "/set luck 3");
                Assert.Contains("Could not find variable luck", Chat);
                // Settings reach the other player within about a second.
                host.Run("wait 1.1");
                Assert.Equal(12f, (float)other.vel);
                Assert.Equal(1000f, (float)other.gravity);
                Assert.Contains("PlayerSpeed </color>: 12", CGameManager.Instance.cheatingText.text);
            }
        }

        [Fact]
        public void CustomLevelGoesToAJoiningPlayer()
        {
            using (TestHost host = new TestHost())
            {
                // The level folder goes under DataDir/Resources/Levels, and the launcher lists the
                // level by its file name.
                string folder = System.IO.Path.Combine(host.DataDir, "Resources", "Levels", "Arena");
                System.IO.Directory.CreateDirectory(folder);
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "Arena.json"), "{\"name\":\"Arena\",\"img\":\"\",\"sky\":0,\"map\":["
                    + "{\"uid\":23,\"x\":\"0\",\"y\":\"-0.5\",\"z\":\"0\",\"rx\":\"0\",\"ry\":\"0\",\"rz\":\"0\",\"sx\":\"30\",\"sy\":\"1\",\"sz\":\"30\"}]}");
                host.Run("wait 5");
                Array.Find(UnityEngine.Object.FindObjectsOfType<MapSelectionToggle>(), t => t.name == "Arena.json").mToggle.isOn = true;
                host.Run("click CxLauncher.DoCreateRoom", "wait 2");
                Assert.Equal("CustomLevel", SceneManager.GetActiveScene().name);
                Assert.Contains("Found file: ", host.Output);
                Assert.Single(EditableObject.editableObjects);
                int bob = Join(host, "Bob");
                // Bob asks for the map, and the master sends the level json back to him.
                host.Run(F("player-rpc Bob {0} SendRequestForMap {0}", bob));
                Assert.Contains("Sending custom map", host.Output);
                Assert.Contains("RPC ReceiveNewMap sent to Bob", host.Output);
                Assert.Contains("\"name\":\"Arena\"", LevelSerializer.currentMapJson);
            }
        }

        [Fact]
        public void SpectatorCameraFliesFreeAndBackToPlay()
        {
            using (TestHost host = InMatch())
            {
                Join(host, "Bob");
                Spawn(host);
                // /spectate unspawns the player and hides the game canvas. The camera then flies
                // while the box stays put.
                Say(host, "/spectate");
                Assert.True(CPlayerManager.myPlayer.Spectating);
                Assert.Equal(PlayerState.Unspawned, CPlayerManager.myPlayer.state);
                Assert.False(CGameManager.Instance.mCanvas.enabled);
                Vector3 box = CPlayerManager.myPlayer.transform.position, cam = Camera.main.transform.position;
                host.Run("axis Vertical 1", "wait 1", "axis Vertical 0");
                Assert.True(Camera.main.transform.position.z - cam.z > 5f);
                Assert.Equal(box, CPlayerManager.myPlayer.transform.position);
                // Dragging 300 px to the right with Mouse0 held turns the camera.
                host.Run("mouse 960 540", "hold Mouse0", "frames 1", "mouse 1260 540", "wait 0.5", "release Mouse0");
                Assert.NotEqual(0f, Camera.main.transform.eulerAngles.y, 1);
                // A spectator is not respawned, even after 12 s. /spectate again, then Fire,
                // spawns the player.
                host.Run("wait 12");
                Assert.Equal(PlayerState.Unspawned, CPlayerManager.myPlayer.state);
                Say(host, "/spectate");
                Assert.False(CPlayerManager.myPlayer.Spectating);
                Assert.True(CGameManager.Instance.mCanvas.enabled);
                host.Run("action Fire", "wait 0.5");
                Assert.Equal(PlayerState.Live, CPlayerManager.myPlayer.state);
            }
        }
    }
}
