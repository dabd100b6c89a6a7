/*
 * Reads config.json from the folder above Application.dataPath and uses TinyJSON to fill a Config
 * holding a tag-validation flag and a list of valid tags.
 */
using System.Collections.Generic;
using TinyJSON;
using UnityEngine;

[System.Serializable]
public class Config
{
    [Skip]
    public const string filename = "config.json";

    public bool validateTags;
    public List<string> validTags = new List<string>();
   
    public Config() {
    }

    public static Config Load() {
        Config config = null;

        var data = Utils.LoadTextFile(Application.dataPath + "/../config.json");

        JSON.MakeInto(JSON.Load(data), out config);

        return config;
    }
}
