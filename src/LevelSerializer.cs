using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Steamworks;
#if UNITY_EDITOR
using UnityEditor;
#endif
using TorsaNex.Steam.Data.Internal;
using System.Linq;
using TorsaNex.Steam.Data;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using RTEditor;
using Debug = UnityEngine.Debug;
using ErrorEventArgs = TorsaNex.Steam.Data.ErrorEventArgs;
using System;

public class LevelSerializer : MonoBehaviour
{
    #region Global Declarations

    [HideInInspector]
    public static string mapDirectoryEditor = "Assets/Resources/Levels";
    [HideInInspector]
    public static string mapDirectoryBuild = "/Resources/Levels";
    [HideInInspector]
    public static string mapFileExtension = ".json";

    public static Level currentLevel;
    public static string currentMapJson = string.Empty;

    public string mapName = "test";

    [EasyEditor.Inspector(group = "Editor Objects")]
    public List<LevelEditorObject> levelEditorObjects = new List<LevelEditorObject>();
    string toSaveJson;
    [HideInInspector]
    public bool showEditableObjects;


    #endregion

    #region Singleton Stuff

    public static bool isShuttingDown;

    public static LevelSerializer _instance;

    void OnApplicationQuit()
    {
        isShuttingDown = true;
    }

    public static LevelSerializer instance
    {
        get
        {
            if (_instance == null && !isShuttingDown)
            {
                _instance = FindObjectOfType<LevelSerializer>();
                if (!_instance)
                {
                    var go = (GameObject)Instantiate(Resources.Load("LevelSerializer"));
                    go.name = "LevelSerializer";
                    _instance = go.GetComponent<LevelSerializer>();

                }
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    #endregion

    private WorkshopRequestList m_pendingRequests;
    int screenshotwidth, screneshotheight;
    public string lastFolderLoadedOrSaved = string.Empty;

    [UnityEngine.SerializeField, EasyEditor.ReadOnly]
    private int nextOpenID;
    private void HandleError(string p_logPrefix, ErrorEventArgs p_error)
    {
        UnityEngine.Debug.LogError(p_logPrefix + p_error.ErrorMessage);
    }

    void Awake()
    {
        if (isShuttingDown)
            return;

        m_pendingRequests = new WorkshopRequestList((string p_errorMsg) => { HandleError(string.Empty, new ErrorEventArgs(p_errorMsg)); });

        SteamManager.Instance.CheckSteamManager();
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(this.gameObject);
            return;
        }
    }

    public Texture2D mapPreviewImage;

    #region Workshop

    public static List<WorkshopLevelPath> workshopLevelFiles = new List<WorkshopLevelPath>();

    public Dictionary<PublishedFileId_t, string> workshopNamesDictionary = new Dictionary<PublishedFileId_t, string>();

    void QuerySpecificItem(PublishedFileId_t field)
    {
        UGCQueryHandle_t m_workshopItemQuery = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { field }, 1);

        Execute<SteamUGCQueryCompleted_t>(SteamUGC.SendQueryUGCRequest(m_workshopItemQuery), OnSpecificItemCallCompleted);
    }

    void OnSpecificItemCallCompleted(SteamUGCQueryCompleted_t p_callback, bool p_bIOFailure)
    {
        if (!p_bIOFailure)
        {

            for (uint i = 0; i < p_callback.m_unNumResultsReturned; i++)
            {
                SteamUGCDetails_t resultOut;
                if (SteamUGC.GetQueryUGCResult(p_callback.m_handle, i, out resultOut))
                {
                    workshopNamesDictionary[resultOut.m_nPublishedFileId] = resultOut.m_rgchTitle;

                    Debug.Log(resultOut.m_nPublishedFileId + " / " + Get.ColorString(resultOut.m_rgchTitle, Color.green));

                }
            }
        }
        SteamUGC.ReleaseQueryUGCRequest(p_callback.m_handle);
    }

    public void Execute<T>(SteamAPICall_t p_steamCall, CallResult<T>.APIDispatchDelegate p_onCompleted)
    {
        CallResult<T> callresult = CallResult<T>.Create(p_onCompleted);
        callresult.Set(p_steamCall, null);
        m_pendingRequests.Add(callresult);
    }

    public void FindWorkshopItems()
    {
        Debug.Log(Get.ColorString("GetNumSubscribedItems() : ", Color.cyan) + SteamUGC.GetNumSubscribedItems());
        int itemsNumber = (int)SteamUGC.GetNumSubscribedItems();
        PublishedFileId_t[] PublishedFileID = new PublishedFileId_t[itemsNumber];

        uint numberOfitems = SteamUGC.GetSubscribedItems(PublishedFileID, (uint)PublishedFileID.Length);

        workshopLevelFiles.Clear();

        for (int i = 0; i < PublishedFileID.Length; i++)
        {
            print("SteamUGC.GetSubscribedItems(" + PublishedFileID + ", (uint)PublishedFileID.Length) : " + numberOfitems + " -- " + PublishedFileID[i]);

            ulong SizeOnDisk;
            string Folder;
            uint punTimeStamp;
            bool success = SteamUGC.GetItemInstallInfo(PublishedFileID[i], out SizeOnDisk, out Folder, 1024, out punTimeStamp);

            QuerySpecificItem(PublishedFileID[i]);

            Debug.Log(Get.ColorString("GetItemInstallInfo(m_PublishedFileId, out SizeOnDisk, out Folder, 1024, out punTimeStamp) : ", Color.cyan) + success + " -- " + SizeOnDisk + " -- " + Folder + " -- " + punTimeStamp);

            if (success)
            {
                WorkshopLevelPath ReturnPath = new WorkshopLevelPath();
                string[] fileList = Directory.GetFiles(Folder);
                foreach (string file in fileList)
                {
                    ReturnPath.WorkshopFileId = PublishedFileID[i];
                    Debug.Log("Found file: " + Get.ColorString(file, Color.cyan));
                    if (Path.GetFileName(file).ToLower().EndsWith(".json")) { ReturnPath.jsonFile = file; }
                    if (Path.GetFileName(file).ToLower().EndsWith(".jpg") || Path.GetFileName(file).ToLower().EndsWith(".png") || Path.GetFileName(file).ToLower().EndsWith(".jpeg")) { ReturnPath.mapPreview = file; }
                }
                Debug.Log("Map: " + Get.ColorString(ReturnPath.jsonFile, Color.white) + " " + Get.ColorString(ReturnPath.mapPreview, Color.yellow));

                workshopLevelFiles.Add(ReturnPath);
            }
        }
    }

    #endregion

    
    void OnDestroy()
    {
    }

    [EasyEditor.Inspector(group = "Editor Objects")]
    public void UpdateEditorObjects()
    {

    }

    [EasyEditor.Inspector(group = "Serialize")]
    public void Test()
    {
        Debug.Log(AmountOfDecimals(3.3f));
    }

    public Material[] SkyboxMaterial;

    public string ConvertImageToString(Texture2D tex)
    {
        return Convert.ToBase64String(tex.EncodeToPNG());
    }

    public static string GetPath()
    {
        string savePath = null;
        if (UnityEngine.Application.isEditor) { savePath = Application.dataPath + mapDirectoryEditor.Substring(6) + "/"; } else
        {
            if (!Directory.Exists(Application.persistentDataPath + mapDirectoryBuild)) { Directory.CreateDirectory(Application.persistentDataPath + mapDirectoryBuild); }
            savePath = Application.persistentDataPath + mapDirectoryBuild + "/";
        }
        return savePath;
    }

    [EasyEditor.Inspector(group = "Save")]
    public void SaveJson(string saveJson = "", string filename = "")
    {
        string mapFolder = GetPath() + mapName.Trim();
        string savePath = mapFolder + "/" + mapName.Trim() + mapFileExtension;
        bool mapPathInside = IsInsideLevelsFolder(mapFolder) && IsInsideLevelsFolder(savePath);

        if (mapPathInside && !Directory.Exists(GetPath() + "/" + mapName.Trim())) { Directory.CreateDirectory(GetPath() + "/" + mapName.Trim()); }

        if (!string.IsNullOrEmpty(filename))
        {
            savePath = filename;
        }
        else if (!mapPathInside)
        {
            Debug.LogError("Invalid map name: " + mapName);
            return;
        }

        if (string.IsNullOrEmpty(saveJson)) { saveJson = toSaveJson; }

        using (FileStream fs = new FileStream(savePath, FileMode.Create))
        { // Saves the file to the datapath and overwrites if needed
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(saveJson);
            }
        }
        lastFolderLoadedOrSaved = Path.GetDirectoryName(savePath);
    }

    private static bool IsInsideLevelsFolder(string path)
    {
        string basePath = Path.GetFullPath(GetPath());
        string fullPath = Path.GetFullPath(path);
        return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    [EasyEditor.Inspector]
    public void TestDeserialize()
    {
        DeserializeJson(toSaveJson, true);
    }

    [EasyEditor.Inspector]
    public void TestByteStuff()
    {
        byte[] bytes = JsonToBytes(currentMapJson);
        string sameJson = GetJsonFromBytes(bytes);

        Debug.Log(Get.ColorString(currentMapJson, Color.cyan));
        Debug.Log(Get.ColorString(bytes.ToString(), Color.red));
        Debug.Log(Get.ColorString(sameJson, Color.yellow));
    }

    public static byte[] JsonToBytes(string inputJson)
    {
        return System.Text.Encoding.ASCII.GetBytes(inputJson);
    }

    public static string GetJsonFromBytes(byte[] jsonBytes)
    {
        return System.Text.Encoding.ASCII.GetString(jsonBytes);
    }

    public static void OpenFolder(string path)
    {
        if (IsInWinOS)
        {
            OpenInWin(path);
        }
        else if (IsInMacOS)
        {
            OpenInMac(path);
        }
        else
        {
            OpenInWin(path);
            OpenInMac(path);
        }
    }

    public void OpenLevelsFolder()
    {
        string savePath;

        if (UnityEngine.Application.isEditor) { savePath = Application.dataPath + mapDirectoryEditor.Substring(6) + "/"; }
        else
        {
            if (!Directory.Exists(Application.persistentDataPath + mapDirectoryBuild)) { Directory.CreateDirectory(Application.persistentDataPath + mapDirectoryBuild); }
            savePath = Application.persistentDataPath + mapDirectoryBuild + "/";
        }

        OpenFolder(savePath);
    }

    public static bool IsInMacOS
    {
        get { return (SystemInfo.operatingSystem.IndexOf("Mac OS") != -1); }
    }

    public static bool IsInWinOS
    {
        get { return (SystemInfo.operatingSystem.IndexOf("Windows") != -1); }
    }

    public static void OpenInMac(string path)
    {
        bool openInsidesOfFolder = false;

        string macPath = path.Replace("\\", "/"); // windows to mac

        if (Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        if (!macPath.StartsWith("\""))
        {
            macPath = "\"" + macPath;
        }

        if (!macPath.EndsWith("\""))
        {
            macPath = macPath + "\"";
        }

        string arguments = (openInsidesOfFolder ? "" : "-R ") + macPath;

        try
        {
            Process.Start("open", arguments);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            // tried to open mac finder in windows
            // just silently skip error
            // we currently have no platform define for the current OS we are in, so we resort to this
            e.HelpLink = ""; // do anything with this variable to silence warning about not using it
        }
    }

    public static void OpenInWin(string path)
    {
        bool openInsidesOfFolder = false;

        // try windows
        string winPath = path.Replace("/", "\\"); // windows explorer doesn't like slashes

        if (Directory.Exists(winPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        try
        {
            Process.Start("explorer.exe", (openInsidesOfFolder ? "/root," : "/select,") + winPath);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            // tried to open win explorer in mac
            // just silently skip error
            // we currently have no platform define for the current OS we are in, so we resort to this
            e.HelpLink = ""; // do anything with this variable to silence warning about not using it
        }
    }

    [EasyEditor.Inspector(group = "Serialize")]
    public string SerializeJson(List<EditableObject> serializeList = null, Level serializeLevel = null, bool additive = false)
    {
        if (serializeList == null) { serializeList = EditableObject.editableObjects; }

        string json = string.Empty;

        List<JSONObject> jsonList = new List<JSONObject>();

        var loadLevelJson = new JSONObject(JSONObject.Type.OBJECT);

        var mapJson = new JSONObject(JSONObject.Type.OBJECT);

        JSONObject mapJsonArray = new JSONObject(JSONObject.Type.ARRAY);
        if (serializeLevel != null)
        {
            loadLevelJson = new JSONObject(serializeLevel.mapJson);
            if (loadLevelJson.HasField("map"))
            {
                mapJsonArray = loadLevelJson["map"];
            }
            else
            {
                mapJsonArray = null;
            }
        }
        if (!additive)
        {
            if (currentLevel == null) { currentLevel = new Level(); }

            loadLevelJson.SetField("changenote", serializeLevel != null ? serializeLevel.changenote : currentLevel.changenote);
            loadLevelJson.SetField("usersteamid", serializeLevel != null ? serializeLevel.userSteamID : currentLevel.userSteamID);
            loadLevelJson.SetField("publishedfileid", serializeLevel != null ? serializeLevel.publishedfileid : currentLevel.publishedfileid);
            loadLevelJson.SetField("contentfolder", serializeLevel != null ? serializeLevel.contentfolder : currentLevel.contentfolder);
            loadLevelJson.SetField("previewfile", serializeLevel != null ? serializeLevel.previewfile : currentLevel.previewfile);
            loadLevelJson.SetField("visibility", serializeLevel != null ? serializeLevel.visibility : currentLevel.visibility);
            loadLevelJson.SetField("title", serializeLevel != null ? serializeLevel.title : currentLevel.title);
            loadLevelJson.SetField("description", serializeLevel != null ? serializeLevel.description : currentLevel.description);
            loadLevelJson.SetField("metadata", serializeLevel != null ? serializeLevel.metadata : currentLevel.metadata);
            loadLevelJson.SetField("sky", serializeLevel != null ? serializeLevel.skybox : currentLevel.skybox);
            loadLevelJson.RemoveField("tags");

        }

        List<JSONObject> tagList = new List<JSONObject>();
        JSONObject tagArray = new JSONObject(JSONObject.Type.ARRAY);
        if (!additive)
        {
            for (int t = 0; t < (serializeLevel != null ? serializeLevel.tags.Count : currentLevel.tags.Count); t++)
            {
                JSONObject individualTag = new JSONObject(JSONObject.Type.OBJECT);
                individualTag.SetField("tag", serializeLevel != null ? serializeLevel.tags[t] : currentLevel.tags[t]);
                tagList.Add(individualTag);
            }
            foreach (JSONObject json2 in tagList)
            {
                tagArray.Add(json2);
            }

            loadLevelJson.SetField("tags", tagArray);
        }

        if (serializeLevel != null)
        {
            json = loadLevelJson.ToString();
        }
        else
        {
            loadLevelJson.SetField("name", mapName);

            for (int i = 0; i < serializeList.Count; i++)
            {
                EditableObject editable = serializeList[i];

                //Saving the general object information by using the list of EditableObject
                var data = new JSONObject(JSONObject.Type.OBJECT);

                data.SetField("uid", editable.uniqueID);

                Debug.Log("Serializing object with name [" + Get.ColorString(editable.name, Color.cyan) + "] with UDID [" + Get.ColorString(editable.uniqueID, Color.yellow) + "]");

                data.SetField("x", AmountOfDecimals(editable.transform.position.x) <= 3 ? editable.transform.position.x.ToString(CultureInfo.InvariantCulture) : editable.transform.position.x.ToString("N3", CultureInfo.InvariantCulture));
                data.SetField("y", AmountOfDecimals(editable.transform.position.y) <= 3 ? editable.transform.position.y.ToString(CultureInfo.InvariantCulture) : editable.transform.position.y.ToString("N3", CultureInfo.InvariantCulture));
                data.SetField("z", AmountOfDecimals(editable.transform.position.z) <= 3 ? editable.transform.position.z.ToString(CultureInfo.InvariantCulture) : editable.transform.position.z.ToString("N3", CultureInfo.InvariantCulture));

                data.SetField("rx", AmountOfDecimals(editable.transform.rotation.eulerAngles.x) <= 3 ? editable.transform.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture) : editable.transform.rotation.eulerAngles.x.ToString("N3", CultureInfo.InvariantCulture));
                data.SetField("ry", AmountOfDecimals(editable.transform.rotation.eulerAngles.y) <= 3 ? editable.transform.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture) : editable.transform.rotation.eulerAngles.y.ToString("N3", CultureInfo.InvariantCulture));
                data.SetField("rz", AmountOfDecimals(editable.transform.rotation.eulerAngles.z) <= 3 ? editable.transform.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture) : editable.transform.rotation.eulerAngles.z.ToString("N3", CultureInfo.InvariantCulture));

                data.SetField("sx", AmountOfDecimals(editable.transform.localScale.x) <= 3 ? editable.transform.localScale.x.ToString(CultureInfo.InvariantCulture) : editable.transform.localScale.x.ToString("N3", CultureInfo.InvariantCulture));
                data.SetField("sy", AmountOfDecimals(editable.transform.localScale.y) <= 3 ? editable.transform.localScale.y.ToString(CultureInfo.InvariantCulture) : editable.transform.localScale.y.ToString("N3", CultureInfo.InvariantCulture));
                data.SetField("sz", AmountOfDecimals(editable.transform.localScale.z) <= 3 ? editable.transform.localScale.z.ToString(CultureInfo.InvariantCulture) : editable.transform.localScale.z.ToString("N3", CultureInfo.InvariantCulture));

                bool serializeFloatOne = false;
                bool serializeFloatTwo = false;
                bool serializeFloatThree = false;
                bool serializeBoolean = false;
                bool serializeColor = false;

                switch (serializeList[i].specialSerialization)
                {
                    case EditableSpecialSerialization.DirectionalLight:

                        serializeFloatOne = true;
                        serializeFloatTwo = true;
                        serializeBoolean = true;
                        serializeColor = true;
                        break;

                    case EditableSpecialSerialization.PointLight:

                        serializeFloatOne = true;
                        serializeFloatTwo = true;
                        serializeFloatThree = true;
                        serializeBoolean = true;
                        serializeColor = true;
                        break;
                }

                if (serializeFloatOne)
                {
                    data.SetField("f1", AmountOfDecimals(editable.floatOne) <= 3 ? editable.floatOne.ToString(CultureInfo.InvariantCulture) : editable.floatOne.ToString("N3", CultureInfo.InvariantCulture));
                }
                if (serializeFloatTwo)
                {
                    data.SetField("f2", AmountOfDecimals(editable.floatTwo) <= 3 ? editable.floatTwo.ToString(CultureInfo.InvariantCulture) : editable.floatTwo.ToString("N3", CultureInfo.InvariantCulture));
                }
                if (serializeFloatThree)
                {
                    data.SetField("f3", AmountOfDecimals(editable.floatThree) <= 3 ? editable.floatThree.ToString(CultureInfo.InvariantCulture) : editable.floatThree.ToString("N3", CultureInfo.InvariantCulture));
                }

                if (serializeBoolean)
                {
                    data.SetField("bl", editable.boolean ? 1 : 0);
                }

                if (serializeColor)
                {
                    data.SetField("chx", Get.ColorToHex(editable.color));
                    Debug.Log("Serializing color for object " + editable.gameObject.name + " Color is " + Get.ColorString(Get.ColorToHex(editable.color), editable.color));
                }

                if (serializeList[i].specialSerialization != EditableSpecialSerialization.None)
                {
                    editable.ExecuteSpecialSerializers();
                }

                jsonList.Add(data);
            }
            foreach (JSONObject json2 in jsonList) { mapJsonArray.Add(json2); }

            loadLevelJson.SetField("map", mapJsonArray);

            if (!additive)
            {
                if (mapPreviewImage != null) { loadLevelJson.SetField("img", ConvertImageToString(mapPreviewImage)); }
            }

            toSaveJson = loadLevelJson.ToString();
            json = toSaveJson;
            if (!additive) { SaveJson(toSaveJson); }
        }





        return json;

    }

    public Level DeserializeJson(string givenJson, bool fullLoad = false, bool additive = false)
    {
        JSONObject json = new JSONObject(givenJson);

        JSONObject loadObjectData;

        if (json.HasField("map"))
        {
            loadObjectData = json["map"];
        }
        else
        {
            return null;
        }

        Level level = new Level();

        level.mapJson = givenJson;

        if (additive) { EditorObjectSelection.Instance.ClearSelection(true); }

        if (!additive)
        {
            if (json.HasField("name"))
            {
                level.mapName = json.GetField("name").str;
            }
            if (json.HasField("img"))
            {
                level.mapPreview = ConvertTextImageToTexture(json["img"].str, 256, 256);
            }
            if (json.HasField("changenote"))
            {
                level.changenote = json.GetField("changenote").str;
            }
            if (json.HasField("usersteamid"))
            {
                level.userSteamID = json.GetField("usersteamid").str;
            }
            if (json.HasField("publishedfileid"))
            {
                level.publishedfileid = json.GetField("publishedfileid").str;
            }
            if (json.HasField("contentfolder"))
            {
                level.contentfolder = json.GetField("contentfolder").str;
            }
            if (json.HasField("previewfile"))
            {
                level.previewfile = json.GetField("previewfile").str;
            }
            if (json.HasField("visibility"))
            {
                level.visibility = (int)json.GetField("visibility").i;
            }
            if (json.HasField("title"))
            {
                level.title = json.GetField("title").str;
            }
            if (json.HasField("description"))
            {
                level.description = json.GetField("description").str;
            }
            if (json.HasField("sky"))
            {
                level.skybox = (int)json.GetField("sky").i;
            }
            if (json.HasField("metadata"))
            {
                level.metadata = json.GetField("metadata").str;
            }
            if (json.HasField("tags"))
            {
                JSONObject tagsJson = json["tags"];
                for (int i = 0; i < tagsJson.Count; i++)
                {
                    level.tags.Add(tagsJson[i].GetField("tag").str);
                }
            }
        }
        if (fullLoad || additive)
        {

            Debug.Log(Get.ColorString("Starting to Load Level from Json", Color.white) + Get.ColorString(" Total tiles: ", Color.cyan) + Get.ColorString(loadObjectData.Count, Color.white));

            if (!additive)
            {
                mapName = level.mapName;
                ClearLevel();
            }

            for (var i = 0; i < loadObjectData.Count; i++)
            {

                JSONObject json2 = loadObjectData[i];

                try
                {
                    EditableObject prefab = GetObjectPrefabFromUniqueID((int)json2["uid"].i);

                    if (prefab)
                    {
                        EditableObject newObject = ObjectPoolExtensions.Spawn(prefab, new Vector3(float.Parse(json2["x"].str, CultureInfo.InvariantCulture), float.Parse(json2["y"].str, CultureInfo.InvariantCulture), float.Parse(json2["z"].str, CultureInfo.InvariantCulture)));

                        if (additive) { EditorObjectSelection.Instance.AddObjectToSelection(newObject.gameObject, false); }

                        newObject.editorObj = GetLevelEditorObjectFormUniqueID((int)json2["uid"].i);

                        if (json2["rx"].str != null && json2["ry"].str != null && json2["rz"].str != null)
                        {
                            newObject.transform.rotation = Quaternion.Euler(new Vector3(float.Parse(json2["rx"].str, CultureInfo.InvariantCulture), float.Parse(json2["ry"].str, CultureInfo.InvariantCulture), float.Parse(json2["rz"].str, CultureInfo.InvariantCulture)));
                        }
                        newObject.transform.localScale = new Vector3(float.Parse(json2["sx"].str, CultureInfo.InvariantCulture), float.Parse(json2["sy"].str, CultureInfo.InvariantCulture), float.Parse(json2["sz"].str, CultureInfo.InvariantCulture));

                        newObject.uniqueID = (ushort)json2["uid"].i;
                        if (json2.HasField("f1")) { newObject.floatOne = float.Parse(json2["f1"].str, CultureInfo.InvariantCulture); }
                        if (json2.HasField("f2")) { newObject.floatTwo = float.Parse(json2["f2"].str, CultureInfo.InvariantCulture); }
                        if (json2.HasField("f3")) { newObject.floatThree = float.Parse(json2["f3"].str, CultureInfo.InvariantCulture); }
                        if (json2.HasField("bl")) { newObject.boolean = json2["bl"].i == 1 ? true : false; }
                        if (prefab.serializeColor && json2.HasField("chx")) { newObject.color = Get.HexToColor(json2["chx"].str); Debug.Log(newObject.gameObject.name + " " + Get.ColorString(json2["chx"].str, Get.HexToColor(json2["chx"].str)) + " Color found is " + Get.ColorString(newObject.color.ToString(), newObject.color)); }

                        newObject.ExecuteSpecialSerializers();
                    }

                }
                catch (Exception e)
                {
                    Debug.Log("Found error while loading object " + json2["uid"].str + " " + Get.ColorString(e.Message, Color.red) + " / " + e.StackTrace);
                }
            }
            if (!additive)
            {
                if (json.HasField("img"))
                {
                    json.RemoveField("img");
                }

                currentMapJson = json.ToString();

                Debug.Log(Get.ColorString("Loaded ", Color.cyan) + currentMapJson);

                currentLevel = level;
                SetSkybox(currentLevel.skybox);
            }


        }

        if (WhatTheBox.CGameManager.Instance != null)
        {
            WhatTheBox.CGameManager.Instance.TryBounds();

            WhatTheBox.SpawnPoint.RepickRandomPoints();

            if (WhatTheBox.CPlayerManager.myPlayer != null)
            {
                WhatTheBox.CPlayerManager.myPlayer.transform.position = WhatTheBox.SpawnPoint.GetRealRandomIsolatedFloorPos(WhatTheBox.CPlayerManager.myPlayer.SpawnTeam).Above(1);
            }
        }
        return level;
    }

    [EasyEditor.Inspector(group = "Load")]
    public void LoadJson()
    {
        string fullFilePath = GetPath() + mapName.Trim() + "/" + mapName.Trim() + mapFileExtension;

        if (!IsInsideLevelsFolder(fullFilePath))
        {
            Debug.Log("Couldn't find file");
            return;
        }

        try
        {
            StreamReader sr = new StreamReader(fullFilePath);
            string line = sr.ReadToEnd();
            sr.Close();
            Debug.Log(line);
            toSaveJson = line;
        }
        catch (Exception)
        {
            Debug.Log("Couldn't find file");
        }
    }

    int AmountOfDecimals(float dec)
    {
        int[] bits = decimal.GetBits((decimal)dec);
        byte[] b = BitConverter.GetBytes(bits[3]);
        return b[2];
    }

    public EditableObject GetObjectPrefabFromUniqueID(int id)
    {
        for (int i = 0; i < levelEditorObjects.Count; i++)
        {
            if (levelEditorObjects[i].id == (ushort)id) { return levelEditorObjects[i].Prefab; }
        }
        return null;
    }

    public LevelEditorObject GetLevelEditorObjectFormUniqueID(int id)
    {
        for (int i = 0; i < levelEditorObjects.Count; i++)
        {
            if (levelEditorObjects[i].id == (ushort)id) { return levelEditorObjects[i]; }
        }
        return null;
    }

    public virtual void TakeMapPreviewImage(Action<Texture2D> textureCallback)
    {
        screenshotwidth = Screen.width;
        screneshotheight = Screen.height;

        Texture2D tex = new Texture2D(screenshotwidth, screneshotheight);

        StartCoroutine(TakeScreenshotCoroutine(textureCallback, tex));
    }

    protected virtual IEnumerator TakeScreenshotCoroutine(Action<Texture2D> resultTexture, Texture2D tex)
    {
        LevelEditor.instance.levelEditorMenu.gameObject.SetActive(false);

        yield return new WaitForEndOfFrame();

        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        tex.Apply();
        TextureScale.Bilinear(tex, 256, 256);
        tex.Apply();
        yield return 0;
        resultTexture.Invoke(tex);

        LevelEditor.instance.levelEditorMenu.gameObject.SetActive(true);
    }

    protected virtual void AssignMapPreviewImage(Texture2D tex)
    {
        mapPreviewImage = tex;

        SerializeJson();
    }

    public Texture2D ConvertTextImageToTexture(string base64Image, int width, int height)
    {

        byte[] bytes = System.Convert.FromBase64String(base64Image);
        Texture2D tex = new Texture2D(width, height);
        tex.LoadImage(bytes);

        return tex;

    }

    public void AttemptSave()
    {
        if (LevelEditor.instance != null)
        {
            mapName = LevelEditor.instance.saveMapNameInput.text.Trim();

            bool isAlreadyOnList = false;

            for (int i = 0; i < LevelEditor.instance.mLevels.Count; i++)
            {
                if (LevelEditor.instance.mLevels[i] != null && LevelEditor.instance.mLevels[i].mapName == mapName) { isAlreadyOnList = true; }
            }

            if (isAlreadyOnList)
            {
                DialogManager.PopUpDialog("Overwriting file", "There is already a map with the same name, are you sure you want to overwrite it?", DialogManager.DialogType.YesNoDialog, SaveMap);
            }
            else
            {
                SaveMap();
            }

            LevelEditor.instance.CloseSaveLevelDialog();
        }
    }

    [EasyEditor.Inspector(group = "Save")]
    public void SaveMap()
    {
        TakeMapPreviewImage(AssignMapPreviewImage);
    }

    public void FindAndLoad(string mapName)
    {
        string savePath = GetPath();

        Debug.Log(savePath + " Tryign to load custom map");

        bool found = false;

        for (int i = 0; i < workshopLevelFiles.Count; i ++)
        {
            string[] file = { workshopLevelFiles[i].jsonFile };
            Debug.Log("Found file: " + Get.ColorString(file[0], Color.cyan) + " looking for " + mapName);

            if (Path.GetFileName(file[0]) == mapName)
            {
                try
                {
                    StreamReader sr = new StreamReader(file[0]);
                    string line = sr.ReadToEnd();
                    sr.Close();

                    instance.lastFolderLoadedOrSaved = file[0];
                    Level loadedLevel = instance.DeserializeJson(line, true);
                    loadedLevel.WorkshopFileId = workshopLevelFiles[i].WorkshopFileId;
                    if (!string.IsNullOrEmpty(workshopLevelFiles[i].mapPreview))
                    {
                        loadedLevel.previewfile = workshopLevelFiles[i].mapPreview;
                        loadedLevel.mapPreview = Utils.LoadTextureFromFile(loadedLevel.previewfile);
                    }
                    found = true;
                }
                catch (Exception e)
                {
                    DialogManager.PopUpDialog("Error Loading Custom Map", "Error loading custom map " + e, DialogManager.DialogType.OkDialog, BackToMenu);
                }

                Debug.Log(file[0]);
            }
        }

        if (!found)
        {
            string[] directories = Directory.GetDirectories(savePath);
            foreach (string directory in directories)
            {
                string[] files = Directory.GetFiles(directory);
                foreach (string file in files)
                {
                    Debug.Log("Found file: " + Get.ColorString(file, Color.cyan) + " looking for " + mapName);

                    if (Path.GetFileName(file) == mapName)
                    {
                        try
                        {
                            StreamReader sr = new StreamReader(file);
                            string line = sr.ReadToEnd();
                            sr.Close();

                            instance.lastFolderLoadedOrSaved = file;
                            instance.DeserializeJson(line, true);
                            found = true;
                        }
                        catch (Exception e)
                        {
                            DialogManager.PopUpDialog("Error Loading Custom Map", "Error loading custom map " + e, DialogManager.DialogType.OkDialog, BackToMenu);
                        }

                        Debug.Log(file);
                    }
                }
            }
        }

        if (!found)
        {
            DialogManager.PopUpDialog("Error Loading Custom Map", "Could not find custom map file", DialogManager.DialogType.OkDialog, BackToMenu);
        }

    }

    int lastSetSkybox;

    public void SetSkybox(int skyboxNumber)
    {
        lastSetSkybox = skyboxNumber;
        if (LevelSerializer.currentLevel != null) { LevelSerializer.currentLevel.skybox = lastSetSkybox; }

        RenderSettings.skybox = LevelSerializer.instance.SkyboxMaterial[skyboxNumber];
    }

    public void BackToMenu()
    {
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("Loader");
    }

    public void ClearLevel()
    {
        if (EditorObjectSelection.Instance != null){ EditorObjectSelection.Instance.ClearSelection(false); }

        for (int i = EditableObject.editableObjects.Count - 1; i >= 0; i--)
        {
            if (EditableObject.editableObjects[i].deletable)
            {
                EditableObject.editableObjects[i].Recycle();
            }
        }

        EditableObject.editableObjects.Clear();
        EditableObject.editableDict.Clear();

        if (LevelEditor.instance)
        {
            LevelEditor.instance.selectedObjList.Clear();
            HierarchyButton.CleanHierarchyOfGarbage();
        }

        SetSkybox(0);
        if (LevelEditor.instance != null) { HierarchyButton.CleanHierarchyOfGarbage(); }
    }
}
