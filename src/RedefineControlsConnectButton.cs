/*
 * Wires the attached Button's click to open the control mapper held by ResourcesManager.get,
 * adding the listener once in Start.
 */
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.UI;
using WhatTheBox;

public class RedefineControlsConnectButton : MonoBehaviour
{
    public Button button;
    private void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() => {
            DoOpenControlMapping(); 
        });
    }

    public void DoOpenControlMapping()
    {
        ResourcesManager.get.ctrlMapper.Open();
    }
}
