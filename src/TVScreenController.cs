using System.Collections.Generic;
using UnityEngine;
using WhatTheBox;

public class TVScreenController : MonoBehaviour
{
    public GameObject[] screen;

    public static List<TVScreenController> TVScreens = new List<TVScreenController>();

    public void OnEnable()
    {
        if (!TVScreens.Contains(this))
        {
            TVScreens.Add(this);
        }

        // Screens show when the saved TV setting is 1, which is the value a missing key reads as. The
        // setting is read only on enable, so a changed setting applies after re-enable.
        if (screen.Length > 0)
        {
            for (int i = 0; i < screen.Length; i++)
            {
                screen[i].gameObject.SetActive(SaveManager.GetInt("TV", 1) == 1);
            }
        }
    }

    private void OnDisable()
    {
        if (TVScreens.Contains(this))
        {
            TVScreens.Remove(this);
        }
    }
}
