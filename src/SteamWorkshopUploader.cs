using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The editor's Workshop form: the current level's title, description, change note, visibility
/// and tags (comma separated). Applying writes them into the level and saves it.
/// </summary>
public class SteamWorkshopUploader : MonoBehaviour
{
    public InputField titleInput;
    public InputField descriptionInput;
    public InputField changenoteInput;
    public InputField tagsInput;
    public Dropdown visibilityDropdown;

    void OnEnable()
    {
        if (LevelSerializer.currentLevel == null)
            LevelSerializer.currentLevel = new Level();

        Level level = LevelSerializer.currentLevel;
        titleInput.text = level.title;
        descriptionInput.text = level.description;
        changenoteInput.text = level.changenote;
        tagsInput.text = string.Join(",", level.tags);
        visibilityDropdown.value = level.visibility;
    }

    public void ApplyChangesAndSaveCurrent()
    {
        Level level = LevelSerializer.currentLevel;
        level.title = titleInput.text;
        level.description = descriptionInput.text;
        level.changenote = changenoteInput.text;
        level.visibility = visibilityDropdown.value;
        level.tags.Clear();
        foreach (string tag in tagsInput.text.Split(','))
        {
            if (tag.Trim().Length > 0)
                level.tags.Add(tag.Trim());
        }
        LevelSerializer.instance.SerializeJson();
    }
}
