/*
 * Keeps a map-selection toggle's checkmark, background and label colours matching the Toggle's
 * isOn state. ClickedToggle does the restyling and Update reruns it on a timer, so the look
 * catches up even if isOn changes without a click. Workshop maps can swap their label for a name
 * from LevelSerializer. Enabled toggles are listed in mapSelectionToggles.
 */
using Steamworks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapSelectionToggle : MonoBehaviour
{
    public Image otherBackground;

    public Color otherBackgroundOff;
    public Color otherBackgroundOn;

    public string mapName;

    public TextMeshProUGUI Label;

    public Image checkmarkImage;
    public Image backgroundImage;

    public PublishedFileId_t workshopId = PublishedFileId_t.Invalid;

    public Toggle mToggle;

    private void OnEnable()
    {
        if (!mapSelectionToggles.Contains(this))
        {
            mapSelectionToggles.Add(this);
        }
    }

    private void OnDisable()
    {
        if (mapSelectionToggles.Contains(this))
        {
            mapSelectionToggles.Remove(this);
        }
    }

    public void UpdateWorkshopName()
    {
        // The label changes only for a valid id that has a non-empty name in the dictionary;
        // otherwise it keeps its text.
        if (workshopId != PublishedFileId_t.Invalid &&
            LevelSerializer.instance.workshopNamesDictionary.ContainsKey(workshopId) && !string.IsNullOrEmpty(LevelSerializer.instance.workshopNamesDictionary[workshopId]))
        {
            Label.text = LevelSerializer.instance.workshopNamesDictionary[workshopId];
        }
    }

    public static List<MapSelectionToggle> mapSelectionToggles = new List<MapSelectionToggle>();

    public void ClickedToggle()
    {
        checkmarkImage.gameObject.SetActive(mToggle.isOn);

        otherBackground.color = mToggle.isOn ? otherBackgroundOn : otherBackgroundOff;
        // When off, the label takes the same colour as the off background.
        Label.color = mToggle.isOn ? Color.white : otherBackgroundOff;
    }

    float lastTimeUpdatedToggle;

    void Update()
    {
        // The refresh is throttled through Get.IntervalElapsedSince with 0.35; stamping Time.time
        // restarts the wait.
        if (gameObject.activeInHierarchy && Get.IntervalElapsedSince(lastTimeUpdatedToggle, 0.35f))
        {
            lastTimeUpdatedToggle = Time.time;
            ClickedToggle();
        }
    }
}
