using System.Collections.Generic;
using UnityEngine;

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

        // Screens show when the TV pref is 1, which is the value a missing key reads as. The pref
        // is read only on enable, so a changed setting applies after re-enable.
        if (screen.Length > 0)
        {
            for (int i = 0; i < screen.Length; i++)
            {
                screen[i].gameObject.SetActive(PlayerPrefs.GetInt("TV", 1) == 1);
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
