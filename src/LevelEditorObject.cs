/*
 * Serializable record for one level editor object, holding its prefab, numeric id, category and
 * preview sprite.
 */
using UnityEngine;

[System.Serializable]
public class LevelEditorObject
{

    /// <summary>
    /// Public, so still serialized, but hidden from the Inspector.
    /// </summary>
    [HideInInspector]
    public string prefabName;
    public ushort id;
    public enum ObjType
    {
        Wall,
        Decor,
        Util,
        Stairs,
        Ground
    }
    
    public ObjType Type;
    
    public EditableObject Prefab;
    public Sprite previewImage;
}
