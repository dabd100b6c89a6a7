using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// The data of one level file: its name, the whole json, the preview image and the Workshop
/// details that LevelSerializer writes into the file and reads back.
/// </summary>
public class Level
{
    public string mapName = string.Empty;
    public string mapJson = string.Empty;
    public Texture2D mapPreview;

    public string title = string.Empty;
    public string description = string.Empty;
    public string changenote = string.Empty;
    public string metadata = string.Empty;
    public string userSteamID = string.Empty;
    public string publishedfileid = string.Empty;
    public string contentfolder = string.Empty;
    public string previewfile = string.Empty;
    public int visibility;
    public int skybox;
    public List<string> tags = new List<string>();

    public PublishedFileId_t WorkshopFileId = PublishedFileId_t.Invalid;
}

/// <summary>
/// What an editable object serializes beyond its transform: the light values it carries.
/// </summary>
public enum EditableSpecialSerialization
{
    None,
    DirectionalLight,
    PointLight
}
