/*
 * Holds one shared set of debug options in three categories. The properties read and write static
 * flags on CGameManager and CPlayerManager, or a field on the current CGameManager instance. The
 * methods run one-off actions: killing or switching the local player, wiping stored data, and
 * showing spawn areas or sample spawn spots. The nested attributes only store metadata for
 * properties and methods: a numeric range, a step, a sort priority and a display name.
 */
using System;
using UnityEngine;
using System.ComponentModel;
using SRF;
using WhatTheBox;

public class SROptions
{
    // Singleton instance
    private static readonly SROptions _current = new SROptions();

    /// <summary>
    /// Stores the bounds exactly as passed; nothing here checks that min is at most max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NumberRangeAttribute : Attribute
    {
        public readonly double Max;
        public readonly double Min;

        public NumberRangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// Holds the step size for a numeric option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IncrementAttribute : Attribute
    {
        public readonly double Increment;

        public IncrementAttribute(double increment)
        {
            Increment = increment;
        }
    }

    /// <summary>
    /// Holds a priority used to order properties and methods.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SortAttribute : Attribute
    {
        public readonly int SortPriority;

        public SortAttribute(int priority)
        {
            SortPriority = priority;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class DisplayNameAttribute : Attribute
    {
        public readonly string Name;

        public DisplayNameAttribute(string name)
        {
            Name = name;
        }
    }

    public static SROptions Current
    {
        get { return _current; }
    }

    public event SROptionsPropertyChanged PropertyChanged;

    /// <summary>
    /// The null check means raising with no subscribers does nothing instead of throwing.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, propertyName);
    }

    [Category("Debug")]
    public bool DebugStuff
    {
        get {
            return CPlayerManager.debugStuff; 
        }
        set
        { 
            CPlayerManager.debugStuff = value; 
        }
    }


    [Category("Utilities")]
    public bool ToggleUIVisibility
    {
        get
        {
            return CGameManager.showingCanvases;
        }
        set
        {
            CGameManager.showingCanvases = value;
        }
    }

    [Category("Utilities")]
    public bool ToggleShowAlerts
    {
        get
        {
            return CGameManager.showingAlerts;
        }
        set
        {
            CGameManager.showingAlerts = value;
        }
    }

    [Category("Utilities")]
    public bool ToggleShowScores
    {
        get
        {
            return CGameManager.showingScoreList;
        }
        set
        {
            CGameManager.showingScoreList = value;
        }
    }

    [Category("Utilities")]
    public bool ToggleChatVisibility
    {
        get
        {
            return CGameManager.showingChat;
        }
        set
        {
            CGameManager.showingChat = value;
        }
    }

    [Category("Gameplay")]
    public bool AloneMinigame
    {
        get
        {
            // With no CGameManager instance the getter reports false and the setter drops the
            // value, so the option can be used before a game manager exists.
            if (CGameManager.Instance == null) return false;
            return CGameManager.Instance.AloneMinigame;
        }
        set
        {
            if (CGameManager.Instance == null) return;
            CGameManager.Instance.AloneMinigame = value;
        }
    }

    [Category("Gameplay")]
    public void Suicide() 
    {
        // Both player actions do nothing when there is no local player.
        if (CPlayerManager.myPlayer != null)
        {
            CPlayerManager.myPlayer.Die();
        }
    }

    [Category("Gameplay")]
    public void ChangeTeam() 
    {
        if (CPlayerManager.myPlayer != null)
        {
            CPlayerManager.myPlayer.ChangeTeam();
        }
    }

    /// <summary>
    /// Removes every key.
    /// </summary>
    [Category("Utilities")]
    public void ClearPlayerPrefs()
    {
        Debug.Log("Clearing PlayerPrefs");
        PlayerPrefs.DeleteAll();
    }

    [Category("Utilities")]
    public void ClearSaveFile()
    {
        Debug.Log("Clearing Save File");
        // Goes through SaveManager, not PlayerPrefs, so it is a different wipe from
        // ClearPlayerPrefs.
        SaveManager.DeleteAll();
    }


    [Category("Utilities")]
    public void DebugSpawnAreas()
    {
        SpawnArea.SetAllVisible(true);
        // OR-ing in the layer's bit adds the SpawnArea layer to the main camera's culling mask so
        // the renderers just enabled are drawn; for layer 9 the added bit is 512.
        Camera.main.cullingMask |= 1 << LayerMask.NameToLayer("SpawnArea");
    }

    [Category("Utilities")]
    public void Debug50IsolatedSpawns()
    {
        for (int i = 0; i < 50; i++)
        {
            // Each sphere marks a spot from GetRealRandomIsolatedFloorPos raised one unit. Its
            // collider is removed so the markers do not count as ground in later spawn checks.
            Vector3 testPos = SpawnPoint.GetRealRandomIsolatedFloorPos().Above(1f);
            GameObject debugSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            debugSphere.transform.position = testPos;
            debugSphere.RemoveComponentIfExists<Collider>();
            debugSphere.GetComponent<Renderer>().material.color = Color.yellow;
        }
    }
}
