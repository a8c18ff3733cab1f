using System;
using System.Collections.Generic;
using UnityEngine;

public static class MgUnityExtension
{
    /// <summary>
    /// The store of the platform the app runs on, or fallback where the platform doesn't tell.
    /// </summary>
    public static MageAppStore AutoDetect(MageAppStore fallback)
    {
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.OSXPlayer:
                return MageAppStore.apple;
            case RuntimePlatform.Android:
                return MageAppStore.google;
            default:
                return fallback;
        }
    }

    public static string AddTime(this string message)
    {
        return "[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + message;
    }

    /// <summary>
    /// The enum member of that exact name; an unknown name throws ArgumentException.
    /// </summary>
    public static T ConvertToEnum<T>(this string value) where T : struct
    {
        if (!Enum.IsDefined(typeof(T), value)) throw new ArgumentException("Unknown " + typeof(T).Name + ": " + value);
        return (T)Enum.Parse(typeof(T), value);
    }

    /// <summary>
    /// The first object of that name anywhere below parent, depth first.
    /// </summary>
    public static GameObject FindChild(this GameObject parent, string name)
    {
        Transform trf = parent.transform;
        for (int i = 0; i < trf.childCount; i++)
        {
            GameObject child = trf.GetChild(i).gameObject;
            if (child.name == name) return child;
            child = child.FindChild(name);
            if (child != null) return child;
        }
        return null;
    }

    public static V SafeGet<K, V>(this Dictionary<K, V> dict, K key, V fallback)
    {
        V value;
        return dict != null && dict.TryGetValue(key, out value) ? value : fallback;
    }

    /// <summary>
    /// The value for key, else the value for defaultKey, else the type's default.
    /// </summary>
    public static V SafeGetByDefKey<K, V>(this Dictionary<K, V> dict, K key, K defaultKey)
    {
        return dict.SafeGet(key, dict.SafeGet(defaultKey, default(V)));
    }
}
