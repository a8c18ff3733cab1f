using System.IO;
using UnityEngine;

public static class DLCUtils
{
    /// <summary>
    /// A PNG file as a texture; Texture2D.blackTexture when the file is missing or not a PNG.
    /// </summary>
    public static Texture2D LocalLoadPNGTexture(string path, bool markNonReadable)
    {
        if (!File.Exists(path)) return Texture2D.blackTexture;

        Texture2D texture = new Texture2D(2, 2);
        return texture.LoadImage(File.ReadAllBytes(path)) ? texture : Texture2D.blackTexture;
    }
}
