/*
 * Reads typed game settings by key and rebuilds the shared static map list from a '%'-separated
 * string. Values come from the joined Photon room's custom properties when online, and from a
 * static local Hashtable when offline or when there is no room or no room properties. Every typed
 * getter goes through GetCustomObjectProperty and returns the caller's default when the key is
 * absent.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;
using WhatTheBox;

public class CustomPropertyHelper
{
	public static void SetCustomProperty(string key,object value)
	{
		
	}

	public static void SetCustomMapList(string mapListString)
	{
		Debug.Log(mapListString);
		CGameManager.mapList.Clear();

        // A null or empty string leaves a one-entry list holding "Factory".
        if(string.IsNullOrEmpty(mapListString))
        {
            CGameManager.mapList.Add("Factory");
            
        }
        else
        {
            // Splitting "A%%B" yields three entries, the middle one empty, and each is added as
            // is.
            string[] mapListFromString = mapListString.Split('%');
            for(int i=0;i<mapListFromString.Length;i++)
            {
                CGameManager.mapList.Add(mapListFromString[i]);
            }
        }

		string copiedMaps = "Got custom maps " + Environment.NewLine;
		for (int i = 0; i < CGameManager.mapList.Count; i++)
		{
			copiedMaps += CGameManager.mapList[i] + Environment.NewLine;
		}

		Debug.Log(copiedMaps);
		
	}


    /// <summary>
    /// This table is read only when play is offline or the room has no custom properties.
    /// </summary>
    public static ExitGames.Client.Photon.Hashtable localCustomVariables = new ExitGames.Client.Photon.Hashtable();
    
    public static float GetCustomProperty(string propertyName, float defaultResult)
    {
        object property = GetCustomObjectProperty(propertyName);
        if (property != null)
        {
            // The cast unboxes, so a value stored under another type, such as an int read here as
            // a float, throws InvalidCastException instead of returning the default.
            return (float)property;
        }

        return defaultResult;
    }

    public static int GetCustomProperty(string propertyName, int defaultResult)
    {
        object property = GetCustomObjectProperty(propertyName);
        if (property != null)
        {
            return (int)property;
        }

        return defaultResult;
    }

    public static string GetCustomProperty(string propertyName, string defaultResult)
    {
        object property = GetCustomObjectProperty(propertyName);
        if (property != null)
        {
            return (string)property;
        }

        return defaultResult;
    }

    public static bool GetCustomProperty(string propertyName, bool defaultResult)
    {
        object property = GetCustomObjectProperty(propertyName);
        if (property != null)
        {
            return (bool)property;
        }

        return defaultResult;
    }

    public static object GetCustomObjectProperty(string customPropertyName)
    {
		if(PhotonNetwork.offlineMode||PhotonNetwork.room==null||PhotonNetwork.room.customProperties==null)
	    {
			if(localCustomVariables.ContainsKey(customPropertyName))
			{
				return localCustomVariables[customPropertyName];
			}
	    }
	    else
	    {
			if(PhotonNetwork.room.customProperties.ContainsKey(customPropertyName))
			{
				return PhotonNetwork.room.customProperties[customPropertyName];
			}
	    }

        return null;
    }
 }
