/*
 * Serializable record pairing a level's JSON file and preview with workshop id and name.
 */
using Steamworks;
using UnityEngine;

[System.Serializable ]
public class WorkshopLevelPath
{
    public string jsonFile;
    public string mapPreview;
    public PublishedFileId_t WorkshopFileId = PublishedFileId_t.Invalid;
    public string workshopName = string.Empty;
}
