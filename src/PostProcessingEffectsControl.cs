using UnityEngine;
using UnityEngine.PostProcessing;
using WhatTheBox;


public class PostProcessingEffectsControl : MonoBehaviour
{
    public static PostProcessingEffectsControl instance;
    public BlackfireStudio.Frost frost;

    public PostProcessingBehaviour ppBehaviour;
    /// <summary>
    /// Public so the options menu can rerun it after a saved setting changes.
    /// </summary>
    public void Start()
    {
        ppBehaviour = GetComponent<PostProcessingBehaviour>();
        instance = this;
        Debug.Log("Playerprefs AO " + (SaveManager.GetInt("AO", 1) == 1));
        ppBehaviour.profile.ambientOcclusion.enabled = SaveManager.GetInt("AO", 1) == 1;
        ppBehaviour.profile.bloom.enabled = SaveManager.GetInt("BLOOM", 1) == 1;
        ppBehaviour.profile.antialiasing.enabled = SaveManager.GetInt("SS", 1) == 1;
        frost = GetComponent<BlackfireStudio.Frost>();

        // On Android with all three effects off, the whole behaviour is disabled so no
        // post-processing pass runs; turning one back on enables it again.
        if (ppBehaviour.profile.ambientOcclusion.enabled == false && ppBehaviour.profile.bloom.enabled == false && ppBehaviour.profile.antialiasing.enabled == false && Application.platform == RuntimePlatform.Android)
        {
            ppBehaviour.enabled = false;
        }
        else
        {
            ppBehaviour.enabled = true;
        }
    }
}
