using System.IO;
using UnityEngine;
using WhatTheBox;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        /// <summary>The host on the Loader scene, connected to the lobby, with a player's name typed in.</summary>
        static TestHost Lobby(params string[] commands)
        {
            TestHost host = new TestHost();
            // Five seconds lets the Loader reach the lobby first. The typed name makes this player
            // a non-guest, so quick play skips the guest-name dialog.
            host.Run("wait 5", "type PlayerNameInputField._inputField Bob");
            return host.Run(commands);
        }

        /// <summary>
        /// Reads a property of the room this client is in; PhotonNetwork.room must be set or this
        /// throws.
        /// </summary>
        static object Room(string key) { return PhotonNetwork.room.customProperties[key]; }

        [Fact]
        public void LoaderConnectsThroughTheNameServerToTheRegionMaster()
        {
            using (TestHost host = new TestHost())
            {
                // Five seconds covers the name server step and the region connection; with no
                // region chosen, the log names us.
                host.Run("wait 5");
                Assert.Contains("Region:us", host.Output);
                Assert.Equal(ClientState.JoinedLobby, PhotonNetwork.connectionStateDetailed);
                Assert.Contains("Connected", CxLauncher.instance.masterConnectionFeedback.text);
            }
        }

        [Fact]
        public void L1_ARegionToggleOrTheDropdownReconnectsToThatRegion()
        {
            // Toggle 7 picks eu and dropdown entry 4 picks asia. Each change reconnects within
            // three seconds.
            using (TestHost host = Lobby("toggle CxLauncher.serverToggles.7 on", "wait 3"))
            {
                Assert.Contains("Connecting to mastersever #7", host.Output);
                // Turning one region on turns every other one off, so exactly one of the eight
                // toggles stays on.
                Assert.Equal(new[] { false, false, false, false, false, false, false, true }, System.Array.ConvertAll(CxLauncher.instance.serverToggles, t => t.isOn));
                Assert.Contains("Region:eu", host.Output);
                Assert.Equal("Status: Cardboard Connected <color=#00ffff>eu</color>", CxLauncher.instance.masterConnectionFeedback.text);
                host.Run("set CxLauncher.masterServerDropdown 4", "wait 3");
                Assert.Contains("Status: Cardboard Connected <color=#00ffff>asia</color>", CxLauncher.instance.masterConnectionFeedback.text);
                Assert.Equal(ClientState.JoinedLobby, PhotonNetwork.connectionStateDetailed);
                // Quick play just before the launcher's 14 s reconnect check: the room is made, in that region.
                int from = host.Output.Length;
                host.Run("wait 10.9", "click CxLauncher.Connect", "frames 30");
                Assert.NotNull(PhotonNetwork.room);
                Assert.DoesNotContain("mastersever", host.Output.Substring(from));
            }
        }

        [Fact]
        public void L1_CancelConnectionWhileTheRoomIsMadeLeavesItAndGivesThePanelBack()
        {
            // Four frames in, the room is still being made, so the cancel lands in the middle of
            // creation.
            using (TestHost host = Lobby("click CxLauncher.Connect", "frames 4"))
            {
                Assert.Equal("\nCreating room...", CxLauncher.instance.feedbackText.text);
                Assert.False(CxLauncher.instance.controlPanel.activeSelf);
                // Cancelling must leave the room and return to the lobby, not just drop the
                // connection.
                host.Run("click CxLauncher.CancelConnection", "wait 1");
                Assert.Null(PhotonNetwork.room);
                Assert.Equal(ClientState.JoinedLobby, PhotonNetwork.connectionStateDetailed);
                Assert.True(CxLauncher.instance.controlPanel.activeSelf);
                Assert.False(CxLauncher.instance.CancelConnectionButton.activeSelf);
            }
        }

        [Fact]
        public void L2_TheRoomListShowsRoomsOfThisVersionAndHidesPasswordRoomsWhenAsked()
        {
            // The show command runs before any room arrives, so the output holds the empty-list
            // text. The 2.5 s lets the list refresh pick up the rooms.
            using (TestHost host = Lobby("show CxLauncher.noRoomsAvailable", "room Other version=1.7.1cx gamemode=2 duration=600",
                       "room Old version=1.6", "room Locked version=1.7.1cx password=abc", "wait 2.5"))
            {
                Assert.Contains("No games available", host.Output);
                // Old is left out for its version 1.6. Locked stays listed, marked with the lock
                // image.
                Assert.Equal(new[] { "Other", "Locked" }, CxLauncher.instance.rooms.ConvertAll(r => r.name));
                ServerListing other = CxLauncher.instance.rooms[0];
                // gamemode 2 shows as One Bullet and duration 600 s as 10 min. A room given no max
                // shows 1/10.
                Assert.Equal("One Bullet", other.roomMode.text);
                Assert.Equal("10 min", other.matchDurationAmount.text);
                Assert.Equal("1/10", other.roomPlayerAmount.text);
                Assert.True(CxLauncher.instance.rooms[1].lockedRoomImage.enabled);
                Assert.False(CxLauncher.instance.noRoomsAvailable.gameObject.activeSelf);
                host.Run("toggle CxLauncher.hideShowPasswordRooms off", "wait 2");
                // Hidden rows stay in rooms and are only deactivated, so indexes into the list do
                // not shift.
                Assert.False(CxLauncher.instance.rooms[1].gameObject.activeSelf);
                Assert.True(other.gameObject.activeSelf);
            }
        }

        [Fact]
        public void L2_OnlyHiddenRoomsOrNoneShowNoGamesAndARoomBackInTheListShowsAgain()
        {
            // With password rooms hidden, a list holding only a locked room counts as empty.
            using (TestHost host = Lobby("toggle CxLauncher.hideShowPasswordRooms off", "room Locked version=1.7.1cx password=abc", "wait 2.5"))
            {
                Assert.True(CxLauncher.instance.noRoomsAvailable.gameObject.activeSelf);
                Assert.Contains("No games available", CxLauncher.instance.noRoomsAvailable.text);
                // Out of the lobby a while (a room made, then cancelled), the list is empty; back in it, the room shows again.
                host.Run("room Other version=1.7.1cx", "wait 2", "click CxLauncher.DoCreateRoom", "wait 2.5", "click CxLauncher.CancelConnection", "wait 3");
                ServerListing row = CxLauncher.instance.rooms.Find(r => r.name == "Other");
                Assert.True(row.gameObject.activeSelf);
                Assert.False(CxLauncher.instance.noRoomsAvailable.gameObject.activeSelf);
            }
        }

        [Fact]
        public void L3_CreateRoomKeepsTheChoicesInTheRoomAndLoadsTheChosenMap()
        {
            // Dropdown 4 is team deathmatch, map toggle 1 is Cemetery, and slider 8 gives 8 × 60 =
            // 480 s.
            using (TestHost host = Lobby("click CxLauncher.ShowCreateRoomMenu", "set CxLauncher.GameModeDropdown 4", "toggle CxLauncher.possibleMaps.1.toggle on",
                       "type CxLauncher.roomNameField My room", "set CxLauncher.maxPlayersSlider 6", "set CxLauncher.matchDurationSlider 8",
                       "toggle CxLauncher.penaltiesRoom on", "toggle CxLauncher.useCreatePassword on", "type CxLauncher.passwordCreationInputField secret",
                       "click CxLauncher.DoCreateRoom", "wait 1"))
            {
                Assert.Equal(1f, CxLauncher.instance.CreateRoomMenu.alpha);
                Assert.Equal("My room", PhotonNetwork.room.name);
                Assert.Equal(6, PhotonNetwork.room.maxPlayers);
                Assert.Equal(GameMode.TeamDeathMatch, Room("gamemode"));
                Assert.Equal(480, Room("duration"));
                Assert.Equal(true, Room("penalties"));
                // Mode 4 leaves customized false; dropdown entry 6 sets it, as the next test
                // shows.
                Assert.Equal(false, Room("customized"));
                Assert.Equal("Cemetery", Room("maps"));
                // Lobby clients get the password only as a salted hash.
                Assert.DoesNotContain("secret", (string)Room("password"));
                // Hashing the right password with the stored value as second argument gives the
                // stored value back.
                Assert.Equal(Room("password"), CxLauncher.PasswordHash("secret", (string)Room("password")));
                Assert.Equal("1.7.1cx", Room("version"));
                Assert.Equal("Cemetery", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                // What CGameManager reads when the map starts.
                Assert.Equal(GameMode.TeamDeathMatch, (GameMode)CustomPropertyHelper.GetCustomProperty("gamemode", 1));
                // The fallbacks, mode 1 and 300 s, apply only when the property is missing; here
                // the room set both.
                Assert.Equal(480, CustomPropertyHelper.GetCustomProperty("duration", 5 * 60));
                Assert.Equal(new[] { "Cemetery" }, CGameManager.mapList);
            }
        }

        [Fact]
        public void L3_TheModeHidesMapsNotMadeForItAndWithNoMapChosenAllItsMapsArePlayed()
        {
            // Map 1 is toggled on before the mode changes. Mode 5 hides it and drops it from
            // mapsString, so a hidden map is not sent even while still toggled.
            using (TestHost host = Lobby("toggle CxLauncher.possibleMaps.1.toggle on", "set CxLauncher.GameModeDropdown 5"))
            {
                Assert.False(CxLauncher.instance.possibleMaps[1].toggle.gameObject.activeSelf);
                Assert.True(CxLauncher.instance.possibleMaps[0].toggle.gameObject.activeSelf);
                Assert.Equal("Factory", CxLauncher.instance.mapsString());
                host.Run("set CxLauncher.GameModeDropdown 0", "toggle CxLauncher.possibleMaps.1.toggle off");
                // With no map chosen, every map the mode allows is joined with '%'.
                Assert.Equal("Factory%Cemetery", CxLauncher.instance.mapsString());
                // Entry 6 creates a customized room that plays as Deathmatch.
                host.Run("set CxLauncher.GameModeDropdown 6", "click CxLauncher.DoCreateRoom", "wait 1");
                Assert.Equal(true, Room("customized"));
                Assert.Equal(GameMode.Deathmatch, Room("gamemode"));
            }
        }

        [Fact]
        public void L4_QuickPlayAsAGuestAsksFirstThenMakesARoomWhenNoneMatches()
        {
            using (TestHost host = new TestHost())
            {
                // No name is typed, so this player is a guest. Neither room matches: Locked has a
                // password and Old is version 1.6.
                host.Run("wait 5", "room Locked version=1.7.1cx password=abc", "room Old version=1.6 password=", "click CxLauncher.Connect");
                Assert.Equal("Guest name", DialogManager.instance.titleText.text);
                Assert.Null(PhotonNetwork.room);
                // The random join must fail before a room is made. The new room is named after the
                // player and has an empty password.
                host.Run("click DialogManager.Yes", "wait 1");
                Assert.Contains("OnPhotonRandomJoinFailed() was called", host.Output);
                Assert.StartsWith(PhotonNetwork.playerName + "'s room ", PhotonNetwork.room.name);
                Assert.Equal("", Room("password"));
                Assert.Equal("1.7.1cx", Room("version"));
                Assert.Equal("\n<color=#00FF00FF>Entering room with </color>1 Player(s)", CxLauncher.instance.feedbackText.text);
            }
        }

        [Fact]
        public void L4_QuickPlayWithANameJoinsAnOpenRoomOfThisVersion()
        {
            // Only Open has this version and no password, so it is the room joined.
            using (TestHost host = Lobby("room Locked version=1.7.1cx password=abc", "room Old version=1.6 password=", "room Open version=1.7.1cx password=",
                       "click CxLauncher.Connect", "wait 1"))
            {
                Assert.DoesNotContain("Guest name", host.Output);
                Assert.Equal("Open", PhotonNetwork.room.name);
                Assert.Equal("Bob", PhotonNetwork.playerName);
                // Quick play also saves the typed name under the player-name key.
                Assert.Equal("Bob", SaveManager.GetString(PlayerNameInputField.playerNamePrefKey, ""));
            }
        }

        [Fact]
        public void L5_ACustomizedRoomIsJoinedAfterTheConfirmation()
        {
            // The 2.5 s lets the list show the room before its join button is clicked.
            using (TestHost host = Lobby("room Custom version=1.7.1cx customized=true", "wait 2.5", "click ServerListing.JoinRoom", "wait 1"))
            {
                Assert.Equal("Customized", CxLauncher.instance.rooms[0].roomMode.text);
                // Joining waits on the dialog: there is no room until Yes.
                Assert.Equal("Customized room", DialogManager.instance.titleText.text);
                Assert.Null(PhotonNetwork.room);
                host.Run("click DialogManager.Yes", "wait 1");
                Assert.Equal("Custom", PhotonNetwork.room.name);
            }
        }

        [Fact]
        public void L5_APasswordRoomRefusesAWrongPasswordAndTakesTheRightOne()
        {
            using (TestHost host = Lobby("room Locked version=1.7.1cx password=abc", "wait 2.5", "click ServerListing.JoinRoom"))
            {
                Assert.Equal(1f, CxLauncher.instance.EnterPassword.alpha);
                // A wrong password closes the panel and reports the error. The row must be clicked
                // again to retry.
                host.Run("type CxLauncher.passwordJoiningInputField nope", "click CxLauncher.ValidatePassword", "wait 1");
                Assert.Equal(0f, CxLauncher.instance.EnterPassword.alpha);
                Assert.Equal("Wrong password.", DialogManager.instance.bodyText.text);
                Assert.Null(PhotonNetwork.room);
                host.Run("click DialogManager.Ok", "click ServerListing.JoinRoom", "type CxLauncher.passwordJoiningInputField abc",
                    "click CxLauncher.ValidatePassword", "wait 1");
                Assert.Equal("Locked", PhotonNetwork.room.name);
            }
        }

        [Fact]
        public void L5_AFullOrGoneRoomFailsAndTheLauncherSaysSo()
        {
            // Busy fills and Gone ends after the list was shown, so the rows are stale when
            // clicked and the join fails on the server's answer.
            using (TestHost host = Lobby("room Busy version=1.7.1cx max=4", "room Gone version=1.7.1cx", "wait 2.5", "room-fills Busy",
                       "click CxLauncher.rooms.0.JoinRoom", "wait 1"))
            {
                // The launcher's prefix is followed by the server's own reason, which differs for
                // a full room and a missing one.
                Assert.Equal("Error: Can't join room (full or unknown room name). Game full", DialogManager.instance.bodyText.text);
                Assert.True(CxLauncher.instance.controlPanel.activeSelf);
                host.Run("click DialogManager.Ok", "room-ends Gone", "click CxLauncher.rooms.1.JoinRoom", "wait 1");
                Assert.Equal("Error: Can't join room (full or unknown room name). Game does not exist", DialogManager.instance.bodyText.text);
                Assert.Null(PhotonNetwork.room);
                // After the next refresh, Busy shows 4/4 with its button disabled, and Gone is
                // removed from rooms.
                host.Run("wait 2");
                Assert.Equal("4/4", CxLauncher.instance.rooms[0].roomPlayerAmount.text);
                Assert.False(CxLauncher.instance.rooms[0].joinRoomButton.interactable);
                Assert.Single(CxLauncher.instance.rooms);
            }
        }

        /// <summary>
        /// Writes a level under LevelSerializer.GetPath() with a name and a 4×4 preview, as a map
        /// the launcher can offer.
        /// </summary>
        static void SaveLevel(string name)
        {
            LevelSerializer.instance.mapName = name;
            LevelSerializer.instance.mapPreviewImage = new Texture2D(4, 4);
            LevelSerializer.instance.SerializeJson();
        }

        [Fact]
        public void L6_ASavedLevelIsAMapToPickForItsModesAndAFileThatIsNoLevelIsSkipped()
        {
            using (TestHost host = new TestHost())
            {
                SaveLevel("Box Town");
                // This folder's json has no map data. The launcher logs that it can't find a file
                // and leaves it out of possibleMaps.
                Directory.CreateDirectory(LevelSerializer.GetPath() + "Broken");
                File.WriteAllText(LevelSerializer.GetPath() + "Broken/Broken.json", "{\"name\":\"Broken\"}");
                host.Run("wait 5", "click CxLauncher.ShowCreateRoomMenu");
                Assert.Contains("Couldn't find file", host.Output);
                // Built-in maps come first. A saved level's toggle is named after its file, .json
                // included, while its label drops the extension.
                Assert.Equal(new[] { "Factory", "Cemetery", "Box Town.json" }, CxLauncher.instance.possibleMaps.ConvertAll(m => m.toggle.name));
                Map custom = CxLauncher.instance.possibleMaps[2];
                Assert.True(custom.custom);
                Assert.Equal("Box Town", custom.toggle.GetComponent<MapSelectionToggle>().Label.text);
                host.Run("click CxLauncher.SelectAllMaps", "wait 0.5");
                Assert.All(CxLauncher.instance.possibleMaps, m => Assert.True(m.toggle.isOn));
                Assert.True(custom.toggle.GetComponent<MapSelectionToggle>().checkmarkImage.gameObject.activeSelf);
                host.Run("click CxLauncher.DeselectAllMaps", "toggle CxLauncher.possibleMaps.2.toggle on", "wait 0.5");
                Assert.False(CxLauncher.instance.possibleMaps[0].toggle.GetComponent<MapSelectionToggle>().checkmarkImage.gameObject.activeSelf);
                // Mode 3 hides the custom level but keeps Factory.
                host.Run("set CxLauncher.GameModeDropdown 3");
                Assert.False(custom.toggle.gameObject.activeSelf);
                Assert.True(CxLauncher.instance.possibleMaps[0].toggle.gameObject.activeSelf);
            }
        }

        [Fact]
        public void L7_TheMenuButtonsMoveTheCameraOpenPagesAndQuit()
        {
            // Each page parks the camera at its own spot. One second lets the move finish before
            // the position is read.
            using (TestHost host = Lobby("click MenuManager.GoOptions", "wait 1"))
            {
                Transform cam = Camera.main.transform;
                Assert.Equal(new Vector3(10f, 1f, -10f), cam.position);
                Assert.Equal(30f, cam.eulerAngles.y, 2);
                host.Run("click MenuManager.GoProfile", "wait 1");
                Assert.Equal(new Vector3(-10f, 1f, -10f), cam.position);
                host.Run("click MenuManager.GoCredits", "wait 1");
                Assert.Equal(new Vector3(0f, 6f, -10f), cam.position);
                host.Run("click MenuManager.GoPlayer", "wait 1");
                Assert.Equal(new Vector3(0f, 1f, 0f), cam.position);
                // The Discord link appears as an OpenURL line in the output; the workshop button
                // opens a dialog instead.
                host.Run("click MenuManager.GoMainMenu", "wait 1", "click MenuManager.ShowBugReporter", "click MenuManager.OpenDiscord", "click MenuManager.OpenWorkshop");
                Assert.Equal(new Vector3(0f, 1f, -10f), cam.position);
                Assert.Contains("OpenURL: https://discord.gg/", host.Output);
                Assert.Equal("Workshop!", DialogManager.instance.titleText.text);
                // Quitting finishes the runner within one frame.
                host.Run("click MenuManager.GoQuit", "frames 1");
                Assert.True(host.Runner.Finished);
            }
        }

        [Fact]
        public void L8_AFirstStartShowsTheEffectsAndSensitivityTheGameApplies()
        {
            using (TestHost host = Lobby())
            {
                PostProcessingEffectsMenu menu = Object.FindObjectOfType<PostProcessingEffectsMenu>();
                // A fresh data folder gives the first-start defaults: all three effects on and
                // sensitivity 50.
                Assert.Equal(new object[] { true, true, true, 50f }, new object[] { menu.AOToggle.isOn, menu.BloomToggle.isOn, menu.SSToggle.isOn, menu.sensitivitySlider.value });
                host.Run("toggle PostProcessingEffectsMenu.AOToggle off");
                // The toggle reaches the profile at once; other effects such as antialiasing keep
                // their state.
                Assert.False(PostProcessingEffectsControl.instance.ppBehaviour.profile.ambientOcclusion.enabled);
                Assert.True(PostProcessingEffectsControl.instance.ppBehaviour.profile.antialiasing.enabled);
            }
        }

        [Fact]
        public void L8_ASavedVeryLowQualityTurnsTheLampsOffAfterARestart()
        {
            using (TestHost host = Lobby("set PostProcessingEffectsMenu.qualityDropdown 0"))
            {
                // Restart so the saved quality is read at start-up.
                host.Runner.Start();
                host.Run("wait 5", "click CxLauncher.DoCreateRoom", "wait 2");
                Assert.Equal(0, QualitySettings.GetQualityLevel());
                // Quality 0 is below the level-2 cut-off, so every registered lamp is off.
                // NotEmpty keeps the All check from passing on an empty list.
                Assert.NotEmpty(DisableLightIfLow.lightsToDisable);
                Assert.All(DisableLightIfLow.lightsToDisable, lamp => Assert.False(lamp.light.enabled));
            }
        }

        [Fact]
        public void L8_OptionsAreSavedAppliedAndThereAfterARestart()
        {
            // Bloom goes off and back on, so it must end on. Music slider 3 gives volume 0.3, and
            // resolution entry 1 gives a 1600-wide screen.
            using (TestHost host = Lobby("toggle PostProcessingEffectsMenu.BloomToggle off", "toggle PostProcessingEffectsMenu.BloomToggle on", "toggle PostProcessingEffectsMenu.AOToggle off",
                       "set PostProcessingEffectsMenu.sfxVolumeSlider 4", "set PostProcessingEffectsMenu.musicVolumeSlider 3", "set PostProcessingEffectsMenu.sensitivitySlider 55",
                       "set PostProcessingEffectsMenu.resolutionDropdown 1", "toggle PostProcessingEffectsMenu.fullscreenToggle off",
                       "toggle PostProcessingEffectsMenu.BadWordsToggle off", "set PostProcessingEffectsMenu.qualityDropdown 1"))
            {
                // The first pass checks the applied values and then restarts. The second pass
                // checks that they came back from the saved settings.
                for (int run = 0; run < 2; run++)
                {
                    PostProcessingEffectsMenu menu = Object.FindObjectOfType<PostProcessingEffectsMenu>();
                    UnityEngine.PostProcessing.PostProcessingProfile profile = PostProcessingEffectsControl.instance.ppBehaviour.profile;
                    Assert.False(profile.ambientOcclusion.enabled);
                    Assert.True(profile.bloom.enabled);
                    Assert.Equal(4, SoundManager.instance.sfxVolume);
                    Assert.Equal(0.3f, MusicManager.instance.audioSources[0].volume, 3);
                    Assert.Equal(55f, CameraManager.sensitivity);
                    Assert.Equal(1, QualitySettings.GetQualityLevel());
                    Assert.Equal(1600, Screen.width);
                    Assert.False(Screen.fullScreen);
                    Assert.False(CGameManager.BadWordsFiltering);
                    Assert.Equal(new object[] { false, true, 4f, 3f, 55f, 1, 1, false, false }, new object[] { menu.AOToggle.isOn, menu.BloomToggle.isOn,
                        menu.sfxVolumeSlider.value, menu.musicVolumeSlider.value, menu.sensitivitySlider.value, menu.qualityDropdown.value,
                        menu.resolutionDropdown.value, menu.fullscreenToggle.isOn, menu.BadWordsToggle.isOn });
                    host.Runner.Start();
                    host.Run("wait 1");
                }
            }
        }

        [Fact]
        public void L8_TheTvOptionReachesTheScreensAndStaysAfterARestart()
        {
            using (TestHost host = Lobby())
            {
                for (int run = 0; run < 2; run++)
                {
                    // The TV is built inactive, so its controller's Awake and OnEnable run only on
                    // SetActive(true), after screen is filled in.
                    GameObject tv = new GameObject("TV");
                    tv.SetActive(false);
                    TVScreenController screens = tv.AddComponent<TVScreenController>();
                    screens.screen = new[] { new GameObject("Screen") };
                    screens.screen[0].transform.SetParent(tv.transform);
                    tv.SetActive(true);
                    // The screen starts on in the first pass and off in the second, after the TV
                    // option was saved as off.
                    Assert.Equal(run == 1, !screens.screen[0].activeSelf);
                    if (run == 0)
                    {
                        host.Run("toggle PostProcessingEffectsMenu.TVToggle off");
                        Assert.False(screens.screen[0].activeSelf);
                        // Restart with the option saved; the menu must read it back as off.
                        host.Runner.Start();
                        host.Run("wait 1");
                        Assert.False(Object.FindObjectOfType<PostProcessingEffectsMenu>().TVToggle.isOn);
                    }
                }
            }
        }

        [Fact]
        public void L9_TheProfileLogsInThroughSteamShowsLevelAndCurrenciesAndLogsOut()
        {
            using (TestHost host = new TestHost())
            {
                // The account file is in place before the profile logs in, three to four seconds
                // after start.
                Directory.CreateDirectory(Path.Combine(host.DataDir, "GameSparks"));
                File.WriteAllLines(Path.Combine(host.DataDir, "GameSparks", "account.txt"), new[] { "Currency1=130", "Currency2=42", "Currency3=3", "Currency4=1" });
                ProfileUIHelper profile = Object.FindObjectOfType<ProfileUIHelper>();
                host.Run("wait 1");
                Assert.Equal("Not Authenticated", profile.ProfileText.text);
                host.Run("wait 3", "click MenuManager.GoProfile", "wait 1");
                // Currency2, 3 and 4 show behind sprites 4, 3 and 2; Currency1, 130, is the
                // experience.
                Assert.Equal("<color=#00FF00FF>Player</color>\n<sprite=4>: 42    <sprite=3>: 3    <sprite=2>: 1", profile.ProfileText.text);
                Assert.Equal("2", profile.levelSlider.levelText.text);
                Assert.Equal("130/225", profile.levelSlider.expText.text);
                // The bar fills within level 2 rather than from zero: 130/225 alone would be about
                // 0.58.
                Assert.Equal(0.24f, profile.levelSlider.slider.value, 3);
                Assert.True(profile.logoutButton.gameObject.activeSelf);
                // Logging out hides the level bar and brings back the login button.
                host.Run("click ProfileUIHelper.LogOut", "wait 1");
                Assert.Equal("Not Authenticated", profile.ProfileText.text);
                Assert.True(profile.loginButton.gameObject.activeSelf);
                Assert.False(profile.levelSlider.gameObject.activeSelf);
            }
        }

        [Fact]
        public void L10_WithNoWebAnswerTheVersionShowsAndTheUpdateButtonStaysHidden()
        {
            using (TestHost host = new TestHost())
            {
                host.Run("wait 1");
                CheckNewVersion version = Object.FindObjectOfType<CheckNewVersion>();
                // With no web answer the latest version reads as 0. No update is offered, and the
                // forums button shows instead of the stream.
                Assert.Contains("Latest is 0", host.Output);
                Assert.Equal("Version 1.7.1", version.versionText.text);
                Assert.False(version.updateButton.activeSelf);
                Assert.True(version.forumsButton.activeSelf);
                Assert.False(version.livestreamButton.activeSelf);
                // A region with no count shows a small 0.
                Assert.Equal("<size=-8>0</size>", CxLauncher.instance.RoomAmountUS.text);
                host.Run("click CheckNewVersion.OpenGreenlightURL", "click CheckNewVersion.OpenUpdateURL", "wait 1");
                Assert.Contains("OpenURL: http://game.example/greenlight/", host.Output);
                Assert.Contains("OpenURL: https://www.game.example", host.Output);
                Assert.True(host.Runner.Finished);
            }
        }

        static void WebFile(TestHost host, string path, string text)
        {
            // Writes the text at Web/path inside the host's data folder, creating the folders on
            // the way.
            string file = Path.Combine(host.DataDir, "Web", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        [Fact]
        public void L10_TheWebAnswersShowTheUpdateButtonTheStreamAndTheRoomCounts()
        {
            using (TestHost host = new TestHost())
            {
                // 1.8.0 reads as 180 with the dots dropped, which is above this version, so the
                // update button shows.
                WebFile(host, "itch.io/api/1/x/wharf/latest", "{\"latest\":\"1.8.0\"}");
                WebFile(host, "stream.example/StreamOnline.php", "1");
                // Rooms are counted per region and only for this version: US 2, EU 1 with the 1.6
                // room left out, and JP none.
                WebFile(host, "rooms.example/i", "{\"ResultCode\":0,\"Data\":[\"US+1.7.1cx\",\"US+1.7.1cx\",\"EU+1.7.1cx\",\"EU+1.6\"]}");
                // Restart so the start-up checks run again with the answers in place.
                host.Runner.Start();
                host.Run("wait 1");
                CheckNewVersion version = Object.FindObjectOfType<CheckNewVersion>();
                Assert.Contains("Latest is 180", host.Output);
                Assert.True(version.updateButton.activeSelf);
                Assert.True(version.livestreamButton.activeSelf);
                Assert.False(version.forumsButton.activeSelf);
                Assert.Equal("2", CxLauncher.instance.RoomAmountUS.text);
                Assert.Equal("1", CxLauncher.instance.RoomAmountEU.text);
                Assert.Equal("<size=-8>0</size>", CxLauncher.instance.RoomAmountJP.text);
            }
        }

        [Fact]
        public void L11_TheResourcesManagerPrefabPicksTheMenuSnapshotAndATrackOnEachLoad()
        {
            using (TestHost host = new TestHost())
            {
                host.Run("wait 1");
                MixerManager mixer = MixerManager.instance;
                // The lobby uses the Menu snapshot and a match uses 0_10. The mixer sits on the
                // same object as the music manager.
                Assert.Equal("Menu", mixer.audioMixer.currentSnapshot.name);
                Assert.Same(mixer.gameObject, MusicManager.instance.gameObject);
                host.Run("wait 4", "toggle MapSelectionToggle.mToggle on", "click CxLauncher.DoCreateRoom", "wait 2");
                Assert.Equal("0_10", mixer.audioMixer.currentSnapshot.name);
                MusicManager music = MusicManager.instance;
                Assert.True(music.ScoreBoardSource.isPlaying);
                Assert.True(music.audioSources[0].isPlaying);
                // audioSources[1] plays the track picked at load, and this pick is not a
                // special-occasion track.
                Assert.StartsWith(music.audioClipsList[MusicManager.lastMusicTo].musicName, music.audioSources[1].clip.name);
                Assert.False(music.audioClipsList[MusicManager.lastMusicTo].specialOccasion);
                // Leaving the match switches back to Menu.
                host.Run("click CGameManager.AreYouSureQuit", "click DialogManager.Yes", "wait 3");
                Assert.Equal("Menu", mixer.audioMixer.currentSnapshot.name);
            }
        }

        [Fact]
        public void L12_TheRedefineControlsButtonOpensTheControlMapper()
        {
            using (TestHost host = new TestHost())
            {
                host.Run("wait 1");
                // The control mapper stays hidden until the button's onClick runs.
                Assert.False(ResourcesManager.get.ctrlMapper.gameObject.activeSelf);
                host.Run("click RedefineControlsConnectButton.button.onClick.Invoke");
                Assert.True(ResourcesManager.get.ctrlMapper.gameObject.activeSelf);
            }
        }
    }
}
