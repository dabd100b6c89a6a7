/*
 * Settings menu. In Start it fills its toggles, sliders and dropdowns from SaveManager values and
 * the current screen state, then handles each UI callback by saving the change and passing it to
 * the running systems. The post-processing toggles write their key and rerun
 * PostProcessingEffectsControl's Start so the profile is reapplied. Volume, sensitivity, quality,
 * word filtering and TV changes go to their own managers. Resolution and fullscreen changes go
 * straight to Screen and are not saved here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WhatTheBox;

public class PostProcessingEffectsMenu : MonoBehaviour
{
    public Toggle SSToggle;
    public Toggle BloomToggle;
    public Toggle AOToggle;
    public Toggle BadWordsToggle;
    public Toggle TVToggle;

    public Slider sensitivitySlider;
    public Slider sfxVolumeSlider;
    public Slider musicVolumeSlider;
    public Dropdown qualityDropdown;
    public Toggle fullscreenToggle;
    public Dropdown resolutionDropdown;

    int currentRes;

    bool changeWhenChanged = false;

    /// <summary>
    /// Snapshot of Screen.resolutions taken in Start; ChangeRes indexes it by dropdown position, so
    /// the option order must match this array.
    /// </summary>
    Resolution[] resolutions;

    void Start()
    {
        // Each stored flag is 1 for on, and a missing key defaults to 1, so effects, filtering and
        // TV screens start enabled.
        AOToggle.isOn = SaveManager.GetInt("AO", 1) == 1;
        BloomToggle.isOn = SaveManager.GetInt("BLOOM", 1) == 1;
        SSToggle.isOn = SaveManager.GetInt("SS", 1) == 1;
        BadWordsToggle.isOn = SaveManager.GetInt("BadWords", 1) == 1;
        // Sets the filter flag when the menu starts, so it is in effect before any toggle is
        // touched.
        CGameManager.BadWordsFiltering = BadWordsToggle.isOn;
        TVToggle.isOn = SaveManager.GetInt("TV", 1) == 1;

        sensitivitySlider.value = SaveManager.GetFloat("Sensitivity", 50);
        // Volumes are stored as ints, defaulting to 10; the change handlers round up, so a slider
        // at 7.2 is saved as 8.
        sfxVolumeSlider.value = SaveManager.GetInt("sfxvolume", 10);
        musicVolumeSlider.value = SaveManager.GetInt("mvolume", 10);
        // -1 means no quality has been saved, and the dropdown then shows the active quality level
        // instead.
        int savedQuality = SaveManager.GetInt("Quality", -1);
        if (savedQuality != -1) qualityDropdown.value = savedQuality;
        else qualityDropdown.value = QualitySettings.GetQualityLevel();
        fullscreenToggle.isOn = Screen.fullScreen;
        resolutions = Screen.resolutions;
        resolutionDropdown.ClearOptions();
        // Stays at the first entry if no listed size matches the screen; if several entries match,
        // for example at different refresh rates, the last one wins.
        currentRes = 0;
        List<Dropdown.OptionData> resolutionsList = new List<Dropdown.OptionData>();
        for (int i = 0; i < resolutions.Length; i++)
        {
            Dropdown.OptionData data = new Dropdown.OptionData();
            // Label is width and height only, e.g. "1920x1080".
            data.text = resolutions[i].width + "x" + resolutions[i].height;
            resolutionsList.Add(data);
            if (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height)
            {
                currentRes = i;
            }
        }

        resolutionDropdown.AddOptions(resolutionsList);
        resolutionDropdown.value = currentRes;

        Debug.Log("SFX Volume " + SaveManager.GetInt("sfxvolume", 10));
        Debug.Log("Music Volume " + SaveManager.GetInt("mvolume", 10));

        changeWhenChanged = true;
    }

    public void ChangedSFXVolume()
    {
        SaveManager.SetInt("sfxvolume", Mathf.CeilToInt(sfxVolumeSlider.value));
        SaveManager.Save();
        // Sends both sliders, rounded up, so the other channel is reapplied unchanged.
        SoundManager.instance.ForceVolumes(Mathf.CeilToInt(sfxVolumeSlider.value), Mathf.CeilToInt(musicVolumeSlider.value));
    }

    public void ChangedMusicVolume()
    {
        SaveManager.SetInt("mvolume", Mathf.CeilToInt(musicVolumeSlider.value));
        SaveManager.Save();
        SoundManager.instance.ForceVolumes(Mathf.CeilToInt(sfxVolumeSlider.value), Mathf.CeilToInt(musicVolumeSlider.value));
    }

    public void ChangeAO(bool isOn)
    {
        // The isOn argument is ignored and the toggle's own state is read instead.
        SaveManager.SetInt("AO", AOToggle.isOn == true ? 1 : 0);
        SaveManager.Save();
        if(PostProcessingEffectsControl.instance != null)
        {
            // Start rereads the AO, BLOOM and SS keys from SaveManager, so the save above must
            // come first.
            PostProcessingEffectsControl.instance.Start();
        }
    }

    public void ChangeBloom(bool isOn)
    {
        SaveManager.SetInt("BLOOM", BloomToggle.isOn == true ? 1 : 0);
        SaveManager.Save();
        if (PostProcessingEffectsControl.instance != null)
        {
            PostProcessingEffectsControl.instance.Start();
        }
    }

    public void ChangeSS(bool isOn)
    {
        SaveManager.SetInt("SS", SSToggle.isOn == true ? 1 : 0);
        SaveManager.Save();
        if (PostProcessingEffectsControl.instance != null)
        {
            PostProcessingEffectsControl.instance.Start();
        }
    }

    public void ChangeTVScreen()
    {
        SaveManager.SetInt("TV", TVToggle.isOn == true ? 1 : 0);
        SaveManager.Save();
        // Reruns OnEnable on each registered TV screen once the TV key has been saved.
        for(int i = 0; i < TVScreenController.TVScreens.Count; i++)
        {
            TVScreenController.TVScreens[i].OnEnable();
        }
    }

    public void ChangeBadWordsFiltering()
    {
        SaveManager.SetInt("BadWords", BadWordsToggle.isOn == true ? 1 : 0);
        SaveManager.Save();
        WhatTheBox.CGameManager.BadWordsFiltering = BadWordsToggle.isOn;
        // The chat may not exist yet; when it does, the messages it already holds are filtered
        // again.
        if(WhatTheBox.CChat.instance != null)
        {
            WhatTheBox.CChat.instance.UpdateFilterOnMessages();
        }
    }

    public void ChangeSensitivity(float amount)
    {
        // The argument is overwritten with the slider's current value.
        amount = sensitivitySlider.value;
        CameraManager.sensitivity = amount;
        SaveManager.SetFloat("Sensitivity", amount);
        SaveManager.Save();
    }

    public void ChangeQuality(int quality)
    {
        // The dropdown index is used directly as the quality level, so the options must follow the
        // order of the QualitySettings levels.
        QualitySettings.SetQualityLevel(qualityDropdown.value);
        SaveManager.SetInt("Quality", qualityDropdown.value);
        SaveManager.Save();
        // Must run after SetQualityLevel so the lights see the new level.
        DisableLightIfLow.UpdateAllLights();
    }

    public void ChangeRes(int index)
    {
        // Uses the dropdown's value rather than the argument, indexing the array built in Start;
        // the fullscreen mode follows the toggle.
        Screen.SetResolution(resolutions[resolutionDropdown.value].width, resolutions[resolutionDropdown.value].height, fullscreenToggle.isOn);
    }

    public void ChangeFullscreen(int value)
    {
        // The argument is unused; the toggle state is applied directly.
        Screen.fullScreen = fullscreenToggle.isOn;
    }
}
