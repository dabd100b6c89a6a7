using System.Globalization;
using System.IO;
using System.Linq;
using RTEditor;
using UnityEngine;
using WhatTheBox;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test opens the editor from the menu, drives it by host commands and checks the static
    /// registries (editableObjects, palette and hierarchy buttons) and the selection.
    /// </summary>
    public class EditorTests
    {
        /// <summary>The Loader's menu, then the level editor.</summary>
        static TestHost Editor()
        {
            TestHost host = new TestHost();
            // The waits give the menu and then the editor time to come up before the next command.
            host.Run("wait 1", "click MenuManager.GoLevelEditor", "wait 0.5");
            return host;
        }

        /// <summary>Picks a palette slot (0 ground, 1 wall, 2 crate, 3 directional light, 4 point light, 5 spawn
        /// area); the next frame places the object.</summary>
        static EditableObject Place(TestHost host, int slot)
        {
            // A placed object is appended to editableObjects, so the newest one is always Last().
            host.Run("click ObjPaletteButton[" + slot + "].Click left", "frames 1");
            return EditableObject.editableObjects.Last();
        }

        static GameObject[] Selected { get { return EditorObjectSelection.Instance.SelectedGameObjects.ToArray(); } }

        static string LevelFile(TestHost host, string name)
        {
            // Levels live one folder per name: "Arena" is Resources/Levels/Arena/Arena.json under
            // DataDir.
            return Path.Combine(host.DataDir, "Resources", "Levels", name, name + ".json");
        }

        static void Save(TestHost host, string name)
        {
            // The short wait lets the save finish before a test reads the file.
            host.Run("click LevelEditor.OpenSaveLevelDialog", "type LevelEditor.saveMapNameInput " + name, "click LevelEditor.DoAttemptSave", "wait 0.2");
        }

        [Fact]
        public void OpeningTheEditorFromTheMenuStartsANewMapWithTheGround()
        {
            using (TestHost host = Editor())
            {
                EditableObject ground = Assert.Single(EditableObject.editableObjects);
                // Every new map starts with the ground alone: uniqueID 23, at y 5.
                Assert.Equal(23, ground.uniqueID);
                Assert.Equal(new Vector3(0f, 5f, 0f), ground.transform.position);
                // Six slots, in the order listed on Place.
                Assert.Equal(6, ObjPaletteButton.objPaletteButtons.Count);
                Assert.DoesNotContain("Exception", host.Output);
            }
        }

        [Fact]
        public void NewFileAsksThenClearsTheMapAndItsLevelData()
        {
            using (TestHost host = Editor())
            {
                Place(host, 2);
                LevelSerializer.currentLevel.title = "Old map";
                host.Run("click LevelEditor.NewFile", "show DialogManager.titleText");
                Assert.Contains("DialogManager.titleText = \"New File\"", host.Output);
                // The dialog alone changes nothing: ground and crate stay until Yes is clicked.
                Assert.Equal(2, EditableObject.editableObjects.Count);
                host.Run("click DialogManager.Yes", "frames 1");
                Assert.Equal(23, Assert.Single(EditableObject.editableObjects).uniqueID);
                Assert.Equal("", LevelSerializer.currentLevel.title);
            }
        }

        [Fact]
        public void PaletteSlotsPlaceTakeObjectsFromTheCatalogueAndFilter()
        {
            using (TestHost host = Editor())
            {
                EditableObject crate = Place(host, 2);
                // The uniqueID follows the catalogue object, not the slot: a crate is 2, and a
                // point light is 4 even from slot 0 below.
                Assert.Equal(2, crate.uniqueID);
                Assert.Equal(new[] { crate.gameObject }, Selected);
                // Placing clears the palette selection and selects only the new object.
                Assert.Null(ObjPaletteButton.selectedPalette);

                // A right click opens the catalogue to refill slot 0, and choosing entry 4 closes
                // it.
                host.Run("click ObjPaletteButton[0].Click right");
                Assert.True(LevelEditor.instance.DialogPanel.activeSelf);
                host.Run("click ObjAllSelectButton[4].Click left");
                Assert.False(LevelEditor.instance.DialogPanel.activeSelf);
                Assert.Equal("Point light", ObjPaletteButton.objPaletteButtons[0].editorObject.prefabName);
                Assert.Equal(4, Place(host, 0).uniqueID);

                // The wall toggle hides the wall slot (1) only; the crate slot stays.
                host.Run("toggle LevelEditor.wallToggle off");
                Assert.False(ObjPaletteButton.objPaletteButtons[1].gameObject.activeSelf);
                Assert.True(ObjPaletteButton.objPaletteButtons[2].gameObject.activeSelf);
            }
        }

        [Fact]
        public void HierarchyAndViewClicksSelectAndDeleteRemoves()
        {
            using (TestHost host = Editor())
            {
                EditableObject ground = EditableObject.editableObjects[0], crate = Place(host, 2);
                // The crate moves to y 6, above the ground at y 5; the view click below aims at
                // its position.
                host.Run("type LevelEditor.tmPosYInput 6", "frames 60");
                Assert.Equal(2, HierarchyButton.hierarchyButtons.Count);
                // Control adds to the selection, which keeps the order of the clicks.
                host.Run("click HierarchyButton[0].ClickButton", "hold LeftControl", "click HierarchyButton[1].ClickButton", "release LeftControl");
                Assert.Equal(new[] { ground.gameObject, crate.gameObject }, Selected);

                Vector3 v = Camera.main.WorldToViewportPoint(crate.transform.position);
                // Viewport 0..1 scales to pixels: 0.5 on a 1920-pixel-wide screen is x 960. A
                // plain click replaces the two-object selection.
                host.Run("mouse " + (int)(v.x * Screen.width) + " " + (int)(v.y * Screen.height), "key Mouse0");
                Assert.Equal(new[] { crate.gameObject }, Selected);
                // Backspace while typing the map's name edits the name only.
                host.Run("click LevelEditor.saveMapNameInput.ActivateInputField", "key Backspace", "frames 1", "click LevelEditor.saveMapNameInput.DeactivateInputField");
                Assert.Equal(2, EditableObject.editableObjects.Count);
                // Delete removes the selection together with its hierarchy button.
                host.Run("key Delete", "frames 1");
                Assert.Equal(new[] { ground }, EditableObject.editableObjects);
                Assert.Single(HierarchyButton.hierarchyButtons);
                Assert.Empty(Selected);
            }
        }

        [Fact]
        public void CtrlZAndCtrlYUndoAndRedoEachAction()
        {
            using (TestHost host = Editor())
            {
                Vector3 placed = Place(host, 1).transform.position;
                // A wall is placed at y 0; undoing and redoing the placement puts it back at the
                // same spot.
                Assert.Equal(0f, placed.y);
                host.Run("hold LeftControl", "key Z", "key Y", "release LeftControl");
                Assert.Equal(placed, EditableObject.editableObjects.Last().transform.position);

                EditableObject crate = Place(host, 2);
                Transform t = crate.transform;
                host.Run("type LevelEditor.tmPosXInput 2");
                host.Run("hold LeftControl", "key Z");
                // Undo returns x to where the crate was placed.
                Assert.NotEqual(2f, t.position.x);
                host.Run("key Y", "release LeftControl");
                Assert.Equal(2f, t.position.x);

                Quaternion before = t.rotation;
                host.Run("click LevelEditor.DoRandomYRotation");
                Quaternion turned = t.rotation;
                host.Run("hold LeftControl", "key Z");
                Assert.Equal(before, t.rotation);
                host.Run("key Y", "release LeftControl");
                Assert.Equal(turned, t.rotation);

                host.Run("click LevelEditor.DoMirror");
                // Mirror negates the X scale; undo sets it back to 1.
                Assert.Equal(-1f, t.localScale.x);
                host.Run("hold LeftControl", "key Z", "release LeftControl");
                Assert.Equal(1f, t.localScale.x);

                EditableObject lamp = Place(host, 4);
                // The light inspector needs the wait before its boxes take input.
                host.Run("wait 0.5", "type LevelEditor.FloatOneInput 4");
                Assert.Equal(4f, lamp.GetComponent<Light>().intensity);
                host.Run("hold LeftControl", "key Z");
                // Each Z undoes one step: first the intensity back to 1, then the placement
                // itself.
                Assert.Equal(1f, lamp.GetComponent<Light>().intensity);
                host.Run("key Z");
                Assert.False(lamp.gameObject.activeInHierarchy);
                host.Run("key Y", "release LeftControl");
                // The redone lamp is looked up again rather than reused; it keeps uniqueID 4.
                lamp = EditableObject.editableObjects.Last();
                Assert.Equal(4, lamp.uniqueID);

                host.Run("click LevelEditor.DeleteSelected");
                // Three left: ground, wall and crate.
                Assert.Equal(3, EditableObject.editableObjects.Count);
                host.Run("hold LeftControl", "key Z");
                Assert.Equal(4, EditableObject.editableObjects.Last().uniqueID);
                host.Run("key Y", "release LeftControl");
                Assert.Equal(3, EditableObject.editableObjects.Count);
            }
        }

        [Fact]
        public void CopyAndPastePutsSelectedCopiesAtTheSamePlaces()
        {
            using (TestHost host = Editor())
            {
                EditableObject crate = Place(host, 2);
                host.Run("type LevelEditor.tmRotYInput 90", "type LevelEditor.tmScaleXInput 2");
                host.Run("hold LeftControl", "key C", "frames 1", "key V", "frames 1", "release LeftControl");
                // Three: ground, crate and its copy.
                Assert.Equal(3, EditableObject.editableObjects.Count);
                EditableObject copy = EditableObject.editableObjects.Last();
                Assert.NotSame(crate, copy);
                Assert.Equal(2, copy.uniqueID);
                Assert.Equal(new[] { copy.gameObject }, Selected);
                // Position and rotation are compared within a tolerance, scale exactly.
                Assert.True(Vector3.Distance(crate.transform.position, copy.transform.position) < 0.01f);
                Assert.Equal(crate.transform.localScale, copy.transform.localScale);
                Assert.True(Quaternion.Angle(crate.transform.rotation, copy.transform.rotation) < 0.1f);
            }
        }

        [Fact]
        public void TransformBoxesSnapRandomRotationAndMirror()
        {
            using (TestHost host = Editor())
            {
                EditableObject ground = EditableObject.editableObjects[0], crate = Place(host, 2);
                Transform t = crate.transform;
                host.Run("type LevelEditor.tmPosXInput 2.3", "type LevelEditor.tmPosZInput -1.25", "type LevelEditor.tmRotYInput 44.6", "type LevelEditor.tmScaleYInput 1.4");
                Assert.Equal(new Vector3(2.3f, 0f, -1.25f), t.position);
                host.Run("hold LeftShift", "key S", "frames 1", "release LeftShift");
                // Shift+S snaps the position to half steps: 2.3 gives 2.5 and -1.25 gives -1.5.
                Assert.Equal(new Vector3(2.5f, 0f, -1.5f), t.position);
                // With the rotation tool chosen, the same snap acts on rotation: 44.6 gives 45.
                host.Run("click LevelEditor.ClickToggleIcons 1", "hold LeftShift", "key S", "frames 1", "release LeftShift");
                Assert.Equal(45f, t.eulerAngles.y, 3);
                // Button 11 resets the scale: the 1.4 on Y goes back to 1.
                host.Run("click LevelEditor.ChangeTransformValues 11");
                Assert.Equal(Vector3.one, t.localScale);

                host.Run("click LevelEditor.DoRandomYRotation");
                Assert.NotEqual(45f, t.eulerAngles.y, 3);

                // Back to the move tool with rotation 0, then ground is added to the crate's
                // selection.
                host.Run("click LevelEditor.ClickToggleIcons 0", "type LevelEditor.tmRotYInput 0", "hold LeftControl", "click HierarchyButton[0].ClickButton", "release LeftControl", "frames 1");
                Assert.Equal(new[] { crate.gameObject, ground.gameObject }, Selected);
                // The X box is blank for the two different X values: leaving it blank moves neither.
                host.Run("frames 20", "type LevelEditor.tmPosXInput");
                Assert.Equal(2.5f, t.position.x);
                host.Run("click LevelEditor.DoMirror");
                // Mirroring two objects flips the crate's X (2.5 to -2.5) and X scale; the ground
                // at x 0 stays put.
                Assert.Equal(new Vector3(-2.5f, 0f, -1.5f), t.position);
                Assert.Equal(new Vector3(-1f, 1f, 1f), t.localScale);
                Assert.Equal(new Vector3(0f, 5f, 0f), ground.transform.position);
            }
        }

        [Fact]
        public void LightInspectorShowsAndChangesTheLight()
        {
            using (TestHost host = Editor())
            {
                Light light = Place(host, 4).GetComponent<Light>();
                LevelEditor editor = LevelEditor.instance;
                host.Run("wait 0.5");
                Assert.True(editor.ExtendedInspector.activeSelf);
                Assert.Equal("Range", editor.floatTwoLabel.text);
                // A new point light shows intensity 1, range 10 and a third value of 1, with
                // shadows on.
                Assert.Equal(new[] { "1", "10", "1" }, new[] { editor.FloatOneInput.text, editor.FloatTwoInput.text, editor.FloatThreeInput.text });
                Assert.True(editor.SerializedBooleanToggle.isOn);

                // Text that is no number leaves the range at 10; the toggle off sets shadows to
                // None.
                host.Run("type LevelEditor.FloatOneInput 2.5", "type LevelEditor.FloatTwoInput oops", "toggle LevelEditor.SerializedBooleanToggle off");
                Assert.Equal(2.5f, light.intensity);
                Assert.Equal(10f, light.range);
                Assert.Equal(LightShadows.None, light.shadows);

                host.Run("click LevelEditor.DoOpenColorPicker");
                Assert.True(editor.colorPickerCanvas.gameObject.activeSelf);
                host.Run("set HSVPicker.currentColor FF0000", "click LevelEditor.CloseColorPicker");
                // Closing the picker applies the colour to both the light and its button.
                Assert.Equal(Color.red, light.color);
                Assert.Equal(Color.red, editor.SerializedColorButton.targetGraphic.color);
                Assert.False(editor.colorPickerCanvas.gameObject.activeSelf);
            }
        }

        [Fact]
        public void SkyboxSpawnAreasGridMagnetAndGizmoIcons()
        {
            using (TestHost host = Editor())
            {
                LevelEditor editor = LevelEditor.instance;
                host.Run("click LevelEditor.SelectSkybox 1");
                // Skybox index 1 is the one named "Night".
                Assert.Equal("Night", RenderSettings.skybox.name);

                EditableObject area = Place(host, 5);
                // Spawn areas are unselectable while hidden, so placing one selects nothing.
                Assert.False(area.selectable);
                Assert.Empty(Selected);
                host.Run("click LevelEditor.ToggleSpawnArea");
                Assert.True(area.selectable && area.GetComponent<MeshRenderer>().enabled && editor.ShowSpawnText.activeSelf);
                host.Run("click LevelEditor.ToggleSpawnArea");
                Assert.False(area.selectable);
                // Hiding them also takes layer 14 (bit 1 << 14, 16384) out of the selectable
                // layers; << binds tighter than &.
                Assert.Equal(0, EditorObjectSelection.Instance.ObjectSelectionSettings.SelectableLayers & 1 << 14);
                // Clicking a hidden spawn area in the hierarchy shows them again and selects it.
                host.Run("click HierarchyButton[1].ClickButton");
                Assert.True(editor.showSpawnAreas);
                Assert.Equal(new[] { area.gameObject }, Selected);

                host.Run("click LevelEditor.ToggleGridMagnet");
                Assert.True(editor.GridMagnetOn.activeSelf && !editor.GridMagnetOff.activeSelf);

                EditorGizmoSystem gizmos = EditorGizmoSystem.Instance;
                // Buttons 3, 4 and 5 set gizmo type, pivot point and transform space.
                host.Run("click LevelEditor.ClickToggleIcons 3", "click LevelEditor.ClickToggleIcons 4", "click LevelEditor.ClickToggleIcons 5");
                Assert.Equal(GizmoType.VolumeScale, gizmos.ActiveGizmoType);
                Assert.Equal(TransformPivotPoint.Center, gizmos.TransformPivotPoint);
                Assert.Equal(TransformSpace.Local, gizmos.TransformSpace);
            }
        }

        [Fact]
        public void SavedLevelsAreListedAndLoadBack()
        {
            using (TestHost host = Editor())
            {
                Place(host, 2);
                host.Run("type LevelEditor.tmPosXInput 2.5");
                Place(host, 4);
                host.Run("wait 0.5", "type LevelEditor.FloatOneInput 3", "click LevelEditor.SelectSkybox 1");
                // Saved where a comma is the decimal mark, the file still reads the same everywhere.
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try { Save(host, "Arena"); }
                finally { CultureInfo.CurrentCulture = culture; }
                Assert.True(File.Exists(LevelFile(host, "Arena")));
                string json = File.ReadAllText(LevelFile(host, "Arena"));
                // A saved level holds an "img" field.
                Assert.Contains("\"img\":\"", json);
                // An entry with uid 77, before the ground, is added by hand; loading drops it,
                // leaving 23, 2, 4.
                File.WriteAllText(LevelFile(host, "Arena"), json.Replace("{\"uid\":23,", "{\"uid\":77,\"x\":\"0\",\"y\":\"0\",\"z\":\"0\",\"sx\":\"1\",\"sy\":\"1\",\"sz\":\"1\"},{\"uid\":23,"));

                host.Run("click LevelEditor.NewFile", "click DialogManager.Yes", "frames 1", "click LevelEditor.OpenLoadLevelDialog", "show LoadLevelButton.mapNameText");
                Assert.Contains("LoadLevelButton.mapNameText = \"Arena\"", host.Output);
                host.Run("click LoadLevelButton.Click left", "frames 1");
                Assert.Equal(new[] { 23, 2, 4 }, EditableObject.editableObjects.Select(e => (int)e.uniqueID));
                Assert.Equal(2.5f, EditableObject.editableObjects[1].transform.position.x);
                Assert.Equal(3f, EditableObject.editableObjects[2].GetComponent<Light>().intensity);
                Assert.Equal("Night", RenderSettings.skybox.name);
                Assert.False(LevelEditor.instance.LoadSceneDialogPanel.activeSelf);

                // Saving again under the loaded name asks before overwriting.
                host.Run("click LevelEditor.OpenSaveLevelDialog", "click LevelEditor.DoAttemptSave", "show DialogManager.titleText");
                Assert.Contains("= \"Overwriting file\"", host.Output);
            }
        }

        [Fact]
        public void TestPlaySpawnsThePlayerEscReturnsAndBackToMenuLoadsTheLoader()
        {
            using (TestHost host = Editor())
            {
                host.Run("click LevelEditor.ToggleSpawnArea");
                Place(host, 5);
                // The spawn area sits at y 6.8; the player appears between 5.5 and 6.5.
                host.Run("type LevelEditor.tmPosYInput 6.8", "click LevelEditor.StartPlayer", "wait 1");
                CPlayerManager player = CPlayerManager.myPlayer;
                Assert.NotNull(player);
                Assert.Equal(PlayerState.Live, player.state);
                Assert.InRange(player.transform.position.y, 5.5f, 6.5f);
                // The map's extents: from the ground's bottom (4.5) to the spawn area's top, not down to the origin.
                Assert.Equal(4.5f, MapMinMax.min.position.y, 2);
                Assert.InRange(MapMinMax.max.position.y, 6.8f, 7f);
                // A dead player far off is respawned in the next frame, back inside the map.
                player.transform.position = new Vector3(3f, 20f, 3f);
                player.state = PlayerState.Dead;
                host.Run("frames 1");
                Assert.Equal(PlayerState.Live, player.state);
                Assert.InRange(player.transform.position.y, 5.5f, 8.5f);
                Assert.False(LevelEditor.instance.levelEditorMenu.activeSelf);
                // Escape ends test play, removes the players and brings back the editor and its
                // menu.
                host.Run("key Escape", "frames 1");
                Assert.Empty(CPlayerManager.playersList);
                Assert.True(LevelEditor.instance.levelEditorMenu.activeSelf && LevelEditor.instance.rtEditorApplication.gameObject.activeSelf);
                host.Run("click LevelEditor.BackToMenu", "click DialogManager.Yes", "frames 1");
                Assert.Equal("Loader", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void NamesThatEscapeTheLevelsFolderAreRefused()
        {
            using (TestHost host = Editor())
            {
                Save(host, "../Escaped");
                Save(host, " ");
                // Both a name climbing out of Levels and a blank name are refused with the
                // message, and nothing is written.
                Assert.Equal(2, host.Output.Split("Invalid map name").Length - 1);
                Assert.False(File.Exists(Path.Combine(host.DataDir, "Resources", "Escaped", "Escaped.json")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(host.DataDir, "Resources", "Levels")));

                LevelSerializer.instance.mapName = "../../x";
                // Loading by a climbing name gives the not-found message.
                LevelSerializer.instance.LoadJson();
                Assert.Contains("Couldn't find file", host.Output);
            }
        }

        [Fact]
        public void AFileWithNoMapIsNotListed()
        {
            using (TestHost host = Editor())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LevelFile(host, "Broken")));
                // A file with a name and sky but no objects is left out of the load list.
                File.WriteAllText(LevelFile(host, "Broken"), "{\"name\":\"Broken\",\"sky\":1}");
                Place(host, 2);
                Save(host, "Kept");
                host.Run("click LevelEditor.OpenLoadLevelDialog");
                Assert.Equal(new[] { "Kept" }, LevelEditor.instance.mLevels.Select(l => l.mapName));
                Assert.Single(LoadLevelButton.loadLevelButtons);
            }
        }

        [Fact]
        public void ASavedLevelPlaysFromTheLobbyAndAMissingOneGoesBackToTheMenu()
        {
            using (TestHost host = Editor())
            {
                Place(host, 2);
                host.Run("click LevelEditor.ToggleSpawnArea");
                Place(host, 5);
                host.Run("type LevelEditor.tmPosXInput -10", "type LevelEditor.tmPosYInput 6.8", "type LevelEditor.tmPosZInput -10");
                // The leading space is trimmed: the map is saved and found as "Box Town".
                Save(host, " Box Town");
                host.Run("click LevelEditor.BackToMenu", "click DialogManager.Yes", "wait 16", "click CxLauncher.ShowCreateRoomMenu", "click CxLauncher.DeselectAllMaps",
                    "toggle CxLauncher.possibleMaps.2.toggle on", "click CxLauncher.DoCreateRoom", "wait 2");
                Assert.Equal("CustomLevel", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                // The level plays in the CustomLevel scene with ground, crate and spawn area.
                Assert.Equal(new[] { 23, 2, 5 }, EditableObject.editableObjects.Select(e => (int)e.uniqueID));
                Assert.Equal("Box Town", LevelSerializer.currentLevel.mapName);
                Assert.True(MapMinMax.max.position.x > MapMinMax.min.position.x && MapMinMax.max.position.y > MapMinMax.min.position.y);
                host.Run("action Fire", "wait 1", "action Fire", "wait 2");
                Vector3 spawned = CPlayerManager.myPlayer.transform.position;
                // The player spawns within 2 of the spawn area at x -10, z -10.
                Assert.True(spawned.x > -12f && spawned.x < -8f && spawned.z > -12f && spawned.z < -8f, spawned.ToString());
                Assert.DoesNotContain("Wrong!", host.Output);

                host.Run("click CGameManager.AreYouSureQuit", "click DialogManager.Yes", "wait 5");
                // Capture the flag keeps team 0 spawn areas out of the teams' lists: a team with none spawns all the same.
                host.Run("click CxLauncher.ShowCreateRoomMenu", "set CxLauncher.GameModeDropdown 5", "click CxLauncher.DeselectAllMaps", "toggle CxLauncher.possibleMaps.2.toggle on",
                    "click CxLauncher.DoCreateRoom", "wait 2", "click CGameManager.SelectTeam 1", "action Fire", "wait 1", "action Fire", "wait 2");
                Assert.Equal(PlayerState.Live, CPlayerManager.myPlayer.state);
                Assert.DoesNotContain("ArgumentOutOfRange", host.Output);
                host.Run("click CGameManager.AreYouSureQuit", "click DialogManager.Yes", "wait 5");
                // With the level folder gone, creating the room shows the error and Ok goes back
                // to the Loader, disconnected.
                Directory.Delete(Path.GetDirectoryName(LevelFile(host, "Box Town")), true);
                host.Run("click CxLauncher.ShowCreateRoomMenu", "click CxLauncher.DeselectAllMaps", "toggle CxLauncher.possibleMaps.2.toggle on", "click CxLauncher.DoCreateRoom", "wait 2");
                Assert.Equal("Could not find custom map file", DialogManager.instance.bodyText.text);
                host.Run("click DialogManager.Ok", "frames 1");
                Assert.Equal("Loader", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                Assert.False(PhotonNetwork.connected);
            }
        }
    }
}
