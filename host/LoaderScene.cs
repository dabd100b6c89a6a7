// The "Loader" scene: the main menu and lobby.
using System.Collections.Generic;
using BlackfireStudio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using WhatTheBox;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The built-in maps of the launcher's list: scene name and the modes it is made for.</summary>
        public static readonly Dictionary<string, GameMode> BuiltInMaps = new Dictionary<string, GameMode>
        {
            { "Factory", GameMode.Deathmatch | GameMode.OneShot | GameMode.SuperBox | GameMode.KingOfTheBoxes | GameMode.TeamDeathMatch | GameMode.CaptureTheFlag },
            { "Cemetery", GameMode.Deathmatch | GameMode.OneShot | GameMode.SuperBox | GameMode.TeamDeathMatch },
        };

        /// <summary>A map's toggle in the create-room menu: the Toggle sits on the toggle's own object, whose name the
        /// launcher sets to the map's scene.</summary>
        static MapSelectionToggle MapTogglePrefab()
        {
            GameObject template = Engine.BuildTemplate(() =>
            {
                MapSelectionToggle map = Add<MapSelectionToggle>("Map toggle");
                // The Toggle is put on the toggle's own object, the object whose name the launcher
                // sets.
                map.mToggle = map.gameObject.AddComponent<Toggle>();
                map.otherBackgroundOn = Color.white;
                map.otherBackgroundOff = Color.grey;
                return map.gameObject;
            });
            return template.GetComponent<MapSelectionToggle>();
        }

        static void Loader()
        {
            GameObject cam = Go("Main Camera", null, typeof(Camera), typeof(PostProcessingBehaviour), typeof(Frost), typeof(PostProcessingEffectsControl));
            cam.tag = "MainCamera";
            Add<EventSystem>("EventSystem");
            if (ConsoleGUILogger.instance == null) Add<ConsoleGUILogger>("Console"); // kept across scenes: made on the first load only
            Add<DialogManager>("Dialog");

            CxLauncher launcher = Add<CxLauncher>("Launcher");
            Transform ui = launcher.transform;
            foreach (KeyValuePair<string, GameMode> map in BuiltInMaps)
                launcher.possibleMaps.Add(new Map { mode = map.Value, mLevel = new Level { mapName = map.Key, mapPreview = new Texture2D(8, 8) } });
            // The KingOfTheBoxes bit is cleared from whatever 63 sets, so it is never among the
            // custom map modes.
            launcher.customMapGameModes = (GameMode)63 & ~GameMode.KingOfTheBoxes;
            launcher.mapSelectionTogglePrefab = MapTogglePrefab();
            launcher.masterServerDropdown = Dropdown("Region", ui, new[] { "US East", "US West", "Canada East", "South America", "Asia", "Japan", "Australia", "Europe" },
                launcher.ConnectMasterServerBasedDropdown);
            // There are eight toggles, as many as the region names above.
            launcher.serverToggles = new Toggle[8];
            for (int i = 0; i < 8; i++)
            {
                Toggle region = Toggle("Region " + i, ui, false);
                // region is declared inside the loop body, so each listener passes its own toggle.
                region.onValueChanged.AddListener(on => launcher.ConnectMasterServerBasedToggle(region));
                launcher.serverToggles[i] = region;
            }
            launcher.GameModeDropdown = Dropdown("Game mode", ui, new[] { "Deathmatch", "One Bullet", "Juggerbox", "King of the Boxes", "Team Deathmatch", "Capture the Tape", "Customized" },
                v => launcher.ChangedGameMode());
            launcher.maxPlayersSlider = Slider("Max players", ui, 2f, 10f, 10f, true);
            launcher.matchDurationSlider = Slider("Duration", ui, 1f, 15f, 5f, true);
            launcher.useCreatePassword = Toggle("Use password", ui, false, on => launcher.ChangeTogglePassword());
            launcher.hideShowPasswordRooms = Toggle("Show password rooms", ui, true);

            MenuManager menu = Add<MenuManager>("Menu");
            menu.cameraPosMain = Point("Main", menu.transform, new Vector3(0f, 1f, -10f), Vector3.zero);
            menu.cameraPosOptions = Point("Options", menu.transform, new Vector3(10f, 1f, -10f), new Vector3(0f, 30f, 0f));
            menu.cameraPosProfile = Point("Profile", menu.transform, new Vector3(-10f, 1f, -10f), new Vector3(0f, -30f, 0f));
            menu.cameraPosCredits = Point("Credits", menu.transform, new Vector3(0f, 6f, -10f), new Vector3(-20f, 0f, 0f));
            menu.cameraPosPlay = Point("Play", menu.transform, new Vector3(0f, 1f, 0f), new Vector3(0f, 180f, 0f));
            menu.cameraPosPlayAlt = Point("Play alt", menu.transform, new Vector3(0f, 1f, 1f), new Vector3(0f, 180f, 0f));

            PostProcessingEffectsMenu options = Add<PostProcessingEffectsMenu>("Options");
            Transform o = options.transform;
            options.AOToggle = Toggle("Ambient occlusion", o, false, options.ChangeAO);
            options.BloomToggle = Toggle("Bloom", o, false, options.ChangeBloom);
            options.SSToggle = Toggle("Supersampling", o, false, options.ChangeSS);
            options.BadWordsToggle = Toggle("Bad words filter", o, false, on => options.ChangeBadWordsFiltering());
            options.TVToggle = Toggle("TV screens", o, true, on => options.ChangeTVScreen());
            options.sensitivitySlider = Slider("Sensitivity", o, 1f, 100f, 20f, false, options.ChangeSensitivity);
            options.sfxVolumeSlider = Slider("SFX volume", o, 0f, 10f, 10f, false, v => options.ChangedSFXVolume());
            options.musicVolumeSlider = Slider("Music volume", o, 0f, 10f, 10f, false, v => options.ChangedMusicVolume());
            options.qualityDropdown = Dropdown("Quality", o, new[] { "Very low", "Low", "Medium", "High", "Very high", "Ultra" }, options.ChangeQuality);
            // The toggle's value is ignored; the handler is always called with 0.
            options.fullscreenToggle = Toggle("Full screen", o, true, on => options.ChangeFullscreen(0));
            options.resolutionDropdown = Dropdown("Resolution", o, new string[0], options.ChangeRes);

            Add<ProfileUIHelper>("Profile");
            CheckNewVersion version = Go("Version", null, typeof(TextMeshProUGUI), typeof(CheckNewVersion)).GetComponent<CheckNewVersion>();
            version.livestreamButton = Go("Live stream", version.transform);
            // The live stream button starts hidden.
            version.livestreamButton.SetActive(false);
            PlayerNameInputField playerName = Add<PlayerNameInputField>("Player name");
            playerName._inputField = playerName.gameObject.AddComponent<InputField>();
            Go("Redefine controls", null, typeof(Button), typeof(RedefineControlsConnectButton));
        }
    }
}
