using System.IO;
using UnityEngine;

/// <summary>
/// File helpers: a missing file gives null.
/// </summary>
public static class Utils
{
    public static Texture2D LoadTextureFromFile(string path)
    {
        if (!File.Exists(path))
            return null;

        // LoadImage resizes the texture to the image's own size, so 2x2 is only a starting size.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(path));
        return texture;
    }

    public static string LoadTextFile(string path)
    {
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }
}
