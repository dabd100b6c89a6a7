/*
 * Displays one saved level as a clickable entry in the editor. SetLevel fills the thumbnail and
 * name label, and Click sends a single left click either to loading the level through
 * LevelSerializer and closing the load dialog, or, when Load is false, to copying its name into
 * the save-name field. Enabled instances sit in the static loadLevelButtons list.
 */
using Steamworks;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LoadLevelButton : MonoBehaviour
{
    private Level mLevel;

    public RawImage mapImage;

    public TextMeshProUGUI mapNameText;
    private string levelPath;
    /// <summary>
    /// True makes a left click load the level; false makes it fill LevelEditor's save-name input
    /// instead.
    /// </summary>
    public bool Load = true;

    private void OnEnable()
    {
        if (!loadLevelButtons.Contains(this))
        {
            loadLevelButtons.Add(this);
        }
    }

    private void OnDisable()
    {
        if (loadLevelButtons.Contains(this))
        {
            loadLevelButtons.Remove(this);
        }
    }

    public void SetLevel(Level setLevel)
    {
        mLevel = setLevel;
        // The folder is searched only when an image target, a level and a built-in preview all
        // exist; the path is GetPath() joined directly to the map name.
        if (mapImage != null && mLevel != null && mLevel.mapPreview != null)
        {
            string[] filePaths = Directory.GetFiles(LevelSerializer.GetPath() + mLevel.mapName);  

            bool found = false;
            string file = string.Empty;
            // Each match overwrites file, so with several names ending in lowercase ".jpg" the
            // last one listed wins; with none, the level's mapPreview is shown.
            foreach (var filePath in filePaths)
            {
                Debug.Log(filePath);
                if (filePath.EndsWith(".jpg"))
                {
                    found = true;
                    file = filePath;
                }
            }

            if (found)
            {
                mapImage.texture = Utils.LoadTextureFromFile(file);
            }
            else
            {
                mapImage.texture = mLevel.mapPreview;
            }
        }
        if (mLevel != null)
        {
            mapNameText.text = mLevel.mapName;
        }
    }

    public void Click(BaseEventData data)
    {
        PointerEventData pointerData = data as PointerEventData;

        GameObject pressed = pointerData.pointerPress;

        // Only clickCount 1 is acted on, so double clicks and the middle button do nothing.
        if (pointerData.button == PointerEventData.InputButton.Left)
        {
            //SINGLE LEFT CLICK GOOD
            if (pointerData.clickCount == 1)
            {
                OnLeftSingleClick(pressed);
            }
        }
        else if (pointerData.button == PointerEventData.InputButton.Right)
        {
            if (pointerData.clickCount == 1)
            {
                OnRightSingleClick(pressed);
            }
        }
    }

    private void OnLeftSingleClick(GameObject pressed)
    {
        if (Load)
        {
            if (LevelSerializer.instance != null)
            {
                LevelSerializer.instance.lastFolderLoadedOrSaved = LevelSerializer.GetPath() + mLevel.mapName;
                Debug.Log("LEVEL FOLDER " + LevelSerializer.instance.lastFolderLoadedOrSaved);
                LevelSerializer.instance.DeserializeJson(mLevel.mapJson, true, false);
                LevelEditor.instance.CloseLoadLevelDialog();
            }
        }
        else
        {
            if (LevelEditor.instance != null && mLevel != null)
            {
                LevelEditor.instance.saveMapNameInput.text = mLevel.mapName;
            }
        }
    }

    private void OnRightSingleClick(GameObject pressed)
    {
    }

    /// <summary>
    /// The Contains checks in OnEnable and OnDisable keep each button listed at most once.
    /// </summary>
    public static List<LoadLevelButton> loadLevelButtons = new List<LoadLevelButton>();
}
