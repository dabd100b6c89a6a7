// Workshop: the game's sort mode and request list over the Workshop replacement, and the Workshop jobs from
// the host: subscribed levels in the lobby (W1), upload (W2) and update (W3) from the editor, the form (W4).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using TorsaNex.Steam;
using TorsaNex.Steam.Data;
using TorsaNex.Steam.Data.Internal;
using TorsaNex.Steam.UI;
using TorsaNex.uMyGUI;
using UnityEngine;
using WhatTheBox;
using Xunit;

namespace Game.Tests
{
    public class WorkshopTests
    {
        // An item in the Workshop store as a subscription leaves it: installed when its content is there.
        static void StoreItem(TestHost host, ulong id, string title, ulong owner, bool installed)
        {
            // The content subfolder is created only for installed items. Title goes into the JSON
            // unescaped, so it must hold no quote or backslash.
            string dir = Path.Combine(host.DataDir, "Workshop", id.ToString());
            Directory.CreateDirectory(installed ? Path.Combine(dir, "content") : dir);
            File.WriteAllText(Path.Combine(dir, "item.json"), "{\"Title\":\"" + title + "\",\"Owner\":" + owner + "}");
        }

        /// <summary>An installed item holding a level made of the ground and a crate, with its preview inside.</summary>
        static void StoreLevel(TestHost host, ulong id, string title, ulong owner, string level)
        {
            StoreItem(host, id, title, owner, true);
            // Both objects sit at (0,5,0) with no rotation. uid 23 is scaled 40 by 1 by 40 and uid
            // 2 keeps unit size, and every number is written as a string.
            string at = "\"x\":\"0\",\"y\":\"5\",\"z\":\"0\",\"rx\":\"0\",\"ry\":\"0\",\"rz\":\"0\",";
            File.WriteAllText(Path.Combine(host.DataDir, "Workshop", id.ToString(), "content", level + ".json"),
                "{\"name\":\"" + level + "\",\"img\":\"" + Convert.ToBase64String(new Texture2D(4, 4).EncodeToPNG()) + "\",\"map\":["
                + "{\"uid\":23," + at + "\"sx\":\"40\",\"sy\":\"1\",\"sz\":\"40\"},{\"uid\":2," + at + "\"sx\":\"1\",\"sy\":\"1\",\"sz\":\"1\"}]}");
        }

        static string Content(TestHost host, ulong id, string file)
        {
            return File.ReadAllText(Path.Combine(host.DataDir, "Workshop", id.ToString(), "content", file));
        }

        static T Popup<T>() where T : uMyGUI_PopupBase { return UnityEngine.Object.FindObjectOfType<T>(); }

        static TestHost Editor()
        {
            // The returned host is already in the level editor, and the caller owns it and must
            // dispose it.
            return new TestHost().Run("wait 1", "click MenuManager.GoLevelEditor", "wait 0.5");
        }

        static void Save(TestHost host, string name, bool overwrite = false)
        {
            host.Run("click LevelEditor.OpenSaveLevelDialog", "type LevelEditor.saveMapNameInput " + name, "click LevelEditor.DoAttemptSave");
            // Saving over an existing name asks first, so Yes must follow before the wait.
            if (overwrite) host.Run("click DialogManager.Yes");
            host.Run("wait 0.2");
        }

        /// <summary>The new item upload of the editor's level, as W2 sends it.</summary>
        static void Upload(TestHost host, string title)
        {
            // Three frames let the upload's call results come back before anything is checked.
            host.Run("click LevelEditor.OpenSteamWorkshopChoice", "click LevelEditor.OpenEasyWorkshopUpload",
                "type SteamWorkshopUIUpload.NAME_INPUT " + title, "click SteamWorkshopUIUpload.OnUploadButtonClick", "frames 3");
        }

        static CallResult<SteamUGCQueryCompleted_t> Query(UGCQueryHandle_t handle, List<string> calls)
        {
            // A failed call records "failed"; otherwise it records how many results came back.
            CallResult<SteamUGCQueryCompleted_t> request = CallResult<SteamUGCQueryCompleted_t>.Create(
                (result, ioFailure) => calls.Add(ioFailure ? "failed" : result.m_unNumResultsReturned + " found"));
            request.Set(SteamUGC.SendQueryUGCRequest(handle));
            return request;
        }

        [Fact]
        public void RequestsStayCountedUntilPrunedOnceAnsweredOrFailed()
        {
            using (TestHost host = new TestHost(null))
            {
                StoreItem(host, 1001, "Castle", SteamUser.GetSteamID().m_SteamID, true);
                List<string> calls = new List<string>(), errors = new List<string>();
                WorkshopRequestList requests = new WorkshopRequestList(errors.Add);
                requests.Add(Query(SteamUGC.CreateQueryUGCDetailsRequest(new[] { new PublishedFileId_t(1001) }, 1), calls));
                requests.Add(Query(default(UGCQueryHandle_t), calls));
                // A call result of a type the list does not know goes to the error callback and is
                // not counted.
                requests.Add(CallResult<int>.Create());
                Assert.Equal(2, requests.Count<SteamUGCQueryCompleted_t>());
                Assert.Contains("System.Int32 is unknown", errors.Single());
                // One frame answers both queries, the detail query with one result and the default
                // handle with a failure.
                host.Frames(1);
                Assert.Equal(new[] { "1 found", "failed" }, calls);
                // Answered and failed requests stay counted until RemoveInactive prunes them.
                Assert.Equal(2, requests.Count());
                requests.RemoveInactive();
                Assert.Equal(0, requests.Count());
            }
        }

        [Fact]
        public void CancelledRequestsNeverCallBack()
        {
            using (TestHost host = new TestHost(null))
            {
                List<string> calls = new List<string>();
                WorkshopRequestList requests = new WorkshopRequestList(null);
                requests.Add(Query(SteamUGC.CreateQueryUGCDetailsRequest(new[] { new PublishedFileId_t(1001) }, 1), calls));
                // After Cancel, no callback runs even two frames later.
                requests.Cancel();
                host.Frames(2);
                Assert.Empty(calls);
                requests.RemoveInactive<SteamUGCQueryCompleted_t>();
                Assert.Equal(0, requests.Count());
            }
        }

        [Fact]
        public void W1_InstalledSubscribedLevelsAreMapsWithTheirTitlesAndFindAndLoadBuildsThem()
        {
            using (TestHost host = new TestHost())
            {
                StoreLevel(host, 2001, "Long bridge", 42, "Bridge");
                // The name must be filled in before the create-room menu opens. The wait lets
                // subscribed levels load.
                host.Run("wait 5", "type PlayerNameInputField._inputField Bob", "click CxLauncher.ShowCreateRoomMenu");
                Map map = CxLauncher.instance.possibleMaps.Last();
                Assert.Equal("Bridge.json", map.toggle.name);
                Assert.Equal("Long bridge", map.toggle.GetComponent<MapSelectionToggle>().Label.text);
                // With no subscribed level the menu has two maps, as the next test shows, so index
                // 2 is the subscribed one.
                host.Run("click CxLauncher.DeselectAllMaps", "toggle CxLauncher.possibleMaps.2.toggle on", "click CxLauncher.DoCreateRoom", "wait 1");
                Assert.Equal("Bridge.json", PhotonNetwork.room.customProperties["maps"]);
                Assert.Equal("CustomLevel", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                // Objects are built in file order, the ground first and then the crate.
                Assert.Equal(new[] { 23, 2 }, EditableObject.editableObjects.Select(e => (int)e.uniqueID));
                Assert.Equal(new PublishedFileId_t(2001), LevelSerializer.currentLevel.WorkshopFileId);
            }
        }

        [Fact]
        public void W1_ItemsNotInstalledOrEmptyAreNoMapsAndAMissingMapIsReported()
        {
            using (TestHost host = new TestHost())
            {
                StoreItem(host, 2002, "Not here", 42, false);
                StoreItem(host, 2003, "Empty", 42, true);
                host.Run("wait 2");
                // An item that is not installed still gets its title recorded, but adds no map.
                Assert.Equal("Not here", LevelSerializer.instance.workshopNamesDictionary[new PublishedFileId_t(2002)]);
                WorkshopLevelPath empty = Assert.Single(LevelSerializer.workshopLevelFiles);
                // An installed but empty item is listed without a JSON file, and this must not be
                // logged as an error.
                Assert.Null(empty.jsonFile);
                Assert.Equal(2, CxLauncher.instance.possibleMaps.Count);
                Assert.DoesNotContain("[Error]", host.Output);

                // An unknown map name shows a dialog instead of loading.
                host.Run("click MenuManager.GoLevelEditor", "wait 0.5", "click LevelSerializer.FindAndLoad Gone.json");
                Assert.Equal("Could not find custom map file", DialogManager.instance.bodyText.text);
            }
        }

        [Fact]
        public void W2_ASavedLevelIsUploadedFromItsFolderAndListedAsTheUsersOwn()
        {
            using (TestHost host = Editor())
            {
                Save(host, "Castle");
                host.Run("click LevelEditor.OpenSteamWorkshopChoice", "click LevelEditor.OpenEasyWorkshopUpload");
                // Opening the upload form closes the choice panel.
                Assert.False(LevelEditor.instance.SteamWorkshopChoicePanel.activeSelf);
                host.Run("show SteamWorkshopUIUpload.m_itemData.ContentPath");
                // The content path is the level's own folder under GetPath, with no trailing
                // separator.
                Assert.Contains("ContentPath = \"" + LevelSerializer.GetPath() + "Castle\"", host.Output);
                host.Run("type SteamWorkshopUIUpload.NAME_INPUT Castle map", "click SteamWorkshopUIUpload.OnUploadButtonClick", "frames 3");
                // In a fresh data folder the first item created gets id 1001.
                Assert.Equal("'Castle map' is Workshop item 1001.", Popup<uMyGUI_PopupText>().Text);
                Assert.Equal(File.ReadAllText(LevelSerializer.GetPath() + "Castle/Castle.json"), Content(host, 1001, "Castle.json"));

                host.Run("click uMyGUI_PopupText.OnButtonClick ok", "click LevelEditor.OpenUpdateFromSubscription", "frames 2");
                // The new item is owned by the user, so it joins the list of items to update.
                Assert.Equal(new[] { "Castle map" }, Popup<uMyGUI_PopupDropdown>().Entries);
            }
        }

        [Fact]
        public void W2_AnUploadWhoseFolderIsGoneFails()
        {
            using (TestHost host = Editor())
            {
                Save(host, "Castle");
                // The item id is handed out before the missing folder makes the upload fail.
                Directory.Delete(LevelSerializer.GetPath() + "Castle", true);
                Upload(host, "Castle map");
                Assert.Equal("Upload Failed", Popup<uMyGUI_PopupText>().Title);
                Assert.Equal("could not upload item 1001: k_EResultInvalidParam", Popup<uMyGUI_PopupText>().Text);
            }
        }

        [Fact]
        public void W3_AnOwnedItemPickedFromTheListIsUpdatedAndStillLoads()
        {
            using (TestHost host = Editor())
            {
                StoreLevel(host, 1001, "Castle", SteamUser.GetSteamID().m_SteamID, "Castle");
                StoreItem(host, 1002, "Other", 42, true);
                host.Run("click LevelEditor.OpenSteamWorkshopChoice", "click LevelEditor.OpenUpdateFromSubscription", "frames 2");
                // Only items owned by the user are listed, so "Other", owned by 42, is left out.
                Assert.Equal(new[] { "Castle" }, Popup<uMyGUI_PopupDropdown>().Entries);
                host.Run("click uMyGUI_PopupDropdown.OnEntryClick 0", "type SteamWorkshopUIUpload.DESCRIPTION_INPUT Taller", "click SteamWorkshopUIUpload.OnUploadButtonClick", "frames 3");
                Assert.Equal("Item Uploaded", Popup<uMyGUI_PopupText>().Title);
                Assert.Contains("\"Description\":\"Taller\"", File.ReadAllText(Path.Combine(host.DataDir, "Workshop", "1001", "item.json")));
                // An update adds a line starting "Update - " to the level file.
                Assert.Contains("\nUpdate - ", Content(host, 1001, "Castle.json"));

                host.Run("click LevelEditor.BackToMenu", "click DialogManager.Yes", "wait 2");
                Assert.Equal("Castle.json", CxLauncher.instance.possibleMaps.Last().toggle.name);
            }
        }

        [Fact]
        public void W3_AnUploadedLevelIsUpdatedFromItsFolderWithTheNewContent()
        {
            using (TestHost host = Editor())
            {
                Save(host, "Castle");
                Upload(host, "Castle map");
                // Placing a palette object and saving again changes the level, and the two map
                // entries later prove that the update sent this new version.
                host.Run("click uMyGUI_PopupText.OnButtonClick ok", "click ObjPaletteButton[2].Click left", "frames 1");
                Save(host, "Castle", true);
                host.Run("click LevelEditor.OpenSteamWorkshopChoice", "click LevelEditor.OpenUpdateWorkshopFromFolder");
                Assert.Equal(new[] { "Castle map" }, Popup<uMyGUI_PopupDropdown>().Entries);
                host.Run("click uMyGUI_PopupDropdown.OnEntryClick 0", "click SteamWorkshopUIUpload.OnUploadButtonClick", "frames 3");
                Assert.Equal("'Castle map' is Workshop item 1001.", Popup<uMyGUI_PopupText>().Text);
                string level = Content(host, 1001, "Castle.json");
                Assert.Equal(File.ReadAllText(LevelSerializer.GetPath() + "Castle/Castle.json"), level);
                Assert.Equal(2, new JSONObject(level)["map"].Count);
            }
        }

        [Fact]
        public void W3_ItemsNotInstalledOrEmptyAreRefusedAndTheListComesBack()
        {
            using (TestHost host = Editor())
            {
                ulong me = SteamUser.GetSteamID().m_SteamID;
                StoreItem(host, 1001, "Missing", me, false);
                StoreItem(host, 1002, "Empty", me, true);
                // Entries are sorted by title, so index 1 is "Missing", which is not installed,
                // and index 0 is "Empty", which has no files.
                host.Run("click LevelEditor.OpenUpdateFromSubscription", "frames 2", "click uMyGUI_PopupDropdown.OnEntryClick 1");
                Assert.Equal("Not Installed", Popup<uMyGUI_PopupText>().Title);
                Assert.Contains("subscribe this item first", Popup<uMyGUI_PopupText>().Text);
                // After each refusal the list reopens within two frames, and no upload form is
                // left open.
                host.Run("frames 2", "click uMyGUI_PopupDropdown.OnEntryClick 0");
                Assert.Contains("sync local files", Popup<uMyGUI_PopupText>().Text);
                host.Run("frames 2");
                Assert.Equal(new[] { "Empty", "Missing" }, Popup<uMyGUI_PopupDropdown>().Entries);
                Assert.Null(Popup<SteamWorkshopPopupUpload>());
            }
        }

        [Fact]
        public void W3_AnUpdateOfAnItemGoneFromTheStoreFailsAndNoFolderMeansNoItems()
        {
            using (TestHost host = Editor())
            {
                // Before any upload there is no item folder, so nothing can be offered.
                host.Run("click LevelEditor.OpenUpdateWorkshopFromFolder");
                Assert.Equal("No Items Found", Popup<uMyGUI_PopupText>().Title);
                Save(host, "Castle");
                Upload(host, "Castle map");
                // The store copy is removed while the local record of the item remains, so the
                // update finds no file.
                Directory.Delete(Path.Combine(host.DataDir, "Workshop", "1001"), true);
                host.Run("click uMyGUI_PopupText.OnButtonClick ok", "click LevelEditor.OpenUpdateWorkshopFromFolder", "click uMyGUI_PopupDropdown.OnEntryClick 0",
                    "click SteamWorkshopUIUpload.OnUploadButtonClick", "frames 3");
                Assert.Equal("could not upload item 1001: k_EResultFileNotFound", Popup<uMyGUI_PopupText>().Text);
            }
        }

        [Fact]
        public void W4_TheFormWritesTheLevelsWorkshopDetailsIntoItsFile()
        {
            using (TestHost host = Editor())
            {
                Save(host, "Castle");
                // Tags are split on commas, trimmed, and blanks dropped, so "castle, old ," gives
                // "castle" and "old". Closing the form writes the details into the level file.
                host.Run("click LevelEditor.OpenWorkshopUploader", "type SteamWorkshopUploader.titleInput Castle map", "type SteamWorkshopUploader.descriptionInput Walls",
                    "type SteamWorkshopUploader.tagsInput castle, old ,", "set SteamWorkshopUploader.visibilityDropdown 2", "click LevelEditor.CloseWorkshopUploader");
                Assert.False(LevelEditor.instance.WorkshopUploaderCanvas.gameObject.activeSelf);
                Level saved = LevelSerializer.instance.DeserializeJson(File.ReadAllText(LevelSerializer.GetPath() + "Castle/Castle.json"));
                Assert.Equal(new object[] { "Castle map", "Walls", 2 }, new object[] { saved.title, saved.description, saved.visibility });
                Assert.Equal(new[] { "castle", "old" }, saved.tags);
                host.Run("click LevelEditor.OpenWorkshopUploader");
                // The form reads the tags back joined by bare commas.
                Assert.Equal("castle,old", LevelEditor.instance.WorkshopUploaderCanvas.tagsInput.text);
            }
        }
    }
}
